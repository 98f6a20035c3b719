/*
 * Holds one source group as an immutable record of id, name, color, two icon byte arrays, an
 * optional folder, text data, key and two flags. No value can change after construction.
 * WithoutFolder is the only way to get a variant: it returns a new group that differs only in
 * having no folder.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        private readonly int groupId;

        private readonly string displayName;

        private readonly int color;

        /// <summary>
        /// Icon arrays are stored and returned by reference, not copied. A caller that writes into
        /// Icon16 or Icon32 changes the bytes seen through this group and through any copy made by
        /// WithoutFolder.
        /// </summary>
        private readonly byte[] icon16;

        private readonly byte[] icon32;

        /// <summary>
        /// Null means the group is in no folder; WithoutFolder sets exactly this value to detach a
        /// group.
        /// </summary>
        private readonly int? folderId;

        private readonly string textData;

        private readonly string key;

        private readonly bool deleteWhenNotUsed;

        private readonly bool skipColor;

        public int GroupId
        {
            get
            {
                return groupId;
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

        public byte[] Icon16
        {
            get
            {
                return icon16;
            }
        }

        public byte[] Icon32
        {
            get
            {
                return icon32;
            }
        }

        public int? FolderId
        {
            get
            {
                return folderId;
            }
        }

        public string TextData
        {
            get
            {
                return textData;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
        }

        public bool DeleteWhenNotUsed
        {
            get
            {
                return deleteWhenNotUsed;
            }
        }

        public bool SkipColor
        {
            get
            {
                return skipColor;
            }
        }

        /// <summary>
        /// Takes values as given, with no checks, so null names, keys, text data or icons are kept
        /// as null.
        /// </summary>
        public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor)
        {
            this.groupId = groupId;
            this.displayName = displayName;
            this.color = color;
            this.icon16 = icon16;
            this.icon32 = icon32;
            this.folderId = folderId;
            this.textData = textData;
            this.key = key;
            this.deleteWhenNotUsed = deleteWhenNotUsed;
            this.skipColor = skipColor;
        }

        /// <summary>
        /// Builds a new group with FolderId null and passes every other value through. The original
        /// is left unchanged, and the copy shares the same icon arrays.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, null, TextData, Key, DeleteWhenNotUsed, SkipColor);
        }
    }
}
