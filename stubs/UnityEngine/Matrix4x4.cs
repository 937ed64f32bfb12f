// Stand-in for UnityEngine's Matrix4x4, not the real engine: a 4x4 float matrix whose field mRC is
// row R, column C, acting on column vectors (a point p goes to M·p), as Unity's.

namespace UnityEngine;

public struct Matrix4x4
{
    // declared column by column, as Unity stores them
    public float m00, m10, m20, m30;
    public float m01, m11, m21, m31;
    public float m02, m12, m22, m32;
    public float m03, m13, m23, m33;

    /// <summary>
    /// Any index other than 0 to 14, negative or above 15 included, reads m33; Unity's public
    /// indexer throws for an index outside 0 to 15.
    /// </summary>
    private float Get(int i) => i switch
    {
        0 => m00, 1 => m10, 2 => m20, 3 => m30, 4 => m01, 5 => m11, 6 => m21, 7 => m31,
        8 => m02, 9 => m12, 10 => m22, 11 => m32, 12 => m03, 13 => m13, 14 => m23, _ => m33,
    };

    /// <summary>
    /// As with Get, any index other than 0 to 14 writes m33 rather than failing.
    /// </summary>
    private void Set(int i, float v)
    {
        switch (i)
        {
            case 0: m00 = v; break; case 1: m10 = v; break; case 2: m20 = v; break; case 3: m30 = v; break;
            case 4: m01 = v; break; case 5: m11 = v; break; case 6: m21 = v; break; case 7: m31 = v; break;
            case 8: m02 = v; break; case 9: m12 = v; break; case 10: m22 = v; break; case 11: m32 = v; break;
            case 12: m03 = v; break; case 13: m13 = v; break; case 14: m23 = v; break; default: m33 = v; break;
        }
    }

    /// <summary>Translation times rotation times scale: scales, then rotates, then moves.</summary>
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
        float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
        float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
        return new Matrix4x4
        {
            m00 = (1f - 2f * (yy + zz)) * s.x, m01 = 2f * (xy - wz) * s.y, m02 = 2f * (xz + wy) * s.z, m03 = pos.x,
            m10 = 2f * (xy + wz) * s.x, m11 = (1f - 2f * (xx + zz)) * s.y, m12 = 2f * (yz - wx) * s.z, m13 = pos.y,
            m20 = 2f * (xz - wy) * s.x, m21 = 2f * (yz + wx) * s.y, m22 = (1f - 2f * (xx + yy)) * s.z, m23 = pos.z,
            m33 = 1f,
        };
    }

    public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
    {
        var r = new Matrix4x4();
        for (int row = 0; row < 4; row++)
            for (int col = 0; col < 4; col++)
            {
                float sum = 0f;
                for (int k = 0; k < 4; k++) sum += lhs.Get(row + k * 4) * rhs.Get(k + col * 4);
                r.Set(row + col * 4, sum);
            }
        return r;
    }

    /// <summary>The inverse; all zeros when the matrix cannot be inverted.</summary>
    public Matrix4x4 inverse
    {
        get
        {
            var a = new double[16];
            for (int i = 0; i < 16; i++) a[i] = Get(i);   // a[row + 4*col]
            double A(int r, int c) => a[r + 4 * c];
            // cofactors by 2x2 sub-determinants of the top and bottom row pairs
            double s0 = A(0, 0) * A(1, 1) - A(1, 0) * A(0, 1), s1 = A(0, 0) * A(1, 2) - A(1, 0) * A(0, 2);
            double s2 = A(0, 0) * A(1, 3) - A(1, 0) * A(0, 3), s3 = A(0, 1) * A(1, 2) - A(1, 1) * A(0, 2);
            double s4 = A(0, 1) * A(1, 3) - A(1, 1) * A(0, 3), s5 = A(0, 2) * A(1, 3) - A(1, 2) * A(0, 3);
            double c5 = A(2, 2) * A(3, 3) - A(3, 2) * A(2, 3), c4 = A(2, 1) * A(3, 3) - A(3, 1) * A(2, 3);
            double c3 = A(2, 1) * A(3, 2) - A(3, 1) * A(2, 2), c2 = A(2, 0) * A(3, 3) - A(3, 0) * A(2, 3);
            double c1 = A(2, 0) * A(3, 2) - A(3, 0) * A(2, 2), c0 = A(2, 0) * A(3, 1) - A(3, 0) * A(2, 1);
            double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            if (det == 0 || double.IsNaN(det)) return new Matrix4x4();
            double k = 1 / det;
            var r = new Matrix4x4();
            void R(int row, int col, double v) => r.Set(row + 4 * col, (float)(v * k));
            R(0, 0, A(1, 1) * c5 - A(1, 2) * c4 + A(1, 3) * c3);
            R(0, 1, -A(0, 1) * c5 + A(0, 2) * c4 - A(0, 3) * c3);
            R(0, 2, A(3, 1) * s5 - A(3, 2) * s4 + A(3, 3) * s3);
            R(0, 3, -A(2, 1) * s5 + A(2, 2) * s4 - A(2, 3) * s3);
            R(1, 0, -A(1, 0) * c5 + A(1, 2) * c2 - A(1, 3) * c1);
            R(1, 1, A(0, 0) * c5 - A(0, 2) * c2 + A(0, 3) * c1);
            R(1, 2, -A(3, 0) * s5 + A(3, 2) * s2 - A(3, 3) * s1);
            R(1, 3, A(2, 0) * s5 - A(2, 2) * s2 + A(2, 3) * s1);
            R(2, 0, A(1, 0) * c4 - A(1, 1) * c2 + A(1, 3) * c0);
            R(2, 1, -A(0, 0) * c4 + A(0, 1) * c2 - A(0, 3) * c0);
            R(2, 2, A(3, 0) * s4 - A(3, 1) * s2 + A(3, 3) * s0);
            R(2, 3, -A(2, 0) * s4 + A(2, 1) * s2 - A(2, 3) * s0);
            R(3, 0, -A(1, 0) * c3 + A(1, 1) * c1 - A(1, 2) * c0);
            R(3, 1, A(0, 0) * c3 - A(0, 1) * c1 + A(0, 2) * c0);
            R(3, 2, -A(3, 0) * s3 + A(3, 1) * s1 - A(3, 2) * s0);
            R(3, 3, A(2, 0) * s3 - A(2, 1) * s1 + A(2, 2) * s0);
            return r;
        }
    }

    /// <summary>A point through the rotation, scale and translation only (no projection).</summary>
    public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(
        m00 * point.x + m01 * point.y + m02 * point.z + m03,
        m10 * point.x + m11 * point.y + m12 * point.z + m13,
        m20 * point.x + m21 * point.y + m22 * point.z + m23);

    /// <summary>A direction through the rotation and scale only.</summary>
    public Vector3 MultiplyVector(Vector3 vector) => new Vector3(
        m00 * vector.x + m01 * vector.y + m02 * vector.z,
        m10 * vector.x + m11 * vector.y + m12 * vector.z,
        m20 * vector.x + m21 * vector.y + m22 * vector.z);
}
