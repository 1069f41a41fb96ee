/*
 * Builds a flat, tiled water surface from NumGridsX by NumGridsZ child objects, each rendering a
 * grid mesh of CellsPerGridLength squared cells, and feeds the wave parameters from
 * OceanWaterManager to its own material copy. Awake must run its steps in order: load the
 * manager's statics, derive the per-grid counts, pick and clone a material, push the shader
 * values, then create the grids, which read all of these. Grid meshes are shared through two
 * static slots keyed by vertex count. LiveOceanCount tracks the oceans using them, so the last
 * ocean destroyed frees them. LateUpdate keeps _WorldPos in step with the transform every frame.
 */
using UnityEngine;

public class OceanWater_Dynamic : MonoBehaviour
{
    // Water Generation Props
    public float CellSize = .35f;
    public int CellsPerGridLength = 20;
    public int NumGridsX = 34;
    public int NumGridsZ = 24;

    // Shader Props
    public Vector4 _GAmplitude = new Vector4(0.3f, 0.35f, 0.25f, 0.25f);
    public Vector4 _GFrequency = new Vector4(1.3f, 1.35f, 1.25f, 1.25f);
    public Vector4 _GSteepness = new Vector4(1f, 1f, 1f, 1f);
    public Vector4 _GSpeed = new Vector4(1.2f, 1.375f, 1.1f, 1.5f);
    public Vector4 _GDirectionAB = new Vector4(.3f, .85f, .85f, 2.5f);
    public Vector4 _GDirectionCD = new Vector4(.1f, .9f, .5f, .5f);

    /// <summary>
    /// These are fixed per-vertex directions. Normal and Tangent go on the top face, the PX pair on
    /// the positive-X skirt and the PZ pair on the positive-Z skirt.
    /// </summary>
    static Vector3 Normal = new Vector3(0f, 1f, 0f);
    static Vector3 NormalPX = new Vector3(1f, 0f, 0f);
    static Vector3 NormalPX1 = new Vector3(-1f, 0f, 0f);
    static Vector3 NormalPZ = new Vector3(0f, 0f, 1f);
    static Vector3 NormalPZ1 = new Vector3(0f, 0f, -1f);
    static Vector4 Tangent = new Vector4(1f, 0f, 0f, 1f);
    static Vector4 TangentPX = new Vector4(0f, 0f, 1f, 1f);
    static Vector4 TangentPZ = new Vector4(-1f, 0f, 0f, 1f);

    private float GridSize;
    private int NumCellsPerGrid;

    /// <summary>
    /// NumVerticesPerGrid and NumIndicesPerGrid are set in Awake at 12 vertices and 18 indices per
    /// cell. The default of 20 cells per side gives 400 cells, 4800 vertices and 7200 indices per
    /// grid.
    /// </summary>
    private int NumVerticesPerGridTop = 0;
    private int NumVerticesPerGridSkirt = 0;
    private int NumVerticesPerGrid = 0;
    private int NumIndicesPerGrid = 0;

    /// <summary>
    /// These are whole-grid offsets added to each grid's column and row index, so the tiles start
    /// xOffset grids along X and zOffset grids along Z from the ocean's transform.
    /// </summary>
    public int xOffset = 0;
    public int zOffset = 0;

    // Singleton Grid Mesh Props
    static int SharedWaterMeshLength = 0;
    static Mesh SharedWaterMesh = null;

    static int SharedWaterMesh2Length = 0;
    static Mesh SharedWaterMesh2 = null;
    /// <summary>
    /// Counts the OceanWater_Dynamic components whose Awake has run and whose OnDestroy has not.
    /// The shared meshes are freed when it falls to 0.
    /// </summary>
    static int LiveOceanCount = 0;

    /// <summary>
    /// Represents one tile: its GameObject, the mesh its filter shows and the offsets it was built
    /// for.
    /// </summary>
    public class Grid
    {
        public GameObject gameObject;
        public Mesh mesh;
        public int xOffset;
        public int zOffset;
    }
    private int NumGrids;
    private Grid[] grids;

    public Material material;
    public Material materialDay;
    public Material materialExtra;
    public Material materialSuperhot;
    public Material materialTopDown;
    public Material materialDayTopDown;
    public Material materialExtraTopDown;
    public Material materialSuperhotTopDown;
    private Material materialInstance;
    private Material materialInstanceExtra;
    /// <summary>
    /// CreateGrid replaces this with a new block for each grid, so after Awake it holds the last
    /// grid's block.
    /// </summary>
    private MaterialPropertyBlock materialProps;

