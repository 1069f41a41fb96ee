// The level editor's stairs piece (it was missing from the scripts), written from what its callers use:
// it builds a stepped mesh from its UGCLevel.StairsInfo, can be highlighted and picked, and tells the
// nav setup which points lie inside closed stairs. Same kind of piece as LevelEditorPlatform.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelEditorStairs : MonoBehaviour
{
    // Rise of one step; the count of steps is the height over this, rounded.
    private const float StepHeight = 0.25f;
    // Nav points this far under the line of the steps' inner corners count as inside.
    private const float InsideTolerance = 0.2f;

    public UGCLevel.StairsInfo stairsInfo;

    [NonSerialized]
    public bool selected;

    [NonSerialized]
    public bool playing;

    public MeshCollider meshCollider;
    public LevelEditorProxy proxy;

    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private MeshRenderer highlightRenderer;

    private static readonly List<Vector3> vertices = new List<Vector3>();
    private static readonly List<Vector3> normals = new List<Vector3>();
    private static readonly List<Vector2> uvs = new List<Vector2>();
    private static readonly List<int> stairsTriangles = new List<int>();
    private static readonly List<int> sideTriangles = new List<int>();

    void Awake()
    {
        mesh = new Mesh();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshCollider = gameObject.AddComponent<MeshCollider>();
        proxy = gameObject.AddComponent<LevelEditorProxy>();
        proxy.isStairs = true;
        proxy.isStaticNav = true;
        proxy.NonSelectLayer();
    }

    // The editor rebuilds stairs by destroying this component, so the whole object goes with it.
    void OnDestroy()
    {
        if (mesh)
        {
            Destroy(mesh);
        }
        if (gameObject)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Builds the steps rising along local +z over width (x), depth (z) and height (y), centred on the
    /// object in x and z. The top and fronts of the steps use the stairs material, the sides, back and
    /// underside the side material. Open stairs have a sloped underside one step thick; closed ones
    /// reach down to the floor.
    /// </summary>
    public void FullRegenerate()
    {
        float w = stairsInfo.width * 0.5f;
        float d = stairsInfo.depth;
        float h = stairsInfo.height;
        int steps = Mathf.Max(1, Mathf.RoundToInt(h / StepHeight));
        float rise = h / steps;
        float run = d / steps;
        float front = -d * 0.5f;
        float underRise = stairsInfo.openUnder ? h - rise : 0f;
        vertices.Clear();
        normals.Clear();
        uvs.Clear();
        stairsTriangles.Clear();
        sideTriangles.Clear();
        for (int i = 0; i < steps; i++)
        {
            float z0 = front + i * run;
            float z1 = z0 + run;
            float y0 = i * rise;
            float y1 = y0 + rise;
            float b0 = underRise * i / steps;
            float b1 = underRise * (i + 1) / steps;
            Quad(stairsTriangles, stairsInfo.uvScaleStairs, 0, new Vector3(-w, y0, z0), new Vector3(-w, y1, z0), new Vector3(w, y1, z0), new Vector3(w, y0, z0));
            Quad(stairsTriangles, stairsInfo.uvScaleStairs, 1, new Vector3(-w, y1, z0), new Vector3(-w, y1, z1), new Vector3(w, y1, z1), new Vector3(w, y1, z0));
            Quad(sideTriangles, stairsInfo.uvScaleWalls, 2, new Vector3(-w, b1, z1), new Vector3(-w, y1, z1), new Vector3(-w, y1, z0), new Vector3(-w, b0, z0));
            Quad(sideTriangles, stairsInfo.uvScaleWalls, 2, new Vector3(w, b0, z0), new Vector3(w, y1, z0), new Vector3(w, y1, z1), new Vector3(w, b1, z1));
        }
        float back = -front;
        Quad(sideTriangles, stairsInfo.uvScaleWalls, 0, new Vector3(w, underRise, back), new Vector3(w, h, back), new Vector3(-w, h, back), new Vector3(-w, underRise, back));
        Quad(sideTriangles, stairsInfo.uvScaleWalls, 1, new Vector3(w, 0f, front), new Vector3(w, underRise, back), new Vector3(-w, underRise, back), new Vector3(-w, 0f, front));

        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.subMeshCount = 2;
        mesh.SetTriangles(stairsTriangles, 0);
        mesh.SetTriangles(sideTriangles, 1);
        mesh.RecalculateBounds();
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = mesh;
        meshRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(stairsInfo.stairsMaterial, true), LevelEditor.GetMaterial(stairsInfo.sideMaterial, true) };
        VisualiseRecastGraph.RequireUpdate = true;
    }

    // One face of four corners given clockwise as seen from outside; uvs are planar in xy (0), xz (1) or zy (2).
    private static void Quad(List<int> triangles, float uvScale, int plane, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        int start = vertices.Count;
        Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
        foreach (Vector3 v in new Vector3[] { a, b, c, d })
        {
            vertices.Add(v);
            normals.Add(normal);
            uvs.Add((plane == 0 ? new Vector2(v.x, v.y) : plane == 1 ? new Vector2(v.x, v.z) : new Vector2(v.z, v.y)) * uvScale);
        }
        triangles.Add(start);
        triangles.Add(start + 1);
        triangles.Add(start + 2);
        triangles.Add(start);
        triangles.Add(start + 2);
        triangles.Add(start + 3);
    }

    /// <summary>
    /// Draws the stairs again over themselves with the highlight material, like the platforms' walls
    /// highlight.
    /// </summary>
    public void Highlight(Material highlightMaterial)
    {
        if (!highlightRenderer)
        {
            GameObject highlightObject = new GameObject("Highlight");
            highlightObject.layer = gameObject.layer;
            highlightObject.transform.SetParent(transform, false);
            highlightObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            highlightRenderer = highlightObject.AddComponent<MeshRenderer>();
        }
        if (!highlightRenderer.enabled || highlightRenderer.sharedMaterial != highlightMaterial)
        {
            highlightRenderer.sharedMaterials = new Material[] { highlightMaterial, highlightMaterial };
            highlightRenderer.enabled = true;
        }
    }

    public void RemoveHighlight()
    {
        if (highlightRenderer)
        {
            highlightRenderer.enabled = false;
        }
    }

    /// <summary>
    /// True for a point within the stairs' footprint, from the base up to just under the line through
    /// the steps' inner corners: the space under the steps, not their walkable top.
    /// </summary>
    public bool ContainsWorldSpacePoint(Vector3 point)
    {
        Vector3 local = transform.InverseTransformPoint(point);
        float halfDepth = stairsInfo.depth * 0.5f;
        if (Mathf.Abs(local.x) >= stairsInfo.width * 0.5f || Mathf.Abs(local.z) >= halfDepth || local.y <= -InsideTolerance)
        {
            return false;
        }
        return local.y < (local.z + halfDepth) / stairsInfo.depth * stairsInfo.height - InsideTolerance;
    }
}
