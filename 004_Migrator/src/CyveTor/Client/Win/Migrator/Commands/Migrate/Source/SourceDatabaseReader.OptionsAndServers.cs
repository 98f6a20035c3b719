/*
 * Reads settings and table rows out of a SQL Server Compact source database for migration.
 * Single-value options are stored as JSON text in OptionEntry rows and come back as typed objects,
 * or null when the scalar query yields null. Whole tables are streamed as lazily built Source*
 * objects in Id order. Each public method opens its own connection through OpenConnection and
 * disposes it when the method returns or its enumeration ends, so no connection is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using Oblatix.CyveTor.Common.Logging;
using Oblatix.CyveTor.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Selects the single JSON value stored under category 'CyveTor' and name
        /// 'LastPomodoroTag', then deserializes it with the shared JSON settings.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            const string query = "SELECT [Value] FROM [OptionEntry] WHERE [Category] = 'CyveTor' AND [Name] = 'LastPomodoroTag'";

            using var loggerScope = LogHelper.Global.CreateScope();
            // The connection is disposed when the method returns, including when deserialization
            // throws.
            using var connection = this.OpenConnection(cancellationToken);
            // Checks cancellation again after opening, because Open can take a while before the
            // query runs.
            cancellationToken.ThrowIfCancellationRequested();

            var json = connection.ExecuteScalar<string>(query);
            // When ExecuteScalar gives null, nothing is passed to the JSON deserializer and the
            // caller gets null instead of an object.
            if (json == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceLastPomodoroTag>(json, JsonSettingsProvider.Settings);
        }

        /// <summary>
        /// Same pattern as GetLastPomodoroTag, but for the 'RecentSearches' option entry.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            const string query = "SELECT [Value] FROM [OptionEntry] WHERE [Category] = 'CyveTor' AND [Name] = 'RecentSearches'";

            using var loggerScope = LogHelper.Global.CreateScope();
            using var connection = this.OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            var json = connection.ExecuteScalar<string>(query);
            if (json == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceRecentSearches>(json, JsonSettingsProvider.Settings);
        }

        /// <summary>
        /// Same pattern, but under the 'QuickBooksExport' category with the name 'Settings'.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            const string query = "SELECT [Value] FROM [OptionEntry] WHERE [Category] = 'QuickBooksExport' AND [Name] = 'Settings'";

            using var loggerScope = LogHelper.Global.CreateScope();
            using var connection = this.OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            var json = connection.ExecuteScalar<string>(query);
            if (json == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(json, JsonSettingsProvider.Settings);
        }

        /// <summary>
        /// Because this is an iterator, nothing runs when it is called. The connection opens and
        /// the cancellation token is checked only on the first MoveNext, and each new enumeration
        /// opens a new connection.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            const string query =
                @"SELECT [Id], [Name], [CreatedDate], [ModifiedDate]
  FROM [Server]
ORDER BY [Id]";

            // The connection stays open while the caller enumerates and is disposed when the
            // foreach finishes or the enumerator is disposed early.
            using var connection = this.OpenConnection(cancellationToken);
            foreach (var dbValue in connection.QueryReader<object[]>(query))
            {
                // The array indexes follow the column order of the SELECT, so adding or reordering
                // columns in the query means updating these indexes too.
                yield return new SourceServer
                {
                    Id = (int)dbValue[0],
                    Name = (string)dbValue[1],
                    CreatedDate = (DateTime?)dbValue[2],
                    ModifiedDate = (DateTime?)dbValue[3],
                };
            }
        }

        /// <summary>
        /// Streams ServerDocument rows in Id order. ServerId links each row to a row from
        /// GetServers.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            const string query =
                @"SELECT [Id], [ServerId], [DocumentVersionId], [Timestamp], [GeneratedDocumentId], [IsDeleted]
  FROM [ServerDocument]
ORDER BY [Id]";

            using var connection = this.OpenConnection(cancellationToken);
            foreach (var dbValue in connection.QueryReader<object[]>(query))
            {
                // DocumentVersionId and IsDeleted are cast to non-nullable types, while Timestamp
                // and GeneratedDocumentId are cast to nullable ones.
                yield return new SourceServerDocument
                {
                    Id = (int)dbValue[0],
                    ServerId = (int)dbValue[1],
                    DocumentVersionId = (long)dbValue[2],
                    Timestamp = (DateTime?)dbValue[3],
                    GeneratedDocumentId = (long?)dbValue[4],
                    IsDeleted = (bool)dbValue[5],
                };
            }
        }

        /// <summary>
        /// Streams TimelineShare rows in Id order. Access and TimelineId are read as 64-bit
        /// integers.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            const string query =
                @"SELECT [Id], [Token], [Name], [Email], [Access], [TimelineId], [CreatedDate], [ModifiedDate], [LastSeenDate]
  FROM [TimelineShare]
ORDER BY [Id]";

            using var connection = this.OpenConnection(cancellationToken);
            foreach (var dbValue in connection.QueryReader<object[]>(query))
            {
                yield return new SourceTimelineShare
                {
                    Id = (int)dbValue[0],
                    Token = (string)dbValue[1],
                    Name = (string)dbValue[2],
                    Email = (string)dbValue[3],
                    Access = (long)dbValue[4],
                    TimelineId = (long)dbValue[5],
                    CreatedDate = (DateTime?)dbValue[6],
                    ModifiedDate = (DateTime?)dbValue[7],
                    LastSeenDate = (DateTime?)dbValue[8],
                };
            }
        }

        /// <summary>
        /// Streams FreshBooks per-project daily document rows in Id order. Note that the column
        /// order here differs from GetServerDocuments.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            const string query =
                @"SELECT [Id], [FreshBooksProjectId], [Day], [IsDeleted], [DocumentVersionId], [GeneratedDocumentId], [Timestamp]
  FROM [FreshBooksDailyTimeEntryPerProjectDocument]
ORDER BY [Id]";

            using var connection = this.OpenConnection(cancellationToken);
            foreach (var dbValue in connection.QueryReader<object[]>(query))
            {
                // Unlike in GetServerDocuments, Timestamp is cast to a non-nullable DateTime here,
                // and Day is too.
                yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument
                {
                    Id = (int)dbValue[0],
                    FreshBooksProjectId = (long)dbValue[1],
                    Day = (DateTime)dbValue[2],
                    IsDeleted = (bool)dbValue[3],
                    DocumentVersionId = (long)dbValue[4],
                    GeneratedDocumentId = (long?)dbValue[5],
                    Timestamp = (DateTime)dbValue[6],
                };
            }
        }

        /// <summary>
        /// Returns the stored Value of the SystemSequence row whose Name matches sequenceName,
        /// using a parameter rather than string concatenation.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            const string query = @"SELECT [Value] FROM [SystemSequence] WHERE [Name] = @name";

            // Tags every log entry in this scope with the requested sequence name.
            using var loggerScope = LogHelper.Global.CreateScope().WithProperty("sequenceName", sequenceName);

            using var connection = this.OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // The key "name" binds to the @name placeholder in the query.
            return connection.ExecuteScalar<int?>(query, new KeyValuePair<string, object>("name", sequenceName));
        }

        /// <summary>
        /// Creates and opens a connection from this reader's connectionString. The caller owns the
        /// returned connection and must dispose it.
        /// </summary>
        private SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using var loggerScope = LogHelper.Global.CreateScope();

            // Checks cancellation before any connection object is created, so a cancelled call
            // allocates nothing.
            cancellationToken.ThrowIfCancellationRequested();
            var connection = new SqlCeConnection(this.connectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                // If Open fails, the connection is disposed before the exception is rethrown, so a
                // failed open never leaves an unreleased connection behind.
                connection.Dispose();
                throw;
            }

            return connection;
        }
    }
}
