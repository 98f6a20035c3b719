/*
 * A static property holds one process-wide flag recording whether migration completed.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrationResult
    {
        public static bool Completed { get; set; }
    }
}
