// Stand-in for Microsoft Graph: the signed-in user's calendar view between two times and the
// mailbox's time zone, from events a run seeds, for the bearer token it was given.
using System.Text.Json.Nodes;

namespace CalendarServers;

public class GraphServer : StubHttpServer
{
    private readonly List<(JsonObject Event, DateTime StartUtc, DateTime EndUtc)> _events = new();

    /// <summary>The mailbox's time zone (a Windows time zone id).</summary>
    public string TimeZone { get; set; } = "UTC";

    /// <summary>An event whose times are on the clock of the time zone.</summary>
    public void AddEvent(string id, string subject, DateTime start, DateTime end, string timeZone = "UTC",
        bool allDay = false, string location = null, params string[] categories)
    {
        var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZone);
        JsonObject Time(DateTime time) => new() { ["dateTime"] = time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff"), ["timeZone"] = timeZone };
        var item = new JsonObject
        {
            ["id"] = id, ["subject"] = subject, ["isAllDay"] = allDay, ["start"] = Time(start), ["end"] = Time(end),
            ["location"] = new JsonObject { ["displayName"] = location ?? "" },
            ["categories"] = new JsonArray(categories.Select(c => (JsonNode)c).ToArray())
        };
        _events.Add((item, TimeZoneInfo.ConvertTimeToUtc(start, zone), TimeZoneInfo.ConvertTimeToUtc(end, zone)));
    }

    protected override JsonNode Answer(string path, System.Collections.Specialized.NameValueCollection query)
    {
        switch (path)
        {
            case "v1.0/me/mailboxSettings/timeZone":
                return new JsonObject { ["value"] = TimeZone };
            case "v1.0/me/calendarView":
                var from = DateTimeOffset.Parse(query["startDateTime"]).UtcDateTime;
                var to = DateTimeOffset.Parse(query["endDateTime"]).UtcDateTime;
                return new JsonObject
                {
                    ["value"] = new JsonArray(_events.Where(e => e.EndUtc > from && e.StartUtc < to).Select(e => e.Event.DeepClone()).ToArray())
                };
            default:
                return null;
        }
    }
}
