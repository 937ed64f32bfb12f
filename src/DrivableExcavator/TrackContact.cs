using System;
using System.Collections.Generic;
using BelneTro.SotfCommon;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Attributes;
using static DrivableExcavator.Fittings;
using UnityEngine;

// Trigger volumes on the excavator's collision boxes. While the machine moves, what it runs into is
// answered once per collider: the ground and the machine itself are ignored, loose light objects
// and falling tree bits are let through, trees are felled, structures are damaged and breakable
// objects are broken (on the server), and the machine may then roll on through what it hit.

namespace DrivableExcavator
{
    public class TrackContact : MonoBehaviour
    {
        // The Terrain and Player layers, read at the first check.
        private static int _terrainLayer = -2, _playerLayer = -2;
        /// <summary>
        /// Set right after AddComponent, while the object is still inactive. While it is null,
        /// Touch answers nothing.
        /// </summary>
        private Vehicle _v;
        // The Character and CharacterTrigger layers, read together with the Player layer.
        private static int _characterLayer, _characterTriggerLayer;

        /// <summary>
        /// Il2CppInterop creates injected MonoBehaviours through this pointer constructor.
        /// </summary>
        public TrackContact(IntPtr ptr) : base(ptr) { }

        internal sealed class Vehicle
        {
            internal Transform Cart;
            internal Collider[] Own;
            internal Collider[] Wheels;
            // Colliders the vehicle no longer collides with; the count is how many were let through
            // as loose objects.
            internal readonly List<Collider> Ignored = new List<Collider>();
            internal int Loose;
            /// <summary>
            /// Compared with DestroyMinSpeed in Moving.
            /// </summary>
            internal float Speed;
            // Colliders already answered, by instance id.
            internal readonly HashSet<int> Done = new HashSet<int>();
            // The trigger objects made for this vehicle.
            internal readonly List<GameObject> Triggers = new List<GameObject>();
            // The machine's parts count as moving until this time.
            internal float PartsMovingUntil;
            /// <summary>
            /// Any of Speed, Pushing or PartsMovingUntil is enough to count as moving.
            /// </summary>
            internal bool Pushing;
            // Once per vehicle each: the log lines for a felled tree, a hit building, a broken object
            // and a pass through.
            internal bool TreeLogged, BuildingLogged, BreakLogged, PassLogged;
            internal bool Moving { get { return Speed >= Plugin.DestroyMinSpeed.Value || Pushing || Time.time < PartsMovingUntil; } }
        }

