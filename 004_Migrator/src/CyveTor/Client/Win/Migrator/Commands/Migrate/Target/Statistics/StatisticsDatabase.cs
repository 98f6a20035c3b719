using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public partial class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // Stored groups keep a caller-supplied id; a new group (id zero) is given the next one.
            // The name is reduced to a hash to form a unique key, so two groups can never share a
            // name.
            this.documentDatabase.Configure(DocumentConfiguration.Create<StatisticsGroupDto>()
                .SetPrimaryKey(x => x.StatisticsGroupId, autoIncrement: true)
                .SetCompositeUniqueKey(x => x.Name, key => Hash(JsonCompress(key)))
                .SetUpdatedUtcTime(x => x.UpdatedUtcTime, false)
                .SetTimestamp(x => x.Timestamp)
                .Map((x, m) => x.SetMetadata(Convert.ToInt32(m.PrimaryKey), m.Timestamp, m.UpdatedUtcTime)));
        }
        
        /// <summary>
        /// An id of zero marks a group never stored, so it is created; any other id is treated as
        /// an existing group and updated.
        /// </summary>
        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            if (statisticsGroup.StatisticsGroupId == 0)
                return await documentDatabase.CreateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
            return await documentDatabase.UpdateAsync(statisticsGroup, cancellationToken).ConfigureAwait(false);
        }
    }
}
