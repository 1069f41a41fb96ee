/*
 * Drives the on-screen avatar of a remote player from network messages. SetTransform stores
 * timestamped snapshots in a ten-slot ring buffer, and each LateUpdate calls UpdateTransform,
 * which plays them back a sixth of a second late so it can interpolate position, rotation, look
 * and crouch, then feeds movement floats to the Animator. Action codes come in through
 * HandleAction, HandleActionWithData and HandleThrowWeaponAction and become animator triggers,
 * looping sounds, weapon pickups and drops, damage and death, or visual effects whose fades
 * LateUpdate advances frame by frame. Body and head materials are chosen by level or class and
 * loaded by coroutines, and in multiplayer they are reapplied a few times. On the host, the avatar
 * also owns an RVO agent that is teleported onto it every frame, and the class answers
 * IEnemyTarget queries so enemies can target it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.RVO;
using Rewired;
using TNet;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class NetPlayerModel : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// One received snapshot. Its time is the local realtimeSinceStartup at the moment it arrived,
	/// not a sender clock, so UpdateTransform compares it directly with local time.
	/// </summary>
	public struct NetState
	{
		public float time;

		public Vector3 position;

		public Quaternion rotation;

		public float lookUpAmount;

		public float standAmount;

		public float moveX;

		public float moveZ;

		/// <summary>
		/// Overwrites every field in place. SetTransform calls it on the array element itself, so
		/// the buffered slot is updated; calling it on a local copy of the struct would leave the
		/// buffer unchanged.
		/// </summary>
		public void Set(float time, Vector3 position, Quaternion rotation, float lookUpAmount, float standAmount, float moveX, float moveZ)
		{
			this.time = time;
			this.position = position;
			this.rotation = rotation;
			this.lookUpAmount = lookUpAmount;
			this.standAmount = standAmount;
			this.moveX = moveX;
			this.moveZ = moveZ;
		}
	}

	/// <summary>
	/// Shared by all instances. Only the first instance enabled in play mode fetches it, guarded by
	/// HasGotCommonSoundObjects.
	/// </summary>
	protected static SoundLibrary.Sound hurtSoundObject;

	protected const string HurtSound = "EnemyHurt";

	/// <summary>
	/// Parallel to HurtSoundTypeParameterNames. Slot 0 is fixed in OnEnable and SetBodyMaterial,
	/// slots 1 and 2 come from gender and class in SetBodyMaterial, and slot 3 is rewritten on each
	/// hurt event.
	/// </summary>
	protected float[] soundTypeParameterValues = new float[4];

	/// <summary>
	/// Parallel to KilledSoundTypeParameterNames and mirrors the first three hurt values; it is
	/// used by Kill and PlayDeathSound.
	/// </summary>
	protected float[] killedSoundTypeParameterValues = new float[3];

	protected static string[] HurtSoundTypeParameterNames = new string[4] { "CharacterType", "SubCharacterType", "Variant", "Damage" };

	protected static string[] KilledSoundTypeParameterNames = new string[3] { "CharacterType", "SubCharacterType", "Variant" };

	protected static bool HasGotCommonSoundObjects = false;

	/// <summary>
	/// Animator layer whose weight LateUpdate fades in over one second after death and out again
	/// after resurrection.
	/// </summary>
	private const int AnimatorDeadLayer = 7;

	/// <summary>
	/// Action codes arrive as network IDs and select cases in HandleAction, so each value must stay
	/// unique. The numbering is not in declaration order (SlowTimeEnd is 42, Seeker is 43). PickUp,
	/// Damage, HurtSound and ClassSelectorTrigger carry a payload and are handled by
	/// HandleActionWithData instead.
	/// </summary>
	public const byte Action_Jump = 1;

	public const byte Action_Drop = 2;

	public const byte Action_PickUp = 3;

	public const byte Action_Throw = 4;

	public const byte Action_BlockStart = 5;

	public const byte Action_BlockEnd = 6;

	public const byte Action_Swing = 7;

	public const byte Action_Stab = 8;

	public const byte Action_Overhead = 9;

	public const byte Action_Uppercut = 10;

	public const byte Action_Kick = 11;

	public const byte Action_Shockwave = 12;

	public const byte Action_Berserk = 13;

	public const byte Action_BerserkEnd = 14;

	public const byte Action_Smite = 15;

	public const byte Action_SmiteShoot = 16;

	public const byte Action_SmiteEnd = 17;

	public const byte Action_Damage = 18;

	public const byte Action_Crouch = 19;

	public const byte Action_CrouchEnd = 20;

	public const byte Action_DropShield = 21;

	public const byte Action_SlowTime = 22;

	public const byte Action_SlowTimeEnd = 42;

	public const byte Action_StoneSkin = 23;

	public const byte Action_Fireball = 24;

	public const byte Action_ExplosiveFireball = 25;

	public const byte Action_Chaos = 26;

	public const byte Action_Seeker = 43;

	public const byte Action_Drain = 27;

	public const byte Action_AcidRain = 28;

	public const byte Action_Entangle = 29;

	public const byte Action_RaiseDead = 30;

	public const byte Action_Dash = 31;

	public const byte Action_Shield = 32;

	public const byte Action_Stun = 33;

	public const byte Action_DamageTeleport = 34;

	public const byte Action_Speed = 35;

	public const byte Action_Charge = 36;

	public const byte Action_Heal = 37;

	public const byte Action_EnchantWeapon = 38;

	public const byte Action_ChargeWeapon = 39;

	public const byte Action_LightBlast = 40;

	public const byte Action_AOEHeal = 41;

	public const byte Action_StoneSkinEffectStart = 44;

	public const byte Action_StoneSkinEffectEnd = 45;

	public const byte Action_IslandArtifactSequence = 46;

	public const byte Action_HurtSound = 47;

	public const byte Action_ClassSelectorTrigger = 48;

	public const byte Action_ChaosStop = 49;

	public const byte Action_SpeedEnd1 = 50;

	public const byte Action_SpeedEnd2 = 51;

	public const byte Action_Land = 52;

	public const byte Action_DashEnd = 53;

	/// <summary>
	/// Indices passed to SetLayerWeight in LateUpdate. They have to match the layer order in the
	/// animator controller.
	/// </summary>
	private const int LayerNothing = 0;

	private const int LayerMovement = 1;

	private const int LayerActionsUpperBody = 2;

	private const int LayerActionsFullBody = 3;

	private const int LayerLookUoDown = 4;

	private const int LayerCrouch = 5;

	private const int LayerCrouchKicking = 6;

	public PTTRPlayer.PlayerClass playerClass;

	public PTTRPlayer.Gender gender;

	public PTTRPlayer.SkinColour skinColour;

	public byte randomAppearanceIndex;

	/// <summary>
	/// Set by Kill and cleared by Resurrect. LateUpdate reads it to fade the dead layer in or out.
	/// </summary>
	public bool dead;

	/// <summary>
	/// Runs from 0 to 1 and is stepped by deltaTime in LateUpdate. It weights the dead layer and
	/// also sets how far the model sinks.
	/// </summary>
	private float deadLayerWeight;

	/// <summary>
	/// Fraction decoded from Action_Damage data, where 100000 means full health.
	/// </summary>
	public float health = 1f;

	public Animator thisAnimator;

	public Transform weaponHandTransform;

	public Transform weaponGunHandTransform;

	public Transform weaponGunHandTransformOffset1;

	public Transform weaponGunHandTransformOffset2;

	public Transform shieldHandTransform;

	public Transform headTransform;

	public Transform nameTagTransform;

	private Text[] nameTexts;

	private float previousNameTagCameraDistance;

	public Renderer rightHandRenderer;

	public Renderer rightHandGunRenderer;

	private Weapon heldWeapon;

	private Shield heldShield;

	private Vector3 targetPosition = default(Vector3);

	private Quaternion targetRotation = default(Quaternion);

	private Vector3 localMovement = default(Vector3);

	private float velocityRight;

	private float velocityForward;

	/// <summary>
	/// Last interpolated world-space movement from UpdateTransform, with y forced to zero.
	/// GetVelocity returns it.
	/// </summary>
	private Vector3 previousVelocity = default(Vector3);

	/// <summary>
	/// Range 0 to 1, with 0.5 treated as level. In LateUpdate it sets the LookUp float and bends
	/// the kicking leg up or down.
	/// </summary>
	public float lookUpAmount = 0.5f;

	/// <summary>
	/// 1 is standing and lower values are crouching. LateUpdate eases it toward standAmountTarget,
	/// which UpdateTransform sets from the network snapshots.
	/// </summary>
	public float standAmount = 1f;

	public float standAmountTarget = 1f;

	private Vector3 crouchOffset = new Vector3(0f, 0.02f, 0f);

	public Transform kickLeg;

	/// <summary>
	/// Degrees of extra leg rotation applied while kicking: the low angle when looking fully down,
	/// the high angle when looking fully up.
	/// </summary>
	private float legLowKickAngle = 40f;

	private float legHighKickAngle = -30f;

	private bool holdingGun;

	public bool inBerserk;

	private bool inSmite;

	/// <summary>
	/// UpdateTransform uses this as a direct multiplier on backward speed, not as a reciprocal like
	/// the three fields below.
	/// </summary>
	private float walkBackwardsSpeed = 2.3f;

	/// <summary>
	/// The reciprocal fields equal 1/4.5, 1/3.6 and 1/9. Multiplying a speed by one of them
	/// normalises it into an animator blend value.
	/// </summary>
	private float walkSpeedRecip = 0.22222222f;

	private float strafeSpeedRecip = 0.2777778f;

	private float runSpeedRecip = 0.11111111f;

	public bool isInShop;

	private bool nameTagActive = true;

	[NonSerialized]
	public bool hasCalledSetBodyMaterial;

	public Material glowInner;

	public Material glowOuter;

	/// <summary>
	/// Per-avatar copies of glowOuter made by InitGlowRenderers. Because they are not shared
	/// assets, OnDestroy destroys them.
	/// </summary>
	private Material[] glowOuterInstances;

	private int GlowIntensityProperty;

	public Renderer[] glowRenderers;

	/// <summary>
	/// Overlay renderers built to match glowRenderers index for index. A slot stays null where the
	/// source renderer was null, so every loop over it checks for null.
	/// </summary>
	private Renderer[] glowRenderersInstances;

	public Dictionary<int, Bullet> activeSeekers = new Dictionary<int, Bullet>();

	public Material stoneSkinMat;

	[NonSerialized]
	public bool inIslandArtifactSequence;

	public Renderer[] bodyRenderers;

	public Renderer headRenderer;

	public Mesh topDownHeadMesh;

	public Transform lookDirectionHelper;

	public Transform spectatorCamera;

	public Transform spectatorCameraClose;

	public Transform leftFootTransform;

	public Transform rightFootTransform;

	public SphereVolume sphereVolume;

	private bool chaosActive;

	/// <summary>
	/// Runs from 0 to 1 and is stepped in LateUpdate. It sets the alpha of sphereVolume while chaos
	/// fades in or out.
	/// </summary>
	private float chaosVisualIntensity;

	private Color sphereVolumeColour;

	/// <summary>
	/// Set by Hide and cleared by Show. While set, LateUpdate leaves the name tag alone.
	/// </summary>
	private bool hidingVisuals;

	/// <summary>
	/// Each has*Sound flag is paired with its loop source. Both are checked before Stop, and the
	/// pair is cleared together.
	/// </summary>
	private bool hasChaosSound;

	private JALVIRIOSoundSource chaosLoopSound;

	private bool hasBerserkSound;

	private JALVIRIOSoundSource berserkLoopSound;

	private bool hasSmiteSound;

	private JALVIRIOSoundSource smiteLoopSound;

	private bool hasSpeedSound;

	private JALVIRIOSoundSource speedLoopSound;

	public NetworkManager.NetPlayer netPlayer;

	public bool disconnected;

	public bool topDownGuy;

	public Transform spine;

	public Renderer[] leftArmRenderers;

	public Renderer[] rightArmRenderers;

	public GameObject dashCone;

	/// <summary>
	/// Compared against Time.time in LateUpdate. The cone is switched off once this time has
	/// passed.
	/// </summary>
	private float dashConeEndTime;

	private bool dashConeActive;

	[NonSerialized]
	public bool dontPlayDeathSound;

	public WeaponGun[] playerGuns;

	/// <summary>
	/// Animator parameter hashes are computed once per instance so animator calls skip string
	/// hashing.
	/// </summary>
	private int animJump = Animator.StringToHash("Jump");

	private int animUnarmed = Animator.StringToHash("Unarmed");

	private int anim1Handed = Animator.StringToHash("1Handed");

	private int anim2HandedThin = Animator.StringToHash("2HandedThin");

	private int anim2HandedThick = Animator.StringToHash("2HandedThick");

	private int animBlock = Animator.StringToHash("Block");

	private int animSwing = Animator.StringToHash("Swing");

	private int animStab = Animator.StringToHash("Stab");

	private int animOverhead = Animator.StringToHash("Overhead");

	private int animUppercut = Animator.StringToHash("Uppercut");

	private int animKick = Animator.StringToHash("Kick");

	private int animThrow = Animator.StringToHash("Throw");

	private int animShockwave = Animator.StringToHash("Shockwave");

	private int animBerserk = Animator.StringToHash("Berserk");

	private int animSmite = Animator.StringToHash("Smite");

	private int animSmiteShoot = Animator.StringToHash("SmiteShoot");

	private int animCrouch = Animator.StringToHash("Crouch");

	private int animLookUpDown = Animator.StringToHash("LookUp");

	private int animVelocityRight = Animator.StringToHash("VelocityRight");

	private int animVelocityForward = Animator.StringToHash("VelocityForward");

	private int animHasShield = Animator.StringToHash("HasShield");

	private int animPlayerClass = Animator.StringToHash("PlayerClass");

	private int animSlowTime = Animator.StringToHash("SlowTime");

	private int animStoneSkin = Animator.StringToHash("StoneSkin");

	private int animFireball = Animator.StringToHash("Fireball");

	/// <summary>
	/// Records which action layer currently holds weight, so LateUpdate writes the two layer
	/// weights only when the choice flips.
	/// </summary>
	private bool usingFullBodyAnimations = true;

	private int animExplosiveFireball = Animator.StringToHash("ExplosiveFireball");

	private int animChaos = Animator.StringToHash("Chaos");

	private int animSeeker = Animator.StringToHash("Seeker");

	private int animDrain = Animator.StringToHash("Drain");

	private int animAcidRain = Animator.StringToHash("AcidRain");

	private int animEntangle = Animator.StringToHash("Entangle");

	private int animRaiseDead = Animator.StringToHash("RaiseDead");

	private int animDash = Animator.StringToHash("Dash");

	private int animDamageTeleport = Animator.StringToHash("DamageTeleport");

	private int animSpeed = Animator.StringToHash("Speed");

	private int animEnchantWeapon = Animator.StringToHash("EnchantWeapon");

	private int animChargeWeapon = Animator.StringToHash("ChargeWeapon");

	private int animLightBlast = Animator.StringToHash("LightBlast");

	private int animAOEHeal = Animator.StringToHash("AOEHeal");

	/// <summary>
	/// Playback delay of one sixth of a second. Reading this far in the past usually leaves a
	/// received snapshot on each side of the target time.
	/// </summary>
	private const float ReadTimeDelay = 0.16666667f;

	/// <summary>
	/// The literal 10 is repeated in SetTransform and UpdateTransform, so all three must change
	/// together.
	/// </summary>
	private const int NetStateBufferLength = 10;

	private NetState[] netStateBuffer = new NetState[10];

	/// <summary>
	/// Next slot to overwrite. The slot just before it holds the newest snapshot.
	/// </summary>
	private int netStateBufferWriteIndex;

	private const string _GrowVectorXS = "_GrowVectorX";

	private const string _GrowVectorYS = "_GrowVectorY";

	private const string _GrowVectorZS = "_GrowVectorZ";

	private const string _GrowDistanceS = "_GrowDistance";

	public byte lastUpdateCounter;

	private TNObject tnObject;

	private IAgent rvoAgent;

	private Simulator simulator;

	/// <summary>
	/// Lifts the avatar by up to 0.13 units as standAmount drops toward zero.
	/// </summary>
	private Vector3 crouchPositionMod = new Vector3(0f, 0.13f, 0f);

	private Vector3 nameTagScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Name tags grow past this camera distance. The growth is (distance − start) × 1/90 ×
	/// scaleAmountAt100m, so with the defaults a tag at 100 m gains exactly scaleAmountAt100m (5)
	/// on each axis.
	/// </summary>
	public float startScalingNameAtDistance = 10f;

	public float scaleAmountAt100m = 5f;

	private float standardNameScaleX = 1f;

	private float standardNameScaleY = 1f;

	private float standardNameScaleZ = 1f;

	private const float TextureRedoFrequency = 0.334f;

	/// <summary>
	/// Remaining number of SetBodyMaterial reapplications. LateUpdate runs one every
	/// TextureRedoFrequency seconds in multiplayer.
	/// </summary>
	private int numTextureRedos = 20;

	private float textureRedoTimer = 0.1f;

	/// <summary>
	/// 40 m squared. Footsteps farther than this from the camera are not played.
	/// </summary>
	private const float RangeForFootstepsSqr = 1600f;

	/// <summary>
	/// Changes only this filter's sharedMesh reference, swapping the head to the top-down mesh
	/// without altering the mesh asset.
	/// </summary>
	public void SetTopDownHeadMesh()
	{
		if (headRenderer)
		{
			MeshFilter meshFilter = headRenderer.GetComponent<MeshFilter>();
			if (meshFilter)
			{
				meshFilter.sharedMesh = topDownHeadMesh;
			}
		}
	}

	private void OnEnable()
	{
		// Only the first instance enabled in play mode looks up the common hurt sound; every later
		// instance reuses the static field.
		if (Application.isPlaying && !HasGotCommonSoundObjects)
		{
			HasGotCommonSoundObjects = true;
			hurtSoundObject = SoundLibrary.GetSound("EnemyHurt");
		}
		// Slot 0 of both sound parameter arrays gets the same fixed value. SetBodyMaterial later
		// fills slots 1 and 2.
		soundTypeParameterValues[0] = 29f;
		killedSoundTypeParameterValues[0] = 29f;
		tnObject = GetComponent<TNObject>();
		rightHandGunRenderer.enabled = false;
		// Collects every child Text once, so SetName can write the player name to all of them.
		nameTexts = GetComponentsInChildren<Text>();
		if (dashCone)
		{
			dashCone.SetActive(value: false);
		}
		// Stores the authored name tag scale, so distance scaling in LateUpdate adds to it instead
		// of replacing it.
		standardNameScaleX = nameTagTransform.localScale.x;
		standardNameScaleY = nameTagTransform.localScale.y;
		standardNameScaleZ = nameTagTransform.localScale.z;
		// Only the multiplayer host registers an RVO agent. It does nothing if the scene has no
		// RVOSimulator or no simulator instance.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			RVOSimulator rVOSimulator = UnityEngine.Object.FindObjectOfType<RVOSimulator>();
			if (rVOSimulator != null)
			{
				simulator = rVOSimulator.GetSimulator();
				if (simulator != null)
				{
					rvoAgent = simulator.AddAgent(base.transform.position);
					// UpdateAgentProperties dereferences rvoAgent, so it must run after AddAgent
					// has succeeded.
					UpdateAgentProperties();
					rvoAgent.Teleport(base.transform.position);
				}
			}
		}
		if (topDownGuy)
		{
			nameTagTransform.gameObject.SetActive(value: false);
			nameTagActive = false;
		}
		// InitGlowRenderers writes GlowIntensityProperty into its material copies, so this ID must
		// be resolved before that call.
		GlowIntensityProperty = Shader.PropertyToID("_Intensity");
		// Top-down avatars build their glow overlays in Start instead.
		if (!topDownGuy)
		{
			InitGlowRenderers();
		}
		// Caches the volume colour so LateUpdate can change only its alpha and assign it back.
		sphereVolumeColour = sphereVolume.volumeColor;
	}

	private void OnDisable()
	{
		// Setting rvoAgent to null afterwards makes the host's per-frame Teleport in LateUpdate
		// skip this avatar while it is disabled.
		if (simulator != null && rvoAgent != null)
		{
			simulator.RemoveAgent(rvoAgent);
			rvoAgent = null;
		}
	}

	private void OnDestroy()
	{
		// The material copies were created with new Material and belong to this avatar alone, so
		// it destroys them here.
		if (glowOuterInstances != null && glowOuterInstances.Length != 0)
		{
			for (int i = 0; i < glowOuterInstances.Length; i++)
			{
				UnityEngine.Object.DestroyImmediate(glowOuterInstances[i]);
			}
		}
		// Loop sounds are stopped with a fade only when the application is not quitting.
		if (!GameManager.IsQuitting)
		{
			if (hasChaosSound && chaosLoopSound != null)
			{
				chaosLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				chaosLoopSound = null;
				hasChaosSound = false;
			}
			if (hasBerserkSound && berserkLoopSound != null)
			{
				berserkLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				berserkLoopSound = null;
				hasBerserkSound = false;
			}
			if (hasSmiteSound && smiteLoopSound != null)
			{
				smiteLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				smiteLoopSound = null;
				hasSmiteSound = false;
			}
			if (hasSpeedSound && speedLoopSound != null)
			{
				speedLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				speedLoopSound = null;
				hasSpeedSound = false;
			}
		}
	}

	private void Start()
	{
		// Non-top-down avatars start the appearance coroutine here, after OnEnable has already
		// built their glow overlays.
		if (!topDownGuy)
		{
			StartCoroutine(SetBodyMaterialForLevel());
		}
		else
		{
			InitGlowRenderers();
		}
	}

	/// <summary>
	/// Appends renderers to the end of glowRenderers: for example, 3 existing plus 2 new gives 5,
	/// with the new ones at indices 3 and 4. Only renderers present when InitGlowRenderers runs
	/// receive overlays.
	/// </summary>
	public void AddGlowRenderers(Renderer[] renderers)
	{
		int oldCount = glowRenderers.Length;
		int newCount = oldCount + renderers.Length;
		Array.Resize(ref glowRenderers, newCount);
		for (int i = oldCount; i < newCount; i++)
		{
			glowRenderers[i] = renderers[i - oldCount];
		}
	}

	/// <summary>
	/// Builds one hidden overlay per glow renderer. Every highlight material except the last gets a
	/// private copy of glowOuter, taking its grow vector from the matching highlight material and
	/// starting at intensity 0. The last highlight material is shared as-is. Needs at least one
	/// highlight material; with none, the copy count would be −1.
	/// </summary>
	private void InitGlowRenderers()
	{
		int growVectorXId = Shader.PropertyToID("_GrowVectorX");
		int growVectorYId = Shader.PropertyToID("_GrowVectorY");
		int growVectorZId = Shader.PropertyToID("_GrowVectorZ");
		Material[] glowMaterials = new Material[EntityManager.Instance.HightlightMaterials.Length];
		int materialCount = glowMaterials.Length;
		int outerMaterialCount = materialCount - 1;
		glowOuterInstances = new Material[outerMaterialCount];
		for (int i = 0; i < outerMaterialCount; i++)
		{
			Material material = EntityManager.Instance.HightlightMaterials[i];
			glowOuterInstances[i] = new Material(glowOuter);
			glowOuterInstances[i].SetFloat(growVectorXId, material.GetFloat(growVectorXId));
			glowOuterInstances[i].SetFloat(growVectorYId, material.GetFloat(growVectorYId));
			glowOuterInstances[i].SetFloat(growVectorZId, material.GetFloat(growVectorZId));
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
			glowOuterInstances[i].SetFloat("_GrowDistance", 0.05f);
			glowMaterials[i] = glowOuterInstances[i];
		}
		glowMaterials[materialCount - 1] = EntityManager.Instance.HightlightMaterials[materialCount - 1];
		int rendererCount = glowRenderers.Length;
		glowRenderersInstances = new Renderer[rendererCount];
		for (int j = 0; j < rendererCount; j++)
		{
			if (glowRenderers[j])
			{
				// The overlay is a child at the renderer's origin with its mesh and the highlight
				// layer. It casts no shadows, ignores light probes and starts disabled until
				// SetGlowRenderers turns it on.
				GameObject glowObject = new GameObject();
				glowObject.layer = LayerManager.WeaponHighlightLayer;
				glowObject.transform.parent = glowRenderers[j].transform;
				glowObject.transform.localPosition = default(Vector3);
				glowObject.transform.localRotation = Quaternion.identity;
				Mesh sharedMesh = glowRenderers[j].GetComponent<MeshFilter>().sharedMesh;
				glowObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
				MeshRenderer meshRenderer = glowObject.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterials = glowMaterials;
				meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
				meshRenderer.receiveShadows = false;
				meshRenderer.lightProbeUsage = LightProbeUsage.Off;
				meshRenderer.enabled = false;
				glowRenderersInstances[j] = meshRenderer;
			}
			else
			{
				// The slot stays null, and HideGlowRenderers and SetGlowRenderers skip it.
				Debug.LogWarning("null glow renderer on net player. index: " + j);
			}
		}
	}

	/// <summary>
	/// Zeroes the intensity on every private glow copy and disables every overlay. It relies on
	/// InitGlowRenderers having filled both arrays.
	/// </summary>
	public void HideGlowRenderers()
	{
		int count = glowOuterInstances.Length;
		for (int i = 0; i < count; i++)
		{
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
		}
		count = glowRenderersInstances.Length;
		for (int j = 0; j < count; j++)
		{
			if (glowRenderersInstances[j])
			{
				glowRenderersInstances[j].enabled = false;
			}
		}
	}

	/// <summary>
	/// Sets one intensity on all glow copies. Overlays switch off at or below 0.0001, so a zero
	/// pulse draws nothing.
	/// </summary>
	public void SetGlowRenderers(float intensity)
	{
		int count = glowOuterInstances.Length;
		for (int i = 0; i < count; i++)
		{
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, intensity);
		}
		count = glowRenderersInstances.Length;
		for (int j = 0; j < count; j++)
		{
			if (glowRenderersInstances[j])
			{
				glowRenderersInstances[j].enabled = intensity > 0.0001f;
			}
		}
	}

	/// <summary>
	/// Adds stoneSkinMat as a second material only to renderers that have exactly one, so a
	/// repeated start does not stack it. The whole array is reassigned because Unity's
	/// sharedMaterials getter returns a copy.
	/// </summary>
	private void AddStoneSkinMaterial()
	{
		if (headRenderer.sharedMaterials.Length == 1)
		{
			headRenderer.sharedMaterials = new Material[2]
			{
				headRenderer.sharedMaterials[0],
				stoneSkinMat
			};
		}
		int rendererCount = bodyRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			if (bodyRenderers[i].sharedMaterials.Length == 1)
			{
				bodyRenderers[i].sharedMaterials = new Material[2]
				{
					bodyRenderers[i].sharedMaterials[0],
					stoneSkinMat
				};
			}
		}
	}

	/// <summary>
	/// Goes back to the first material, but only on renderers that have exactly two, which undoes
	/// AddStoneSkinMaterial.
	/// </summary>
	private void RemoveStoneSkinMaterial()
	{
		if (headRenderer.sharedMaterials.Length == 2)
		{
			headRenderer.sharedMaterials = new Material[1]
			{
				headRenderer.sharedMaterials[0]
			};
		}
		int rendererCount = bodyRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			if (bodyRenderers[i].sharedMaterials.Length == 2)
			{
				bodyRenderers[i].sharedMaterials = new Material[1]
				{
					bodyRenderers[i].sharedMaterials[0]
				};
			}
		}
	}

	/// <summary>
	/// Zero horizons, zero neighbours and zero neighbour distance give the agent no avoidance input
	/// of its own. Its position comes from Teleport in LateUpdate.
	/// </summary>
	protected void UpdateAgentProperties()
	{
		rvoAgent.Radius = 0.3f;
		rvoAgent.MaxSpeed = 4.5f;
		rvoAgent.Height = 1.8f;
		rvoAgent.AgentTimeHorizon = 0f;
		rvoAgent.ObstacleTimeHorizon = 0f;
		rvoAgent.Locked = false;
		rvoAgent.MaxNeighbours = 0;
		rvoAgent.DebugDraw = false;
		rvoAgent.NeighbourDist = 0f;
	}

	/// <summary>
	/// Writes at the current index and then advances it. After 10 writes the index wraps from 9 to
	/// 0, so the oldest snapshot is overwritten.
	/// </summary>
	public void SetTransform(Vector3 position, Quaternion rotation, float lookUpAmount, float standAmount, float moveX, float moveZ)
	{
		float realtimeSinceStartup = UnityEngine.Time.realtimeSinceStartup;
		netStateBuffer[netStateBufferWriteIndex].Set(realtimeSinceStartup, position, rotation, lookUpAmount, standAmount, moveX, moveZ);
		netStateBufferWriteIndex++;
		if (netStateBufferWriteIndex >= 10)
		{
			netStateBufferWriteIndex = 0;
		}
	}

	public void UpdateTransform()
	{
		// Interpolation targets a moment ReadTimeDelay in the past, not the newest sample.
		float targetTime = UnityEngine.Time.realtimeSinceStartup - ReadTimeDelay;
		int olderIndex = -1;
		int newerIndex = -1;
		int newestIndex = -1;
		float newestTime = -1f;
		int index = netStateBufferWriteIndex - 1;
		if (index < 0)
		{
			index += 10;
		}
		// Walks from newest to oldest. Slots at or after the target keep replacing newerIndex, so
		// it ends up as the earliest such slot. The first slot before the target after that
		// becomes olderIndex and ends the search. Meanwhile newestIndex tracks the latest time
		// seen.
		for (int i = 0; i < 10; i++)
		{
			if (netStateBuffer[index].time >= targetTime)
			{
				newerIndex = index;
			}
			else if (newerIndex >= 0 && netStateBuffer[index].time <= targetTime)
			{
				olderIndex = index;
				break;
			}
			if (netStateBuffer[index].time >= newestTime)
			{
				newestIndex = index;
				newestTime = netStateBuffer[index].time;
			}
			index--;
			if (index < 0)
			{
				index += 10;
			}
		}
		// When no bracketing pair exists, both indices fall back to the newest sample, so the pose
		// holds on that sample. This happens when every snapshot is older than the target (a
		// stall) or newer than it.
		if (olderIndex == -1 || newerIndex == -1)
		{
			olderIndex = newestIndex;
			newerIndex = newestIndex;
		}
		float olderTime = netStateBuffer[olderIndex].time;
		float newerTime = netStateBuffer[newerIndex].time;
		// Example: target 10.00 with samples at 9.98 and 10.05 gives blend = 0.02 / 0.07 ≈ 0.286.
		// The Lerp and Slerp calls below clamp the blend to the range 0 to 1.
		float blend = (targetTime - olderTime) / (newerTime - olderTime);
		float blendedStandAmount = Mathf.Lerp(netStateBuffer[olderIndex].standAmount, netStateBuffer[newerIndex].standAmount, blend);
		if (standAmountTarget != blendedStandAmount)
		{
			standAmountTarget = blendedStandAmount;
		}
		// Example: a blended standAmount of 0.4 lifts the position by 0.6 × 0.13 = 0.078.
		base.transform.position = Vector3.Lerp(netStateBuffer[olderIndex].position, netStateBuffer[newerIndex].position, blend) + crouchPositionMod * Mathf.Clamp01(1f - blendedStandAmount);
		base.transform.rotation = Quaternion.Slerp(netStateBuffer[olderIndex].rotation, netStateBuffer[newerIndex].rotation, blend);
		lookUpAmount = Mathf.Lerp(netStateBuffer[olderIndex].lookUpAmount, netStateBuffer[newerIndex].lookUpAmount, blend);
		float x = Mathf.Lerp(netStateBuffer[olderIndex].moveX, netStateBuffer[newerIndex].moveX, blend);
		float z = Mathf.Lerp(netStateBuffer[olderIndex].moveZ, netStateBuffer[newerIndex].moveZ, blend);
		// moveX and moveZ are world-space movement, turned into the avatar's local frame so that x
		// is strafe and z is forward.
		localMovement = base.transform.InverseTransformDirection(x, 0f, z);
		previousVelocity.x = x;
		previousVelocity.y = 0f;
		previousVelocity.z = z;
		// Example: 1.8 m/s sideways gives 0.5. Forward speed maps 0–9 m/s onto 0–2, so 4.5 m/s
		// gives 1.0. Backward speed is multiplied by 2.3 and clamped at −1, so −0.2 gives −0.46.
		velocityRight = Mathf.Clamp(localMovement.x * strafeSpeedRecip, -1f, 1f);
		velocityForward = 0f;
		if (localMovement.z > 0f)
		{
			velocityForward = Mathf.Clamp(localMovement.z * runSpeedRecip * 2f, 0f, 2f);
		}
		else if (localMovement.z < 0f)
		{
			velocityForward = Mathf.Clamp(localMovement.z * walkBackwardsSpeed, -1f, 0f);
		}
		// The velocities are still computed, but during the artifact sequence LateUpdate zeroes
		// the animator floats, and they are not written before the animator is initialised.
		if (!inIslandArtifactSequence && thisAnimator.isInitialized)
		{
			thisAnimator.SetFloat(animVelocityRight, velocityRight);
			thisAnimator.SetFloat(animVelocityForward, velocityForward);
		}
	}

	/// <summary>
	/// Sets the movement floats directly without interpolation. Its values last only until the next
	/// UpdateTransform, which LateUpdate skips for top-down avatars and during the artifact
	/// sequence.
	/// </summary>
	public void SetVelocityAnimationFloats(float velocityRight, float velocityForward)
	{
		this.velocityRight = velocityRight;
		this.velocityForward = velocityForward;
		thisAnimator.SetFloat(animVelocityRight, velocityRight);
		thisAnimator.SetFloat(animVelocityForward, velocityForward);
	}

	/// <summary>
	/// Runs after the Animator has posed the skeleton this frame, so the kick leg rotation below
	/// adds to the animated pose instead of being overwritten by it.
	/// </summary>
	private void LateUpdate()
	{
		bool isKicking = thisAnimator.GetCurrentAnimatorStateInfo(LayerMovement).shortNameHash == animKick;
		bool isJumping = thisAnimator.GetCurrentAnimatorStateInfo(LayerMovement).shortNameHash == animJump;
		thisAnimator.SetFloat(animLookUpDown, lookUpAmount);
		// Movement layer weight runs from 0.25 when fully crouched to 1 when standing. Kicking and
		// jumping force it to 1.
		thisAnimator.SetLayerWeight(LayerMovement, (isKicking || isJumping) ? 1f : Mathf.Lerp(0.25f, 1f, standAmount));
		if (!topDownGuy)
		{
			// Top-down avatars skip snapshot playback entirely. During the artifact sequence the
			// movement floats are held at zero and the transform is not interpolated.
			if (inIslandArtifactSequence)
			{
				if (thisAnimator.isInitialized)
				{
					thisAnimator.SetFloat(animVelocityRight, 0f);
					thisAnimator.SetFloat(animVelocityForward, 0f);
				}
			}
			else
			{
				UpdateTransform();
			}
		}
		if (dashConeActive && dashConeEndTime < UnityEngine.Time.time)
		{
			if (dashCone)
			{
				dashCone.SetActive(value: false);
			}
			dashConeActive = false;
		}
		// Chaos fades in and out at 0.33 per second, about three seconds end to end. The alpha is
		// squared on the way in (0.5 gives 0.25) and linear on the way out, and the volume is
		// deactivated once it reaches zero.
		if (chaosActive && chaosVisualIntensity < 1f)
		{
			chaosVisualIntensity += UnityEngine.Time.deltaTime * 0.33f;
			if (chaosVisualIntensity > 1.0)
			{
				chaosVisualIntensity = 1f;
			}
			sphereVolumeColour.a = chaosVisualIntensity * chaosVisualIntensity;
			sphereVolume.volumeColor = sphereVolumeColour;
		}
		else if (!chaosActive && chaosVisualIntensity > 0f)
		{
			chaosVisualIntensity -= UnityEngine.Time.deltaTime * 0.33f;
			if (chaosVisualIntensity <= 0f)
			{
				chaosVisualIntensity = 0f;
				sphereVolume.gameObject.SetActive(value: false);
			}
			sphereVolumeColour.a = chaosVisualIntensity;
			sphereVolume.volumeColor = sphereVolumeColour;
		}
		if (CameraManager.MainCameraTransform())
		{
			if (!hidingVisuals)
			{
				if (!GameManager.IsDead)
				{
					// Turns the tag to face horizontally along the camera-to-tag direction. The y
					// component is cleared so the tag never tilts.
					Vector3 awayFromCamera = nameTagTransform.position - CameraManager.MainCameraTransform().position;
					awayFromCamera.y = 0f;
					if (awayFromCamera.x != 0f && awayFromCamera.z != 0f)
					{
						awayFromCamera.Normalize();
						nameTagTransform.LookAt(nameTagTransform.position + awayFromCamera);
					}
					float cameraDistance = Vector3.Distance(CameraManager.MainCameraTransform().position, nameTagTransform.position);
					if (cameraDistance > startScalingNameAtDistance)
					{
						// Example with default settings and a base scale of 1: at 46 m the extra
						// scale is (46 − 10) / 90 × 5 = 2, so the scale is 3.
						float extraScale = (cameraDistance - startScalingNameAtDistance) * 0.011111111f * scaleAmountAt100m;
						nameTagScale.Set(standardNameScaleX + extraScale, standardNameScaleY + extraScale, standardNameScaleZ + extraScale);
						nameTagTransform.localScale = nameTagScale;
					}
					else if (previousNameTagCameraDistance > startScalingNameAtDistance)
					{
						nameTagScale.Set(standardNameScaleX, standardNameScaleY, standardNameScaleZ);
						nameTagTransform.localScale = nameTagScale;
					}
					previousNameTagCameraDistance = cameraDistance;
					// When GameManager.IsDead is false, a hidden tag comes back for non-top-down
					// avatars. When it is true, the tag is hidden.
					if (!topDownGuy && !nameTagActive)
					{
						nameTagTransform.gameObject.SetActive(value: true);
						nameTagActive = true;
					}
				}
				else if (nameTagActive)
				{
					nameTagTransform.gameObject.SetActive(value: false);
					nameTagActive = false;
				}
			}
			// Crouching or any movement above 0.05 puts the upper-body action layer at full
			// weight. Standing still switches to the full-body action layer. The flag stores the
			// opposite of this local.
			bool useFullBody = standAmount < 0.5f || Mathf.Abs(velocityRight) > 0.05f || Mathf.Abs(velocityForward) > 0.05f;
			if (useFullBody && usingFullBodyAnimations)
			{
				thisAnimator.SetLayerWeight(LayerActionsUpperBody, 1f);
				thisAnimator.SetLayerWeight(LayerActionsFullBody, 0f);
			}
			else if (!useFullBody && !usingFullBodyAnimations)
			{
				thisAnimator.SetLayerWeight(LayerActionsUpperBody, 0f);
				thisAnimator.SetLayerWeight(LayerActionsFullBody, 1f);
			}
			usingFullBodyAnimations = !useFullBody;
		}
		// Eases 20% of the gap per frame, so the rate depends on frame rate: from 1 toward 0 it
		// goes 0.8, 0.64, 0.512, and so on. It snaps once approximately equal. While kicking, the
		// crouch weight goes to the kicking crouch layer instead.
		if (standAmount != standAmountTarget)
		{
			standAmount = Mathf.Lerp(standAmount, standAmountTarget, 0.2f);
			if (Mathf.Approximately(standAmount, standAmountTarget))
			{
				standAmount = standAmountTarget;
			}
			if (isKicking)
			{
				thisAnimator.SetLayerWeight(LayerCrouch, 0f);
				thisAnimator.SetLayerWeight(LayerCrouchKicking, 1f - standAmount);
			}
			else
			{
				thisAnimator.SetLayerWeight(LayerCrouch, 1f - standAmount);
				thisAnimator.SetLayerWeight(LayerCrouchKicking, 0f);
			}
		}
		// Example: lookUpAmount 0.75 rotates the leg −15°, 0.25 rotates it 20°, and 0.5 adds
		// nothing.
		if (isKicking)
		{
			if (lookUpAmount > 0.5f)
			{
				kickLeg.Rotate(Mathf.Lerp(0f, legHighKickAngle, (lookUpAmount - 0.5f) * 2f), 0f, 0f, Space.World);
			}
			else if (lookUpAmount < 0.5f)
			{
				kickLeg.Rotate(Mathf.Lerp(legLowKickAngle, 0f, lookUpAmount * 2f), 0f, 0f, Space.World);
			}
		}
		// A held gun reuses the Smite bool for its pose. On release, the bool is cleared only if
		// the Smite power is not active, so the power's pose is kept.
		if (!holdingGun && heldWeapon && heldWeapon.IsGun())
		{
			holdingGun = true;
			thisAnimator.SetBool(animSmite, value: true);
		}
		else if (holdingGun && (!heldWeapon || !heldWeapon.IsGun()))
		{
			holdingGun = false;
			if (!inSmite)
			{
				thisAnimator.SetBool(animSmite, value: false);
			}
		}
		if (inBerserk)
		{
			// PingPong of time × 0.4 gives a 5-second cycle. Cubing it makes the glow spike
			// briefly, up to an intensity of 200.
			float f = Mathf.PingPong(UnityEngine.Time.time * 0.2f * 2f, 1f);
			f = Mathf.Pow(f, 3f);
			SetGlowRenderers(f * 200f);
		}
		// Fades the dead layer over one second and sinks the animator child by up to 0.835 units
		// with the same weight.
		if (dead && deadLayerWeight < 1f)
		{
			deadLayerWeight += UnityEngine.Time.deltaTime;
			if (deadLayerWeight > 1f)
			{
				deadLayerWeight = 1f;
			}
			thisAnimator.SetLayerWeight(AnimatorDeadLayer, deadLayerWeight);
			thisAnimator.transform.localPosition = new Vector3(0f, -0.835f, 0f) * deadLayerWeight;
		}
		else if (!dead && deadLayerWeight > 0f)
		{
			deadLayerWeight -= UnityEngine.Time.deltaTime;
			if (deadLayerWeight < 0f)
			{
				deadLayerWeight = 0f;
			}
			thisAnimator.SetLayerWeight(AnimatorDeadLayer, deadLayerWeight);
			thisAnimator.transform.localPosition = new Vector3(0f, -0.835f, 0f) * deadLayerWeight;
		}
		if (!topDownGuy && NetworkManager.IsMultiplayerAndHost && rvoAgent != null)
		{
			rvoAgent.Teleport(base.transform.position);
		}
		// Reapplies the body material every 0.334 s, up to 20 times. In the arena the counter also
		// drops by 20, so 20 becomes −1 after the first redo and no more follow.
		if (!GameManager.LoadingNewLevel && numTextureRedos > 0 && !topDownGuy && NetworkManager.IsMultiplayer)
		{
			textureRedoTimer -= UnityEngine.Time.deltaTime;
			if (textureRedoTimer < 0f)
			{
				textureRedoTimer = TextureRedoFrequency;
				numTextureRedos--;
				if (GameManager.IsArena)
				{
					numTextureRedos -= 20;
				}
				SetBodyMaterial();
			}
		}
	}

	/// <summary>
	/// Translates a payload-free action code into animation, sound and effect changes. Codes
	/// without a case, and the cases grouped with a bare break, change nothing here.
	/// </summary>
	public void HandleAction(ushort action)
	{
		switch (action)
		{
		case Action_Jump:
			// Records the frame so other code can tell that a player jumped this frame.
			CharacterManager.LastFrameAPlayerJumped = UnityEngine.Time.frameCount;
			thisAnimator.SetTrigger(animJump);
			if (!topDownGuy)
			{
				PlayJumpSound();
			}
			break;
		case Action_Drop:
			DoDropWeapon();
			break;
		case Action_BlockStart:
			thisAnimator.SetBool(animBlock, value: true);
			break;
		case Action_BlockEnd:
			thisAnimator.SetBool(animBlock, value: false);
			break;
		case Action_Swing:
			thisAnimator.SetTrigger(animSwing);
			break;
		case Action_Stab:
			thisAnimator.SetTrigger(animStab);
			break;
		case Action_Overhead:
			thisAnimator.SetTrigger(animOverhead);
			break;
		case Action_Uppercut:
			thisAnimator.SetTrigger(animUppercut);
			break;
		case Action_Kick:
			thisAnimator.SetTrigger(animKick);
			break;
		case Action_Shockwave:
			JALVIRIOSoundManager.PlayOneShot("PowerShockWaveWoosh", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animShockwave);
			break;
		case Action_Berserk:
			StartBerserk();
			break;
		case Action_BerserkEnd:
			EndBerserk();
			break;
		case Action_Smite:
			if (!topDownGuy)
			{
				JALVIRIOSoundManager.PlayOneShot("PowerSmiteStart", headTransform.position, headTransform);
				// The looping smite sound is started only for non-top-down avatars, but StartSmite
				// runs for all of them.
				smiteLoopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("PowerSmiteLoop"), headTransform.position, headTransform, 1f, 1f, 200f, 1f, soundOcclusion: false, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, looping: true);
				hasSmiteSound = true;
			}
			StartSmite();
			break;
		case Action_SmiteShoot:
			thisAnimator.SetTrigger(animSmiteShoot);
			break;
		case Action_SmiteEnd:
			EndSmite();
			break;
		case Action_Crouch:
		case Action_CrouchEnd:
			break;
		case Action_DropShield:
			DoDropShield();
			break;
		case Action_SlowTime:
		case Action_SlowTimeEnd:
			break;
		case Action_StoneSkin:
			thisAnimator.SetTrigger(animStoneSkin);
			break;
		case Action_Fireball:
			JALVIRIOSoundManager.PlayOneShot("PowerFireball", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animFireball);
			break;
		case Action_ExplosiveFireball:
			JALVIRIOSoundManager.PlayOneShot("PowerFireBomb", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animExplosiveFireball);
			break;
		case Action_Chaos:
			JALVIRIOSoundManager.PlayOneShot("PowerChaosStart", headTransform.position);
			// Unlike smite and berserk, the chaos loop plays for top-down avatars too. LateUpdate
			// fades the sphere in from here.
			chaosLoopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("PowerChaosLoop"), headTransform.position, headTransform, 1f, 1f, 200f, 1f, soundOcclusion: false, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, looping: true);
			hasChaosSound = true;
			thisAnimator.SetTrigger(animChaos);
			chaosActive = true;
			sphereVolume.gameObject.SetActive(value: true);
			break;
		// Clears chaosActive but leaves the sphere visible. LateUpdate fades it out and
		// deactivates it at zero.
		case Action_ChaosStop:
			if (hasChaosSound && chaosLoopSound != null)
			{
				chaosLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				chaosLoopSound = null;
				hasChaosSound = false;
			}
			JALVIRIOSoundManager.PlayOneShot("PowerChaosEnd", base.transform.position);
			chaosActive = false;
			break;
		case Action_Seeker:
			JALVIRIOSoundManager.PlayOneShot("PowerSeeker", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animSeeker);
			break;
		case Action_Drain:
			thisAnimator.SetTrigger(animDrain);
			JALVIRIOSoundManager.PlayOneShot("PowerDrainFire", base.transform.position, base.transform);
			break;
		case Action_AcidRain:
			thisAnimator.SetTrigger(animAcidRain);
			break;
		case Action_Entangle:
			thisAnimator.SetTrigger(animEntangle);
			break;
		case Action_RaiseDead:
			thisAnimator.SetTrigger(animRaiseDead);
			break;
		case Action_Dash:
			thisAnimator.SetTrigger(animDash);
			if (!topDownGuy)
			{
				JALVIRIOSoundManager.PlayOneShot("PowerDash", base.transform.position, base.transform);
			}
			// The cone lasts 0.5 s, or 4 s for top-down avatars. Action_DashEnd can switch it off
			// sooner.
			if (dashCone)
			{
				dashCone.SetActive(value: true);
				dashConeActive = true;
				if (!topDownGuy)
				{
					dashConeEndTime = UnityEngine.Time.time + 0.5f;
				}
				else
				{
					dashConeEndTime = UnityEngine.Time.time + 4f;
				}
			}
			break;
		case Action_Shield:
		case Action_Stun:
			break;
		case Action_DamageTeleport:
			thisAnimator.SetTrigger(animDamageTeleport);
			break;
		case Action_Speed:
			JALVIRIOSoundManager.PlayOneShot("PowerSpeedStart", headTransform.position, headTransform);
			speedLoopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("PowerSpeedLoop"), headTransform.position, headTransform, 1f, 1f, 200f, 1f, soundOcclusion: false, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, looping: true);
			hasSpeedSound = true;
			thisAnimator.SetTrigger(animSpeed);
			break;
		// SpeedEnd1 only plays the ending sound. SpeedEnd2 stops the loop, so the two codes can
		// arrive at different times.
		case Action_SpeedEnd1:
			JALVIRIOSoundManager.PlayOneShot("PowerSpeedEnd", headTransform.position, headTransform);
			break;
		case Action_SpeedEnd2:
			if (hasSpeedSound && speedLoopSound != null)
			{
				speedLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
				speedLoopSound = null;
				hasSpeedSound = false;
			}
			break;
		case Action_Charge:
		case Action_Heal:
			break;
		case Action_EnchantWeapon:
			JALVIRIOSoundManager.PlayOneShot("PowerEnchantWeapon", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animEnchantWeapon);
			break;
		case Action_ChargeWeapon:
			thisAnimator.SetTrigger(animChargeWeapon);
			break;
		case Action_LightBlast:
			JALVIRIOSoundManager.PlayOneShot("PowerLightBlastFire", headTransform.position, headTransform);
			thisAnimator.SetTrigger(animLightBlast);
			break;
		case Action_AOEHeal:
			if (playerClass == PTTRPlayer.PlayerClass.Vanguard)
			{
				JALVIRIOSoundManager.PlayOneShot("PowerRestorationStart", base.transform.position, base.transform);
			}
			else
			{
				JALVIRIOSoundManager.PlayOneShot("PowerRestorationPlusStart", base.transform.position, base.transform);
			}
			thisAnimator.SetTrigger(animAOEHeal);
			break;
		case Action_StoneSkinEffectStart:
			if (!topDownGuy)
			{
				JALVIRIOSoundManager.PlayOneShot("PowerStoneSkin", headTransform.position, headTransform);
			}
			AddStoneSkinMaterial();
			break;
		case Action_StoneSkinEffectEnd:
			if (!topDownGuy)
			{
				JALVIRIOSoundManager.PlayOneShot("PowerStoneSkinEnd", headTransform.position, headTransform);
			}
			RemoveStoneSkinMaterial();
			break;
		// Stays set until something assigns the public field false again. While it is set,
		// LateUpdate holds the movement floats at zero.
		case Action_IslandArtifactSequence:
			inIslandArtifactSequence = true;
			break;
		case Action_Land:
			if (!topDownGuy)
			{
				PlayLandingSound();
			}
			break;
		case Action_DashEnd:
			if (dashCone)
			{
				dashCone.SetActive(value: false);
			}
			dashConeActive = false;
			break;
		}
	}

	/// <summary>
	/// Decodes the uint payload according to the action: a network object ID for PickUp,
	/// fixed-point health or damage scaled by 100000, or a class-selector step from 0 to 2.
	/// </summary>
	public void HandleActionWithData(ushort action, uint data)
	{
		switch (action)
		{
		case Action_PickUp:
			{
				GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(data);
				if (gameObjectFromTNetID != null)
				{
					Weapon pickedWeapon = gameObjectFromTNetID.GetComponent<Weapon>();
					if (pickedWeapon)
					{
						PickUpWeapon(pickedWeapon);
						// This break leaves the switch directly, so the missing-component error is
						// logged only when the object has no Weapon.
						break;
					}
					Debug.LogError("No Weapon component on found object on HandleActionWithData Action_PickUp");
				}
				else
				{
					Debug.LogError("HandleActionWithData. Failed to find weapon with ID: " + data);
				}
				break;
			}
		case Action_Damage:
			// Example: data 50000 gives health 0.5. Data 0 kills the avatar. A positive value
			// while dead resurrects it, except in Beneath, and restores its visuals if they were
			// hidden.
			health = data / 100000f;
			if (health <= 0f)
			{
				Kill();
			}
			else if (dead && !GameManager.IsBeneath)
			{
				Resurrect();
				if (hidingVisuals)
				{
					Show();
				}
			}
			break;
		case Action_HurtSound:
		{
			// Rounds the damage fraction to one decimal place: data 37000 gives 0.37, which
			// becomes 3.7, rounds to 4, and yields 0.4.
			float hurtSoundValue = Mathf.RoundToInt(data / 100000f * 10f) * 0.1f;
			soundTypeParameterValues[3] = hurtSoundValue;
			JALVIRIOSoundManager.PlayOneShotSimple(hurtSoundObject, GetTargetLookAtPosition(), headTransform, hasParams: true, HurtSoundTypeParameterNames, soundTypeParameterValues);
			break;
		}
		case Action_ClassSelectorTrigger:
			// Payload values other than 0, 1 and 2 play nothing.
			if (data == 0)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ClassSelect"), GetTargetLookAtPosition());
			}
			else if (data == 1)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ClassSelectEnter"), GetTargetLookAtPosition());
			}
			else if (data == 2)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ClassSelectExit"), GetTargetLookAtPosition());
			}
			break;
		default:
			Debug.LogError("HandleActionWithData called with invalid action ID: " + action);break;
		}
	}

	/// <summary>
	/// This overload accepts no actions and logs an error for every call.
	/// </summary>
	public void HandleActionWithData(byte action, Vector3 data)
	{
		Debug.LogError("HandleActionWithData called with invalid action ID: " + action);
	}

	public void HandleThrowWeaponAction(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, byte weaponType)
	{
		// weaponType 0 throws the held weapon; any other value throws the held shield.
		if (weaponType == 0)
		{
			DoThrowWeapon(position, rotation, velocity, angularVelocity);
		}
		else
		{
			DoThrowShield(position, rotation, velocity, angularVelocity);
		}
	}

	public bool HasShield()
	{
		return heldShield != null;
	}

	public void PickUpWeapon(Weapon weapon)
	{
		bool shouldPickUp = true;
		// On the host, a weapon that already has a holder is not taken. Instead the current holder
		// is announced to everyone again, and the rest of the method is skipped.
		if (NetworkManager.IsMultiplayerAndHost && weapon.characterHolding != null)
		{
			NetPlayerManager.Instance.HostForceWeaponToPlayer(weapon.tnObject.uid, weapon.characterHolding.GetPlayerID());
			Debug.Log("Authority! PickUpWeapon. Already got a holder for weapon so lettin' everyone know who's da man");
			shouldPickUp = false;
		}
		if (shouldPickUp)
		{
			if (weapon != null)
			{
				// Guns and melee weapons share the heldWeapon slot, so either one drops whatever
				// is held there first. Shields use the separate heldShield slot.
				if (weapon.IsGun())
				{
					if (heldWeapon != null)
					{
						DoDropWeapon();
					}
					weapon.PickUp(this, weaponGunHandTransform, null, removeRigidbody: true, rightHand: true);
					WeaponGun weaponGun = (WeaponGun)weapon;
					// Guns may ask for one of two alternative grip transforms, and the gun's flags
					// select which one.
					if (weaponGun.use3rdPersonOffset1)
					{
						weapon.SetHandHoldPosition(weaponGunHandTransformOffset1.position, weaponGunHandTransformOffset1.forward, weaponGunHandTransformOffset1.up);
					}
					else if (weaponGun.use3rdPersonOffset2)
					{
						weapon.SetHandHoldPosition(weaponGunHandTransformOffset2.position, weaponGunHandTransformOffset2.forward, weaponGunHandTransformOffset2.up);
					}
					else
					{
						weapon.SetHandHoldPosition(weaponGunHandTransform.position, weaponGunHandTransform.forward, weaponGunHandTransform.up);
					}
					heldWeapon = weapon;
				}
				else if (weapon.isShield)
				{
					if (heldShield != null)
					{
						DoDropShield();
					}
					weapon.PickUp(this, shieldHandTransform, null, removeRigidbody: true, rightHand: false);
					weapon.SetHandHoldPosition(shieldHandTransform.position, shieldHandTransform.forward, shieldHandTransform.up);
					heldShield = weapon as Shield;
				}
				else
				{
					if (heldWeapon != null)
					{
						DoDropWeapon();
					}
					weapon.PickUp(this, weaponHandTransform, null, removeRigidbody: true, rightHand: true);
					weapon.SetHandHoldPosition(weaponHandTransform.position, weaponHandTransform.forward, weaponHandTransform.up);
					heldWeapon = weapon;
				}
				// Exactly one hold-type bool ends up true, matching the new weapon's
				// weaponHoldType.
				thisAnimator.SetBool(animHasShield, HasShield());
				if (weapon != null)
				{
					thisAnimator.SetBool(anim1Handed, weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded);
					thisAnimator.SetBool(anim2HandedThin, weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
					thisAnimator.SetBool(anim2HandedThick, weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
				}
				// After a successful pickup the host broadcasts the weapon's holder to every
				// client.
				if (NetworkManager.IsMultiplayerAndHost)
				{
					NetPlayerManager.Instance.HostForceWeaponToPlayer(weapon.tnObject.uid, weapon.characterHolding.GetPlayerID());
				}
			}
			else
			{
				Debug.LogError("Weapon is null");
			}
		}
	}

	/// <summary>
	/// Clears the three hold-type bools. The Unarmed hash is not set here.
	/// </summary>
	public void SetAnimationsForNoWeapon()
	{
		thisAnimator.SetBool(anim1Handed, value: false);
		thisAnimator.SetBool(anim2HandedThin, value: false);
		thisAnimator.SetBool(anim2HandedThick, value: false);
	}

	public void PlayArmsBlockSound()
	{
		JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundPlayerWeaponBlock, base.transform.position, base.transform, hasParams: true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(WeaponSoundData.BlockSound.Flesh, 0f, true));
	}

	public void DoDropWeapon()
	{
		if (heldWeapon)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				// Holder ID 0 tells clients the weapon has no holder.
				NetPlayerManager.Instance.HostForceWeaponToPlayer(heldWeapon.tnObject.uid, 0uL);
			}
			heldWeapon.Drop();
			heldWeapon = null;
			SetAnimationsForNoWeapon();
		}
	}

	public void DoDropShield()
	{
		if (heldShield)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				NetPlayerManager.Instance.HostForceWeaponToPlayer(heldShield.tnObject.uid, 0uL);
			}
			heldShield.Drop();
			heldShield = null;
			thisAnimator.SetBool(animHasShield, value: false);
		}
	}

	/// <summary>
	/// Hands the remote throw's position, rotation and velocities to the weapon. The hold
	/// animations are reset even when nothing was held.
	/// </summary>
	private void DoThrowWeapon(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
	{
		if (heldWeapon)
		{
			heldWeapon.ThrowFromOther(position, rotation, velocity, angularVelocity);
			heldWeapon = null;
		}
		SetAnimationsForNoWeapon();
	}

	private void DoThrowShield(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
	{
		if (heldShield)
		{
			heldShield.ThrowFromOther(position, rotation, velocity, angularVelocity);
			heldShield = null;
		}
		thisAnimator.SetBool(animHasShield, value: false);
	}

	/// <summary>
	/// The loop sound is limited to non-top-down avatars, but the trigger and the inBerserk flag
	/// are set for all. The flag starts the glow pulse in LateUpdate.
	/// </summary>
	private void StartBerserk()
	{
		if (!topDownGuy)
		{
			JALVIRIOSoundManager.PlayOneShot("PowerBerserkStart", headTransform.position, headTransform);
			berserkLoopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("PowerBerserkLoop"), headTransform.position, headTransform, 1f, 1f, 200f, 1f, soundOcclusion: false, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, looping: true);
			hasBerserkSound = true;
		}
		thisAnimator.SetTrigger(animBerserk);
		inBerserk = true;
	}

	private void EndBerserk()
	{
		inBerserk = false;
		if (hasBerserkSound && berserkLoopSound != null)
		{
			berserkLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
			berserkLoopSound = null;
			hasBerserkSound = false;
		}
		if (!topDownGuy)
		{
			JALVIRIOSoundManager.PlayOneShot("PowerBerserkEnd", headTransform.position, headTransform);
		}
		// Berserk left the glow at whatever pulse value was last set, so it is cleared explicitly
		// here.
		HideGlowRenderers();
	}

	private void StartSmite()
	{
		thisAnimator.SetBool(animSmite, value: true);
		// Swaps the bare right-hand renderer for the gun-hand renderer while the power lasts.
		// EndSmite reverses the swap.
		rightHandRenderer.enabled = false;
		rightHandGunRenderer.enabled = true;
		inSmite = true;
	}

	private void EndSmite()
	{
		thisAnimator.SetBool(animSmite, value: false);
		rightHandRenderer.enabled = true;
		rightHandGunRenderer.enabled = false;
		inSmite = false;
		if (hasSmiteSound && smiteLoopSound != null)
		{
			smiteLoopSound.Stop(allowFadeout: true, attemptDestroy: true);
			smiteLoopSound = null;
			hasSmiteSound = false;
		}
		if (!topDownGuy)
		{
			JALVIRIOSoundManager.PlayOneShot("PowerSmiteEnd", headTransform.position, headTransform);
		}
	}

	private void Resurrect()
	{
		if (dead)
		{
			// Restores the name tag text cleared by Kill and re-enables the death sound for the
			// next death.
			Debug.Log(netPlayer.playerName + " is no longer dead!");
			SetName(netPlayer.playerName);
			dead = false;
			dontPlayDeathSound = false;
			thisAnimator.SetBool("Dead", value: false);
		}
	}

	private void Kill()
	{
		if (!dead)
		{
			NetChat.AddChatNotification(netPlayer.playerName + " has died!", Color.red);
			Debug.Log(netPlayer.playerName + " is dead!");
			// Blood and the gravestone are skipped only while a Beneath transition is in progress.
			if (!GameManager.IsBeneath || !Beneath.InTransition)
			{
				EntityManager.BloodExplosionEffect(base.transform.position + new Vector3(0f, 1f, 0f), head: false, EntityManager.BloodType.Normal);
				EntityManager.BloodExplosionEffect(base.transform.position + new Vector3(0f, 1f, 0f), head: true, EntityManager.BloodType.Normal);
				EntityManager.CreatePlayerGravestone(base.transform.position, base.transform.rotation, netPlayer.playerName);
			}
			if (!dontPlayDeathSound)
			{
				JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("EnemyDie"), base.transform.position, null, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: false, hasParams: true, KilledSoundTypeParameterNames, killedSoundTypeParameterValues);
			}
			// Clearing the name, ending berserk and hiding the body happen on every death. Berserk
			// is ended so its glow and loop sound stop.
			SetName("");
			if (inBerserk)
			{
				EndBerserk();
			}
			dead = true;
			thisAnimator.SetBool("Dead", value: true);
			Hide();
		}
	}

	/// <summary>
	/// Plays the same death sound as Kill with the current killed-sound parameters, without
	/// touching any state.
	/// </summary>
	public void PlayDeathSound()
	{
		JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("EnemyDie"), base.transform.position, null, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: false, hasParams: true, KilledSoundTypeParameterNames, killedSoundTypeParameterValues);
	}

	public bool IsDead()
	{
		return dead;
	}

	/// <summary>
	/// Dead and disconnected avatars both count as inactive.
	/// </summary>
	public bool IsActive()
	{
		if (!dead)
		{
			return !disconnected;
		}
		return false;
	}

	public bool IsDown()
	{
		return dead;
	}

	public bool InCombat()
	{
		return true;
	}

	public bool IsFightingPlayer()
	{
		return false;
	}

	public bool IsFightingAPlayer()
	{
		return false;
	}

	/// <summary>
	/// Looks up the TNObject lazily if OnEnable has not cached it yet, and returns 0 when there is
	/// none.
	/// </summary>
	public uint GetNetworkID()
	{
		if (tnObject == null)
		{
			tnObject = GetComponent<TNObject>();
			if (tnObject == null)
			{
				return 0u;
			}
		}
		return tnObject.uid;
	}

	public ulong GetPlayerID()
	{
		return netPlayer.playerID;
	}

	public bool IsLocalPlayer()
	{
		return false;
	}

	public bool IsAPlayer()
	{
		return true;
	}

	public bool IsInShop()
	{
		return isInShop;
	}

	public bool HasSetup()
	{
		return true;
	}

	public int GetFaction()
	{
		return 0;
	}

	public Transform GetTransform()
	{
		return base.transform;
	}

	public IEnemyTarget GetTarget()
	{
		return null;
	}

	public Vector3 GetTargetPosition()
	{
		// One unit below the avatar's pivot.
		Vector3 position = base.transform.position;
		position.y -= 1f;
		return position;
	}

	public Vector3 GetTargetShootPosition()
	{
		return base.transform.position;
	}

	public Transform GetTargetShootPointTransform()
	{
		return base.transform;
	}

	public Vector3 GetTargetLookAtPosition()
	{
		return headTransform.position;
	}

	public Vector3 GetLookDirection()
	{
		return lookDirectionHelper.forward;
	}

	/// <summary>
	/// 4/3, and 16/9 in the squared version, so the two stay consistent.
	/// </summary>
	public float GetTargetAttackDistance()
	{
		return 4f / 3f;
	}

	public float GetTargetAttackDistanceSqr()
	{
		return 16f / 9f;
	}

	public float DistanceToPointSqr(Vector3 point)
	{
		return Vector3.SqrMagnitude(point - base.transform.position);
	}

	public Enemy GetEnemy()
	{
		return null;
	}

	/// <summary>
	/// Unity's overloaded equality reports a destroyed object as null, so this returns false once
	/// the avatar has been destroyed.
	/// </summary>
	public bool Exists()
	{
		return this != null;
	}

	public Vector3 GetVelocity()
	{
		return previousVelocity;
	}

	public virtual Vector3 GetTargetPoint()
	{
		// Built from localPosition plus 1.7, so it matches a world point only when the parent adds
		// no transform. The offset method subtracts the world target position from it.
		Vector3 localPosition = base.transform.localPosition;
		localPosition.y += 1.7f;
		return localPosition;
	}

	public Vector3 GetOffsetTargetPointToTargetPositionOffset()
	{
		return GetTargetPoint() - GetTargetPosition();
	}

	/// <summary>
	/// Disables only body and head renderers and the name tag. Glow overlays and arm renderers keep
	/// their state.
	/// </summary>
	public void Hide()
	{
		hidingVisuals = true;
		nameTagTransform.gameObject.SetActive(value: false);
		nameTagActive = false;
		int rendererCount = bodyRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			bodyRenderers[i].enabled = false;
		}
		headRenderer.enabled = false;
	}

	public void Show()
	{
		hidingVisuals = false;
		nameTagTransform.gameObject.SetActive(value: true);
		nameTagActive = true;
		int rendererCount = bodyRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			bodyRenderers[i].enabled = true;
		}
		headRenderer.enabled = true;
	}

	/// <summary>
	/// Writes the same string to every Text under the avatar that OnEnable collected.
	/// </summary>
	public void SetName(string name)
	{
		int textCount = nameTexts.Length;
		for (int i = 0; i < textCount; i++)
		{
			nameTexts[i].text = name;
		}
	}

	public void SetBodyMaterial()
	{
		hasCalledSetBodyMaterial = true;
		soundTypeParameterValues[0] = 29f;
		// Gender 0 maps to 0 and any other gender to 1. Class values above 6 lose 6, so 8 gives
		// variant 2.
		soundTypeParameterValues[1] = ((gender != 0) ? 1 : 0);
		killedSoundTypeParameterValues[1] = soundTypeParameterValues[1];
		int classIndex = (int)playerClass;
		if (classIndex > 6)
		{
			classIndex -= 6;
		}
		soundTypeParameterValues[2] = classIndex;
		killedSoundTypeParameterValues[2] = soundTypeParameterValues[2];
		// Each call starts a new appearance coroutine. The load finishes asynchronously, after
		// this method has returned.
		StartCoroutine(SetBodyMaterialForLevel());
	}

	private IEnumerator SetBodyMaterialForLevel()
	{
		string lvlName = null;
		EnemyAppearance appearanceToUse;
		if (thisAnimator)
		{
			// The animator gets a class index from 0 to 5: 7 becomes 1, and 12 becomes 6, which is
			// out of range and so becomes 0.
			int classIndex = (int)playerClass;
			if (classIndex > 6)
			{
				classIndex -= 6;
			}
			if (classIndex < 0 || classIndex > 5)
			{
				classIndex = 0;
			}
			thisAnimator.SetInteger(animPlayerClass, classIndex);
		}
		// Beneath mode or any class other than 0 picks a class appearance. Otherwise the
		// appearance follows the level name.
		if (GameManager.IsBeneath || playerClass != 0)
		{
			appearanceToUse = GetAppearanceForBeneathClass(out var foundValid);
			if (!foundValid)
			{
				// Clearing the flag marks the appearance as a fallback, not a match for the class.
				hasCalledSetBodyMaterial = false;
			}
		}
		else
		{
			if (!GameManager.IsUGC)
			{
				lvlName = Application.loadedLevelName;
				// Difficulty suffixes are stripped so that, for example, "Disco-Challenge" and
				// "Disco" select the same outfit.
				if (lvlName.EndsWith("-Challenge"))
				{
					lvlName = lvlName.Replace("-Challenge", "");
				}
				if (lvlName.EndsWith("-Standard"))
				{
					lvlName = lvlName.Replace("-Standard", "");
				}
			}
			else
			{
				// Waits a single frame if the user-made level is not ready yet, then asks for its
				// texture level name.
				if (LevelEditorPlay.Instance.ugcLevel == null)
				{
					yield return null;
				}
				lvlName = LevelEditorPlay.Instance.GetPlayerTextureLevelName();
			}
			if (lvlName == "Disco")
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_DiscoMale);
			}
			else if (lvlName == "Prison")
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_PrisonerMale);
			}
			else if (lvlName == "PirateCove")
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_PirateMale);
			}
			else if (lvlName == "Saloon")
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_SaloonMale);
			}
			else if (lvlName == "Arena")
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_ArenaMale);
			}
			else
			{
				appearanceToUse = PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.Player_BikerMale);
			}
		}
		StartCoroutine(FindAndSetMaterials(appearanceToUse, hasRandomHelper: true, randomAppearanceIndex));
	}

	private IEnumerator FindAndSetMaterials(EnemyAppearance appearance, bool hasRandomHelper, int randomHelper)
	{
		Material bodyMat = null;
		// Polls once per frame until the override body material has loaded. This is skipped
		// entirely when the override reference has no valid key.
		while (appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid() && bodyMat == null)
		{
			if (appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())
			{
				PTTRResourceManager.GetMaterial(appearance.overrideBodyMaterialNonVoxelRef, out bodyMat, incrementRefCount: false, playerRelated: true);
			}
			yield return null;
		}
		Enemy.HeadMaterialGroupInstance headGroup = new Enemy.HeadMaterialGroupInstance();
		Enemy.HeadMaterialGroup headMaterialGroup = appearance.overrideHeadMaterial[UnityEngine.Random.Range(0, appearance.overrideHeadMaterial.Length)];
		if (bodyMat == null)
		{
			int bodyMaterialIndex;
			if (hasRandomHelper)
			{
				// Example: randomHelper 37 gives floor(3.7) = 3, and 3 mod 2 materials selects
				// body material 1.
				bodyMaterialIndex = Mathf.FloorToInt(randomHelper / 10f) % headMaterialGroup.randomBodyMaterials.Length;
			}
			else
			{
				bodyMaterialIndex = UnityEngine.Random.Range(0, headMaterialGroup.randomBodyMaterials.Length);
			}
			// Yielding on the nested coroutine waits for the head and body materials to finish
			// loading before they are applied.
			yield return StartCoroutine(headGroup.LoadMaterialsPlusBody(headMaterialGroup, bodyMaterialIndex));
			bodyMat = headGroup.bodyNonVoxel;
		}
		else
		{
			yield return StartCoroutine(headGroup.LoadMaterials(headMaterialGroup));
		}
		SetMaterials(bodyMat, headGroup.face);
	}

	/// <summary>
	/// Assigns one shared body material to every body renderer and the face material to the head.
	/// </summary>
	public void SetMaterials(Material bodyMat, Material headMat)
	{
		int rendererCount = bodyRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			bodyRenderers[i].sharedMaterial = bodyMat;
		}
		headRenderer.sharedMaterial = headMat;
	}

	public EnemyAppearance GetAppearanceForBeneathClass(out bool foundValid)
	{
		foundValid = false;
		string className = PTTRPlayer.PlayerClassEnumNames[(int)playerClass];
		string genderName = PTTRPlayer.GenderNames[(int)gender];
		string skinName = PTTRPlayer.SkinColourNames[(int)skinColour];
		string rankName = "Captain";
		// Rank above 1 gives Colonel, exactly 1 gives Major, and anything lower gives Captain.
		if (Beneath.Rank > 1)
		{
			rankName = "Colonel";
		}
		else if (Beneath.Rank > 0)
		{
			rankName = "Major";
		}
		System.Collections.Generic.List<string> matchingNames = new System.Collections.Generic.List<string>(2);
		int appearanceCount = EntityManager.Instance.enemyAppearances.Length;
		for (int i = 0; i < appearanceCount; i++)
		{
			string appearanceName = EntityManager.Instance.enemyAppearances[i].name;
			// An appearance matches when its asset name contains all four strings as substrings.
			if (appearanceName.Contains(className) && appearanceName.Contains(skinName) && appearanceName.Contains(rankName) && appearanceName.Contains(genderName))
			{
				matchingNames.Add(appearanceName);
			}
		}
		if (matchingNames.Count > 0)
		{
			foundValid = true;
			// randomAppearanceIndex picks among the matches: index 5 with 2 matches gives the
			// second one. With no match, the ArenaGuard appearance is returned and foundValid
			// stays false.
			return PTTRResourceManager.GetEnemyAppearance(matchingNames[randomAppearanceIndex % matchingNames.Count]);
		}
		return PTTRResourceManager.GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance.ArenaGuard);
	}

	/// <summary>
	/// Turns every renderer in the left-arm list on or off together. The right-arm method does the
	/// same.
	/// </summary>
	public void SetLeftArmVisibility(bool show)
	{
		int rendererCount = leftArmRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			leftArmRenderers[i].enabled = show;
		}
	}

	public void SetRightArmVisibility(bool show)
	{
		int rendererCount = rightArmRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			rightArmRenderers[i].enabled = show;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void PlayLeftFootSound(AnimationEvent evt)
	{
		if (!topDownGuy)
		{
			PlayFootstep(evt, leftFootTransform);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public virtual void PlayRightFootSound(AnimationEvent evt)
	{
		if (!topDownGuy)
		{
			PlayFootstep(evt, rightFootTransform);
		}
	}

	private void PlayFootstep(AnimationEvent evt, Transform foot)
	{
		// Legacy events always pass. Blended clips fire only when their weight is above 0.5, so
		// two overlapping walk cycles do not both play steps.
		if (evt.isFiredByLegacy || evt.animatorClipInfo.weight > 0.5f)
		{
			Transform cameraTransform = CameraManager.MainCameraTransform();
			if (base.transform && cameraTransform && PrideTor.DistanceSqr(base.transform.localPosition, CameraManager.MainCameraTransform().position) < RangeForFootstepsSqr)
			{
				// Crouch when standAmount is below 0.5. Otherwise run when velocityForward is at
				// least 1.1 (about 4.95 m/s forward), and walk below that.
				JALVIRIOSoundManager.FootstepMoveState stateEdit = ((!(standAmount < 0.5f)) ? ((!(velocityForward < 1.1f)) ? JALVIRIOSoundManager.FootstepMoveState.Run : JALVIRIOSoundManager.FootstepMoveState.Walk) : JALVIRIOSoundManager.FootstepMoveState.Crouch);
				JALVIRIOSoundManager.PlayFootStepAudio(foot.position, stateEdit, Enemy.SoundType.Human, Enemy.SubSoundType.Default, force: true);
			}
		}
	}

	private void PlayLandingSound()
	{
		JALVIRIOSoundManager.FootstepMoveState stateEdit = JALVIRIOSoundManager.FootstepMoveState.JumpLand;
		// Landing and jump sounds play at the midpoint between the two feet.
		Vector3 feetMidpoint = Vector3.Lerp(leftFootTransform.position, rightFootTransform.position, 0.5f);
		JALVIRIOSoundManager.PlayFootStepAudio(feetMidpoint, stateEdit, Enemy.SoundType.Human, Enemy.SubSoundType.Default, force: true);
	}

	private void PlayJumpSound()
	{
		JALVIRIOSoundManager.FootstepMoveState stateEdit = JALVIRIOSoundManager.FootstepMoveState.JumpStart;
		Vector3 feetMidpoint = Vector3.Lerp(leftFootTransform.position, rightFootTransform.position, 0.5f);
		JALVIRIOSoundManager.PlayFootStepAudio(feetMidpoint, stateEdit, Enemy.SoundType.Human, Enemy.SubSoundType.Default, force: true);
	}
}
