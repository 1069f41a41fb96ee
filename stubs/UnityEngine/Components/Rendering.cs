// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, Texture2DArray, RenderTexture, Cubemap, Sprite, Font, FontStyle,
// Material, MaterialPropertyBlock, Shader, ComputeShader, ComputeBuffer, GraphicsBuffer, Graphics, GL, ImageConversion):
// textures keep their pixels and materials their properties; nothing is drawn on a GPU.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public partial class Texture : Object
    {
        protected int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        /// <summary>
        /// Always true here, unlike Unity, where it is false for a texture that was not imported as
        /// readable or was made non-readable by Apply or LoadImage.
        /// </summary>
        public bool isReadable => true;
    }

    public partial class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            w = width; h = height; format = textureFormat;
            pixels = new Color32[w * h];
        }

        public override int width { get => w; set => throw new NotSupportedException("Texture2D.width is read-only"); }
        public override int height { get => h; set => throw new NotSupportedException("Texture2D.height is read-only"); }

        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return default;
            return pixels[Wrap(y, h) * w + Wrap(x, w)];
        }
        int Wrap(int v, int n) => wrapMode == TextureWrapMode.Repeat ? ((v % n) + n) % n : Math.Clamp(v, 0, n - 1);
        public Color GetPixelBilinear(float u, float v)
        {
            if (w == 0 || h == 0) return default;
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        /// <summary>
        /// miplevel is ignored and the one stored full-size level is written, unlike Unity, which
        /// writes the given mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }
        public Color[] GetPixels()
        {
            var r = new Color[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
            return r;
        }
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full-size pixels come back, unlike Unity, which returns
        /// that mip level's pixels.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);
        public void SetPixels32(Color32[] colors, int miplevel)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable and isReadable stays true,
        /// unlike Unity, which frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int width, int height) { w = width; h = height; pixels = new Color32[w * h]; return true; }

        // Nothing is rendered, so what is read from the screen or a render texture is black.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < w && destY + y < h) pixels[(destY + y) * w + destX + x] = new Color32(0, 0, 0, 255);
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(pixels, w, h, format != TextureFormat.RGB24 && format != TextureFormat.RGB565);
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality) => ImageCodec.EncodeJpg(pixels, w, h, quality);
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored here, unlike Unity, where true leaves the texture
        /// non-readable after loading.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            if (ImageCodec.DecodePng(data, out Color32[] px, out int pw, out int ph, out bool alpha))
                format = alpha || format == TextureFormat.ARGB32 || format == TextureFormat.RGBA32 ? (format == TextureFormat.ARGB32 ? TextureFormat.ARGB32 : TextureFormat.RGBA32) : TextureFormat.RGB24;
            else if (ImageCodec.DecodeJpg(data, out px, out pw, out ph))
                format = TextureFormat.RGB24;
            else
            {
                // As the engine does, a file that isn't an image leaves a small red-and-white question-mark texture.
                Reinitialize(8, 8);
                for (int i = 0; i < pixels.Length; i++) pixels[i] = ((i / 8 + i) & 1) == 0 ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255);
                return false;
            }
            w = pw; h = ph; pixels = px;
            return true;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(Texture2D tex, int quality = 75) => tex.EncodeToJPG(quality);
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable = false) => tex.LoadImage(data, markNonReadable);
    }

    // Slices refer to the textures copied into them.
    public partial class Texture2DArray : Texture
    {
        internal readonly Texture[] slices;
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; this.depth = depth; format = textureFormat;
            slices = new Texture[depth];
            dimension = TextureDimension.Tex2DArray;
        }
        public int depth { get; }
        public TextureFormat format { get; }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public partial class Cubemap : Texture { }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            w = width; h = height; this.depth = depth; this.format = format;
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool isPowerOfTwo { get; set; }
        bool created;
        public bool Create() { created = true; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Vector2 pivot { get; internal set; }
    }

    public partial class Font : Object { }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    // Shaders are known by name; property names map to stable ids.
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        internal static readonly HashSet<string> globalKeywords = new HashSet<string>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (byName)
            {
                // Any non-empty name gives a shader, made and cached on first request, unlike
                // Unity, which returns null for a name that matches no loaded shader.
                if (!byName.TryGetValue(name, out Shader s) || s == null) byName[name] = s = new Shader { name = name };
                return s;
            }
        }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name ?? "", out int id)) ids[name ?? ""] = id = ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Always true here, unlike Unity, where it is false when the shader cannot run on the
        /// current hardware.
        /// </summary>
        public bool isSupported => true;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int id, float value) => globals[id] = value;
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalVector(int id, Vector4 value) => globals[id] = value;
        public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalColor(int id, Color value) => globals[id] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobalMatrix(PropertyToID(name), value);
        public static void SetGlobalMatrix(int id, Matrix4x4 value) => globals[id] = value;
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
        public static void SetGlobalTexture(int id, Texture value) => globals[id] = value;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int id, Vector4[] values) => globals[id] = values?.Clone();
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalVectorArray(int id, List<Vector4> values) => globals[id] = values?.ToArray();
        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
    }

    // Properties by id, as the shader would read them; a property never set reads as the shader's default (0, or white for _Color).
    public partial class Material : Object
    {
        internal Dictionary<int, object> props = new Dictionary<int, object>();
        internal HashSet<string> keywords = new HashSet<string>();
        internal Renderer instanceOf;
        static readonly int colorId = Shader.PropertyToID("_Color"), mainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            CopyPropertiesFromMaterial(source);
            shader = source.shader; name = source.name;
        }
        public Shader shader { get; set; }
        void CopyPropertiesFromMaterial(Material mat)
        {
            props = new Dictionary<int, object>(mat.props);
            keywords = new HashSet<string>(mat.keywords);
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }
        public Texture mainTexture { get => GetTexture(mainTexId); set => SetTexture(mainTexId, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(mainTexId); set => SetTextureOffset(mainTexId, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(mainTexId); set => SetTextureScale(mainTexId, value); }

        T Get<T>(int id, T fallback) => props.TryGetValue(id, out object v) && v is T t ? t : fallback;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => props[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Get(id, 0f);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => (int)GetFloat(id);
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => props[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => props.TryGetValue(id, out object v) ? v is Color c ? c : v is Vector4 x ? (Color)x : default : id == colorId ? Color.white : default;
        public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => props[id] = value;
        public void SetMatrix(string name, Matrix4x4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => props[id] = value;
        public void SetMatrixArray(string name, Matrix4x4[] values) => props[Shader.PropertyToID(name)] = values?.Clone();
        public void SetVectorArray(string name, Vector4[] values) => props[Shader.PropertyToID(name)] = values?.Clone();
        public void SetVectorArray(int id, Vector4[] values) => props[id] = values?.Clone();
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => props[id] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public void SetTextureOffset(int id, Vector2 value) { Vector4 st = ST(id); props[-id] = new Vector4(st.x, st.y, value.x, value.y); }
        Vector2 GetTextureOffset(int id) { Vector4 st = ST(id); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int id, Vector2 value) { Vector4 st = ST(id); props[-id] = new Vector4(value.x, value.y, st.z, st.w); }
        Vector2 GetTextureScale(int id) { Vector4 st = ST(id); return new Vector2(st.x, st.y); }
        Vector4 ST(int id) => props.TryGetValue(-id, out object v) ? (Vector4)v : new Vector4(1f, 1f, 0f, 0f);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        /// <summary>
        /// Always true and activates nothing here, unlike Unity, which sets the pass up for
        /// immediate drawing and returns false when it cannot be used.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public sealed partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetVector(string name, Vector4 value) => props[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int id, Matrix4x4 value) => props[id] = value;
        public void SetVectorArray(int id, Vector4[] values) => props[id] = values?.Clone();
        public void SetVectorArray(int id, List<Vector4> values) => props[id] = values?.ToArray();
    }

    // No GPU: kernels are not run; buffers keep the data set on them.
    public partial class ComputeShader : Object
    {
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { }
        public void SetFloat(int nameID, float val) { }
        public void SetInt(int nameID, int val) { }
        public void SetVectorArray(int nameID, Vector4[] values) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public partial class ComputeBuffer : IDisposable
    {
        Array data;
        public ComputeBuffer(int count, int stride) { this.count = count; }
        public int count { get; }
        public void SetData(Array data) => this.data = (Array)data.Clone();
        public void SetData<T>(Unity.Collections.NativeArray<T> data) where T : struct => this.data = data.ToArray();
        public void GetData(Array data) { if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, this.data.Length)); }
        /// <summary>
        /// Always true here, even after Release, unlike Unity, which gives false for a released
        /// buffer.
        /// </summary>
        public bool IsValid() => true;
        public void Release() { data = null; }
        public void Dispose() => Release();
    }

    public partial class GraphicsBuffer : IDisposable
    {
        public void Release() { }
        public void Dispose() { }
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;
        /// <summary>
        /// Blit leaves dest unchanged here, unlike Unity, which draws source into dest (through the
        /// material when one is given).
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) => RenderTexture.active = rt;
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
        /// <summary>
        /// srcElement and both mip levels are ignored: an array slice takes a reference to the
        /// whole source, and 2D textures of different sizes are silently left unchanged, whereas
        /// Unity copies the chosen element and mip and reports a size mismatch as an error.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            if (dst is Texture2DArray arr && dstElement >= 0 && dstElement < arr.slices.Length) arr.slices[dstElement] = src;
            else if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) Array.Copy(s.pixels, d.pixels, s.pixels.Length);
        }
    }

    public static class GL
    {
        public const int LINES = 1, TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7;
        static readonly Stack<(Matrix4x4, Matrix4x4)> stack = new Stack<(Matrix4x4, Matrix4x4)>();
        static Matrix4x4 projection = Matrix4x4.identity;
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        public static void PushMatrix() => stack.Push((modelview, projection));
        public static void PopMatrix() { if (stack.Count > 0) (modelview, projection) = stack.Pop(); }
        public static void LoadProjectionMatrix(Matrix4x4 mat) => projection = mat;
        /// <summary>
        /// Returns proj unchanged, unlike Unity, which adjusts it for the graphics API's depth
        /// range and, when rendering into a texture, its vertical flip.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
    }
}
