/*
 * Keeps a set of menu background scenes loaded through Addressables and shows one or two of them
 * at a time through a pair of screen-sized render textures handed to the main camera's
 * JALVIRIOScreenOverlay2. Start launches a loader that instantiates the scenes, parks each out of
 * view with its camera off, and displays scene 0. After that, DisplayBackground and LateUpdate
 * share two camera slots, the crossfade progress and the old and new ambient colours to blend from
 * one scene to the next. LateUpdate also rebuilds the textures on resize, fades out the
 * placeholder and drives the nine-second auto-scroll, and OnDestroy releases everything.
 */
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering.PostProcessing;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;

/// <summary>
/// The static Instance lets DisplayBackground be called without a reference; each Awake overwrites
/// it and OnDestroy sets it to null, so calls go to the most recently awakened manager.
/// </summary>
public class MenuBackgroundManager : MonoBehaviour
{
	private void Awake()
	{
		Instance = this;
		// Any argument equal to -altmenuload, ignoring case, switches Start to the UniTask loader
		// instead of the coroutine; the flag is static, so it stays set for later instances too.
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		if (commandLineArgs != null)
		{
			for (int i = 0; i < commandLineArgs.Length; i++)
			{
				if (commandLineArgs[i].ToLower() == "-altmenuload")
				{
					AlternateLoad = true;
				}
			}
		}
		// Both targets match the current screen size and have no depth buffer; LateUpdate
		// recreates them whenever the screen size changes.
		this.renderTexture1 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
		this.renderTexture2 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
		this.screenOverlay2 = Camera.main.GetComponent<JALVIRIOScreenOverlay2>();
		this.screenOverlay2.texture = this.renderTexture1;
		this.screenOverlay2.texture2 = this.renderTexture2;
		// All per-scene arrays are sized by the number of Addressable keys, and a scene's index is
		// its key's position in pauseMenuScenePrefabsStrings.
		int sceneCount = this.pauseMenuScenePrefabsStrings.Length;
		this.resourceRequests = new ResourceRequest[sceneCount];
		this.pauseMenuScenes = new PausedMenuScene[sceneCount];
		this.pauseMenuAssets = new PausedMenuSceneAssets[sceneCount];
		// The global bone arrays are filled with 32 zero vectors and the root matrix with identity
		// before any scene renders.
		Shader.SetGlobalVectorArray("_BonesPos", MenuBackgroundManager.zeroArray);
		Shader.SetGlobalVectorArray("_BonesRot", MenuBackgroundManager.zeroArray);
		Shader.SetGlobalMatrix("_RootMatrix", Matrix4x4.identity);
	}

	/// <summary>
	/// Shows scene 0 as soon as it exists, then instantiates the rest one after another; each await
	/// is followed by a destroyed check so an instance arriving after OnDestroy is released rather
	/// than registered.
	/// </summary>
	private async UniTask LoadAssetsAsync2()
	{
		int sceneIndex = 0;
		Debug.Log("AltLoadMethod A " + Time.frameCount.ToString() + " : " + Time.unscaledTime.ToString());

		var handle = Addressables.InstantiateAsync(this.pauseMenuScenePrefabsStrings[sceneIndex]).ToUniTask();
		var sceneInstance = await handle;

		if (this.destroyed)
		{
			Addressables.ReleaseInstance(sceneInstance);
			return;
		}
		this.CreateBGFromPrefab(sceneIndex, sceneInstance);

		await UniTask.Yield(); 
				
		// The colours are applied directly because nothing is current yet, so DisplayBackground
		// switches without a crossfade and these settings are what the first scene starts with.
		PausedMenuScene startScene = this.pauseMenuScenes[sceneIndex];
		RenderSettings.ambientSkyColor = startScene.sceneSkyColour;
		RenderSettings.ambientEquatorColor = startScene.sceneEquatorColour;
		RenderSettings.ambientGroundColor = startScene.sceneGroundColour;
		RenderSettings.fogColor = startScene.fogColour;
		MenuBackgroundManager.DisplayBackground(sceneIndex, true, 0.4f);			
		int numPauseMenuScenePrefabs = this.pauseMenuScenePrefabsStrings.Length;

		// Scene 0 is skipped since it was loaded above; a late destroy stops the loop but
		// loadingAssets is still cleared.
		for (int i = 0; i < numPauseMenuScenePrefabs; i++)
		{
			if (i != sceneIndex)
			{
				handle = Addressables.InstantiateAsync(this.pauseMenuScenePrefabsStrings[i]).ToUniTask();
				sceneInstance = await handle;

				if (this.destroyed)
				{
					Addressables.ReleaseInstance(sceneInstance);
					break;
				}
				this.CreateBGFromPrefab(i, sceneInstance);
			}
		}	
        Debug.Log("AltLoadMethod F " + Time.frameCount.ToString() + " : " + Time.unscaledTime.ToString());
		this.loadingAssets = false;
	}

