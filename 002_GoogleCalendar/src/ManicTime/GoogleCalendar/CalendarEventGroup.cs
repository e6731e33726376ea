using System;
using System.Text.Json.Nodes;

namespace ManicTime.GoogleCalendar
{
    /// <summary>A calendar and its events.</summary>
    public class CalendarEventGroup
    {
        public CalendarEventGroup(string id, string title, int color, CalendarEvent[] calendarEvents)
        {
            Id = id;
            Title = title;
            Color = color;
            CalendarEvents = calendarEvents;
        }

        public string Id { get; }
        public string Title { get; }
        public int Color { get; }
        public CalendarEvent[] CalendarEvents { get; }
    }

    /// <summary>An event, its times in local time.</summary>
    public class CalendarEvent
    {
        public string Id { get; init; }
        public string Summary { get; init; }
        public string Location { get; init; }
        public string Description { get; init; }
        public bool IsAllDay { get; init; }
        public DateTimeOffset StartTime { get; init; }
        public DateTimeOffset EndTime { get; init; }

        /// <summary>An event of the Calendar API: a start and end "dateTime", or a "date" for an all-day event.</summary>
        public static CalendarEvent FromJson(JsonNode item) => new CalendarEvent
        {
            Id = (string)item["id"],
            Summary = (string)item["summary"],
            Location = (string)item["location"],
            Description = (string)item["description"],
            IsAllDay = item["start"]["date"] != null,
            StartTime = ParseTime(item["start"]),
            EndTime = ParseTime(item["end"])
        };

        private static DateTimeOffset ParseTime(JsonNode time) =>
            time["dateTime"] != null
                ? DateTimeOffset.Parse((string)time["dateTime"]).ToLocalTime()
                : new DateTimeOffset(DateTime.Parse((string)time["date"]));
    }
}
