/*
 * Animates an arena's looping day cycle and weather. Update advances a timer, turns it into a
 * phase in [0,1), or uses forceSettingT, and calls SetToTime, which blends the sun, night light,
 * fog density and ambient colours between two of the first four settings entries. SetRainAmount
 * then eases rain emission, wind and floor puddles toward goalRainAmount. OnEnable gives the floor
 * and each cloth group its own material copy, so per-frame shader values do not change shared
 * assets, and OnDestroy destroys those copies.
 */
using System;
using UnityEngine;

public class EndlessArenaEnvironment : MonoBehaviour
{
	[Serializable]
	public class EnviroSettings
	{
		public Vector3 sunRotation;
		public float sunIntensity;
		public LightShadows shadows;
		public bool useFog;
		public FogMode fogMode;
		public float fogDensity;
		public Color fogColour;
		[ColorUsage(hdr: true, showAlpha: true)]
		public Color ambientSkyColour;
		[ColorUsage(hdr: true, showAlpha: true)]
		public Color ambientEquatorColour;
		[ColorUsage(hdr: true, showAlpha: true)]
		public Color ambientGroundColour;
		public bool useGlobalFog;
	}

	/// <summary>
	/// Read as four cycle keyframes; at least four entries are needed, and only the first four are
	/// used.
	/// </summary>
	public EnviroSettings[] settings;

	private float rainAmount;

	public float goalRainAmount;

	/// <summary>
	/// Particles per second at rainAmount 1; for example, 0.5 gives 1000 per emitter.
	/// </summary>
	private const float fullRain = 2000f;

	private float rainVolume;

	private float puddleAmount;

	private float windAmount;

	private float windTime;

	public Light sunLight;

	public Light nightLight;

	public Renderer floorRenderer;

	private Material floorMaterial;

	public Renderer[] cloths1;

	public Renderer[] cloths2;

	private Material cloth1Material;

	private Material cloth2Material;

	public ParticleSystem rain1;

	public ParticleSystem rain2;

	private ParticleSystem.EmissionModule rain1Emitter;

	private ParticleSystem.EmissionModule rain2Emitter;

	public JALVIRIOSoundSource rainSound;

	private float time;

	/// <summary>
	/// A value of 0 or more pins the cycle phase; it must stay below 1, because 1 gives index 4 in
	/// SetToTime.
	/// </summary>
	public float forceSettingT = -1f;

	/// <summary>
	/// 1/120, so one full cycle takes 120 seconds, or 30 seconds per keyframe pair.
	/// </summary>
	public float cycleSpeed = 0.008333334f;

	public float rainChangeSpeed = 1f;

	private float minWind = 1f;

	private float maxWind = 10f;

	private void OnEnable()
	{
		rain1Emitter = rain1.emission;
		rain2Emitter = rain2.emission;
		floorMaterial = new Material(floorRenderer.sharedMaterial);
		floorRenderer.sharedMaterial = floorMaterial;
		// Both cloth arrays need at least one renderer; the copy is made from the first and shared
		// by all in the group.
		cloth1Material = new Material(cloths1[0].sharedMaterial);
		for (int i = 0; i < cloths1.Length; i++)
		{
			cloths1[i].sharedMaterial = cloth1Material;
		}
		cloth2Material = new Material(cloths2[0].sharedMaterial);
		for (int j = 0; j < cloths2.Length; j++)
		{
			cloths2[j].sharedMaterial = cloth2Material;
		}
	}

	private void OnDestroy()
	{
		if (floorMaterial)
		{
			UnityEngine.Object.DestroyImmediate(floorMaterial);
		}
		if (cloth1Material)
		{
			UnityEngine.Object.DestroyImmediate(cloth1Material);
		}
		if (cloth2Material)
		{
			UnityEngine.Object.DestroyImmediate(cloth2Material);
		}
	}

	private void Update()
	{
		time += Time.deltaTime;
		if (forceSettingT >= 0f)
		{
			SetToTime(forceSettingT);
		}
		else
		{
			SetToTime(time * cycleSpeed % 1f);
		}
		SetRainAmount();
	}

