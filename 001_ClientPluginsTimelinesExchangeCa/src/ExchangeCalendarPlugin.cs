/*
 * Registers the Exchange calendar integration with the host while the plugin is being constructed,
 * using services passed in by dependency injection. The constructor first builds a timeline type
 * and a source type. It then registers them together with factories for timelines and their
 * entities, the activity fetcher, the factory for the add-timeline view model and the day view
 * loader. Every registration is keyed by the same type name, so the host finds all these parts
 * through that single string.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using System;
using ManicTime;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        /// <summary>
        /// This translation key supplies the timeline type's display name, which is resolved lazily
        /// through the lambda.
        /// </summary>
        private const string PluginDisplayNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher
        )
        {
            // Allowing multiple instances lets the user add several Exchange calendar timelines
            // side by side.
            var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () =>
                translator.GetTranslation(PluginDisplayNameKey))
                .WithAllowMultipleInstances(true);

            // The name and description are passed as lambdas, so they are translated when they are
            // read rather than at registration.
            var sourceType = new SourceType(
                    ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                    () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.SourceName"),
                    ResourceArrays.GetInt(7))
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("/ManicTimeCalendar;component/ExchangeCalendar.ico")
                .WithGetDescription(() =>
                    translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.SourceDescription"));

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each new timeline receives the type name for both string arguments and takes its
            // display name from the timeline type's default.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, timeline => timeline.TimelineType.GetDefaultDisplayName()));
            // Each timeline entity is a SingleGroupActivity, which fits the importer assigning
            // exactly one group to every activity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterSourceType(sourceType);
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                exchangeCalendarActivityFetcher);
            // The lambda calls the injected factory each time, so every add-timeline flow gets a
            // new view model.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => createAddExchangeCalendarSourceTimelineViewModel());
            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
        }
    }
}
