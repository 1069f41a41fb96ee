/*
 * Builds a decal mesh by cutting the triangles of a hit mesh with a box around a hit point, then
 * shows the result as a new GameObject parented to the hit transform. Both constructors hand their
 * input to CreateDecal, which derives a binormal, builds six clip planes with SetupPlanes and runs
 * ClipMesh. ClipMesh moves each front-facing triangle into world space, cuts it with ClipPolygon,
 * and appends what survives through AddPolygon into fixed per-instance buffers. CreateDecal then
 * projects the gathered vertices onto the tangent and binormal for UVs and copies the buffers into
 * a Mesh, while Update only advances the age compared against lifeTime.
 */
using System;
using UnityEngine;

public class Decal2
{
    /// <summary>
    /// Caps a decal at 120 vertices and 360 indices; AddPolygon refuses any polygon that would
    /// reach either cap, and ClipMesh then stops.
    /// </summary>
    static int MAX_DECAL_VERTICES = 120;
    static int MAX_DECAL_INDICES = MAX_DECAL_VERTICES * 3;

    /// <summary>
    /// Per-instance buffers filled by AddPolygon; entries past m_VertexCount and m_IndexCount keep
    /// default zero values and are still copied into the mesh whole.
    /// </summary>
    private Vector3[] m_VertexArray = new Vector3[MAX_DECAL_VERTICES];
    private Vector3[] m_NormalArray = new Vector3[MAX_DECAL_VERTICES];
    private Vector2[] m_TexcoordArray = new Vector2[MAX_DECAL_VERTICES];
    private Color[] m_ColorArray = new Color[MAX_DECAL_VERTICES];
    private int[] m_IndexArray = new int[MAX_DECAL_INDICES];

    public string name = "";
    public Material decalMaterial;
    public Vector3 size = Vector3.one;
    public float lifeTime;

    private Transform attachedTo;
    private float timeAlive;

    public Decal2(DecalType decalType, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent)
    {
        CreateDecal(decalType.name, decalType.decalMaterial, decalType.lifeTime, decalType.size, hitTransform, hitMesh, position, normal, tangent);
    }

    public Decal2(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent)
    {
        CreateDecal(pName, pDecalMaterial, pLifeTime, pSize, hitTransform, hitMesh, position, normal, tangent);
    }

    private void CreateDecal(string pName, Material pDecalMaterial, float pLifeTime, Vector3 pSize, Transform hitTransform, Mesh hitMesh, Vector3 position, Vector3 normal, Vector3 tangent)
    {
        name = pName;
        decalMaterial = pDecalMaterial;
        lifeTime = pLifeTime;
        size = pSize;
        attachedTo = hitTransform;
        timeAlive = 0;

        m_Center = position;
        m_Normal = normal;
        m_Tangent = tangent;
        // m_Binormal equals the third axis SetupPlanes computes, so the UV v axis follows the
        // bottom and top clip direction.
        m_Binormal = Vector3.Cross(m_Normal, m_Tangent);

        m_VertexCount = 0;
        m_IndexCount = 0;

        // Must run after center, normal, tangent and size are stored, since the planes are derived
        // from them.
        SetupPlanes();


        // Per axis, u = s * textureScale / size + 0.5 * textureScale + textureOffset. With size.x
        // 2, scale 1 and offset 0, a vertex one unit along the tangent gets s = -1 and u = 0, one
        // unit against it gets u = 1, so the box width spans the texture once. decalMaterial must
        // not be null here.
        m_UVScale = new Vector2(1.0f / size.x * decalMaterial.mainTextureScale.x, 1.0f / size.y * decalMaterial.mainTextureScale.y);
        m_UVOffset = new Vector2(0.5f * decalMaterial.mainTextureScale.x + decalMaterial.mainTextureOffset.x, 0.5f * decalMaterial.mainTextureScale.y + decalMaterial.mainTextureOffset.y);
        ClipMesh(hitMesh, hitTransform.localToWorldMatrix);

        // When no triangle survives clipping, no GameObject is made and GOB, DecalRenderer and
        // DecalMesh stay null.
        if (m_VertexCount > 0)
        {
            for (int i = 0; i < m_VertexCount; i++)
            {
                Vector3 dir = m_VertexArray[i] - m_Center;
                float s = -Vector3.Dot(dir, m_Tangent);
                float t = Vector3.Dot(dir, m_Binormal);

                m_TexcoordArray[i].x = s * m_UVScale.x + m_UVOffset.x;
                m_TexcoordArray[i].y = t * m_UVScale.y + m_UVOffset.y;
            }

            decalGOB = new GameObject();
            decalGOB.name = "Decal";
            decalXForm = decalGOB.transform;
            MeshFilter filter = (MeshFilter)decalGOB.AddComponent(typeof(MeshFilter));
            decalRenderer = (MeshRenderer)decalGOB.AddComponent(typeof(MeshRenderer));

            // Vertices are clipped in world space. The object is then parented to the hit
            // transform while keeping world zero and identity rotation.
            decalMesh = filter.mesh;
            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count; normals, colors and uv must match the vertex array length.
            decalMesh.vertices = m_VertexArray;
            decalMesh.normals = m_NormalArray;
            decalMesh.colors = m_ColorArray;
            decalMesh.triangles = m_IndexArray;
            decalMesh.uv = m_TexcoordArray;

            decalRenderer.material = decalMaterial;
            decalMesh.RecalculateBounds();

            decalXForm.parent = attachedTo;
            decalXForm.position = Vector3.zero;
            decalXForm.rotation = Quaternion.identity;
        }
    }

