/*
 * Traps the local player who enters its trigger. Control is disabled, and the player is eased from
 * the entry point to playerTarget over 5 s (speed 0.2) while being turned toward this object's
 * rotation. The close animation and sound then play, and after a further 2.5 s (speed 0.4) the
 * player's health is set to zero. The component removes itself at Start when Beneath.CanAccessFir
 * returns true.
 */
using System;
using UnityEngine;

public class IronMaiden : MonoBehaviour
{
	public Animator animator;

	private float speed = 0.2f;

	private Vector3 playerStart;

	public Transform playerTarget;

	private Vector3 playerEnd;

	private bool playerIsInside;

	private float t;

	private bool startedClosing;

	private void Start()
	{
		if(Beneath.CanAccessFir(null))
		{
			base.enabled = false;
			this.animator.enabled = false;
			// Resets the animator parent's rotation before the component is destroyed.
			this.animator.transform.parent.localRotation = Quaternion.identity;
			UnityEngine.Object.Destroy(this);
		}
	}

	private void Update()
	{
		if(this.playerIsInside)
		{
			this.t += Time.deltaTime * this.speed;
			if(this.t >= 1f)
			{
				if(!this.startedClosing)
				{
					this.t = 0f;
					this.speed = 0.4f;
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IronMaidenClose"), CharacterManager.player.GetTargetPosition(), null, false, null, null, false, false, null);
					this.animator.SetTrigger("Close");
					this.startedClosing = true;
				}
				else
				{
					// t stays at 1, so this branch repeats every frame for as long as
					// playerIsInside stays true.
					this.t = 1f;
					PTTRPlayer.CanControl = true;
					CharacterManager.player.SetHealth(0f, true);
					CharacterManager.player.deathMethod = PTTRPlayer.DeathMethod.IronMaiden;
				}
			}
			if(!this.startedClosing)
			{
				// SmoothStep eases the move; at t 0.5 the player is halfway between the two
				// points.
				Vector3 position = Vector3.Lerp(this.playerStart, this.playerEnd, PrideTor.SmoothStep(0f, 1f, this.t));
				CharacterManager.player.CorrectiveTeleport(position);
			}
			else
			{
				CharacterManager.player.CorrectiveTeleport(this.playerEnd);
			}
			CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, base.transform.rotation, Time.deltaTime * 50f));
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		// Only a living player starts the trap, and only while no one is already inside.
		if(player && !this.playerIsInside && player.health > 0f)
		{
			this.playerIsInside = true;
			this.playerStart = player.transform.position;
			this.playerEnd = this.playerTarget.position;
			PTTRPlayer.CanControl = false;
			this.t = 0f;
			// In multiplayer, the local player drops all weapons and shields and the others are
			// sent a sync message.
			if(NetworkManager.IsMultiplayer)
			{
				CharacterManager.player.DropAllWeaponsAndShields();
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_IronMaidenEnter, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
			}
		}
	}
}
