/*
 * Moves a CharacterController-based first-person player each frame and makes it sound and bob as
 * it goes. Update reads jump and crouch input, animates the crouch height and handles landing,
 * then calls DoFixedUpdate. DoFixedUpdate builds a velocity from input, slope, gravity, platforms,
 * impulses and teleports, then calls Move. During that Move, OnControllerColliderHit fills a fixed
 * contact buffer, and PerformGroundCollision reduces it to the flattest contact; the resulting
 * groundAngle gates jumping and sliding on the next frame. A step cycle driven by the actual
 * velocity triggers alternating footsteps and head bob, while an RVO agent follows the player so
 * path agents avoid it, and an anti-tunnelling check snaps the player back if a move crossed
 * static geometry.
 */
using System;
using Pathfinding.RVO;
using Rewired;
using UnityEngine;
using UnityStandardAssets.Utility;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[RequireComponent(typeof (CharacterController))]
public class PTTRFirstPersonController : MonoBehaviour
{
	private const float StopSpeed = 1f;

	/// <summary>
	/// Used in GetCurrentMoveTypeSpeed: the power multiplier scales the base walk speed while
	/// pttrPlayer.speedPowerTime is positive.
	/// </summary>
	private const float SpeedPowerWalkMultiplier = 1.6f;
	private const float SpeedPowerRunMultiplier = 1.6f;
	/// <summary>
	/// Per-point boost addition; GetCurrentMoveTypeSpeed caps speedBoost times this value at 4.
	/// </summary>
	private const float SpeedBoostWalkAddition = 0.2f;
	private const float SpeedBoostRunAddition = 0.15f;

	/// <summary>
	/// Indexed by pttrPlayer.speedUpgrade in GetCurrentMoveTypeSpeed, so the upgrade level must
	/// stay within 0 to 3 or the lookup throws.
	/// </summary>
	public static float[] SpeedUpgradeWalkAddition = new [] { 0f, 0.2f, 0.3f, 0.5f };
	public static float[] SpeedUpgradeRunAddition = new [] { 0f, 0.2f, 0.3f, 0.5f };

	private const string SoundFootstepDefault = "FootstepDefault";
	private const string SoundFootstepCarpet = "FootstepCarpet";
	private const string SoundFootstepWood = "FootstepWood";
	private const string SoundFootstepSand = "FootstepSand";
	private const string SoundFootstepMetal = "FootstepMetal";
	private const string SoundFootstepGrate = "FootstepGrate";

	private const string SoundFootstepDefaultBlood = "FootstepDefaultBlood";
	private const string SoundFootstepCarpetBlood = "FootstepCarpetBlood";
	private const string SoundFootstepWoodBlood = "FootstepWoodBlood";
	private const string SoundFootstepSandBlood = "FootstepSandBlood";
	private const string SoundFootstepMetalBlood = "FootstepMetalBlood";
	private const string SoundFootstepGrateBlood = "FootstepGrateBlood";

	private const string SoundJumpDefault = "JumpDefault";
	private const string SoundJumpCarpet = "JumpCarpet";
	private const string SoundJumpWood = "JumpWood";
	private const string SoundJumpSand = "JumpSand";
	private const string SoundJumpMetal = "JumpMetal";
	private const string SoundJumpGrate = "JumpGrate";

	private const string SoundJumpDefaultBlood = "JumpDefaultBlood";
	private const string SoundJumpCarpetBlood = "JumpCarpetBlood";
	private const string SoundJumpSandBlood = "JumpSandBlood";
	private const string SoundJumpWoodBlood = "JumpWoodBlood";
	private const string SoundJumpMetalBlood = "JumpMetalBlood";
	private const string SoundJumpGrateBlood = "JumpGrateBlood";

	private const string SoundLandDefault = "LandDefault";
	private const string SoundLandCarpet = "LandCarpet";
	private const string SoundLandSand = "LandSand";
	private const string SoundLandWood = "LandWood";
	private const string SoundLandMetal = "LandMetal";
	private const string SoundLandGrate = "LandGrate";

	private const string SoundLandDefaultBlood = "LandDefaultBlood";
	private const string SoundLandCarpetBlood = "LandCarpetBlood";
	private const string SoundLandSandBlood = "LandSandBlood";
	private const string SoundLandWoodBlood = "LandWoodBlood";
	private const string SoundLandMetalBlood = "LandMetalBlood";
	private const string SoundLandGrateBlood = "LandGrateBlood";

	/// <summary>
	/// Multiplies speed while crouching on the ground; blockSpeedMod does the same while blocking
	/// on the ground, and the two stack when both hold.
	/// </summary>
	[SerializeField] private float m_CrouchSpeedMod = 0.5f;
	private float blockSpeedMod = 0.7f;
	/// <summary>
	/// Scale how fast the step cycle and head bob advance per unit of velocity; crouchStepLengthen
	/// replaces the walk or run factor while crouching.
	/// </summary>
	public float stepScale = 2f;
	public float crouchStepLengthen = 0.7f;
	/// <summary>
	/// Rewritten on every GetInput call: true unless the run button (or block, when swapped) is
	/// held, and forced true while crouching.
	/// </summary>
	[SerializeField] private bool m_IsWalking;
	[SerializeField] private float m_WalkSpeed;
	/// <summary>
	/// Used in place of Physics.gravity when LevelModifiers.ZeroG is set, both for sliding and for
	/// airborne fall.
	/// </summary>
	private static Vector3 ZeroGGravity = new Vector3(0f, -2f, 0f);

	/// <summary>
	/// Base walk speeds, with the Beneath variants used when GameManager.IsBeneath is set. Running
	/// adds runSpeedDifference (or its Beneath variant) to the boosted walk speed rather than
	/// multiplying it.
	/// </summary>
	private const float walkSpeed = 6;
	private const float walkSpeedBeneath = 10;
	[SerializeField] private float m_RunSpeed;
	private const float runSpeedDifference = 3;
	private const float runSpeedDifferenceBeneath = 4;
	
	/// <summary>
	/// Multiply the step-cycle and head-bob rate in Beneath mode: the walk value applies while
	/// crouching or walking, the run value otherwise, and 1 applies outside Beneath.
	/// </summary>
	private const float BeneathWalkSpeedModForStepsAndBob = 0.6f;
	private const float BeneathRunSpeedModForStepsAndBob = 0.64285713f;
	
