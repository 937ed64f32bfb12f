/*
 * Starts the plug-in through Host from hand-written config text and checks what loading leaves
 * behind: the setting values, the rewritten config file, the log lines, the Harmony postfix, and
 * the holder object with its Excavators component. The second test starts twice in one fresh
 * folder to show that the default upgrade happens only the first time there.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// The plug-in loads.
public class LoadTests
{
    [Fact]
    public void LoadBindsMovesRefusesUpgradesPatchesAndMakesTheHolder()
    {
        // The test expects the GroundLift value under Parts to end up in ArmForce, and the
        // GroundLift key to be gone from the file. ScanSeconds -2 is refused and logged, and 5 is
        // kept and written. SideSeatInset 0.5 reads back as 0.2.
        Host.Start("[Parts]\nGroundLift = 7\n\n[Performance]\nScanSeconds = -2\n\n[Seat]\nSideSeatInset = 0.5\n", enter: false);

        Assert.Equal(7f, Plugin.ArmForce.Value);
        Assert.Equal(5f, Plugin.ScanSeconds.Value);
        Assert.Equal(0.2f, Plugin.SideSeatInset.Value);
        var file = File.ReadAllText(Plugin.ArmForce.ConfigFile.ConfigFilePath);
        Assert.DoesNotContain("GroundLift", file);
        Assert.Contains("ScanSeconds = 5", file);
        Assert.Contains("## True = the excavators standing in the world can be driven", file);
        Assert.Contains(Host.Log, l => l.Contains("ScanSeconds -2 refused"));
        Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(Sons.Environment.ProximityStreamer), "Loaded")).Postfixes);
        Assert.NotNull(GameObject.Find("DrivableExcavator").GetComponent<Excavators>());
        // The load message must be the very last log line, so it has to follow everything above.
        Assert.Equal("DrivableExcavator 0.1.31 loaded", Host.Log.Last());
    }

    [Fact]
    public void OldDefaultsAreUpgradedOncePerConfigFolder()
    {
        // A new folder for each run, so no flag files from other tests can be there.
        var folder = Path.Combine(Path.GetTempPath(), "DrivableExcavator-tests", System.Guid.NewGuid().ToString("N"));
        // In a folder without flag files, MassFactor 10 is expected to become 20, and OffsetY 1.6,
        // read as SeatY, to become 0.
        Host.Start("[Physics]\nMassFactor = 10\n\n[Seat]\nOffsetY = 1.6\n", folder, enter: false);
        Assert.Equal(20f, Plugin.MassFactor.Value);
        Assert.Equal(0f, Plugin.SeatY.Value);

        // The player sets the old values again by hand: the flag files keep them.
        Host.Start("[Physics]\nMassFactor = 10\n\n[Seat]\nOffsetY = 1.6\n", folder, enter: false);
        Assert.Equal(10f, Plugin.MassFactor.Value);
        Assert.Equal(1.6f, Plugin.SeatY.Value);
    }
}
