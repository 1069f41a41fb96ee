/*
 * Scales a particle system's particle cap, emission rates and constant burst counts by set
 * factors, and can turn off its collision, once in Awake and only when onPC is set. The component
 * then removes itself in every case, so its work is a one-time edit of the system.
 */
using System;
using UnityEngine;

public class ChangeParticlesPerPlatform : MonoBehaviour
{
	public float maxParticleMod = 1f;

	public float emissionRateMod = 1f;

	public float emissionDistanceRateMod = 1f;

	public float emissionBurstAmountMod = 1f;

	public bool onPC;

	public bool onPS4;

	public bool onXboxOne;

	public bool onSwitch;

	public bool overrideOnXboxSeries;

	public bool onXboxSeries;

	public bool overrideOnPS5;

	public bool onPS5;

	public bool onDefault;

	public ParticleSystem particleSystem;

	public bool collisionDisable;

	private void Awake()
	{
		if (this.onPC && this.particleSystem)
		{
			ParticleSystem.MainModule main = this.particleSystem.main;
			// The cap is rounded to a whole number, e.g. 1000 with a factor of 0.5 gives 500.
			main.maxParticles = Mathf.RoundToInt(main.maxParticles * this.maxParticleMod);
			ParticleSystem.EmissionModule emission = this.particleSystem.emission;
			emission.rateOverTimeMultiplier *= this.emissionRateMod;
			emission.rateOverDistanceMultiplier *= this.emissionDistanceRateMod;
			for (int i = 0; i < emission.burstCount; i++)
			{
				ParticleSystem.Burst burst = emission.GetBurst(i);
				// Only constant counts are scaled; a Burst is a value copy, so the new count takes
				// effect only through SetBurst.
				if (burst.count.mode == ParticleSystemCurveMode.Constant)
				{
					burst.count = new ParticleSystem.MinMaxCurve(burst.count.constant * this.emissionBurstAmountMod);
					emission.SetBurst(i, burst);
				}
			}
			ParticleSystem.CollisionModule collision = this.particleSystem.collision;
			if (collision.enabled && this.collisionDisable)
			{
				collision.enabled = false;
			}
		}
		UnityEngine.Object.Destroy(this);
	}
}
