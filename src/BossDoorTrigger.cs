/*
 * Plays the opening sequence for the FIR boss door once a living player enters, or once
 * OtherPlayerStarted reports that another player did. Update steps through a state machine: it
 * turns the player to face the trigger and plays the symbol animation. It then fades in three glow
 * values on the door one after another, shows the exit, opens the door and gives control back.
 * Rotation, arm IK and control are touched only for a locally started sequence; a remote one still
 * runs the glows and the door. The component removes itself in Start when FIR access is
 * unavailable.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossDoorTrigger : MonoBehaviour
{
	private BossDoorTrigger.State state;

	public Animator doorAnimator;

	public BeneathFIRBossDoor door;

	private bool startedSequence;

	private bool otherPlayerStarted;

	private float t;

	public BeneathLevelExit exit;

	private Quaternion startRotation;

	private void Start()
	{
		if (!Beneath.CanAccessFir(null))
		{
			base.enabled = false;
			UnityEngine.Object.Destroy(this);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && !this.startedSequence && player.health > 0f)
		{
			this.startedSequence = true;
			// Control is taken away here and given back only when the DoorOpen stage finishes.
			PTTRPlayer.CanControl = false;
			this.startRotation = CameraManager.MainCameraTransform().rotation;
			// Scales the turn speed by how closely the player already faces the trigger's
			// direction: 0 degrees doubles it, 90 gives 1.5 and 180 leaves it at 1.
			this.rotationSpeed *= 1f + Mathf.Clamp01((180f - Quaternion.Angle(CharacterManager.player.transform.rotation, base.transform.rotation)) / 180f);
			// Broadcasts a one-byte Beneath sync message to the other clients.
			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_FirAreaDoorTrigger, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
			}
		}
	}

	public void OtherPlayerStarted()
	{
		// Ignored if a sequence is already running; otherwise otherPlayerStarted keeps the local
		// player's rotation, IK and control untouched.
		if (!this.startedSequence)
		{
			this.startedSequence = true;
			this.otherPlayerStarted = true;
		}
	}

	private void Update()
	{
		if (this.startedSequence && this.state != BossDoorTrigger.State.Complete)
		{
			switch (this.state)
			{
			case BossDoorTrigger.State.PlayerFace:
				// With rotationSpeed 1 the turn takes 5 seconds; at 2 it takes 2.5 seconds.
				this.t += Time.deltaTime * 0.2f * this.rotationSpeed;
				if (!this.otherPlayerStarted)
				{
					CharacterManager.player.SetRotation(Quaternion.Slerp(this.startRotation, base.transform.rotation, PrideTor.SmoothStep(0f, 1f, Mathf.Clamp01(this.t))));
				}
				if (this.t >= 1f)
				{
					this.t = 0f;
					this.state = BossDoorTrigger.State.PlayerShow;
					if (!this.otherPlayerStarted)
					{
						CharacterManager.player.weaponAttack.SetArmsIKForCurrentWeapons(true, false);
						CharacterManager.player.weaponAttack.PlaySymbolAnimation();
						base.StartCoroutine(this.StopArmIK());
					}
					// The sequence sound plays whoever started the sequence.
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("FireDoorOpenSequence"), CharacterManager.player.GetTargetPosition(), null, false, null, null, false, false, null);
				}
				break;
			case BossDoorTrigger.State.PlayerShow:
				this.t += Time.deltaTime * 0.27f;
				// Squaring t eases the glow in: halfway through this 3.7-second stage it is only
				// 0.25. Glow1 and Glow2 follow the same curve over 3 and 2 seconds.
				this.door.firSymbolGlow = Mathf.Clamp01(this.t * this.t);
				if (this.t >= 1f)
				{
					this.t = 0f;
					this.state = BossDoorTrigger.State.Glow1;
				}
				break;
			case BossDoorTrigger.State.Glow1:
				this.t += Time.deltaTime * 0.33f;
				this.door.secretSymbolGlow = Mathf.Clamp01(this.t * this.t);
				if (this.t >= 1f)
				{
					this.t = 0f;
					this.state = BossDoorTrigger.State.Glow2;
				}
				break;
			case BossDoorTrigger.State.Glow2:
				this.t += Time.deltaTime * 0.5f;
				this.door.miscGlow = Mathf.Clamp01(this.t * this.t);
				if (this.t >= 1f)
				{
					this.t = 0f;
					this.state = BossDoorTrigger.State.DoorOpen;
					if (this.exit)
					{
						this.exit.gameObject.SetActive(true);
						this.exit.Show();
					}
				}
				break;
			case BossDoorTrigger.State.DoorOpen:
				this.doorAnimator.SetTrigger("Open");
				// DoorOpen lasts about 1.7 seconds before the state becomes Complete.
				this.t += Time.deltaTime * 0.6f;
				if (this.t >= 1f)
				{
					if (!this.otherPlayerStarted)
					{
						PTTRPlayer.CanControl = true;
					}
					this.state = BossDoorTrigger.State.Complete;
				}
				break;
			}
		}
	}

	private IEnumerator StopArmIK()
	{
		// Arm IK is switched off 13 seconds after the symbol animation starts, and only if the
		// player and its weapon component still exist.
		float t = 13f;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		if (CharacterManager.player && CharacterManager.player.weaponAttack)
		{
			CharacterManager.player.weaponAttack.SetArmsIKForCurrentWeapons(false, false);
		}
		yield break;
	}

	/// <summary>
	/// Starts at 1 and is scaled once, on the entry that starts the sequence.
	/// </summary>
	private float rotationSpeed = 1f;

	private enum State
	{
		PlayerFace,
		PlayerShow,
		Glow1,
		Glow2,
		DoorOpen,
		Complete
	}
}
