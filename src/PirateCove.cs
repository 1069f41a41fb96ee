/*
 * Sets up the cove scene at start for day or night, as given by a static flag read from
 * PaintTheTownRed, and for the LightsOut modifier. It sets outdoor reverb, toggles the day-only
 * and night-only objects, and sets the fog. By day it also swaps in the ambient colours, skybox,
 * main light settings and water materials. LightsOut hides both object sets and, as the last step,
 * blackens the ambient and fog colours over whatever the day or night branch set.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PirateCove : MonoBehaviour
{
    public GameObject[] nightOnlyObjects;
    public GameObject[] dayOnlyObjects;
    public Color dayAmbientSky;
    public Color dayAmbientEquator;
    public Color dayAmbientGround;
    public Material daySkybox;
    public Light mainLight;
    public Light dayMainLightToReplace;
    public Renderer underWaterPlane;
    public Material underWaterPlaneDay;
    public Renderer underWaterPlaneOuter;
    public Material underWaterPlaneDayOuter;
    public Material underWaterPlaneSuperhot;

    public static bool Night { get { return PaintTheTownRed.PirateCoveNight; } }

    public FogMode nightFogMode = FogMode.ExponentialSquared;
    public float nightFogAmount = 0.02f;
    void Start()
    {
        SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Outdoors);
        SoundOcclusionListener.blendDistanceMod = 0.35f;


        // Read once and used three times: it picks how objects are toggled, skips the day skybox,
        // and triggers the blackout at the end.
        bool lightsOut = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut);
        if (!lightsOut)
        {
            int i, l = nightOnlyObjects.Length, m = dayOnlyObjects.Length;
            for (i = 0; i < l; ++i)
            {
                nightOnlyObjects[i].SetActive(Night);
            }
            for (i = 0; i < m; ++i)
            {
                dayOnlyObjects[i].SetActive(!Night);
            }
        }
        else
        {
            // With lights out, neither set is shown, whatever the time of day.
            ObjectUtils.DeactivateGameobjects(nightOnlyObjects);
            ObjectUtils.DeactivateGameobjects(dayOnlyObjects);
        }

        if (Night)
        {
            // Fog ambient
            RenderSettings.fog = true;
            RenderSettings.fogColor = Color.black;
            RenderSettings.fogMode = nightFogMode;
            RenderSettings.fogDensity = nightFogAmount;

            CameraEffects.Instance.SetupGlobalFog(true, false, false, 0);
        }
        else
        {
            // Fog ambient
            RenderSettings.fog = true;
            // Day fog uses a fixed colour and density instead of the inspector's night settings.
            // Its 0.002 density is a tenth of the default night value of 0.02.
            RenderSettings.fogColor = new Color32(221, 207, 169, 255);
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = 0.002f;

            CameraEffects.Instance.SetupGlobalFog(true, false, false, 0);

            // Day lighting
            RenderSettings.ambientSkyColor = dayAmbientSky;
            RenderSettings.ambientEquatorColor = dayAmbientEquator;
            RenderSettings.ambientGroundColor = dayAmbientGround;
            if (!lightsOut)
            {
                RenderSettings.skybox = daySkybox;
            }
            // The existing main light takes the day light's pose and settings, so the day light's
            // own object can then be switched off. mainLight is activated here, so it is on by day
            // even if the scene left it inactive.
            mainLight.transform.position = dayMainLightToReplace.transform.position;
            mainLight.transform.rotation = dayMainLightToReplace.transform.rotation;
            mainLight.gameObject.SetActive(true);
            mainLight.intensity = dayMainLightToReplace.intensity;
            mainLight.color = dayMainLightToReplace.color;
            mainLight.shadows = dayMainLightToReplace.shadows;
            mainLight.shadowStrength = dayMainLightToReplace.shadowStrength;
            mainLight.cullingMask = dayMainLightToReplace.cullingMask;
            dayMainLightToReplace.gameObject.SetActive(false);

            // Day water
            if (SuperhotMaterials.DoSuperhot)
            {
                underWaterPlane.sharedMaterial = underWaterPlaneSuperhot;
                underWaterPlaneOuter.sharedMaterial = underWaterPlaneSuperhot;
            }
            else
            {
                underWaterPlane.sharedMaterial = underWaterPlaneDay;
                underWaterPlaneOuter.sharedMaterial = underWaterPlaneDayOuter;
            }
        }

        // Light out
        if (lightsOut)
        {
            RenderSettings.ambientSkyColor = Color.black;
            RenderSettings.ambientEquatorColor = Color.black;
            RenderSettings.ambientGroundColor = Color.black;
            RenderSettings.fogColor = Color.black;
        }
    }
}
