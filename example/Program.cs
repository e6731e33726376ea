// Does the host's part: loads every built plug-in, then asks them what the user is working on.
//   document <process> <product major version> "<window title>" [--data <folder>] [--jumplists]
// A title of "-" reads titles from standard input, one a line, until it ends.
//   status <process> <product major version> --window <file>
//   calendar outlook|exchange|google <from> <to> [<events file>]   (times as yyyy-MM-ddTHH:mm, local)
// --window opens a window described in a JSON file (handle, title, element tree) on the UI Automation
// stand-in; the document and status questions are then asked for that window.
using System.Text.Json.Nodes;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CalendarServers;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Plugins.Timelines;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using ManicTime.Hosting;
using UIAComWrapper;

var arguments = args.ToList();
var dataDir = TakeOption("--data") ?? Path.Combine(Directory.GetCurrentDirectory(), "hostdata");
var jumpLists = arguments.Remove("--jumplists");
var windowFile = TakeOption("--window");
var windowHandle = windowFile == null ? 0 : OpenWindow(windowFile);

if (arguments.Count < 1)
    return Usage();

using var host = new PluginHost(dataDir);
var assemblies = PluginHost.FindPluginAssemblies(AppContext.BaseDirectory);
host.Load(assemblies);
Console.WriteLine($"plug-ins: {string.Join(", ", assemblies.Select(a => a.GetName().Name))}; {host.Failures.Count} failed");
foreach (var failure in host.Failures)
    Console.WriteLine("  " + failure);
if (jumpLists)
    host.Settings.Set("GetRecentJumpListFiles", true);

switch (arguments[0])
{
    case "document" when arguments.Count == 4:
        var titles = arguments[3] == "-" ? ReadLines() : new[] { arguments[3] };
        var found = false;
        var window = 0;
        foreach (var title in titles)
        {
            var application = new ApplicationInfo
            {
                ProcessName = arguments[1],
                ProductMajorPart = int.Parse(arguments[2]),
                WindowTitle = title,
                ProcessId = Environment.ProcessId,
                WindowHandle = windowHandle != 0 ? windowHandle : ++window
            };
            var document = host.GetDocument(application);
            found |= document != null;
            Console.WriteLine(document == null
                ? "no document found"
                : $"group: {document.DocumentGroupName}\nname: {document.DocumentName}\ntype: {document.DocumentType}");
        }
        return found ? 0 : 1;
    case "status" when arguments.Count == 3:
        var status = host.GetApplicationStatus(new ActiveProcess { ProcessName = arguments[1], ProductMajorPart = int.Parse(arguments[2]) }, windowHandle);
        Console.WriteLine(status?.ToString() ?? "no status");
        return 0;
    case "calendar" when arguments.Count >= 4:
        var typeName = "ManicTime/" + arguments[1] switch { "outlook" => "OutlookCalendar", "exchange" => "ExchangeCalendar", _ => "GoogleCalendar" };
        if (!host.Registry.TimelineFactories.ContainsKey(typeName))
        {
            Console.WriteLine($"no timeline type {typeName} is registered");
            return 1;
        }
        var timeline = host.Registry.Create(typeName, "");
        var server = arguments.Count > 4 ? SeedServer(timeline, arguments[4]) : null;
        try
        {
            var dayView = host.LoadDayView(timeline, DateTime.Parse(arguments[2]), DateTime.Parse(arguments[3]));
            foreach (var activity in dayView.Activities.OrderBy(a => a.StartTime))
                Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm}-{activity.EndTime:HH:mm} [{activity.Group?.DisplayName}] {activity.DisplayName}");
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine($"the day view failed: {e.GetType().Name}: {e.Message}");
            return 1;
        }
        finally
        {
            server?.Dispose();
        }
    default:
        return Usage();
}

// Starts the calendar server stand-in of the timeline's type, seeded from the events file, and
// points the plug-in at it with a stored sign-in. The file: {"calendars": [{"id", "summary",
// "color", "show"}], "events": [{"calendar", "id", "summary", "start", "end", "allDay", "location"}]}.
IDisposable SeedServer(Timeline timeline, string file)
{
    var seed = JsonNode.Parse(File.ReadAllText(file));
    if (timeline is not GoogleCalendarTimeline googleTimeline)
        return null;
    var google = new GoogleCalendarServer();
    foreach (var calendar in seed["calendars"].AsArray())
        google.AddCalendar((string)calendar["id"], (string)calendar["summary"], (string)calendar["color"]);
    foreach (var item in seed["events"].AsArray())
        google.AddEvent((string)item["calendar"], (string)item["id"], (string)item["summary"], DateTimeOffset.Parse((string)item["start"]),
            DateTimeOffset.Parse((string)item["end"]), (bool?)item["allDay"] ?? false, (string)item["location"]);
    host.GetServices<GoogleCalendarService>().Single().BaseAddress = google.BaseAddress + "calendar/v3/";
    googleTimeline.TimelineKey = "example-account";
    googleTimeline.CalendarsToShow = seed["calendars"].AsArray().Where(c => (bool?)c["show"] ?? true).Select(c => (string)c["id"]).ToArray();
    new FileDataStore(Path.Combine(dataDir, "Plugins", "Plugins.GoogleCalendar"), true)
        .StoreAsync(googleTimeline.TimelineKey, new TokenResponse { AccessToken = google.Token, ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
        .Wait();
    return google;
}

static nint OpenWindow(string file)
{
    var window = JsonNode.Parse(File.ReadAllText(file));
    var handle = (nint)(long)window["handle"];
    Desktop.Open(handle, (string)window["title"], Element(window["root"]));
    return handle;
}

static AutomationElement Element(JsonNode node) =>
    new(ControlType.FromName((string)node["type"]), (string)node["name"] ?? "", (string)node["value"],
        (bool?)node["enabled"] ?? true, (string)node["description"] ?? "", (string)node["defaultAction"] ?? "",
        node["children"]?.AsArray().Select(Element));

string TakeOption(string name)
{
    var index = arguments.IndexOf(name);
    if (index < 0 || index + 1 >= arguments.Count)
        return null;
    var value = arguments[index + 1];
    arguments.RemoveRange(index, 2);
    return value;
}

static IEnumerable<string> ReadLines()
{
    while (Console.ReadLine() is { } line)
        yield return line;
}

static int Usage()
{
    Console.Error.WriteLine("usage: document <process> <product major version> \"<window title>\"|- [--data <folder>] [--jumplists] [--window <file>]\n" +
        "       status <process> <product major version> --window <file> [--data <folder>]\n" +
        "       calendar outlook|exchange|google <from> <to> [<events file>] [--data <folder>]");
    return 2;
}
