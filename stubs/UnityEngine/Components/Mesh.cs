// Stand-in for the Unity engine (UnityEngine.Mesh, MeshTopology): a mesh keeps its vertex channels and sub-mesh
// indices (also when written as raw vertex/index buffers), returns copies as the engine does and computes real
// bounds and normals. Nothing is uploaded to a GPU.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed partial class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>();
        Vector3[] norms = Array.Empty<Vector3>();
        Vector4[] tans = Array.Empty<Vector4>();
        Color[] cols = Array.Empty<Color>();
        Vector2[][] uvs = { Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>() };
        List<(int[] indices, MeshTopology topology)> subs = new List<(int[], MeshTopology)> { (Array.Empty<int>(), MeshTopology.Triangles) };
        VertexAttributeDescriptor[] layout = Array.Empty<VertexAttributeDescriptor>();
        int[] indexBuffer = Array.Empty<int>();
        bool readable = true;

        public Mesh() { name = ""; }

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public bool isReadable => readable;
        public int vertexCount => verts.Length;
        /// <summary>
        /// Unity counts one buffer for each stream in the layout. This stub always reports 1, even
        /// after SetVertexBufferParams has spread attributes over several streams.
        /// </summary>
        public int vertexBufferCount => 1;
        public int vertexAttributeCount => Attributes().Count;
        public VertexAttributeDescriptor GetVertexAttribute(int index) => Attributes()[index];
        /// <summary>
        /// Unity returns the GPU buffer's native pointer here, but this stub always gives
        /// IntPtr.Zero.
        /// </summary>
        public IntPtr GetNativeVertexBufferPtr(int index) => IntPtr.Zero;

        List<VertexAttributeDescriptor> Attributes()
        {
            var a = new List<VertexAttributeDescriptor>();
            // Each attribute is reported as Float32 in stream 0, whatever formats and streams
            // SetVertexBufferParams was given. Unity reports the layout actually in use, so
            // offsets or sizes derived from these descriptors can differ.
            if (verts.Length > 0) a.Add(new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0));
            if (norms.Length > 0) a.Add(new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 0));
            if (tans.Length > 0) a.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4, 0));
            if (cols.Length > 0) a.Add(new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.Float32, 4, 0));
            for (int i = 0; i < uvs.Length; i++)
                if (uvs[i].Length > 0) a.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0 + i, VertexAttributeFormat.Float32, 2, 0));
            return a;
        }

        // ---- vertex channels (getters return copies) ----
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])tans.Clone(); set => tans = Copy(value); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }
        public Color32[] colors32
        {
            get { var r = new Color32[cols.Length]; for (int i = 0; i < r.Length; i++) r[i] = cols[i]; return r; }
            set { cols = new Color[value?.Length ?? 0]; for (int i = 0; i < cols.Length; i++) cols[i] = value[i]; }
        }
        public Vector2[] uv { get => GetUV(0); set => uvs[0] = Copy(value); }
        public Vector2[] uv2 { get => GetUV(1); set => uvs[1] = Copy(value); }
        public Vector2[] uv3 { get => GetUV(2); set => uvs[2] = Copy(value); }
        Vector2[] GetUV(int ch) => (Vector2[])uvs[ch].Clone();
        static T[] Copy<T>(T[] a) => a == null ? Array.Empty<T>() : (T[])a.Clone();
        static T[] Copy<T>(ReadOnlySpan<T> a) => a.ToArray();

        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(verts); }
        public void GetNormals(List<Vector3> list) { list.Clear(); list.AddRange(norms); }
        public void GetColors(List<Color> list) { list.Clear(); list.AddRange(cols); }
        public void GetColors(List<Color32> list) { list.Clear(); foreach (Color c in cols) list.Add(c); }
        public void GetUVs(int channel, List<Vector2> list) { list.Clear(); list.AddRange(uvs[channel]); }

        public void SetVertices(Vector3[] v) => vertices = v;
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); RecalculateBounds(); }
        public void SetVertices<T>(NativeArray<T> v) where T : struct => SetVertices(v, 0, v.Length);
        public void SetVertices<T>(NativeArray<T> v, int start, int length, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            verts = Copy(MemoryMarshal.Cast<T, Vector3>(v.AsSpan().Slice(start, length)));
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }
        public void SetNormals(Vector3[] v) => normals = v;
        public void SetNormals(List<Vector3> v) => norms = v.ToArray();
        public void SetNormals<T>(NativeArray<T> v) where T : struct => norms = Copy(MemoryMarshal.Cast<T, Vector3>(v.AsSpan()));
        public void SetColors(Color[] v) => colors = v;
        public void SetColors(List<Color> v) => cols = v.ToArray();
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        public void SetColors<T>(NativeArray<T> v) where T : struct
        {
            if (Marshal.SizeOf<T>() == 4) colors32 = MemoryMarshal.Cast<T, Color32>(v.AsSpan()).ToArray();
            else cols = Copy(MemoryMarshal.Cast<T, Color>(v.AsSpan()));
        }
        public void SetUVs(int channel, Vector2[] v) => uvs[channel] = Copy(v);
        public void SetUVs(int channel, List<Vector2> v) => uvs[channel] = v.ToArray();
        public void SetUVs<T>(int channel, NativeArray<T> v) where T : struct => uvs[channel] = Copy(MemoryMarshal.Cast<T, Vector2>(v.AsSpan()));

        // ---- sub-meshes ----
        public int subMeshCount
        {
            get => subs.Count;
            set
            {
                if (value < 0) throw new ArgumentException("subMeshCount can't be negative");
                while (subs.Count > value) subs.RemoveAt(subs.Count - 1);
                while (subs.Count < value) subs.Add((Array.Empty<int>(), MeshTopology.Triangles));
            }
        }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices); return all.ToArray(); }
            set { subs.Clear(); subs.Add((Copy(value), MeshTopology.Triangles)); CheckIndices(subs[0].indices); RecalculateBounds(); }
        }
        void CheckSub(int submesh) { if (submesh < 0 || submesh >= subs.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds."); }
        void CheckIndices(int[] idx)
        {
            foreach (int i in idx)
                if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh.indices: some indices are referencing out of bounds vertices. IndexCount: " + idx.Length + ", VertexCount: " + verts.Length);
        }
        public int[] GetTriangles(int submesh) { CheckSub(submesh); return (int[])subs[submesh].indices.Clone(); }
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void GetTriangles(List<int> list, int submesh) { CheckSub(submesh); list.Clear(); list.AddRange(subs[submesh].indices); }
        /// <summary>
        /// The base vertex is already baked into the stored indices, so applyBaseVertex is ignored
        /// and false still yields offset indices, unlike Unity. Indices above 65535 wrap in the
        /// ushort cast.
        /// </summary>
        public void GetTriangles(List<ushort> list, int submesh, bool applyBaseVertex = true) { CheckSub(submesh); list.Clear(); foreach (int i in subs[submesh].indices) list.Add((ushort)i); }
        public void GetIndices(List<int> list, int submesh) => GetTriangles(list, submesh);

        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(tris, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(tris.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<ushort> tris, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            var a = new int[tris.Count];
            for (int i = 0; i < a.Length; i++) a[i] = tris[i];
            SetIndices(a, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            CheckSub(submesh);
            int[] a = Copy(indices);
            if (baseVertex != 0) for (int i = 0; i < a.Length; i++) a[i] += baseVertex;
            CheckIndices(a);
            subs[submesh] = (a, topology);
            if (calculateBounds) RecalculateBounds();
        }

        // ---- read-only mesh data: a copy of stream 0, the channels interleaved as floats in Attributes() order ----
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) => new MeshDataArray(new[] { new MeshData(mesh.InterleavedFloats()) });

        public struct MeshDataArray : IDisposable
        {
            MeshData[] items;
            internal MeshDataArray(MeshData[] items) { this.items = items; }
            public MeshData this[int index] => items[index];
            public void Dispose() { items = null; }
        }

        // The vertex arrays handed out stay held (and their pointers valid) until the MeshDataArray is disposed.
        public struct MeshData
        {
            readonly float[] data;
            readonly List<object> handedOut;
            internal MeshData(float[] data) { this.data = data; handedOut = new List<object>(); }
            /// <summary>
            /// The stream argument is ignored: every call returns the single interleaved Float32
            /// copy. Unity returns the bytes of the requested stream in the mesh's real formats.
            /// </summary>
            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                var result = new NativeArray<T>(data.Length * 4 / Marshal.SizeOf<T>(), Allocator.None);
                Span<byte> bytes = MemoryMarshal.AsBytes(result.AsSpan());
                MemoryMarshal.AsBytes(data.AsSpan()).Slice(0, bytes.Length).CopyTo(bytes);
                handedOut.Add(result);
                return result;
            }
        }

        float[] InterleavedFloats()
        {
            var f = new List<float>();
            for (int i = 0; i < verts.Length; i++)
            {
                f.AddRange(new[] { verts[i].x, verts[i].y, verts[i].z });
                if (norms.Length > 0) f.AddRange(new[] { norms[i].x, norms[i].y, norms[i].z });
                if (tans.Length > 0) f.AddRange(new[] { tans[i].x, tans[i].y, tans[i].z, tans[i].w });
                if (cols.Length > 0) f.AddRange(new[] { cols[i].r, cols[i].g, cols[i].b, cols[i].a });
                foreach (var uv in uvs) if (uv.Length > 0) f.AddRange(new[] { uv[i].x, uv[i].y });
            }
            return f.ToArray();
        }

        // ---- raw vertex and index buffers ----
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            layout = (VertexAttributeDescriptor[])attributes.Clone();
            bool Has(VertexAttribute a) => Array.Exists(layout, d => d.attribute == a);
            verts = new Vector3[vertexCount];
            norms = Has(VertexAttribute.Normal) ? new Vector3[vertexCount] : Array.Empty<Vector3>();
            tans = Has(VertexAttribute.Tangent) ? new Vector4[vertexCount] : Array.Empty<Vector4>();
            cols = Has(VertexAttribute.Color) ? new Color[vertexCount] : Array.Empty<Color>();
            for (int i = 0; i < uvs.Length; i++) uvs[i] = Has(VertexAttribute.TexCoord0 + i) ? new Vector2[vertexCount] : Array.Empty<Vector2>();
        }

        static int FormatSize(VertexAttributeFormat f) => f switch
        {
            VertexAttributeFormat.Float32 or VertexAttributeFormat.UInt32 or VertexAttributeFormat.SInt32 => 4,
            VertexAttributeFormat.Float16 or VertexAttributeFormat.UNorm16 or VertexAttributeFormat.SNorm16 or VertexAttributeFormat.UInt16 or VertexAttributeFormat.SInt16 => 2,
            _ => 1,
        };
        static float Read(ReadOnlySpan<byte> b, VertexAttributeFormat f) => f switch
        {
            VertexAttributeFormat.Float32 => BitConverter.ToSingle(b),
            VertexAttributeFormat.Float16 => (float)BitConverter.ToHalf(b),
            VertexAttributeFormat.UNorm8 => b[0] / 255f,
            VertexAttributeFormat.SNorm8 => Math.Max((sbyte)b[0] / 127f, -1f),
            VertexAttributeFormat.UNorm16 => BitConverter.ToUInt16(b) / 65535f,
            VertexAttributeFormat.SNorm16 => Math.Max(BitConverter.ToInt16(b) / 32767f, -1f),
            VertexAttributeFormat.UInt8 => b[0],
            VertexAttributeFormat.SInt8 => (sbyte)b[0],
            VertexAttributeFormat.UInt16 => BitConverter.ToUInt16(b),
            VertexAttributeFormat.SInt16 => BitConverter.ToInt16(b),
            VertexAttributeFormat.UInt32 => BitConverter.ToUInt32(b),
            _ => BitConverter.ToInt32(b),
        };

        public void SetVertexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(data.AsSpan().Slice(dataStart, count));
            int stride = 0;
            foreach (var d in layout) if (d.stream == stream) stride += FormatSize(d.format) * d.dimension;
            if (stride == 0) return;
            Span<float> v = stackalloc float[4];
            for (int i = 0; i < count && (i + 1) * stride <= bytes.Length; i++)
            {
                int off = i * stride, at = meshBufferStart + i;
                foreach (var d in layout)
                {
                    if (d.stream != stream) continue;
                    int size = FormatSize(d.format);
                    v.Clear();
                    for (int c = 0; c < d.dimension && c < 4; c++) v[c] = Read(bytes.Slice(off + c * size, size), d.format);
                    off += size * d.dimension;
                    if (at >= verts.Length) continue;
                    switch (d.attribute)
                    {
                        case VertexAttribute.Position: verts[at] = new Vector3(v[0], v[1], v[2]); break;
                        case VertexAttribute.Normal: if (norms.Length > at) norms[at] = new Vector3(v[0], v[1], v[2]); break;
                        case VertexAttribute.Tangent: if (tans.Length > at) tans[at] = new Vector4(v[0], v[1], v[2], v[3]); break;
                        case VertexAttribute.Color: if (cols.Length > at) cols[at] = new Color(v[0], v[1], v[2], d.dimension < 4 ? 1f : v[3]); break;
                        default:
                            int ch = d.attribute - VertexAttribute.TexCoord0;
                            if (ch >= 0 && ch < uvs.Length && uvs[ch].Length > at) uvs[ch][at] = new Vector2(v[0], v[1]);
                            break;
                    }
                }
            }
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        public void SetIndexBufferParams(int indexCount, IndexFormat format) { indexFormat = format; indexBuffer = new int[indexCount]; }
        public void SetIndexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
            => SetIndexBufferData(data.AsSpan().Slice(dataStart, count), meshBufferStart);
        public void SetIndexBufferData<T>(T[] data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
            => SetIndexBufferData(new Span<T>(data, dataStart, count), meshBufferStart);
        void SetIndexBufferData<T>(Span<T> data, int meshBufferStart) where T : struct
        {
            if (Marshal.SizeOf<T>() == 2) { var s = MemoryMarshal.Cast<T, ushort>(data); for (int i = 0; i < s.Length; i++) indexBuffer[meshBufferStart + i] = s[i]; }
            else MemoryMarshal.Cast<T, int>(data).CopyTo(indexBuffer.AsSpan(meshBufferStart));
        }
        /// <summary>
        /// Unity validates the index range unless DontValidateIndices is set, but this stub never
        /// checks. The descriptor's bounds, firstVertex and vertexCount are also ignored, and
        /// bounds are recomputed over all vertices.
        /// </summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            CheckSub(index);
            var a = new int[desc.indexCount];
            for (int i = 0; i < a.Length; i++) a[i] = indexBuffer[desc.indexStart + i] + desc.baseVertex;
            subs[index] = (a, desc.topology);
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        // ---- maintenance ----
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            verts = Array.Empty<Vector3>(); norms = Array.Empty<Vector3>(); tans = Array.Empty<Vector4>(); cols = Array.Empty<Color>();
            for (int i = 0; i < uvs.Length; i++) uvs[i] = Array.Empty<Vector2>();
            for (int i = 0; i < subs.Count; i++) subs[i] = (Array.Empty<int>(), subs[i].topology);
            if (!keepVertexLayout) layout = Array.Empty<VertexAttributeDescriptor>();
            bounds = default;
        }
        public void MarkDynamic() { }
        /// <summary>
        /// Unity frees the CPU copy of a mesh made non-readable, and reading its data then fails.
        /// Here only isReadable changes, and every getter still returns the data.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) readable = false; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 p in verts) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
