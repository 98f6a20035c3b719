// Does the desktop client's part for the Outlook calendar plug-in (003): loads its
// OutlookCalendarLoaderPlugin through the stand-in host, creates a timeline over one calendar
// through the registered factory and runs the registered day view loader for one day.
using System;
using System.Collections.Generic;
using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

internal static class OutlookHost
{
    public static int Run(string[] args)
    {
        var day = DateTime.Today;
        // TryDate sets day to its default when parsing fails, but then this branch prints the
        // usage and returns. So day is today when no argument is given, and the parsed day
        // otherwise.
        if (args.Length > 2 || (args.Length > 0 && !Program.TryDate(args[0], out day)))
        {
            Console.WriteLine("usage: PluginHost outlook [DAY yyyy-MM-dd] [FOLDER ENTRYID]  (default: today, the default calendar)");
            return 1;
        }

        var host = new PluginHost();
        host.RegisterInstance(new PluginContext { PluginVersion = typeof(OutlookCalendarLoaderPlugin).Assembly.GetName().Version });
        host.LoadPlugin<OutlookCalendarLoaderPlugin>();
        var timelines = host.GetInstance<TimelineRegistry>();
        var sources = host.GetInstance<SourceTypeRegistry>();
        // Prints the source type names the plug-in registered, in the registry dictionary's order.
        Console.WriteLine("registered: " + string.Join(", ", sources.SourceTypes.Keys));

        var timeline = (OutlookCalendarTimeline)timelines.CreateTimeline(OutlookCalendarLoaderPlugin.TimelineTypeName, "Outlook");
        // There is one calendar named Calendar. Without a second argument its OutlookCalendarId is
        // null, which the usage text calls the default calendar.
        timeline.OutlookCalendars = new List<OutlookCalendar> { new OutlookCalendar { Name = "Calendar", OutlookCalendarId = args.Length > 1 ? args[1] : null } };

        // The loader is looked up under the timeline type name, so a missing entry throws
        // KeyNotFoundException here. A load error is printed by TryLoadDay and gives exit code 1.
        if (!Program.TryLoadDay(sources.DayViewLoaders[OutlookCalendarLoaderPlugin.TimelineTypeName], timeline, day, out var dayView))
            return 1;
        foreach (var activity in dayView.Activities)
            Console.WriteLine(activity.From.ToString("yyyy-MM-dd HH:mm") + "-" + activity.To.ToString("HH:mm") + "  " + activity.DisplayName + "  [" + activity.Group?.DisplayName + "]" + (activity.IsActive ? "" : " all day"));
        Console.WriteLine(timeline.DisplayName + ": " + dayView.Activities.Length + " activities on " + day.ToString("yyyy-MM-dd"));
        return 0;
    }
}
