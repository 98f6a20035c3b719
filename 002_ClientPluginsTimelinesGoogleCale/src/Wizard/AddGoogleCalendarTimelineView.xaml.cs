/*
 * Code-behind for a wizard view derived from ViewControl, whose constructor only loads the layout
 * declared in its XAML through InitializeComponent.
 */
using Oblatix.CyveTor.Client.Main.Views;
using System.Windows;
using System.Windows.Controls;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddGoogleCalendarTimelineView.xaml
    /// </summary>
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            this.InitializeComponent();
        }
    }
}
