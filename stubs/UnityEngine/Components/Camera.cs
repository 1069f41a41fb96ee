// Stand-in for the Unity engine (UnityEngine.Camera, Light, RenderSettings, ReflectionProbe, LensFlare, LODGroup, LOD,
// CullingGroup, LightProbeGroup and their enums): cameras do real projection maths and render nothing; lights and
// settings hold their values.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Every Camera adds itself to a shared static list when it is constructed, and main removes
    /// destroyed entries under a lock before returning the first live, active, enabled camera
    /// tagged MainCamera. Pixel size comes from the target texture, or else the screen, scaled by
    /// rect. That size sets aspect and the projection, and both can be replaced through their
    /// setters. Point conversions, rays and GeometryUtility's frustum planes are built from
    /// projectionMatrix and worldToCameraMatrix, so an overridden projection carries through to all
    /// of them.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public partial class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }
        static readonly List<Camera> cameras = new List<Camera>();

        Camera() { lock (cameras) cameras.Add(this); }

        static bool Live(Camera c) => !c.destroyed && c.gameObject != null && !c.gameObject.destroyed;
        public static Camera main
        {
            get
            {
                lock (cameras)
                {
                    cameras.RemoveAll(c => c.destroyed);
                    foreach (Camera c in cameras) if (Live(c) && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public MonoOrStereoscopicEye stereoActiveEye => MonoOrStereoscopicEye.Mono;
        internal Shader replacementShader;
        internal readonly List<(CameraEvent, CommandBuffer)> commandBuffers = new List<(CameraEvent, CommandBuffer)>();

        internal int pixelWidth => Math.Max(1, (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width));
        internal int pixelHeight => Math.Max(1, (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height));
        float? aspectSet;
        public float aspect { get => aspectSet ?? (float)pixelWidth / pixelHeight; set => aspectSet = value; }

        Matrix4x4? projectionSet;
        public Matrix4x4 projectionMatrix
        {
            get => projectionSet ?? (orthographic
                ? Ortho(orthographicSize * aspect, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => projectionSet = value;
        }
        static Matrix4x4 Ortho(float halfW, float halfH, float n, float f) => new Matrix4x4
        {
            m00 = 1f / halfW, m11 = 1f / halfH, m22 = -2f / (f - n), m23 = -(f + n) / (f - n), m33 = 1f,
        };
        // View space looks down -Z, as in the engine.
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        internal Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = Math.Abs(clip.w) < 1e-12f ? 1e-12f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Ray r = ViewportPointToRay(position);
            if (orthographic) return r.origin + r.direction * (position.z - nearClipPlane);
            float along = Vector3.Dot(r.direction, transform.forward);
            return transform.position + r.direction * (position.z / (Math.Abs(along) < 1e-12f ? 1e-12f : along));
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        internal Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 near = inv.MultiplyPoint(new Vector3(x, y, -1f)), far = inv.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Corners of the viewport rectangle at distance z, in the camera's local space (+z forward).
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners minimum size is 4");
            float hh = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0), hw = hh * aspect;
            float x0 = (viewport.xMin * 2f - 1f) * hw, x1 = (viewport.xMax * 2f - 1f) * hw, y0 = (viewport.yMin * 2f - 1f) * hh, y1 = (viewport.yMax * 2f - 1f) * hh;
            outCorners[0] = new Vector3(x0, y0, z); outCorners[1] = new Vector3(x0, y1, z);
            outCorners[2] = new Vector3(x1, y1, z); outCorners[3] = new Vector3(x1, y0, z);
        }

        /// <summary>
        /// The body is empty, so nothing is drawn, unlike Unity, which renders the camera's view
        /// into its target.
        /// </summary>
        public void Render() { }
        /// <summary>
        /// This reports success without writing any faces, unlike Unity, which renders into the
        /// cubemap and returns false when it cannot.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) => true;
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) => true;
        /// <summary>
        /// Only the shader is kept and replacementTag is ignored, unlike Unity, which uses the tag
        /// to pick subshaders.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) => replacementShader = shader;
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.Add((evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.Remove((evt, buffer));
    }

    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public partial class LightProbeGroup : Behaviour { }

    public partial class LensFlare : Behaviour { }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Material skybox { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Texture customReflection { get; set; }
    }

    public partial class ReflectionProbe : Behaviour
    {
        public int resolution { get; set; } = 128;
        public bool hdr { get; set; } = true;
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public bool boxProjection { get; set; }
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        static int nextRender;
        /// <summary>
        /// This only returns the next value of a counter shared by all probes and renders nothing,
        /// unlike Unity, where the returned ID names an actual probe render.
        /// </summary>
        public int RenderProbe() => ++nextRender;
    }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public partial class LODGroup : Component
    {
        /// <summary>
        /// Nothing in this class ever assigns lods, so GetLODs returns an empty copy. In Unity it
        /// returns the levels that were set on the group.
        /// </summary>
        LOD[] lods = Array.Empty<LOD>();
        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        /// <summary>
        /// The body is empty, unlike Unity, which recomputes the group's bounds from its renderers.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public struct CullingGroupEvent
    {
        internal int m_Index; internal bool m_Visible, m_WasVisible; internal int m_Distance, m_PrevDistance;
        public int index => m_Index;
        public bool isVisible => m_Visible;
        public int currentDistance => m_Distance;
        public int previousDistance => m_PrevDistance;
    }

    // Visibility and distance bands are worked out when asked, from the target camera's frustum and the reference point.
    // No render loop runs, so onStateChanged is never raised.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        BoundingSphere[] spheres = Array.Empty<BoundingSphere>();
        int count;
        float[] distances = Array.Empty<float>();
        Transform refTransform;
        Vector3 refPoint;

        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public void SetBoundingSpheres(BoundingSphere[] array) => spheres = array ?? Array.Empty<BoundingSphere>();
        public void SetBoundingSphereCount(int count) => this.count = count;
        public void SetBoundingDistances(float[] distances) => this.distances = (float[])(distances ?? Array.Empty<float>()).Clone();
        public void SetDistanceReferencePoint(Transform transform) => refTransform = transform;
        public void SetDistanceReferencePoint(Vector3 point) { refTransform = null; refPoint = point; }
        public void Dispose() { spheres = Array.Empty<BoundingSphere>(); count = 0; }

        public bool IsVisible(int index)
        {
            if (index < 0 || index >= Math.Min(count, spheres.Length)) throw new ArgumentOutOfRangeException(nameof(index));
            if (targetCamera == null) return false;
            BoundingSphere s = spheres[index];
            foreach (Plane p in GeometryUtility.CalculateFrustumPlanes(targetCamera))
                if (p.GetDistanceToPoint(s.position) < -s.radius) return false;
            return true;
        }
        public int GetDistance(int index)
        {
            if (index < 0 || index >= Math.Min(count, spheres.Length)) throw new ArgumentOutOfRangeException(nameof(index));
            Vector3 r = refTransform != null ? refTransform.position : refPoint;
            float d = Vector3.Distance(spheres[index].position, r) - spheres[index].radius;
            for (int i = 0; i < distances.Length; i++) if (d < distances[i]) return i;
            return distances.Length;
        }
    }
}
