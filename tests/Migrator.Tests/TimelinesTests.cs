/*
 * Tests the timeline part of migration against a source built from fixed rows. The rows hold a
 * Work timeline, with a folder, two groups, two group lists and two activities, and an Empty
 * timeline with no activities. Some tests run the whole migrate command; others drive pieces of
 * it. Start configures the service locator and runs its startup services in order. Private methods
 * of MigrationStartupService are then invoked by reflection through Invoke, which rethrows the
 * inner exception unchanged. Several tests end on a failure whose message carries a fixed marker,
 * then inspect what the open transaction holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Ioc;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Xunit;

namespace Migrator.Tests
{
    public class TimelinesTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>
        /// Activity 101 is inserted before 100 but has the later timestamp, and only activity 100
        /// carries XML with tags and a note. Group 20 sits in folder 10, group 21 in no folder, and
        /// lists 30 and 31 both hold groups 20 and 21.
        /// </summary>
        private static readonly string[] Rows =
        {
            "INSERT INTO Timelines VALUES (1, 'Work', 0, 'Work'), (2, 'Empty', 0, 'Empty')",
            "INSERT INTO Folders (Id, ShortKey, [Name], TimelineId) VALUES (10, 'projects', 'Projects', 1)",
            "INSERT INTO ActivityGroups VALUES (20, 'projects/a', 10, 1, '2024-01-01'), (21, 'b', NULL, 1, '2024-01-01')",
            "INSERT INTO ActivityGroupLists VALUES (30, 20, 1), (30, 21, 1), (31, 20, 1), (31, 21, 1)",
            "INSERT INTO Activities (Id, ShortKey, [Timestamp], Duration, [Group], Tags, TimelineId) VALUES " +
            "(101, 'Review', '2024-01-01 11:00:00', '00:30:00', 21, NULL, 1), " +
            "(100, 'Coding', '2024-01-01 09:00:00', '01:00:00', 20, '<data><tags><tag>x</tag></tags><note>first</note></data>', 1)",
        };

        /// <summary>
        /// Each test instance gets its own root, so every test starts from a freshly created source
        /// file.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "migrator-timelines-" + Guid.NewGuid().ToString("N"));
        private readonly string dataDir;
        private readonly string tempDir;

        public TimelinesTests()
        {
            dataDir = Path.Combine(root, "data");
            tempDir = Path.Combine(root, "temp");
            SourceDatabase.Create(Path.Combine(dataDir, "CyveTor.sdf"), Rows);
        }

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Also parsed in Start, so pieces run by hand see the same data and temp directories as
        /// the full command.
        /// </summary>
        private string[] Arguments => new[] { "migrate", "--DataDir", dataDir, "--TempDir", tempDir };

        [Fact]
        public void MigrateCarriesTimelinesUntilTheHiddenStatementStopsIt()
        {
            // GetResult rethrows the task's own exception rather than an AggregateException, so
            // the message can be checked directly.
            var error = Assert.ThrowsAny<Exception>(() => Program.RunAsync(Arguments, None).GetAwaiter().GetResult());

            // The empty timeline goes first (fewest activities) and is committed; the hidden
            // statement after Work's changes fails and rolls Work back.
            Assert.Contains("#19374", error.Message);
            // The target is the .tmp file in the temp directory, which holds what was written
            // before the failure.
            var target = Path.Combine(tempDir, "CyveTorCore.db.tmp");
            var views = StepsTests.Documents(target, "ViewTimeline");
            Assert.Equal("Empty", (string)Assert.Single(views)["DisplayName"]);
            Assert.Equal("Application", (string)views[0]["SchemaName"]);
            var changeLog = Assert.Single(StepsTests.Documents(target, "ChangeLogDto"));
            Assert.Equal((string)views[0]["TimelineKey"], (string)changeLog["Id"]);
            // The change log id equals the view's TimelineKey, and MaxChangeId stays 0 because the
            // Empty timeline has no changes.
            Assert.Equal(0, (int)changeLog["MaxChangeId"]);
        }

        [Fact]
        public async Task ChangeLogGetsDependenciesBeforeEachActivityAndItsSequenceRange()
        {
            var locator = Start();
            using (var transaction = await locator.Resolve<ISqlDatabase>().BeginTransactionAsync(None))
            {
                // An Application-schema timeline created inside the open transaction; the
                // transaction is disposed at the end without a commit.
                var timeline = await locator.Resolve<ITimelineService>().CreateTimelineAsync(transaction, "Application", None);
                var activityIds = new Dictionary<int, int>();

                // Migrates source timeline 1 (Work) and expects the marker failure after its
                // changes were written into the transaction.
                var error = await Assert.ThrowsAnyAsync<Exception>(() => MigrateChangeLog(locator, timeline, transaction, SourceTimeline(1), activityIds));

                Assert.Contains("#19374", error.Message);
                // All changes of the timeline are stored as a single content row holding a UTF-8
                // JSON array.
                var row = Assert.Single(await transaction.QueryAsync("SELECT ContentId, Content FROM Contents_" + timeline.Id, null, None));
                var changes = JArray.Parse(Encoding.UTF8.GetString((byte[])row[1]));
                // Order: folder 10, group 20 and activity 100 (the earlier one), then group 21 and
                // activity 101. Each group appears just before the first activity that uses it,
                // and the new ids run 1 to 5 in that order.
                Assert.Equal(new[] { "Folder", "Group", "Activity", "Group", "Activity" }, changes.Select(c => ((EntityType)(int)c["EntityType"]).ToString()));
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, changes.Select(c => (int)c["Id"]));
                // References use the new ids: group 2 points to folder 1 and activity 3 to group
                // 2. The XML note becomes a note value, while no tags value is present.
                Assert.Equal(1, (int)changes[1]["Values"]["FolderId"]);
                Assert.Equal(2, (int)changes[2]["Values"]["GroupId"]);
                Assert.Equal("first", (string)changes[2]["Values"]["note"]);
                Assert.Null(changes[2]["Values"]["tags"]);
                // Group 21 has no folder, so its FolderId is present as an explicit JSON null
                // rather than missing.
                Assert.Equal(JTokenType.Null, changes[3]["Values"]["FolderId"].Type);
                Assert.Equal(4, (int)changes[4]["Values"]["GroupId"]);
                // Source activity ids map to their new change ids: 100 to 3 and 101 to 5.
                Assert.Equal(new Dictionary<int, int> { { 100, 3 }, { 101, 5 } }, activityIds);
                Assert.Equal(new object[] { 5L, 5L }, Assert.Single(await transaction.QueryAsync("SELECT Sequence, ContentId FROM Changes_" + timeline.Id, null, None)));

                // The change log document spans the five changes: LastSequence is FirstSequence +
                // 4, and MaxChangeId is 5.
                var changeLog = JObject.Parse((string)await transaction.ExecuteScalarAsync("SELECT Data FROM Document WHERE Type='ChangeLogDto'", null, None));
                Assert.Equal((long)changes[0]["Sequence"], (long)changeLog["FirstSequence"]);
                Assert.Equal((long)changes[0]["Sequence"] + 4, (long)changeLog["LastSequence"]);
                Assert.Equal(5, (int)changeLog["MaxChangeId"]);
            }
        }

        [Fact]
        public void GroupListsAreMappedOnceAndMissingOnesFail()
        {
            var service = Start().Resolve<MigrationStartupService>();
            // Three activities using lists 30, 31 and 30 again; both lists hold groups 20 and 21.
            var activities = new[] { 30, 31, 30 }.Select((list, i) => new SourceActivity(i + 1, "a" + i, null, list, DateTimeOffset.Now, DateTimeOffset.Now, null)).ToArray();
            var groupListIds = new Dictionary<int, int>();

            var changes = CollectChanges(service, activities, groupListIds);

            // The folder and both groups come first, then one GroupList change, then the three
            // activities.
            Assert.Equal(new[] { "Folder", "Group", "Group", "GroupList", "Activity", "Activity", "Activity" }, changes.Select(c => c.EntityType.ToString()));
            // Lists 30 and 31 share the single GroupList change with id 4, whose GroupIds are the
            // new group ids 2 and 3. Every activity refers to that id.
            Assert.Equal(new[] { 2, 3 }, changes[3].Values.GetValue<int[]>("GroupIds"));
            Assert.Equal(new Dictionary<int, int> { { 30, 4 }, { 31, 4 } }, groupListIds);
            Assert.All(changes.Skip(4), c => Assert.Equal(4, c.Values["GroupListId"]));

            var missing = new[] { new SourceActivity(9, "x", null, 99, DateTimeOffset.Now, DateTimeOffset.Now, null) };
            // A list id absent from the source fails with a message naming the id, here 99.
            Assert.Contains("GroupList not found: 99", Assert.ThrowsAny<Exception>(() => CollectChanges(service, missing, new Dictionary<int, int>())).Message);
        }

        [Fact]
        public async Task DocumentTimelineNeedsItsPredefinedFolders()
        {
            var locator = Start();
            using (var transaction = await locator.Resolve<ISqlDatabase>().BeginTransactionAsync(None))
            {
                var timeline = await locator.Resolve<ITimelineService>().CreateTimelineAsync(transaction, "Document", None);
                // Source timeline 3 has no rows in the source, so the predefined folders this
                // schema needs cannot be found.
                var source = new SourceTimeline(3, "Document", 0, "Documents");

                var error = await Assert.ThrowsAnyAsync<Exception>(() => MigrateChangeLog(locator, timeline, transaction, source, new Dictionary<int, int>()));

                Assert.Contains("can't be found in source database: [WebSite, File]", error.Message);
            }
        }

        [Fact]
        public async Task PluginTimelinesTakeTheirKeyAndPropertiesOrAreSkipped()
        {
            var locator = Start();
            var target = locator.Resolve<TargetCoreDatabase>();
            var info = new MigrationInfo();
            using (var transaction = await locator.Resolve<ISqlDatabase>().BeginTransactionAsync(None))
            {
                // Calendar plugin timeline: the key comes from CalendarId in the XML data,
                // CalendarName becomes a property, and a positive TimelineId is assigned.
                var google = new SourceTimeline(4, null, "Team", 2, null, "CyveTor.Plugins.GoogleCalendar", "<d><CalendarId>cal@x</CalendarId><CalendarName>Team</CalendarName></d>", 15, null);
                var view = await target.CreateViewTimelineAsync(transaction, google, "key", info, None);
                Assert.Equal("cal@x", view.TimelineKey);
                Assert.Equal("Team", view.Properties["CalendarName"]);
                Assert.True(view.TimelineId > 0);

                // Server timeline addressed as 7@k: nothing is created while server 7 is unmapped.
                // Once mapped, the server part of the address is replaced by the target id.
                var server = new SourceTimeline(5, null, "Shared", 3, null, "SymeDor.ActiveTag.Plugins.ServerTimeline", "7@k", 0, null);
                Assert.Null(await target.CreateViewTimelineAsync(transaction, server, "key2", info, None));
                info.SourceServerIdToTargetServerIdMap[7] = "PC1";
                Assert.Equal("PC1@k", (await target.CreateViewTimelineAsync(transaction, server, "key2", info, None)).SourceAddress);
            }
        }

        private IServiceLocator Start()
        {
            // Same setup as the migrate command: parse the arguments and register the migrator
            // assembly with the command line and its app settings. Then run migrate configuration,
            // storage configuration and database initialization, each awaited before the next
            // starts.
            var commandLine = CommandLineParser.Parse(Arguments, CommandLineParameters.All);
            var locator = new ApplicationConfigurator()
                .WithAssembly(typeof(MigrationInfo).Assembly)
                .WithInstance(commandLine)
                .WithInstance(MigrateCommand.CreateAppSettings(commandLine))
                .Configure();
            locator.Resolve<MigrateConfigurationStartupService>().StartAsync(None).Wait();
            locator.Resolve<StorageConfigurationService>().StartAsync(None).Wait();
            locator.Resolve<DatabaseInitializationService>().StartAsync(None).Wait();
            return locator;
        }

        /// <summary>
        /// Reads the timelines from the source file; Single throws if the id is not among them.
        /// </summary>
        private SourceTimeline SourceTimeline(int id) =>
            new SourceDatabaseReader(Path.Combine(dataDir, "CyveTor.sdf"), null).GetTimelines(None).Single(t => t.TimelineId == id);

        /// <summary>
        /// Invokes the private MigrateChangeLogAsync and hands back its task so the caller can
        /// await the expected failure.
        /// </summary>
        private static Task MigrateChangeLog(IServiceLocator locator, Timeline timeline, IDatabaseTransaction transaction, SourceTimeline source, Dictionary<int, int> activityIds) =>
            (Task)Invoke(locator.Resolve<MigrationStartupService>(), "MigrateChangeLogAsync", timeline, transaction, 2, 2, source, activityIds, None);

        /// <summary>
        /// Invokes the private CollectChanges for a Work timeline in the Application schema. Every
        /// map starts empty; only groupListIds is kept so the caller can read it back.
        /// </summary>
        private static Change[] CollectChanges(MigrationStartupService service, SourceActivity[] activities, Dictionary<int, int> groupListIds) =>
            (Change[])Invoke(service, "CollectChanges", "Work", ChangeLogSchemas.Application, activities, new Dictionary<int, int>(), new Dictionary<int, int>(), groupListIds,
                new Dictionary<int, string>(), new Dictionary<string, int>(), new Dictionary<string, int>(), new Dictionary<int, int>(), null, 0, None);

        /// <summary>
        /// Reflection wraps anything thrown in a TargetInvocationException. Capturing and
        /// rethrowing the inner exception gives callers the original type, message and stack.
        /// </summary>
        private static object Invoke(object target, string method, params object[] arguments)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Throw never returns; this bare throw only closes the catch block for the
                // language's flow rules.
                throw;
            }
        }
    }
}
