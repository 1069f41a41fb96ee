// Stand-in for the LZ4 plugin (global class LZ4): hands the work on to the served K4os.Compression.LZ4 block codec.
// With includeSize / useFullBuffer the buffer starts with the uncompressed length (4 bytes, little-endian).
using System;
using K4os.Compression.LZ4;

public static class LZ4
{
    public static bool compressBuffer(byte[] inBuffer, ref byte[] outBuffer, int level, bool includeSize)
    {
        if (inBuffer == null) return false;
        try
        {
            int head = includeSize ? 4 : 0;
            var target = new byte[head + LZ4Codec.MaximumOutputSize(inBuffer.Length)];
            var lz4Level = level < 3 ? LZ4Level.L00_FAST : (LZ4Level)Math.Min(level, 12);
            int written = LZ4Codec.Encode(inBuffer, 0, inBuffer.Length, target, head, target.Length - head, lz4Level);
            if (written < 0 || (written == 0 && inBuffer.Length > 0)) return false;
            if (includeSize) BitConverter.TryWriteBytes(target.AsSpan(0, 4), inBuffer.Length);
            Array.Resize(ref target, head + written);
            outBuffer = target;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool decompressBuffer(byte[] inBuffer, ref byte[] outBuffer, bool useFullBuffer, int bufferLength = 0)
    {
        if (inBuffer == null) return false;
        try
        {
            int head = 0, size;
            if (useFullBuffer)
            {
                if (inBuffer.Length < 4) return false;
                size = BitConverter.ToInt32(inBuffer, 0);
                head = 4;
            }
            else size = bufferLength > 0 ? bufferLength : outBuffer?.Length ?? 0;
            if (size < 0) return false;
            var target = useFullBuffer || outBuffer == null || outBuffer.Length < size ? new byte[size] : outBuffer;
            int read = LZ4Codec.Decode(inBuffer, head, inBuffer.Length - head, target, 0, size);
            if (read < 0 || (useFullBuffer && read != size)) return false;
            outBuffer = target;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
