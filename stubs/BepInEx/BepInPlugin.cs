// Stand-in for BepInEx's BepInPlugin attribute (BepInEx 6), not the real library: the plug-in's
// GUID, name and version, read by BasePlugin's constructor as BepInEx's loader does.
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class BepInPlugin : Attribute
{
    /// <param name="GUID">Unique id of the plug-in; names its config file GUID.cfg.</param>
    /// <param name="Name">Shown name; names its log source.</param>
    /// <param name="Version">"1.2.3"-like text; null here when it does not parse.</param>
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var v) ? v : null;
    }

    public string GUID { get; }
    public string Name { get; }

    /// <summary>A System.Version here; the real one is a SemanticVersioning.Version.</summary>
    public Version Version { get; }
}
