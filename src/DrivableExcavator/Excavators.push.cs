using System.Collections.Generic;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using UnityEngine;

namespace DrivableExcavator;

// The arm push: boom, arm and bucket pressing into the ground or into something solid that does
// not move push the machine instead of going through; deeper moves are refused.
public partial class Excavators
{
    // The triggers that gather what boom, arm and bucket may touch: on each part, so they move with
    // it, its box grown by a metre on every side.
    private static List<ArmNear> Reach(ModelRig rig)
    {
        var near = new List<ArmNear>();
        if (!rig.Complete) return near;
        foreach (var part in new[] { rig.Boom, rig.Arm, rig.Bucket })
        {
            var mesh = part.GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) continue;
            var go = new GameObject("DrivableExcavatorArmNear");
            // Off until the excavator is driven here (see Collide).
            go.SetActive(false);
            go.transform.SetParent(part, false);
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = mesh.bounds.center;
            box.size = mesh.bounds.size + Vector3.one * 2f;
            near.Add(go.AddComponent<ArmNear>());
        }
        return near;
    }

    // The deepest press of the collision pieces of boom, arm and bucket: into the ground under each
    // corner, or into a near solid thing; its depth, its deepest point and the normal out of it.
    private static (float Depth, Vector3 Point, Vector3 Normal) Press(Drivable d)
    {
        var press = (Depth: 0f, Point: Vector3.zero, Normal: Vector3.up);
        var rig = d.Rig;
        var terrain = Terrain.activeTerrain;
        foreach (var s in d.Shapes)
        {
            if (!s.Transform.IsChildOf(rig.Boom) && !s.Transform.IsChildOf(rig.Arm) && !s.Transform.IsChildOf(rig.Bucket)) continue;
            var m = s.Transform.localToWorldMatrix;
            // A corner 0.1 m under the terrain presses 0.1 m into the ground, straight up out of it.
            foreach (var c in s.Piece.Corners)
            {
                var p = m.MultiplyPoint3x4(c);
                float depth = terrain != null ? terrain.SampleHeight(p) - p.y : 0f;
                if (depth > press.Depth) press = (depth, p, Vector3.up);
            }
            foreach (var near in d.Near)
                foreach (var other in near.Near.Values)
                {
                    // What the vehicle passes through, such as a tree on a client, holds nothing.
                    if (!Solid(other, d.Cart.transform) || d.Contact != null && d.Contact.Ignored.Contains(other)
                        || !Physics.ComputePenetration(s.Collider, s.Transform.position, s.Transform.rotation, other, other.transform.position, other.transform.rotation, out var normal, out float depth)
                        || depth <= press.Depth) continue;
                    // The deepest point is the piece's corner furthest against the normal.
                    var point = m.MultiplyPoint3x4(s.Piece.Corners[0]);
                    foreach (var c in s.Piece.Corners)
                    {
                        var p = m.MultiplyPoint3x4(c);
                        if (Vector3.Dot(p, normal) < Vector3.Dot(point, normal)) point = p;
                    }
                    press = (depth, point, normal);
                }
        }
        return press;
    }

    // What does not give way: solid, not the ground (measured apart), not this machine, not moved by
    // the physics, and not a loose or breakable thing (those are TrackContact's).
    private static bool Solid(Collider c, Transform cart) =>
        c != null && c.enabled && !c.isTrigger && !TrackContact.IsGround(c) && !c.transform.IsChildOf(cart)
        && (c.attachedRigidbody == null || c.attachedRigidbody.isKinematic) && !TrackContact.Loose(c)
        && TrackContact.Breakable(c) == null;

    // One physics step of the push on the excavator driven here: along the normal enough to undo
    // the press in PushSeconds, at most ArmForce; sideways as far as the grip holds.
    private static void Push(Drivable d, float dt)
    {
        var cart = d.Cart;
        var body = cart._rigidbody;
        var (depth, point, normal) = d.Pressed = Press(d);
        bool pushing = false;
        if (depth > 0f)
        {
            var velocity = body.GetPointVelocity(point);
            float vn = Vector3.Dot(velocity, normal);
            // ArmForce 20 m/s² on 20000 kg for a 0.02 s step is at most 8000 N s; leaning past
            // MaxLiftTilt the parts only hold the machine where it is.
            bool leaning = Vector3.Angle(cart.transform.up, Vector3.up) > Plugin.MaxLiftTilt.Value;
            float push = ArmPush.Normal(depth, Plugin.GroundDepth.Value, Plugin.PushSeconds.Value, vn, body.mass, leaning ? 0f : Plugin.ArmForce.Value * body.mass * dt);
            // The point's sliding along what it presses is stopped up to Grip times the push.
            var slide = velocity - normal * vn;
            float drag = body.mass * slide.magnitude;
            drag *= ArmPush.GripShare(drag, push, Plugin.Grip.Value);
            body.AddForceAtPosition(normal * push - slide.normalized * drag, point, ForceMode.Impulse);
            pushing = true;
        }
        if (d.Contact != null) d.Contact.Pushing = pushing;
        if (ModLog.Changed(cart.GetInstanceID(), "push", pushing ? 1 : 0))
            ModLog.Trace($"Excavator push on '{d.Model.name}': {(pushing ? $"started, {depth:0.00} m deep" : "none")}");
    }

    // A joint move that makes the press deeper than GroundDepth and deeper than before is taken back.
    private static void Refuse(Drivable d, Joints before)
    {
        d.Rig.Apply(d.Pose);
        if (!ArmPush.Refused(d.Pressed.Depth, Press(d).Depth, Plugin.GroundDepth.Value)) return;
        d.Pose = before;
        d.Rig.Apply(before);
    }
}
