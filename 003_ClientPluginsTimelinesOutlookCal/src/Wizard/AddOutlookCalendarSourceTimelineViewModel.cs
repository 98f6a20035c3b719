/*
 * Drives the single wizard page that creates or edits an Outlook calendar timeline. When the view
 * loads, it lists the folders returned by OutlookCalendarImporter as checkable items. In edit mode
 * it also checks the folders already stored in State.Timeline and copies that timeline's name,
 * interval and category flag into the page. On Next, CanMoveToNextPage runs CheckAndMoveNext back
 * on the UI dispatcher, which normalises the interval and then calls MoveNext. MoveNext builds or
 * updates the timeline from the checked items, imports events for the coming day, and records the
 * timeline in State as new or changed. Any exception is kept in Error, and a false result shows
 * the connection status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{


    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly Oblatix.CyveTor.Common.Core.ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        /// <summary>
        /// Kept as text; CheckAndMoveNext replaces any value that is not an integer with "5" before
        /// MoveNext parses it.
        /// </summary>
        private string _updateInterval;
        private string _title;
        private List<OutlookCalendarModelItem> _outlookCalendars;
        private bool _connectionStatusVisible;
        /// <summary>
        /// Holds the exception caught by MoveNext; it is not cleared when a later attempt succeeds.
        /// </summary>
        private Exception _error;
        private bool _useCategories;

        public AddOutlookCalendarSourceTimelineViewModel(
            Oblatix.CyveTor.Common.Core.ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory)
        {
            this._timelineFactory = timelineFactory;
            this._timelineEntityFactory = timelineEntityFactory;

            this.DisplayName = Properties.Resources.ResourceManager.GetString("Outlook Calendar");
            this.Title = Properties.Resources.ResourceManager.GetString("Outlook Calendar");
            // Five minutes is the default, matching the fallback used in CheckAndMoveNext and
            // MoveNext.
            this.UpdateInterval = "5";
            this.WebsiteHelpUri = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }

        public string UpdateInterval
        {
            get { return this._updateInterval; }
            set
            {
                // Returning early on an equal value avoids raising a change notification for an
                // unchanged value.
                if (string.Equals(this._updateInterval, value))
                    return;
                this._updateInterval = value;
                this.OnPropertyChanged("UpdateInterval");
            }
        }

        public string Title
        {
            get { return this._title; }
            set
            {
                if (string.Equals(this._title, value))
                    return;
                this._title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get
            {
                return this._outlookCalendars;
            }
            set
            {
                if (object.Equals(this._outlookCalendars, value))
                    return;
                this._outlookCalendars = value;
                this.OnPropertyChanged("OutlookCalendars");
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return this._connectionStatusVisible; }
            set
            {
                if (this._connectionStatusVisible == value)
                    return;
                this._connectionStatusVisible = value;
                this.OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        public Exception Error
        {
            get
            {
                return this._error;
            }
            set
            {
                if (!object.Equals(this._error, value))
                {
                    this._error = value;
                    this.OnPropertyChanged("Error");
                }
            }
        }

        /// <summary>
        /// Returns true while no list is loaded, so the page treats an empty state as the
        /// multi-calendar case. This property is derived, so OnViewLoaded raises its notification
        /// by hand.
        /// </summary>
        public bool MultipleCalendars
        {
            get
            {
                if (this.OutlookCalendars == null)
                {
                    return true;
                }
                return this.OutlookCalendars.Count > 1;
            }
        }

        public bool UseCategories
        {
            get { return this._useCategories; }
            set
            {
                if (this._useCategories == value)
                    return;
                this._useCategories = value;
                this.OnPropertyChanged("UseCategories");
            }
        }


        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // Each load builds a fresh list, so check marks from an earlier load are dropped and
            // rebuilt below.
            List<OutlookCalendarModelItem> outlookCalendarModelItems = OutlookCalendarImporter.GetAllCalendarFolders().Select(f => new OutlookCalendarModelItem { OutlookCalendarFolder = f }).ToList();
            this.OutlookCalendars = outlookCalendarModelItems;
            // A lone calendar is pre-checked, so Next can succeed without user input.
            if (this.OutlookCalendars.Count == 1)
            {
                this.OutlookCalendars[0].IsChecked = true;
            }
            // A non-null State.Timeline means the wizard is editing an existing timeline rather
            // than creating one.
            if (this.State.Timeline != null)
            {
                // Checks every listed folder whose id matches a calendar stored in the edited
                // timeline.
                EnumerableHelper.Each(this.OutlookCalendars.Where(this.IsInSettingsTimeline), i => i.IsChecked = true);
                this.Title = string.IsNullOrEmpty(this.State.Timeline.Name)
                    ? Properties.Resources.ResourceManager.GetString("Outlook Calendar")
                    : this.State.Timeline.Name;
                // TotalMinutes is a double, so a stored interval such as 90 seconds shows as "1.5"
                // and then fails the integer parse in CheckAndMoveNext, which resets it to "5".
                this.UpdateInterval = this.State.Timeline.UpdateInterval.TotalMinutes.ToString();
                // The cast throws if the edited timeline is not an OutlookCalendarTimeline.
                this.UseCategories = ((OutlookCalendarTimeline)this.State.Timeline).UseCategories;
            }
            // Raised here because MultipleCalendars depends on the list just assigned.
            this.OnPropertyChanged("MultipleCalendars");
        }

        public override Task<bool> CanMoveToNextPage()
        {

            // The check is started on a worker task, but CanMoveToNextPageInUiThread marshals it
            // back to the dispatcher. The property setters and Outlook calls therefore run on the
            // UI thread while the task blocks and waits.
            return Task.Run(() => this.CanMoveToNextPageInUiThread());
        }

        private bool CanMoveToNextPageInUiThread()
        {
            return Application.Current.Dispatcher.Invoke<bool>(this.CheckAndMoveNext);
        }

        /// <summary>
        /// No further page; IsLastPage makes this page the end of the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        private bool MoveNext()
        {
            try
            {
                List<OutlookCalendar> calendars = (
                    from c in this.OutlookCalendars
                    where c.IsChecked
                    select this.ConvertToOutlookCalendar(c)).ToList();
                // With nothing checked it returns false without setting Error, so CheckAndMoveNext
                // still shows the connection status.
                if (calendars.Count == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (this.State.Timeline == null)
                {
                    // The type name is passed for both arguments and is then set again on
                    // TypeName.
                    timeline = (OutlookCalendarTimeline)this._timelineFactory.CreateTimeline(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.TimelineTypeName);
                    timeline.TypeName = OutlookCalendarLoaderPlugin.TimelineTypeName;
                }
                else
                {
                    // Editing changes the existing timeline object in place rather than a copy.
                    timeline = (OutlookCalendarTimeline)this.State.Timeline;
                }

                timeline.Name = (string.IsNullOrEmpty(this.Title) ? Properties.Resources.ResourceManager.GetString("Outlook Calendar") : this.Title);
                // The interval was already validated by CheckAndMoveNext, so int.Parse here only sees an
                // integer string; "15" gives 15 minutes. Zero or negative values are not rejected.
                timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrEmpty(this.UpdateInterval) ? 5 : int.Parse(this.UpdateInterval));
                timeline.OutlookCalendars = calendars;
                timeline.UseCategories = this.UseCategories;
                // Clears any error message left from an earlier load of this timeline.
                timeline.ErrorMessage = "";

                // Clock.Now is read once, so both ends of the window come from the same instant:
                // from now to exactly 24 hours later, as clock times without offset.
                DateTimeOffset now = Clock.Now;
                // Groups and activities are created through the entity factory bound to this
                // timeline. Any exception thrown during the import lands in the catch below, and
                // the page stays put.
                OutlookCalendarImporter.GetEvents(
                    calendars,
                    this.UseCategories,
                    () => this._timelineEntityFactory.Create<Oblatix.CyveTor.Plugins.Groups.Group>(timeline),
                    () => this._timelineEntityFactory.Create<Oblatix.CyveTor.Plugins.Activities.Activity>(timeline),
                    now.DateTime,
                    now.AddDays(1).DateTime);

                // New timelines and edited ones go to separate State lists, matching the null
                // check above.
                if (this.State.Timeline == null)
                {
                    this.State.NewTimelines.Add(timeline);
                }
                else
                {
                    this.State.ChangedTimelines.Add(timeline);
                }
                return true;
            }
            catch (Exception error)
            {
                // The exception is exposed through Error, and returning false makes
                // CheckAndMoveNext show the connection status.
                this.Error = error;
                return false;
            }
        }

        /// <summary>
        /// When editing, a calendar keeps the color it already has in the stored timeline.
        /// Otherwise it gets the fixed default RGB(91, 155, 213). SingleOrDefault throws if two
        /// stored calendars share the id; MoveNext's catch handles that.
        /// </summary>
        private int GetCalendarColor(string calendarId)
        {
            if (this.State.Timeline != null)
            {
                OutlookCalendar outlookCalendar = ((OutlookCalendarTimeline)this.State.Timeline).OutlookCalendars.SingleOrDefault(
                    c => string.Equals(c.OutlookCalendarId, calendarId));
                if (outlookCalendar != null)
                {
                    return outlookCalendar.Color;
                }
            }
            return ColorFactory.FromRgb(91, 155, 213);
        }

        private bool IsInSettingsTimeline(OutlookCalendarModelItem outlookCalendarModelItem)
        {
            // Matches by comparing the stored calendar id with the folder id as plain strings.
            return ((OutlookCalendarTimeline)this.State.Timeline).OutlookCalendars.Any(c => string.Equals(c.OutlookCalendarId, outlookCalendarModelItem.OutlookCalendarFolder.OutlookFolderId));
        }

        /// <summary>
        /// Name and id come from the folder; the color comes from GetCalendarColor, so existing
        /// colors survive an edit.
        /// </summary>
        private OutlookCalendar ConvertToOutlookCalendar(OutlookCalendarModelItem outlookCalendarModelItem)
        {
            OutlookCalendar outlookCalendar = new OutlookCalendar();
            outlookCalendar.Name = outlookCalendarModelItem.OutlookCalendarFolder.Name;
            outlookCalendar.OutlookCalendarId = outlookCalendarModelItem.OutlookCalendarFolder.OutlookFolderId;
            outlookCalendar.Color = this.GetCalendarColor(outlookCalendarModelItem.OutlookCalendarFolder.OutlookFolderId);
            return outlookCalendar;
        }

        private bool CheckAndMoveNext()
        {
            int interval;
            // An empty or non-integer entry such as "abc" becomes "5" here, so int.Parse in
            // MoveNext only ever sees an integer string.
            if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out interval))
            {
                this.UpdateInterval = "5";
            }
            if (this.MoveNext())
            {
                return true;
            }
            // Reached whenever MoveNext fails, whether because nothing is checked or because an
            // exception was caught.
            this.ConnectionStatusVisible = true;
            return false;
        }
    }
}
