/*
 * Drives a wandering hub character. On the host or in single player it steers a RichAI agent, with
 * an optional RVOController, through a fixed loop of waypoint transforms. At each waypoint the
 * character turns to face the waypoint's forward and waits a set time before moving on, while the
 * visible model copies the agent's position and the agent's speed feeds the Animator. The host
 * sends the model's pose to other players every 0.1 s, and clients blend toward each received
 * pose. Push, thrown hits and incoming packets trigger a heart-splatter effect, and the class also
 * aims a ceiling turret and plays a visual bullet burst. The static Instance, set in Awake and
 * cleared in OnDestroy, is how the static packet handler reaches the component.
 */
using System;
using System.Collections;
using Beebyte.Obfuscator;
using Pathfinding;
using Pathfinding.RVO;
using TNet;
using UnityEngine;
using Random = UnityEngine.Random;

public class Jerk : MonoBehaviour
{
	/// <summary>
	/// Hashed once so the per-frame GetFloat and SetFloat calls avoid string lookups.
	/// </summary>
	private static readonly int AnimationVelocity = Animator.StringToHash("Velocity");
	
	public BeneathHubJerk jerk;
	public RichAI agent;
	private RVOController rvoC;
	private Animator thisAnimator;
	public Transform waypointDoor;
	public Transform waypointKick;
	public Transform waypointSlap;
	public Transform waypointPursuer;
	public Transform waypointVR;
	public Transform waypointResearch;
	public Transform waypointMess;
	public Transform waypointArena;
	public Transform target;
	/// <summary>
	/// Seconds spent at the current waypoint, counted only while PTTRPlayer.CanControl is true;
	/// SetDestination resets it to zero.
	/// </summary>
	private float timeAtPosition;

	private const float MinVelocityForAnimation = 0.01f;
	private const float AnimationVelocityChangeSpeed = 10f;
	private const float MaxSpeed = 1.7f;
	/// <summary>
	/// Multiplying a speed by this maps 1.7 units per second to 1, so a speed of 0.85 gives 0.5;
	/// the result is not clamped.
	/// </summary>
	private const float MaxSpeedRCP = 1.0f/MaxSpeed;
	private float currentAnimationVelocity;
	
	/// <summary>
	/// Starts at zero, so the first walk-variant trigger fires on the first frame the Velocity
	/// parameter passes 0.75.
	/// </summary>
	private float timeUntilWalkVariant;

	/// <summary>
	/// Client interpolation endpoints: LateUpdate blends from the Last pose at netLastTime to the
	/// Next pose at netNextTime.
	/// </summary>
	private Quaternion netLastRotation = Quaternion.identity;
	private Quaternion netNextRotation = Quaternion.identity;

	/// <summary>
	/// Host send timer; it counts down in LateUpdate and is reset to 0.1 s after each position
	/// packet.
	/// </summary>
	private float nextUpdateTime;
	private Vector3 netLastPosition;
	private float netLastTime;
	private Vector3 netNextPosition;
	private float netNextTime;
	/// <summary>
	/// Counts received position packets so that the first two snap to place instead of blending
	/// from the spawn pose.
	/// </summary>
	private int movePacketsReceived;

	public static Jerk Instance;

	public GameObject bullet1;
	public GameObject bullet2;
	public GameObject flare1;
	public GameObject flare2;

	public Renderer[] heartSplatterRenderers;
	public Renderer[] heartSplatterRenderersBack;
	public Renderer[] heartSplatterRenderersHands;

	public GameObject[] bloodExplosions;

	public GameObject bloodToShow;

	public Weapon heart;
	public bool jerkSplattered;
	
	public Transform ceilingTurretAimPoint;
	public Transform ceilingTurretScan1;
	public Transform ceilingTurretScan2;
	public Transform ceilingTurretJerk;
	private float scanPingPong;
	public Transform turretTarget;

	public CeilingTurret turret;

