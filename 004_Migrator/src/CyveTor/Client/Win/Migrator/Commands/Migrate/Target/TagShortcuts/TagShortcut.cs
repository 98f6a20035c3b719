/*
 * A tag shortcut for the target: one key character bound to tag groups and notes, none of which
 * can change after construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public class TagShortcut
    {
        public string[] TagGroups { get; }
        public string Notes { get; }
        public char Key { get; }

        public TagShortcut(string[] tagGroups, string notes, char key)
        {
            TagGroups = tagGroups;
            Notes = notes;
            Key = key;
        }
    }
}
