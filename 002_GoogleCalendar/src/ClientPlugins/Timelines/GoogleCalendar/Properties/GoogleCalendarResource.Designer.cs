namespace ClientPlugins.Timelines.GoogleCalendar.Properties;

/// <summary>
///   A strongly-typed resource class for GoogleCalendarResource.resx.
/// </summary>
internal class GoogleCalendarResource
{
    private static global::System.Resources.ResourceManager resourceMan;

    internal static global::System.Resources.ResourceManager ResourceManager =>
        resourceMan ??= new global::System.Resources.ResourceManager("ClientPlugins.Timelines.GoogleCalendar.Properties.GoogleCalendarResource", typeof(GoogleCalendarResource).Assembly);

    internal static global::System.Globalization.CultureInfo Culture { get; set; }

    internal static string mustSelectOneCalendarOrMore => ResourceManager.GetString("mustSelectOneCalendarOrMore", Culture);
}
