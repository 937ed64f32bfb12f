// Stand-in for UnityEngine's Bounds, not the real engine: an axis-aligned box kept as a centre and
// half-size (extents), as Unity's.

namespace UnityEngine;

public struct Bounds
{
    private Vector3 m_Center;
    private Vector3 m_Extents;

    public Bounds(Vector3 center, Vector3 size)
    {
        m_Center = center;
        m_Extents = size * 0.5f;
    }

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 extents { get => m_Extents; set => m_Extents = value; }
    public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
    public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
    public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

    private void SetMinMax(Vector3 lo, Vector3 hi)
    {
        m_Extents = (hi - lo) * 0.5f;
        m_Center = lo + m_Extents;
    }

    /// <summary>Grows the box to hold the point.</summary>
    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

    /// <summary>Grows the box to hold the other box.</summary>
    public void Encapsulate(Bounds bounds)
    {
        Encapsulate(bounds.center - bounds.extents);
        Encapsulate(bounds.center + bounds.extents);
    }

    /// <summary>Whether the point is inside or on the box.</summary>
    public bool Contains(Vector3 point)
    {
        Vector3 lo = min, hi = max;
        return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y
            && point.z >= lo.z && point.z <= hi.z;
    }

    /// <summary>Whether the two boxes overlap or touch.</summary>
    public bool Intersects(Bounds bounds)
    {
        Vector3 a0 = min, a1 = max, b0 = bounds.min, b1 = bounds.max;
        return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
    }

    /// <summary>The point of the box nearest the given one; the point itself when it is inside.</summary>
    public Vector3 ClosestPoint(Vector3 point)
    {
        Vector3 lo = min, hi = max;
        return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y),
                           Mathf.Clamp(point.z, lo.z, hi.z));
    }
}
