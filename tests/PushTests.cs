using Sons.StandIn;
using UnityEngine;
using Xunit;

namespace DrivableExcavator.Tests;

// Boom, arm and bucket pressing into the ground push the machine; deeper moves are refused.
public class PushTests
{
    private static float Pitch(Excavators.Drivable d) => Vector3.Angle(d.Cart.transform.up, Vector3.up);

    [Fact]
    public void BoomLoweredIntoTheGroundLiftsTheFrontUpToTheTiltLimit()
    {
        var d = Host.Driving("[Parts]\nMaxLiftTilt = 5\n");
        // The boom lowered: the work button with the throttle back.
        World.Controls(-1f, 0f, true, false);
        Host.Run(1f);
        Assert.True(d.Contact.Pushing || Pitch(d) > 2f);
        Host.Run(2f);
        Assert.InRange(Pitch(d), 4f, 6.5f);
        // Past the tilt the parts only hold the machine: the boom goes no deeper.
        Assert.True(d.Pose.Boom > Plugin.BoomMin.Value);
    }

    [Fact]
    public void WithNoArmForceTheBoomStopsAtTheGroundDepth()
    {
        var d = Host.Driving("[Parts]\nArmForce = 0\n");
        World.Controls(-1f, 0f, true, false);
        Host.Run(3f);
        Assert.InRange(Pitch(d), -0.5f, 0.5f);
        Assert.InRange(d.Pose.Boom, -15f, -5f);
        Assert.InRange(d.Pressed.Depth, 0.01f, Plugin.GroundDepth.Value + 0.01f);
    }

    [Fact]
    public void BucketPressedIntoTheGroundHoldsTheMachineBackUpToGripTimesThePush()
    {
        // How far it drives in a second with the bucket pressed into the ground.
        float Driven(string grip)
        {
            var d = Host.Driving($"[Parts]\nGrip = {grip}\n");
            World.Controls(-1f, 0f, true, false);
            Host.Run(1f);
            float from = d.Cart.transform.position.z;
            World.Controls(1f, 0f, false, false);
            Host.Run(1f);
            return d.Cart.transform.position.z - from;
        }
        // Grip 0 slides: at least the metre 2 m/s² gives in a second; Grip 2 holds it to about half.
        Assert.True(Driven("0") > 1f);
        Assert.True(Driven("2") < 0.7f);
    }
}
