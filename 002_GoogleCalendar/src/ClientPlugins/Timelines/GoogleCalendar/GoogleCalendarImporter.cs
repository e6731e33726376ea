/*
 * Turns Google Calendar events into ManicTime activities for a time range. GetEvents waits for the
 * service's event fetch for the given calendars, then flattens every returned event group through
 * GetActivities. Each event group becomes one Group object, and all of that group's activities
 * share it. Each timed event that overlaps the range becomes one active Activity, clipped to the
 * range. The caller supplies the factories that create the Group and Activity instances.
 */
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.GoogleCalendar;
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Class that implements a method to get activities from Google Calendar for a given period of time from a given timeline ID.
    /// </summary>
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // .Result blocks the calling thread until the service call completes. ToArray forces
            // the deferred Where and Select in GetActivities to run here, so every createGroup and
            // createActivity call happens before this method returns.
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds)
                .Result.SelectMany(calendarEventGroup => GetActivities(calendarEventGroup, createGroup, from, to, createActivity))
                .ToArray();
        }

        private IEnumerable<Activity> GetActivities(CalendarEventGroup calendarEventGroup, Func<Group> createGroup, DateTime from, DateTime to, Func<Activity> createActivity)
        {
            // The day start shift is read once per event group and used for both range bounds in
            // the filter below.
            var dayStartTimeShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            var group = createGroup();
            group.SourceId = calendarEventGroup.Id;
            group.Color = calendarEventGroup.Color;
            group.DisplayKey = group.DisplayName = calendarEventGroup.Title;

            return calendarEventGroup.CalendarEvents.Where(calendarEvent =>
                {
                    if (calendarEvent.IsAllDay) return false;
                    // Both comparisons are strict, so an event that ends exactly at the shifted
                    // range start, or starts exactly at the shifted range end, is skipped. All-day
                    // events are always dropped here.
                    return DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime.DateTime) > from.AsStartDate(dayStartTimeShift) && DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime.DateTime) < to.AsStartDate(dayStartTimeShift);
                }
            ).Select(calendarEvent =>
                {
                    var activity = createActivity();
                    // The source id joins the group's GroupId and the event id with a pipe
                    // character.
                    activity.SourceId = group.GroupId + "|" + calendarEvent.Id;
                    activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : " - " + calendarEvent.Location);
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(calendarEvent.Description);

                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(calendarEvent.Description);

                    activity.Group = group;
                    if (!calendarEvent.IsAllDay)
                    {
                        // Clips the event to the requested range. For example, with from at 09:00,
                        // to at 12:00 and an event from 08:00 to 10:00, the activity runs from
                        // 09:00 to 10:00.
                        activity.StartTime = from > calendarEvent.StartTime.DateTime ? from : calendarEvent.StartTime.DateTime;
                        activity.EndTime = to < calendarEvent.EndTime.DateTime ? to : calendarEvent.EndTime.DateTime;
                    }
                    else
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                    }
                    activity.IsActive = true;
                    return activity;
                }
            );
        }
    }
}
