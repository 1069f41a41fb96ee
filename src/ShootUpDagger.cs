/*
 * Launches the local player upward with sound effects once a player first grabs this dagger, then
 * removes the spring rope and itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShootUpDagger : MonoBehaviour
{
	private Weapon weapon;
	public GameObject springRope;
	public Transform removeKnifeSoundPosition;
	public Transform ropeJumpSoundPosition;

	private const string soundRemoveKnife = "RemoveKnife";
	private const string soundRopeJump = "RopeJump";
	private bool hasShotUp;

	private void Start()
	{
		weapon = GetComponent<Weapon>();
	}

	private void LateUpdate()
	{
		if (hasShotUp == false &&
			weapon.heldByPlayer)
		{
			hasShotUp = true;

			// In multiplayer, another player's grab only plays the sounds. In single player, a
			// non-local holder triggers nothing, but hasShotUp still stays set.
			if (weapon.heldByThisPlayer)
			{
				StartCoroutine(ShootUp(true));
			}
			
			else if (NetworkManager.IsMultiplayer)
			{
				StartCoroutine(ShootUp(false));
			}
		}
	}

	private IEnumerator ShootUp(bool thisPlayer)
	{
		// Sound effect
		JALVIRIOSoundManager.PlayOneShot(soundRemoveKnife, removeKnifeSoundPosition.position, JALVIRIOSoundManager.SoundType.Effect);

		// Delay
		float timer = 0.15f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;

			yield return null;
		}

		// Sound effect
		JALVIRIOSoundManager.PlayOneShot(soundRopeJump, ropeJumpSoundPosition.position, null, 1f, 8f, 100f, 1f, true, JALVIRIOSoundManager.SoundType.Effect);

		if (thisPlayer)
		{
			// Zero gravity gets the smaller impulse of 30 instead of 45.
			if (LevelModifiers.ZeroG == false)
			{
				EntityManager.MainPlayer.ApplyImpulseForce(new Vector3(0f, 45f, 0f));
			}
			else
			{
				EntityManager.MainPlayer.ApplyImpulseForce(new Vector3(0f, 30f, 0f));
			}
		}

		// From this point on, enemies can pick up the dagger.
		weapon.canBePickedUpByEnemies = true;

		// Delay
		timer = 0.5f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;

			yield return null;
		}

		// After a further half second, the rope object and this component are removed.
		Destroy(springRope);
		Destroy(this);
	}
}
