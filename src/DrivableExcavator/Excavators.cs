using System;
using System.Collections.Generic;
using BelneTro.SotfCommon;
using DrivableExcavator.Logic;
using HarmonyLib;
using Sons.Gameplay;
using TheForest.Utils;
using UnityEngine;

namespace DrivableExcavator;

// The manager on the mod's holder: it finds the world's excavators once a game is entered, makes
// each one the game loads near the player drivable, and keeps the list of those made, for the
// settings that change them all at once.
public partial class Excavators : MonoBehaviour
{
    /// <summary>The world's group of excavators: its children are the standing excavators.</summary>
    internal const string GroupName = "ExcavatorGroup";

    // The one manager, set in Awake; the patches and the setting handlers reach it through here.
    private static Excavators _instance;
    // Made drivable in this game, in the order they were made.
    private readonly List<Drivable> _made = new();

    private bool _inGame;
    private float _scanAt;
    private Transform _group;
    private GolfCartController _cartPrefab;

    public Excavators(IntPtr ptr) : base(ptr) { }

    /// <summary>One drivable excavator: its vehicle, model and fittings, and the vehicle's own physics before tuning.</summary>
    internal sealed class Drivable
    {
        internal GolfCartController Cart;
        internal Transform Model;
        // The standing excavator's key, and the network id the players know it by.
        internal string Key;
        internal ulong NetId;
        internal Fittings.Seating Seating;
        internal TrackContact.Vehicle Contact;
        internal readonly List<Fittings.Zone> Zones = new();
        internal List<Fittings.Shape> Shapes;
        internal ModelRig Rig;
        internal GameObject Fear;
        // The model's own solid colliders, which the shape replaces while it is driven here.
        internal readonly List<Collider> Boxes = new();
        internal CabScreen Screen;
        internal List<ArmNear> Near;
        // The deepest press of boom, arm and bucket at the last physics step.
        internal (float Depth, Vector3 Point, Vector3 Normal) Pressed;
        internal List<TrackBelt> Belts;
        internal readonly Sounds Sounds = new();
        internal readonly MouseStick Stick = new();
        internal readonly ScreenState Shown = new();
        internal Joints Pose;
        // The angles another player sent for it, null until some arrive.
        internal Joints? Target;
        // Forward speed after the last hold, turn rate in degrees a second, the speed the screen shows.
        internal float Speed, TurnRate, ShownSpeed;
        // When the game switched the fear off, -1 while it is on.
        internal float FearOff = -1f;
        // The pose is written on the first frame; the driver was in the seat on the last one.
        internal bool Posed = true, WasDriven;
        // The golf cart's own values, which every tuning starts from.
        internal float Mass, Force, Brake, Push, MaxSpeed;
        internal Vector3 CenterOfMass;
        internal (Vector3 Center, JointSpring Spring)[] Wheels;
    }

    /// <summary>The drivable excavators of this game.</summary>
    internal static IReadOnlyList<Drivable> Made => _instance != null ? _instance._made : new List<Drivable>();

    private void Awake() { _instance = this; }

    private void Update()
    {
        // The local player exists only in a game; back in the menu, everything of the last game is
        // forgotten so the next game searches anew.
        if (LocalPlayer.Transform == null)
        {
            if (_inGame) Left();
            return;
        }
        if (!_inGame)
        {
            // Entering a game: the first search waits ScanSeconds, 5 s by default, so the world has
            // loaded around the player.
            _inGame = true;
            _scanAt = Time.time + Plugin.ScanSeconds.Value;
        }
        if (_group == null && Time.time >= _scanAt) Scan();
        Look();
    }

