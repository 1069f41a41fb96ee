/*
 * Part of the EntityManager MonoBehaviour: it holds the prefabs, effect objects, materials and
 * asset references assigned in the inspector, and static shortcuts to the main player that any
 * code can read. It also keeps the shared "everyone is angry" combat flag. The host changes it
 * through the property setter, and clients receive it through SetEveryoneIsAngryForClient.
 * LoadRandomFace can build an extra enemy appearance from image files found on disk, and
 * UnloadRandomFace destroys what it created. Awake sets the static Instance first, runs the
 * lookup-table builders, and then copies the enemy prefabs and indexes the weapon asset references
 * by GUID.
 */
using System.IO;
using System;
using Rewired;
using UnityEngine;
using UnityEngine.AI;
using FMODUnity;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using Unity.Mathematics;

public partial class EntityManager : MonoBehaviour {

	/// <summary>
	/// Resource paths for networked enemy objects, all under the NetObjects folder. The first three
	/// sit directly in it; the rest are in its Enemies subfolder.
	/// </summary>
	private const string NetObjectEnemy1 = "NetObjects/Biker1";
	private const string NetObjectEnemy1Muscles = "NetObjects/Biker1-Muscles";
	private const string NetObjectEnemy1BigGuy = "NetObjects/Biker1-BigGuy";
	private const string NetObjectTentacleMutant = "NetObjects/Enemies/TentacleMutant";
	private const string NetObjectTentacleMutantFlip = "NetObjects/Enemies/TentacleMutantFlip";
	private const string NetObjectCrystalCrab = "NetObjects/Enemies/CrystalCrab";
	private const string NetObjectCrystalEntity = "NetObjects/Enemies/CrystalEntity";
	private const string NetObjectLeaper = "NetObjects/Enemies/Leaper";
	private const string NetObjectPegLeg = "NetObjects/Enemies/PiratePegLeg";
	private const string NetObjectHookHand = "NetObjects/Enemies/PirateHookHand";
	private const string NetObjectFloatingHead = "NetObjects/Enemies/FloatingHead";
	private const string NetObjectZombie = "NetObjects/Enemies/Zombie";
	private const string NetObjectZombieFast = "NetObjects/Enemies/ZombieFast";
	private const string NetObjectStatue = "NetObjects/Enemies/Statue";
	private const string NetObjectTeleporter = "NetObjects/Enemies/Teleporter";
	private const string NetObjectCharger = "NetObjects/Enemies/Charger";
	private const string NetObjectInterceptor = "NetObjects/Enemies/Interceptor";
	private const string NetObjectGiantMage = "NetObjects/Enemies/GiantMage";
	private const string NetObjectBoreWorm = "NetObjects/Enemies/BoreWorm";
	private const string NetObjectMinion = "NetObjects/Enemies/Minion";
	private const string NetObjectCrystalCrabBlue = "NetObjects/Enemies/CrystalCrabBlue";
	private const string NetObjectBossNecromancer = "NetObjects/Enemies/BossNecromancer";
	private const string NetObjectBossNecromancerNoHelmet = "NetObjects/Enemies/BossNecromancerNoHelmet";
	private const string NetObjectBossTrickster = "NetObjects/Enemies/BossTrickster";
	private const string NetObjectBossTheEnd = "NetObjects/Enemies/BossTheEnd";
	private const string NetObjectShardLordCrystalCrab = "NetObjects/Enemies/ShardLordCrystalCrab";
	private const string NetObjectTentacleBossMelee = "NetObjects/Enemies/TentacleBossMelee";
	private const string NetObjectTentacleBossRanged = "NetObjects/Enemies/TentacleBossRanged";
	private const string NetObjectShardLordHuman = "NetObjects/Enemies/ShardLordHuman";
	private const string NetObjectShardLordMinion = "NetObjects/Enemies/ShardLordMinion";
	private const string NetObjectShardLordTeleporter = "NetObjects/Enemies/ShardLordTeleporter";
	private const string NetObjectShardLordTeleporterFake = "NetObjects/Enemies/ShardLordTeleporterFake";
	private const string NetObjectShardLordGiantMage = "NetObjects/Enemies/ShardLordGiantMage";
	private const string NetObjectShardLordStatue = "NetObjects/Enemies/ShardLordStatue";
	private const string NetObjectGoldenGloves = "NetObjects/Enemies/GoldenGloves";
	private const string NetObjectHydra = "NetObjects/Enemies/Hydra";
	private const string NetObjectBeneathHuman = "NetObjects/Enemies/Biker1-Beneath";
	private const string NetObjectGremlin = "NetObjects/Enemies/Gremlin";
	private const string NetObjectObserver = "NetObjects/Enemies/Observer";
	private const string NetObjectSkeleton = "NetObjects/Enemies/Skeleton";
	private const string NetObjectSkeletonDark = "NetObjects/Enemies/SkeletonDark";

