using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    public class CalendarItemTimes
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end in the given local time zone, clipped to [from, to]; null when the
        /// item lies outside. An item's time without a known time zone is taken as UTC.
        /// </summary>
        public static CalendarItemTimes GetTimes(CalendarItem calendarItem, TimeZoneInfo localTimeZoneInfo, DateTime from, DateTime to)
        {
            var start = ToLocal(calendarItem.Start, localTimeZoneInfo);
            var end = ToLocal(calendarItem.End, localTimeZoneInfo);
            if (end <= from || start >= to)
            {
                return null;
            }

            return new CalendarItemTimes
            {
                StartTime = start < from ? from : start,
                EndTime = end > to ? to : end
            };
        }

        private static DateTime ToLocal(DateTimeTimeZone time, TimeZoneInfo localTimeZoneInfo)
        {
            var sourceTimeZone = TimeZoneInfo.TryFindSystemTimeZoneById(time.TimeZone ?? "UTC", out var zone) ? zone : TimeZoneInfo.Utc;
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), sourceTimeZone, localTimeZoneInfo);
        }
    }
}
