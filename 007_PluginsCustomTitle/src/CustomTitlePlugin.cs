using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;
using System.IO;
using Finkit.ManicTime.Shared;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class CustomTitlePlugin :IDisposable
    {
        private readonly CustomTitleRetreiver _customTitleRetreiver;
        private readonly IDisposable _appSettingsSubscription;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;

        public CustomTitlePlugin(
            GlobalAppSettings appSettings,
            JumpListRecentFileRetriever jumpListRecentFileRetriever,
            CustomTitleRetreiver customTitleRetreiver)
        {
            _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            _appSettingsSubscription = appSettings.SafeSubscribe(settingsSnapshot => AppSettingsChanged(settingsSnapshot));
            _customTitleRetreiver = customTitleRetreiver;
            var appSettingSnapshot = appSettings.GetSnapshot();
            MigrateUserRulesFromPlugin(Path.Combine(
                    appSettingSnapshot.DataDir(),
#if __TESTING__
                "CustomTitleBigTest",
#else
                "CustomTitleBig",
#endif
                "UserRules.txt"
                ), _customTitleRetreiver.GetLocalRulesFilePath());
            AppSettingsChanged(settingsSnapshot: appSettingSnapshot);
            MovePluginsCustomRulesToExternal(_customTitleRetreiver.GetLocalRulesFilePath());
        }

        private void AppSettingsChanged(IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            var isEnabled = settingsSnapshot.Get<bool?>("GetRecentJumpListFiles") ?? false;
            _jumpListRecentFileRetriever.SetIsEnabled(isEnabled);
        }

        private void MigrateUserRulesFromPlugin(string pluginsUserRulesFilePath, string  appUserRulesFilePath)
        {
            try
            {
                if (File.Exists(pluginsUserRulesFilePath))
                {
                    if (File.ReadAllText(pluginsUserRulesFilePath) == Resource.LocalizedText)
                    {
                        File.Delete(pluginsUserRulesFilePath);
                    }
                    else if (File.Exists(appUserRulesFilePath))
                    {
                        if (File.ReadAllText(appUserRulesFilePath) == Resource.LocalizedText)
                        {
                            File.Delete(appUserRulesFilePath);
                            File.Move(pluginsUserRulesFilePath, appUserRulesFilePath);
                        }
                    }
                    else
                    {
                        CreateDirectoryIfNotExists(appUserRulesFilePath);
                        File.Move(pluginsUserRulesFilePath, appUserRulesFilePath);
                    }
                }
            }
            catch (Exception x)
            {
                ApplicationLog.WriteError(x);
            }

        }

        private void MovePluginsCustomRulesToExternal(string appCustomRulesFilePath)
        {
            try
            {
                if (!File.Exists(appCustomRulesFilePath))
                {
                    CreateDirectoryIfNotExists(appCustomRulesFilePath);
                    File.WriteAllText(appCustomRulesFilePath, Resource.LocalizedText);
                    ApplicationLog.WriteInfo("Excluded rule type CustomTitle.TitleForProgramForWindows from {path} - such rules are no more supported.", appCustomRulesFilePath);
                }
            }
            catch (Exception x)
            {
                ApplicationLog.WriteError(x);
            }
        }

        private static void CreateDirectoryIfNotExists(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            _appSettingsSubscription.Dispose();
            _customTitleRetreiver.Dispose();
        }
    }

    public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
            var customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
            services.AddSingleton(jumpListRecentFileRetriever);
            services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
            services.AddSingleton(customTitleRetreiver);
        }
    }
}
