/*
 * A pooled particle effect that emits for a random lifetime between minLife and maxLife, then
 * turns emission off so existing particles can finish. It hands its GameObject back to
 * EntityManager's blood-effect pool once older than returnToPool.
 */
using UnityEngine;

public class BloodStopAndPool : MonoBehaviour, BloodPoolObject
{
	public BloodSpurtSoundBasic.BloodPoolType bloodPoolType = BloodSpurtSoundBasic.BloodPoolType.MouthBlood;

	public float minLife = 1f;

	public float maxLife = 2f;

	public float returnToPool = 4f;

	/// <summary>
	/// With the defaults, emission might stop at about 1.4 seconds and the effect returns at 4
	/// seconds.
	/// </summary>
	private float lifetime = 1f;

	private ParticleSystem thisParticleSystem;

	private float age;

	private bool emitting = true;

	private void Awake()
	{
		thisParticleSystem = GetComponent<ParticleSystem>();
	}

	public void ResetAndPlay()
	{
		thisParticleSystem.Clear();
		ParticleSystem.EmissionModule emission = thisParticleSystem.emission;
		// Emission is switched back on because the previous use ended with it off.
		emission.enabled = true;
		emitting = true;
		thisParticleSystem.Play();
		lifetime = Random.Range(minLife, maxLife);
		age = 0f;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		age += deltaTime;
		if (age > returnToPool)
		{
			EntityManager.AddBloodEffectToPool(bloodPoolType, base.gameObject);
		}
		else if (emitting && age > lifetime)
		{
			ParticleSystem.EmissionModule emission = thisParticleSystem.emission;
			emission.enabled = false;
			emitting = false;
		}
	}
}
