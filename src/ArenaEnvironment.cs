/*
 * Switches the arena between a day look and a rainy night look by changing several things
 * together: scene objects, rain and wind audio levels, the sun light, global render settings,
 * cloth and floor materials, and the post-processing profile. SetToDay and SetToRainyNight mirror
 * each other, and each does nothing when CurrentMode already holds its mode (0 for day, 1 for
 * rainy night), so CurrentMode must match what the scene shows. Both need sunLight,
 * CameraEffects.Instance and an ArenaFloorMesh with a MeshRenderer in the scene. Both can also be
 * run from the component's context menu in the editor.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.PostProcessing.Utilities;

public class ArenaEnvironment : MonoBehaviour
{
	public GameObject[] DayObjects;
	public GameObject[] RainyNightObjects;
	public Light sunLight;
	public Vector3 sunLightRotationDay;
	public Vector3 sunLightRotationRainyNight;
	public float sunLightIntensityDay;
	public float sunLightIntensityRainyNight;
	public FogMode fogModeDay = FogMode.Linear;
	public float fogAmountDay1;
	public float fogAmountDay2 = 100f;
	public FogMode fogModeRainyNight = FogMode.ExponentialSquared;
	public float fogAmountRainyNightDensity = 0.02f;
	public Renderer[] cloths1;
	public Renderer[] cloths2;
	public Material cloths1Day;
	public Material cloths1RainyNight;
	public Material cloths2Day;
	public Material cloths2RainyNight;
	public Material floorMaterialDay;
	public Material floorMaterialRainyNight;
	public PostProcessingProfile postProfileDay;
	public PostProcessingProfile postProfileRainyNight;
	private const int DayMode = 0;
	private const int RainyNightMode = 1;
	/// <summary>
	/// This field is serialized and starts at 0, so on a new component SetToDay returns at once
	/// until another mode has been set.
	/// </summary>
	public int CurrentMode;

	/// <summary>
	/// ColorUsage shows these fields as HDR colour pickers with alpha, so ambient values above 1
	/// can be entered.
	/// </summary>
	[ColorUsage(true, true)]
	public Color ambientSkyDay;

	[ColorUsage(true, true)]
	public Color ambientEquatorDay;

	[ColorUsage(true, true)]
	public Color ambientGroundDay;

	[ColorUsage(true, true)]
	public Color ambientSkyRainyNight;

	[ColorUsage(true, true)]
	public Color ambientEquatorRainyNight;

	[ColorUsage(true, true)]
	public Color ambientGroundRainyNight;

	[ContextMenu("Set to Day")]
	public void SetToDay()
	{
		if (CurrentMode != 0)
		{
			CurrentMode = 0;
			ObjectUtils.DeactivateGameobjects(RainyNightObjects);
			ObjectUtils.ActivateGameobjects(DayObjects);
			PTTRMusicManager.SetRain(0f);
			PTTRMusicManager.SetWind(0f);
			sunLight.transform.rotation = Quaternion.Euler(sunLightRotationDay);
			sunLight.intensity = sunLightIntensityDay;
			sunLight.shadows = LightShadows.Soft;
			// Day uses linear fog, which reads the start and end distances; the night branch sets
			// a density instead, which only the exponential fog modes read.
			RenderSettings.fog = true;
			RenderSettings.fogMode = fogModeDay;
			RenderSettings.fogStartDistance = fogAmountDay1;
			RenderSettings.fogEndDistance = fogAmountDay2;
			RenderSettings.ambientSkyColor = ambientSkyDay;
			RenderSettings.ambientEquatorColor = ambientEquatorDay;
			RenderSettings.ambientGroundColor = ambientGroundDay;
			CameraEffects.Instance.SetupGlobalFog(on: true, setHeightFog: false, heightFog: false, 0f);
			for (int i = 0; i < cloths1.Length; i++)
			{
				cloths1[i].sharedMaterial = cloths1Day;
			}
			for (int j = 0; j < cloths2.Length; j++)
			{
				cloths2[j].sharedMaterial = cloths2Day;
			}
			ArenaFloorMesh arenaFloorMesh = FindObjectOfType<ArenaFloorMesh>();
			arenaFloorMesh.GetComponent<MeshRenderer>().sharedMaterial = floorMaterialDay;
			// The profile is swapped only in play mode and only when a PostProcessingController
			// exists, so running this from the context menu in the editor leaves the post effects
			// unchanged.
			if (FindObjectOfType<PostProcessingController>() && Application.isPlaying)
			{
				FindObjectOfType<PostProcessingBehaviour>().profile = postProfileDay;
				FindObjectOfType<CameraEffects>().SetDefaultProfile(postProfileDay);
			}
		}
	}

	[ContextMenu("Set to Rainy Night")]
	public void SetToRainyNight()
	{
		if (CurrentMode != 1)
		{
			CurrentMode = 1;
			ObjectUtils.DeactivateGameobjects(DayObjects);
			ObjectUtils.ActivateGameobjects(RainyNightObjects);
			PTTRMusicManager.SetRain(1f);
			PTTRMusicManager.SetWind(1f);
			sunLight.transform.rotation = Quaternion.Euler(sunLightRotationRainyNight);
			sunLight.intensity = sunLightIntensityRainyNight;
			// Shadows are switched off for the night and set back to soft by SetToDay.
			sunLight.shadows = LightShadows.None;
			RenderSettings.fog = true;
			RenderSettings.fogMode = fogModeRainyNight;
			RenderSettings.fogDensity = fogAmountRainyNightDensity;
			RenderSettings.ambientSkyColor = ambientSkyRainyNight;
			RenderSettings.ambientEquatorColor = ambientEquatorRainyNight;
			RenderSettings.ambientGroundColor = ambientGroundRainyNight;
			CameraEffects.Instance.SetupGlobalFog(on: true, setHeightFog: false, heightFog: false, 0f);
			for (int i = 0; i < cloths1.Length; i++)
			{
				cloths1[i].sharedMaterial = cloths1RainyNight;
			}
			for (int j = 0; j < cloths2.Length; j++)
			{
				cloths2[j].sharedMaterial = cloths2RainyNight;
			}
			ArenaFloorMesh arenaFloorMesh = FindObjectOfType<ArenaFloorMesh>();
			arenaFloorMesh.GetComponent<MeshRenderer>().sharedMaterial = floorMaterialRainyNight;
			if (FindObjectOfType<PostProcessingController>() && Application.isPlaying)
			{
				FindObjectOfType<PostProcessingBehaviour>().profile = postProfileRainyNight;
				FindObjectOfType<CameraEffects>().SetDefaultProfile(postProfileRainyNight);
			}
		}
	}

	private void Awake()
	{
	}
}
