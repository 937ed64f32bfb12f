using System.Linq;
using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// What the drivable excavator does while it is driven.
public class DriveTests
{
    /// <summary>
    /// Velocity projected on the cart's forward axis: sideways drift does not count, and reversing
    /// gives a negative speed.
    /// </summary>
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
        // Compared to one decimal: the Realistic top speed is 0.35 of the Fun top speed reached
        // after ten more seconds.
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
        // Under 1 cm moved over the 2 s, so the turn happened in place.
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
        // Full throttle with the work button held leaves the machine standing, to two decimals.
        Assert.Equal(0f, Speed(d), 2);
        Assert.True(Quaternion.Angle(Quaternion.Euler(-55f, 0f, 0f), d.Rig.Boom.localRotation) < 0.5f);
    }

    [Fact]
    public void AboveWorkMaxSpeedTheWorkButtonBrakesAndTheBoomWaits()
    {
        var d = Host.Driving();
        World.Controls(1f, 0f, false, false);
        Host.Run(1f);
        // At 2 m/s, over 0.5: the button brakes as the hand brake does (8 m/s², from the next step).
        World.Controls(1f, 0f, true, false);
        Host.Run(0.1f);
        Assert.Equal(0f, d.Pose.Boom);
        // About 2 m/s less 8 m/s² over the last 0.08 s of the 0.1 s is about 1.36 m/s, inside this
        // range.
        Assert.InRange(Speed(d), 1.3f, 1.45f);
        // Under 0.5 it moves the boom.
        Host.Run(1f);
        Assert.True(d.Pose.Boom > 5f);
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
        // Half of 20 °/s for 1 s gives 10 degrees.
        Assert.Equal(10f, d.Pose.Arm, 0);
        Assert.True(Speed(d) > 1f);
        // The mouse movement with the right button held leaves the camera pitch unchanged.
        Assert.Equal(0f, look.Pitch);
    }

    [Fact]
    public void TreeFelledMovingForwardNotStandingAndFrontZonesOnlyForward()
    {
        var d = Host.Driving();
        var near = new GameObject("Sapling");
        // The sapling stands 1.1 m to the right of the cart and 2.2 m ahead of it, in the cart's
        // own space.
        near.transform.position = d.Cart.transform.TransformPoint(new Vector3(1.1f, 0.5f, 2.2f));
        near.AddComponent<BoxCollider>().size = new Vector3(0.2f, 1f, 0.2f);
        var sapling = near.AddComponent<Sons.Gameplay.TreeCutting.TreeCutManager>();
        // Standing still for a second: the sapling stays up, every zone stays inactive and every
        // shape's collider stays enabled.
        Host.Run(1f);
        Assert.False(sapling.Felled);
        Assert.All(d.Zones, z => Assert.False(z.Go.activeSelf));
        Assert.True(d.Shapes.All(s => s.Collider.enabled));

        World.Controls(1f, 0f, false, false);
        Host.Run(4f);
        Assert.True(sapling.Felled);
        // It falls away from the machine, ahead: its 8 m trunk lies 4 m on.
        Assert.True(GameObject.Find("Sapling trunk").transform.position.z > near.transform.position.z + 3f);
        Assert.True(Object.FindObjectsOfType<Sons.Gameplay.TreeCutting.TreeSwapper>().Length == 0);
        Assert.True(Object.FindObjectsOfType<Sons.Gameplay.BreakableObject>().Single().Broken);
        Assert.Contains(d.Contact.Ignored, c => c.name == "Log");
        // Driving forward, every zone has all its Front colliders enabled and all its Back ones
        // disabled.
        Assert.All(d.Zones, z => Assert.True(z.Front.All(b => b.enabled) && z.Back.All(b => !b.enabled)));
    }

    [Fact]
    public void CabScreenShowsTheBucketRedWhenPressing()
    {
        var d = Host.Driving("[Parts]\nArmForce = 0\n");
        // Compares red, green and blue only, as ScreenPixels drops alpha.
        bool Red() => ScreenPixels(d).Any(p => p == (235, 40, 30));
        // Drawn at once, the bucket above the ground: not red.
        Host.Run(0.5f);
        Assert.False(Red());
        // The boom lowered puts the bucket into the ground, as deep as GroundDepth.
        World.Controls(-1f, 0f, true, false);
        Host.Run(2f);
        Assert.True(d.Shown.BucketPressing);
        Assert.True(Red());
    }

    [Fact]
    public void CabScreenStaysDarkFartherFromThePlayerThanScreenDistance()
    {
        // The driver sits about 2.6 m from the machine's centre.
        var d = Host.Driving("[Screen]\nDistance = 1\n");
        Host.Run(0.5f);
        // Every pixel holds the dark fill colour.
        Assert.True(ScreenPixels(d).All(p => p == (10, 12, 16)));
    }

    private static (byte, byte, byte)[] ScreenPixels(Excavators.Drivable d)
    {
        var screen = d.Model.GetComponentsInChildren<MeshRenderer>().First(r => r.name == "DrivableExcavatorScreen");
        // GetRawTextureData throws once the texture was applied with makeNoLongerReadable, so the
        // screen texture must stay readable.
        var raw = ((Texture2D)screen.sharedMaterial.GetTexture("_MainTex")).GetRawTextureData();
        // RGBA32 stores 4 bytes a pixel, rows from the bottom; this keeps the first three of each.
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
    public void BeltFrameFollowsTheDistanceDrivenOnlyWithinTrackDistance()
    {
        var d = Host.Driving();
        var belt = d.Model.GetComponentsInChildren<MeshFilter>().First(f => f.name == "ExcavatorABottomAMeshLOD0");
        float start = d.Cart.transform.position.z;
        World.Controls(1f, 0f, false, false);
        for (int i = 0; i < 50; i++)
        {
            Host.Run(0.02f);
            // The belt runs as far as the machine drives forward (north), 8 frames a 0.1858 m link:
            // 0.05 m is 0.27 of a link, frame 2 (or a frame either side).
            float links = (d.Cart.transform.position.z - start) / 0.1858f;
            // Example: 0.05 m / 0.1858 = 0.269 links, 0.269 × 8 = 2.15, frame 2; the % 8 keeps a
            // float rounding to 8 at 0.
            int wanted = (int)((links - Mathf.Floor(links)) * 8f) % 8;
            // The frame number is the text after "_belt" in the mesh name.
            int frame = int.Parse(belt.sharedMesh.name.Split("_belt")[1]);
            // Wrapping by 8 lets frame 0 count as one frame from a wanted frame 7.
            Assert.Contains((frame - wanted + 8) % 8, new[] { 7, 0, 1 });
        }
        // Farther from the player than TrackDistance, it stands.
        Plugin.TrackDistance.Value = 1f;
        var shown = belt.sharedMesh;
        Host.Run(0.5f);
        // The same mesh object, so no frame change in the half second.
        Assert.Equal(shown, belt.sharedMesh);
    }

    [Fact]
    public void SoundHeardUnderQuietSoundDbIsWarnedOfWhenTheDriverLeaves()
    {
        Host.Driving("[Debug]\nFullLogging = true\n");
        bool Warned() => Host.Log.Exists(l => l.Contains("(engine) played almost silent"));
        Host.Run(1.5f);
        World.GetOut();
        Host.Run(0.1f);
        // Heard from the cab at 0 dB; at Volume 0.005 only at -46 dB, under -40.
        Assert.Contains(Host.Log, l => l.Contains("engine audibility peak 0 dB"));
        Assert.False(Warned());
        // 20·log10(0.005) is about -46 dB, below the -40 threshold.
        Plugin.SoundVolume.Value = 0.005f;
        World.Sit();
        Host.Run(1.5f);
        World.GetOut();
        Host.Run(0.1f);
        Assert.True(Warned());
    }

    [Fact]
    public void SwitchedOffFearComesBackAfterRetrySeconds()
    {
        // Host.Found gives a placed machine nobody drives; the test takes the first one made.
        Host.Found();
        var d = Excavators.Made[0];
        var fear = d.Fear.GetComponent<Sons.Ai.Vail.StimuliTypes.ScaryObject>();
        fear.enabled = false;
        Host.Run(4.9f);
        Assert.False(fear.enabled);
        // Still off at 4.9 s and on again by 5.1 s, so the retry falls between.
        Host.Run(0.2f);
        Assert.True(fear.enabled);
    }
}