    /// <summary>
    /// The property ID is looked up once for all instances, so LateUpdate avoids a string lookup
    /// each frame.
    /// </summary>
    static int _WorldPosStr = Shader.PropertyToID("_WorldPos");
    private Vector4 C_AB;
    private Vector4 C_CD;
    private Vector4 worldPosVector;

    void Awake()
    {
        // This must come before SetShaderProperties, which copies the manager's static wave values
        // into the material.
        OceanWaterManager.Init();
        LiveOceanCount++;

        // With the defaults this gives 34 × 24 = 816 grids, each 20 × 0.35 = 7 units across and
        // holding 400 cells.
        NumGrids = NumGridsX * NumGridsZ;
        GridSize = CellsPerGridLength * CellSize;
        NumCellsPerGrid = CellsPerGridLength * CellsPerGridLength;

        // Each cell uses 12 vertices (4 for the top and 4 for each skirt) and 18 indices (two
        // triangles per face). With Unity's default 16-bit mesh indices, vertices per grid must
        // stay at or below 65535, which caps CellsPerGridLength at 73 (73 × 73 × 12 = 63948).
        NumVerticesPerGrid = NumCellsPerGrid * 12;
        NumIndicesPerGrid = NumCellsPerGrid * (6 + 6 + 6);

        // If in superhot level, make instance of superhot mat
        if (!SuperhotMaterials.DoSuperhot || materialSuperhot == null)
        {
            // Outside superhot mode, top-down mode picks the top-down variants only when
            // materialTopDown is assigned, and PirateCove.Night then chooses between the night and
            // day material. Cloning gives this ocean its own material, so the SetVector calls
            // below leave the asset untouched.
            if (!CameraManager.TopDownMode || materialTopDown == null)
            {
                materialInstance = new Material(PirateCove.Night ? material : materialDay);
            }
            else
            {
                materialInstance = new Material(PirateCove.Night ? materialTopDown : materialDayTopDown);
            }
            if (materialExtra)
            {
                // The extra material is cloned only when materialExtra is assigned, and CreateGrid
                // adds the clone as each grid's second material.
                materialInstanceExtra = new Material(!CameraManager.TopDownMode ? materialExtra : materialExtraTopDown);
            }
        }
        else
        {
            // The superhot branch picks between its normal and top-down materials only and ignores
            // the night flag.
            materialInstance = new Material(!CameraManager.TopDownMode ? materialSuperhot : materialSuperhotTopDown);
            if (materialExtra)
            {
                materialInstanceExtra = new Material(!CameraManager.TopDownMode ? materialExtra : materialExtraTopDown);
            }
        }

        materialProps = new MaterialPropertyBlock();
        SetShaderProperties();

        // CreateOcean needs materialInstance and the per-grid counts set above.
        CreateOcean();
    }

    private void OnDestroy()
    {
        if (materialInstance)
        {
            // The clones made in Awake belong to this component, so they are destroyed here.
            DestroyImmediate(materialInstance);
            materialInstance = null;
        }
        if (materialInstanceExtra)
        {
            DestroyImmediate(materialInstanceExtra);
            materialInstanceExtra = null;
        }
        if (grids != null)
        {
            for (int i = 0; i < grids.Length; i++)
            {
                // Only meshes unique to a grid are destroyed in this loop. The shared slots may
                // still be in use by other oceans.
                if (grids[i] != null && grids[i].mesh != null && grids[i].mesh != SharedWaterMesh && grids[i].mesh != SharedWaterMesh2)
                {
                    DestroyImmediate(grids[i].mesh);
                }
            }
        }
        LiveOceanCount--;
        // Destroying the shared meshes resets their lengths, so the next ocean rebuilds them. They
        // are freed only once no ocean is left using them.
        if (LiveOceanCount == 0 && SharedWaterMesh != null)
        {
            DestroyImmediate(SharedWaterMesh);
            SharedWaterMesh = null;
            SharedWaterMeshLength = 0;
        }
        if (LiveOceanCount == 0 && SharedWaterMesh2 != null)
        {
            DestroyImmediate(SharedWaterMesh2);
            SharedWaterMesh2 = null;
            SharedWaterMesh2Length = 0;
        }
    }

