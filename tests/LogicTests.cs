/*
 * Checks the plug-in's pure logic without any engine objects. Each case feeds hand-picked numbers
 * to one static method or to a MouseStick and compares the result with a value worked by hand.
 * Because each expected number can be traced from its inputs, a changed rule shows up as a changed
 * expected value. The last test draws a ScreenPicture and reads its raw pixel bytes back.
 */
using System;
using System.Linq;
using DrivableExcavator.Logic;
using Xunit;

namespace DrivableExcavator.Tests;

public class LogicTests
{
    /// <summary>
    /// Yaw may take any angle within ±180, and Part is held to ±10. Both move at 30 per unit of
    /// input and time.
    /// </summary>
    static readonly PartLimit Yaw = new(-180f, 180f, 30f);
    static readonly PartLimit Part = new(-10f, 10f, 30f);

    [Fact]
    public void WorkStep_TurretWinsOverArm_ClampsPartsAndWrapsYaw()
    {
        // Yaw moves 30 from 170 to 200, which is expected as -160 once wrapped. The boom's step of
        // 30 is held at its limit of 10.
        var j = WorkInput.Step(new Joints(170f, 0f, 0f, 0f), true, true, 1f, 1f, 1f, Yaw, Part, Part, Part);
        Assert.Equal(new Joints(-160f, 10f, 0f, 0f), j);
        // The -1 input gives -30, held at -10. The 0.1 input gives 3, inside the limit, so it
        // passes through unchanged.
        j = WorkInput.Step(new Joints(), false, true, 0.1f, -1f, 1f, Yaw, Part, Part, Part);
        Assert.Equal(new Joints(0f, 0f, -10f, 3f), j);
    }

    [Fact]
    public void WorkMouse_ChangeIsCappedAtSpeedTimesFrame()
    {
        // The expected yaw of 3 is the speed 30 times the frame 0.1, far below the mouse's 20. The
        // boom's -1 stays inside that same cap of 3.
        var j = WorkInput.Mouse(new Joints(), true, false, 20f, -2f, 0.5f, 0.1f, Yaw, Part, Part, Part);
        Assert.Equal(3f, j.Yaw, 4);
        Assert.Equal(-1f, j.Boom, 4);
    }

    [Fact]
    public void WorkStick_MovesOneJointPerButtonAndAxis_ShareClamped()
    {
        // A deflection of 2 is expected to count as 1, so yaw moves the full 30. With no axis
        // locked, nothing moves at all.
        Assert.Equal(30f, WorkInput.Stick(new Joints(), 1, MouseAxis.Sideways, 2f, 1f, Yaw, Part, Part, Part).Yaw);
        Assert.Equal(new Joints(0f, 0f, -3f, 0f), WorkInput.Stick(new Joints(), 2, MouseAxis.Forward, -0.1f, 1f, Yaw, Part, Part, Part));
        Assert.Equal(new Joints(), WorkInput.Stick(new Joints(), 1, MouseAxis.None, 1f, 1f, Yaw, Part, Part, Part));
    }

    [Fact]
    public void Wrap_BringsAnglesIntoPlusMinus180()
    {
        // 540 comes out as 180, while -180 stays -180, so either end of the range can come back.
        Assert.Equal(180f, WorkInput.Wrap(540f));
        Assert.Equal(170f, WorkInput.Wrap(-190f));
        Assert.Equal(-180f, WorkInput.Wrap(-180f));
    }

    [Fact]
    public void Toward_GoesTheShortWayRoundOnlyWhenWrapping()
    {
        // Going from 170 to -170 the short way is 20 degrees across 180. A step of 5 reaches 175,
        // and a step of 30 stops exactly at -170 rather than overshooting. Without wrapping, the
        // same step of 5 goes down to 165 instead.
        Assert.Equal(175f, WorkInput.Toward(170f, -170f, 5f, true));
        Assert.Equal(-170f, WorkInput.Toward(170f, -170f, 30f, true));
        Assert.Equal(165f, WorkInput.Toward(170f, -170f, 5f, false));
    }

