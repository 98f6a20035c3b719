/*
 * Does for the two document types what ComputerUsageKeys does for computer-usage keys. The public
 * fields hold encoded forms of the web-site and file type names. The lookups resolve an encoded
 * form to the type name and then to "CyveTor.Browser" or "CyveTor.Document", or to null.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.DocumentTracking;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class DocumentFolderKeys
    {
        private static readonly string _webSitesKey = DocumentTypes.WebSite;
        private static readonly string _filesKey = DocumentTypes.File;

        /// <summary>
        /// Encoded with the Encode extension, whereas GetKeyHashFromKey calls Hash.Encode directly.
        /// </summary>
        public static readonly string WebSites = _webSitesKey.Encode();
        public static readonly string Files = _filesKey.Encode();

        /// <summary>
        /// Relies on textual initialization order: WebSites and Files are set above, so neither key
        /// is null when this runs.
        /// </summary>
        private static readonly Dictionary<string, string> _keyToDisplayKey = new Dictionary<string, string>
        {
            { WebSites, _webSitesKey },
            { Files , _filesKey}
        };

        private static readonly Dictionary<string, string> _displayKeyToDisplayName = new Dictionary<string, string>
        {
            {_webSitesKey , "CyveTor.Browser"},
            {_filesKey , "CyveTor.Document"}
        };

        private static readonly Dictionary<string, string> _keyHashToDisplayKey = _keyToDisplayKey.ToDictionary(kv => kv.Key, kv => kv.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            string key;
            _keyHashToDisplayKey.TryGetValue(keyHash, out key);
            return key;
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var displayKey = GetDisplayKeyFromKeyHash(keyHash);
            return displayKey == null ? null : _displayKeyToDisplayName.GetValueOrDefault(displayKey);
        }

        public static string GetKeyHashFromKey(string key)
        {
            return global::Shared.Storage.Hash.Encode(key);
        }
    }
}
