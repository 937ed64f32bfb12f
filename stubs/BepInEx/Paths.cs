// Stand-in for BepInEx's Paths, not the real library: only the config folder, which the host
// chooses (BepInEx sets it from the game folder: BepInEx/config).
using System;

namespace BepInEx;

public static class Paths
{
    /// <summary>
    /// The folder of the .cfg files and of anything a plug-in keeps beside them. Null until a host
    /// calls SetConfigPath; BasePlugin's constructor refuses to run before.
    /// </summary>
    public static string ConfigPath { get; private set; }

    /// <summary>Sets ConfigPath (made absolute). The folder is created when a file is saved.</summary>
    public static void SetConfigPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("empty config path", nameof(path));
        ConfigPath = System.IO.Path.GetFullPath(path);
    }
}
