// Stand-in for BepInEx's BepInPlugin attribute (BepInEx 6), not the real library: the plug-in's
// GUID, name and version, read by BasePlugin's constructor.
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class BepInPlugin : Attribute
{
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
