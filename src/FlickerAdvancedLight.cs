/*
 * Each frame, drives an AdvancedLight's intensity with Perlin noise. Since the noise is roughly 0
 * to 1, the intensity flickers between about intensityMin and intensityMin plus intensityScale.
 */
using System;
using UnityEngine;

public class FlickerAdvancedLight : MonoBehaviour, BeneathCull
{
	public float intensityMin = 1f;

	public float intensityScale = 1f;

	private float rnd;

	private AdvancedLight light;

	private QualityDependantShadows qualityDependantShadows;

	private bool hasQualityDependantShadows;

	private void OnEnable()
	{
		this.light = base.GetComponent<AdvancedLight>();
		// A random offset of up to 100 keeps lights enabled together from flickering in step.
		this.rnd = UnityEngine.Random.value * 100f;
	}

	private void Update()
	{
		this.light.m_Intensity = this.intensityMin + this.intensityScale * Mathf.PerlinNoise(this.rnd + Time.time, this.rnd + 1f + Time.time);
		Mathf.PerlinNoise(this.rnd + 0f + Time.time * 2f, this.rnd + 1f + Time.time * 2f);
		Mathf.PerlinNoise(this.rnd + 2f + Time.time * 2f, this.rnd + 3f + Time.time * 2f);
		Mathf.PerlinNoise(this.rnd + 4f + Time.time * 2f, this.rnd + 5f + Time.time * 2f);
	}
}
