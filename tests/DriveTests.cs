using System.Linq;
using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// J6 to J13: what the drivable excavator does while it is driven.
public class DriveTests
{
    private static float Speed(Excavators.Drivable d) => Vector3.Dot(d.Cart._rigidbody.velocity, d.Cart.transform.forward);

    [Fact]
    public void TopSpeedBySpeedModeAndGainHeldToAcceleration()
    {
        var d = Host.Driving();
        World.Controls(1f, 0f, false, false);
        Host.Run(1f);
        // 2 m/s² for a second
        Assert.InRange(Speed(d), 1.8f, 2.2f);
        Host.Run(5f);
        float realistic = Speed(d);
        Plugin.Speed.Value = SpeedMode.Fun;
        Host.Run(10f);
        Assert.Equal(0.35f * Speed(d), realistic, 1);
        Assert.False(d.Cart._engineEmitter.Playing);
    }

    [Fact]
    public void SteeringWithNoThrottleTurnsOnTheSpot()
    {
        var d = Host.Driving();
        var at = d.Cart.transform.position;
        World.Controls(0f, 1f, false, false);
        Host.Run(2f);
        // 35 °/s reached in 0.5 s: 70 - 8.75 degrees
        Assert.Equal(61.25f, d.Cart.transform.eulerAngles.y, 0);
        Assert.True(Vector3.Distance(at, d.Cart.transform.position) < 0.01f);
    }

    [Fact]
    public void HeldWorkButtonMovesCabAndBoomAndTheMachineStands()
    {
        var d = Host.Driving();
        World.Controls(1f, 0.5f, true, false);
        Host.Run(1f);
        Assert.Equal(15f, d.Pose.Boom, 0);
        Assert.Equal(12.5f, d.Pose.Yaw, 0);
        Assert.Equal(0f, Speed(d), 2);
        Assert.True(Quaternion.Angle(Quaternion.Euler(-55f, 0f, 0f), d.Rig.Boom.localRotation) < 0.5f);
    }

    [Fact]
    public void HoldSpeedStickMovesTheArmAtHalfSpeedWhileDrivingWithTheCameraStill()
    {
        var d = Host.Driving();
        var look = TheForest.Utils.LocalPlayer.Transform.GetComponent<Sons.Input.MouseLook>();
        World.Controls(1f, 0f, false, false);
        // The right button, 125 up of the full 250: half the arm's 20 °/s.
        World.Mouse(false, true, 0f, 125f);
        Host.Run(1f);
        Assert.Equal(10f, d.Pose.Arm, 0);
        Assert.True(Speed(d) > 1f);
        Assert.Equal(0f, look.Pitch);
    }

    [Fact]
    public void TreeFelledMovingForwardNotStandingAndFrontZonesOnlyForward()
    {
        var d = Host.Driving();
        var near = new GameObject("Sapling");
        near.transform.position = d.Cart.transform.TransformPoint(new Vector3(1.1f, 0.5f, 2.2f));
        near.AddComponent<BoxCollider>().size = new Vector3(0.2f, 1f, 0.2f);
        var sapling = near.AddComponent<Sons.Gameplay.TreeCutting.TreeCutManager>();
        Host.Run(1f);
        Assert.False(sapling.Felled);
        Assert.All(d.Zones, z => Assert.False(z.Go.activeSelf));
        Assert.True(d.Shapes.All(s => s.Collider.enabled));

        World.Controls(1f, 0f, false, false);
        Host.Run(4f);
        Assert.True(sapling.Felled);
        Assert.True(Object.FindObjectsOfType<Sons.Gameplay.TreeCutting.TreeSwapper>().Length == 0);
        Assert.True(Object.FindObjectsOfType<Sons.Gameplay.BreakableObject>().Single().Broken);
        Assert.Contains(d.Contact.Ignored, c => c.name == "Log");
        Assert.All(d.Zones, z => Assert.True(z.Front.All(b => b.enabled) && z.Back.All(b => !b.enabled)));
    }

    [Fact]
    public void CabScreenShowsTheBucketRedWhenPressing()
    {
        var d = Host.Driving("[Parts]\nArmForce = 0\n");
        bool Red() => ScreenPixels(d).Any(p => p == (235, 40, 30));
        Host.Run(0.5f);
        Assert.False(Red());
        // The boom lowered puts the bucket into the ground, as deep as GroundDepth.
        World.Controls(-1f, 0f, true, false);
        Host.Run(2f);
        Assert.True(d.Shown.BucketPressing);
        Assert.True(Red());
    }

    private static (byte, byte, byte)[] ScreenPixels(Excavators.Drivable d)
    {
        var screen = d.Model.GetComponentsInChildren<MeshRenderer>().First(r => r.name == "DrivableExcavatorScreen");
        var raw = ((Texture2D)screen.sharedMaterial.GetTexture("_MainTex")).GetRawTextureData();
        return Enumerable.Range(0, raw.Length / 4).Select(i => (raw[4 * i], raw[4 * i + 1], raw[4 * i + 2])).ToArray();
    }

    [Fact]
    public void EngineLoopPlaysWhileOccupiedAndStopsWhenTheGameIsLeft()
    {
        Host.Driving();
        Host.Run(0.5f);
        bool Engine1() => FMOD_StudioSystem.Playing.Any(s => s.Path == Plugin.EngineSound.Value);
        Assert.True(Engine1());
        World.Quit();
        Host.Run(0.1f);
        Assert.False(Engine1());
    }

    [Fact]
    public void BeltFrameAdvancesWithGroundSpeed()
    {
        var d = Host.Driving();
        var belt = d.Model.GetComponentsInChildren<MeshFilter>().First(f => f.name == "ExcavatorABottomAMeshLOD0");
        Host.Run(0.5f);
        var standing = belt.sharedMesh;
        World.Controls(1f, 0f, false, false);
        Host.Run(0.3f);
        Assert.NotEqual(standing, belt.sharedMesh);
    }

    [Fact]
    public void SwitchedOffFearComesBackAfterRetrySeconds()
    {
        Host.Found();
        var d = Excavators.Made[0];
        var fear = d.Fear.GetComponent<Sons.Ai.Vail.StimuliTypes.ScaryObject>();
        fear.enabled = false;
        Host.Run(4.9f);
        Assert.False(fear.enabled);
        Host.Run(0.2f);
        Assert.True(fear.enabled);
    }
}
