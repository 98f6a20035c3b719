/*
 * Streams typed objects out of a source database in which each of three tables holds one JSON
 * document per row in its str column. Each method is a lazy iterator: nothing runs until the
 * caller starts enumerating. It then opens its own connection inside a profiling scope, runs a
 * fixed query and deserializes each row with the shared JSON settings as that row is requested.
 * Enumerating the same result twice runs the query again on a new connection.
 */
using System;
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Tags;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> GetTimeSheets(CancellationToken cancellationToken)
        {
            // As this is an iterator, the check runs on the first MoveNext, not when GetTimeSheets
            // is called; afterwards the token only reaches OpenConnection, so it is not checked
            // between rows.
            cancellationToken.ThrowIfCancellationRequested();
            string sql = "SELECT str FROM Schema_TimeSheets";
            // The scope from ProfileScope.Begin and the connection are both released together
            // when enumeration ends, including early exit from a foreach.
            using (ProfileScope.Begin(ResourceLoader.LookupString(23253), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var timeSheets = CommandFactory.ExecuteRows(connection, sql);
                foreach (object[] timeValues in timeSheets)
                {
                    // Only column zero is read, matching the single selected column, and
                    // Convert.ToString turns that value into the JSON text.
                    string serializedTimeSheet = Convert.ToString(timeValues[0], null);
                    // Deserialization happens per yielded item, so a malformed row throws partway
                    // through enumeration after earlier items were already handed to the caller.
                    yield return JsonConvert.DeserializeObject<SourceTimeSheet>(serializedTimeSheet, JsonSettings.Default);
                }
            }
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The table name is fixed, so no caller input enters the query text.
            string sql = "SELECT str FROM Schema_TagShortcuts";
            using (ProfileScope.Begin(ResourceLoader.LookupString(23246), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var sourceTagShortcuts = CommandFactory.ExecuteRows(connection, sql);
                foreach (object[] sourceTagShortcutValues in sourceTagShortcuts)
                {
                    string serializedSourceTagShortcut = Convert.ToString(sourceTagShortcutValues[0], null);
                    yield return JsonConvert.DeserializeObject<SourceTagShortcut>(serializedSourceTagShortcut, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Uses the same deferred, per-row pattern as the two methods above, with the same
        /// cancellation timing.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string sql = "SELECT str FROM Schema_TagSources";
            using (ProfileScope.Begin(ResourceLoader.LookupString(21919), null))
            using (var connection = OpenConnection(cancellationToken))
            {
                var sourceTagSources = CommandFactory.ExecuteRows(connection, sql);
                foreach (object[] sourceTagValues in sourceTagSources)
                {
                    string serializedSourceTagSourceInstanceDocument = Convert.ToString(sourceTagValues[0], null);
                    yield return JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(serializedSourceTagSourceInstanceDocument, JsonSettings.Default);
                }
            }
        }
    }
}