        // Every solid box of the model gets a trigger; a collision shape with a corner outside all of
        // those boxes gets one of its own. The vehicle's own colliders are answered from the start.
        internal static Vehicle Add(Transform cart, Transform model, float cartGround, List<Shape> shapes)
        {
            var v = new Vehicle { Cart = cart };
            var own = new List<Collider>();
            foreach (Collider c in cart.GetComponentsInChildren<Collider>(true))
            {
                // Wheels are kept out of Own. Loose objects are ignored by both lists, but things
                // passed through after a hit are ignored only by Own.
                if (!c.isTrigger && c.TryCast<WheelCollider>() == null) own.Add(c);
            }
            v.Own = own.ToArray();
            var wheels = new List<Collider>();
            foreach (WheelCollider w in cart.GetComponentsInChildren<WheelCollider>(true))
                wheels.Add(w);
            v.Wheels = wheels.ToArray();
            // Touch also skips anything under the cart. Marking these ids here saves that check
            // for the vehicle's own solids.
            foreach (Collider c in v.Own) v.Done.Add(c.GetInstanceID());
            // The volumes made so far, in their parent's local coordinates.
            var zones = new List<(Matrix4x4 Inv, Vector3 Center, Vector3 Half)>();
            // A trigger on the given parent, grown by the contact depth on every side and cut off at
            // the bottom where it would reach below the ground; none when nothing would be left.
            bool Trigger(Transform parent, Vector3 center, Vector3 size)
            {
                Vector3 s = parent.lossyScale;
                // ContactDepth is in world units, but a BoxCollider's size is in its parent's
                // local units, so it is divided by the lossy scale. The 0.01 floor keeps a zero
                // scale from dividing by zero. Example: depth 0.1 at scale 2 is 0.05 local per
                // side.
                Vector3 depth = new Vector3(Plugin.ContactDepth.Value / Mathf.Max(Mathf.Abs(s.x), 0.01f),
                    Plugin.ContactDepth.Value / Mathf.Max(Mathf.Abs(s.y), 0.01f),
                    Plugin.ContactDepth.Value / Mathf.Max(Mathf.Abs(s.z), 0.01f));
                Vector3 volCenter = center, volSize = size + 2f * depth;
                // Recorded before the ground cut, and even when no trigger is made, so the corner
                // test below sees the full grown box.
                zones.Add((parent.worldToLocalMatrix, volCenter, volSize * 0.5f));
                // How far the grown box's lowest corner, in the cart's local height, lies under
                // ground plus ContactAboveGround. Example: ground 0, above 0.2, bottom 0.05, depth
                // 0.1 gives 0.25.
                float over = cartGround + Plugin.ContactAboveGround.Value - (Bottom(cart, parent, center, size) - Plugin.ContactDepth.Value);
                // The cut is made only when the parent's up is within about 26 degrees of the
                // cart's up, either way round. Only then is a cut along local y a cut in height;
                // otherwise the box stays whole.
                if (over > 0f && Mathf.Abs(Vector3.Dot(parent.up, cart.up)) > 0.9f)
                {
                    float cut = over / Mathf.Max(Mathf.Abs(s.y), 0.01f);
                    // The whole box would lie under the line, so no trigger is made.
                    if (cut >= volSize.y) return false;
                    volSize -= new Vector3(0f, cut, 0f);
                    // Half the cut moves the center, so the bottom rises and the top stays. The
                    // sign covers a parent flipped against the cart. Example: size y 1 and cut
                    // 0.25 give 0.75, with the center shifted 0.125.
                    volCenter += new Vector3(0f, cut * 0.5f * Mathf.Sign(Vector3.Dot(parent.up, cart.up)), 0f);
                }
                var go = new GameObject("DrivableExcavatorContact");
                // Off while the components are attached, so the trigger only starts once its vehicle
                // is set.
                go.SetActive(false);
                // Under the box's or the shape's own transform, with the same local numbers.
                go.transform.SetParent(parent, false);
                // Layer 0 is Unity's Default layer.
                go.layer = 0;
                var trig = go.AddComponent<BoxCollider>();
                trig.isTrigger = true;
                trig.center = volCenter;
                trig.size = volSize;
                go.AddComponent<TrackContact>()._v = v;
                go.SetActive(true);
                v.Triggers.Add(go);
                return true;
            }
            int boxes = 0;
            foreach (BoxCollider box in model.GetComponentsInChildren<BoxCollider>(true))
            {
                // Only solid boxes get volumes; the model's own triggers are skipped.
                if (box.isTrigger) continue;
                if (Trigger(box.transform, box.center, box.size)) boxes++;
            }
            // A collision shape with a corner outside every box volume above gets its own trigger.
            int before = zones.Count, extra = 0;
            // Only the first 'before' zones, the model's boxes, are tested. A trigger made for one
            // shape never hides another shape's corner.
            foreach (Shape s in shapes)
            {
                Matrix4x4 m = s.Transform.localToWorldMatrix;
                foreach (Vector3 c in s.Piece.Corners)
                {
                    // The corner is taken to world space by the affine part of the matrix.
                    float x = m.m00 * c.x + m.m01 * c.y + m.m02 * c.z + m.m03;
                    float y = m.m10 * c.x + m.m11 * c.y + m.m12 * c.z + m.m13;
                    float z = m.m20 * c.x + m.m21 * c.y + m.m22 * c.z + m.m23;
                    bool inside = false;
                    for (int k = 0; k < before && !inside; k++) inside = Inside(zones[k].Inv, zones[k].Center, zones[k].Half, x, y, z);
                    if (inside) continue;
                    // At most one trigger per shape. The first outside corner settles it even when
                    // the ground cut leaves nothing, which is why both paths break.
                    if (!Trigger(s.Transform, s.Piece.Center, s.Piece.Half * 2f)) break;
                    extra++;
                    break;
                }
            }
            ModLog.Trace($"Excavator contact: {boxes} triggers on the model's boxes and {extra} on collision pieces reaching out of them, {v.Own.Length} solid colliders of the vehicle");
            return v;
        }