    // Looks for the world's group of excavators; not found, it tries again ScanSeconds later.
    private void Scan()
    {
        // The saved excavators are read once a game, before the group is looked for.
        _saved ??= Read();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        var group = GameObject.Find(GroupName);
        ModLog.Trace($"Excavator search: group '{GroupName}' {(group != null ? "found" : "not found")}, search cost {clock.Elapsed.TotalMilliseconds:0.0} ms");
        if (group == null)
        {
            _scanAt = Time.time + Plugin.ScanSeconds.Value;
            return;
        }
        _group = group.transform;
        Restore();
        // The excavators the game loaded before the group was found are made drivable now; the
        // later ones come through Loaded. A copy of the children, as making one drivable takes it
        // out of the group.
        var loaded = new List<GameObject>();
        for (int i = 0; i < _group.childCount; i++)
            if (_group.GetChild(i).gameObject.activeInHierarchy) loaded.Add(_group.GetChild(i).gameObject);
        ModLog.Trace($"Excavator search: {_group.childCount} excavators found, {loaded.Count} loaded near the player");
        foreach (var model in loaded) Loaded(model);
    }

    // The game left: the vehicles went with its scene, so only the lists are emptied.
    private void Left()
    {
        _inGame = false;
        _group = null;
        _saved = null;
        foreach (var d in _made) d.Sounds.Stop();
        _made.Clear();
        ModLog.Trace("Excavator: game left, the next game searches again");
    }

    /// <summary>
    /// The game has loaded an object near the player. One of the group's excavators is made
    /// drivable unless [General] Enabled is off; anything else is not ours.
    /// </summary>
    internal static void Loaded(GameObject model)
    {
        var self = _instance;
        if (self == null || self._group == null || model == null || model.transform.parent != self._group) return;
        if (!Plugin.Enabled.Value)
        {
            ModLog.Trace($"Excavator '{model.name}' stays scenery ([General] Enabled off)");
            return;
        }
        try { self.MakeDrivable(model.transform); }
        catch (Exception e) { Plugin.Logger.LogError($"Excavator '{model.name}' not made drivable: {e.Message}"); }
    }

