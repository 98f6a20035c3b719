/*
 * Wires the Google Calendar timeline into the host when the plugin is constructed. It creates one
 * calendar service, registers it and the importer, and builds the day-view loader and activity
 * fetcher through the object builder. It then registers the timeline type and its factories, the
 * source type, the add wizard and the display info, all under the same type name. The services are
 * registered before the object builder runs, so any dependency on them can be resolved.
 */
using System;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        public const string TimelineTypeName = "CyveTor/GoogleCalendar";
        public const string SourceTypeName = "CyveTor/GoogleCalendar";

        private const string NameResourceKey = "CyveTor.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // A single service instance, backed by the plugin's app data manager, is shared by
            // every consumer resolved from the registry.
            var googleCalendarService = new GoogleCalendarService(pluginContext.AppDataManager);

            serviceRegistry.RegisterInstance(googleCalendarService);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            var timelineType = new TimelineType(
                pluginContext.TypeContainer,
                TimelineTypeName,
                () => translator.Translate(NameResourceKey))
                .AllowMultiple(true);

            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // Each factory call makes a new timeline whose display name is the owner's display
            // name, trimmed of surrounding whitespace.
            timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(
                TimelineTypeName,
                () => new GoogleCalendarTimeline(
                    timelineType,
                    TimelineTypeName,
                    "",
                    timeline => timeline.Owner.DisplayName.Trim()));

            // Entities for this timeline type are SingleGroupActivity instances created with no
            // group.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity(null));

            sourceTypeRegistry.RegisterSourceType(
                TimelineTypeName,
                dayViewLoader);

            sourceTypeRegistry.RegisterWizard(
                TimelineTypeName,
                () => serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>());

            // Name and description use the same resource key. Their lambdas translate on every
            // call, so the text follows the current language.
            sourceTypeRegistry.RegisterSourceTypeInfo(
                new SourceType(
                    TimelineTypeName,
                    () => translator.Translate(NameResourceKey),
                    3)
                .HelpTopic(WebTopics.HelpAddGoogleTimeline)
                .Icon("pack://application:,,,/ClientPlugins.Timelines.GoogleCalendar;component/GoogleCalendar16.png")
                .Description(() => translator.Translate(NameResourceKey)));

            sourceTypeRegistry.RegisterActivityFetcher(
                TimelineTypeName,
                objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }
    }
}
