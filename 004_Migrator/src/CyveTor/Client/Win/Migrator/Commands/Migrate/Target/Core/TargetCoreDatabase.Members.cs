/*
 * Writes to the target database. The constructor registers the ViewTimeline document layout on the
 * document database. ExecuteAsync runs one parameterized statement inside a transaction the caller
 * supplies, wrapped in a profiling block named after this class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        public TargetCoreDatabase(SqlDocumentDatabase documentDb, ISqlTimelineDatabaseProvider timelineProvider)
        {
            this.documentDb = documentDb;
            this.timelineProvider = timelineProvider;
            // Sets TimelineId as the primary key of the ViewTimeline documents and maps their
            // Timestamp and UpdatedUtcTime fields.
            documentDb.Configure(DocumentConfiguration.Create<ViewTimeline>()
                .SetPrimaryKey(x => x.TimelineId, true)
                .SetTimestamp(x => x.Timestamp)
                .SetUpdatedUtcTime(x => x.UpdatedUtcTime, false));
        }

        /// <summary>
        /// The block name is the class name followed by the given name, for example
        /// TargetCoreDatabase.ExecuteAsync.
        /// </summary>
        private static IDisposable ProfileBlock(string name) => Log.ProfileBlock(nameof(TargetCoreDatabase) + "." + name, null);

        /// <summary>
        /// Runs a statement on the target inside the transaction, with the value as its @Value
        /// parameter.
        /// </summary>
        public Task<int> ExecuteAsync(IDatabaseTransaction transaction, string sql, int value, CancellationToken cancellationToken)
        {
            using (ProfileBlock("ExecuteAsync"))
            {
                return transaction.ExecuteNonQueryAsync(sql, new[] { DbQueryParameter.Create("Value", value) }, cancellationToken);
            }
        }
    }
}
