/*
 * Applies graphics options to post-processing components on the same GameObject. It works with
 * three setups: the PostProcessLayer and PostProcessVolume stack, an older PostProcessingBehaviour
 * driven by a controller, or plain Behaviour arrays as a fallback. OnEnable caches components and
 * subscribes the quality handlers. Start waits one frame, takes the volume's profile as
 * runtimeProfile, picks compute or standard bloom, then calls each handler directly with the
 * current quality. Handlers that edit the profile do nothing until runtimeProfile is set.
 * OnDisable destroys that profile and removes handlers from GraphicsManager.
 */
using System.Collections;
using UnityEngine;
using Beebyte.Obfuscator;

using UnityEngine.Rendering.PostProcessing;

// Toggles subcomponents of the Post Processing Stack (PPS) based on graphics settings for the sake of configurability
// and for platforms that can't support all config options together.
// Sets motion blur enabled / disabled based on the Motion Blur graphics configuration option.
// Sets bloom enabled / disabled based on Bloom graphics configuration option.
[Skip]
public class GraphicsComponentAssignment : MonoBehaviour
{
	const float NormalMotionShutterAngle = 180.0f;
	const float LowMotionShutterAngle = 90.0f;
	const int NormalMotionSamples = 16;
	const int LowMotionSamples = 10;

	public bool allowBloom = true;
	public bool allowNoise = true;
	public bool allowVignette = true;

	public Behaviour[] motionBlurComponents;
    public Behaviour[] dynamicReflectionComponents;
	public Behaviour[] bloomComponents;
	public Behaviour[] noiseComponents;
	/// <summary>
	/// Only element 0 of the FXAA and SMAA arrays is read, and only on the fallback path, which
	/// needs both arrays non-empty.
	/// </summary>
	public Behaviour[] antialiasingFXAAComponents;
    public Behaviour[] antialiasingSMAAComponents;
    public Behaviour[] vignetteComponents;
    public Behaviour[] ssaoComponents;

    /// <summary>
    /// These come from the same GameObject and stay null when the camera uses the older stack
    /// instead.
    /// </summary>
    private UnityEngine.Rendering.PostProcessing.PostProcessLayer postLayer;
    private UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume;
    private UnityStandardAssets.CinematicEffects.AntiAliasing smaaAntialiasing;

    /// <summary>
    /// The older stack's components; when postController is null, antialiasing falls back to the
    /// Behaviour arrays.
    /// </summary>
    private UnityEngine.PostProcessing.PostProcessingBehaviour postBehaviour;
    private UnityEngine.PostProcessing.Utilities.PostProcessingController postController;

    private UnityEngine.Rendering.PostProcessing.PostProcessProfile runtimeProfile;

