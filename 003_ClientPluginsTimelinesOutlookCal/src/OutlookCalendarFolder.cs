namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// An Outlook folder that holds appointments, as listed for the wizard.
    /// </summary>
    public class OutlookCalendarFolder
    {
        public string Name { get; set; }

        public string OutlookFolderId { get; set; }
    }
}
