/*
 * Integration tests for the migrate command. A shared fixture builds a source database from SQL
 * rows and runs the whole migration once. Tests then read the JSON documents that run left in the
 * target SQLite file. Other tests build their own sources in a per-test temp root to exercise
 * single readers, the statistics store, the ciphers and the failure paths. Migrate silences the
 * console and resets the static MigrationResult.Completed flag before each run. Because both are
 * process-wide, the assembly turns off test parallelization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.Sequences;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Migrator.Tests
{
    /// <summary>
    /// Runs `migrate` on a source holding a row for every step and checks what lands in the new database.
    /// </summary>
    public class MigratedSource : IDisposable
    {
        /// <summary>
        /// Temp root whose data subfolder holds the source file and, after the run, the target
        /// database and AppSettings.json; Dispose deletes the whole tree.
        /// </summary>
        public readonly string Root;
        /// <summary>
        /// Return code of the run, or -1 when Program.RunAsync faulted; the constructor stores it
        /// without checking it.
        /// </summary>
        public readonly int ExitCode;

        /// <summary>
        /// Runs the migration during construction and discards the exception, so users of the
        /// fixture see only the exit code and the written files.
        /// </summary>
        internal MigratedSource(string root, params string[] rows)
        {
            Root = root;
            ExitCode = StepsTests.Migrate(root, out _, rows);
        }

        /// <summary>
        /// xUnit creates this fixture once for the class. It gets a fresh GUID-named root and one
        /// row for each step, including a timeline with id 1, statistics group 3 and a timesheet
        /// selecting timelines 1 and 99. It also has two recent searches on timelines 1 and 99. No
        /// timeline 99 exists, so those tests can check that references to unmigrated timelines are
        /// dropped.
        /// </summary>
        public MigratedSource() : this(Path.Combine(Path.GetTempPath(), "migrator-steps-" + Guid.NewGuid().ToString("N")),
                "INSERT INTO DatabaseSettings VALUES('{\"UserName\":\"old-user\",\"IsShared\":false,\"DynamicSettings\":{\"Ui.Theme\":\"Dark\",\"core.autoRevertLastStopwatchTagSetting\":2}}')",
                "INSERT INTO Timelines VALUES(1, 'T1', 0, 'Main')",
                "INSERT INTO PinnedTags VALUES('{\"PinnedTags\":[{\"Groups\":[\"A\"],\"IsBillable\":true,\"Notes\":\"n\",\"IsApproved\":false,\"PinIndex\":1}]}')",
                "INSERT INTO Schema_TagShortcuts VALUES('{\"TagGroups\":[\"B\"],\"Notes\":\"m\",\"Key\":\"k\"}')",
                "INSERT INTO StatisticsGroups VALUES(3, 'Week', '[{\"Key\":\"k1\",\"Name\":\"Work\",\"Color\":1,\"SchemaName\":\"Application\",\"StatisticsType\":\"Group\"}]')",
                "INSERT INTO Schema_TimeSheets VALUES('{\"Name\":\"Weekly\",\"DateRangeViewSave\":{\"DateRangeType\":1},\"RoundViewSave\":{\"EnableRounding\":true,\"RoundingPrecision\":15},\"TimelineSelectViewSave\":{\"SelectedTimelines\":[\"1\",\"99\"]}}')",
                "INSERT INTO LastActiveTag VALUES('{\"ControllerName\":\"Stopwatch\"}')",
                "INSERT INTO LastStopwatchTag VALUES('{\"LastTags\":[\"C\"],\"LastNotes\":\"s\"}')",
                "INSERT INTO LastTimerDurations VALUES('{\"LastTimerDurationList\":[{\"Key\":\"a\",\"Value\":\"00:05:00\"}]}')",
                "INSERT INTO OptionEntry VALUES('CyveTor', 'LastPomodoroTag', '{\"LastWorkTags\":[\"W\"],\"LastWorkNotes\":\"w\",\"LastBreakTags\":[\"P\"],\"LastBreakNotes\":\"p\"}')",
                "INSERT INTO OptionEntry VALUES('CyveTor', 'RecentSearches', '{\"Searches\":[{\"SearchText\":\"report\",\"TimelineId\":1},{\"SearchText\":\"gone\",\"TimelineId\":99}]}')",
                "INSERT INTO OptionEntry VALUES('QuickBooksExport', 'Settings', '{\"CompanyFile\":\"a.qbw\",\"ExportNotes\":true}')")
        {
        }

        /// <summary>
        /// Reads documents of one type from the migrated core database under data.
        /// </summary>
        public JObject[] Documents(string type) => StepsTests.Documents(Path.Combine(Root, "data", "CyveTorCore.db"), type);

        /// <summary>
        /// Removes the source and target files together once all tests of the class are done.
        /// </summary>
        public void Dispose() => Directory.Delete(Root, true);
    }

    /// <summary>
    /// Tests that read the shared migrated fixture, and also own a private temp root for cases that
    /// need their own source or a second run.
    /// </summary>
    public class StepsTests : IClassFixture<MigratedSource>, IDisposable
    {
        private readonly MigratedSource migrated;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own GUID path here.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "migrator-steps-" + Guid.NewGuid().ToString("N"));

        public StepsTests(MigratedSource migrated)
        {
            this.migrated = migrated;
        }

        public void Dispose()
        {
            // Most tests never create root, so it may be missing.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes the source file into root/data and runs the migrate command with root/temp as the
        /// temp directory, then returns its exit code. On failure, error receives the innermost
        /// exception and the method returns -1.
        /// </summary>
        internal static int Migrate(string root, out Exception error, params string[] rows)
        {
            var dataDir = Path.Combine(root, "data");
            SourceDatabase.Create(Path.Combine(dataDir, "CyveTor.sdf"), rows);
            // Reset so a test can tell whether this run, rather than an earlier one, set the flag.
            MigrationResult.Completed = false;
            var console = Console.Out;
            // Discards the command's console output; finally restores the previous writer even
            // when the run throws.
            Console.SetOut(TextWriter.Null);
            try
            {
                error = null;
                // Blocking on .Result wraps any failure of the task in an AggregateException,
                // which the catch below unwraps.
                return Program.RunAsync(new[] { "migrate", "--DataDir", dataDir, "--TempDir", Path.Combine(root, "temp") }, CancellationToken.None).Result;
            }
            catch (AggregateException exception)
            {
                // GetBaseException digs through nested wrappers to the innermost exception, so
                // tests can assert on its concrete type.
                error = exception.GetBaseException();
                return -1;
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Opens the SQLite file directly and parses the Data column of every row with the given
        /// Type as JSON. Rows are ordered by RowId so documents come back in insertion order; a
        /// type with no rows gives an empty array.
        /// </summary>
        internal static JObject[] Documents(string database, string type)
        {
            using (var connection = new SqliteConnection("Data Source=" + database))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT Data FROM Document WHERE Type=@Type ORDER BY RowId";
                command.Parameters.AddWithValue("@Type", type);
                var documents = new List<JObject>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        documents.Add(JObject.Parse(reader.GetString(0)));
                return documents.ToArray();
            }
        }

        /// <summary>
        /// Single throws if the migration wrote no settings document or more than one.
        /// </summary>
        private static JObject Settings(MigratedSource source) => (JObject)source.Documents("SettingsDocument").Single()["Settings"];

        [Fact]
        public void SettingsStepCarriesUserNameAndSourceDynamicSettings()
        {
            // The user name from the source settings row is checked as raw text in
            // AppSettings.json, including the exact spacing the writer produces. The dynamic
            // settings are checked in the settings document instead.
            Assert.Contains("\"#18502\": \"old-user\"", File.ReadAllText(Path.Combine(migrated.Root, "data", "AppSettings.json")));
            Assert.Equal("Dark", (string)Settings(migrated)["Ui.Theme"]);
        }

        [Fact]
        public void DynamicSettingsStepAddsPinnedTagsShortcutsAndAutoRevert()
        {
            var settings = Settings(migrated);
            // The source key core.autoRevertLastStopwatchTagSetting reappears with a Tags. prefix
            // and keeps its value 2.
            Assert.Equal(2, (int)settings["Tags.AutoRevertLastStopwatchTagSetting"]);
            // Pinned tags and tag shortcuts become arrays inside the settings object, keeping
            // Groups, PinIndex, Key and TagGroups from the source JSON.
            Assert.Equal("A", (string)settings["#18798"][0]["Groups"][0]);
            Assert.Equal(1, (int)settings["#18798"][0]["PinIndex"]);
            Assert.Equal("k", (string)settings["#18690"][0]["Key"]);
            Assert.Equal("B", (string)settings["#18690"][0]["TagGroups"][0]);
        }

        [Fact]
        public void StatisticsStepKeepsGroupIdAndItsStatistics()
        {
            var group = migrated.Documents("StatisticsGroupDto").Single();
            // The source group id 3 is kept rather than renumbered, and the statistics list stored
            // as JSON text in the source becomes an inline array.
            Assert.Equal(3, (int)group["StatisticsGroupId"]);
            Assert.Equal("Week", (string)group["Name"]);
            Assert.Equal("Work", (string)group["Statistics"][0]["Name"]);
        }

        [Fact]
        public void StatisticsStoreNumbersNewGroupsAndTimesheetTagsAreRead()
        {
            Directory.CreateDirectory(root);
            // A fresh SQLite file initialized by the shared initialization service, so the
            // statistics store starts from an empty database.
            var database = new SqliteDatabaseProvider().GetDatabase(new SqliteConnectionStringFactory().Create(Path.Combine(root, "t.db"), "", true));
            new DatabaseInitializationService(database).StartAsync(CancellationToken.None).Wait();
            var statistics = new StatisticsDatabase(new SqlDocumentDatabase(database, new SqliteSequence()));
            var first = statistics.SaveAsync(new StatisticsGroupDto("Week", 0, 0, null, null, new StatisticsDto[0]), CancellationToken.None).Result;
            var second = statistics.SaveAsync(new StatisticsGroupDto("Month", 0, 1, null, null, new StatisticsDto[0]), CancellationToken.None).Result;
            // Two groups saved into the empty database come back numbered 1 and 2 in save order.
            Assert.Equal(new[] { 1, 2 }, new[] { first.StatisticsGroupId, second.StatisticsGroupId });

            // Separate reader check: timesheet 4 links through tblTimeSheetTags to tag 8. The read
            // result carries the timesheet id 4 with the tag's name, not the tag id 8.
            var source = SourceDatabase.Create(Path.Combine(root, "S.sdf"), "INSERT INTO tblTimeSheet VALUES (4)",
                "INSERT INTO tblTimeSheetTags VALUES (4, 8)", "INSERT INTO tblTag VALUES (8, 'Billable')");
            var tag = new SourceDatabaseReader(source, null).ReadTimeSheetsTags(CancellationToken.None).Single();
            Assert.Equal(4, tag.Id);
            Assert.Equal("Billable", tag.Name);
        }

        [Fact]
        public void ProtectionRoundTripsAndTryUnprotectGivesNullForBadInput()
        {
            // Forty bytes from i*37 wrapped to a byte, e.g. i=7 gives 259, which wraps to 3.
            // Base64 encoding them makes the round trip cover the full byte range.
            var clear = Convert.ToBase64String(Enumerable.Range(0, 40).Select(i => (byte)(i * 37)).ToArray());
            Assert.Equal(clear, TripleDesCipher.DecryptTripleDes(TripleDesCipher.EncryptTripleDes(clear)));
            // TryUnprotect returns null instead of throwing, both for null and for text that is
            // not valid base64.
            Assert.Null(new DataProtector().TryUnprotect(null));
            Assert.Null(new DataProtector().TryUnprotect("not base64!"));
        }

        [Fact]
        public void TimesheetStepMapsSelectedTimelinesToMigratedOnes()
        {
            var timesheet = migrated.Documents("Timesheet").Single();
            Assert.Equal("Weekly", (string)timesheet["Name"]);
            Assert.Equal(15, (int)timesheet["RoundingPrecision"]);
            // Of the selected timelines 1 and 99 only 1 exists in the source, so one key remains
            // and it must equal the key of the single migrated view timeline.
            Assert.Single(timesheet["TimelineKeys"]);
            Assert.Equal((string)migrated.Documents("ViewTimeline").Single()["TimelineKey"], (string)timesheet["TimelineKeys"][0]);
        }

        [Fact]
        public void LastActiveTagsStepWritesEachKind()
        {
            // Each last-state row becomes its own document type, with fields renamed: LastNotes
            // becomes Notes and LastTimerDurationList becomes DurationList.
            Assert.Equal("Stopwatch", (string)migrated.Documents("LastActiveTagController").Single()["ControllerName"]);
            Assert.Equal("s", (string)migrated.Documents("LastStopwatchTag").Single()["Notes"]);
            Assert.Equal("00:05:00", (string)migrated.Documents("LastTimerDurations").Single()["DurationList"][0]["Value"]);
            // The pomodoro option entry splits into WorkTag and BreakTag objects, each holding its
            // own Tags and Notes.
            var pomodoro = migrated.Documents("LastPomodoroTag").Single();
            Assert.Equal("W", (string)pomodoro["WorkTag"]["Tags"][0]);
            Assert.Equal("p", (string)pomodoro["BreakTag"]["Notes"]);
        }

        [Fact]
        public void RecentSearchesStepKeepsSearchesOfMigratedTimelines()
        {
            // The search on timeline 99 is dropped, and the one on timeline 1 gets a TimelineKey
            // in place of its numeric id.
            var searches = migrated.Documents("RecentSearches").Single()["Searches"];
            Assert.Equal("report", (string)searches.Single()["SearchText"]);
            Assert.NotNull((string)searches.Single()["TimelineKey"]);
        }

        [Fact]
        public void QuickBooksStepKeepsTheSavedValues()
        {
            // The export option entry in its own option group is copied field for field.
            var settings = migrated.Documents("QuickBooksSettings").Single();
            Assert.Equal("a.qbw", (string)settings["CompanyFile"]);
            Assert.True((bool)settings["ExportNotes"]);
        }

        [Fact]
        public void MissingRowsAreSkippedAndOnlyAnEmptyPinnedListIsWritten()
        {
            // A second migration in this test's root whose source holds only an empty pinned-tag
            // list; it must still finish with exit code 0.
            var empty = new MigratedSource(root, "INSERT INTO PinnedTags VALUES('{\"PinnedTags\":[]}')");
            Assert.Equal(0, empty.ExitCode);
            // None of the optional steps write a document when their rows are missing, tag sources
            // included.
            foreach (var type in new[] { "LastActiveTagController", "LastStopwatchTag", "LastTimerDurations", "LastPomodoroTag", "RecentSearches", "QuickBooksSettings", "StatisticsGroupDto", "Timesheet", "TagSourceInstanceDocument" })
                Assert.Empty(empty.Documents(type));
            var settings = Settings(empty);
            // The empty pinned list is written as an empty array. The absent shortcut and
            // auto-revert settings are left out altogether: the JObject indexer gives null only
            // for a missing key, not for a JSON null.
            Assert.Empty(settings["#18798"]);
            Assert.Null(settings["#18690"]);
            Assert.Null(settings["Tags.AutoRevertLastStopwatchTagSetting"]);
        }

        [Fact]
        public void TagSourcesAreSavedUnderNewIdsThenDuplicateIdsOrTheHiddenListQueryStopTheRun()
        {
            // A tag source row with DocumentId 7; inserting it twice yields two sources with the
            // same source id.
            const string tagSource = "INSERT INTO Schema_TagSources VALUES('{\"Name\":\"Projects\",\"ServiceProviderId\":\"csv\",\"DocumentId\":7}')";
            // The duplicate stops the run with an ArgumentException, and the completion flag stays
            // false.
            Assert.Equal(-1, Migrate(root, out var error, tagSource, tagSource));
            Assert.IsType<ArgumentException>(error);
            Assert.False(MigrationResult.Completed);

            // Work done before the failure remains in the .tmp target in the temp folder. Both
            // sources were saved there under new ids 1 and 2 even though they share source id 7.
            var saved = Documents(Path.Combine(root, "temp", "CyveTorCore.db.tmp"), "TagSourceInstanceDocument");
            Assert.Equal(new[] { 1, 2 }, saved.Select(document => (int)document["Id"]));
            Assert.Equal("Projects", (string)saved[0]["Name"]);

            // Start over so the next run builds a fresh source holding a single tag source.
            Directory.Delete(root, true);
            Assert.Equal(-1, Migrate(root, out error, tagSource));
            // Even a single tag source fails the full run, with a message containing the marker
            // checked here.
            Assert.Contains("#21977", error.Message);
        }

        [Fact]
        public void ServersTakeTheFirstAsDefaultAndAreRecordedButNeedADeviceNameEntry()
        {
            // Two servers, ids 4 and 9, added by one multi-row insert.
            const string servers = "INSERT INTO Server VALUES(4, 'a', NULL, NULL), (9, 'b', NULL, NULL)";
            var migration = new MigrationInfo();
            // Calls the server step directly on a reader over a fresh source, outside the migrate
            // command.
            var result = ServerSettingsMigrator.MigrateSettings(new SourceDatabaseReader(SourceDatabase.Create(Path.Combine(root, "S.sdf"), servers), null), new SourceMigrationContext(), migration, CancellationToken.None);

            // The first row's id 4 is returned as the default, both servers are returned, and both
            // source ids become keys of the server map.
            Assert.Equal(4, result.Item1);
            Assert.Equal(2, result.Item2.Length);
            Assert.Equal(new[] { 4, 9 }, migration.SourceServerIdToTargetServerIdMap.Keys);
            // The same rows run through the full command fail with an InvalidOperationException.
            Assert.Equal(-1, Migrate(root, out var error, servers));
            Assert.IsType<InvalidOperationException>(error);
        }

        [Fact]
        public void TagSourceReadMapsServerIdsAndCombinationListsNeedMigratedInstances()
        {
            // SerializedSettings is a JSON string nested in JSON, hence the doubled escaping;
            // ServerId is the number 5 inside it.
            var source = SourceDatabase.Create(Path.Combine(root, "CyveTor.sdf"),
                "INSERT INTO Schema_TagSources VALUES('{\"Name\":\"Server tags\",\"SerializedSettings\":\"{\\\"ServerId\\\":5,\\\"Url\\\":\\\"u\\\"}\",\"DocumentId\":7}')");
            var reader = new SourceDatabaseReader(source, null);
            var migration = new MigrationInfo();
            // Maps source server 5 to a target id so the reader can replace it in the settings.
            migration.SourceServerIdToTargetServerIdMap[5] = "server-5";

            var instance = reader.ReadTagSourceInstances(migration, CancellationToken.None).Single();

            // Item1 is the source DocumentId 7. The rewritten settings keep Url and carry the
            // mapped string in place of the numeric ServerId.
            Assert.Equal(7, instance.Item1);
            Assert.Equal("server-5", (string)JObject.Parse(instance.Item2.SerializedSettings)["ServerId"]);
            Assert.Equal("u", (string)JObject.Parse(instance.Item2.SerializedSettings)["Url"]);
            // With an empty instance id map, no combination list is returned.
            Assert.Empty(reader.ReadTagCombinationLists(new Dictionary<int, int>(), CancellationToken.None));
        }
    }
}
