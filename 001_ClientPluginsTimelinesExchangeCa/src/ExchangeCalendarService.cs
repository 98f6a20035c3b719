/*
 * Fetches calendar items from the Office 365 Exchange Web Services endpoint for one account and
 * date range. It builds a new WCF client on each call and disposes it when the method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Oblatix.CyveTor.Client.Exchange365WebService;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var uri = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

            var binding = new BasicHttpBinding();
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            // Basic credentials travel in each HTTP request's header and are protected only by the
            // HTTPS transport security set above.
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            var endpoint = new EndpointAddress(uri);

            using var service = new ExchangeServicePortTypeClient(binding, endpoint);

            service.ClientCredentials.UserName.UserName = username;
            service.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType();
            calendarView.StartDate = from;
            calendarView.EndDate = to;
            calendarView.MaxEntriesReturned = 20;
            // The Specified flag makes the serializer emit the limit, so a call returns at most 20
            // items however long the range is.
            calendarView.MaxEntriesReturnedSpecified = true;

            return service.FindItem(calendarView);
        }
    }
}
