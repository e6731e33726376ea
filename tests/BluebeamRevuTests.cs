using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Hosting;
using Plugins.BluebeamRevu;
using Xunit;

namespace Tests;

[Collection("AppData")]
public class BluebeamRevuTests : IDisposable
{
    private readonly string _appData = AppDataCollection.UseNewAppDataFolder();
    private readonly PluginHost _host = new(Directory.CreateTempSubdirectory("host").FullName);

    public BluebeamRevuTests() => _host.Load(typeof(BluebeamRevuRetriever).Assembly);

    public void Dispose() => _host.Dispose();

    private void WriteFilesLastOpened(int version, params (string Directory, string FileName, DateTime Opened)[] files)
    {
        var folder = Path.Combine(_appData, $"Bluebeam Software\\Revu\\{version}");
        Directory.CreateDirectory(folder);
        using var writer = new BinaryWriter(File.Create(Path.Combine(folder, "FilesLastOpened.dat")), Encoding.UTF8);
        writer.Write(1u);
        writer.Write(0L);
        writer.Write((uint)files.Length);
        foreach (var file in files)
        {
            writer.Write(0L);
            writer.Write(false);
            writer.Write(file.Directory);
            writer.Write(file.FileName);
            writer.Write(file.Opened.Ticks);
            writer.Write(1);
            writer.Write("title");
            writer.Write(" owner ");
        }
    }

    private DocumentInfo Document(string process, int version, string title) =>
        _host.GetDocument(new ApplicationInfo { ProcessName = process, ProductMajorPart = version, WindowTitle = title });

    [Fact]
    public void RevuTitleGivesTheNewestFileOfThatNameFromFilesLastOpened()
    {
        WriteFilesLastOpened(21,
            ("/old", "Plan A.pdf", new DateTime(2026, 1, 1)),
            ("/projects/site", "Plan A.pdf", new DateTime(2026, 5, 1)),
            ("/projects/site", "Survey.pdf", new DateTime(2026, 2, 1)));

        var document = Document("Revu", 21, "Bluebeam Revu x64 [Plan A] Plan A (75%)");

        Assert.Equal("Plan A.pdf", document.DocumentGroupName);
        Assert.Equal(Path.Combine("/projects/site", "Plan A.pdf"), document.DocumentName);
        Assert.Equal(".pdf", document.DocumentType);
        Assert.Equal("Survey.pdf", Document("RevuWD", 21, "Revu [Survey] Survey").DocumentGroupName);
    }

    [Fact]
    public void NoDocumentForAnUnlistedFileAMissingListAnotherVersionOrAnotherProcess()
    {
        WriteFilesLastOpened(21, ("/projects", "Plan A.pdf", new DateTime(2026, 5, 1)));

        Assert.Null(Document("Revu", 21, "Bluebeam Revu x64 [Other] Other (75%)"));
        Assert.Null(Document("Revu", 20, "Bluebeam Revu x64 [Plan A] Plan A (75%)"));
        Assert.Null(Document("Acrobat", 21, "Bluebeam Revu x64 [Plan A] Plan A (75%)"));
        Assert.Null(Document("Revu", 21, "Bluebeam Revu x64"));
    }
}
