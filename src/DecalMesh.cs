using UnityEngine;

/// <summary>
/// Cuts scene triangles against the projector's unit box and appends the pieces to one mesh that
/// keeps growing until ClearMesh or capacity.
/// </summary>
public class DecalMesh : MonoBehaviour
{
    /// <summary>
    /// Face indices follow the order of the times array in IntersectRayKnown: x pair, y pair, z
    /// pair, negative side first; FaceNone (6) means no face was hit.
    /// </summary>
    private const int FaceNX = 0;
    private const int FacePX = 1;
    private const int FaceNY = 2;
    private const int FacePY = 3;
    private const int FaceNZ = 4;
    private const int FacePZ = 5;
    private const int FaceNone = 6;
    public float allowedNormalAngle = 90f;
    public MeshFilter[] testMeshFilters;
    private bool atCapacity;
    /// <summary>
    /// Vertex capacity grows in steps of 1000 and triangle index capacity in steps of 3000, so
    /// indices stay at three per vertex.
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
    private void OnEnable()
    {
        thisMeshFilter = GetComponent<MeshFilter>();
        // The filter's existing mesh is reused and cleared, so whatever it held before enabling is
        // lost.
        meshA = thisMeshFilter.sharedMesh;
        if (meshA == null)
        {
            meshA = new Mesh();
        }
        else
        {
            meshA.Clear();
        }

        // The second buffer lets the next rebuild write into a mesh that is not the one the filter
        // is currently showing.
        meshB = new Mesh();
        currentMesh = meshA;
    }

    private void Update()
    {
    }

    private bool GrowArrays()
    {
        int num = currentVertexArrayLength + 1000;
        // Example: from 63000 the next step would be 64000, which is allowed; from 64000 the next
        // step, 65000, sets atCapacity.
        if (num > MaxVertices)
        {
            atCapacity = true;
            return false;
        }

        int num2 = triangles.Length + 3000;
        System.Array.Resize(ref vertices, num);
        System.Array.Resize(ref normals, num);
        System.Array.Resize(ref tangents, num);
        System.Array.Resize(ref triangles, num2);
        currentVertexArrayLength = num;
        return true;
    }

    [ContextMenu("Clear Decal")]
    private void ClearMesh()
    {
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
        for (int i = 0; i < testMeshFilters.Length; i++)
        {
            CreateDecal(testMeshFilters[i].transform, transform.position, transform.rotation, transform.localScale);
        }
    }

