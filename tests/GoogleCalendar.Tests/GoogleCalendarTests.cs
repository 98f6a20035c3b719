/*
 * Exercises the Google Calendar plug-in end to end: registration, the day-view loader, the search
 * fetcher, the importer and the calendar service. The static constructor prepares shared state
 * once for the class: the local time zone, a token stored under the key "stored" in a file data
 * store, and an account file with three calendars whose path goes into an environment variable.
 * Every test loads a fresh host over that folder. Timelines and importer calls name the token by
 * the same key, so signing in needs no user. Event times are built in local time, so the clipping
 * and day-boundary checks read in New York time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Newtonsoft.Json;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

namespace GoogleCalendar.Tests
{
    /// <summary>
    /// The plug-in as the host loads it, over the Calendar v3 stand-in with an account file and a
    /// stored sign-in token, in a time zone west of UTC.
    /// </summary>
    public class GoogleCalendarTests
    {
        private const string Key = GoogleCalendarLoaderPlugin.TimelineTypeName;
        private static readonly DateTime Day = new DateTime(2025, 6, 10);
        /// <summary>
        /// Shared by every test in the class; the static constructor fills it once.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "google-calendar-tests-" + Guid.NewGuid());

        static GoogleCalendarTests()
        {
            // On Unix-like systems .NET takes the local zone from TZ; clearing the cached data
            // makes TimeZoneInfo.Local pick up the new zone.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            Directory.CreateDirectory(Folder);
            // The true argument treats Folder as a full path. The token is issued now with an
            // hour's lifetime, and its key "stored" is what timelines pass as their password.
            new FileDataStore(Folder, true).StoreAsync("stored", new TokenResponse { AccessToken = "a", RefreshToken = "r", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
            var account = Path.Combine(Folder, "account.json");
            // Work holds a 09:00-10:00 event, one from 23:00 to 01:00 the next day, and one on the
            // previous day. Home holds a date-only event over the test day, and Empty holds no
            // events. colorId picks a background from the colors map.
            File.WriteAllText(account, JsonConvert.SerializeObject(new
            {
                colors = new { calendar = new Dictionary<string, object> { ["1"] = new { background = "#ac725e" }, ["2"] = new { background = "#d06b64" } } },
                calendars = new object[]
                {
                    new { id = "work", summary = "Work", colorId = "1", events = new[] { Timed("standup", 9, 10), Timed("late", 23, 25), Timed("yesterday", -14, -13) } },
                    new { id = "home", summary = "Home", colorId = "2", events = new[] { new { id = "holiday", summary = "holiday", start = new { date = "2025-06-10" }, end = new { date = "2025-06-11" } } } },
                    new { id = "empty", summary = "Empty", colorId = "1", events = new object[0] }
                }
            }));
            // Points the plug-in at the account file.
            Environment.SetEnvironmentVariable("CYVETOR_GOOGLE_ACCOUNT", account);
        }

        /// <summary>
        /// Hours past 24 or below 0 fall on the next or previous day: 25 is 01:00 the next day, and
        /// -14 is 10:00 the day before.
        /// </summary>
        private static object Timed(string id, int fromHour, int toHour) =>
            new { id, summary = id, start = Time(fromHour), end = Time(toHour) };

        /// <summary>
        /// Day has unspecified kind, so DateTimeOffset applies the local offset, and zzz writes
        /// that offset, such as -04:00, into the string.
        /// </summary>
        private static object Time(int hour) =>
            new { dateTime = new DateTimeOffset(Day.AddHours(hour)).ToString("yyyy-MM-dd'T'HH:mm:sszzz") };

        private static PluginHost LoadPlugin()
        {
            var host = new PluginHost();
            // Folder becomes the plug-in's data directory, which is where the token store was
            // written.
            host.RegisterInstance(new PluginContext { DataDirectory = Folder, PluginVersion = new Version(1, 0) });
            host.LoadPlugin<GoogleCalendarLoaderPlugin>();
            return host;
        }

        private static GoogleCalendarTimeline Timeline(PluginHost host, params string[] calendars)
        {
            var timeline = (GoogleCalendarTimeline)host.GetInstance<ITimelineFactory>().CreateTimeline(Key, "Google");
            // InputPassword carries the token store key, not a password.
            timeline.InputPassword = "stored";
            // With no ids given, the array is empty; the registration test uses that case only to
            // create an activity.
            timeline.CalendarsToShow = calendars;
            return timeline;
        }

        private static Task<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)> LoadDay(PluginHost host, Timeline timeline)
        {
            var done = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
            host.GetInstance<SourceTypeRegistry>().DayViewLoaders[Key].BeginLoad(
                new Dictionary<Timeline, object> { { timeline, null } }, Day, Day.AddDays(1), (results, e) => done.SetResult((results, e)));
            return done.Task;
        }

        private static Activity[] Import(PluginHost host, string[] calendars, DateTime from, DateTime to) =>
            host.GetInstance<GoogleCalendarImporter>().GetActivities("stored", () => new Group(), () => new Activity(), calendars, from, to);

        /// <summary>
        /// Gives, for example, "Work standup 10 09:00-10 10:00": group, label, then the day of the
        /// month and local time for the start and the end.
        /// </summary>
        private static string Show(Activity a) => $"{a.Group.Label} {a.Label} {a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm}";

        [Fact]
        public void RegistersItsPartsUnderItsKey()
        {
            var host = LoadPlugin();
            var sources = host.GetInstance<SourceTypeRegistry>();
            Assert.IsType<GoogleCalendarDayViewLoader>(sources.DayViewLoaders[Key]);
            Assert.IsType<GoogleCalendarActivityFetcher>(sources.ActivityFetchers[Key]);
            Assert.True(sources.Wizards.ContainsKey(Key));
            Assert.True(host.GetInstance<TimelineRegistry>().TimelineTypes[Key].AllowsMultiple);
            Assert.IsType<SingleGroupActivity>(host.GetInstance<ITimelineEntityFactory>().Create<Activity>(Timeline(host)));
            // The importer is registered as one shared instance.
            Assert.Same(host.GetInstance<GoogleCalendarImporter>(), host.GetInstance<GoogleCalendarImporter>());
            // The text after "component/" is the resource path inside the assembly. The compiled
            // g.resources stores its names in lowercase, hence ToLowerInvariant.
            var icon = sources.SourceTypes[Key].IconUri.Split(new[] { "component/" }, StringSplitOptions.None)[1].ToLowerInvariant();
            using (var resources = new ResourceReader(typeof(GoogleCalendarLoaderPlugin).Assembly.GetManifestResourceStream("ClientPlugins.Timelines.GoogleCalendar.g.resources")))
                Assert.Contains(icon, resources.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }

        [Fact]
        public async Task DayViewGivesTheDayOfTheChosenCalendars()
        {
            var host = LoadPlugin();
            var timeline = Timeline(host, "work", "home");
            var (results, error) = await LoadDay(host, timeline);
            Assert.Null(error);
            var activities = results[timeline].Activities;
            // late runs to 01:00 the next day but is cut at the end of the loaded day. yesterday
            // lies before the day and is absent. The date-only holiday spans the whole day.
            Assert.Equal(new[] { "Work standup 10 09:00-10 10:00", "Work late 10 23:00-11 00:00", "Home holiday 10 00:00-11 00:00" }, activities.Select(Show));
            // The group colour is the calendar's #ac725e background with a full alpha byte in
            // front.
            Assert.Equal(unchecked((int)0xFFAC725E), activities[0].Group.Color);
            Assert.False(activities[2].IsGroup);
        }

        [Fact]
        public async Task DayViewReportsAFailedTimelineWithoutResult()
        {
            var host = LoadPlugin();
            // A plain Timeline, not a GoogleCalendarTimeline, makes the loader's cast fail; that
            // timeline gets a null result, and the exception is passed as the error.
            var other = new Timeline(null, "other", "", t => "");
            var (results, error) = await LoadDay(host, other);
            Assert.Null(results[other]);
            Assert.IsType<InvalidCastException>(error);
        }

        [Fact]
        public void SearchWalksTheDaysNewestFirst()
        {
            var host = LoadPlugin();
            var day = Utils.TimeIntFromDate(Day);
            // day - 1 to day covers the previous day and Day. Results come newest day first, and
            // late counts on the day it starts.
            var found = host.GetInstance<SourceTypeRegistry>().ActivityFetchers[Key].Enumerate(Timeline(host, "work"), day - 1, day, null, false);
            Assert.Equal(new[] { "standup", "late", "yesterday" }, found.Select(a => a.Label));
        }

        [Fact]
        public void ImporterMakesOneGroupPerCalendar()
        {
            var host = LoadPlugin();
            var groups = new List<Group>();
            var activities = host.GetInstance<GoogleCalendarImporter>().GetActivities(
                "stored", () => { var g = new Group(); groups.Add(g); return g; }, () => new Activity(), null, Day, Day.AddDays(1));
            Assert.Equal(new[] { "Work", "Home", "Empty" }, groups.Select(g => g.Label));
            Assert.Equal(new[] { "standup", "late", "holiday" }, activities.Select(a => a.Label));
            // Events from one calendar share that calendar's group.
            Assert.Same(activities[0].Group, activities[1].Group);
        }

        [Fact]
        public void ImporterClipsTimedEventsToThePeriod()
        {
            // For 09:30 to 23:30, standup loses its first half hour and late is cut at 23:30.
            var activities = Import(LoadPlugin(), new[] { "work" }, Day.AddHours(9.5), Day.AddHours(23.5));
            Assert.Equal(new[] { "Work standup 10 09:30-10 10:00", "Work late 10 23:00-10 23:30" }, activities.Select(Show));
        }

        [Fact]
        public void ImporterKeepsAllDayEventsOnlyWhereTheyCoverThePeriod()
        {
            var host = LoadPlugin();
            // An hour inside the holiday keeps it, clipped to that hour. A two-day period that the
            // one-day holiday does not cover drops it.
            Assert.Equal(new[] { "Home holiday 10 12:00-10 13:00" }, Import(host, new[] { "home" }, Day.AddHours(12), Day.AddHours(13)).Select(Show));
            Assert.Empty(Import(host, new[] { "home" }, Day.AddDays(-1), Day.AddDays(1)));
        }

        [Fact]
        public async Task ServiceSignsInWithTheStoredTokenAndReadsTheChosenCalendars()
        {
            var service = LoadPlugin().GetInstance<GoogleCalendarService>();
            // The credential comes from the token store under "stored", so its refresh token is
            // the stored one.
            Assert.Equal("r", (await service.GetCredentialsAsync("stored", CancellationToken.None)).Token.RefreshToken);
            var groups = await service.GetCalendarEvents("stored", Day, Day.AddDays(1), new[] { "home", "empty" });
            // Groups come back in the order asked, titled from the calendar summaries, and a
            // calendar without events still gives a group.
            Assert.Equal(new[] { "Home", "Empty" }, groups.Select(g => g.Title));
            Assert.Equal(unchecked((int)0xFFD06B64), groups[0].Color);
            Assert.Equal(new[] { "holiday" }, groups[0].CalendarEvents.Select(e => e.Summary));
            Assert.Empty(groups[1].CalendarEvents);
        }
    }
}