	/// <summary>
	/// Loads only one scene, chosen at random from AutoScrollBackgroundOptions, and displays it;
	/// the other entries of pauseMenuScenes stay null, so DisplayBackground ignores requests for
	/// them.
	/// </summary>
	private async UniTask LoadAssetsAsync()
	{
		int sceneIndex = AutoScrollBackgroundOptions[UnityEngine.Random.Range(0, AutoScrollBackgroundOptions.Length)];
        
		var handle = Addressables.InstantiateAsync(this.pauseMenuScenePrefabsStrings[sceneIndex]).ToUniTask();
		var sceneInstance = await handle;

		this.CreateBGFromPrefab(sceneIndex, sceneInstance);

		PausedMenuScene startScene = this.pauseMenuScenes[sceneIndex];
		RenderSettings.ambientSkyColor = startScene.sceneSkyColour;
		RenderSettings.ambientEquatorColor = startScene.sceneEquatorColour;
		RenderSettings.ambientGroundColor = startScene.sceneGroundColour;
		RenderSettings.fogColor = startScene.fogColour;
		MenuBackgroundManager.DisplayBackground(sceneIndex, true, 0.4f);
		int numPauseMenuScenePrefabs = this.pauseMenuScenePrefabsStrings.Length;

		await UniTask.Yield();
		
		this.loadingAssets = false;
	}

	/// <summary>
	/// Wrapper that lets Start launch the UniTask loader without awaiting it.
	/// </summary>
	private async void DoLoadBackgrounds()
	{
		await LoadAssetsAsync2();
	}

	private void Start()
	{
		// loadingAssets is raised before either loader starts and each loader lowers it when it
		// finishes.
		this.loadingAssets = true;
		if (!AlternateLoad)
		{
            StartCoroutine(this.LoadAssetsAsyncCR());
		}
		else
		{
			DoLoadBackgrounds();
		}
	}

	/// <summary>
	/// Same order as LoadAssetsAsync2, but the remaining scenes are instantiated at the parking
	/// height of 100 and one frame is yielded after each, spreading setup over several frames.
	/// </summary>
	private IEnumerator LoadAssetsAsyncCR()
	{
		int sceneIndex = 0;
		var task = Addressables.InstantiateAsync(this.pauseMenuScenePrefabsStrings[sceneIndex]);
		yield return task;
		GameObject prefab = task.Result;
		if (this.destroyed)
		{
			Addressables.ReleaseInstance(prefab);
			yield break;
		}
		this.CreateBGFromPrefab(sceneIndex, prefab);
		yield return null;
		PausedMenuScene startScene = this.pauseMenuScenes[sceneIndex];
		RenderSettings.ambientSkyColor = startScene.sceneSkyColour;
		RenderSettings.ambientEquatorColor = startScene.sceneEquatorColour;
		RenderSettings.ambientGroundColor = startScene.sceneGroundColour;
		RenderSettings.fogColor = startScene.fogColour;
		MenuBackgroundManager.DisplayBackground(sceneIndex, true, 0.4f);
		yield return null;
		int numPauseMenuScenePrefabs = this.pauseMenuScenePrefabsStrings.Length;
		for (int i = 0; i < numPauseMenuScenePrefabs; i++)
		{
			if (i != sceneIndex)
			{
				var sceneTask = Addressables.InstantiateAsync(this.pauseMenuScenePrefabsStrings[i], new Vector3(0f, 100f, 0f), Quaternion.identity);
				yield return sceneTask;
				prefab = sceneTask.Result;
				if (this.destroyed)
				{
					Addressables.ReleaseInstance(prefab);
					break;
				}
				this.CreateBGFromPrefab(i, prefab);
				yield return null;
			}
		}
		this.loadingAssets = false;
	}