	/// <summary>
	/// Filled in Awake by Shader.PropertyToID("_Intensity"), so it holds 0 until an EntityManager
	/// has woken.
	/// </summary>
	public static int ShaderID_Intensity;

    /// <summary>
    /// Static player shortcuts shared by every caller. Read the position through
    /// MainPlayerTransformPosition, which copes with a missing transform.
    /// </summary>
    public static PTTRPlayer MainPlayer;

    public static Transform MainPlayerTransform;

	public static Collider MainPlayerCollider;
	/// <summary>
	/// Uses Unity's overloaded bool test, so a transform that was never set or has been destroyed
	/// yields PrideTor.Vector3Zero instead of throwing.
	/// </summary>
	public static Vector3 MainPlayerTransformPosition
	{
		get
		{
			if (!MainPlayerTransform)
			{
				return PrideTor.Vector3Zero;
			}
			return MainPlayerTransform.position;
		}
	}
	/// <summary>
	/// Compares squared distances to avoid a square root, and the test is strict. For example, a
	/// point 3,4 units away (squared distance 25) passes with sqrDist 26 but fails with 25. With no
	/// player, distance is measured from PrideTor.Vector3Zero.
	/// </summary>
	public static bool WithinSqrDistanceFromMainPlayer(Vector3 pos, float sqrDist)
	{
		return PrideTor.DistanceSqr(pos, MainPlayerTransformPosition) < sqrDist;
	}

	/// <summary>
	/// Combat flag backed by EveryoneIsAngryVal. Writes are ignored unless this is single player or
	/// the host, so clients must use SetEveryoneIsAngryForClient.
	/// </summary>
	public static bool EveryoneIsAngry
	{
        get
        {
            return EveryoneIsAngryVal;
        }
        set
        {
			if (NetworkManager.IsSinglePlayerOrHost)
            {
                // Computed before the assignment so the host only calls MatchInfoSync on a real
                // change. Setting the same value again sends nothing.
                bool changed = value != EveryoneIsAngryVal;
                EveryoneIsAngryVal = value;
                // In single player nothing is sent; the value is only stored.
                if (NetworkManager.IsMultiplayerAndHost && changed)
                {
                    NetSceneManager.Instance.MatchInfoSync();
                }
			}
		}
    }

	/// <summary>
	/// Client path: it stores the value with no host check. Only a false-to-true transition counts
	/// as combat starting. Then it re-enables collisions between the two unused-weapon layers and
	/// the voxel object layer, and switches music to Combat outside the Beneath. Setting true
	/// twice, or going back to false, only stores the value. The host setter above stores its value
	/// without any of these side effects.
	/// </summary>
	public static void SetEveryoneIsAngryForClient(bool value)
	{
		bool prevVal = EveryoneIsAngryVal;
		EveryoneIsAngryVal = value;
		if (!prevVal && value)
		{
			Debug.Log("Combat Started");
			Physics.IgnoreLayerCollision(LayerManager.UnusedWeaponLayer, LayerManager.VoxelObjectLayer, false);
			Physics.IgnoreLayerCollision(LayerManager.UnusedWeaponCollidableLayer, LayerManager.VoxelObjectLayer, false);
			if (!GameManager.IsBeneath)
			{
				LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
			}
		}
	}

