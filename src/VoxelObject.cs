/*
 * Holds a block grid for one voxel body piece and keeps it in step with rendering, physics, damage
 * and network sync. Blocks live in flat byte arrays indexed x * heightTimesDepth + y * depth + z,
 * with a parallel effects array. SetBlock and its variants edit those arrays and raise Recreate,
 * which puts the object in a static list that LateUpdateVoxelObjects drains once per frame through
 * DoLateUpdate. That update splits off pieces no longer held by a connection
 * (CheckForDisconnectedChunks, then SeparateChunks), assigns or creates the mesh through
 * RunCreateMesh, and sends block bitmasks between host and clients. Weapon hits collect blocks
 * near a swept line or quad, sort them and spend the weapon's force on them in DoDamageToBlocks;
 * static scratch lists, a chunk pool and explosion settings are shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LibNoise.Unity.Generator;
using UnityEngine;

public class VoxelObject : MonoBehaviour
{
	private const string ShaderMainTexture = "_MainTex";

	private const string ShaderDetailTexture = "_DetailAlbedoMap";

	/// <summary>
	/// Matches the eight VoxelType_ constants and the length of every per-type table below, such as
	/// VoxelStrengths, blockColoursMin and blockSpecGloss, which are all indexed by a block type
	/// byte.
	/// </summary>
	private const int NumBlockTypes = 8;

	/// <summary>
	/// Matches the five VoxelEffect_ constants and the length of the per-effect tables, such as
	/// VoxelEffectSubtractStrengths and effectColoursMin, which are indexed by a blockEffects byte.
	/// </summary>
	private const int NumEffectTypes = 5;

	/// <summary>
	/// Block type values stored in blocks. Zero means empty, and every solid test in this class is
	/// blocks[i] != 0 or blocks[i] &gt; 0, so no other type may use zero.
	/// </summary>
	public const int VoxelType_Empty = 0;

	public const int VoxelType_Skin = 1;

	public const int VoxelType_Flesh = 2;

	public const int VoxelType_Bone = 3;

	public const int VoxelType_Brain = 4;

	public const int VoxelType_Hair = 5;

	public const int VoxelType_BlackTest = 6;

	public const int VoxelType_BoxingBag = 7;

	/// <summary>
	/// Effect values stored in blockEffects. BloodCollide and DoDamageToBlocks combine them: blood
	/// landing on a bruised block and a bruise landing on a bloody block both become BloodBruise
	/// (3), which then takes no further blood or bruise.
	/// </summary>
	public const int VoxelEffect_None = 0;

	public const int VoxelEffect_Blood = 1;

	public const int VoxelEffect_Bruise = 2;

	public const int VoxelEffect_BloodBruise = 3;

	public const int VoxelEffect_Burn = 4;

	/// <summary>
	/// Length of CommonVoxelTypeMeshes and CommonVoxelTypeMeshesCreated, so a shared
	/// commonVoxelType must lie in 0 to 10; -1 means the object owns its mesh.
	/// </summary>
	private const int MaxCommonVoxelTypeMeshes = 11;

	/// <summary>
	/// With bounceBack set, the Recreate setter no longer queues the object after its first use,
	/// block effects are ignored, DoExplodeIntoChunks returns at once, the chunk check is skipped,
	/// and SetBlock refuses removals once bounceBackMaxMissingBlocksAtOnce blocks are missing.
	/// OnEnable queues such objects itself.
	/// </summary>
	public bool bounceBack;

	private bool doBounceBack;

	private float bounceBackAtTime;

	/// <summary>
	/// When set, CreateFromMesh still reads face UVs from the base mesh but leaves the block
	/// offsets, the centre and the box collider as they were.
	/// </summary>
	public bool onlyUseParentMeshUVs;

	/// <summary>
	/// Mesh whose bounds and corner UVs CreateFromMesh reads; if unset it is taken from this
	/// object's MeshFilter on first use.
	/// </summary>
	public Mesh baseMesh;

	public bool voxelCollisionOnly;

	public Bodypart bodyPart;

	/// <summary>
	/// Latched true by Init once a body part has been seen, so IsDead can tell a body part that was
	/// destroyed from one that was never assigned.
	/// </summary>
	public bool hadBodyPart;

	[NonSerialized]
	public float depthRecip;

	/// <summary>
	/// Local centre of the base mesh bounds, set by CreateFromMesh; CenterPosition maps it to world
	/// space and the box collider is centred on it.
	/// </summary>
	private Vector3 centerOffset;

	/// <summary>
	/// Half the block edge on every axis; BlocksNearTriangles adds it to a block's minimum corner
	/// to reach the block centre.
	/// </summary>
	private Vector3 halfBlock;

	/// <summary>
	/// Reciprocals of the grid size, set by SetupBlockArray; with a width of 20, uvModX is 0.05.
	/// </summary>
	public float uvModX;

	public float uvModY;

	public float uvModZ;

	/// <summary>
	/// Lets RunCreateMesh hand the shared mesh to the filter and collider only once for each
	/// object.
	/// </summary>
	private bool hasAssignedMesh;

	/// <summary>
	/// True when voxelMesh is the entry in the shared CommonVoxelTypeMeshes table, which OnDisable
	/// and OnDestroy must not destroy.
	/// </summary>
	[HideInInspector]
	public bool meshIsCommon;

	/// <summary>
	/// Local position of the minimum corner of block (0,0,0), taken from the base mesh bounds; the
	/// centre of block i on x is (i + 0.5) * blockSize + xOffset. The box queries further down
	/// subtract these offsets instead.
	/// </summary>
	public float xOffset;

	public float yOffset;

	public float zOffset;

	/// <summary>
	/// Count of non-zero entries in blocks. SetBlock adjusts it only when a cell changes between
	/// empty and solid; InitBlocks, SetBlocks and SetBlocksBitmask recount it from scratch.
	/// </summary>
	public int numActiveBlocks;

	/// <summary>
	/// Once any effect has been written, RunCreateMesh stops letting this object use a shared mesh.
	/// </summary>
	public bool effectsApplied;

	/// <summary>
	/// UV at the minimum and maximum corner of each cube face of the base mesh, found by
	/// CreateFromMesh and swapped there when a messWith flag is set.
	/// </summary>
	private Vector2 baseMeshUVFaceXPosMin;

	private Vector2 baseMeshUVFaceXPosMax;

	private Vector2 baseMeshUVFaceXNegMin;

	private Vector2 baseMeshUVFaceXNegMax;

	private Vector2 baseMeshUVFaceYPosMin;

	private Vector2 baseMeshUVFaceYPosMax;

	private Vector2 baseMeshUVFaceYNegMin;

	private Vector2 baseMeshUVFaceYNegMax;

	private Vector2 baseMeshUVFaceZPosMin;

	private Vector2 baseMeshUVFaceZPosMax;

	private Vector2 baseMeshUVFaceZNegMin;

	private Vector2 baseMeshUVFaceZNegMax;

	/// <summary>
	/// Stride of one step in x through the flat index, depth * height; SetupBlockArray sets it
	/// together with its reciprocal below.
	/// </summary>
	public int heightTimesDepth;

	public float heightTimesDepthRecip;

	public int numBlocks;

	/// <summary>
	/// One byte per cell holding a block type constant; SetupBlockArray sizes it to width * height
	/// * depth, and every index formula in this class assumes that length.
	/// </summary>
	public byte[] blocks;

	/// <summary>
	/// Parallel to blocks, one effect constant per cell.
	/// </summary>
	public byte[] blockEffects;

	/// <summary>
	/// When set, SeparateChunks splits off a chunk that has no attach point even when it is the
	/// only chunk left.
	/// </summary>
	public bool requiresAttachPoint;

	/// <summary>
	/// Each entry lists the base blocks that tie one joint or child transform to this object.
	/// SeparateChunks marks an entry disconnected and severs its ragdoll part once those base
	/// blocks are gone or sit in a loose chunk.
	/// </summary>
	public VoxelObject.ConnectedTransform[] connectedTransforms;

	/// <summary>
	/// Set by every use of the Recreate setter and cleared at the end of Init and InitBlocks;
	/// CheckForDisconnectedChunks sends a plain block sync only while it is true.
	/// </summary>
	private bool blocksChangedSinceInit;

	/// <summary>
	/// Pending-update flag read and cleared by DoLateUpdate; LateUpdateVoxelObjects keeps an object
	/// in its queue only while this is still set after that object's update.
	/// </summary>
	public bool recreate;

	/// <summary>
	/// Set whenever the block set changes and cleared by DoLateUpdate; it gates the
	/// disconnected-chunk check there and the sync in CheckForDisconnectedChunks.
	/// </summary>
	public bool numBlocksChanged;

	/// <summary>
	/// Raised by DoDamageToBlocks on a non-host client; DoLateUpdate then sends the new bitmask to
	/// the host and clears it. The client sync handlers clear it without sending, so state received
	/// from the host is not echoed back.
	/// </summary>
	private bool clientChangedBlocksThisFrame;

	public bool hasDetailTexture;

	/// <summary>
	/// Set by Stick and cleared by UnStick; SetNotKinematic leaves a stuck body kinematic.
	/// </summary>
	public bool stuck;

	/// <summary>
	/// OnEnable sets this only for the BodyBigMan and BodyMuscles structures.
	/// </summary>
	public bool skinIsAlwaysTex;

	public bool hasSeparatedExtraObjects;

	/// <summary>
	/// Init instantiates one object for every entry, in order, into extraObjectInstances, so index
	/// i of both lists refers to the same object; DoSeparateExtraObjects and IgnoreOthersRoutine
	/// rely on that pairing.
	/// </summary>
	public List<Enemy.ExtraObject> extraObjects;

	public List<GameObject> extraObjectInstances;

	public List<GameObject> extraVoxelObjectInstances;

	public Transform[] ignoreColliders;

	/// <summary>
	/// Each flag makes CreateFromMesh swap the U and V parts of that face's stored minimum and
	/// maximum corner UVs.
	/// </summary>
	public bool messWithPosXUV;

	public bool messWithNegXUV;

	public bool messWithPosYUV;

	public bool messWithNegYUV;

	public bool messWithPosZUV;

	public bool messWithNegZUV;

	/// <summary>
	/// OnEnable clears this for copies made from a ragdoll; DisconnectAndAddPhysics kills the enemy
	/// on sever only when it is set.
	/// </summary>
	[NonSerialized]
	public bool originalVoxelObject;

	/// <summary>
	/// Parent transform and local position captured in OnEnable before anything reparents the
	/// object.
	/// </summary>
	[NonSerialized]
	public Vector3 ragdollParentLocalPos;

	[NonSerialized]
	public Transform ragdollParent;

	/// <summary>
	/// Either a mesh owned by this object or the shared one from CommonVoxelTypeMeshes, as recorded
	/// by meshIsCommon and commonVoxelType.
	/// </summary>
	private Mesh voxelMesh;

	private MeshFilter thisMeshFilter;

	private MeshRenderer thisMeshRenderer;

	private Rigidbody thisRigidbody;

	/// <summary>
	/// PrepareVoxelObjectForMesh keeps one of these two colliders and removes the other, depending
	/// on how many blocks are missing.
	/// </summary>
	public MeshCollider thisMeshCollider;

	public BoxCollider thisBoxCollider;

	private Ragdoll ragdoll;

	/// <summary>
	/// Backing field for the lazily fetched tnObject property.
	/// </summary>
	private TNet.TNObject tnObjectValue;

	/// <summary>
	/// Shader property names; InitGlobals turns the two below into the cached IDs that
	/// PrepareVoxelObjectForMesh uses.
	/// </summary>
	private const string _Glossiness = "_Glossiness";

	private const string _SpecColor = "_SpecColor";

	/// <summary>
	/// Characters used in the structure strings; InitBlocks maps S, F, B, P and H to skin, flesh,
	/// bone, brain and hair. The cell for any other character is cleared by some structures and
	/// left as it was by others.
	/// </summary>
	private const char VC_Skin = 'S';

	private const char VC_Flesh = 'F';

	private const char VC_Bone = 'B';

	private const char VC_Brain = 'P';

	private const char VC_Hair = 'H';

	private const char VC_Empty = 'E';

	/// <summary>
	/// The same values appear as literals in the code: 0.01 is the squared corner-match distance in
	/// CreateFromMesh and 0.3 the noise sample step per block in DoExplodeIntoChunks.
	/// </summary>
	private const float Ep = 0.01f;

	private const float VoronoiSize = 0.3f;

	/// <summary>
	/// World position of the base mesh bounds centre; DoExplodeIntoChunks uses it as the explosion
	/// point and for blood effects.
	/// </summary>
	public Vector3 CenterPosition
	{
		get
		{
			return base.transform.TransformPoint(this.centerOffset);
		}
	}

	/// <summary>
	/// Write-only switch that requests a rebuild: it may queue the object, then records the
	/// requested value in recreate and marks the blocks as changed since Init.
	/// </summary>
	public bool Recreate
	{
		set
		{
			// The very first set always queues, even with false, and clears firstRecreate. After
			// that only a true value on an object without bounceBack queues it;
			// RecreateVoxelObject ignores objects that are already queued.
			if (this.firstRecreate || (!this.bounceBack && value))
			{
				VoxelObject.RecreateVoxelObject(this);
				this.firstRecreate = false;
			}
			this.recreate = value;
			// This runs for every set, including the one at the end of Init, which is why Init
			// clears the flag again straight after.
			this.blocksChangedSinceInit = true;
		}
	}

	public Mesh VoxelMesh
	{
		get
		{
			return this.voxelMesh;
		}
		set
		{
			this.voxelMesh = value;
		}
	}

	public Material ObjectMaterial
	{
		get
		{
			return this.thisMeshRenderer.sharedMaterial;
		}
	}

	/// <summary>
	/// Fetched on first access. The platform's equality makes a destroyed component compare equal
	/// to null, so after OnEnable destroys it in single player, later accesses look it up again.
	/// </summary>
	public TNet.TNObject tnObject
	{
		get
		{
			if (this.tnObjectValue == null)
			{
				this.tnObjectValue = base.GetComponent<TNet.TNObject>();
			}
			return this.tnObjectValue;
		}
	}

	/// <summary>
	/// Marks globals ready and caches shader property IDs; OnEnable calls it for the first enabled
	/// instance.
	/// </summary>
	public static void InitGlobals()
	{
		VoxelObject.GlobalsInitialised = true;
		VoxelObject._GlossinessID = Shader.PropertyToID("_Glossiness");
		VoxelObject._SpecColorID = Shader.PropertyToID("_SpecColor");
	}

	/// <summary>
	/// Dead when a body part that was once assigned is now gone, or when the assigned part's enemy
	/// reports isDead; an object that never had a body part is never dead.
	/// </summary>
	public bool IsDead
	{
		get
		{
			return (!this.bodyPart && this.hadBodyPart) || (this.bodyPart && this.bodyPart.enemy && this.bodyPart.enemy.isDead);
		}
	}

	/// <summary>
	/// Normal objects capture their ragdoll parent, drop the network component in single player and
	/// run Init. Objects created while InEnemyCreator is set skip that, because their creator sets
	/// fields and calls Init afterwards.
	/// </summary>
	private void OnEnable()
	{
		if (!VoxelObject.GlobalsInitialised)
		{
			VoxelObject.InitGlobals();
		}
		// SplitChunkIntoNewObject and the extra-object loop in Init set InEnemyCreator around
		// creation, so the new component's OnEnable ends here and Init runs later under the
		// creator's control.
		if (VoxelObject.InEnemyCreator)
		{
			// Copy made from a ragdoll: it is not the original object, is prepared right away
			// without Init, and only caches its components.
			if (VoxelObject.CreatingFromRagdoll)
			{
				this.originalVoxelObject = false;
				// Dropping the mesh reference and the common type makes PrepareVoxelObject create
				// a fresh mesh owned by this object and copy the filter's current mesh into it.
				if (VoxelObject.CopyFromExistingMesh)
				{
					if (this.voxelMesh)
					{
						this.voxelMesh = null;
					}
					this.commonVoxelType = -1;
				}
				this.Recreate = true;
				this.PrepareVoxelObject(0f);
				this.thisMeshFilter = base.GetComponent<MeshFilter>();
				this.thisMeshRenderer = base.GetComponent<MeshRenderer>();
				this.thisBoxCollider = base.GetComponent<BoxCollider>();
				this.thisRigidbody = base.GetComponent<Rigidbody>();
				this.thisMeshCollider = base.GetComponent<MeshCollider>();
			}
			return;
		}
		this.skinIsAlwaysTex = (this.internalStructure == VoxelObject.InternalStructure.BodyBigMan || this.internalStructure == VoxelObject.InternalStructure.BodyMuscles);
		this.ragdollParent = base.transform.parent;
		this.ragdollParentLocalPos = base.transform.localPosition;
		// Objects with bounceBack are queued here directly because the Recreate setter will not
		// queue them again after its first use.
		if (this.bounceBack)
		{
			VoxelObject.VoxelObjectsToRecreate.Add(this);
		}
		if (Application.isPlaying && NetworkManager.IsSinglePlayer && this.tnObject)
		{
			UnityEngine.Object.Destroy(this.tnObject);
		}
		this.Init(true);
	}

	/// <summary>
	/// Sets up components, the grid, the rigidbody, default blocks and extra objects, then requests
	/// a rebuild and runs DoLateUpdate one frame later. The createdRigidbody parameter only decides
	/// whether a Rigidbody is fetched or added.
	/// </summary>
	private void Init(bool createdRigidbody = true)
	{
		// A disabled component, for example one DoLateUpdate turned off after losing all blocks,
		// is left untouched.
		if (!base.enabled)
		{
			return;
		}
		if (!this.hadBodyPart)
		{
			this.hadBodyPart = (this.bodyPart != null);
		}
		DynamicOptimiser.IgnoreFrame = true;
		// Collision-only objects, objects with a body part and free objects each go to their own
		// layer; DoExplodeIntoChunks and DisconnectAndAddPhysics later move pieces to
		// VoxelObjectIgnoreOthersLayer.
		base.gameObject.layer = (this.voxelCollisionOnly ? LayerManager.VoxelOnlyLayer : (this.bodyPart ? LayerManager.VoxelObjectAnimatingLayer : LayerManager.VoxelObjectLayer));
		// Components come first because PrepareVoxelObject reads the MeshFilter that
		// PrepareVoxelObjectForMesh adds when it is missing.
		this.PrepareVoxelObjectForMesh();
		this.PrepareVoxelObject(0f);
		this.ragdoll = ((this.bodyPart && this.bodyPart.enemy) ? this.bodyPart.enemy.GetComponent<Ragdoll>() : null);
		if (createdRigidbody)
		{
			this.thisRigidbody = base.GetComponent<Rigidbody>();
			if (this.thisRigidbody == null)
			{
				this.thisRigidbody = base.gameObject.AddComponent<Rigidbody>();
			}
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			// A locked object keeps its rigidbody fully frozen until AddPhysics clears the
			// constraints.
			if (this.lockToParent)
			{
				this.thisRigidbody.constraints = (RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX);
			}
		}
		if (this.initBlocks)
		{
			this.InitBlocks();
		}
		if (this.extraObjects != null)
		{
			// Set so that each prefab's own VoxelObject.OnEnable returns early; those objects are
			// initialised by hand below once they are parented and posed.
			VoxelObject.InEnemyCreator = true;
			int numExtraObjects = this.extraObjects.Count;
			this.extraObjectInstances = new List<GameObject>(numExtraObjects);
			// Scene-stored network IDs are handed out in creation order, prefab first and then its
			// children; once they run out, NetObjectManager assigns new ones. Objects that already
			// have an ID are skipped and consume none.
			int storedIDIndex = 0;
			int numStoredIDs = 0;
			ChildTNObjects childTNObjects = (this.bodyPart && this.bodyPart.enemy) ? this.bodyPart.enemy.GetComponent<ChildTNObjects>() : null;
			if (childTNObjects)
			{
				numStoredIDs = childTNObjects.sceneStoredAdditionalNetObjectIDs.Length;
			}
			for (int i = 0; i < numExtraObjects; i++)
			{
				ExtraEnemyObject extraEnemyObject = this.extraObjects[i].extraEnemyObject;
				GameObject newExtraObject = UnityEngine.Object.Instantiate<GameObject>(extraEnemyObject.prefab);
				TNet.TNObject extraTNObject = newExtraObject.GetComponent<TNet.TNObject>();
				if (extraTNObject && extraTNObject.uid == 0u)
				{
					if (storedIDIndex < numStoredIDs)
					{
						extraTNObject.uid = childTNObjects.sceneStoredAdditionalNetObjectIDs[storedIDIndex];
						storedIDIndex++;
						extraTNObject.Register();
					}
					else
					{
						NetObjectManager.AddAdditionalNetObject(extraTNObject);
					}
				}
				ChildTNObjects extraChildTNObjects = newExtraObject.GetComponent<ChildTNObjects>();
				if (extraChildTNObjects)
				{
					int numChildTNObjects = extraChildTNObjects.numChildTNObjects;
					for (int j = 0; j < numChildTNObjects; j++)
					{
						TNet.TNObject childTNObject = extraChildTNObjects.childTNObjects[j];
						if (childTNObject != null && childTNObject.uid == 0u)
						{
							if (storedIDIndex < numStoredIDs)
							{
								childTNObject.uid = childTNObjects.sceneStoredAdditionalNetObjectIDs[storedIDIndex];
								storedIDIndex++;
								childTNObject.Register();
							}
							else
							{
								NetObjectManager.AddAdditionalNetObject(childTNObject);
							}
						}
					}
				}
				Transform extraTransform = newExtraObject.transform;
				// Parenting keeps the world pose, and the local pose from the extra object data is
				// applied right after, so the final placement is relative to this object.
				extraTransform.SetParent(base.transform, true);
				extraTransform.localPosition = extraEnemyObject.localPosition;
				extraTransform.localRotation = Quaternion.Euler(extraEnemyObject.localRotation);
				if (extraEnemyObject.isVoxelObject)
				{
					// A voxel extra is tied to this object through its first connection and takes
					// its own base blocks as that connection's base blocks, so losing them severs
					// it. Copying element by element gives the connection its own array.
					VoxelObject voxelObject = newExtraObject.GetComponent<VoxelObject>();
					voxelObject.Init(true);
					voxelObject.connectedTransforms[0].connectedTransform = base.transform;
					voxelObject.connectedTransforms[0].Setup();
					int numBaseBlocks = voxelObject.baseBlocks.Length;
					voxelObject.connectedTransforms[0].baseBlocks = new int[numBaseBlocks];
					for (int k = 0; k < numBaseBlocks; k++)
					{
						voxelObject.connectedTransforms[0].baseBlocks[k] = voxelObject.baseBlocks[k];
					}
					// The extra keeps no rigidbody of its own and only follows this transform.
					UnityEngine.Object.Destroy(voxelObject.thisRigidbody);
					Collider extraCollider = voxelObject.GetComponent<Collider>();
					if (extraCollider)
					{
						extraCollider.enabled = false;
						extraCollider.enabled = true;
					}
					this.extraObjectInstances.Add(newExtraObject);
				}
				else
				{
					// A plain extra stays inert: colliders off unless allowed, rigidbodies
					// kinematic and network rigidbody sync off. DoSeparateExtraObjects undoes this
					// for extras marked removeOnHit.
					if (!extraEnemyObject.allowCollision)
					{
						Collider[] extraColliders = newExtraObject.GetComponentsInChildren<Collider>();
						int numExtraColliders = extraColliders.Length;
						for (int l = 0; l < numExtraColliders; l++)
						{
							extraColliders[l].enabled = false;
						}
					}
					Rigidbody[] extraRigidbodies = newExtraObject.GetComponentsInChildren<Rigidbody>();
					int numExtraRigidbodies = extraRigidbodies.Length;
					for (int m = 0; m < numExtraRigidbodies; m++)
					{
						extraRigidbodies[m].isKinematic = true;
						if (NetworkManager.IsMultiplayer)
						{
							JALVIRIOSyncRigidbody syncRigidbody = extraRigidbodies[m].GetComponent<JALVIRIOSyncRigidbody>();
							if (syncRigidbody)
							{
								syncRigidbody.isActive = false;
							}
						}
					}
					this.extraObjectInstances.Add(newExtraObject);
				}
			}
			VoxelObject.InEnemyCreator = false;
		}
		// Requests the first rebuild; the setter marks the blocks as changed, so the flag is
		// cleared again to treat the state from Init as the baseline.
		this.Recreate = true;
		this.blocksChangedSinceInit = false;
		this.numBlocksChanged = true;
		// DoLateUpdate also runs one frame later, so the mesh is built even when no queue pass
		// handles the object first.
		base.StartCoroutine(this.UpdateNextFrame());
	}

	/// <summary>
	/// Waits one frame, then runs the per-frame update once for this object.
	/// </summary>
	private IEnumerator UpdateNextFrame()
	{
		yield return null;
		this.DoLateUpdate();
		yield break;
	}

	/// <summary>
	/// Fits the grid to the base mesh, fills the derived sizes, allocates block arrays if needed,
	/// then chooses between the shared mesh for commonVoxelType and a mesh of its own.
	/// desiredVoxelSize of zero or less derives blockSize from the mesh depth.
	/// </summary>
	public void PrepareVoxelObject(float desiredVoxelSize)
	{
		this.CreateFromMesh(desiredVoxelSize);
		// With blockSize 0.1, halfBlock is (0.05, 0.05, 0.05) and halfBlockSizeSqr is 0.0075,
		// which WeaponHit adds to the triangle hit threshold.
		this.halfBlock = new Vector3(this.blockSize * 0.5f, this.blockSize * 0.5f, this.blockSize * 0.5f);
		this.halfBlockSizeSqr = this.halfBlock.sqrMagnitude;
		// Arrays are only reallocated when blocks is null or empty, so serialized blocks or blocks
		// set before this call survive.
		this.SetupBlockArray(this.blocks == null || this.blocks.Length == 0);
		// The first object of a common type creates the shared mesh and stores it in the table;
		// later objects of that type pick up the same mesh.
		if (this.commonVoxelType >= 0)
		{
			this.voxelMesh = VoxelObject.CommonVoxelTypeMeshes[this.commonVoxelType];
			if (this.voxelMesh == null)
			{
				this.voxelMesh = new Mesh();
				VoxelObject.CommonVoxelTypeMeshes[this.commonVoxelType] = this.voxelMesh;
				this.meshIsCommon = true;
			}
		}
		else
		{
			this.voxelMesh = new Mesh();
			this.meshIsCommon = false;
		}
		this.thisMeshFilter = base.GetComponent<MeshFilter>();
		// When copying is requested and the filter already shows a mesh, its data goes into
		// voxelMesh, which then replaces it on the filter and collider.
		if (VoxelObject.CopyFromExistingMesh && this.thisMeshFilter.sharedMesh)
		{
			this.thisMeshCollider = base.GetComponent<MeshCollider>();
			this.CopyVoxelMesh(this.thisMeshFilter.sharedMesh, this.voxelMesh);
		}
	}

	/// <summary>
	/// Ensures a MeshFilter, a MeshRenderer and exactly one collider kind, then sets glossiness and
	/// specular colour on the shared material.
	/// </summary>
	public void PrepareVoxelObjectForMesh()
	{
		this.thisMeshFilter = base.GetComponent<MeshFilter>();
		if (!this.thisMeshFilter)
		{
			this.thisMeshFilter = base.gameObject.AddComponent<MeshFilter>();
		}
		this.thisMeshRenderer = base.GetComponent<MeshRenderer>();
		if (!this.thisMeshRenderer)
		{
			this.thisMeshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		// A box collider is used while at most six blocks are missing: with 8000 blocks, 7994
		// active gives a box and 7993 a mesh collider. The counts are read as they stand when this
		// runs.
		bool useBoxCollider = this.numActiveBlocks >= this.numBlocks - 6;
		this.thisBoxCollider = base.GetComponent<BoxCollider>();
		if (!useBoxCollider && this.thisBoxCollider)
		{
			UnityEngine.Object.Destroy(this.thisBoxCollider);
		}
		else if (useBoxCollider && !this.thisBoxCollider)
		{
			this.thisBoxCollider = base.gameObject.AddComponent<BoxCollider>();
		}
		this.thisMeshCollider = base.GetComponent<MeshCollider>();
		if (useBoxCollider && this.thisMeshCollider)
		{
			UnityEngine.Object.Destroy(this.thisMeshCollider);
		}
		else if (!useBoxCollider && !this.thisMeshCollider)
		{
			this.thisMeshCollider = base.gameObject.AddComponent<MeshCollider>();
		}
		// A mesh collider on a non-kinematic rigidbody has to be convex in the physics engine.
		if (!useBoxCollider)
		{
			this.thisMeshCollider.convex = true;
		}
		if (this.useParentsMesh)
		{
			if (this.bodyPart == null)
			{
				this.bodyPart = base.transform.GetComponent<Bodypart>();
			}
			if (this.thisMeshRenderer.sharedMaterial == null)
			{
				Debug.LogError("thisMeshRenderer.sharedMaterial is null " + base.name);
			}
		}
		// These writes go to the shared material, so every renderer using it is affected.
		this.thisMeshRenderer.sharedMaterial.SetFloat(VoxelObject._GlossinessID, 1f);
		this.thisMeshRenderer.sharedMaterial.SetColor(VoxelObject._SpecColorID, Color.white);
	}

	/// <summary>
	/// Only a mesh owned by this object is destroyed; the shared common mesh must outlive any
	/// single user.
	/// </summary>
	private void OnDisable()
	{
		if (this.voxelMesh != null && !this.meshIsCommon && this.commonVoxelType < 0)
		{
			UnityEngine.Object.DestroyImmediate(this.voxelMesh);
		}
	}

	private void OnDestroy()
	{
		if (this.voxelMesh != null && !this.meshIsCommon && this.commonVoxelType < 0)
		{
			UnityEngine.Object.DestroyImmediate(this.voxelMesh);
			this.voxelMesh = null;
		}
	}

	/// <summary>
	/// Adds an object to the rebuild queue at most once; the Contains check is a linear scan of the
	/// list.
	/// </summary>
	public static void RecreateVoxelObject(VoxelObject vo)
	{
		if (VoxelObject.VoxelObjectsToRecreate.Contains(vo))
		{
			return;
		}
		VoxelObject.VoxelObjectsToRecreate.Add(vo);
	}

	/// <summary>
	/// Called once per frame from outside. It runs DoLateUpdate for every object queued at the
	/// start, carries over those whose recreate is still set, and sends a blank packet to the other
	/// peers in multiplayer.
	/// </summary>
	public static void LateUpdateVoxelObjects()
	{
		int numStillQueued = 0;
		int numQueued = VoxelObject.VoxelObjectsToRecreate.Count;
		// The count is fixed before the loop, and the list is cleared afterwards, so anything
		// added to the queue during this pass is dropped along with it.
		for (int i = 0; i < numQueued; i++)
		{
			VoxelObject voxelObject = VoxelObject.VoxelObjectsToRecreate[i];
			if (voxelObject != null)
			{
				voxelObject.DoLateUpdate();
				if (voxelObject.recreate)
				{
					numStillQueued++;
					VoxelObject.VoxelObjectsToRecreateAlt.Add(voxelObject);
				}
			}
		}
		// The list is rebuilt through the reusable Alt list, which avoids allocating a new list
		// every frame.
		VoxelObject.VoxelObjectsToRecreate.Clear();
		for (int j = 0; j < numStillQueued; j++)
		{
			VoxelObject.VoxelObjectsToRecreate.Add(VoxelObject.VoxelObjectsToRecreateAlt[j]);
		}
		VoxelObject.VoxelObjectsToRecreateAlt.Clear();
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others, null);
		}
	}

	/// <summary>
	/// True for anything that has no network object, no body part or enemy, a dead enemy, or a
	/// dynamic network ID; DoLateUpdate lets a non-host peer run the chunk check for such objects.
	/// </summary>
	private bool IsMPSeveredOrDeadElement()
	{
		return this.tnObject == null || this.bodyPart == null || this.bodyPart.enemy == null || this.bodyPart.enemy.isDead || NetObjectManager.IsDynamic(this.tnObject.uid);
	}

	/// <summary>
	/// Does nothing unless a rebuild is pending. An object with no blocks hides its renderer,
	/// colliders and joint bone renderers and disables itself. Otherwise it may split off loose
	/// chunks, rebuilds the mesh and, on a client that caused damage, reports the new block set to
	/// the host.
	/// </summary>
	public void DoLateUpdate()
	{
		if (this.recreate)
		{
			if (this.numActiveBlocks == 0)
			{
				if (this.thisMeshCollider)
				{
					this.thisMeshCollider.enabled = false;
				}
				if (this.thisMeshRenderer)
				{
					this.thisMeshRenderer.enabled = false;
				}
				if (this.thisBoxCollider)
				{
					this.thisBoxCollider.enabled = false;
				}
				// Joint bone renderers of every connection are hidden together with the object.
				int numConnections = this.connectedTransforms.Length;
				for (int i = 0; i < numConnections; i++)
				{
					if (this.connectedTransforms[i].jointBoneRenderer)
					{
						this.connectedTransforms[i].jointBoneRenderer.enabled = false;
					}
				}
				base.enabled = false;
			}
			else
			{
				// The chunk check runs on the single player or host, or on a client for severed or
				// dead elements, and only after the block count changed on a playing object
				// without bounceBack.
				if ((NetworkManager.IsSinglePlayerOrHost || this.IsMPSeveredOrDeadElement()) && this.numBlocksChanged && !this.bounceBack && Application.isPlaying)
				{
					if (NetworkManager.IsSinglePlayerOrHost)
					{
						this.CheckForDisconnectedChunks(false);
					}
					else
					{
						this.CheckForDisconnectedChunks(false);
					}
				}
				this.RunCreateMesh(false);
				// A client reports only its own damage, and only for objects with a fixed network
				// ID that are predefined extras or belong to a living enemy.
				if (this.clientChangedBlocksThisFrame && NetworkManager.IsMultiplayerAndNotHost && this.tnObject && !NetObjectManager.IsDynamic(this.tnObject.uid))
				{
					if (NetObjectManager.IsAdditionalPredefined(this.tnObject.uid) || (this.bodyPart != null && this.bodyPart.enemy && !this.bodyPart.enemy.isDead))
					{
						// The bitmask from GetBlockBitMask is compressed into the shared
						// NetObjectManager buffer, and that buffer is what gets sent.
						if (LZ4.compressBuffer(this.GetBlockBitMask(), ref NetObjectManager.NewBlocksCompressed, 8, true))
						{
							if (this.tnObject)
							{
								NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_HostReceiveVoxelObjectChange, new object[]
								{
									this.tnObject.uid,
									NetObjectManager.NewBlocksCompressed
								});
							}
						}
						else
						{
							Debug.LogError("Failed to compress blocks for HostReceiveVoxelObjectChange");
						}
						this.clientChangedBlocksThisFrame = false;
					}
				}
			}
			// Both flags are cleared even when the object has just disabled itself, so it is not
			// processed again until something sets Recreate.
			this.recreate = false;
			this.numBlocksChanged = false;
		}
	}

	/// <summary>
	/// Applies the host's block set; effects are replaced only when sent. Clearing the client flag
	/// keeps this state from being sent back to the host.
	/// </summary>
	public void ClientSyncBlocks(byte[] newBlocks, byte[] newBlockEffects)
	{
		this.SetBlocksBitmask(newBlocks);
		if (newBlockEffects != null)
		{
			this.SetBlockEffects(newBlockEffects);
		}
		this.clientChangedBlocksThisFrame = false;
	}

	/// <summary>
	/// Applies the host's blocks, installs the host's list of new object IDs, then runs the chunk
	/// check so the pieces split off locally can take those IDs; the new-object list is cleared
	/// before and after.
	/// </summary>
	public void ClientSyncNewChunks(byte[] newBlocks, byte[] newBlockEffects, uint[] newIDs)
	{
		this.SetBlocksBitmask(newBlocks);
		if (newBlockEffects != null)
		{
			this.SetBlockEffects(newBlockEffects);
		}
		NetObjectManager.ClearNewObjects();
		NetObjectManager.SetNewIDs(newIDs);
		this.CheckForDisconnectedChunks(false);
		NetObjectManager.ClearNewObjects();
		this.clientChangedBlocksThisFrame = false;
	}

	/// <summary>
	/// Applies a client's bitmask on the host by removing solid blocks whose bit is clear; it never
	/// adds blocks. Bits are read low bit first, so a mask byte of 5 keeps blocks 0 and 2 of that
	/// group of eight and clears 1 and 3 to 7. Removal goes through SetBlock, so counts and
	/// Recreate are updated.
	/// </summary>
	public void HostReceiveVoxelObjectChange(byte[] newBlocks, byte[] newBlockEffects)
	{
		int numLocalBlocks = this.blocks.Length;
		int numMaskBytes = newBlocks.Length;
		int i = 0;
		for (int j = 0; j < numMaskBytes; j++)
		{
			byte maskByte = newBlocks[j];
			byte bitMask = 1;
			for (int k = 0; k < 8; k++)
			{
				bool blockPresent = (maskByte & bitMask) == bitMask;
				bitMask = (byte)(bitMask << 1);
				if (!blockPresent && this.blocks[i] != 0)
				{
					this.SetBlock(i, 0);
				}
				i++;
				// The mask may be longer than the grid; reading stops at the last block.
				if (i >= numLocalBlocks)
				{
					break;
				}
			}
			if (i >= numLocalBlocks)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Turns the mesh collider off for one fixed step and back on in the next.
	/// </summary>
	private IEnumerator RecalculateCOG()
	{
		yield return new WaitForFixedUpdate();
		this.thisMeshCollider.enabled = false;
		yield return new WaitForFixedUpdate();
		this.thisMeshCollider.enabled = true;
		yield break;
	}

	/// <summary>
	/// Draws each base block as a yellow cube in local space at its block centre.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = Color.cyan;
		Vector3 cubeCenter = default(Vector3);
		Vector3 size = new Vector3(this.blockSize, this.blockSize, this.blockSize);
		Gizmos.color = Color.yellow;
		for (int i = 0; i < this.baseBlocks.Length; i++)
		{
			// Decodes the flat index: with a 20 x 20 x 20 grid (heightTimesDepth 400, depth 20),
			// index 1234 gives x = 3, y = 1, z = 14, since 3 * 400 + 1 * 20 + 14 = 1234.
			int x = (int)(this.baseBlocks[i] / (float)this.heightTimesDepth);
			int y = (int)((this.baseBlocks[i] - x * this.heightTimesDepth) / (float)this.depth);
			int z = this.baseBlocks[i] - x * this.heightTimesDepth - y * this.depth;
			cubeCenter.x = (x + 0.5f) * this.blockSize + this.xOffset;
			cubeCenter.y = (y + 0.5f) * this.blockSize + this.yOffset;
			cubeCenter.z = (z + 0.5f) * this.blockSize + this.zOffset;
			Gizmos.DrawCube(cubeCenter, size);
		}
		Gizmos.color = Color.white;
		Gizmos.matrix = Matrix4x4.identity;
	}

	/// <summary>
	/// Fills blocks with the default layout for internalStructure, counts active blocks and, for
	/// most structures, rebuilds baseBlocks. Structure strings are read one character per cell at
	/// the same flat index, so they must be at least as long as blocks.
	/// </summary>
	public void InitBlocks()
	{
		List<int> newBaseBlocks = new List<int>(8);
		this.numActiveBlocks = 0;
		// Walks indices from last to first, so base blocks collected here are in descending index
		// order.
		for (int i = this.blocks.Length - 1; i >= 0; i--)
		{
			int x = (int)(i / (float)this.heightTimesDepth);
			int y = (int)((i - x * this.heightTimesDepth) / (float)this.depth);
			int z = i - x * this.heightTimesDepth - y * this.depth;
			switch (this.internalStructure)
			{
			// For the head, bone cells on any outer face of the grid become base blocks.
			// Characters not matched here leave the cell as it was.
			case VoxelObject.InternalStructure.Head:
				this.hasDetailTexture = true;
				if (VoxelObject.headStructure[i] == 'S')
				{
					this.blocks[i] = 1;
				}
				else if (VoxelObject.headStructure[i] == 'F')
				{
					this.blocks[i] = 2;
				}
				else if (VoxelObject.headStructure[i] == 'B')
				{
					this.blocks[i] = 3;
					if (x == 0 || x == this.width - 1 || y == 0 || y == this.height - 1 || z == 0 || z == this.depth - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				else if (VoxelObject.headStructure[i] == 'P')
				{
					this.blocks[i] = 4;
				}
				break;
			// The outer x and y shell is skin and everything inside is bone, with bone at either z
			// end as base blocks. With width and height 4, cells with x and y both in 1 to 2 are
			// bone.
			case VoxelObject.InternalStructure.LimbZUp:
				if (x == 0 || x == this.width - 1 || y == 0 || y == this.height - 1)
				{
					this.blocks[i] = 1;
				}
				else
				{
					this.blocks[i] = 3;
					if (z == 0 || z == this.depth - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				break;
			// Same as LimbZUp with y as the long axis.
			case VoxelObject.InternalStructure.LimbYUp:
				if (x == 0 || x == this.width - 1 || z == 0 || z == this.depth - 1)
				{
					this.blocks[i] = 1;
				}
				else
				{
					this.blocks[i] = 3;
					if (y == 0 || y == this.height - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				break;
			case VoxelObject.InternalStructure.Body:
				if (VoxelObject.bodyStructure[i] == 'S')
				{
					this.blocks[i] = 1;
				}
				else if (VoxelObject.bodyStructure[i] == 'F')
				{
					this.blocks[i] = 2;
				}
				else if (VoxelObject.bodyStructure[i] == 'B')
				{
					this.blocks[i] = 3;
					if (x == 0 || x == this.width - 1 || y == 0 || y == this.height - 1 || z == 0 || z == this.depth - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				// Also marks the cells at the far z face, y = 3, on either x edge as base blocks,
				// whatever their type, so a cell can be listed twice when it is also an edge bone.
				if (z == this.depth - 1 && y == 3 && (x == 0 || x == this.width - 1))
				{
					newBaseBlocks.Add(i);
				}
				break;
			case VoxelObject.InternalStructure.BodyBigMan:
				if (VoxelObject.bodyBigManStructure[i] == 'S')
				{
					this.blocks[i] = 1;
				}
				else if (VoxelObject.bodyBigManStructure[i] == 'F')
				{
					this.blocks[i] = 2;
				}
				else if (VoxelObject.bodyBigManStructure[i] == 'B')
				{
					this.blocks[i] = 3;
					if (x == 0 || x == this.width - 1 || y == 0 || y == this.height - 1 || z == 0 || z == this.depth - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				else
				{
					this.blocks[i] = 0;
				}
				if (z == this.depth - 1 && y == 3 && (x == 0 || x == this.width - 1))
				{
					newBaseBlocks.Add(i);
				}
				break;
			case VoxelObject.InternalStructure.BodyMuscles:
				if (VoxelObject.bodyMusclesStructure[i] == 'S')
				{
					this.blocks[i] = 1;
				}
				else if (VoxelObject.bodyMusclesStructure[i] == 'F')
				{
					this.blocks[i] = 2;
				}
				else if (VoxelObject.bodyMusclesStructure[i] == 'B')
				{
					this.blocks[i] = 3;
					if (x == 0 || x == this.width - 1 || y == 0 || y == this.height - 1 || z == 0 || z == this.depth - 1)
					{
						newBaseBlocks.Add(i);
					}
				}
				else
				{
					this.blocks[i] = 0;
				}
				if (z == this.depth - 1 && y == 3 && (x == 0 || x == this.width - 1))
				{
					newBaseBlocks.Add(i);
				}
				break;
			case VoxelObject.InternalStructure.FleshOnly:
				this.blocks[i] = 2;
				break;
			case VoxelObject.InternalStructure.SkinOnly:
				this.blocks[i] = 1;
				break;
			case VoxelObject.InternalStructure.Hips:
				if (VoxelObject.hipsStructure[i] == 'S')
				{
					this.blocks[i] = 1;
				}
				else if (VoxelObject.hipsStructure[i] == 'F')
				{
					this.blocks[i] = 2;
				}
				else if (VoxelObject.hipsStructure[i] == 'B')
				{
					this.blocks[i] = 3;
				}
				break;
			case VoxelObject.InternalStructure.Afro:
				if (VoxelObject.afroStructure[i] == 'H')
				{
					this.blocks[i] = 5;
				}
				else
				{
					this.blocks[i] = 0;
				}
				break;
			case VoxelObject.InternalStructure.BigBeard:
				if (VoxelObject.bigBeardStructure[i] == 'H')
				{
					this.blocks[i] = 5;
				}
				else
				{
					this.blocks[i] = 0;
				}
				break;
			// Every cell gets nonHumanVoxelType, so the whole grid is solid.
			case VoxelObject.InternalStructure.NonHuman:
				this.blocks[i] = this.nonHumanVoxelType;
				break;
			// Every other structure, including LimbZUpCapTop and LimbXUpCapTop, becomes solid
			// skin.
			default:
				this.blocks[i] = 1;
				break;
			}
			if (this.blocks[i] != 0)
			{
				this.numActiveBlocks++;
			}
		}
		// Hips takes four fixed indices as base blocks, added after the scan.
		if (this.internalStructure == VoxelObject.InternalStructure.Hips)
		{
			newBaseBlocks.Add(102);
			newBaseBlocks.Add(18);
			newBaseBlocks.Add(68);
			newBaseBlocks.Add(56);
		}
		else if (this.internalStructure == VoxelObject.InternalStructure.Afro)
		{
			// Afro adds 8 runs of 8 consecutive indices: the first run is 470 to 477, then the
			// index jumps by 8 + 124, so the next run starts at 602.
			int afroBaseBlock = 470;
			for (int j = 0; j < 8; j++)
			{
				for (int k = 0; k < 8; k++)
				{
					newBaseBlocks.Add(afroBaseBlock);
					afroBaseBlock++;
				}
				afroBaseBlock += 124;
			}
		}
		// NonHuman and BigBeard keep whatever baseBlocks they already had.
		if (this.internalStructure != VoxelObject.InternalStructure.NonHuman && this.internalStructure != VoxelObject.InternalStructure.BigBeard)
		{
			this.baseBlocks = newBaseBlocks.ToArray();
		}
		this.blocksChangedSinceInit = false;
	}

	/// <summary>
	/// Pins this part: knocks the enemy down if needed, raises its count of stuck parts and makes
	/// the rigidbody kinematic. It expects a body part with an enemy, and a second call does
	/// nothing.
	/// </summary>
	public void Stick()
	{
		if (this.stuck)
		{
			return;
		}
		if (!this.bodyPart.enemy.IsKnockedDown)
		{
			this.bodyPart.enemy.Knockdown(default(Vector3), default(Vector3), false);
		}
		this.bodyPart.enemy.numStuckBodyparts++;
		this.stuck = true;
		if (this.thisRigidbody)
		{
			this.thisRigidbody.isKinematic = true;
		}
	}

	/// <summary>
	/// Undoes Stick once; the enemy count goes back down and the rigidbody turns dynamic again.
	/// </summary>
	public void UnStick()
	{
		if (!this.stuck)
		{
			return;
		}
		this.bodyPart.enemy.numStuckBodyparts--;
		this.stuck = false;
		if (this.thisRigidbody)
		{
			this.thisRigidbody.isKinematic = false;
		}
	}

	/// <summary>
	/// Hides, without destroying, the renderers of connected transforms and joint bones that are
	/// not voxel objects themselves, and asks any RendererParent to hide its child.
	/// </summary>
	private void DestroyAllAttachedRenderers()
	{
		int numConnections = this.connectedTransforms.Length;
		for (int i = 0; i < numConnections; i++)
		{
			ConnectedTransform connectedTransform = this.connectedTransforms[i];
			if (!connectedTransform.connectedTransformVoxelObject && connectedTransform.connectedTransformRenderer)
			{
				connectedTransform.connectedTransformRenderer.enabled = false;
				if (connectedTransform.connectedTransformRendererRendererParent)
				{
					connectedTransform.connectedTransformRendererRendererParent.HideChild();
				}
			}
			if (!connectedTransform.jointBoneVoxelObject && connectedTransform.jointBoneRenderer)
			{
				connectedTransform.jointBoneRenderer.enabled = false;
			}
		}
	}

	/// <summary>
	/// Reads the base mesh to fit the grid to it: bounds, per-face corner UVs, block size, offsets,
	/// centre and box collider size. It does nothing when useParentsMesh is off, and turns that
	/// flag off when no MeshFilter is found.
	/// </summary>
	public void CreateFromMesh(float desiredVoxelSize)
	{
		if (!this.useParentsMesh)
		{
			return;
		}
		if (!this.baseMesh)
		{
			MeshFilter baseMeshFilter = base.transform.GetComponent<MeshFilter>();
			if (baseMeshFilter)
			{
				this.baseMesh = baseMeshFilter.sharedMesh;
			}
			else
			{
				this.useParentsMesh = false;
			}
		}
		if (!this.baseMesh)
		{
			return;
		}
		Vector3[] vertices = this.baseMesh.vertices;
		Vector3[] normals = this.baseMesh.normals;
		Vector2[] uv = this.baseMesh.uv;
		int numVertices = vertices.Length;
		// Starts at opposite infinities so the first vertex sets both ends on every axis.
		Vector3 boundsMin = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		Vector3 boundsMax = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
		for (int i = 0; i < numVertices; i++)
		{
			Vector3 vertex = vertices[i];
			if (vertex.x <= boundsMin.x)
			{
				boundsMin.x = vertex.x;
			}
			if (vertex.x >= boundsMax.x)
			{
				boundsMax.x = vertex.x;
			}
			if (vertex.y <= boundsMin.y)
			{
				boundsMin.y = vertex.y;
			}
			if (vertex.y >= boundsMax.y)
			{
				boundsMax.y = vertex.y;
			}
			if (vertex.z <= boundsMin.z)
			{
				boundsMin.z = vertex.z;
			}
			if (vertex.z >= boundsMax.z)
			{
				boundsMax.z = vertex.z;
			}
		}
		// Each face needs one corner at its minimum UV and one at its maximum; the corners here
		// pair each face's low and high point on the bounds box.
		Vector3 minCorner = new Vector3(boundsMin.x, boundsMin.y, boundsMin.z);
		Vector3 xNegMaxCorner = new Vector3(boundsMin.x, boundsMax.y, boundsMax.z);
		Vector3 xPosMinCorner = new Vector3(boundsMax.x, boundsMin.y, boundsMin.z);
		Vector3 maxCorner = new Vector3(boundsMax.x, boundsMax.y, boundsMax.z);
		Vector3 yNegMaxCorner = new Vector3(boundsMax.x, boundsMin.y, boundsMax.z);
		Vector3 yPosMinCorner = new Vector3(boundsMin.x, boundsMax.y, boundsMin.z);
		Vector3 zNegMaxCorner = new Vector3(boundsMax.x, boundsMax.y, boundsMin.z);
		Vector3 zPosMinCorner = new Vector3(boundsMin.x, boundsMin.y, boundsMax.z);
		// A vertex matches a corner when it lies within 0.1 units of it (squared distance below
		// 0.01) and its normal points along that face's axis with a component beyond 0.9. The
		// else-if chain gives each vertex to the first face it matches.
		for (int j = 0; j < numVertices; j++)
		{
			Vector3 vertex = vertices[j];
			Vector3 vertexNormal = normals[j].normalized;
			Vector2 vertexUV = uv[j];
			if (Vector3.SqrMagnitude(vertex - minCorner) < 0.01f && vertexNormal.x < -0.9f)
			{
				this.baseMeshUVFaceXNegMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - xNegMaxCorner) < 0.01f && vertexNormal.x < -0.9f)
			{
				this.baseMeshUVFaceXNegMax = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - xPosMinCorner) < 0.01f && vertexNormal.x > 0.9f)
			{
				this.baseMeshUVFaceXPosMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < 0.01f && vertexNormal.x > 0.9f)
			{
				this.baseMeshUVFaceXPosMax = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - minCorner) < 0.01f && vertexNormal.y < -0.9f)
			{
				this.baseMeshUVFaceYNegMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - yNegMaxCorner) < 0.01f && vertexNormal.y < -0.9f)
			{
				this.baseMeshUVFaceYNegMax = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - yPosMinCorner) < 0.01f && vertexNormal.y > 0.9f)
			{
				this.baseMeshUVFaceYPosMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < 0.01f && vertexNormal.y > 0.9f)
			{
				this.baseMeshUVFaceYPosMax = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - minCorner) < 0.01f && vertexNormal.z < -0.9f)
			{
				this.baseMeshUVFaceZNegMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - zNegMaxCorner) < 0.01f && vertexNormal.z < -0.9f)
			{
				this.baseMeshUVFaceZNegMax = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - zPosMinCorner) < 0.01f && vertexNormal.z > 0.9f)
			{
				this.baseMeshUVFaceZPosMin = vertexUV;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < 0.01f && vertexNormal.z > 0.9f)
			{
				this.baseMeshUVFaceZPosMax = vertexUV;
			}
		}
		// Swapping U and V turns the mapping on that face. For PosZ, a min of (0, 0) and a max of
		// (1, 1) become a min of (1, 0) and a max of (0, 1); the other faces pair their corners in
		// a different order.
		if (this.messWithPosZUV)
		{
			float newMinU = this.baseMeshUVFaceZPosMax.y;
			float newMaxU = this.baseMeshUVFaceZPosMin.y;
			float newMinV = this.baseMeshUVFaceZPosMin.x;
			float newMaxV = this.baseMeshUVFaceZPosMax.x;
			this.baseMeshUVFaceZPosMin.x = newMinU;
			this.baseMeshUVFaceZPosMin.y = newMinV;
			this.baseMeshUVFaceZPosMax.x = newMaxU;
			this.baseMeshUVFaceZPosMax.y = newMaxV;
		}
		if (this.messWithNegZUV)
		{
			float newMinU = this.baseMeshUVFaceZNegMin.y;
			float newMaxU = this.baseMeshUVFaceZNegMax.y;
			float newMinV = this.baseMeshUVFaceZNegMax.x;
			float newMaxV = this.baseMeshUVFaceZNegMin.x;
			this.baseMeshUVFaceZNegMin.x = newMinU;
			this.baseMeshUVFaceZNegMin.y = newMinV;
			this.baseMeshUVFaceZNegMax.x = newMaxU;
			this.baseMeshUVFaceZNegMax.y = newMaxV;
		}
		if (this.messWithPosYUV)
		{
			float newMinU = this.baseMeshUVFaceYPosMin.y;
			float newMaxU = this.baseMeshUVFaceYPosMax.y;
			float newMinV = this.baseMeshUVFaceYPosMax.x;
			float newMaxV = this.baseMeshUVFaceYPosMin.x;
			this.baseMeshUVFaceYPosMin.x = newMinU;
			this.baseMeshUVFaceYPosMin.y = newMinV;
			this.baseMeshUVFaceYPosMax.x = newMaxU;
			this.baseMeshUVFaceYPosMax.y = newMaxV;
		}
		if (this.messWithNegYUV)
		{
			float newMinU = this.baseMeshUVFaceYNegMax.y;
			float newMaxU = this.baseMeshUVFaceYNegMin.y;
			float newMinV = this.baseMeshUVFaceYNegMin.x;
			float newMaxV = this.baseMeshUVFaceYNegMax.x;
			this.baseMeshUVFaceYNegMin.x = newMinU;
			this.baseMeshUVFaceYNegMin.y = newMinV;
			this.baseMeshUVFaceYNegMax.x = newMaxU;
			this.baseMeshUVFaceYNegMax.y = newMaxV;
		}
		if (this.messWithPosXUV)
		{
			float newMinU = this.baseMeshUVFaceXPosMax.y;
			float newMaxU = this.baseMeshUVFaceXPosMin.y;
			float newMinV = this.baseMeshUVFaceXPosMin.x;
			float newMaxV = this.baseMeshUVFaceXPosMax.x;
			this.baseMeshUVFaceXPosMin.x = newMinU;
			this.baseMeshUVFaceXPosMin.y = newMinV;
			this.baseMeshUVFaceXPosMax.x = newMaxU;
			this.baseMeshUVFaceXPosMax.y = newMaxV;
		}
		if (this.messWithNegXUV)
		{
			float newMinU = this.baseMeshUVFaceXNegMin.y;
			float newMaxU = this.baseMeshUVFaceXNegMax.y;
			float newMinV = this.baseMeshUVFaceXNegMax.x;
			float newMaxV = this.baseMeshUVFaceXNegMin.x;
			this.baseMeshUVFaceXNegMin.x = newMinU;
			this.baseMeshUVFaceXNegMin.y = newMinV;
			this.baseMeshUVFaceXNegMax.x = newMaxU;
			this.baseMeshUVFaceXNegMax.y = newMaxV;
		}
		// The block edge comes from the mesh depth: a z extent of 2 with depth 20 gives 0.1. A
		// positive desiredVoxelSize leaves blockSize unchanged.
		if (desiredVoxelSize <= 0f)
		{
			this.blockSize = Mathf.Abs(boundsMax.z - boundsMin.z) / this.depth;
		}
		if (!this.onlyUseParentMeshUVs)
		{
			this.xOffset = boundsMin.x;
			this.yOffset = boundsMin.y;
			this.zOffset = boundsMin.z;
			this.centerOffset = Vector3.Lerp(boundsMin, boundsMax, 0.5f);
		}
		// The box collider is fitted to the mesh bounds only when one already exists at this
		// point.
		if (this.thisBoxCollider && !this.onlyUseParentMeshUVs)
		{
			this.thisBoxCollider.center = this.centerOffset;
			this.thisBoxCollider.size = new Vector3(boundsMax.x - boundsMin.x, boundsMax.y - boundsMin.y, boundsMax.z - boundsMin.z);
		}
	}

	/// <summary>
	/// Groups solid blocks into face-connected chunks, counts which chunks hold base blocks, hands
	/// them to SeparateChunks with no explosion force and, on a host, sends the resulting block
	/// set. Single player and clients never sync; noSync is also forced for objects without a
	/// network ID, for dead or missing enemies unless predefined, and for dynamic IDs.
	/// </summary>
	public void CheckForDisconnectedChunks(bool noSync = false)
	{
		if (NetworkManager.IsSinglePlayer || NetworkManager.IsMultiplayerAndNotHost)
		{
			noSync = true;
		}
		else if (NetworkManager.IsMultiplayerAndHost)
		{
			NetObjectManager.ClearNewObjects();
		}
		if (!noSync && (this.tnObject == null || (!NetObjectManager.IsAdditionalPredefined(this.tnObject.uid) && (this.bodyPart == null || this.bodyPart.enemy == null || this.bodyPart.enemy.isDead)) || NetObjectManager.IsDynamic(this.tnObject.uid)))
		{
			noSync = true;
		}
		// One pass in index order: each solid block looks only at its -x, -y and -z neighbours,
		// which are already placed, and joins or merges their groups. In a 1 x 1 x 3 column with
		// the middle removed, cells 0 and 2 end up in two groups.
		int numBlockGroups = 0;
		VoxelObject.blockGroups.Clear();
		int numBaseBlocks = this.baseBlocks.Length;
		int numBaseBlocksFound = 0;
		int numGroupsWithBaseBlocks = 0;
		// Starts empty because there are no groups yet; it is reallocated whenever the group count
		// changes, so its length always equals numBlockGroups.
		bool[] adjacentGroups = new bool[numBlockGroups];
		for (int i = 0; i < this.width; i++)
		{
			// These flags stop index arithmetic from wrapping: at z = 0, blockIndex - 1 would be
			// the last cell of the previous row.
			bool hasXNeighbour = i > 0;
			for (int j = 0; j < this.height; j++)
			{
				bool hasYNeighbour = j > 0;
				for (int k = 0; k < this.depth; k++)
				{
					bool hasZNeighbour = k > 0;
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] != 0)
					{
						for (int l = 0; l < numBlockGroups; l++)
						{
							adjacentGroups[l] = false;
						}
						int xNeighbour = blockIndex - this.heightTimesDepth;
						int yNeighbour = blockIndex - this.depth;
						int zNeighbour = blockIndex - 1;
						int numAdjacentGroups = 0;
						// Each check scans every block of every group, so the cost grows with the
						// number of blocks already grouped.
						for (int m = 0; m < numBlockGroups; m++)
						{
							int[] groupBlocks = VoxelObject.blockGroups[m].blocks;
							int numGroupBlocks = VoxelObject.blockGroups[m].numBlocks;
							for (int n = 0; n < numGroupBlocks; n++)
							{
								int groupBlock = groupBlocks[n];
								if ((hasXNeighbour && groupBlock == xNeighbour) || (hasYNeighbour && groupBlock == yNeighbour) || (hasZNeighbour && groupBlock == zNeighbour))
								{
									adjacentGroups[m] = true;
									numAdjacentGroups++;
									break;
								}
							}
						}
						int targetGroupIndex = -1;
						int numGroupsBefore = numBlockGroups;
						int liveGroupIndex = 0;
						if (numAdjacentGroups > 0)
						{
							// oldGroupIndex walks the flags as they were before any merge, while liveGroupIndex
							// tracks the live position in the shrinking list. After a RemoveAt,
							// liveGroupIndex is stepped back so the two stay aligned. Merged-away chunks go
							// back to the pool.
							for (int oldGroupIndex = 0; oldGroupIndex < numGroupsBefore; oldGroupIndex++)
							{
								if (adjacentGroups[oldGroupIndex])
								{
									if (targetGroupIndex < 0)
									{
										targetGroupIndex = liveGroupIndex;
									}
									else
									{
										VoxelObject.BlockChunk targetChunk = VoxelObject.blockGroups[targetGroupIndex];
										VoxelObject.BlockChunk mergedChunk = VoxelObject.blockGroups[liveGroupIndex];
										targetChunk.BlocksAddRange(mergedChunk.blocks, mergedChunk.numBlocks);
										targetChunk.baseBlocks.AddRange(mergedChunk.baseBlocks);
										VoxelObject.BlockGroupsCache.Enqueue(VoxelObject.blockGroups[liveGroupIndex]);
										VoxelObject.blockGroups.RemoveAt(liveGroupIndex);
										numBlockGroups--;
										liveGroupIndex--;
									}
								}
								liveGroupIndex++;
							}
						}
						// No neighbour group found: start a new one, taking a chunk from the pool
						// when available.
						if (targetGroupIndex < 0)
						{
							targetGroupIndex = numBlockGroups;
							VoxelObject.BlockChunk newChunk = null;
							if (VoxelObject.BlockGroupsCache.Count == 0)
							{
								newChunk = new VoxelObject.BlockChunk();
							}
							else
							{
								newChunk = VoxelObject.BlockGroupsCache.Dequeue();
							}
							newChunk.Init();
							VoxelObject.blockGroups.Add(newChunk);
							numBlockGroups++;
						}
						if (numGroupsBefore != numBlockGroups)
						{
							adjacentGroups = new bool[numBlockGroups];
						}
						VoxelObject.BlockChunk ownerChunk = VoxelObject.blockGroups[targetGroupIndex];
						ownerChunk.BlocksAdd(blockIndex);
						// A block that is listed in baseBlocks is recorded in its group; the group
						// counter rises when a group gets its first base block.
						for (int baseIndex = 0; baseIndex < numBaseBlocks; baseIndex++)
						{
							if (this.baseBlocks[baseIndex] == blockIndex)
							{
								if (ownerChunk.baseBlocks.Count == 0)
								{
									numGroupsWithBaseBlocks++;
								}
								numBaseBlocksFound++;
								ownerChunk.baseBlocks.Add(blockIndex);
								break;
							}
						}
					}
				}
			}
		}
		// Zero force means pieces split off here just drop when they get physics.
		VoxelObject.ExplosionForceMin = 0f;
		VoxelObject.ExplosionForceMax = 0f;
		this.SeparateChunks(numBlockGroups, numBaseBlocksFound, numGroupsWithBaseBlocks, 0f);
		// If NetObjectManager recorded new objects during the split, their IDs are sent with the
		// block bitmask; otherwise a plain block sync goes out only after real changes since Init.
		if (!noSync)
		{
			if (NetObjectManager.NumNewObjects > 0)
			{
				if (LZ4.compressBuffer(this.GetBlockBitMask(), ref NetObjectManager.NewBlocksCompressed, 8, true))
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_VoxelObjectSyncNewChunks, new object[]
					{
						this.tnObject.uid,
						NetObjectManager.NewBlocksCompressed,
						NetObjectManager.GetNewObjectIDs()
					});
					return;
				}
				Debug.LogError("Failed to compress blocks for VoxelObjectSyncNewChunks");
				return;
			}
			else if (this.numBlocksChanged && this.blocksChangedSinceInit)
			{
				if (LZ4.compressBuffer(this.GetBlockBitMask(), ref NetObjectManager.NewBlocksCompressed, 8, true))
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_VoxelObjectSync, new object[]
					{
						this.tnObject.uid,
						NetObjectManager.NewBlocksCompressed
					});
					return;
				}
				Debug.LogError("Failed to compress blocks for VoxelObjectSync");
			}
		}
	}

	/// <summary>
	/// Packs one bit per block, low bit first, set when the block is not empty. Blocks
	/// [1,0,3,0,0,0,0,2] give bits 0, 2 and 7, so the byte is 1 + 4 + 128 = 133.
	/// </summary>
	public byte[] GetBlockBitMask()
	{
		// Rounds up: 8003 blocks need 1001 bytes.
		int numMaskBytes = Mathf.CeilToInt(this.blocks.Length / 8f);
		byte[] bitmask = new byte[numMaskBytes];
		int firstBlock = 0;
		for (int i = 0; i < numMaskBytes; i++)
		{
			// Only the last byte checks bounds, because only it can run past the end of blocks.
			if (i == numMaskBytes - 1)
			{
				if (this.blocks.Length > firstBlock && this.blocks[firstBlock] != 0)
				{
					bitmask[i] |= 1;
				}
				if (this.blocks.Length > firstBlock + 1 && this.blocks[firstBlock + 1] != 0)
				{
					bitmask[i] |= 2;
				}
				if (this.blocks.Length > firstBlock + 2 && this.blocks[firstBlock + 2] != 0)
				{
					bitmask[i] |= 4;
				}
				if (this.blocks.Length > firstBlock + 3 && this.blocks[firstBlock + 3] != 0)
				{
					bitmask[i] |= 8;
				}
				if (this.blocks.Length > firstBlock + 4 && this.blocks[firstBlock + 4] != 0)
				{
					bitmask[i] |= 16;
				}
				if (this.blocks.Length > firstBlock + 5 && this.blocks[firstBlock + 5] != 0)
				{
					bitmask[i] |= 32;
				}
				if (this.blocks.Length > firstBlock + 6 && this.blocks[firstBlock + 6] != 0)
				{
					bitmask[i] |= 64;
				}
				if (this.blocks.Length > firstBlock + 7 && this.blocks[firstBlock + 7] != 0)
				{
					bitmask[i] |= 128;
				}
			}
			else
			{
				if (this.blocks[firstBlock] != 0)
				{
					bitmask[i] |= 1;
				}
				if (this.blocks[firstBlock + 1] != 0)
				{
					bitmask[i] |= 2;
				}
				if (this.blocks[firstBlock + 2] != 0)
				{
					bitmask[i] |= 4;
				}
				if (this.blocks[firstBlock + 3] != 0)
				{
					bitmask[i] |= 8;
				}
				if (this.blocks[firstBlock + 4] != 0)
				{
					bitmask[i] |= 16;
				}
				if (this.blocks[firstBlock + 5] != 0)
				{
					bitmask[i] |= 32;
				}
				if (this.blocks[firstBlock + 6] != 0)
				{
					bitmask[i] |= 64;
				}
				if (this.blocks[firstBlock + 7] != 0)
				{
					bitmask[i] |= 128;
				}
			}
			firstBlock += 8;
		}
		return bitmask;
	}

	/// <summary>
	/// Sends the explosion to the other peers when a network object exists, then runs it locally
	/// with the same arguments.
	/// </summary>
	public void ExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
	{
		if (this.tnObject)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_ExplodeVoxelObject, new object[]
			{
				forceMin,
				forceMax,
				explosionCenter,
				keepSkeleton,
				keepBrain,
				sizeModifier,
				keepAmount
			});
		}
		this.DoExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
	}

	/// <summary>
	/// Breaks the whole object into pieces along cells of a 3D noise field, applies blood effects,
	/// separates the pieces with the given force range, re-checks what remains, then unparents the
	/// object and moves it to the ignore-others layer. Objects with bounceBack or no blocks are
	/// left alone.
	/// </summary>
	[global::TNet.RFC(88)]
	public void DoExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
	{
		if (this.bounceBack || this.numActiveBlocks <= 0)
		{
			return;
		}
		int numBlockGroups = 0;
		VoxelObject.blockGroups.Clear();
		int numBaseBlocks = (this.baseBlocks != null) ? this.baseBlocks.Length : 0;
		int numBaseBlocksFound = 0;
		int numGroupsWithBaseBlocks = 0;
		VoxelObject.voronoiGroups.Clear();
		// Samples are taken this far apart per block: with sizeModifier 1 it is 0.3, so 20 blocks
		// span 6 units; with 2 they span 12.
		float sampleStep = sizeModifier * 0.3f;
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] != 0)
					{
						Vector3 objectPosition = base.transform.position;
						double cellValue;
						// Kept bone or brain blocks all get the key 2.0, so they land in one chunk
						// together.
						if ((keepSkeleton && this.blocks[blockIndex] == 3) || (keepBrain && this.blocks[blockIndex] == 4))
						{
							cellValue = 2.0;
						}
						else
						{
							cellValue = VoxelObject.voronoi.GetValue((double)(objectPosition.x + i * sampleStep), (double)(objectPosition.y + j * sampleStep), (double)(objectPosition.z + k * sampleStep));
						}
						int groupIndex;
						VoxelObject.BlockChunk blockChunk;
						// Chunks are keyed by the exact value returned, so blocks whose samples
						// give the same value share a chunk.
						if (!VoxelObject.voronoiGroups.TryGetValue(cellValue, out groupIndex))
						{
							groupIndex = numBlockGroups;
							VoxelObject.voronoiGroups[cellValue] = groupIndex;
							if (VoxelObject.BlockGroupsCache.Count == 0)
							{
								blockChunk = new VoxelObject.BlockChunk();
							}
							else
							{
								blockChunk = VoxelObject.BlockGroupsCache.Dequeue();
							}
							blockChunk.Init();
							VoxelObject.blockGroups.Add(blockChunk);
							numBlockGroups++;
						}
						else
						{
							blockChunk = VoxelObject.blockGroups[groupIndex];
						}
						blockChunk.BlocksAdd(blockIndex);
						for (int l = 0; l < numBaseBlocks; l++)
						{
							if (this.baseBlocks[l] == blockIndex)
							{
								if (blockChunk.baseBlocks.Count == 0)
								{
									numGroupsWithBaseBlocks++;
								}
								numBaseBlocksFound++;
								blockChunk.baseBlocks.Add(blockIndex);
								break;
							}
						}
					}
				}
			}
		}
		VoxelObject.ExplosionForceMin = forceMin;
		VoxelObject.ExplosionForceMax = forceMax;
		// An all-zero centre means none was given, and the object's own centre is used.
		if (explosionCenter.x == 0f && explosionCenter.y == 0f && explosionCenter.z == 0f)
		{
			VoxelObject.ExplosionPosition = this.CenterPosition;
		}
		else
		{
			VoxelObject.ExplosionPosition = explosionCenter;
		}
		VoxelObject.ChunksHaveGetNoParent = true;
		if (this.bodyPart)
		{
			// When the player is raging or the BoomHands modifier is on, a directional blood burst
			// pointing away from the explosion centre is added to the normal one.
			if (EntityManager.MainPlayer && (EntityManager.MainPlayer.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands, false)))
			{
				EntityManager.BloodExplosionEffectDirectional(this.CenterPosition, (this.CenterPosition - explosionCenter).normalized, this.bodyPart.isHead, EntityManager.BloodType.Normal);
				EntityManager.BloodExplosionEffect(this.CenterPosition, this.bodyPart.isHead, EntityManager.BloodType.Normal);
			}
			else
			{
				EntityManager.BloodExplosionEffect(this.CenterPosition, this.bodyPart.isHead, EntityManager.BloodType.Normal);
			}
		}
		this.SeparateChunks(numBlockGroups, numBaseBlocksFound, numGroupsWithBaseBlocks, keepAmount);
		// What stays behind is re-grouped without network sync.
		this.CheckForDisconnectedChunks(true);
		base.transform.parent = null;
		VoxelObject.ChunksHaveGetNoParent = false;
		VoxelObject.ExplosionForceMin = 0f;
		VoxelObject.ExplosionForceMax = 0f;
		base.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
	}

	/// <summary>
	/// Decides what happens to each chunk after grouping. Chunks that hold no connection become new
	/// objects, chunks without an attach point are split off and take their connections with them,
	/// and connections no chunk holds any more are severed. A positive keepChance leaves chunks
	/// holding base blocks, and the connections, untouched.
	/// </summary>
	private void SeparateChunks(int numBlockGroups, int numBaseBlocksFound, int numGroupsWithBaseBlocks, float keepChance = 0f)
	{
		int numConnections = (this.connectedTransforms != null) ? this.connectedTransforms.Length : 0;
		// Head and body layouts with base blocks found in more than one group first merge every
		// group that shares base blocks with the same connection, so one connection never holds
		// two chunks.
		if (numBaseBlocksFound > 1 && numGroupsWithBaseBlocks > 1 && (this.internalStructure == VoxelObject.InternalStructure.Head || this.internalStructure == VoxelObject.InternalStructure.Body || this.internalStructure == VoxelObject.InternalStructure.BodyBigMan || this.internalStructure == VoxelObject.InternalStructure.BodyMuscles))
		{
			for (int i = 0; i < numConnections; i++)
			{
				ConnectedTransform connectedTransform = this.connectedTransforms[i];
				if (!connectedTransform.disconnected)
				{
					int targetGroupIndex = -1;
					int numConnectionBaseBlocks = connectedTransform.baseBlocks.Length;
					for (int j = 0; j < numConnectionBaseBlocks; j++)
					{
						int baseBlock = connectedTransform.baseBlocks[j];
						for (int k = 0; k < numBlockGroups; k++)
						{
							VoxelObject.BlockChunk chunk = VoxelObject.blockGroups[k];
							if (!chunk.deleteMe)
							{
								int numChunkBaseBlocks = chunk.baseBlocks.Count;
								for (int l = 0; l < numChunkBaseBlocks; l++)
								{
									if (baseBlock == chunk.baseBlocks[l])
									{
										int holdingGroupIndex = k;
										VoxelObject.BlockChunk holdingChunk = VoxelObject.blockGroups[holdingGroupIndex];
										// A later group holding the same connection's base blocks
										// is merged into the first one and marked for removal; the
										// connection is recorded only on the group it first
										// reached.
										if (targetGroupIndex >= 0 && targetGroupIndex != k)
										{
											VoxelObject.BlockChunk targetChunk = VoxelObject.blockGroups[targetGroupIndex];
											targetChunk.BlocksAddRange(holdingChunk.blocks, holdingChunk.numBlocks);
											targetChunk.baseBlocks.AddRange(holdingChunk.baseBlocks);
											holdingChunk.deleteMe = true;
											holdingGroupIndex = targetGroupIndex;
											holdingChunk = VoxelObject.blockGroups[holdingGroupIndex];
										}
										else
										{
											targetGroupIndex = holdingGroupIndex;
											if (holdingChunk.connections.IndexOf(i) < 0)
											{
												holdingChunk.connections.Add(i);
											}
										}
										holdingChunk.hasAttachPoint = (holdingChunk.hasAttachPoint || connectedTransform.isAttachPoint);
										break;
									}
								}
							}
						}
					}
				}
			}
			// Marked groups go back to the pool; m steps back because RemoveAt shifts the next
			// group into the same slot.
			for (int m = 0; m < numBlockGroups; m++)
			{
				if (VoxelObject.blockGroups[m].deleteMe)
				{
					VoxelObject.BlockGroupsCache.Enqueue(VoxelObject.blockGroups[m]);
					VoxelObject.blockGroups.RemoveAt(m);
					numBlockGroups--;
					m--;
				}
			}
		}
		else
		{
			// Other layouts only record which connections each chunk holds.
			for (int n = 0; n < numConnections; n++)
			{
				ConnectedTransform connectedTransform = this.connectedTransforms[n];
				if (!connectedTransform.disconnected)
				{
					int numConnectionBaseBlocks = connectedTransform.baseBlocks.Length;
					for (int baseIndex = 0; baseIndex < numConnectionBaseBlocks; baseIndex++)
					{
						int baseBlock = connectedTransform.baseBlocks[baseIndex];
						for (int groupIndex = 0; groupIndex < numBlockGroups; groupIndex++)
						{
							VoxelObject.BlockChunk chunk = VoxelObject.blockGroups[groupIndex];
							int numChunkBaseBlocks = chunk.baseBlocks.Count;
							for (int chunkBaseIndex = 0; chunkBaseIndex < numChunkBaseBlocks; chunkBaseIndex++)
							{
								if (baseBlock == chunk.baseBlocks[chunkBaseIndex])
								{
									int holdingGroupIndex = groupIndex;
									VoxelObject.BlockChunk holdingChunk = VoxelObject.blockGroups[holdingGroupIndex];
									if (holdingChunk.connections.IndexOf(n) < 0)
									{
										holdingChunk.connections.Add(n);
									}
									holdingChunk.hasAttachPoint = (holdingChunk.hasAttachPoint || connectedTransform.isAttachPoint);
									break;
								}
							}
						}
					}
				}
			}
		}
		// Collects every connection held by a chunk still attached; the loop after this one severs
		// the rest.
		bool[] heldConnections = new bool[numConnections];
		for (int groupIndex = 0; groupIndex < numBlockGroups; groupIndex++)
		{
			VoxelObject.BlockChunk chunk = VoxelObject.blockGroups[groupIndex];
			if (keepChance <= 0f || chunk.baseBlocks.Count <= 0)
			{
				int numChunkConnections = chunk.connections.Count;
				for (int chunkConnectionIndex = 0; chunkConnectionIndex < numChunkConnections; chunkConnectionIndex++)
				{
					heldConnections[chunk.connections[chunkConnectionIndex]] = true;
				}
				// The only chunk, holding no connection, on an object that has connections: the
				// whole part is severed, moved into a new object and this object destroyed.
				if (numChunkConnections == 0 && numBlockGroups == 1 && numConnections > 0)
				{
					if (this.bodyPart.dieOnSever && this.bodyPart.enemy)
					{
						this.bodyPart.enemy.Kill(this.bodyPart.enemy.RecentlyDamagedByPlayer());
					}
					this.bodyPart.Severing();
					this.SplitChunkIntoNewObject(chunk.blocks, chunk.numBlocks, null, false);
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else if (numChunkConnections == 0 && numBlockGroups > 1)
				{
					// A chunk holding no connection while other chunks exist becomes its own
					// object, and its blocks are cleared here.
					this.SplitChunkIntoNewObject(chunk.blocks, chunk.numBlocks, null, false);
					int numChunkBlocks = chunk.numBlocks;
					for (int chunkBlockIndex = 0; chunkBlockIndex < numChunkBlocks; chunkBlockIndex++)
					{
						this.SetBlock(chunk.blocks[chunkBlockIndex], 0);
					}
				}
				else if (this.requiresAttachPoint || numBlockGroups > 1)
				{
					// A chunk without an attach point is split off carrying the connection array,
					// and each connection it held is severed with its joint re-pointed to the new
					// chunk's rigidbody.
					if (!chunk.hasAttachPoint)
					{
						Transform newChunkTransform = this.SplitChunkIntoNewObject(chunk.blocks, chunk.numBlocks, null, true);
						for (int chunkConnectionIndex = 0; chunkConnectionIndex < numChunkConnections; chunkConnectionIndex++)
						{
							ConnectedTransform connectedTransform = this.connectedTransforms[chunk.connections[chunkConnectionIndex]];
							if (!connectedTransform.disconnected)
							{
								Rigidbody severedBody = this.Sever(connectedTransform);
								if (severedBody)
								{
									Joint severedJoint = severedBody.GetComponent<Joint>();
									if (severedJoint)
									{
										severedJoint.connectedBody = newChunkTransform.GetComponent<Rigidbody>();
									}
								}
								if (this.bodyPart.dieOnSever && this.bodyPart.enemy)
								{
									this.bodyPart.enemy.Kill(this.bodyPart.enemy.RecentlyDamagedByPlayer());
								}
								// ConnectedTransform is a struct, so the local copy and the array
								// element are both written; only the array element persists.
								connectedTransform.disconnected = true;
								this.connectedTransforms[chunk.connections[chunkConnectionIndex]].disconnected = true;
								if (connectedTransform.jointBone)
								{
									connectedTransform.jointBone.GetComponent<MeshRenderer>().enabled = false;
								}
							}
						}
						int numChunkBlocks = chunk.numBlocks;
						for (int chunkBlockIndex = 0; chunkBlockIndex < numChunkBlocks; chunkBlockIndex++)
						{
							this.SetBlock(chunk.blocks[chunkBlockIndex], 0);
						}
					}
				}
				// Each processed chunk goes back to the pool.
				VoxelObject.BlockGroupsCache.Enqueue(VoxelObject.blockGroups[groupIndex]);
			}
		}
		for (int connectionIndex = 0; connectionIndex < numConnections; connectionIndex++)
		{
			ConnectedTransform connectedTransform = this.connectedTransforms[connectionIndex];
			// Connections that no processed chunk holds, and that are not already disconnected,
			// are cut; only non-attach-point ones also sever their ragdoll part, lose their joint
			// and notify its body part.
			if (!connectedTransform.disconnected && !heldConnections[connectionIndex] && keepChance <= 0f)
			{
				connectedTransform.disconnected = true;
				this.connectedTransforms[connectionIndex].disconnected = true;
				if (connectedTransform.jointBone)
				{
					connectedTransform.jointBone.GetComponent<MeshRenderer>().enabled = false;
				}
				if (!connectedTransform.isAttachPoint)
				{
					Rigidbody severedBody = this.Sever(connectedTransform);
					if (severedBody)
					{
						if (severedBody.GetComponent<Joint>())
						{
							UnityEngine.Object.Destroy(severedBody.GetComponent<Joint>());
						}
						Bodypart severedBodyPart = severedBody.GetComponent<Bodypart>();
						if (severedBodyPart)
						{
							if (severedBodyPart.dieOnSever && severedBodyPart.enemy)
							{
								severedBodyPart.enemy.Kill(severedBodyPart.enemy.RecentlyDamagedByPlayer());
							}
							severedBodyPart.Severing();
						}
					}
				}
			}
		}
		// Losing every block queues a rebuild, and DoLateUpdate then hides and disables the
		// object.
		if (base.enabled && this.numActiveBlocks == 0)
		{
			this.Recreate = true;
		}
	}

	/// <summary>
	/// Cuts the ragdoll at the connected transform and returns what SeverRagdollFromPoint gives
	/// back, or null without a ragdoll or transform. The struct arrives by value, so setting
	/// disconnected here stays local and callers set the array entry themselves.
	/// </summary>
	private Rigidbody Sever(ConnectedTransform connectedTransform)
	{
		Rigidbody result = null;
		if (this.ragdoll && connectedTransform.connectedTransform)
		{
			if (this.ignoreColliders != null)
			{
				Collider connectedCollider = connectedTransform.connectedTransform.GetComponent<Collider>();
				int numIgnoreColliders = this.ignoreColliders.Length;
				for (int i = 0; i < numIgnoreColliders; i++)
				{
					if (this.ignoreColliders[i] == connectedCollider)
					{
						this.ignoreColliders[i] = null;
						break;
					}
				}
			}
			// A weapon anywhere under the severed transform is dropped by the enemy first.
			if (connectedTransform.connectedTransform.GetComponentInChildren<Weapon>())
			{
				this.bodyPart.enemy.DropWeapon();
			}
			// The world pose is captured before the sever call and written back afterwards, so the
			// severed piece stays where it was.
			Vector3 position = connectedTransform.connectedTransform.position;
			Quaternion rotation = connectedTransform.connectedTransform.rotation;
			result = this.ragdoll.SeverRagdollFromPoint(connectedTransform.connectedTransform, false);
			connectedTransform.disconnected = true;
			if (connectedTransform.jointBone)
			{
				connectedTransform.jointBone.GetComponent<MeshRenderer>().enabled = false;
			}
			connectedTransform.connectedTransform.position = position;
			connectedTransform.connectedTransform.rotation = rotation;
		}
		return result;
	}

	/// <summary>
	/// Scales block indices by the block edge and maps them to world space, giving the block's
	/// minimum corner without the x, y and z offsets.
	/// </summary>
	public Vector3 BlockToWorldPosition(int x, int y, int z)
	{
		return base.transform.TransformPoint(x * this.blockSize, y * this.blockSize, z * this.blockSize);
	}

	/// <summary>
	/// Writes one cell and requests a rebuild, keeping numActiveBlocks in step on empty to solid
	/// changes.
	/// </summary>
	public void SetBlock(int x, int y, int z, byte blockType)
	{
		// With bounceBack, a removal is ignored once enough blocks are missing: with 8000 blocks,
		// a maximum of 10 and 7990 active, the 10 missing blocks already reach the limit.
		if (blockType == 0 && this.bounceBack && this.bounceBackMaxMissingBlocksAtOnce <= this.numBlocks - this.numActiveBlocks)
		{
			return;
		}
		int blockIndex = x * this.heightTimesDepth + y * this.depth + z;
		if (blockType == 0 && this.blocks[blockIndex] != 0)
		{
			this.numActiveBlocks--;
		}
		else if (blockType != 0 && this.blocks[blockIndex] == 0)
		{
			this.numActiveBlocks++;
		}
		this.blocks[blockIndex] = blockType;
		this.Recreate = true;
		this.numBlocksChanged = true;
	}

	/// <summary>
	/// Same as the coordinate overload, for a flat index.
	/// </summary>
	public void SetBlock(int index, byte blockType)
	{
		if (blockType == 0 && this.bounceBack && this.bounceBackMaxMissingBlocksAtOnce <= this.numBlocks - this.numActiveBlocks)
		{
			return;
		}
		if (blockType == 0 && this.blocks[index] != 0)
		{
			this.numActiveBlocks--;
		}
		else if (blockType != 0 && this.blocks[index] == 0)
		{
			this.numActiveBlocks++;
		}
		this.blocks[index] = blockType;
		this.Recreate = true;
		this.numBlocksChanged = true;
	}

	/// <summary>
	/// Takes the given array as the block array itself, not a copy, and recounts it. An object
	/// without connections and with two or fewer blocks destroys itself and returns false.
	/// </summary>
	public bool SetBlocks(byte[] blocks)
	{
		this.blocks = blocks;
		this.numActiveBlocks = 0;
		int blocksLength = this.blocks.Length;
		for (int i = 0; i < blocksLength; i++)
		{
			if (this.blocks[i] != 0)
			{
				this.numActiveBlocks++;
			}
		}
		if ((this.connectedTransforms == null || this.connectedTransforms.Length == 0) && this.numActiveBlocks <= 2)
		{
			base.transform.parent = null;
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		this.Recreate = true;
		this.numBlocksChanged = true;
		return true;
	}

	/// <summary>
	/// Applies a bitmask from GetBlockBitMask by clearing cells whose bit is clear; set bits keep
	/// the local type. Writes go straight to the array, so the bounceBack limit does not apply, and
	/// the count is rebuilt afterwards.
	/// </summary>
	public bool SetBlocksBitmask(byte[] blocksBitmask)
	{
		int blocksLength = this.blocks.Length;
		int maskLength = blocksBitmask.Length;
		int blockIndex = 0;
		for (int i = 0; i < maskLength; i++)
		{
			byte maskByte = blocksBitmask[i];
			byte bit = 1;
			for (int j = 0; j < 8; j++)
			{
				bool bitSet = (maskByte & bit) == bit;
				bit = (byte)(bit << 1);
				if (!bitSet)
				{
					this.blocks[blockIndex] = 0;
				}
				blockIndex++;
				if (blockIndex >= blocksLength)
				{
					break;
				}
			}
			if (blockIndex >= blocksLength)
			{
				break;
			}
		}
		this.numActiveBlocks = 0;
		for (int k = 0; k < blocksLength; k++)
		{
			if (this.blocks[k] != 0)
			{
				this.numActiveBlocks++;
			}
		}
		// Same tiny-object rule as SetBlocks: without connections, two or fewer blocks destroy the
		// object.
		if ((this.connectedTransforms == null || this.connectedTransforms.Length == 0) && this.numActiveBlocks <= 2)
		{
			base.transform.parent = null;
			UnityEngine.Object.Destroy(base.gameObject);
			return false;
		}
		this.Recreate = true;
		this.numBlocksChanged = true;
		return true;
	}

	/// <summary>
	/// Writes one effect and requests a rebuild; effectsApplied then keeps this object off the
	/// shared mesh. Ignored with bounceBack.
	/// </summary>
	public void SetBlockEffect(int index, byte blockEffect)
	{
		if (this.bounceBack)
		{
			return;
		}
		this.blockEffects[index] = blockEffect;
		this.effectsApplied = true;
		this.Recreate = true;
	}

	/// <summary>
	/// Takes the given array as the effect array itself; ignored with bounceBack.
	/// </summary>
	public void SetBlockEffects(byte[] blockEffects)
	{
		if (this.bounceBack)
		{
			return;
		}
		this.blockEffects = blockEffects;
		this.effectsApplied = true;
		this.Recreate = true;
	}

	/// <summary>
	/// Derives sizes from width, height, depth and blockSize: a 20 x 20 x 20 grid of 0.1 blocks
	/// gives heightTimesDepth 400, numBlocks 8000 and lengths of 2. Effects are allocated when
	/// missing even if blocks are kept.
	/// </summary>
	public void SetupBlockArray(bool recreateBlocksArray)
	{
		this.heightTimesDepth = this.depth * this.height;
		this.heightTimesDepthRecip = 1f / this.heightTimesDepth;
		this.depthRecip = 1f / this.depth;
		this.numBlocks = this.width * this.heightTimesDepth;
		this.xLength = this.width * this.blockSize;
		this.yLength = this.height * this.blockSize;
		this.zLength = this.depth * this.blockSize;
		this.uvModX = 1f / this.width;
		this.uvModY = 1f / this.height;
		this.uvModZ = 1f / this.depth;
		if (recreateBlocksArray)
		{
			int blockCount = this.width * this.heightTimesDepth;
			this.blocks = new byte[blockCount];
			this.blockEffects = new byte[blockCount];
			return;
		}
		if (this.blockEffects == null || this.blockEffects.Length == 0)
		{
			int blockCount = this.width * this.heightTimesDepth;
			this.blockEffects = new byte[blockCount];
		}
	}

	/// <summary>
	/// Fills the six neighbour types in the order +x, -x, +y, -y, +z, -z; neighbours outside the
	/// grid count as empty, so edge blocks always touch air.
	/// </summary>
	private void GetSurroundingBlockTypes(ref ushort[] blockArray, int x, int y, int z)
	{
		int blockIndex = x * this.heightTimesDepth + y * this.depth + z;
		if (x == this.width - 1)
		{
			blockArray[0] = 0;
		}
		else
		{
			blockArray[0] = this.blocks[blockIndex + this.heightTimesDepth];
		}
		if (x == 0)
		{
			blockArray[1] = 0;
		}
		else
		{
			blockArray[1] = this.blocks[blockIndex - this.heightTimesDepth];
		}
		if (y == this.height - 1)
		{
			blockArray[2] = 0;
		}
		else
		{
			blockArray[2] = this.blocks[blockIndex + this.depth];
		}
		if (y == 0)
		{
			blockArray[3] = 0;
		}
		else
		{
			blockArray[3] = this.blocks[blockIndex - this.depth];
		}
		if (z == this.depth - 1)
		{
			blockArray[4] = 0;
		}
		else
		{
			blockArray[4] = this.blocks[blockIndex + 1];
		}
		if (z == 0)
		{
			blockArray[5] = 0;
			return;
		}
		blockArray[5] = this.blocks[blockIndex - 1];
	}

	/// <summary>
	/// Same as above when the flat index is already known.
	/// </summary>
	private void GetSurroundingBlockTypes(int index, ref ushort[] blockArray, int x, int y, int z)
	{
		if (x == this.width - 1)
		{
			blockArray[0] = 0;
		}
		else
		{
			blockArray[0] = this.blocks[index + this.heightTimesDepth];
		}
		if (x == 0)
		{
			blockArray[1] = 0;
		}
		else
		{
			blockArray[1] = this.blocks[index - this.heightTimesDepth];
		}
		if (y == this.height - 1)
		{
			blockArray[2] = 0;
		}
		else
		{
			blockArray[2] = this.blocks[index + this.depth];
		}
		if (y == 0)
		{
			blockArray[3] = 0;
		}
		else
		{
			blockArray[3] = this.blocks[index - this.depth];
		}
		if (z == this.depth - 1)
		{
			blockArray[4] = 0;
		}
		else
		{
			blockArray[4] = this.blocks[index + 1];
		}
		if (z == 0)
		{
			blockArray[5] = 0;
			return;
		}
		blockArray[5] = this.blocks[index - 1];
	}

	/// <summary>
	/// Stains surface blocks near a line: the segment is lengthened by radius at both ends and
	/// moved into local space, blocks already bloody are skipped, and a bruised block becomes
	/// BloodBruise while any other becomes Blood.
	/// </summary>
	public void BloodCollide(Vector3 point, Vector3 fromPoint, float radius)
	{
		Vector3 lineDirection = (point - fromPoint).normalized;
		Vector3 localLineEnd = base.transform.InverseTransformPoint(point + lineDirection * radius);
		Vector3 localLineStart = base.transform.InverseTransformPoint(fromPoint - lineDirection * radius);
		int numNearBlocks = 0;
		int[] nearBlocks = this.BlocksNearLine(localLineStart, localLineEnd, radius, true, out numNearBlocks);
		for (int i = 0; i < numNearBlocks; i++)
		{
			if (this.IsBlockTouchingAir(nearBlocks[i]) && this.blockEffects[nearBlocks[i]] != 3 && this.blockEffects[nearBlocks[i]] != 1)
			{
				if (this.blockEffects[nearBlocks[i]] == 2)
				{
					this.SetBlockEffect(nearBlocks[i], 3);
				}
				else
				{
					this.SetBlockEffect(nearBlocks[i], 1);
				}
			}
		}
	}

	/// <summary>
	/// True when any of the six neighbours is empty or outside the grid. Grids of size two or less
	/// in any direction count every block as surface.
	/// </summary>
	private bool IsBlockTouchingAir(int blockIndex)
	{
		if (this.width <= 2 || this.height <= 2 || this.depth <= 2)
		{
			return true;
		}
		int x = (int)(blockIndex / (float)this.heightTimesDepth);
		int y = (int)((blockIndex - x * this.heightTimesDepth) / (float)this.depth);
		int z = blockIndex - x * this.heightTimesDepth - y * this.depth;
		this.GetSurroundingBlockTypes(blockIndex, ref this.surroundingBlocks, x, y, z);
		for (int i = 0; i < 6; i++)
		{
			if (this.surroundingBlocks[i] == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Picks a random colour between the type's minimum and maximum; with OverrideColour set, every
	/// type uses the override range instead.
	/// </summary>
	public static Color GetBlockColour(byte blockType)
	{
		float t = UnityEngine.Random.value;
		Color result;
		if (!VoxelObject.OverrideColour)
		{
			result = Color.LerpUnclamped(VoxelObject.blockColoursMin[blockType], VoxelObject.blockColoursMax[blockType], t);
		}
		else
		{
			result = Color.LerpUnclamped(VoxelObject.superHotColourMin, VoxelObject.superHotColourMax, t);
		}
		return result;
	}

	/// <summary>
	/// Skin or flesh forced colours win over the given colour unless OverrideColour is set.
	/// </summary>
	public static Color GetAppropriateBlockColour(Color blockColour, bool forceFlesh, bool forceSkin)
	{
		Color result;
		if (!VoxelObject.OverrideColour)
		{
			result = (forceSkin ? VoxelObject.blockColours[1] : (forceFlesh ? VoxelObject.blockColours[2] : blockColour));
		}
		else
		{
			result = blockColour;
		}
		return result;
	}

	/// <summary>
	/// Specular and gloss for a type, with forced skin or flesh taking priority and the override
	/// value replacing all of them.
	/// </summary>
	public static Vector2 GetBlockSpecGloss(byte blockType, bool forceFlesh, bool forceSkin)
	{
		Vector2 result;
		if (!VoxelObject.OverrideColour)
		{
			result = (forceSkin ? VoxelObject.blockSpecGloss[1] : (forceFlesh ? VoxelObject.blockSpecGloss[2] : VoxelObject.blockSpecGloss[blockType]));
		}
		else
		{
			result = VoxelObject.superHotSpecGloss;
		}
		return result;
	}

	/// <summary>
	/// For a common type, an untouched full object either builds the shared mesh once for everyone
	/// or assigns it once; any change moves it to its own new mesh. An object already off the
	/// shared table that still holds the shared mesh gets a new mesh first.
	/// </summary>
	public void RunCreateMesh(bool forceNonCommon = false)
	{
		if (this.commonVoxelType >= 0)
		{
			// Sharing requires that nothing is forced, no effect has been applied and no block is
			// missing.
			bool canShareMesh = !forceNonCommon && !this.effectsApplied && this.numActiveBlocks == this.numBlocks;
			if (canShareMesh && !VoxelObject.CommonVoxelTypeMeshesCreated[this.commonVoxelType])
			{
				this.meshIsCommon = true;
				this.CreateMesh();
				VoxelObject.CommonVoxelTypeMeshesCreated[this.commonVoxelType] = true;
				return;
			}
			if (canShareMesh && !this.hasAssignedMesh)
			{
				this.hasAssignedMesh = true;
				this.thisMeshFilter.sharedMesh = this.voxelMesh;
				if (this.thisMeshCollider)
				{
					this.thisMeshCollider.sharedMesh = this.voxelMesh;
					this.thisMeshCollider.convex = false;
					this.thisMeshCollider.convex = true;
				}
				this.meshIsCommon = true;
				return;
			}
			if (!canShareMesh)
			{
				this.commonVoxelType = -1;
				this.voxelMesh = new Mesh();
				this.meshIsCommon = false;
				this.CreateMesh();
				return;
			}
		}
		else
		{
			if (this.meshIsCommon)
			{
				this.commonVoxelType = -1;
				this.meshIsCommon = false;
				this.voxelMesh = new Mesh();
				this.thisMeshFilter.sharedMesh = this.voxelMesh;
				if (this.thisMeshCollider)
				{
					this.thisMeshCollider.sharedMesh = this.voxelMesh;
					this.thisMeshCollider.convex = false;
					this.thisMeshCollider.convex = true;
				}
			}
			this.CreateMesh();
		}
	}

	public void CreateMesh()
	{
	}

	/// <summary>
	/// Clears every block whose minimum corner lies on the positive side of the plane; the plane is
	/// moved into local space and corners are index times blockSize, without offsets.
	/// </summary>
	public void SliceByPlane(Vector3 worldNormal, Vector3 worldPoint)
	{
		Plane plane = new Plane(base.transform.InverseTransformDirection(worldNormal), base.transform.InverseTransformPoint(worldPoint));
		Vector3 blockCorner = default(Vector3);
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = i * this.blockSize;
						blockCorner.y = j * this.blockSize;
						blockCorner.z = k * this.blockSize;
						if (plane.GetSide(blockCorner))
						{
							this.SetBlock(blockIndex, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears blocks whose minimum corner lies on the positive side of every plane, so only the
	/// region inside all of them is removed.
	/// </summary>
	public void SliceByPlane(Vector3[] boundWorldNormals, Vector3[] boundWorldPoints)
	{
		int numPlanes = boundWorldNormals.Length;
		Plane[] localPlanes = new Plane[numPlanes];
		for (int i = 0; i < numPlanes; i++)
		{
			localPlanes[i] = new Plane(base.transform.InverseTransformDirection(boundWorldNormals[i]), base.transform.InverseTransformPoint(boundWorldPoints[i]));
		}
		Vector3 blockCorner = default(Vector3);
		for (int j = 0; j < this.width; j++)
		{
			for (int k = 0; k < this.height; k++)
			{
				for (int l = 0; l < this.depth; l++)
				{
					int blockIndex = j * this.heightTimesDepth + k * this.depth + l;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = j * this.blockSize;
						blockCorner.y = k * this.blockSize;
						blockCorner.z = l * this.blockSize;
						bool onPositiveSideOfAll = true;
						for (int m = 0; m < numPlanes; m++)
						{
							if (!localPlanes[m].GetSide(blockCorner))
							{
								onPositiveSideOfAll = false;
								break;
							}
						}
						if (onPositiveSideOfAll)
						{
							this.SetBlock(blockIndex, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Like the overload above, with each plane's normal taken from its transform's up direction
	/// and its point from its position.
	/// </summary>
	public void SliceByPlane(VoxelSlicePlane[] slicePlanes)
	{
		int numPlanes = slicePlanes.Length;
		Plane[] localPlanes = new Plane[numPlanes];
		for (int i = 0; i < numPlanes; i++)
		{
			localPlanes[i] = new Plane(base.transform.InverseTransformDirection(slicePlanes[i].transform.up), base.transform.InverseTransformPoint(slicePlanes[i].transform.position));
		}
		Vector3 blockCorner = default(Vector3);
		for (int j = 0; j < this.width; j++)
		{
			for (int k = 0; k < this.height; k++)
			{
				for (int l = 0; l < this.depth; l++)
				{
					int blockIndex = j * this.heightTimesDepth + k * this.depth + l;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = j * this.blockSize;
						blockCorner.y = k * this.blockSize;
						blockCorner.z = l * this.blockSize;
						bool onPositiveSideOfAll = true;
						for (int m = 0; m < numPlanes; m++)
						{
							if (!localPlanes[m].GetSide(blockCorner))
							{
								onPositiveSideOfAll = false;
								break;
							}
						}
						if (onPositiveSideOfAll)
						{
							this.SetBlock(blockIndex, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns solid blocks whose centre lies within maxDistance of the local segment, optionally
	/// skipping bloody ones. The returned array is one static buffer shared by all instances,
	/// longer than the result; only the first returnArrayLength entries are valid, and the next
	/// call overwrites them.
	/// </summary>
	public int[] BlocksNearLine(Vector3 lineStart, Vector3 lineEnd, float maxDistance, bool ignoreBlood, out int returnArrayLength)
	{
		if (VoxelObject.bnlReturnBlocks == null || VoxelObject.bnlReturnBlocks.Length == 0)
		{
			VoxelObject.bnlReturnBlocks = new int[16];
		}
		int bufferLength = VoxelObject.bnlReturnBlocks.Length;
		int numFound = 0;
		float maxDistanceSqr = maxDistance * maxDistance;
		float x = lineEnd.x - lineStart.x;
		float y = lineEnd.y - lineStart.y;
		float z = lineEnd.z - lineStart.z;
		float lineLengthSqr = x * x + y * y + z * z;
		x = lineStart.x + x * 0.5f;
		y = lineStart.y + y * 0.5f;
		z = lineStart.z + z * 0.5f;
		// Quick reject before the exact test: the block centre's squared distance to the segment
		// midpoint must be below the squared segment length plus the squared maximum distance.
		float nearMidpointSqr = lineLengthSqr + maxDistanceSqr;
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] > 0 && (!ignoreBlood || (this.blockEffects[blockIndex] != 1 && this.blockEffects[blockIndex] != 3)))
					{
						float blockX = (i + 0.5f) * this.blockSize + this.xOffset;
						float blockY = (j + 0.5f) * this.blockSize + this.yOffset;
						float blockZ = (k + 0.5f) * this.blockSize + this.zOffset;
						float toMidX = blockX - x;
						float toMidY = blockY - y;
						float toMidZ = blockZ - z;
						float distanceSqr;
						if (toMidX * toMidX + toMidY * toMidY + toMidZ * toMidZ < nearMidpointSqr && PrideTor.DistancePointLineSqr(blockX, blockY, blockZ, lineStart, lineEnd, lineLengthSqr, out distanceSqr) && distanceSqr < maxDistanceSqr)
						{
							VoxelObject.bnlReturnBlocks[numFound] = blockIndex;
							numFound++;
							// The buffer grows by 16 once it is full, so it always has room for
							// the next write.
							if (numFound == bufferLength)
							{
								bufferLength += 16;
								Array.Resize<int>(ref VoxelObject.bnlReturnBlocks, bufferLength);
							}
						}
					}
				}
			}
		}
		returnArrayLength = numFound;
		return VoxelObject.bnlReturnBlocks;
	}

	/// <summary>
	/// Collects solid blocks whose offset-adjusted corner is on the positive side of every plane.
	/// Planes are built from the arrays exactly as given; InverseTransformPlanes can move world
	/// planes into local space first.
	/// </summary>
	public int[] BlocksInsidePlanes(Vector3[] boundWorldNormals, Vector3[] boundWorldPoints)
	{
		int numPlanes = boundWorldNormals.Length;
		Plane[] planes = new Plane[numPlanes];
		for (int i = 0; i < numPlanes; i++)
		{
			planes[i] = new Plane(boundWorldNormals[i], boundWorldPoints[i]);
		}
		Vector3 blockCorner = default(Vector3);
		List<int> insideBlocks = new List<int>(16);
		for (int j = 0; j < this.width; j++)
		{
			for (int k = 0; k < this.height; k++)
			{
				for (int l = 0; l < this.depth; l++)
				{
					int blockIndex = j * this.heightTimesDepth + k * this.depth + l;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = j * this.blockSize - this.xOffset;
						blockCorner.y = k * this.blockSize - this.yOffset;
						blockCorner.z = l * this.blockSize - this.zOffset;
						bool insideAll = true;
						for (int m = 0; m < numPlanes; m++)
						{
							if (!planes[m].GetSide(blockCorner))
							{
								insideAll = false;
								break;
							}
						}
						if (insideAll)
						{
							insideBlocks.Add(blockIndex);
						}
					}
				}
			}
		}
		return insideBlocks.ToArray();
	}

	/// <summary>
	/// Collects solid blocks whose offset-adjusted corner, after boundsMatrix maps it, falls inside
	/// bounds.
	/// </summary>
	public int[] BlocksInsideBounds(Bounds bounds, Matrix4x4 boundsMatrix)
	{
		Vector3 blockCorner = default(Vector3);
		List<int> insideBlocks = new List<int>(16);
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = i * this.blockSize - this.xOffset;
						blockCorner.y = j * this.blockSize - this.yOffset;
						blockCorner.z = k * this.blockSize - this.zOffset;
						if (bounds.Contains(boundsMatrix.MultiplyPoint(blockCorner)))
						{
							insideBlocks.Add(blockIndex);
						}
					}
				}
			}
		}
		return insideBlocks.ToArray();
	}

	/// <summary>
	/// Collects solid blocks on the positive side of limitPlane that lie within damageDistance of
	/// checkPlane on either side.
	/// </summary>
	public int[] BlocksNearPlane(Plane checkPlane, Plane limitPlane, float damageDistance)
	{
		Vector3 blockCorner = default(Vector3);
		List<int> nearBlocks = new List<int>(16);
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					int blockIndex = i * this.heightTimesDepth + j * this.depth + k;
					if (this.blocks[blockIndex] > 0)
					{
						blockCorner.x = i * this.blockSize - this.xOffset;
						blockCorner.y = j * this.blockSize - this.yOffset;
						blockCorner.z = k * this.blockSize - this.zOffset;
						if (limitPlane.GetSide(blockCorner) && Mathf.Abs(checkPlane.GetDistanceToPoint(blockCorner)) <= damageDistance)
						{
							nearBlocks.Add(blockIndex);
						}
					}
				}
			}
		}
		return nearBlocks.ToArray();
	}

	/// <summary>
	/// Finds solid blocks whose centre lies within the squared distance of either triangle of a
	/// quad, in local space. Results are written into a per-instance cache that is reused and grown
	/// by 128 as needed; only the first numHitBlocks entries are valid.
	/// </summary>
	public int[] BlocksNearTriangles(Vector3[] quadTrianglePoints, float damageDistanceSqr, out int numHitBlocks)
	{
		// The quad is split into triangles (0, 3, 1) and (2, 3, 0), which share the edge from
		// point 0 to point 3.
		this.tri1[0] = quadTrianglePoints[0];
		this.tri1[1] = quadTrianglePoints[3];
		this.tri1[2] = quadTrianglePoints[1];
		this.tri2[0] = quadTrianglePoints[2];
		this.tri2[1] = quadTrianglePoints[3];
		this.tri2[2] = quadTrianglePoints[0];
		Vector3 blockCentre = default(Vector3);
		int cacheLength = this.hitBlocksCache.Length;
		int blockIndex = 0;
		numHitBlocks = 0;
		for (int i = 0; i < this.width; i++)
		{
			blockCentre.x = i * this.blockSize + this.xOffset + this.halfBlock.x;
			for (int j = 0; j < this.height; j++)
			{
				for (int k = 0; k < this.depth; k++)
				{
					blockCentre.y = j * this.blockSize + this.yOffset + this.halfBlock.y;
					// blockIndex steps in the same x, y, z order as the index formula, so it always
					// equals the block's index.
					if (this.blocks[blockIndex] > 0)
					{
						blockCentre.z = k * this.blockSize + this.zOffset + this.halfBlock.z;
						if (PrideTor.DistanceSqr(this.ClosesPointOnTriangle(this.tri1, blockCentre), blockCentre) <= damageDistanceSqr || PrideTor.DistanceSqr(this.ClosesPointOnTriangle(this.tri2, blockCentre), blockCentre) <= damageDistanceSqr)
						{
							this.hitBlocksCache[numHitBlocks] = blockIndex;
							numHitBlocks++;
							if (numHitBlocks >= cacheLength)
							{
								cacheLength += 128;
								Array.Resize<int>(ref this.hitBlocksCache, cacheLength);
							}
						}
					}
					blockIndex++;
				}
			}
		}
		return this.hitBlocksCache;
	}

	/// <summary>
	/// Moves plane normals and points from world to local space in place.
	/// </summary>
	public void InverseTransformPlanes(ref Vector3[] planeWorldNormals, ref Vector3[] planeWorldPoints)
	{
		int numPlanes = planeWorldNormals.Length;
		for (int i = 0; i < numPlanes; i++)
		{
			planeWorldNormals[i] = base.transform.InverseTransformDirection(planeWorldNormals[i]);
			planeWorldPoints[i] = base.transform.InverseTransformPoint(planeWorldPoints[i]);
		}
	}

	/// <summary>
	/// Applies one weapon contact: picks hit blocks, spends the weapon's force on them, then
	/// handles bullets, weapon hit reactions, rage kills and extra damage. Returns whether any
	/// block was hit or a kill shot forced a hit.
	/// </summary>
	public bool WeaponHit(VoxelWeapon weapon)
	{
		// A weapon with no parent, or one last held by a player, counts as player-held; anything
		// else is held by another character.
		bool notHeldByOther = !weapon.hasParentWeapon || weapon.parentWeapon.wasLastHeldByPlayer;
		bool isLocalHit = (weapon.hasParentWeapon && weapon.parentWeapon.wasLastHeldByThisPlayer) || (weapon.hasBullet && !weapon.bullet.IsVisualOnly());
		// A non-host client only processes hits from its own weapon or from a bullet that is not
		// visual-only.
		if (NetworkManager.IsMultiplayerAndNotHost && !isLocalHit)
		{
			return false;
		}
		// Hits from other characters only graze when enemies do not kill each other, unless the
		// holder or the target's enemy likes the player.
		bool grazeOnly = !notHeldByOther && !CharacterManager.EnemiesKillEachother;
		if (grazeOnly && ((weapon.hasParentWeapon && weapon.parentWeapon.characterHolding != null && weapon.parentWeapon.characterHolding.GetEnemy().LikesPlayer()) || (this.bodyPart && !this.bodyPart.severed && this.bodyPart.enemy && this.bodyPart.enemy.LikesPlayer())))
		{
			grazeOnly = false;
		}
		bool didHit = false;
		bool fatalHit = false;
		Vector3 swingFromPosition;
		int firstHitBlock = 0;
		// Line mode: the swing from the previous to the current weapon position, lengthened by
		// damageRadius at both ends, is tested against block centres.
		if (weapon.usePointLineTest)
		{
			Vector3 currentPosition = weapon.CurrentPosition;
			swingFromPosition = weapon.PreviousPosition;
			Vector3 swingDirection = (currentPosition - weapon.PreviousPosition).normalized;
			Vector3 localLineEnd = base.transform.InverseTransformPoint(currentPosition + swingDirection * weapon.damageRadius);
			Vector3 localLineStart = base.transform.InverseTransformPoint(weapon.PreviousPosition - swingDirection * weapon.damageRadius);
			UnityEngine.Debug.DrawLine(currentPosition, Vector3.zero, Color.green, 0.01f);
			UnityEngine.Debug.DrawLine(currentPosition, swingFromPosition, Color.cyan, 0.01f);
			UnityEngine.Debug.DrawLine(base.transform.TransformPoint(localLineEnd), base.transform.TransformPoint(localLineStart), Color.yellow, 0.01f);
			int numNearBlocks = 0;
			int[] nearBlocks = this.BlocksNearLine(localLineStart, localLineEnd, weapon.damageRadius, false, out numNearBlocks);
			if (numNearBlocks > 0)
			{
				firstHitBlock = nearBlocks[0];
				Vector3 comparePlaneNormal = base.transform.InverseTransformDirection(swingDirection);
				Plane plane = new Plane(comparePlaneNormal, localLineStart);
				// Plane.distance is minus the dot of the normal and the start point, so each sort
				// key is how far a block lies along the swing from its start. With normal (1, 0,
				// 0) and start x 0.2, a corner at x 0.5 has a key of 0.3, so nearer blocks take
				// damage first.
				this.SortBlocksByDistance(ref nearBlocks, numNearBlocks, comparePlaneNormal, plane.distance);
				int numBrainRemoved;
				this.DoDamageToBlocks(ref nearBlocks, numNearBlocks, weapon, grazeOnly, out numBrainRemoved);
				didHit = true;
				if (this.bodyPart && !this.bodyPart.severed && this.bodyPart.enemy && !this.bodyPart.enemy.survivesBrainDamage)
				{
					fatalHit = (numBrainRemoved > 0);
				}
			}
		}
		else
		{
			// Quad mode: the weapon's four test points are moved into local space, and the swing
			// origin is the midpoint of the first two points.
			Vector3[] trianglePoints = weapon.TriangleTestPoints();
			swingFromPosition = trianglePoints[0] * 0.5f + trianglePoints[1] * 0.5f;
			for (int j = 0; j < 4; j++)
			{
				trianglePoints[j] = base.transform.InverseTransformPoint(trianglePoints[j]);
			}
			int numNearBlocks;
			// The threshold adds half a block diagonal: damageRadius 0.1 with blockSize 0.1 gives
			// 0.01 + 0.0075 = 0.0175.
			int[] nearBlocks = this.BlocksNearTriangles(trianglePoints, weapon.damageRadius * weapon.damageRadius + this.halfBlockSizeSqr, out numNearBlocks);
			if (numNearBlocks > 0)
			{
				this.SortBlocksByDistance(ref nearBlocks, trianglePoints[0], numNearBlocks);
			}
			if (numNearBlocks > 0)
			{
				firstHitBlock = nearBlocks[0];
				int numBrainRemoved;
				this.DoDamageToBlocks(ref nearBlocks, numNearBlocks, weapon, grazeOnly, out numBrainRemoved);
				didHit = true;
				if (this.bodyPart && !this.bodyPart.severed && this.bodyPart.enemy && !this.bodyPart.enemy.survivesBrainDamage)
				{
					fatalHit = (numBrainRemoved > 0);
				}
			}
		}
		// When the holder's enemy has its kill shot set on this body part's enemy, the hit counts
		// as hit and fatal.
		if (!notHeldByOther && this.bodyPart != null && weapon && weapon.hasParentWeapon && weapon.parentWeapon.characterHolding != null && weapon.parentWeapon.characterHolding.GetEnemy().killShotOnEnemy == this.bodyPart.enemy)
		{
			didHit = true;
			fatalHit = true;
		}
		WeaponBase weaponBase = weapon.parentWeapon;
		bool hasWeaponBase = weapon.hasParentWeapon;
		// A bullet without a weapon base takes its firing weapon from the bullet, reports the
		// enemy hit, and may deal a fixed large damage at the first hit block's centre.
		if (!hasWeaponBase && weapon.hasBullet && !weapon.bullet.IsVisualOnly())
		{
			Vector3 hitWorldPosition = Vector3.zero;
			weaponBase = weapon.bullet.parentWeapon;
			hasWeaponBase = (weaponBase != null);
			if (didHit)
			{
				weapon.bullet.HitEnemy(this.bodyPart.enemy);
			}
			if (weapon.alwaysDamages)
			{
				Vector3 hitLocalPosition = default(Vector3);
				int blockX = (int)(firstHitBlock / (float)this.heightTimesDepth);
				int blockY = (int)((firstHitBlock - blockX * this.heightTimesDepth) / (float)this.depth);
				int blockZ = firstHitBlock - blockX * this.heightTimesDepth - blockY * this.depth;
				hitLocalPosition.x = (blockX + 0.5f) * this.blockSize + this.xOffset;
				hitLocalPosition.y = (blockY + 0.5f) * this.blockSize + this.yOffset;
				hitLocalPosition.z = (blockZ + 0.5f) * this.blockSize + this.zOffset;
				hitWorldPosition = base.transform.localToWorldMatrix.MultiplyPoint3x4(hitLocalPosition);
				this.bodyPart.enemy.Damage(100000f, hitWorldPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, false, false, false);
			}
			// Bullets with knockback knock the enemy down along the bullet direction, pushed from
			// a point 2.5 units behind the bullet.
			if (didHit && this.bodyPart && !this.bodyPart.severed && this.bodyPart.enemy && weapon.bullet.knockbackForceMax > 0f)
			{
				Vector3 bulletDirection = weapon.bullet.velocity.normalized;
				this.bodyPart.enemy.Knockdown(UnityEngine.Random.Range(weapon.bullet.knockbackForceMin, weapon.bullet.knockbackForceMax) * bulletDirection, weapon.bullet.transform.position - bulletDirection * 2.5f, true);
			}
		}
		// The weapon base reacts at the first hit block's world centre, with the direction back
		// towards the swing origin.
		if (didHit && weapon && hasWeaponBase && this.bodyPart)
		{
			Vector3 hitLocalPosition = default(Vector3);
			int blockX = (int)(firstHitBlock / (float)this.heightTimesDepth);
			int blockY = (int)((firstHitBlock - blockX * this.heightTimesDepth) / (float)this.depth);
			int blockZ = firstHitBlock - blockX * this.heightTimesDepth - blockY * this.depth;
			hitLocalPosition.x = (blockX + 0.5f) * this.blockSize + this.xOffset;
			hitLocalPosition.y = (blockY + 0.5f) * this.blockSize + this.yOffset;
			hitLocalPosition.z = (blockZ + 0.5f) * this.blockSize + this.zOffset;
			Vector3 worldPosition = base.transform.localToWorldMatrix.MultiplyPoint3x4(hitLocalPosition);
			Vector3 farPoint = Vector3.zero;
			Vector3 knockoutForce;
			weaponBase.Hit(this.bodyPart, worldPosition, farPoint, (swingFromPosition - worldPosition).normalized, swingFromPosition, notHeldByOther && !grazeOnly, weapon, true, 1f, out knockoutForce);
			// A raging local player who leaves the enemy dead or dying kills it (the host
			// directly, a client through KillByClient) and blows the part apart with a random size
			// modifier from 0.5 to 1.8.
			if (isLocalHit && CharacterManager.player.raging && !this.bodyPart.severed && this.bodyPart.enemy && this.bodyPart.enemy.IsDeadOrWillDie())
			{
				if (this.bodyPart && this.bodyPart.enemy)
				{
					if (NetworkManager.IsSinglePlayerOrHost)
					{
						this.bodyPart.enemy.Kill(this.bodyPart.enemy.RecentlyDamagedByPlayer());
					}
					else
					{
						this.bodyPart.enemy.KillByClient();
					}
				}
				this.ExplodeIntoChunks(300f, 600f, swingFromPosition, false, false, UnityEngine.Random.Range(0.5f, 1.8f), 0f);
				fatalHit = true;
			}
			else if (fatalHit && !this.bodyPart.enemy.IsDeadOrWillDie())
			{
				// Brain loss that did not already kill the enemy deals a fixed large damage,
				// credited to the main player when this player last held the weapon, otherwise to
				// the holder.
				this.bodyPart.enemy.Damage(100000f, worldPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, weaponBase.wasLastHeldByThisPlayer ? EntityManager.MainPlayer : weaponBase.characterHolding, false, false, false);
			}
			// A weapon whose force is used up reports hitting something.
			if (weapon.HitForce <= 0f)
			{
				weaponBase.HitSomething(true);
			}
		}
		// Weapons with standalone damage also deal that amount to the enemy at the first hit
		// block.
		if (didHit && weapon.standaloneDamageAmount > 0f)
		{
			Vector3 hitLocalPosition = default(Vector3);
			int blockX = (int)(firstHitBlock / (float)this.heightTimesDepth);
			int blockY = (int)((firstHitBlock - blockX * this.heightTimesDepth) / (float)this.depth);
			int blockZ = firstHitBlock - blockX * this.heightTimesDepth - blockY * this.depth;
			hitLocalPosition.x = (blockX + 0.5f) * this.blockSize + this.xOffset;
			hitLocalPosition.y = (blockY + 0.5f) * this.blockSize + this.yOffset;
			hitLocalPosition.z = (blockZ + 0.5f) * this.blockSize + this.zOffset;
			Vector3 worldPosition = base.transform.localToWorldMatrix.MultiplyPoint3x4(hitLocalPosition);
			this.bodyPart.enemy.Damage(weapon.standaloneDamageAmount, worldPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false, false);
		}
		return didHit;
	}

	/// <summary>
	/// Releases extra objects after the first block removal. Single player does it at once; in
	/// multiplayer the host does it and tells the others with 0, while a client asks the host with
	/// 1. Without extras it only marks them as separated.
	/// </summary>
	public void SeparateExtraObjects()
	{
		if (NetworkManager.IsSinglePlayer)
		{
			this.DoSeparateExtraObjects(0);
			return;
		}
		if (this.extraObjectInstances != null && this.extraObjectInstances.Count > 0)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				this.DoSeparateExtraObjects(0);
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
				{
					(byte)0
				});
				return;
			}
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
			{
				(byte)1
			});
			return;
		}
		else
		{
			this.hasSeparatedExtraObjects = true;
		}
	}

	/// <summary>
	/// Runs once per object. The host forwards a request from a client to every peer, then every
	/// plain extra marked removeOnHit gets its colliders on, becomes dynamic with network sync on,
	/// and is unparented.
	/// </summary>
	[global::TNet.RFC(84)]
	private void DoSeparateExtraObjects(byte fromClient = 0)
	{
		if (!this.hasSeparatedExtraObjects)
		{
			if (NetworkManager.IsMultiplayerAndHost && fromClient == 1)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_VoxelObjectSeparateExtraObjects, new object[]
				{
					(byte)0
				});
			}
			this.hasSeparatedExtraObjects = true;
			if (this.extraObjectInstances != null)
			{
				int numInstances = this.extraObjectInstances.Count;
				for (int i = 0; i < numInstances; i++)
				{
					GameObject extraInstance = this.extraObjectInstances[i];
					if (extraInstance && !this.extraObjects[i].extraEnemyObject.isVoxelObject && this.extraObjects[i].extraEnemyObject.removeOnHit)
					{
						Collider[] instanceColliders = extraInstance.GetComponentsInChildren<Collider>();
						int numInstanceColliders = instanceColliders.Length;
						for (int j = 0; j < numInstanceColliders; j++)
						{
							instanceColliders[j].enabled = true;
						}
						Rigidbody[] instanceRigidbodies = extraInstance.GetComponentsInChildren<Rigidbody>();
						int numInstanceRigidbodies = instanceRigidbodies.Length;
						for (int k = 0; k < numInstanceRigidbodies; k++)
						{
							instanceRigidbodies[k].isKinematic = false;
							if (NetworkManager.IsMultiplayer)
							{
								JALVIRIOSyncRigidbody syncRigidbody = instanceRigidbodies[k].GetComponent<JALVIRIOSyncRigidbody>();
								if (syncRigidbody)
								{
									syncRigidbody.isActive = true;
								}
							}
						}
						extraInstance.transform.parent = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows a skeleton effect for shockTime seconds and, when asked and in multiplayer, repeats it
	/// on the other peers.
	/// </summary>
	public void Shock(float shockTime = 2.3f, bool sync = true)
	{
		this.DoShock(shockTime);
		if (sync && NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_ShockVoxelObject, new object[]
			{
				shockTime
			});
		}
	}

	[global::TNet.RFC(89)]
	private void DoShock(float shockTime)
	{
		new GameObject
		{
			transform = 
			{
				parent = base.transform,
				localPosition = Vector3.zero,
				localRotation = Quaternion.identity
			}
		}.AddComponent<DrawSkeleton>().lifetime = shockTime;
	}

	/// <summary>
	/// Walks the hit blocks in order, removing those the weapon's remaining force beats and
	/// bruising skin otherwise. Every block in the list, even a protected one, subtracts its
	/// strength from HitForce, so bone and brain soak up force. numBrainRemoved counts brain blocks
	/// removed.
	/// </summary>
	private void DoDamageToBlocks(ref int[] hitBlocks, int numHitBlocks, VoxelWeapon weapon, bool superficialOnly, out int numBrainRemoved)
	{
		bool forceSpent = false;
		int numBruised = 0;
		numBrainRemoved = 0;
		bool canCutHair = weapon.CanCutHair;
		// Bones may break on objects without a body part, or when the enemy is dead, about to die
		// or allows it; a body part without an enemy keeps them intact.
		bool bonesCanBreak = !this.bodyPart || (this.bodyPart.enemy && (this.bodyPart.enemy.IsDeadOrWillDie() || !this.bodyPart.enemy.bonesCantBreakWhileAlive));
		int numBaseBlocks = this.baseBlocks.Length;
		// A raging main player makes non-grazing hits find blocks five times weaker: bone 4
		// becomes 0.8.
		float strengthScale = (!superficialOnly && EntityManager.MainPlayer.raging) ? 0.2f : 1f;
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			this.clientChangedBlocksThisFrame = true;
		}
		for (int i = 0; i < numHitBlocks; i++)
		{
			int blockIndex = hitBlocks[i];
			byte blockType = this.blocks[blockIndex];
			byte blockEffect = this.blockEffects[blockIndex];
			// Strength is the type's base minus its effect's reduction: bruised skin is 1 - 0.5 =
			// 0.5, fresh bone 4.
			float blockStrength = (VoxelObject.VoxelStrengths[blockType] - VoxelObject.VoxelEffectSubtractStrengths[blockEffect]) * strengthScale;
			// Hair only comes off with a weapon that can cut it.
			bool canRemove = blockType != 5 || (blockType == 5 && canCutHair);
			// A graze cannot remove bone, brain or base blocks and treats every block as twice as
			// strong.
			if (superficialOnly)
			{
				if (canRemove)
				{
					canRemove = (blockType != 3 && blockType != 4);
					if (canRemove)
					{
						for (int j = 0; j < numBaseBlocks; j++)
						{
							if (this.baseBlocks[j] == blockIndex)
							{
								canRemove = false;
								break;
							}
						}
					}
				}
				// Skin with no effect needs a force of 2 to remove in a graze.
				blockStrength *= 2f;
			}
			if (canRemove)
			{
				if (this.IsDead)
				{
					// Against a dead target, strength is scaled by the weapon's dead modifier.
					blockStrength *= weapon.HitForceDeadMod;
				}
				// While bones cannot break, bone and base blocks stay.
				if (!bonesCanBreak && canRemove)
				{
					canRemove = (blockType != 3);
					if (canRemove)
					{
						for (int k = 0; k < numBaseBlocks; k++)
						{
							if (this.baseBlocks[k] == blockIndex)
							{
								canRemove = false;
								break;
							}
						}
					}
				}
				if (canRemove)
				{
					// Example: with HitForce 3 against skin, flesh and bone, skin goes (2 left),
					// flesh goes (1 left) and bone stays; the force then clamps to zero and is
					// spent.
					if (!forceSpent && weapon.HitForce >= blockStrength)
					{
						this.SetBlock(hitBlocks[i], 0);
						if (!this.hasSeparatedExtraObjects)
						{
							this.SeparateExtraObjects();
						}
						if (blockType == 4)
						{
							numBrainRemoved++;
						}
					}
					else if (blockType == 1)
					{
						// Skin that survives gets Bruise, or BloodBruise if it was bloody; skin
						// that is already bruised is left alone but still counts.
						if (blockEffect != 3 && blockEffect != 2)
						{
							if (blockEffect == 1)
							{
								this.SetBlockEffect(blockIndex, 3);
							}
							else
							{
								this.SetBlockEffect(blockIndex, 2);
							}
						}
						numBruised++;
					}
				}
			}
			weapon.HitForce -= blockStrength;
			if (weapon.HitForce <= 0f)
			{
				weapon.HitForce = 0f;
				forceSpent = true;
				// After the force is spent, the loop only stops when exactly six blocks have been
				// bruised at that point; otherwise it keeps bruising skin.
				if (numBruised == 6)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Sorts block indices by the squared distance from fromPoint to each block's minimum corner,
	/// without offsets. Needs at least one entry; the callers here check that first.
	/// </summary>
	public void SortBlocksByDistance(ref int[] blocksToSort, Vector3 fromPoint, int arrayLength)
	{
		Vector3 blockCorner = default(Vector3);
		int numToSort = arrayLength;
		float[] sqrDistances = new float[numToSort];
		for (int i = 0; i < numToSort; i++)
		{
			int blockIndex = blocksToSort[i];
			int blockX = (int)(blockIndex / (float)this.heightTimesDepth);
			int blockY = (int)((blockIndex - blockX * this.heightTimesDepth) / (float)this.depth);
			int blockZ = blockIndex - blockX * this.heightTimesDepth - blockY * this.depth;
			blockCorner.x = blockX * this.blockSize;
			blockCorner.y = blockY * this.blockSize;
			blockCorner.z = blockZ * this.blockSize;
			sqrDistances[i] = Vector3.SqrMagnitude(blockCorner - fromPoint);
		}
		VoxelObject.QuicksortBlocks(ref blocksToSort, ref sqrDistances, 0, numToSort - 1);
	}

	/// <summary>
	/// Sorts block indices by signed distance of each block's minimum corner from the plane given
	/// by a normal and a distance, as WeaponHit builds it.
	/// </summary>
	public void SortBlocksByDistance(ref int[] blocksToSort, int arrayLength, Vector3 comparePlaneNormal, float comparePlaneDistance)
	{
		Vector3 blockCorner = default(Vector3);
		int numToSort = arrayLength;
		float[] planeDistances = new float[numToSort];
		for (int i = 0; i < numToSort; i++)
		{
			int blockIndex = blocksToSort[i];
			int blockX = (int)(blockIndex / (float)this.heightTimesDepth);
			int blockY = (int)((blockIndex - blockX * this.heightTimesDepth) / (float)this.depth);
			int blockZ = blockIndex - blockX * this.heightTimesDepth - blockY * this.depth;
			blockCorner.x = blockX * this.blockSize;
			blockCorner.y = blockY * this.blockSize;
			blockCorner.z = blockZ * this.blockSize;
			planeDistances[i] = comparePlaneNormal.x * blockCorner.x + comparePlaneNormal.y * blockCorner.y + comparePlaneNormal.z * blockCorner.z + comparePlaneDistance;
		}
		VoxelObject.QuicksortBlocks(ref blocksToSort, ref planeDistances, 0, numToSort - 1);
	}

	/// <summary>
	/// In-place quicksort of indices and keys together, ascending by key. The pivot is the middle
	/// element: left 0 and right 9 give index 4. Both arrays swap in step so each index keeps its
	/// key.
	/// </summary>
	public static void QuicksortBlocks(ref int[] blocksToSort, ref float[] sqrMagnitudes, int left, int right)
	{
		int low = left;
		int high = right;
		int pivotIndex = left + (right - left >> 1);
		float pivot = sqrMagnitudes[pivotIndex];
		while (low <= high)
		{
			while (sqrMagnitudes[low] < pivot)
			{
				low++;
			}
			while (sqrMagnitudes[high] > pivot)
			{
				high--;
			}
			if (low <= high)
			{
				int swapBlock = blocksToSort[low];
				blocksToSort[low] = blocksToSort[high];
				blocksToSort[high] = swapBlock;
				float swapKey = sqrMagnitudes[low];
				sqrMagnitudes[low] = sqrMagnitudes[high];
				sqrMagnitudes[high] = swapKey;
				low++;
				high--;
			}
		}
		if (left < high)
		{
			VoxelObject.QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, left, high);
		}
		if (low < right)
		{
			VoxelObject.QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, low, right);
		}
	}

	/// <summary>
	/// Copies the given cells into a new grid of the same size at the same indices, so the piece
	/// keeps its place, then initialises it, gives it physics and matches this object's world pose.
	/// It returns the new transform even when SetBlocks destroyed a piece of two or fewer blocks.
	/// </summary>
	private Transform SplitChunkIntoNewObject(int[] chunkIndices, int numChunkIndices, byte[] copyBlocks = null, bool copyConnections = false)
	{
		// Cleared on this source object, so later PrepareVoxelObject and Init calls on it skip
		// CreateFromMesh and InitBlocks.
		this.useParentsMesh = false;
		this.initBlocks = false;
		// Keeps the new component's OnEnable from running Init before its fields are filled in.
		VoxelObject.InEnemyCreator = true;
		GameObject chunkObject = new GameObject();
		chunkObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
		if (this.thisMeshRenderer == null || this.thisMeshRenderer.sharedMaterial == null)
		{
			Debug.LogError("thisMeshRenderer.sharedMaterial == null in SplitChunkIntoNewObject for " + base.name);
		}
		else
		{
			chunkObject.AddComponent<MeshRenderer>().sharedMaterial = this.thisMeshRenderer.sharedMaterial;
		}
		VoxelObject voxelObject = chunkObject.AddComponent<VoxelObject>();
		voxelObject.width = this.width;
		voxelObject.height = this.height;
		voxelObject.depth = this.depth;
		voxelObject.internalStructure = this.internalStructure;
		voxelObject.ragdoll = this.ragdoll;
		if (this.bodyPart)
		{
			voxelObject.bodyPart = chunkObject.AddComponent<Bodypart>();
			voxelObject.bodyPart.CopyFrom(this.bodyPart);
			voxelObject.bodyPart.Severing();
		}
		// With copyConnections the new object shares this object's connection array itself, not a
		// copy.
		if (!copyConnections)
		{
			voxelObject.connectedTransforms = new ConnectedTransform[0];
		}
		else
		{
			voxelObject.connectedTransforms = this.connectedTransforms;
		}
		voxelObject.baseBlocks = new int[0];
		VoxelObject.InEnemyCreator = false;
		int numCopiedBlocks = 0;
		byte[] chunkBlocks = new byte[this.blocks.Length];
		byte[] chunkBlockEffects = new byte[this.blocks.Length];
		for (int i = 0; i < numChunkIndices; i++)
		{
			int blockIndex = chunkIndices[i];
			byte blockType = this.blocks[blockIndex];
			chunkBlocks[blockIndex] = blockType;
			chunkBlockEffects[blockIndex] = this.blockEffects[blockIndex];
			if (blockType != 0)
			{
				numCopiedBlocks++;
			}
		}
		// The new piece reads the same base mesh, so its grid lines up with this object's grid.
		voxelObject.useParentsMesh = true;
		voxelObject.baseMesh = this.baseMesh;
		voxelObject.Init(true);
		// SetBlocks replaces the default layout from Init with the copied cells.
		if (voxelObject.SetBlocks(chunkBlocks))
		{
			voxelObject.SetBlockEffects(chunkBlockEffects);
			voxelObject.DisconnectAndAddPhysics();
			chunkObject.transform.position = base.transform.position;
			chunkObject.transform.rotation = base.transform.rotation;
		}
		voxelObject.Recreate = true;
		return chunkObject.transform;
	}

	/// <summary>
	/// Frees this object from its parent: removes its joint, builds any pending mesh right away on
	/// its own mesh, unparents it and turns on physics. An original object whose body part dies on
	/// sever kills its enemy here.
	/// </summary>
	public void DisconnectAndAddPhysics()
	{
		this.lockToParent = false;
		Joint joint = base.GetComponent<Joint>();
		if (joint)
		{
			UnityEngine.Object.DestroyImmediate(joint);
		}
		if (this.recreate)
		{
			if (this.originalVoxelObject && this.bodyPart.dieOnSever && this.bodyPart.enemy)
			{
				this.bodyPart.enemy.Kill(this.bodyPart.enemy.RecentlyDamagedByPlayer());
			}
			this.RunCreateMesh(true);
			this.recreate = false;
		}
		base.transform.parent = null;
		this.AddPhysics();
		this.thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		base.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
	}

	/// <summary>
	/// Editor menu entries that remove all base blocks of one connection, for testing a sever by
	/// hand.
	/// </summary>
	[ContextMenu("Separate Connection 0")]
	private void SeparateConnection0()
	{
		this.SeparateConnection(0);
	}

	[ContextMenu("Separate Connection 1")]
	private void SeparateConnection1()
	{
		this.SeparateConnection(1);
	}

	[ContextMenu("Separate Connection 2")]
	private void SeparateConnection2()
	{
		this.SeparateConnection(2);
	}

	[ContextMenu("Separate Connection 3")]
	private void SeparateConnection3()
	{
		this.SeparateConnection(3);
	}

	/// <summary>
	/// Does nothing when the connection index is out of range.
	/// </summary>
	private void SeparateConnection(int index)
	{
		if (this.connectedTransforms.Length > index)
		{
			for (int i = 0; i < this.connectedTransforms[index].baseBlocks.Length; i++)
			{
				this.SetBlock(this.connectedTransforms[index].baseBlocks[i], 0);
			}
		}
	}

	/// <summary>
	/// Clears locks and constraints and keeps the body kinematic for now; the force range is read
	/// from the static explosion settings at this moment, so callers set them first.
	/// </summary>
	public void AddPhysics()
	{
		this.lockToParent = false;
		if (this.thisRigidbody == null)
		{
			this.thisRigidbody = base.GetComponent<Rigidbody>();
		}
		this.thisRigidbody.constraints = RigidbodyConstraints.None;
		this.thisRigidbody.isKinematic = true;
		this.thisRigidbody.useGravity = true;
		base.StartCoroutine(this.SetNotKinematic(UnityEngine.Random.Range(VoxelObject.ExplosionForceMin, VoxelObject.ExplosionForceMax), VoxelObject.ExplosionPosition, VoxelObject.ExplosionRadius, VoxelObject.ExplosionUpwardsModifier));
	}

	/// <summary>
	/// Waits one fixed step, then makes the body dynamic unless it was stuck in between. A random t
	/// scales the force towards 20% by t squared: force 500 with t 0.5 gives 500 + (100 - 500) *
	/// 0.25 = 400.
	/// </summary>
	private IEnumerator SetNotKinematic(float explosionForce, Vector3 explosionPosition, float explosionRadius, float explosionUpwardsModifier)
	{
		yield return new WaitForFixedUpdate();
		if (!this.stuck && this.thisRigidbody != null)
		{
			this.thisRigidbody.isKinematic = false;
			if (explosionForce > 0f)
			{
				float t = UnityEngine.Random.value;
				float appliedForce = Mathf.LerpUnclamped(explosionForce, explosionForce * 0.2f, t * t);
				this.thisRigidbody.AddExplosionForce(appliedForce, explosionPosition, explosionRadius, explosionUpwardsModifier);
			}
		}
		yield break;
	}

	/// <summary>
	/// After time seconds, moves this object and its voxel extras to the ignore-others layer.
	/// </summary>
	public void IgnoreOthers(float time)
	{
		base.StartCoroutine(this.IgnoreOthersRoutine(time));
	}

	private IEnumerator IgnoreOthersRoutine(float time)
	{
		while (time > 0f)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		base.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
		if (this.extraObjectInstances != null)
		{
			int numInstances = this.extraObjectInstances.Count;
			for (int i = 0; i < numInstances; i++)
			{
				if (this.extraObjectInstances[i])
				{
					VoxelObject extraVoxelObject = this.extraObjectInstances[i].GetComponent<VoxelObject>();
					if (extraVoxelObject)
					{
						extraVoxelObject.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Replaces the target's data with the source mesh's vertices, normals, colours, tangents, UVs
	/// and triangles, then puts voxelMesh on the filter and collider; PrepareVoxelObject passes
	/// voxelMesh as the target.
	/// </summary>
	private void CopyVoxelMesh(Mesh from, Mesh to)
	{
		from.vertexCount.ToString();
		to.Clear(false);
		to.MarkDynamic();
		to.vertices = from.vertices;
		to.normals = from.normals;
		to.colors = from.colors;
		to.tangents = from.tangents;
		to.uv = from.uv;
		to.uv2 = from.uv2;
		to.triangles = from.triangles;
		this.thisMeshFilter.sharedMesh = this.voxelMesh;
		if (this.thisMeshCollider)
		{
			this.thisMeshCollider.sharedMesh = this.voxelMesh;
			this.thisMeshCollider.convex = false;
			this.thisMeshCollider.convex = true;
		}
	}

	/// <summary>
	/// Returns the point of the triangle nearest to sourcePosition, written as v0 + s * e0 + t *
	/// e1. It minimises squared distance over s and t, then clamps to the edge or corner nearest
	/// the point when the free minimum lies outside. The result lives in a per-instance buffer that
	/// the next call overwrites.
	/// </summary>
	private float[] ClosesPointOnTriangle(Vector3[] triangle, Vector3 sourcePosition)
	{
		float edge0X = triangle[1].x - triangle[0].x;
		float edge0Y = triangle[1].y - triangle[0].y;
		float edge0Z = triangle[1].z - triangle[0].z;
		float edge1X = triangle[2].x - triangle[0].x;
		float edge1Y = triangle[2].y - triangle[0].y;
		float edge1Z = triangle[2].z - triangle[0].z;
		float toV0X = triangle[0].x - sourcePosition.x;
		float toV0Y = triangle[0].y - sourcePosition.y;
		float toV0Z = triangle[0].z - sourcePosition.z;
		float edge0LengthSqr = edge0X * edge0X + edge0Y * edge0Y + edge0Z * edge0Z;
		float edgeDot = edge0X * edge1X + edge0Y * edge1Y + edge0Z * edge1Z;
		float edge1LengthSqr = edge1X * edge1X + edge1Y * edge1Y + edge1Z * edge1Z;
		float edge0DotToV0 = edge0X * toV0X + edge0Y * toV0Y + edge0Z * toV0Z;
		float edge1DotToV0 = edge1X * toV0X + edge1Y * toV0Y + edge1Z * toV0Z;
		// det is the squared area term of the edges; s and t are scaled by it until the inside
		// case divides by it.
		float det = edge0LengthSqr * edge1LengthSqr - edgeDot * edgeDot;
		float s = edgeDot * edge1DotToV0 - edge1LengthSqr * edge0DotToV0;
		float t = edgeDot * edge0DotToV0 - edge0LengthSqr * edge1DotToV0;
		// s + t below det with both non-negative means the closest point is inside; negative s or
		// t points at the v0 to v2 or v0 to v1 edge.
		if (s + t < det)
		{
			if (s < 0f)
			{
				if (t < 0f)
				{
					if (edge0DotToV0 < 0f)
					{
						s = Mathf.Clamp01(-edge0DotToV0 / edge0LengthSqr);
						t = 0f;
					}
					else
					{
						s = 0f;
						t = Mathf.Clamp01(-edge1DotToV0 / edge1LengthSqr);
					}
				}
				else
				{
					s = 0f;
					t = Mathf.Clamp01(-edge1DotToV0 / edge1LengthSqr);
				}
			}
			else if (t < 0f)
			{
				s = Mathf.Clamp01(-edge0DotToV0 / edge0LengthSqr);
				t = 0f;
			}
			else
			{
				float invDet = 1f / det;
				s *= invDet;
				t *= invDet;
			}
		}
		else if (s < 0f)
		{
			// Beyond the far edge and on the negative s side: the closest point is on the v1 to v2
			// edge or on the v0 to v2 edge.
			float gradSAtV2 = edgeDot + edge0DotToV0;
			float gradTAtV2 = edge1LengthSqr + edge1DotToV0;
			if (gradTAtV2 > gradSAtV2)
			{
				float numer = gradTAtV2 - gradSAtV2;
				float denom = edge0LengthSqr - 2f * edgeDot + edge1LengthSqr;
				s = Mathf.Clamp01(numer / denom);
				t = 1f - s;
			}
			else
			{
				t = Mathf.Clamp01(-edge1DotToV0 / edge1LengthSqr);
				s = 0f;
			}
		}
		else if (t < 0f)
		{
			// Beyond the far edge with negative t: compare the v1 to v2 edge with the v0 to v1
			// edge.
			if (edge0LengthSqr + edge0DotToV0 > edgeDot + edge1DotToV0)
			{
				float numer = edge1LengthSqr + edge1DotToV0 - edgeDot - edge0DotToV0;
				float denom = edge0LengthSqr - 2f * edgeDot + edge1LengthSqr;
				s = Mathf.Clamp01(numer / denom);
				t = 1f - s;
			}
			else
			{
				s = Mathf.Clamp01(-edge1DotToV0 / edge1LengthSqr);
				t = 0f;
			}
		}
		else
		{
			// Beyond the far edge only: project onto the v1 to v2 edge, with s + t = 1.
			float numer = edge1LengthSqr + edge1DotToV0 - edgeDot - edge0DotToV0;
			float denom = edge0LengthSqr - 2f * edgeDot + edge1LengthSqr;
			s = Mathf.Clamp01(numer / denom);
			t = 1f - s;
		}
		this.float3[0] = triangle[0].x + s * edge0X + t * edge1X;
		this.float3[1] = triangle[0].y + s * edge0Y + t * edge1Y;
		this.float3[2] = triangle[0].z + s * edge0Z + t * edge1Z;
		return this.float3;
	}

	/// <summary>
	/// Tuning for bounceBack objects; SetBlock reads the missing-block limit.
	/// </summary>
	public float bounceBackTime = 0.2f;

	public int bounceBackMaxMissingBlocksAtOnce = 10;

	/// <summary>
	/// When on, CreateFromMesh fits the grid to the base mesh; SplitChunkIntoNewObject clears it on
	/// the source.
	/// </summary>
	public bool useParentsMesh = true;

	/// <summary>
	/// Grid size in blocks; SetupBlockArray derives every stride and length from these.
	/// </summary>
	public int width = 20;

	public int depth = 20;

	public int height = 20;

	public float blockSize = 0.1f;

	/// <summary>
	/// Replaced by PrepareVoxelObject with the squared half-block diagonal.
	/// </summary>
	private float halfBlockSizeSqr = 0.1f;

	public float xLength = 1f;

	public float yLength = 1f;

	public float zLength = 1f;

	/// <summary>
	/// Selects the default layout in InitBlocks and the merge rule in SeparateChunks.
	/// </summary>
	public VoxelObject.InternalStructure internalStructure = VoxelObject.InternalStructure.NonHuman;

	/// <summary>
	/// 7 equals VoxelType_BoxingBag; NonHuman layouts fill every cell with this type.
	/// </summary>
	public byte nonHumanVoxelType = 7;

	/// <summary>
	/// -1 gives the object its own mesh; 0 to 10 index the shared mesh tables.
	/// </summary>
	public int commonVoxelType = -1;

	/// <summary>
	/// Six per-face entries, one for each cube face.
	/// </summary>
	public Vector2[] uvOffsets = new Vector2[6];

	public Vector2[] uvMultipliers = new Vector2[]
	{
		new Vector2(1f, 1f),
		new Vector2(1f, 1f),
		new Vector2(1f, 1f),
		new Vector2(1f, 1f),
		new Vector2(1f, 1f),
		new Vector2(1f, 1f)
	};

	/// <summary>
	/// When on, Init fills blocks from internalStructure.
	/// </summary>
	public bool initBlocks = true;

	/// <summary>
	/// Block indices that hold the object to its connections; the default single entry is index 0.
	/// </summary>
	public int[] baseBlocks = new int[1];

	public bool isConnected = true;

	/// <summary>
	/// Reused neighbour buffer for IsBlockTouchingAir.
	/// </summary>
	private ushort[] surroundingBlocks = new ushort[6];

	/// <summary>
	/// Makes the first Recreate set always queue the object.
	/// </summary>
	private bool firstRecreate = true;

	/// <summary>
	/// Freezes the rigidbody in Init; AddPhysics and DisconnectAndAddPhysics clear it.
	/// </summary>
	public bool lockToParent = true;

	/// <summary>
	/// Reusable result buffer for BlocksNearTriangles, grown as needed.
	/// </summary>
	private int[] hitBlocksCache = new int[512];

	private Vector3[] tri1 = new Vector3[3];

	private Vector3[] tri2 = new Vector3[3];

	private float[] float3 = new float[3];

	/// <summary>
	/// Force needed to remove each block type, indexed by type: skin and flesh 1, bone 4, brain
	/// 0.4, hair 0.05.
	/// </summary>
	public static float[] VoxelStrengths = new float[]
	{
		0f,
		1f,
		1f,
		4f,
		0.4f,
		0.05f,
		100f,
		0.03f
	};

	/// <summary>
	/// Reduction of block strength per effect, indexed by effect: bruise, blood bruise and burn
	/// each take off 0.5.
	/// </summary>
	public static float[] VoxelEffectSubtractStrengths = new float[]
	{
		0f,
		0f,
		0.5f,
		0.5f,
		0.5f
	};

	/// <summary>
	/// Set while creating child voxel objects so their OnEnable skips Init.
	/// </summary>
	public static bool InEnemyCreator = false;

	/// <summary>
	/// With InEnemyCreator, makes OnEnable prepare the new object as a ragdoll copy.
	/// </summary>
	public static bool CreatingFromRagdoll = false;

	public static bool GlobalsInitialised = false;

	private static int vertIndex = 0;

	private static int indexIndex = 0;

	private static Vector3 tempVec2 = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Colour tables indexed by block type; each holds eight entries to match NumBlockTypes.
	/// </summary>
	public static Color[] blockColours = new Color[]
	{
		new Color(0f, 0f, 0f, 1f),
		new Color(1f, 1f, 1f, 1f),
		new Color32(60, 16, 0, 0),
		new Color32(byte.MaxValue, 251, 238, 0),
		new Color32(170, 52, 80, 0),
		new Color32(8, 5, 5, 0),
		new Color32(0, 0, 0, 0),
		new Color32(214, 35, 33, 0)
	};

	public static Color[] blockColoursMin = new Color[]
	{
		new Color(0f, 0f, 0f, 1f),
		new Color(1f, 1f, 1f, 1f),
		new Color32(110, 16, 0, 0),
		new Color32(byte.MaxValue, 251, 238, 0),
		new Color32(170, 52, 80, 0),
		new Color32(3, 2, 2, 0),
		new Color32(0, 0, 0, 0),
		new Color32(214, 35, 33, 0)
	};

	public static Color[] blockColoursMax = new Color[]
	{
		new Color(0f, 0f, 0f, 1f),
		new Color(1f, 1f, 1f, 1f),
		new Color32(130, 16, 0, 0),
		new Color32(byte.MaxValue, 251, 238, 0),
		new Color32(184, 61, 91, 0),
		new Color32(8, 7, 7, 0),
		new Color32(0, 0, 0, 0),
		new Color32(214, 35, 33, 0)
	};

	public static Vector2[] blockSpecGloss = new Vector2[]
	{
		new Vector2(0f, 0f),
		new Vector2(0.05f, 0.0001f),
		new Vector2(0.2f, 0.7f),
		new Vector2(0.2f, 0f),
		new Vector2(0.2f, 0.4f),
		new Vector2(0.05f, 0.1f),
		new Vector2(0f, 0f),
		new Vector2(0.01f, 0.01f)
	};

	/// <summary>
	/// Colour range and spec/gloss used for every block while OverrideColour is on.
	/// </summary>
	public static Color superHotColourMin = new Color(0.8f, 0f, 0f, 1f);

	public static Color superHotColourMax = new Color(1f, 0f, 0f, 1f);

	public static Vector2 superHotSpecGloss = new Vector2(0.1f, 0.95f);

	/// <summary>
	/// Eight entries, one per block type.
	/// </summary>
	public static float[] effectBlendAmount = new float[]
	{
		0.9f,
		0.9f,
		0.9f,
		0.9f,
		0.9f,
		0.2f,
		0.9f,
		0f
	};

	/// <summary>
	/// Effect tables indexed by effect; each holds five entries to match NumEffectTypes.
	/// </summary>
	public static Color[] effectColoursMin = new Color[]
	{
		new Color(0f, 0f, 0f, 0f),
		new Color(1f, 0f, 0f, 0f),
		new Color(0.15f, 0f, 0.1f, 0f),
		new Color(0.85f, 0f, 0.05f, 0f),
		new Color(0.4f, 0.3f, 0.3f, 0f)
	};

	public static Color[] effectColoursMax = new Color[]
	{
		new Color(0f, 0f, 0f, 0f),
		new Color(1f, 0f, 0f, 0f),
		new Color(0.5f, 0.1f, 0.4f, 0f),
		new Color(1f, 0.1f, 0.3f, 0f),
		new Color(0.5f, 0.4f, 0.4f, 0f)
	};

	public static Vector2[] effectSpecGloss = new Vector2[]
	{
		new Vector2(0f, 0f),
		new Vector2(0.2f, 0.87f),
		new Vector2(0.15f, 0.05f),
		new Vector2(0.19f, 0.8f),
		new Vector2(0.15f, 0.05f)
	};

	/// <summary>
	/// Shared mesh per common type and whether it has been built; RunCreateMesh builds each one
	/// once.
	/// </summary>
	public static Mesh[] CommonVoxelTypeMeshes = new Mesh[MaxCommonVoxelTypeMeshes];

	public static bool[] CommonVoxelTypeMeshesCreated = new bool[MaxCommonVoxelTypeMeshes];

	public static bool DontAddToNetObjectManager = false;

	/// <summary>
	/// Makes PrepareVoxelObject copy the filter's current mesh into the new voxel mesh.
	/// </summary>
	public static bool CopyFromExistingMesh = false;

	private static int _GlossinessID = 0;

	private static int _SpecColorID = 0;

	/// <summary>
	/// Rebuild queue drained each frame by LateUpdateVoxelObjects, and a reusable list for the
	/// entries carried over.
	/// </summary>
	private static List<VoxelObject> VoxelObjectsToRecreate = new List<VoxelObject>();

	private static List<VoxelObject> VoxelObjectsToRecreateAlt = new List<VoxelObject>();

	/// <summary>
	/// Static scratch groups for chunk grouping; CheckForDisconnectedChunks and DoExplodeIntoChunks
	/// clear and refill it, so only one grouping pass can use it at a time.
	/// </summary>
	private static List<VoxelObject.BlockChunk> blockGroups = new List<VoxelObject.BlockChunk>(5);

	/// <summary>
	/// Pool of chunks returned after use, so their large block arrays are reused.
	/// </summary>
	private static Queue<VoxelObject.BlockChunk> BlockGroupsCache = new Queue<VoxelObject.BlockChunk>(30);

	/// <summary>
	/// Noise source for explosion chunks, sampled at world-offset block positions.
	/// </summary>
	private static Voronoi voronoi = new Voronoi();

	/// <summary>
	/// Maps each noise value to its chunk index during one explosion.
	/// </summary>
	private static Dictionary<double, int> voronoiGroups = new Dictionary<double, int>(50);

	/// <summary>
	/// Switches block colour and spec/gloss lookups to the override values.
	/// </summary>
	private static bool OverrideColour = false;

	private static bool OverrideToNotSkin = false;

	private static bool OverrideToNotFlesh = false;

	private static bool OverrideBlockType = false;

	private static byte OverrideToBlockType = 4;

	private static Color OverrideColourMin = VoxelObject.superHotColourMin;

	private static Color OverrideColourMax = VoxelObject.superHotColourMax;

	private static Vector2 OverrideSpecGloss = VoxelObject.superHotSpecGloss;

	/// <summary>
	/// Shared result buffer of BlocksNearLine, created on first use.
	/// </summary>
	private static int[] bnlReturnBlocks = null;

	public static bool ChunksHaveGetNoParent = false;

	/// <summary>
	/// Explosion settings read by AddPhysics when pieces get physics; only DoExplodeIntoChunks sets
	/// a non-zero force, and it resets it afterwards.
	/// </summary>
	public static float ExplosionForceMin = 0f;

	public static float ExplosionForceMax = 0f;

	public static Vector3 ExplosionPosition = default(Vector3);

	public static float ExplosionRadius = 2f;

	public static float ExplosionUpwardsModifier = 0f;

	/// <summary>
	/// Default layouts read one character per block at the same flat index as blocks, so each is
	/// meant for one grid size and must cover every index.
	/// </summary>
	private static string headStructure = "SSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFFFFFFFFSSFFBBBBFFSSFFBBBBBFSSFFBBBBBFSSFFBBBBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFBBBBBBFSSFBBBBBBFSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSFBBBBBBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBFBBFSSFBPPPPBFSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBBBBFSSFBPPPPBFSSBPPPPPPBSBBPPPPPPBSBBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBBBBFSSFBPPPPBFSSBPPPPPPBSBBPPPPPPBSBBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBFBBFSSFBPPPPBFSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSFBBBBBBFSSFBBBBBBFSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSFBBBBBBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFFFFFFFFSSFFBBBBFFSSFFBBBBBFSSFFBBBBBFSSFFBBBBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSS";

	private static string bodyStructure = "SSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSS";

	private static string bodyBigManStructure = "EEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSS";

	private static string bodyMusclesStructure = "EEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSS";

	private static string hipsStructure = "SSSSSSSSSSSSSSSBBSSBSSSSSSSBBSSBSSSSSSSSBSSBSSSSSSSSBBSBBSSSSSSSBBSBBSSSSSSSBSSBSSSSSSSBBSSBSSSSSSSBBSSBSSSSSSSSSSSSSSSS";

	private static string afroStructure = "EEEEEEEEEEEEEEEEEEEEEEEEEEEHHEEEEEEEEEHHHHHEEEEEEHHHHHHEEEEEEHHHHHHHHHEEEHHHHHHHHHHEEEHHHHHHHHHEEEEHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEHHHEEEEEEEEEHHHEEHHEEEEHHHHHHHEEEEEHHHHHHHEEEEEHHHHHHHHHHEEHHHHHHHHHHHEHHHHHHHHHHHEHHHHHHHHHHHEEHHHHHHHHHEEEEEEEEEEEEEEHHHHEEEEEEEEHHHHEEEEEEEEHHHHEEHHHEEHHHHHHHHHEEEHHHHHHHHHHHEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEEHHHHHHHHEEEHEEEEEEEEEEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHHHHEEEEEEEEHHHHEEEEEEEEHHHHEEHHHEEHHHHHHHHHEEEHHHHHHHHHHHEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEEHHHHHHHHEEEEEEEEEEEEEEEEHHHEEEEEEEEEHHHEEHHEEEEHHHHHHHEEEEEHHHHHHHEEEEEHHHHHHHHHHEEHHHHHHHHHHHEHHHHHHHHHHHEHHHHHHHHHHHEEHHHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEHHEEEEEEEEEHHHHHEEEEEEHHHHHHEEEEEEHHHHHHHHHEEEHHHHHHHHHHEEEHHHHHHHHHEEEEHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEE";

	private static string bigBeardStructure = "EEEEEEEEEEEEEEEEHEHHEHEEEEEEEEHEEHEEHHEHHEEHEEHEEEEHEEHEEHHEHHEHHHEHHEHEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHHHHHHHHEHHEEEHEEHHEHHEHHHHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEEEEHEEHEEHHEHHEHHHEHHEHEEEEEEEHEEHEEHHEHHEEHEEHEEEEEEEEEEEEEEEEEHEHHEHEE";

	/// <summary>
	/// One link between this grid and a joint or child transform: the base blocks that hold it,
	/// whether it is cut, and cached components of the linked transform and joint bone.
	/// </summary>
	[Serializable]
	public struct ConnectedTransform
	{
		/// <summary>
		/// Caches the voxel object and renderer of the linked transform, its RendererParent, and
		/// the joint bone's voxel object and renderer.
		/// </summary>
		public void Setup()
		{
			if (connectedTransform)
			{
				connectedTransformVoxelObject = connectedTransform.GetComponent<VoxelObject>();
				connectedTransformRenderer = connectedTransform.GetComponent<Renderer>();
				if (connectedTransformRenderer)
				{
					connectedTransformRendererRendererParent = connectedTransformRenderer.GetComponent<RendererParent>();
				}
			}
			if (jointBone)
			{
				jointBoneVoxelObject = jointBone.GetComponent<VoxelObject>();
				jointBoneRenderer = jointBone.GetComponent<Renderer>();
			}
		}

		public int[] baseBlocks;

		public Transform connectedTransform;

		public Transform jointBone;

		public bool disconnected;

		public bool isAttachPoint;

		public VoxelObject connectedTransformVoxelObject;

		public Renderer connectedTransformRenderer;

		public RendererParent connectedTransformRendererRendererParent;

		public VoxelObject jointBoneVoxelObject;

		public Renderer jointBoneRenderer;
	}

	/// <summary>
	/// Pooled group of block indices built during grouping, with the base blocks and connection
	/// indices it holds.
	/// </summary>
	private class BlockChunk
	{
		public BlockChunk()
		{
		}

		/// <summary>
		/// Allocates the block array once and resets the rest, so a chunk from the pool starts
		/// empty.
		/// </summary>
		public void Init()
		{
			if (this.blocks == null)
			{
				this.blocks = new int[MaxBlocksInObject];
			}
			this.numBlocks = 0;
			this.baseBlocks.Clear();
			this.connections.Clear();
			this.hasAttachPoint = false;
			this.deleteMe = false;
		}

		/// <summary>
		/// Appends without a bounds check; a chunk can never hold more than MaxBlocksInObject
		/// blocks.
		/// </summary>
		public void BlocksAdd(int add)
		{
			this.blocks[this.numBlocks] = add;
			this.numBlocks++;
		}

		/// <summary>
		/// Appends the first addAmount entries of another chunk's blocks.
		/// </summary>
		public void BlocksAddRange(int[] addBlocks, int addAmount)
		{
			Array.Copy(addBlocks, 0, this.blocks, this.numBlocks, addAmount);
			this.numBlocks += addAmount;
		}

		/// <summary>
		/// Fixed capacity of every chunk's block array.
		/// </summary>
		public const int MaxBlocksInObject = 1848;

		public int[] blocks;

		public int numBlocks;

		public List<int> baseBlocks = new List<int>(10);

		public List<int> connections = new List<int>(4);

		public bool hasAttachPoint = false;

		public bool deleteMe = false;
	}

	/// <summary>
	/// Default block layouts for InitBlocks; LimbZUpCapTop and LimbXUpCapTop have no case there and
	/// become all skin.
	/// </summary>
	public enum InternalStructure
	{
		Head,
		LimbZUp,
		LimbYUp,
		LimbZUpCapTop,
		LimbXUpCapTop,
		Body,
		Hips,
		FleshOnly,
		SkinOnly,
		Afro,
		NonHuman,
		BodyBigMan,
		BodyMuscles,
		BigBeard
	}
}
