/*
 * Animates one falling meteor: a hidden wait of four seconds at 0.25 per second, then a one-second
 * drop of the meteor child from 40 units up to this object's origin, ending in an explosion and
 * self-destruction. The prepare flag separates the two phases of the shared timer t. The fly sound
 * is stopped in OnDestroy if it is still playing.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TheEndMeteor : MonoBehaviour
{
	private void Awake()
	{
		this.meteorRenderer.enabled = false;
	}

	private void OnDestroy()
	{
		if (this.playingFlySound && this.flySound)
		{
			this.flySound.Stop(true, true);
		}
	}

	private void Update()
	{
		this.t += Time.deltaTime * this.speed;
		if (this.t > 1f)
		{
			if (this.prepare)
			{
				this.prepare = false;
				// The fly sound is attached to this transform. The renderer is shown and the frame
				// returns before any positioning, so the drop starts from the top.
				this.flySound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("EndBossMeteorShowerFly"), base.transform.position, base.transform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, true, false, null);
				this.playingFlySound = true;
				this.speed = 1f;
				this.t = 0f;
				this.meteorRenderer.enabled = true;
				return;
			}
			this.t = 1f;
			// Only single-player or the host applies the damaging explosion, passing along the
			// EnemyTheEnd found in the scene, while every peer removes the meteor and plays the
			// hit sound.
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				EntityManager.GeneralExplosion(base.transform.position, 5f, false, true, true, true, 0f, 10f, 10f, UnityEngine.Object.FindObjectOfType<EnemyTheEnd>(), false, 0f, true, false, 0.65f, 0.1f);
				EntityManager.CreateExplosionEffectNoDamageRed(base.transform.position, Quaternion.identity, true);
			}
			// Destroy takes effect after the current frame, so the hit sound and the final lerp at
			// t = 1 still run.
			UnityEngine.Object.Destroy(base.gameObject);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeteorShowerHit"), base.transform.position, null, false, null, null, false, false, null);
		}
		if (!this.prepare)
		{
			this.meteor.localPosition = Vector3.Lerp(TheEndMeteor.StartPos, TheEndMeteor.EndPos, this.t);
		}
	}

	public Transform meteor;

	public Renderer meteorRenderer;

	private const float speed2 = 1f;

	private float t;

	private float speed = 0.25f;

	private static Vector3 StartPos = new Vector3(0f, 40f, 0f);

	private static Vector3 EndPos = new Vector3(0f, 0f, 0f);

	private JALVIRIOSoundSource flySound;

	private bool playingFlySound;

	private bool prepare = true;
}
