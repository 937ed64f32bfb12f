// Stand-in for the game's golf cart (Sons.Gameplay.GolfCartController and its seat prompts), not the
// game's code: the fields the mod reads, seats that players sit in and get out of, the driver's
// controls taken from the game's input each frame, a plain drive (the body kept on the ground by
// its wheels' springs, moved by throttle, steer, hand brake and boost with the cart's mass, force
// and top speed) and its own motor, wheel, bump and reversing sounds.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Sons.Gameplay;

public class GolfCartController : MonoBehaviour
{
    public WheelCollider _frontLeftWheelCollider, _frontRightWheelCollider, _rearLeftWheelCollider, _rearRightWheelCollider;
    public Il2CppReferenceArray<Transform> _playerLocatorEnds, _playerLocatorStarts, _disconnectPlayerLocators;
    public Il2CppReferenceArray<GolfCartSeatInteraction> _playerInteractions;
    public Transform _steeringWheelCtrl;
    public Il2CppSystem.Collections.Generic.List<GameObject> _enemyKnockdownDamageColliders, _smallDamageColliders,
        _playerKnockdownDamageColliders, _playerSmallDamageColliders;
    public GameObject _bushBreakerObject;
    public Rigidbody _rigidbody;
    /// <summary>Pulling force at full throttle, newtons; the top speed, m/s; the speed a push by hand gives, m/s times the cart's mass.</summary>
    public float _motorForce = 6000f, _maxSpeed = 14f, _boostFactor = 1.3f, _brakeForce = 8000f, _pushImpulse = 3000f;
    public int _driverSlot;

    /// <summary>The driver's controls, from the game's input while the local player drives: -1 to 1.</summary>
    public float _throttleInput, _steerInput;
    public bool _handBrakeInput, _boostInput;
    public FMODUnity.StudioEventEmitter _engineEmitter, _wheelEmitter, _bumpEmitter, _reverseEmitter;

    /// <summary>Who sits in each slot, null where nobody does.</summary>
    public readonly string[] _seatedPlayers = new string[4];

    public int GetDriverSlotIndex() => _driverSlot;

    /// <summary>Puts a player on a seat: at its locator, following it.</summary>
    public bool Sit(int slot, Transform player, string who)
    {
        if (slot < 0 || slot >= _seatedPlayers.Length || _seatedPlayers[slot] != null) return false;
        _seatedPlayers[slot] = who;
        player.SetParent(_playerLocatorEnds[slot], false);
        player.localPosition = Vector3.zero;
        player.localRotation = Quaternion.identity;
        return true;
    }

    /// <summary>Takes a player off a seat and puts him at its get-out locator.</summary>
    public void GetOut(int slot, Transform player)
    {
        _seatedPlayers[slot] = null;
        var to = _playerLocatorStarts[slot];
        player.SetParent(null, false);
        player.position = to.position;
        player.rotation = Quaternion.Euler(0f, to.rotation.eulerAngles.y, 0f);
    }

    // The game's input reaches the cart while the local player sits in the driver's seat.
    private void Update()
    {
        bool driving = TheForest.Utils.LocalPlayer.Transform is Transform player && player.IsChildOf(_playerLocatorEnds[_driverSlot]);
        _throttleInput = driving ? Sons.Input.VehicleInput.Throttle : 0f;
        _steerInput = driving ? Sons.Input.VehicleInput.Steer : 0f;
        _handBrakeInput = driving && Sons.Input.VehicleInput.HandBrake;
        _boostInput = driving && Sons.Input.VehicleInput.Boost;
    }

    // A cart set down on the ground rests there until something moves it.
    private void Awake() => _rigidbody?.Sleep();

    /// <summary>A push by hand: the same impulse on any cart, shared out over its mass.</summary>
    public void PushByHand(Vector3 direction) => _rigidbody.AddForce(direction.normalized * _pushImpulse, ForceMode.Impulse);

