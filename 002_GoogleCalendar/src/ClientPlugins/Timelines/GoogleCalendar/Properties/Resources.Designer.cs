using System.ComponentModel;
using System.Drawing;

namespace ClientPlugins.Timelines.GoogleCalendar.Properties;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get => object.ReferenceEquals(resourceMan, null)
            ? resourceMan = new global::System.Resources.ResourceManager(StringLookup.GetString(33048), typeof(Resources).Assembly)
            : resourceMan;
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    internal static Bitmap BitmapResource => (Bitmap)ResourceManager.GetObject(StringLookup.GetString(33509), resourceCulture);
}
