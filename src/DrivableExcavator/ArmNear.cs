using System.Collections.Generic;
using UnityEngine;

namespace DrivableExcavator;

/// <summary>
/// The colliders inside the arm's trigger region, kept up to date by the trigger callbacks.
/// </summary>
public class ArmNear : MonoBehaviour
{
    /// <summary>
    /// Keyed by instance id, so a collider that enters twice is held once.
    /// </summary>
    internal readonly Dictionary<int, Collider> Near = new();

    public ArmNear(nint ptr) : base(ptr) { }

    private void OnTriggerEnter(Collider other) { Near[other.GetInstanceID()] = other; }

    /// <summary>
    /// Adds a collider that was already inside when no enter came for it, without replacing one
    /// already held.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        var id = other.GetInstanceID();
        if (!Near.ContainsKey(id))
        {
            Near[id] = other;
        }
    }

    private void OnTriggerExit(Collider other) { Near.Remove(other.GetInstanceID()); }
}