        // A world point inside a box given by its parent's world-to-local matrix, its center and its
        // half extents.
        private static bool Inside(in Matrix4x4 m, Vector3 c, Vector3 h, float x, float y, float z)
        {
            float a = m.m00 * x + m.m01 * y + m.m02 * z + m.m03 - c.x;
            if (a > h.x || a < -h.x) return false;
            a = m.m10 * x + m.m11 * y + m.m12 * z + m.m13 - c.y;
            if (a > h.y || a < -h.y) return false;
            a = m.m20 * x + m.m21 * y + m.m22 * z + m.m23 - c.z;
            return a <= h.z && a >= -h.z;
        }

        /// <summary>
        /// The lowest of the box's eight corners, as a height in the cart's local space. The box is
        /// given in t's local coordinates.
        /// </summary>
        private static float Bottom(Transform cart, Transform t, Vector3 center, Vector3 size)
        {
            float low = float.MaxValue;
            for (int k = 0; k < 8; k++)
            {
                // Bits 0, 1 and 2 of k pick the -/+ side on x, y and z.
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                low = Mathf.Min(low, cart.InverseTransformPoint(t.TransformPoint(corner)).y);
            }
            return low;
        }

        /// <summary>
        /// Enter and Stay both lead to Touch. Something entered while the machine stood still is
        /// then answered once it starts moving, and Done keeps each collider to one answer.
        /// </summary>
        private void OnTriggerEnter(Collider other) { Touch(other); }
        private void OnTriggerStay(Collider other) { Touch(other); }

        // The ground: a TerrainCollider, or a collider without a rigidbody on the Terrain layer.
        internal static bool IsGround(Collider c)
        {
            // -2 means "not read yet". NameToLayer gives -1 for an unknown layer, which no object
            // has.
            if (_terrainLayer == -2) _terrainLayer = LayerMask.NameToLayer("Terrain");
            return c.TryCast<TerrainCollider>() != null
                || (c.gameObject.layer == _terrainLayer && c.attachedRigidbody == null);
        }