	[SerializeField] private float m_RunstepLenghten;
	[SerializeField] private float m_JumpSpeed;
	[SerializeField] private float m_StickToGroundForce;
	[SerializeField] private float m_GravityMultiplier;
	[SerializeField] private FOVKick m_FovKick = new FOVKick();
	[SerializeField] private bool m_UseFovKick;
	[SerializeField] public bool m_UseHeadBob;
	[SerializeField] private CurveControlledBob m_HeadBob = new CurveControlledBob();
	[SerializeField] private LerpControlledBob m_JumpBob = new LerpControlledBob();
	[SerializeField] private float m_StepInterval;
	private Camera m_Camera;
	/// <summary>
	/// Jump buffer deadline. A press sets it to now plus 2 s if grounded or 0.1 s if airborne,
	/// DoFixedUpdate jumps while Time.time is below it, and -10 clears it.
	/// </summary>
	private float jumpButtonPressedTime = -10;
	private float m_YRotation;
	private Vector2 m_Input;
	/// <summary>
	/// Velocity in units per second, carried across frames so that gravity accumulates on y; x and
	/// z are overwritten from input on every DoFixedUpdate.
	/// </summary>
	private Vector3 m_MoveDir = Vector3.zero;
	/// <summary>
	/// Sums ApplyImpulseForce calls between frames; DoFixedUpdate consumes it and zeroes it, and a
	/// y above 0.01 counts as a jump.
	/// </summary>
	private Vector3 impulseForce = Vector3.zero;
	private CharacterController m_CharacterController;
	private CollisionFlags m_CollisionFlags;
	private bool m_PreviouslyGrounded;
	/// <summary>
	/// Reset while grounded. On landing, more than one airborne frame triggers the bob, and more
	/// than 0.5 s also triggers the landing sound and fall damage.
	/// </summary>
	private int numNonGroundedFrames;
	private float nonGroundedTime;
	private Vector3 m_OriginalCameraPosition;
	/// <summary>
	/// Advanced by ProgressStepCycle; a footstep plays whenever it passes m_NextStep, which then
	/// moves m_StepInterval further ahead.
	/// </summary>
	private float m_StepCycle;
	private float m_NextStep;
	private bool m_Jumping;
	private bool m_Crouching;
	/// <summary>
	/// Set from the physics material of the chosen ground contact in PerformGroundCollision, and 1
	/// when there is none.
	/// </summary>
	[NonSerialized] public float friction = 1f;
	[NonSerialized] private float lastRunTime = -2f;

	/// <summary>
	/// startedCrouchTime marks when the current crouch hold began. timeSinceCrouch counts unscaled,
	/// unpaused time since release and stays 0 while held. standAmount runs from 0 (crouched) to 1
	/// (standing).
	/// </summary>
	private float startedCrouchTime = -5;
	public float standAmount = 1f;
	private float timeSinceCrouch = 100f;
	/// <summary>
	/// One contact reported by OnControllerColliderHit during the current Move; slope is the angle
	/// in degrees between the contact normal and world up.
	/// </summary>
	public struct ControllerCollisionInfo
	{
		public Vector3 normal;
		public float slope;
		public Vector3 moveDirection;
		public float moveLength;
		public Collider collider;
	}

	public bool IsRunning => isRunning;

	/// <summary>
	/// Holds up to 16 contacts filled during CharacterController.Move; any further contacts in a
	/// frame are dropped, and collisionsThisFrame is reset after each Move.
	/// </summary>
	private ControllerCollisionInfo[] frameCollisions = new ControllerCollisionInfo[MaxCollisionsPerFrame];
	/// <summary>
	/// Rigidbody under the player and its pose on the last frame. The change in position between
	/// frames is added to the motion so the player rides moving platforms; rotation is stored but
	/// only position feeds the motion.
	/// </summary>
	Rigidbody platformStandingOn;
	Vector3 platformStandingOnPosition;
	Quaternion platformStandingOnRotation;
  
	/// <summary>
	/// One-shot offsets set from outside. teleportAmount is added directly to the next motion, and
	/// inputTeleportDistance moves that far horizontally along the input direction, or along facing
	/// when there is no input. Both are cleared after use.
	/// </summary>
	[SerializeField] public Vector3 teleportAmount;
	[SerializeField] public float inputTeleportDistance;


	/// <summary>
	/// Written by PerformGroundCollision from the flattest contact. A groundAngle above the
	/// controller's slopeLimit blocks jumping and makes DoFixedUpdate slide the player along
	/// groundedGravityVec.
	/// </summary>
	public Vector3 groundNormalVector;
	public Vector3 groundedGravityVec;
	public float groundAngle;

	/// <summary>
	/// Toggled after each grounded footstep so the sound source alternates between the feet.
	/// </summary>
	private bool leftFootNext;
	public Transform leftFoot;
	public Transform rightFoot;
	public Transform headJoint;

	public LayerMask soundSurfaceLayerMask;
	public LayerMask groundingLayerMask;
	public bool isRunning;
	private readonly Vector3 Vector3Down = new Vector3(0f, -1f, 0f);

	/// <summary>
	/// Breadcrumb decal settings: the ray starts 0.3 above the foot, and the colour is black at 0.2
	/// alpha.
	/// </summary>
	private readonly Vector3 addBreadcrumbVec = new Vector3(0, 0.3f, 0f);
	private readonly Color BreadCrumbColour = new Color(0f, 0f, 0f, 0.2f);

	private readonly Vector3 BreadCrumbSize = new Vector3(0.07f, 0.13f, 0.3f);

	private Vector3 Vector3Up = Vector3.up;

	/// <summary>
	/// Delay after pressing before the height starts shrinking, and how long after release
	/// RecentCrouch stays true.
	/// </summary>
	private const float StartCrouchingAfterTime = 0.001f;
	private const float RecentCrouchBufferTime = 0.3f;

	// standing crouch
	private const float CrouchHeightDelta = 0.4f;
	private const float NormalHeight = 1.7f;
	/// <summary>
	/// Controller height is 1.7 standing and 1.3 crouched; the head joint's local y is 0.6 standing
	/// and 0.2 crouched.
	/// </summary>
	private const float CrouchHeight = NormalHeight - CrouchHeightDelta;
	private const float HeadJointNormalHeight = 0.6f;
	private const float HeadJointCrouchHeight = HeadJointNormalHeight - CrouchHeightDelta;
	/// <summary>
	/// standAmount changes by CrouchSpeed per second, so a full crouch or stand takes 0.1 s at
	/// normal time scale.
	/// </summary>
	private const float CrouchSpeed = 10f;
	private const float CrouchSpeedRecip = 0.1f;

	int collisionsThisFrame;
	private const int MaxCollisionsPerFrame = 16;

