/*
 * Holds one source timeline as an immutable record of id, type name, display name and order,
 * generic and source type names, source address, update interval and text data. The short
 * constructor takes a key and display name, leaves display order and update interval at 0, and
 * leaves the other fields null. Key reads the type name back. ResolveCode maps a handful of
 * integer codes to fixed negative results.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceTimeline
    {
        private readonly int timelineId;

        private readonly string typeName;

        private readonly string displayName;

        private readonly int displayOrder;

        private readonly string genericTypeName;

        private readonly string sourceTypeName;

        private readonly string sourceAddress;

        private readonly int updateInterval;

        private readonly string textData;

        public int TimelineId
        {
            get
            {
                return timelineId;
            }
        }

        public string TypeName
        {
            get
            {
                return typeName;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        public int DisplayOrder
        {
            get
            {
                return displayOrder;
            }
        }

        public string GenericTypeName
        {
            get
            {
                return genericTypeName;
            }
        }

        public string SourceTypeName
        {
            get
            {
                return sourceTypeName;
            }
        }

        public string SourceAddress
        {
            get
            {
                return sourceAddress;
            }
        }

        public int UpdateInterval
        {
            get
            {
                return updateInterval;
            }
        }

        public string TextData
        {
            get
            {
                return textData;
            }
        }

        /// <summary>
        /// The full constructor stores every value as given, without validation.
        /// </summary>
        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
        {
            this.timelineId = timelineId;
            this.typeName = typeName;
            this.displayName = displayName;
            this.displayOrder = displayOrder;
            this.genericTypeName = genericTypeName;
            this.sourceTypeName = sourceTypeName;
            this.sourceAddress = sourceAddress;
            this.updateInterval = updateInterval;
            this.textData = textData;
        }

        /// <summary>
        /// A row of the Timelines table, whose short key is also its type name.
        /// </summary>
        public SourceTimeline(int timelineId, string key, int timelineType, string displayName)
            : this(timelineId, key, displayName, 0, null, null, null, 0, null)
        {
        }

        /// <summary>
        /// Key is not a separate field; it always returns TypeName. A timeline built with the short
        /// constructor therefore returns the key it was given.
        /// </summary>
        public string Key => TypeName;

        /// <summary>
        /// Fixed lookup: 112 gives -18, 118 gives -23, 119 gives -19, 120 gives -30 and 121 gives
        /// -26. For example, ResolveCode(120) returns -30, while a code between the listed ones,
        /// such as 113, falls through to the default.
        /// </summary>
        internal static int ResolveCode(int code)
        {
            switch (code)
            {
                case 112:
                    return -18;
                case 118:
                    return -23;
                case 119:
                    return -19;
                case 120:
                    return -30;
                case 121:
                    return -26;
                // Any code not listed above yields -1, including 113 to 117 and every value above
                // 121 or below 112.
                default:
                    return -1;
            }
        }
    }
}
