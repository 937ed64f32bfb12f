using System.Linq;
using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// The world's excavators found, made drivable, their seats and physics changed by the settings.
public class ExcavatorsTests
{
    [Fact]
    public void FoundAfterScanSecondsThenEachLoadedOneIsMadeDrivable()
    {
        Host.Start("[Performance]\nScanSeconds = 2\n\n[Debug]\nFullLogging = true\n");
        // Far from both: the group is found, nothing is loaded near the player yet.
        World.WalkTo(300f, 300f);
        Host.Run(1.9f);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Excavator search"));
        Host.Run(0.2f);
        Assert.Contains(Host.Log, l => l.StartsWith("Excavator search: 2 excavators found, 0 loaded"));
        Assert.Empty(Excavators.Made);

        // The game loads the first one as the player comes near, and tells the mod.
        World.WalkTo(10f, -55f);
        Host.Run(0.1f);
        var made = Assert.Single(Excavators.Made);
        Assert.True(Vector3.Distance(new Vector3(10f, 0f, 20f), made.Cart.transform.position) < 0.05f);
    }

    [Fact]
    public void GroupSearchedAgainUntilFoundAndEnabledOffLeavesScenery()
    {
        Host.Start("[General]\nEnabled = false\n\n[Debug]\nFullLogging = true\n", enter: false);
        // A game without the group yet: searched every ScanSeconds.
        TheForest.Utils.LocalPlayer.Transform = new GameObject("LocalPlayer").transform;
        Host.Run(10.1f);
        Assert.Equal(2, Host.Log.Count(l => l.Contains("group 'ExcavatorGroup' not found")));

        World.Quit();
        World.Enter(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "save"));
        Host.Run(5.1f);
        Assert.Contains(Host.Log, l => l.StartsWith("Excavator search: 2 excavators found, 2 loaded"));
        Assert.Empty(Excavators.Made);
        Assert.Equal(2, GameObject.Find(World.GroupName).transform.childCount);
    }

    [Fact]
    public void MadeDrivableOnAHiddenCartWithShapeSeatsZonesIconFearAndWeight()
    {
        Host.Found("[Model]\nOffsetY = 0.5\n");
        Assert.Equal(2, Excavators.Made.Count);
        var d = Excavators.Made[0];
        var cart = d.Cart;

        Assert.Equal(cart.transform, d.Model.parent);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), d.Model.localPosition);
        Assert.All(Enumerable.Range(0, cart.transform.childCount).Select(cart.transform.GetChild).Where(t => t != d.Model).SelectMany(t => t.GetComponentsInChildren<Renderer>(true)), r => Assert.False(r.enabled));
        // The driver sits in the cab, 0.5 m over its floor (the golf cart's seat height); the first
        // passenger beside the boom, on the body's front edge.
        var cab = d.Seating.Cab;
        Assert.Equal(d.Seating.Cab, cart._playerLocatorEnds[0].parent);
        AssertNear(cab.TransformPoint(new Vector3(0f, 0.5f, 0f)), cart._playerLocatorEnds[0].position);
        AssertNear(d.Model.TransformPoint(new Vector3(0.7f, 1.95f - 0.72f, 1.2f)), cart._playerLocatorEnds[1].position);
        // Damage zones on the track faces, handed over off; the map icon and the fear set.
        Assert.Equal(8, d.Zones.Count);
        Assert.All(d.Zones, z => Assert.False(z.Go.activeSelf));
        Assert.NotEmpty(d.Contact.Triggers);
        Assert.Equal(41696, cart.GetComponentInChildren<Sons.Gameplay.GPS.GPSLocator>(true).Shown._id);
        Assert.True(d.Fear.activeInHierarchy);
        Assert.True(d.Rig.Complete);
        Assert.Equal(20000f, cart._rigidbody.mass);

        // The player walks to the cab door and uses the sit prompt: he drives.
        var door = cart._playerInteractions[0].transform.position;
        World.WalkTo(door.x, door.z);
        Assert.Equal(0, World.Sit());
        Host.Run(1f);
        AssertNear(cart._playerLocatorEnds[0].position, TheForest.Utils.LocalPlayer.Transform.position);
        // Driven here, the model's own convex pieces collide instead of the game's boxes.
        Assert.Equal(7, d.Shapes.Count);
        Assert.All(d.Shapes, s => Assert.True(s.Collider.enabled));
        Assert.All(d.Model.GetComponentsInChildren<BoxCollider>(true).Where(b => !b.isTrigger), b => Assert.False(b.enabled));
    }

    [Fact]
    public void PassengerSettingReplacesTheSeatAtOnce()
    {
        var plugin = Host.Found();
        var d = Excavators.Made[0];
        plugin.Config["Seat", "Passenger1"].SetSerializedValue("Rear");
        // Rear: the body's back edge, 0.2 m in, facing backwards.
        AssertNear(d.Model.TransformPoint(new Vector3(0f, 1.95f - 0.72f, -1.9f + 0.2f)), d.Cart._playerLocatorEnds[1].position);
    }

    [Fact]
    public void HandPushSettingRetunesEveryExcavator()
    {
        var plugin = Host.Found();
        plugin.Config["Physics", "HandPush"].SetSerializedValue("2");
        foreach (var d in Excavators.Made)
        {
            d.Cart.PushByHand(Vector3.forward);
            // The golf cart's 3000 N s push, doubled, on 20000 kg.
            Assert.Equal(0.3f, d.Cart._rigidbody.velocity.z, 3);
        }
    }

    private static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
}
