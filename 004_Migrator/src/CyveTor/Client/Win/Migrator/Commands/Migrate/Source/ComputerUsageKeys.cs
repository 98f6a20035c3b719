/*
 * Maps between the Hash.Encode forms of four fixed computer-usage keys, their readable
 * "CyveTor/..." keys and their dotted display names. The public fields hold the encoded forms. The
 * lookups go from an encoded form to the readable key, then from that key to the display name, and
 * return null for anything outside the four.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        private const string _prefix = "CyveTor/";
        private const string _activeKey = "CyveTor/Active";
        private const string _awayKey = "CyveTor/Away";
        private const string _sessionLockedKey = "CyveTor/SessionLocked";
        private const string _powerOffKey = "CyveTor/PowerOff";

        public static readonly string Active = global::Shared.Storage.Hash.Encode(_activeKey);
        public static readonly string Away = global::Shared.Storage.Hash.Encode(_awayKey);
        public static readonly string SessionLocked = global::Shared.Storage.Hash.Encode(_sessionLockedKey);
        public static readonly string PowerOff= global::Shared.Storage.Hash.Encode(_powerOffKey);

        /// <summary>
        /// Must stay below the four encoded fields. Static initializers run in textual order, so a
        /// field still null here would make this initializer throw, and so would two keys that
        /// encode to the same value.
        /// </summary>
        private static readonly Dictionary<string, string> _keyToDisplayKey = new Dictionary<string, string>
        {
            { Active, _activeKey},
            { Away , _awayKey},
            { SessionLocked , _sessionLockedKey},
            { PowerOff , _powerOffKey}
        };

        private static readonly Dictionary<string, string> _displayKeyToDisplayName = new Dictionary<string, string>
        {
            {_activeKey , "CyveTor.Active"},
            {_awayKey , "CyveTor.Away"},
            {_sessionLockedKey , "CyveTor.SessionLocked"},
            {_powerOffKey , "CyveTor.PowerOff"}
        };

        private static readonly Dictionary<string, string> _keyHashToDisplayKey = _keyToDisplayKey.ToDictionary(kv => kv.Key, kv => kv.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            string key;
            // An unknown value leaves key null, while a null keyHash throws.
            _keyHashToDisplayKey.TryGetValue(keyHash, out key);
            return key;
        }

        /// <summary>
        /// Two-step lookup: for example, Away gives "CyveTor/Away", which gives "CyveTor.Away".
        /// </summary>
        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var displayKey = GetDisplayKeyFromKeyHash(keyHash);
            return displayKey == null ? null : _displayKeyToDisplayName.GetValueOrDefault(displayKey);
        }

        public static string GetKeyHashFromKey(string key)
        {
            // Uses the same Hash.Encode call as the static fields but never consults the tables,
            // so any string is accepted.
            return global::Shared.Storage.Hash.Encode(key);
        }
    }
}