	/// <summary>
	/// Plain wrapper around the _allowRandomFace field, with no extra logic in either accessor.
	/// </summary>
	public static bool allowRandomFace { get { return _allowRandomFace;  } set { _allowRandomFace = value; } }

	/// <summary>
	/// Always creates eight materials and the custom appearance, even when no images are found.
	/// That is why UnloadRandomFace must run afterwards to free them. The overrides are only filled
	/// in, and hasRandomFace set, when the head, normal, angry, wince and pain images all loaded,
	/// plus at least one of dead and blink.
	/// </summary>
	public static void LoadRandomFace(Shader standardHeadShader, Shader standardBodyShader, Shader standardBodyNonVoxelShader)
    {
		randomFaceHeadMaterial = new Material(standardHeadShader);
		randomFaceAngryMaterial = new Material(standardHeadShader);
		randomFaceBlinkMaterial = new Material(standardHeadShader);
		randomFaceWinceMaterial = new Material(standardHeadShader);
		randomFacePainMaterial = new Material(standardHeadShader);
		randomFaceDeadMaterial = new Material(standardHeadShader);
		randomFaceBodyMaterial = new Material(standardBodyShader);
		randomFaceBodyNonVoxelMaterial = new Material(standardBodyNonVoxelShader);
		randomFaceAppearance = ScriptableObject.CreateInstance<EnemyAppearance>();
		randomFaceAppearance.name = "RandomFaceAppearance";
		randomFaceAppearance.isCustom = true;
		// One slot per expression. Each stays null until a file with the matching suffix decodes
		// successfully.
		Texture2D randomFaceHeadTexture = null;
		Texture2D randomFaceHeadTextureNormal = null;
		Texture2D randomFaceAngryTexture = null;
		Texture2D randomFaceDeadTexture = null;
		Texture2D randomFaceBlinkTexture = null;
		Texture2D randomFaceWinceTexture = null;
		Texture2D randomFacePainTexture = null;
		Texture2D randomFaceBodyTexture = null;
		// Tries two fixed folders in turn, then a PTTRRandomFace folder inside the user's
		// Documents. The first folder that exists is used. If none exists, the scan is skipped and
		// every texture stays null.
		string dir = "C:/PTTRRandomFace";
		if (!Directory.Exists(dir))
        {
			dir = "C:/Temp/PTTRRandomFace";
		}
		if (!Directory.Exists(dir))
		{
			dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PTTRRandomFace");
		}
		if (Directory.Exists(dir))
        {
			// The pattern lists both letter cases of png and jpg. The search itself is done by
			// SaveManager.GetAllFilesOfType.
			string[] allImages = SaveManager.GetAllFilesOfType(dir, "*.png|*.PNG|*.jpg|*.JPG");
			for (int i = 0, n = allImages.Length; i < n; i++)
            {
				// Only the lower-cased copy is used for suffix matching, so "Me_HEAD.PNG" counts
				// as a head image. The original path is still used for reading the bytes.
				string imagePath = allImages[i].ToLower();
				// Each slot keeps the first file that loads. Later files with the same suffix are
				// ignored once the slot is filled.
				if (randomFaceHeadTexture == null)
				{
					if (imagePath.EndsWith("_head.png") || imagePath.EndsWith("_head.jpg"))
                    {
						// The 2x2 size is only a placeholder: LoadImage replaces the texture's
						// size and contents with those of the decoded file.
						randomFaceHeadTexture = new Texture2D(2, 2);
                        if (!randomFaceHeadTexture.LoadImage(File.ReadAllBytes(allImages[i])))
                        {
							// If decoding fails, the slot is reset so a later file with the same
							// suffix can still fill it. The continue then skips the remaining
							// suffix checks for this file.
							randomFaceHeadTexture = null;
							continue;
						}
                    }
				}
				if (randomFaceHeadTextureNormal == null)
				{
					if (imagePath.EndsWith("_normal.png") || imagePath.EndsWith("_normal.jpg"))
					{
						randomFaceHeadTextureNormal = new Texture2D(2, 2);
						if (!randomFaceHeadTextureNormal.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceHeadTextureNormal = null;
							continue;
						}
					}
				}
				if (randomFaceAngryTexture == null)
				{
					if (imagePath.EndsWith("_angry.png") || imagePath.EndsWith("_angry.jpg"))
					{
						randomFaceAngryTexture = new Texture2D(2, 2);
						if (!randomFaceAngryTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceAngryTexture = null;
							continue;
						}
					}
				}
				if (randomFaceDeadTexture == null)
				{
					if (imagePath.EndsWith("_dead.png") || imagePath.EndsWith("_dead.jpg"))
					{
						randomFaceDeadTexture = new Texture2D(2, 2);
						if (!randomFaceDeadTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceDeadTexture = null;
							continue;
						}
					}
				}
				if (randomFaceBlinkTexture == null)
				{
					if (imagePath.EndsWith("_blink.png") || imagePath.EndsWith("_blink.jpg"))
					{
						randomFaceBlinkTexture = new Texture2D(2, 2);
						if (!randomFaceBlinkTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceBlinkTexture = null;
							continue;
						}
					}
				}
				if (randomFaceWinceTexture == null)
				{
					if (imagePath.EndsWith("_wince.png") || imagePath.EndsWith("_wince.jpg"))
					{
						randomFaceWinceTexture = new Texture2D(2, 2);
						if (!randomFaceWinceTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceWinceTexture = null;
							continue;
						}
					}
				}
				if (randomFacePainTexture == null)
				{
					if (imagePath.EndsWith("_pain.png") || imagePath.EndsWith("_pain.jpg"))
					{
						randomFacePainTexture = new Texture2D(2, 2);
						if (!randomFacePainTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFacePainTexture = null;
							continue;
						}
					}
				}
				if (randomFaceBodyTexture == null)
				{
					if (imagePath.EndsWith("_body.png") || imagePath.EndsWith("_body.jpg"))
					{
						randomFaceBodyTexture = new Texture2D(2, 2);
						if (!randomFaceBodyTexture.LoadImage(File.ReadAllBytes(allImages[i])))
						{
							randomFaceBodyTexture = null;
							continue;
						}
					}
				}
			}
        }
		// Dead and blink stand in for each other. For example, with only "x_dead.png" present,
		// blink reuses the dead texture. If both are missing, neither branch runs and the
		// completeness check below fails.
		if (randomFaceBlinkTexture == null && randomFaceDeadTexture != null)
		{
			randomFaceBlinkTexture = randomFaceDeadTexture;
		}
		else if (randomFaceDeadTexture == null && randomFaceBlinkTexture != null)
		{
			randomFaceDeadTexture = randomFaceBlinkTexture;
		}
		// The body texture is not required. If it is missing, the face overrides still apply, and
		// both body materials get a null _MainTex.
		if (randomFaceHeadTexture != null && randomFaceDeadTexture != null && randomFaceBlinkTexture != null 
			&& randomFaceHeadTextureNormal != null && randomFaceAngryTexture != null && randomFaceWinceTexture != null
			&& randomFacePainTexture != null)
        {
			hasRandomFace = true;
			// Every face material shares the head texture as _MainTex; what differs between them
			// is the texture in _DetailAlbedoMap. The base face material takes the "_normal" image
			// there.
			randomFaceHeadMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFaceHeadMaterial.SetTexture("_DetailAlbedoMap", randomFaceHeadTextureNormal);
			randomFaceAngryMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFaceAngryMaterial.SetTexture("_DetailAlbedoMap", randomFaceAngryTexture);
			randomFaceDeadMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFaceDeadMaterial.SetTexture("_DetailAlbedoMap", randomFaceDeadTexture);
			randomFaceBlinkMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFaceBlinkMaterial.SetTexture("_DetailAlbedoMap", randomFaceBlinkTexture);
			randomFaceWinceMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFaceWinceMaterial.SetTexture("_DetailAlbedoMap", randomFaceWinceTexture);
			randomFacePainMaterial.SetTexture("_MainTex", randomFaceHeadTexture);
			randomFacePainMaterial.SetTexture("_DetailAlbedoMap", randomFacePainTexture);
			randomFaceBodyMaterial.SetTexture("_MainTex", randomFaceBodyTexture);
			randomFaceBodyNonVoxelMaterial.SetTexture("_MainTex", randomFaceBodyTexture);
			// A single-element group array, so the appearance always offers exactly one set of
			// face materials.
			randomFaceAppearance.overrideHeadMaterial = new Enemy.HeadMaterialGroup[] { new Enemy.HeadMaterialGroup() { face = randomFaceHeadMaterial, faceMad = randomFaceAngryMaterial, faceBlink = randomFaceBlinkMaterial, faceDead = randomFaceDeadMaterial, faceWince = randomFaceWinceMaterial, facePain = randomFacePainMaterial } };
			randomFaceAppearance.overrideBodyMaterial = randomFaceBodyMaterial;
			randomFaceAppearance.overrideBodyMaterialNonVoxel = randomFaceBodyNonVoxelMaterial;
		}
	}
	/// <summary>
	/// Each object is destroyed only if it is still alive. The static fields keep their references
	/// afterwards, but Unity's bool test treats destroyed objects as false, so a second call does
	/// nothing.
	/// </summary>
	public static void UnloadRandomFace()
    {
		if (randomFaceHeadMaterial)
        {
			DestroyImmediate(randomFaceHeadMaterial);
        }
		if (randomFaceAngryMaterial)
		{
			DestroyImmediate(randomFaceAngryMaterial);
		}
		if (randomFaceDeadMaterial)
		{
			DestroyImmediate(randomFaceDeadMaterial);
		}
		if (randomFaceBlinkMaterial)
		{
			DestroyImmediate(randomFaceBlinkMaterial);
		}
		if (randomFaceWinceMaterial)
		{
			DestroyImmediate(randomFaceWinceMaterial);
		}
		if (randomFacePainMaterial)
		{
			DestroyImmediate(randomFacePainMaterial);
		}
		if (randomFaceBodyMaterial)
		{
			DestroyImmediate(randomFaceBodyMaterial);
		}
		if (randomFaceBodyNonVoxelMaterial)
		{
			DestroyImmediate(randomFaceBodyNonVoxelMaterial);
		}
		if (randomFaceAppearance)
        {
			DestroyImmediate(randomFaceAppearance);
        }
	}

