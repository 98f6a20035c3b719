/*
 * Splits phone list text into entries and joins their addresses, or their display names, back with
 * ';'. Empty parts are dropped. An entry without angle brackets serves as both its name and its
 * address.
 */
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    /// <summary>
    /// A phone list text: entries separated by ';', each "Display Name &lt;address&gt;" or a bare
    /// address.
    /// </summary>
    public class PhoneList
    {
        private readonly Entry[] entries;

        public PhoneList(string text)
        {
            // Null text is treated as empty, so it gives no entries. Parts that are blank once
            // trimmed are dropped.
            entries = (text ?? string.Empty).Split(';').Select(part => part.Trim()).Where(part => part.Length > 0).Select(Parse).ToArray();
        }

        public string AddressesAsString() => string.Join(";", entries.Select(entry => entry.Address));

        public string DisplayNamesAsString() => string.Join(";", entries.Select(entry => entry.DisplayName));

        private static Entry Parse(string part)
        {
            var open = part.IndexOf('<');
            var close = part.LastIndexOf('>');
            // Uses the first '<' and the last '>'. For example, "A <p>" gives name "A" and address
            // "p", while "q" on its own gives "q" for both.
            return open >= 0 && close > open
                ? new Entry(part.Substring(0, open).Trim(), part.Substring(open + 1, close - open - 1).Trim())
                : new Entry(part, part);
        }

        private sealed class Entry
        {
            public string DisplayName { get; }
            public string Address { get; }

            public Entry(string displayName, string address)
            {
                DisplayName = displayName;
                Address = address;
            }
        }
    }
}
