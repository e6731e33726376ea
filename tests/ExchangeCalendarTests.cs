using CalendarServers;
using ClientPlugins.Timelines.ExchangeCalendar;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Hosting;
using ManicTime.Office365Calendar;
using Xunit;

namespace Tests;

public class ExchangeCalendarTests : IDisposable
{
    private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
    private static readonly DateTime Day = new(2026, 12, 14);
    private readonly PluginHost _host = new(Directory.CreateTempSubdirectory("host").FullName);
    private readonly GraphServer _graph = new();

    public ExchangeCalendarTests()
    {
        _host.Load(typeof(ExchangeCalendarPlugin).Assembly);
        _host.GetServices<DataAccessApi>().Single().BaseAddress = _graph.BaseAddress + "v1.0/";
    }

    public void Dispose()
    {
        _host.Dispose();
        _graph.Dispose();
    }

    private static ExchangeCalendarTimeline NewTimeline() =>
        new(new TimelineType("Plugins.ExchangeCalendar", Type, () => "Exchange"), Type, Type, t => "Exchange");

    private ExchangeCalendarTimeline GraphTimeline()
    {
        var timeline = NewTimeline();
        timeline.AccessToken = _graph.Token;
        timeline.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        timeline.SerializedTokenCache = [];
        timeline.SerializedTokenCacheFormat = "MsalV3";
        return timeline;
    }

    private Activity[] DayView(ExchangeCalendarTimeline timeline) =>
        _host.LoadDayView(timeline, Day, Day.AddDays(1), _host.GetServices<ExchangeCalendarDayViewLoader>().Single()).Activities;

    private IEnumerable<Activity> Fetch(ExchangeCalendarTimeline timeline) =>
        _host.GetServices<ExchangeCalendarActivityFetcher>().Single().Enumerate(timeline, 20261214, 20261215, "", DefaultNodeBehavior.Include);

    [Fact]
    public void RegistrationStopsAtTheHiddenValueAndTheHostReportsIt()
    {
        Assert.Contains(_host.Failures, f => f.Contains(nameof(ExchangeCalendarPlugin)) && f.Contains(nameof(NotSupportedException)));
        Assert.Empty(_host.Registry.TimelineTypes);
    }

    [Fact]
    public void GraphAccountGivesTheDaysEventsInTheMailboxTimeZoneInOneCalendarGroup()
    {
        _graph.TimeZone = "Pacific Standard Time";
        _graph.AddEvent("1", "Planning", Day.AddHours(17), Day.AddHours(18), location: "Room 4", categories: "Blue");
        _graph.AddEvent("2", "Call", Day.AddHours(20), Day.AddHours(20.5), "W. Europe Standard Time");
        _graph.AddEvent("3", "Late", Day.AddHours(7), Day.AddHours(9));
        _graph.AddEvent("4", "Holiday", Day, Day.AddDays(1), allDay: true);
        _graph.AddEvent("5", "Next week", Day.AddDays(7), Day.AddDays(7).AddHours(1));
        _graph.AddEvent("6", "Yesterday's all day", Day.AddDays(-1), Day, allDay: true);
        _graph.AddEvent("7", "Trip", Day.AddDays(-1), Day.AddDays(2), allDay: true);

        var activities = DayView(GraphTimeline());

        Assert.Equal(new[]
        {
            ("Late", Day, Day.AddHours(1), true),
            ("Planning (Room 4) (Blue)", Day.AddHours(9), Day.AddHours(10), true),
            ("Call", Day.AddHours(11), Day.AddHours(11.5), true),
            ("Holiday", Day, Day.AddDays(1), false),
            ("Trip", Day, Day.AddDays(1), false)
        }, activities.Select(a => (a.DisplayName, a.StartTime.DateTime, a.EndTime.DateTime, a.IsActive)).OrderBy(a => !a.IsActive).ThenBy(a => a.Item2));
        Assert.Single(activities.Select(a => a.Group).Distinct());
        Assert.Equal("Calendar", activities[0].Group.DisplayName);
        Assert.Equal(new[] { "Late", "Planning (Room 4) (Blue)", "Call", "Holiday", "Trip" }, Fetch(GraphTimeline()).Select(a => a.DisplayName));
    }

    [Fact]
    public void GraphRefusingTheTokenFailsTheFetchAndTheDayView()
    {
        var timeline = GraphTimeline();
        timeline.AccessToken = "another";

        Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => Fetch(timeline).ToArray()).InnerException);
        Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => DayView(timeline)).InnerException);
    }

    [Fact]
    public void UserNameAndPasswordReadTheMailboxThroughTheOlderWebService()
    {
        DateTime Utc(double hours) => DateTime.SpecifyKind(Day.AddHours(hours), DateTimeKind.Local).ToUniversalTime();
        ExchangeMailboxes.Seed("ann@example.com", "secret",
            new CalendarItemType { ItemId = new ItemIdType { Id = "a" }, Subject = "Review", Location = "Lab", Categories = ["Red"], Start = Utc(9), End = Utc(10) },
            new CalendarItemType { ItemId = new ItemIdType { Id = "b" }, Subject = "Night", Start = Utc(-2), End = Utc(2) },
            new CalendarItemType { ItemId = new ItemIdType { Id = "c" }, Subject = "Conference", Start = Utc(0), End = Utc(24), IsAllDayEvent = true },
            new CalendarItemType { ItemId = new ItemIdType { Id = "e" }, Subject = "Trip", Start = Utc(-24), End = Utc(48), IsAllDayEvent = true },
            new CalendarItemType { ItemId = new ItemIdType { Id = "d" }, Subject = "Later", Start = Utc(96), End = Utc(97) },
            new CalendarItemType { ItemId = new ItemIdType { Id = "f" }, Subject = "Yesterday", Start = Utc(-10), End = Utc(-8) },
            new CalendarItemType { ItemId = new ItemIdType { Id = "g" }, Subject = "Tomorrow", Start = Utc(30), End = Utc(31) });
        var timeline = NewTimeline();
        timeline.Properties["Username"] = "ann@example.com";
        timeline.Properties["Password"] = "secret";

        Assert.Equal(new[]
        {
            ("Night", Day, Day.AddHours(2), true),
            ("Review (Lab) (Red)", Day.AddHours(9), Day.AddHours(10), true),
            ("Trip", Day, Day.AddDays(1), false),
            ("Conference", Day, Day.AddDays(1), false)
        }, DayView(timeline).Select(a => (a.DisplayName, a.StartTime.DateTime, a.EndTime.DateTime, a.IsActive)).OrderBy(a => !a.IsActive).ThenBy(a => a.Item2));

        timeline.Properties["Password"] = "wrong";
        Assert.Contains("ErrorAccessDenied", Assert.Throws<Exception>(() => Fetch(timeline).ToArray()).Message);
    }

    [Fact]
    public void TimelineWithoutAccountIsRefused()
    {
        Assert.Equal("Invalid account type.", Assert.Throws<Exception>(() => Fetch(NewTimeline()).ToArray()).Message);
    }
}
