/*
 * Holds the state of one voxel-built game object: raw pointers to its block and block-effect
 * bytes, colour and palette data, per-block-type tuning arrays, joints and connections, colliders,
 * and links to an owning enemy or body part. When enabled, it registers itself in the shared
 * VoxelElementsMap and AllVoxelElements tables. For non-clones it then gathers or creates its mesh
 * and collider components, copies enemy and body-part settings into clone fields, and works out
 * half extents for spatial-partition checks. If no collider exists, it adds a grid-sized
 * BoxCollider and leaves it disabled. SetInPlayerRange later switches proximity collision on or
 * off as the player moves, but not while physics is forced on.
 */
using System;
using System.Collections.Generic;
using TNObject = TNet.TNObject;
using Unity.Collections;
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Multiplying a byte by this maps 0..255 onto 0..1, e.g. 51 * Inv255 = 0.2.
	/// </summary>
	private const float Inv255 = 1f / 255f;

	[NonSerialized]
	public unsafe byte* blocks;

	[NonSerialized]
	public int blocksArrayLength;

	[NonSerialized]
	public int blocksBufferIndex;

	[NonSerialized]
	public bool ownBlocksAllocation;

	[NonSerialized]
	public bool hasBlocksArray;

	[NonSerialized]
	public byte[] blocksOriginal;

	[NonSerialized]
	public unsafe byte* blockEffects;

	[NonSerialized]
	public bool hasPresetBlockEffects;

	public int palette;

	public byte[] colourMap;

	protected bool requiresModifiedReset;

	protected bool awaitingModifiedReset;

	/// <summary>
	/// Block value 0 marks an empty cell and 255 marks an empty outer cell, so solid block types
	/// lie between them.
	/// </summary>
	public const byte VoxelType_Empty = 0;

	public const byte VoxelType_EmptyOuter = byte.MaxValue;

	public const int MaxBlocksInElement = 55000;

	private const int MaxActiveBlocksForMeshCollider = 5000;

	public const float ClearAfterTime = 15f;

	/// <summary>
	/// The BlockTypeInfo values are single bits meant to be OR-ed into a mask, e.g. Bone | HasBlood
	/// = 2 | 128 = 130.
	/// </summary>
	public const byte BlockTypeInfo_Invisible = 1;

	public const byte BlockTypeInfo_Bone = 2;

	public const byte BlockTypeInfo_Brain = 4;

	public const byte BlockTypeInfo_Hair = 8;

	public const byte BlockTypeInfo_NoSkin = 16;

	public const byte BlockTypeInfo_ChangeColours = 32;

	public const byte BlockTypeInfo_CanBruise = 64;

	public const byte BlockTypeInfo_HasBlood = 128;

	/// <summary>
	/// Effect codes run from 0 to 10, which is why NumEffectTypes is 11.
	/// </summary>
	public const int VoxelEffect_None = 0;

	public const int VoxelEffect_Blood = 1;

	public const int VoxelEffect_Bruise = 2;

	public const int VoxelEffect_BloodBruise = 3;

	public const int VoxelEffect_Burn = 4;

	public const int VoxelEffect_BloodBlue = 5;

	public const int VoxelEffect_BloodGreen = 6;

	public const int VoxelEffect_BloodBruiseBlue = 7;

	public const int VoxelEffect_BloodBruiseGreen = 8;

	public const int VoxelEffect_BloodOrange = 9;

	public const int VoxelEffect_BloodBruiseOrange = 10;

	/// <summary>
	/// The Voronoi cache is a cube 30 cells wide: 30 * 30 = 900 per slice and 30 * 900 = 27000 in
	/// total.
	/// </summary>
	private const int VoronoiCacheSize = 30;

	private const int VoronoiCacheSizeBySize = 900;

	public const int VoronoiCacheLength = 27000;

	private const int NumEffectTypes = 11;

	private const float VoronoiSize = 0.3f;

	private const float BloodEffectX = 0.09f;

	private const float BloodEffectY = 0.06f;

	private const float BruiseEffectX = 0.07f;

	private const float BruiseEffectY = 0.04f;

	private const float BloodBruiseEffectX = 0.08f;

	private const float BloodBruiseEffectY = 0.05f;

	private const int MaxBlockTypes = 6;

	public float[] blockTypeStrengths;

	public float[] blockTypeDamageAmounts;

	public Vector2[] specSmoothness;

	public Color[] blockTypeMinColor;

	public Color[] blockTypeMaxColor;

	public UVType uvType;

	private Vector4[] uvArray;

	private Vector3 halfBlock;

	public bool hasSkin;

	public bool textured;

	public bool secondTexture;

	public float xOffset;

	public float yOffset;

	public float zOffset;

	[NonSerialized]
	public int cloneXMin;

	[NonSerialized]
	public int cloneYMin;

	[NonSerialized]
	public int cloneZMin;

	public bool zUp;

	public bool zUpTex;

	public UVFixes uvFixes;

	[NonSerialized]
	public float xSPZoneHelper;

	[NonSerialized]
	public float ySPZoneHelper;

	[NonSerialized]
	public float zSPZoneHelper;

	[NonSerialized]
	public bool isLargeForSPZones;

	public bool hasColourTint;

	[NonSerialized]
	public bool originalVoxelElement;

	[NonSerialized]
	public int heightTimesDepth;

	[NonSerialized]
	public Vector3 localSpaceCenter;

	[NonSerialized]
	public float radius;

	[NonSerialized]
	public Vector3 worldSpaceCenterOffset;

	[NonSerialized]
	public Vector3 forward;

	[NonSerialized]
	public Vector3 up;

	[NonSerialized]
	public Vector3 right;

	[NonSerialized]
	public int lastHitCheckFrame;

	[NonSerialized]
	public VoxelWeapon lastHitCheckVoxelWeapon;

	[NonSerialized]
	public float heightTimesDepthRecip;

	[NonSerialized]
	public float widthRecip;

	[NonSerialized]
	public float heightRecip;

	[NonSerialized]
	public float depthRecip;

	[NonSerialized]
	public float widthUVRecip;

	[NonSerialized]
	public float heightUVRecip;

	[NonSerialized]
	public float depthUVRecip;

	public Connection[] connections;

	[NonSerialized]
	public int numConnections;

	public Joint joint;

	public Enemy enemy;

	[NonSerialized]
	public bool manageEnemy;

	public bool hasParent;

	public bool characterBase;

	public int numChildren;

	public int[] extraBoneBlocks;

	public int[] baseBlocks;

	public int[] baseBlocksConnections;

	[NonSerialized]
	public Mesh currentMesh;

	private bool hasAssignedMesh;

	[NonSerialized]
	public bool hasRunInit;

	private Transform thisTransform;

	public MeshFilter thisMeshFilter;

	public MeshRenderer thisMeshRenderer;

	[NonSerialized]
	public bool hidingRenderer;

	public MeshCollider thisMeshCollider;

	public BoxCollider thisBoxCollider;

	public Rigidbody thisRigidbody;

	private bool hasSetupMeshCollider;

	public EnemyBodypartSoundTrigger enemyBodypartSoundTrigger;

	public Enemy.SoundType thisSoundType;

	public Bodypart bodyPart;

	public bool hadBodyPart;

	public bool voxelCollisionOnly;

	private Ragdoll ragdoll;

	public bool hasSeparatedExtraObjects;

	public List<Enemy.ExtraObject> extraObjects;

	[NonSerialized]
	public int[] randomExtraObjectNumbers;

	public List<GameObject> extraObjectInstances;

	public bool blocksChangedThisFrame;

	public bool lastChangeWasRegen;

	public bool blockEffectsChangedThisFrame;

	private bool clientChangedBlocksThisFrame;

	public bool recreate;

	/// <summary>
	/// Write-only. The first write in any frame also calls RecreateVoxelElement(this); later writes
	/// in the same frame only store the flag. The call runs before recreate is assigned, so it sees
	/// the old value.
	/// </summary>
	public bool Recreate
	{
		set
		{
			if (checkedRecreateFrame < Time.frameCount)
			{
				checkedRecreateFrame = Time.frameCount;
				RecreateVoxelElement(this);
			}
			recreate = value;
		}
	}

	public int numActiveBlocks;

	private int originalNumActiveBlocks;

	/// <summary>
	/// Read-only view of the active block count kept in originalNumActiveBlocks, for comparison
	/// with the live numActiveBlocks.
	/// </summary>
	public int NumOriginalActiveBlocks => originalNumActiveBlocks;

	[NonSerialized]
	public bool modified;

	[NonSerialized]
	public bool effectsApplied;

	[NonSerialized]
	public bool destroyed;

	public bool storeOriginalBlocks;

	public bool canRegenerate;

	public GameObject parentRegenOb;

	private VoxelElement parentRegen;

	private float nextRegenTime;

	private bool skipRegenForFrame;

	public bool isRegenerating;

	private int regenLookupIndex;

	private int[] regenShuffleArray;

	public bool stuck;

	private bool replaceCommonMesh;

	[HideInInspector]
	public bool meshIsCommon;

	[NonSerialized]
	public Vector3 ragdollParentLocalPos;

	[NonSerialized]
	public Transform ragdollParent;

	public Rigidbody jointTarget;

	public bool noJoint;

	private bool addedPhysics;

	private bool noSkinOnThis;

	private bool addOwnRigidbody;

	[NonSerialized]
	public bool severed;

	[NonSerialized]
	public float cloneExplodeChance;

	[NonSerialized]
	public bool cloneBodyPartBlood;

	[NonSerialized]
	public EntityManager.BloodType cloneBodyPartBloodType;

	[NonSerialized]
	public bool isClone;

	private Vector3 mostRecentHitPoint;

	private Vector3 mostRecentHitForce;

	public bool isBeard;

	public bool isAfro;

	public bool noSkinBones;

	public bool fixRotationPreCollisionMesh;

	public bool onlyBones;

	public float shockTime;

	protected DrawSkeletonVE drawSkeleton;

	[NonSerialized]
	public int enemyIndex;

	[NonSerialized]
	public int numSPZones;

	[NonSerialized]
	public float lastSPCheckTime;

	public bool dontSpatialPartition;

	[NonSerialized]
	public bool teleporterFadeOnSeparation;

	private bool hasStartedTeleporterDestroy;

	private bool runningTeleporterFade;

	[NonSerialized]
	public bool inPlayerRange;

	private bool requiresCollisionMeshUpdate;

	private const float AddPhysicsTimeout = 10f;

	[NonSerialized]
	public bool controlledByCombinedMesh;

	[NonSerialized]
	public VoxelElementMeshCombined controllingCombinedMesh;

	[NonSerialized]
	public int combinedMeshIndex;

	[NonSerialized]
	public bool clearedFromCombinedMesh;

	[NonSerialized]
	public bool hasCreatedOwnMesh;

	public Transform attachedBloodWouldEffect;

	public bool indestructible;

	public bool indestructibleBones;

	public bool indestructibleBaseBlocks;

	public bool forceSuperficialDamage;

	private const int MaxPickedBurnVoxels = 2000;

	[NonSerialized]
	public int numBurnVoxelsPicked;

	private int[] burnNextIndices;

	[NonSerialized]
	public bool onFire;

	[NonSerialized]
	public bool poisoned;

	public bool hasCustomRebinder;

	public CustomAnimatorRebinder customRebinder;

	protected int bloodWoundsThisFrame;

	protected const int MaxBloodWoundsPerFrame = 3;

	[NonSerialized]
	public bool hasChunkStick;

	private ChunkStick chunkStick;

	[NonSerialized]
	public bool isTentacle;

	[NonSerialized]
	public EnemyObserver observer;

	[NonSerialized]
	public int tentacleIndex;

	public bool forceIdentityRotationAtStart;

	[NonSerialized]
	public float clearTime;

	private const int MaxCommonVoxelTypeMeshes = 13;

	private const int CacheVoxelElementObjectsDesiredCount = 100;

	private TNObject tnObjectValue;

	private static Color32[] lastUsedPaletteColours;

	public const int HighestGlobalVertexListLength = 200000;

	public const int HighestGlobalTriangleListLength = 300000;

	private const string String_Cutoff = "_Cutoff";

	private Material dissolveMat;

	private Material teleporterFadeMaterial;

	/// <summary>
	/// Scratch vectors kept as fields.
	/// </summary>
	private Vector3 v3;

	private Vector2 v2;

	private const int VoxelElementsToCheckPerFrame = 500;

	private const int VoxelElementsToUpdatePerFrame = 100;

	public static unsafe byte* BlocksBuffer;

	public static unsafe byte* BlockEffectsBuffer;

	/// <summary>
	/// 20 * 1024 * 1024 bytes, the size of each shared static buffer that BlocksBuffer and
	/// BlockEffectsBuffer point into.
	/// </summary>
	private const int BlocksBufferLength = 20971520;

	public static NativeArray<Vector3> NAGlobalVertexList;

	public static NativeArray<Vector2> NAGlobalUVList;

	public static NativeArray<Vector2> NAGlobalUV2List;

	public static NativeArray<Color32> NAGlobalColourList;

	public static unsafe Vector3* GlobalVertexList;

	public static unsafe Vector2* GlobalUVList;

	public static unsafe Vector2* GlobalUV2List;

	public static unsafe Color32* GlobalColourList;

	public static NativeArray<int> NAGlobalTriangleList;

	public static unsafe int* GlobalTriangleList;

	/// <summary>
	/// Default capacities for the global vertex and triangle lists, above the HighestGlobal lengths
	/// of 200000 and 300000.
	/// </summary>
	public const int defaultCapacity = 240000;

	public const int defaultTriCapacity = 360000;

	/// <summary>
	/// Returns false if the element is destroyed or in a forced-physics state, and in those cases
	/// leaves inPlayerRange unchanged. Otherwise it stores inRange and returns true. It also
	/// refreshes hasAliveEnemy as a side effect.
	/// </summary>
	public bool SetInPlayerRange(bool inRange, float time)
	{
		if (!destroyed)
		{
			hasAliveEnemy = enemy != null && !enemy.isDead;
			// Physics is forced while a living enemy is knocked down, while a chunk stick is
			// attached, or for 10 seconds after addPhysicsTime; the literal 10f matches
			// AddPhysicsTimeout.
			bool forcedPhysics = (hasAliveEnemy && enemy.IsKnockedDown) || hasChunkStick || time - addPhysicsTime < 10f;
			if (!forcedPhysics)
			{
				// Collision is disabled only on the transition from in range to out of range, so
				// repeated out-of-range calls do nothing.
				if (!inRange && inPlayerRange)
				{
					DisableProximityCollision();
				}
				inPlayerRange = inRange;
				// Unlike the disable branch, this runs on every in-range call, not just on entry.
				if (inPlayerRange)
				{
					EnableProximityCollision();
				}
			}
			return !forcedPhysics;
		}
		return false;
	}

	/// <summary>
	/// Tests the same three conditions as SetInPlayerRange, but here the enemy test is skipped for
	/// clones. Example: a clone whose enemy is knocked down, with no chunk stick, 12 seconds after
	/// physics was added, returns false.
	/// </summary>
	public bool InForcedPhysicsState(float time)
	{
		if (isClone || enemy == null || enemy.isDead || !enemy.IsKnockedDown)
		{
			if (!hasChunkStick)
			{
				return time - addPhysicsTime < 10f;
			}
		}
		return true;
	}

	/// <summary>
	/// Looked up lazily and cached. Clones never perform the lookup, so for them this returns
	/// whatever tnObjectValue already holds.
	/// </summary>
	public TNObject tnObject
	{
		get
		{
			if (!isClone && tnObjectValue == null)
			{
				tnObjectValue = GetComponent<TNObject>();
			}
			return tnObjectValue;
		}
	}

	/// <summary>
	/// A body part that was once set but now compares false (destroyed) counts as dead, as does a
	/// live body part whose enemy is dead.
	/// </summary>
	public bool IsDead
	{
		get
		{
			if (!bodyPart && hadBodyPart)
			{
				return true;
			}
			if (bodyPart && bodyPart.enemy != null && bodyPart.enemy.isDead)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Runs in the editor and fills the body-part and sound-trigger references from this GameObject
	/// only when they are unset.
	/// </summary>
	public void OnValidate()
	{
		if (!bodyPart)
		{
			bodyPart = GetComponent<Bodypart>();
		}
		if (!enemyBodypartSoundTrigger)
		{
			enemyBodypartSoundTrigger = GetComponent<EnemyBodypartSoundTrigger>();
		}
	}

	/// <summary>
	/// Caches the transform once.
	/// </summary>
	private void Awake()
	{
		thisTransform = base.transform;
	}

	public void OnEnable()
	{
		// Registration happens for clones too, before the non-clone setup below.
		VoxelElementsMap[base.gameObject] = this;
		AllVoxelElements.Add(this);
		if (!isClone)
		{
			bool hasBodyPart = bodyPart;
			// Takes the enemy from the body part only if none is assigned directly.
			if (enemy == null && hasBodyPart && bodyPart.enemy != null)
			{
				enemy = bodyPart.enemy;
			}
			if (enemy != null)
			{
				enemyIndex = enemy.enemyIndex;
				cloneExplodeChance = enemy.explodeChance;
				thisSoundType = enemy.thisSoundType;
			}
			if (hasBodyPart)
			{
				cloneBodyPartBlood = bodyPart.blood;
				cloneBodyPartBloodType = bodyPart.bloodType;
			}
			thisMeshFilter = GetComponent<MeshFilter>();
			if (!thisMeshFilter)
			{
				thisMeshFilter = base.gameObject.AddComponent<MeshFilter>();
			}
			thisMeshRenderer = GetComponent<MeshRenderer>();
			if (!thisMeshRenderer)
			{
				thisMeshRenderer = base.gameObject.AddComponent<MeshRenderer>();
			}
			thisBoxCollider = GetComponent<BoxCollider>();
			thisMeshCollider = GetComponent<MeshCollider>();
			thisRigidbody = GetComponent<Rigidbody>();
			if (thisRigidbody)
			{
				rigbodyMass = thisRigidbody.mass;
			}
			if (controlledByCombinedMesh)
			{
				// A shared mesh flagged DontSaveInBuild is destroyed immediately because the
				// combined mesh now supplies the geometry.
				if (thisMeshFilter && thisMeshFilter.sharedMesh && (thisMeshFilter.sharedMesh.hideFlags & HideFlags.DontSaveInBuild) == HideFlags.DontSaveInBuild)
				{
					UnityEngine.Object.DestroyImmediate(thisMeshFilter.sharedMesh);
				}
				// Only the element whose transform is the combined mesh root keeps its renderer
				// enabled.
				if (thisMeshRenderer && controllingCombinedMesh.meshRoot != base.transform)
				{
					thisMeshRenderer.enabled = false;
				}
			}
			// Null arrays become empty ones so later code can read Length and loop without null
			// checks.
			if (baseBlocks == null)
			{
				baseBlocks = new int[0];
			}
			if (baseBlocksConnections == null)
			{
				baseBlocksConnections = new int[0];
			}
			if (connections == null)
			{
				connections = new Connection[0];
			}
			numConnections = connections.Length;
			joint = GetComponent<Joint>();
			// Records the parent and local position at enable time.
			ragdollParent = base.transform.parent;
			ragdollParentLocalPos = base.transform.localPosition;
			// In single-player play mode the network object component is removed.
			if (Application.isPlaying && NetworkManager.IsSinglePlayer && tnObject)
			{
				UnityEngine.Object.Destroy(tnObject);
			}
			// A single connection that is already removed counts as no connections.
			hadConnections = connections.Length != 0;
			if (connections.Length == 1 && connections[0].removed)
			{
				hadConnections = false;
			}
			// Half extents in world units. For example, width 10, blockSize 0.1 and cloneScale 1
			// give hwidth 0.5.
			hwidth = width * blockSize * 0.5f * cloneScale;
			hheight = height * blockSize * 0.5f * cloneScale;
			hdepth = depth * blockSize * 0.5f * cloneScale;
			xSPZoneHelper = hwidth + xOffset * cloneScale;
			ySPZoneHelper = hheight + yOffset * cloneScale;
			zSPZoneHelper = hdepth + zOffset * cloneScale;
			// The comparison is strict, so a half extent of exactly 0.5, as in the example above,
			// does not mark the element as large.
			isLargeForSPZones = (hwidth > 0.5f) || (hheight > 0.5f) || (hdepth > 0.5f);
		}
		// An element that already has either collider skips the rotation reset and box-collider
		// setup below.
		if (thisBoxCollider || thisMeshCollider)
		{
			return;
		}
		int useBoxCollider = 1;
		if (forceIdentityRotationAtStart)
		{
			base.transform.localRotation = Quaternion.identity;
		}
		if (useBoxCollider != 0 && !thisBoxCollider)
		{
			thisBoxCollider = base.gameObject.AddComponent<BoxCollider>();
		}
		if (useBoxCollider != 0)
		{
			// The box covers the whole block grid, and its center is moved by half the grid plus
			// the x, y and z offsets, matching the offsets used for the partition helpers.
			Vector3 gridSize = new Vector3(width * blockSize, height * blockSize, depth * blockSize);
			thisBoxCollider.center = gridSize * 0.5f + new Vector3(xOffset, yOffset, zOffset);
			thisBoxCollider.size = gridSize;
		}
		// Whether newly added or already present, the box collider starts disabled.
		thisBoxCollider.enabled = false;
	}
}