	private void SetToTime(float t)
	{
		// Phase t splits into four segments. For example, t = 0.6 gives from 2, to 3 and a local
		// blend of 2.4 % 1 = 0.4, while t = 0.9 wraps from 3 to 0.
		int fromIndex = Mathf.FloorToInt(t * 4f);
		int toIndex = (fromIndex + 1) % 4;
		EnviroSettings fromSettings = settings[fromIndex];
		EnviroSettings toSettings = settings[toIndex];
		t = t * 4f % 1f;
		sunLight.transform.rotation = Quaternion.Slerp(Quaternion.Euler(fromSettings.sunRotation), Quaternion.Euler(toSettings.sunRotation), t);
		// Places the sun 1000 units back along its direction, so it sits opposite to where it
		// shines.
		sunLight.transform.position = sunLight.transform.forward * -1000f;
		sunLight.intensity = Mathf.Lerp(fromSettings.sunIntensity, toSettings.sunIntensity, t);
		// Shadow strength grows as intensity goes from 0.4 to 1, and shadows are turned off at or
		// below 0.4.
		sunLight.shadowStrength = PrideTor.InverseLerpClamped(0.4f, 1f, sunLight.intensity);
		sunLight.shadows = ((!(sunLight.intensity <= 0.4f)) ? LightShadows.Soft : LightShadows.None);
		// The night light brightens as the sun's forward tilts upward. A forward.y of 0.3 gives
		// 0.4, and -0.1 or lower gives 0.
		nightLight.intensity = Mathf.Clamp01(sunLight.transform.forward.y + 0.1f);
		if (nightLight.intensity <= 0.01f || GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows) > 0)
		{
			nightLight.shadows = LightShadows.None;
		}
		else
		{
			nightLight.shadows = LightShadows.Soft;
		}
		RenderSettings.fogDensity = Mathf.Lerp(fromSettings.fogDensity, toSettings.fogDensity, t);
		Color ambientSkyColor = Color.Lerp(fromSettings.ambientSkyColour, toSettings.ambientSkyColour, t);
		Color ambientEquatorColor = Color.Lerp(fromSettings.ambientEquatorColour, toSettings.ambientEquatorColour, t);
		Color ambientGroundColor = Color.Lerp(fromSettings.ambientGroundColour, toSettings.ambientGroundColour, t);
		RenderSettings.ambientSkyColor = ambientSkyColor;
		RenderSettings.ambientEquatorColor = ambientEquatorColor;
		RenderSettings.ambientGroundColor = ambientGroundColor;
	}

	public void SetRainAmount()
	{
		float scaledDeltaTime = Time.deltaTime * rainChangeSpeed;
		// At rainChangeSpeed 1, the amount moves 0.1 per second, so going from dry to full rain
		// takes 10 seconds.
		rainAmount = Mathf.MoveTowards(rainAmount, goalRainAmount, 0.1f * scaledDeltaTime);
		rain1Emitter.rateOverTimeMultiplier = rainAmount * fullRain;
		rain2Emitter.rateOverTimeMultiplier = rainAmount * fullRain;
		// The music manager is told only on frames where the amount changed.
		if (rainVolume != rainAmount)
		{
			rainVolume = rainAmount;
			PTTRMusicManager.SetRain(rainAmount);
		}
		float previousWindAmount = windAmount;
		windAmount = Mathf.MoveTowards(windAmount, goalRainAmount, 0.1f * scaledDeltaTime);
		if (previousWindAmount != windAmount)
		{
			PTTRMusicManager.SetWind(windAmount);
		}
		float windSpeed = Mathf.Lerp(minWind, maxWind, windAmount);
		// Wind speed runs from 1 to 10 and is accumulated into a time value, so the cloth shader
		// gets a steadily rising time that runs faster in wind.
		windTime += Time.deltaTime * windSpeed;
		cloth1Material.SetFloat("_WindTime", windTime);
		cloth2Material.SetFloat("_WindTime", windTime);
		float puddleTarget = goalRainAmount;
		// Puddles fill at 0.02 per second and dry at 0.005 per second, so they take 50 seconds to
		// fill and 200 seconds to dry at speed 1.
		puddleAmount = Mathf.MoveTowards(puddleAmount, puddleTarget, ((!(puddleTarget > puddleAmount)) ? 0.005f : 0.02f) * scaledDeltaTime);
		floorMaterial.SetFloat("_GlossMapScale", puddleAmount);
	}

	private static void ColourMoveTowards(ref Color colour, Color to, float maxDelta)
	{
		colour.r = Mathf.MoveTowards(colour.r, to.r, maxDelta);
		colour.g = Mathf.MoveTowards(colour.g, to.g, maxDelta);
		colour.b = Mathf.MoveTowards(colour.b, to.b, maxDelta);
		colour.a = Mathf.MoveTowards(colour.a, to.a, maxDelta);
	}
}
