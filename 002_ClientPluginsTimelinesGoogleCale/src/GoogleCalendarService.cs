/*
 * Reads a user's Google Calendar data with read-only access, authorizing per timeline key through
 * OAuth with tokens kept in a file store, then listing calendars and their events. The calendar
 * colour definitions are fetched once and cached in CalendarColors, which both the calendar-list
 * and the event methods load on first use before mapping each calendar's ColorId to a colour. Each
 * public query authorizes again and builds its own CalendarService, which is disposed when the
 * method ends; the event-list overload reuses a service passed in by its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarService
	{
		private readonly string _clientId;
		private readonly string _clientSecret;
		/// <summary>
		/// Holds the OAuth tokens, one entry per timeline key, so later calls can reuse them.
		/// </summary>
		private readonly FileDataStore _store;


		/// <summary>
		/// Maps a Google colour id to its definition; null until GetColors runs or a caller assigns
		/// it.
		/// </summary>
		private IDictionary<string, ColorDefinition> _calendarColors;

		public IDictionary<string, ColorDefinition> CalendarColors
		{
			get => _calendarColors;
		    set => _calendarColors = value;
		}

		public GoogleCalendarService(string keyPath)
		{
			_clientId = "YOUR_CLIENT_ID";
			_clientSecret = "YOUR_CLIENT_SECRET";

			// With true as the second argument, keyPath is taken as a full folder path rather than
			// one under the user's application data folder.
			_store = new FileDataStore(keyPath, true);
		}

		public async Task GetColors(string timelineKey)
		{
			var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

		    using var clientService = new CalendarService(new BaseClientService.Initializer
		    {
		        ApplicationName = "CyveTor-XLR7",
		        HttpClientInitializer = credential
		    });

			var response = await clientService.Colors.Get().ExecuteAsync();
			// Only the calendar colours are kept; the event colours in the same response are
			// dropped.
			_calendarColors = response.Calendar;
		}

		public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
		{
		    var clientSecrets = new ClientSecrets
		    {
		        ClientId = _clientId, ClientSecret = _clientSecret
		    };

		    string[] scopes = {CalendarService.Scope.CalendarReadonly};

		    try
            {
		        // If the store already holds a token for timelineKey it is reused; otherwise the
		        // browser consent flow runs and the token is saved to the store.
		        var userCredential = await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, scopes, timelineKey, cancellationToken, _store);
                
	    		return userCredential;
            }
			catch (ArgumentException)
			{
                throw new Exception("Calendar saved the user credentials as empty. Please close dialog and retry.");
			}
		}

		public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds = null)
		{
			if (CalendarColors == null)
				await GetColors(timelineKey);

			var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

			// Create Google Calendar API service.
			using var service = new CalendarService(new BaseClientService.Initializer
			{
				ApplicationName = "CyveTor-XLR7",
				HttpClientInitializer = credential
			});

            // Calendar list events.
			var calendarList = await service.CalendarList.List().ExecuteAsync();
			// A null calendarIds selects every calendar, while an empty array selects none.
			var selectedCalendars = calendarList.Items.Where(m => calendarIds == null || calendarIds.Contains(m.Id));

            List<CalendarGroup> groupResult = new List<CalendarGroup>();

			foreach (var item in selectedCalendars)
			{
                var events = await GetCalendarEvents(service, item.Id, from, to);
                CalendarGroup groupItem = new CalendarGroup()
			    {
                    Id = item.Id,
                    Title = item.Summary,
			        Color = CalendarColors[item.ColorId].Background.ToRgbColor(),                  
                    CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
			    };

                groupResult.Add(groupItem);
			}

			return groupResult.ToArray();
		}

		public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
		{
			var eventsRequest = service.Events.List(calendarId);
			eventsRequest.TimeMin = from;
			eventsRequest.TimeMax = to;
			// Recurring events are expanded into separate instances, so each occurrence between
			// from and to comes back as its own item.
			eventsRequest.SingleEvents = true;

			return await eventsRequest.ExecuteAsync();
		}

		public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
		{
			if (_calendarColors == null)
				await GetColors(timelineKey);

			var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

			using var service = new CalendarService(new BaseClientService.Initializer
			{
				ApplicationName = "CyveTor-XLR7",
				HttpClientInitializer = credential
			});
			
			var calendarList = await service.CalendarList.List().ExecuteAsync();

			return calendarList.Items.Select(GoogleCalendarListItemFromCalendarListEntry).ToArray();
		}

		private GoogleCalendarListItem GoogleCalendarListItemFromCalendarListEntry(CalendarListEntry calendarListEntry)
		{
		    // Relies on the colours having been loaded by GetCalendarList beforehand; an unknown
		    // ColorId throws.
		    var colorDefinition = _calendarColors[calendarListEntry.ColorId];

			return new GoogleCalendarListItem
			{
				IsChecked = true,
				Id = calendarListEntry.Id,
				BackgroundColor = new System.Windows.Media.SolidColorBrush(GoogleColorToColor(colorDefinition.ToRgbColor())),
                Summary = calendarListEntry.Summary
			};
		}

		private System.Windows.Media.Color GoogleColorToColor(int googlecolor)
		{
			// The int is read as packed ARGB with alpha in the top byte. For example, 0xFF3366CC
			// gives A=255, R=0x33, G=0x66, B=0xCC, and those bytes are copied into a WPF colour.
			var color = System.Drawing.Color.FromArgb(googlecolor);
			return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
