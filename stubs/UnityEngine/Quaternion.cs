// Stand-in for UnityEngine's Quaternion, not the real engine: rotations with Unity's conventions
// (Euler angles in degrees applied z, then x, then y; LookRotation's +z forward and +y up).
using System;

namespace UnityEngine;

public struct Quaternion
{
    private const float DotTolerance = 0.000001f;

    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    private static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    /// <summary>lhs applied after rhs.</summary>
    public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
        lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
        lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
        lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
        lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

    /// <summary>The point turned by the rotation.</summary>
    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
        // v + 2w (u × v) + 2 u × (u × v), u the vector part
        var u = new Vector3(rotation.x, rotation.y, rotation.z);
        Vector3 t = Vector3.Cross(u, point) * 2f;
        return point + t * rotation.w + Vector3.Cross(u, t);
    }

    /// <summary>A turn of angle degrees about axis; identity for a zero axis.</summary>
    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        if (axis.sqrMagnitude < 1e-20f) return identity;
        Vector3 n = axis / axis.magnitude;
        double half = angle * Mathf.Deg2Rad * 0.5;
        float s = (float)Math.Sin(half);
        return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
    }

    /// <summary>z degrees about z, then x about x, then y about y.</summary>
    public static Quaternion Euler(float x, float y, float z)
        => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    /// <summary>The Euler angles in degrees, each in 0..360, that Euler turns back into this rotation.</summary>
    public Vector3 eulerAngles
    {
        get
        {
            double qx = x, qy = y, qz = z, qw = w;
            double n = qx * qx + qy * qy + qz * qz + qw * qw;
            double s = n > 0 ? 2.0 / n : 0;
            // the needed elements of the rotation matrix R = Ry Rx Rz
            double m02 = s * (qx * qz + qw * qy), m22 = 1 - s * (qx * qx + qy * qy);
            double m12 = s * (qy * qz - qw * qx), m10 = s * (qx * qy + qw * qz), m11 = 1 - s * (qx * qx + qz * qz);
            double m00 = 1 - s * (qy * qy + qz * qz), m20 = s * (qx * qz - qw * qy);
            double cx = Math.Sqrt(m02 * m02 + m22 * m22);
            double ax = Math.Atan2(-m12, cx), ay, az;
            if (cx > 1e-6) { ay = Math.Atan2(m02, m22); az = Math.Atan2(m10, m11); }
            else { ay = Math.Atan2(-m20, m00); az = 0; }   // gimbal lock: only y - z is known
            return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
        }
    }

    private static float Wrap(double radians)
    {
        float d = (float)(radians * (180.0 / Math.PI)) % 360f;
        if (d < 0f) d += 360f;
        return d >= 360f ? 0f : d;
    }

    /// <summary>The rotation whose +z is forward and whose +y is as near upwards as it can be.</summary>
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        Vector3 f = forward.normalized;
        Vector3 r = Vector3.Cross(upwards, f);
        // upwards along forward (or zero): the shortest turn from +z to forward
        if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
        r = r.normalized;
        return FromBasis(r, Vector3.Cross(f, r), f);
    }

    // The rotation whose matrix has these orthonormal columns.
    private static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
    {
        float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
        float trace = m00 + m11 + m22;
        Quaternion q;
        if (trace > 0f)
        {
            float s = Mathf.Sqrt(trace + 1f) * 2f;
            q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
        }
        else if (m00 > m11 && m00 > m22)
        {
            float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
            q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
        }
        else if (m11 > m22)
        {
            float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
            q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
        }
        else
        {
            float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
            q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
        }
        return q.normalized;
    }

    /// <summary>The shortest rotation taking the direction fromDirection to toDirection.</summary>
    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
        Vector3 a = fromDirection.normalized, b = toDirection.normalized;
        if (a == Vector3.zero || b == Vector3.zero) return identity;
        float d = Vector3.Dot(a, b);
        if (d >= 1f - DotTolerance) return identity;
        if (d <= -1f + DotTolerance)
        {
            // opposite: half a turn about any axis across them
            Vector3 axis = Vector3.Cross(Vector3.right, a);
            if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
            return AngleAxis(180f, axis);
        }
        Vector3 c = Vector3.Cross(a, b);
        return new Quaternion(c.x, c.y, c.z, 1f + d).normalized;
    }

    /// <summary>The opposite rotation (the conjugate, for a unit quaternion).</summary>
    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

    /// <summary>The angle in degrees of the turn between two rotations, 0..180.</summary>
    public static float Angle(Quaternion a, Quaternion b)
    {
        float dot = Mathf.Min(Mathf.Abs(Dot(a, b)), 1f);
        return dot > 1f - DotTolerance ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
    }

    /// <summary>This quaternion at length 1; identity if it is zero.</summary>
    public Quaternion normalized
    {
        get
        {
            float m = Mathf.Sqrt(Dot(this, this));
            return m < Mathf.Epsilon ? identity : new Quaternion(x / m, y / m, z / m, w / m);
        }
    }
}
