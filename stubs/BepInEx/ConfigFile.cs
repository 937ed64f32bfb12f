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

    // Bound entries and orphaned values, each in the order they were bound or read.
    private readonly List<ConfigEntryBase> _entries = new();
    private readonly List<KeyValuePair<ConfigDefinition, string>> _orphans = new();

    /// <summary>Reads the file if it exists; with saveOnInit the file is then written at once.</summary>
    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        OwnerMetadata = ownerMetadata;
        if (File.Exists(ConfigFilePath))
        {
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
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                _orphans.RemoveAll(o => o.Key.Equals(def));
                _orphans.Add(new(def, line.Substring(eq + 1).Trim()));
            }
        }
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    public BepInPlugin OwnerMetadata { get; }

    /// <summary>True (the default) = every Bind, Remove and changed value writes the file.</summary>
    public bool SaveOnConfigSet { get; set; } = true;

    /// <summary>The bound entry; KeyNotFoundException if none is bound.</summary>
    public ConfigEntryBase this[string section, string key]
    {
        get
        {
            var def = new ConfigDefinition(section, key);
            return Find(def) ?? throw new KeyNotFoundException(def.ToString());
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// The setting; bound twice, the same entry. A new entry takes the value the file held for its
    /// key, else the default. Saves the file when SaveOnConfigSet.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var def = new ConfigDefinition(section, key);
        if (Find(def) is ConfigEntryBase known) return (ConfigEntry<T>)known;

        var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
        _entries.Add(entry);
        int orphan = _orphans.FindIndex(o => o.Key.Equals(def));
        if (orphan >= 0)
        {
            string text = _orphans[orphan].Value;
            _orphans.RemoveAt(orphan);
            entry.SetSerializedValue(text);
        }
        if (SaveOnConfigSet) Save();
        return entry;
    }

    /// <summary>Forgets the bound entry and any orphaned value of that key. True if something was removed.</summary>
    public bool Remove(ConfigDefinition key)
    {
        bool removed = _entries.RemoveAll(e => e.Definition.Equals(key)) > 0;
        removed |= _orphans.RemoveAll(o => o.Key.Equals(key)) > 0;
        if (SaveOnConfigSet) Save();
        return removed;
    }

    /// <summary>
    /// Writes the file: a header, then each section in name order (ordinal), its bound entries in
    /// bind order with their descriptions, then its orphaned keys. Creates the folder if missing.
    /// </summary>
    public void Save()
    {
        var lines = _entries.Select(e => (e.Definition, Entry: e, Value: e.GetSerializedValue()))
            .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, o.Value)));
        var w = new StringWriter { NewLine = "\n" };
        w.WriteLine($"## Settings file was created by plugin {OwnerMetadata.Name} v{OwnerMetadata.Version}");
        w.WriteLine($"## Plugin GUID: {OwnerMetadata.GUID}");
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
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, w.ToString(), new UTF8Encoding(false));
    }

    private ConfigEntryBase Find(ConfigDefinition key) => _entries.Find(e => e.Definition.Equals(key));
}
