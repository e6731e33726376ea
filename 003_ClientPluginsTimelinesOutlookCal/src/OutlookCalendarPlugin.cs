/*
 * Registers the calendar timeline with the host when the plugin is constructed. It sets up a
 * timeline type that allows several instances and a source type with a help topic. It also
 * registers factories for timelines, entities and add-timeline view models, plus the activity
 * fetcher and the day view loader. All are keyed by the same type name. The service configurator
 * adds the view model, loader and fetcher to the container that supplies the plugin constructor's
 * arguments.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Client.ActivityTimelines;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using System;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        private const string PluginNameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";
        /// <summary>
        /// Both names hold the same string, and only TimelineTypeName is used as the key in the
        /// registrations below.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            OutlookCalendarDayViewLoader loader,
            Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
            OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // The display name is a lambda, so the translation is looked up whenever it is asked
            // for rather than fixed here.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () =>
                translator.GetTranslation(PluginNameTranslationKey))
                .WithAllowMultipleInstances(true);

            var sourceType = new SourceType(SourceTypeName, () => translator.GetTranslation(PluginNameTranslationKey))
                .WithHelpTopic(WebTopics.HelpAddOutlookTimeline);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Every new timeline shares the single timelineType instance and takes its default
            // display name from it.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, timeline => timeline.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());
            sourceTypeRegistry.RegisterSourceType(sourceType);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, outlookCalendarActivityFetcher);
            // The injected Func is called on each request instead of once here, so no view model
            // is created at registration.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName,
                () => createAddOutlookCalendarSourceTimelineViewModel());
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        }
    }

    public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // The view model is transient, so each wizard resolves its own, while one loader and
            // one fetcher are shared by everyone.
            services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
            services.AddSingleton<OutlookCalendarDayViewLoader>();
            services.AddSingleton<OutlookCalendarActivityFetcher>();
        }
    }

}
