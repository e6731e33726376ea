namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// The plug-in's hidden strings, looked up by number. Their table isn't part of these sources and
    /// isn't rebuilt: every lookup fails.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string GetString(int id) => throw new NotSupportedException($"Hidden string {id} is not available.");
    }
}
