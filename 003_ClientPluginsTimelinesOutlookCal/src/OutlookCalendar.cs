/*
 * Describes one chosen Outlook calendar: its display name, color and folder id.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }
        
        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }
}
