/*
 * Tests that loading the Outlook calendar plugin into a fresh plugin host registers its timeline
 * type, activity factory, day-view loader, activity fetcher, wizard and editor under one key. They
 * also check that the day-view loader reports an importer failure through its callback, how
 * category strings pick a group, and how category color indexes map to colors. Each test reads the
 * registries that the constructor takes from the host after loading the plugin.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

public class OutlookCalendarTests
{
    private const string Key = OutlookCalendarLoaderPlugin.TimelineTypeName;
    private readonly TimelineRegistry timelines;
    private readonly SourceTypeRegistry sources;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own host and registries
    /// and no registrations are shared.
    /// </summary>
    public OutlookCalendarTests()
    {
        var host = new PluginHost();
        host.RegisterInstance(new PluginContext());
        host.LoadPlugin<OutlookCalendarLoaderPlugin>();
        timelines = host.GetInstance<TimelineRegistry>();
        sources = host.GetInstance<SourceTypeRegistry>();
    }

    /// <summary>
    /// The cast throws if the factory registered under Key returns some other timeline type, which
    /// would fail the calling test.
    /// </summary>
    private OutlookCalendarTimeline NewTimeline() => (OutlookCalendarTimeline)timelines.CreateTimeline(Key, "Outlook");

    [Fact]
    public void Registration_RegistersTypeFactoriesLoaderWizardEditorAndFetcher()
    {
        var timeline = NewTimeline();
        Assert.Same(timelines.TimelineTypes[Key], timeline.TimelineType);
        // With Name cleared, DisplayName falls back to the plugin's resource key, as the next
        // assertion checks.
        timeline.Name = null;
        Assert.Equal("CyveTor.Plugin.OutlookCalendar.Name", timeline.DisplayName);
        Assert.IsType<SingleGroupActivity>(timelines.Create<Activity>(timeline));
        Assert.IsType<OutlookCalendarDayViewLoader>(sources.DayViewLoaders[Key]);
        Assert.IsType<OutlookCalendarActivityFetcher>(sources.ActivityFetchers[Key]);
        Assert.True(sources.Wizards.ContainsKey(Key));
        Assert.Equal("CyveTor.Plugin.OutlookCalendar.Description", sources.Editors[Key].Description());
    }

    [Fact]
    public void DayViewLoader_ReportsTheImportersFailureForThatTimeline()
    {
        var timeline = NewTimeline();
        timeline.OutlookCalendars.Add(new OutlookCalendar { Name = "Calendar" });
        Dictionary<Timeline, DayViewLoadResult> results = null;
        Exception error = null;
        var done = new ManualResetEventSlim();

        // The timeline maps to a null state object, and the completion callback sets done so the
        // test thread can wait for it.
        sources.DayViewLoaders[Key].BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, DateTime.Today, DateTime.Today.AddDays(1),
            (r, e) => { results = r; error = e; done.Set(); });

        // The wait returns false if the callback never fires within one minute, which fails the
        // test.
        Assert.True(done.Wait(TimeSpan.FromMinutes(1)));
        Assert.NotNull(error);
        // Even on failure, the result map holds exactly one entry for this timeline, and its value
        // is null.
        Assert.Null(Assert.Single(results, r => r.Key == timeline).Value);
    }

    [Fact]
    public void Groups_FindFirstKnownCategoryElseTheCurrentCalendarsGroup()
    {
        var groups = new OutlookGroups();
        var red = new Group { Name = "Red" };
        var blue = new Group { Name = "Blue" };
        var calendar = new Group { Name = "Calendar" };
        var team = new Group { Name = "Team" };
        groups.Add(red);
        groups.Add(blue);
        groups.SetDefaultGroup(calendar);

        // Blue is returned although Red was added first, so the first known name in the string
        // wins and unknown names are skipped.
        Assert.Same(blue, groups.GetGroupOrDefault("Unknown, Blue, Red"));
        Assert.Same(calendar, groups.GetGroupOrDefault(""));
        Assert.Same(calendar, groups.GetGroupOrDefault(null));
        // A later SetDefaultGroup call replaces the earlier default, so unmatched categories now
        // resolve to team.
        groups.SetDefaultGroup(team);
        Assert.Same(team, groups.GetGroupOrDefault("Unknown"));
    }

    [Fact]
    public void CategoryColors_MapOutlookColorsAndFallBackForNoneOrUnknown()
    {
        Assert.Equal(ColorFactory.FromRgb(0xD6, 0x25, 0x2E), OutlookCategoryColors.GetColor(1));
        Assert.Equal(ColorFactory.FromRgb(0x82, 0x37, 0x5F), OutlookCategoryColors.GetColor(25));
        // Indexes -1 and 26 both fall outside the mapped range and get the same default color.
        Assert.Equal(ColorFactory.FromRgb(91, 155, 213), OutlookCategoryColors.GetColor(-1));
        Assert.Equal(ColorFactory.FromRgb(91, 155, 213), OutlookCategoryColors.GetColor(26));
    }
}
