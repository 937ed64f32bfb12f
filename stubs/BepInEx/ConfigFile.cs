// Stand-in for BepInEx.Configuration's ConfigFile (BepInEx 6), not the real library: the settings of
// one .cfg file in BepInEx's text format. Keys the file holds that nothing has bound yet are kept
// ("orphaned") and written back, so that a later Bind takes their value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public class ConfigFile
{
    internal static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

    private readonly object _lock = new();
    // Bound entries and orphaned values, each in the order they were bound or read.
    private readonly List<ConfigEntryBase> _entries = new();
    private readonly List<KeyValuePair<ConfigDefinition, string>> _orphans = new();

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    /// <summary>
    /// Reads the file if it exists; with saveOnInit the file is then written at once (folder
    /// created if missing).
    /// </summary>
    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        if (configPath == null) throw new ArgumentNullException(nameof(configPath));
        ConfigFilePath = Path.GetFullPath(configPath);
        OwnerMetadata = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    /// <summary>The plug-in named in the file's header; may be null.</summary>
    public BepInPlugin OwnerMetadata { get; }

    /// <summary>True (the default) = every Bind, Remove and changed value writes the file.</summary>
    public bool SaveOnConfigSet { get; set; } = true;

    /// <summary>Raised when any bound setting's value changes, before the entry's own event.</summary>
    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    /// <summary>The bound entry; KeyNotFoundException if none is bound.</summary>
    public ConfigEntryBase this[ConfigDefinition key]
    {
        get { lock (_lock) return Find(key) ?? throw new KeyNotFoundException(key?.ToString()); }
    }

    public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

    public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
    {
        lock (_lock) entry = Find(new ConfigDefinition(section, key)) as ConfigEntry<T>;
        return entry != null;
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(new ConfigDefinition(section, key), defaultValue,
             description == null ? ConfigDescription.Empty : new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
        Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

    /// <summary>
    /// The setting; bound twice, the same entry (its first default and description stay; another
    /// type throws InvalidCastException). A new entry takes the value the file held for its key,
    /// else the default. Saves the file when SaveOnConfigSet.
    /// </summary>
    public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
    {
        if (configDefinition == null) throw new ArgumentNullException(nameof(configDefinition));
        lock (_lock)
        {
            var known = Find(configDefinition);
            if (known != null) return (ConfigEntry<T>)known;

            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries.Add(entry);
            int orphan = _orphans.FindIndex(o => o.Key.Equals(configDefinition));
            if (orphan >= 0)
            {
                string text = _orphans[orphan].Value;
                _orphans.RemoveAt(orphan);
                // The file's SettingChanged fires if the value differs from the default; the
                // save waits for the one below.
                Quietly(() => entry.SetSerializedValue(text));
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }
    }

    /// <summary>
    /// Forgets the bound entry of that key and any orphaned value of it, so the key leaves the file
    /// on the next save (at once when SaveOnConfigSet). True if something was removed.
    /// </summary>
    public bool Remove(ConfigDefinition key)
    {
        lock (_lock)
        {
            bool removed = _entries.RemoveAll(e => e.Definition.Equals(key)) > 0;
            removed |= _orphans.RemoveAll(o => o.Key.Equals(key)) > 0;
            if (SaveOnConfigSet) Save();
            return removed;
        }
    }

    /// <summary>
    /// Reads the file again: a bound key takes the file's value (its events fire if it changes), an
    /// unbound one is kept as orphaned. Keys missing from the file keep their values.
    /// </summary>
    public void Reload()
    {
        lock (_lock)
        {
            _orphans.Clear();
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                ConfigDefinition def;
                try { def = new ConfigDefinition(section, key); }
                catch (ArgumentException) { continue; }

                var entry = Find(def);
                if (entry != null) Quietly(() => entry.SetSerializedValue(value));
                else
                {
                    _orphans.RemoveAll(o => o.Key.Equals(def));
                    _orphans.Add(new(def, value));
                }
            }
        }
    }

    /// <summary>
    /// Writes the file: a header, then each section in name order (ordinal), its bound entries in
    /// bind order with their descriptions, then its orphaned keys. Creates the folder if missing.
    /// </summary>
    public void Save()
    {
        lock (_lock)
        {
            var lines = _entries.Select(e => (e.Definition, Entry: e, Value: e.GetSerializedValue()))
                .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, o.Value)));
            var w = new StringWriter { NewLine = "\n" };
            if (OwnerMetadata != null)
            {
                w.WriteLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}");
                w.WriteLine($"## Plugin GUID: {OwnerMetadata.GUID}");
            }
            else w.WriteLine("## Settings file");
            w.WriteLine();
            foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                w.WriteLine($"[{section.Key}]");
                foreach (var l in section)
                {
                    w.WriteLine();
                    l.Entry?.WriteDescription(w);
                    w.WriteLine($"{l.Definition.Key} = {l.Value}");
                }
                w.WriteLine();
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, w.ToString(), new UTF8Encoding(false));
        }
    }

    internal void OnSettingChanged(object sender, ConfigEntryBase changed)
    {
        SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changed));
        if (SaveOnConfigSet && _quiet == 0) Save();
    }

    // Runs a change of a value read from the file without writing the file meanwhile.
    private int _quiet;
    private void Quietly(Action change)
    {
        _quiet++;
        try { change(); }
        finally { _quiet--; }
    }

    private ConfigEntryBase Find(ConfigDefinition key) => _entries.Find(e => e.Definition.Equals(key));
}