    /// <summary>
    /// Timing is logged at the start and end. Instance and DecalMaterial are assigned before the
    /// Build and Create routines run, and the flash material and prefab copies are made after them.
    /// </summary>
    private void Awake()
    {
		Debug.Log(Time.realtimeSinceStartup.ToString() + " EntityManager.Awake start");
		Instance = this;
        DecalMaterial = this.decalMaterial;
        // Lookup tables are built here once, before any prefab or weapon indexing below.
        BuildCommonStringMap();
		BuildItemInfoMap();
		CreateCustomAppearances();
		BuildArrayNamesHashesArrays();
        HighlightLayer = LayerMask.NameToLayer("WeaponHighlight");
		ShaderID_Intensity = Shader.PropertyToID("_Intensity");
		// A new Material built from the asset, so later changes to SkeletonFlashMaterial at
		// runtime leave the project asset as it is.
		SkeletonFlashMaterial = new Material(skeletonFlashMat);
		// Guarantees one VoxelWeaponManager on this object without adding a second if one is
		// already attached.
		if (GetComponent<VoxelWeaponManager>() == null)
		{
			gameObject.AddComponent<VoxelWeaponManager>();
		}
		// Element-by-element copy into the non-serialized prefabs array. Replacing entries in
		// prefabs later leaves the inspector array enemyPrefabs unchanged.
		int numEnemyPrefabs = enemyPrefabs.Length;
		prefabs = new GameObject[numEnemyPrefabs];
		for (int i = 0; i < numEnemyPrefabs; i++)
		{
			prefabs[i] = enemyPrefabs[i];
		}
		// Maps each weapon AssetReference GUID to its position in weaponReferences, stored as a
		// short. For example, the third reference maps its GUID to 2.
		int numWeaponReferences = weaponReferences.Length;
		for (int j = 0; j < numWeaponReferences; j++)
		{
			weaponReferenceToIndex[weaponReferences[j].AssetGUID] = (short)j;
		}
		Debug.Log(Time.realtimeSinceStartup.ToString() + " EntityManager.Awake end");
	}


