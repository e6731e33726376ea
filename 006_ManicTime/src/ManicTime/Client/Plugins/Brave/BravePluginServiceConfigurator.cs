using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Configure the Brave Plugin
    /// </summary>
    public class BravePluginServiceConfigurator : IServiceConfigurator
    {
        /// <summary>
        /// Configure the Brave Plugin
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave89UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave92UrlRetreiver>();
            services.AddSingleton<IDocumentRetreiver, Brave116UrlRetreiver>();

            services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();
            services.AddSingleton<IApplicationStatusProvider, Brave70ApplicationStatusProvider>();
        }
    }
}
