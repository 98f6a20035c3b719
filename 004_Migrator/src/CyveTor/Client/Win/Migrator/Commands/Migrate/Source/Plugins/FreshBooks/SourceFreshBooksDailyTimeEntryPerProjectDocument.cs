/*
 * A plain data holder with no logic: one document per FreshBooks project and day, with its
 * deletion flag, version id, optional generated document id and timestamps.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public int Id { get; set; }
        public long FreshBooksProjectId { get; set; }
        public DateTime Day { get; set; }
        public bool IsDeleted { get; set; }
        public long DocumentVersionId { get; set; }
        public long? GeneratedDocumentId { get; set; }
        public DateTime Timestamp { get; set; }
        public long LastUpdateUtcTimeTicks { get; set; }
    }
}
