/*
 * Packs a direction vector into 16 bits and back, and converts vectors, floats and bytes to
 * half-float or byte forms. A direction keeps its three component signs in the top three bits and
 * two folded magnitudes below them, scaled so the three sum to 126. The third magnitude is rebuilt
 * as 126 minus the other two. Both direction methods first call InitializeConstants, which fills a
 * shared table once with the reciprocal length of every stored pattern, so decompression reaches
 * unit length with one multiply.
 */
using System;
using Unity.Collections;
using UnityEngine;
public class JALVIRIOCompression
{
    /// <summary>
    /// Compresses a unit vector3 to ushort using JALVIRIO (http://cescg.org/wp-content/uploads/2018/04/Cigolle-Survey-of-Efficient-Representations-for-Independent-Unit-Vectors-2014.pdf)
    /// </summary>
    public static ushort CompressDirectionVectorToUInt16(Vector3 directionVector)
    {
        InitializeConstants();
        Vector3 input = directionVector;
        ushort output = 0;

        if (input.x < 0)
        {
            output |= XSIGN_MASK;
            input.x = -input.x;
        }

        if (input.y < 0)
        {
            output |= YSIGN_MASK;
            input.y = -input.y;
        }

        if (input.z < 0)
        {
            output |= ZSIGN_MASK;
            input.z = -input.z;
        }

        // Scales the absolute components so they sum to 126, and truncation keeps U + V at 126 or
        // less. For (1, 0, 0) the scaler is 126, U = 126 and V = 0.
        float scaler = 126.0f / (input.x + input.y + input.z);

        long U = (long)(input.x * scaler);
        long V = (long)(input.y * scaler);

        // A U of 64 or more is folded to 127 - U so it fits six bits, and a folded pair then sums
        // to 128 or more, which the decoder detects. For example, U = 126 and V = 0 become U = 1
        // and V = 127, stored as (1 << 7) | 127 = 255.
        if (U >= (1 << 6))
        {
            U = (127 - U);
            V = (127 - V);
        }

        output |= (ushort)(U << 7);
        output |= (ushort)V;

        return output;
    }


    /// <summary>
    /// Decompresses a ushort to a Vector3 using JALVIRIO decompression.
    /// </summary>
    public static Vector3 DecompressDirectionVectorFromUInt16(ushort direction)
    {
        InitializeConstants();
        Vector3 output = new Vector3();
        // TOP_MASK covers bits 7 to 12 (8064 is 0x1F80), so U is 0 to 63 and V is 0 to 127.
        long U = (direction & TOP_MASK) >> 7;
        long V = (direction & BOTTOM_MASK);

        // Unfolded pairs sum to 126 at most, so this test undoes exactly the encoder's fold. For
        // 255, U = 1 and V = 127 give 128, which unfolds to U = 126 and V = 0.
        if (U + V >= (1 << 7) - 1)
        {
            U = 127 - U;
            V = 127 - V;
        }

        // SIGN_MASK is the three sign masks combined (0x8000 + 0x4000 + 0x2000 = 57344), so the
        // index stays below 8192, the table size. Entry 255 is 1/126, so the example decodes to
        // (1, 0, 0).
        float scale = mUVAdjustment[direction & ~SIGN_MASK];

        output.x = scale * U;
        output.y = scale * V;
        output.z = scale * (126 - U - V);

        if ((direction & XSIGN_MASK) == XSIGN_MASK)
        {
            output.x = -output.x;
        }
        if ((direction & YSIGN_MASK) == YSIGN_MASK)
        {
            output.y = -output.y;
        }
        if ((direction & ZSIGN_MASK) == ZSIGN_MASK)
        {
            output.z = -output.z;
        }

        return output;
    }
    static bool InitializedConstants = false;
    const int TOP_MASK = 8064;
    const int BOTTOM_MASK = 127;
    const int SIGN_MASK = 57344;
    const int XSIGN_MASK = 0x8000;
    const int YSIGN_MASK = 0x4000;
    const int ZSIGN_MASK = 0x2000;
    const float Inv255 = 1 / 255f;

    /// <summary>
    /// Holds one entry per 13-bit pattern without signs (ZSIGN_MASK = 8192).
    /// </summary>
    static float[] mUVAdjustment = new float[ZSIGN_MASK];

