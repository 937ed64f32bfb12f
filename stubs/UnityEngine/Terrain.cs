// Stand-in for UnityEngine.Terrain, not the real engine: flat ground at height 0 over a square,
// sampled by SampleHeight.
namespace UnityEngine;

public sealed class Terrain : Behaviour
{
    public static Terrain activeTerrain { get; private set; }

    /// <summary>Half the side of the square it covers, metres.</summary>
    public float HalfSize = 1000f;

    public Terrain() { activeTerrain = this; }

    /// <summary>The height of the ground at a world x and z: 0, as it is flat.</summary>
    public float SampleHeight(Vector3 at) => 0f;

    internal Bounds LocalBox => new Bounds(new Vector3(0, -50, 0), new Vector3(2 * HalfSize, 100f, 2 * HalfSize));
}
