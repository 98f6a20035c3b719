using System.Collections.Generic;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// The category groups by name, and the group of the calendar being read for appointments
    /// without a known category.
    /// </summary>
    public class OutlookGroups
    {
        private readonly Dictionary<string, Group> _categoryGroups = new Dictionary<string, Group>();
        private Group _defaultGroup;

        public void Add(Group group)
        {
            _categoryGroups[group.Name] = group;
        }

        public void SetDefaultGroup(Group group)
        {
            _defaultGroup = group;
        }

        /// <summary>
        /// Outlook keeps an appointment's categories as one comma-separated string; the first
        /// known category wins.
        /// </summary>
        public Group GetGroupOrDefault(string categories)
        {
            foreach (var category in (categories ?? "").Split(','))
            {
                if (_categoryGroups.TryGetValue(category.Trim(), out var group))
                {
                    return group;
                }
            }

            return _defaultGroup;
        }
    }
}
