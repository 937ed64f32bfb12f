using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;
using Sons.StandIn;
using UnityEngine;
using Xunit;

// The tests share the engine's one world and the mod's settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrivableExcavator.Tests;

/// <summary>Starts the game as the example does: a new config folder, the plug-in loaded as BepInEx loads it, a game entered.</summary>
internal static class Host
{
    internal static readonly List<string> Log = new();

    static Host()
    {
        BepInEx.Logging.Logger.Console = false;
        BepInEx.Logging.Logger.LogWritten += (_, _, message) => Log.Add(message);
    }

    /// <summary>The config file's text (if given) is in place before the plug-in loads.</summary>
    internal static Plugin Start(string config = null, string folder = null, bool enter = true)
    {
        World.Quit();
        Engine.Reset();
        FMOD_StudioSystem.Reset();
        Sons.Multiplayer.Lobby.Carried.Clear();
        new Harmony("galteno.sotf.drivableexcavator").UnpatchAll("galteno.sotf.drivableexcavator");
        folder ??= Path.Combine(Path.GetTempPath(), "DrivableExcavator-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        if (config != null) File.WriteAllText(Path.Combine(folder, "galteno.sotf.drivableexcavator.cfg"), config);
        Paths.SetConfigPath(folder);
        Log.Clear();
        var plugin = new Plugin();
        plugin.Load();
        if (enter) World.Enter(Path.Combine(folder, "save"));
        return plugin;
    }

    /// <summary>Entered, past the search, and the player in the driver's seat of the first excavator.</summary>
    internal static Excavators.Drivable Driving(string config = null)
    {
        Found(config);
        var d = Excavators.Made[0];
        var door = d.Cart._playerInteractions[0].transform.position;
        World.WalkTo(door.x, door.z);
        Assert.Equal(0, World.Sit());
        return d;
    }

    /// <summary>Entered, and past the first search for the excavators.</summary>
    internal static Plugin Found(string config = null)
    {
        var plugin = Start(config);
        Run(Plugin.ScanSeconds.Value + 0.1f);
        return plugin;
    }

    /// <summary>Runs the game for the given seconds; none of the scripts may have thrown meanwhile.</summary>
    internal static void Run(float seconds)
    {
        Engine.Run(seconds);
        Assert.Empty(Engine.Errors);
    }
}
