using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    public class BraveUserProfileAutomation
    {
        private readonly ILogger<BraveUserProfileAutomation> _logger;

        public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
        }

        private AutomationPath GetUserPath(string user)
        {
            return new AutomationPath(
                new[]
                {
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Button, i => i.Current.IsEnabled 
                                                                    && i.Current.Name == user
                                                                    && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(i, LegacyIAccessiblePattern.Pattern).Current.Description == ""
                                                                    && AutomationHelpers.TryExtractPattern<LegacyIAccessiblePattern>(i, LegacyIAccessiblePattern.Pattern).Current.DefaultAction != "")
                },
                logger: _logger);
        }

        public bool TestRules(nint windowHandle, string user)
        {
            _logger.LogDebug("User Path Rules");
            return GetUserPath(user).TestPath(windowHandle);
        }

        public string? GetUserProfile(nint windowHandle, string user)
        {
            var rule = GetUserPath(user);
            return rule.GetNameValue(windowHandle);
        }
    }
}