    private void OnEnable()
	{
        postLayer = GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
        postVolume = GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();

        // Subscribing here, before Start runs, means a quality change arriving first reaches the
        // handlers while runtimeProfile is still null, so only non-profile paths react until
        // Start.
        GraphicsManager.AddQualityChangeHandler(GraphicsManager.GraphicsOption.Antialiasing,
			new GraphicsManager.GraphicsOption.QualityHandler(AntialiasingSettingChanged));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.GraphicsOption.DynamicReflections,
			new GraphicsManager.GraphicsOption.QualityHandler(ScreenSpaceReflectionsSettingChanged));
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.GraphicsOption.MotionBlur,
			new GraphicsManager.GraphicsOption.QualityHandler(MotionBlurSettingChanged));

        postBehaviour = GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>();
        postController = GetComponent<UnityEngine.PostProcessing.Utilities.PostProcessingController>();

        // Fog on the layer is switched on only when GameManager.IsBeneath is true and
        // Beneath.CurrentArea equals 5; it is never switched off here.
        if (postLayer != null && GameManager.IsBeneath && Beneath.CurrentArea == 5)
        {
            postLayer.fog.enabled = true;
        }

        // With a controller, every effect is put under its control and switched off; the handlers
        // called from Start then turn back on what the settings allow.
        if (postController != null) {

            postController.Init();

            postController.controlAntialiasing = true;
            postController.controlVignette = true;
            postController.controlChromaticAberration = true;
            postController.controlBloom = true;
            postController.controlGrain = true;
            postController.controlUserLut = true;
            postController.controlColorGrading = true;
            postController.controlMotionBlur = true;

            postController.enableAntialiasing = false;
            postController.enableVignette = false;
            postController.enableChromaticAberration = false;
            postController.enableBloom = false;
            postController.enableGrain = false;
            postController.enableUserLut = false;
            postController.enableColorGrading = false;
            postController.enableMotionBlur = false;

            postController.controlScreenSpaceReflection = true;
        }
		else {

			// Without a controller, the first SMAA entry must be a cinematic AntiAliasing
			// component: the cast throws otherwise, and an empty array throws on the index.
			smaaAntialiasing = (UnityStandardAssets.CinematicEffects.AntiAliasing)antialiasingSMAAComponents[0];
        }

        // The Bloom handler is subscribed only when allowBloom is set, matching the guarded
        // removal in OnDisable.
        if (allowBloom) {
            GraphicsManager.AddQualityChangeHandler(GraphicsManager.GraphicsOption.Bloom,
                new GraphicsManager.GraphicsOption.QualityHandler(BloomSettingChanged));
        }
    }

    IEnumerator Start() {

        yield return null;

        if(postVolume != null) {

            // Reading PostProcessVolume.profile gives this volume its own profile instance, so the
            // edits below don't change the shared asset; OnDisable destroys this instance.
            runtimeProfile = postVolume.profile;

            // At this point exactly one bloom variant is on, whatever the quality: ComputeBloom
            // when useCompute is true, standard Bloom otherwise. BloomSettingChanged below can
            // then turn it off.
            bool useCompute = UseComputeBloom();

            Bloom bloom;
            if (runtimeProfile.TryGetSettings(out bloom))
            {
                bloom.active = !useCompute;
                bloom.enabled.value = !useCompute;
            }

            ComputeBloom computeBloom;
            if (runtimeProfile.TryGetSettings(out computeBloom))
            {
                computeBloom.active = useCompute;
                computeBloom.enabled.value = useCompute;
                computeBloom.HighQualityBloom.value = true;
            }
        }

        // Each handler is called with a null option and the current quality, so the initial state
        // goes through the same code as later changes.
        AntialiasingSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.Antialiasing));
        ScreenSpaceReflectionsSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.DynamicReflections));
        if (allowBloom)
        {
            BloomSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.Bloom));
        }

        if (postController != null) {
            postController.controlMotionBlur = true;
        }

        MotionBlurSettingChanged(null, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.GraphicsOption.MotionBlur));
    }

	private void OnDisable()
	{

		if (runtimeProfile != null)
		{
			Destroy(runtimeProfile);
			runtimeProfile = null;
		}

		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.GraphicsOption.MotionBlur,
			new GraphicsManager.GraphicsOption.QualityHandler(MotionBlurSettingChanged));
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.GraphicsOption.Antialiasing,
			new GraphicsManager.GraphicsOption.QualityHandler(AntialiasingSettingChanged));
		if (allowBloom)
		{
			GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.GraphicsOption.Bloom,
				new GraphicsManager.GraphicsOption.QualityHandler(BloomSettingChanged));
		}
		if (allowNoise)
		{
			GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.GraphicsOption.Noise,
				new GraphicsManager.GraphicsOption.QualityHandler(NoiseSettingChanged));
		}
	}

    public bool UseComputeBloom()
    {
        // Compute bloom is used everywhere except the scenario level "Disco". For example,
        // IsScenario true with CurrentLevel "Disco" gives false; any other level, or a
        // non-scenario mode, gives true.
        return !GameManager.IsScenario || "Disco" != GameManager.CurrentLevel;
    }

    [SkipRename]
    private void BloomSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
    {
        if (runtimeProfile != null)
        {

            // Top-down with LightsOut turns both bloom variants off. Standard Bloom only has its
            // enabled value cleared, while ComputeBloom is also made inactive.
            if(CameraManager.TopDownMode && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
            {
                Bloom bloom;
                if (runtimeProfile.TryGetSettings(out bloom))
                {
                    bloom.enabled.value = false;
                }

                ComputeBloom computeBloom;
                if (runtimeProfile.TryGetSettings(out computeBloom))
                {
                    computeBloom.active = false;
                    computeBloom.enabled.value = false;
                    computeBloom.HighQualityBloom.value = false;
                }
            }
            else
            {

                bool useCompute = UseComputeBloom();
                // Quality 0 turns bloom off except in the credits. For example, quality 0 outside
                // the credits makes both flags below false, so neither variant is active; quality
                // 1 with compute turns on only ComputeBloom.
                bool qulitySettingsHigher = GameManager.IsCredits || newQuality != 0;

                ComputeBloom computeBloom;
                if (runtimeProfile.TryGetSettings(out computeBloom))
                {
                    computeBloom.active = useCompute && qulitySettingsHigher;
                    computeBloom.enabled.value = useCompute && qulitySettingsHigher;
                    computeBloom.HighQualityBloom.value = true;
                }

                Bloom bloom;
                if (runtimeProfile.TryGetSettings(out bloom))
                {
                    bloom.active = !useCompute && qulitySettingsHigher;
                    bloom.enabled.value = !useCompute && qulitySettingsHigher;
                }
            }


            PostProcessManager.instance.RedoZero();
        }
    }

    [SkipRename]
	 void NoiseSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
	{
	}

	[SkipRename]
	private void AntialiasingSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
	{
		if (postLayer != null)
        {
            // Off
			if (newQuality == 0)
			{
                postLayer.antialiasingMode = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.None;
            }
			else if (CameraManager.TopDownMode)
			{
                //// Top down realy needs to have FXAA all the time.
                postLayer.antialiasingMode = UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
            }
            else
			{
				postLayer.antialiasingMode = (newQuality == 1) ? UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.FastApproximateAntialiasing : UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.TemporalAntialiasing;
            }
            PostProcessManager.instance?.RedoZero();
        }
		else
		{
            if (postController != null) {

                postController.controlAntialiasing = true;
                postController.enableAntialiasing = newQuality > 0;

                // AntialiasingModel.Settings is a struct, so this is a copy; assigning it back to
                // postController.antialiasing is what makes the method change take effect.
                UnityEngine.PostProcessing.AntialiasingModel.Settings settings = postController.antialiasing;

                if (CameraManager.TopDownMode)
                {
                    settings.method = UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa;
                }
                else
                {
                    settings.method = (newQuality == 1) ? UnityEngine.PostProcessing.AntialiasingModel.Method.Fxaa : UnityEngine.PostProcessing.AntialiasingModel.Method.Taa;
                }

                postController.antialiasing = settings;

            } else {
                
                antialiasingFXAAComponents[0].enabled = (newQuality == 1);
				antialiasingSMAAComponents[0].enabled = (newQuality >= 2);
				// At quality 4 or above, SMAA stays enabled and its temporal flag keeps whatever
				// value it last had.
				if (newQuality == 2)
				{
					((UnityStandardAssets.CinematicEffects.SMAA)smaaAntialiasing.current).temporal.enabled = false;
				}
				else if (newQuality == 3)
				{
					((UnityStandardAssets.CinematicEffects.SMAA)smaaAntialiasing.current).temporal.enabled = true;
				}
			}
		}
	}

	[SkipRename]
	private void ScreenSpaceReflectionsSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
	{
        // On the newer stack, screen-space reflections are always turned off, whatever the
        // quality, because visible is fixed at false here.
        if (runtimeProfile != null)
        {
            bool visible = false;

            UnityEngine.Rendering.PostProcessing.ScreenSpaceReflections ssr = runtimeProfile.GetSetting<UnityEngine.Rendering.PostProcessing.ScreenSpaceReflections>();
            if (ssr != null)
            {
                ssr.enabled.value = visible;
            }

            PostProcessManager.instance.RedoZero();
        }

        if(postController != null) {

            // When both a profile and a controller exist, both blocks run; this one uses the real
            // quality.
            bool visible = (newQuality != 0);

            if(postBehaviour != null) {
                // This switches the whole older-stack behaviour, not just reflections. For
                // example, quality 0 disables every effect it renders.
                postBehaviour.enabled = visible;
            }

            postController.enabled = true;
            postController.controlScreenSpaceReflection = true;
            postController.enableScreenSpaceReflection = visible;
        }
    }

    [SkipRename]
	private void MotionBlurSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
	{
		// Top-down always behaves as quality 0, so motion blur is off there whatever the setting.
		if (CameraManager.TopDownMode)
		{
			newQuality = 0;
		}

		// Disable
		if (newQuality == 0)
		{
			if (runtimeProfile != null)
			{
				MotionBlur motionBlur = runtimeProfile.GetSetting<MotionBlur>();
				if (motionBlur != null)
				{
					motionBlur.enabled.value = false;
				}

				PostProcessManager.instance.RedoZero();
			}
		}
		else if (newQuality == 2)
		{
			if (runtimeProfile != null)
			{
				MotionBlur motionBlur = runtimeProfile.GetSetting<MotionBlur>();
				if (motionBlur != null)
				{
					motionBlur.enabled.value = true;
				}

				PostProcessManager.instance.RedoZero();
			}
		}
		else if (newQuality == 1)
		{
			if (runtimeProfile != null)
			{
				MotionBlur motionBlur = runtimeProfile.GetSetting<MotionBlur>();
				if (motionBlur != null)
				{
					motionBlur.enabled.value = true;
				}

				PostProcessManager.instance.RedoZero();
			}
		}
	}
}
