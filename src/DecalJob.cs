/*
 * Carries the parameters for one decal creation and, when run, passes them together with the job
 * itself to PTTRDecalSystem.CreateDecal. A job is filled either by the constructor, which marks it
 * as not pooled, or by Prepare, which refills every input but leaves fromPool untouched so a
 * pooled instance can be reused.
 */
using UnityEngine;

public class DecalJob : JALVIRIOJob
{
	public bool fromPool;
	public PTTRDecalSystem decalSystem;
	public CacheManager.MeshData meshData;
	public Vector3 position;
	public Vector3 normal;
	public Vector3 tangent;
	public Vector3 size;
	public bool treatAsDynamic;
	public bool applyScale;
	public Vector3 scale;
	public Matrix4x4 localToWorldMatrix;
	public Matrix4x4 worldToLocalMatrix;
	public Color colour;

    public Vector3 vec3DirCache;
    public Vector3 vec3LerpCache;
    public Vector3 vec3CrossCache;

    /// <summary>
    /// Public scratch buffers sized like the clipping buffers in Decal2 (nine vertices, ten side
    /// flags); RunJob hands the whole job to CreateDecal.
    /// </summary>
    public Vector3[] temp_vertex = new Vector3[9];
    public Vector3[] temp_normal = new Vector3[9];
    public bool[] negative = new bool[10];
    public Vector3[] new_vertex = new Vector3[9];
    public Vector3[] new_normal = new Vector3[9];

    public DecalJob() { }

    public DecalJob(
		PTTRDecalSystem decalSystem,
		CacheManager.MeshData meshData,
		Vector3 position, 
		Vector3 normal, 
		Vector3 tangent, 
		Vector3 size,
		bool treatAsDynamic,
		bool applyScale,
		Vector3 scale, 
		Matrix4x4 localToWorldMatrix, 
		Matrix4x4 worldToLocalMatrix,
		Color vertexColour
	){
		fromPool = false;
		this.decalSystem = decalSystem;
		this.meshData = meshData;
        this.position = position;
        this.normal = normal;
        this.tangent = tangent;
        this.treatAsDynamic = treatAsDynamic;
        this.applyScale = applyScale;
        this.scale = scale;
        this.localToWorldMatrix = localToWorldMatrix;
        this.worldToLocalMatrix = worldToLocalMatrix;
        this.size = size;
		colour = vertexColour;

    }

    public void Prepare(
		PTTRDecalSystem decalSystem,
		CacheManager.MeshData meshData,
			Vector3 position,
			Vector3 normal,
			Vector3 tangent,
			Vector3 size,
			bool treatAsDynamic,
			bool applyScale,
			Vector3 scale,
			Matrix4x4 localToWorldMatrix,
			Matrix4x4 worldToLocalMatrix,
			Color vertexColour
		)
    {
        this.decalSystem = decalSystem;
		this.meshData = meshData;
        this.position = position;
        this.normal = normal;
        this.tangent = tangent;
        this.treatAsDynamic = treatAsDynamic;
		this.applyScale = applyScale;
		this.scale = scale;
		this.localToWorldMatrix = localToWorldMatrix;
		this.worldToLocalMatrix = worldToLocalMatrix;
		this.size = size;
		colour = vertexColour;
	}

    public void RunJob(bool isWorkerThread)
    {
		// A job whose system or mesh data is null, such as one already run and cleared, creates
		// nothing.
		if(decalSystem!=null && meshData!=null)
		{
	    	decalSystem.CreateDecal(meshData, position, normal, tangent, size, treatAsDynamic, applyScale, scale, localToWorldMatrix, worldToLocalMatrix, colour, this);	
		}

		// References are dropped before the job returns to the pool, so a pooled job holds no
		// system or mesh data until Prepare sets them again.
		ClearReferences();
		
		if(fromPool)
		{
			BloodDecalsManager.AddJobToPool(this);
		}		
		
    }

    public void ClearReferences()
    {
		decalSystem = null;
		meshData = null;    
    }

}
