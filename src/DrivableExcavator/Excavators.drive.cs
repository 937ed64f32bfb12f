using System;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using TheForest.Utils;
using UnityEngine;

namespace DrivableExcavator;

// The manager's work on each drivable excavator while the game runs: the drive in each physics
// step; the work of the buttons and the mouse, what collides and damages, the cab screen, the
// sounds, the belts and the fear in each frame.
public partial class Excavators
{
    // The drive: the top speed by SpeedMode, the gain of speed held to Acceleration, and the turn of
    // a tracked machine added to the golf cart's steering.
    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        var driven = Driven();
        foreach (var d in _made)
        {
            var cart = d.Cart;
            if (cart == null) continue;
            if (d == driven) Push(d, dt);
            // Nobody pushes with the parts of an excavator not driven here.
            else if (d.Contact != null) d.Contact.Pushing = false;
            var body = cart._rigidbody;
            var t = cart.transform;
            // Realistic at factor 0.35 gives 0.35 of the golf cart's 14 m/s: 4.9 m/s.
            cart._maxSpeed = d.MaxSpeed * (Plugin.Speed.Value == SpeedMode.Realistic ? Plugin.RealisticSpeedFactor.Value : 1f);
            // Driven, the forward speed may grow by Acceleration × dt a step: at 2 m/s² and 50 steps
            // a second, 0.04 m/s. Braking and stopping are not held, nor a parked one's push by hand.
            float now = Vector3.Dot(body.velocity, t.forward);
            bool driver = cart._seatedPlayers[cart.GetDriverSlotIndex()] != null;
            d.Speed = driver ? Handling.HeldSpeed(d.Speed, now, Plugin.Acceleration.Value * dt) : now;
            body.velocity += t.forward * (d.Speed - now);
            // Full steer turns TurnSpeed degrees a second, on the spot too; the rate reaches it at
            // TurnAcceleration: 70 °/s² takes 0.5 s to reach 35 °/s. 0 turns at once.
            float wanted = cart._steerInput * Plugin.TurnSpeed.Value;
            d.TurnRate = Plugin.TurnAcceleration.Value > 0f ? Mathf.MoveTowards(d.TurnRate, wanted, Plugin.TurnAcceleration.Value * dt) : wanted;
            if (d.TurnRate != 0f) t.rotation = Quaternion.AngleAxis(d.TurnRate * dt, t.up) * t.rotation;
        }
    }

    // Mouse work holds the game's mouse look still while a button is held, before the look turns.
    private void Look()
    {
        var look = LocalPlayer.Transform.GetComponentInChildren<Sons.Input.MouseLook>(true);
        if (look == null) return;
        bool held = Input.GetMouseButton(0) || Input.GetMouseButton(1);
        look.enabled = !(held && Plugin.MouseWork.Value && Plugin.LockCamera.Value && Driven() != null);
    }

    // The excavator the local player drives, or null.
    private Drivable Driven()
    {
        var player = LocalPlayer.Transform;
        foreach (var d in _made)
            if (player != null && d.Cart != null && player.IsChildOf(d.Cart._playerLocatorEnds[d.Cart.GetDriverSlotIndex()])) return d;
        return null;
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;
        // The mouse's movement in this frame, in mouse units (about pixels).
        var mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        var driven = Driven();
        // An excavator the game unloaded goes silent and out of the list.
        foreach (var d in _made)
            if (d.Cart == null) d.Sounds.Stop();
        _made.RemoveAll(d => d.Cart == null);
        Sync(driven);
        foreach (var d in _made)
        {
            try { Frame(d, d == driven, mouse, dt); }
            catch (Exception e) { ModLog.Once("frame " + e.Message, $"Excavator frame failed on '{d.Cart.name}': {e.Message} (written once per different error)", BepInEx.Logging.LogLevel.Error); }
        }
    }

    private static void Frame(Drivable d, bool drivenHere, Vector2 mouse, float dt)
    {
        var cart = d.Cart;
        var body = cart._rigidbody;
        var seated = cart._seatedPlayers;
        bool driver = seated[cart.GetDriverSlotIndex()] != null;
        bool occupied = false;
        for (int i = 0; i < seated.Length; i++) occupied |= seated[i] != null;
        float speed = Vector3.Dot(body.velocity, cart.transform.forward);
        float distance = Vector3.Distance(LocalPlayer.Transform.position, cart.transform.position);

        var before = d.Pose;
        if (drivenHere) Work(d, speed, mouse, dt);
        else if (d.Target is Joints target) d.Pose = Follow(d.Pose, target, dt);
        bool moved = !before.Equals(d.Pose);
        Collide(d, drivenHere, driver, speed, moved);

        // The screen shows the speed averaged over SpeedSmoothing, so it reads steady.
        d.ShownSpeed = SpeedAverage.Step(d.ShownSpeed, speed, dt, Plugin.SpeedSmoothing.Value);
        if (d.Screen != null && d.Screen.Due(occupied, distance <= Plugin.ScreenDistance.Value)) d.Screen.Draw(Picture(d));

        // The sounds by the share of the top speed at this frame's speed, so that a machine at rest
        // is silent: 2.45 m/s of 4.9 is 0.5.
        d.Sounds.Update(cart.transform, occupied, Mathf.Clamp01(Mathf.Abs(speed) / Mathf.Max(cart._maxSpeed, 0.1f)), moved, dt);
        if (d.WasDriven && !driver) ModLog.Trace($"Excavator '{d.Model.name}' left by its driver, {d.Sounds.DriveReport()}");
        d.WasDriven = driver;
        // The golf cart's own motor, wheel and bump sounds only with CartSounds; its beeps stay.
        foreach (var emitter in new[] { cart._engineEmitter, cart._wheelEmitter, cart._bumpEmitter })
            if (emitter != null && emitter.enabled != Plugin.CartSounds.Value)
            {
                emitter.enabled = Plugin.CartSounds.Value;
                if (!emitter.enabled) emitter.Stop();
            }

        // The turn of a tracked machine is written into the rotation, not the body's spin, so it is
        // added here: 35 °/s on the spot runs the belts 0.61 m/s each way at 1 m out.
        var spin = body.angularVelocity + cart.transform.up * (d.TurnRate * Mathf.Deg2Rad);
        if (distance <= Plugin.TrackDistance.Value)
            foreach (var belt in d.Belts) belt.Run(body.velocity, spin, cart.transform, dt);
        Scare(d);
    }

    // The work buttons and the mouse move cab, boom, arm and bucket of the excavator driven here.
    private static void Work(Drivable d, float speed, Vector2 mouse, float dt)
    {
        var cart = d.Cart;
        var before = d.Pose;
        bool Held(VehicleButton b) => b == VehicleButton.HandBrake ? cart._handBrakeInput : cart._boostInput;
        bool turret = Held(Plugin.TurretBoomButton.Value), arm = Held(Plugin.ArmBucketButton.Value);
        // Below WorkMaxSpeed a held work button takes steer and throttle for the parts, and the
        // machine does not drive meanwhile; faster, the buttons brake and boost as on the cart.
        if ((turret || arm) && Mathf.Abs(speed) < Plugin.WorkMaxSpeed.Value)
        {
            d.Pose = WorkInput.Step(d.Pose, turret, arm, cart._steerInput, cart._throttleInput, dt, Plugin.Yaw, Plugin.Boom, Plugin.Arm, Plugin.Bucket);
            cart._throttleInput = cart._steerInput = 0f;
            cart._handBrakeInput = cart._boostInput = false;
        }
        if (Plugin.MouseWork.Value) Mouse(d, mouse, dt);
        if (!before.Equals(d.Pose)) Refuse(d, before);
    }

    // Mouse work: the held button and the mouse's movement, in the MouseMode chosen.
    private static void Mouse(Drivable d, Vector2 mouse, float dt)
    {
        var stick = d.Stick;
        // In both modes nothing moves before MouseLockDistance, then only along the locked axis.
        stick.Update(Input.GetMouseButton(0), Input.GetMouseButton(1), mouse.x, mouse.y, Plugin.MouseLockDistance.Value, Plugin.MouseFullSpeedDistance.Value);
        // HoldSpeed: 125 mouse units up after the press, of a full 250, moves at half speed
        // until the button is let go.
        if (Plugin.Mouse.Value == MouseMode.HoldSpeed)
            d.Pose = WorkInput.Stick(d.Pose, stick.Button, stick.Axis, stick.Deflection, dt, Plugin.Yaw, Plugin.Boom, Plugin.Arm, Plugin.Bucket);
        else
        {
            // FollowMouse: this frame's movement along the locked axis, 20 units sideways at 0.05
            // degrees a unit, turns the cab 1 degree.
            bool sideways = stick.Axis == MouseAxis.Sideways;
            d.Pose = WorkInput.Mouse(d.Pose, stick.Button == 1, stick.Button == 2, sideways ? stick.FrameAlong : 0f, sideways ? 0f : stick.FrameAlong,
                Plugin.MouseSpeed.Value, dt, Plugin.Yaw, Plugin.Boom, Plugin.Arm, Plugin.Bucket);
        }
    }

    // What collides and damages: the collision set of CollisionPlan, and the damage zones on the face
    // the machine moves toward.
    private static void Collide(Drivable d, bool drivenHere, bool driver, float speed, bool moved)
    {
        var contact = d.Contact;
        if (contact != null)
        {
            contact.Speed = Mathf.Abs(speed);
            // The parts count as moving StopDelay after they stop.
            if (moved) contact.PartsMovingUntil = Time.time + Plugin.SoundStopDelay.Value;
        }
        var set = CollisionPlan.For(drivenHere, contact != null && contact.Moving, moved || d.Posed);
        d.Posed = false;
        // The convex shape while driven here, else the game's boxes; with Model.Collides off only the boxes.
        if (Plugin.ModelCollides.Value)
        {
            foreach (var s in d.Shapes) s.Collider.enabled = set.Shape;
            foreach (var box in d.Boxes) box.enabled = !set.Shape || d.Shapes.Count == 0;
        }
        if (contact != null)
            foreach (var trigger in contact.Triggers) trigger.SetActive(set.Contacts);
        foreach (var near in d.Near) near.gameObject.SetActive(set.Shape);
        if (set.PoseWrites) d.Rig.Apply(d.Pose);
        if (ModLog.Changed(d.Cart.GetInstanceID(), "collision", (set.Shape ? 1 : 0) | (set.Contacts ? 2 : 0) | (set.PoseWrites ? 4 : 0)))
        {
            var tracks = d.Rig.Tracks;
            int moving = d.Shapes.FindAll(s => tracks == null || !s.Transform.IsChildOf(tracks)).Count;
            int movingBoxes = d.Boxes.FindAll(b => tracks == null || !b.transform.IsChildOf(tracks)).Count;
            var (scans, states, poses) = CollisionPlan.Cost(set, d.Shapes.Count, moving, d.Boxes.Count, movingBoxes, d.Near.Count, contact?.Triggers.Count ?? 0);
            ModLog.Trace($"Excavator collision set on '{d.Model.name}': shape {set.Shape}, contacts {set.Contacts}, pose writes {set.PoseWrites}; cost {scans} filter passes, {states} trigger states, {poses} pose writes");
        }
        // Moving forward at 1 m/s or more with a driver: only the front zones are on.
        int face = Handling.DamageFace(driver, speed, Plugin.DestroyMinSpeed.Value);
        foreach (var zone in d.Zones)
        {
            zone.Go.SetActive(face != 0);
            foreach (var box in zone.Front) box.enabled = face > 0;
            foreach (var box in zone.Back) box.enabled = face < 0;
        }
    }

    // The cab screen's state: the pose, the side view of boom, arm and bucket, the ground under the
    // bucket and the averaged speed.
    private static ScreenState Picture(Drivable d)
    {
        var cart = d.Cart.transform;
        var rig = d.Rig;
        var facing = (rig.Turret ?? d.Model).forward;
        // A point in the side view: metres forward from the machine's centre as the cab faces, and
        // up from the ground under the tracks.
        (float X, float Y) Side(Vector3 world) => (Vector3.Dot(world - cart.position, facing), cart.InverseTransformPoint(world).y - d.Seating.Ground);
        var s = d.Shown;
        s.Speed = d.ShownSpeed;
        s.Pose = d.Pose;
        s.BoomPivot = Side(rig.Boom.position);
        s.ArmPivot = Side(rig.Arm.position);
        s.BucketPivot = Side(rig.Bucket.position);
        // The bucket's lowest point is its tip.
        var box = Fittings.LocalBox(cart, rig.Bucket);
        var tip = cart.TransformPoint(new Vector3(box.center.x, box.min.y, box.center.z));
        s.BucketTip = Side(tip);
        var terrain = Terrain.activeTerrain;
        s.GroundUnderBucket = terrain != null ? Side(new Vector3(tip.x, terrain.SampleHeight(tip), tip.z)).Y : 0f;
        s.BucketHeight = s.BucketTip.Y - s.GroundUnderBucket;
        s.BucketPressing = s.BucketHeight <= 0f;
        return s;
    }

    // The fear: made as soon as the game's items exist, and switched on again RetrySeconds after the
    // game switched it off.
    private static void Scare(Drivable d)
    {
        if (!Plugin.ScareCreatures.Value) return;
        if (d.Fear == null)
        {
            d.Fear = Fittings.Fear(d.Model);
            return;
        }
        var stimulus = d.Fear.GetComponent<Sons.Ai.Vail.StimuliTypes.ScaryObject>();
        if (d.Fear.activeSelf && stimulus.enabled) { d.FearOff = -1f; return; }
        if (d.FearOff < 0f) d.FearOff = Time.time;
        if (Time.time - d.FearOff < Plugin.ScareRetrySeconds.Value) return;
        d.Fear.SetActive(true);
        stimulus.enabled = true;
        d.FearOff = -1f;
        ModLog.Trace($"Excavator fear on '{d.Model.name}' switched on again after {Plugin.ScareRetrySeconds.Value:0.#} s");
    }
}
