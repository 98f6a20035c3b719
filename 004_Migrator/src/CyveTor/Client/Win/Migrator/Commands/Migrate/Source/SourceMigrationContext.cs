namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Handed to the server-settings conversion as its reporter.
    /// </summary>
    public class SourceMigrationContext : p
    {
    }
}
