/*
 * Describes one source database. The identifying values are fixed by the constructor, while
 * UserName, IsShared and DynamicSettings stay null until they are assigned afterwards.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceDatabaseSettings
    {
        public string DatabaseId { get; }
        public string InstanceName { get; }
        /// <summary>
        /// Nullable, so an unknown value stays distinct from false.
        /// </summary>
        public bool? IsDefaultInstanceName { get; }
        public string UserName { get; set; }
        public bool? IsShared { get; set; }
        public Oblatix.CyveTor.Shared.DynamicSettings DynamicSettings { get; set; }

        public SourceDatabaseSettings(string databaseId, string instanceName, bool? isDefaultInstanceName)
        {
            DatabaseId = databaseId;
            InstanceName = instanceName;
            IsDefaultInstanceName = isDefaultInstanceName;
        }
    }
}
