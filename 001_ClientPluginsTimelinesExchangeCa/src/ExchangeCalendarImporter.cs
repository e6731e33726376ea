/*
 * Turns calendar entries into ManicTime activities for one time window, reading them either
 * through the legacy Exchange Web Services API, when the timeline stores a username and password,
 * or through the Office 365 service, when it holds an access token. The public GetEvents picks the
 * source and fetches a range one day wider on each side. It then hands the raw items to one of two
 * private converters, which apply the same rules. All-day items are kept only if they cover the
 * day-shifted start of the window, and they then fill the whole window as inactive activities.
 * Timed items must overlap the window and are trimmed to it. Every activity from one call shares a
 * single "Calendar" group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Needs either both the Username and Password properties or a non-null AccessToken; with
        /// neither, it throws.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup,
            Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, 
            Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // first try the old EWS API, in case we have credentials. 
            if (timeline.Properties.TryGetValue("Username", out var username) && timeline.Properties.TryGetValue("Password", out var encPassword))
            {
                // The wider range still returns items that begin before from or end after to; the
                // converter below filters them and trims them back to the window.
                var legacyApiCalendarItems = LegacyApi.ExchangeCalendarService.GetCalendarItems(
                    (string)username,
                    decryptPassword((string)encPassword),
                    from.AddDays(-1),
                    to.AddDays(1)
                );

                // This return means that once credentials are stored, the access token is never
                // consulted.
                return GetEventsFromLegacyApi(getNewActivity, getNewGroup, legacyApiCalendarItems.ToArray(), from,
                    to, dayStartShift);
            }
            
            // AzureADAccount
            if (timeline.AccessToken != null)
            {
                // Task.Result blocks until the calls finish, and their failures arrive wrapped in
                // an AggregateException.
                var calendarItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
                // The mailbox time zone is used below to interpret the item times.
                var timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;

                return GetEvents(
                    getNewActivity,
                    getNewGroup,
                    calendarItems,
                    from,
                    to,
                    dayStartShift,
                    timezoneSetting
                );
            }
            
            throw new Exception("Invalid account type.");
        }

        private static Activity[] GetEvents(Func<Activity> getNewActivity, 
            Func<Group> getNewGroup,
            CalendarItem[] calendarItems, 
            DateTime from, DateTime to, 
            TimeSpan dayStartShift,
            Office365TimeZone timeZone)
        {
            var result = new List<Activity>();
            // One group object is created per call and assigned to every activity, with a fixed
            // grey colour and fixed names.
            var group = getNewGroup();
            group.Color = ColorHelper.RgbValuesToColor(217, 217, 217);
            group.DisplayName = "Calendar";
            group.DisplayKey = group.DisplayName;
            group.SourceId = "Calendar";

            // FindSystemTimeZoneById throws if the mailbox time zone id is unknown on this
            // machine, which fails the whole import.
            var localTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);
            foreach(var calendarItem in calendarItems)
            {
                // An all-day item survives only if Start <= shifted from < End; for example, an
                // item from Mon 00:00 to Tue 00:00 is kept when the shifted from is Mon 04:00 and
                // skipped when it is Tue 04:00.
                if (calendarItem.IsAllDay && !(calendarItem.Start.DateTime <= from.GetShiftedTime(dayStartShift) && calendarItem.End.DateTime > from.GetShiftedTime(dayStartShift)))
                {
                    continue;
                }
                
                // For timed items a null result means no usable overlap with the shifted window,
                // and the item is skipped below; all-day items ignore this result.
                var outlookTime = ManicTime.Office365Calendar.CalendarItemService.GetTimes(
                    calendarItem, 
                    localTimeZoneInfo, 
                    from.GetShiftedTime(dayStartShift), 
                    to.GetShiftedTime(dayStartShift));
                if(!calendarItem.IsAllDay && outlookTime == null)
                {
                    continue;
                }

                var amEvent = getNewActivity();
                amEvent.SourceId = calendarItem.Id;
                // Builds "Subject (Location) (Cat1, Cat2)", leaving out the location part when it
                // is empty and the category part when there are none, for example "Standup (Room
                // 4) (Team)".
                amEvent.DisplayName = calendarItem.Subject + (!string.IsNullOrEmpty(calendarItem.Location?.DisplayName) ? $" ({ calendarItem.Location.DisplayName})": "") + (calendarItem.Categories != null && calendarItem.Categories.Count > 0 ? " (" + string.Join(", ", calendarItem.Categories) + ")" : "");
                amEvent.TooltipDescription = amEvent.DisplayName.GetPluginTooltipDescription(calendarItem.Subject);
                amEvent.DetailsDescription = amEvent.DisplayName.GetPluginDetailsDescription(calendarItem.Subject);
                amEvent.Group = group;

                // All-day items span the full from-to window and are marked inactive.
                if (calendarItem.IsAllDay)
                {
                    amEvent.StartTime = from;
                    amEvent.EndTime = to;
                    amEvent.IsActive = false;
                }
                else
                {
                    amEvent.StartTime = outlookTime.StartTime;
                    amEvent.EndTime = outlookTime.EndTime;
                }

                result.Add(amEvent);
            };

            return result.ToArray();
        }
    
        /// <summary>
        /// Follows the same rules as the Office 365 converter, but converts EWS start and end times
        /// with ToLocalTime and does its own overlap check and trimming.
        /// </summary>
        private static Activity[] GetEventsFromLegacyApi(Func<Activity> getNewActivity, 
            Func<Group> getNewGroup,
            CalendarItemType[] calendarItems, 
            DateTime from, DateTime to, 
            TimeSpan dayStartShift)
        {
            var result = new List<Activity>();
            var group = getNewGroup();
            group.DisplayName = "Calendar";
            group.Color = ColorHelper.RgbValuesToColor(217, 217, 217);
            group.DisplayKey = group.DisplayName;
            group.SourceId = "Calendar";  
            foreach(var calendarItem in calendarItems)
            {
                if (calendarItem.IsAllDayEvent && !(calendarItem.Start.ToLocalTime() <= from.GetShiftedTime(dayStartShift) && calendarItem.End.ToLocalTime() > from.GetShiftedTime(dayStartShift)))
                {
                    continue;
                }

                // Uses the unshifted window, unlike the all-day check, and drops a timed item that
                // merely touches an edge: ending exactly at from or starting exactly at to
                // excludes it.
                if (!calendarItem.IsAllDayEvent && (calendarItem.End.ToLocalTime() <= from || calendarItem.Start.ToLocalTime() >= to))
                {
                    continue;
                }

                var amEvent = getNewActivity();
                amEvent.SourceId = calendarItem.ItemId.Id;
                amEvent.DisplayName = (calendarItem.Subject) + (string.IsNullOrEmpty(calendarItem.Location) ? "" : $" ({calendarItem.Location})") + ((calendarItem.Categories == null || calendarItem.Categories.Length == 0) ? "" : (" (" + string.Join(", ", calendarItem.Categories) + ")"));
                amEvent.TooltipDescription = amEvent.DisplayName.GetPluginTooltipDescription(calendarItem.Subject);
                amEvent.DetailsDescription = amEvent.DisplayName.GetPluginDetailsDescription(calendarItem.Subject);
                amEvent.Group = group;
                
                if (calendarItem.IsAllDayEvent)
                {
                    amEvent.StartTime = from;
                    amEvent.EndTime = to;
                    amEvent.IsActive = false;
                }
                else
                {
                    // Trims the item to the window; with a window of 09:00 to 17:00, an item from
                    // 08:30 to 09:45 becomes 09:00 to 09:45.
                    amEvent.StartTime =  from > calendarItem.Start.ToLocalTime()  ? from : calendarItem.Start.ToLocalTime();
                    amEvent.EndTime = to < calendarItem.End.ToLocalTime()  ? to : calendarItem.End.ToLocalTime();
                }

                result.Add(amEvent);
            };

            return result.ToArray();
        }
    }
}
