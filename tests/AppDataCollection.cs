using Xunit;

namespace Tests;

/// <summary>
/// Tests that point the user's application data folder (XDG_CONFIG_HOME) at a folder of their own;
/// they share the process's environment, so they run one at a time.
/// </summary>
[CollectionDefinition("AppData", DisableParallelization = true)]
public class AppDataCollection
{
    public static string UseNewAppDataFolder()
    {
        var folder = Directory.CreateTempSubdirectory("appdata").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        return folder;
    }
}
