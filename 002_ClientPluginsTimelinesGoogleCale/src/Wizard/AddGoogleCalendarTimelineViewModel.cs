/*
 * Runs a one-page wizard step that connects a Google Calendar account and lets the user choose
 * which calendars a timeline shows. For a new timeline, the authorize command gets a credential
 * from the service using a random per-instance id, then loads the calendar list. For an existing
 * timeline, no authorization is done: the list loads when the view loads, using the timeline's
 * stored value, and its saved calendars come pre-checked. When the wizard asks to advance, a
 * background task marshals the check onto the UI dispatcher. The check fills in the timeline from
 * the title and the checked calendars, then records it in the shared wizard state as added or
 * updated.
 */
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Google.Apis.Auth.OAuth2;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		private DelegateCommand _authorizeCommand;
		private string _title;
		private bool _connectionStatusVisible;
		private Exception _error;
		private GoogleCalendarListItem[] _calendarList;
		private bool _calendarListVisible;
		/// <summary>
		/// Generated once per view model and used for both authorization and listing; it is saved
		/// as a new timeline's InputPassword, which is why LoadCalendarsAsync lists an existing
		/// timeline's calendars with that field.
		/// </summary>
		private readonly string Username = Guid.NewGuid().ToString();
		private UserCredential _googleUserCredential;
		/// <summary>
		/// Non-null only while an authorization is pending, so OnCancel can tell whether there is
		/// anything to cancel.
		/// </summary>
		private CancellationTokenSource _cts;


		public DelegateCommand AuthorizeCommand
		{
			get { return _authorizeCommand; }
			private set { _authorizeCommand = value; }
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title == value)
					return;
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return _connectionStatusVisible; }
			set
			{
				if (_connectionStatusVisible == value)
					return;
				_connectionStatusVisible = value;
				RaisePropertyChanged(() => ConnectionStatusVisible);
				RaisePropertyChanged(() => ConnectionSuccessful);
			}
		}

		public Exception Error
		{
			get { return _error; }
			set
			{
				if (_error == value)
					return;
				_error = value;
				// Every new error is reported as soon as it is assigned; the equality check above
				// keeps one exception from being reported twice, and clearing it reports nothing.
				if (_error != null)
					ErrorReporter.Report(_error, null);
				RaisePropertyChanged(() => Error);
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get { return _calendarList; }
			set
			{
				if (_calendarList == value)
					return;
				_calendarList = value;
				RaisePropertyChanged(() => CalendarList);
			}
		}

		public bool CalendarListVisible
		{
			get { return _calendarListVisible; }
			set
			{
				if (_calendarListVisible == value)
					return;
				_calendarListVisible = value;
				RaisePropertyChanged(() => CalendarListVisible);
			}
		}

		public bool ConnectionSuccessful
		{
			// True when editing an existing timeline or holding a credential, as long as no error
			// is set; the ConnectionStatusVisible setter re-raises it so bindings refresh.
			get { return (GetState().Timeline != null || _googleUserCredential != null) && Error == null; }
		}

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			HeaderTitle = _("GoogleCalendarImport_AddGoogleCalander");
			Title = _("GoogleCalendarImport_AddGoogleCalander");
			HeaderHelpUrl = WebTopics.HelpAddGoogleTimeline;
			AuthorizeCommand = new DelegateCommand(AuthorizeTaskAsync);
		}

		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			// An existing timeline skips authorization: its calendars load at once and the
			// authorize command is disabled.
			var isNewTimeline = GetState().Timeline == null;
			if (!isNewTimeline)
			{
				Title = string.IsNullOrEmpty(GetState().Timeline.Name)
					? _("GoogleCalendarImport_AddGoogleCalander")
					: GetState().Timeline.Name;
				try
				{
					await LoadCalendarsAsync();
				}
				catch (Exception ex)
				{
					Error = ex;
				}
			}
			AuthorizeCommand.IsEnabled = isNewTimeline;
		}

		private async void AuthorizeTaskAsync()
		{
			try
			{
				// A new attempt starts without the error of an earlier one.
				Error = null;
				IsBusy = true;
				ConnectionStatusVisible = true;
				_cts = new CancellationTokenSource();
				// If OnCancel cancels this token, the resulting OperationCanceledException is
				// swallowed without setting Error, and the calendar list still loads below.
				await TryAuthorizeAsync(_cts.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				_googleUserCredential = null;
				Error = ex;
			}
			finally
			{
				ConnectionStatusVisible = false;
				IsBusy = false;
				_cts = null;
			}
			// Calendars load even after a failed or cancelled authorization; a load failure
			// replaces any earlier error.
			try
			{
				await LoadCalendarsAsync();
			}
			catch (Exception ex)
			{
				Error = ex;
			}
			RaisePropertyChanged(() => ConnectionSuccessful);
			// Re-enables advancing, which CanMoveToNextPageAction switches off when it starts.
			CanMoveToNextPageIsAllowed = true;
		}

		private async Task LoadCalendarsAsync()
		{
			var timeline = (GoogleCalendarTimeline)GetState().Timeline;
			if (timeline == null)
			{
				CalendarList = await googleCalendarService.GetCalendarList(Username);
			}
			else
			{
				CalendarList = await googleCalendarService.GetCalendarList(timeline.InputPassword);
				if (timeline.CalendarsToShow != null)
				{
					// Only items whose Id appears in CalendarsToShow get checked; the others keep
					// the state the service returned.
					EnumerableHelper.Each<GoogleCalendarListItem>(CalendarList, item =>
					{
						if (timeline.CalendarsToShow.Contains(item.Id))
						{
							item.IsChecked = true;
						}
					});
				}
			}
			CalendarListVisible = true;
		}

		public override async Task<bool> CanMoveToNextPage() 
		{
			// The check reads and sets bindable properties, so it is sent through the UI
			// dispatcher from a background task.
			return await Task.Factory.StartNew<bool>(CanMoveToNextPageInUiThread);
		}

		private async Task<bool> TryAuthorizeAsync(CancellationToken cancellationToken)
		{
			_googleUserCredential = await googleCalendarService.GetCredentialsAsync(Username, cancellationToken);
			return _googleUserCredential != null;
		}

		private bool CanMoveToNextPageAction()
		{
			// On the missing-credential path advancing stays disabled until another authorization
			// finishes; the empty-selection path re-enables it before returning.
			CanMoveToNextPageIsAllowed = false;
			GoogleCalendarTimeline timeline;
			if (GetState().Timeline != null)
			{
				timeline = (GoogleCalendarTimeline)GetState().Timeline;
			}
			else
			{
				if (_googleUserCredential == null)
					return false;
				// A new timeline gets fixed connection fields, with the per-instance id as its
				// password and an empty access token.
				timeline = (GoogleCalendarTimeline)timelineFactory.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google Calendar");
				timeline.InputUsername = "GoogleCalendar";
				timeline.InputPassword = Username;
				timeline.AccessToken = "";
			}

			timeline.Name = string.IsNullOrEmpty(Title) ? _("GoogleCalendarImport_AddGoogleCalander") : Title;
			timeline.UpdateInterval = TimeSpan.FromMinutes(15);
			// A null list counts as empty. For example, three calendars with two checked put those
			// two ids into CalendarsToShow, while none checked sets an error and refuses to
			// advance.
			var selectedCalendars = CalendarList?.Where(item => item.IsChecked).ToArray() ?? new GoogleCalendarListItem[0];
			if (!selectedCalendars.Any())
			{
				Error = new Exception("Select at least one calendar.");
				CanMoveToNextPageIsAllowed = true;
				return false;
			}
			timeline.CalendarsToShow = selectedCalendars.Select(item => item.Id).ToArray();

			// The same object goes to AddedTimelines for a new timeline and to UpdatedTimelines
			// when an existing one is edited.
			if (GetState().Timeline == null)
				GetState().AddedTimelines.Add(timeline);
			else
				GetState().UpdatedTimelines.Add(timeline);
			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No next page: together with IsLastPage this is the wizard's final step.
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}

		protected override void OnCancel()
		{
			// With no authorization pending, cancelling does nothing here, and no message box is
			// raised.
			if (_cts == null)
				return;
			_cts.Cancel();
			RaiseMessageBoxShown(MessageButtons.Cancel);
		}

		private bool CanMoveToNextPageInUiThread()
		{
			return Application.Current.Dispatcher.Invoke<bool>(InvokeCanMoveToNextPageAction);
		}

		private bool InvokeCanMoveToNextPageAction()
		{
			return CanMoveToNextPageAction();
		}
	}
}
