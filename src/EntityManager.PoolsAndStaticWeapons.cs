/*
 * Keeps the reusable objects and baked geometry this manager shares across the scene, all held in
 * static pools, arrays and dictionaries. Flag helpers pack weapon options into bytes, and a weapon
 * and shield index pair into one ushort. Gold and energy pickups are kept in fixed-size arrays
 * used as stacks, while shards are always instantiated fresh. Weapon props are merged into shared
 * meshes keyed by weapon ID and a 5-unit position cell: CreateStaticWeaponMesh stores a prefab's
 * per-renderer geometry before CreateRecordedStaticWeapon can reuse it, FinaliseStaticWeapons adds
 * colliders after combining, and CleanStaticWeaponData empties everything. Blood effects are
 * recycled through one queue per pool type and colour, which ResetBloodPool must create before any
 * queueing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;


public partial class EntityManager : MonoBehaviour
{

	Dictionary<string, short> weaponReferenceToIndex = new Dictionary<string, short>(400);

	public string macheteString = "NetObjects/Weapons/BikerBar/Machete";

	public Dictionary<Beneath.Item, BeneathItemInfo> itemInfoMap = new Dictionary<Beneath.Item, BeneathItemInfo>();



	//-----------------------------------------------------
	// Create Weapon Instance
	//-----------------------------------------------------

	public static byte CreateWeaponInstanceBoolsMask( 
		bool useFixedJoint,
		bool kinematicBeforePickup, 
		bool pickedUpByEnemyFirst, 
		bool canBePickedUpByEnemies, 
		bool unbreakable, 
		bool staticWeaponProp, 
		bool shop,
		bool freezePositionAndRotation
		)
	{
		// Each flag sets one bit, from low to high: fixed joint, kinematic before pickup, picked
		// up by enemy first, can be picked up by enemies, unbreakable, shop, static prop, freeze.
		// Shop takes bit 5 and static prop takes bit 6, the reverse of their parameter order.
		// Example: unbreakable and shop alone give 0b00110000, which is 48.
		byte mask = 0;

		if (useFixedJoint)
		{
			mask |= 0b00000001;
		}
		if (kinematicBeforePickup)
		{
			mask |= 0b00000010;
		}
		if (pickedUpByEnemyFirst)
		{
			mask |= 0b00000100;
		}
		if (canBePickedUpByEnemies)
		{
			mask |= 0b00001000;
		}
		if (unbreakable)
		{
			mask |= 0b00010000;
		}
		if (shop)
		{
			mask |= 0b00100000;
		}
		if (staticWeaponProp)
		{
			mask |= 0b01000000;
		}
		if (freezePositionAndRotation)
		{
			mask |= 0b10000000;
		}

		return mask;
    }


	/// <summary>
	/// Second flag byte, in which only bit 0 is used, so the result is always 0 or 1.
	/// </summary>
	public static byte CreateWeaponInstanceBoolsMask2(
		bool enchanted
		)
	{
		byte mask = 0;

		if (enchanted)
		{
			mask |= 0b00000001;
		}
		return mask;
	}



	//-----------------------------------------------------
	// Create Weapon Instance
	//-----------------------------------------------------

	public static ushort PackWeaponAndShield( short weapon, short shield )
	{
		// Combines the weapon and shield into one ushort: the weapon index (-1 to 1022) goes into the low 10 bits,
		// the shield index into the upper 6 bits.
		return (ushort)((weapon + 1) | ((shield + 1) << 10));

	}

	/// <summary>
	/// Reverses PackWeaponAndShield: the low 10 bits minus 1 give the weapon, and the top 6 bits
	/// shifted down minus 1 give the shield, so the shield decodes to -1..62. Example: 2053 has low
	/// bits 5 and high bits 2, so it gives weapon 4 and shield 1, matching Pack(4, 1). A stored 0
	/// decodes to -1 for either.
	/// </summary>
	public static void UnpackWeaponAndShield( ushort weaponAndShield, out short weapon, out short shield )
	{
		weapon = (short)((weaponAndShield & 0b1111111111) - 1);
		shield = (short)((((weaponAndShield & 0b1111110000000000) >> 10)) - 1);

	}


	//=========================================================
	// Pickup pools
	//=========================================================

	public static void ClearPickupPools()
	{
		// Walks the full capacity rather than only the first Count slots, calling Destroy on every
		// non-null entry and nulling its slot. With the counts reset to zero, the next spawns
		// instantiate new pickups.
		for (int i = 0; i < GoldPoolMax; i++)
		{			
			if (GoldPool[i] != null)
			{
				Destroy(GoldPool[i]);
				GoldPool[i] = null;
			}
		}
		GoldPoolCount = 0;

		for (int i = 0; i < EnergyPoolMax; i++)
		{
			if (EnergyPool[i] != null)
			{
				Destroy(EnergyPool[i]);
				EnergyPool[i] = null;
			}
		}
		EnergyPoolCount = 0;
	}

	//----------------------------------------

	public static void AddGoldPickupToPool( Pickup pickup )
	{
		// The pool acts as a stack, so the pickup goes into slot Count and is deactivated. Once
		// Count reaches GoldPoolMax, the surplus pickup's GameObject is destroyed instead.
		if (GoldPoolCount < GoldPoolMax)
		{
			GoldPool[GoldPoolCount] = pickup;
			GoldPoolCount += 1;
			pickup.gameObject.SetActive(false);
		}
		else
		{
			Destroy(pickup.gameObject);
		}
	}

	//----------------------------------------

	public static void AddEnergyPickupToPool( Pickup pickup )
	{
		// Same stack rule as the gold pool, bounded by EnergyPoolMax.
		if (EnergyPoolCount < EnergyPoolMax)
		{
			EnergyPool[EnergyPoolCount] = pickup;
			EnergyPoolCount += 1;
			pickup.gameObject.SetActive(false);
		}
		else
		{
			Destroy(pickup.gameObject);
		}
	}

	//----------------------------------------

	public static bool SetupPickupInstances()
	{
		// Adds at most one gold and one energy pickup per call, so repeated calls fill the pools
		// one instance at a time. Returns true only when neither pool needed an instance. Example:
		// gold full and energy at 3 of 10 means energy gets one and the call returns false.
		bool maxNotReached = true;

		if (GoldPoolCount < GoldPoolMax)
		{
			maxNotReached = false;
			// Instantiated at the origin and immediately pooled inactive by AddGoldPickupToPool.
			AddGoldPickupToPool(GameObject.Instantiate(Instance.goldPickup, new Vector3(), Quaternion.identity).GetComponent<Pickup>());
		}

		if (EnergyPoolCount < EnergyPoolMax)
		{
			maxNotReached = false;
			AddEnergyPickupToPool(GameObject.Instantiate(Instance.energyPickup, new Vector3(), Quaternion.identity).GetComponent<Pickup>());
		}

		return maxNotReached;
	}


	public static void SpawnGold( Vector3 position, int amount )
    {
		// position.y rises cumulatively inside the loop, so each later coin starts up to 1 unit
		// above the previous one. An amount of 0 or less spawns nothing.
		for (int i = 0 ; i < amount ; i++)
        {
			position.y += UnityEngine.Random.value * 1;

			Vector3 dir = Random.insideUnitSphere;
			Vector3 pos = position + (dir * 0.6f);
			Quaternion rot = Random.rotation;

			Pickup pickupScript;

			// Pops from the top of the stack at slot Count-1. The slot is not nulled, and the next
			// AddGoldPickupToPool writes over that same slot.
			if (GoldPoolCount > 0)
			{
				pickupScript = EntityManager.GoldPool[GoldPoolCount - 1];
				pickupScript.gameObject.SetActive(true);
				pickupScript.Reset(pos, rot);

				GoldPoolCount -= 1;
			}
			else
			{
				// When the pool is empty, a new pickup is instantiated directly at the spawn
				// position and rotation.
				pickupScript = GameObject.Instantiate(EntityManager.Instance.goldPickup, pos, rot).GetComponent<Pickup>();
			}

			// The upward part is made positive and raised by 0.4 before scaling by 5-15. Example:
			// dir (0.3, -0.5, 0.2) becomes (0.3, 0.9, 0.2), so gold always pops upward.
			dir.y = Mathf.Abs(dir.y) + (0.4f);
			pickupScript.AddForce(dir * UnityEngine.Random.Range(5f, 15f));
		}
	}

	//----------------------------------------

	public static void SpawnEnergy( Vector3 position, int amount )
	{
		for (int i = 0 ; i < amount ; i++)
		{
			// Same cumulative height offset as SpawnGold.
			position.y += UnityEngine.Random.value * 1;

			Vector3 dir = Random.insideUnitSphere;
			Vector3 pos = position + (dir * 0.6f);
			Quaternion rot = Random.rotation;

			Pickup pickupScript;

			// Same stack pop as SpawnGold, taken from the energy pool.
			if (EnergyPoolCount > 0)
			{
				pickupScript = EntityManager.EnergyPool[EnergyPoolCount - 1];
				pickupScript.gameObject.SetActive(true);
				pickupScript.Reset(pos, rot);

				EnergyPoolCount -= 1;
			}
			else
			{
				pickupScript = GameObject.Instantiate(EntityManager.Instance.energyPickup, pos, rot).GetComponent<Pickup>();
			}

			// Unlike gold, there is no 0.4 lift, so energy can launch almost flat, and the force
			// range is wider at 7-50.
			dir.y = Mathf.Abs(dir.y);
			pickupScript.AddForce(dir * UnityEngine.Random.Range(7f, 50f));
		}
	}

	//----------------------------------------

	public static void SpawnShard( Vector3 position, int amount )
    {
		// The drop sound plays once per call whatever the amount, even 0. Shards are not pooled
		// and are always instantiated.
		JALVIRIOSoundManager.PlayOneShot(ShardDropSound, position, JALVIRIOSoundManager.SoundType.Effect);

		for (int i = 0 ; i < amount ; i++)
		{
			position.y += UnityEngine.Random.value * 1;

			Vector3 dir = Random.insideUnitSphere;

			var pickupScript = GameObject.Instantiate(EntityManager.Instance.shardPickup, position + (dir * 0.6f), Random.rotation).GetComponent<Pickup>();

			dir.y = Mathf.Abs(dir.y);
			pickupScript.AddForce(dir * UnityEngine.Random.Range(7f, 50f));
		}
	}

	//=========================================================
	// Static Weapon Meshes
	//=========================================================

	public static void DestroyVoxelElementsWithEnemyIndex(int[] enemyIndices, int numEnemyIndices)
    {
		// FindObjectsOfType returns every active VoxelElement in the loaded scenes, so the cost
		// grows with scene size. Only the first numEnemyIndices entries of enemyIndices are
		// compared, and the array may be longer.
		VoxelElement[] elements = FindObjectsOfType<VoxelElement>();

		for (int i = 0, n = elements.Length ; i < n ; ++i)
        {
			
			for (int j = 0 ; j < numEnemyIndices ; ++j)
            {
				// Under Unity's object equality, elements already destroyed compare equal to null
				// and are skipped.
				if (elements[i] != null && elements[i].enemyIndex == enemyIndices[j])
                {
					elements[i].DissolveAndDestroy();
				}
			}
		}
    }

	//------------
	// Generates a unique key which can be used to look up a mesh.
	// 16 bits for weapon ID.
	// 
	// Positional quantisation for x,y,z is -32767 to 32767 after it is divided by 5, which matches the grid resolution.
	public static ulong GenerateStaticWeaponKey( ushort weaponID, Vector3 position )
    {
		ulong weaponPart = weaponID;
		// Each axis is divided by 5, rounded, offset by 32767 and clamped to 0..65535, so
		// positions in the same 5-unit cell share a value. Example: x = 12 gives round(2.4) = 2,
		// which becomes 32769. Beyond about ±163835 units the value clamps.
		ulong xPart = (ulong)Mathf.Clamp(Mathf.RoundToInt(position.x / 5f) + 32767, 0, 65535);
		ulong yPart = (ulong)Mathf.Clamp(Mathf.RoundToInt(position.y / 5f) + 32767, 0, 65535);
		ulong zPart = (ulong)Mathf.Clamp(Mathf.RoundToInt(position.z / 5f) + 32767, 0, 65535);

		// Bit layout: weapon ID in bits 0-15, z in bits 16-31, y in bits 32-47, x in bits 48-63.
		return weaponPart | (zPart << 16) | (yPart << 32) | (xPart << 48);
	}

	//-------------------------------------------

	public static void CleanStaticWeaponData()
	{
		StaticWeaponsOriginals.Clear();
		StaticWeaponBuffer.Clear();
		StaticWeaponMeshes.Clear();
		// Meshes in this list are created at runtime by CreateNewMeshesForStaticWeapon, so they
		// are destroyed explicitly. Unity's implicit bool skips entries that are already
		// destroyed.
		for (int i = StaticWeaponMeshList.Count; i-- > 0;)
			if (StaticWeaponMeshList[i])
				DestroyImmediate(StaticWeaponMeshList[i]);
		StaticWeaponMeshList.Clear();
		RecordedStaticWeapons.Clear();
		// Each StoredMeshData entry is cleared in turn before the dictionary itself is emptied.
		foreach (KeyValuePair<GameObject, StoredMeshData[]> kvp in StaticWeaponData)
        {
			int numMeshRendererData = kvp.Value.Length;
			for (int i = 0 ; i < numMeshRendererData ; ++i)
            {
				kvp.Value[i].Clear();
			}
		}
		StaticWeaponData.Clear();
		StaticWeaponMaterialData.Clear();
		StaticMeshFiltersCreated.Clear();
	}

	//-------------------------------------------

	public static void FinaliseStaticWeapons()
    {
		// MeshCollider builds its collision data when sharedMesh is assigned, so this runs after
		// all combining is done. The list is cleared afterwards so a second call adds no duplicate
		// colliders.
		int numMeshFilters = StaticMeshFiltersCreated.Count;

		for (int i = 0 ; i < numMeshFilters ; ++i)
        {
			MeshCollider meshCollider = StaticMeshFiltersCreated[i].gameObject.AddComponent<MeshCollider>();
			meshCollider.sharedMesh = StaticMeshFiltersCreated[i].sharedMesh;
		}

		StaticMeshFiltersCreated.Clear();
	}

	//-------------------------------------------
	// Strips joints and every component apart from renderers, colliders and mesh filters,
	// unparents each transform and keeps only the objects that still render or collide.
	public static void MakeStatic( GameObject go )
	{
		// Treats each Transform as the start of a new object's components. When the next Transform
		// appears, the previous object is destroyed if none of its components was a renderer,
		// collider or mesh filter; otherwise it moves to the static layer.
		Transform currentTransform = null;
		bool keepCurrent = false;

		// Joints get their own destroy pass before the general component sweep.
		Joint[] joints = go.GetComponentsInChildren<Joint>();
		int numJoints = joints.Length;
		for (int i = 0 ; i < numJoints ; ++i)
		{
			Destroy(joints[i]);
		}

		Component[] components = go.GetComponentsInChildren<Component>();
		int numComponents = components.Length;
		for (int i = 0 ; i < numComponents ; ++i)
		{
			Component component = components[i];

			if (component is Transform)
			{
				if (currentTransform)
				{
					if (!keepCurrent)
					{
						Destroy(currentTransform.gameObject);
					}
					else
					{
						currentTransform.gameObject.layer = LayerManager.StaticDefaultLayer;
					}
				}

				currentTransform = (Transform)component;
				// Detaching every object means destroying an emptied parent later cannot take kept
				// children with it.
				currentTransform.SetParent(null);
				keepCurrent = false;
			}
			else if (!(component is Renderer) && !(component is Collider) && !(component is MeshFilter))
			{
				Destroy(component);
			}
			else
			{
				keepCurrent = true;
			}
		}

		// go's own Transform is always in the list, so currentTransform is set here. This step
		// settles the last object walked.
		if (!keepCurrent)
		{
			Destroy(currentTransform.gameObject);
		}
		else
		{
			currentTransform.gameObject.layer = LayerManager.StaticDefaultLayer;
		}
	}

	//-------------------------------------------

	public static bool CreateRecordedStaticWeapon( GameObject weaponPrefab, Vector3 position, Quaternion rotation )
    {
		// Only prefabs already processed by CreateStaticWeaponMesh have stored geometry. Otherwise
		// the method returns false and changes nothing.
		if (RecordedStaticWeapons.IndexOf(weaponPrefab) >= 0)
        {
			ushort weaponID = (ushort)weaponPrefab.GetComponent<Weapon>().weaponTypeID;
			ulong key = GenerateStaticWeaponKey(weaponID, position);
			// Copies come from the stored per-renderer geometry and materials, so no live instance
			// of the prefab is needed.
			int numMeshRendererData = StaticWeaponData[weaponPrefab].Length;
			Material[][] materialArray = StaticWeaponMaterialData[weaponPrefab];
			MeshFilter[] meshFilters = CreateNewMeshesForStaticWeapon(key, materialArray, numMeshRendererData);

			for (int i = 0 ; i < numMeshRendererData ; ++i)
            {
				MeshFilter meshFilterToUse = meshFilters[i];
				Mesh mesh = meshFilterToUse.sharedMesh;
				StoredMeshData data = StaticWeaponData[weaponPrefab][i];
				// Keeps each combined mesh under 65000 vertices, below the 16-bit index limit.
				// Example: 64000 existing plus 1500 copied gives 65500, so the key's filter set is
				// dropped and a fresh set is built. Later renderers in this call also use the new
				// set, while the old meshes stay tracked for colliders and cleanup.
				if (mesh.vertexCount + data.vertexLength > 65000)
				{
					// Just break it here
					StaticWeaponMeshes.Remove(key);
					meshFilters = CreateNewMeshesForStaticWeapon(key, materialArray, numMeshRendererData);
					meshFilterToUse = meshFilters[i];
				}

				CombineMeshesForStaticWeapons(meshFilterToUse, Matrix4x4.TRS(position, rotation, PrideTor.Vector3One), data);
			}

			// Counts one prop per placed weapon, the same as CreateStaticWeaponMesh.
			LevelEditorPlay.NumStaticWeaponPropsCreated += 1;
			return true;
		}
		else
        {
			return false;
        }
	}

	//-----------------------------------------

	public static void StoreMeshData( GameObject weaponPrefab, int index, Mesh mesh, Transform xform )
    {
		// Each Mesh array property read returns a new copy, so the triangles are read once into a
		// local. StaticWeaponData[weaponPrefab] must already hold an array with room at index.
		int[] meshTriangles = mesh.triangles;
		StaticWeaponData[weaponPrefab][index] = new StoredMeshData( mesh.vertexCount, meshTriangles.Length, mesh.subMeshCount, mesh.vertices, mesh.normals, mesh.tangents, mesh.colors, mesh.uv, mesh, xform );
		// Logs the mesh and prefab names when the mesh is not CPU-readable.
		if(!mesh.isReadable)
        {
			Debug.Log("Mesh not readable that needs to be: " + mesh.name + " : " + weaponPrefab.name);
        }
	}

	//-------------------------------------------

	public static void CreateStaticWeaponMesh( ushort weaponID, GameObject goPrefab, GameObject go, Vector3 pos, Quaternion rot, bool deleteOriginals = true, bool clearBuffer = false )
    {
		// Assumes weapon points have already been added to the static weapons buffer, none of the objects have been added to the list already,
		// none of the meshes have already been created etc. Also assume all the static weapons are on the same side so x,z already match so only have to worry about y
		// when checking againt the buffer etc.

		// Quick silly solution to the lod problem, remove the lods after first lod has been found/created.
		ulong key = EntityManager.GenerateStaticWeaponKey(weaponID, go.transform.localPosition);

		// The key comes from go's localPosition, matching AddDataToStaticWeaponsBuffer, while the
		// geometry is placed with pos and rot. Renderers of LOD levels after LOD 0 are disabled as
		// well as destroyed because Destroy is deferred, and the enabled checks below run in the
		// same frame.
		LODGroup lodGroup = go.GetComponentInChildren<LODGroup>();
		if (lodGroup)
		{
			LOD[] lods = lodGroup.GetLODs();
			int numLods = lods.Length;
			for (int i = 1; i < numLods; i++)
			{
				int numRenderers = lods[i].renderers.Length;
				for (int r = 0 ; r < numRenderers ; r++)
				{
					lods[i].renderers[r].enabled = false;
					Destroy(lods[i].renderers[r]);
				}
			}
			Destroy(lodGroup);
		}

		// Only renderers on active objects are gathered, and only the enabled ones count. The
		// three passes below use the same test, so the material array, the filter set and the
		// stored-data array stay index-aligned.
		MeshRenderer[] meshRenderers = go.GetComponentsInChildren<MeshRenderer>(false);
		int numMeshRenderers = meshRenderers.Length;
		int numRenderersEnabled = 0;
		
		for (int m = 0; m < numMeshRenderers; m++)
		{
			if (meshRenderers[m].enabled)
			{
				++numRenderersEnabled;
			}
		}

		StaticWeaponMaterialData[goPrefab] = new Material[numRenderersEnabled][];
		int renderersEnabled = 0;
		for (int m = 0; m < numMeshRenderers; m++)
		{
			if (meshRenderers[m].enabled)
			{
				// In Superhot mode every material slot becomes superhotWhite, keeping the slot
				// count so each submesh still has a material.
				if (!SuperhotMaterials.DoSuperhot)
				{
					StaticWeaponMaterialData[goPrefab][renderersEnabled] = meshRenderers[m].sharedMaterials;
				}
				else
                {
					int numMaterials = meshRenderers[m].sharedMaterials.Length;
					StaticWeaponMaterialData[goPrefab][renderersEnabled] = new Material[numMaterials];
					for (int i = 0 ; i < numMaterials ; ++i)
                    {
						StaticWeaponMaterialData[goPrefab][renderersEnabled][i] = EntityManager.Instance.superhotWhite;
					}
				}
				++renderersEnabled;
			}
		}

		Material[][] materialArray = StaticWeaponMaterialData[goPrefab];
		// Reuses the filter set already built for this key, or creates one filter per enabled
		// renderer.
		MeshFilter[] meshFilters = CreateNewMeshesForStaticWeapon(key, materialArray, numRenderersEnabled);

		StaticWeaponData[goPrefab] = new StoredMeshData[numRenderersEnabled];
		// Recording the prefab here is what lets CreateRecordedStaticWeapon rebuild copies later
		// from StaticWeaponData.
		RecordedStaticWeapons.Add(goPrefab);

		renderersEnabled = 0;
		for (int m = 0; m < numMeshRenderers; m++)
		{
			if (meshRenderers[m].enabled)
			{
				MeshFilter meshFilterToUse = meshFilters[renderersEnabled];
				Mesh mf = meshFilterToUse.sharedMesh;

				MeshFilter meshFilter = meshRenderers[m].GetComponent<MeshFilter>();
				Mesh mesh = meshFilter.sharedMesh;

				StoreMeshData( goPrefab, renderersEnabled, mesh, meshFilter.transform );
				// Same 65000-vertex split as CreateRecordedStaticWeapon, measured against the live
				// source mesh's vertex count.
				if (mf.vertexCount + mesh.vertexCount > 65000)
				{
					// Just break it here
					StaticWeaponMeshes.Remove(key);
					meshFilters = CreateNewMeshesForStaticWeapon(key, materialArray, numRenderersEnabled);
					meshFilterToUse = meshFilters[renderersEnabled];
				}

				// Passes in the entry that StoreMeshData has just written.
				CombineMeshesForStaticWeapons(meshFilterToUse, Matrix4x4.TRS(pos, rot, PrideTor.Vector3One), StaticWeaponData[goPrefab][renderersEnabled]);

				++renderersEnabled;
			}
		}

		// With deleteOriginals false, go stays in the scene beside its combined copy.
		if (deleteOriginals)
		{
			Destroy(go);
		}

		LevelEditorPlay.NumStaticWeaponPropsCreated += 1;
	}

	//-------------------------------------------

	public static void AddDataToStaticWeaponsBuffer( ushort weaponID, GameObject go)
    {
		// Groups objects by weapon ID and 5-unit cell, so objects of the same weapon in one cell
		// share a list. Every object is also added to StaticWeaponsOriginals, and
		// CleanStaticWeaponData empties both.
		ulong key = EntityManager.GenerateStaticWeaponKey(weaponID, go.transform.localPosition);

		List<GameObject> buffer = null;

		if (!StaticWeaponBuffer.TryGetValue(key, out buffer))
        {
			buffer = new List<GameObject>();
			StaticWeaponBuffer[key] = buffer;
		}

		buffer.Add(go);
		StaticWeaponsOriginals.Add(go);
	}

	//-------------------------------------------

	static MeshFilter[] CreateNewMeshesForStaticWeapon(ulong key, Material[][] materials, int numMeshRenderers)
	{
		// Returns the cached filter set for key unchanged, whatever numMeshRenderers is. Otherwise
		// it builds one empty mesh per renderer on a new static-layer GameObject carrying that
		// renderer's materials.
		MeshFilter[] meshFilters;

		if (!StaticWeaponMeshes.TryGetValue(key, out meshFilters))
		{
			meshFilters = new MeshFilter[numMeshRenderers];

			for (int i = 0 ; i < numMeshRenderers ; ++i)
            {
				Mesh mesh = new Mesh();
				// Each mesh goes into StaticWeaponMeshList so CleanStaticWeaponData can destroy
				// it, and each filter goes into StaticMeshFiltersCreated so FinaliseStaticWeapons
				// can add its collider.
				StaticWeaponMeshList.Add(mesh);
				GameObject meshObject = new GameObject() { layer = LayerManager.StaticDefaultLayer };
				MeshFilter meshFilter = meshObject.AddComponent<MeshFilter>();
				meshFilter.sharedMesh = mesh;
				MeshRenderer mr = meshObject.AddComponent<MeshRenderer>();
				mr.sharedMaterials = materials[i];

				meshFilters[i] = meshFilter;
				// The array is filled in place, so the cached entry ends up holding the complete
				// set.
				StaticWeaponMeshes[key] = meshFilters;
				StaticMeshFiltersCreated.Add(meshFilter);
			}
		}

		return meshFilters;
	}

	// Appends the stored mesh data, transformed by localToWorldMatrix, to the mesh of originalMF.

	public static Mesh CombineMeshesForStaticWeapons( MeshFilter originalMF, Matrix4x4 localToWorldMatrix, StoredMeshData copyMeshData )
	{
		// 08-11-2019 Changed these to allow them to work with the original mesh renderers to save on drawcalls.
		Mesh originalMesh = originalMF.sharedMesh;
		int totalVertexLengthOriginal = originalMesh.vertexCount;
		int totalVertexLengthCopy = copyMeshData.vertexLength;
		int totalNormalLengthCopy = copyMeshData.normalsLength;
		int totalColoursLength = copyMeshData.coloursLength;

		// Copied vertices go after the existing ones. Example: 100 existing and 24 copied give t =
		// 124, with the copies at indices 100..123.
		int t = totalVertexLengthOriginal + totalVertexLengthCopy;
		// The stored offset is multiplied on the right, so vertices go through it first and then
		// through the caller's placement.
		localToWorldMatrix *= copyMeshData.offset;

		Vector3[] v = new Vector3[t];
		originalMesh.vertices.CopyTo(v, 0);
		for (int vi = 0 ; vi < totalVertexLengthCopy ; ++vi)
			v[vi + totalVertexLengthOriginal] = localToWorldMatrix.MultiplyPoint(copyMeshData.vertices[vi]);

		Vector2[] uv = new Vector2[t];
		originalMesh.uv.CopyTo(uv, 0);
		copyMeshData.uv.CopyTo(uv, totalVertexLengthOriginal);

		Vector3[] n = null;
		Vector4[] tangents = null;
		// Normals and tangents are rebuilt only when the copy has normals, and the tangent loop
		// also runs over normalsLength entries.
		if (totalNormalLengthCopy > 0)
		{
			n = new Vector3[t];
			originalMesh.normals.CopyTo(n, 0);
			tangents = new Vector4[t];
			originalMesh.tangents.CopyTo(tangents, 0);
			for (int vi = 0 ; vi < totalNormalLengthCopy ; ++vi)
				n[vi + totalVertexLengthOriginal] = localToWorldMatrix.MultiplyVector(copyMeshData.normals[vi]);
			for (int vi = 0 ; vi < totalNormalLengthCopy ; ++vi)
			{
				tangents[vi + totalVertexLengthOriginal] = localToWorldMatrix.MultiplyVector(copyMeshData.tangents[vi]);
				// MultiplyVector takes a Vector3, which drops w, so the tangent's handedness sign
				// is copied back from the source.
				tangents[vi + totalVertexLengthOriginal].w = copyMeshData.tangents[vi].w;
			}
		}

		Color[] myColorArray = null;
		if (totalColoursLength > 0)
		{
			myColorArray = new Color[t];
			originalMesh.colors.CopyTo(myColorArray, 0);
			copyMeshData.colours.CopyTo(myColorArray, totalVertexLengthOriginal);
		}

		// Triangles are captured per submesh before Clear, which discards them. Submeshes the
		// original lacks start empty, and both arrays are sized by the copy's submesh count.
		int[][] originalSubmeshTriangles = new int[copyMeshData.submeshCount][];
		int[][] copyMeshSubmeshTriangles = new int[copyMeshData.submeshCount][];
		int[] tris = null;
		for (int smi = 0 ; smi < copyMeshData.submeshCount ; ++smi)
		{
			if (originalMesh.subMeshCount > smi)
			{
				originalSubmeshTriangles[smi] = originalMesh.GetTriangles(smi);
			}
			else
            {
				originalSubmeshTriangles[smi] = new int[0];
			}
			
			copyMeshSubmeshTriangles[smi] = copyMeshData.triangles[smi];
		}

		// Clear lets arrays of the new length be assigned. Vertices are set before the triangles
		// that index them.
		originalMesh.Clear();
		originalMesh.vertices  = v;
		originalMesh.uv        = uv;
		if (totalNormalLengthCopy > 0)
		{
			originalMesh.normals   = n;
			originalMesh.tangents  = tangents;
		}
		if (totalColoursLength > 0)
		{
			originalMesh.colors    = myColorArray;
		}

		if (originalMesh.subMeshCount != copyMeshData.submeshCount)
		{
			originalMesh.subMeshCount = copyMeshData.submeshCount;
		}

		for (int smi = 0 ; smi < originalMesh.subMeshCount ; ++smi)
		{
			int numExistingTris = originalSubmeshTriangles[smi].Length;
			int numCopyTris = copyMeshSubmeshTriangles[smi].Length;
			tris = new int[numExistingTris + numCopyTris];
			originalSubmeshTriangles[smi].CopyTo(tris, 0);
			for (int vi = 0 ; vi < numCopyTris ; ++vi)
				tris[numExistingTris + vi] = copyMeshSubmeshTriangles[smi][vi] + totalVertexLengthOriginal;

			originalMesh.SetTriangles(tris, smi);
		}

		originalMesh.bounds.Encapsulate(copyMeshData.bounds);
		originalMF.sharedMesh = originalMesh;
		return originalMesh;
	}

	//=========================================================
	// Blood Pool
	//=========================================================

	public static void ResetBloodPool()
	{
		// While HasInitialisedBloodPool is false, this builds one empty queue per pool type: seven
		// base types each for the unsuffixed, Blue, Green and Orange sets, plus MouthBlood_Black,
		// 29 in all. Otherwise it only empties the queues and does not destroy their objects.
		if (!HasInitialisedBloodPool)
		{
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Minor] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Regular] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide1] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide2] = new Queue<GameObject>();

			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MinorNoSpray] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MouthBlood] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.RegularNoSpray] = new Queue<GameObject>();



			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Minor_Blue] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Regular_Blue] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Blue] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Blue] = new Queue<GameObject>();

			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MinorNoSpray_Blue] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Blue] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.RegularNoSpray_Blue] = new Queue<GameObject>();


			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Minor_Green] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Regular_Green] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Green] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Green] = new Queue<GameObject>();

			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MinorNoSpray_Green] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Green] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.RegularNoSpray_Green] = new Queue<GameObject>();


			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Minor_Orange] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.Regular_Orange] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Orange] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Orange] = new Queue<GameObject>();

			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MinorNoSpray_Orange] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Orange] = new Queue<GameObject>();
			BloodPool[BloodSpurtSoundBasic.BloodPoolType.RegularNoSpray_Orange] = new Queue<GameObject>();


			BloodPool[BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Black] = new Queue<GameObject>();
		}
		else
		{
			foreach (KeyValuePair<BloodSpurtSoundBasic.BloodPoolType, Queue<GameObject>> kvp in BloodPool)
			{
				kvp.Value.Clear();
			}
		}
	}

	//-------------------------------------------

	public static void AddBloodEffectToPool( BloodSpurtSoundBasic.BloodPoolType bloodType, GameObject bloodObject )
	{
		// Unity's null check skips missing or destroyed objects. Unparenting first means
		// destroying the former parent cannot destroy the pooled object. bloodType must be a key
		// that ResetBloodPool created.
		if (bloodObject)
        {
			bloodObject.transform.SetParent(null);
			bloodObject.SetActive(false);
			BloodPool[bloodType].Enqueue(bloodObject);
		}
	}

	//-------------------------------------------

	public static bool GetBloodEffectFromPool(BloodSpurtSoundBasic.BloodPoolType bloodType, BloodType bloodColour, out GameObject bloodObject )
    {
		bool found = false;
		// Colour variants are found by offset from the base type: +7 for blue, +14 for green and
		// +21 for orange. This relies on each colour's seven enum entries following the base ones
		// in the same order. Example: a base value of 2 with Green looks up 16. Other colours use
		// the base type unchanged.
		int basePoolType = (int)bloodType;

		if (bloodColour == BloodType.Blue)
		{
			bloodType = (BloodSpurtSoundBasic.BloodPoolType)(basePoolType + 7);
		}
		else if (bloodColour == BloodType.Green)
        {
			bloodType = (BloodSpurtSoundBasic.BloodPoolType)(basePoolType + 14);
		}
		else if (bloodColour == BloodType.Orange)
        {
			bloodType = (BloodSpurtSoundBasic.BloodPoolType)(basePoolType + 21);
		}


		// An empty queue yields null and false. A dequeued entry that has since been destroyed is
		// not re-queued, and the method returns false.
		if (BloodPool[bloodType].Count > 0)
		{
			bloodObject = BloodPool[bloodType].Dequeue();
			if (bloodObject != null)
			{
				// The bloodObject should also have a script attached to it which resets it to
				// the proper state to reuse.
				bloodObject.GetComponent<BloodPoolObject>().ResetAndPlay();
				bloodObject.SetActive(true);
				found = true;
			}
		}
		else
		{
			bloodObject = null;
		}
		return found;
	}
}
