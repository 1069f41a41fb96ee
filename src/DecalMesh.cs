/*
 * Projects decals by clipping the triangles of other objects' meshes against a box in a
 * projector's space, then collecting the clipped pieces into one growing mesh on this object.
 * CreateDecal takes each source triangle, culls it by facing angle and maps its corners into
 * projector space. It then keeps, clips or drops the triangle and appends vertices, normals,
 * tangents and indices to shared arrays, calling GrowArrays when room runs short and
 * IntersectRayKnown to find where edges leave the box. The arrays and counts keep growing across
 * calls until ClearMesh resets them. OnEnable must run first, since it sets the MeshFilter and the
 * two meshes that CreateDecal writes to in turn.
 */
using UnityEngine;

public class DecalMesh : MonoBehaviour
{
    /// <summary>
    /// Face numbering used as faceHit by IntersectRayKnown and as the index into times: 0 and 1 are
    /// the x = -0.5 and x = 0.5 planes, 2 and 3 the y planes, 4 and 5 the z = 0 and z = 1 planes,
    /// and 6 means no plane lies ahead; the clipping code writes these values as literals.
    /// </summary>
    private const int FaceNX = 0;
    private const int FacePX = 1;
    private const int FaceNY = 2;
    private const int FacePY = 3;
    private const int FaceNZ = 4;
    private const int FacePZ = 5;
    private const int FaceNone = 6;
    /// <summary>
    /// Largest angle in degrees between a triangle's normal in projector space and the projector's
    /// -z axis for the triangle to be kept; at 90 a triangle lying edge-on to the projector is
    /// still kept.
    /// </summary>
    public float allowedNormalAngle = 90f;
    /// <summary>
    /// Targets for the Create Decal context menu only.
    /// </summary>
    public MeshFilter[] testMeshFilters;
    private bool atCapacity;
    /// <summary>
    /// Tracks the length of vertices, normals and tangents; triangles always holds three times as
    /// many entries.
    /// </summary>
    private int currentVertexArrayLength = 1000;
    private int vertexCount;
    private int triangleCount;
    /// <summary>
    /// Once growing would pass this limit, atCapacity stays set and CreateDecal adds nothing more
    /// until the decal is cleared.
    /// </summary>
    private const int MaxVertices = 64000;
    private Mesh currentMesh;
    private Mesh meshA;
    private Mesh meshB;
    private MeshFilter thisMeshFilter;
    private Vector3[] vertices = new Vector3[1000];
    private Vector3[] normals = new Vector3[1000];
    /// <summary>
    /// v3, tangentXYZ and vLs are scratch values reused by every triangle in CreateDecal; vLs holds
    /// the current triangle's corners in projector space and is overwritten as edges are clipped.
    /// </summary>
    private Vector3 v3;
    private Vector4[] tangents = new Vector4[1000];
    private Vector3 tangentXYZ;
    private int[] triangles = new int[3000];
    public bool doubleBuffer = true;
    private Vector3[] vLs = new Vector3[3];
    /// <summary>
    /// Shared scratch for IntersectRayKnown; an axis whose direction is zero gets zero times and
    /// is ignored.
    /// </summary>
    private float[] times = new float[6];
    /// <summary>
    /// Reuses the mesh already on this object's MeshFilter, emptied, as the first buffer and
    /// creates a second one; CreateDecal needs both meshes and thisMeshFilter to be set here first.
    /// </summary>
    private void OnEnable()
    {
        thisMeshFilter = GetComponent<MeshFilter>();
        meshA = thisMeshFilter.sharedMesh;
        if (meshA == null)
        {
            meshA = new Mesh();
        }
        else
        {
            meshA.Clear();
        }

        meshB = new Mesh();
        currentMesh = meshA;
    }

    private void Update()
    {
    }

