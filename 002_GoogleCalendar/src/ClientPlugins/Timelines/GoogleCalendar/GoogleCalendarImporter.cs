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
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds)
                .Result.SelectMany(calculateGroup => GetActivities(calculateGroup, createGroup, from, to, createActivity))
                .ToArray();
        }

        private IEnumerable<Activity> GetActivities(CalendarEventGroup calculateGroup, Func<Group> createGroup, DateTime from, DateTime to, Func<Activity> createActivity)
        {
            var dayStartTimeShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
            var group = createGroup();
            group.SourceId = calculateGroup.Id;
            group.Color = calculateGroup.Color;
            group.DisplayKey = group.DisplayName = calculateGroup.Title;

            IEnumerable<Activity> activities = calculateGroup.CalendarEvents.Where(cE =>
                {
                    if (cE.IsAllDay) return false;
                    var endTime = cE.EndTime;
                    return DateTimeHelper.FromUnshiftedDateTime(endTime.DateTime) > from.AsStartDate(dayStartTimeShift) && DateTimeHelper.FromUnshiftedDateTime(cE.StartTime.DateTime) < to.AsStartDate(dayStartTimeShift);
                }
            ).Select(evnt =>
                {
                    {
                        var activity = createActivity();
                        activity.SourceId = group.GroupId + "|" + evnt.Id;
                        activity.DisplayName = evnt.Summary + (string.IsNullOrEmpty(evnt.Location) ? "" : " - " + evnt.Location);
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(evnt.Description);

                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(evnt.Description);

                        activity.Group = group;
                        if (!evnt.IsAllDay)
                        {
                            activity.StartTime = (DateTimeOffset)(from > evnt.StartTime.DateTime ? from : evnt.StartTime.DateTime);
                            activity.EndTime = (DateTimeOffset)(to < evnt.EndTime.DateTime ? to : evnt.EndTime.DateTime);
                        }
                        else
                        {
                            activity.StartTime = (DateTimeOffset)(from);
                            activity.EndTime = (DateTimeOffset)(to);
                        }
                        activity.IsActive = true;
                        return activity;
                    }
                }
            );
            return activities;
        }
    }
}