        private void Touch(Collider other)
        {
            try
            {
                // These return without marking the collider done, so a later Stay tries again.
                if (_v == null || other == null || other.isTrigger || !_v.Moving) return;
                int id = other.GetInstanceID();
                if (_v.Done.Contains(id)) return;
                if (IsGround(other) || other.transform.IsChildOf(_v.Cart))
                {
                    _v.Done.Add(id);
                    return;
                }
                var body = other.attachedRigidbody;
                // Handled before trees and structures. Loose excludes those, and the collisions
                // are ignored whatever Unstoppable is set to.
                if (TreeBits(other) || Loose(other))
                {
                    LetThrough(_v, other);
                    _v.Done.Add(id);
                    return;
                }
                // Felling, damage and breaking happen only on the server or offline. Every peer
                // still plays the sound and applies PassThrough.
                bool server = BoltNetwork.isServerOrNotRunning;
                // Trees: felled on the server, falling away from the machine.
                if (Plugin.HitTrees.Value)
                {
                    var tree = other.GetComponentInParent<Sons.Gameplay.TreeCutting.TreeSwapper>();
                    var saplingCut = tree == null
                        ? other.GetComponentInParent<Sons.Gameplay.TreeCutting.TreeCutManager>() : null;
                    if (tree != null || saplingCut != null)
                    {
                        if (server)
                        {
                            // The fall direction is flat against the cart's up. Under 0.1 long
                            // (square 0.01), the cart's forward is used instead of normalizing a
                            // near-zero vector.
                            Vector3 away = Vector3.ProjectOnPlane(other.bounds.center
                                - transform.position, _v.Cart.up);
                            away = away.sqrMagnitude > 0.01f
                                ? away.normalized : _v.Cart.forward;
                            if (tree != null) tree.InstantCutForceFall(away);
                            else saplingCut.InstantCutForceFall(away);
                            if (!_v.TreeLogged)
                            {
                                _v.TreeLogged = true;
                                Plugin.Logger.LogInfo($"Excavator: a tree was knocked down by '{name}' on {transform.parent.name} ({other.name}); written once per vehicle");
                            }
                        }
                        Sounds.OneShot(Plugin.CrashSound.Value, other.ClosestPointOnBounds(transform.position));
                        PassThrough(other, id);
                        return;
                    }
                }
                // Structures: damaged on the server around the closest point of the hit collider.
                if (Plugin.HitBuildings.Value)
                {
                    var wall = other.GetComponentInParent<Sons.Crafting.Structures.ScrewStructureDestruction>();
                    if (wall != null)
                    {
                        if (server)
                        {
                            // The hit lands at the point of the hit collider's bounds closest to
                            // this trigger, with the configured damage and radius.
                            wall.ProcessImpact(Plugin.BuildingDamage.Value, ImpactType.Normal,
                                other.ClosestPointOnBounds(transform.position),
                                Plugin.BuildingHitRadius.Value);
                            if (!_v.BuildingLogged)
                            {
                                _v.BuildingLogged = true;
                                Plugin.Logger.LogInfo($"Excavator: a building was hit by {transform.parent.name} ({wall.name}, damage {Plugin.BuildingDamage.Value}); written once per vehicle");
                            }
                        }
                        Sounds.OneShot(Plugin.CrashSound.Value, other.ClosestPointOnBounds(transform.position));
                        PassThrough(other, id);
                        return;
                    }
                }
                // Breakable objects: broken on the server.
                if (Plugin.HitBreakables.Value)
                {
                    var breakable = Breakable(other);
                    if (breakable != null)
                    {
                        if (server)
                        {
                            breakable.BreakImmediate();
                            if (!_v.BreakLogged)
                            {
                                _v.BreakLogged = true;
                                Plugin.Logger.LogInfo($"Excavator: '{breakable.name}' broken by {transform.parent.name} ({other.name}); written once per vehicle");
                            }
                        }
                        PassThrough(other, id);
                        return;
                    }
                }
                // Anything else is answered once and stays solid.
                _v.Done.Add(id);
                // A non-kinematic rigidbody over LooseMaxMass returns silently; only static or
                // kinematic ones are traced.
                if (body != null && !body.isKinematic) return;
                ModLog.Trace($"Excavator: '{other.name}' blocks as usual on {transform.parent.name} (not broken: rock, cliff, ground mesh, or its [Destruction] setting is off)");
            }
            catch (Exception e) { ModLog.Once("contact " + e.Message, $"Excavator contact failed on {other?.name}: {e.Message} (written once per different error)", LogLevel.Error); }
        }

        // Falling tree trunks and pieces that destroy themselves.
        internal static bool TreeBits(Collider c)
        {
            // DestroyAfter is looked for on the collider's own object only; the trunk proxy is
            // looked for on its parents too.
            return c.GetComponentInParent<Sons.Gameplay.TreeCutting.FallingTreeTrunkNetworkProxy>() != null
                || c.GetComponent<Sons.Utilities.DestroyAfter>() != null;
        }

