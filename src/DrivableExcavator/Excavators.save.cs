using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using HarmonyLib;
using UnityEngine;

namespace DrivableExcavator;

// Saving and restoring: where each drivable excavator was driven and its pose go into one file in
// the save game's folder when the game saves, and are read back when a game is entered.
public partial class Excavators
{
    internal const string SaveFile = "DrivableExcavator.json";
    private static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true };

    // The saved excavators of this game, read at its first search; null until then.
    private List<Entry> _saved;

    // The key of a standing excavator: its model's name and where it stands in the world, e.g.
    // "ExcavatorA 10.0 20.0"; the same on every machine and in every game.
    private static string Key(Transform model) => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.0} {2:0.0}", model.name, model.position.x, model.position.z);

    // The network id of a key, the same on every machine: FNV-1a over its characters.
    private static ulong NetId(string key)
    {
        ulong hash = 14695981039346656037;
        foreach (char c in key) hash = (hash ^ c) * 1099511628211;
        return hash;
    }

    // The save file of this game: a missing one is a new game (nothing saved); one that cannot be
    // read is written to the log once, and the world's excavators are used as they stand.
    private static List<Entry> Read()
    {
        var folder = Sons.Save.SaveGame.Folder;
        var file = folder != null ? Path.Combine(folder, SaveFile) : null;
        if (file == null || !File.Exists(file)) return new List<Entry>();
        try { return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(file), Json) ?? new List<Entry>(); }
        catch (Exception e)
        {
            ModLog.Once("save " + file, $"Excavator save '{file}' could not be read ({e.Message}): the world's excavators are used as they stand", BepInEx.Logging.LogLevel.Warning);
            return new List<Entry>();
        }
    }

    // The saved excavators are made drivable where they were left, with their pose, from the
    // world's standing excavator of the same key, which is then no longer in the group.
    private void Restore()
    {
        if (!Plugin.Enabled.Value) return;
        var standing = new Dictionary<string, Transform>();
        for (int i = 0; i < _group.childCount; i++) standing[Key(_group.GetChild(i))] = _group.GetChild(i);
        foreach (var entry in _saved)
        {
            if (!standing.TryGetValue(entry.Key, out var model))
            {
                Plugin.Logger.LogWarning($"Excavator save: '{entry.Key}' is not in the world, left out");
                continue;
            }
            model.gameObject.SetActive(true);
            var d = MakeDrivable(model);
            if (d == null) continue;
            d.Cart.transform.position = new Vector3(entry.X, entry.Y, entry.Z);
            d.Cart.transform.rotation = new Quaternion(entry.RotX, entry.RotY, entry.RotZ, entry.RotW);
            d.Pose = entry.Joints;
        }
        ModLog.Trace($"Excavator save read: {_saved.Count} excavators restored");
    }

    // Called when the game saves: one Entry for each drivable excavator.
    internal static void Save()
    {
        var self = _instance;
        var folder = Sons.Save.SaveGame.Folder;
        if (self == null || folder == null) return;
        // The saved excavators that this game has not made drivable yet are kept as they were read,
        // so a save before the search, or with Enabled off, loses none.
        var entries = (self._saved ?? Read()).FindAll(e => !self._made.Exists(d => d.Key == e.Key));
        foreach (var d in self._made)
        {
            if (d.Cart == null) continue;
            var t = d.Cart.transform;
            var (p, r) = (t.position, t.rotation);
            entries.Add(new Entry { Key = d.Key, Model = d.Model.name, NetId = d.NetId, X = p.x, Y = p.y, Z = p.z, RotX = r.x, RotY = r.y, RotZ = r.z, RotW = r.w, Joints = d.Pose });
        }
        try
        {
            File.WriteAllText(Path.Combine(folder, SaveFile), JsonSerializer.Serialize(entries, Json));
            ModLog.Trace($"Excavator save written: {entries.Count} excavators in {folder}");
        }
        catch (Exception e)
        {
            Plugin.Logger.LogError($"Excavator save not written in '{folder}': {e.Message}");
        }
    }

    // The game tells the mod each time it saves.
    [HarmonyPatch(typeof(Sons.Save.SaveGame), nameof(Sons.Save.SaveGame.Save))]
    private static class SavePatch
    {
        private static void Postfix() => Save();
    }
}
