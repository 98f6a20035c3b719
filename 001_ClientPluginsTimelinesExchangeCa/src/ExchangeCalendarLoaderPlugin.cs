/*
 * Registers an Exchange calendar source with the host application when the plugin is constructed,
 * and the class has no other members. The constructor gives the timeline type registry a type
 * description plus factories for the timeline and its activity entities. It then gives the source
 * type registry a day view loader, a wizard finalizer, the source type description and an activity
 * fetcher. Display names are passed as lambdas, so translation happens each time a registry calls
 * them rather than once here.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Exchange365WebService;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.ObjectBuilding;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;

        /// <summary>
        /// Localization key, not display text; it becomes text only through Loc.Translate.
        /// </summary>
        private const string ExchangeCalendarName = "CyveTor.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator
            , ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            this.translator = translator;
            //RegisterTimeline
            var timelineType = new TimelineType(pluginContext.PluginVersion, "CyveTor/ExchangeCalendar", () => Loc.Translate(this.translator, ExchangeCalendarName), true);
            // This same TimelineType instance is passed into every ExchangeCalendarTimeline the
            // factory below creates, so the registry and the created timelines share one object.
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // The factory, entity factory, day view loader, finalizer, source type and fetcher are
            // all keyed by the same "CyveTor/ExchangeCalendar" string; changing one key without
            // the others breaks the link between them.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>("CyveTor/ExchangeCalendar", () => new ExchangeCalendarTimeline(timelineType, "CyveTor/ExchangeCalendar", Loc.Translate(null, ExchangeCalendarName), timeline => Loc.Translate(null, "CyveTor.Plugin.ExchangeCalendar.Name")));
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>("CyveTor/ExchangeCalendar", () => new SingleGroupActivity());

            // Built once through the object builder, so a single loader instance is registered and
            // shared under this key.
            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            sourceTypeRegistry.RegisterDayViewLoader("CyveTor/ExchangeCalendar", dayViewLoader);

            // The method group is passed as a delegate, so the wizard view model is resolved from
            // the service locator when the registry invokes it, not during plugin construction.
            sourceTypeRegistry.RegisterTimelineFinalizer("CyveTor/ExchangeCalendar", serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);

            sourceTypeRegistry.RegisterSourceType(new SourceType("CyveTor/ExchangeCalendar", () => Loc.Translate(this.translator, ExchangeCalendarName), false, true, () => Loc.Translate(this.translator, ExchangeCalendarName), () => Loc.Translate(this.translator, "CyveTor.Plugin.Source.ExchangeCalendarDesiciption"), WebTopics.HelpAddExchangeTimeline));

            sourceTypeRegistry.RegisterActivityFetcher("CyveTor/ExchangeCalendar", objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        }
    }
}
