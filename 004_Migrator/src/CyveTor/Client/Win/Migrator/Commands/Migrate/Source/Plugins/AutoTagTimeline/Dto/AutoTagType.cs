/*
 * Declares three tag modes in listed order: Regular is 0, Absorb 1, Append 2.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum AutoTagType
    {
        Regular,
        Absorb, Append
    }
}
