// Stand-in for BepInEx.Configuration's ConfigDefinition, ConfigDescription and AcceptableValueBase
// (BepInEx 6), not the real library: the name and the metadata of a setting.
using System;

namespace BepInEx.Configuration;

/// <summary>Section and key of a setting; equal when both are (ordinal) equal.</summary>
public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }

    public bool Equals(ConfigDefinition other) =>
        other is not null && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
    public override string ToString() => Section + "." + Key;
}

/// <summary>Text written above a setting in the file; acceptable values and tags are not kept.</summary>
public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description;
    }

    public string Description { get; }

    public static ConfigDescription Empty { get; } = new ConfigDescription("");
}

/// <summary>Only named by ConfigDescription's constructor: no setting has limits.</summary>
public abstract class AcceptableValueBase
{
}
