/*
 * Drives the single wizard page that collects an Exchange calendar's title, update interval,
 * username and password. When an existing timeline is opened, OnViewLoaded copies its stored
 * values into the bindable properties and decrypts the password. CanMoveToNextPage gates moving
 * on: it runs TestConnection on the UI thread and shows the connection status when the test fails.
 * Every property setter skips unchanged values and otherwise raises a change notification.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// Used to recover the plain password from the timeline's EncryptedPassword when the page
        /// loads.
        /// </summary>
        private readonly IPasswordEncryptor _passwordEncryptor;
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        /// <summary>
        /// Kept as text for binding; OnViewLoaded fills it from a TimeSpan's total minutes.
        /// </summary>
        private string _updateInterval;

        public string UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                if (_updateInterval == value) return;
                this._updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value) return;
                this._title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _connectionStatusVisible;
        private Exception _error;
        private string _username;
        private string _password;

        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                OnPropertyChanged("ConnectionStatusVisible");
            }
        }

        public Exception Error
        {
            get { return _error; }
            set
            {
                // Exception does not overload ==, so this compares references, and only a
                // different instance raises a notification.
                if (_error == value) return;
                _error = value;
                OnPropertyChanged("Error");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (_username == value) return;
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value) return;
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(IPasswordEncryptor passwordEncryptor, ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory)
        {
            _passwordEncryptor = passwordEncryptor;
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            Title = Loc.Translate("CyveTor.Plugin.ExchangeCalendar.Name");
            // Uses the same help topic as the registered source type.
            HelpTopicName = WebTopics.HelpAddExchangeTimeline;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // A null timeline leaves the constructor's default title and null credentials;
            // otherwise the page edits that timeline.
            if (!(State.Timeline is null))
            {
                Title = string.IsNullOrEmpty(State.Timeline.DisplayName) ? Loc.Translate("CyveTor.Plugin.ExchangeCalendar.Name") : State.Timeline.DisplayName;

                // TotalMinutes is a double formatted with the current culture; in an English
                // culture, 15 minutes gives "15" and 90 seconds gives "1.5".
                UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();
                // The cast throws InvalidCastException if the state holds a timeline of another
                // type.
                Username = ((ExchangeCalendarTimeline)State.Timeline).Username;
                Password = _passwordEncryptor.Decrypt(((ExchangeCalendarTimeline)State.Timeline).EncryptedPassword);
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run leaves the calling thread, but Dispatcher.Invoke then runs TestConnection
            // synchronously on the UI thread. The pool thread waits until the test finishes, and
            // the property change below happens on the UI thread.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
                                                         {
                                                             if (TestConnection())
                                                                 return true;

                                                             // Shown only after a failed test; it is not reset
                                                             // here when a later test succeeds.
                                                             ConnectionStatusVisible = true;
                                                             return false;
                                                         }));
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No following page exists; IsLastPage below also returns true.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }
    }
}
