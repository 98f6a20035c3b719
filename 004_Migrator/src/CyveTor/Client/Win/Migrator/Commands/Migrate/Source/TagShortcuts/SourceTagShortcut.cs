/*
 * Mutable holder for one tag shortcut: the tag group names, optional notes and a single key
 * character.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        private string[] tagGroups;

        private string notes;

        /// <summary>
        /// Stored as a char, not a string; it is '\0' until set.
        /// </summary>
        private char key;

        public string[] TagGroups
        {
            get
            {
                return tagGroups;
            }
            set
            {
                tagGroups = value;
            }
        }

        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        public char Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
    }
}