    // A hidden golf cart is put under the model and carries it; the model gets its collision
    // shape, seats, prompts, damage zones, contact triggers, map icon, pose rig and fear.
    private Drivable MakeDrivable(Transform model)
    {
        if (_cartPrefab == null) _cartPrefab = CartPrefab();
        if (_cartPrefab == null)
        {
            ModLog.Once("cart prefab", "Excavator: the game's golf cart was not found, the excavators stay scenery", BepInEx.Logging.LogLevel.Error);
            return null;
        }
        string key = Key(model);
        // The prefab is kept inactive, so the copy is switched on to live in the world.
        var cart = Instantiate(_cartPrefab.gameObject, model.position, model.rotation).GetComponent<GolfCartController>();
        cart.name = "DrivableExcavator " + model.name;
        cart.gameObject.SetActive(true);
        // The golf cart's own body is hidden before the model is set on it, so only its own
        // renderers are switched off.
        foreach (var renderer in cart.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
        // The model sits on the cart with the [Model] offsets: OffsetY 0.5 lifts it half a metre,
        // Yaw 90 turns its boom to the cart's right.
        model.SetParent(cart.transform, false);
        model.localPosition = new Vector3(Plugin.ModelX.Value, Plugin.ModelY.Value, Plugin.ModelZ.Value);
        model.localRotation = Quaternion.Euler(0f, Plugin.ModelYaw.Value, 0f);

        var d = new Drivable { Cart = cart, Model = model, Key = key, NetId = NetId(key) };
        foreach (var c in model.GetComponentsInChildren<Collider>(true))
            if (!c.isTrigger && c.enabled) d.Boxes.Add(c);
        d.Shapes = Plugin.ModelCollides.Value ? Fittings.Shapes(model) : new List<Fittings.Shape>();
        d.Contact = Fittings.Fit(cart, model, d.Shapes, out d.Seating, d.Zones);
        d.Rig = new ModelRig(model);
        d.Near = Reach(d.Rig);
        if (Plugin.ScareCreatures.Value) d.Fear = Fittings.Fear(model);
        d.Screen = CabScreen.Make(d.Seating?.Cab);
        d.Belts = TrackBelt.For(cart.transform, model);

        // The golf cart's own physics, kept so that every tuning starts from them.
        var body = cart._rigidbody;
        d.Mass = body.mass;
        d.Force = cart._motorForce;
        d.Brake = cart._brakeForce;
        d.Push = cart._pushImpulse;
        d.MaxSpeed = cart._maxSpeed;
        d.CenterOfMass = body.centerOfMass;
        var wheels = Wheels(cart);
        d.Wheels = new (Vector3, JointSpring)[wheels.Length];
        for (int i = 0; i < wheels.Length; i++) d.Wheels[i] = (wheels[i].center, wheels[i].suspensionSpring);
        Tune(d);
        _made.Add(d);
        ModLog.Trace($"Excavator vehicle created for '{key}' (network id {d.NetId}) at {cart.transform.position}, {_made.Count} drivable");
        return d;
    }

    // The game's golf cart prefab: the one golf cart that is not in the world.
    private static GolfCartController CartPrefab()
    {
        foreach (var cart in Resources.FindObjectsOfTypeAll<GolfCartController>())
            if (!cart.gameObject.activeInHierarchy && cart.transform.parent == null) return cart;
        return null;
    }

    private static WheelCollider[] Wheels(GolfCartController cart) =>
        new[] { cart._frontLeftWheelCollider, cart._frontRightWheelCollider, cart._rearLeftWheelCollider, cart._rearRightWheelCollider };

    // The physics of [Physics] on one excavator, always from the golf cart's own values, so tuning
    // again gives the same result.
    private static void Tune(Drivable d)
    {
        var cart = d.Cart;
        var body = cart._rigidbody;
        float factor = Plugin.MassFactor.Value;
        // With MassFactor 20 the 1000 kg cart weighs 20000 kg; its pull grows with the weight and
        // PowerFactor, its brakes with the weight, so its speed stays.
        body.mass = d.Mass * factor;
        cart._motorForce = d.Force * factor * Plugin.PowerFactor.Value;
        cart._brakeForce = d.Brake * factor;
        // The weight centre moves down by CenterOfMassY: -1.2 puts it 1.2 m under the cart's own.
        body.centerOfMass = d.CenterOfMass + new Vector3(0f, Plugin.CenterOfMassY.Value, 0f);
        // A push by hand gives the golf cart's push, shared out over the new weight: HandPush 1 on
        // 20000 kg gives 3000 / 20000 = 0.15 m/s.
        cart._pushImpulse = d.Push * Plugin.HandPush.Value;
        var wheels = Wheels(cart);
        var tracks = d.Seating?.TrackBox;
        for (int i = 0; i < wheels.Length; i++)
        {
            var (center, spring) = d.Wheels[i];
            // The springs carry the weight and hold back rocking as much as on the golf cart:
            // stiffness with the weight, damping also times SuspensionDamping.
            spring.spring *= factor;
            spring.damper *= factor * Plugin.Damping.Value;
            wheels[i].suspensionSpring = spring;
            // WheelSpread moves each wheel from its own place toward the corner of the tracks on
            // its side: 0.85 of the way from x 0.65 to 1.4 is 1.29.
            if (tracks is Bounds box)
            {
                var corner = new Vector3(center.x < 0f ? box.min.x : box.max.x, center.y, center.z < 0f ? box.min.z : box.max.z);
                wheels[i].center = Vector3.Lerp(center, corner, Plugin.WheelSpread.Value);
            }
        }
        ModLog.Trace($"Excavator physics tuned: '{d.Model.name}' {body.mass:0} kg, pull {cart._motorForce:0} N, hand push {cart._pushImpulse / body.mass:0.00} m/s");
    }

    /// <summary>Places the passengers of every drivable excavator again, after a [Seat] Passenger setting changed.</summary>
    internal static void PlacePassengers()
    {
        foreach (var d in Made) Fittings.PlacePassengers(d.Seating);
    }

    /// <summary>Tunes the physics of every drivable excavator again, after [Physics] HandPush changed.</summary>
    internal static void Retune()
    {
        foreach (var d in Made) Tune(d);
    }

    // The game tells the mod each time it has loaded an object near the player.
    [HarmonyPatch(typeof(Sons.Environment.ProximityStreamer), nameof(Sons.Environment.ProximityStreamer.Loaded))]
    private static class LoadedPatch
    {
        private static void Postfix(GameObject item) => Loaded(item);
    }
}
