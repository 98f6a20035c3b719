// Does the desktop client's part for the Google calendar plug-in (002): loads it through the
// stand-in host with a data folder for its sign-in tokens, creates a timeline for a stored key and
// the chosen calendars with the registered factory, runs the registered day view loader for a day
// and the activity fetcher for a range of days, and prints the activities. Sign-in is the real
// Google.Apis.Auth: when the data folder holds no token for the key, one is stored there so that it
// returns without a browser. The Calendar v3 stand-in reads the account file that
// CYVETOR_GOOGLE_ACCOUNT names.
using System;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.GoogleCalendar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

internal static class GoogleHost
{
    public static int Run(string[] args)
    {
        DateTime day = default, last = default;
        if (args.Length < 3 || args.Length > 5 || !Program.TryDate(args[2], out day) || !Program.TryDate(args.Length >= 4 ? args[3] : args[2], out last))
        {
            Console.WriteLine("usage: PluginHost google DATA-FOLDER KEY DAY [LAST-DAY [CALENDAR-ID,...]]   (days as yyyy-MM-dd; account file in CYVETOR_GOOGLE_ACCOUNT)");
            return 1;
        }

        var folder = Path.GetFullPath(args[0]);
        var key = args[1];
        var tokens = new FileDataStore(folder, true);
        if (tokens.GetAsync<TokenResponse>(key).Result == null)
        {
            tokens.StoreAsync(key, new TokenResponse { AccessToken = "local", RefreshToken = "local", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
            Console.WriteLine("stored a sign-in token for " + key + " in " + folder);
        }

        var host = new PluginHost();
        host.RegisterInstance(new PluginContext { DataDirectory = folder, PluginVersion = typeof(GoogleCalendarLoaderPlugin).Assembly.GetName().Version });
        host.LoadPlugin<GoogleCalendarLoaderPlugin>();
        var sources = host.GetInstance<SourceTypeRegistry>();

        var timeline = (GoogleCalendarTimeline)host.GetInstance<TimelineRegistry>().CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google Calendar");
        timeline.InputPassword = key;
        timeline.CalendarsToShow = args.Length == 5 ? args[4].Split(',') : null;

        if (!Program.TryLoadDay(sources.DayViewLoaders[GoogleCalendarLoaderPlugin.SourceTypeName], timeline, day, out var dayView))
            return 1;
        Console.WriteLine("day view " + day.ToString("yyyy-MM-dd") + ":");
        foreach (var calendar in dayView.Activities.GroupBy(a => a.Group))
        {
            Console.WriteLine("  " + calendar.Key.Label + " (" + calendar.Key.Id + ")");
            foreach (var activity in calendar)
                Print(activity);
        }

        Console.WriteLine("search " + day.ToString("yyyy-MM-dd") + ".." + last.ToString("yyyy-MM-dd") + ", newest first:");
        foreach (var activity in sources.ActivityFetchers[GoogleCalendarLoaderPlugin.SourceTypeName].Enumerate(timeline, Utils.TimeIntFromDate(day), Utils.TimeIntFromDate(last), "", false))
            Print(activity);
        return 0;
    }

    private static void Print(Activity activity) =>
        Console.WriteLine("    " + activity.StartTime.ToString("yyyy-MM-dd HH:mm") + "-" + activity.EndTime.ToString(activity.EndTime.Date == activity.StartTime.Date ? "HH:mm" : "yyyy-MM-dd HH:mm")
                          + "  " + activity.Label + (string.IsNullOrEmpty(activity.Tags) ? "" : " (" + activity.Tags + ")")
                          + (activity.IsGroup ? "" : " [all day]") + "  " + activity.Group.Label);
}
