/*
 * Parses the stored text of a conversation-history calls timeline and exposes its phone list as
 * two target properties, caller addresses and display names, each as a string.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeConversationHistoryCallsTextData = new ExchangeConversationHistoryCallsTextData(textData);

            {
                // Each key builds its own PhoneList from the same TextValue, so the two entries
                // describe one list.
                properties = new Dictionary<string, object>
                {
                    { "PhoneListCallerAddresses", new PhoneList(exchangeConversationHistoryCallsTextData.TextValue).AddressesAsString() },
                    { "PhoneListDisplayNames", new PhoneList(exchangeConversationHistoryCallsTextData.TextValue).DisplayNamesAsString() },
                };
            }
            // Always returns true with a fresh two-entry dictionary.
            return true;
        }
    }
}
