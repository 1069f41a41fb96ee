/*
 * Builds an ocean surface from a grid of child tiles and sets up the materials that draw it. Awake
 * chooses a material from the superhot, top-down and night flags and copies wave settings from
 * OceanWaterManager into the material copies. CreateOcean then lays out NumGridsX by NumGridsZ
 * tiles, each with a renderer whose property block carries that tile's world offset. Tile meshes
 * are cached in two static slots that instances share by vertex count, and LiveOceanCount decides
 * in OnDestroy when those are freed. Gerstner and GerstnerFast evaluate the wave sum on the CPU
 * from the same parameters.
 */
using UnityEngine;

public class OceanWater : MonoBehaviour
{
    /// <summary>
    /// One tile of the ocean: its child GameObject, the mesh it renders (possibly a static shared
    /// one), and integer world offsets that CreateGrid records only when it fills new mesh data.
    /// </summary>
    public class Grid
    {
        public GameObject gameObject;
        public Mesh mesh;
        public int xOffset;
        public int zOffset;
    }

    /// <summary>
    /// CellSize times CellsPerGridLength gives each tile's side length; NumGridsX by NumGridsZ
    /// tiles are laid out along +X and +Z from the object.
    /// </summary>
    public float CellSize = 0.35f;
    public int CellsPerGridLength = 20;
    public int NumGridsX = 34;
    public int NumGridsZ = 24;
    /// <summary>
    /// Derived in Awake from the public sizes, so changing the public fields afterwards does not
    /// affect grids already built.
    /// </summary>
    private float GridSize;
    private int NumCellsPerGrid;
    private int NumVerticesPerGridTop;
    private int NumVerticesPerGridSkirt;
    private int NumVerticesPerGrid;
    private int NumIndicesPerGrid;
    private int NumGrids;
    private Grid[] grids;

    /// <summary>
    /// Four waves packed one per component; directions pack two per vector (wave 1 in
    /// DirectionAB.xy, wave 2 in .zw, waves 3 and 4 in DirectionCD). SetShaderProperties overwrites
    /// these from OceanWaterManager, and MatchShaderYOffset reads them.
    /// </summary>
    public Vector4 _GAmplitude = new Vector4(0.3f, 0.35f, 0.25f, 0.25f);
    public Vector4 _GFrequency = new Vector4(1.3f, 1.35f, 1.25f, 1.25f);
    public Vector4 _GSteepness = new Vector4(1f, 1f, 1f, 1f);
    public Vector4 _GSpeed = new Vector4(1.2f, 1.375f, 1.1f, 1.5f);
    public Vector4 _GDirectionAB = new Vector4(0.3f, 0.85f, 0.85f, 2.5f);
    public Vector4 _GDirectionCD = new Vector4(0.1f, 0.9f, 0.5f, 0.5f);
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
    private MaterialPropertyBlock materialProps;

    /// <summary>
    /// Normals for the top quad and for the +X and +Z side quads of each cell.
    /// </summary>
    private static Vector3 Normal = new Vector3(0f, 1f, 0f);
    private static Vector3 NormalPX = new Vector3(1f, 0f, 0f);
    private static Vector3 NormalPX1 = new Vector3(-1f, 0f, 0f);
    private static Vector3 NormalPZ = new Vector3(0f, 0f, 1f);
    private static Vector3 NormalPZ1 = new Vector3(0f, 0f, -1f);

    /// <summary>
    /// Tangents for the same three quad orientations, with w = 1.
    /// </summary>
    private static Vector4 Tangent = new Vector4(1f, 0f, 0f, 1f);
    private static Vector4 TangentPX = new Vector4(0f, 0f, 1f, 1f);
    private static Vector4 TangentPZ = new Vector4(-1f, 0f, 0f, 1f);

    /// <summary>
    /// Vertex count of the cached shared mesh, where 0 means none is cached yet; CreateGrid
    /// compares it with the current NumVerticesPerGrid to decide whether to reuse it.
    /// </summary>
    private static int SharedWaterMeshLength = 0;
    private static Mesh SharedWaterMesh = null;

