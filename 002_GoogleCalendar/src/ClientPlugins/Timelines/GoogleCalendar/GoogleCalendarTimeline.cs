using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        /// <summary>The key the account's token is kept under.</summary>
        public string TimelineKey
        {
            get { return GetPropertyValueOrDefault<string>("TimelineKey"); }
            set { Properties["TimelineKey"] = value; }
        }

        /// <summary>The ids of the calendars whose events the timeline shows.</summary>
        public string[] CalendarsToShow
        {
            get { return GetPropertyValueOrDefault<string[]>("CalendarsToShow"); }
            set { Properties["CalendarsToShow"] = value; }
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }

    public static class TimelineTypeIds
    {
        public const string GoogleCalendarServiceTimelineTypeId = GoogleCalendarPlugin.TimelineTypeName;
    }

    public static class TranslationKey
    {
        public const string Name = "ManicTime.Plugin.GoogleCalendar.Name";
        public const string ManicTimeOnlineTimelinePreviewTitle = "ManicTime.Plugin.GoogleCalendar.TimelinePreviewTitle";
    }
}
