/*
 * Registers the Outlook calendar timeline with the client when the plugin is built: the timeline
 * type, factories for timelines and their entities, a day view loader, a dialog model, a wizard
 * editor and an activity fetcher, all under one type name. Display names and the description are
 * passed as lambdas, so the translator is only called when they are read.
 */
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

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private const string NameTranslationKey = "CyveTor.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Holds the same value as TimelineTypeName; the registrations below use TimelineTypeName
        /// for both registries.
        /// </summary>
        public const string SourceTypeName = "CyveTor/OutlookCalendar";

        public const string TimelineTypeName = "CyveTor/OutlookCalendar";

        private readonly ITranslator _translator;

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            _translator = translator;

            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
            var pluginSource = new PluginSource(pluginContext);
            // The latest version of the type is registered, and the timeline factory captures it,
            // so every timeline created shares this one instance.
            var timelineType =
                new TimelineType(pluginSource, TimelineTypeName, () => _translator.Translate(NameTranslationKey)).GetLatestVersion(true);
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName,
                    timeline => timeline.TimelineType.DisplayName()));
            // Timeline entities are created as SingleGroupActivity objects with no group given.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity(null));

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);

            sourceTypeRegistry.RegisterDialogModel(TimelineTypeName,
                serviceLocator.GetInstance<Wizard.AddOutlookCalendarSourceTimelineViewModel>);

            sourceTypeRegistry.RegisterEditor(
                new WizardTimelineEditor<TimelineEditorWizardState>(
                    new EditButtonDescriptor(new SourceType(TimelineTypeName, () => _translator.Translate(NameTranslationKey), 4),
                        WebTopics.HelpAddOutlookTimeline), "CyveTor.Editor.Edit")
                    .WithDescription(() => translator.Translate("CyveTor.Plugin.OutlookCalendar.Description")));

            sourceTypeRegistry.RegisterFactory(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
