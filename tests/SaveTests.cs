/*
 * Drives an excavator through Host and World, saves the game, quits and enters again, then checks
 * that the restored excavator has the same place, pose and key. The second test puts text that
 * cannot be parsed into the save file and expects a log line, with the excavators standing in the
 * world used instead.
 */
using System.IO;
using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// Where each excavator was driven and its pose are saved with the game and restored.
public class SaveTests
{
    [Fact]
    public void SavedLeftAndEnteredAgainStandsWhereItWasLeftWithItsPose()
    {
        var d = Host.Driving();
        // Two different control settings, held for 2 s and then 1 s, so both the place and the
        // pose differ from the start.
        World.Controls(1f, 0.5f, false, false);
        Host.Run(2f);
        World.Controls(0f, 1f, true, false);
        Host.Run(1f);
        var (at, pose) = (d.Cart.transform.position, d.Pose);
        Sons.Save.SaveGame.Save();
        var save = Sons.Save.SaveGame.Folder;

        World.Quit();
        Host.Run(1f);
        World.Enter(save);
        // Waits one scan period plus 0.1 s so the scan has surely run after entering.
        Host.Run(Plugin.ScanSeconds.Value + 0.1f);
        Assert.Equal(2, Excavators.Made.Count);
        var back = Excavators.Made[0];
        // A capsule's box always stands along the local y axis in this stub, which has no
        // direction setting, unlike Unity's CapsuleCollider, whose axis can be set to x, y or z.
        Assert.True(Vector3.Distance(at, back.Cart.transform.position) < 0.05f);
        Assert.Equal(pose, back.Pose);
        Assert.Equal(d.Key, back.Key);
    }

    [Fact]
    public void UnreadableSaveIsLoggedAndTheStandingExcavatorsAreUsed()
    {
        Host.Start();
        Directory.CreateDirectory(Sons.Save.SaveGame.Folder);
        // Written before the scan runs, so loading finds a save file it cannot read.
        File.WriteAllText(Path.Combine(Sons.Save.SaveGame.Folder, Excavators.SaveFile), "{ not a save");
        Host.Run(Plugin.ScanSeconds.Value + 0.1f);
        Assert.Contains(Host.Log, l => l.Contains("could not be read"));
        Assert.True(Vector3.Distance(World.Excavators[0].At, Excavators.Made[0].Cart.transform.position) < 0.05f);
    }
}
