using CalendarServers;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using ManicTime.Hosting;
using Xunit;

namespace Tests;

public class GoogleCalendarTests : IDisposable
{
    private const string Type = GoogleCalendarPlugin.TimelineTypeName;
    private readonly string _dataDir = Directory.CreateTempSubdirectory("host").FullName;
    private readonly PluginHost _host;
    private readonly GoogleCalendarServer _server = new();
    private readonly GoogleCalendarTimeline _timeline;
    private static readonly DateTime Day = new(2026, 12, 14);

    public GoogleCalendarTests()
    {
        _host = new PluginHost(_dataDir);
        _host.Load(typeof(GoogleCalendarPlugin).Assembly);
        _host.GetServices<GoogleCalendarService>().Single().BaseAddress = _server.BaseAddress + "calendar/v3/";
        new FileDataStore(Path.Combine(_dataDir, "Plugins", "Plugins.GoogleCalendar"), true)
            .StoreAsync("account-1", new TokenResponse { AccessToken = _server.Token, ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
            .Wait();

        _server.AddCalendar("work", "Work", "#4986e7");
        _server.AddCalendar("home", "Home", "#16a765");
        _server.AddCalendar("holidays", "Holidays", "#ff0000");
        _server.AddEvent("work", "w1", "Stand-up", At(9), At(9.25), location: "Room 1");
        _server.AddEvent("work", "w2", "Night shift", At(-2), At(1));
        _server.AddEvent("work", "w3", "Offsite", Day, Day.AddDays(1), allDay: true);
        _server.AddEvent("home", "h1", "Dinner", At(19), At(20));
        _server.AddEvent("home", "h2", "Late film", At(23), At(25));
        _server.AddEvent("home", "h3", "Yesterday", At(-5), At(-3));
        _server.AddEvent("holidays", "x1", "Holiday", At(10), At(11));

        _timeline = (GoogleCalendarTimeline)_host.Registry.Create(Type, "");
        _timeline.TimelineKey = "account-1";
        _timeline.CalendarsToShow = ["work", "home"];
    }

    private static DateTimeOffset At(double hours) => new(Day.AddHours(hours));

    public void Dispose()
    {
        _host.Dispose();
        _server.Dispose();
    }

    [Fact]
    public void PluginRegistersItsTimelineTypeFactoriesFetcherWizardAndLoader()
    {
        Assert.Empty(_host.Failures);
        Assert.Equal(Type, _host.Registry.TimelineTypes[Type].TypeName);
        Assert.Equal(GoogleCalendarPlugin.SourceTypeName, _host.Registry.SourceTypes[GoogleCalendarPlugin.SourceTypeName].Name);
        Assert.IsType<GoogleCalendarActivityFetcher>(_host.Registry.ActivityFetchers[Type]);
        Assert.IsType<GoogleCalendarDayViewLoader>(_host.Registry.DayViewLoaders[Type]);
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(_host.Registry.AddTimelineViewModelFactories[Type]());
    }

    [Fact]
    public void DayViewShowsTheChosenCalendarsEventsOfTheDayClippedToItInOneGroupEach()
    {
        var activities = _host.LoadDayView(_timeline, Day, Day.AddDays(1)).Activities
            .OrderBy(a => a.StartTime).Select(a => (a.DisplayName, a.StartTime.DateTime, a.EndTime.DateTime, a.Group.DisplayName, a.Group.Color));

        Assert.Equal(new[]
        {
            ("Night shift", Day, Day.AddHours(1), "Work", 0x4986e7),
            ("Stand-up - Room 1", Day.AddHours(9), Day.AddHours(9.25), "Work", 0x4986e7),
            ("Dinner", Day.AddHours(19), Day.AddHours(20), "Home", 0x16a765),
            ("Late film", Day.AddHours(23), Day.AddDays(1), "Home", 0x16a765)
        }, activities);
    }

    [Fact]
    public void FetcherEnumeratesTheEventsOfEachDayOfTheRangeLatestDayFirst()
    {
        var activities = _host.Registry.ActivityFetchers[Type].Enumerate(_timeline, 20261213, 20261214, "", DefaultNodeBehavior.Include)
            .Select(a => (a.DisplayName, a.StartTime.DateTime)).ToArray();

        Assert.Equal(new[]
        {
            ("Late film", Day.AddHours(23)), ("Dinner", Day.AddHours(19)), ("Stand-up - Room 1", Day.AddHours(9)), ("Night shift", Day),
            ("Night shift", Day.AddHours(-2)), ("Yesterday", Day.AddHours(-5))
        }, activities);
    }

    [Fact]
    public void DayViewReportsTheFailureWhenTheServerRefusesTheToken()
    {
        _server.Token = "another";

        Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => _host.LoadDayView(_timeline, Day, Day.AddDays(1))).InnerException);
    }
}
