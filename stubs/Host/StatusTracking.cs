// Stand-in for the tracker host: application status tracking and the window functions, which read
// the windows of the UI Automation stand-in.
using System.Text;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public enum ApplicationStatus
    {
        Valid,
        Invalid
    }

    public enum ApplicationStatusCacheOption
    {
        Off,
        On
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProductMajorPart { get; set; }
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }
}

namespace Finkit.ManicTime.Common.Win32
{
    public static class WindowsFunctions
    {
        public static int GetWindowTextLength(nint windowHandle) => UIAComWrapper.Desktop.TitleOf(windowHandle)?.Length ?? 0;

        /// <summary>Copies at most maxCount - 1 characters of the title; gives the count copied.</summary>
        public static int GetWindowText(nint windowHandle, StringBuilder text, int maxCount)
        {
            var title = UIAComWrapper.Desktop.TitleOf(windowHandle) ?? "";
            text.Clear().Append(title, 0, Math.Min(title.Length, Math.Max(maxCount - 1, 0)));
            return text.Length;
        }
    }
}
