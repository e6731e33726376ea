using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Hosting;
using OpenMcdf;
using Plugins.CustomTitle;
using Xunit;

namespace Tests;

[Collection("AppData")]
public class CustomTitleTests : IDisposable
{
    private readonly string _appData = AppDataCollection.UseNewAppDataFolder();
    private readonly string _dataDir = Directory.CreateTempSubdirectory("host").FullName;
    private readonly string _commonRules = Path.Combine(Path.GetDirectoryName(typeof(CustomTitlePlugin).Assembly.Location), "CustomTitle.txt");
    private PluginHost _host;

    private string LocalRules => Path.Combine(_dataDir, "Plugins", "Plugins.CustomTitle", "CustomTitle.txt");

    private string JumpListFolder => Path.Combine(_appData, "Microsoft\\Windows\\Recent\\AutomaticDestinations");

    public void Dispose()
    {
        _host?.Dispose();
        File.Delete(_commonRules);
    }

    private void StartHost()
    {
        _host = new PluginHost(_dataDir);
        _host.Load(typeof(CustomTitlePlugin).Assembly);
    }

    private DocumentInfo Document(string process, string title, int processId = 1) =>
        _host.GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = processId, WindowHandle = processId });

    private static void WriteRules(string path, params string[] lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);
    }

    internal static void WriteJumpList(string path, params (string Path, DateTime Modified)[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var root = RootStorage.Create(path);
        using var stream = root.CreateStream("DestList");
        using var writer = new BinaryWriter(stream, Encoding.Unicode);
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var entry in entries)
        {
            var fixedPart = new byte[0x82];
            BitConverter.TryWriteBytes(fixedPart.AsSpan(0x64), entry.Modified.ToFileTime());
            BitConverter.TryWriteBytes(fixedPart.AsSpan(0x80), (ushort)entry.Path.Length);
            writer.Write(fixedPart);
            writer.Write(Encoding.Unicode.GetBytes(entry.Path));
            writer.Write(0);
        }
    }

    [Fact]
    public void RulesFromLocalAndCommonFilesTurnTitlesIntoDocuments()
    {
        WriteRules(LocalRules,
            "# notepad\t^(.+)$",
            "no tab here",
            "notepad\t^(.+) - Notepad$",
            "code\t^(.+?) - (.+) - Code$\t\t\t^(.+?) - (.+) - Code$\t\t[$2]\t$2/$1");
        WriteRules(_commonRules, "paint\t^(?:Untitled|(.+)) - Paint$");
        StartHost();

        var notepad = Document("Notepad", "todo.txt - Notepad");
        Assert.Equal(("todo.txt", "todo.txt", "File"), (notepad.DocumentGroupName, notepad.DocumentName, notepad.DocumentType));
        var code = Document("code", "main.cs - shop - Code");
        Assert.Equal(("[shop]", "shop/main.cs"), (code.DocumentGroupName, code.DocumentName));
        Assert.Equal("logo.png", Document("paint", "logo.png - Paint").DocumentName);
        Assert.Null(Document("code", "Welcome - Code"));
        Assert.Null(Document("paint", "Untitled - Paint"));
        Assert.Null(Document("word", "todo.txt - Notepad"));
    }

    [Fact]
    public async Task AnEditOfTheLocalRulesIsPickedUpWhileRunning()
    {
        WriteRules(LocalRules, "notepad\t^(.+) - Notepad$");
        StartHost();
        Assert.Equal("todo.txt", Document("notepad", "todo.txt - Notepad").DocumentName);

        WriteRules(LocalRules, "notepad\t^(.+)\\.txt - Notepad$");

        for (var i = 0; i < 100 && Document("notepad", "todo.txt - Notepad", i + 2).DocumentName != "todo"; i++)
            await Task.Delay(50);
        Assert.Equal("todo", Document("notepad", "todo.txt - Notepad", 200).DocumentName);
    }

    [Fact]
    public void FirstStartMovesOldUserRulesElseWritesTheDefaultRules()
    {
        var oldRules = Path.Combine(_dataDir, "CustomTitleBig", "UserRules.txt");
        WriteRules(oldRules, "notepad\t^(.+) - Notepad$");
        StartHost();

        Assert.False(File.Exists(oldRules));
        Assert.Equal("todo.txt", Document("notepad", "todo.txt - Notepad").DocumentName);

        _host.Dispose();
        File.Delete(LocalRules);
        StartHost();
        var defaultRules = File.ReadAllText(LocalRules);
        Assert.StartsWith("#", defaultRules);
        Assert.Null(Document("notepad", "todo.txt - Notepad"));
    }

    [Fact]
    public void WithTheJumpListSettingOnTheNameIsTheRecentFilesFullPath()
    {
        WriteJumpList(Path.Combine(JumpListFolder, "notepad.automaticDestinations-ms"),
            ("/docs/todo.txt", DateTime.Now.AddDays(-1)));
        WriteRules(LocalRules, "notepad\t^(.+) - Notepad$");
        StartHost();
        Assert.Equal("todo.txt", Document("notepad", "todo.txt - Notepad").DocumentName);

        _host.Settings.Set("GetRecentJumpListFiles", true);

        var document = Document("notepad", "todo.txt - Notepad", 2);
        Assert.Equal(("todo.txt", "/docs/todo.txt"), (document.DocumentGroupName, document.DocumentName));
    }

    [Fact]
    public void RecentFileIsLookedUpInTheProcesssOwnListFirstThenInAllLists()
    {
        var retriever = new JumpListRecentFileRetriever();
        Assert.Equal((null, false), retriever.GetRecentFilePathDocument("todo.txt", 1));

        var now = DateTime.Now;
        WriteJumpList(Path.Combine(JumpListFolder, "a.automaticDestinations-ms"),
            ("/a/report.txt", now.AddHours(-3)), ("/a/notes.txt", now.AddHours(-2)), ("/a/plan.txt_old", now));
        WriteJumpList(Path.Combine(JumpListFolder, "b.automaticDestinations-ms"),
            ("/b/report.txt", now.AddHours(-1)), ("/b/todo.txt", now.AddHours(-1)), ("/b/plan.txt - v2", now.AddHours(-4)));

        Assert.Equal(("/b/report.txt", true), retriever.GetRecentFilePathDocument("report.txt", 1));
        Assert.Equal(("/a/notes.txt", true), retriever.GetRecentFilePathDocument("notes.txt", 2));
        Assert.Equal(("/a/report.txt", true), retriever.GetRecentFilePathDocument("report.txt", 2));
        Assert.Equal(("/b/todo.txt", true), retriever.GetRecentFilePathDocument("todo.txt", 2));
        Assert.Equal(("/b/plan.txt - v2", true), retriever.GetRecentFilePathDocument("plan.txt", 2));
        Assert.Equal((null, true), retriever.GetRecentFilePathDocument("missing.txt", 2));
    }
}
