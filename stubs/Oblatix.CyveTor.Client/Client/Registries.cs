// Stand-in for the desktop client: the registries a timeline plug-in registers into, the day view
// and search contracts, and the host's registry that keeps what was registered and hands it out.
// Each call form the plug-ins use writes one store. Not the real client.
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Shared.Plugins
{
    public partial class PluginSource
    {
        public PluginSource(PluginContext context)
        {
            Context = context;
        }

        public PluginContext Context { get; }
        public Version PluginVersion => Context.PluginVersion;
    }
}

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    public partial interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory);
    }

    public partial interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterSourceType(string sourceTypeName, IDayViewLoader loader);
        void RegisterTimelineFinalizer(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page);
        void RegisterWizard(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page);
        void RegisterDialogModel(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page);
        void RegisterSourceType(SourceType sourceType);
        void RegisterSourceTypeInfo(SourceType sourceType);
        void RegisterEditor(WizardTimelineEditor<TimelineEditorWizardState> editor);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterFactory(string sourceTypeName, IActivityFetcher fetcher);
    }

    public partial class SourceType
    {
        public SourceType(string name, Func<string> displayName, bool isHidden, bool isEnabled, Func<string> title, Func<string> description, string helpTopic)
            : this(name, displayName, 0)
        {
            HelpTopicName = helpTopic;
        }

        public SourceType(string name, Func<string> displayName, int order)
        {
            Name = name;
        }

        public string Name { get; }
        public string HelpTopicName { get; private set; }
        public string IconUri { get; private set; }

        public SourceType HelpTopic(string helpTopic)
        {
            HelpTopicName = helpTopic;
            return this;
        }

        public SourceType Icon(string uri)
        {
            IconUri = uri;
            return this;
        }

        public SourceType Description(Func<string> description) => this;
    }

    public partial class EditButtonDescriptor
    {
        public EditButtonDescriptor(SourceType sourceType, string helpTopic)
        {
            SourceType = sourceType;
        }

        public SourceType SourceType { get; }
    }

    public partial class WizardTimelineEditor<TState>
    {
        public WizardTimelineEditor(EditButtonDescriptor descriptor, string editTextKey)
        {
            Descriptor = descriptor;
        }

        public EditButtonDescriptor Descriptor { get; }
        public Func<string> Description { get; private set; }

        public WizardTimelineEditor<TState> WithDescription(Func<string> description)
        {
            Description = description;
            return this;
        }
    }

    /// <summary>The host's store of source types: day view loaders, wizard pages, source type
    /// infos, editors and activity fetchers by source type name.</summary>
    public partial class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> Wizards { get; } = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();
        public Dictionary<string, SourceType> SourceTypes { get; } = new Dictionary<string, SourceType>();
        public Dictionary<string, WizardTimelineEditor<TimelineEditorWizardState>> Editors { get; } = new Dictionary<string, WizardTimelineEditor<TimelineEditorWizardState>>();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;
        public void RegisterSourceType(string sourceTypeName, IDayViewLoader loader) => RegisterDayViewLoader(sourceTypeName, loader);
        public void RegisterTimelineFinalizer(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page) => Wizards[sourceTypeName] = page;
        public void RegisterWizard(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page) => RegisterTimelineFinalizer(sourceTypeName, page);
        public void RegisterDialogModel(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> page) => RegisterTimelineFinalizer(sourceTypeName, page);
        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;
        public void RegisterSourceTypeInfo(SourceType sourceType) => RegisterSourceType(sourceType);

        public void RegisterEditor(WizardTimelineEditor<TimelineEditorWizardState> editor)
        {
            RegisterSourceType(editor.Descriptor.SourceType);
            Editors[editor.Descriptor.SourceType.Name] = editor;
        }

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;
        public void RegisterFactory(string sourceTypeName, IActivityFetcher fetcher) => RegisterActivityFetcher(sourceTypeName, fetcher);
    }

    /// <summary>The host's store of timeline types and of the factories of timelines and of their
    /// entities; it creates timelines and entities from them.</summary>
    public partial class TimelineRegistry : ITimelineTypeRegistry, Common.Core.ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, Func<object>> entityFactories = new Dictionary<string, Func<object>>();

        public Dictionary<string, TimelineType> TimelineTypes { get; } = new Dictionary<string, TimelineType>();
        public TimelineOwner Owner { get; set; } = new TimelineOwner { DisplayName = Environment.UserName };

        public void RegisterTimelineType(TimelineType timelineType) => TimelineTypes[timelineType.Name] = timelineType;
        public void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline => timelineFactories[typeName] = factory;
        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) => entityFactories[typeName] = () => factory();

        public Timeline CreateTimeline(string typeName, string name)
        {
            if (!timelineFactories.TryGetValue(typeName, out var factory))
                throw new KeyNotFoundException("No timeline factory is registered for " + typeName);
            var timeline = factory();
            timeline.Owner = Owner;
            timeline.Name = name;
            return timeline;
        }

        /// <summary>The entity the timeline type registered when it is a T, else a plain T.</summary>
        public T Create<T>(Timeline timeline)
        {
            if (entityFactories.TryGetValue(timeline.TypeName, out var factory) && factory() is T entity)
                return entity;
            return Activator.CreateInstance<T>();
        }
    }
}

namespace Oblatix.CyveTor.Common.Core
{
    public partial interface ITimelineFactory
    {
        Timeline CreateTimeline(string typeName, string name);
    }
}

namespace Oblatix.CyveTor.Client.Views.DayView
{
    public partial interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public partial class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }
}

namespace Oblatix.CyveTor.Client.Plugins
{
    public partial interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    /// <summary>Days are counted as whole days from 1970-01-01.</summary>
    public static partial class Utils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static DateTime DateFromTimeInt(int date) => Epoch.AddDays(date);

        public static int TimeIntFromDate(DateTime date) => (int)(date.Date - Epoch).TotalDays;
    }
}
