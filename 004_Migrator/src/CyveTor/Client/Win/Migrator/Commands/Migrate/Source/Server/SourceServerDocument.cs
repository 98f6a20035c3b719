/*
 * A document row from the source database, tied to a server by ServerId. It holds a version id, an
 * optional timestamp and generated document id, a deleted flag and an item id.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceServerDocument
    {
        public int Id { get; set; }
        public int ServerId { get; set; }
        public long DocumentVersionId { get; set; }
        public DateTime? Timestamp { get; set; }
        /// <summary>
        /// Null when no generated document id was stored.
        /// </summary>
        public long? GeneratedDocumentId { get; set; }
        public bool IsDeleted { get; set; }
        public string ItemId { get; set; }
    }
}
