/*
 * Mutable holder for one tag source instance. It holds a service provider id, a name, starting
 * tags, an approval flag, settings kept as a serialized string and a document id. Every property
 * is a plain get/set over its field with no checks.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceDocument
    {
        private string serviceProviderId;

        private string name;

        /// <summary>
        /// The array is stored and returned by reference, so a caller that changes its elements
        /// also changes this document's starting tags.
        /// </summary>
        private string[] startingTags;

        /// <summary>
        /// False until set.
        /// </summary>
        private bool isApprovedTagSource;

        /// <summary>
        /// Kept as one opaque string; nothing here parses or checks it.
        /// </summary>
        private string serializedSettings;

        private int documentId;

        public string ServiceProviderId
        {
            get
            {
                return serviceProviderId;
            }
            set
            {
                serviceProviderId = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string[] StartingTags
        {
            get
            {
                return startingTags;
            }
            set
            {
                startingTags = value;
            }
        }

        public bool IsApprovedTagSource
        {
            get
            {
                return isApprovedTagSource;
            }
            set
            {
                isApprovedTagSource = value;
            }
        }

        public string SerializedSettings
        {
            get
            {
                return serializedSettings;
            }
            set
            {
                serializedSettings = value;
            }
        }

        public int DocumentId
        {
            get
            {
                return documentId;
            }
            set
            {
                documentId = value;
            }
        }
    }
}
