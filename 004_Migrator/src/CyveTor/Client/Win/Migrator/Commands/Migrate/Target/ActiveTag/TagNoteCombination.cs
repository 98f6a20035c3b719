/*
 * Pairs a tag array with a notes string. Both are set once, though the array's elements can still
 * be changed.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class TagNoteCombination
    {
        public string[] Tags { get; }
        public string Notes { get; }

        public TagNoteCombination(string[] tags, string notes)
        {
            Tags = tags;
            Notes = notes;
        }
    }
}
