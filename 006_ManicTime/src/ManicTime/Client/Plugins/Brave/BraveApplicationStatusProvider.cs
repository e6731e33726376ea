using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Common.Win32;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.Off)]
    public class BraveApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly BraveUserProfileAutomation _userProfileAutomation;
        private readonly ILogger<BraveApplicationStatusProvider> _logger;

        public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
            _userProfileAutomation = new BraveUserProfileAutomation(loggerFactory);
        }
        // Gets the application status for a Brave browser window
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            // Check if the process is Brave.
            if (!BraveHelpers.IsBraveProcess(process.ProcessName) || process.ProductMajorPart >= 88)
            {
                return null;
            }

            // Check if the window title indicates a major browser window
            if (!IsMajorBrowserWindow(windowHandle))
            {
                return ApplicationStatus.Invalid;
            }

            return ApplicationStatus.Valid;
        }

        // Checks if the specified window handle corresponds to a major browser window
        private bool IsMajorBrowserWindow(nint windowHandle)
        {
            // Get the automation element from the window handle
            var element = AutomationElement.FromHandle(windowHandle);
            if (element == null || string.IsNullOrEmpty(element.Current.Name))
            {
                return false;
            }

            try
            {
                return IsMajorBrowserWindowByNodeName(windowHandle, element.Current.Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Brave Window Recognition");
            }

            return false;
        }

        private bool IsMajorBrowserWindowByNodeName(nint windowHandle, string titleWindow)
        {
            var appName = GetWindowText(windowHandle);
           
            if (!titleWindow.StartsWith(appName, StringComparison.OrdinalIgnoreCase))
            {
                return titleWindow.EndsWith("Brave", StringComparison.OrdinalIgnoreCase);
            }

            var match = System.Text.RegularExpressions.Regex.Match(titleWindow.Substring(appName.Length).Trim(), @"(\w+)? - Brave");
            if (match.Success)
            {
                return Check(windowHandle, match.Groups[1].ToString().Trim().TrimStart('[').TrimEnd(']'));
            }
            
            return false;
        }

        private bool Check(nint windowHandle, string user)
        {
            if (!_userProfileAutomation.TestRules(windowHandle, user))
            {
                return true;
            }

            return _userProfileAutomation.GetUserProfile(windowHandle, user) == null;
        }

        private static string? GetWindowText(nint windowHandle)
        {
            var titleBuffer = new System.Text.StringBuilder(WindowsFunctions.GetWindowTextLength(windowHandle) + 1);
            if (WindowsFunctions.GetWindowText(windowHandle, titleBuffer, titleBuffer.Capacity) == 0)
            {
                return null;
            }

            return titleBuffer.ToString();
        }
    }
}
