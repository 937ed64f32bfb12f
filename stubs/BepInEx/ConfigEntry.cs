// Stand-in for BepInEx.Configuration's ConfigEntryBase and ConfigEntry<T> (BepInEx 6), not the real
// library: one setting of a ConfigFile, its value and how that value is written in the file.
using System;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    protected internal ConfigEntryBase(Type settingType, ConfigFile configFile, ConfigDefinition definition,
                                       ConfigDescription description, object defaultValue)
    {
        SettingType = settingType;
        ConfigFile = configFile;
        Definition = definition;
        Description = description ?? ConfigDescription.Empty;
        DefaultValue = defaultValue;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }

    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ConfigValue.Write(BoxedValue, SettingType);

    /// <summary>Text that does not parse leaves the value as it is and writes a warning, as BepInEx does.</summary>
    public void SetSerializedValue(string value)
    {
        object parsed;
        try { parsed = ConfigValue.Read(value, SettingType); }
        catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
        {
            ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. "
                                      + $"Reason: {e.Message}; Value: {value}");
            return;
        }
        BoxedValue = parsed;
    }

    // The lines above "Key = value" in the file.
    internal void WriteDescription(TextWriter w)
    {
        if (!string.IsNullOrEmpty(Description.Description))
            w.WriteLine("## " + Description.Description.Replace("\r\n", "\n").Replace("\n", "\n## "));
        w.WriteLine("# Setting type: " + SettingType.Name);
        w.WriteLine("# Default value: " + ConfigValue.Write(DefaultValue, SettingType));
        if (SettingType.IsEnum)
            w.WriteLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(typeof(T), configFile, definition, description, defaultValue)
    {
        _value = defaultValue;
    }

    public event EventHandler SettingChanged;

    /// <summary>A different value saves the file when SaveOnConfigSet, then raises SettingChanged.</summary>
    public T Value
    {
        get => _value;
        set
        {
            if (Equals(_value, value)) return;
            _value = value;
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }
}

// How a value is written in the file and read back: invariant culture for numbers (0.2 stays 0.2),
// "true"/"false", enums by name (case ignored when read), strings on one line.
internal static class ConfigValue
{
    internal static string Write(object value, Type t)
    {
        if (value == null) return "";
        if (t == typeof(bool)) return (bool)value ? "true" : "false";
        if (t == typeof(string)) return ((string)value).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        if (t.IsEnum) return value.ToString();
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    internal static object Read(string text, Type t)
    {
        if (t == typeof(string)) return text ?? "";
        text = text?.Trim() ?? "";
        if (t == typeof(bool)) return bool.Parse(text);
        if (t.IsEnum) return Enum.Parse(t, text, true);
        if (t == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
    }
}
