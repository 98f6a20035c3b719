/*
 * Turns the stored text of an Exchange calendar timeline into four target properties: the category
 * value, the UID value, and the caller addresses and display names taken from the call history
 * phone list.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeCalendarTextData = new ExchangeCalendarTextData(textData);

            {
                // The phone list text is parsed twice, once per key, from the same TextValue, so
                // both keys describe the same list.
                properties = new Dictionary<string, object>
                {
                    { "ClassCategory", exchangeCalendarTextData.ClassCategory.Categories.Value },
                    { "PhoneListCallerAddresses", new PhoneList(exchangeCalendarTextData.ClassCallHistoryPhoneList.TextValue).AddressesAsString() },
                    { "PhoneListDisplayNames", new PhoneList(exchangeCalendarTextData.ClassCallHistoryPhoneList.TextValue).DisplayNamesAsString() },
                    { "ClassUid", exchangeCalendarTextData.ClassUid.Value },
                };
            }
            return true;
        }
    }
}