	/// <summary>
	/// Accumulates vertical ladder travel; every 0.15 units of travel plays one metal footstep.
	/// </summary>
	float ladderMovementAccumulation;
	private const float LadderMovementAmountForFootstep = 0.15f;
	private PTTRPlayer pttrPlayer;
	/// <summary>
	/// Registered in OnEnable and removed in OnDisable; set only when an RVOSimulator exists in the
	/// scene.
	/// </summary>
	private IAgent rvoAgent;
	private Simulator simulator;
	/// <summary>
	/// Current move speed from GetInput, shared by DoFixedUpdate, GetInputVector and the step and
	/// bob updates.
	/// </summary>
	private float speed;

	public Vector3 PreviousMovement => m_MoveDir;
	public Vector3 Velocity => m_CharacterController.velocity;
	/// <summary>
	/// Anti-tunnelling state: testLockPosA is the last position accepted as safe, and testLockPosB
	/// is the current position checked against it in Update.
	/// </summary>
	Vector3 testLockPos;
	Vector3 testLockPosA;
	Vector3 testLockPosB;

	/// <summary>
	/// Superhot time-scale state: starting an attack sets forceSpeedTime half a real second ahead,
	/// which holds time at normal speed until then.
	/// </summary>
	private bool previousIsAttacking;
	private float forceSpeedTime = 1f;

	/// <summary>
	/// The RVO agent is kept 1 unit below the transform position.
	/// </summary>
	private readonly Vector3 PlayerYOffset = new Vector3(0f, 1f, 0);
	/// <summary>
	/// Caches components and finds the camera, falling back from Camera.main to CameraManager's
	/// camera and then to any camera. The camera's starting local position is the rest height that
	/// head bob returns to, and m_NextStep starts at 0 so the first step plays as soon as the cycle
	/// advances.
	/// </summary>
	private void Start()
	{
		pttrPlayer = GetComponent<PTTRPlayer>();

		m_CharacterController = GetComponent<CharacterController>();

		m_Camera = Camera.main;
		if (m_Camera == null)
		{
			if (CameraManager.MainCameraTransform())
				m_Camera = CameraManager.MainCameraTransform().GetComponent<Camera>();
			if (m_Camera == null)
				m_Camera = FindObjectOfType<Camera>();
		}

		m_OriginalCameraPosition = m_Camera.transform.localPosition;
		m_FovKick.Setup(m_Camera);
		m_HeadBob.Setup(m_Camera, m_StepInterval);
		m_StepCycle = 0f;
		m_NextStep = m_StepCycle/2f;
		m_Jumping = false;

		testLockPosA = transform.position;
		testLockPosB = transform.position;
	}

	/// <summary>
	/// Registers an RVO agent if a simulator exists, and resets the safe anchor so that a position
	/// change made while disabled is not treated as tunnelling.
	/// </summary>
	private void OnEnable()
	{
		var simulatorObj = FindObjectOfType<Pathfinding.RVO.RVOSimulator>();
		if (simulatorObj != null)
		{
			simulator = simulatorObj.GetSimulator();
			if (simulator != null)
			{
				rvoAgent = simulator.AddAgent(transform.position);
				UpdateAgentProperties();
				rvoAgent.Teleport(transform.position - PlayerYOffset);
			}
		}

		testLockPosA = transform.position;
		testLockPosB = transform.position;
	}

	protected void UpdateAgentProperties()
	{
		// The radius is 0.3 units. Zero neighbours and horizons mean the
		// agent only acts as an obstacle to others.
		rvoAgent.Radius = 0.3f;
		rvoAgent.MaxSpeed = 4.5f;
		rvoAgent.Height = 1.8f;

		rvoAgent.AgentTimeHorizon = 0f;

		rvoAgent.ObstacleTimeHorizon = 0f;

		rvoAgent.Locked = false;
		//  for optimization
		rvoAgent.Disabled = false;
		rvoAgent.MaxNeighbours = 0;
		rvoAgent.DebugDraw = false;
		rvoAgent.NeighbourDist = 0f;
	}

	/// <summary>
	/// simulator stays null when OnEnable found none, so there is nothing to remove.
	/// </summary>
	private void OnDisable()
	{
		if (simulator == null)
			return;
		simulator.RemoveAgent(rvoAgent);
	}