	/// <summary>
	/// The order of this array defines the indices stored in weaponReferenceToIndex during Awake.
	/// </summary>
	public AssetReference[] weaponReferences;

	/// <summary>
	/// Filled at runtime from enemyPrefabs, so it is never saved with the scene.
	/// </summary>
	[System.NonSerialized]
	public GameObject[] prefabs;
	public GameObject[] enemyPrefabs;

	/// <summary>
	/// Hit particle prefabs come in a default set plus Blue, Green and Orange variants. Each has
	/// minor and no-spray forms.
	/// </summary>
	public GameObject bluntHitParticles;
	public GameObject bluntHitMinorParticles;
	public GameObject bluntHitNoSprayParticles;

	public GameObject bluntHitMinorNoSprayParticles;

	public GameObject bluntHitParticlesBlue;
	public GameObject bluntHitMinorParticlesBlue;
	public GameObject bluntHitNoSprayParticlesBlue;

	public GameObject bluntHitMinorNoSprayParticlesBlue;
	public GameObject bluntHitParticlesGreen;

	public GameObject bluntHitMinorParticlesGreen;
	public GameObject bluntHitNoSprayParticlesGreen;

	public GameObject bluntHitMinorNoSprayParticlesGreen;
	public GameObject bluntHitParticlesOrange;

