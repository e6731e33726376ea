using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Browser Automation for reading url from Brave window.
    /// </summary>
    public class Brave88Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath _addressBarPath;
        private ILogger<Brave88Automation> _logger;

        /// <summary>
        /// Create an instance of Browser Automation
        /// </summary>
        /// <param name="loggerFactory">The Logger Factory.</param>
        public Brave88Automation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88Automation>();

            _addressBarPath = new AutomationPath(
                new[]
            {
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Pane, null),
                new AutomationNodeRule(ControlType.Group, null),            
                new AutomationNodeRule(ControlType.Edit)
            },
                logger: _logger);
        }

        /// <summary>
        /// Tests if the address bar rules passes the window with the specified handle.
        /// </summary>
        /// <param name="windowHandle">The handle to the window that should pass the rules.</param>
        /// <returns>True if the rules are passed, else false.</returns>
        public bool TestRules(nint windowHandle)
        {
            _logger.LogDebug("Address Bar Rules");
            return _addressBarPath.TestPath(windowHandle);
        }

        /// <inheritdoc />
        public DocumentInfo? GetDocumentFromProcess(nint windowHandle)
        {
            var url = BraveHelpers.ParseDocumentUri(_addressBarPath.GetTextValue(windowHandle));
            if (url is not null)
            {
                return new DocumentInfo
                {
                    DocumentGroupName = url.Host,
                    DocumentName = url.ToString(),
                    DocumentType = "web browser"
                };
            }

            return null;
        }
    }
}