    void LateUpdate()
    {
        // This runs every frame so the shader sees the ocean's current world position when the
        // transform moves. Only the main material receives it.
        worldPosVector = transform.position;
        materialInstance.SetVector(_WorldPosStr, worldPosVector);
    }

    // Set all shader props on the instanced mat
    [ContextMenu("Set Shader Properties")]
    void SetShaderProperties()
    {
        // Does nothing before materialInstance exists. It copies the manager's statics into this
        // component's own fields first, so MatchShaderYOffset samples the same waves the material
        // draws. _GSteepness is copied but not sent to either material.
        if (materialInstance)
        {
            _GAmplitude = OceanWaterManager.GAmplitude;
            _GFrequency = OceanWaterManager.GFrequency;
            _GSteepness = OceanWaterManager.GSteepness;
            _GSpeed = OceanWaterManager.GSpeed;
            _GDirectionAB = OceanWaterManager.GDirectionAB;
            _GDirectionCD = OceanWaterManager.GDirectionCD;
            materialInstance.SetVector("_GAmplitude", OceanWaterManager.GAmplitude);
            materialInstance.SetVector("_GFrequency", OceanWaterManager.GFrequency);
            materialInstance.SetVector("_GSpeed", OceanWaterManager.GSpeed);
            materialInstance.SetVector("_GDirectionAB", OceanWaterManager.GDirectionAB);
            materialInstance.SetVector("_GDirectionCD", OceanWaterManager.GDirectionCD);
            worldPosVector = transform.position;
            materialInstance.SetVector(_WorldPosStr, worldPosVector);

            // The extra material gets the wave vectors but not _WorldPos.
            if (materialInstanceExtra)
            {
                materialInstanceExtra.SetVector("_GAmplitude", OceanWaterManager.GAmplitude);
                materialInstanceExtra.SetVector("_GFrequency", OceanWaterManager.GFrequency);
                materialInstanceExtra.SetVector("_GSpeed", OceanWaterManager.GSpeed);
                materialInstanceExtra.SetVector("_GDirectionAB", OceanWaterManager.GDirectionAB);
                materialInstanceExtra.SetVector("_GDirectionCD", OceanWaterManager.GDirectionCD);
            }
        }
    }

    void CreateOcean()
    {
        // Grid (i, j) lands at array index i × NumGridsZ + j, so with NumGridsZ = 24, grid (2, 5)
        // is index 53.
        grids = new Grid[NumGrids];

        for (int i = 0; i < NumGridsX; i++)
        {
            for (int j = 0; j < NumGridsZ; j++)
            {
                int gridArrayIndex = i * NumGridsZ + j;
                // The shader offset is truncated to an int, while localPosition below keeps the
                // exact float. The two agree only when (offset + index) × GridSize is a whole
                // number: with GridSize 7, grid 3 gets 21 for both.
                int xOffset = (int)((this.xOffset + i) * GridSize);
                int zOffset = (int)((this.zOffset + j) * GridSize);

                grids[gridArrayIndex] = CreateGrid(xOffset, zOffset, materialInstance);
                // Parenting before setting localPosition makes the position relative to this
                // ocean, so moving the ocean moves every tile with it.
                grids[gridArrayIndex].gameObject.transform.parent = transform;
                grids[gridArrayIndex].gameObject.transform.localPosition = new Vector3((this.xOffset + i) * GridSize, 0f, (this.zOffset + j) * GridSize);
            }
        }
    }