	private void OnDestroy()
	{
		// Setting destroyed makes any loader still awaiting an instantiation release it on arrival
		// instead of calling CreateBGFromPrefab.
		MenuBackgroundManager.Instance = null;
		this.destroyed = true;
		if (this.pauseMenuScenes != null)
		{
			int sceneCount = this.pauseMenuScenes.Length;
			for (int i = 0; i < sceneCount; i++)
			{
				if (this.pauseMenuScenes[i])
				{
					if (this.pauseMenuScenes[i].sceneCamera)
					{
						// The camera is detached from its render texture before the textures are
						// destroyed below.
						this.pauseMenuScenes[i].sceneCamera.targetTexture = null;
					}
					this.pauseMenuScenes[i].sceneObjects = null;
					// These instances came from Addressables.InstantiateAsync, so they are
					// released through Addressables rather than destroyed.
					UnityEngine.AddressableAssets.Addressables.ReleaseInstance(pauseMenuScenes[i].gameObject);
				}
				this.pauseMenuScenes[i] = null;
			}
			this.pauseMenuScenes = null;
		}
		if (this.renderTexture1 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.renderTexture1);
		}
		if (this.renderTexture2 != null)
		{
			UnityEngine.Object.DestroyImmediate(this.renderTexture2);
		}
		if (this.pauseMenuAssets != null)
		{
			for (int i = 0; i < this.pauseMenuAssets.Length; ++i)
			{
				if (this.pauseMenuAssets[i])
				{
					Resources.UnloadAsset(this.pauseMenuAssets[i]);
				}
				this.pauseMenuAssets[i] = null;
			}
		}

        // Runs last so assets freed by the releases above can be unloaded.
        Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Registers a freshly instantiated scene under index: it is parked at y 100, its
	/// PausedMenuScene is cached, and its camera and sceneObjects are turned off so only
	/// DisplayBackground turns them on. Does nothing after OnDestroy.
	/// </summary>
	private void CreateBGFromPrefab(int index, GameObject prefab)
	{
		if (this.destroyed)
		{
			return;
		}
		GameObject sceneInstance = prefab;
		sceneInstance.transform.position = new Vector3(0f, 100f, 0f);
		this.pauseMenuScenes[index] = sceneInstance.GetComponent<PausedMenuScene>();
		this.pauseMenuScenes[index].sceneCamera.gameObject.SetActive(false);
		if (this.pauseMenuScenes[index].sceneObjects)
		{
			this.pauseMenuScenes[index].sceneObjects.SetActive(false);
		}
	}

	/// <summary>
	/// Maps a scene index to its position in AutoScrollBackgroundOptions: 0 to 3 map to themselves,
	/// 5 and 6 to 4 and 5, scene 4 shares position 3, and 7 or above map to 0. Negative values pass
	/// through, so -1 plus one selects option 0. Example: scene 6 gives 5, (5 + 1) % 6 = 0, so
	/// auto-scroll wraps to scene 0.
	/// </summary>
	private static int BackgroundSceneIndexAsAutoScrollIndex(int bgIndex)
	{
		if (bgIndex == 4)
		{
			return 3;
		}
		if (bgIndex == 5)
		{
			return 4;
		}
		if (bgIndex == 6)
		{
			return 5;
		}

		if( bgIndex == 7 ||	bgIndex > 7 )
		{
			return 0;
		}

		return bgIndex;
	}

