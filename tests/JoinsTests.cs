using System.IO;
using System.Linq;
using Sons.Multiplayer;
using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// How the manager joins the mod's parts: what each part is handed while the game runs.
public class JoinsTests
{
    [Fact]
    public void EngineAndTracksLoopsStopOnceTheLeftMachineStands()
    {
        Host.Driving();
        World.Controls(1f, 0f, false, false);
        Host.Run(2f);
        World.Controls(0f, 0f, true, false);
        Host.Run(2f);
        World.GetOut();
        World.Controls(0f, 0f, false, false);
        Host.Run(60f);
        Assert.DoesNotContain(FMOD_StudioSystem.Playing, s => s.Path == Plugin.EngineSound.Value || s.Path == Plugin.TrackSound.Value);
    }

    [Fact]
    public void FollowMouseMovesNothingBeforeTheLockThenOneAxisOnly()
    {
        var d = Host.Driving("[Controls]\nMouseMode = FollowMouse\n");
        World.Mouse(true, false, 3f, 2f);
        Host.Run(0.2f);
        Assert.Equal(default(Logic.Joints), d.Pose);
        // 23 sideways and 17 up lock sideways: the cab turns, the boom stays.
        World.Mouse(true, false, 20f, 15f);
        Host.Run(0.2f);
        World.Mouse(true, false, 10f, 30f);
        Host.Run(0.2f);
        Assert.Equal(1f, d.Pose.Yaw, 3);
        Assert.Equal(0f, d.Pose.Boom);
    }

    [Fact]
    public void TurningOnTheSpotRunsTheBeltsOppositeWays()
    {
        var d = Host.Driving();
        var belts = d.Model.GetComponentsInChildren<MeshFilter>().Where(f => f.name.StartsWith("ExcavatorABottom")).ToArray();
        World.Controls(0f, 1f, false, false);
        Host.Run(0.7f);
        // Turning right, the right belt runs back and the left one forward; the left belt is the
        // right one mirrored, so both show the same frame, moved off the first.
        var frames = belts.Select(b => b.sharedMesh.name[^1..]).ToArray();
        Assert.Equal(2, frames.Length);
        Assert.Equal(frames[0], frames[1]);
        Assert.NotEqual("0", frames[0]);
    }

    [Fact]
    public void ALeftExcavatorPressingTheGroundNoLongerCountsAsMoving()
    {
        var d = Host.Driving();
        World.Controls(-1f, 0f, true, false);
        Host.Run(1.5f);
        // The machine rocks on the pressing boom: out at a step where it pushes.
        for (int i = 0; i < 100 && !d.Contact.Pushing; i++) Host.Run(0.02f);
        Assert.True(d.Contact.Pushing);
        World.GetOut();
        World.Controls(0f, 0f, false, false);
        Host.Run(1f);
        Assert.False(d.Contact.Moving);
        Assert.All(d.Contact.Triggers, t => Assert.False(t.activeSelf));
    }

    [Fact]
    public void ASaveBeforeTheSearchKeepsTheSavedExcavators()
    {
        var d = Host.Driving();
        World.Controls(1f, 0f, false, false);
        Host.Run(2f);
        var at = d.Cart.transform.position;
        Sons.Save.SaveGame.Save();
        var save = Sons.Save.SaveGame.Folder;
        World.Quit();
        Host.Run(0.1f);
        World.Enter(save);
        Host.Run(1f);
        Sons.Save.SaveGame.Save();
        World.Quit();
        Host.Run(0.1f);
        World.Enter(save);
        Host.Run(Plugin.ScanSeconds.Value + 0.1f);
        Assert.True(Vector3.Distance(at, Excavators.Made[0].Cart.transform.position) < 0.05f);
    }

    [Fact]
    public void APushByHandMovesAParkedExcavatorAtHandPushSpeed()
    {
        Host.Found("[Physics]\nHandPush = 2\n");
        var d = Excavators.Made[0];
        World.WalkTo(10f, 16.5f);
        Assert.True(World.Push());
        Host.Run(0.02f);
        // 0.30 m/s forward, less one step of the cart's rolling brake.
        Assert.InRange(d.Cart._rigidbody.velocity.z, 0.25f, 0.3f);
    }

    [Fact]
    public void ALobbyMessageWithAnglesThatAreNotNumbersIsSkipped()
    {
        Host.Found();
        Lobby.Join();
        var d = Excavators.Made[1];
        Lobby.SendFrom(2, $"DrivableExcavator {d.NetId} a b c d");
        Lobby.SendFrom(2, $"DrivableExcavator {d.NetId} 0 5 0 0");
        Host.Run(1f);
        Assert.Equal(5f, d.Pose.Boom, 3);
    }

    [Fact]
    public void OnAClientTheTreeIsLeftStandingAndDrivenThroughFlat()
    {
        var d = Host.Driving();
        Lobby.Join(host: false);
        World.Controls(1f, 0f, false, false);
        Host.Run(4f);
        // The tree at z 32 is the server's to fell; here the machine passes it, level.
        Assert.False(Assert.Single(Object.FindObjectsOfType<Sons.Gameplay.TreeCutting.TreeSwapper>()).Felled);
        Assert.True(d.Cart.transform.position.z > 33f);
        Assert.InRange(Vector3.Angle(d.Cart.transform.up, Vector3.up), 0f, 2f);
    }
}
