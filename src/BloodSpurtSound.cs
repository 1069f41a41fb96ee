/*
 * Plays a throttled spurt sound at a fixed interval while the attached particle system's emission
 * stays enabled. It can also spawn a random prefab on each spurt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BloodSpurtSound : MonoBehaviour
{
	private const string BloodSpurtSoundName = "BloodSpurt";

	/// <summary>
	/// Shared with BloodSpurtSoundBasic, so spurts from both components obey one minimum gap
	/// between sounds. Starting at -10 lets the first spurt play its sound.
	/// </summary>
	public static float LastSpurtSound = -10f;

	public float burstFrequency = 1f;

	public float volume = 0.3f;

	public bool disableMotionVectors = true;

	public AudioClip[] sounds;

	private SoundLibrary.Sound sound;

	private ParticleSystem thisParticleSystem;

	public GameObject[] createOnSpurtRandom;

	private void OnEnable()
	{
		sound = SoundLibrary.GetSound("BloodSpurt");
		thisParticleSystem = GetComponent<ParticleSystem>();
		if (disableMotionVectors)
		{
			GetComponent<ParticleSystemRenderer>().motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
		}
	}

	private IEnumerator Start()
	{
		if (burstFrequency <= 0f)
		{
			yield break;
		}
		yield return null;
		ParticleSystem.EmissionModule e = thisParticleSystem.emission;
		// The interval is jittered by up to ±20% once per coroutine and then reused on every loop.
		// For example, a burstFrequency of 1 gives one fixed wait between 0.8 and 1.2 seconds.
		WaitForSeconds wfs = new WaitForSeconds(burstFrequency + Random.Range((0f - burstFrequency) * 0.2f, burstFrequency * 0.2f));
		while (e.enabled)
		{
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if (realtimeSinceStartup - LastSpurtSound > SoundSettings.BloodSplatMinSoundFrequency)
			{
				LastSpurtSound = realtimeSinceStartup;
				JALVIRIOSoundManager.PlayOneShotSimple(sound, base.transform.position, null, hasParams: false, null, null, calculateVelocity: false, useCustomVelocity: false);
			}
			if (createOnSpurtRandom.Length != 0)
			{
				Object.Instantiate(createOnSpurtRandom[Random.Range(0, createOnSpurtRandom.Length)], base.transform.position + base.transform.forward * Random.Range(0.1f, 0.2f), base.transform.rotation);
			}
			yield return wfs;
		}
	}
}
