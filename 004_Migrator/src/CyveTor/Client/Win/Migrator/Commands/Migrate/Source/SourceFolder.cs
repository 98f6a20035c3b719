/*
 * Holds one source folder as an immutable record: id, display name, color and key are fixed by the
 * constructor and can only be read back through the getters.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        private readonly int folderId;

        private readonly string displayName;

        private readonly int color;

        private readonly string key;

        public int FolderId
        {
            get
            {
                return folderId;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        public int Color
        {
            get
            {
                return color;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Stores the arguments as given, without checks, so a null displayName or key is kept and
        /// returned as null.
        /// </summary>
        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            this.folderId = folderId;
            this.displayName = displayName;
            this.color = color;
            this.key = key;
        }
    }
}