    public float TimeAlive
    {
        get { return timeAlive; }
    }

    public MeshRenderer DecalRenderer
    {
        get { return decalRenderer; }
    }
    public GameObject GOB
    {
        get { return decalGOB; }
    }
    public Mesh DecalMesh
    {
        get { return decalMesh; }
    }
    /// <summary>
    /// Each plane keeps its positive side: with a unit tangent, left and right keep points whose
    /// offset from the center along the tangent lies between -size.x/2 and size.x/2, bottom and top
    /// do the same along the binormal with size.y/2, and back and front keep offsets along the
    /// normal between -size.z and size.z, the full depth. Example: center at the origin, tangent
    /// along x and size.x 2 keep x between -1 and 1.
    /// </summary>
    public void SetupPlanes()
    {
        // left and right planes
        Vector3 third = Vector3.Cross(m_Normal, m_Tangent);

        float c;
        c = Vector3.Dot(m_Center, m_Tangent);
        m_LeftPlane = new Plane(new Vector3(m_Tangent.x, m_Tangent.y, m_Tangent.z), size.x * 0.5f - c);
        m_RightPlane = new Plane(new Vector3(-m_Tangent.x, -m_Tangent.y, -m_Tangent.z), size.x * 0.5f + c);

        // top and bottom planes
        c = Vector3.Dot(m_Center, third);
        m_BottomPlane = new Plane(new Vector3(third.x, third.y, third.z), size.y * 0.5f - c);
        m_TopPlane = new Plane(new Vector3(-third.x, -third.y, -third.z), size.y * 0.5f + c);

        // front and back planes
        c = Vector3.Dot(m_Center, m_Normal);
        m_FrontPlane = new Plane(new Vector3(-m_Normal.x, -m_Normal.y, -m_Normal.z), size.z + c);
        m_BackPlane = new Plane(new Vector3(m_Normal.x, m_Normal.y, m_Normal.z), size.z - c);
    }