    /// <summary>
    /// Second cache slot, holding a mesh for one other vertex count.
    /// </summary>
    private static int SharedWaterMesh2Length = 0;
    private static Mesh SharedWaterMesh2 = null;
    /// <summary>
    /// Counts OceanWater instances between Awake and OnDestroy; the shared meshes are freed when it
    /// drops to zero.
    /// </summary>
    private static int LiveOceanCount = 0;

    private Vector4 C_AB;
    private Vector4 C_CD;

    private void Awake()
    {
        OceanWaterManager.Init();
        LiveOceanCount++;

        // With the defaults: GridSize 20 * 0.35 = 7, 400 cells, 4800 vertices and 7200 indices per
        // grid (12 vertices and three six-index quads per cell), and 34 * 24 = 816 grids.
        NumGrids = NumGridsX * NumGridsZ;
        GridSize = CellsPerGridLength * CellSize;
        NumCellsPerGrid = CellsPerGridLength * CellsPerGridLength;
        NumVerticesPerGrid = NumCellsPerGrid * 12; //vertex reduction test
        NumIndicesPerGrid = NumCellsPerGrid * 18;

        // Superhot materials win when enabled and assigned. Otherwise the top-down pair is used
        // only if that mode is on and materialTopDown is assigned, and PirateCove.Night chooses
        // night or day. The extra material, if assigned, follows only the top-down flag.
        if (!SuperhotMaterials.DoSuperhot || materialSuperhot == null)
        {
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
                materialInstanceExtra = new Material(!CameraManager.TopDownMode ? materialExtra : materialExtraTopDown);
            }
        }
        else
        {
            materialInstance = new Material(!CameraManager.TopDownMode ? materialSuperhot : materialSuperhotTopDown);
            if (materialExtra)
            {
                materialInstanceExtra = new Material(!CameraManager.TopDownMode ? materialExtra : materialExtraTopDown);
            }
        }

