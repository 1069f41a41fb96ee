/*
 * Runs a trap's cycle between inactive and active. The host or single player owns the timing, and
 * clients mirror it through TNet RFCs. Update raises nextStateProgress from 0 to 1 at 1/duration
 * per second, then activates or resets the trap and pauses for activationTime or deactivationTime.
 * Touch traps skip the timed climb and are fired by a pressure plate. Activation and reset both go
 * through DoActivateTrap or DoResetTrap, which drive the animator, lights, delayed objects,
 * particles and sounds. LateUpdate spins spinTransform on every peer, and clients hold Start until
 * the host's values arrive.
 */
using System.Collections;
using Pathfinding;
using UnityEngine;
using TNet;

public class Trap : MonoBehaviour
{
	public int width = 1;
	public int height = 1;
	public TrapLights trapLights;
	public TrapLights trapLightsPressurePlate;
	protected TrapLights trapLightsInstance;
	public TrapPressurePlate pressurePlate;
	public GameObject navMeshCutPrefab;
	public bool dontOccupyDiagonals = false;

	// some traps are touch activated
	public bool touchActivation = false;
	
	public bool canActivate = true;
	public bool timedActivation = true;
	public bool activated = false;
	public bool transitioning = false;
	public bool navmeshCut = false;
	public float timeToActivate = 10f;
	public float activationTime = 1f;
	/// <summary>
	/// Fraction of the current phase that is done, from 0 to 1. With timeToActivate 10 it grows by
	/// 0.1 per second, so the trap fires after ten seconds.
	/// </summary>
	public float nextStateProgress = 0f;
	public float timeToBeActive = 10f;
	public float deactivationTime = 1f;
	/// <summary>
	/// Countdown after a state flip during which progress does not advance. Clients count it down
	/// in LateUpdate.
	/// </summary>
	public float transitionTime = 0f;
	public bool playSounds = true;
	
	public float particleActivateDelay = 0f;
	public float particleDeactivateDelay = 0f;
	public ParticleSystem[] particles;

	public float objectActivateDelay = 0f;
	public float objectDeactivateDelay = 0f;
	public GameObject[] activeObjects;
	public Collider[] activeColliders;
	public GameObject obstacle;
	public Transform spinTransform;
	
	public Vector3 spinAxis = new Vector3(0f, 0f, 1f);
	public bool overrideSpinAnimation = true;
	public float spinSpeed = 700f;
	public float spinSpeedSlowPercent = 0.1f;
	public float spinStopMinSpeedPercent = 0.2f;
	public float spinSpeedAcceleration = 1f;
	public float spinSpeedDeceleration = 2f;
	/// <summary>
	/// Fraction of the active phase after which the spin slows. With 0.85 and timeToBeActive 10,
	/// slowing starts after 8.5 seconds.
	/// </summary>
	public float slowSpinProgressTime = 0.85f;

	/// <summary>
	/// Reciprocal of the current phase length, so progress reaches 1 when the phase has lasted that
	/// long.
	/// </summary>
	protected float stateTransitionTimeMod = 1f;
	
	protected static int AnimationHashActivate = Animator.StringToHash("Activate");
	protected static int AnimationHashReset = Animator.StringToHash("Reset");
	
	public string activationSound = "";
	public string deactivationSound = "";
	public string runningSoundInitial = "";
	public string runningSound = "";
	protected float spinAmount = 0f;
	/// <summary>
	/// Multiplier on spinSpeed: 0 at rest and 1 at full speed.
	/// </summary>
	protected float spinSpeedMod = 0f;
	protected bool slowSpin = false;
	public float fadeInRunningSoundSpeed = 0.3f;
	public float fadeOutRunningSoundSpeed = 0.3f;
	public float delayRunningSound = 0f;
	public bool stopRunningSoundOnSlowSpin = false;
	public float slowSpinRunningVolume = 1f;
	public float slowSpinRunningPitch = 1f;
	public bool stopRunningSoundOnStopSpin = true;
	JALVIRIOSoundSource soundSourceRunning;

	protected bool hasActivationSound = false;
	protected bool hasDeactivationSound = false;
	protected bool hasRunningSoundInitial = false;
	protected bool hasRunningSound = false;

	protected Animator thisAnimator;

	protected TNObject tnObject;
	protected bool clientReceivedSync = false;

