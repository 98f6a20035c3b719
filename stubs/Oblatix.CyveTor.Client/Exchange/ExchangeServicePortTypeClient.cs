// Stand-in for the client's Exchange web-service proxy and for the Exchange server behind it: the
// proxy is built as WCF builds it, and FindItem is answered from a local mailbox file that the
// setting CYVETOR_EXCHANGE_MAILBOX names (an environment variable) instead of over the network.
// The file holds one mailbox, its user, password and calendar items:
//   <Mailbox User="ann@example.com" Password="secret">
//     <CalendarItem Id="1" Subject="Review" Location="Room 2" Start="2025-03-10T09:00:00" End="2025-03-10T11:00:00" />
//     <CalendarItem Id="2" Subject="Holiday" Start="2025-03-11T00:00:00" End="2025-03-12T00:00:00" IsAllDayEvent="true" />
//   </Mailbox>
// Not the real proxy or server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Xml.Linq;

namespace Oblatix.CyveTor.Client.Exchange365WebService
{
    [ServiceContract]
    public partial interface ExchangeServicePortType
    {
        // Closing the client builds its channel factory, which needs a contract with an operation.
        [OperationContract]
        CalendarItemType[] FindItem(CalendarViewType view);
    }

    public partial class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>
    {
        public const string MailboxFileSetting = "CYVETOR_EXCHANGE_MAILBOX";

        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>The mailbox's calendar items that overlap StartDate..EndDate, earliest first,
        /// at most MaxEntriesReturned when MaxEntriesReturnedSpecified; a wrong user or password is
        /// refused.</summary>
        public IEnumerable<CalendarItemType> FindItem(CalendarViewType view)
        {
            var path = Environment.GetEnvironmentVariable(MailboxFileSetting);
            if (string.IsNullOrEmpty(path))
                throw new EndpointNotFoundException("No Exchange mailbox: the setting " + MailboxFileSetting + " names no mailbox file.");
            var mailbox = XDocument.Load(path).Root;
            var credentials = ClientCredentials.UserName;
            if (!string.Equals((string)mailbox.Attribute("User"), credentials.UserName, StringComparison.OrdinalIgnoreCase)
                || (string)mailbox.Attribute("Password") != credentials.Password)
                throw new MessageSecurityException("The HTTP request is unauthorized with client authentication scheme 'Basic'.");

            var items = mailbox.Elements("CalendarItem")
                .Select(e => new CalendarItemType
                {
                    ItemId = new ItemIdType { Id = (string)e.Attribute("Id") },
                    Subject = (string)e.Attribute("Subject"),
                    Location = (string)e.Attribute("Location"),
                    Start = (DateTime)e.Attribute("Start"),
                    End = (DateTime)e.Attribute("End"),
                    IsAllDayEvent = (bool?)e.Attribute("IsAllDayEvent") ?? false
                })
                .Where(i => i.Start < view.EndDate && i.End > view.StartDate)
                .OrderBy(i => i.Start);
            return (view.MaxEntriesReturnedSpecified ? items.Take(view.MaxEntriesReturned) : items).ToArray();
        }
    }

    public partial class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public partial class ItemIdType
    {
        public string Id { get; set; }
    }

    public partial class CalendarItemType
    {
        public ItemIdType ItemId { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
    }
}
