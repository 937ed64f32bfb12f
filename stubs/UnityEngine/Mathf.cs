// Stand-in for UnityEngine's Mathf, not the real engine: float maths with Unity's documented
// behaviour (Sign of 0 is 1, rounding halves to even, Approximately's relative tolerance) and a real
// IEEE 754 half-precision conversion.
using System;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public const float Deg2Rad = PI * 2f / 360f;
    public const float Rad2Deg = 1f / Deg2Rad;
    /// <summary>The smallest float above zero, as Unity's on desktop platforms.</summary>
    public static readonly float Epsilon = float.Epsilon;

    public static float Abs(float f) => Math.Abs(f);

    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

    /// <summary>Current moved towards target by at most maxDelta, never past it.</summary>
    public static float MoveTowards(float current, float target, float maxDelta)
        => Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

    /// <summary>Whether two floats are equal within a millionth of the larger, or 8 times Epsilon near zero.</summary>
    public static bool Approximately(float a, float b)
        => Abs(b - a) < Max(0.000001f * Max(Abs(a), Abs(b)), Epsilon * 8f);

    /// <summary>1 for zero and positive values, -1 for negative ones.</summary>
    public static float Sign(float f) => f >= 0f ? 1f : -1f;

    public static float Acos(float f) => MathF.Acos(f);
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Cos(float f) => (float)Math.Cos(f);
    public static float Tan(float f) => (float)Math.Tan(f);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

    public static float Floor(float f) => (float)Math.Floor(f);
    /// <summary>Rounds to the nearest integer; a half goes to the even one, as Unity's.</summary>
    public static float Round(float f) => (float)Math.Round(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);

    /// <summary>An IEEE 754 binary16 value as a float.</summary>
    public static float HalfToFloat(ushort val)
    {
        int sign = (val >> 15) & 1, exp = (val >> 10) & 0x1F, mant = val & 0x3FF;
        uint bits;
        if (exp == 0x1F) bits = (uint)(sign << 31) | 0x7F800000u | (uint)(mant << 13);   // inf, NaN
        else if (exp != 0) bits = (uint)(sign << 31) | (uint)((exp - 15 + 127) << 23) | (uint)(mant << 13);
        else if (mant == 0) bits = (uint)(sign << 31);                                     // ±0
        else
        {
            // subnormal half: normalise it into a float
            int e = -1;
            do { e++; mant <<= 1; } while ((mant & 0x400) == 0);
            bits = (uint)(sign << 31) | (uint)((127 - 15 - e) << 23) | (uint)((mant & 0x3FF) << 13);
        }
        return BitConverter.Int32BitsToSingle(unchecked((int)bits));
    }

    /// <summary>A float as IEEE 754 binary16 bits, rounded to nearest even; overflow gives infinity.</summary>
    public static ushort FloatToHalf(float val)
    {
        uint f = unchecked((uint)BitConverter.SingleToInt32Bits(val));
        uint sign = (f >> 16) & 0x8000u;
        int exp = (int)((f >> 23) & 0xFF);
        uint mant = f & 0x7FFFFFu;
        if (exp == 0xFF) return (ushort)(sign | 0x7C00u | (mant != 0 ? 0x200u | (mant >> 13) : 0u));
        int e = exp - 127 + 15;
        if (e >= 0x1F) return (ushort)(sign | 0x7C00u);
        if (e <= 0)
        {
            if (e < -10) return (ushort)sign;   // below half the smallest subnormal: ±0
            mant |= 0x800000u;                  // the implicit leading one
            int shift = 14 - e;
            uint half = mant >> shift, rest = mant & ((1u << shift) - 1), mid = 1u << (shift - 1);
            if (rest > mid || (rest == mid && (half & 1) != 0)) half++;
            return (ushort)(sign | half);
        }
        uint h = (uint)(e << 10) | (mant >> 13);
        uint r = mant & 0x1FFFu;
        // rounding may carry into the exponent, up to infinity, which is what IEEE gives
        if (r > 0x1000u || (r == 0x1000u && (h & 1) != 0)) h++;
        return (ushort)(sign | h);
    }
}