    private bool GrowArrays()
    {
        // Grows in steps of 1000 vertices and 3000 indices; from 63000 the step to 64000 still
        // succeeds, but the next one would reach 65000 and sets atCapacity instead.
        int newVertexCapacity = currentVertexArrayLength + 1000;
        if (newVertexCapacity > MaxVertices)
        {
            atCapacity = true;
            return false;
        }

        int newTriangleCapacity = triangles.Length + 3000;
        System.Array.Resize(ref vertices, newVertexCapacity);
        System.Array.Resize(ref normals, newVertexCapacity);
        System.Array.Resize(ref tangents, newVertexCapacity);
        System.Array.Resize(ref triangles, newTriangleCapacity);
        currentVertexArrayLength = newVertexCapacity;
        return true;
    }

    [ContextMenu("Clear Decal")]
    private void ClearMesh()
    {
        // Only the arrays and counts are reset; the meshes keep their current contents until the
        // next CreateDecal writes a new one.
        vertexCount = 0;
        triangleCount = 0;
        // atCapacity is reset here, so a cleared decal can be filled again.
        atCapacity = false;
        currentVertexArrayLength = 1000;
        vertices = new Vector3[1000];
        normals = new Vector3[1000];
        tangents = new Vector4[1000];
        triangles = new int[3000];
    }

    [ContextMenu("Create Decal")]
    private void CreateDecal()
    {
        // Projects from this object's own position, rotation and local scale onto each test
        // target.
        for (int i = 0; i < testMeshFilters.Length; i++)
        {
            CreateDecal(testMeshFilters[i].transform, transform.position, transform.rotation, transform.localScale);
        }
    }

    /// <summary>
    /// Position, rotation and size define the projector box: in its local space it spans -0.5 to
    /// 0.5 in x and y and 0 to 1 in z, so size (2, 2, 1) covers a 2 by 2 area reaching one unit
    /// forward from position.
    /// </summary>
    public void CreateDecal(Transform otherObject, Vector3 position, Quaternion rotation, Vector3 size)
    {
        if (atCapacity)
        {
            return;
        }

        Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(position, rotation, size);
        // inverse maps world points into projector space; outputMatrix applies this object's
        // worldToLocalMatrix and then the projector's TRS to each projector-space point before it
        // is stored.
        Matrix4x4 inverse = localToWorldMatrix.inverse;
        Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
        Matrix4x4 outputMatrix = localToWorldMatrix * worldToLocalMatrix;
        Vector3 projectorBack = -Vector3.forward;
        float maxAngleRadians = allowedNormalAngle * (Mathf.PI / 180f);
        Mesh mesh = null;
        MeshFilter meshFilter = otherObject.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            mesh = meshFilter.sharedMesh;
        }

