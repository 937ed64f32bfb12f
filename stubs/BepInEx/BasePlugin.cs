// Stand-in for BepInEx.Unity.IL2CPP's BasePlugin (BepInEx 6), not the real library: its
// constructor does what BepInEx's loader does before Load.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
    /// <summary>Opens GUID.cfg in Paths.ConfigPath (read, then written) and makes a log source named after the plug-in.</summary>
    protected BasePlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>();
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true, meta);
        Log = Logger.CreateLogSource(meta.Name);
    }

    public ManualLogSource Log { get; }

    public ConfigFile Config { get; }

    public abstract void Load();
}