    private void ClipMesh(Mesh hitMesh, Matrix4x4 localToWorldMatrix)
    {
        // Nine slots, because each of the six planes can add at most one vertex to the starting
        // triangle.
        Vector3[] result_vertex = new Vector3[3 + 6]; // vertices after clipping a triangle against six planes
        Vector3[] result_normal = new Vector3[3 + 6]; // normals after clipping a triangle against six planes
        Vector3[] vertices = hitMesh.vertices;
        Vector3[] normals = hitMesh.normals;
        int[] triangles = hitMesh.triangles;
        int num_triangles = triangles.Length;
        for (int i = 0; i < num_triangles; i += 3)
        {
            int i1 = i;
            int i2 = i + 1;
            int i3 = i + 2;

            // get triangle's three vertices
            Vector3 p1 = vertices[triangles[i1]];
            Vector3 p2 = vertices[triangles[i2]];
            Vector3 p3 = vertices[triangles[i3]];

            // transform them to world space
            p1 = localToWorldMatrix.MultiplyPoint(p1);
            p2 = localToWorldMatrix.MultiplyPoint(p2);
            p3 = localToWorldMatrix.MultiplyPoint(p3);

            // get triangle's attached normals
            Vector3 n1 = normals[triangles[i1]];
            Vector3 n2 = normals[triangles[i2]];
            Vector3 n3 = normals[triangles[i3]];

            // transform normals to world space
            n1 = localToWorldMatrix.MultiplyVector(n1);
            n2 = localToWorldMatrix.MultiplyVector(n2);
            n3 = localToWorldMatrix.MultiplyVector(n3);
            result_normal[0] = n1;
            result_normal[1] = n2;
            result_normal[2] = n3;

            // do backface culling
            Vector3 face_normal = Vector3.Cross(p2 - p1, p3 - p1);
            if (Vector3.Dot(m_Normal, face_normal) > 0)
            {
                result_vertex[0] = p1;
                result_vertex[1] = p2;
                result_vertex[2] = p3;
                // Clip triangle against six planes.
                int clippedVertexCount = ClipPolygon(3, ref result_vertex, ref result_normal, ref result_vertex, ref result_normal);
                if (clippedVertexCount != 0)
                {
                    // Once the buffers are full, the remaining triangles are not examined.
                    if (!AddPolygon(clippedVertexCount, result_vertex, result_normal))
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The six passes alternate between the temp arrays and new_vertex/new_normal (left into temp,
    /// right into new, and so on), so after the even number of passes the polygon lies in
    /// new_vertex. A zero count from any plane stops the chain and is returned.
    /// </summary>
    private int ClipPolygon(int vertex_count, ref Vector3[] vertex, ref Vector3[] normal, ref Vector3[] new_vertex, ref Vector3[] new_normal)
    {
        Vector3[] temp_vertex = new Vector3[3 + 6];
        Vector3[] temp_normal = new Vector3[3 + 6];

        int n = ClipPolygonAgainstPlane(m_LeftPlane, vertex_count, ref vertex, ref normal, ref temp_vertex, ref temp_normal);
        if (n != 0)
        {
            n = ClipPolygonAgainstPlane(m_RightPlane, n, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
            if (n != 0)
            {
                n = ClipPolygonAgainstPlane(m_BottomPlane, n, ref new_vertex, ref new_normal, ref temp_vertex, ref temp_normal);
                if (n != 0)
                {
                    n = ClipPolygonAgainstPlane(m_TopPlane, n, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
                    if (n != 0)
                    {
                        n = ClipPolygonAgainstPlane(m_BackPlane, n, ref new_vertex, ref new_normal, ref temp_vertex, ref temp_normal);
                        if (n != 0)
                        {
                            n = ClipPolygonAgainstPlane(m_FrontPlane, n, ref temp_vertex, ref temp_normal, ref new_vertex, ref new_normal);
                        }
                    }
                }
            }
        }
        return n;
    }

    private bool AddPolygon(int vertex_count, Vector3[] vertex, Vector3[] normal)
    {
        int vc = m_VertexCount;

        // check if we have enough space for vertices
        if (vc + vertex_count >= MAX_DECAL_VERTICES)
        {
            return false;
        }

        int ic = m_IndexCount;

        // check if we have enough space for indices
        if (ic + (vertex_count - 2) * 3 >= MAX_DECAL_INDICES)
        {
            return false;
        }

        // Fan triangulation from the polygon's first vertex: k vertices yield k-2 triangles, e.g.
        // 5 give (vc,vc+1,vc+2), (vc,vc+2,vc+3), (vc,vc+3,vc+4).
        for (int i = 2; i < vertex_count; i++)
        {
            m_IndexArray[ic++] = vc;
            m_IndexArray[ic++] = vc + i - 1;
            m_IndexArray[ic++] = vc + i;
        }

        // save back indices
        m_IndexCount = ic;

        for (int i = 0; i < vertex_count; i++)
        {
            m_VertexArray[vc] = vertex[i];
            m_NormalArray[vc] = normal[i];
            float c = 1.0f;
            m_ColorArray[vc] = new Color(c, c, c, c);

            vc++;
        }
        // save back vertex count
        m_VertexCount = vc;

        return true;
    }

    private int ClipPolygonAgainstPlane(Plane plane, int vertex_count, ref Vector3[] vertex, ref Vector3[] normal, ref Vector3[] new_vertex, ref Vector3[] new_normal)
    {
        // Ten flags cover the at most nine vertices a polygon can reach.
        bool[] negative = new bool[10];

        // See how many vertices are on the negative side of the this plane, and
        // mark them for future reference.
        int negative_vertex_count = 0;
        for (int i = 0; i < vertex_count; i++)
        {
            bool neg = !plane.GetSide(vertex[i]);
            negative[i] = neg;
            if (neg)
            {
                negative_vertex_count++;
            }
        }

        // If they are all on the negative side, then we can throw away the entire
        // polygon.
        if (negative_vertex_count == vertex_count)
            return 0;


        // So they are not all on the negative side.
        int count = 0;
        // Walks each edge from previ to i, pairing the first vertex with the last: an edge leaving
        // the kept side emits its crossing point, an edge entering it emits the crossing and then
        // vertex i, and an edge fully on the kept side emits only vertex i.
        for (int i = 0; i < vertex_count; i++)
        {
            int previ = i != 0 ? i - 1 : (vertex_count - 1);
            if (negative[i])
            {
                if (!negative[previ])
                {
                    Vector3 q = vertex[previ];
                    Vector3 w = vertex[i] - q;
                    w.Normalize();

                    float t = 0;
                    // q is on the kept side and w points toward the other vertex, so the ray meets
                    // the plane and t is the distance along the unit direction to the crossing.
                    plane.Raycast(new Ray(q, w), out t);

                    new_vertex[count] = q + w * t;
                    new_normal[count] = Vector3.Lerp(normal[previ], normal[i], t);
                    count++;
                }
            }
            else
            {
                if (negative[previ])
                {
                    Vector3 q = vertex[i];
                    Vector3 w = vertex[previ] - q;
                    w.Normalize();

                    float t = 0;
                    plane.Raycast(new Ray(q, w), out t);

                    new_vertex[count] = q + w * t;

                    Vector3 n1 = normal[i];
                    Vector3 n2 = normal[previ];
                    new_normal[count] = Vector3.Lerp(n1, n2, t);
                    count++;
                }

                new_vertex[count] = vertex[i];
                new_normal[count] = normal[i];
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Advances the age by the frame time; DecalManager compares it against lifeTime to fade and
    /// remove the decal.
    /// </summary>
    public void Update()
    {
        timeAlive += Time.deltaTime;
    }

    Vector3 m_Center;
    Vector3 m_Normal;
    Vector3 m_Tangent;
    Vector3 m_Binormal;
    Vector3 m_Direction;

    Plane m_LeftPlane;
    Plane m_RightPlane;
    Plane m_TopPlane;
    Plane m_BottomPlane;
    Plane m_FrontPlane;
    Plane m_BackPlane;

    /// <summary>
    /// Counts of used buffer entries, reset in CreateDecal and advanced only by AddPolygon.
    /// </summary>
    int m_VertexCount;
    int m_IndexCount;

    Vector2 m_UVScale;
    Vector2 m_UVOffset;
    GameObject decalGOB;
    Transform decalXForm;
    Mesh decalMesh;
    MeshRenderer decalRenderer;
}
