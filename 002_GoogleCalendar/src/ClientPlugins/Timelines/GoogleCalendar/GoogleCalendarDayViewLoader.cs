/*
 * Loads Google Calendar events for the day view on a worker thread and reports each timeline
 * through its own call to onLoadComplete. For each timeline, the importer fetches events between
 * the given local times. The events are wrapped in a DayViewLoadResult with no folders. Each
 * callback carries either a result with a null exception, or a null result with the exception. The
 * timestamp values in the dictionary are not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// BeginLoad returns at once, and onLoadComplete is always invoked from the queued work
			// item, not from the caller's thread.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var googleCalendar in timelinesWithTimestamps.Keys)
					{
						// A failure for one calendar is reported only for that calendar, and the
						// loop continues with the remaining timelines.
						try
						{
							// The single-entry dictionary makes each callback describe exactly one
							// timeline.
							onLoadComplete(new[] { googleCalendar }.ToDictionary(a => a,
								a =>
								{
									var events = this.googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)a).TimelineKey,
										() => timelineEntityFactory.Create<Group>(googleCalendar),
										() => timelineEntityFactory.Create<Activity>(googleCalendar),
										((GoogleCalendarTimeline)a).CalendarsToShow,
										fromLocalTime, toLocalTime);
									return new DayViewLoadResult(events,
										Array.Empty<Folder>(),
										null);
								}), null);
						}
						catch (Exception exception)
						{
							onLoadComplete(new[] { googleCalendar }.ToDictionary(a => a, a => (DayViewLoadResult)null), exception);
						}
					}
				}
				catch (Exception exception)
				{
					// This catch sends a null result and the exception for every timeline,
					// including any already reported by an earlier callback.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), exception);
				}
			});
		}
	}
}
