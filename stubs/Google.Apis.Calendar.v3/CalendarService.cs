// Stand-in for the Google Calendar API v3 client library (package Google.Apis.Calendar.v3, not served
// here). Instead of calling Google's servers, the requests answer from a local account file (JSON, see
// README) that the environment variable CYVETOR_GOOGLE_ACCOUNT names. Only the members the Google
// calendar plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : IDisposable
    {
        public const string AccountFileSetting = "CYVETOR_GOOGLE_ACCOUNT";

        private readonly BaseClientService.Initializer initializer;

        public CalendarService(BaseClientService.Initializer initializer)
        {
            this.initializer = initializer;
            CalendarList = new CalendarListResource(this);
            Colors = new ColorsResource(this);
            Events = new EventsResource(this);
        }

        public CalendarListResource CalendarList { get; }

        public ColorsResource Colors { get; }

        public EventsResource Events { get; }

        /// <summary>Nothing to release: each request reads the account file and closes it.</summary>
        public void Dispose()
        {
        }

        public class Scope
        {
            public static string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        internal Account ReadAccount()
        {
            if (initializer.HttpClientInitializer == null)
                throw new GoogleApiException("calendar", "Login Required");
            var path = Environment.GetEnvironmentVariable(AccountFileSetting);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException(AccountFileSetting + " does not name an account file.");
            return JsonConvert.DeserializeObject<Account>(File.ReadAllText(path),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }

    internal class Account
    {
        public Colors Colors { get; set; }

        public List<AccountCalendar> Calendars { get; set; } = new List<AccountCalendar>();
    }

    internal class AccountCalendar : CalendarListEntry
    {
        public List<Event> Events { get; set; } = new List<Event>();
    }

    public class ColorsResource
    {
        private readonly CalendarService service;

        internal ColorsResource(CalendarService service) => this.service = service;

        public GetRequest Get() => new GetRequest(service);

        public class GetRequest
        {
            private readonly CalendarService service;

            internal GetRequest(CalendarService service) => this.service = service;

            /// <summary>
            /// An account file without colors gives null here. The real service answers with its
            /// fixed color palette.
            /// </summary>
            public Task<Colors> ExecuteAsync() => Task.Run(() => service.ReadAccount().Colors);
        }
    }

    public class CalendarListResource
    {
        private readonly CalendarService service;

        internal CalendarListResource(CalendarService service) => this.service = service;

        public ListRequest List() => new ListRequest(service);

        public class ListRequest
        {
            private readonly CalendarService service;

            internal ListRequest(CalendarService service) => this.service = service;

            public Task<CalendarList> ExecuteAsync() => Task.Run(() => new CalendarList
            {
                Items = service.ReadAccount().Calendars
                    .Select(c => new CalendarListEntry { Id = c.Id, Summary = c.Summary, ColorId = c.ColorId }).ToList()
            });
        }
    }

    public class EventsResource
    {
        private readonly CalendarService service;

        internal EventsResource(CalendarService service) => this.service = service;

        public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        public class ListRequest
        {
            private readonly CalendarService service;
            private readonly string calendarId;

            internal ListRequest(CalendarService service, string calendarId)
            {
                this.service = service;
                this.calendarId = calendarId;
            }

            /// <summary>Events that end after this time.</summary>
            public DateTime? TimeMin { get; set; }

            /// <summary>Events that start before this time.</summary>
            public DateTime? TimeMax { get; set; }

            /// <summary>The account file holds single events only, so there is nothing to expand.</summary>
            public bool? SingleEvents { get; set; }

            /// <summary>
            /// Each call reads and deserializes the whole account file and returns every matching
            /// event in one Events. The real service returns results a page at a time, with a token
            /// for the next page.
            /// </summary>
            public Task<Events> ExecuteAsync() => Task.Run(() =>
            {
                // The calendar id must equal an id in the file. Unlike the real service, this stub
                // does not treat "primary" as the account's main calendar, so that id gives Not
                // Found unless a calendar in the file uses it.
                var calendar = service.ReadAccount().Calendars.FirstOrDefault(c => c.Id == calendarId)
                    ?? throw new GoogleApiException("calendar", "Not Found");
                return new Events
                {
                    Items = calendar.Events
                        .Where(e => TimeMax == null || Utc(e.Start) < TimeMax.Value.ToUniversalTime())
                        .Where(e => TimeMin == null || Utc(e.End) > TimeMin.Value.ToUniversalTime())
                        .ToList()
                };
            });

            // A date-only (all-day) bound is midnight of this machine's time zone.
            private static DateTime Utc(EventDateTime time) =>
                (time.DateTime ?? DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToUniversalTime();
        }
    }
}
