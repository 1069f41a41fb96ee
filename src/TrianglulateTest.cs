/*
 * Builds a room from the world positions of this object's child transforms, read as an ordered
 * floor outline in the XZ plane. GenerateRoom runs when the component is enabled and, outside play
 * mode, on each OnDrawGizmos call. It rejects outlines whose edges cross, triangulates the outline
 * with the external TriangulationGenerator, and fills three meshes: walls on this object's
 * MeshFilter, a floor on floorMeshFilter and a ceiling at wallHeight on ceilingMeshFilter. The
 * meshes are kept in fields so later rebuilds overwrite them in place, and they are destroyed in
 * OnDestroy. Any MeshCollider on those objects is given the same mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelraFen.TriangulationForUnity;
using System;
using TriangulationLibrary.Mesh;
using TriangulationLibrary;
using TriangulationLibrary.Geometry.Topology;
using SelraFen.TriangulationForUnity.Examples.Data;

public class TrianglulateTest : MonoBehaviour
{
    /// <summary>
    /// Wall mesh, made in OnEnable or on the first UpdateWallMesh, and shared with this object's
    /// MeshFilter and MeshCollider.
    /// </summary>
    Mesh mesh;
    /// <summary>
    /// Floor and ceiling meshes are created on first use and reused on later rebuilds.
    /// </summary>
    Mesh floorMesh;
    Mesh ceilingMesh;

    public MeshFilter floorMeshFilter;
    public MeshFilter ceilingMeshFilter;

    /// <summary>
    /// Height of the walls and of the ceiling plane; it also sets the V range of the wall UVs.
    /// </summary>
    public float wallHeight = 4.0f;
    /// <summary>
    /// UV scales multiply world distances, so larger values repeat the texture more often.
    /// </summary>
    public float uvScaleFloor = 4.0f;
    public float uvScaleWalls = 4.0f;
    public float uvScaleCeiling = 4.0f;
    public bool haveCeiling = true;
    /// <summary>
    /// Each flag adds a copy of that surface's triangles with the opposite winding, so it renders
    /// from both sides.
    /// </summary>
    public bool doBackfacesOnWalls = true;
    public bool doBackfacesOnFloor = false;
    public bool doBackfacesOnCeiling = true;

    /// <summary>
    /// Each enable replaces whatever mesh the MeshFilter held with a fresh one; without a
    /// MeshFilter nothing is built.
    /// </summary>
    void OnEnable()
    {
        if (GetComponent<MeshFilter>())
        {
            mesh = new Mesh();
            GetComponent<MeshFilter>().sharedMesh = mesh;
            if (GetComponent<MeshCollider>())
            {
                GetComponent<MeshCollider>().sharedMesh = mesh;
            }

            GenerateRoom();
        }
    }

    void OnDestroy()
    {
        if (mesh)
        {
            // DestroyImmediate also works outside play mode, where OnDrawGizmos builds these
            // meshes.
            DestroyImmediate(mesh);
        }
        mesh = null;
            
        if (floorMesh)
        {
            DestroyImmediate(floorMesh);
        }
        floorMesh = null;

        if (ceilingMesh)
        {
            DestroyImmediate(ceilingMesh);
        }
        ceilingMesh = null;
    }
        
    /// <summary>
    /// Extrudes the outline into a wall band. Point p gets bottom vertex 2p at y 0 and top vertex
    /// 2p+1 at wallHeight, plus one extra bottom/top pair repeating point 0 so the closing quad has
    /// its own UVs. With 4 points that gives 10 vertices and 24 indices. Outlines of three or fewer
    /// points are ignored.
    /// </summary>
    void UpdateWallMesh(Vector2[] points)
    {
        Vector3 upVector = new Vector3(0.0f, 1.0f, 0.0f);

        int numPoints = points.Length;
        if (numPoints > 3)
        {
            // bounds
            Bounds meshBounds = new Bounds(new Vector3(points[0].x, 0.0f, points[1].y), new Vector3(1.0f, 1.0f, 1.0f));

            int numCountourPointsPlus2 = numPoints * 2 + 2;
            int numTriangleIndices = numPoints * 6;// triangle list

            Vector3[] vertices = new Vector3[numCountourPointsPlus2];//box for every contour point
            Vector3[] normals = new Vector3[numCountourPointsPlus2];
            Vector4[] tangents = new Vector4[numCountourPointsPlus2];
            Vector2[] uvs = new Vector2[numCountourPointsPlus2];
            int[] indices = new int[numTriangleIndices];

            float progress = 0.0f;
            for (int p = 0; p < numPoints; ++p)
            {
                vertices[p * 2] = new Vector3(points[p].x, 0.0f, points[p].y);
                vertices[p * 2 + 1] = new Vector3(points[p].x, wallHeight, points[p].y);
                meshBounds.Encapsulate(vertices[p * 2]);
                meshBounds.Encapsulate(vertices[p * 2 + 1]);

                // Two triangles per edge: (bottom p, bottom p+1, top p) and (bottom p+1, top p+1,
                // top p). For the last point, p+1 lands on the repeated pair at the end. The
                // largest index, 2p+3, stays below the vertex count, so the modulo never changes a
                // value.
                indices[p * 6 + 0] = (p * 2 + 0) % numCountourPointsPlus2;
                indices[p * 6 + 1] = (p * 2 + 2) % numCountourPointsPlus2;
                indices[p * 6 + 2] = (p * 2 + 1) % numCountourPointsPlus2;
                indices[p * 6 + 3] = (p * 2 + 2) % numCountourPointsPlus2;
                indices[p * 6 + 4] = (p * 2 + 3) % numCountourPointsPlus2;
                indices[p * 6 + 5] = (p * 2 + 1) % numCountourPointsPlus2;

                // progress is the outline length walked so far, so U runs along the wall; for
                // points (0,0), (3,0), (3,4), point 2 gets U = 7 times uvScaleWalls.
                if (p>0)
                {
                    progress+=Vector2.Distance(points[p], points[p-1]);

                }
                uvs[p * 2] = new Vector2(progress*uvScaleWalls, 0.0f);
                uvs[p * 2 + 1] = new Vector2(progress*uvScaleWalls, wallHeight*uvScaleWalls);
            }

            // same first and last point - do this so the materials and uvs loop around
            vertices[numCountourPointsPlus2 - 2] = vertices[0];
            vertices[numCountourPointsPlus2 - 1] = vertices[1];

            // Adding the closing edge gives the repeated pair the full perimeter as U, so the last
            // quad does not wrap back to U 0.
            progress+=Vector2.Distance(points[numPoints-1], points[0]);
            uvs[numCountourPointsPlus2 - 2] = new Vector2(progress*uvScaleWalls, 0.0f);
            uvs[numCountourPointsPlus2 - 1] = new Vector2(progress*uvScaleWalls, wallHeight*uvScaleWalls);

            for (int p = 0; p < numPoints; ++p)
            {
                // calc normals
                Vector3 normal;
                Vector3 p1p0;
                Vector3 p2p0;

                // p1p0 points toward the next bottom vertex and p2p0 along the edge arriving from
                // the previous one; the normal is their average crossed with up, a horizontal
                // vector.
                if (p==0)
                {
                    p1p0 = (vertices[p * 2 + 2] - vertices[p * 2]).normalized;
                    p2p0 = (vertices[p * 2 + 0] - vertices[numCountourPointsPlus2 - 2]).normalized;

                }
                else
                {
                    p1p0 = (vertices[(p * 2 + 2)%numCountourPointsPlus2] - vertices[p * 2]).normalized;
                    p2p0 = (vertices[p * 2 + 0] - vertices[p * 2 - 2]).normalized;
                }

                normal = Vector3.Cross((p1p0 + p2p0) * 0.5f, upVector);

                normals[p * 2 + 0] = normal;
                normals[p * 2 + 1] = normal;

                // tangents
                normal = Vector3.Cross(upVector, normal);
                tangents[p * 2 + 0] = new Vector4(normal.x, normal.y, normal.z, 1.0f);
                tangents[p * 2 + 1] = tangents[p * 2 + 0];


                // These debug lines show the edge directions (magenta), the normal (red) and the
                // tangent (green), and are drawn only outside play mode.
                Gizmos.color = Color.magenta;
                if (!Application.isPlaying){
                    Gizmos.DrawLine(vertices[p * 2 + 0], vertices[p * 2 + 0] + p1p0);
                }
                if (!Application.isPlaying){
                    Gizmos.DrawLine(vertices[p * 2 + 0], vertices[p * 2 + 0] - p2p0);
                }
                Gizmos.color = Color.red;
                if (!Application.isPlaying){
                    Gizmos.DrawLine(vertices[p * 2 + 0], vertices[p * 2 + 0] + normals[p * 2 + 0]);
                }
                Gizmos.color = Color.green;
                if (!Application.isPlaying){
                    Gizmos.DrawLine(vertices[p * 2 + 0], vertices[p * 2 + 0] + normal);
                }
            }

            // same first and last normal
            normals[numCountourPointsPlus2 - 2] = normals[0];
            normals[numCountourPointsPlus2 - 1] = normals[1];
            tangents[numCountourPointsPlus2 - 2] = tangents[0];
            tangents[numCountourPointsPlus2 - 1] = tangents[1];

            // If no wall mesh exists yet it is created here, and the update stops when there is no
            // MeshFilter.
            if (mesh == null)
            {
                if (!GetComponent<MeshFilter>())
                {
                    return;
                }
                mesh = new Mesh();
                GetComponent<MeshFilter>().sharedMesh = mesh;
            }

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.uv = uvs;

            if (doBackfacesOnWalls){
                // The index array is doubled. The second half repeats each triangle with its last
                // two corners swapped, reversing its winding; for example (0,2,1) becomes (0,1,2).
                int orgIndicesCnt = indices.Length;
                Array.Resize(ref indices, orgIndicesCnt*2);
                int cnt = indices.Length;
                for (int i = orgIndicesCnt; i<cnt; i+=3){

                    indices[i] = indices[i - orgIndicesCnt];
                    indices[i + 1] = indices[i + 2-orgIndicesCnt];
                    indices[i + 2] = indices[i + 1-orgIndicesCnt];

                }
            }

            mesh.triangles = indices;
            mesh.bounds = meshBounds;

            if (GetComponent<MeshCollider>())
            {
                GetComponent<MeshCollider>().sharedMesh = mesh;
            }

        }
    }

    /// <summary>
    /// Lays the triangulated points flat at y 0, facing up, and uses the given triangle indices as
    /// they are. UVs are the world XZ position times uvScaleFloor. It needs a floorMeshFilter and
    /// more than three points.
    /// </summary>
    private void UpdateFloorMesh(Vector3[] points, int[] indices){
        if (floorMeshFilter && points.Length>3)
        {
            if (floorMesh == null)
            {
                floorMesh = new Mesh();
                floorMeshFilter.sharedMesh = floorMesh;
            }

            Bounds meshBounds = new Bounds(new Vector3(points[0].x, 0.0f, points[1].z), new Vector3(1.0f, 1.0f, 1.0f));

            int numPoints = points.Length;

            Vector3[] vertices = new Vector3[numPoints];
            Vector3[] normals = new Vector3[numPoints];
            Vector4[] tangents = new Vector4[numPoints];
            Vector2[] uvs = new Vector2[numPoints];

            for (int p = 0; p < numPoints; ++p)
            {
                vertices[p] = new Vector3(points[p].x, 0.0f, points[p].z);
                meshBounds.Encapsulate(vertices[p]);

                normals[p] = new Vector3(0.0f,1.0f,0.0f);
                tangents[p] =  new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
                uvs[p] =new Vector2(points[p].x,points[p].z)*uvScaleFloor;

                
            }
            floorMesh.vertices = vertices;
            floorMesh.normals = normals;
            floorMesh.tangents = tangents;
            floorMesh.uv = uvs;

            if (doBackfacesOnFloor){
                int orgIndicesCnt = indices.Length;
                // Array.Resize assigns a new array to this parameter only, so the caller's tris,
                // passed next to UpdateCeilingMesh, keeps its original length.
                Array.Resize(ref indices, orgIndicesCnt*2);
                int cnt = indices.Length;
                for (int i = orgIndicesCnt; i<cnt; i+=3){
                    indices[i] = indices[i - orgIndicesCnt];
                    indices[i + 1] = indices[i + 2-orgIndicesCnt];
                    indices[i + 2] = indices[i + 1-orgIndicesCnt];

                }
            }

            floorMesh.triangles = indices;


            floorMesh.bounds = meshBounds;

            if (floorMeshFilter.GetComponent<MeshCollider>())
            {
                floorMeshFilter.GetComponent<MeshCollider>().sharedMesh = floorMesh;
            }
        }

    }

    /// <summary>
    /// Builds the same triangulation lifted to wallHeight, with normals pointing down and UVs
    /// mirrored by the negative scale. When the ceiling is off, or the outline has three or fewer
    /// points, the ceiling filter's mesh is cleared and its collider emptied instead.
    /// </summary>
    private void UpdateCeilingMesh(Vector3[] points, int[] indices){
        if (haveCeiling && ceilingMeshFilter && points.Length>3)
        {
            if (ceilingMesh == null)
            {
                ceilingMesh = new Mesh();
                ceilingMeshFilter.sharedMesh = ceilingMesh;
            }

            Bounds meshBounds = new Bounds(new Vector3(points[0].x, wallHeight, points[1].z), new Vector3(1.0f, 1.0f, 1.0f));

            int numPoints = points.Length;

            Vector3[] vertices = new Vector3[numPoints];
            Vector3[] normals = new Vector3[numPoints];
            Vector4[] tangents = new Vector4[numPoints];
            Vector2[] uvs = new Vector2[numPoints];

            for (int p = 0; p < numPoints; ++p)
            {
                vertices[p] = new Vector3(points[p].x, wallHeight, points[p].z);
                meshBounds.Encapsulate(vertices[p]);

                normals[p] = new Vector3(0.0f,-1.0f,0.0f);
                tangents[p] =  new Vector4(-1.0f, 0.0f, 0.0f, 1.0f);

                uvs[p] =new Vector2(points[p].x,points[p].z)*-uvScaleCeiling;

                
            }
            ceilingMesh.vertices = vertices;
            ceilingMesh.normals = normals;
            ceilingMesh.tangents = tangents;
            ceilingMesh.uv = uvs;

            int numIndices = indices.Length;
            // With back faces, the second half is an unchanged copy in the floor winding, and the
            // loop below flips only the first numIndices entries. The ceiling therefore faces down
            // and its copy faces up. Without the resize, the swap writes into the caller's array
            // itself.
            if (doBackfacesOnCeiling){
                Array.Resize(ref indices, numIndices*2);
                Array.Copy(indices, 0, indices, numIndices, numIndices);
            }
            for (int i=0; i< numIndices; i+=3){
                int t = indices[i + 1];
                indices[i + 1] = indices[i + 2];
                indices[i + 2] = t;
            }
            ceilingMesh.triangles = indices;
            ceilingMesh.bounds = meshBounds;

            if (ceilingMeshFilter.GetComponent<MeshCollider>())
            {
                ceilingMeshFilter.GetComponent<MeshCollider>().sharedMesh = ceilingMesh;
            }
        } else if(ceilingMeshFilter) {
            // nMesh is whatever the filter currently holds, so that mesh object is kept but loses
            // its geometry.
            Mesh nMesh = ceilingMeshFilter.sharedMesh;
            
            if (nMesh){
                nMesh.Clear();
                ceilingMeshFilter.sharedMesh = nMesh;
            }

            if (ceilingMeshFilter.GetComponent<MeshCollider>())
            {
                ceilingMeshFilter.GetComponent<MeshCollider>().sharedMesh = null;
            }
        }



    }

    void GenerateRoom(){

        Gizmos.color = Color.yellow;
        var allTransforms = GetComponentsInChildren<Transform>();
        // GetComponentsInChildren includes this object's own transform and all deeper descendants,
        // so one slot fewer is needed; the returned order sets the outline order.
        Vector2[] points = new Vector2[allTransforms.Length-1];
        
        int totalCount = allTransforms.Length;
        int realCount = 0;
        for (int p = 0; p < totalCount; ++p)
        {
            if (allTransforms[p]!=transform){
                var pos =allTransforms[p].transform.position;
                points[realCount] = new Vector2(pos.x, pos.z);
                ++realCount;
                if (!Application.isPlaying){
                    // Sphere size grows with each point's place in the outline, so the order can
                    // be read in the scene view.
                    Gizmos.DrawSphere (pos, 0.05f * realCount);
                }
            }
        }

        int count = points.Length;

        if (count > 2)
        {
            int count_1 = count - 1;
            bool intersectionFound = false;
            // iterate all segments and test if any segment intersects
            for (int i = 0; i < count && intersectionFound == false; i++)
            {
                Vector2 aa = points[i];
                Vector2 bb = points[(i+1)%count];
                for (int s = 0; s < count_1 && intersectionFound == false; s++)	{
                    Vector2 cc = points[(i + s + 2) % count];
                    Vector2 dd = points[(i + s + 3) % count];

                    intersectionFound = LineSegment2DIntersection(aa, bb, cc, dd);
                }
            }

            // The triangulator works in XY, so the outline's X and Z are passed as X and Y and
            // moved back afterwards.
            Vector3[] nn = new Vector3[count];
            for (int n = 0; n < count; ++n){
                nn[n] = new Vector3(points[n].x, points[n].y, 0.0f);
            }

            List<Vector3> circlePoints = new List<Vector3>();

            ShapeGenerator generator = new ShapeGenerator();
            circlePoints.AddRange(generator.CreateCircle(2.0f,36));

            int[] tris;
            Vector3[] qq;

            // The outline serves as both the points and the boundary, with no holes; tris indexes
            // into qq, not into points.
            Triangulate(nn, null, nn, out tris, out qq);

            int qqCount = qq.Length;
            // Moves Y back into Z and zeroes Y, turning triangulator output into floor-plane
            // positions.
            for (int i = 0; i < qqCount; ++i){
                qq[i].z = qq[i].y;
                qq[i].y = 0.0f;
            }
            int triCount = tris.Length;


            if (!Application.isPlaying){
                Gizmos.color = intersectionFound ? Color.red : Color.blue;
                for (int s = 0; s < triCount; s += 3)
                {
                    Vector3 a = qq[tris[s + 0]];
                    Vector3 b = qq[tris[s + 1]];
                    Vector3 c = qq[tris[s + 2]];
                    Gizmos.DrawLine(a, b);
                    Gizmos.DrawLine(b, c);
                    Gizmos.DrawLine(a, c);
                }
            }

            // When edges cross, the meshes keep their previous geometry, and only the red gizmo
            // lines show the problem.
            if (!intersectionFound){
                UpdateWallMesh(points);
                UpdateFloorMesh(qq, tris);
                UpdateCeilingMesh(qq, tris);
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
            GenerateRoom();
    }

    /// <summary>
    /// Runs the external generator and copies positions and triangle corners out. After Renumber,
    /// each vertex.Id is used directly as a slot in vertices, so Ids must run from 0 to Count-1.
    /// Corners are read in the order 2, 1, 0, which reverses each triangle's winding.
    /// </summary>
    void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices)
    {
        TriangulationGenerator generator = new TriangulationGenerator();
        ITriangulatedMesh result = generator.Triangulate2DBase(points, boundaryPoints, holes);
        result.Renumber();
        // Get the points
        ICollection<IVertex> vertexCollection = result.Vertices;
        vertices = new Vector3[vertexCollection.Count];
        foreach (var vertex in vertexCollection)
        {
            vertices[vertex.Id] = vertex.Position;
        }
        // Create a list of triangles
        ICollection<Triangle> triangleCollection = result.Triangles;
        indices = new int[triangleCollection.Count * 3];
        int index = 0;
        foreach (var triangle in triangleCollection)
        {
            indices[index] = triangle.GetVertexID(2);
            indices[index + 1] = triangle.GetVertexID(1);
            indices[index + 2] = triangle.GetVertexID(0);
            index += 3;
        }
    }


    // returns true if (a,b) and (c,d) intersect, in which case t and intersectionPoint are set to a + t*(b-a)
    public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref float t, ref Vector2 intersectionPoint)
    {
        bool result = false;

        // These are the signed areas of triangles (a,b,d) and (a,b,c); opposite signs mean c and d
        // lie strictly on opposite sides of line ab.
        float denominator = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
        float numerator = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

        if (denominator * numerator < 0)
        {
            // t2 is the signed area of (a,c,d), and t2 + numerator - denominator equals that of
            // (b,c,d); opposite signs put a and b on opposite sides of line cd.
            float t2 = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
            float denominator2 = t2 + numerator - denominator;

            if (t2 * denominator2 < 0.0f)
            {
                // For a=(0,0), b=(2,0), c=(1,-1), d=(1,1): t2 is 2 and denominator2 is -2, so t is
                // 2/4 = 0.5 and the point is (1,0). Touching or collinear cases give a zero
                // product and return false.
                t = t2 / (t2 - denominator2);
                intersectionPoint = a + t * (b - a);

                result = true;
            }
        }

        return result;
    }

    public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
    {
        // Runs the same two side tests as the overload above without computing the crossing point;
        // GenerateRoom uses this one.
        bool result = false;

        float d1 = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
        float n1 = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);

        if (d1 * n1 < 0)
        {
            float t2 = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
            float n2 = t2 + n1 - d1;

            result = t2 * n2 < 0.0f;
        }

        return result;
    }
}
