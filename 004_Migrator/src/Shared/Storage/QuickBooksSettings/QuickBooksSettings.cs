using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// The QuickBooks export settings, kept as the JSON properties they were saved with.
    /// </summary>
    public class QuickBooksSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
