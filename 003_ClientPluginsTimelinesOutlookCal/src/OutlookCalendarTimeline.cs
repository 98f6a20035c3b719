/*
 * Timeline that keeps its Outlook settings in the base Properties dictionary, keyed by property
 * name.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // A missing list is created empty and stored on first read, so items added to the
            // returned list are kept.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ??
                   (OutlookCalendars = new List<OutlookCalendar>());
            set => Properties[nameof(OutlookCalendars)] = value;
        }

        public bool UseCategories
        {
            // When no value is stored, true is written back and returned.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = true);
            set => Properties[nameof(UseCategories)] = value;
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
