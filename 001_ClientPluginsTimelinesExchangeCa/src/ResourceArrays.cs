namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// The plug-in's hidden values, looked up by number. Their table isn't part of these sources and
    /// isn't rebuilt: every lookup fails.
    /// </summary>
    internal static class ResourceArrays
    {
        public static int GetInt(int id) => throw new NotSupportedException($"Hidden value {id} is not available.");
    }
}