	/// <summary>
	/// Unit for every waypoint wait in GetNextTarget; changing it scales all of the waits together.
	/// </summary>
	private float modWaitTime = 0.5f;
	
	private void Awake()
	{
		// The last Jerk to awake is the one that NetJerkUpdate reaches.
		Instance = this;
	}

	private void OnDestroy()
	{
		// Cleared so that packets arriving after destruction fail the Instance check in
		// NetJerkUpdate.
		Instance = null;
	}

	private void Start()
	{
		agent.maxSpeed = 2.0f;
		rvoC = agent.GetComponent<RVOController>();
		// The RVO controller is optional; when present, its speed limit matches the agent's 2.
		if (rvoC)
		{
			rvoC.maxSpeed = 2f;
		}

		thisAnimator = jerk.GetComponent<Animator>();	
		thisAnimator.applyRootMotion = true;
		// Starts the loop at the door waypoint; GetNextTarget advances from there.
		SetDestination(waypointDoor);

		// All splatter renderers start hidden; DoSplatter and SplatterHeart enable them later.
		for (var i = 0; i < heartSplatterRenderers.Length; i++)
		{
			heartSplatterRenderers[i].enabled = false;
		}
		for (var i = 0; i < heartSplatterRenderersBack.Length; i++)
		{
			heartSplatterRenderersBack[i].enabled = false;
		}
		for (var i = 0; i < heartSplatterRenderersHands.Length; i++)
		{
			heartSplatterRenderersHands[i].enabled = false;
		}
	}

	private void Update()
	{
		// The scan factor rises by 0.2 per second, so PingPong reaches 1 after 5 s and returns to
		// 0 after 10 s.
		scanPingPong += Time.deltaTime * 0.2f;
		if (!turretTarget)
		{
			ceilingTurretAimPoint.position = Vector3.LerpUnclamped(ceilingTurretScan1.position, ceilingTurretScan2.position, Mathf.PingPong(scanPingPong, 1f));
			turret.hasSetTarget = false;
		}
		else
		{
			// With a target, the aim point sits one unit below that target's position.
			ceilingTurretAimPoint.position = turretTarget.position + Vector3.down;
			turret.hasSetTarget = true;
		}
		
		// Path simulation runs only on the host or in single player; clients take their position
		// from packets instead.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// Caps the step at twice the smoothed frame time to damp spikes; for example, a
			// smoothDeltaTime of 0.016 with a 0.1 s hitch steps by 0.032.
			var deltaTime = Mathf.Min(Time.smoothDeltaTime * 2f, Time.deltaTime);

			deltaTime *= 1f;
			
			if (rvoC)
			{
				rvoC.DoUpdate();
			}
			agent.DoUpdate(deltaTime, agent.transform.localPosition, agent.transform.localRotation, agent.transform.forward, Time.frameCount);
			agent.DoUpdateEnd(deltaTime);
		}
		
