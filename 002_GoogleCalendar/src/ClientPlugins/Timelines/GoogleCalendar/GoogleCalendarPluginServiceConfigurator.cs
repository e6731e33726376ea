/*
 * Registers the plugin's services in the dependency injection container. The add-timeline view
 * model is transient, so each resolve gets a new instance. The calendar service, activity fetcher,
 * day view loader and importer are singletons shared by everything that resolves them.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Class used to configure the services that the google calendar plugin requires to function.
    /// </summary>
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        /// <summary>
        /// Method that adds required services to a service collection (which the server will use to populate a container).
        /// </summary>
        /// <param name="services">The service collection to insert the service requirements into.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<AddGoogleCalendarTimelineViewModel>();
            // The calendar service instance is created here once, from the plugin's content
            // directory, rather than constructed by the container.
            services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarImporter>();
        }
    }
}
