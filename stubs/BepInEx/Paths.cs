// Stand-in for BepInEx's Paths, not the real library: only the config folder, which the host
// chooses.
namespace BepInEx;

public static class Paths
{
    public static string ConfigPath { get; private set; }

    public static void SetConfigPath(string path) => ConfigPath = System.IO.Path.GetFullPath(path);
}