	/// <summary>
	/// Each frame: rebuild resized textures, fade the placeholder, count down or enforce the
	/// desired background, then advance any running crossfade.
	/// </summary>
	private void LateUpdate()
	{
		// renderTexture1 belongs to the camera in slot 2 and renderTexture2 to the camera in slot
		// 1, so each rebuild re-targets the camera of the opposite slot and hands the new texture
		// to the overlay.
		if (this.renderTexture1)
		{
			if (Screen.width != this.renderTexture1.width || Screen.height != this.renderTexture1.height)
			{
				if (this.renderTexture1 != null)
				{
					if (this.camera2BackgroundSceneIndex >= 0 && this.pauseMenuScenes[this.camera2BackgroundSceneIndex] && this.pauseMenuScenes[this.camera2BackgroundSceneIndex].sceneCamera)
					{
						this.pauseMenuScenes[this.camera2BackgroundSceneIndex].sceneCamera.targetTexture = null;
					}
					UnityEngine.Object.DestroyImmediate(this.renderTexture1);
				}
				this.renderTexture1 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
				if (this.camera2BackgroundSceneIndex >= 0)
				{
					this.pauseMenuScenes[this.camera2BackgroundSceneIndex].sceneCamera.targetTexture = this.renderTexture1;
				}
				this.screenOverlay2.texture = this.renderTexture1;
			}
		}
		if (this.renderTexture2)
		{
			if (Screen.width != this.renderTexture2.width || Screen.height != this.renderTexture2.height)
			{
				if (this.renderTexture2 != null)
				{
					if (this.camera1BackgroundSceneIndex >= 0 && this.pauseMenuScenes[this.camera1BackgroundSceneIndex] && this.pauseMenuScenes[this.camera1BackgroundSceneIndex].sceneCamera)
					{
						this.pauseMenuScenes[this.camera1BackgroundSceneIndex].sceneCamera.targetTexture = null;
					}
					UnityEngine.Object.DestroyImmediate(this.renderTexture2);
				}
				this.renderTexture2 = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
				if (this.camera1BackgroundSceneIndex >= 0)
				{
					this.pauseMenuScenes[this.camera1BackgroundSceneIndex].sceneCamera.targetTexture = this.renderTexture2;
				}
				this.screenOverlay2.texture2 = this.renderTexture2;
			}
		}
		// After the first DisplayBackground the placeholder's alpha drops by one per second, so a
		// fully opaque placeholder is gone after one second, and then its object is destroyed.
		if (this.hasBackground && this.showingPlaceholder && this.placeholderCanvasGroup)
		{
			float placeholderAlpha = Mathf.Clamp01(this.placeholderCanvasGroup.alpha - Time.deltaTime);
			this.placeholderCanvasGroup.alpha = placeholderAlpha;
			if (placeholderAlpha <= 0f)
			{
				this.showingPlaceholder = false;
				UnityEngine.Object.Destroy(this.placeholderCanvasGroup.gameObject);
			}
		}
		// With auto-change on, changeTime counts down; with it off, DesiredIndex is shown with a
		// 1.5 speed crossfade, but only once no crossfade is running, so this path never cuts a
		// running fade short.
		if (MenuBackgroundManager.CanAutoChange)
		{
			this.changeTime -= Time.deltaTime;
		}
		else if (this.fadingCameraCrossfade <= 0f && MenuBackgroundManager.Instance.CurrentBackgroundSceneIndex() != DesiredIndex)
		{
            MenuBackgroundManager.DisplayBackground(DesiredIndex, true, 1.5f);
        }
		// Every 9 seconds the next entry of AutoScrollBackgroundOptions after the current scene is
		// shown; a speed of 0.25 makes that crossfade last 4 seconds (1 / 0.25).
		if (this.changeTime <= 0f)
		{
			this.changeTime = 9f;
			MenuBackgroundManager.DisplayBackground(AutoScrollBackgroundOptions[(MenuBackgroundManager.BackgroundSceneIndexAsAutoScrollIndex(this.CurrentBackgroundSceneIndex()) + 1) % AutoScrollBackgroundOptions.Length], true, 0.25f);
		}
		// fadingCameraCrossfade runs from 1 down to 0 at crossFadeSpeed per second; for example
		// the startup speed of 0.4 takes 2.5 seconds.
		if (this.fadingCameraCrossfade > 0f)
		{
			this.fadingCameraCrossfade -= Time.deltaTime * this.crossFadeSpeed;
			// At the end the overlay intensity is pinned to its final value, the outgoing scene
			// (still the current slot) is switched off and parked at y 100, currentCamera1 flips
			// so the incoming scene becomes current, the emptied slot is cleared and the new
			// colours are applied exactly.
			if (this.fadingCameraCrossfade <= 0f)
			{
				this.fadingCameraCrossfade = 0f;
				this.screenOverlay2.intensity = (this.currentCamera1 ? 1f : 0f);
				if (this.CurrentBackgroundSceneIndex() >= 0)
				{
					this.pauseMenuScenes[this.CurrentBackgroundSceneIndex()].sceneCamera.gameObject.SetActive(false);
					if (this.pauseMenuScenes[this.CurrentBackgroundSceneIndex()].sceneObjects)
					{
						this.pauseMenuScenes[this.CurrentBackgroundSceneIndex()].sceneObjects.SetActive(false);
					}
				}
				this.pauseMenuScenes[this.CurrentBackgroundSceneIndex()].transform.position = new Vector3(0f, 100f, 0f);

				this.currentCamera1 = !this.currentCamera1;
				if (this.currentCamera1)
				{
					MenuBackgroundManager.Instance.camera2BackgroundSceneIndex = -1;
				}
				else
				{
					MenuBackgroundManager.Instance.camera1BackgroundSceneIndex = -1;
				}
				RenderSettings.ambientSkyColor = this.newSkyColour;
				RenderSettings.ambientEquatorColor = this.newEquatorColour;
				RenderSettings.ambientGroundColor = this.newGroundColour;
				RenderSettings.fogColor = this.newFogColour;
				return;
			}
			// Intensity follows (1 - f)^3, so at f = 0.5 it is 0.125 and most of the change comes
			// late; it rises toward 1 when the incoming scene renders into renderTexture1 and
			// falls toward 0 when it renders into renderTexture2.
			if (this.currentCamera1)
			{
				this.screenOverlay2.intensity = Mathf.Pow(1f - this.fadingCameraCrossfade, 3f);
			}
			else
			{
				this.screenOverlay2.intensity = 1f - Mathf.Pow(1f - this.fadingCameraCrossfade, 3f);
			}
			// Lerping from new to old by f means the colours start at the old values at f = 1 and
			// reach the new scene's at f = 0.
			RenderSettings.ambientSkyColor = Color.Lerp(this.newSkyColour, this.oldSkyColour, this.fadingCameraCrossfade);
			RenderSettings.ambientEquatorColor = Color.Lerp(this.newEquatorColour, this.oldEquatorColour, this.fadingCameraCrossfade);
			RenderSettings.ambientGroundColor = Color.Lerp(this.newGroundColour, this.oldGroundColour, this.fadingCameraCrossfade);
			RenderSettings.fogColor = Color.Lerp(this.newFogColour, this.oldFogColour, this.fadingCameraCrossfade);
			return;
		}
	}

