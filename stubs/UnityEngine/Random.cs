// Stand-in for UnityEngine's Random, not the real engine: Unity's calls over a System.Random that
// a test can seed with InitState, so runs repeat.
namespace UnityEngine;

public static class Random
{
    private static readonly object Gate = new object();
    private static System.Random _rng = new System.Random();

    /// <summary>Restarts the sequence from a seed.</summary>
    public static void InitState(int seed) { lock (Gate) _rng = new System.Random(seed); }

    /// <summary>A float in 0..1.</summary>
    public static float value { get { lock (Gate) return (float)_rng.NextDouble(); } }

    /// <summary>A float from min to max, both included.</summary>
    public static float Range(float minInclusive, float maxInclusive)
        => minInclusive + (maxInclusive - minInclusive) * value;

    /// <summary>An int from min up to but not including max; min itself when they are equal, and
    /// from max (exclusive) to min (inclusive) when max is below min, as Unity.</summary>
    public static int Range(int minInclusive, int maxExclusive)
    {
        lock (Gate)
        {
            if (minInclusive < maxExclusive) return _rng.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return _rng.Next(maxExclusive + 1, minInclusive + 1);
        }
    }
}
