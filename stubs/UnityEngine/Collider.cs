// Stand-in for UnityEngine's colliders, not the real engine: each has world bounds, from which the
// engine loop finds the trigger overlaps (see Engine), and the closest point on them.
using System;

namespace UnityEngine;

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

    /// <summary>The world box around the collider's local box.</summary>
    public Bounds bounds
    {
        // Bounds are computed even when the collider is disabled or its object inactive; Unity
        // gives an empty box in that case.
        get
        {
            var local = LocalBox;
            var m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    /// <summary>The collider's box in its own space.</summary>
    internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);

    public Vector3 ClosestPointOnBounds(Vector3 p) => bounds.ClosestPoint(p);
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override Bounds LocalBox => new Bounds(center, size);
}

public class CapsuleCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    /// <summary>
    /// The capsule always runs along the local y axis here; Unity's capsule can also be turned to x
    /// or z.
    /// </summary>
    internal override Bounds LocalBox => new Bounds(center, new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius));
}

public class MeshCollider : Collider
{
    public bool convex { get; set; }
    public Mesh sharedMesh { get; set; }
    internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
}

public class TerrainCollider : Collider
{
    internal override Bounds LocalBox => GetComponent<Terrain>() is Terrain t ? t.LocalBox : base.LocalBox;
}

public struct JointSpring
{
    public float spring, damper;
}

public class WheelCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float suspensionDistance { get; set; } = 0.3f;
    public JointSpring suspensionSpring { get; set; }
    internal override Bounds LocalBox => new Bounds(center, new Vector3(0.2f, 2 * radius, 2 * radius));
}
