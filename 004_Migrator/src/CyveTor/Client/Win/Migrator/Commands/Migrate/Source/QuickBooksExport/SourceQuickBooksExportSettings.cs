using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The 'QuickBooksExport'/'Settings' option value, kept as the JSON properties it holds.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
