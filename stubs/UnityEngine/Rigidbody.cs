// Stand-in for UnityEngine.Rigidbody, not the real engine: a body with mass, velocity and spin that
// the engine's physics step moves, and forces gathered until that step.
namespace UnityEngine;

public sealed class Rigidbody : Component
{
    private Vector3 _force, _torque, _velocity, _spin;
    private bool _asleep;

    public float mass { get; set; } = 1f;
    // A change of velocity wakes a sleeping body.
    public Vector3 velocity { get => _velocity; set { _asleep &= value == _velocity; _velocity = value; } }
    public Vector3 angularVelocity { get => _spin; set { _asleep &= value == _spin; _spin = value; } }
    public Vector3 centerOfMass { get; set; }
    public bool isKinematic { get; set; }
    public bool useGravity { get; set; } = true;
    public float drag { get; set; }
    public float angularDrag { get; set; } = 0.05f;
    public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

    /// <summary>Stops the body until something moves it again.</summary>
    public void Sleep()
    {
        _velocity = _spin = Vector3.zero;
        _asleep = true;
    }

    public bool IsSleeping() => _asleep;

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        _asleep &= force == Vector3.zero;
        if (mode == ForceMode.Impulse) velocity += force / mass;
        else if (mode == ForceMode.VelocityChange) velocity += force;
        else if (mode == ForceMode.Acceleration) _force += force * mass;
        else _force += force;
    }

    public void AddForceAtPosition(Vector3 force, Vector3 at, ForceMode mode = ForceMode.Force)
    {
        AddForce(force, mode);
        var torque = Vector3.Cross(at - worldCenterOfMass, force);
        if (mode == ForceMode.Impulse) angularVelocity += torque / Inertia;
        else _torque += torque;
    }

    public Vector3 GetPointVelocity(Vector3 at) => velocity + Vector3.Cross(angularVelocity, at - worldCenterOfMass);

    /// <summary>A body's resistance to turning, the same about every axis: its mass 4 m from the centre.</summary>
    public float Inertia => mass * 16f;

    /// <summary>One physics step: gathered forces and gravity change the velocity, the velocity moves the body.</summary>
    internal void Step(float dt)
    {
        if (isKinematic || _asleep) { _force = _torque = Vector3.zero; return; }
        velocity += ((useGravity ? Physics.gravity * mass : Vector3.zero) + _force) / mass * dt;
        velocity *= 1f / (1f + drag * dt);
        angularVelocity += _torque / Inertia * dt;
        angularVelocity *= 1f / (1f + angularDrag * dt);
        _force = _torque = Vector3.zero;
        transform.position += velocity * dt;
        float turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
        if (turn > 0f) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity.normalized) * transform.rotation;
        // The ground holds the body up: its lowest collider rests on the terrain (a body on wheels
        // is held by them).
        var terrain = Terrain.activeTerrain;
        if (GetComponentInChildren<WheelCollider>(true) != null) return;
        float low = float.MaxValue;
        foreach (var c in GetComponentsInChildren<Collider>())
            if (!c.isTrigger && c.enabled && c is not TerrainCollider) low = Mathf.Min(low, c.bounds.min.y);
        float under = terrain != null && low < float.MaxValue ? terrain.SampleHeight(transform.position) - low : 0f;
        if (under > 0f)
        {
            transform.position += Vector3.up * under;
            if (velocity.y < 0f) velocity = new Vector3(velocity.x, 0f, velocity.z);
        }
    }
}

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
