/*
 * Eases the arena's sun, fog density, ambient colours, rain, wind, puddles and the heights of its
 * rocks, water and floor toward the preset chosen by currentEnviroSettingsIndex. Changing that
 * index therefore starts a gradual transition. Each value moves at its own fixed rate per second,
 * scaled by speedMod, and is pushed every frame to the light, RenderSettings, the rain emitters,
 * the music manager and the cloned materials. OnEnable clones the floor and cloth materials so
 * changes stay with this instance, and OnDestroy destroys those clones. Updates pause while the
 * level generator is running.
 */
using UnityEngine;

public class BeneathTriBossEnvironment : MonoBehaviour
{
    [System.Serializable]
    public class EnviroSettings
    {
        public Vector3 sunRotation;
        public float sunIntensity;
        public LightShadows shadows;
        public bool useFog;
        public FogMode fogMode;
        public float fogDensity;
        public Color fogColour;
        [ColorUsage(true, true)]
        public Color ambientSkyColour;
        [ColorUsage(true, true)]
        public Color ambientEquatorColour;
        [ColorUsage(true, true)]
        public Color ambientGroundColour;
        public bool useGlobalFog;
        public float rainAmount;
        public float puddleAmount;
        public float windAmount;
        public float rocksHeight;
        public float waterHeight;
        public float floorHeight;
    }

    public EnviroSettings[] settings;

    /// <summary>
    /// Index into settings. Every Update reads it, so it must stay within the array.
    /// </summary>
    public int currentEnviroSettingsIndex;

    /// <summary>
    /// Scales every easing rate; windTime still advances with plain Time.deltaTime.
    /// </summary>
    public float speedMod = 1f;

    public Light sunLight;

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
    /// <summary>
    /// Emission rate at rainAmount 1; at 0.5, each rain system emits 1000 particles per second.
    /// </summary>
    private float fullRain = 2000f;

    public JALVIRIOSoundSource rainSound;

    public Transform rocks;
    public Transform water;
    public Transform floor;
    public GameObject floorCollider;

    /// <summary>
    /// The eased current values start at zero, so ambient colours start black with zero alpha and
    /// the first preset is reached by easing up from there.
    /// </summary>
    private float rainAmount;
    private float rainVolume;
    private float puddleAmount;
    private float windAmount;
    /// <summary>
    /// Accumulated wind phase sent to the cloth shaders. Adding deltaTime times speed each frame
    /// lets the speed change without the phase jumping.
    /// </summary>
    private float windTime;
    private float minWind = 1f;
    private float maxWind = 10f;

    private float rocksHeight;
    private float waterHeight;
    private float floorHeight;

    private Color ambientSkyColor;
    private Color ambientEquatorColor;
    private Color ambientGroundColor;

    public GameObject rock;
    public GameObject waterKillZone;

    private void OnEnable()
    {
        rain1Emitter = rain1.emission;
        rain2Emitter = rain2.emission;
        // Each clone is shared by a whole group of renderers. cloths1 and cloths2 must not be
        // empty, because element 0 supplies the source material.
        floorMaterial = new Material(floorRenderer.sharedMaterial);
        floorRenderer.sharedMaterial = floorMaterial;
        cloth1Material = new Material(cloths1[0].sharedMaterial);
        for(int i = 0; i < cloths1.Length; i++)
        {
            cloths1[i].sharedMaterial = cloth1Material;
        }
        cloth2Material = new Material(cloths2[0].sharedMaterial);
        for (int i = 0; i < cloths2.Length; i++)
        {
            cloths2[i].sharedMaterial = cloth2Material;
        }
        // Applies the eased heights at once; these are 0 on the first enable, so the objects start
        // at local height 0.
        Vector3 pos = rocks.localPosition;
        pos.y = rocksHeight;
        rocks.localPosition = pos;
        pos = water.localPosition;
        pos.y = waterHeight;
        water.localPosition = pos;
        pos = floor.localPosition;
        pos.y = floorHeight;
        floor.localPosition = pos;
    }

    private void OnDestroy()
    {
        DestroyImmediate(floorMaterial);
        DestroyImmediate(cloth1Material);
        DestroyImmediate(cloth2Material);
    }

    private void Start()
    {
        CameraEffects.Instance.SetupGlobalFog(true);
    }