    [Fact]
    public void MouseStick_LocksTheLongerAxisAtLockDistance()
    {
        var s = new MouseStick();
        // A move of (4, 3) has length 5, under the lock distance of 10, so no axis is chosen yet.
        s.Update(true, false, 4f, 3f, 10f, 100f);
        Assert.Equal(MouseAxis.None, s.Axis);
        // The total is now (12, 4), with length about 12.6, past 10. Sideways is the longer part,
        // so that axis locks and 12 is recorded as the movement along it.
        s.Update(true, false, 8f, 1f, 10f, 100f);
        Assert.Equal(MouseAxis.Sideways, s.Axis);
        Assert.Equal(12f, s.FrameAlong);
        // A purely forward move adds nothing along the locked sideways axis, so FrameAlong is 0.
        // The deflection stays at 12 / 100 = 0.12.
        s.Update(true, false, 0f, 50f, 10f, 100f);
        Assert.Equal((MouseAxis.Sideways, 0f), (s.Axis, s.FrameAlong));
        Assert.Equal(0.12f, s.Deflection, 4);
    }

    [Fact]
    public void MouseStick_DeflectionIsClampedAndEasesBack_ButtonChangeResets()
    {
        var s = new MouseStick();
        // -150 over the range of 100 is held at -1 and locks the forward axis.
        s.Update(true, false, 0f, -150f, 10f, 100f);
        Assert.Equal((MouseAxis.Forward, -1f), (s.Axis, s.Deflection));
        // The deflection is kept clamped, so +20 counts from -100 rather than -150: -80 / 100 =
        // -0.8.
        s.Update(true, false, 0f, 20f, 10f, 100f);
        Assert.Equal(-0.8f, s.Deflection, 4);
        // Switching to the other button starts over, with button 2, no axis and no deflection.
        s.Update(false, true, 0f, 0f, 10f, 100f);
        Assert.Equal((2, MouseAxis.None, 0f), (s.Button, s.Axis, s.Deflection));
    }

    [Fact]
    public void ArmPushNormal_ClosingPlusCappedPenetrationPush()
    {
        // Lowering the last argument from 10 to 0.1 lowers the expected push from 1.4 to 1.1. A
        // zero first argument gives no push at all.
        Assert.Equal(1.4f, ArmPush.Normal(0.03f, 0.02f, 0.1f, -0.5f, 2f, 10f), 4);
        Assert.Equal(1.1f, ArmPush.Normal(0.03f, 0.02f, 0.1f, -0.5f, 2f, 0.1f), 4);
        Assert.Equal(0f, ArmPush.Normal(0f, 0.02f, 0.1f, -0.5f, 2f, 10f));
    }

    [Fact]
    public void ArmPushGripShare_IsTheCappedPartOfTheWantedForce()
    {
        // The capped force is 8 × 0.5 = 4, which is 0.4 of the wanted 10. A wanted force of 3 is
        // under the cap, so the whole of it, 1, is given.
        Assert.Equal(0.4f, ArmPush.GripShare(10f, 8f, 0.5f), 4);
        Assert.Equal(1f, ArmPush.GripShare(3f, 8f, 0.5f));
    }

    [Fact]
    public void ArmPushRefused_OnlyWhenDeeperThanDepthAndThanBefore()
    {
        // 0.03 is deeper than both the depth of 0.02 and the earlier 0.01, so it is refused. 0.03
        // after 0.04 is not deeper than before, and 0.01 is under the depth.
        Assert.True(ArmPush.Refused(0.01f, 0.03f, 0.02f));
        Assert.False(ArmPush.Refused(0.04f, 0.03f, 0.02f));
        Assert.False(ArmPush.Refused(0f, 0.01f, 0.02f));
    }

    [Fact]
    public void HeldSpeed_LimitsOnlyTheGain_KeepsTheSign()
    {
        // Going from 2 to -5 is a gain in size from 2 to 5, limited by 1 to 3, and it keeps the
        // minus sign. A drop from 5 to 1 is not limited. A limit of 0 leaves 10 unlimited.
        Assert.Equal(-3f, Handling.HeldSpeed(2f, -5f, 1f));
        Assert.Equal(1f, Handling.HeldSpeed(5f, 1f, 1f));
        Assert.Equal(10f, Handling.HeldSpeed(2f, 10f, 0f));
    }

