/*
 * fits a golf cart vehicle with an excavator model: it swaps the model's solid colliders for
 * convex mesh pieces read from an embedded binary resource, measures the cab and tracks in the
 * cart's local space, and moves the driver and passenger locators, exit locators and door prompts
 * to match. Fit is the entry point and expects the list that Shapes made for the same model. It
 * also squares the cart's damage triggers onto the tracks' front and rear faces and fills the
 * caller's zone list, then swaps in a custom map icon. The cooked pieces, the fear template and
 * the icon textures are built once and kept in static fields; Fear is called on its own and copies
 * a fear stimulus taken from the game's items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BelneTro.SotfCommon;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Sons.Items.Core;
using Sons.Ai.Vail;
using Sons.Gameplay;
namespace DrivableExcavator;
static class Fittings
{
    /// <summary>
    /// model part names searched for by exact match; the first transform found with each name is
    /// used.
    /// </summary>
    const string CabPart = "ExcavatorAIndoorMeshLOD0";
    const string TracksPart = "ExcavatorABottomAMeshLOD0";
    const string MirrorPart = "ExcavatorABottomAMeshMirrorLOD0";
    const string BoomPart = "ExcavatorABoomMeshLOD0";
    internal const string ShapeName = "DrivableExcavatorShape";

    /// <summary>
    /// the cooked pieces keyed by model part name, filled by Pieces and shared by every excavator.
    /// </summary>
    static Dictionary<string, List<Piece>> _pieces;
    /// <summary>
    /// Unity's overloaded null test makes this false once the mesh is destroyed, so a cache whose
    /// meshes are gone is read again.
    /// </summary>
    static Mesh _firstPiece;
    static GameObject _fearTemplate;
    /// <summary>
    /// Corners are the mesh's vertices in the part's local space, and Center and Half are its
    /// bounds' center and extents.
    /// </summary>
    internal sealed class Piece { internal Mesh Mesh; internal Vector3[] Corners; internal Vector3 Center, Half; }

    /// <summary>
    /// the resource holds an int32 part count, then for each part an int32 byte length with that
    /// many UTF-8 name bytes and an int32 piece count, then for each piece an int32 vertex count
    /// with three floats per vertex and an int32 triangle count with three int32 indices per
    /// triangle.
    /// </summary>
    static Dictionary<string, List<Piece>> Pieces()
    {
        if (_pieces is not null && _firstPiece != null) return _pieces;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // the old dictionary is dropped rather than patched, so a fresh read never mixes with
        // destroyed meshes.
        _pieces = new Dictionary<string, List<Piece>>();
        _firstPiece = null;
        int total = 0;
        using (var file = typeof(Fittings).Assembly.GetManifestResourceStream("DrivableExcavator.hulls.bin"))
        {
            // an empty dictionary comes back here, and since _firstPiece stays null the next call
            // tries the resource again.
            if (file is null) { Plugin.Logger.LogError("Excavator shape: data/hulls.bin is missing from the mod, the game's own boxes stay the collision"); return _pieces; }
            using var reader = new System.IO.BinaryReader(file);
            int parts = reader.ReadInt32();
            for (int p = 0; p < parts; p++)
            {
                string name = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                // a name that appears twice in the file replaces its earlier list, so only the
                // last entry's pieces are kept.
                var pieces = _pieces[name] = new List<Piece>();
                int n = reader.ReadInt32();
                for (int q = 0; q < n; q++)
                {
                    var corners = new Vector3[reader.ReadInt32()];
                    for (int i = 0; i < corners.Length; i++) corners[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    // the file stores triangles, each of three vertex indices, so the array is
                    // three times the count.
                    var triangles = new int[reader.ReadInt32() * 3];
                    for (int i = 0; i < triangles.Length; i++) triangles[i] = reader.ReadInt32();
                    // HideAndDontSave keeps the mesh out of the hierarchy and out of asset
                    // unloading, so it can outlive a scene.
                    var mesh = new Mesh { name = ShapeName, hideFlags = HideFlags.HideAndDontSave };
                    mesh.vertices = corners;
                    mesh.triangles = triangles;
                    mesh.RecalculateBounds();
                    // pre-cooks the mesh as convex, so setting it later as a convex MeshCollider's
                    // shared mesh does not cook it again.
                    Physics.BakeMesh(mesh.GetInstanceID(), true);
                    var box = mesh.bounds;
                    pieces.Add(new Piece { Mesh = mesh, Corners = corners, Center = box.center, Half = box.extents });
                    _firstPiece ??= mesh;
                    total++;
                }
            }
            ModLog.Trace($"Excavator shape: {total} convex pieces of {_pieces.Count} model parts read and cooked in {clock.Elapsed.TotalMilliseconds:0} ms (once per game)");
            return _pieces;
        }
    }

    /// <summary>
    /// one convex collider made by Shapes, its own transform under a model part, and the piece it
    /// was built from.
    /// </summary>
    internal readonly struct Shape { internal readonly Collider Collider; internal readonly Transform Transform; internal readonly Piece Piece; internal Shape(Collider c, Transform t, Piece p) { Collider = c; Transform = t; Piece = p; } }

    /// <summary>
    /// returns an empty list and leaves the game's colliders alone when no pieces were read.
    /// Otherwise every non-trigger collider in the model is disabled before any pieces are added.
    /// </summary>
    internal static List<Shape> Shapes(Transform model)
    {
        var pieces = Pieces();
        var made = new List<Shape>();
        if (pieces.Count == 0) return made;

        int layer = -1;
        int switchedOff = 0;
        // inactive children count too, and triggers are skipped so they keep working for seats and
        // contact.
        foreach (var old in model.GetComponentsInChildren<Collider>(true))
            if (!old.isTrigger)
            {
                // the new pieces take the layer of the first solid collider found; with none, they
                // keep a new object's default layer.
                if (layer < 0) layer = old.gameObject.layer;
                old.enabled = false;
                switchedOff++;
            }

        // Remove succeeds only once per name, so when two transforms share a name only the first
        // one found gets pieces.
        var namesLeft = new HashSet<string>(pieces.Keys);
        foreach (var part in model.GetComponentsInChildren<Transform>(true))
            if (namesLeft.Remove(part.name))
                foreach (var piece in pieces[part.name])
                {
                    var shape = new GameObject(ShapeName);
                    if (layer >= 0) shape.layer = layer;
                    // worldPositionStays false gives the child an identity local pose, so the
                    // piece's vertices line up with the part's own space.
                    shape.transform.SetParent(part, false);
                    var collider = shape.AddComponent<MeshCollider>();
                    collider.convex = true;
                    collider.sharedMesh = piece.Mesh;
                    made.Add(new Shape(collider, shape.transform, piece));
                }

        foreach (var missing in namesLeft)
            Plugin.Logger.LogWarning($"Excavator shape: part '{missing}' not found in the model, its collision pieces are not made (written once per excavator)");
        ModLog.Trace($"Excavator shape: {made.Count} convex pieces at the model's own shape, the game's {switchedOff} solid boxes switched off (kept for seats and contact triggers)");
        return made;
    }

    /// <summary>
    /// the part's mesh bounds are taken into the cart's local space through their eight corners.
    /// Bits 0, 1 and 2 of i pick max over min for x, y and z, so i = 5 (binary 101) is (max.x,
    /// min.y, max.z). A part without a mesh gives a zero-size box at its origin.
    /// </summary>
    internal static Bounds LocalBox(Transform cart, Transform part)
    {
        var mesh = part.GetComponent<MeshFilter>()?.sharedMesh;
        var h = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        var box = new Bounds(cart.InverseTransformPoint(part.TransformPoint(h.min)), Vector3.zero);
        for (int i = 0; i < 8; i++)
            box.Encapsulate(cart.InverseTransformPoint(part.TransformPoint(new Vector3((i & 1) == 0 ? h.min.x : h.max.x, (i & 2) == 0 ? h.min.y : h.max.y, (i & 4) == 0 ? h.min.z : h.max.z))));
        return box;
    }

    /// <summary>
    /// Spot, TrackBox and Ground are in the cart's local space, while CabLocal and CabRot hold the
    /// same five spots in the cab's space, so seats placed from them follow the cab.
    /// </summary>
    internal sealed class Seating
    {
        internal readonly Vector3[] Spot = new Vector3[5];
        internal readonly Vector3[] CabLocal = new Vector3[5];
        internal readonly Quaternion[] CabRot = new Quaternion[5];
        internal Sons.Gameplay.GolfCartController Cart;
        internal Transform Cab;
        internal int Driver;
        internal Bounds TrackBox;
        internal float Ground;
    }

    /// <summary>
    /// returns null with seating null when the cab, the tracks or the cart's rear left wheel
    /// collider is missing; the mirror and boom are optional.
    /// </summary>
    internal static TrackContact.Vehicle Fit(Sons.Gameplay.GolfCartController cart, Transform model, List<Shape> shapes, out Seating seating, List<Zone> zones)
    {
        seating = null;
        Transform cab = null, tracks = null, mirror = null, boom = null;
        foreach (var t in model.GetComponentsInChildren<Transform>(true))
        {
            if (t.name == CabPart && cab == null) cab = t;
            if (t.name == TracksPart && tracks == null) tracks = t;
            if (t.name == MirrorPart && mirror == null) mirror = t;
            if (t.name == BoomPart && boom == null) boom = t;
        }
        var wheel = cart._rearLeftWheelCollider;
        if (cab == null || tracks == null || wheel == null)
        {
            Plugin.Logger.LogWarning($"Excavator not fitted: cab {cab != null}, tracks {tracks != null}, wheel {wheel != null}");
            return null;
        }

        Transform cartRoot = cart.transform;
        Bounds cabBox = LocalBox(cartRoot, cab);
        Bounds trackBox = LocalBox(cartRoot, tracks);
        if (mirror != null) trackBox.Encapsulate(LocalBox(cartRoot, mirror));
        else Plugin.Logger.LogWarning("Excavator fit: no mirrored track found, the left track is not measured");

        // the wheel's lowest point at full suspension, in cart space; with wheel center y 0.5,
        // suspension 0.3 and radius 0.4 the cart's ground is -0.2.
        float cartGround = cartRoot.InverseTransformPoint(wheel.transform.TransformPoint(wheel.center)).y - wheel.suspensionDistance - wheel.radius;
        float ground = trackBox.min.y;
        // more than 1 m between the two grounds only logs a warning; fitting goes on.
        if (Mathf.Abs(cartGround - ground) > 1f)
            Plugin.Logger.LogWarning($"Excavator fit: cart ground {cartGround:0.00} m and tracks bottom {ground:0.00} m differ, seat height may be off");

        seating = Seats(cart, cab, model, boom, cabBox, trackBox, ground, cartGround);

        // the shape's ground test: the deepest point of every model piece against the cart's ground
        float limit = cartGround + wheel.suspensionDistance;
        // cartNow times the part's local-to-world matrix maps piece corners into cart space, and
        // its second row (m10 to m13) gives only the y, so bottom is each piece's lowest height.
        // Pieces lower than the ground plus the suspension distance are recorded under their model
        // part's name for the log only.
        var cartNow = cartRoot.worldToLocalMatrix;
        var lowest = new Dictionary<string, float>();
        foreach (var s in shapes)
        {
            var part = s.Transform;
            var m = cartNow * part.localToWorldMatrix;
            float bottom = float.MaxValue;
            foreach (var c in s.Piece.Corners)
                bottom = Mathf.Min(bottom, m.m10 * c.x + m.m11 * c.y + m.m12 * c.z + m.m13);
            if (bottom < limit)
                lowest[part.parent.name] = lowest.TryGetValue(part.parent.name, out float done) ? Mathf.Min(done, bottom) : bottom;
        }
        var names = new List<string>();
        foreach (var r in lowest)
            names.Add($"{r.Key} {r.Value - cartGround:0.00} m");
        ModLog.Trace($"Excavator ground check: tracks bottom {ground - cartGround:0.00} m above the cart's ground; "
                   + (lowest.Count > 0 ? $"{lowest.Count} part(s) at or under the ground: " + String.Join(", ", names) : "no model part rubs the ground"));

        // Damage fills the caller's zones before TrackContact is added, and the map icon comes
        // last.
        Damage(cart, trackBox, zones);
        var contact = TrackContact.Add(cartRoot, model, cartGround, shapes);
        MapIcon(cart);
        return contact;
    }

    // the highest solid box of the model, the boom left out, that covers the x and z
    static Bounds? BoxAt(Transform cart, Transform model, Transform boom, float x, float z)
    {
        // null is returned when no box covers the point.
        Bounds? found = null;
        foreach (var b in model.GetComponentsInChildren<BoxCollider>(true))
        {
            if (b.isTrigger || (boom != null && b.transform.IsChildOf(boom))) continue;
            var box = new Bounds(cart.InverseTransformPoint(b.transform.TransformPoint(b.center - b.size * 0.5f)), Vector3.zero);
            // corner 0, all three signs negative, is the starting point, so only the other seven
            // are added.
            for (int i = 1; i < 8; i++)
                box.Encapsulate(cart.InverseTransformPoint(b.transform.TransformPoint(b.center + Vector3.Scale(b.size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)))));
            if (x < box.min.x || x > box.max.x || z < box.min.z || z > box.max.z) continue;
            if (found == null || box.max.y > found.Value.max.y) found = box;
        }
        return found;
    }

    /// <summary>
    /// the template is the first item whose held prefab holds a fear stimulus and is kept for the
    /// game; returns null while the item database is not there yet, and the search runs again on
    /// the next call.
    /// </summary>
    internal static GameObject Fear(Transform model)
    {
        if (_fearTemplate == null)
        {
            if (ItemDatabaseManager._instance == null)
                return null;
            foreach (var item in ItemDatabaseManager.Items)
            {
                var held = item != null ? item._heldPrefab : null;
                var scared = held != null ? held.GetComponentInChildren<StimuliTypes.ScaryObject>(true) : null;
                if (scared == null) continue;
                _fearTemplate = scared.gameObject;
                ModLog.Trace($"Excavator fear: the game's fear stimulus taken from '{held.name}'");
                break;
            }
            if (_fearTemplate == null)
            {
                ModLog.Once("no fear", "Excavator fear: no fear stimulus found in the game's items, creatures are not scared", BepInEx.Logging.LogLevel.Warning);
                return null;
            }
        }

        // copy it under an inactive holder, then take out what is not the fear stimulus
        var holder = new GameObject("DrivableExcavatorFearHolder");
        // the copy is made under this inactive holder, so the parts stripped from it are never
        // active.
        holder.SetActive(false);
        holder.transform.SetParent(model, false);
        var fear = UnityEngine.Object.Instantiate(_fearTemplate, holder.transform);
        fear.name = "DrivableExcavatorFear";
        int extra = 0;
        // walks backward because destroying a child shifts the indices of the ones after it.
        for (int i = fear.transform.childCount - 1; i >= 0; i--)
        { UnityEngine.Object.DestroyImmediate(fear.transform.GetChild(i).gameObject); extra++; }  // keep nothing of the item's own child parts
        foreach (var component in fear.GetComponents<Component>())
            if (component != null && component.TryCast<Transform>() == null && component.TryCast<StimuliTypes.ScaryObject>() == null)
            { UnityEngine.Object.DestroyImmediate(component); extra++; }  // only the transform and the fear stimulus stay
        if (extra > 0)
            ModLog.Once("fear strip", $"Excavator fear: {extra} other part(s) of '{_fearTemplate.name}' left out of the copy, only its fear stimulus kept (written once per game)", BepInEx.Logging.LogLevel.Info);
        // local values are kept through SetParent, so the copy sits at the model's origin.
        fear.transform.localPosition = Vector3.zero;
        fear.transform.SetParent(model, false);
        fear.SetActive(true);
        // the holder is empty by now, since the copy has moved to the model.
        UnityEngine.Object.Destroy(holder);
        ModLog.Trace($"Excavator fear: stimulus placed on the excavator (active {fear.activeInHierarchy})");
        return fear;
    }

    // ---------- seats ----------

    static Seating Seats(Sons.Gameplay.GolfCartController cart, Transform cab, Transform model, Transform boom, Bounds cabBox, Bounds trackBox, float ground, float cartGround)
    {
        Transform cartRoot = cart.transform;
        var ends = cart._playerLocatorEnds;
        var interactions = cart._playerInteractions;
        int driver = cart.GetDriverSlotIndex();
        if (ends == null || driver < 0 || driver >= ends.Length || ends[driver] == null)
        { Plugin.Logger.LogWarning("Excavator seats not placed: no driver seat"); return null; }

        float seatRoot = cartRoot.InverseTransformPoint(ends[driver].position).y - cartGround;
        float half = trackBox.extents.x;
        // -1 when the cab's center lies at lower x than the tracks' center; the door prompt and
        // the driver's exit go on that side.
        float outside = cabBox.center.x < trackBox.center.x ? -1f : 1f;

        // the driver's world position before moving, used to shift the steering wheel by the same
        // amount.
        Vector3 driverCart = ends[driver].position;
        var driverSeat = new Vector3(cabBox.center.x, cabBox.min.y + seatRoot, cabBox.center.z) + new Vector3(Plugin.SeatX.Value, Plugin.SeatY.Value, Plugin.SeatZ.Value);
        // SetParent keeps the world pose, and the position is set after it, so the locator then
        // rides with the cab.
        ends[driver].SetParent(cab, true);
        ends[driver].position = cartRoot.TransformPoint(driverSeat);
        var seating = new Seating { Cart = cart, Cab = cab, Driver = driver, TrackBox = trackBox, Ground = ground };
        GetInOut(seating, driver, outside, driverSeat.z);

        if (interactions != null && driver < interactions.Length && interactions[driver] != null)
        {
            var prompt = interactions[driver].transform;
            // half the track width plus PromptOutside beyond the tracks' center on the cab's side,
            // at cab floor plus DoorPromptHeight.
            prompt.position = cartRoot.TransformPoint(new Vector3(trackBox.center.x + outside * (half + Plugin.PromptOutside.Value), cabBox.min.y + Plugin.DoorPromptHeight.Value, cabBox.center.z));
            prompt.SetParent(cab, true);
        }
        var wheel = cart._steeringWheelCtrl;  // the steering wheel moves along with the driver's seat
        // a wheel already under the driver locator moved with it, so it is shifted only otherwise.
        if (wheel != null && !wheel.IsChildOf(ends[driver]))
        { wheel.position += ends[driver].position - driverCart; wheel.SetParent(cab, true); }
        ModLog.Trace($"Excavator seat {driver} (driver): at {driverSeat}");

        // where a passenger may sit: a point and the way he faces, pushed to the edge of the solid under it
        float inset = Plugin.SideSeatInset.Value;
        // each entry is x, z and yaw: a quarter track width from the tracks' center away from the
        // cab's side, the cab's center, then three spots halfway between the tracks' and the cab's
        // rear z facing -90, 90 and 180 degrees.
        var spot = new[]
        {
            (trackBox.center.x - outside * half * 0.5f, cabBox.center.z, 0f),
            (cabBox.center.x, cabBox.center.z, 0f),
            (trackBox.center.x, (trackBox.min.z + cabBox.min.z) * 0.5f, -90f),
            (trackBox.center.x, (trackBox.min.z + cabBox.min.z) * 0.5f, 90f),
            (trackBox.center.x, (trackBox.min.z + cabBox.min.z) * 0.5f, 180f),
        };
        for (int i = 0; i < spot.Length; i++)
        {
            var (x, z, yaw) = spot[i];
            // without a solid box under the point, the cab's box stands in as the surface.
            var under = BoxAt(cartRoot, model, boom, x, z) ?? cabBox;
            Vector3 forward = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            // the seat is pushed to the box edge it faces, less the inset: yaw 90 gives forward
            // (1, 0, 0) and x = max.x - inset, yaw 180 gives z = min.z + inset, yaw 0 gives z =
            // max.z - inset.
            if (Mathf.Abs(forward.x) > 0.5f) x = forward.x > 0 ? under.max.x - inset : under.min.x + inset;
            else z = forward.z > 0 ? under.max.z - inset : under.min.z + inset;
            seating.Spot[i] = new Vector3(x, under.max.y - Plugin.SitHeight.Value, z);
            seating.CabLocal[i] = cab.InverseTransformPoint(cartRoot.TransformPoint(seating.Spot[i]));
            // turns the cart-space yaw into a rotation relative to the cab, which is what a
            // locator parented to the cab needs.
            seating.CabRot[i] = Quaternion.Inverse(cab.rotation) * cartRoot.rotation * Quaternion.Euler(0, yaw, 0);
        }
        PlacePassengers(seating);

        ModLog.Trace($"Excavator fitted: cab {cabBox.min}..{cabBox.max}, tracks {trackBox.min}..{trackBox.max}, ground {ground:0.00}, seat root {seatRoot:0.00} m above its floor");
        return seating;
    }

    // sit the cart's passenger seats at their configured places, and send them out at their sides
    internal static void PlacePassengers(Seating s)
    {
        if (s == null || s.Cart == null || s.Cab == null) return;
        var cartRoot = s.Cart.transform;
        var ends = s.Cart._playerLocatorEnds;
        var interactions = s.Cart._playerInteractions;
        var places = new[] { Plugin.Passenger1.Value, Plugin.Passenger2.Value, Plugin.Passenger3.Value };
        int next = 0;
        for (int i = 0; i < ends.Length; i++)
        {
            if (i == s.Driver || ends[i] == null) continue;
            int spot = (int)places[Mathf.Min(next++, places.Length - 1)];
            ends[i].SetParent(s.Cab, true);
            ends[i].localPosition = s.CabLocal[spot];
            ends[i].localRotation = s.CabRot[spot];
            var where = s.Spot[spot];
            // the exit and the prompt go on the side of the tracks' center where the seat lies.
            float side = where.x < s.TrackBox.center.x ? -1f : 1f;
            GetInOut(s, i, side, where.z);
            // the door prompt beside this seat
            if (interactions != null && i < interactions.Length && interactions[i] != null)
            {
                var prompt = interactions[i].transform;
                // only the cart-space height is kept; x moves outside the tracks and z to the
                // seat's z.
                var height = cartRoot.InverseTransformPoint(prompt.position);  // the prompt keeps its height
                prompt.position = cartRoot.TransformPoint(new Vector3(s.TrackBox.center.x + side * (s.TrackBox.extents.x + Plugin.PromptOutside.Value), height.y, where.z));
            }
            ModLog.Trace($"Excavator seat {i}: {(PassengerPlace)spot} at {where}");
        }
    }

    // the locators where the player is put after leaving a seat, just outside the tracks on its side
    static void GetInOut(Seating s, int slot, float side, float z)
    {
        Transform cartRoot = s.Cart.transform;
        var to = new Vector3(s.TrackBox.center.x + side * (s.TrackBox.extents.x + Plugin.ExitMargin.Value), s.Ground + Plugin.GetOutHeight.Value, z);
        foreach (var locator in new[] { Slot(s.Cart._playerLocatorStarts, slot), Slot(s.Cart._disconnectPlayerLocators, slot) })
        {
            if (locator == null) continue;
            locator.SetParent(cartRoot, true);
            locator.position = cartRoot.TransformPoint(to);
        }
    }

    /// <summary>
    /// null for a missing array or an index at or past its end.
    /// </summary>
    static Transform Slot(Il2CppReferenceArray<Transform> a, int i) => a == null || i >= a.Length ? null : a[i];

    // ---------- what it damages and squashes ----------

    internal sealed class Zone { internal GameObject Go; internal bool Players; internal readonly List<BoxCollider> Front = new(), Back = new(); }

    /// <summary>
    /// a category switched off has its objects deactivated; one switched on has each object's boxes
    /// squared onto the track faces, its melee damage scaled, the object deactivated and added as a
    /// zone. Either way the cart's list is emptied, so these objects are kept only in the zones.
    /// </summary>
    static void Damage(Sons.Gameplay.GolfCartController cart, Bounds trackBox, List<Zone> zones)
    {
        float bottom = trackBox.min.y;
        float top = trackBox.max.y;
        int count = 0;

        // square every box of a zone onto the track's front or rear face, sorted by the face it lies at
        void Faces(GameObject go, Zone zone)
        {
            if (go == null) return;
            foreach (var box in go.GetComponents<BoxCollider>())
            {
                // the side is chosen by the sign of the box's own center z. With tracks from z -2
                // to 2, a front box 0.5 deep gets center z 2.25 and spans 2 to 2.5, just touching
                // the front face, as wide and as high as the tracks.
                bool front = box.center.z > 0;
                float z = front ? trackBox.max.z + box.size.z * 0.5f : trackBox.min.z - box.size.z * 0.5f;
                box.center = new Vector3(trackBox.center.x, (bottom + top) * 0.5f, z);
                box.size = new Vector3(trackBox.size.x, top - bottom, box.size.z);
                if (zone != null) (front ? zone.Front : zone.Back).Add(box);
            }
        }

        void Category(Il2CppSystem.Collections.Generic.List<GameObject> list, bool on, bool players, string name)
        {
            if (list == null) return;
            if (!on)
            {
                foreach (var go in list) if (go != null) go.SetActive(false);
                list.Clear();
                ModLog.Trace($"Excavator damage: {name} off");
                return;
            }
            foreach (var go in list)
            {
                if (go == null) continue;
                var zone = new Zone { Go = go, Players = players };
                Faces(go, zone);
                count++;
                foreach (var weapon in go.GetComponents<MeleeWeapon>())
                    weapon._damage *= Plugin.DamageFactor.Value;
                go.SetActive(false);
                zones.Add(zone);
            }
            list.Clear();
        }

        Category(cart._enemyKnockdownDamageColliders, Plugin.HitCreatures.Value, false, "creatures (knock-down)");
        Category(cart._smallDamageColliders, Plugin.HitCreatures.Value, false, "creatures (small)");
        Category(cart._playerKnockdownDamageColliders, Plugin.HitPlayers.Value, true, "players (knock-down)");
        Category(cart._playerSmallDamageColliders, Plugin.HitPlayers.Value, true, "players (small)");

        // bushes and small trees, watched at the front and the rear only
        var breaker = cart._bushBreakerObject;
        if (breaker != null)
        {
            // this new trigger's center z of 1 puts it on the front face; Faces then also moves
            // any boxes the breaker already had. It is no zone and stays active.
            var sweep = breaker.AddComponent<BoxCollider>();
            sweep.isTrigger = true;
            sweep.center = new Vector3(0, 0, 1);
            sweep.size = new Vector3(1, 1, 0.3f);
            Faces(breaker, null);
            foreach (var env in breaker.GetComponents<EnvironmentBreaker>())
                env._impactDamage *= Plugin.DamageFactor.Value;
            count++;
        }

        ModLog.Trace($"Excavator damage: {count} zones on the tracks' faces ({top - bottom:0.00} m high), only with a driver and on the face it moves toward, damage x{Plugin.DamageFactor.Value}, creatures {Plugin.HitCreatures.Value}, players {Plugin.HitPlayers.Value}");
    }

    // ---------- the picture and where it shows ----------

    // each picture is shipped as 256x256 raw coverage bytes and built here, white with that coverage as alpha
    static Texture2D Picture(string resource)
    {
        using var file = typeof(Fittings).Assembly.GetManifestResourceStream("DrivableExcavator." + resource)!;
        var raw = new byte[256 * 256];
        int got = 0;
        while (got < raw.Length)
        {
            int n = file.Read(raw, got, raw.Length - got);
            if (n <= 0) break;
            got += n;
        }
        var texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        var pixels = new Color32[raw.Length];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = new Color32(255, 255, 255, raw[i]);
        texture.SetPixels32(pixels);
        // no mipmaps, and the texture is made unreadable, which frees its CPU-side copy.
        texture.Apply(false, true);
        texture.hideFlags = HideFlags.HideAndDontSave;
        return texture;
    }

    static Texture2D _icon;   // the picture, built once per game
    static Texture2D _outline; // the same picture as an outline
    // the excavator's own icon id in the locator's icon list
    const int OurIconId = 41696;

    /// <summary>
    /// keeps the golf cart icon when the setting is off or the vehicle has no GPS locator.
    /// Otherwise our entry is found by id, or cloned from the current entry and added once, and
    /// gets the textures again on each call before it is made current.
    /// </summary>
    static void MapIcon(Sons.Gameplay.GolfCartController cart)
    {
        if (!Plugin.MapIcon.Value)
        {
            ModLog.Trace("Excavator map icon: the game's golf cart icon kept ([Map] ExcavatorIcon off)");
            return;
        }
        var locator = cart.GetComponentInChildren<Sons.Gameplay.GPS.GPSLocator>(true);
        if (locator == null || locator._locatorIcons == null)
        {
            Plugin.Logger.LogWarning("Excavator map icon: the vehicle has no map locator, the golf cart icon stays");
            return;
        }
        if (_icon == null) _icon = Picture("map-icon.bin");
        if (_outline == null) _outline = Picture("map-icon-outline.bin");

        var icons = locator._locatorIcons._iconDataList;
        Sons.Gameplay.GPS.GPSLocatorIcons.IconData ours = null;
        Sons.Gameplay.GPS.GPSLocatorIcons.IconData current = null;
        foreach (var data in icons)
        {
            if (data._id == OurIconId) ours = data;
            // current starts as the first entry and is replaced by the one whose id matches the
            // locator's current id; with entries 3 and 7 and current id 7 it ends as entry 7.
            if (current is null || data._id == locator._currentLocatorIconId) current = data;
        }
        if (current is null)
        {
            Plugin.Logger.LogWarning("Excavator map icon: the game's icon list is empty");
            return;
        }
        if (ours is null)
        {
            // the clone takes the current entry's other settings, and custom GPS choice is turned
            // off for it.
            ours = new Sons.Gameplay.GPS.GPSLocatorIcons.IconData(current);
            ours._id = OurIconId;
            ours._allowedCustomGpsChoice = false;
            icons.Add(ours);
        }
        ours._icon = _icon;
        ours._iconOutline = _outline;
        // the id is written to the field and also passed to TrySetIconId, whose result is only
        // logged.
        locator._currentLocatorIconId = OurIconId;
        bool set = locator.TrySetIconId(OurIconId);
        ModLog.Trace($"Excavator map icon set: {set} (copied from icon {current._id})");
    }
}