	/// <summary>
	/// The current scene is the one in the slot chosen by currentCamera1; the other slot holds the
	/// incoming scene during a crossfade.
	/// </summary>
	private int CurrentBackgroundSceneIndex()
	{
		if (this.currentCamera1)
		{
			return this.camera1BackgroundSceneIndex;
		}
		return this.camera2BackgroundSceneIndex;
	}

	private int NextBackgroundSceneIndex()
	{
		if (this.currentCamera1)
		{
			return this.camera2BackgroundSceneIndex;
		}
		return this.camera1BackgroundSceneIndex;
	}

	/// <summary>
	/// Shows scene index, crossfading from the current scene at fadeSpeed when fadeIn is true and a
	/// scene is already current, or switching instantly otherwise. Requests for a scene already in
	/// either slot, or not loaded yet, are ignored.
	/// </summary>
	public static void DisplayBackground(int index, bool fadeIn = true, float fadeSpeed = 5f)
	{
		if (MenuBackgroundManager.Instance.CurrentBackgroundSceneIndex() == index || MenuBackgroundManager.Instance.NextBackgroundSceneIndex() == index)
		{
			return;
		}
		PausedMenuScene pausedMenuScene = MenuBackgroundManager.Instance.pauseMenuScenes[index];
		if (!pausedMenuScene)
		{
			return;
		}
		MenuBackgroundManager.Instance.hasBackground = true;
		// Without a fade the ambient and fog colours change at once; with one, the current
		// RenderSettings are captured as the start of the blend that LateUpdate performs.
		if (!fadeIn)
		{
			RenderSettings.ambientSkyColor = pausedMenuScene.sceneSkyColour;
			RenderSettings.ambientEquatorColor = pausedMenuScene.sceneEquatorColour;
			RenderSettings.ambientGroundColor = pausedMenuScene.sceneGroundColour;
			RenderSettings.fogColor = pausedMenuScene.fogColour;
		}
		else
		{
			MenuBackgroundManager.Instance.oldSkyColour = RenderSettings.ambientSkyColor;
			MenuBackgroundManager.Instance.oldEquatorColour = RenderSettings.ambientEquatorColor;
			MenuBackgroundManager.Instance.oldGroundColour = RenderSettings.ambientGroundColor;
			MenuBackgroundManager.Instance.oldFogColour = RenderSettings.fogColor;
			MenuBackgroundManager.Instance.newSkyColour = pausedMenuScene.sceneSkyColour;
			MenuBackgroundManager.Instance.newEquatorColour = pausedMenuScene.sceneEquatorColour;
			MenuBackgroundManager.Instance.newGroundColour = pausedMenuScene.sceneGroundColour;
			MenuBackgroundManager.Instance.newFogColour = pausedMenuScene.fogColour;
		}
		pausedMenuScene.sceneCamera.gameObject.SetActive(true);
		if (pausedMenuScene.sceneObjects)
		{
			pausedMenuScene.sceneObjects.SetActive(true);
		}
		pausedMenuScene.postVolume.priority = 2f;
		// A scene still incoming from an unfinished crossfade is dropped here: its camera is
		// turned off and detached from its texture, and its slot is cleared, so the new request
		// replaces it.
		int nextSceneIndex = MenuBackgroundManager.Instance.NextBackgroundSceneIndex();
		if (nextSceneIndex >= 0)
		{
			MenuBackgroundManager.Instance.pauseMenuScenes[nextSceneIndex].sceneCamera.gameObject.SetActive(false);
			MenuBackgroundManager.Instance.pauseMenuScenes[nextSceneIndex].sceneCamera.targetTexture = null;
			if (!MenuBackgroundManager.Instance.currentCamera1)
			{
				MenuBackgroundManager.Instance.camera1BackgroundSceneIndex = -1;
			}
			else
			{
				MenuBackgroundManager.Instance.camera2BackgroundSceneIndex = -1;
			}
		}
		// The new scene goes into the non-current slot and renders into the texture that slot owns
		// (slot 2 into renderTexture1, slot 1 into renderTexture2); both cameras stay active and
		// the crossfade restarts from 1.
		if (fadeIn && MenuBackgroundManager.Instance.CurrentBackgroundSceneIndex() >= 0)
		{
			if (MenuBackgroundManager.Instance.currentCamera1)
			{
				pausedMenuScene.sceneCamera.targetTexture = MenuBackgroundManager.Instance.renderTexture1;
				pausedMenuScene.sceneCamera.enabled = true;
				MenuBackgroundManager.Instance.camera2BackgroundSceneIndex = index;
			}
			else
			{
				pausedMenuScene.sceneCamera.targetTexture = MenuBackgroundManager.Instance.renderTexture2;
				pausedMenuScene.sceneCamera.enabled = true;
				MenuBackgroundManager.Instance.camera1BackgroundSceneIndex = index;
            }
            // Both slots are filled at this point, so both index lookups are valid.
            MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);
            MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera2BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);

