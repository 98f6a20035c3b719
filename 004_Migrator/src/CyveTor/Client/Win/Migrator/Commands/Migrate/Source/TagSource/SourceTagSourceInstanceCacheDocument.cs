/*
 * Mutable holder for one cached tag source instance: its tag items, a timestamp kept as a string,
 * and the id of the instance.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceCacheDocument
    {
        private SourceTagSourceItem[] tags;

        /// <summary>
        /// Stored as text; nothing here parses or checks its format, so any string, including null,
        /// is accepted.
        /// </summary>
        private string timestamp;

        private int tagSourceInstanceId;

        public SourceTagSourceItem[] Tags
        {
            get
            {
                return tags;
            }
            set
            {
                tags = value;
            }
        }

        public string Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }

        public int TagSourceInstanceId
        {
            get
            {
                return tagSourceInstanceId;
            }
            set
            {
                tagSourceInstanceId = value;
            }
        }
    }
}
