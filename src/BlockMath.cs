/*
 * Static helpers for voxel math. They pack a float in [0, 1) into four channels and read it back,
 * map axis-aligned unit normals to the face indices 0, 5, 10, 15, 20 and 25, compute a drag-based
 * terminal velocity, and floor a vector per component. The int, Vector2 and tangent fields repeat
 * those face indices and hold per-face constants, so callers can use them directly.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

public static class BlockMath
{
    public const float Epsilon = 1e-45f;

    public const float ByteRangeToFloat = 255f;
    public const float FloatToByteRange = 1f / ByteRangeToFloat;
    /// <summary>
    /// 255 &lt;&lt; 8 is 65280, a mask keeping bits 8 through 15; 1023 &lt;&lt; 6 below is 65472,
    /// keeping bits 6 through 15.
    /// </summary>
    public const int AndToZoneSpaceXZ = 255 << 8;
    public const int AndToZoneSpaceY = 1023 << 6;
    private const float RGBAToFloatZConst = 1.53787e-05f;
    private const float RGBAToFloatWConst = 6.2273724e-09f;

    /// <summary>
    /// Components are compared exactly, so only unit normals along an axis match; anything else,
    /// including the zero vector, falls through to 25. For (0, -1, 0) both x tests fail and y == -1
    /// returns 15.
    /// </summary>
    public static int IndexOfNormalDirection(Vector3 normal)
    {
        if (normal.x == 1) return 0;
        if (normal.x == -1) return 5;
        if (normal.y == 1) return 10;
        if (normal.y == -1) return 15;
        if (normal.z == 1) return 20;
        return 25;
    }

    public static float CalculateTerminalVelocity(float objectMass, float dragCoefficient, float projectedArea)
    {
        const float g = 9.81f;
        const float airDensity = 1.18f;
        // Computes v = sqrt(2mg / (rho A Cd)); mass 1, drag 1 and area 1 give sqrt(19.62 / 1.18),
        // about 4.08. A zero area or drag coefficient divides by zero in float and yields
        // infinity.
        return Mathf.Sqrt((2f * objectMass * g) / (airDensity * projectedArea * dragCoefficient));
    }

    // https://aras-p.info/blog/2009/07/30/encoding-floats-to-rgba-the-final/
    public static Vector4 FloatToRGBA(float v)
    {
        Vector4 enc = new Vector4(1.0f, 255.0f, 65025.0f, 160581375.0f);
        // Scales v by successive powers of 255 and keeps only the fractional parts, so each
        // channel holds the next base-255 digit of v; v = 1 gives all zeros, so inputs belong in
        // [0, 1).
        enc *= v;
        enc.x = enc.x - Mathf.Floor(enc.x);
        enc.y = enc.y - Mathf.Floor(enc.y);
        enc.z = enc.z - Mathf.Floor(enc.z);
        enc.w = enc.w - Mathf.Floor(enc.w);

        // Each channel drops the share carried by the next channel, so no part of v is counted
        // twice; for v = 0.5, x goes from 0.5 to 0.5 - 0.5/255, about 0.498.
        enc.x -= enc.y * FloatToByteRange;
        enc.y -= enc.z * FloatToByteRange;
        enc.z -= enc.w * FloatToByteRange;
        enc.w -= enc.w * FloatToByteRange;

        return enc;
    }

    public static float RGBAToFloat(Vector4 enc)
    {
        // The weights reverse the encode scales, with the y weight 1/255 matching the factor of
        // 255 used for y.
        Vector4 dec = new Vector4(1f, FloatToByteRange, RGBAToFloatZConst, RGBAToFloatWConst);
        return Vector3.Dot(enc, dec);
    }

    public static Vector3 FloorVector3(Vector3 vec)
    {
        // Vector3 is a struct, so the caller's vector is unchanged; negatives floor downward, e.g.
        // -0.5 becomes -1.
        vec.x = Mathf.Floor(vec.x);
        vec.y = Mathf.Floor(vec.y);
        vec.z = Mathf.Floor(vec.z);
        return vec;
    }

    public static Vector3 Vec3Right = new Vector3(1, 0, 0);
    public static Vector3 Vec3Left = new Vector3(-1, 0, 0);
    public static Vector3 Vec3Up = new Vector3(0, 1, 0);
    public static Vector3 Vec3Down = new Vector3(0, -1, 0);
    public static Vector3 Vec3Forward = new Vector3(0, 0, 1);
    public static Vector3 Vec3Back = new Vector3(0, 0, -1);
    public static Vector3 Vec3Zero = new Vector3(0, 0, 0);
    public static Vector3 Vec3One = new Vector3(1, 1, 1);

    // INTS
    public static int IVec3Right = 0;
    public static int IVec3Left = 5;
    public static int IVec3Up = 10;
    public static int IVec3Down = 15;
    public static int IVec3Forward = 20;
    public static int IVec3Back = 25;

    // NORMAL VARIANTS
    public static Vector2 NormalVec2Right = new Vector2(0f, 0);
    /// <summary>
    /// The x component holds that face's IndexOfNormalDirection value as a float, and y is 0.
    /// </summary>
    public static Vector2 NormalVec2Left = new Vector2(5f, 0);
    public static Vector2 NormalVec2Up = new Vector2(10f, 0);
    public static Vector2 NormalVec2Down = new Vector2(15f, 0);
    public static Vector2 NormalVec2Forward = new Vector2(20f, 0);
    public static Vector2 NormalVec2Back = new Vector2(25f, 0);

    // TANGENT VARIANTS
    public static Vector4 Vec4Zero = new Vector4(0, 0, 0, 0);
    public static Vector4 FaceTangentForward = new Vector4(-1, 0, 0, -1);
    public static Vector4 FaceTangentBack = new Vector4(1, 0, 0, -1);
    public static Vector4 FaceTangentUp = new Vector4(-1, 0, 0, -1);
    public static Vector4 FaceTangentDown = new Vector4(-1, 0, 0, -1);
    public static Vector4 FaceTangentRight = new Vector4(0, 0, 1, -1);
    public static Vector4 FaceTangentLeft = new Vector4(0, 0, -1, -1);
}
