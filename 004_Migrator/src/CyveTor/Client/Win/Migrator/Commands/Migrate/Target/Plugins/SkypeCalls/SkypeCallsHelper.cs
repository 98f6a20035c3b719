/*
 * Gives Skype call timelines a fixed target schema name and always reports success; nothing else
 * changes.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            {
                schemaName = "CyveTor.Plugins.SkypeCalls";
            }
            return true;
        }
    }
}
