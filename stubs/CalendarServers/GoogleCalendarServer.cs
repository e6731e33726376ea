// Stand-in for the Google Calendar REST API: the calendar list and each calendar's events, from
// calendars and events a run seeds, for the bearer token it was given.
using System.Text.Json.Nodes;

namespace CalendarServers;

public class GoogleCalendarServer : StubHttpServer
{
    private readonly List<(string Id, string Summary, string Color)> _calendars = new();
    private readonly List<(string CalendarId, JsonObject Event, DateTimeOffset Start, DateTimeOffset End)> _events = new();

    public void AddCalendar(string id, string summary, string color) => _calendars.Add((id, summary, color));

    /// <summary>An event; an all-day event is given by dates, its end the day after its last day.</summary>
    public void AddEvent(string calendarId, string id, string summary, DateTimeOffset start, DateTimeOffset end,
        bool allDay = false, string location = null, string description = null)
    {
        JsonObject Time(DateTimeOffset time) => allDay
            ? new JsonObject { ["date"] = time.ToString("yyyy-MM-dd") }
            : new JsonObject { ["dateTime"] = time.ToString("yyyy-MM-dd'T'HH:mm:sszzz") };
        var item = new JsonObject
        {
            ["id"] = id, ["summary"] = summary, ["location"] = location, ["description"] = description,
            ["start"] = Time(start), ["end"] = Time(end)
        };
        _events.Add((calendarId, item, start, end));
    }

    protected override JsonNode Answer(string path, System.Collections.Specialized.NameValueCollection query)
    {
        if (path == "calendar/v3/users/me/calendarList")
            return Items(_calendars.Select(c => new JsonObject { ["id"] = c.Id, ["summary"] = c.Summary, ["backgroundColor"] = c.Color }));

        var parts = path.Split('/');
        if (parts.Length != 5 || parts[0] != "calendar" || parts[2] != "calendars" || parts[4] != "events")
            return null;
        var calendarId = Uri.UnescapeDataString(parts[3]);
        var timeMin = DateTimeOffset.Parse(query["timeMin"]);
        var timeMax = DateTimeOffset.Parse(query["timeMax"]);
        return Items(_events
            .Where(e => e.CalendarId == calendarId && e.End > timeMin && e.Start < timeMax)
            .Select(e => e.Event.DeepClone()));
    }

    private static JsonObject Items(IEnumerable<JsonNode> items) => new() { ["items"] = new JsonArray(items.ToArray()) };
}
