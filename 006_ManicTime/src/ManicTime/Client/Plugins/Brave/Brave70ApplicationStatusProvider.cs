using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Status of the Brave windows that <see cref="BraveApplicationStatusProvider"/> leaves (88 and later):
    /// a main browser window is one whose address bar is found.
    /// </summary>
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.Off)]
    public class Brave70ApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly ILogger<Brave70ApplicationStatusProvider> _logger;
        private readonly Brave88Automation _brave88Automation;
        private readonly Brave116Automation _brave116Automation;

        public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave70ApplicationStatusProvider>();
            _brave88Automation = new Brave88Automation(loggerFactory);
            _brave116Automation = new Brave116Automation(loggerFactory);
        }

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            if (!BraveHelpers.IsBraveProcess(process.ProcessName) || !(process.ProductMajorPart >= 88))
            {
                return null;
            }

            try
            {
                var addressBarFound = process.ProductMajorPart < 92
                    ? _brave88Automation.TestRules(windowHandle)
                    : _brave116Automation.TestRules(windowHandle);
                return addressBarFound ? ApplicationStatus.Valid : ApplicationStatus.Invalid;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Brave Window Recognition");
                return ApplicationStatus.Invalid;
            }
        }
    }
}