	protected void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
	}
	
	protected void OnDestroy()
	{
		if (soundSourceRunning)
		{
			soundSourceRunning.Stop(true, true);
		}
	}
	
	/// <summary>
	/// A non-host client waits for RFC 90 first, so the durations used below come from the host
	/// rather than from local defaults.
	/// </summary>
	protected IEnumerator Start ()
	{
		while (!clientReceivedSync && NetworkManager.IsMultiplayerAndNotHost)
		{
			yield return null;
		}
		
		thisAnimator = GetComponentInChildren<Animator>();

		stateTransitionTimeMod = 1f / (activated ? timeToBeActive : timeToActivate);
		
		// Begins hiding active objects and particles after their deactivation delays, so the trap
		// starts in its inactive look.
		SetDeactiveState();

		hasActivationSound = !string.IsNullOrEmpty(activationSound);
		hasDeactivationSound = !string.IsNullOrEmpty(deactivationSound);
		hasRunningSoundInitial = !string.IsNullOrEmpty(runningSoundInitial);
		hasRunningSound = !string.IsNullOrEmpty(runningSound);


		if (trapLights)
		{
			// Touch traps use the pressure plate light prefab, although the check above only tests
			// trapLights.
			trapLightsInstance = Instantiate(touchActivation ? trapLightsPressurePlate.gameObject : trapLights.gameObject).GetComponent<TrapLights>();
			trapLightsInstance.transform.parent = transform;
			trapLightsInstance.transform.localPosition = Vector3.zero;
			trapLightsInstance.transform.localRotation = Quaternion.identity;

			// Timed traps show their progress, and touch-only traps cycle between stages. A trap
			// that is neither leaves its lights untouched here.
			if (timedActivation)
			{
				SetLights(nextStateProgress);
			}
			else if (touchActivation)
			{
				StartCoroutine(PressurePlateLighting());
			}
		}

		if (touchActivation)
		{
			var pressurePlateInstance = Instantiate(pressurePlate.gameObject).GetComponent<TrapPressurePlate>();
			pressurePlateInstance.transform.parent = transform;
			pressurePlateInstance.transform.localPosition = pressurePlate.transform.localPosition;
			pressurePlateInstance.transform.localRotation = Quaternion.identity;
			pressurePlateInstance.trap = this;
			// The plate's navmesh cut follows navmeshCut, so a touch trap cuts the navmesh only
			// when that flag is set.
			pressurePlateInstance.GetComponent<NavmeshCut>().enabled = navmeshCut;
		}
		else if (navmeshCut && navMeshCutPrefab)
		{
			GameObject navMeshCutInstance = Instantiate(navMeshCutPrefab);
			navMeshCutInstance.transform.parent = transform;
			// The cut is placed at the pressure plate prefab's local offset, so pressurePlate is
			// read here even for non-touch traps.
			navMeshCutInstance.transform.localPosition = pressurePlate.transform.localPosition;
			navMeshCutInstance.transform.localRotation = Quaternion.identity;
			navMeshCutInstance.GetComponent<NavmeshCut>().enabled = true;
		}
	}

	/// <summary>
	/// Runs only on the host or in single player. A message is sent only when TrapLights reports a
	/// change of stage, so a slowly filling trap sends a few messages rather than one per frame.
	/// The high bit marks the byte as an amount stage: amount 0.5 with three stages gives
	/// floor(1.5) = 1, which is sent as 129.
	/// </summary>
	void SetLights(float amount)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (trapLightsInstance.SetLights(amount))
			{
				byte stageByte = (byte) (128 | (byte) trapLightsInstance.GetStageFromAmount(amount));
				if (NetworkManager.IsMultiplayer)
				{
					const bool immediate = false;
					NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapSyncLights, stageByte);
				}
			}
		}
	}
	/// <summary>
	/// Unlike SetLights, this sends on every call. The clamp keeps the high bit clear, so receivers
	/// treat the byte as a single lit stage.
	/// </summary>
	void SetStage(int stage)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			trapLightsInstance.SetStage(stage);
						
			byte stageByte = (byte) Mathf.Clamp(stage, 0, 127);
			if (NetworkManager.IsMultiplayer)
			{
				const bool immediate = false;
				NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapSyncLights, stageByte);
			}
		}
	}
	[RFC(93)]
	protected void SyncSetLights(byte data)
	{
		// Splits the byte sent by SetLights or SetStage. 129 becomes amount stage 1, while 5
		// selects single stage 5.
		if ((data & 128) == 128)
		{
			DoSetLightsAmountAsStage(data & 127);
		}
		else
		{
			// An amount of -1 makes DoSetLights take its single-stage branch.
			DoSetLights(-1, data);
		}
	}
	protected void DoSetLightsAmountAsStage(int amountAsStage)
	{
		if (trapLightsInstance)
		{
			trapLightsInstance.SetLightsAsStage(amountAsStage);
		}
	}

	protected void DoSetLights(float amount, int stage)
	{
		if (trapLightsInstance)
		{
			if (amount >= 0)
			{
				trapLightsInstance.SetLights(amount);
			}
			else
			{
				trapLightsInstance.SetStage(stage);
			}
		}
	}

	/// <summary>
	/// Sent immediately, so clients switch to slow spin and stop sounds in step with the host.
	/// </summary>
	void SyncState()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			const bool immediate = true;
			NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapSyncState, slowSpin);
		}
	}
	[RFC(94)]
	protected void DoSyncState(bool slowSpin)
	{
		this.slowSpin = slowSpin;
		if (playSounds && stopRunningSoundOnSlowSpin && soundSourceRunning)
		{
			soundSourceRunning.Stop(true, true);
		}
	}
	
	/// <summary>
	/// Runs only on the host or in single player; clients take their state from RFCs. Outside arena
	/// modes traps always run. In an arena they wait for combat unless already active, so an active
	/// trap still completes its cycle.
	/// </summary>
	protected void Update ()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (!GameManager.IsArena && !GameManager.IsEndlessArena || Arena.CombatStarted || activated)
			{
				if (transitionTime > 0)
				{
					transitionTime -= Time.deltaTime;
				}
				else
				{
					// Touch traps only gain progress while active, so they reset after
					// timeToBeActive but never fire on a timer. Setting canActivate to false
					// freezes progress.
					if (canActivate && (timedActivation || activated))
					{
						nextStateProgress += Time.deltaTime * stateTransitionTimeMod;
					}

					// This check runs even when progress did not grow this frame. So when a
					// pressure plate sets progress to 1, the next Update with no transition
					// pending activates the trap.
					if (nextStateProgress >= 1f)
					{
						transitionTime = !activated ? activationTime : deactivationTime; 
						nextStateProgress = 0f;

						if (!activated)
						{
							ActivateTrap(true);
							slowSpin = false;
							stateTransitionTimeMod = 1f / timeToBeActive;
						}
						else
						{
							ResetTrap();
							stateTransitionTimeMod = 1f / timeToActivate;
						}
					}
					else
					{
						if (activated)
						{
							// Switches to slow spin once per active phase and tells clients.
							if (!slowSpin && nextStateProgress >= slowSpinProgressTime)
							{
								slowSpin = true;
								SyncState();

								if (playSounds && stopRunningSoundOnSlowSpin && soundSourceRunning)
								{
									soundSourceRunning.Stop(true, true);
								}
							}
						}
						else
						{
							// Only the inactive phase shows its progress on the lights.
							if (timedActivation && trapLightsInstance)
							{
								SetLights(nextStateProgress);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs on every peer so spins look the same everywhere. Clients count transitionTime down here
	/// because their Update does nothing.
	/// </summary>
	protected void LateUpdate()
	{
		if (!GameManager.IsArena && !GameManager.IsEndlessArena || Arena.CombatStarted || activated)
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				if (transitionTime > 0)
				{
					transitionTime -= Time.deltaTime;
				}
			}
			
			// Spins while active once the transition is over. After a reset, spinning continues
			// until spinAmount returns to zero.
			if (spinTransform && (transitionTime <= 0 && activated || spinAmount != 0))
			{
				// With spinSpeedAcceleration 1, speed climbs from rest to full in one second.
				if (!slowSpin && spinSpeedMod < 1f)
				{
					spinSpeedMod += spinSpeedAcceleration * Time.deltaTime;
					if (spinSpeedMod > 1d)
					{
						spinSpeedMod = 1f;
					}

				}
				else if (spinSpeedMod > spinSpeedSlowPercent)
				{
					// Slowing falls at spinSpeedDeceleration per second, down to the floor of
					// spinSpeedSlowPercent.
					spinSpeedMod -= spinSpeedDeceleration * Time.deltaTime;
					if (spinSpeedMod < spinSpeedSlowPercent)
					{
						spinSpeedMod = spinSpeedSlowPercent;
					}
				}

				spinAmount += spinSpeed * spinSpeedMod * Time.deltaTime;
				if (!activated || slowSpin)
				{
					// spinAmount is wrapped below 360 every frame, so reaching 360 here means this
					// frame crossed a full turn. The spin therefore stops at the rest angle rather
					// than mid-turn. With the defaults, the slow floor of 0.1 is below the 0.2
					// stop threshold, so a slowed spin eventually qualifies.
					if (spinSpeedMod <= spinStopMinSpeedPercent && spinAmount >= 360f)
					{
						spinAmount = 0f;
						spinSpeedMod = 0f;
						if (playSounds && stopRunningSoundOnStopSpin && soundSourceRunning)
						{
							soundSourceRunning.Stop(true, true);
						}
					}
				}

				if (!overrideSpinAnimation)
				{
					spinTransform.localRotation = PrideTor.QuaternionIdentity;
				}
				spinTransform.localRotation = Quaternion.AngleAxis(spinAmount, spinAxis);

				// Keeps the angle within 0..360 so the crossing test above works.
				spinAmount %= 360f;
			}
		}
	}
	
	public void StopSpin()
	{
		slowSpin = true;
		if (playSounds && stopRunningSoundOnSlowSpin && soundSourceRunning)
		{
			soundSourceRunning.Stop(true, true);
		}
		SyncState();
	}
	
	/// <summary>
	/// Entry point on the host or in single player. The ContextMenu attribute also lets it be run
	/// from the Unity inspector. Clients go through ClientTriggerTrap instead.
	/// </summary>
	[ContextMenu("Activate Trap")]
	public void ActivateTrap(bool force)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			DoActivateTrap(force);
			if (NetworkManager.IsMultiplayerAndHost)
			{
				const bool immediate = true;
				NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapActivate, force);
				// The host takes the same state that RFC 91 gives every client.
				slowSpin = false;
				transitionTime = activationTime;
			}
		}
	}

	/// <summary>
	/// Clients do not change the trap's state themselves. They send RFC 91 to the host, which
	/// handles it in SyncActivateTrap.
	/// </summary>
	public void ClientTriggerTrap(bool force)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			const bool immediate = true;
			NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_TrapActivate, force);
		}
	}

	[RFC(91)]
	public void SyncActivateTrap(bool force)
	{
		// On the host, this call came from a client, so it goes through ActivateTrap to apply and
		// rebroadcast. Clients simply apply the host's activation.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			ActivateTrap(force);
		}
		else
		{
			DoActivateTrap(force);
			slowSpin = false;
			transitionTime = activationTime;
		}
	}

	public virtual void DoActivateTrap(bool force)
	{
		// Repeated activations while active do nothing. force is not read in this base version.
		if (!activated)
		{
			activated = true;

			if (thisAnimator)
			{
				thisAnimator.SetTrigger(AnimationHashActivate);
			}

			// SetLights and SetStage act only on the host; clients get the same lights through RFC
			// 93.
			if (trapLightsInstance)
			{
				if (timedActivation)
				{
					SetLights(1f);
				}
				else
				{
					SetStage(5);
				}
			}

			StartCoroutine(ActivateObjects(objectActivateDelay, true));
			StartCoroutine(ActivateParticles(particleActivateDelay, true));

			if (hasActivationSound && playSounds)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(activationSound), transform.position + Vector3.up);
			}
			// Running sounds start only after the activation transition ends.
			StartCoroutine(ActivationEnded(activationTime));

			stateTransitionTimeMod = 1f / timeToBeActive;

			spinAmount = 0f;
		}
	}

	public void ResetTrap()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			DoResetTrap();
			if (NetworkManager.IsMultiplayerAndHost)
			{
				const bool immediate = true;
				NetworkManager.Instance.TNObjectSendMessage(immediate, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapReset, (byte)1);
			}
		}
	}

	/// <summary>
	/// The byte carries nothing used here. Clients also set the transition pause, just as
	/// SyncActivateTrap does.
	/// </summary>
	[RFC(92)]
	public void SyncResetTrap(byte temp)
	{
		DoResetTrap();
		activated = false;
		transitionTime = deactivationTime;
	}

	/// <summary>
	/// Unlike DoActivateTrap, this has no guard, so it runs even when the trap is already inactive.
	/// </summary>
	public virtual void DoResetTrap()
	{
		activated = false;
		
		if (thisAnimator)
		{
			thisAnimator.SetTrigger(AnimationHashReset);
		}
		
		if(trapLightsInstance)
		{
			if (timedActivation)
			{
				SetLights(0f);
			}
			else
			{
				// Stage 3 is also where PressurePlateLighting starts its cycle.
				SetStage(3);
			}
		}
		
		SetDeactiveState();

		if (hasRunningSound && playSounds && soundSourceRunning)
		{
			soundSourceRunning.Stop(true, true);
		}
		if (hasDeactivationSound && playSounds)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(deactivationSound), transform.position + transform.up);
		}

		stateTransitionTimeMod = 1f / timeToActivate;
	}

	/// <summary>
	/// Plays the initial one-shot, waits delayRunningSound, then starts the looped running sound.
	/// The loop starts only if the trap is still active, since a reset may arrive during the wait.
	/// </summary>
	protected IEnumerator ActivationEnded(float waitTime)
	{
		while (waitTime > 0)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}

		if (playSounds)
		{
			if (hasRunningSound || hasRunningSoundInitial)
			{
				if (hasRunningSoundInitial)
				{
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(runningSoundInitial), transform.position + transform.up);
				}
				var delay = delayRunningSound;
				while (delay > 0)
				{
					delay -= Time.deltaTime;
					yield return null;
				}				

				if (activated)
				{
					soundSourceRunning = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(runningSound), transform.position + transform.up);
				}
			}
		}
	}

	protected virtual void SetDeactiveState()
	{
		StartCoroutine(ActivateObjects(objectDeactivateDelay, false));
		StartCoroutine(ActivateParticles(particleDeactivateDelay, false));
	}

	/// <summary>
	/// Disabling emission stops only new particles; ones already emitted finish their life.
	/// </summary>
	protected IEnumerator ActivateParticles(float delay, bool activate)
	{
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		if (particles != null)
		{
			for (int i = 0, particlesLength = particles.Length; i < particlesLength; i++)
			{
				var emission = particles[i].emission;
				emission.enabled = activate;
			}
		}
	}
	protected IEnumerator ActivateObjects(float delay, bool activate)
	{
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		if (activeObjects != null)
		{
			for (int i = 0, activeObjectsLength = activeObjects.Length; i < activeObjectsLength; i++)
			{
				if (activeObjects[i] != null)
				{
					activeObjects[i].SetActive(activate);
				}
			}
		}
		// Touch traps leave their obstacle as it is.
		if (obstacle != null && !touchActivation)
		{
			obstacle.SetActive(activate);
		}
	}

	/// <summary>
	/// While the trap is inactive, this alternates stages 3 and 4 about once a second for as long
	/// as the component is enabled. An activation cuts the wait short and skips the stage change.
	/// </summary>
	private IEnumerator PressurePlateLighting()
	{
		int stageI = 3;
		while (enabled)
		{
			if (!activated)
			{
				float t = 1f;
				while (t > 0f)
				{
					t -= Time.deltaTime;
					if (activated)
					{
						break;
					}
					yield return null;
				}
				
				if (!activated)
				{
					SetStage(stageI);
					if (++stageI > 4)
					{
						stageI = 3;
					}
				}
			}
			yield return null;
		}
	}

	#region Netcode

	/// <summary>
	/// Sends the host's settings to clients, with the flags packed into one byte. For example,
	/// timed activation plus sounds gives 1 | 4 = 5.
	/// </summary>
	public void Sync()
	{
		byte boolMask = (byte)((timedActivation ? 1 : 0) | (touchActivation ? 2 : 0) | (playSounds ? 4 : 0) | (navmeshCut ? 8 : 0));
		NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_TrapSync, boolMask, timeToBeActive, timeToActivate, nextStateProgress, spinSpeed);
	}
	[RFC(90)]
	protected void SyncOnClient(byte boolMask, float timeToBeActive, float timeToActivate, float nextStateProgress, float spinSpeed)
	{
		// Unpacks the flags from Sync using the same bit order.
		timedActivation = (boolMask & 1) == 1;
		touchActivation = (boolMask & 2) == 2;
		playSounds = (boolMask & 4) == 4;
		navmeshCut = (boolMask & 8) == 8;

		this.timeToBeActive = timeToBeActive;
		this.timeToActivate = timeToActivate;
		this.nextStateProgress = nextStateProgress;
		this.spinSpeed = spinSpeed;
		clientReceivedSync = true;
	}
	#endregion Netcode
}