        // A collider on the Player, Character or CharacterTrigger layer.
        internal static bool IsCharacter(Collider c)
        {
            if (_playerLayer == -2)
            {
                _playerLayer = LayerMask.NameToLayer("Player");
                _characterLayer = LayerMask.NameToLayer("Character");
                _characterTriggerLayer = LayerMask.NameToLayer("CharacterTrigger");
            }
            int l = c.gameObject.layer;
            return l == _playerLayer || l == _characterLayer || l == _characterTriggerLayer;
        }

        // A light rigidbody that is no character, golf cart, tree or structure.
        internal static bool Loose(Collider c)
        {
            // The mass limit is inclusive and only mass is checked, so light kinematic bodies
            // count too. Characters never count, whatever their mass.
            var b = c.attachedRigidbody;
            return b != null
                && b.mass <= Plugin.LooseMaxMass.Value
                && !IsCharacter(c)
                && c.GetComponentInParent<Sons.Gameplay.GolfCartController>() == null
                && c.GetComponentInParent<Sons.Gameplay.TreeCutting.TreeSwapper>() == null
                && c.GetComponentInParent<Sons.Gameplay.TreeCutting.TreeCutManager>() == null
                && c.GetComponentInParent<Sons.Crafting.Structures.ScrewStructureDestruction>() == null;
        }

        // Turns off collisions between every collider of the vehicle, wheels included, and the given one.
        internal static void LetThrough(Vehicle v, Collider other)
        {
            // Null entries are skipped; destroyed Unity colliders compare equal to null.
            foreach (Collider mine in v.Own)
                if (mine != null) Physics.IgnoreCollision(mine, other);
            foreach (Collider w in v.Wheels)
                if (w != null) Physics.IgnoreCollision(w, other);
            v.Ignored.Add(other);
            v.Loose++;
        }

        // After a hit: with Unstoppable on, the vehicle's colliders stop colliding with the thing it
        // hit, so the machine rolls on through it; otherwise it stays in the way.
        private void PassThrough(Collider other, int id)
        {
            // Even when nothing is ignored, the collider is marked done, so this vehicle hits it
            // only once.
            if (!Plugin.Unstoppable.Value)
            {
                _v.Done.Add(id);
                ModLog.Trace("Excavator: '" + other.name + "' hit but still in the way ([Destruction] Unstoppable off)");
                return;
            }
            // Unlike LetThrough, the wheels keep colliding with it.
            foreach (Collider mine in _v.Own)
                if (mine != null) Physics.IgnoreCollision(mine, other);
            _v.Ignored.Add(other);
            _v.Done.Add(id);
            if (!_v.PassLogged)
            {
                _v.PassLogged = true;
                Plugin.Logger.LogInfo($"Excavator: rolls through '{other.name}' (broken by it) instead of stopping; written once per vehicle");
            }
        }

        // A BreakableObject on the collider or its parents, on one of its children, or on a sibling
        // whose enabled collider contains the collider's center.
        internal static Sons.Gameplay.BreakableObject Breakable(Collider other)
        {
            var b = other.GetComponentInParent<Sons.Gameplay.BreakableObject>();
            if (b != null) return b;
            var t = other.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                b = t.GetChild(i).GetComponent<Sons.Gameplay.BreakableObject>();
                if (b != null) return b;
            }
            var p = t.parent;
            if (p == null) return null;
            // A sibling matches when its enabled collider's world-aligned bounds hold this
            // collider's bounds center.
            Vector3 at = other.bounds.center;
            for (int i = 0; i < p.childCount; i++)
            {
                b = p.GetChild(i).GetComponent<Sons.Gameplay.BreakableObject>();
                var col = b != null ? b.GetComponent<Collider>() : null;
                if (col != null && col.enabled && col.bounds.Contains(at)) return b;
            }
            return null;
        }
    }
}
