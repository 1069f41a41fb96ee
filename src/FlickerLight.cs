/*
 * Flickers a Light's intensity with Perlin noise and jitters its local position. When a
 * QualityDependantShadows component is present, the intensity is multiplied by its
 * lodLightIntensity.
 */
using System;
using UnityEngine;

public class FlickerLight : MonoBehaviour, BeneathCull
{
	public float moveScale = 1f;

	public float intensityMin = 1f;

	public float intensityScale = 1f;

	private float rnd;

	private Light light;

	private QualityDependantShadows qualityDependantShadows;

	private bool hasQualityDependantShadows;

	private void OnEnable()
	{
		this.light = base.GetComponent<Light>();
		this.qualityDependantShadows = base.GetComponent<QualityDependantShadows>();
		// Looked up once per enable, so a component added later is not used until the next enable.
		this.hasQualityDependantShadows = (this.qualityDependantShadows != null);
		this.rnd = UnityEngine.Random.value * 100f;
	}

	private void Update()
	{
		if(this.hasQualityDependantShadows)
		{
			this.light.intensity = (this.intensityMin + this.intensityScale * Mathf.PerlinNoise(this.rnd + Time.time, this.rnd + 1f + Time.time)) * this.qualityDependantShadows.lodLightIntensity;
		}
		else
		{
			this.light.intensity = this.intensityMin + this.intensityScale * Mathf.PerlinNoise(this.rnd + Time.time, this.rnd + 1f + Time.time);
		}
		// Each axis samples noise at twice the time rate with its own offset and subtracts 0.5 to
		// centre it. With moveScale 0.2, the light wanders within about 0.1 of its parent origin
		// on each axis.
		float x = Mathf.PerlinNoise(this.rnd + 0f + Time.time * 2f, this.rnd + 1f + Time.time * 2f) - 0.5f;
		float y = Mathf.PerlinNoise(this.rnd + 2f + Time.time * 2f, this.rnd + 3f + Time.time * 2f) - 0.5f;
		float z = Mathf.PerlinNoise(this.rnd + 4f + Time.time * 2f, this.rnd + 5f + Time.time * 2f) - 0.5f;
		base.transform.localPosition = new Vector3(x, y, z) * this.moveScale;
	}
}
