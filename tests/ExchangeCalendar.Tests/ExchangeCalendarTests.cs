/*
 * Loads the Exchange calendar plug-in into a plug-in host and drives its day-view loader, activity
 * fetcher and calendar service against mailbox contents written as XML. Mailbox writes the items
 * to a temporary file and points the client at it through an environment variable. Timeline builds
 * a timeline with the mailbox's user name and an encrypted password; giving it a different
 * password makes that timeline fail. Each test instance gets its own host and keeps that host's
 * SourceTypeRegistry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Exchange365WebService;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

public class ExchangeCalendarTests
{
    private const string Key = "CyveTor/ExchangeCalendar";
    /// <summary>
    /// Midnight of the day the mailbox items are placed around; Item supplies only the day of the
    /// month and the time, because the year and month are fixed in its format string.
    /// </summary>
    private static readonly DateTime Day = new DateTime(2025, 3, 10);

    private readonly PluginHost host = new PluginHost();
    private readonly SourceTypeRegistry sources;

    public ExchangeCalendarTests()
    {
        host.RegisterInstance(new PluginContext());
        host.LoadPlugin<ExchangeCalendarLoaderPlugin>();
        sources = host.GetInstance<SourceTypeRegistry>();
    }

    private static void Mailbox(params string[] items)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "<Mailbox User=\"ann\" Password=\"secret\">" + string.Concat(items) + "</Mailbox>");
        // The variable is process-wide, so the latest Mailbox call decides what the client reads.
        Environment.SetEnvironmentVariable(ExchangeServicePortTypeClient.MailboxFileSetting, path);
    }

    /// <summary>
    /// allDay is lower-cased to "true" or "false", the form XML booleans take. The subject is "S"
    /// followed by the id, which the day-view test checks.
    /// </summary>
    private static string Item(string id, string start, string end, bool allDay = false) =>
        $"<CalendarItem Id=\"{id}\" Subject=\"S{id}\" Start=\"2025-03-{start}\" End=\"2025-03-{end}\" IsAllDayEvent=\"{allDay.ToString().ToLower()}\" />";

    private ExchangeCalendarTimeline Timeline(string password)
    {
        var timeline = (ExchangeCalendarTimeline)host.GetInstance<TimelineRegistry>().CreateTimeline(Key, "Work");
        timeline.Username = "ann";
        // Only the encrypted form is stored, and it is produced by the host's own encryptor.
        timeline.EncryptedPassword = host.GetInstance<IPasswordEncryptor>().Encrypt(password);
        return timeline;
    }

    [Fact]
    public void Registration_RegistersEveryPartUnderTheKey()
    {
        Assert.True(host.GetInstance<TimelineRegistry>().TimelineTypes[Key].AllowsMultiple);
        Assert.IsType<ExchangeCalendarTimeline>(host.GetInstance<TimelineRegistry>().CreateTimeline(Key, "Work"));
        Assert.IsType<SingleGroupActivity>(host.GetInstance<TimelineRegistry>().Create<Activity>(Timeline("secret")));
        Assert.IsType<ExchangeCalendarDayViewLoader>(sources.DayViewLoaders[Key]);
        // Wizards holds factories, so the entry is invoked to get a view model.
        Assert.IsType<AddExchangeCalendarSourceTimelineViewModel>(sources.Wizards[Key]());
        Assert.Equal("HelpAddExchangeTimeline", sources.SourceTypes[Key].HelpTopicName);
        Assert.IsType<ExchangeCalendarActivityFetcher>(sources.ActivityFetchers[Key]);
    }

    [Fact]
    public void DayView_ReportsEachTimeline_AFailingOneWithNullAndItsError()
    {
        Mailbox(Item("1", "10T09:00:00", "10T11:00:00"), Item("2", "09T22:00:00", "10T02:00:00"), Item("3", "10T00:00:00", "11T00:00:00", true));
        var good = Timeline("secret");
        var bad = Timeline("wrong");
        var results = new BlockingCollection<KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>>();

        // bad is listed before good; the asserts below expect one callback per timeline, in that
        // order.
        sources.DayViewLoaders[Key].BeginLoad(new Dictionary<Timeline, object> { { bad, null }, { good, null } }, Day, Day.AddDays(1),
            (result, error) => results.Add(new KeyValuePair<Dictionary<Timeline, DayViewLoadResult>, Exception>(result, error)));

        // Using & rather than && makes both waits run (up to 30 s each), so both out variables are
        // definitely assigned for the lines that read them.
        Assert.True(results.TryTake(out var first, 30000) & results.TryTake(out var second, 30000));
        Assert.Null(first.Key[bad]);
        Assert.NotNull(first.Value);
        Assert.Null(second.Value);
        // After sorting by source id: item 1 stays 09:00-11:00. Item 2, which runs from 22:00 the
        // day before to 02:00, is clipped to start at midnight. The all-day item 3 spans the whole
        // day and is the only one marked inactive.
        var activities = second.Key[good].Activities.OrderBy(a => a.SourceId).ToArray();
        Assert.Equal(new[] { "S1", "S2", "S3" }, activities.Select(a => a.DisplayName));
        Assert.Equal(new[] { Day.AddHours(9), Day, Day }, activities.Select(a => a.From));
        Assert.Equal(new[] { Day.AddHours(11), Day.AddHours(2), Day.AddDays(1) }, activities.Select(a => a.To));
        Assert.Equal(new[] { true, true, false }, activities.Select(a => a.IsActive));
        // The group takes the timeline's name.
        Assert.Equal("Work", activities[0].Group.DisplayName);
    }

    [Fact]
    public void Search_YieldsTheDaysAskedFor_NewestFirst()
    {
        Mailbox(Item("1", "09T09:00:00", "09T10:00:00"), Item("2", "10T09:00:00", "10T10:00:00"), Item("3", "11T09:00:00", "11T10:00:00"), Item("4", "12T09:00:00", "12T10:00:00"));

        // The items fall on the day before Day, on Day, on the day after and two days after.
        // Asking from Day to the next day returns the items of those two days, newest first.
        var found = sources.ActivityFetchers[Key].Enumerate(Timeline("secret"), Utils.TimeIntFromDate(Day), Utils.TimeIntFromDate(Day.AddDays(1)), "", false);

        Assert.Equal(new[] { "3", "2" }, found.Select(a => a.SourceId));
    }

    [Fact]
    public void GetCalendarItems_GivesTheItemsOverlappingTheRange_AtMostTwenty()
    {
        // Range(10, 21) gives minutes 10 to 30, that is 21 one-minute items inside the window. One
        // more item ends exactly at the window's start and another starts exactly at its end.
        Mailbox(Enumerable.Range(10, 21).Select(m => Item("m" + m, $"10T09:{m}:00", $"10T09:{m + 1}:00"))
            .Concat(new[] { Item("before", "10T08:00:00", "10T09:00:00"), Item("after", "10T18:00:00", "10T19:00:00") }).ToArray());

        var items = ExchangeCalendarService.GetCalendarItems("ann", "secret", Day.AddHours(9), Day.AddHours(18)).ToArray();

        // Both boundary items are left out, and of the 21 overlapping items only m10 to m29 come
        // back.
        Assert.Equal(20, items.Length);
        Assert.Equal(Enumerable.Range(10, 20).Select(m => "m" + m), items.Select(i => i.ItemId.Id));
    }
}
