/*
 * Connects to Google Calendar, lists the account's calendars and saves the checked ones onto a new
 * or existing calendar timeline, as the only page of a wizard. For a new timeline, the authorize
 * command gets a credential under a per-instance key and then loads the calendar list with that
 * same key. An existing timeline loads its list with its stored key when the view loads, and
 * cannot authorize again. When the wizard tries to finish, validation runs on the UI dispatcher,
 * where the timeline is filled in and added or updated in the shared wizard state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.GoogleCalendar.Properties;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
	private readonly ITimelineFactory timelineFactory;
	private readonly GoogleCalendarService googleCalendarService;
	/// <summary>
	/// Generated once per view model, so the credential request, the calendar list fetch and the
	/// saved TimelineKey of a new timeline all use the same value.
	/// </summary>
	private readonly string authKey = Guid.NewGuid().ToString();
	private DelegateCommand _authorizeCommand;
	/// <summary>
	/// Non-null only while an authorization is running; OnCancel relies on this to know whether
	/// there is anything to cancel.
	/// </summary>
	private CancellationTokenSource? cts;
	private string _title;
	private bool _connectionStatusVisible;
	private Exception? _error;
	private GoogleCalendarListItem[] _calendarList;
	private bool _calendarListVisible;
	private UserCredential? credential;

	public DelegateCommand AuthorizeCommand
	{
		get { return _authorizeCommand; }
		private set { _authorizeCommand = value; }
	}

	public string Title
	{
		get => _title;
		set
		{
			if (_title == value)
				return;
			_title = value;

			OnPropertyChanged(nameof(Title));
		}
	}

	public bool ConnectionStatusVisible
	{
		get => _connectionStatusVisible;
		set
		{
			if (_connectionStatusVisible == value)
				return;
			_connectionStatusVisible = value;
			// Notifies the status text and color bindings instead of this property's own name.
			OnPropertyChanged("ConnectionStatusText");
			OnPropertyChanged("ConnectionColor");
		}
	}

	public Exception? Error
	{
		get => _error;
		set
		{
			if (_error == value)
				return;
			_error = value;
			OnPropertyChanged(nameof(Error));
			// After the bindings are notified, each change is also passed to ViewHelper.ShowError
			// with the window host.
			ViewHelper.ShowError(WindowHost, _error);
		}
	}

	public GoogleCalendarListItem[] CalendarList
	{
		get => _calendarList;
		set
		{
			if (_calendarList == value)
				return;
			_calendarList = value;
			OnPropertyChanged(nameof(CalendarList));
		}
	}

	public bool CalendarListVisible
	{
		get => _calendarListVisible;
		set
		{
			if (_calendarListVisible == value)
				return;
			_calendarListVisible = value;
			OnPropertyChanged(nameof(CalendarListVisible));
		}
	}

	/// <summary>
	/// False for a new timeline before a credential exists; otherwise true only while no error is
	/// set.
	/// </summary>
	public bool ConnectionSuccessful =>
		State.EditedTimeline != null || credential != null
			? Error == null
			: false;

	public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory,
		GoogleCalendarService googleCalendarService)
	{
		this.timelineFactory = timelineFactory;
		this.googleCalendarService = googleCalendarService;
		Name = Translation.Current[TranslationKey.Name];
		Title = Translation.Current[TranslationKey.Name];
		HelpTopic = WebTopics.HelpAddGoogleTimeline;
		AuthorizeCommand = new DelegateCommand(OnAuthorize);
	}

	public override async void OnViewLoaded(bool isReloaded)
	{
		base.OnViewLoaded(isReloaded);
		var isNewTimeline = State.EditedTimeline == null;
		if (!isNewTimeline)
		{
			Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
				? Translation.Current[TranslationKey.Name]
				: State.EditedTimeline.DisplayName;
			try
			{
				await LoadCalendarList();
			}
			catch (Exception ex)
			{
				Error = ex;
			}
		}

		// Only new timelines can be authorized; an edited timeline keeps its stored key.
		AuthorizeCommand.CanExecute = isNewTimeline;
	}

	private async void OnAuthorize()
	{
		try
		{
			IsRefreshing = true;
			cts = new CancellationTokenSource();
			ShowCancelButton = true;

			// A cancel from OnCancel ends here as OperationCanceledException, which is swallowed
			// without setting Error.
			await BrowseClicked(cts.Token);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			credential = null;
			Error = ex;
		}
		finally
		{
			ShowCancelButton = false;
			IsRefreshing = false;
			cts = null;
		}

		try
		{
			// Runs even after a failed or cancelled authorization; any failure there becomes
			// Error.
			await this.LoadCalendarList();
		}
		catch (Exception ex)
		{
			Error = ex;
		}

		// ConnectionSuccessful is computed, so its change is raised by hand once credential and
		// Error have settled.
		OnPropertyChanged(nameof(ConnectionSuccessful));
		ConnectionStatusVisible = true;
	}

	private async Task LoadCalendarList()
	{
		var editedTimeline = (GoogleCalendarTimeline?)State.EditedTimeline;
		if (editedTimeline == null)
		{
			CalendarList = await googleCalendarService.GetCalendarList(authKey);
		}
		else
		{
			CalendarList = await googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);
			if (editedTimeline.CalendarsToShow != null)
			{
				// Pre-checks items whose Id is in the saved CalendarsToShow, so reopening a
				// timeline shows its earlier selection.
				EnumerableHelper.Each(CalendarList, item =>
				{
					if (editedTimeline.CalendarsToShow.Contains(item.Id))
						item.IsChecked = true;
				});
			}
		}

		CalendarListVisible = true;
	}

	public override async Task<bool> CanMoveToNextPage()
	{
		// OnValidate runs on a worker task, which then blocks until the dispatcher has run IsSet.
		return await Task.Factory.StartNew(OnValidate);
	}

	private async Task<bool> BrowseClicked(CancellationToken cancellationToken)
	{
		credential = await googleCalendarService.GetCredentialsAsync(authKey, cancellationToken);

		return credential != null;
	}

	private bool IsSet()
	{
		// Clears any earlier status message; it is shown again only when no calendar is checked.
		ConnectionStatusVisible = false;
		GoogleCalendarTimeline timeline;
		if (State.EditedTimeline == null)
		{
			// A new timeline cannot be created until authorization has produced a credential.
			if (credential == null)
				return false;

			timeline =
				(GoogleCalendarTimeline)timelineFactory.Create(
					TimelineTypeIds.GoogleCalendarServiceTimelineTypeId, "");

			timeline.TimelineKey = authKey;
			timeline.SourceAddress = "";
			timeline.SourceTypeName = TimelineTypeIds.GoogleCalendarServiceTimelineTypeId;
		}
		else
		{
			timeline = (GoogleCalendarTimeline)State.EditedTimeline;
		}

		timeline.DisplayName = !string.IsNullOrEmpty(Title)
				? Title
				: Translation.Current[TranslationKey.ManicTimeOnlineTimelinePreviewTitle]
			;

		timeline.UpdateInterval = TimeSpan.FromMinutes(30);
		var calendarList =
			(CalendarList ?? []).Where(c => c.IsChecked).ToArray();
		if (calendarList.Any() is false)
		{
			Error = new ArgumentException(GoogleCalendarResource.mustSelectOneCalendarOrMore);
			ConnectionStatusVisible = true;
			return false;
		}

		timeline.CalendarsToShow = calendarList.Select(c => c.Id).ToArray();

		if (State.EditedTimeline == null)
			State.AddTimeline(timeline);
		else
			State.UpdateTimeline(timeline);

		return true;
	}

	public override WizardModel<TimelineEditorWizardState>? GetNextPage()
	{
		return null;
	}

	public override bool IsLastPage => true;

	protected override void OnCancel()
	{
		if (cts != null)
		{
			// Only an authorization in progress is cancelled, and the window is then closed with a
			// Cancel result.
			cts.Cancel();
			this.OnCloseRequested(MessageButtons.Cancel);
		}
	}

	private bool OnValidate()
	{
		// IsSet changes bound properties and wizard state, so it runs synchronously on the UI
		// thread.
		return Application.Current.Dispatcher.Invoke(IsSet);
	}
}
