// Does the desktop client's part for the Exchange calendar plug-in (001): loads it through the
// stand-in host, creates a timeline for a user and password with the registered factory, runs the
// registered day view loader for a day and the activity fetcher for a range of days, and prints
// the activities. The stand-in Exchange server reads the mailbox file that CYVETOR_EXCHANGE_MAILBOX
// names.
using System;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

internal static class ExchangeHost
{
    public static int Run(string[] args)
    {
        DateTime day = default, last = default;
        if ((args.Length != 3 && args.Length != 4) || !Program.TryDate(args[2], out day) || !Program.TryDate(args.Length == 4 ? args[3] : args[2], out last))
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

        if (!Program.TryLoadDay(sources.DayViewLoaders[key], timeline, day, out var dayView))
            return 1;
        Console.WriteLine("day view " + day.ToString("yyyy-MM-dd") + ":");
        foreach (var activity in dayView.Activities)
            Print(activity);

        Console.WriteLine("search " + day.ToString("yyyy-MM-dd") + ".." + last.ToString("yyyy-MM-dd") + ":");
        foreach (var activity in sources.ActivityFetchers[key].Enumerate(timeline, Utils.TimeIntFromDate(day), Utils.TimeIntFromDate(last), "", false))
            Print(activity);
        return 0;
    }

    private static void Print(Activity activity) =>
        Console.WriteLine("  " + activity.From.ToString("yyyy-MM-dd HH:mm") + "-" + activity.To.ToString(activity.To.Date == activity.From.Date ? "HH:mm" : "yyyy-MM-dd HH:mm") + "  " + activity.DisplayName
                          + (string.IsNullOrEmpty(activity.Description) ? "" : " (" + activity.Description + ")")
                          + (activity.IsActive ? "" : " [all day]") + "  group " + activity.Group.DisplayName);
}
