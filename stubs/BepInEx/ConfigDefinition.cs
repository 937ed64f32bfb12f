// Stand-in for BepInEx.Configuration's ConfigDefinition, ConfigDescription, AcceptableValueBase and
// SettingChangedEventArgs (BepInEx 6), not the real library: the name and the metadata of a setting.
using System;

namespace BepInEx.Configuration;

/// <summary>Section and key of a setting; equal when both are (ordinal) equal.</summary>
public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    private static readonly char[] Refused = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };

    public ConfigDefinition(string section, string key)
    {
        Check(section, nameof(section));
        Check(key, nameof(key));
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }

    // As in BepInEx: a name the file could not hold back is refused.
    private static void Check(string name, string what)
    {
        if (name == null) throw new ArgumentNullException(what);
        if (name != name.Trim()) throw new ArgumentException($"{what} '{name}' starts or ends with white space", what);
        if (name.IndexOfAny(Refused) >= 0) throw new ArgumentException($"{what} '{name}' holds one of = \\n \\t \\ \" ' [ ]", what);
    }

    public bool Equals(ConfigDefinition other) =>
        other is not null && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
    public override string ToString() => Section + "." + Key;
}

/// <summary>Text written above a setting in the file, optional acceptable values, free tags.</summary>
public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? throw new ArgumentNullException(nameof(description));
        AcceptableValues = acceptableValues;
        Tags = tags ?? Array.Empty<object>();
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }

    public static ConfigDescription Empty { get; } = new ConfigDescription("");
}

/// <summary>Limits a setting's values; a value set is passed through Clamp first.</summary>
public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

    public Type ValueType { get; }

    /// <summary>The nearest acceptable value to value.</summary>
    public abstract object Clamp(object value);

    public abstract bool IsValid(object value);

    /// <summary>A "# ..." line written under the default value in the file.</summary>
    public abstract string ToDescriptionString();
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }

    public ConfigEntryBase ChangedSetting { get; }
}
