// Stand-in for the game's world and its player, not the game's code: what entering a game loads
// (terrain, the group of excavators with two standing excavators, trees, a building piece, a
// breakable crate, a rock, a loose log, the local player, the item database, the golf cart prefab)
// and what the player does (walk, sit, drive, get out, push by hand). The example and the tests both use it.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Sons.Gameplay;
using TheForest.Utils;
using UnityEngine;

namespace Sons.StandIn;

public static class World
{
    /// <summary>The world's group of excavators, by the name the mod looks for.</summary>
    public const string GroupName = "ExcavatorGroup";

    private static GameObject _cartPrefab;
    private static (int Slot, GolfCartController Cart) _seat;

    /// <summary>Where the two standing excavators stand and which way they face.</summary>
    public static readonly (Vector3 At, float Yaw)[] Excavators = { (new Vector3(10f, 0f, 20f), 0f), (new Vector3(-20f, 0f, 30f), 90f) };

    /// <summary>Enters a game saved in the given folder: the scene is loaded and the player stands at the start.</summary>
    public static void Enter(string saveFolder)
    {
        Sons.Save.SaveGame.Folder = saveFolder;
        if (_cartPrefab == null) _cartPrefab = GolfCartPrefab();
        if (!FMOD_StudioSystem.TryGetInstance(out _, false)) Sounds(FMOD_StudioSystem.Create());
        var terrain = new GameObject("Terrain") { layer = LayerMask.NameToLayer("Terrain") };
        terrain.AddComponent<Terrain>();
        terrain.AddComponent<TerrainCollider>();

        var group = new GameObject(GroupName);
        group.AddComponent<Sons.Environment.ProximityStreamer>();
        foreach (var (at, yaw) in Excavators)
        {
            var model = ExcavatorModel();
            model.SetActive(false);
            model.transform.SetParent(group.transform, false);
            model.transform.position = at;
            model.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        Solid("Tree", new Vector3(10f, 4f, 32f), new Vector3(0.6f, 8f, 0.6f)).AddComponent<Sons.Gameplay.TreeCutting.TreeSwapper>();
        Solid("Building piece", new Vector3(30f, 1.5f, 20f), new Vector3(4f, 3f, 0.3f)).AddComponent<Sons.Crafting.Structures.ScrewStructureDestruction>();
        Solid("Crate", new Vector3(9f, 0.4f, 34f), new Vector3(0.8f, 0.8f, 0.8f)).AddComponent<BreakableObject>();
        Solid("Rock", new Vector3(-13.5f, 0.6f, 29.65f), new Vector3(1.5f, 1.2f, 1.5f));
        var log = Solid("Log", new Vector3(10f, 0.25f, 27f), new Vector3(3f, 0.5f, 0.5f));
        log.AddComponent<Rigidbody>().mass = 225f;

        var items = new GameObject("ItemDatabase").AddComponent<Sons.Items.Core.ItemDatabaseManager>();
        var held = new GameObject("Cross");
        held.SetActive(false);
        new GameObject("CrossMesh").transform.SetParent(held.transform, false);
        held.AddComponent<MeshRenderer>();
        held.AddComponent<Sons.Ai.Vail.StimuliTypes.ScaryObject>();
        held.transform.SetParent(items.transform, false);
        items._items.Add(new Sons.Items.Core.ItemData { _id = 1, _name = "Stick" });
        items._items.Add(new Sons.Items.Core.ItemData { _id = 2, _name = "Cross", _heldPrefab = held.transform });

        var player = new GameObject("LocalPlayer") { layer = LayerMask.NameToLayer("Player") };
        player.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        player.AddComponent<Sons.Input.MouseLook>();
        // the player's camera, at eye height, hears the 3D sounds
        var camera = new GameObject("PlayerCamera");
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        camera.AddComponent<FMODUnity.StudioListener>();
        Controls(0f, 0f, false, false);
        Mouse(false, false, 0f, 0f);
        LocalPlayer.Transform = player.transform;
        _seat = (-1, null);
    }

    /// <summary>Quits to the menu: the scene goes, and with it the player.</summary>
    public static void Quit()
    {
        Engine.LoadScene();
        LocalPlayer.Transform = null;
        Sons.Save.SaveGame.Folder = null;
        Sons.Multiplayer.Lobby.Leave();
        _seat = (-1, null);
    }

    /// <summary>The player walks to a point on the ground (getting out first if seated).</summary>
    public static void WalkTo(float x, float z)
    {
        if (_seat.Cart != null) GetOut();
        var t = Terrain.activeTerrain;
        LocalPlayer.Transform.position = new Vector3(x, t != null ? t.SampleHeight(new Vector3(x, 0f, z)) : 0f, z);
    }

    /// <summary>Uses the nearest sit prompt within reach; the seat's slot, or -1 when none is near or it is taken.</summary>
    public static int Sit(float reach = 2.5f)
    {
        GolfCartSeatInteraction best = null;
        float bestDistance = reach;
        var at = LocalPlayer.Transform.position;
        foreach (var prompt in Object.FindObjectsOfType<GolfCartSeatInteraction>())
        {
            var p = prompt.transform.position;
            float d = Vector2.Distance(new Vector2(p.x, p.z), new Vector2(at.x, at.z));
            if (d <= bestDistance) { best = prompt; bestDistance = d; }
        }
        if (best == null || !best._cart.Sit(best._slot, LocalPlayer.Transform, "player")) return -1;
        _seat = (best._slot, best._cart);
        return best._slot;
    }

    /// <summary>Pushes the nearest vehicle within reach of its centre by hand, away from the player, as the game's push prompt does; false when none is near.</summary>
    public static bool Push(float reach = 4f)
    {
        var at = LocalPlayer.Transform.position;
        var cart = Object.FindObjectsOfType<GolfCartController>().OrderBy(c => Vector3.Distance(c.transform.position, at)).FirstOrDefault();
        if (cart == null || Vector3.Distance(cart.transform.position, at) > reach) return false;
        cart.PushByHand(Vector3.ProjectOnPlane(cart.transform.position - at, Vector3.up));
        return true;
    }

    public static void GetOut()
    {
        if (_seat.Cart != null) _seat.Cart.GetOut(_seat.Slot, LocalPlayer.Transform);
        _seat = (-1, null);
    }

    /// <summary>The vehicle controls, held from now on, as the game's input gives them.</summary>
    public static void Controls(float throttle, float steer, bool handBrake, bool boost)
    {
        Sons.Input.VehicleInput.Throttle = Mathf.Clamp(throttle, -1f, 1f);
        Sons.Input.VehicleInput.Steer = Mathf.Clamp(steer, -1f, 1f);
        Sons.Input.VehicleInput.HandBrake = handBrake;
        Sons.Input.VehicleInput.Boost = boost;
    }

    /// <summary>The mouse buttons held from now on, and the mouse moved by dx, dy.</summary>
    public static void Mouse(bool left, bool right, float dx, float dy)
    {
        UnityEngine.Input.SetMouseButton(0, left);
        UnityEngine.Input.SetMouseButton(1, right);
        UnityEngine.Input.MoveMouse(dx, dy);
    }

    // The game's sounds that the mod's [Sounds] settings name by default.
    private static void Sounds(FMOD_StudioSystem fmod)
    {
        fmod.AddEvent("event:/SotF Events/world_objects/sotf_sfx_prop_generator_diesel_loop", true, 2f, 40f, ("rpm", 0f, 100f, 0f, default));
        fmod.AddEvent("event:/physics/endgame/mail_trolley_drag", true, 1f, 30f, ("speed", 0f, 1f, 0f, default), ("InMidAir", 0f, 1f, 0f, default));
        fmod.AddEvent("event:/SotF Events/KnightV/KnightV_Go", true, 1f, 25f, ("throttle", 0f, 1f, 0f, default));
        fmod.AddEvent("event:/SotF Events/player sounds/Digging/Dig_HitBunker", true, 1f, 30f);
        fmod.AddEvent("event:/physics/wood/structure_break", true, 2f, 50f);
    }

    private static GameObject Solid(string name, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Prop") };
        go.transform.position = at;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>A box mesh from min to max, named as the model names its parts.</summary>
    private static Mesh Box(string name, Vector3 min, Vector3 max)
    {
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        var mesh = new Mesh { name = name, vertices = v };
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        mesh.RecalculateBounds();
        return mesh;
    }

    // The parts of the excavator model: name, parent, local position, local rotation, box min and
    // max. The same boxes are the convex pieces of the mod's data/hulls.bin.
    private static readonly (string Name, string Parent, Vector3 At, Vector3 Turn, Vector3 Min, Vector3 Max)[] Parts =
    {
        ("ExcavatorABottomAMeshLOD0", "", new Vector3(1.1f, 0f, 0f), new Vector3(0f, 90f, 0f), new Vector3(-1.82f, -0.02f, -0.3f), new Vector3(1.98f, 0.91f, 0.3f)),
        ("ExcavatorABottomAMeshMirrorLOD0", "", new Vector3(-1.1f, 0f, 0f), new Vector3(0f, -90f, 0f), new Vector3(-1.82f, -0.02f, -0.3f), new Vector3(1.98f, 0.91f, 0.3f)),
        ("ExcavatorAMainExcavatorMeshLOD0", "", new Vector3(0f, 0.95f, 0f), Vector3.zero, new Vector3(-1.3f, 0f, -1.9f), new Vector3(1.3f, 1f, 1.4f)),
        ("ExcavatorAIndoorMeshLOD0", "", new Vector3(-0.75f, 1.95f, 0.4f), Vector3.zero, new Vector3(-0.5f, 0f, -0.8f), new Vector3(0.5f, 1.6f, 0.8f)),
        ("ExcavatorABoomMeshLOD0", "ExcavatorAMainExcavatorMeshLOD0", new Vector3(0.35f, 0.6f, 1.2f), new Vector3(-40f, 0f, 0f), new Vector3(-0.25f, -0.3f, 0f), new Vector3(0.25f, 0.3f, 4.2f)),
        ("ExcavatorAArmMeshLOD0", "ExcavatorABoomMeshLOD0", new Vector3(0f, 0f, 4.2f), new Vector3(110f, 0f, 0f), new Vector3(-0.2f, -0.25f, 0f), new Vector3(0.2f, 0.25f, 2.6f)),
        ("ExcavatorABucketMeshLOD0", "ExcavatorAArmMeshLOD0", new Vector3(0f, 0f, 2.6f), new Vector3(40f, 0f, 0f), new Vector3(-0.5f, -0.4f, 0f), new Vector3(0.5f, 0.4f, 1.1f)),
    };

    /// <summary>A model part's turn from its rest, as Euler angles in degrees.</summary>
    public static Vector3 FromRest(Transform part)
    {
        foreach (var p in Parts)
            if (p.Name == part.name) return (Quaternion.Inverse(Quaternion.Euler(p.Turn)) * part.localRotation).eulerAngles;
        return part.localEulerAngles;
    }

    /// <summary>The standing excavator: a model of named parts, each with its mesh, material and solid box.</summary>
    private static GameObject ExcavatorModel()
    {
        var root = new GameObject("ExcavatorA") { layer = LayerMask.NameToLayer("Prop") };
        var made = new Dictionary<string, Transform> { [""] = root.transform };
        var material = new Material(new Shader { name = "HDRP/Lit" }) { name = "ExcavatorA" };
        foreach (var (name, parent, at, turn, min, max) in Parts)
        {
            var part = new GameObject(name) { layer = root.layer };
            part.transform.SetParent(made[parent], false);
            part.transform.localPosition = at;
            part.transform.localRotation = Quaternion.Euler(turn);
            var mesh = Box(name, min, max);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterial = material;
            var box = part.AddComponent<BoxCollider>();
            box.center = mesh.bounds.center;
            box.size = mesh.bounds.size;
            made[name] = part.transform;
        }
        return root;
    }

    // The golf cart prefab, kept across scenes as the game keeps its assets: a body on four wheels
    // 1.9 m apart whose lowest point is the cart's origin, four seats, the driver's first, their
    // prompts and get-out points, damage zones, a bush breaker and a map locator.
    private static GameObject GolfCartPrefab()
    {
        var go = new GameObject("GolfCart") { layer = LayerMask.NameToLayer("Vehicle"), hideFlags = HideFlags.HideAndDontSave };
        go.SetActive(false);
        Object.DontDestroyOnLoad(go);
        var cart = go.AddComponent<GolfCartController>();
        cart._rigidbody = go.AddComponent<Rigidbody>();
        cart._rigidbody.mass = 1000f;
        cart._rigidbody.centerOfMass = new Vector3(0f, 0.4f, 0f);
        Transform Child(string name, Transform parent, Vector3 at)
        {
            var c = new GameObject(name) { layer = go.layer };
            c.transform.SetParent(parent, false);
            c.transform.localPosition = at;
            return c.transform;
        }
        var body = Child("Body", go.transform, Vector3.zero);
        body.gameObject.AddComponent<BoxCollider>().center = new Vector3(0f, 0.7f, 0f);
        body.GetComponent<BoxCollider>().size = new Vector3(1.2f, 0.8f, 2.4f);
        body.gameObject.AddComponent<MeshFilter>().sharedMesh = Box("GolfCartBody", new Vector3(-0.6f, 0.3f, -1.2f), new Vector3(0.6f, 1.8f, 1.2f));
        body.gameObject.AddComponent<MeshRenderer>();
        WheelCollider Wheel(string name, float x, float z)
        {
            var w = Child(name, go.transform, Vector3.zero).gameObject.AddComponent<WheelCollider>();
            w.center = new Vector3(x, 0.35f, z);
            w.radius = 0.3f;
            w.suspensionDistance = 0.05f;
            // 250 kg on each wheel presses its spring 9.81 × 250 / 100000 = 0.025 m: half its travel
            w.suspensionSpring = new JointSpring { spring = 100000f, damper = 4500f };
            return w;
        }
        cart._frontLeftWheelCollider = Wheel("WheelFL", -0.65f, 0.95f);
        cart._frontRightWheelCollider = Wheel("WheelFR", 0.65f, 0.95f);
        cart._rearLeftWheelCollider = Wheel("WheelRL", -0.65f, -0.95f);
        cart._rearRightWheelCollider = Wheel("WheelRR", 0.65f, -0.95f);
        var seats = new[] { new Vector3(-0.3f, 0.5f, 0.1f), new Vector3(0.3f, 0.5f, 0.1f), new Vector3(-0.3f, 0.5f, -0.8f), new Vector3(0.3f, 0.5f, -0.8f) };
        var ends = new Transform[4];
        var starts = new Transform[4];
        var ejected = new Transform[4];
        var prompts = new GolfCartSeatInteraction[4];
        for (int i = 0; i < 4; i++)
        {
            float side = seats[i].x < 0 ? -1f : 1f;
            ends[i] = Child("SeatEnd" + i, body, seats[i]);
            starts[i] = Child("SeatStart" + i, go.transform, new Vector3(side * 1.3f, 0.2f, seats[i].z));
            ejected[i] = Child("SeatEject" + i, go.transform, new Vector3(side * 1.6f, 0.2f, seats[i].z));
            prompts[i] = Child("SeatPrompt" + i, go.transform, new Vector3(side * 0.8f, 1f, seats[i].z)).gameObject.AddComponent<GolfCartSeatInteraction>();
            prompts[i]._cart = cart;
            prompts[i]._slot = i;
        }
        cart._playerLocatorEnds = ends;
        cart._playerLocatorStarts = starts;
        cart._disconnectPlayerLocators = ejected;
        cart._playerInteractions = prompts;
        cart._steeringWheelCtrl = Child("SteeringWheel", body, new Vector3(-0.3f, 1.1f, 0.5f));
        Il2CppSystem.Collections.Generic.List<GameObject> Zones(string name)
        {
            var list = new Il2CppSystem.Collections.Generic.List<GameObject>();
            foreach (var z in new[] { 1f, -1f })
            {
                var zone = Child(name, go.transform, Vector3.zero).gameObject;
                var box = zone.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = new Vector3(0f, 0.6f, z * 1.3f);
                box.size = new Vector3(1.2f, 0.8f, 0.3f);
                zone.AddComponent<MeleeWeapon>();
                list.Add(zone);
            }
            return list;
        }
        cart._enemyKnockdownDamageColliders = Zones("EnemyKnockdown");
        cart._smallDamageColliders = Zones("SmallDamage");
        cart._playerKnockdownDamageColliders = Zones("PlayerKnockdown");
        cart._playerSmallDamageColliders = Zones("PlayerSmallDamage");
        FMODUnity.StudioEventEmitter Emitter(string path)
        {
            var e = body.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
            e.EventPath = path;
            return e;
        }
        cart._engineEmitter = Emitter("event:/vehicles/golfcart/motor");
        cart._wheelEmitter = Emitter("event:/vehicles/golfcart/wheels");
        cart._bumpEmitter = Emitter("event:/vehicles/golfcart/bumps");
        cart._reverseEmitter = Emitter("event:/vehicles/golfcart/reverse_beep");
        cart._bushBreakerObject = Child("BushBreaker", go.transform, Vector3.zero).gameObject;
        cart._bushBreakerObject.AddComponent<EnvironmentBreaker>();
        var locator = Child("GPSLocator", go.transform, Vector3.zero).gameObject.AddComponent<Sons.Gameplay.GPS.GPSLocator>();
        locator._locatorIcons = new Sons.Gameplay.GPS.GPSLocatorIcons();
        locator._locatorIcons._iconDataList.Add(new Sons.Gameplay.GPS.GPSLocatorIcons.IconData { _id = 7 });
        locator._currentLocatorIconId = 7;
        return go;
    }
}
