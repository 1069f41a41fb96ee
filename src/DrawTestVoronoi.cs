/*
 * Builds a regular grid of points over a width by height rectangle, triangulates it into a mesh
 * for the object's MeshFilter, and separately scatters the same number of random points and asks
 * JALVIRIOVoronoi for the Voronoi edges between them. NewRandomVoronoi does all the generation, on
 * enable and, when newEveryFrame is set, again in each LateUpdate. LateUpdate then draws a red
 * border and the edges through GLRendering, while OnDrawGizmos draws the random sites as yellow
 * spheres and the edges as white lines. The mesh in triMesh belongs to this component and is
 * destroyed before each replacement and on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using SelraFen.TriangulationForUnity;

public class DrawTestVoronoi : MonoBehaviour
{
    public float width = 10f;
    public float height = 5f;
    public float chunkSize = 0.3f;

    public bool newEveryFrame = false;

    /// <summary>
    /// Random Voronoi sites and the edges computed from them stay null until the first generation,
    /// and both drawing methods check for that.
    /// </summary>
    List<JALVIRIOVoronoi.Point> ver = null;
    List<JALVIRIOVoronoi.Edge> edges = null;

    Mesh triMesh;

    void OnEnable()
    {
        NewRandomVoronoi(chunkSize);
    }

    void OnDisable()
    {
        if (triMesh)
        {
            DestroyImmediate(triMesh);
        }
    }

    void NewRandomVoronoi(float chunkSize)
    {
        float originWidth = width * 0.5f;
        float originHeight = height * 0.5f;

        // Grid points per side, never below 3; e.g. width 10 and chunkSize 0.3 give floor(33.3) +
        // 1 = 34 columns, and height 5 gives floor(16.7) + 1 = 17 rows, so 578 points.
        int _width = Mathf.Max(Mathf.FloorToInt(width / chunkSize) + 1, 3);
        int _height = Mathf.Max(Mathf.FloorToInt(height / chunkSize) + 1, 3);
        int _total = _width * _height;

        Vector3[] verts = new Vector3[_total];
        Vector3 vert = new Vector3();

        float xFloat = width / _width;
        float yFloat = height / _height;

        float xPos = 0f;

        for (int i = 0; i < _width; i++)
        {
            // Dividing by _width - 1 puts the last column exactly on width, so columns run from 0
            // to width inclusive; the minimum of 3 keeps this divisor nonzero.
            xPos = i * (width / (_width - 1));
            float yPos = 0f;
            for (int j = 0; j < _height; j++)
            {
                yPos = j * (height / (_height - 1));
                // Points are stored column by column: index = column * rows + row.
                int arrIndex = (i * _height) + j;
                
                vert.x = xPos;
                vert.y = yPos;
                verts[arrIndex] = (vert);
            }
        }

        TriangulationGenerator trig = new TriangulationGenerator();
        // Destroying the previous mesh first keeps regeneration, which can happen every frame,
        // from leaving one unreferenced mesh behind per call.
        if(triMesh) { DestroyImmediate(triMesh); }
        triMesh = trig.Triangulate2D(verts, null, null, true);
        // DontSave keeps the generated mesh out of saved scenes.
        triMesh.hideFlags = HideFlags.DontSave;
        if (GetComponent<MeshFilter>()) { GetComponent<MeshFilter>().sharedMesh = triMesh; }

        JALVIRIOVoronoi v = new JALVIRIOVoronoi();
        ver = new List<JALVIRIOVoronoi.Point>();
        for (int i = 0; i < _total; i++)
        {
            // The random sites reuse the grid's point count but fall anywhere in the rectangle,
            // unrelated to the triangulated grid.
            ver.Add(new JALVIRIOVoronoi.Point(width * Random.value, height * Random.value));
        }

        edges = v.GetEdges(ver, width, height);

    }

    void LateUpdate()
    {
        if (newEveryFrame)
        {
            NewRandomVoronoi(chunkSize);
        }

        GLRendering.DrawLine(PrideTor.Vector3Zero, new Vector3(width, 0, 0), Color.red);
        GLRendering.DrawLine(new Vector3(width, 0, 0), new Vector3(width, height, 0), Color.red);
        GLRendering.DrawLine(new Vector3(width, height, 0), new Vector3(0, height, 0), Color.red);
        GLRendering.DrawLine(PrideTor.Vector3Zero, new Vector3(0, height, 0), Color.red);

        if (edges != null)
        {
            Vector3 start = new Vector3();
            Vector3 end = new Vector3();
            int i_Amount = edges.Count;

            for (int i = 0; i < i_Amount; i++)
            {
                JALVIRIOVoronoi.Edge edge = edges[i];
                start.x = edge.left.x;
                start.y = edge.left.y;
                end.x = edge.right.x;
                end.y = edge.right.y;
                start.x = edge.start.x; start.y = edge.start.y;
                end.x = edge.end.x; end.y = edge.end.y;

                GLRendering.DrawLine(start, end);
            }
        }
    }

    void OnDrawGizmos()
    {
        if(edges != null && edges.Count > 0 && ver != null)
        {
            Gizmos.color = Color.yellow;

            for (int i = 0; i < ver.Count; i++)
            {
                Gizmos.DrawSphere(new Vector3(ver[i].x, ver[i].y), 0.05f);
            }

            Vector3 start = new Vector3();
            Vector3 end = new Vector3();
            int i_Amount = edges.Count;
            for (int i = 0; i < i_Amount; i++)
            {
                JALVIRIOVoronoi.Edge edge = edges[i];
                start.x = edge.left.x; start.y = edge.left.y;
                end.x = edge.right.x; end.y = edge.right.y;
                Gizmos.color = Color.red;
                Gizmos.color = Color.white;

                start.x = edge.start.x; start.y = edge.start.y;
                end.x = edge.end.x; end.y = edge.end.y;
                Gizmos.DrawLine(start, end);
            }
        }
    }
}
