/*
 * A pooled particle effect that restarts from a clean state and, once it is older than
 * returnToPool seconds, hands its GameObject back to EntityManager's blood-effect pool under its
 * pool type.
 */
using UnityEngine;

public class BloodImmediateStopAndPool : MonoBehaviour, BloodPoolObject
{
	public BloodSpurtSoundBasic.BloodPoolType bloodPoolType = BloodSpurtSoundBasic.BloodPoolType.SpurtWide2;

	public float returnToPool = 4f;

	private ParticleSystem thisParticleSystem;

	private float age;

	private void Awake()
	{
		thisParticleSystem = GetComponent<ParticleSystem>();
	}

	public void ResetAndPlay()
	{
		// Clearing first removes particles left over from the previous use.
		thisParticleSystem.Clear();
		thisParticleSystem.Play();
		// Age must restart here, since it alone decides when the effect returns to the pool.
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
	}
}