    public void CreateDecal(Transform otherObject, Vector3 position, Quaternion rotation, Vector3 size)
    {
        // The public overload also refuses to run with no test filters, even though it projects
        // onto otherObject only.
        if (atCapacity || testMeshFilters == null || testMeshFilters.Length == 0)
        {
            return;
        }

        // The projector box spans x and y from -0.5 to 0.5 and z from 0 to 1 in this TRS space;
        // size scales that box.
        Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(position, rotation, size);
        Matrix4x4 inverse = localToWorldMatrix.inverse;
        Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
        Matrix4x4 obj = localToWorldMatrix * worldToLocalMatrix;
        Vector3 vector = -Vector3.forward;
        // Example: the default 90 degrees gives about 1.571 radians, keeping every triangle whose
        // normal does not point away from the projector.
        float num = allowedNormalAngle * ((float)Mathf.PI / 180f);
        Mesh mesh = null;
        MeshFilter component = otherObject.GetComponent<MeshFilter>();
        if (component != null)
        {
            mesh = component.sharedMesh;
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

        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        int[] triangles = mesh.triangles;
        int num2 = triangles.Length;
        Matrix4x4 localToWorldMatrix2 = otherObject.localToWorldMatrix;
        for (int i = 0; i < num2; i += 3)
        {
            // One cut triangle can add up to four vertices, so room for four is checked before
            // each triangle.
            if (vertexCount + 4 >= currentVertexArrayLength && !GrowArrays())
            {
                break;
            }

            Vector3 vector2 = vertices[triangles[i]];
            Vector3 vector3 = vertices[triangles[i + 1]];
            Vector3 vector4 = vertices[triangles[i + 2]];
            // Only the first vertex's normal decides whether the whole triangle faces the
            // projector.
            Vector3 vector5 = inverse.MultiplyVector(localToWorldMatrix2.MultiplyVector(normals.Length > 0 ? normals[triangles[i]] : Vector3.Cross(vector3 - vector2, vector4 - vector2))).normalized;
            // Comparing against -forward means surfaces must face back toward the projector along
            // its negative z.
            if (Mathf.Acos(Vector3.Dot(vector5, vector)) > num)
            {
                continue;
            }

            vector5 = obj.MultiplyVector(vector5);
            Vector4 vector6 = tangents.Length > 0 ? tangents[triangles[i]] : Vector4.zero;
            tangentXYZ.x = vector6.x;
            tangentXYZ.y = vector6.y;
            tangentXYZ.z = vector6.z;
            tangentXYZ = worldToLocalMatrix.MultiplyVector(localToWorldMatrix2.MultiplyVector(tangentXYZ));
            vector6.x = tangentXYZ.x;
            vector6.y = tangentXYZ.y;
            vector6.z = tangentXYZ.z;
            vector2 = localToWorldMatrix2.MultiplyPoint(vector2);
            vector3 = localToWorldMatrix2.MultiplyPoint(vector3);
            vector4 = localToWorldMatrix2.MultiplyPoint(vector4);
            vLs[0] = inverse.MultiplyPoint(vector2);
            vLs[1] = inverse.MultiplyPoint(vector3);
            vLs[2] = inverse.MultiplyPoint(vector4);
            bool flag2 = vLs[0].x >= -0.5f && vLs[0].x <= 0.5f && vLs[0].y >= -0.5f && vLs[0].y <= 0.5f && vLs[0].z >= 0f && vLs[0].z <= 1f;
            bool flag3 = vLs[1].x >= -0.5f && vLs[1].x <= 0.5f && vLs[1].y >= -0.5f && vLs[1].y <= 0.5f && vLs[1].z >= 0f && vLs[1].z <= 1f;
            bool flag4 = vLs[2].x >= -0.5f && vLs[2].x <= 0.5f && vLs[2].y >= -0.5f && vLs[2].y <= 0.5f && vLs[2].z >= 0f && vLs[2].z <= 1f;
            // Triangles with no corner inside are skipped even if an edge crosses the box.
            if (!flag2 && !flag3 && !flag4)
            {
                continue;
            }

            if (flag2 && flag3 && flag4)
            {
                Vector3 vector7 = vector5;
                Vector3 vector8 = vector5;
                this.vertices[vertexCount] = obj.MultiplyPoint(vLs[0]);
                this.vertices[vertexCount + 1] = obj.MultiplyPoint(vLs[1]);
                this.vertices[vertexCount + 2] = obj.MultiplyPoint(vLs[2]);
                this.normals[vertexCount] = vector5;
                this.normals[vertexCount + 1] = vector7;
                this.normals[vertexCount + 2] = vector8;
                this.tangents[vertexCount] = vector6;
                this.tangents[vertexCount + 1] = vector6;
                this.tangents[vertexCount + 2] = vector6;
                this.triangles[triangleCount] = vertexCount;
                this.triangles[triangleCount + 1] = vertexCount + 1;
                this.triangles[triangleCount + 2] = vertexCount + 2;
                triangleCount += 3;
                vertexCount += 3;
                continue;
            }

            int num3 = (flag2 ? 1 : 0) + (flag3 ? 1 : 0) + (flag4 ? 1 : 0);
            // One corner inside: the two outside corners are pulled to where their edges leave the
            // box along rays from the inside corner.
            if (num3 == 1)
            {
                int num4 = (flag2 ? 0 : (flag3 ? 1 : 2));
                int[] array = new int[2];
                if (flag2)
                {
                    array[0] = 1;
                    array[1] = 2;
                }
                else if (flag3)
                {
                    array[0] = 0;
                    array[1] = 2;
                }
                else if (flag4)
                {
                    array[0] = 0;
                    array[1] = 1;
                }

                Vector3 dir = vLs[array[0]] - vLs[num4];
                float magnitude = dir.magnitude;
                // A zero-length edge gives infinity here and the clipped vertex ends up
                // non-finite.
                float num5 = 1f / magnitude;
                dir *= num5;
                Vector3 dir2 = vLs[array[1]] - vLs[num4];
                float magnitude2 = dir2.magnitude;
                float num6 = 1f / magnitude2;
                dir2 *= num6;
                int faceHit = 6;
                float num7 = IntersectRayKnown(vLs[num4], dir, out faceHit);
                int faceHit2 = 6;
                float num8 = IntersectRayKnown(vLs[num4], dir2, out faceHit2);
                vLs[array[0]] = vLs[num4] + dir * num7;
                vLs[array[1]] = vLs[num4] + dir2 * num8;
                Vector3 vector9 = vector5;
                Vector3 vector10 = vector5;
                this.vertices[vertexCount] = obj.MultiplyPoint(vLs[0]);
                this.vertices[vertexCount + 1] = obj.MultiplyPoint(vLs[1]);
                this.vertices[vertexCount + 2] = obj.MultiplyPoint(vLs[2]);
                this.normals[vertexCount] = vector5;
                this.normals[vertexCount + 1] = vector9;
                this.normals[vertexCount + 2] = vector10;
                this.tangents[vertexCount] = vector6;
                this.tangents[vertexCount + 1] = vector6;
                this.tangents[vertexCount + 2] = vector6;
                this.triangles[triangleCount] = vertexCount;
                this.triangles[triangleCount + 1] = vertexCount + 1;
                this.triangles[triangleCount + 2] = vertexCount + 2;
                triangleCount += 3;
                // When the two edges leave through different faces, an extra vertex near the box
                // corner between them fills the gap as a second triangle.
                if (faceHit != faceHit2)
                {
                    Vector3 vector11 = vector5;
                    // Each axis takes the clipped point that lies on a face of that axis, or their
                    // midpoint when neither does.
                    v3.x = ((faceHit == 1 || faceHit == 0) ? vLs[array[0]].x : ((faceHit2 == 1 || faceHit2 == 0) ? vLs[array[1]].x : (vLs[array[0]].x * 0.5f + vLs[array[1]].x * 0.5f)));
                    v3.y = ((faceHit == 3 || faceHit == 2) ? vLs[array[0]].y : ((faceHit2 == 3 || faceHit2 == 2) ? vLs[array[1]].y : (vLs[array[0]].y * 0.5f + vLs[array[1]].y * 0.5f)));
                    v3.z = ((faceHit == 5 || faceHit == 4) ? vLs[array[0]].z : ((faceHit2 == 5 || faceHit2 == 4) ? vLs[array[1]].z : (vLs[array[0]].z * 0.5f + vLs[array[1]].z * 0.5f)));
                    this.vertices[vertexCount + 3] = obj.MultiplyPoint(v3);
                    this.normals[vertexCount + 3] = vector11;
                    this.tangents[vertexCount + 3] = vector6;
                    // Winding of the filler triangle flips for the middle corner so it matches the
                    // first triangle.
                    if (!flag3)
                    {
                        this.triangles[triangleCount] = vertexCount + array[0];
                        this.triangles[triangleCount + 1] = vertexCount + 3;
                        this.triangles[triangleCount + 2] = vertexCount + array[1];
                    }
                    else
                    {
                        this.triangles[triangleCount] = vertexCount + 3;
                        this.triangles[triangleCount + 1] = vertexCount + array[0];
                        this.triangles[triangleCount + 2] = vertexCount + array[1];
                    }

                    triangleCount += 3;
                    vertexCount++;
                }

                // Added after the optional fourth vertex, so vertexCount + 3 above still referred
                // to the filler vertex.
                vertexCount += 3;
            }
            else if (num3 == 2)
            {
                // Index of the single outside corner; array2 then holds the two inside corners in
                // ascending order.
                int num9 = ((flag3 && flag4) ? 0 : ((flag2 && flag4) ? 1 : 2));
                int[] array2 = new int[2];
                int num10 = 0;
                if (flag2)
                {
                    array2[num10] = 0;
                    num10++;
                }

                if (flag3)
                {
                    array2[num10] = 1;
                    num10++;
                }

                if (flag4)
                {
                    array2[num10] = 2;
                }

                Vector3 dir3 = vLs[num9] - vLs[array2[0]];
                float magnitude3 = dir3.magnitude;
                float num11 = 1f / magnitude3;
                dir3 *= num11;
                Vector3 dir4 = vLs[num9] - vLs[array2[1]];
                float magnitude4 = dir4.magnitude;
                float num12 = 1f / magnitude4;
                dir4 *= num12;
                int faceHit3 = 6;
                float num13 = IntersectRayKnown(vLs[array2[0]], dir3, out faceHit3);
                int faceHit4 = 6;
                float num14 = IntersectRayKnown(vLs[array2[1]], dir4, out faceHit4);
                Vector3 vector12 = vLs[array2[0]] + dir3 * num13;
                Vector3 vector13 = vLs[array2[1]] + dir4 * num14;
                Vector3 vector14 = vector5;
                Vector3 vector15 = vector5;
                Vector3 vector16 = vector5;
                this.vertices[vertexCount] = obj.MultiplyPoint(vLs[array2[0]]);
                this.vertices[vertexCount + 1] = obj.MultiplyPoint(vector12);
                this.vertices[vertexCount + 2] = obj.MultiplyPoint(vector13);
                this.vertices[vertexCount + 3] = obj.MultiplyPoint(vLs[array2[1]]);
                this.normals[vertexCount] = vector5;
                this.normals[vertexCount + 1] = vector14;
                this.normals[vertexCount + 2] = vector15;
                this.normals[vertexCount + 3] = vector16;
                this.tangents[vertexCount] = vector6;
                this.tangents[vertexCount + 1] = vector6;
                this.tangents[vertexCount + 2] = vector6;
                this.tangents[vertexCount + 3] = vector6;
                // The outer-pair case needs the other winding because corners 0 and 2 sit in
                // reverse order around the triangle.
                if ((flag2 && flag3) || (flag3 && flag4))
                {
                    this.triangles[triangleCount] = vertexCount;
                    this.triangles[triangleCount + 1] = vertexCount + 3;
                    this.triangles[triangleCount + 2] = vertexCount + 1;
                    this.triangles[triangleCount + 3] = vertexCount + 3;
                    this.triangles[triangleCount + 4] = vertexCount + 2;
                    this.triangles[triangleCount + 5] = vertexCount + 1;
                }
                else if (flag2 && flag4)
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

        currentMesh.Clear();
        // Full arrays are uploaded, so unused slots past vertexCount become zero vertices and
        // degenerate index triples.
        currentMesh.vertices = this.vertices;
        currentMesh.normals = this.normals;
        currentMesh.tangents = this.tangents;
        currentMesh.triangles = this.triangles;
        // The mesh just built is shown, and the other buffer is chosen for the next call.
        thisMeshFilter.sharedMesh = currentMesh;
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
    /// Returns the nearest positive distance along the ray to a box face and reports which face;
    /// returns 0 when none lies ahead.
    /// </summary>
    private float IntersectRayKnown(Vector3 rayOrigin, Vector3 rayDirection, out int faceHit)
    {
        if (rayDirection.x != 0f)
        {
            float num = 1f / rayDirection.x;
            times[0] = (-0.5f - rayOrigin.x) * num;
            times[1] = (0.5f - rayOrigin.x) * num;
        }
        else
        {
            times[0] = 0f;
            times[1] = 0f;
        }

        if (rayDirection.y != 0f)
        {
            float num2 = 1f / rayDirection.y;
            times[2] = (-0.5f - rayOrigin.y) * num2;
            times[3] = (0.5f - rayOrigin.y) * num2;
        }
        else
        {
            times[2] = 0f;
            times[3] = 0f;
        }

        if (rayDirection.z != 0f)
        {
            float num3 = 1f / rayDirection.z;
            times[4] = -rayOrigin.z * num3;
            times[5] = (1f - rayOrigin.z) * num3;
        }
        else
        {
            times[4] = 0f;
            times[5] = 0f;
        }

        faceHit = 6;
        float num4 = 0f;
        for (int i = 0; i < 6; i++)
        {
            if (times[i] <= 0f)
            {
                continue;
            }

            // A zero minimum marks "none found yet", so the first positive time always wins.
            if (times[i] < num4 || num4 == 0f)
            {
                faceHit = i;
                num4 = times[i];
            }
        }

        if (faceHit > 5)
        {
            return 0f;
        }

        return times[faceHit];
    }
}
