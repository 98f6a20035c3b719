/*
 * Mutable settings holder with a single server id, which stays 0 until set.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceServerTagSourceSettings
    {
        private int serverId;

        public int ServerId
        {
            get
            {
                return serverId;
            }
            set
            {
                serverId = value;
            }
        }
    }
}
