using System;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// Reads the next day of the calendar with the entered user and password; on success the
        /// new timeline is created, or the edited one updated, and queued in the wizard state. A
        /// failure is kept in Error.
        /// </summary>
        private bool TestConnection()
        {
            try
            {
                var updateInterval = TimeSpan.FromMinutes(double.Parse(UpdateInterval));
                var now = DateTime.Now;
                ExchangeCalendarService.GetCalendarItems(Username, Password, now, now.AddDays(1));

                var timeline = (ExchangeCalendarTimeline)(State.Timeline ?? _timelineFactory.CreateTimeline(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, Title));
                timeline.Name = Title;
                timeline.UpdateInterval = updateInterval;
                timeline.Username = Username;
                timeline.EncryptedPassword = _passwordEncryptor.Encrypt(Password);

                if (State.Timeline == null)
                    State.AddedTimelines.Add(timeline);
                else
                    State.UpdatedTimelines.Add(timeline);
                Error = null;
                return true;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
        }
    }
}
