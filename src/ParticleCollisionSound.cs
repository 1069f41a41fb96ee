/*
 * Plays a sound at the first collision point of a particle hit, at most once every
 * allowedFrequency seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollisionSound : MonoBehaviour
{
	public string soundName = "BloodSplat";

	public float allowedFrequency = 0.1f;

	private SoundLibrary.Sound soundObject;

	private float lastSoundTime;

	private ParticleSystem particleSystem;

	private List<ParticleCollisionEvent> collisionEvents;

	private void Awake()
	{
		soundObject = SoundLibrary.GetSound(soundName);
		particleSystem = GetComponent<ParticleSystem>();
		collisionEvents = new List<ParticleCollisionEvent>(4);
	}

	private void OnParticleCollision(GameObject other)
	{
		// With 0.1, a hit at 5.05 seconds after a sound at 5.0 is ignored; the time is stored
		// before events are fetched, so a hit with no events still uses up the window.
		if (!(lastSoundTime < Time.time - allowedFrequency))
		{
			return;
		}
		lastSoundTime = Time.time;
		int collisionEvents = particleSystem.GetCollisionEvents(other, this.collisionEvents);
		for (int i = 0; i < collisionEvents; i++)
		{
			ParticleCollisionEvent particleCollisionEvent = this.collisionEvents[i];
			JALVIRIOSoundManager.PlayOneShotSimple(soundObject, particleCollisionEvent.intersection);
			// Only the first event plays a sound.
			break;
		}
	}
}
