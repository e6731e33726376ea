/*
 * Fetches calendar events for an Exchange calendar timeline over a day range and returns them as
 * activities sorted by end time. Enumerate turns the integer day bounds into local times moved by
 * the configured day start shift. It refreshes the shared credentials when the timeline carries an
 * access token, then hands the window, entity factories and shift to
 * ExchangeCalendarImporter.GetEvents. Because Enumerate is an iterator, none of this runs until
 * the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.Time;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // These factories are passed as delegates so the importer can create groups and
            // activities tied to this timeline only when it needs them.
            Func<Group> getGroup = () => _timelineEntityFactory.Create<Group>(timeline);
            Func<Activity> getActivity = () => _timelineEntityFactory.Create<Activity>(timeline);
            var currentShift = DayStartShift.GetCurrentShift(_globalAppSettings);
            // Both bounds get the same shift, so the window length is unchanged: with a 04:30
            // shift, a start that converts to 00:00 on a day becomes 04:30 that day.
            var fromLocalTime = startDate.ToDateTime().AddHours(currentShift.Time.Hours).AddMinutes(currentShift.Time.Minutes);
            var toLocalTime = endDate.ToDateTime().AddHours(currentShift.Time.Hours).AddMinutes(currentShift.Time.Minutes);
            // The timeline must be an ExchangeCalendarTimeline; any other type makes the cast
            // throw InvalidCastException on first enumeration.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
            // The token is copied into shared credentials before the fetch; a null token leaves
            // the previously set credentials in effect.
            if (exchangeCalendarTimeline.AccessToken != null)
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
            var calendarEvents = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, getGroup, getActivity, fromLocalTime, toLocalTime,
                    _office365CalenderService, _ipe.Decrypt, currentShift.Time)
                .OrderBy(a => a.EndTime);
            foreach (var calendarEvent in calendarEvents)
                yield return calendarEvent;
        }
    }
}