	public GameObject bluntHitMinorParticlesOrange;
	public GameObject bluntHitNoSprayParticlesOrange;

	public GameObject bluntHitMinorNoSprayParticlesOrange;

	/// <summary>
	/// Wide blood spurts in two shapes, each with the same colour variants as the hit particles.
	/// </summary>
	public GameObject bloodSpurtWide1;

	public GameObject bloodSpurtWide1Blue;

	public GameObject bloodSpurtWide1Green;

	public GameObject bloodSpurtWide1Orange;

	public GameObject bloodSpurtWide2;
	public GameObject bloodSpurtWide2Blue;
	public GameObject bloodSpurtWide2Green;

	public GameObject bloodSpurtWide2Orange;

	public GameObject mouthBloodParticles;

	public GameObject mouthBloodParticlesOrange;

	public GameObject mouthBloodParticlesBlack;

	/// <summary>
	/// Blood explosions for head and body, in plain and directional forms, repeated for each colour
	/// variant.
	/// </summary>
	public GameObject bloodExplosionHead;

	public GameObject bloodExplosion;

	public GameObject bloodExplosionHeadDirectional;

	public GameObject bloodExplosionDirectional;

	public GameObject bloodExplosionHeadBlue;

	public GameObject bloodExplosionBlue;

	public GameObject bloodExplosionHeadDirectionalBlue;

	public GameObject bloodExplosionDirectionalBlue;

	public GameObject bloodExplosionHeadGreen;

	public GameObject bloodExplosionGreen;

	public GameObject bloodExplosionHeadDirectionalGreen;

	public GameObject bloodExplosionDirectionalGreen;

	public GameObject bloodExplosionHeadOrange;

	public GameObject bloodExplosionOrange;

	public GameObject bloodExplosionHeadDirectionalOrange;

	public GameObject bloodExplosionDirectionalOrange;

	public GameObject gravestone;

	public Material blackMaterial;

    public GameObject enemyNavAgentPrefab;

    public GameObject consoleNoUserMenuObject;
    public GameObject consoleClearBeneathProgress;
    public GameObject pcBeneathSaveManagement;

    public GameObject generalExplosion;

	public GameObject pushEffect;
	public GameObject pushEffectClient;

	public GameObject pushEffectBig;
	public GameObject pushEffectClientBig;

	public GameObject smiteBeam;
	/// <summary>
	/// Effects held as AssetReference are Addressables entries, not prefabs loaded with the scene.
	/// </summary>
	public AssetReference ressurectEffectRef;
	public AssetReference ressurectEffectBigRef;
	public AssetReference ressurectSpawnEffectRef;

	public GameObject acidRain;

	public GameObject acidRainBig;

	public GameObject aoeEntangle;

