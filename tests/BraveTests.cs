using ManicTime.Client.Plugins.Brave;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Hosting;
using UIAComWrapper;
using Xunit;

namespace Tests;

public class BraveTests : IDisposable
{
    private static int _nextHandle = 1000;
    private readonly PluginHost _host = new(Directory.CreateTempSubdirectory("host").FullName);
    private readonly List<nint> _windows = new();

    public BraveTests() => _host.Load(typeof(BravePluginServiceConfigurator).Assembly);

    public void Dispose()
    {
        _windows.ForEach(Desktop.Close);
        _host.Dispose();
    }

    private static AutomationElement Node(ControlType type, params AutomationElement[] children) => new(type, "", children: children);

    /// <summary>A window whose address bar (an Edit holding the text) sits below the given levels.</summary>
    private nint OpenWindow(string title, string name, string address, params ControlType[] levels)
    {
        var element = new AutomationElement(ControlType.Edit, "Address and search bar", address);
        foreach (var level in levels.Reverse())
            element = Node(level, Node(ControlType.Pane), element);
        var handle = Interlocked.Increment(ref _nextHandle);
        Desktop.Open(handle, title, new AutomationElement(ControlType.Window, name, children: [element]));
        _windows.Add(handle);
        return handle;
    }

    private static readonly ControlType[] Path88 = [ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Group];
    private static readonly ControlType[] Path116 = [ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.Pane, ControlType.ToolBar, ControlType.Pane, ControlType.Group];

    private DocumentInfo[] Answers(string process, int version, nint handle) =>
        _host.GetServices<IDocumentRetreiver>()
            .Select(r => r.GetDocument(new ApplicationInfo { ProcessName = process, ProductMajorPart = version, WindowHandle = handle }))
            .Where(d => d != null)
            .ToArray();

    [Theory]
    [InlineData(80, false)]
    [InlineData(88, false)]
    [InlineData(89, false)]
    [InlineData(91, false)]
    [InlineData(92, true)]
    [InlineData(115, true)]
    [InlineData(116, true)]
    [InlineData(120, true)]
    public void ExactlyOneRetrieverReadsTheUrlAlongThePathOfTheWindowsVersion(int version, bool newPath)
    {
        var handle = OpenWindow("Example", "Example - Brave", "https://example.com/a?b=c", newPath ? Path116 : Path88);

        var document = Assert.Single(Answers("Brave", version, handle));

        Assert.Equal(("example.com", "https://example.com/a?b=c", "web browser"), (document.DocumentGroupName, document.DocumentName, document.DocumentType));
        var otherPath = OpenWindow("Example", "Example - Brave", "https://example.com/", newPath ? Path88 : Path116);
        Assert.Empty(Answers("Brave", version, otherPath));
    }

    [Fact]
    public void AddressWithoutSchemeIsHttpsAndNoAddressOrAnotherProcessGivesNothing()
    {
        var noScheme = OpenWindow("Docs", "Docs - Brave", "docs.example.org/guide", Path116);
        Assert.Equal("https://docs.example.org/guide", _host.GetDocument(new ApplicationInfo { ProcessName = "brave", ProductMajorPart = 120, WindowHandle = noScheme }).DocumentName);
        Assert.Empty(Answers("chrome", 120, noScheme));

        var search = OpenWindow("New Tab", "New Tab - Brave", "weather today", Path116);
        Assert.Empty(Answers("brave", 120, search));
    }

    [Fact]
    public void StatusIsValidForAMainBrowserWindowInvalidOtherwiseAndNoneForOtherProcesses()
    {
        ApplicationStatus? Status(string process, int version, nint handle) =>
            _host.GetApplicationStatus(new ActiveProcess { ProcessName = process, ProductMajorPart = version }, handle);

        var newBrowser = OpenWindow("Example", "Example - Brave", "https://example.com/", Path116);
        var oldBrowser = OpenWindow("Brave", "Example - Brave", "https://example.com/", Path88);
        var popup = OpenWindow("Example", "Example", null);

        Assert.Equal(ApplicationStatus.Valid, Status("brave", 100, newBrowser));
        Assert.Equal(ApplicationStatus.Invalid, Status("brave", 90, newBrowser));
        Assert.Equal(ApplicationStatus.Valid, Status("brave", 80, oldBrowser));
        Assert.Equal(ApplicationStatus.Invalid, Status("brave", 80, popup));
        Assert.Null(Status("chrome", 100, newBrowser));
    }
}