    [Fact]
    public void DamageFace_IsTheSpeedsSignWhenDrivenFastEnough()
    {
        // Not driven gives 0, and -0.5 is under the threshold of 1. At speed 0 with threshold 0,
        // the face is expected to be +1.
        Assert.Equal(0, Handling.DamageFace(false, 5f, 1f));
        Assert.Equal(0, Handling.DamageFace(true, -0.5f, 1f));
        Assert.Equal(-1, Handling.DamageFace(true, -2f, 1f));
        Assert.Equal(1, Handling.DamageFace(true, 0f, 0f));
    }

    [Fact]
    public void SpeedAverage_MovesExponentially_RawWithoutTimeConstant()
    {
        // A step of 0.5 over a time constant of 0.5 gives 10 × (1 − e⁻¹) ≈ 6.321. A zero time
        // constant jumps straight to 10, and a zero step keeps 4.
        Assert.Equal(6.321f, SpeedAverage.Step(0f, 10f, 0.5f, 0.5f), 3);
        Assert.Equal(10f, SpeedAverage.Step(0f, 10f, 0.5f, 0f));
        Assert.Equal(4f, SpeedAverage.Step(4f, 10f, 0f, 0.5f));
    }

    [Fact]
    public void CollisionPlanFor_DrivenHereTurnsContactsOn()
    {
        Assert.Equal(new CollisionSet(true, true, false), CollisionPlan.For(true, false, false));
        Assert.Equal(new CollisionSet(false, true, true), CollisionPlan.For(false, true, true));
    }

    [Fact]
    public void CollisionPlanCost_CountsPiecesWithShapeAndBoxesWithout()
    {
        // Turning the first flag off drops the counts from (10, 11, 8) to (4, 6, 2). With every
        // flag off, only the 4 is left.
        Assert.Equal((10, 11, 8), CollisionPlan.Cost(new CollisionSet(true, true, true), 10, 3, 4, 2, 5, 6));
        Assert.Equal((4, 6, 2), CollisionPlan.Cost(new CollisionSet(false, true, true), 10, 3, 4, 2, 5, 6));
        Assert.Equal((4, 0, 0), CollisionPlan.Cost(new CollisionSet(false, false, false), 10, 3, 4, 2, 5, 6));
    }

    [Fact]
    public void SoundFollows_AnyNonBlankPart_CaseIgnored()
    {
        // "rpm" is found in "EngineRPM" regardless of case. A blank list, or one of only spaces
        // and commas, never matches.
        Assert.True(SoundLevel.Follows("EngineRPM", "speed, rpm"));
        Assert.False(SoundLevel.Follows("Gear", "speed,rpm"));
        Assert.False(SoundLevel.Follows("Gear", ""));
        Assert.False(SoundLevel.Follows("Gear", " , "));
    }

    [Fact]
    public void SoundDb_IsTwentyLog10_FloorMinus80()
    {
        // 20 × log10(0.5) ≈ -6.02. 0.00001 would give -100, and 0 would be minus infinity, so both
        // are held at the floor of -80.
        Assert.Equal(0f, SoundLevel.Db(1f));
        Assert.Equal(-6.02f, SoundLevel.Db(0.5f), 2);
        Assert.Equal(-80f, SoundLevel.Db(0.00001f));
        Assert.Equal(-80f, SoundLevel.Db(0f));
    }

    [Fact]
    public void ScreenDraw_GroundLiesInTheLowRowsOfPixels()
    {
        // The picture is 96 pixels wide and 160 rows high, and the expected ground rows are all
        // below 80, the lower half of the row numbers.
        var p = new ScreenPicture(96, 160);
        p.Draw(new ScreenState(), 5f);
        // The left column holds only the ground line.
        var lit = Enumerable.Range(0, 160).Where(row => !IsBack(p, 0, row)).ToList();
        Assert.NotEmpty(lit);
        Assert.All(lit, row => Assert.True(row < 80));
    }

    /// <summary>
    /// Each pixel takes 4 bytes, red, green, blue and alpha, row after row. The width 96 is written
    /// out here and must match the picture made above.
    /// </summary>
    static bool IsBack(ScreenPicture p, int x, int row) =>
        p.Pixels.AsSpan((row * 96 + x) * 4, 4).SequenceEqual(new[] { ScreenPicture.Back.R, ScreenPicture.Back.G, ScreenPicture.Back.B, (byte)255 });
}