            MenuBackgroundManager.Instance.fadingCameraCrossfade = 1f;
			MenuBackgroundManager.Instance.crossFadeSpeed = fadeSpeed;
		}
		else
		{
			// Instant switch: both cameras go off, the layout resets to slot 1 current with slot 2
			// empty, and the scene renders into renderTexture2, the texture slot 1 owns.
			MenuBackgroundManager.Instance.currentCamera1 = true;
			if (MenuBackgroundManager.Instance.camera1BackgroundSceneIndex >= 0)
			{
				MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(false);
			}
			if (MenuBackgroundManager.Instance.camera2BackgroundSceneIndex >= 0)
			{
				MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera2BackgroundSceneIndex].sceneCamera.gameObject.SetActive(false);
			}
            MenuBackgroundManager.Instance.camera1BackgroundSceneIndex = index;
            MenuBackgroundManager.Instance.camera2BackgroundSceneIndex = -1;
			MenuBackgroundManager.Instance.fadingCameraCrossfade = 0f;
			MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera1BackgroundSceneIndex].sceneCamera.gameObject.SetActive(true);
			pausedMenuScene.sceneCamera.targetTexture = MenuBackgroundManager.Instance.renderTexture2;
			pausedMenuScene.sceneCamera.enabled = true;
		}
		// The current scene sits at the origin and an incoming one 50 units above it, apart from
		// the parked scenes at 100.
		MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera1BackgroundSceneIndex].transform.position = new Vector3(0f, 0f, 0f);
		if (MenuBackgroundManager.Instance.camera2BackgroundSceneIndex >= 0)
		{
			MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera2BackgroundSceneIndex].transform.position = new Vector3(0f, YDistanceBetweenScenes, 0f);
		}
		MenuBackgroundManager.RenderLights(MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera1BackgroundSceneIndex]);
		if (MenuBackgroundManager.Instance.camera2BackgroundSceneIndex >= 0)
		{
			MenuBackgroundManager.RenderLights(MenuBackgroundManager.Instance.pauseMenuScenes[MenuBackgroundManager.Instance.camera2BackgroundSceneIndex]);
		}
		PostProcessManager postProcessManager = PostProcessManager.instance;
		if (postProcessManager != null)
		{
			postProcessManager.RedoZero();
		}
	}

	/// <summary>
	/// Marks every AdvancedLight under the scene with wontChange and calls SetVariables(true) on
	/// each; DisplayBackground reruns this after moving the shown scenes.
	/// </summary>
	private static void RenderLights(PausedMenuScene pms)
	{
		AdvancedLight[] componentsInChildren = pms.GetComponentsInChildren<AdvancedLight>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].wontChange = true;
			componentsInChildren[i].SetVariables(true);
		}
	}

	/// <summary>
	/// True from Start until a loader finishes.
	/// </summary>
	private bool loadingAssets = true;

	private const float XDistanceBetweenScenes = 0f;

	private const float YDistanceBetweenScenes = 50f;

	private const float DisplaySceneForTime = 9f;

	/// <summary>
	/// Addressable keys, one per background scene; their order defines the scene indices used
	/// everywhere else.
	/// </summary>
	public string[] pauseMenuScenePrefabsStrings;

	private PausedMenuScene[] pauseMenuScenes;

	private ResourceRequest[] resourceRequests;

	private PausedMenuSceneAssets[] pauseMenuAssets;

	/// <summary>
	/// Scene index held by slot 1 (rendering into renderTexture2), or -1 when empty; the field
	/// below is the same for slot 2 and renderTexture1.
	/// </summary>
	private int camera1BackgroundSceneIndex = -1;

	private int camera2BackgroundSceneIndex = -1;

	private RenderTexture renderTexture1;

	private RenderTexture renderTexture2;

	/// <summary>
	/// Selects which slot is current; flips when a crossfade finishes.
	/// </summary>
	private bool currentCamera1 = true;

	/// <summary>
	/// Crossfade progress: 1 when a fade starts, 0 when idle or finished.
	/// </summary>
	private float fadingCameraCrossfade;

	/// <summary>
	/// These colours are captured by DisplayBackground as the endpoints of the blend in LateUpdate.
	/// </summary>
	private Color oldSkyColour;

	private Color oldEquatorColour;

	private Color oldGroundColour;

	private Color oldFogColour;

	private Color newSkyColour;

	private Color newEquatorColour;

	private Color newGroundColour;

	private Color newFogColour;

	private JALVIRIOScreenOverlay screenOverlay;

	private JALVIRIOScreenOverlay2 screenOverlay2;

	/// <summary>
	/// Progress units per second, taken from DisplayBackground's fadeSpeed.
	/// </summary>
	private float crossFadeSpeed = 5f;

	public CanvasGroup placeholderCanvasGroup;

	private bool showingPlaceholder = true;

	/// <summary>
	/// Set by the first successful DisplayBackground; gates the placeholder fade.
	/// </summary>
	private bool hasBackground;

	/// <summary>
	/// Read by LateUpdate: when CanAutoChange is false, auto-scroll stops and DesiredIndex is shown
	/// instead.
	/// </summary>
	public static bool CanAutoChange = true;

	public static int DesiredIndex = 0;

	/// <summary>
	/// Seconds left before the next auto-scroll.
	/// </summary>
	private float changeTime = 9f;

	private bool destroyed;

	private static MenuBackgroundManager Instance;

	private static bool AlternateLoad = false;

	/// <summary>
	/// Source for the zeroed bone arrays set in Awake.
	/// </summary>
	private static Vector4[] zeroArray = new Vector4[32];

	/// <summary>
	/// Scene indices visited by auto-scroll, in order; scene 4 is not among them.
	/// </summary>
	private static int[] AutoScrollBackgroundOptions = new int[6] { 0, 1, 2, 3, 5, 6 };
}