    public void Update()
    {
        if(ModuleLevelGenerator.GeneratingLevel)
        {
            return;
        }

        float td = speedMod * Time.deltaTime;
        // Turns at up to 5 degrees per second toward the preset rotation.
        sunLight.transform.rotation = Quaternion.RotateTowards(sunLight.transform.rotation, Quaternion.Euler(settings[currentEnviroSettingsIndex].sunRotation), 5f * td);
        sunLight.intensity = Mathf.MoveTowards(sunLight.intensity, settings[currentEnviroSettingsIndex].sunIntensity, 0.1f * td);
        // Shadow strength runs from 0 at intensity 0.4 to 1 at intensity 1, so intensity 0.7 gives
        // 0.5. Shadows are switched off at 0.4 or below.
        sunLight.shadowStrength = PrideTor.InverseLerpClamped(0.4f, 1f, sunLight.intensity);
        sunLight.shadows = sunLight.intensity <= 0.4f ? LightShadows.None : LightShadows.Soft;
        RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, settings[currentEnviroSettingsIndex].fogDensity, 0.002f * td);
        ColourMoveTowards(ref ambientSkyColor, settings[currentEnviroSettingsIndex].ambientSkyColour, 0.1f * td);
        ColourMoveTowards(ref ambientEquatorColor, settings[currentEnviroSettingsIndex].ambientEquatorColour, 0.1f * td);
        ColourMoveTowards(ref ambientGroundColor, settings[currentEnviroSettingsIndex].ambientGroundColour, 0.1f * td);
        RenderSettings.ambientSkyColor = ambientSkyColor;
        RenderSettings.ambientEquatorColor = ambientEquatorColor;
        RenderSettings.ambientGroundColor = ambientGroundColor;

        rainAmount = Mathf.MoveTowards(rainAmount, settings[currentEnviroSettingsIndex].rainAmount, 0.1f * td);
        rain1Emitter.rateOverTimeMultiplier = rainAmount * fullRain;
        rain2Emitter.rateOverTimeMultiplier = rainAmount * fullRain;
        // rainVolume holds the last value sent, so the music manager is only told about changes.
        if(rainVolume != rainAmount)
        {
            rainVolume = rainAmount;
			PTTRMusicManager.SetRain(rainAmount);
        }

        float oldWind = windAmount;
        windAmount = Mathf.MoveTowards(windAmount, settings[currentEnviroSettingsIndex].windAmount, 0.1f * td);
        if(oldWind != windAmount)
        {
            PTTRMusicManager.SetWind(windAmount);
        }
        // Wind 0..1 maps to a speed of 1..10; wind 0.5 gives 5.5.
        float windSpeed = Mathf.Lerp(minWind, maxWind, windAmount);
        windTime += Time.deltaTime * windSpeed;
        cloth1Material.SetFloat("_WindTime", windTime);
        cloth2Material.SetFloat("_WindTime", windTime);

        float targetPuddleAmount = settings[currentEnviroSettingsIndex].puddleAmount;
        // Puddles form at 0.02 per second but dry at only 0.005, four times more slowly.
        puddleAmount = Mathf.MoveTowards(puddleAmount, targetPuddleAmount, (targetPuddleAmount > puddleAmount ? 0.02f : 0.005f) * td);
        floorMaterial.SetFloat("_GlossMapScale", puddleAmount);

        rocksHeight = Mathf.MoveTowards(rocksHeight, settings[currentEnviroSettingsIndex].rocksHeight, 1.3f * td);
        waterHeight = Mathf.MoveTowards(waterHeight, settings[currentEnviroSettingsIndex].waterHeight, 1f * td);
        // The floor rises at 6 units per second but sinks at only 0.5.
        floorHeight = Mathf.MoveTowards(floorHeight, settings[currentEnviroSettingsIndex].floorHeight, (settings[currentEnviroSettingsIndex].floorHeight > floorHeight ? 6f : 0.5f) * td);
        Vector3 pos = rocks.localPosition;
        pos.y = rocksHeight;
        rocks.localPosition = pos;
        pos = water.localPosition;
        pos.y = waterHeight;
        water.localPosition = pos;
        pos = floor.localPosition;
        pos.y = floorHeight;
        floor.localPosition = pos;
    }

    /// <summary>
    /// Steps each channel on its own, so the channels can reach their targets at different times.
    /// </summary>
    private static void ColourMoveTowards(ref Color colour, Color to, float maxDelta)
    {
        colour.r = Mathf.MoveTowards(colour.r, to.r, maxDelta);
        colour.g = Mathf.MoveTowards(colour.g, to.g, maxDelta);
        colour.b = Mathf.MoveTowards(colour.b, to.b, maxDelta);
        colour.a = Mathf.MoveTowards(colour.a, to.a, maxDelta);
    }
}