		// Walk variants play only near full walking speed; every 4 to 10 s a RandomWalk index from
		// 0 to 6 is set along with the trigger.
		if(thisAnimator.GetFloat(AnimationVelocity) > 0.75f)
		{
			timeUntilWalkVariant -= Time.deltaTime;
			if(timeUntilWalkVariant < 0f)
			{
				timeUntilWalkVariant = Random.Range(4.0f, 10.0f);
				thisAnimator.SetTrigger("WalkVariant");
				thisAnimator.SetInteger("RandomWalk", Random.Range(0, 7));
			}
		}
		
	}

	private void LateUpdate()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			UpdateMoveToTarget();
			// Speed is read from the RVO controller when there is one, otherwise from the agent.
			var calculatedVelocitySquared = rvoC != null ? rvoC.hostVelocity.sqrMagnitude : agent.Velocity.sqrMagnitude;

			// The squared speed is compared with 0.01, so anything below 0.1 units per second
			// counts as standing still.
			if (calculatedVelocitySquared < MinVelocityForAnimation)
			{
				if (thisAnimator.isInitialized)
				{
					thisAnimator.SetFloat(AnimationVelocity, 0f);
				}
			}
			else
			{
				// Eases toward speed divided by 1.7 at a rate of 10 per second, then shapes the
				// value as 1-(1-v)^2; v of 0.5 sends 0.75 and v of 1 sends 1.
				currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(calculatedVelocitySquared) * MaxSpeedRCP, AnimationVelocityChangeSpeed * Time.deltaTime);
		
				if (thisAnimator.isInitialized)
				{
					thisAnimator.SetFloat(AnimationVelocity, 1f - Mathf.Pow(1f - currentAnimationVelocity, 2f));
				}
			}
			
			jerk.transform.localPosition = agent.transform.localPosition;
			nextUpdateTime -= Time.deltaTime;
			// Sends at most every 0.1 s and only as a multiplayer host; in single player the timer
			// just counts down.
			if (nextUpdateTime < 0f && NetworkManager.IsMultiplayerAndHost)
			{
				nextUpdateTime = 0.1f;
				// Subtype byte 0 carries the model's local position and rotation, which
				// NetJerkUpdate decompresses at offsets 1 and 7.
				NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, PTTRNet.PosRotByteArray(0, Instance.jerk.transform.localPosition, Instance.jerk.transform.localRotation, PTTRNet.MessageTypeJerkUpdate), PTTRNet.MessageTypeJerkUpdate);
			}

		}
		else
		{
			// InverseLerp clamps to the range 0 to 1, so after netNextTime passes the model holds
			// the received pose until the next packet.
			var lastLerpFactor = Mathf.InverseLerp(netLastTime, netNextTime, Time.realtimeSinceStartup);
			jerk.transform.localPosition = Vector3.Lerp(netLastPosition, netNextPosition, lastLerpFactor);
			jerk.transform.localRotation = Quaternion.Lerp(netLastRotation, netNextRotation, lastLerpFactor);
		}
	}

	/// <summary>
	/// Dispatches on the subtype in data[0]: 0 is pose, 1 is shove and 2 is a thrown-heart
	/// splatter. Empty packets and other subtypes are ignored, and so is every packet when no
	/// Instance exists.
	/// </summary>
	public static void NetJerkUpdate(byte[] data, int dataLength)
	{
		if (dataLength < 1)
		{
			return;
		}

		if (Instance)
		{
			switch (data[0])
			{
				case 0:
				{
					// Needs at least 13 bytes: the subtype byte plus two 6-byte compressed
					// vectors.
					if (dataLength > 12)
					{
						Instance.movePacketsReceived++;
						Instance.netNextPosition = JALVIRIOCompression.DecompressVector3From6Bytes(data, 1);
						Instance.netNextRotation = Quaternion.Euler(JALVIRIOCompression.DecompressVector3From6Bytes(data, 7));
						// Each packet restarts a 0.5 s blend from the current pose; with packets
						// every 0.1 s, the next one normally arrives before the blend completes.
						Instance.netNextTime = Time.realtimeSinceStartup + 0.5f;
				
						// The first two packets set both endpoints to the received pose, so the
						// model snaps there instead of sliding from its spawn point.
						if (Instance.movePacketsReceived < 3)
						{
							Instance.netLastPosition = Instance.netNextPosition;
							Instance.netLastRotation = Instance.netNextRotation;
						}
						else
						{
							Instance.netLastPosition = Instance.jerk.transform.localPosition;
							Instance.netLastRotation = Instance.jerk.transform.localRotation;
						}
				
						Instance.netLastTime = Time.realtimeSinceStartup;
						
						// The distance to cover is doubled to give units per second over the 0.5 s
						// blend; for example, 0.4 units yields a speed of 0.8.
						var speed = (Instance.netNextPosition - Instance.netLastPosition).magnitude * 2;
						var calculatedVelocitySquared = speed * speed;
						
						if (calculatedVelocitySquared < MinVelocityForAnimation)
						{
							if (Instance.thisAnimator.isInitialized)
							{
								Instance.thisAnimator.SetFloat(AnimationVelocity, 0f);
							}
						}
						else
						{
							// Uses the same easing as the host path, but it advances once per
							// packet using that frame's deltaTime.
							Instance.currentAnimationVelocity = Mathf.Lerp(Instance.currentAnimationVelocity, Mathf.Sqrt(calculatedVelocitySquared) * MaxSpeedRCP, AnimationVelocityChangeSpeed * Time.deltaTime);

							if (Instance.thisAnimator.isInitialized)
							{
								Instance.thisAnimator.SetFloat(AnimationVelocity, 1f - Mathf.Pow(1f - Instance.currentAnimationVelocity, 2f));
							}
						}
					}
					break;
				}
				case 1:
				{
					// Needs the flag byte, where 1 means the sender's shove splattered the heart.
					if (dataLength > 1)
					{
						// fromOther stops Push from rebroadcasting the shove and from running its
						// own splatter test.
						Instance.Push(data[1] == 1, true);
					}
					break;
				}
				case 2:
                {
                    // Moves the heart onto the jerk so the blood effect in DoSplatter appears
                    // there.
                    Instance.heart.transform.position = Instance.jerk.transform.position;

                    // The splatter side is judged from the sender's player model, or from the
                    // local player when the sender has none.
                    if (NetworkManager.Instance.CurrentPacketSender.netPlayerModel)
                    {
	                    Instance.DoSplatter(NetworkManager.Instance.CurrentPacketSender.netPlayerModel.GetTargetPosition());
                    }
                    else
                    {
						Instance.DoSplatter(CharacterManager.player.GetTargetPosition());
                    }

					break;
                }
			}
		}
	}

	/// <summary>
	/// Always plays the shove animation and sound. A local push splatters when forcePush is set, or
	/// when this player holds the heart and faces opposite the jerk (the dot of the two forwards is
	/// below 0). A remote push splatters only when the sender's flag was set.
	/// </summary>
	public void Push(bool forcePush = false, bool fromOther = false)
	{
		thisAnimator.SetTrigger("Shove");
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("JerkShove"), jerk.transform.position + Vector3.up);
		var didSplatter = (forcePush || (!fromOther && (forcePush || heart.heldByThisPlayer && Vector3.Dot(EntityManager.MainPlayerTransform.forward, jerk.transform.forward) < 0 )));
		if (!fromOther && NetworkManager.IsMultiplayer)
		{
			// Only the pushing player broadcasts, sending the outcome so receivers do not
			// recompute it.
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(1, didSplatter ? (byte)1 : (byte)0, PTTRNet.MessageTypeJerkUpdate), PTTRNet.MessageTypeJerkUpdate);
		}

		if (didSplatter)
		{
			// jerkSplattered is set at once, but the heart bursts 0.3 s later in SplatterHeart.
			StartCoroutine(SplatterHeart());
			jerkSplattered = true;
		}
	}

	/// <summary>
	/// Broadcasts subtype 2 without a position; receivers rebuild the position from the sender's
	/// model.
	/// </summary>
	public void DoSplatterFromThrow(Vector3 pos)
	{
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(2, PTTRNet.MessageTypeJerkUpdate), PTTRNet.MessageTypeJerkUpdate);
		}
		DoSplatter(pos);
	}
	
	/// <summary>
	/// pos is where the hit came from. A negative dot between the jerk's forward and the flattened
	/// pos-to-jerk direction means the hit came from in front, which enables the front renderers;
	/// otherwise the back ones show. With a forward of (0,0,1) and pos 2 units ahead, the direction
	/// is (0,0,-2), the dot is -2, and the front is chosen.
	/// </summary>
	public void DoSplatter(Vector3 pos)
	{
		jerkSplattered = true;
		EntityManager.BloodExplosionEffect(heart.transform.position);
        StartCoroutine(DeactivateHeart());

		var direction = jerk.transform.position - pos;
		// Flattened so that height differences do not change the front or back choice.
		direction.y = 0;
		if (Vector3.Dot(jerk.transform.forward, direction) < 0)
		{
			for (var i = 0; i < heartSplatterRenderers.Length; i++)
			{
				heartSplatterRenderers[i].enabled = true;
			}
		}
		else
		{
			for (var i = 0; i < heartSplatterRenderersBack.Length; i++)
			{
				heartSplatterRenderersBack[i].enabled = true;
			}
		}
	}

    /// <summary>
    /// Hides the heart one frame after the splatter instead of immediately.
    /// </summary>
    IEnumerator DeactivateHeart()
    {
        yield return null;
        heart.gameObject.SetActive(false);
    }

	/// <summary>
	/// After the delay, plays blood at the heart and drops it if this player holds it. It then
	/// hides the heart and enables the front and hand splatter renderers, but never the back ones.
	/// </summary>
	IEnumerator SplatterHeart(float delay = 0.3f)
	{
		yield return new WaitForSeconds(delay);
		EntityManager.BloodExplosionEffect(heart.transform.position);
		if (heart.heldByThisPlayer)
		{
			CharacterManager.player.DropWeapon(true);
		}
		heart.gameObject.SetActive(false);

		for (var i = 0; i < heartSplatterRenderers.Length; i++)
		{
			heartSplatterRenderers[i].enabled = true;
		}
		for (var i = 0; i < heartSplatterRenderersHands.Length; i++)
		{
			heartSplatterRenderersHands[i].enabled = true;
		}
	}

	private const float returnSpeedMod = 1.0f;

	/// <summary>
	/// Within 1 unit horizontally of the target (squared distance below 1), or whenever the agent
	/// has no path, the jerk turns to the waypoint's facing, accrues wait time and checks for the
	/// next waypoint. Otherwise the model copies the agent's rotation. The returned path flag is
	/// unused by LateUpdate.
	/// </summary>
	private bool UpdateMoveToTarget()
	{
		var hasPath = false;
		if (agent.hasPath)
		{
			hasPath = true;
			if (PrideTor.DistanceXZSqr(target.position, jerk.transform.position) < 1f)
			{
				RotateJerk();
				if (PTTRPlayer.CanControl)
				{
					// Waits pause whenever the player cannot control.
					timeAtPosition += Time.deltaTime;
				}
				GetNextTarget();
			}
			else
			{
				jerk.transform.localRotation = agent.transform.localRotation;
			}
		}
		else
		{
			RotateJerk();

			if (PTTRPlayer.CanControl)
			{
				timeAtPosition += Time.deltaTime;
			}
			GetNextTarget();
		}

		return hasPath;
	}

	/// <summary>
	/// Compares only the XZ parts of the two forwards. Below 0.85 (about 32 degrees apart for level
	/// vectors), it turns toward the waypoint's facing at agent.rotationSpeed degrees per second.
	/// The result is true once aligned or when the waypoint's forward has no horizontal part.
	/// </summary>
	private bool RotateJerk()
	{
		var doneRotatingToTarget = false;
		var transformRotation = jerk.transform.forward;
		
		if ((target.forward.x * transformRotation.x) + (target.forward.z * transformRotation.z) < 0.85f)
		{
			if (target.forward.x != 0f || target.forward.z != 0f)
			{
				jerk.transform.localRotation = Quaternion.RotateTowards(jerk.transform.localRotation, Quaternion.LookRotation(target.forward, PrideTor.Vector3Up), Time.deltaTime * agent.rotationSpeed * returnSpeedMod);
			}
			else
			{
				doneRotatingToTarget = true;
			}
		}
		else
		{
			doneRotatingToTarget = true;
		}
		return doneRotatingToTarget;
	}

	/// <summary>
	/// The loop runs door, kick, pursuer (only when the DeathCaptured value is true), slap,
	/// research, mess, arena, VR, then back to door.
	/// </summary>
	private void GetNextTarget()
	{
		// Waits are multiples of modWaitTime (0.5): door 12.5 seconds, kick and slap 2.5, the
		// others 5, a factor of 10.
		if (target == waypointDoor && timeAtPosition >= 25 * modWaitTime)
		{
			SetDestination(waypointKick);
			return;
		}
		if (target == waypointKick && timeAtPosition >= 5 * modWaitTime)
		{
			if(Beneath.progression.GetValue(Beneath.SavedValues.DeathCaptured).GetBool())
			{
				SetDestination(waypointPursuer);
			}
			else
			{
				SetDestination(waypointSlap);
			}
			return;
		}
		if (target == waypointPursuer && timeAtPosition >= 10f * modWaitTime)
		{
			SetDestination(waypointSlap);
			return;
		}
		if (target == waypointSlap && timeAtPosition >= 5 * modWaitTime)
		{
			SetDestination(waypointResearch);
			return;
		}
		if (target == waypointResearch && timeAtPosition >= 10f * modWaitTime)
		{
			SetDestination(waypointMess);
			return;
		}
		if (target == waypointMess && timeAtPosition >= 10f * modWaitTime)
		{
			SetDestination(waypointArena);
			return;
		}
		if (target == waypointArena && timeAtPosition >= 10f * modWaitTime)
		{
			SetDestination(waypointVR);
			return;
		}
		if (target == waypointVR && timeAtPosition >= 10f * modWaitTime)
		{
			SetDestination(waypointDoor);
		}
	}

	/// <summary>
	/// Copies the model's rotation to the agent first so the new path starts from the way the model
	/// now faces. It then resets the wait and requests a path from the agent's position.
	/// </summary>
	private void SetDestination(Transform target)
	{
		agent.transform.localRotation = jerk.transform.localRotation;
		
		this.target = target;
		timeAtPosition = 0f;
		agent.useTargetPosition = true;
		agent.targetPosition = target.position;
		agent.UpdatePath(agent.transform.localPosition);
	}

	/// <summary>
	/// Also available from the inspector's context menu.
	/// </summary>
	[ContextMenu("Do Shoot")]
	public void DoShoot()
	{
		StartCoroutine(ShootGun());
	}

	/// <summary>
	/// Fires 30 rounds, each spawning visual-only copies of both bullet templates and showing
	/// randomly rolled flares for 0.02 s, then pausing 0.04 s. That makes at least 0.06 s per shot,
	/// about 1.8 s in total, and longer at low frame rates because each wait lasts at least one
	/// frame. The looping turret sound is stopped before the end sound plays.
	/// </summary>
	private IEnumerator ShootGun()
	{
		const int numShots = 30;
		
		var turretSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("CeilingTurretShoot"), bullet1.transform.position, null, 1f, 5f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true);

		for (var i = 0; i < numShots; ++i)
		{
			var go = Instantiate(bullet1, bullet1.transform.position, bullet1.transform.rotation);
			var go2 = Instantiate(bullet2, bullet2.transform.position, bullet2.transform.rotation);

			go.SetActive(true);
			go2.SetActive(true);

			go.GetComponent<Bullet>().MakeVisualOnly();
			go2.GetComponent<Bullet>().MakeVisualOnly();

			var time = 0.02f;

			flare1.SetActive(true);
			flare2.SetActive(true);
			
			flare1.transform.Rotate(0f, 0f, Random.Range(0f, 360f), Space.Self);
			flare2.transform.Rotate(0f, 0f, Random.Range(0f, 360f), Space.Self);

			while (time > 0)
			{
				time -= Time.deltaTime;
				yield return null;
			}
			flare1.SetActive(false);
			flare2.SetActive(false);

			time = 0.04f;

			while (time > 0)
			{
				time -= Time.deltaTime;
				yield return null;
			}			
		}

		if (turretSound)
		{
			turretSound.Stop();
		}
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("CeilingTurretShootEnd"), bullet1.transform.position);
	}

}