    /// <summary>
    /// Builds one tile object with a renderer, a property block and a mesh filter. Geometry is
    /// generated only when no shared mesh with a matching vertex count exists.
    /// </summary>
    Grid CreateGrid(int xOffset, int zOffset, Material material)
    {
        Grid g = new Grid();

        g.gameObject = new GameObject();

        var renderer = g.gameObject.AddComponent<MeshRenderer>();

        // With an extra material, the single-submesh grid is drawn once per material.
        if (!materialExtra)
        {
            renderer.sharedMaterial = material;
        }
        else {
            renderer.sharedMaterials = new Material[2] { material, materialInstanceExtra };
        }

        // The per-renderer block carries this tile's _Offset, so all tiles can share one material
        // and one mesh.
        materialProps = new MaterialPropertyBlock();
        materialProps.SetVector("_Offset", new Vector4(xOffset, zOffset, 0f, 0f));
        renderer.SetPropertyBlock(materialProps);

        bool generateMesh = false;
        Mesh mesh = null;
        // The first ocean to build fills slot 1 and generates it, and a different vertex count
        // fills slot 2. A third distinct count builds a new mesh for every one of its grids, which
        // OnDestroy later destroys. For example, oceans with 20 and 10 cells per side take the two
        // slots, and a third with 15 gets its own 2700-vertex mesh per grid.
        if (SharedWaterMeshLength == 0)
        {
            SharedWaterMeshLength = NumVerticesPerGrid;
            SharedWaterMesh = new Mesh();
            mesh = SharedWaterMesh;
            generateMesh = true;
        }
        else if (SharedWaterMeshLength != NumVerticesPerGrid)
        {
            if (SharedWaterMesh2Length == 0)
            {
                SharedWaterMesh2Length = NumVerticesPerGrid;
                SharedWaterMesh2 = new Mesh();
                mesh = SharedWaterMesh2;
                generateMesh = true;
            }
            else if (SharedWaterMesh2Length != NumVerticesPerGrid)
            {
                // No shared, need to make unique
                mesh = new Mesh();
                generateMesh = true;
            }
            else {
                mesh = SharedWaterMesh2;
            }
        }
        else {
            mesh = SharedWaterMesh;
        }

        MeshFilter mf = g.gameObject.AddComponent<MeshFilter>();

        if (generateMesh) {
            Vector3[] vertices = new Vector3[NumVerticesPerGrid];
            Color[] colors = new Color[NumVerticesPerGrid];
            Vector3[] normals = new Vector3[NumVerticesPerGrid];
            Vector4[] tangents = new Vector4[NumVerticesPerGrid];
            int[] triangles = new int[NumIndicesPerGrid];

            int cellVerticesIndex = 0, cellIndicesIndex = 0;
            // Cell (i, j) spans i to i + 1 on X and j to j + 1 on Z in CellSize units, all at y =
            // 0 in local space.
            for (int i = 0; i < CellsPerGridLength; i++)
            {
                for (int j = 0; j < CellsPerGridLength; j++)
                {
                    Vector3 v0 = new Vector3(i * CellSize, 0, j * CellSize);
                    Vector3 v1 = new Vector3((i + 1) * CellSize, 0, j * CellSize);
                    Vector3 v2 = new Vector3(i * CellSize, 0, (j + 1) * CellSize);
                    Vector3 v3 = new Vector3((i + 1) * CellSize, 0, (j + 1) * CellSize);

                    // Vertices 0–3 are the cell's four corners. Vertices 4–7 repeat the +X edge
                    // (v1, v3) twice and 8–11 repeat the +Z edge (v2, v3) twice, so each skirt
                    // starts as two coincident copies of one edge.
                    vertices[cellVerticesIndex + 0] = v0;
                    vertices[cellVerticesIndex + 1] = v1;
                    vertices[cellVerticesIndex + 2] = v2;
                    vertices[cellVerticesIndex + 3] = v3;

                    vertices[cellVerticesIndex + 4] = v1;
                    vertices[cellVerticesIndex + 5] = v3;

                    vertices[cellVerticesIndex + 6] = v1;
                    vertices[cellVerticesIndex + 7] = v3;

                    vertices[cellVerticesIndex + 8] = v2;
                    vertices[cellVerticesIndex + 9] = v3;

                    vertices[cellVerticesIndex + 10] = v2;
                    vertices[cellVerticesIndex + 11] = v3;

                    normals[cellVerticesIndex + 0] = Normal;
                    normals[cellVerticesIndex + 1] = Normal;
                    normals[cellVerticesIndex + 2] = Normal;
                    normals[cellVerticesIndex + 3] = Normal;

                    normals[cellVerticesIndex + 4] = NormalPX;
                    normals[cellVerticesIndex + 5] = NormalPX;
                    normals[cellVerticesIndex + 6] = NormalPX;
                    normals[cellVerticesIndex + 7] = NormalPX;

                    normals[cellVerticesIndex + 8] = NormalPZ;
                    normals[cellVerticesIndex + 9] = NormalPZ;
                    normals[cellVerticesIndex + 10] = NormalPZ;
                    normals[cellVerticesIndex + 11] = NormalPZ;

                    tangents[cellVerticesIndex + 0] = Tangent;
                    tangents[cellVerticesIndex + 1] = Tangent;
                    tangents[cellVerticesIndex + 2] = Tangent;
                    tangents[cellVerticesIndex + 3] = Tangent;

                    tangents[cellVerticesIndex + 4] = TangentPX;
                    tangents[cellVerticesIndex + 5] = TangentPX;
                    tangents[cellVerticesIndex + 6] = TangentPX;
                    tangents[cellVerticesIndex + 7] = TangentPX;

                    tangents[cellVerticesIndex + 8] = TangentPZ;
                    tangents[cellVerticesIndex + 9] = TangentPZ;
                    tangents[cellVerticesIndex + 10] = TangentPZ;
                    tangents[cellVerticesIndex + 11] = TangentPZ;

                    // The colours carry a corner position in r and g plus a marker. On the two +X
                    // skirt copies b is +1 or −1, on the two +Z skirt copies a is +1 or −1, and
                    // both are 0 on the top face. The −1 +X copy takes its r from v1.x, and the −1
                    // +Z copy takes its g from v2.z.
                    Color c0 = new Color(v0.x, v0.z, 0, 0);
                    Color c1 = new Color(v0.x, v0.z, 1, 0);
                    Color c2 = new Color(v1.x, v0.z, -1, 0);
                    Color c3 = new Color(v0.x, v0.z, 0, 1);
                    Color c4 = new Color(v0.x, v2.z, 0, -1);

                    colors[cellVerticesIndex + 0] = c0;
                    colors[cellVerticesIndex + 1] = c0;
                    colors[cellVerticesIndex + 2] = c0;
                    colors[cellVerticesIndex + 3] = c0;

                    colors[cellVerticesIndex + 4] = c1;
                    colors[cellVerticesIndex + 5] = c1;

                    colors[cellVerticesIndex + 6] = c2;
                    colors[cellVerticesIndex + 7] = c2;

                    colors[cellVerticesIndex + 8] = c3;
                    colors[cellVerticesIndex + 9] = c3;

                    colors[cellVerticesIndex + 10] = c4;
                    colors[cellVerticesIndex + 11] = c4;

                    // Top face
                    triangles[cellIndicesIndex + 0] = cellVerticesIndex + 0;
                    triangles[cellIndicesIndex + 1] = cellVerticesIndex + 2;
                    triangles[cellIndicesIndex + 2] = cellVerticesIndex + 1;

                    // Together with the triangle above, the top face runs 0→2→1 and 1→2→3. This is
                    // clockwise seen from +Y, which Unity treats as the front face.
                    triangles[cellIndicesIndex + 3] = cellVerticesIndex + 1;
                    triangles[cellIndicesIndex + 4] = cellVerticesIndex + 2;
                    triangles[cellIndicesIndex + 5] = cellVerticesIndex + 3;

                    cellIndicesIndex += 6;

                    // Positive X Skirt
                    triangles[cellIndicesIndex + 0] = cellVerticesIndex + 4;
                    triangles[cellIndicesIndex + 1] = cellVerticesIndex + 5;
                    triangles[cellIndicesIndex + 2] = cellVerticesIndex + 6;

                    // The skirt triangles use only the duplicated edge vertices, so they collapse
                    // to a line while each pair of copies shares a position.
                    triangles[cellIndicesIndex + 3] = cellVerticesIndex + 5;
                    triangles[cellIndicesIndex + 4] = cellVerticesIndex + 7;
                    triangles[cellIndicesIndex + 5] = cellVerticesIndex + 6;

                    cellIndicesIndex += 6;

                    // Positive Z Skirt
                    triangles[cellIndicesIndex + 0] = cellVerticesIndex + 8;
                    triangles[cellIndicesIndex + 1] = cellVerticesIndex + 10;
                    triangles[cellIndicesIndex + 2] = cellVerticesIndex + 9;

                    triangles[cellIndicesIndex + 3] = cellVerticesIndex + 9;
                    triangles[cellIndicesIndex + 4] = cellVerticesIndex + 10;
                    triangles[cellIndicesIndex + 5] = cellVerticesIndex + 11;

                    cellIndicesIndex += 6;

                    // Stepping by 12 vertices and 18 indices per cell matches the counts computed
                    // in Awake, so both arrays end exactly full.
                    cellVerticesIndex += 12;
                }
            }

            g.xOffset = xOffset;
            g.zOffset = zOffset;

            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the mesh's current vertex count.
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.colors = colors;
            mesh.triangles = triangles;
        }

        // A grid's mesh may be one of the shared slots, which is why OnDestroy compares against
        // both slots before destroying it.
        g.mesh = mesh;
        mf.sharedMesh = mesh;

        return g;
    }

