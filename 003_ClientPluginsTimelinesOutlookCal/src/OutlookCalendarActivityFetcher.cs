/*
 * Lazily yields calendar events for a range of day numbers, newest day first and, within each day,
 * the latest-ending event first. Each day becomes a local start and end time through the day start
 * shift. The importer gets factories so that the groups and activities it creates belong to the
 * given timeline.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;

    public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        // The shift is read once, when enumeration starts, so every day in this pass uses the same
        // setting.
        DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

        // Counts down from endDate, so an endDate below startDate yields nothing. Because of
        // yield, a caller that stops early never queries the earlier days.
        for (int i = endDate; i >= startDate; i--)
        {
            OutlookCalendarTimeline calendarTimeline = (OutlookCalendarTimeline)timeline;

            foreach (Activity activity in OutlookCalendarImporter.GetEvents(calendarTimeline.OutlookCalendars,
                         calendarTimeline.UseCategories,
                         () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(calendarTimeline),
                         () => _timelineEntityFactory.Create<Activity>(calendarTimeline),
                         i.AsStartDateTime(dayStartShift),
                         i.AsEndDateTime(dayStartShift),
                         dayStartShift).OrderByDescending(a => a.EndTime))
            {
                yield return activity;
            }
        }
    }
}
