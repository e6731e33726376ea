/*
 * Registers the plugin's services with the dependency injection container. The add-timeline view
 * model is transient, so each request creates a new one. The Office 365 services, the activity
 * fetcher and the day view loader are singletons, so one instance of each is shared by everything
 * that injects it, including the plugin constructor.
 */
using ManicTime;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Office365Calendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<Office365CalendarService>();
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<DataAccessApi>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
        }
    }
}
