/*
 * Loads graphics settings, applies them to engine quality and rendering state, and tracks the
 * screen resolution for a persistent Unity singleton. Options live in a static dictionary keyed by
 * short ids. Each GraphicsOption holds an integer quality, a chain of quality handlers, and a list
 * of Behaviours whose enabled state follows that quality. Awake seeds defaults through
 * SettingsManager and registers handlers, then pushes each loaded value to the engine directly.
 * LateUpdate watches Screen size and fullscreen state and, after a short frame countdown, notifies
 * resolution callbacks and GameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GraphicsManager : MonoBehaviour
{
	/// <summary>
	/// Multicast subscribers called by HandleShadowsChange after the new shadow quality has been
	/// applied; ClearSceneDelegates drops all of them at once.
	/// </summary>
	private static GraphicsManager.ShadowsChanged ShadowsChangedCallback = null;

	private void Awake()
	{
		Debug.Log(Time.realtimeSinceStartup.ToString() + " GraphicsManager.Awake start");
		// Instance is static, and the object survives scene loads, so this component keeps running
		// LateUpdate for the whole session.
		GraphicsManager.Instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		// Previous* start at 0, so the first LateUpdate sees Previous differ from Current and
		// schedules one resolution notification.
		GraphicsManager.CurrentResolutionWidth = Screen.width;
		GraphicsManager.CurrentResolutionHeight = Screen.height;
		GraphicsManager.framesUntilResolutionChangeNotification = -1;
		// graphicsMemorySize is in megabytes; below 700 the Shadows and TextureResolution defaults
		// become 2 instead of 0, which SetShadowsQuality treats as no shadows and
		// masterTextureLimit treats as two mip levels dropped. These are only defaults, so a saved
		// value still wins.
		bool localLowEnd = (SystemInfo.graphicsMemorySize < 700);
		Shader.globalMaximumLOD = 400;
		// int.MaxValue places no limit on shader LOD, so every SubShader stays eligible.
		Shader.globalMaximumLOD = int.MaxValue;
		// Each call creates the option, registers its SettingsManager default, loads the stored
		// value into quality and applies it. No handlers are registered yet, so at this point only
		// component toggling happens.
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.MotionBlur, 2, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.DynamicReflections, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.Bloom, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.Noise, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.VSync, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.Shadows, localLowEnd ? 2 : 0, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.AntiAliasing, 2, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.Vignette, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.TextureResolution, localLowEnd ? 2 : 0, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.SSAO, 0, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.AllowSmallChunks, 1, false);
		GraphicsManager.SetDefaultGraphicsOptionQuality(GraphicsManager.AnimationLOD, 1, false);
		// A stored AntiAliasing quality of 3 is lowered to 2 and saved back, so 3 never survives
		// startup.
		if (GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AntiAliasing) == 3)
		{
			GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.AntiAliasing, 2);
		}
		// The handlers are registered after the defaults were applied, so each setter is called
		// once by hand to push the loaded quality to the engine. Later changes go through
		// ApplyQuality and reach these handlers.
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.VSync, new GraphicsManager.GraphicsOption.QualityHandler(GraphicsManager.HandleVSyncChange));
		GraphicsManager.SetVSync(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.VSync));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.Shadows, new GraphicsManager.GraphicsOption.QualityHandler(GraphicsManager.HandleShadowsChange));
		GraphicsManager.SetShadowsQuality(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.Shadows));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.TextureResolution, new GraphicsManager.GraphicsOption.QualityHandler(GraphicsManager.HandleTextureResolutionChange));
		GraphicsManager.SetTextureResolutionQuality(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.TextureResolution));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.AllowSmallChunks, new GraphicsManager.GraphicsOption.QualityHandler(GraphicsManager.HandleAllowSmallChunksChange));
		GraphicsManager.SetAllowSmallChunks(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AllowSmallChunks));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.AnimationLOD, new GraphicsManager.GraphicsOption.QualityHandler(GraphicsManager.HandleAnimationLODChange));
		GraphicsManager.SetAnimationLOD(GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.AnimationLOD));
		// 0.025 seconds per physics step gives 40 fixed updates per second.
		Time.fixedDeltaTime = 0.025f;
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.DynamicOptimiser, true);
		GraphicsManager.UseDynamicOptimiser = SettingsManager.GetBool(SettingsManager.SettingKeys.DynamicOptimiser);
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.DynamicOptimiserFirstTime, true);
		GraphicsManager.UseDynamicOptimiserFirstTime = SettingsManager.GetBool(SettingsManager.SettingKeys.DynamicOptimiserFirstTime);
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.VerticalFOV, 65f);
		// The stored FOV is taken as it is here; the 55 to 80 clamp only runs in
		// VerticalFOVChanged when the setting changes.
		GraphicsManager.VerticalFOV = SettingsManager.GetFloat(SettingsManager.SettingKeys.VerticalFOV);
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.VerticalFOV, new SettingsManager.HandleSettingModified(GraphicsManager.VerticalFOVChanged));
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.ModePerformanceResolution, 0);
		GraphicsManager.ModePerformanceResolution = SettingsManager.GetInt(SettingsManager.SettingKeys.ModePerformanceResolution);
		GraphicsManager.UseMaxFramerate = SettingsManager.GetBool(SettingsManager.SettingKeys.UseMaxFramerate);
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.UseMaxFramerate, new SettingsManager.HandleSettingModified(GraphicsManager.UseMaxFramerateChanged));
		// Called with equal old and new values just to clamp MaxFramerate and set
		// Application.targetFrameRate from the current flag.
		GraphicsManager.UseMaxFramerateChanged(SettingsManager.SettingKeys.UseMaxFramerate, GraphicsManager.UseMaxFramerate, GraphicsManager.UseMaxFramerate);
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.MaxFramerate, 60);
		GraphicsManager.MaxFramerate = SettingsManager.GetInt(SettingsManager.SettingKeys.MaxFramerate);
		SettingsManager.RegisterHandler(SettingsManager.SettingKeys.MaxFramerate, new SettingsManager.HandleSettingModified(GraphicsManager.MaxFramerateChanged));
		Debug.Log(Time.realtimeSinceStartup.ToString() + " GraphicsManager.Awake end");
	}

	/// <summary>
	/// Rereads UseMaxFramerate after settings are loaded and reruns the handler, so targetFrameRate
	/// matches the stored flag and the current MaxFramerate.
	/// </summary>
	public static void PostLoadSettings()
	{
		GraphicsManager.UseMaxFramerate = SettingsManager.GetBool(SettingsManager.SettingKeys.UseMaxFramerate);
		GraphicsManager.UseMaxFramerateChanged(SettingsManager.SettingKeys.UseMaxFramerate, GraphicsManager.UseMaxFramerate, GraphicsManager.UseMaxFramerate);
	}

	private void OnEnable()
	{
		// Paired with the removal in OnDestroy. A new delegate over the same instance method
		// compares equal, so the unsubscribe finds this one.
		SceneManager.sceneLoaded += new UnityEngine.Events.UnityAction<Scene, LoadSceneMode>(this.SceneLoaded);
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= new UnityEngine.Events.UnityAction<Scene, LoadSceneMode>(this.SceneLoaded);
		GraphicsManager.Instance = null;
	}

	/// <summary>
	/// Coroutine that starts one frame after Start. It scans the command line for "-forcedisplay N"
	/// and, when N parses, stores N under the monitor PlayerPrefs key. It then resizes the window
	/// to one pixel shorter and back, two frames apart. When no valid flag is found, the key is
	/// deleted.
	/// </summary>
	private IEnumerator Start()
	{
		yield return null;
		GraphicsManager.FoundForceDisplay = false;
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		if (commandLineArgs != null)
		{
			int numArgs = commandLineArgs.Length;
			for (int i = 0; i < numArgs; i++)
			{
				// The match ignores case. If the flag appears more than once, each valid value is
				// processed in turn and the last one stays stored.
				if (commandLineArgs[i].ToLower() == "-forcedisplay")
				{
					// Keeps a trailing "-forcedisplay" with no value from reading past the end of
					// the array. A non-numeric value is also ignored.
					if (i + 1 < numArgs)
					{
						string newValue = commandLineArgs[i + 1];
						int monitor = 0;
						if (int.TryParse(newValue, out monitor))
						{
							GraphicsManager.FoundForceDisplay = true;
							PlayerPrefs.SetInt("UnitySelectMonitor", monitor);
							PlayerPrefs.Save();
							yield return null;
							yield return null;
							int screenHeight = Screen.height;
							// force is true, so the call goes to Screen.SetResolution even when
							// the size is unchanged. This matters for the second call, which
							// restores the original height.
							GraphicsManager.SetResolution(Screen.width, screenHeight - 1, Screen.fullScreen, -1, true);
							yield return null;
							yield return null;
							GraphicsManager.SetResolution(Screen.width, screenHeight, Screen.fullScreen, -1, true);
						}
					}
				}
			}
		}
		if (!GraphicsManager.FoundForceDisplay)
		{
			PlayerPrefs.DeleteKey("UnitySelectMonitor");
		}
		yield break;
	}

	/// <summary>
	/// Only shadow subscribers are dropped; resolution callbacks stay registered.
	/// </summary>
	public static void ClearSceneDelegates()
	{
		GraphicsManager.ShadowsChangedCallback = null;
	}

	[SkipRename]
	private void SceneLoaded(Scene scene, LoadSceneMode sceneMode)
	{
		// Cancels a pending notification. If Previous and Current still differ, the next
		// LateUpdate schedules it again.
		GraphicsManager.framesUntilResolutionChangeNotification = -1;
	}

	/// <summary>
	/// Change detection takes two stages. Example: the window goes from 1920x1080 to 1280x720. On
	/// frame A, Previous equals Current, so the else branch copies 1280x720 into Current. On frame
	/// B, Previous differs, so the countdown is set to 2 and then decremented to 1. Frame C takes
	/// it to 0. Frame D takes it to -1 and fires callbacks with 1280, 720. Any change during the
	/// countdown sets it back to 2.
	/// </summary>
	private void LateUpdate()
	{
		// SetResolution writes Current* itself, so a size set through it skips the else stage and
		// is caught here on the next frame.
		if (GraphicsManager.PreviousResolutionWidth != GraphicsManager.CurrentResolutionWidth || GraphicsManager.PreviousResolutionHeight != GraphicsManager.CurrentResolutionHeight || GraphicsManager.CurrentFullscreen != Screen.fullScreen)
		{
			GraphicsManager.framesUntilResolutionChangeNotification = 2;
			GraphicsManager.PreviousResolutionWidth = GraphicsManager.CurrentResolutionWidth;
			GraphicsManager.PreviousResolutionHeight = GraphicsManager.CurrentResolutionHeight;
			GraphicsManager.CurrentFullscreen = Screen.fullScreen;
		}
		else if (Screen.width != GraphicsManager.CurrentResolutionWidth || Screen.height != GraphicsManager.CurrentResolutionHeight)
		{
			GraphicsManager.CurrentResolutionWidth = Screen.width;
			GraphicsManager.CurrentResolutionHeight = Screen.height;
		}
		if (GraphicsManager.framesUntilResolutionChangeNotification >= 0)
		{
			GraphicsManager.framesUntilResolutionChangeNotification--;
			// Fires once, on the frame the counter passes below 0. GameManager.Instance is called
			// without a null check, unlike the callback chain.
			if (GraphicsManager.framesUntilResolutionChangeNotification < 0)
			{
				if (GraphicsManager.ResolutionChangedCallback != null)
				{
					GraphicsManager.ResolutionChangedCallback(GraphicsManager.CurrentResolutionWidth, GraphicsManager.CurrentResolutionHeight);
				}
				GameManager.Instance.ResolutionChanged(GraphicsManager.CurrentResolutionWidth, GraphicsManager.CurrentResolutionHeight);
			}
		}
		// Runs every frame, whatever the resolution state.
		LightCuller.Update();
	}

	public static void SetUseMaxFramerate(bool useMaxFramerate)
	{
		bool previousUseMaxFramerate = GraphicsManager.UseMaxFramerate;
		GraphicsManager.UseMaxFramerate = useMaxFramerate;
		// The field is updated before saving, then the handler runs directly with the real old and
		// new values, so targetFrameRate changes at once.
		SettingsManager.SaveSetting(SettingsManager.SettingKeys.UseMaxFramerate, useMaxFramerate, false);
		GraphicsManager.UseMaxFramerateChanged(SettingsManager.SettingKeys.UseMaxFramerate, previousUseMaxFramerate, useMaxFramerate);
	}

	public static void RegisterResolutionChangedCallback(GraphicsManager.ResolutionChanged callback)
	{
		if (GraphicsManager.ResolutionChangedCallback == null)
		{
			GraphicsManager.ResolutionChangedCallback = callback;
			return;
		}
		// Delegate.Combine keeps duplicates, so a callback registered twice runs twice per
		// notification.
		GraphicsManager.ResolutionChangedCallback = (GraphicsManager.ResolutionChanged)Delegate.Combine(GraphicsManager.ResolutionChangedCallback, callback);
	}

	public static void UnregisterResolutionChangedCallback(GraphicsManager.ResolutionChanged callback)
	{
		if (GraphicsManager.ResolutionChangedCallback != null)
		{
			// Delegate.Remove takes out only the last matching entry and returns null when the
			// list empties. Removing an unregistered callback changes nothing.
			GraphicsManager.ResolutionChangedCallback = (GraphicsManager.ResolutionChanged)Delegate.Remove(GraphicsManager.ResolutionChangedCallback, callback);
		}
	}

	public static void RegisterShadowsChangedCallback(GraphicsManager.ShadowsChanged callback)
	{
		if (GraphicsManager.ShadowsChangedCallback == null)
		{
			GraphicsManager.ShadowsChangedCallback = callback;
			return;
		}
		GraphicsManager.ShadowsChangedCallback = (GraphicsManager.ShadowsChanged)Delegate.Combine(GraphicsManager.ShadowsChangedCallback, callback);
	}

	public static void UnregisterShadowsChangedCallback(GraphicsManager.ShadowsChanged callback)
	{
		if (GraphicsManager.ShadowsChangedCallback != null)
		{
			GraphicsManager.ShadowsChangedCallback = (GraphicsManager.ShadowsChanged)Delegate.Remove(GraphicsManager.ShadowsChangedCallback, callback);
		}
	}

	public static bool SetResolution(Resolution resolution)
	{
		// Keeps the current fullscreen state and passes the resolution's refresh rate through.
		return GraphicsManager.SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate, false);
	}

	/// <summary>
	/// Returns true only when Screen.SetResolution is actually called. That happens when force is
	/// set or when width, height or fullscreen differ from Screen. A negative refreshRate selects
	/// the overload without a rate. Current* are written immediately, so LateUpdate sees a mismatch
	/// with Previous* next frame and schedules the notification.
	/// </summary>
	public static bool SetResolution(int width, int height, bool fullscreen, int refreshRate = -1, bool force = false)
	{
		bool result = false;
		Debug.Log(string.Format("SetResolution({0}, {1}, {2}, {3})", new object[]
		{
			width,
			height,
			fullscreen,
			refreshRate
		}));
		if (force || Screen.width != width || Screen.height != height || Screen.fullScreen != fullscreen)
		{
			if (refreshRate < 0)
			{
				Screen.SetResolution(width, height, fullscreen);
			}
			else
			{
				Screen.SetResolution(width, height, fullscreen, refreshRate);
			}
			GraphicsManager.CurrentResolutionWidth = width;
			GraphicsManager.CurrentResolutionHeight = height;
			GraphicsManager.CurrentFullscreen = fullscreen;
			ControlMapperHelper.HideControlMapper();
			result = true;
		}
		return result;
	}

	public static bool SetFullScreen(bool doFullscreen)
	{
		bool result = true;
		// The counter is set even if SetResolution skipped the change, so resolution callbacks
		// still fire about three frames later.
		GraphicsManager.SetResolution(Screen.width, Screen.height, doFullscreen, -1, false);
		GraphicsManager.framesUntilResolutionChangeNotification = 2;
		return result;
	}

	/// <summary>
	/// Waits four frames, then activates the GameObject of each canvas in order. A null array
	/// throws on Length.
	/// </summary>
	private IEnumerator ReenableCanvas(Canvas[] canvas)
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		for (int i = 0; i < canvas.Length; i++)
		{
			canvas[i].gameObject.SetActive(true);
		}
		yield break;
	}

	/// <summary>
	/// Clamps to 0..2, the range of QualitySettings.vSyncCount: 0 is off, 1 waits for every
	/// vertical blank, 2 for every second one. Example: 5 becomes 2.
	/// </summary>
	public static void SetVSync(int vSyncCount)
	{
		if (vSyncCount < 0)
		{
			vSyncCount = 0;
		}
		else if (vSyncCount > 2)
		{
			vSyncCount = 2;
		}
		QualitySettings.vSyncCount = vSyncCount;
		// Setting the counter means a VSync change also triggers resolution callbacks a few frames
		// later.
		GraphicsManager.framesUntilResolutionChangeNotification = 2;
	}

	[SkipRename]
	private static void HandleVSyncChange(GraphicsManager.GraphicsOption graphicsOption, int quality)
	{
		GraphicsManager.SetVSync(quality);
	}

	[SkipRename]
	private static void HandleShadowsChange(GraphicsManager.GraphicsOption graphicsOption, int quality)
	{
		// Shadows are applied before subscribers run, so they observe the new renderer state.
		GraphicsManager.SetShadowsQuality(quality);
		if (GraphicsManager.ShadowsChangedCallback != null)
		{
			GraphicsManager.ShadowsChangedCallback(quality);
		}
	}

	[SkipRename]
	private static void HandleTextureResolutionChange(GraphicsManager.GraphicsOption graphicsOption, int quality)
	{
		GraphicsManager.SetTextureResolutionQuality(quality);
	}

	private static void SetTextureResolutionQuality(int quality)
	{
		// The value is not clamped here; each step up halves texture resolution by skipping the
		// top mip level.
		QualitySettings.masterTextureLimit = quality;
	}

	[SkipRename]
	private static void HandleAllowSmallChunksChange(GraphicsManager.GraphicsOption graphicsOption, int quality)
	{
		GraphicsManager.SetAllowSmallChunks(quality);
	}

	private static void SetAllowSmallChunks(int quality)
	{
		// Any nonzero quality enables small chunks; 0 disables them.
		VoxelElement.AllowSmallChunks = (quality != 0);
	}

	[SkipRename]
	private static void HandleAnimationLODChange(GraphicsManager.GraphicsOption graphicsOption, int quality)
	{
		GraphicsManager.SetAnimationLOD(quality);
	}

	private static void SetAnimationLOD(int quality)
	{
		Debug.Log("SetAnimationLOD " + quality.ToString());
		VoxelElementMeshCombined.AnimationFramerateSetting = quality;
	}

	/// <summary>
	/// There are three tiers. Quality 0 or below turns on the soft-shadow keyword at full shadow
	/// resolution (DownscaleShadows 1). Quality 1 keeps soft shadows with DownscaleShadows 2.
	/// Quality 2 or above sets NoShadows and deletes the shadows. The renderer instance is touched
	/// only if one exists; otherwise only the static fields change.
	/// </summary>
	private static void SetShadowsQuality(int quality)
	{
		if (quality <= 0)
		{
			Shader.EnableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
			Shader.DisableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
			AdvancedLightRenderer.NoShadows = false;
			AdvancedLightRenderer.DownscaleShadows = 1;
			if (AdvancedLightRenderer.Instance)
			{
				AdvancedLightRenderer.Instance.ReInitialiseShadows();
				return;
			}
		}
		else if (quality == 1)
		{
			Shader.EnableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
			Shader.DisableKeyword("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
			AdvancedLightRenderer.NoShadows = false;
			AdvancedLightRenderer.DownscaleShadows = 2;
			if (AdvancedLightRenderer.Instance)
			{
				AdvancedLightRenderer.Instance.ReInitialiseShadows();
				return;
			}
		}
		else
		{
			AdvancedLightRenderer.NoShadows = true;
			AdvancedLightRenderer.DownscaleShadows = 2;
			if (AdvancedLightRenderer.Instance)
			{
				AdvancedLightRenderer.Instance.DeleteShadows();
			}
		}
	}

	[SkipRename]
	public static void VerticalFOVChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
	{
		// Unboxing needs a boxed float exactly; a boxed double or int throws InvalidCastException.
		// The clamp keeps 55 to 80, so 90 becomes 80 and 40 becomes 55.
		GraphicsManager.VerticalFOV = (float)newValue;
		if (GraphicsManager.VerticalFOV < GraphicsManager.MinVerticalFOV)
		{
			GraphicsManager.VerticalFOV = GraphicsManager.MinVerticalFOV;
			return;
		}
		if (GraphicsManager.VerticalFOV > GraphicsManager.MaxVerticalFOV)
		{
			GraphicsManager.VerticalFOV = GraphicsManager.MaxVerticalFOV;
		}
	}

	[SkipRename]
	public static void UseMaxFramerateChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
	{
		// MaxFramerate is clamped to 10..480 even when the cap is off, so a later enable uses a
		// valid value. Example: 5 becomes 10. A targetFrameRate of -1 returns to the platform
		// default.
		GraphicsManager.UseMaxFramerate = (bool)newValue;
		if (GraphicsManager.MaxFramerate < GraphicsManager.MinMaxFramerate)
		{
			GraphicsManager.MaxFramerate = GraphicsManager.MinMaxFramerate;
		}
		else if (GraphicsManager.MaxFramerate > GraphicsManager.MaxMaxFramerate)
		{
			GraphicsManager.MaxFramerate = GraphicsManager.MaxMaxFramerate;
		}
		if (GraphicsManager.UseMaxFramerate)
		{
			Application.targetFrameRate = GraphicsManager.MaxFramerate;
			return;
		}
		Application.targetFrameRate = -1;
	}

	[SkipRename]
	public static void SetModePerformanceResolution(int newValue)
	{
		if (newValue < 0)
		{
			newValue = 0;
		}
		else if (newValue > 1)
		{
			newValue = 1;
		}
		GraphicsManager.ModePerformanceResolution = newValue;
		SettingsManager.SaveSetting(SettingsManager.SettingKeys.ModePerformanceResolution, newValue, false);
	}

	[SkipRename]
	public static void MaxFramerateChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue)
	{
		// With the cap off, the clamped value is stored but targetFrameRate is left as it is until
		// UseMaxFramerate turns on. Example: 1000 is stored as 480.
		GraphicsManager.MaxFramerate = (int)newValue;
		if (GraphicsManager.MaxFramerate < GraphicsManager.MinMaxFramerate)
		{
			GraphicsManager.MaxFramerate = GraphicsManager.MinMaxFramerate;
		}
		else if (GraphicsManager.MaxFramerate > GraphicsManager.MaxMaxFramerate)
		{
			GraphicsManager.MaxFramerate = GraphicsManager.MaxMaxFramerate;
		}
		if (GraphicsManager.UseMaxFramerate)
		{
			Application.targetFrameRate = GraphicsManager.MaxFramerate;
		}
	}

	public static void FindAllTransients()
	{
		GraphicsManager.ClearAllTransients();
	}

	/// <summary>
	/// Empties every option's component list but keeps its quality and handlers. Removed Behaviours
	/// keep whatever enabled state they had.
	/// </summary>
	public static void ClearAllTransients()
	{
		foreach (KeyValuePair<short, GraphicsManager.GraphicsOption> keyValuePair in GraphicsManager.GraphicsOptions)
		{
			keyValuePair.Value.optionComponents.Clear();
		}
	}

	/// <summary>
	/// Null or empty arrays are ignored. enableOnQuality -1 means a component is enabled whenever
	/// quality is above 0; any other value enables it only at that exact quality. For example, 2 at
	/// quality 1 means disabled. Null entries are skipped, and the same Behaviour passed twice gets
	/// two entries.
	/// </summary>
	public static void AddTransientComponents(short graphicsOptionID, Behaviour[] components, int enableOnQuality = -1)
	{
		if (components == null || components.Length == 0)
		{
			return;
		}
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption = new GraphicsManager.GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = graphicsOption;
		}
		int componentCount = components.Length;
		for (int i = 0; i < componentCount; i++)
		{
			Behaviour behaviour = components[i];
			GraphicsManager.GraphicsOption.GraphicsOptionComponent item = new GraphicsManager.GraphicsOption.GraphicsOptionComponent(behaviour, enableOnQuality);
			if (behaviour != null)
			{
				graphicsOption.optionComponents.Add(item);
			}
		}
		// ApplyQuality re-runs the option's handlers as well as the toggling, so adding components
		// to Shadows, for example, reinitialises shadows.
		graphicsOption.ApplyQuality();
	}

	/// <summary>
	/// Removes the first matching entry for each Behaviour, so a duplicate needs a second call.
	/// Breaking right after RemoveAt keeps the cached count from indexing past the shortened list.
	/// An unknown id only logs an error.
	/// </summary>
	public static void RemoveTransientComponents(short graphicsOptionID, Behaviour[] components)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			Debug.LogError("Couldnt find graphics option " + graphicsOptionID.ToString());
			return;
		}
		int componentCount = components.Length;
		for (int i = 0; i < componentCount; i++)
		{
			Behaviour behaviour = components[i];
			int count = graphicsOption.optionComponents.Count;
			for (int j = 0; j < count; j++)
			{
				if (graphicsOption.optionComponents[j].behaviour == behaviour)
				{
					graphicsOption.optionComponents.RemoveAt(j);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Reapplies each stored quality through handlers and components. An option still at -1 passes
	/// -1 to its handlers; SetShadowsQuality, for example, treats that as full shadows.
	/// </summary>
	public static void CallAllQualityChangeHandlers()
	{
		foreach (GraphicsManager.GraphicsOption graphicsOption in GraphicsManager.GraphicsOptions.Values)
		{
			graphicsOption.ApplyQuality();
		}
	}

	/// <summary>
	/// Creates the option at quality -1 if needed. The callback is not invoked here, so callers
	/// apply the current value themselves, as Awake does.
	/// </summary>
	public static void AddQualityChangeHandler(short graphicsOptionID, GraphicsManager.GraphicsOption.QualityHandler callback)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption = new GraphicsManager.GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = graphicsOption;
		}
		graphicsOption.AddQualityCallback(callback);
	}

	public static void RemoveQualityChangeHandler(short graphicsOptionID, GraphicsManager.GraphicsOption.QualityHandler callback)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption.RemoveQualityCallback(callback);
		}
	}

	/// <summary>
	/// An unknown id creates an empty option and returns -1.
	/// </summary>
	public static int GetGraphicsOptionQuality(short graphicsOptionID)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption = new GraphicsManager.GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = graphicsOption;
		}
		return graphicsOption.quality;
	}

	/// <summary>
	/// Maps ids 50 to 61 one to one onto setting keys; any other id maps to
	/// SettingKeys.AllowSmallChunks.
	/// </summary>
	public static SettingsManager.SettingKeys GraphicsOptionToSettingKey(short option)
	{
		SettingsManager.SettingKeys result;
		switch (option)
		{
		case GraphicsManager.MotionBlur:
			result = SettingsManager.SettingKeys.MotionBlur;
			break;
		case GraphicsManager.DynamicReflections:
			result = SettingsManager.SettingKeys.DynamicReflections;
			break;
		case GraphicsManager.Bloom:
			result = SettingsManager.SettingKeys.Bloom;
			break;
		case GraphicsManager.Noise:
			result = SettingsManager.SettingKeys.Noise;
			break;
		case GraphicsManager.VSync:
			result = SettingsManager.SettingKeys.VSync;
			break;
		case GraphicsManager.Shadows:
			result = SettingsManager.SettingKeys.Shadows;
			break;
		case GraphicsManager.AntiAliasing:
			result = SettingsManager.SettingKeys.AntiAliasing;
			break;
		case GraphicsManager.Vignette:
			result = SettingsManager.SettingKeys.Vignette;
			break;
		case GraphicsManager.TextureResolution:
			result = SettingsManager.SettingKeys.TextureResolution;
			break;
		case GraphicsManager.SSAO:
			result = SettingsManager.SettingKeys.SSAO;
			break;
		case GraphicsManager.AllowSmallChunks:
			result = SettingsManager.SettingKeys.AllowSmallChunks;
			break;
		case GraphicsManager.AnimationLOD:
			result = SettingsManager.SettingKeys.AnimationLOD;
			break;
		default:
			result = SettingsManager.SettingKeys.AllowSmallChunks;
			break;
		}
		return result;
	}

	/// <summary>
	/// No clamping. Handlers and components get the value first, then it is saved under the mapped
	/// setting key.
	/// </summary>
	public static void SetGraphicsOptionQuality(short graphicsOptionID, int quality)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption = new GraphicsManager.GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = graphicsOption;
		}
		graphicsOption.ApplyQuality(quality);
		SettingsManager.SaveSetting(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID), quality, false);
	}

	/// <summary>
	/// The first call for an id registers the default, loads the stored value (which wins over the
	/// default) and applies it. On later calls, the same happens only while quality is still -1 or
	/// overrideCurrent is true; the -1 case arises when AddQualityChangeHandler,
	/// AddTransientComponents or GetGraphicsOptionQuality created the option first.
	/// </summary>
	public static void SetDefaultGraphicsOptionQuality(short graphicsOptionID, int quality, bool overrideCurrent = false)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			graphicsOption = new GraphicsManager.GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = graphicsOption;
			SettingsManager.SetDefaultSetting(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID), quality);
			graphicsOption.quality = SettingsManager.GetInt(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID));
			graphicsOption.ApplyQuality();
			return;
		}
		if (graphicsOption.quality < 0 | overrideCurrent)
		{
			SettingsManager.SetDefaultSetting(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID), quality);
			graphicsOption.quality = SettingsManager.GetInt(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID));
			graphicsOption.ApplyQuality();
		}
	}

	/// <summary>
	/// Quality 0 switches to qualityIfActivating; any other value, including -1, switches to 0.
	/// Example: Bloom at 1 toggles to 0, then back to qualityIfActivating. Returns the new quality,
	/// or -1 for an unknown id.
	/// </summary>
	public static int ToggleGraphicsOptionQuality(short graphicsOptionID, int qualityIfActivating)
	{
		GraphicsManager.GraphicsOption graphicsOption;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out graphicsOption))
		{
			Debug.LogError("Couldnt find graphics option " + graphicsOptionID.ToString());
			return -1;
		}
		if (graphicsOption.quality == 0)
		{
			graphicsOption.ApplyQuality(qualityIfActivating);
		}
		else
		{
			graphicsOption.ApplyQuality(0);
		}
		SettingsManager.SaveSetting(GraphicsManager.GraphicsOptionToSettingKey(graphicsOptionID), graphicsOption.quality, false);
		return graphicsOption.quality;
	}

	/// <summary>
	/// Stores and saves the flag; nothing in this class reads it again.
	/// </summary>
	public static void SetDynamicOptimisation(bool dynamicOptimisation)
	{
		GraphicsManager.UseDynamicOptimiser = dynamicOptimisation;
		SettingsManager.SaveSetting(SettingsManager.SettingKeys.DynamicOptimiser, dynamicOptimisation, false);
	}

	public static void SetDynamicOptimisationFirstTime(bool firstTime)
	{
		GraphicsManager.UseDynamicOptimiserFirstTime = firstTime;
		SettingsManager.SaveSetting(SettingsManager.SettingKeys.DynamicOptimiserFirstTime, firstTime, false);
	}

	/// <summary>
	/// Width and height maxima are taken separately, so the result can be a pair missing from the
	/// list. An empty list gives 0 by 0.
	/// </summary>
	public static void GetNativeResolutionint(ref int width, ref int height)
	{
		Resolution[] resolutions = Screen.resolutions;
		int resolutionCount = resolutions.Length;
		width = 0;
		height = 0;
		for (int i = 0; i < resolutionCount; i++)
		{
			if (resolutions[i].width > width)
			{
				width = resolutions[i].width;
			}
			if (resolutions[i].height > height)
			{
				height = resolutions[i].height;
			}
		}
	}

	/// <summary>
	/// Keeps resolutions whose width/height is within 0.03 of ratio, in Screen.resolutions order.
	/// Example for 16/9 (1.778): 1366x768 (1.7786) matches, while 1280x800 (1.6) does not. The
	/// division is in float, so a zero height gives infinity or NaN and is simply not matched.
	/// </summary>
	public static Resolution[] GetResolutionsWithRatio(float ratio)
	{
		List<Resolution> matching = new List<Resolution>(10);
		Resolution[] resolutions = Screen.resolutions;
		int resolutionCount = resolutions.Length;
		for (int i = 0; i < resolutionCount; i++)
		{
			if (Mathf.Abs(resolutions[i].width * 1f / (resolutions[i].height * 1f) - ratio) < 0.03f)
			{
				matching.Add(resolutions[i]);
			}
		}
		return matching.ToArray();
	}

	/// <summary>
	/// Shared by all static methods and keyed by the option ids declared below; entries are created
	/// lazily and never removed.
	/// </summary>
	public static Dictionary<short, GraphicsManager.GraphicsOption> GraphicsOptions = new Dictionary<short, GraphicsManager.GraphicsOption>(50);

	public static bool UseDynamicOptimiser = true;

	public static bool UseDynamicOptimiserFirstTime = true;

	/// <summary>
	/// Kept within 55 to 80 by VerticalFOVChanged.
	/// </summary>
	public static float VerticalFOV = 65f;

	public static bool UseMaxFramerate = false;

	/// <summary>
	/// Kept within 10 to 480 by both frame rate handlers.
	/// </summary>
	public static int MaxFramerate = 60;

	public static int ModePerformanceResolution = 0;

	private const int MinVSyncCount = 0;

	private const int MaxVSyncCount = 2;

	private const string GraphicsSettingPrefix = "GFX-";

	private const string SettingDynamicOptimiser = "DynamicOptimiser";

	private const string SettingDynamicOptimiserFirstTime = "DynamicOptimiserFirstTime";

	public const string FOVSetting = "VerticalFOV";

	private const float MinVerticalFOV = 55f;

	private const float MaxVerticalFOV = 80f;

	private const int FramesBeforeResolutionChangeNotification = 2;

	private const int FramesBeforeMakeFullscreen = 1;

	/// <summary>
	/// Last size LateUpdate has seen; comparing it with Current* detects pending changes.
	/// </summary>
	private static int PreviousResolutionWidth = 0;

	private static int PreviousResolutionHeight = 0;

	/// <summary>
	/// Written by Awake, LateUpdate and SetResolution.
	/// </summary>
	public static int CurrentResolutionWidth = 0;

	public static int CurrentResolutionHeight = 0;

	public static bool CurrentFullscreen = false;

	/// <summary>
	/// -1 means idle; 0 to 2 means a notification is pending, and it fires when LateUpdate
	/// decrements the counter below 0.
	/// </summary>
	private static int framesUntilResolutionChangeNotification = -1;

	private static GraphicsManager.ResolutionChanged ResolutionChangedCallback = null;

	/// <summary>
	/// Dictionary keys for GraphicsOptions; GraphicsOptionToSettingKey maps each id to its
	/// persisted setting.
	/// </summary>
	public const short MotionBlur = 50;

	public const short DynamicReflections = 51;

	public const short Bloom = 52;

	public const short Noise = 53;

	public const short VSync = 54;

	public const short Shadows = 55;

	public const short AntiAliasing = 56;

	public const short Vignette = 57;

	public const short TextureResolution = 58;

	public const short SSAO = 59;

	public const short AllowSmallChunks = 60;

	public const short AnimationLOD = 61;

	private const int MinMaxFramerate = 10;

	private const int MaxMaxFramerate = 480;

	public static GraphicsManager Instance;

	/// <summary>
	/// Set by Start when a valid -forcedisplay value was found.
	/// </summary>
	public static bool FoundForceDisplay = false;

	/// <summary>
	/// Per-option state: an integer quality, handlers that react to it, and Behaviours whose
	/// enabled flag follows it.
	/// </summary>
	public class GraphicsOption
	{
		public const short MotionBlur = 50, DynamicReflections = 51, Bloom = 52, Noise = 53, Shadows = 55, Antialiasing = 56; // option ids

		public GraphicsManager.GraphicsOption.QualityHandler qualityHandlerCallback;

		public void AddQualityCallback(GraphicsManager.GraphicsOption.QualityHandler qualityHandler)
		{
			if (this.qualityHandlerCallback == null)
			{
				this.qualityHandlerCallback = qualityHandler;
				return;
			}
			// Combine keeps duplicates, so the same handler added twice runs twice per apply.
			this.qualityHandlerCallback = (GraphicsManager.GraphicsOption.QualityHandler)Delegate.Combine(this.qualityHandlerCallback, qualityHandler);
		}

		public void RemoveQualityCallback(GraphicsManager.GraphicsOption.QualityHandler qualityHandler)
		{
			if (this.qualityHandlerCallback != null)
			{
				this.qualityHandlerCallback = (GraphicsManager.GraphicsOption.QualityHandler)Delegate.Remove(this.qualityHandlerCallback, qualityHandler);
			}
		}

		public void ApplyQuality()
		{
			this.ApplyQuality(this.quality);
		}

		/// <summary>
		/// Handlers run before quality is updated, so inside a handler graphicsOption.quality still
		/// holds the previous value while newQuality is the new one.
		/// </summary>
		public void ApplyQuality(int newQuality)
		{
			if (this.qualityHandlerCallback != null)
			{
				this.qualityHandlerCallback(this, newQuality);
			}
			this.quality = newQuality;
			this.ApplyQualityDefault();
		}

		private void ApplyQualityDefault()
		{
			int count = this.optionComponents.Count;
			for (int i = 0; i < count; i++)
			{
				if (this.optionComponents[i] != null)
				{
					if (this.optionComponents[i].enableIfNotZero)
					{
						// quality above 0 enables the Behaviour, so the unloaded value -1 disables
						// it, just as 0 does.
						this.optionComponents[i].behaviour.enabled = (this.quality > 0);
					}
					else
					{
						// An exact-match component is enabled only at its one quality and disabled
						// at every other.
						this.optionComponents[i].behaviour.enabled = (this.quality == this.optionComponents[i].enableWhenQualityIs);
					}
				}
			}
		}

		/// <summary>
		/// -1 marks an option whose value has not been loaded yet; SetDefaultGraphicsOptionQuality
		/// checks for it.
		/// </summary>
		public int quality = -1;

		public List<GraphicsManager.GraphicsOption.GraphicsOptionComponent> optionComponents = new List<GraphicsManager.GraphicsOption.GraphicsOptionComponent>(2);

		public delegate void QualityHandler(GraphicsManager.GraphicsOption graphicsOption, int newQuality);

		public class GraphicsOptionComponent
		{
			public GraphicsOptionComponent(Behaviour behaviour, int enableWhenQualityIs = -1)
			{
				// A negative value selects the quality-above-zero mode; otherwise the component
				// follows the exact quality.
				this.enableIfNotZero = (enableWhenQualityIs < 0);
				this.enableWhenQualityIs = enableWhenQualityIs;
				this.behaviour = behaviour;
			}

			public Behaviour behaviour;

			public bool enableIfNotZero = true;

			public int enableWhenQualityIs = 1;
		}
	}

	/// <summary>
	/// Receives the size stored in CurrentResolutionWidth and CurrentResolutionHeight when
	/// LateUpdate's countdown ends.
	/// </summary>
	public delegate void ResolutionChanged(int width, int height);

	/// <summary>
	/// Receives the shadow quality passed to HandleShadowsChange.
	/// </summary>
	public delegate void ShadowsChanged(int shadowQuality);
}
