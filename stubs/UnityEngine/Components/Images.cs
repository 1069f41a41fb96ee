// Stand-in for the Unity engine's image codecs (Texture2D.EncodeToPNG/EncodeToJPG/LoadImage): a plain PNG
// (8/16-bit, non-interlaced, via ZLibStream) and baseline JPEG encoder and decoder. Pixel rows run bottom-up as in the engine.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// EncodePng flips the rows to top-down order and gives each row whichever of the five PNG
    /// filters has the smallest sum of magnitudes. It deflates the rows with ZLibStream and writes
    /// IHDR, IDAT and IEND chunks, each with a table-driven CRC. DecodePng collects the chunks,
    /// inflates and unfilters the image row by row, then expands palette, grey and colour samples
    /// to Color32. EncodeJpg turns each 8x8 block into one Y, one Cb and one Cr block without
    /// subsampling. It then quantises with tables scaled by quality and Huffman-codes the DC
    /// differences and AC runs. DecodeJpg walks the markers, decodes scans into per-component
    /// planes, honouring sampling factors and restart intervals, and converts the planes back to
    /// RGB.
    /// </summary>
    internal static class ImageCodec
    {
        // ---------------- PNG ----------------
        static readonly uint[] crcTable = MakeCrcTable();
        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        static uint Crc(byte[] data, int start, int len, uint crc = 0xFFFFFFFFu)
        {
            for (int i = start; i < start + len; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            var all = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) all[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, all, 4, data.Length);
            s.Write(all, 0, all.Length);
            WriteBE(s, Crc(all, 0, all.Length) ^ 0xFFFFFFFFu);
        }

        public static byte[] EncodePng(Color32[] px, int w, int h, bool alpha)
        {
            int bpp = alpha ? 4 : 3, stride = w * bpp;
            var raw = new byte[h * stride];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[(h - 1 - y) * w + x];
                    int o = y * stride + x * bpp;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b;
                    if (alpha) raw[o + 3] = c.a;
                }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                var lines = new byte[5][];
                for (int f = 0; f < 5; f++) { lines[f] = new byte[stride + 1]; lines[f][0] = (byte)f; }
                var sums = new long[5];
                for (int y = 0; y < h; y++)
                {
                    // Adaptive filtering: the filter with the smallest sum of magnitudes wins the row.
                    Array.Clear(sums, 0, 5);
                    int row = y * stride;
                    for (int i = 0; i < stride; i++)
                    {
                        int o = row + i, x = raw[o];
                        int a = i >= bpp ? raw[o - bpp] : 0, b = y > 0 ? raw[o - stride] : 0, c = i >= bpp && y > 0 ? raw[o - stride - bpp] : 0;
                        byte v0 = (byte)x, v1 = (byte)(x - a), v2 = (byte)(x - b), v3 = (byte)(x - ((a + b) >> 1)), v4 = (byte)(x - Paeth(a, b, c));
                        lines[0][i + 1] = v0; lines[1][i + 1] = v1; lines[2][i + 1] = v2; lines[3][i + 1] = v3; lines[4][i + 1] = v4;
                        sums[0] += v0 < 128 ? v0 : 256 - v0; sums[1] += v1 < 128 ? v1 : 256 - v1; sums[2] += v2 < 128 ? v2 : 256 - v2;
                        sums[3] += v3 < 128 ? v3 : 256 - v3; sums[4] += v4 < 128 ? v4 : 256 - v4;
                    }
                    int best = 0;
                    for (int f = 1; f < 5; f++) if (sums[f] < sums[best]) best = f;
                    zs.Write(lines[best], 0, stride + 1);
                }
            }
            var s = new MemoryStream();
            s.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var hdr = new MemoryStream();
            WriteBE(hdr, (uint)w); WriteBE(hdr, (uint)h);
            hdr.Write(new byte[] { 8, (byte)(alpha ? 6 : 2), 0, 0, 0 }, 0, 5);
            Chunk(s, "IHDR", hdr.ToArray());
            Chunk(s, "IDAT", z.ToArray());
            Chunk(s, "IEND", Array.Empty<byte>());
            return s.ToArray();
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static int BE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

        public static bool DecodePng(byte[] d, out Color32[] px, out int w, out int h, out bool alpha)
        {
            try { return DecodePngCore(d, out px, out w, out h, out alpha); }
            catch (Exception) { px = null; w = h = 0; alpha = false; return false; } // a damaged file does not load
        }

        static bool DecodePngCore(byte[] d, out Color32[] px, out int w, out int h, out bool alpha)
        {
            px = null; w = h = 0; alpha = false;
            if (d.Length < 8 || d[0] != 137 || d[1] != 80 || d[2] != 78 || d[3] != 71) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] pal = null, trns = null;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= d.Length;)
            {
                int len = BE(d, p);
                string t = System.Text.Encoding.ASCII.GetString(d, p + 4, 4);
                int o = p + 8;
                if (len < 0 || o + len > d.Length) return false;
                if (t == "IHDR") { w = BE(d, o); h = BE(d, o + 4); depth = d[o + 8]; type = d[o + 9]; interlace = d[o + 12]; }
                else if (t == "PLTE") { pal = new byte[len]; Buffer.BlockCopy(d, o, pal, 0, len); }
                else if (t == "tRNS") { trns = new byte[len]; Buffer.BlockCopy(d, o, trns, 0, len); }
                else if (t == "IDAT") idat.Write(d, o, len);
                else if (t == "IEND") break;
                p = o + len + 4;
            }
            if (w <= 0 || h <= 0 || interlace != 0 || (type == 3 && pal == null)) return false;
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (depth != 8 && depth != 16 && (depth > 8 || channels != 1))) return false;
            int bitsPP = channels * depth, bpp = Math.Max(1, bitsPP / 8), stride = (w * bitsPP + 7) / 8;
            var raw = new byte[h * stride];
            {
                idat.Position = 0;
                using var zs = new ZLibStream(idat, CompressionMode.Decompress);
                var line = new byte[stride + 1];
                for (int y = 0; y < h; y++)
                {
                    int got = 0;
                    while (got < line.Length) { int n = zs.Read(line, got, line.Length - got); if (n <= 0) return false; got += n; }
                    for (int i = 0; i < stride; i++)
                    {
                        int o = y * stride + i;
                        int a = i >= bpp ? raw[o - bpp] : 0, b = y > 0 ? raw[o - stride] : 0, c = i >= bpp && y > 0 ? raw[o - stride - bpp] : 0;
                        int pred = line[0] switch { 0 => 0, 1 => a, 2 => b, 3 => (a + b) >> 1, 4 => Paeth(a, b, c), _ => -1 };
                        if (pred < 0) return false;
                        raw[o] = (byte)(line[i + 1] + pred);
                    }
                }
            }

            alpha = type == 4 || type == 6 || trns != null;
            px = new Color32[w * h];
            int step = depth / 8; // 16-bit samples keep their high byte
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int row = y * stride;
                    int Sample(int ch) => depth >= 8 ? raw[row + (x * channels + ch) * step]
                        : (raw[row + x * depth / 8] >> (8 - depth - (x * depth) % 8)) & ((1 << depth) - 1);
                    byte r, g, b, a = 255;
                    switch (type)
                    {
                        case 3:
                            int idx = Sample(0);
                            r = idx * 3 + 2 < pal.Length ? pal[idx * 3] : (byte)0; g = idx * 3 + 2 < pal.Length ? pal[idx * 3 + 1] : (byte)0; b = idx * 3 + 2 < pal.Length ? pal[idx * 3 + 2] : (byte)0;
                            if (trns != null && idx < trns.Length) a = trns[idx];
                            break;
                        case 0:
                        case 4:
                            int v = Sample(0);
                            if (depth < 8) { if (trns != null && trns.Length >= 2 && v == trns[1]) a = 0; v = v * 255 / ((1 << depth) - 1); }
                            r = g = b = (byte)v;
                            if (type == 4) a = (byte)Sample(1);
                            break;
                        default:
                            r = (byte)Sample(0); g = (byte)Sample(1); b = (byte)Sample(2);
                            if (type == 6) a = (byte)Sample(3);
                            break;
                    }
                    px[(h - 1 - y) * w + x] = new Color32(r, g, b, a);
                }
            return true;
        }

        // ---------------- JPEG (baseline, Huffman) ----------------
        static readonly int[] zigzag = {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };
        static readonly byte[] lumQ = {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
        static readonly byte[] chromQ = {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };
        static readonly byte[] dcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        static readonly byte[] dcVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        static readonly byte[] acBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 125 };
        static readonly byte[] acVals = MakeAcVals();
        static byte[] MakeAcVals()
        {
            // The most frequent (run, size) symbols get the shortest codes; the rest follow in order.
            var v = new System.Collections.Generic.List<byte> {
                0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32,
                0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82 };
            for (int run = 0; run < 16; run++)
                for (int size = 1; size <= 10; size++)
                    if (!v.Contains((byte)(run << 4 | size))) v.Add((byte)(run << 4 | size));
            return v.ToArray();
        }

        static (int[] code, int[] len) HuffCodes(byte[] bits, byte[] vals)
        {
            var code = new int[256]; var len = new int[256];
            int c = 0, k = 0;
            for (int l = 1; l <= 16; l++)
            {
                for (int i = 0; i < bits[l - 1]; i++) { code[vals[k]] = c++; len[vals[k]] = l; k++; }
                c <<= 1;
            }
            return (code, len);
        }

        sealed class BitWriter
        {
            public readonly MemoryStream s = new MemoryStream();
            int acc, n;
            public void Put(int code, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((code >> i) & 1);
                    if (++n == 8) { s.WriteByte((byte)acc); if (acc == 0xFF) s.WriteByte(0); acc = 0; n = 0; }
                }
            }
            public void Flush() { while (n != 0) Put(1, 1); }
        }

        public static byte[] EncodeJpg(Color32[] px, int w, int h, int quality)
        {
            quality = Math.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var q = new byte[2][];
            for (int t = 0; t < 2; t++)
            {
                q[t] = new byte[64];
                for (int i = 0; i < 64; i++) q[t][i] = (byte)Math.Clamp(((t == 0 ? lumQ : chromQ)[i] * scale + 50) / 100, 1, 255);
            }
            var (dcCode, dcLen) = HuffCodes(dcBits, dcVals);
            var (acCode, acLen) = HuffCodes(acBits, acVals);
            var o = new MemoryStream();
            void Marker(int m, byte[] body) { o.WriteByte(0xFF); o.WriteByte((byte)m); o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2)); o.Write(body, 0, body.Length); }
            o.WriteByte(0xFF); o.WriteByte(0xD8);
            Marker(0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            for (int t = 0; t < 2; t++)
            {
                var b = new byte[65]; b[0] = (byte)t;
                for (int i = 0; i < 64; i++) b[1 + i] = q[t][zigzag[i]];
                Marker(0xDB, b);
            }
            Marker(0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
            foreach (var (cls, bits, vals) in new[] { (0x00, dcBits, dcVals), (0x10, acBits, acVals) })
            {
                var b = new byte[1 + 16 + vals.Length]; b[0] = (byte)cls;
                Buffer.BlockCopy(bits, 0, b, 1, 16); Buffer.BlockCopy(vals, 0, b, 17, vals.Length);
                Marker(0xC4, b);
            }
            Marker(0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });
            var bw = new BitWriter();
            var prevDc = new int[3];
            var blk = new float[64]; var coef = new float[64];
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                    for (int comp = 0; comp < 3; comp++)
                    {
                        for (int y = 0; y < 8; y++)
                            for (int x = 0; x < 8; x++)
                            {
                                Color32 c = px[(h - 1 - Math.Min(by + y, h - 1)) * w + Math.Min(bx + x, w - 1)];
                                float v = comp switch
                                {
                                    0 => 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f,
                                    1 => -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b,
                                    _ => 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b,
                                };
                                blk[y * 8 + x] = v;
                            }
                        Dct(blk, coef, false);
                        byte[] qt = q[comp == 0 ? 0 : 1];
                        var zz = new int[64];
                        for (int i = 0; i < 64; i++) zz[i] = (int)Math.Round(coef[zigzag[i]] / qt[zigzag[i]]);
                        int diff = zz[0] - prevDc[comp]; prevDc[comp] = zz[0];
                        int cat = Category(diff);
                        bw.Put(dcCode[cat], dcLen[cat]); if (cat > 0) bw.Put(Amp(diff, cat), cat);
                        int run = 0;
                        for (int i = 1; i < 64; i++)
                        {
                            if (zz[i] == 0) { run++; continue; }
                            while (run > 15) { bw.Put(acCode[0xF0], acLen[0xF0]); run -= 16; }
                            int s = Math.Min(Category(zz[i]), 10), sym = run << 4 | s;
                            bw.Put(acCode[sym], acLen[sym]); bw.Put(Amp(Math.Clamp(zz[i], -1023, 1023), s), s);
                            run = 0;
                        }
                        if (run > 0) bw.Put(acCode[0], acLen[0]);
                    }
            bw.Flush();
            bw.s.WriteTo(o);
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }

        static int Category(int v) { v = Math.Abs(v); int n = 0; while (v > 0) { n++; v >>= 1; } return n; }
        static int Amp(int v, int cat) => v >= 0 ? v : v + (1 << cat) - 1;

        static readonly float[] cosTable = MakeCos();
        static float[] MakeCos()
        {
            var t = new float[64];
            for (int x = 0; x < 8; x++)
                for (int u = 0; u < 8; u++)
                    t[x * 8 + u] = (float)((u == 0 ? Math.Sqrt(0.125) : 0.5) * Math.Cos((2 * x + 1) * u * Math.PI / 16));
            return t;
        }

        // Separable orthonormal 8x8 DCT-II (forward) or DCT-III (inverse).
        static void Dct(float[] src, float[] dst, bool inverse)
        {
            var tmp = new float[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    float s = 0;
                    for (int x = 0; x < 8; x++) s += inverse ? src[y * 8 + x] * cosTable[u * 8 + x] : src[y * 8 + x] * cosTable[x * 8 + u];
                    tmp[y * 8 + u] = s;
                }
            for (int u = 0; u < 8; u++)
                for (int v = 0; v < 8; v++)
                {
                    float s = 0;
                    for (int y = 0; y < 8; y++) s += inverse ? tmp[y * 8 + u] * cosTable[v * 8 + y] : tmp[y * 8 + u] * cosTable[y * 8 + v];
                    dst[v * 8 + u] = s;
                }
        }

        sealed class Huff { public int[] maxCode = new int[18], valPtr = new int[17], minCode = new int[17]; public byte[] vals; }

        static Huff BuildHuff(byte[] bits, byte[] vals)
        {
            var hf = new Huff { vals = vals };
            int code = 0, k = 0;
            for (int l = 1; l <= 16; l++)
            {
                hf.valPtr[l] = k; hf.minCode[l] = code;
                code += bits[l - 1]; k += bits[l - 1];
                hf.maxCode[l] = bits[l - 1] > 0 ? code - 1 : -1;
                code <<= 1;
            }
            hf.maxCode[17] = int.MaxValue;
            return hf;
        }

        public static bool DecodeJpg(byte[] d, out Color32[] px, out int w, out int h)
        {
            px = null; w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            try { return DecodeJpgCore(d, out px, out w, out h); }
            catch (Exception) { px = null; return false; } // a damaged file does not load
        }

        static bool DecodeJpgCore(byte[] d, out Color32[] px, out int w, out int h)
        {
            px = null; w = h = 0;
            var qt = new int[4][];
            var dc = new Huff[4]; var ac = new Huff[4];
            int ncomp = 0, restart = 0, hmax = 1, vmax = 1;
            int[] cid = null, ch = null, cv = null, cq = null;
            float[][] planes = null;
            int p = 2;
            while (p + 4 <= d.Length)
            {
                if (d[p] != 0xFF) { p++; continue; }
                int m = d[p + 1];
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { p += m == 0xFF ? 1 : 2; continue; }
                if (m == 0xD9) break;
                int len = (d[p + 2] << 8) | d[p + 3], o = p + 4, end = p + 2 + len;
                switch (m)
                {
                    case 0xDB:
                        while (o < end)
                        {
                            int pq = d[o] >> 4, tq = d[o] & 3; o++;
                            qt[tq] = new int[64];
                            for (int i = 0; i < 64; i++) { qt[tq][zigzag[i]] = pq == 0 ? d[o] : (d[o] << 8) | d[o + 1]; o += pq == 0 ? 1 : 2; }
                        }
                        break;
                    case 0xC4:
                        while (o < end)
                        {
                            int tc = d[o] >> 4, th = d[o] & 3; o++;
                            var bits = new byte[16]; Buffer.BlockCopy(d, o, bits, 0, 16); o += 16;
                            int n = 0; foreach (byte b in bits) n += b;
                            var vals = new byte[n]; Buffer.BlockCopy(d, o, vals, 0, n); o += n;
                            (tc == 0 ? dc : ac)[th] = BuildHuff(bits, vals);
                        }
                        break;
                    case 0xDD: restart = (d[o] << 8) | d[o + 1]; break;
                    case 0xC0:
                    case 0xC1:
                        if (d[o] != 8) return false;
                        h = (d[o + 1] << 8) | d[o + 2]; w = (d[o + 3] << 8) | d[o + 4]; ncomp = d[o + 5];
                        if (w <= 0 || h <= 0 || (ncomp != 1 && ncomp != 3)) return false;
                        cid = new int[ncomp]; ch = new int[ncomp]; cv = new int[ncomp]; cq = new int[ncomp];
                        for (int c = 0; c < ncomp; c++)
                        {
                            cid[c] = d[o + 6 + c * 3]; ch[c] = d[o + 7 + c * 3] >> 4; cv[c] = d[o + 7 + c * 3] & 15; cq[c] = d[o + 8 + c * 3];
                            hmax = Math.Max(hmax, ch[c]); vmax = Math.Max(vmax, cv[c]);
                        }
                        break;
                    case 0xC2: case 0xC3: case 0xC5: case 0xC6: case 0xC7: case 0xC9: case 0xCA: case 0xCB: case 0xCD: case 0xCE: case 0xCF:
                        return false; // progressive, lossless and arithmetic-coded files are not read
                    case 0xDA:
                        {
                            if (cid == null) return false;
                            int ns = d[o];
                            var sc = new int[ns]; var sdc = new int[ns]; var sac = new int[ns];
                            for (int i = 0; i < ns; i++)
                            {
                                sc[i] = Array.IndexOf(cid, d[o + 1 + i * 2]);
                                sdc[i] = d[o + 2 + i * 2] >> 4; sac[i] = d[o + 2 + i * 2] & 15;
                                if (sc[i] < 0) return false;
                            }
                            int mcuW = 8 * hmax, mcuH = 8 * vmax, mcusX = (w + mcuW - 1) / mcuW, mcusY = (h + mcuH - 1) / mcuH;
                            if (ns == 1) { int c = sc[0]; mcusX = (w * ch[c] / hmax + 7) / 8; mcusY = (h * cv[c] / vmax + 7) / 8; }
                            planes ??= new float[ncomp][];
                            var pw = new int[ncomp];
                            for (int c = 0; c < ncomp; c++) { pw[c] = ((w + mcuW - 1) / mcuW) * ch[c] * 8; planes[c] ??= new float[pw[c] * ((h + mcuH - 1) / mcuH) * cv[c] * 8]; }
                            int pos = end, acc = 0, nbits = 0;
                            int Bit()
                            {
                                if (nbits == 0)
                                {
                                    int b = pos < d.Length ? d[pos++] : 0;
                                    if (b == 0xFF) { int nx = d[pos]; if (nx == 0) pos++; else { pos--; b = 0; } }
                                    acc = b; nbits = 8;
                                }
                                nbits--;
                                return (acc >> nbits) & 1;
                            }
                            int Receive(int s) { int v = 0; for (int i = 0; i < s; i++) v = (v << 1) | Bit(); return v; }
                            int Extend(int v, int s) => s == 0 ? 0 : v < (1 << (s - 1)) ? v - (1 << s) + 1 : v;
                            int Decode(Huff hf)
                            {
                                int code = 0;
                                for (int l = 1; l <= 16; l++)
                                {
                                    code = (code << 1) | Bit();
                                    if (hf.maxCode[l] >= 0 && code <= hf.maxCode[l]) return hf.vals[hf.valPtr[l] + code - hf.minCode[l]];
                                }
                                throw new IndexOutOfRangeException();
                            }
                            var pred = new int[ncomp];
                            var blk = new float[64]; var outb = new float[64];
                            int total = mcusX * mcusY;
                            for (int mcu = 0; mcu < total; mcu++)
                            {
                                if (restart > 0 && mcu > 0 && mcu % restart == 0)
                                {
                                    nbits = 0; Array.Clear(pred, 0, pred.Length);
                                    while (pos + 1 < d.Length && !(d[pos] == 0xFF && d[pos + 1] >= 0xD0 && d[pos + 1] <= 0xD7)) pos++;
                                    pos += 2;
                                }
                                int mx = mcu % mcusX, my = mcu / mcusX;
                                for (int i = 0; i < ns; i++)
                                {
                                    int c = sc[i];
                                    int bh = ns == 1 ? 1 : ch[c], bv = ns == 1 ? 1 : cv[c];
                                    for (int v = 0; v < bv; v++)
                                        for (int u = 0; u < bh; u++)
                                        {
                                            Array.Clear(blk, 0, 64);
                                            int t = Decode(dc[sdc[i]]);
                                            pred[c] += Extend(Receive(t), t);
                                            int[] q = qt[cq[c]];
                                            blk[0] = pred[c] * q[0];
                                            for (int k = 1; k < 64;)
                                            {
                                                int rs = Decode(ac[sac[i]]), r = rs >> 4, s = rs & 15;
                                                if (s == 0) { if (r != 15) break; k += 16; continue; }
                                                k += r;
                                                if (k > 63) break;
                                                blk[zigzag[k]] = Extend(Receive(s), s) * q[zigzag[k]];
                                                k++;
                                            }
                                            Dct(blk, outb, true);
                                            int x0 = (ns == 1 ? mx : mx * bh + u) * 8, y0 = (ns == 1 ? my : my * bv + v) * 8;
                                            float[] plane = planes[c];
                                            for (int y = 0; y < 8; y++)
                                                for (int x = 0; x < 8; x++)
                                                {
                                                    int idx = (y0 + y) * pw[c] + x0 + x;
                                                    if (x0 + x < pw[c] && idx < plane.Length) plane[idx] = outb[y * 8 + x] + 128f;
                                                }
                                        }
                                }
                            }
                            p = pos;
                            continue;
                        }
                }
                p = end;
            }
            if (planes == null) return false;
            px = new Color32[w * h];
            int W = w, H = h;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    float S(int c)
                    {
                        int pwc = ((W + 8 * hmax - 1) / (8 * hmax)) * ch[c] * 8;
                        return planes[c] == null ? 128f : planes[c][(y * cv[c] / vmax) * pwc + x * ch[c] / hmax];
                    }
                    float Y = S(0);
                    byte r, g, b;
                    if (ncomp == 1) r = g = b = Clamp(Y);
                    else
                    {
                        float cb = S(1) - 128f, cr = S(2) - 128f;
                        r = Clamp(Y + 1.402f * cr); g = Clamp(Y - 0.344136f * cb - 0.714136f * cr); b = Clamp(Y + 1.772f * cb);
                    }
                    px[(H - 1 - y) * W + x] = new Color32(r, g, b, 255);
                }
            return true;
        }

        static byte Clamp(float v) => (byte)Math.Clamp((int)Math.Round(v), 0, 255);
    }
}
