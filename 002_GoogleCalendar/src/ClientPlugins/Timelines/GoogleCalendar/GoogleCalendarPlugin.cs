using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Defines google calendar plugin, with timeline and source type names and such.
    /// </summary>
    [PluginAttribute]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string DisplayNameKey = "ManicTime.Plugin.GoogleCalendar.Name";
    }
}
