/*
 * Creates SQLite files with the schema the migrator's source reader queries, for tests that need a
 * source database on disk. Create opens the file, runs every CREATE TABLE in Tables and then any
 * caller statements on one connection. It returns the path, so the call can sit inline wherever
 * the path is needed. The connection is disposed before Create returns, so the test can copy, move
 * or open the file straight away.
 */
using System.IO;
using Mono.Data.Sqlite;

namespace Migrator.Tests
{
    /// <summary>
    /// Makes a source database as the SQL Server Compact stand-in reads it: a SQLite file with the
    /// tables that the source reader queries, empty unless a test adds rows.
    /// </summary>
    public static class SourceDatabase
    {
        /// <summary>
        /// Each entry runs as given, in order. Declared types such as BIT and DATETIME are accepted
        /// by SQLite, which stores values by type affinity, so they do not restrict what inserted
        /// rows hold. Names such as Group, Name or Timestamp are bracket-quoted because some of
        /// them are SQL keywords.
        /// </summary>
        private static readonly string[] Tables =
        {
            "CREATE TABLE DatabaseSettings(Data TEXT)",
            "CREATE TABLE Timelines(Id INT, ShortKey TEXT, ActivityType INT, [Name] TEXT)",
            "CREATE TABLE Folders(Id INT, ShortKey TEXT, [Name] TEXT, TimelineId INT, [Guid] TEXT, IsBlacklisted BIT, BackupGuid TEXT)",
            "CREATE TABLE Folder(Id INT, [Name] TEXT, ViewPath INT, Parent TEXT)",
            "CREATE TABLE ActivityGroups(Id INT, ShortKey TEXT, FolderId INT, TimelineId INT, [Timestamp] DATETIME)",
            "CREATE TABLE ActivityGroupLists(Id INT, ActivityGroupId INT, TimelineId INT)",
            "CREATE TABLE Activities(Id INT, ShortKey TEXT, [Timestamp] DATETIME, Duration TEXT, [Group] INT, ParentActivity INT, UserEditTime DATETIME, CreationTime DATETIME, LastActivityTime DATETIME, Tags TEXT, TimelineId INT, ActivityId INT, ActivityNameId INT, GroupId INT, StartTimeBookmarkId INT, EndTimeBookmarkId INT, MergeTypeCode INT, ExpirationDate TEXT)",
            "CREATE TABLE ActivityNames(ActivityNameId INT, [Name] TEXT)",
            "CREATE TABLE TimeBookmarks(TimeBookmarkId INT, Utc BIGINT, Offset BIGINT)",
            "CREATE TABLE Groups(GroupId INT, TimelineId INT, GroupListId INT, [Guid] TEXT, UserId TEXT, [Name] TEXT, Label INT, Color INT, LastUpdated DATETIME, Priority_ TEXT, IdleGap TEXT, ApprovalInterval BIT, GroupUsage BIT, IsTag BIT)",
            "CREATE TABLE GroupLists(GroupListId INT, [Name] TEXT, SequenceCode INT, GroupListTypeCode INT)",
            "CREATE TABLE GroupStatistics([Key] TEXT, TagGroupIds TEXT, Id INT, DailyStats TEXT, YearStats TEXT, MonthStats TEXT, WeekStats TEXT)",
            "CREATE TABLE TopStatistics(Id INT, Type INT, TopDaily TEXT, TopMonthly TEXT, TopWeekly TEXT, TopYearly TEXT, LatestAvailable TEXT, [Name] TEXT, DateFrom DATETIME, DateTo DATETIME, DurationInSec BIGINT, TagGroupId INT, LimitByTagId INT, GroupStatisticsKey TEXT)",
            "CREATE TABLE GroupStatisticsGroups(Id BIGINT, [Name] TEXT, Groups TEXT)",
            "CREATE TABLE Statistics(Id INT, Type INT, DailyStats TEXT, YearStats TEXT, MonthStats TEXT, WeekStats TEXT)",
            "CREATE TABLE StatisticsGroups(Id BIGINT, [Name] TEXT, Groups TEXT)",
            "CREATE TABLE TimeSheets(ShortKey TEXT, TimelineId INT, Content TEXT)",
            "CREATE TABLE Shortcuts(Id INT, Shortcut TEXT, Tag TEXT)",
            "CREATE TABLE PinnedTags(JsonData TEXT)",
            "CREATE TABLE LastActiveTag(JsonData TEXT)",
            "CREATE TABLE LastStopwatchTag(JsonData TEXT)",
            "CREATE TABLE LastTimerDurations(JsonData TEXT)",
            "CREATE TABLE OptionEntry([Category] TEXT, [Name] TEXT, [Value] TEXT)",
            "CREATE TABLE TagSourceInstanceDocument(Id INT, SourceId INT, InstanceId INT, DocumentVersionId BIGINT, [Timestamp] DATETIME, GeneratedDocumentId BIGINT, IsDeleted BIT)",
            "CREATE TABLE TagSourceInstanceCacheDocument(Id INT, SourceId INT, InstanceId INT, DocumentVersionId BIGINT, [Timestamp] DATETIME, GeneratedDocumentId BIGINT, IsDeleted BIT)",
            "CREATE TABLE Server(Id INT, [Name] TEXT, CreatedDate DATETIME, ModifiedDate DATETIME)",
            "CREATE TABLE ServerDocument(Id INT, ServerId INT, DocumentVersionId BIGINT, [Timestamp] DATETIME, GeneratedDocumentId BIGINT, IsDeleted BIT)",
            "CREATE TABLE TimelineShare(Id INT, Token TEXT, [Name] TEXT, Email TEXT, Access BIGINT, TimelineId BIGINT, CreatedDate DATETIME, ModifiedDate DATETIME, LastSeenDate DATETIME)",
            "CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocument(Id INT, FreshBooksProjectId BIGINT, [Day] DATETIME, IsDeleted BIT, DocumentVersionId BIGINT, GeneratedDocumentId BIGINT, [Timestamp] DATETIME)",
            "CREATE TABLE SystemSequence([Name] TEXT, [Value] INT)",
            "CREATE TABLE tblStatistics(clientId INT, endTime INT, idleState INT, screenshotPiece_ScreenshotId INT, sessionStarted DATETIME, startTime DATETIME, tagId INT, totalDuration BIGINT)",
            "CREATE TABLE tblTimeSheet(TimeSheetId INT)",
            "CREATE TABLE tblTimeSheetTags(TimeSheetTagsTimesheetId INT, TimeSheetTagsTagId INT)",
            "CREATE TABLE tblTag(TagId INT, Tag TEXT)",
            "CREATE TABLE Schema_TimeSheets(str TEXT)",
            "CREATE TABLE Schema_TagShortcuts(str TEXT)",
            "CREATE TABLE Schema_TagSources(str TEXT)",
            "CREATE TABLE ItemDocument([Document] TEXT, ItemId TEXT, [State] INT, ScopeId INT, LocalGuid TEXT, ParentLocalGuid TEXT, CreationUtcTimeTicks BIGINT, LastUpdateUtcTimeTicks BIGINT)",
        };

        /// <summary>
        /// Caller statements run after the tables exist, so they can be INSERTs into them. The
        /// tables are created without IF NOT EXISTS, so calling Create on a file that already holds
        /// them throws on the first statement.
        /// </summary>
        public static string Create(string path, params string[] statements)
        {
            // Opening the connection does not make the folder, so it is made first; StartTests,
            // for example, puts a source in a folder that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The connection string is only the file path; opening it creates the file when it is
            // missing.
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (var sql in Tables)
                    Execute(connection, sql);
                // A failing statement throws out of Create, and the using block still disposes the
                // connection.
                foreach (var sql in statements)
                    Execute(connection, sql);
            }
            return path;
        }

        /// <summary>
        /// Each statement gets its own command, disposed after it runs. ExecuteNonQuery reads no
        /// rows, so only statements that change the database belong here.
        /// </summary>
        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
