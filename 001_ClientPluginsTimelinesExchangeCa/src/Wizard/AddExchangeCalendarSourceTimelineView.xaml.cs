/*
 * Code-behind for the Exchange calendar wizard page; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
