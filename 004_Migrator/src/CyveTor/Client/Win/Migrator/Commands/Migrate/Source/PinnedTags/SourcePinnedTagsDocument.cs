/*
 * Wraps the array of pinned tags read as one document, storing that array as given without
 * copying.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    public class SourcePinnedTagsDocument
    {
        private readonly SourcePinnedTag[] _pinnedTags;
        public SourcePinnedTag[] PinnedTags => _pinnedTags;

        public SourcePinnedTagsDocument(SourcePinnedTag[] pinnedTags)
        {
            _pinnedTags = pinnedTags;
        }
    }
}
