// Stand-in for the desktop client: the timeline, activity and group types that timeline plug-ins
// build and fill. Not the real client.
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Plugins.Timelines
{
    public partial class TimelineOwner
    {
        public string DisplayName { get; set; }
    }

    public partial class TimelineType
    {
        private readonly Func<string> displayName;

        public TimelineType(Version pluginVersion, string name, Func<string> displayName, bool allowMultiple)
        {
            Name = name;
            this.displayName = displayName;
            AllowsMultiple = allowMultiple;
        }

        public TimelineType(Shared.Plugins.PluginSource source, string name, Func<string> displayName)
            : this(source.PluginVersion, name, displayName, false)
        {
        }

        public string Name { get; }
        public bool AllowsMultiple { get; private set; }

        public string DisplayName() => displayName();

        public TimelineType AllowMultiple(bool allow)
        {
            AllowsMultiple = allow;
            return this;
        }

        public TimelineType GetLatestVersion(bool latest) => this;
    }

    /// <summary>A timeline with its settings in a property bag; the indexer, Properties and
    /// SetPropertyValue all write the same bag.</summary>
    public partial class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public TimelineType TimelineType { get; }
        public string TypeName { get; set; }
        public string Name { get; set; }
        public TimelineOwner Owner { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public string ErrorMessage { get; set; }

        public string DisplayName => string.IsNullOrEmpty(Name) ? getDefaultDisplayName(this) : Name;

        public object this[string key]
        {
            get => Properties.TryGetValue(key, out var value) ? value : null;
            set => Properties[key] = value;
        }

        public T GetPropertyValueOrDefault<T>(string key) => this[key] is T value ? value : default(T);

        public void SetPropertyValue(string key, object value) => this[key] = value;
    }
}

namespace Oblatix.CyveTor.Plugins.Groups
{
    /// <summary>Both vocabularies the plug-ins use name one set of values: Id/Name,
    /// Key/SourceId, Label/DisplayName.</summary>
    public partial class Group
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
        public int Color { get; set; }

        public string Name { get => Id; set => Id = value; }
        public string SourceId { get => Key; set => Key = value; }
        public string DisplayName { get => Label; set => Label = value; }
    }
}

namespace Oblatix.CyveTor.Plugins.Folders
{
    public partial class Folder
    {
    }
}

namespace Oblatix.CyveTor.Plugins.Activities
{
    /// <summary>Both vocabularies the plug-ins use name one set of values: Key/SourceId,
    /// Label/DisplayName, Tags/Description, StartTime/From, EndTime/To, IsGroup/IsActive.</summary>
    public partial class Activity
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Tags { get; set; }
        public Group Group { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsGroup { get; set; } = true;

        public string SourceId { get => Key; set => Key = value; }
        public string DisplayName { get => Label; set => Label = value; }
        public string Description { get => Tags; set => Tags = value; }
        public DateTime From { get => StartTime; set => StartTime = value; }
        public DateTime To { get => EndTime; set => EndTime = value; }
        public bool IsActive { get => IsGroup; set => IsGroup = value; }
    }

    public partial class SingleGroupActivity : Activity
    {
        public SingleGroupActivity()
        {
        }

        public SingleGroupActivity(Group group)
        {
            Group = group;
        }
    }
}

namespace Oblatix.CyveTor.Plugins.Activities.Queryables
{
    public static partial class DateTimeExtensions
    {
        /// <summary>Drops the part below a second.</summary>
        public static DateTime Trim(this DateTime value) => new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
    }
}

namespace Oblatix.CyveTor.Plugins
{
    public partial interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}
