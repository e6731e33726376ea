/*
 * Drives the wizard page that adds or edits an Exchange calendar timeline, holding the title,
 * update interval and connection-status properties the view binds to. Each setter raises a change
 * notification only when the value actually changes. OnViewLoaded prefills the fields from an
 * edited timeline and runs a connection test. CanMoveToNextPage then validates the interval and
 * saves the timeline on the UI dispatcher, blocking the move if saving fails. Failures from both
 * the test and the save surface through Error and ConnectionStatusVisible.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
  public partial class AddExchangeCalendarSourceTimelineViewModel :
    WizardModel<TimelineEditorWizardState>
  {
    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _ipe;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Set only on the edit path; the connection test passes its negation to
    /// RefreshTokenSilentlyAsync, so a new timeline calls it with true and an edited one with
    /// false.
    /// </summary>
    private bool _redirectToGraph;
    /// <summary>
    /// The null! initialisers only silence nullable warnings, because the constructor assigns both
    /// strings through their setters before any use.
    /// </summary>
    private string _updateInterval = null!;
    private string _title = null!;
    private bool _connectionStatusVisible;
    private bool _isAuthSuccess;
    private Exception? _error;

    public DelegateCommand TestConnectionCommand { get; set; } = null!;

    public string UpdateInterval
    {
      get => _updateInterval;
      set
      {
        if (_updateInterval == value)
        {
          return;
        }

        _updateInterval = value;
        OnPropertyChanged(nameof(UpdateInterval));
      }
    }

    public string Title
    {
      get => _title;
      set
      {
        if (_title == value)
        {
          return;
        }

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
        {
          return;
        }

        _connectionStatusVisible = value;
        OnPropertyChanged(nameof(ConnectionStatusVisible));
      }
    }

    public bool IsAuthSuccess
    {
      get => _isAuthSuccess;
      set
      {
        if (_isAuthSuccess == value)
        {
          return;
        }

        _isAuthSuccess = value;
        OnPropertyChanged(nameof(IsAuthSuccess));
      }
    }

    public Exception? Error
    {
      get => _error;
      set
      {
        // Compared by reference, since exceptions do not define value equality; setting null twice
        // raises no notification.
        if (ReferenceEquals(_error, value))
        {
          return;
        }

        _error = value;
        OnPropertyChanged(nameof(Error));
      }
    }

    public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
      ITimelineEntityFactory timelineEntityFactory,
      Office365Credentials credentials,
      Office365Authentication authentication,
      Office365CalendarService office365CalenderService,
      IPE ipe, GlobalAppSettings globalAppSettings)
    {
      _timelineFactory = timelineFactory;
      _timelineEntityFactory = timelineEntityFactory;
      _credentials = credentials;
      _authentication = authentication;
      _office365CalenderService = office365CalenderService;
      _ipe = ipe;
      _globalAppSettings = globalAppSettings;

      Name = Translation.Current[TranslationKeys.Timelines.Exchange255.AddExchangeTimeline];
      Title = Translation.Current[TranslationKeys.Timelines.Exchange255.AddExchangeTimeline];
      // The interval is kept as text holding seconds for binding: 3600 is one hour, and the same
      // default is restored when the text is not a valid integer.
      UpdateInterval = "3600";
      HelpTopic = WebTopics.HelpAddExchangeTimeline;

      IsAuthSuccess = false;

      // CanExecute is fixed at true and nothing in this class changes it, so a test can be started
      // at any time.
      TestConnectionCommand = new DelegateCommand(TestConnectionCommandHandler)
      {
        CanExecute = true
      };
    }

    public override void OnViewLoaded(bool isReloaded)
    {
      base.OnViewLoaded(isReloaded);

      // Only the edit path prefills fields; a new timeline keeps the constructor defaults.
      if (State.EditedTimeline != null)
      {
        Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
          ? Translation.Current[TranslationKeys.Timelines.Exchange255.ExchangeTimelineName]
          : State.EditedTimeline.DisplayName;
        var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
        UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

        if (exchangeCalendarTimeline.AccessToken != null)
        {
          // The timeline's stored options reach the shared credentials object only when it holds
          // an access token; the later token refresh and the save read from that object.
          _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
        }

        _redirectToGraph = true;

        // Tests immediately, so IsAuthSuccess reflects the stored token without a button press.
        TestConnectionCommandHandler();
      }
    }

    /// <summary>
    /// async void lets the command call this directly; exceptions from the refresh and the probe
    /// are caught below, so failures show only through Error, IsAuthSuccess and
    /// ConnectionStatusVisible.
    /// </summary>
    private async void TestConnectionCommandHandler()
    {
      Error = null;
      ConnectionStatusVisible = false;

      try
      {
        // ConfigureAwait(false) lets the rest of the method, including the property setters,
        // continue on a thread-pool thread rather than the UI thread.
        await _authentication.RefreshTokenSilentlyAsync(!_redirectToGraph).ConfigureAwait(false);
        // Start and end are both today's midnight, so this one-day query serves only as a probe:
        // its result is discarded, and reaching the next line means the token works.
        await _office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
        IsAuthSuccess = true;
      }
      catch (Exception ex)
      {
        Error = ex;
        ApplicationLog.WriteError(ex);
        IsAuthSuccess = false;
        ConnectionStatusVisible = true;
      }
    }

    /// <summary>
    /// Runs the handler on a thread-pool thread, which then hands the work back to the UI
    /// dispatcher synchronously.
    /// </summary>
    public override Task<bool> CanMoveToNextPage() => Task.Run(CanMoveToNextPageHandler);

    private int GetColor()
    {
      // A new timeline gets the fixed colour RGB (0, 15, 255), while an edited one keeps its own.
      return State.EditedTimeline == null
        ? ColorHelper.RgbValuesToColor(0, 15, 255)
        : ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
    }

    /// <summary>
    /// The wizard has a single page, so finishing goes through CanMoveToNextPage with no next
    /// model.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

    public override bool IsLastPage => true;

    private bool CanMoveToNextPageHandler()
    {
      // Invoke blocks the worker until validation and saving finish on the UI thread, where the
      // bound properties and the wizard state are changed.
      return System.Windows.Application.Current.Dispatcher.Invoke(CanMoveToNextPageHandlerAndUpdateProperties);
    }

    private bool CanMoveToNextPageHandlerAndUpdateProperties()
    {
      // Empty or non-numeric text such as "1h" is reset to 3600 rather than rejected, so the
      // int.Parse in TrySaveTimeline cannot fail on it.
      if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
      {
        UpdateInterval = "3600";
      }

      if (!TrySaveTimeline())
      {
        // Makes the Error set by TrySaveTimeline visible and keeps the wizard on this page.
        ConnectionStatusVisible = true;

        return false;
      }

      return true;
    }

    private bool TrySaveTimeline()
    {
      try
      {
        ExchangeCalendarTimeline timeline;

        // A new timeline is created by the factory from its type name, while an edited one is
        // changed in place.
        if (State.EditedTimeline == null)
        {
          timeline = (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName);
          timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
        }
        else
        {
          timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
        }

        timeline.DisplayName = string.IsNullOrEmpty(Title)
          ? Translation.Current[TranslationKeys.Timelines.Exchange255.ExchangeTimelineName]
          : Title;
        timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
        timeline.SourceAddress = "";
        timeline.Color = GetColor();
        // Token data is copied from the shared credentials, which the connection test refreshed,
        // so the timeline stores the latest token and cache.
        timeline.AccessToken = _credentials.AccessToken;
        timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
        // Each element of the serialized cache is stored as an int.
        timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(a => (int)a).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

        // Importing today's events (today's midnight to tomorrow's midnight) with the new settings
        // acts as a final check: any exception skips the add or update below and is shown as the
        // error.
        ExchangeCalendarImporter.GetEvents(timeline,
          () => _timelineEntityFactory.Create<Group>(timeline),
          () => _timelineEntityFactory.Create<Activity>(timeline),
          Clock.Now().Date,
          Clock.Now().AddDays(1).Date,
          _office365CalenderService,
          _ipe.Decrypt,
          DayStartShift.GetCurrentShift(_globalAppSettings).Time);

        // Mirrors the create-or-edit choice made above: a new timeline is added to the wizard
        // state, and an edited one is updated.
        if (State.EditedTimeline == null)
        {
          State.AddTimeline(timeline);
        }
        else
        {
          State.UpdateTimeline(timeline);
        }
      }
      catch (Exception ex)
      {
        // The caller shows this exception by making the status area visible.
        Error = ex;
        return false;
      }

      return true;
    }
  }
}
