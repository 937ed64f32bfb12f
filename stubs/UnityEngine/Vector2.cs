// Stand-in for UnityEngine's Vector2, not the real engine: a pair of floats, for texture
// coordinates and flat distances.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static float Distance(Vector2 a, Vector2 b)
    {
        float dx = a.x - b.x, dy = a.y - b.y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}
