/*
 * Loads calendar events for the day view on a worker thread and reports them through a callback,
 * once per timeline, as each one finishes. A failure on one timeline is logged and reported for
 * that timeline alone, so the others still load.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;

    public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, System.DateTime fromLocalTime, System.DateTime toLocalTime, System.Action<Dictionary<Timeline, DayViewLoadResult>, System.Exception> onLoadComplete)
    {
        // BeginLoad returns at once, and onLoadComplete is invoked from the queued work item
        // rather than on the caller's thread.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        OutlookCalendarTimeline outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                        // Each report is a one-entry dictionary holding this timeline's events and
                        // no folders. The callback's exception argument is null to mark success.
                        onLoadComplete(new[] { timeline }.ToDictionary(t => t, _ => new DayViewLoadResult(
                            OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars,
                                outlookCalendarTimeline.UseCategories,
                                () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(
                                    outlookCalendarTimeline),
                                () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                                fromLocalTime, toLocalTime,
                                _globalAppSettings.GetSnapshot().GetDayStartShift()),
                            new Folder[0], null)), null);
                    }
                    catch (System.Exception ex)
                    {
                        // This covers a failed cast as well as importer errors. The timeline is
                        // reported with a null result plus the exception, and the loop moves on to
                        // the next timeline.
                        ApplicationLog.WriteError(ex);
                        onLoadComplete(new[] { timeline }.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches errors that escape the per-timeline handling, such as a callback
                // throwing inside the inner catch. Every timeline, including ones already
                // reported, then gets a null result with that exception.
                ApplicationLog.WriteError(ex);
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
            }
        });
    }
}