	public GameObject aoeEntangleBig;

	public GameObject boreWormExplode;
	public GameObject boreWormExplodeSimple;
	public GameObject boreWormExplodeDirt;
	public GameObject boreWormExplodeSimpleDirt;

	public GameObject drain;
	public GameObject drainAOE;
	public GameObject heal;

	public GameObject healAOE;

	public GameObject healAOEPlus;

	public GameObject inTheZoneAOE;
	public GameObject damageTeleport;
	public GameObject damageTeleportWraith;
	public AssetReference damageTeleportExplosionRef;

	public GameObject stun;
	public GameObject stunnedEffect;
	public AssetReference teleporterExitEffectRef;
	public AssetReference teleporterEntryEffectRef;
	public AssetReference teleporterExitShardLordEffectRef;
	public AssetReference teleporterEntryShardLordEffectRef;
	public GameObject giantMagePortalBeamEffect;
	public GameObject giantMageSlamEffect;
	public GameObject tricksterSlamEffect;
	public GameObject vendingMachine;
	public GameObject vendingMachineFreebie;
	public GameObject giantMagePortalSky;
	public GameObject giantMagePortalSkyFriendly;
	public GameObject giantMagePortalGround;
	public GameObject warpOut;
	public GameObject warpIn;
	public GameObject destroyChestEffect;
	public GameObject itemPickupEffect;
	public GameObject explosionEffect;
	public GameObject explosionEffectNoDamage;
	public GameObject explosionEffectNoDamageRed;
	public AssetReference gremlinPortalRef;
	public GameObject entangleSpear;
	public GameObject lightBlastEffect;
	public GameObject lightBlastEffectBig;
	public GameObject deadPursuer;
	public GameObject meteor;
	public GameObject theEndExplosionEffect;
	public GameObject theEndSwordBeamEffect;
	public GameObject chunkBloodDrip;
	public GameObject chunkBloodDripGreen;
	public GameObject chunkBloodDripBlue;
	public GameObject chunkBloodDripOrange;
	public GameObject healFromDeath;
	public GameObject ironMaidenDeathEffect;
	public AssetReference classChangeEffectRef;
	public GameObject auraEffect;

	public GameObject thirdPersonPlayerModel;
	/// <summary>
	/// Impact effect arrays, one per surface or creature type.
	/// </summary>
	public GameObject[] impactEffect_Dirt;
	public GameObject[] impactEffect_Rock;
	public GameObject[] impactEffect_Generic;

	public GameObject[] impactEffect_Golem;

	public GameObject[] impactEffect_CrystalEntity;

	public GameObject[] impactEffect_Hydra;

	public GameObject[] impactEffect_BloodSplatter;

	public GameObject[] impactEffect_MouthBlood;

	public GameObject[] impactEffect_Bone;

	public GameObject[] impactEffect_BoneDark;

	public GameObject[] impactEffect_Dust;

	public GameObject voxelElementPrefabMeshCollider;
	public GameObject voxelElementPrefabBoxCollider;
	public GameObject goldPickup;
	public GameObject energyPickup;
	public GameObject shardPickup;
	public GameObject bodypartFire;
	public GameObject bodypartFireSmall;
	public GameObject bodypartFireTiny;
	public GameObject bodypartPoison;
	public GameObject bodypartPoisonSmall;


