// Stand-in for BepInEx.Unity.IL2CPP's BasePlugin (BepInEx 6), not the real library: its
// constructor does what BepInEx's loader does before Load, so a host only has to write
// ((BasePlugin)Activator.CreateInstance(type)).Load().
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
    /// <summary>
    /// Reads the class's BepInPlugin attribute, opens GUID.cfg in Paths.ConfigPath (read if it
    /// exists, then written) and makes a log source named after the plug-in.
    /// </summary>
    protected BasePlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin] attribute");
        if (Paths.ConfigPath == null)
            throw new InvalidOperationException("Paths.ConfigPath is not set: call Paths.SetConfigPath first");
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true, meta);
        Log = Logger.CreateLogSource(meta.Name);
    }

    public ManualLogSource Log { get; }

    public ConfigFile Config { get; }

    /// <summary>The plug-in's start; BepInEx calls it once, after the constructor.</summary>
    public abstract void Load();
}