    static void InitializeConstants()
    {
        if (!InitializedConstants)
        {
            InitializedConstants = true;
            // Applies the decoder's unfold rule, so each entry is 1 / |(U, V, 126 - U - V)| for
            // the values the decoder rebuilds. Pattern 0 gives (0, 0, 126) and 1/126.
            for (int storedValue = 0; storedValue < ZSIGN_MASK; ++storedValue)
            {
                long U = (storedValue >> 7);
                long V = (storedValue & BOTTOM_MASK);
                if (U + V >= 127)
                {
                    U = 127 - U;
                    V = 127 - V;
                }

                float fU = U;
                float fV = V;
                float fW = 126 - U - V;
                mUVAdjustment[storedValue] = 1.0f / Mathf.Sqrt(fV * fV + fW * fW + fU * fU);
            }
        }
    }

    /// <summary>
    /// Sets the half-float at the given offset in bytes
    /// </summary>
    public static void FloatToHalf(float inputFloat, ref byte[] bytes, int offset)
    {
        // BitConverter writes the half's two bytes in machine byte order, and
        // DecompressVector3From6Bytes reads them back the same way.
        byte[] converted = System.BitConverter.GetBytes(Mathf.FloatToHalf(inputFloat));
        bytes[offset    ] = converted[0];
        bytes[offset + 1] = converted[1];
    }

    /// <summary>
    /// Compresses the x, y, and z components of the given vector down to 16 bits each (48 bits total)
    /// </summary>
    public static byte[] CompressVector3To6Bytes(Vector3 vec)
    {
        byte[] output = new byte[6];
        
        ushort x = Mathf.FloatToHalf(vec.x);
        ushort y = Mathf.FloatToHalf(vec.y);
        ushort z = Mathf.FloatToHalf(vec.z);

        // Places x at bytes 0-1, y at 2-3 and z at 4-5, the layout DecompressVector3From6Bytes
        // expects.
        Array.Copy(System.BitConverter.GetBytes(x), 0, output, 0, 2);
        Array.Copy(System.BitConverter.GetBytes(y), 0, output, 2, 2);
        Array.Copy(System.BitConverter.GetBytes(z), 0, output, 4, 2);

        return output;
    }

    /// <summary>
    /// Uses the same layout, but toArray needs six bytes free from offset.
    /// </summary>
    public static void CompressVector3To6Bytes(Vector3 vec, ref byte[] toArray, int offset = 0)
    {
        ushort x = Mathf.FloatToHalf(vec.x);
        ushort y = Mathf.FloatToHalf(vec.y);
        ushort z = Mathf.FloatToHalf(vec.z);

        Array.Copy(System.BitConverter.GetBytes(x), 0, toArray, offset, 2);
        Array.Copy(System.BitConverter.GetBytes(y), 0, toArray, offset + 2, 2);
        Array.Copy(System.BitConverter.GetBytes(z), 0, toArray, offset + 4, 2);
    }

    public static void CompressVector3To3UShorts(Vector3 vec, ref NativeArray<ushort> data, int offset)
    {
        
        data[offset] = Mathf.FloatToHalf(vec.x);
        data[offset + 1] = Mathf.FloatToHalf(vec.y);
        data[offset + 2] = Mathf.FloatToHalf(vec.z);
    }


    public static Vector3 DecompressVector3From6Bytes(byte[] bytes, int offset)
    {
        return new Vector3(Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, offset)), 
                           Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, offset + 2)),
                           Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, offset + 4)));
    }

    public static Vector3 DecompressVector3From3UShorts(ref NativeArray<ushort> data, int offset)
    {
        return new Vector3(Mathf.HalfToFloat(data[offset]),
                           Mathf.HalfToFloat(data[offset + 1]),
                           Mathf.HalfToFloat(data[offset + 2]));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static byte Float01ToByte(float inputFloat)
    {
        // Maps 0..1 to 0..255, rounding to nearest: 0.5 gives 127.5 + 0.5 = 128. Above 1 the byte
        // cast wraps in an unchecked context, so 1.1 gives 281, which becomes 25.
        return (byte)Mathf.FloorToInt(inputFloat * (255.0f) + 0.5f);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static byte Float01ToByteFast(float inputFloat)
    {
        // The cast truncates toward zero, which equals the floor for non-negative input.
        return (byte)(inputFloat * (255.0f) + 0.5f);
    }

    public static float ByteToFloat01(byte inputByte)
    {
        // Reverses Float01ToByte, so 128 gives about 0.502.
        return inputByte * Inv255;
    }

    public static bool BitSet(byte data, int bit)
    {
        // Takes bit as a mask, not a bit index: BitSet(5, 4) is true, and a mask with several bits
        // needs all of them set.
        return (data & bit) == bit;
    }
}
