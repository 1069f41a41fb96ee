// Stand-in for the Unity engine (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, TrailRenderer,
// SpriteRenderer, MeshFilter, Canvas, TextAnchor, CanvasGroup, CanvasRenderer, ParticleSystemRenderer, MotionVectorGenerationMode):
// renderers hold their materials and settings and draw nothing; bounds come from the mesh and the transform.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public partial class Renderer : Component
    {
        Material[] materials_ = Array.Empty<Material>();
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Always false here, unlike Unity, where it is true while any camera sees the renderer.
        /// </summary>
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        public Material sharedMaterial
        {
            get => materials_.Length > 0 ? materials_[0] : null;
            set { if (materials_.Length == 0) materials_ = new Material[1]; else materials_ = (Material[])materials_.Clone(); materials_[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])materials_.Clone(); set => materials_ = (Material[])(value ?? Array.Empty<Material>()).Clone(); }

        // The first use of .material(s) gives this renderer its own copies, as in the engine.
        Material Own(Material m)
        {
            if (m == null || m.instanceOf == this) return m;
            var copy = new Material(m) { name = m.name + " (Instance)", instanceOf = this };
            return copy;
        }
        public Material material
        {
            get { if (materials_.Length == 0) return null; materials_[0] = Own(materials_[0]); return materials_[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < materials_.Length; i++) materials_[i] = Own(materials_[i]); return (Material[])materials_.Clone(); }
            set => sharedMaterials = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        /// <summary>
        /// The material index is ignored and the block replaces the renderer's single stored block,
        /// unlike Unity, which keeps a separate block for each material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => block = properties;

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds localBounds => BoundsMesh != null ? BoundsMesh.bounds : default;
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero) : TransformBounds(transform.localToWorldMatrix, m.bounds);
            }
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            var ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = Array.Empty<Vector3>();
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }
        public void SetVertexCount(int count) => positionCount = count;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] positions) { if (positions.Length > this.positions.Length) positionCount = positions.Length; Array.Copy(positions, this.positions, positions.Length); }
    }

    // The trail is made only by movement when rendered, so it stays empty.
    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public void Clear() { }
        public void SetVertexCount(int count) { }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 position) { }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// With no mesh, bounds is a zero-size box at the transform position and localBounds is
        /// default, unlike Unity, where a particle renderer's bounds enclose its particles.
        /// </summary>
        internal override Mesh BoundsMesh => null;
    }

    public sealed partial class MeshFilter : Component
    {
        Mesh shared;
        Mesh own;
        public Mesh sharedMesh { get => shared; set => shared = value; }
        // The first use of .mesh gives this filter its own copy, as in the engine.
        public Mesh mesh
        {
            get
            {
                if (shared == null) { own = shared = new Mesh(); return shared; }
                if (!ReferenceEquals(shared, own))
                {
                    own = Instantiate(shared);
                    own.name = shared.name + " Instance";
                    shared = own;
                }
                return shared;
            }
            set { own = shared = value; }
        }
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public sealed partial class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        /// <summary>
        /// Does nothing here, unlike Unity, which brings every canvas's layout and geometry up to
        /// date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed partial class CanvasRenderer : Component
    {
        float a = 1f;
        public bool cull { get; set; }
        public void SetAlpha(float alpha) => a = alpha;
    }
}
