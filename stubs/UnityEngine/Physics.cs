// Stand-in for UnityEngine.Physics and LayerMask, not the real engine: gravity, the pairs of
// colliders told to ignore each other, mesh baking (nothing to cook here) and the layer names.
using System.Collections.Generic;

namespace UnityEngine;

public static class Physics
{
    internal static readonly HashSet<(int, int)> Ignored = new();

    public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

    public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
    {
        var pair = Pair(a, b);
        if (ignore) Ignored.Add(pair); else Ignored.Remove(pair);
    }

    public static bool GetIgnoreCollision(Collider a, Collider b) => Ignored.Contains(Pair(a, b));

    private static (int, int) Pair(Collider a, Collider b)
    {
        int x = a.GetInstanceID(), y = b.GetInstanceID();
        return x < y ? (x, y) : (y, x);
    }

    /// <summary>
    /// How far collider a, placed at posA and rotA, reaches into b at posB and rotB, each taken as
    /// its own box: the deepest corner of a inside b, and the direction out of b's nearest face.
    /// </summary>
    public static bool ComputePenetration(Collider a, Vector3 posA, Quaternion rotA, Collider b, Vector3 posB, Quaternion rotB, out Vector3 direction, out float distance)
    {
        direction = Vector3.zero;
        distance = 0f;
        Bounds boxA = a.LocalBox, boxB = b.LocalBox;
        var toA = Matrix4x4.TRS(posA, rotA, a.transform.lossyScale);
        var fromB = Matrix4x4.TRS(posB, rotB, b.transform.lossyScale).inverse;
        for (int i = 0; i < 8; i++)
        {
            var corner = boxA.center + Vector3.Scale(boxA.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            var inB = fromB.MultiplyPoint3x4(toA.MultiplyPoint3x4(corner)) - boxB.center;
            // the way out of b through its nearest face, and how far
            float best = float.MaxValue;
            var way = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                var unit = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
                float at = Vector3.Dot(inB, unit), half = Vector3.Dot(boxB.extents, unit), left = half - Mathf.Abs(at);
                if (left < best) { best = left; way = unit * (at < 0f ? -1f : 1f); }
            }
            if (best > distance) { distance = best; direction = rotB * way; }
        }
        return distance > 0f;
    }

    /// <summary>Cooks a mesh for its colliders; the stand-in has nothing to cook.</summary>
    public static void BakeMesh(int meshID, bool convex) { }
}

public static class LayerMask
{
    private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Character", "CharacterTrigger", "Terrain", "Prop", "Vehicle" };

    public static int NameToLayer(string name) => System.Array.IndexOf(Names, name);
}