	public GameObject bodypartPoisonTiny;
	/// <summary>
	/// Static copy of decalMaterial, set in Awake, so code without an instance can reach it.
	/// </summary>
	public static Material DecalMaterial;
	public Material decalMaterial;
	public Material skeletonFlashMat;
	/// <summary>
	/// Per-session copy of skeletonFlashMat, created in Awake.
	/// </summary>
	public static Material SkeletonFlashMaterial;
	public Material ressurectDissolveMaterial;
	public Material teleporterFadeMaterial;
	public Material voxelNoTexMaterial;
	public Material voxelNoTexPortalMaterial;
	public Material transparentEnemyMaterial;
	public Material superhotBody;
	public Material superhotWhite;
	public Material superhotBlack;
	public Material[] HightlightMaterials;
	public Material[] HightlightMaterialsButton;
	public Material[] HightlightMaterialsNearby;
	public Material HighlightMaterialSimpleButton;
	public Material HighlightMaterialInner;
	[NonSerialized]
	public static Weapon HighlightedWeapon;
	public Material[] ChargedWeaponMaterials;
	public Material[] EnchantedWeaponMaterials;
	public Material[] HighlightMaterialsShop;
	public Material[] HighlightMaterialsItem;
	public Material templateLeftArmMaterial;
	public Material templateLeftArmMaterialEmissive;
	public Material templateRightArmMaterial;
	public Material templateRightArmMaterialEmissive;
	public EnemyAppearance[] enemyAppearances;
	public int[] enemyAppearancesNamesHashes;
	public string[] enemyAppearanceStrings;
	public int[] enemyAppearancesToEnumMap;
	public EnemySettings[] enemySettings;
	/// <summary>
	/// Private, unlike the appearance name hashes above it.
	/// </summary>
	private int[] enemySettingsNamesHashes;
	public string[] allWeaponNames;
	public string[] allShieldNames;
	public string[] allWeaponPaths;
	public string[] allShieldPaths;
	public string[] allNetObjectPaths;
	public EnemyNonCombatAnimation[] allNonCombatAnimations;
	public BeneathItemInfo[] itemInfos;
	public EnemyAppearance.EnumEnemyAppearance[] enemyAppearancesForEditorEnums;
	public int[] nonCombatAnimationsForEditor;
	public Shader standardHeadShader;
	public Shader standardBodyShader;
	public Shader standardBodyNonVoxelShader;
	public Shader levelEditorCharacterShader;

	/// <summary>
	/// Created by LoadRandomFace and destroyed by UnloadRandomFace; they are not serialized.
	/// </summary>
	[NonSerialized]
	public static EnemyAppearance randomFaceAppearance;
	[NonSerialized]
	public static Material randomFaceHeadMaterial;
	[NonSerialized]
	public static Material randomFaceAngryMaterial;
	[NonSerialized]
	public static Material randomFaceBlinkMaterial;
	[NonSerialized]
	public static Material randomFaceDeadMaterial;
	[NonSerialized]
	public static Material randomFaceWinceMaterial;
	[NonSerialized]
	public static Material randomFacePainMaterial;
	[NonSerialized]
	public static Material randomFaceBodyMaterial;
	[NonSerialized]
	public static Material randomFaceBodyNonVoxelMaterial;
	public Texture2D[] lightmapVectorMaps;
	/// <summary>
	/// Set at the start of Awake. The most recently woken EntityManager replaces any earlier one.
	/// </summary>
	public static EntityManager Instance;

	/// <summary>
	/// Each flag is a distinct power of two, so all eight fit in one byte. For example, FixedJoint
	/// combined with Unbreakable is 1 | 16 = 17, and each flag is tested with a bitwise AND.
	/// </summary>
	private const byte WeaponInstanceBools1_FixedJoint = 1;
	private const byte WeaponInstanceBools1_KinematicBeforePickup = 2;
	private const byte WeaponInstanceBools1_PickedUpByEnemyFirst = 4;
	private const byte WeaponInstanceBools1_CanBePickedUpByEnemies = 8;
	private const byte WeaponInstanceBools1_Unbreakable = 16;
	private const byte WeaponInstanceBools1_Shop = 32;
	private const byte WeaponInstanceBools1_StaticWeaponProp = 64;

	private const byte WeaponInstanceBools1_FreezePositionAndRotation = 128;

	/// <summary>
	/// A second flag byte, with only bit 0 defined so far.
	/// </summary>
	private const byte WeaponInstanceBools2_Enchanted = 0x01;

	/// <summary>
	/// Public constants, so other classes read these caps as compile-time values.
	/// </summary>
	public const int GoldPoolMax = 500;
	public const int EnergyPoolMax = 50;
	/// <summary>
	/// Names of the sounds for gold, energy and shard drops.
	/// </summary>
	private const string GoldDropSound = "GoldDrop";
	private const string EnergyDropSound = "EnergyDrop";
	private const string ShardDropSound = "ShardDrop";
}
