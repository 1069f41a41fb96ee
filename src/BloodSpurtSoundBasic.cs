/*
 * Pooled blood-spurt effect driven from Update instead of a coroutine. ResetAndPlay restarts the
 * particles and timers. Each frame then ages the effect, turns emission off after a random
 * lifetime, and hands the object back to the EntityManager pool once returnToPool seconds pass.
 * While emitting, it fires a burst every jittered interval. A burst plays the sound under the same
 * global throttle as BloodSpurtSound and spawns a random pooled blood effect slightly ahead of the
 * transform.
 */
using UnityEngine;

public class BloodSpurtSoundBasic : MonoBehaviour, BloodPoolObject
{
	/// <summary>
	/// The seven base kinds repeat in the same order in blocks of seven for Blue, Green and Orange,
	/// with MouthBlood_Black added last. EntityManager takes these values both to return effects to
	/// the pool and to request them.
	/// </summary>
	[System.Serializable]
	public enum BloodPoolType
	{
		Minor = 0,
		Regular = 1,
		SpurtWide1 = 2,
		SpurtWide2 = 3,
		MinorNoSpray = 4,
		MouthBlood = 5,
		RegularNoSpray = 6,
		Minor_Blue = 7,
		Regular_Blue = 8,
		SpurtWide1_Blue = 9,
		SpurtWide2_Blue = 10,
		MinorNoSpray_Blue = 11,
		MouthBlood_Blue = 12,
		RegularNoSpray_Blue = 13,
		Minor_Green = 14,
		Regular_Green = 15,
		SpurtWide1_Green = 16,
		SpurtWide2_Green = 17,
		MinorNoSpray_Green = 18,
		MouthBlood_Green = 19,
		RegularNoSpray_Green = 20,
		Minor_Orange = 21,
		Regular_Orange = 22,
		SpurtWide1_Orange = 23,
		SpurtWide2_Orange = 24,
		MinorNoSpray_Orange = 25,
		MouthBlood_Orange = 26,
		RegularNoSpray_Orange = 27,
		MouthBlood_Black = 28
	}

	private const string BloodSpurtSoundName = "BloodSpurt";

	public BloodPoolType bloodPoolType;

	public float burstFrequency = 1f;

	public float minLife = 1f;

	public float maxLife = 2f;

	public float returnToPool = 4f;

	private float burstFrequencyUsed = 1f;

	private bool doBurst = true;

	public BloodPoolType[] createOnSpurtRandom;

	private bool hasCreateOnSpurtRandom;

	private float lifetime = 1f;

	private bool emitting = true;

	private SoundLibrary.Sound sound;

	private ParticleSystem thisParticleSystem;

	private float burstT;

	private float age;

	private void Awake()
	{
		sound = SoundLibrary.GetSound("BloodSpurt");
		thisParticleSystem = GetComponent<ParticleSystem>();
		// The jitter is fixed once per instance, so every reuse from the pool keeps the same
		// interval. For example, a burstFrequency of 1 gives a value between 0.8 and 1.2, while
		// zero or below turns bursts off.
		burstFrequencyUsed = burstFrequency + Random.Range((0f - burstFrequency) * 0.2f, burstFrequency * 0.2f);
		doBurst = burstFrequencyUsed > 0f;
		hasCreateOnSpurtRandom = createOnSpurtRandom.Length != 0;
	}

	public void ResetAndPlay()
	{
		ParticleSystem.EmissionModule emission = thisParticleSystem.emission;
		emission.enabled = true;
		thisParticleSystem.Clear();
		thisParticleSystem.Play();
		// Starting the timer at the full interval makes the first burst fire on the first emitting
		// frame.
		burstT = burstFrequencyUsed;
		lifetime = Random.Range(minLife, maxLife);
		emitting = true;
		age = 0f;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		age += deltaTime;
		if (age > returnToPool)
		{
			// The rest of this frame is skipped once the object is handed back. Only ResetAndPlay
			// sets age back to zero.
			EntityManager.AddBloodEffectToPool(bloodPoolType, base.gameObject);
			return;
		}
		if (emitting && age > lifetime)
		{
			ParticleSystem.EmissionModule emission = thisParticleSystem.emission;
			emission.enabled = false;
			emitting = false;
		}
		else
		{
			if (!emitting || !doBurst)
			{
				return;
			}
			burstT += deltaTime;
			if (!(burstT >= burstFrequencyUsed))
			{
				return;
			}
			burstT = 0f;
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if (realtimeSinceStartup - BloodSpurtSound.LastSpurtSound > SoundSettings.BloodSplatMinSoundFrequency)
			{
				BloodSpurtSound.LastSpurtSound = realtimeSinceStartup;
				JALVIRIOSoundManager.PlayOneShotSimple(sound, base.transform.position, null, hasParams: false, null, null, calculateVelocity: false, useCustomVelocity: false);
			}
			if (hasCreateOnSpurtRandom)
			{
				EntityManager.CreateLocalBloodPoolObject(createOnSpurtRandom[Random.Range(0, createOnSpurtRandom.Length)], base.transform.position + base.transform.forward * Random.Range(0.1f, 0.2f), base.transform.rotation);
			}
		}
	}
}
