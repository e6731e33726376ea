/*
 * Registers the Google Calendar timeline with the host when the plugin is constructed. It builds
 * one timeline type and one source type that share a translated display name. Under the same
 * TimelineTypeName key, it then registers the timeline factory, an entity factory producing plain
 * Activity objects, the activity fetcher, the add-timeline view model factory and the day view
 * loader. All collaborators arrive through constructor injection, so the constructor is the only
 * place this work happens.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Defines google calendar plugin, with timeline and source type names and such.
    /// </summary>
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string DisplayNameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () =>
                translator.GetTranslation(DisplayNameKey))
                .WithAllowMultipleInstances(true);

            var sourceType = new SourceType(SourceTypeName, () => translator.GetTranslation(DisplayNameKey))
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, timeline => timeline.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new Activity());
            sourceTypeRegistry.RegisterSourceType(sourceType);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, googleCalendarActivityFetcher);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName,
                () => createAddGoogleCalendarTimelineViewModel());
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        }
    }
}
