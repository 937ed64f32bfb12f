// Stand-in for UnityEngine.Terrain, not the real engine: a height field given as a function of x and
// z over a square, sampled by SampleHeight; the game's world sets its shape.
using System;

namespace UnityEngine;

public sealed class Terrain : Behaviour
{
    public static Terrain activeTerrain { get; private set; }

    /// <summary>The height of the ground over the terrain's origin at a world x and z.</summary>
    public Func<float, float, float> Height = (_, _) => 0f;
    /// <summary>Half the side of the square it covers, metres.</summary>
    public float HalfSize = 1000f;

    public Terrain() { activeTerrain = this; }

    public float SampleHeight(Vector3 at) => Height(at.x, at.z);

    internal Bounds LocalBox => new Bounds(new Vector3(0, -50, 0), new Vector3(2 * HalfSize, 100f, 2 * HalfSize));
}
