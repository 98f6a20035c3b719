/*
 * Code-behind for a view control whose constructor only loads the layout declared in its paired
 * XAML.
 */
using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
