/*
 * Yields the activities of a Google Calendar timeline for a range of dates, asking the importer
 * for one day at a time and returning the newest first. Day boundaries come from the day-start
 * shift in the global settings. New groups and activities are created through the entity factory,
 * bound to the timeline being read.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	/// <summary>
	/// Imports Google Calendar into ManicTime.
	/// </summary>
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;
		private readonly GlobalAppSettings globalAppSettings;

		public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
			this.globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
		{
			// Because the method is an iterator, this settings read runs on the first MoveNext and
			// not when Enumerate is called.
			var dayStartShift = this.globalAppSettings.GetSnapshot().GetDayStartShift();

			// Days run backwards from endDate to startDate inclusive. For example, startDate 10
			// and endDate 12 give days 12, 11 and 10. If startDate is above endDate, nothing is
			// yielded.
			for (int date = endDate; date >= startDate; date--)
			{
				// Each day's events are sorted by descending EndTime, so the sequence as a whole
				// stays newest first. A timeline that is not a GoogleCalendarTimeline fails this
				// cast.
				foreach (var activity in this.googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
					() => this.timelineEntityFactory.Create<Group>(timeline),
					() => this.timelineEntityFactory.Create<Activity>(timeline),
					((GoogleCalendarTimeline)timeline).CalendarsToShow,
					date.AsStartDateTime(dayStartShift),
					date.AsEndDateTime(dayStartShift)).OrderByDescending(a => a.EndTime))
				{
					yield return activity;
				}
			}
		}
	}
}