	// Update is called once per frame
	private void Update()
	{
		// If the player moved more than 0.2 from the safe position (ignoring y while grounded) and
		// a ray along that path hits static geometry, the transform is snapped back. The
		// controller is disabled around the write so it does not undo the teleport. Example: A
		// (0,0,0) and B (0,0,0.5) grounded give dMag 0.5 and a ray of length 0.5 toward +z.
		testLockPosB = transform.position;
		if (DebugManager.FreeCam || !PTTRPlayer.CanControl)
			testLockPosA = testLockPosB;
		else
		{
			var deltaPos = testLockPosB - testLockPosA;

			bool isGrounded = m_CharacterController.isGrounded;
			if (isGrounded)
				deltaPos.y = 0f;
			float dMag = deltaPos.magnitude;
			if (dMag > 0.2f)
			{
				deltaPos /= dMag;
				if (Physics.Raycast(testLockPosA, deltaPos, dMag, LayerManager.StaticDefaultMask))
				{
					m_CharacterController.enabled = false;
					transform.position = testLockPosA;
					m_CharacterController.enabled = true;
				}
				else
				{
					if (isGrounded)
						testLockPosA = testLockPosB;
				}
			}
		}
		
		// Runs when unpaused, or in multiplayer even while paused so the body keeps simulating;
		// input reading is skipped while paused.
		if (!GameManager.Paused || NetworkManager.IsMultiplayer)
		{
			if (!GameManager.Paused)
			{
				if (PTTRPlayer.CanControl && InputSystem.GetButtonDown(InputSystem.ActionJump) && !PTTRPlayer.InLadder && !PTTRPlayer.StoppedByChest)
				{
					if (!LevelSetup.Instance || !LevelSetup.Instance.cantJump)
					{
						if (groundAngle <= m_CharacterController.slopeLimit)
						{
							// Buffers the press: a grounded press stays valid for 2 s, and an
							// airborne one for 0.1 s, so a press just before landing still jumps.
							jumpButtonPressedTime = Time.time + (m_CharacterController.isGrounded ? 2f : 0.1f);
						}
					}
				}

				m_Crouching = PTTRPlayer.CanControl && !PTTRPlayer.StoppedByChest && InputSystem.GetButton(InputSystem.ActionCrouch);
				// timeSinceCrouch above 0 means the button was up last frame, so this is a new
				// hold and its start time is recorded.
				if (m_Crouching)
				{
					if (timeSinceCrouch > 0f)
						startedCrouchTime = Time.time;
					timeSinceCrouch = 0f;
				}
				else
				{
					timeSinceCrouch += TimeScaleManager.UnscaledUnPausedDeltaTime;
				}
			}

			// Crouch.
			if (m_Crouching && Time.time - startedCrouchTime > StartCrouchingAfterTime && standAmount > 0f)
			{
				// Crouching lowers standAmount. The height follows the eased curve 1-(1-s)^2 while
				// the head joint follows s linearly: at s=0.5 the height is 1.3+0.4*0.75=1.6 and
				// the head y is 0.4.
				standAmount -= (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * CrouchSpeed;
				if (standAmount < 0f)
					standAmount = 0f;

				m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, 1f - Mathf.Pow(1f - standAmount,2f));
				Vector3 headJointLocalPos = headJoint.localPosition;
				headJointLocalPos.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
				headJoint.localPosition = headJointLocalPos;
			}
			else if (!m_Crouching && standAmount < 1f)
			{
				standAmount += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * CrouchSpeed;
				if (standAmount >= 1f)
					standAmount = 1f;
				
			
				// Standing up uses a linear height, so s=0.5 gives 1.5 here, unlike the eased
				// crouch curve.
				m_CharacterController.height = Mathf.Lerp(CrouchHeight, NormalHeight, standAmount);
				Vector3 headJointLocalPos = headJoint.localPosition;
				headJointLocalPos.y = Mathf.Lerp(HeadJointCrouchHeight, HeadJointNormalHeight, standAmount);
				headJoint.localPosition = headJointLocalPos;
			}
			
			if (m_Jumping && m_MoveDir.y > 0f)
			{
				// Cancels upward velocity when the head hits a ceiling during a jump.
				if ((m_CollisionFlags & CollisionFlags.Above) != 0)
					m_MoveDir.y = 0f;
			}

			if (!DebugManager.FreeCam)
			{
				// A landing counts only after more than one airborne frame, which filters out
				// single-frame ground flicker; in the Beneath hub it skips the bob, the sound and
				// fall damage.
				if (!m_PreviouslyGrounded && m_CharacterController.isGrounded && numNonGroundedFrames > 1)
				{
					if (!GameManager.IsBeneathHub)
					{
						StartCoroutine(m_JumpBob.DoBobCycle());

						if (nonGroundedTime > 0.5f)
						{
							PlayLandingSound();
							pttrPlayer.FallDamage(nonGroundedTime);
							if (NetworkManager.IsMultiplayer)
							{
								NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Land);
							}
						}
					}

					m_MoveDir.y = 0f;
					m_Jumping = false;
				}

				// Walking off a ledge without jumping zeroes the vertical velocity, so the
				// stick-to-ground force does not carry into the fall.
				if (!m_CharacterController.isGrounded && !m_Jumping && m_PreviouslyGrounded)
				{
					m_MoveDir.y = 0f;
				}
			}

			m_PreviouslyGrounded = m_CharacterController.isGrounded;


			if (m_PreviouslyGrounded)
			{
				numNonGroundedFrames = 0;
				nonGroundedTime = 0f;
			}
			else
			{
				numNonGroundedFrames++;
				nonGroundedTime += EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime;
			}

			// Movement runs here inside Update, after the grounding state has been refreshed.
			DoFixedUpdate();
		}
	}

	private void LateUpdate()
	{
		// Only the host or single player drives the agent, moving it to the final position after
		// the Move made in Update.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (rvoAgent != null)
			{
				rvoAgent.Teleport(transform.position - PlayerYOffset);
			}
		}
	}

	/// <summary>
	/// Several calls before the next DoFixedUpdate add together.
	/// </summary>
	public void ApplyImpulseForce(Vector3 force)
	{
		impulseForce += force;
	}

	public bool IsCrouching()
	{
		return m_Crouching;
	}

	/// <summary>
	/// True while crouching and for 0.3 s of unscaled, unpaused time after release.
	/// </summary>
	public bool RecentCrouch()
	{
		return m_Crouching || timeSinceCrouch < RecentCrouchBufferTime;
	}

	public bool IsJumping()
	{
		return m_Jumping;
	}

	private void PlayLandingSound()
	{
		JALVIRIOSoundManager.PlayFootStepAudio((leftFoot.position+rightFoot.position) * 0.5f, JALVIRIOSoundManager.FootstepMoveState.JumpLand,
			Enemy.SoundType.Player, Enemy.SubSoundType.Default, true);
		
		// Pushes the next footstep half a unit of cycle later so a step does not play on top of
		// the landing.
		m_NextStep = m_StepCycle + .5f;
	}

	private void PlayJumpSound()
	{
		JALVIRIOSoundManager.PlayFootStepAudio((leftFoot.position+rightFoot.position) * 0.5f, JALVIRIOSoundManager.FootstepMoveState.JumpStart,
			Enemy.SoundType.Player, Enemy.SubSoundType.Default, true);
	}

	// Returns a Vector3 containing the normalized input direction.
	public Vector3 GetInputVector()
	{
		// Read input
		GetInput(out speed);

		// Builds the same direction as DoFixedUpdate, but without the length clamp and with the
		// top-down axes always negated. The GetInput call above also updates m_Input, m_IsWalking,
		// isRunning and speed.
		Vector3 direction;

		if (!CameraManager.TopDownMode)
		{
			// Always move along the camera forward as it is the direction that it being aimed at
			if (!DebugManager.FreeCam)
			{
				direction = transform.forward * m_Input.y + transform.right * m_Input.x;
			}
			else
			{
				direction = Camera.main.transform.forward * m_Input.y + Camera.main.transform.right * m_Input.x;
			}
		}
		else
		{
			direction.x = - m_Input.x;
			direction.y = 0f;
			direction.z = - m_Input.y;
		}
		
		// Get a normal for the surface that is being touched to move along it
		if (!DebugManager.FreeCam)
		{
			// Projecting onto the ground normal tilts the input to follow slopes, so walking up a
			// ramp gains an upward component.
			Physics.SphereCast(transform.position, m_CharacterController.radius, Vector3.down, out RaycastHit hitInfo,
				m_CharacterController.height / 2f, groundingLayerMask);
			direction = Vector3.ProjectOnPlane(direction, hitInfo.normal);
		}

		return direction;
	}

	/// <summary>
	/// Per-frame movement step called from Update: builds m_MoveDir, adds platform and teleport
	/// displacement (not scaled by time), calls Move, then updates ground info, the step cycle and
	/// the camera bob. PerformGroundCollision needs the contacts gathered during this Move, and its
	/// groundAngle is read by the next frame's jump check.
	/// </summary>
	private void DoFixedUpdate()
	{
		if (GameManager.IsDead || m_CharacterController == null || pttrPlayer == null || pttrPlayer.weaponAttack == null)
			return;
		// During enemy slow time the player uses unscaled time, so slow motion does not slow the
		// player's own movement.
		var deltaTime = EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime;

		// Read input
		GetInput(out speed);

		// Always move along the camera forward as it is the direction that it being aimed at
		Vector3 direction;

		if (!GameManager.Paused)
		{
			if (!CameraManager.TopDownMode)
			{
				if (!DebugManager.FreeCam)
				{
					direction = transform.forward * m_Input.y + transform.right * m_Input.x;
				}
				else
				{
					var mainCamTrans = CameraManager.MainCameraTransform();
					if (mainCamTrans != null)
					{
						direction = mainCamTrans.forward * m_Input.y + mainCamTrans.right * m_Input.x;
					}
					else
					{
						direction = default;
					}
				}
			}
			else
			{
				// Top-down mode maps the stick axes straight to world x and z, negated when the
				// camera is flipped.
				direction.y = 0f;

				if(!CameraManager.TopDownFlippedCam)
				{
					direction.x = m_Input.x;
					direction.z = m_Input.y;
				}
				else
				{
					direction.x = - m_Input.x;
					direction.z = - m_Input.y;
				}
			}

			// Get a normal for the surface that is being touched to move along it
			if (!DebugManager.FreeCam)
			{
				Physics.SphereCast(transform.position, m_CharacterController.radius, Vector3.down, out RaycastHit hitInfo,
					m_CharacterController.height / 2f, groundingLayerMask);
				direction = Vector3.ProjectOnPlane(direction, hitInfo.normal);
			}

			// Clamps only when the length exceeds 1, so partial analogue tilt keeps its partial
			// speed.
			var dirMag = direction.sqrMagnitude;
			if (dirMag > 1f)
			{
				direction.Normalize();
			}

			// The sprint animation needs running and an input length of at least 0.7 (compared
			// squared).
			if (isRunning && dirMag > 0.7f * 0.7f)
			{
				pttrPlayer.weaponAttack.animSprintDesired = 1f;
			}
			else
			{
				pttrPlayer.weaponAttack.animSprintDesired = 0f;
			}
		}
		else
		{
			direction.x = 0f;
			direction.y = 0f;
			direction.z = 0f;
		}

		// Climbing needs forward input above 0.2 while on a ladder; it suppresses ground stick and
		// gravity, and y is then driven by camera pitch below.
		var isClimbing = !GameManager.Paused && PTTRPlayer.InLadder && m_Input.y > 0.2f;

		var platformMove = Vector3.zero;

		// Only FreeCam takes y from input; otherwise y keeps last frame's value so gravity
		// accumulates.
		m_MoveDir.x = direction.x * speed;
		if (DebugManager.FreeCam)
			m_MoveDir.y = direction.y * speed;

		m_MoveDir.z = direction.z * speed;


		if (m_CharacterController.isGrounded)
		{
			if (!DebugManager.FreeCam)
			{
				// Platform motion is the platform's change in position since last frame, added
				// only when the same rigidbody was under the player on both frames, so stepping
				// onto a new platform adds no jump. For a LevelEditorPrimitive, the primitive's
				// own transform is tracked instead of the rigidbody pose.
				var newPlatform = PlatformStandingOn();
				if (newPlatform)
				{
					var primitive = newPlatform.GetComponent<LevelEditorPrimitive>();

					Vector3 transformPos;
					Quaternion transformRotation;
					if (primitive)
					{
						transformPos = primitive.transform.position;
						transformRotation = primitive.transform.rotation;
					}
					else
					{
						transformPos = newPlatform.position;
						transformRotation = newPlatform.rotation;
					}


					if (platformStandingOn == newPlatform)
					{
						var platformDelta = transformPos - platformStandingOnPosition;
						platformMove += platformDelta;
					}

					platformStandingOnPosition = transformPos;
					platformStandingOnRotation = transformRotation;
				}
				else
				{
					platformStandingOnPosition.Set(0f, 0f, 0f);
					platformStandingOnRotation.Set(0f, 0f, 0f, 1f);
				}
				platformStandingOn = newPlatform;

				if (!isClimbing)
				{
					// A rising platform sets y to 0 rather than pushing down; otherwise the stick
					// force holds the controller to the ground on downward slopes and steps.
					if (platformMove.y > 0f)
					{
						m_MoveDir.y = 0f;
					}
					else
					{
						m_MoveDir.y = -m_StickToGroundForce;
					}

					bool jumpAttempted = false;
					if (Time.time < jumpButtonPressedTime)
					{
						// Jumping is refused in Beneath while in the shop or in a transition; the
						// buffered press stays until it expires.
						if (!GameManager.IsBeneath || (!Beneath.InShop && !Beneath.InTransition))
						{
							jumpAttempted = true;
							if (groundAngle <= m_CharacterController.slopeLimit)
							{
								PlayJumpSound();
								m_MoveDir.y = m_JumpSpeed;
								jumpButtonPressedTime = -10f;
								m_Jumping = true;
								groundAngle = 90f; // to stop from instant jumping/leaping up
								CharacterManager.LastFrameAPlayerJumped = Time.frameCount;
								if(NetworkManager.IsMultiplayer)
								{
									NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Jump);
								}

								if (CameraManager.TopDownMode)
								{
									pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_Jump);
								}
							}
						}
					}

					// Too-steep ground adds the slide vector from PerformGroundCollision plus
					// gravity times the multiplier, so the player slides down instead of standing.
					if (!jumpAttempted && groundAngle > m_CharacterController.slopeLimit)
					{
						// slide down hill

						m_MoveDir += groundedGravityVec;
						var gravity = !LevelModifiers.ZeroG ? Physics.gravity : ZeroGGravity;
						m_MoveDir += gravity * m_GravityMultiplier;
					}
				}
				else
				{
					m_MoveDir.y = 0f;
				}
			}
			else
			{
				platformStandingOn = null;
			}
		}
		else if (!DebugManager.FreeCam && !isClimbing && PTTRPlayer.UseGravity)
		{
			// apply gravity
			var gravity = !LevelModifiers.ZeroG ? Physics.gravity : ZeroGGravity;
			// Airborne gravity is scaled by deltaTime so m_MoveDir.y builds up as a velocity; it
			// is skipped while climbing or when PTTRPlayer.UseGravity is false.
			m_MoveDir += gravity * (m_GravityMultiplier * deltaTime);
		}

		// An upward impulse counts as a jump: the buffer is cleared, m_Jumping is set so the
		// landing logic runs, and the y impulse is added once.
		if(impulseForce.y > 0.01f)
		{
			jumpButtonPressedTime = -10f;
			m_Jumping = true;
			groundAngle = 90f; // to stop from instant jumping/leaping up

			m_MoveDir.y += impulseForce.y;
		}

		if (isClimbing && Camera.main)
		{
			// Climb speed is forward input times the camera forward's y, so looking up climbs and
			// looking down descends; y is capped at 5.
			var forwardY = m_Input.y * Camera.main.transform.forward.y;
			ladderMovementAccumulation += Mathf.Abs(forwardY) * Time.deltaTime;
			if (ladderMovementAccumulation > LadderMovementAmountForFootstep)
			{
				ladderMovementAccumulation -= LadderMovementAmountForFootstep;
				JALVIRIOSoundManager.PlayFootStepAudio(leftFoot.position, JALVIRIOSoundManager.FootstepMoveState.Walk,
					Enemy.SoundType.Player, Enemy.SubSoundType.Default, SoundSurface.SurfaceType.Metal);
			}

			m_MoveDir.y += forwardY;

			if (m_MoveDir.y >= 5f)
				m_MoveDir.y = 5f;
		}

		// The horizontal impulse affects only this frame, because x and z are rebuilt from input
		// on the next one.
		m_MoveDir.x += impulseForce.x;
		m_MoveDir.z += impulseForce.z;
		impulseForce.Set(0f, 0f, 0f);

		if (pttrPlayer.impactForceMagnitude > 0f)
		{
			// The impact force is added, doubled, on every frame its magnitude stays positive.
			var forceMD = pttrPlayer.impactForceDirection * pttrPlayer.impactForceMagnitude * 2f;
			m_MoveDir.x += forceMD.x;
			m_MoveDir.y += forceMD.y;
			m_MoveDir.z += forceMD.z;
		}

		// Teleport offsets go into platformMove, which is not multiplied by deltaTime, so they
		// move the exact distance in one Move.
		if (Mathf.Abs(teleportAmount.x) > 0f || Mathf.Abs(teleportAmount.y) > 0f || Mathf.Abs(teleportAmount.z) > 0f)
		{
			platformMove.x += teleportAmount.x;
			platformMove.y += teleportAmount.y;
			platformMove.z += teleportAmount.z;
		}

		teleportAmount.Set(0f, 0f, 0f);

		if (inputTeleportDistance > 0f)
		{
			// Uses the horizontal part of the unit direction, so a direction tilted by the ground
			// projection covers slightly less than inputTeleportDistance.
			Vector3 tFwd = direction.normalized;
			if (tFwd.z == 0f && tFwd.x == 0f)
			{
				tFwd = transform.forward;
			}
			tFwd.y = 0f;

			platformMove.x += tFwd.x * inputTeleportDistance;
			platformMove.z += tFwd.z * inputTeleportDistance;
			inputTeleportDistance = 0f;
		}

		if (DebugManager.FreeCam)
		{
			transform.Translate(m_MoveDir * deltaTime, Space.World);
		}
		else
		{
			// Move runs only when the player has no parent; when parented, nothing moves here, but
			// the step cycle and bob still update.
			if (transform.parent == null)
			{
				var motion = m_MoveDir * deltaTime + platformMove;
				// Holding run while pttrPlayer.slowMoRun is set caps the time scale at 0.2.
				if (pttrPlayer && pttrPlayer.canRun && ((!InputSystem.SwapBlockRun && InputSystem.GetButton(InputSystem.ActionRun)) || (InputSystem.SwapBlockRun && InputSystem.GetButton(InputSystem.ActionBlock))) && pttrPlayer.slowMoRun)
					TimeScaleManager.MaxTimeScale = 0.2f;
				else
				{
					TimeScaleManager.MaxTimeScale = 1f;
				}
				// The desired time scale follows movement: a direction length of 0.3 gives 0.6,
				// full input gives 1, and standing still gives the 0.02 floor. Slowing down
				// transitions at 2.5 and speeding up at 0.7.
				if (SuperhotMaterials.DoSuperhot && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo) && PTTRPlayer.CanControl && pttrPlayer && pttrPlayer.weaponAttack && !pttrPlayer.IsDead())
				{
					const float speedForMove = 1f;
					if (TimeScaleManager.DesiredTimeScale < Time.timeScale)
					{
						TimeScaleManager.TransitionSpeed = 2.5f;
					}
					else
					{
						TimeScaleManager.TransitionSpeed = 0.7f;
					}

					if (previousIsAttacking != pttrPlayer.weaponAttack.IsAttacking())
					{
						if (pttrPlayer.weaponAttack.IsAttacking())
						{
							forceSpeedTime = Time.realtimeSinceStartup + 0.5f;
						}
					}

					// Starting an attack, or a throw within the last half real second, forces time
					// back to normal speed.
					if (forceSpeedTime > Time.realtimeSinceStartup || pttrPlayer.lastThrowTime > Time.realtimeSinceStartup - 0.5f)
					{
						TimeScaleManager.DesiredTimeScale = speedForMove;
						TimeScaleManager.TransitionSpeed = 2.5f;
					}
					else
					{
						TimeScaleManager.DesiredTimeScale = Mathf.Clamp(direction.magnitude * 2f, 0.02f, speedForMove);
					}

					previousIsAttacking = pttrPlayer.weaponAttack.IsAttacking();
				}

				// Move raises OnControllerColliderHit for each contact, filling frameCollisions
				// before PerformGroundCollision below.
				m_CollisionFlags = m_CharacterController.Move(motion);

				// The safe anchor moves here after any horizontal motion or while jumping, so the
				// next Update check sees only displacement made outside Move.
				if (IsJumping() || Mathf.Abs(motion.x) > 0f || Mathf.Abs(motion.z) > 0f)
				{
					testLockPosA = transform.position;
				}
			}

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				if (rvoAgent != null)
				{
					// The agent receives the intended velocity, including gravity on y.
					rvoAgent.DesiredVelocity = m_MoveDir;
				}
			}

			if ((m_CollisionFlags & CollisionFlags.Below) != 0)
			{
				PerformGroundCollision();
			}

			// Reset even when not grounded, so contacts never carry over into the next frame.
			collisionsThisFrame = 0;
		}

		ProgressStepCycle(speed);
		UpdateCameraPosition(speed);
	}

	/// <summary>
	/// Call after moving the player from other code so the next tunnel check does not snap the
	/// player back.
	/// </summary>
	public void ForcePositionChecksTo(Vector3 pos)
	{
		testLockPosA = pos;
		testLockPosB = pos;
	}

	/// <summary>
	/// The cycle advances by actual speed times the mode factors and delta time, and only while
	/// there is input. Example: outside Beneath, speed 6, stepScale 2, walking, dt 0.02 adds 0.24.
	/// </summary>
	private void ProgressStepCycle(float speed)
	{
		float magSqrd = m_CharacterController.velocity.sqrMagnitude;
		if (magSqrd > 0f)
		{
			if (m_Input.x != 0f || m_Input.y != 0f)
			{
				float stepMod = (GameManager.IsBeneath ? (((IsCrouching() || m_IsWalking)) ? BeneathWalkSpeedModForStepsAndBob : BeneathRunSpeedModForStepsAndBob) : 1f);

				m_StepCycle += ((Mathf.Sqrt(magSqrd) * stepMod * stepScale) *
				                (IsCrouching() ? crouchStepLengthen : (m_IsWalking ? 1f : m_RunstepLenghten))) * (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime);
			}
		}

		// At most one footstep per frame, even if the cycle passed several intervals.
		if (!(m_StepCycle > m_NextStep))
		{
			return;
		}

		m_NextStep = m_StepCycle + m_StepInterval;

		PlayFootStepAudio();
	}

	private void PlayFootStepAudio()
	{
		// No sound and no foot swap while airborne, although m_NextStep has already advanced.
		if (!m_CharacterController.isGrounded)
		{
			return;
		}

		Vector3 soundOrigin;

		if (leftFootNext)
		{
			soundOrigin = leftFoot.position;
		} else
		{
			soundOrigin = rightFoot.position;
		}

		// The Breadcrumbs item leaves a decal under the stepping foot, using a ray cast 1 unit
		// down against static geometry.
		if (pttrPlayer.HasItem(Beneath.Item.Breadcrumbs))
		{
			if (Physics.Raycast(soundOrigin + addBreadcrumbVec, Vector3Down, out RaycastHit hit, 1f, LayerManager.StaticDefaultMask))
			{
				BloodDecalsManager.CreateDecal(hit.point, Vector3.up, transform.right, hit.collider, BreadCrumbColour, BreadCrumbSize);
			}
		}
		JALVIRIOSoundManager.PlayFootStepAudio(soundOrigin, (IsCrouching()) ? JALVIRIOSoundManager.FootstepMoveState.Crouch : ((!IsRunning) ? JALVIRIOSoundManager.FootstepMoveState.Walk : JALVIRIOSoundManager.FootstepMoveState.Run),
			Enemy.SoundType.Player, Enemy.SubSoundType.Default, true);

		leftFootNext = !leftFootNext;
	}

	/// <summary>
	/// Casts 0.5 down from the chosen foot and returns the hit collider's SoundSurface type, or the
	/// level default when there is no hit or no SoundSurface.
	/// </summary>
	private SoundSurface.SurfaceType SurfaceTypeUnderFoot(bool underLeftFoot = true)
	{
		Vector3 footPos;
		if (underLeftFoot)
			footPos = leftFoot.position;
		else
			footPos = rightFoot.position;

		var returnType = LevelSetup.DefaultSurfaceType;
		if (Physics.Raycast(footPos, Vector3Down, out RaycastHit hit, 0.5f, soundSurfaceLayerMask))
		{
			var source = hit.collider.GetComponent<SoundSurface>();
			if (source)
			{
				returnType = source.surfaceType;
			}
		}

		return returnType;
	}
	
	/// <summary>
	/// Casts a ray 1.5 down from the transform origin. It returns null for static ground and for a
	/// rigidbody the player is parented under.
	/// </summary>
	private Rigidbody PlatformStandingOn()
	{
		Rigidbody rb = null;

		if(Physics.Raycast(transform.position, Vector3Down, out RaycastHit hit, 1.5f, LayerManager.DefaultMask | LayerManager.StaticDefaultMask | LayerManager.StaticDefaultNoParticlesMask)) 
		{
			if(hit.collider)
			{
				rb = hit.collider.attachedRigidbody;
	
				if(rb != null && transform.IsChildOf(rb.transform))
				{
					rb = null;
				}
			}
		}

		return rb;
	}

	/// <summary>
	/// Clears the accumulated vertical velocity, so gravity builds again from zero.
	/// </summary>
	public void ResetGravity()
	{
		m_MoveDir.y = 0;
	}

	/// <summary>
	/// While moving and grounded, the head-bob curve sets the camera's local position from speed
	/// scaled like the step cycle; otherwise y returns to the original height. The landing bob
	/// offset is subtracted from y in both cases.
	/// </summary>
	private void UpdateCameraPosition(float speed)
	{

		if (!m_UseHeadBob)
		{
			return;
		}
		Vector3 newCameraPosition;
		if (m_CharacterController.velocity.magnitude > 0 && m_CharacterController.isGrounded)
		{
			float stepMod = (GameManager.IsBeneath ? ((IsCrouching() || m_IsWalking) ? BeneathWalkSpeedModForStepsAndBob : BeneathRunSpeedModForStepsAndBob) : 1f);
			m_Camera.transform.localPosition =
				m_HeadBob.DoHeadBob(m_CharacterController.velocity.magnitude * stepMod * stepScale *
				                    (IsCrouching() ? crouchStepLengthen : (m_IsWalking ? 1f : m_RunstepLenghten)));
			newCameraPosition = m_Camera.transform.localPosition;
			newCameraPosition.y = m_Camera.transform.localPosition.y - m_JumpBob.Offset();
		}
		else
		{
			newCameraPosition = m_Camera.transform.localPosition;
			newCameraPosition.y = m_OriginalCameraPosition.y - m_JumpBob.Offset();
		}

		m_Camera.transform.localPosition = newCameraPosition;
	}

	/// <summary>
	/// Base walk speed times the class, zone and power multipliers, plus the capped boost and
	/// upgrade additions; then Carefree, crouch or run, block and SlowBo. Example outside Beneath
	/// with all multipliers 1, no boost, upgrade 1 and running: 6+0.2+3=9.2; crouching on the
	/// ground with 0.5 instead gives 3.1.
	/// </summary>
	public float GetCurrentMoveTypeSpeed()
	{
		float speed = (GameManager.IsBeneath ? walkSpeedBeneath : walkSpeed) * pttrPlayer.playerClassObj.speedMultiplier * pttrPlayer.ZoneSpeedBoostMultiplier * ((pttrPlayer.speedPowerTime > 0) ? SpeedPowerWalkMultiplier : 1f) + Mathf.Min(pttrPlayer.speedBoost * SpeedBoostWalkAddition, 4f) + SpeedUpgradeWalkAddition[pttrPlayer.speedUpgrade];

		if (GameManager.IsBeneath && pttrPlayer.numEnemiesDetected == 0 && pttrPlayer.HasItem(Beneath.Item.Carefree))
		{
			speed *= 1.5f;
		}

		if (IsCrouching() && m_PreviouslyGrounded)
		{
			speed *= m_CrouchSpeedMod;
		}
		else if (!m_IsWalking)
		{
			speed += (GameManager.IsBeneath ? runSpeedDifferenceBeneath : runSpeedDifference);
		}

		if (pttrPlayer.blocking && m_PreviouslyGrounded)
		{
			speed *= blockSpeedMod;
		}
		
		if (PTTRPlayer.SlowBo)
		{
			speed *= 0.05f;
		}
		
		return speed;
	}
    
	/// <summary>
	/// Reads the axes, decides walk or run, applies the stick curve, computes speed, clamps the
	/// length to 1 and scales by angle.
	/// </summary>
	private void GetInput(out float speed)
	{
		float horizontal = InputSystem.GetAxis(InputSystem.ActionStrafe);
		float vertical = InputSystem.GetAxis(InputSystem.ActionMoveForward);

		if (!PTTRPlayer.CanControl || PTTRPlayer.StoppedByChest)
		{
			horizontal = 0f;
			vertical = 0f;
		}

		bool prevIsWalking = m_IsWalking;

		m_IsWalking = !(pttrPlayer.canRun && ((!InputSystem.SwapBlockRun && InputSystem.GetButton(InputSystem.ActionRun)) || (InputSystem.SwapBlockRun && InputSystem.GetButton(InputSystem.ActionBlock))));
		// In Beneath, running is allowed only while kickCooldown is positive, and at least 0.2 on
		// the first frame after walking; a run already underway continues through a jump.
		if (!m_IsWalking && GameManager.IsBeneath)
		{
			if (prevIsWalking || !m_Jumping)
			{
				// restrict kicking for a moment
				if (pttrPlayer.kickCooldown <= 0f || (prevIsWalking && pttrPlayer.kickCooldown < 0.2f))
					m_IsWalking = true;
			}
		}

		if (m_Crouching)
			m_IsWalking = true;

		// Stick response curve |x|^1.75 with the sign kept; half tilt 0.5 becomes about 0.30.
		if (InputSystem.LeftJoystickInUse())
		{
			var signX = Mathf.Sign(horizontal);
			var signY = Mathf.Sign(vertical);

			horizontal = Mathf.Abs(horizontal);
			vertical = Mathf.Abs(vertical);

			horizontal = horizontal * Mathf.Pow(horizontal, 0.75f) * signX;
			vertical = vertical * Mathf.Pow(vertical, 0.75f) * signY;
		}

		// set the desired speed to be walking or running
		m_Input = new Vector2(horizontal, vertical);

		float sqrMag = m_Input.sqrMagnitude;

		isRunning = false;
		// Speed is computed before the length check, so it already includes the run addition
		// whenever the run button is held.
		speed = GetCurrentMoveTypeSpeed();

		// Counting as running also needs an input length above 0.2 (0.04 squared).
		if (!m_IsWalking && sqrMag > 0.04f)
		{
			lastRunTime = Time.time;
			isRunning = true;
		}

		// normalize input if it exceeds 1 in combined length:
		if (sqrMag > 1f)
		{
			m_Input.Normalize();
		}
		
		if (!CameraManager.TopDownMode)
		{
			// Angle from straight ahead in radians: 0 forward, ±π/2 sideways, ±π backwards.
			var targetAngle = Mathf.Atan2(m_Input.x, m_Input.y);
			m_Input *= SpeedModificationForAngle(targetAngle);
		}
	}

	private const float PIRecip = 0.318309886f; //1 / Mathf.PI;

	/// <summary>
	/// Scales input from 1 straight ahead to 0.5 straight back with exponent 1.4: strafing gives
	/// (0.5)^1.4 ≈ 0.38 and a factor of about 0.81.
	/// </summary>
	private float SpeedModificationForAngle(float angle)
	{
		return Mathf.LerpUnclamped(1f, 0.5f, Mathf.Pow(Mathf.Abs(angle) * PIRecip, 1.4f));
	}

	private void RotateView()
	{
	}

	/// <summary>
	/// Unity calls this during Move for each contact. Non-kinematic bodies are pushed with an
	/// impulse of a tenth of the player's velocity at the contact point, and the contact fills the
	/// next free slot.
	/// </summary>
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (!DebugManager.FreeCam)
		{
			Rigidbody body = hit.collider.attachedRigidbody;

			//dont move the rigidbody if the character is on top of it
			if (body != null && !body.isKinematic)
			{
				body.AddForceAtPosition(m_CharacterController.velocity * 0.1f, hit.point, ForceMode.Impulse);
			}
			var hitNormal = hit.normal;
			var hitSlope = Vector3.Angle(hitNormal, Vector3Up);
			if (collisionsThisFrame < MaxCollisionsPerFrame)
			{
				frameCollisions[collisionsThisFrame].slope = hitSlope;
				frameCollisions[collisionsThisFrame].normal = hitNormal;
				frameCollisions[collisionsThisFrame].moveDirection = hit.moveDirection;
				frameCollisions[collisionsThisFrame].moveLength = hit.moveLength;
				collisionsThisFrame += 1;
			}
		}
	}

	/// <summary>
	/// Picks the contact with the smallest slope below 90 degrees, and index 0 if none is below 90;
	/// contacts at 10 and 45 degrees choose 10.
	/// </summary>
	private void PerformGroundCollision()
	{
		if (collisionsThisFrame > 0)
		{
			int index = 0;
			float slopeOfChoice = 90f;
			for (int i = 0; i < collisionsThisFrame; i++)
			{
				if (frameCollisions[i].slope < slopeOfChoice)
				{
					slopeOfChoice = frameCollisions[i].slope;
					index = i;
				}
			}

			collisionsThisFrame = 0;

			var hitCollider = frameCollisions[index].collider;

			if (hitCollider != null && hitCollider.material != null)
				friction = hitCollider.material.dynamicFriction;
			else
				friction = 1f;


			groundNormalVector = frameCollisions[index].normal;
			groundAngle = frameCollisions[index].slope;

			if (groundAngle > m_CharacterController.slopeLimit)
			{
				// The slide vector mirrors the normal's y: normal (0.6, 0.8, 0) gives (0.6, -0.8,
				// 0), pointing downhill and downward.
				groundedGravityVec.Set(groundNormalVector.x, groundNormalVector.y * -1f, groundNormalVector.z);
			}
			else
			{
				groundedGravityVec.Set(0, 0, 0);
			}
		}
	}
}
