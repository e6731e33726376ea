/*
 * Loads calendar events for several Exchange calendar timelines on a worker thread for the day
 * view and reports them through a callback. BeginLoad returns at once. The queued work visits each
 * timeline in turn, refreshes the shared credentials from its access token when one is present,
 * fetches events for the given window and stores a result with no folders. The callback then gets
 * either the full dictionary with a null exception, or every timeline mapped to null together with
 * the exception.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Only the dictionary keys are used; the timestamp values are ignored. onLoadComplete is
        /// invoked on the worker thread, not the caller's.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    var results = new Dictionary<Timeline, DayViewLoadResult>();
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        Func<Group> getGroup = () => _timelineEntityFactory.Create<Group>(timeline);
                        Func<Activity> getActivity = () => _timelineEntityFactory.Create<Activity>(timeline);
                        // A timeline of any other type throws here, which the catch below turns
                        // into a failed load for all timelines.
                        var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
                        // Credentials are global, so each token is set right before its own fetch;
                        // a timeline with a null token reuses whatever the previous one left.
                        if (exchangeCalendarTimeline.AccessToken != null)
                            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
                        // Unlike the activity fetcher, the window is used as given rather than
                        // moved by the shift, and the events are not sorted.
                        var calendarEvents = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, getGroup, getActivity, fromLocalTime, toLocalTime,
                            _office365CalenderService, _ipe.Decrypt, DayStartShift.GetCurrentShift(_globalAppSettings).Time);
                        results.Add(timeline, new DayViewLoadResult(calendarEvents, new Folder[0], null));
                    }

                    onLoadComplete(results, null);
                }
                catch (Exception exception)
                {
                    // Results already gathered for earlier timelines are discarded, so a single
                    // failure reports null for every timeline.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), exception);
                }
            });
        }
    }
}
