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

    /// <summary>Cooks a mesh for its colliders; the stand-in has nothing to cook.</summary>
    public static void BakeMesh(int meshID, bool convex) { }
}

public static class LayerMask
{
    private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Character", "CharacterTrigger", "Terrain", "Prop", "Vehicle" };

    public static int NameToLayer(string name) => System.Array.IndexOf(Names, name);
    public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
}