        if (mesh == null)
        {
            // With no MeshFilter the mesh is taken from a MeshCollider, if the object has one.
            MeshCollider meshCollider = otherObject.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                mesh = meshCollider.sharedMesh;
            }
        }

        if (mesh == null)
        {
            return;
        }

        // The source arrays are read once into locals that shadow the fields; the fields are
        // reached through "this." below.
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        int[] triangles = mesh.triangles;
        int triangleIndexCount = triangles.Length;
        Matrix4x4 otherLocalToWorld = otherObject.localToWorldMatrix;
        for (int i = 0; i < triangleIndexCount; i += 3)
        {
            // A triangle adds at most four vertices and six indices, so room is checked before
            // each one; if growth is refused the loop stops and the mesh is still written with
            // what was gathered.
            if (vertexCount + 4 >= currentVertexArrayLength && !GrowArrays())
            {
                break;
            }

            Vector3 corner0 = vertices[triangles[i]];
            Vector3 corner1 = vertices[triangles[i + 1]];
            Vector3 corner2 = vertices[triangles[i + 2]];
            // Only the first corner's normal is used for the whole face; without mesh normals the
            // cross product of two edges is used instead, then the result is taken to world and on
            // into projector space.
            Vector3 faceNormal = inverse.MultiplyVector(otherLocalToWorld.MultiplyVector(normals.Length > 0 ? normals[triangles[i]] : Vector3.Cross(corner1 - corner0, corner2 - corner0))).normalized;
            // Example with the default 90 degrees: a normal of (0, 0, -1) gives angle 0 and is
            // kept, (1, 0, 0) gives exactly 90 and is kept, and (0, 0, 1) gives 180 and is
            // skipped.
            if (Mathf.Acos(Vector3.Dot(faceNormal, projectorBack)) > maxAngleRadians)
            {
                continue;
            }

            faceNormal = outputMatrix.MultiplyVector(faceNormal);
            // The first corner's tangent, or zero without mesh tangents, is taken through world
            // into this object's space; only xyz change, so w keeps its handedness sign.
            Vector4 tangent = tangents.Length > 0 ? tangents[triangles[i]] : Vector4.zero;
            tangentXYZ.x = tangent.x;
            tangentXYZ.y = tangent.y;
            tangentXYZ.z = tangent.z;
            tangentXYZ = worldToLocalMatrix.MultiplyVector(otherLocalToWorld.MultiplyVector(tangentXYZ));
            tangent.x = tangentXYZ.x;
            tangent.y = tangentXYZ.y;
            tangent.z = tangentXYZ.z;
            corner0 = otherLocalToWorld.MultiplyPoint(corner0);
            corner1 = otherLocalToWorld.MultiplyPoint(corner1);
            corner2 = otherLocalToWorld.MultiplyPoint(corner2);
            vLs[0] = inverse.MultiplyPoint(corner0);
            vLs[1] = inverse.MultiplyPoint(corner1);
            vLs[2] = inverse.MultiplyPoint(corner2);
            // A corner counts as inside when it lies in the unit projector box, boundaries
            // included; a triangle with no corner inside is dropped even if its edges cross the
            // box.
            bool inside0 = vLs[0].x >= -0.5f && vLs[0].x <= 0.5f && vLs[0].y >= -0.5f && vLs[0].y <= 0.5f && vLs[0].z >= 0f && vLs[0].z <= 1f;
            bool inside1 = vLs[1].x >= -0.5f && vLs[1].x <= 0.5f && vLs[1].y >= -0.5f && vLs[1].y <= 0.5f && vLs[1].z >= 0f && vLs[1].z <= 1f;
            bool inside2 = vLs[2].x >= -0.5f && vLs[2].x <= 0.5f && vLs[2].y >= -0.5f && vLs[2].y <= 0.5f && vLs[2].z >= 0f && vLs[2].z <= 1f;
            if (!inside0 && !inside1 && !inside2)
            {
                continue;
            }

            // Fully inside triangles are copied as they are, as three new vertices and one
            // triangle.
            if (inside0 && inside1 && inside2)
            {
                Vector3 normal1 = faceNormal;
                Vector3 normal2 = faceNormal;
                this.vertices[vertexCount] = outputMatrix.MultiplyPoint(vLs[0]);
                this.vertices[vertexCount + 1] = outputMatrix.MultiplyPoint(vLs[1]);
                this.vertices[vertexCount + 2] = outputMatrix.MultiplyPoint(vLs[2]);
                this.normals[vertexCount] = faceNormal;
                this.normals[vertexCount + 1] = normal1;
                this.normals[vertexCount + 2] = normal2;
                this.tangents[vertexCount] = tangent;
                this.tangents[vertexCount + 1] = tangent;
                this.tangents[vertexCount + 2] = tangent;
                this.triangles[triangleCount] = vertexCount;
                this.triangles[triangleCount + 1] = vertexCount + 1;
                this.triangles[triangleCount + 2] = vertexCount + 2;
                triangleCount += 3;
                vertexCount += 3;
                continue;
            }

            // With one corner inside, the other two are pulled back along their edges onto the
            // box; if they land on different planes, a fourth vertex fills the gap between them.
            int insideCount = (inside0 ? 1 : 0) + (inside1 ? 1 : 0) + (inside2 ? 1 : 0);
            if (insideCount == 1)
            {
                int insideCorner = (inside0 ? 0 : (inside1 ? 1 : 2));
                int[] outsideCorners = new int[2];
                if (inside0)
                {
                    outsideCorners[0] = 1;
                    outsideCorners[1] = 2;
                }
                else if (inside1)
                {
                    outsideCorners[0] = 0;
                    outsideCorners[1] = 2;
                }
                else if (inside2)
                {
                    outsideCorners[0] = 0;
                    outsideCorners[1] = 1;
                }

                // Directions are normalized so IntersectRayKnown returns a distance, and each
                // clipped point is the inside corner plus direction times that distance.
                Vector3 dir = vLs[outsideCorners[0]] - vLs[insideCorner];
                float magnitude = dir.magnitude;
                float inverseLength = 1f / magnitude;
                dir *= inverseLength;
                Vector3 dir2 = vLs[outsideCorners[1]] - vLs[insideCorner];
                float magnitude2 = dir2.magnitude;
                float inverseLength2 = 1f / magnitude2;
                dir2 *= inverseLength2;
                int faceHit = 6;
                float hitDistance = IntersectRayKnown(vLs[insideCorner], dir, out faceHit);
                int faceHit2 = 6;
                float hitDistance2 = IntersectRayKnown(vLs[insideCorner], dir2, out faceHit2);
                vLs[outsideCorners[0]] = vLs[insideCorner] + dir * hitDistance;
                vLs[outsideCorners[1]] = vLs[insideCorner] + dir2 * hitDistance2;
                Vector3 normal1 = faceNormal;
                Vector3 normal2 = faceNormal;
                this.vertices[vertexCount] = outputMatrix.MultiplyPoint(vLs[0]);
                this.vertices[vertexCount + 1] = outputMatrix.MultiplyPoint(vLs[1]);
                this.vertices[vertexCount + 2] = outputMatrix.MultiplyPoint(vLs[2]);
                this.normals[vertexCount] = faceNormal;
                this.normals[vertexCount + 1] = normal1;
                this.normals[vertexCount + 2] = normal2;
                this.tangents[vertexCount] = tangent;
                this.tangents[vertexCount + 1] = tangent;
                this.tangents[vertexCount + 2] = tangent;
                this.triangles[triangleCount] = vertexCount;
                this.triangles[triangleCount + 1] = vertexCount + 1;
                this.triangles[triangleCount + 2] = vertexCount + 2;
                triangleCount += 3;
                // The fourth vertex is built per axis: where one clipped point lies on a plane of
                // that axis its coordinate is taken, otherwise the two are averaged. Example: hits
                // on face 1 (x = 0.5) and face 3 (y = 0.5) give v3 = (0.5, 0.5, average z), the
                // box corner between them.
                if (faceHit != faceHit2)
                {
                    Vector3 normal3 = faceNormal;
                    v3.x = ((faceHit == 1 || faceHit == 0) ? vLs[outsideCorners[0]].x : ((faceHit2 == 1 || faceHit2 == 0) ? vLs[outsideCorners[1]].x : (vLs[outsideCorners[0]].x * 0.5f + vLs[outsideCorners[1]].x * 0.5f)));
                    v3.y = ((faceHit == 3 || faceHit == 2) ? vLs[outsideCorners[0]].y : ((faceHit2 == 3 || faceHit2 == 2) ? vLs[outsideCorners[1]].y : (vLs[outsideCorners[0]].y * 0.5f + vLs[outsideCorners[1]].y * 0.5f)));
                    v3.z = ((faceHit == 5 || faceHit == 4) ? vLs[outsideCorners[0]].z : ((faceHit2 == 5 || faceHit2 == 4) ? vLs[outsideCorners[1]].z : (vLs[outsideCorners[0]].z * 0.5f + vLs[outsideCorners[1]].z * 0.5f)));
                    this.vertices[vertexCount + 3] = outputMatrix.MultiplyPoint(v3);
                    this.normals[vertexCount + 3] = normal3;
                    this.tangents[vertexCount + 3] = tangent;
                    // The extra triangle joins the two clipped corners through vertex three; its
                    // index order switches when corner 1 is the inside one.
                    if (!inside1)
                    {
                        this.triangles[triangleCount] = vertexCount + outsideCorners[0];
                        this.triangles[triangleCount + 1] = vertexCount + 3;
                        this.triangles[triangleCount + 2] = vertexCount + outsideCorners[1];
                    }
                    else
                    {
                        this.triangles[triangleCount] = vertexCount + 3;
                        this.triangles[triangleCount + 1] = vertexCount + outsideCorners[0];
                        this.triangles[triangleCount + 2] = vertexCount + outsideCorners[1];
                    }

                    triangleCount += 3;
                    vertexCount++;
                }

                // Three vertices are always added here, plus the extra one counted just above.
                vertexCount += 3;
            }
            else if (insideCount == 2)
            {
                // Index of the single outside corner; insideCorners then holds the two inside corners in
                // ascending order.
                int outsideCorner = ((inside1 && inside2) ? 0 : ((inside0 && inside2) ? 1 : 2));
                int[] insideCorners = new int[2];
                int insideSlot = 0;
                if (inside0)
                {
                    insideCorners[insideSlot] = 0;
                    insideSlot++;
                }

                if (inside1)
                {
                    insideCorners[insideSlot] = 1;
                    insideSlot++;
                }

                if (inside2)
                {
                    insideCorners[insideSlot] = 2;
                }

                // Each inside corner casts a ray toward the outside corner, giving two clipped
                // points; the four vertices are the first inside corner, its clipped point, the
                // second clipped point and the second inside corner.
                Vector3 dir3 = vLs[outsideCorner] - vLs[insideCorners[0]];
                float magnitude3 = dir3.magnitude;
                float inverseLength3 = 1f / magnitude3;
                dir3 *= inverseLength3;
                Vector3 dir4 = vLs[outsideCorner] - vLs[insideCorners[1]];
                float magnitude4 = dir4.magnitude;
                float inverseLength4 = 1f / magnitude4;
                dir4 *= inverseLength4;
                int faceHit3 = 6;
                float hitDistance3 = IntersectRayKnown(vLs[insideCorners[0]], dir3, out faceHit3);
                int faceHit4 = 6;
                float hitDistance4 = IntersectRayKnown(vLs[insideCorners[1]], dir4, out faceHit4);
                Vector3 clippedPoint = vLs[insideCorners[0]] + dir3 * hitDistance3;
                Vector3 clippedPoint2 = vLs[insideCorners[1]] + dir4 * hitDistance4;
                Vector3 normal1 = faceNormal;
                Vector3 normal2 = faceNormal;
                Vector3 normal3 = faceNormal;
                this.vertices[vertexCount] = outputMatrix.MultiplyPoint(vLs[insideCorners[0]]);
                this.vertices[vertexCount + 1] = outputMatrix.MultiplyPoint(clippedPoint);
                this.vertices[vertexCount + 2] = outputMatrix.MultiplyPoint(clippedPoint2);
                this.vertices[vertexCount + 3] = outputMatrix.MultiplyPoint(vLs[insideCorners[1]]);
                this.normals[vertexCount] = faceNormal;
                this.normals[vertexCount + 1] = normal1;
                this.normals[vertexCount + 2] = normal2;
                this.normals[vertexCount + 3] = normal3;
                this.tangents[vertexCount] = tangent;
                this.tangents[vertexCount + 1] = tangent;
                this.tangents[vertexCount + 2] = tangent;
                this.tangents[vertexCount + 3] = tangent;
                // The quad is split into two triangles sharing vertices one and three; the index
                // order differs when the inside corners are 0 and 2.
                if ((inside0 && inside1) || (inside1 && inside2))
                {
                    this.triangles[triangleCount] = vertexCount;
                    this.triangles[triangleCount + 1] = vertexCount + 3;
                    this.triangles[triangleCount + 2] = vertexCount + 1;
                    this.triangles[triangleCount + 3] = vertexCount + 3;
                    this.triangles[triangleCount + 4] = vertexCount + 2;
                    this.triangles[triangleCount + 5] = vertexCount + 1;
                }
                else if (inside0 && inside2)
                {
                    this.triangles[triangleCount] = vertexCount;
                    this.triangles[triangleCount + 1] = vertexCount + 1;
                    this.triangles[triangleCount + 2] = vertexCount + 3;
                    this.triangles[triangleCount + 3] = vertexCount + 3;
                    this.triangles[triangleCount + 4] = vertexCount + 1;
                    this.triangles[triangleCount + 5] = vertexCount + 2;
                }

                triangleCount += 6;
                vertexCount += 4;
            }
        }

        // The whole arrays are assigned, not just the filled part, so entries past vertexCount
        // stay as zero vertices and the unused indices all point at vertex 0, forming zero-area
        // triangles.
        currentMesh.Clear();
        currentMesh.vertices = this.vertices;
        currentMesh.normals = this.normals;
        currentMesh.tangents = this.tangents;
        currentMesh.triangles = this.triangles;
        thisMeshFilter.sharedMesh = currentMesh;
        // With doubleBuffer on, the next call clears and fills the other mesh, leaving the one
        // just assigned untouched; with it off the same mesh is cleared and refilled each time.
        if (doubleBuffer)
        {
            if (currentMesh == meshA)
            {
                currentMesh = meshB;
            }
            else
            {
                currentMesh = meshA;
            }
        }
    }

    /// <summary>
    /// Returns the distance along the ray to the first box plane it meets ahead of an origin inside
    /// the box, and reports that plane in faceHit. Example: origin (0, 0, 0.5) and direction (1, 0,
    /// 0) give times -0.5 and 0.5 for the x planes and zero for the rest, so the result is 0.5 with
    /// faceHit 1.
    /// </summary>
    private float IntersectRayKnown(Vector3 rayOrigin, Vector3 rayDirection, out int faceHit)
    {
        if (rayDirection.x != 0f)
        {
            float inverseX = 1f / rayDirection.x;
            times[0] = (-0.5f - rayOrigin.x) * inverseX;
            times[1] = (0.5f - rayOrigin.x) * inverseX;
        }
        else
        {
            times[0] = 0f;
            times[1] = 0f;
        }

        if (rayDirection.y != 0f)
        {
            float inverseY = 1f / rayDirection.y;
            times[2] = (-0.5f - rayOrigin.y) * inverseY;
            times[3] = (0.5f - rayOrigin.y) * inverseY;
        }
        else
        {
            times[2] = 0f;
            times[3] = 0f;
        }

        if (rayDirection.z != 0f)
        {
            float inverseZ = 1f / rayDirection.z;
            // The z planes are 0 and 1, not -0.5 and 0.5, matching the box depth.
            times[4] = -rayOrigin.z * inverseZ;
            times[5] = (1f - rayOrigin.z) * inverseZ;
        }
        else
        {
            times[4] = 0f;
            times[5] = 0f;
        }

        faceHit = 6;
        float nearestTime = 0f;
        // Non-positive times are skipped; nearestTime starts at 0 and so takes the first positive
        // time, after which only smaller ones replace it.
        for (int i = 0; i < 6; i++)
        {
            if (times[i] <= 0f)
            {
                continue;
            }

            if (times[i] < nearestTime || nearestTime == 0f)
            {
                faceHit = i;
                nearestTime = times[i];
            }
        }

        // No positive time leaves faceHit at 6 and returns 0, placing the clipped point on the ray
        // origin.
        if (faceHit > 5)
        {
            return 0f;
        }

        return times[faceHit];
    }
}
