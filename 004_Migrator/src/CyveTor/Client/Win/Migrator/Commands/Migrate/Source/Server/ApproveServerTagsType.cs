/*
 * Declares three levels, None, Warn and Strict, numbered 0 to 2 in order.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType
    {
        None,
        Warn,
        Strict
    }
}
