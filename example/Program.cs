// Does the host's part: loads every built plug-in, then asks them what the user is working on.
//   document <process> <product major version> "<window title>" [--data <folder>]
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Hosting;

var arguments = args.ToList();
var dataDir = TakeOption("--data") ?? Path.Combine(Directory.GetCurrentDirectory(), "hostdata");

if (arguments.Count < 1)
    return Usage();

using var host = new PluginHost(dataDir);
var assemblies = PluginHost.FindPluginAssemblies(AppContext.BaseDirectory);
host.Load(assemblies);
Console.WriteLine($"plug-ins: {string.Join(", ", assemblies.Select(a => a.GetName().Name))}; {host.Failures.Count} failed");
foreach (var failure in host.Failures)
    Console.WriteLine("  " + failure);

switch (arguments[0])
{
    case "document" when arguments.Count == 4:
        var application = new ApplicationInfo
        {
            ProcessName = arguments[1],
            ProductMajorPart = int.Parse(arguments[2]),
            WindowTitle = arguments[3],
            ProcessId = Environment.ProcessId
        };
        var document = host.GetDocument(application);
        Console.WriteLine(document == null
            ? "no document found"
            : $"group: {document.DocumentGroupName}\nname: {document.DocumentName}\ntype: {document.DocumentType}");
        return document == null ? 1 : 0;
    default:
        return Usage();
}

string TakeOption(string name)
{
    var index = arguments.IndexOf(name);
    if (index < 0 || index + 1 >= arguments.Count)
        return null;
    var value = arguments[index + 1];
    arguments.RemoveRange(index, 2);
    return value;
}

static int Usage()
{
    Console.Error.WriteLine("usage: document <process> <product major version> \"<window title>\" [--data <folder>]");
    return 2;
}