    /// <summary>
    /// Returns a displacement for one point from four waves at the current Time.time. The y
    /// component sums amplitude times the sine of each phase. The x and z components are
    /// cosine-weighted sums of the steepness × amplitude × direction terms held in A and B. The
    /// phase C + CT is the same one GerstnerFast and OceanWaterManager.YOffset use.
    /// </summary>
    Vector3 Gerstner(Vector2 xzVtx, Vector4 steepness, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD)
    {
        Vector3 offsets;

        Vector4 A = new Vector4(steepness.x * amp.x * dirAB.x, steepness.x * amp.x * dirAB.y, steepness.y * amp.y * dirAB.z, steepness.y * amp.y * dirAB.w);
        Vector4 B = new Vector4(steepness.z * amp.z * dirAB.x, steepness.z * amp.z * dirAB.y, steepness.w * amp.w * dirAB.z, steepness.w * amp.w * dirAB.w);
        Vector4 C = new Vector4(freq.x * (dirAB.x * xzVtx.x + dirAB.y * xzVtx.y), freq.y * (dirAB.z * xzVtx.x + dirAB.w * xzVtx.y), freq.z * (dirCD.x * xzVtx.x + dirCD.y * xzVtx.y), freq.w * (dirCD.z * xzVtx.x + dirCD.w * xzVtx.y));
        Vector4 CT = Time.time * speed;
        Vector4 cos = new Vector4(Mathf.Cos(C.x + CT.x), Mathf.Cos(C.y + CT.y), Mathf.Cos(C.z + CT.z), Mathf.Cos(C.w + CT.w));
        Vector4 sin = new Vector4(Mathf.Sin(C.x + CT.x), Mathf.Sin(C.y + CT.y), Mathf.Sin(C.z + CT.z), Mathf.Sin(C.w + CT.w));

        offsets.x = Vector3.Dot(cos, new Vector4(A.x, A.z, B.x, B.z));
        offsets.z = Vector3.Dot(cos, new Vector4(A.y, A.w, B.y, B.w));
        offsets.y = Vector3.Dot(sin, amp);

        return offsets;
    }

