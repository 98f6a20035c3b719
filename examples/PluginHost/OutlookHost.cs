// Does the desktop client's part for the Outlook calendar plug-in (003): loads its
// OutlookCalendarLoaderPlugin through the stand-in host, creates a timeline over one calendar
// through the registered factory and runs the registered day view loader for one day.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

internal static class OutlookHost
{
    public static int Run(string[] args)
    {
        if (args.Length > 2)
        {
            Console.WriteLine("usage: PluginHost outlook [DAY yyyy-MM-dd] [FOLDER ENTRYID]  (default: today, the default calendar)");
            return 1;
        }
        var day = args.Length > 0 ? DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.Today;

        var host = new PluginHost();
        host.RegisterInstance(new PluginContext { PluginVersion = typeof(OutlookCalendarLoaderPlugin).Assembly.GetName().Version });
        host.LoadPlugin<OutlookCalendarLoaderPlugin>();
        var timelines = host.GetInstance<TimelineRegistry>();
        var sources = host.GetInstance<SourceTypeRegistry>();
        Console.WriteLine("registered: " + string.Join(", ", sources.SourceTypes.Keys));

        var timeline = (OutlookCalendarTimeline)timelines.CreateTimeline(OutlookCalendarLoaderPlugin.TimelineTypeName, "Outlook");
        timeline.OutlookCalendars = new List<OutlookCalendar> { new OutlookCalendar { Name = "Calendar", OutlookCalendarId = args.Length > 1 ? args[1] : null } };

        var done = new ManualResetEventSlim();
        var failed = false;
        sources.DayViewLoaders[OutlookCalendarLoaderPlugin.TimelineTypeName].BeginLoad(
            new Dictionary<Timeline, object> { { timeline, null } }, day, day.AddDays(1),
            (results, error) =>
            {
                foreach (var result in results)
                {
                    if (error != null)
                    {
                        failed = true;
                        Console.WriteLine(result.Key.DisplayName + ": day view failed: " + error.GetType().Name + ": " + error.Message);
                        continue;
                    }
                    foreach (var activity in result.Value.Activities)
                        Console.WriteLine(activity.From.ToString("yyyy-MM-dd HH:mm") + "-" + activity.To.ToString("HH:mm") + "  " + activity.DisplayName + "  [" + activity.Group?.DisplayName + "]" + (activity.IsActive ? "" : " all day"));
                    Console.WriteLine(result.Key.DisplayName + ": " + result.Value.Activities.Length + " activities on " + day.ToString("yyyy-MM-dd"));
                }
                done.Set();
            });
        if (!done.Wait(TimeSpan.FromMinutes(2)))
        {
            Console.WriteLine("the day view gave no answer within 2 minutes");
            return 1;
        }
        return failed ? 1 : 0;
    }
}
