// Does the desktop client's part for the Exchange calendar plug-in (001): loads it through the
// stand-in host, creates a timeline for a user and password with the registered factory, runs the
// registered day view loader for a day and the activity fetcher for a range of days, and prints
// the activities. The stand-in Exchange server reads the mailbox file that CYVETOR_EXCHANGE_MAILBOX
// names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

internal static class ExchangeHost
{
    public static int Run(string[] args)
    {
        DateTime day = default, last = default;
        if ((args.Length != 3 && args.Length != 4) || !TryDate(args[2], out day) || !TryDate(args.Length == 4 ? args[3] : args[2], out last))
        {
            Console.WriteLine("usage: PluginHost exchange USER PASSWORD DAY [LAST-DAY]   (days as yyyy-MM-dd; mailbox file in CYVETOR_EXCHANGE_MAILBOX)");
            return 1;
        }

        var host = new PluginHost();
        host.RegisterInstance(new PluginContext { PluginVersion = typeof(ExchangeCalendarLoaderPlugin).Assembly.GetName().Version });
        host.LoadPlugin<ExchangeCalendarLoaderPlugin>();
        var key = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
        var sources = host.GetInstance<SourceTypeRegistry>();

        var timeline = (ExchangeCalendarTimeline)host.GetInstance<TimelineRegistry>().CreateTimeline(key, "Exchange");
        timeline.Username = args[0];
        timeline.EncryptedPassword = host.GetInstance<IPasswordEncryptor>().Encrypt(args[1]);

        var loaded = new TaskCompletionSource<KeyValuePair<DayViewLoadResult, Exception>>();
        sources.DayViewLoaders[key].BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, day, day.AddDays(1),
            (results, error) => loaded.SetResult(new KeyValuePair<DayViewLoadResult, Exception>(results[timeline], error)));
        var dayView = loaded.Task.Result;
        if (dayView.Value != null)
        {
            Console.WriteLine("error: " + dayView.Value.Message);
            return 1;
        }
        Console.WriteLine("day view " + day.ToString("yyyy-MM-dd") + ":");
        foreach (var activity in dayView.Key.Activities)
            Print(activity);

        Console.WriteLine("search " + day.ToString("yyyy-MM-dd") + ".." + last.ToString("yyyy-MM-dd") + ":");
        foreach (var activity in sources.ActivityFetchers[key].Enumerate(timeline, Utils.TimeIntFromDate(day), Utils.TimeIntFromDate(last), "", false))
            Print(activity);
        return 0;
    }

    private static bool TryDate(string text, out DateTime date) =>
        DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    private static void Print(Activity activity) =>
        Console.WriteLine("  " + activity.From.ToString("yyyy-MM-dd HH:mm") + "-" + activity.To.ToString(activity.To.Date == activity.From.Date ? "HH:mm" : "yyyy-MM-dd HH:mm") + "  " + activity.DisplayName
                          + (string.IsNullOrEmpty(activity.Description) ? "" : " (" + activity.Description + ")")
                          + (activity.IsActive ? "" : " [all day]") + "  group " + activity.Group.DisplayName);
}