    /// <summary>
    /// Computes the height of the same four waves only, using the same formula as
    /// OceanWaterManager.YOffset. The speed vector arrives as a struct copy, so scaling its
    /// components by time leaves the caller's vector unchanged.
    /// </summary>
    float GerstnerFast(float x, float z, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD, float time)
    {
        float kAB = freq.x * (dirAB.x * x + dirAB.y * z);
        float aAB = freq.y * (dirAB.z * x + dirAB.w * z);
        float kCD = freq.z * (dirCD.x * x + dirCD.y * z);
        float aCD = freq.w * (dirCD.z * x + dirCD.w * z);
        speed.x *= time;
        speed.y *= time;
        speed.w *= time;
        speed.z *= time;
        float sinAB = Mathf.Sin(kAB + speed.x);
        float sinAB2 = Mathf.Sin(aAB + speed.y);
        float sinCD = Mathf.Sin(kCD + speed.z);
        float sinCD2 = Mathf.Sin(aCD + speed.w);
        return sinAB * amp.x + sinAB2 * amp.y + sinCD * amp.z + sinCD2 * amp.w;
    }

    /// <summary>
    /// The y argument is passed as GerstnerFast's z. The wave values come from this component's
    /// fields, which SetShaderProperties fills from the manager.
    /// </summary>
    float MatchShaderYOffset(float x, float y)
    {
        return GerstnerFast(x, y, _GAmplitude, _GFrequency, _GSpeed, _GDirectionAB, _GDirectionCD, Time.time);
    }

    void OnDrawGizmosSelected()
    {
        // With the defaults the box is 238 by 168 units, placed to start at the transform and
        // cover the grid area when xOffset and zOffset are 0.
        float width = CellSize * CellsPerGridLength * NumGridsX;
        float height = CellSize * CellsPerGridLength * NumGridsZ;
        Gizmos.color = new Color(1f, 1f, 0f, .2f);
        Gizmos.DrawCube(transform.position + new Vector3(width * 0.5f, 0.5f, height * 0.5f), new Vector3(width, 1.0f, height));
    }
}