    private void FixedUpdate()
    {
        if (_rigidbody == null || _rigidbody.isKinematic) return;
        if (_rigidbody.IsSleeping() && Mathf.Abs(_throttleInput) < 0.01f) return;
        float dt = Time.fixedDeltaTime;
        var t = transform;
        // The wheels' springs: each wheel's lowest point, pressed into the ground, is pushed up at it
        // by its spring (spring times how deep) and its damper (damper times how fast it sinks, at
        // most what stops it there), so the body rests, rocks and tilts on them. E.g. 100000 N/m
        // pressed 0.025 m in pushes 2500 N; 4500 N s/m against 0.1 m/s sinking adds 450 N.
        var terrain = Terrain.activeTerrain;
        var body = _rigidbody;
        var wheels = new[] { _frontLeftWheelCollider, _frontRightWheelCollider, _rearLeftWheelCollider, _rearRightWheelCollider };
        int grounded = 0;
        foreach (var w in wheels)
        {
            var bottom = w.transform.TransformPoint(w.center) - t.up * (w.radius + w.suspensionDistance);
            float depth = (terrain != null ? terrain.SampleHeight(bottom) : 0f) - bottom.y;
            if (depth <= 0f) continue;
            grounded++;
            // the body's mass as felt at this point, less where a push there also turns it
            var arm = Vector3.Cross(bottom - body.worldCenterOfMass, Vector3.up);
            float felt = 1f / (1f / body.mass + arm.sqrMagnitude / body.Inertia);
            float sinking = -body.GetPointVelocity(bottom).y;
            var spring = w.suspensionSpring;
            float damping = Mathf.Clamp(spring.damper * sinking * dt, -felt * Mathf.Abs(sinking), felt * Mathf.Abs(sinking));
            float push = spring.spring * depth * dt + damping;
            if (push > 0f) body.AddForceAtPosition(Vector3.up * push, bottom, ForceMode.Impulse);
        }
        if (grounded == 0) return;
        var v = body.velocity;
        // The drive along the cart's forward: throttle pulls toward the top speed, the hand brake and
        // a released throttle slow it, boost raises the top speed.
        var forward = Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized;
        float speed = Vector3.Dot(v, forward);
        float top = _maxSpeed * (_boostInput ? _boostFactor : 1f);
        float force = 0f;
        if (_handBrakeInput || Mathf.Abs(_throttleInput) < 0.01f) force = -Mathf.Sign(speed) * Mathf.Min(_brakeForce * (_handBrakeInput ? 1f : 0.3f), Mathf.Abs(speed) * _rigidbody.mass / dt);
        else if (Mathf.Abs(speed) < top || Mathf.Sign(speed) != Mathf.Sign(_throttleInput)) force = _throttleInput * _motorForce;
        float newSpeed = speed + force / _rigidbody.mass * dt;
        if (!_handBrakeInput && Mathf.Abs(_throttleInput) >= 0.01f && Mathf.Abs(newSpeed) > top && Mathf.Abs(newSpeed) > Mathf.Abs(speed)) newSpeed = Mathf.Sign(newSpeed) * Mathf.Max(top, Mathf.Abs(speed));
        // sideways slip is taken out by the tyres
        _rigidbody.velocity = forward * newSpeed + Vector3.up * v.y;
        // the front wheels steer: the turn rate follows the speed over the wheelbase
        float wheelbase = _frontLeftWheelCollider != null && _rearLeftWheelCollider != null
            ? Mathf.Max(0.5f, Mathf.Abs(_frontLeftWheelCollider.center.z - _rearLeftWheelCollider.center.z)) : 1.9f;
        float yawRate = newSpeed / wheelbase * Mathf.Tan(_steerInput * 30f * Mathf.Deg2Rad);
        _rigidbody.angularVelocity = Vector3.ProjectOnPlane(_rigidbody.angularVelocity, Vector3.up) + Vector3.up * yawRate;
        // standing still on all its wheels with nothing to move it, it sleeps, as bodies at rest do;
        // the springs' push that holds this step's gravity (9.81 × 0.02 = 0.196 m/s) is no movement
        if (grounded == wheels.Length && Mathf.Abs(newSpeed) < 0.01f && Mathf.Abs(yawRate) < 0.01f && Mathf.Abs(v.y + Physics.gravity.y * dt) < 0.05f && Vector3.ProjectOnPlane(_rigidbody.angularVelocity, Vector3.up).magnitude < 0.01f) _rigidbody.Sleep();
        // its own sounds: the motor while driven, the wheels and bumps while rolling, the beeps backwards
        bool driven = _seatedPlayers[_driverSlot] != null;
        _engineEmitter?.Play(driven);
        _wheelEmitter?.Play(Mathf.Abs(newSpeed) > 0.1f);
        _bumpEmitter?.Play(Mathf.Abs(newSpeed) > 0.1f);
        _reverseEmitter?.Play(newSpeed < -0.1f);
    }
}

/// <summary>A seat's sit prompt: the player near it can use it to sit on that seat.</summary>
public class GolfCartSeatInteraction : MonoBehaviour
{
    public GolfCartController _cart;
    public int _slot;
}