        // CreateGrid replaces this block with a new one for each tile.
        materialProps = new MaterialPropertyBlock();
        // SetShaderProperties does nothing without materialInstance, so it must run after the
        // material selection above and before tiles are given the material.
        SetShaderProperties();
        CreateOcean();
    }

    private void OnDestroy()
    {
        if (materialInstance)
        {
            // These material copies belong to this instance alone, so they are destroyed with it.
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
                // Meshes that are not one of the static shared ones belong to this instance alone
                // and are freed here.
                if (grids[i] != null && grids[i].mesh != null && grids[i].mesh != SharedWaterMesh && grids[i].mesh != SharedWaterMesh2)
                {
                    DestroyImmediate(grids[i].mesh);
                }
            }
        }

        LiveOceanCount--;
        // The static shared meshes are destroyed once no live OceanWater uses them; resetting the
        // lengths makes the next instance rebuild them.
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

    /// <summary>
    /// Also available from the component's context menu to push the manager's current wave values
    /// to the materials again.
    /// </summary>
    [ContextMenu("Set Shader Properties")]
    private void SetShaderProperties()
    {
        if (materialInstance)
        {
            // The public copies feed MatchShaderYOffset, so CPU heights use the same values as the
            // materials.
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

    private void CreateOcean()
    {
        grids = new Grid[NumGrids];

        for (int i = 0; i < NumGridsX; i++)
        {
            for (int j = 0; j < NumGridsZ; j++)
            {
                // Grids are stored X-major: i = 2, j = 5 with 24 grids along Z gives index 53.
                int gridIndex = i * NumGridsZ + j;
                // Offsets are world positions truncated to int; for example, position x 10.4 with
                // i = 3 and GridSize 7 gives 31.
                int xOffset = (int)(transform.position.x + (i * GridSize));
                int zOffset = (int)(transform.position.z + (j * GridSize));
                grids[gridIndex] = CreateGrid(xOffset, zOffset, materialInstance);
                // Tiles are parented first and then placed at local (i * GridSize, 0, j *
                // GridSize).
                grids[gridIndex].gameObject.transform.parent = transform;
                grids[gridIndex].gameObject.transform.localPosition = new Vector3(i * GridSize, 0f, j * GridSize);
            }
        }
    }

    private Grid CreateGrid(int xOffset, int zOffset, Material material)
    {
        Grid i = new Grid();
        i.gameObject = new GameObject();
        MeshRenderer renderer = i.gameObject.AddComponent<MeshRenderer>();
        // With an extra material, each tile renders its mesh once per material, and the second one
        // is always the shared materialInstanceExtra.
        if (!materialExtra) renderer.sharedMaterial = material;
        else renderer.sharedMaterials = new Material[] { material, materialInstanceExtra };
        materialProps = new MaterialPropertyBlock();
        // Each renderer gets its own property block carrying its integer world offset, so tiles
        // can share one material and one mesh.
        materialProps.SetVector("_Offset", new Vector4(xOffset, zOffset, 0f, 0f));
        renderer.SetPropertyBlock(materialProps);
        bool isNew = false;
        Mesh newMesh = null;
        // Mesh cache: the first vertex count seen fills SharedWaterMesh, a second distinct count
        // fills SharedWaterMesh2, and any further count gets a private mesh for every tile.
        // Example: a 20-cell ocean caches 4800 vertices, a 10-cell ocean then caches 1200, and a
        // third size builds one mesh per tile, freed in its OnDestroy.
        if (SharedWaterMeshLength == 0)
        {
            SharedWaterMeshLength = NumVerticesPerGrid;
            SharedWaterMesh = new Mesh();
            newMesh = SharedWaterMesh;
            isNew = true;
        }
        else if (SharedWaterMeshLength != NumVerticesPerGrid)
        {
            if (SharedWaterMesh2Length == 0)
            {
                SharedWaterMesh2Length = NumVerticesPerGrid;
                SharedWaterMesh2 = new Mesh();
                newMesh = SharedWaterMesh2;
                isNew = true;
            }
            else if (SharedWaterMesh2Length != NumVerticesPerGrid)
            {
                newMesh = new Mesh();
                isNew = true;
            }
            else
            {
                newMesh = SharedWaterMesh2;
            }
        }
        else
        {
            newMesh = SharedWaterMesh;
        }

        MeshFilter uTriangle = i.gameObject.AddComponent<MeshFilter>();

        // Only a newly created mesh is filled; a reused shared mesh keeps the data it was first
        // given.
        if (isNew)
        {
            Vector3[] meshVertices = new Vector3[NumVerticesPerGrid];
            Color[] vertexColours = new Color[NumVerticesPerGrid];
            Vector3[] normalVects = new Vector3[NumVerticesPerGrid];
            Vector4[] tangentVects = new Vector4[NumVerticesPerGrid];
            int[] t_triangles = new int[NumIndicesPerGrid];

            int v = 0;
            int it = 0;
            // Each cell adds 12 vertices and 18 indices, advancing v by 12 and it by 18, which
            // fills both arrays exactly.
            for (int x = 0; x < CellsPerGridLength; x++)
            {
                for (int z = 0; z < CellsPerGridLength; z++)
                {
                    // Cell corners in local space: A at the cell origin, B one cell along X, C one
                    // along Z, and D on the diagonal.
                    Vector3 A = new Vector3(x * CellSize, 0f, z * CellSize);
                    Vector3 B = new Vector3((x + 1) * CellSize, 0f, z * CellSize);
                    Vector3 C = new Vector3(x * CellSize, 0f, (z + 1) * CellSize);
                    Vector3 D = new Vector3((x + 1) * CellSize, 0f, (z + 1) * CellSize);

                    meshVertices[v + 0] = A;
                    meshVertices[v + 1] = B;
                    meshVertices[v + 2] = C;
                    meshVertices[v + 3] = D;

                    //vert reduction test:
                    meshVertices[v + 4] = B;
                    meshVertices[v + 5] = D;
                    meshVertices[v + 6] = B;
                    meshVertices[v + 7] = D;
                    meshVertices[v + 8] = C;
                    meshVertices[v + 9] = D;
                    meshVertices[v + 10] = C;
                    meshVertices[v + 11] = D;

                    normalVects[v + 0] = Normal;
                    normalVects[v + 1] = Normal;
                    normalVects[v + 2] = Normal;
                    normalVects[v + 3] = Normal;
                    normalVects[v + 4] = NormalPX;
                    normalVects[v + 5] = NormalPX;
                    normalVects[v + 6] = NormalPX;
                    normalVects[v + 7] = NormalPX;
                    normalVects[v + 8] = NormalPZ;
                    normalVects[v + 9] = NormalPZ;
                    normalVects[v + 10] = NormalPZ;
                    normalVects[v + 11] = NormalPZ;

                    tangentVects[v + 0] = Tangent;
                    tangentVects[v + 1] = Tangent;
                    tangentVects[v + 2] = Tangent;
                    tangentVects[v + 3] = Tangent;
                    tangentVects[v + 4] = TangentPX;
                    tangentVects[v + 5] = TangentPX;
                    tangentVects[v + 6] = TangentPX;
                    tangentVects[v + 7] = TangentPX;
                    tangentVects[v + 8] = TangentPZ;
                    tangentVects[v + 9] = TangentPZ;
                    tangentVects[v + 10] = TangentPZ;
                    tangentVects[v + 11] = TangentPZ;

                    // Red and green hold the cell's X and Z position (the second copies store B.x
                    // or C.z instead), while blue and alpha hold 0, +1 or -1 to tell the top quad
                    // and the two copies of each edge apart.
                    Color cA = new Color(A.x, A.z, 0f, 0f);
                    Color cNX = new Color(A.x, A.z, 1f, 0f);
                    Color cNX2 = new Color(B.x, A.z, -1f, 0f);
                    Color cNZ = new Color(A.x, A.z, 0f, 1f);
                    Color cNZ2 = new Color(A.x, C.z, 0f, -1f);

                    vertexColours[v + 0] = cA;
                    vertexColours[v + 1] = cA;
                    vertexColours[v + 2] = cA;
                    vertexColours[v + 3] = cA;
                    vertexColours[v + 4] = cNX;
                    vertexColours[v + 5] = cNX;
                    vertexColours[v + 6] = cNX2;
                    vertexColours[v + 7] = cNX2;
                    vertexColours[v + 8] = cNZ;
                    vertexColours[v + 9] = cNZ;
                    vertexColours[v + 10] = cNZ2;
                    vertexColours[v + 11] = cNZ2;

                    // Top quad as A, C, B and B, C, D, which is clockwise seen from above, so
                    // Unity treats it as facing up.
                    t_triangles[it + 0] = v;
                    t_triangles[it + 1] = v + 2;
                    t_triangles[it + 2] = v + 1;
                    t_triangles[it + 3] = v + 1;
                    t_triangles[it + 4] = v + 2;
                    t_triangles[it + 5] = v + 3;
                    it += 6;

                    // Side quads use the duplicated edge vertices; their triangles stay zero-area
                    // while each copy pair coincides.
                    t_triangles[it + 0] = v + 4;
                    t_triangles[it + 1] = v + 5;
                    t_triangles[it + 2] = v + 6;
                    t_triangles[it + 3] = v + 5;
                    t_triangles[it + 4] = v + 7;
                    t_triangles[it + 5] = v + 6;
                    it += 6;

                    t_triangles[it + 0] = v + 8;
                    t_triangles[it + 1] = v + 10;
                    t_triangles[it + 2] = v + 9;
                    t_triangles[it + 3] = v + 9;
                    t_triangles[it + 4] = v + 10;
                    t_triangles[it + 5] = v + 11;
                    it += 6;

                    v += 12;
                }
            }

            i.xOffset = xOffset;
            i.zOffset = zOffset;
            newMesh.vertices = meshVertices;
            newMesh.normals = normalVects;
            newMesh.tangents = tangentVects;
            newMesh.colors = vertexColours;
            // Triangles are assigned after the vertices because Unity checks the indices against
            // the vertex count already set.
            newMesh.triangles = t_triangles;
        }

        i.mesh = newMesh;

        uTriangle.sharedMesh = newMesh;

        return i;
    }

    /// <summary>
    /// Each wave's phase is its frequency times the dot of its direction with the point, plus
    /// Time.time times its speed. Horizontal offsets weight the cosines by steepness, amplitude and
    /// direction terms, and the height weights the sines by amplitude.
    /// </summary>
    private Vector3 Gerstner(Vector2 xzVtx, Vector4 steepness, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD)
    {
        Vector3 offs;

        Vector4 A = new Vector4(steepness.x * amp.x * dirAB.x, steepness.x * amp.x * dirAB.y, steepness.y * amp.y * dirAB.z, steepness.y * amp.y * dirAB.w);
        Vector4 B = new Vector4(steepness.z * amp.z * dirAB.x, steepness.z * amp.z * dirAB.y, steepness.w * amp.w * dirAB.z, steepness.w * amp.w * dirAB.w);
        Vector4 dotABCD = new Vector4(freq.x * (dirAB.x * xzVtx.x + dirAB.y * xzVtx.y), freq.y * (dirAB.z * xzVtx.x + dirAB.w * xzVtx.y),
                                      freq.z * (dirCD.x * xzVtx.x + dirCD.y * xzVtx.y), freq.w * (dirCD.z * xzVtx.x + dirCD.w * xzVtx.y));
        Vector4 TIME = Time.time * speed;

        Vector4 cos = new Vector4(Mathf.Cos(dotABCD.x + TIME.x), Mathf.Cos(dotABCD.y + TIME.y), Mathf.Cos(dotABCD.z + TIME.z), Mathf.Cos(dotABCD.w + TIME.w));
        Vector4 sin = new Vector4(Mathf.Sin(dotABCD.x + TIME.x), Mathf.Sin(dotABCD.y + TIME.y), Mathf.Sin(dotABCD.z + TIME.z), Mathf.Sin(dotABCD.w + TIME.w));
        offs.x = Vector3.Dot(cos, new Vector4(A.x, A.z, B.x, B.z));//dot(cos, half2(A.xz, B.xz));
        offs.z = Vector3.Dot(cos, new Vector4(A.y, A.w, B.y, B.w));//dot(cos, half2(A.yw, B.yw));
        offs.y = Vector3.Dot(sin, amp);//dot(sin, amp);
        return offs;
    }

    /// <summary>
    /// Height-only form: the sum of each amplitude times the sine of its wave's phase, with time
    /// passed in. At x = z = 0 and time 0 every phase is 0, so the height is 0. speed is a struct
    /// copy, so scaling it here leaves the caller's vector unchanged.
    /// </summary>
    private float GerstnerFast(float x, float z, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD, float time)
    {
        float dotABCDwx = freq.x * (dirAB.x * x + dirAB.y * z);
        float dotABCDwy = freq.y * (dirAB.z * x + dirAB.w * z);
        float dotABCDwz = freq.z * (dirCD.x * x + dirCD.y * z);
        float dotABCDww = freq.w * (dirCD.z * x + dirCD.w * z);

        speed.x *= time;
        speed.y *= time;
        speed.w *= time;
        speed.z *= time;

        float sinx = Mathf.Sin(dotABCDwx + speed.x);
        float siny = Mathf.Sin(dotABCDwy + speed.y);
        float sinz = Mathf.Sin(dotABCDwz + speed.z);
        float sinw = Mathf.Sin(dotABCDww + speed.w);

        return sinx * amp.x + siny * amp.y + sinz * amp.z + sinw * amp.w;
    }

    /// <summary>
    /// Uses the public wave copies refreshed by SetShaderProperties; the second argument is passed
    /// on as the Z coordinate.
    /// </summary>
    private float MatchShaderYOffset(float x, float y)
    {
        return GerstnerFast(x, y, _GAmplitude, _GFrequency, _GSpeed, _GDirectionAB, _GDirectionCD, Time.time);
    }

    private void OnDrawGizmosSelected()
    {
        //DRAW BOUNDS:
        float xSize = CellSize * CellsPerGridLength * NumGridsX;
        // With defaults the box spans 0.35 * 20 * 34 = 238 by 0.35 * 20 * 24 = 168 units.
        float zSize = CellSize * CellsPerGridLength * NumGridsZ;

        Gizmos.color = new Color(1f, 1f, 0f, 0.2f);
        // The box starts at the object's position and extends along world +X and +Z and one unit
        // up, matching the tile layout when the object is neither rotated nor scaled.
        Gizmos.DrawCube(transform.position + new Vector3(xSize * 0.5f, 0.5f, zSize * 0.5f), new Vector3(xSize, 1f, zSize));
    }
}
