/*
 * Drives the camera's screen effects and motion for the player view, as one component whose static
 * entry points let gameplay code trigger effects without holding a reference. Each LateUpdate
 * rebuilds a settings snapshot from the default profile, blends in every effect layer with a
 * positive contribution in ascending layer order, and may push the vignette and aberration higher
 * for a timed pulse. It then writes only the changed values to the PostProcessingController.
 * Shake, snap and pulse requests land in static timers that LateUpdate decays. Top-down mode
 * reparents the camera in Start, then places it above the player each frame with an oblique clip
 * plane.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.PostProcessing.Utilities;
using System;
using System.Collections.Generic;
using SSMS;
using System.Collections;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Lives on the camera object and expects PostProcessingBehaviour, PostProcessingController, Camera
/// and SSMSGlobalFog on that GameObject; OnEnable publishes it through the static Instance and
/// CameraTransform.
/// </summary>
public class CameraEffects : MonoBehaviour
{
    [NonSerialized] public float defaultVignetteIntensity = 2.0f;
    [NonSerialized] public float defaultChromaticAberration = 0.1f;

    /// <summary>
    /// Static so the static Shake, VignetteBlur and Snap methods can queue effects before or
    /// without an instance; OnEnable zeroes the three timers but leaves the intensities and amounts
    /// as they were.
    /// </summary>
    private static float CameraShakeIntensityX = 0.0f;
    private static float CameraShakeIntensityY = 0.0f;
    private static float CameraShakeTime = 0.0f;
    private static float CameraVignetteBlurAmount = 0.0f;
    private static float CameraAberrationAmount = 0.0f;
    /// <summary>
    /// Reciprocal of the last pulse duration, so LateUpdate can turn the remaining time into a 0..1
    /// fade with a multiply.
    /// </summary>
    private static float CameraVignetteRCP = 1.0f;
    private static float CameraVignetteTime = 0.0f;
    /// <summary>
    /// Counts down at three units per second of scaled time; a Snap call sets it between 1 and 2
    /// from its strength.
    /// </summary>
    private static float CameraSnapTime = 1.0f;
    /// <summary>
    /// When false, LateUpdate stops moving the camera for shake and clears the queued shake
    /// intensities, while the shake timer keeps its value.
    /// </summary>
    public static bool AllowCameraShake = true;
    /// <summary>
    /// Rotation the snap eases back to; the camera's resting local rotation outside top-down mode.
    /// </summary>
    private static Quaternion normalRotation = Quaternion.identity;
    private static Quaternion snappedRotation = Quaternion.identity;
    /// <summary>
    /// Snap bounds per direction: strength 0 gives a 10 degree tilt and strength 1 gives 18
    /// degrees, yaw for left and right and pitch for back and forward.
    /// </summary>
    private static Quaternion snapLeftRotationMin = Quaternion.Euler(0.0f, -10.0f, 0.0f);
    private static Quaternion snapRightRotationMin = Quaternion.Euler(0.0f, 10.0f, 0.0f);
    private static Quaternion snapBackRotationMin = Quaternion.Euler(-10.0f, 0.0f, 0.0f);
    private static Quaternion snapForwardRotationMin = Quaternion.Euler(10.0f, 0.0f, 0.0f);
    private static Quaternion snapLeftRotationMax = Quaternion.Euler(0.0f, -18.0f, 0.0f);
    private static Quaternion snapRightRotationMax = Quaternion.Euler(0.0f, 18.0f, 0.0f);
    private static Quaternion snapBackRotationMax = Quaternion.Euler(-18.0f, 0.0f, 0.0f);
    private static Quaternion snapForwardRotationMax = Quaternion.Euler(18.0f, 0.0f, 0.0f);

    /// <summary>
    /// Target of ApplyPostProcessingLayers; LateUpdate reads and writes through it every frame, and
    /// Start hands it vignette and chromatic aberration control one frame after startup.
    /// </summary>
    public PostProcessingController postController;

    private PostProcessingBehaviour postBehaviour;
    private UnityEngine.Rendering.PostProcessing.PostProcessLayer newPostBehaviour;
    /// <summary>
    /// v2 volumes whose weight the Set...EffectAmount methods keep in step with the matching layer
    /// contribution; the pause volume is switched on and off from GameManager.Paused instead.
    /// </summary>
    public PostProcessVolume postProfileBerserkNew;
    public PostProcessVolume postProfileSmiteNew;
    public PostProcessVolume postProfileSmiteSuperhotNew;
    public PostProcessVolume postProfileShockNew;
    public PostProcessVolume postProfileEnemyKillNew;
    public PostProcessVolume postProfileShockwaveNew;
    public PostProcessVolume postProfileSlowTimeNew;
    public PostProcessVolume postProfilePauseScreenNew;
    public PostProcessVolume postProfileChaosNew;
    public PostProcessVolume postProfileDashNew;
    public PostProcessVolume postProfileTeleportNew;
    public PostProcessVolume postProfileRaiseDeadNew;
    public PostProcessVolume postProfileSpeedNew;
    public PostProcessVolume postProfileRestorationNew;

    /// <summary>
    /// Every effect layer that ConstructPostProcessingForFrame blends; OnEnable clears and refills
    /// it, so a re-enable does not stack duplicates.
    /// </summary>
    private List<PostProcessLayer> postProcessingLayers = new List<PostProcessLayer>();
    /// <summary>
    /// True only when postProfileDefault is a clone made in OnEnable, which this component then
    /// owns and must DestroyImmediate; profiles passed to SetDefaultProfile are never destroyed
    /// here.
    /// </summary>
    private bool defaultIsInstance = false;
    /// <summary>
    /// Base snapshot each frame starts from before any layer is blended in.
    /// </summary>
    private PostProcessingProfile postProfileDefault;
    /// <summary>
    /// Target profiles assigned in the inspector; each is wrapped in a layer in OnEnable and only
    /// its values are read.
    /// </summary>
    public PostProcessingProfile postProfileBerserk;
    public PostProcessingProfile postProfileSmite;
    public PostProcessingProfile postProfileSmiteSuperhot;
    public PostProcessingProfile postProfileShock;
    public PostProcessingProfile postProfileEnemyKill;
    public PostProcessingProfile postProfileShockwave;
    public PostProcessingProfile postProfileSlowTime;
    public PostProcessingProfile postProfilePauseScreen;
    public PostProcessingProfile postProfileChaos;
    public PostProcessingProfile postProfileDash;
    public PostProcessingProfile postProfileTeleport;
    public PostProcessingProfile postProfileRaiseDead;
    public PostProcessingProfile postProfileSpeed;
    public PostProcessingProfile postProfileRestoration;

    /// <summary>
    /// Created in OnEnable with contribution 0, so an effect shows only once its Set...EffectAmount
    /// call raises the contribution.
    /// </summary>
    private PostProcessLayer postProfileLayerBerserk;
    private PostProcessLayer postProfileLayerSmite;
    private PostProcessLayer postProfileLayerShock;
    private PostProcessLayer postProfileLayerEnemyKill;
    private PostProcessLayer postProfileLayerShockwave;
    private PostProcessLayer postProfileLayerSlowTime;
    private PostProcessLayer postProfileLayerPauseScreen;
    private PostProcessLayer postProfileLayerChaos;
    private PostProcessLayer postProfileLayerDash;
    private PostProcessLayer postProfileLayerTeleport;
    private PostProcessLayer postProfileLayerRaiseDead;
    private PostProcessLayer postProfileLayerSpeed;
    private PostProcessLayer postProfileLayerRestoration;

    /// <summary>
    /// Highest layer order; AddPostProcessingLayer clamps to it and ConstructPostProcessingForFrame
    /// stops scanning past it. The pause screen layer uses it so it blends last.
    /// </summary>
    private const int MaxPostProcessingLayer = 20;
    /// <summary>
    /// Plain value snapshot of the profile fields this class animates, so blending each frame works
    /// on copies and the controller is only touched once in ApplyIfChanged.
    /// </summary>
    public struct PostProcessLayerSettings
    {
        public float bloomIntensity;

        public float colourGradingBasicTemperature;
        public float colourGradingBasicTint;
        public float colourGradingBasicHueShift;
        public float colourGradingBasicSaturation;
        public float colourGradingBasicContrast;
        public Color colourLogSlope;
        public Color colourLogPower;
        public Color colourLogOffset;
        public Color colourLinearLift;
        public Color colourLinearGamma;
        public Color colourLinearGain;
        public Vector3 channelMixerRed;
        public Vector3 channelMixerGreen;
        public Vector3 channelMixerBlue;

        public float chromaticAberrationIntensity;

        public float vignetteIntensity;
        public Color vignetteColour;
        public float colourGradingBasicPostExposure;
        
        /// <summary>
        /// Resets every field from a profile; ConstructPostProcessingForFrame calls it first each
        /// frame so blending never compounds across frames.
        /// </summary>
        public void From(PostProcessingProfile postProfile)
        {
            bloomIntensity = postProfile.bloom.settings.bloom.intensity;

            colourGradingBasicTemperature = postProfile.colorGrading.settings.basic.temperature;
            colourGradingBasicTint = postProfile.colorGrading.settings.basic.tint;
            colourGradingBasicHueShift = postProfile.colorGrading.settings.basic.hueShift;
            colourGradingBasicSaturation = postProfile.colorGrading.settings.basic.saturation;
            colourGradingBasicContrast = postProfile.colorGrading.settings.basic.contrast;
            colourLogSlope = postProfile.colorGrading.settings.colorWheels.log.slope;
            colourLogPower = postProfile.colorGrading.settings.colorWheels.log.power;
            colourLogOffset = postProfile.colorGrading.settings.colorWheels.log.offset;
            colourLinearLift = postProfile.colorGrading.settings.colorWheels.linear.lift;
            colourLinearGamma = postProfile.colorGrading.settings.colorWheels.linear.gamma;
            colourLinearGain = postProfile.colorGrading.settings.colorWheels.linear.gain;
            channelMixerRed = postProfile.colorGrading.settings.channelMixer.red;
            channelMixerGreen = postProfile.colorGrading.settings.channelMixer.green;
            channelMixerBlue = postProfile.colorGrading.settings.channelMixer.blue;

            chromaticAberrationIntensity = postProfile.chromaticAberration.settings.intensity;

            vignetteIntensity = postProfile.vignette.settings.intensity;
            vignetteColour = postProfile.vignette.settings.color;

            colourGradingBasicPostExposure = postProfile.colorGrading.settings.basic.postExposure;
        }

        /// <summary>
        /// Moves each field the layer flags as modified toward the layer profile's value by the
        /// contribution; a later call sees the result of earlier ones, so call order decides which
        /// layer wins.
        /// </summary>
        public void Blend(PostProcessLayer layer)
        {
            // Contribution is used as given with no clamp; the colour and vector blends use
            // LerpUnclamped, so a value above 1 pushes those fields past the target.
            float blend = layer.contribution;
            var postProfile = layer.postProfile;
            
            if (layer.modifyBloomIntensity) {
                // With onlyRaiseIntensities the blended bloom is kept only if it is higher, so a
                // layer whose profile has lower bloom leaves the current value as it is rather
                // than dimming it.
                if (!layer.onlyRaiseIntensities) {
                    bloomIntensity = PrideTor.Lerp(bloomIntensity, postProfile.bloom.settings.bloom.intensity, blend);
                }
                else {
                    float newBloomValue = PrideTor.Lerp(bloomIntensity, postProfile.bloom.settings.bloom.intensity, blend);
                    if (newBloomValue > bloomIntensity) {
                        bloomIntensity = newBloomValue;
                    }
                }
            }

            // Same raise-only rule as bloom, applied to chromatic aberration.
            if (layer.modifyChromaticAberrationIntensity) {
                if (!layer.onlyRaiseIntensities) {
                    chromaticAberrationIntensity = PrideTor.Lerp(chromaticAberrationIntensity, postProfile.chromaticAberration.settings.intensity, blend);
                }
                else {
                    float newChromaticAberrationValue = PrideTor.Lerp(chromaticAberrationIntensity, postProfile.chromaticAberration.settings.intensity, blend);
                    if (newChromaticAberrationValue > chromaticAberrationIntensity) {
                        chromaticAberrationIntensity = newChromaticAberrationValue;
                    }
                }
            }
            
            // Same raise-only rule applied to vignette intensity; vignette colour below has no
            // raise-only case.
            if (layer.modifyVignetteIntensity) {
                if (!layer.onlyRaiseIntensities) {
                    vignetteIntensity = PrideTor.Lerp(vignetteIntensity, postProfile.vignette.settings.intensity, blend);
                }
                else {
                    float newVignetteIntensity = PrideTor.Lerp(vignetteIntensity, postProfile.vignette.settings.intensity, blend);
                    if (newVignetteIntensity > vignetteIntensity) {
                        vignetteIntensity = newVignetteIntensity;
                    }
                }
            }

            if (layer.modifyVignetteColour) {
                vignetteColour = Color.LerpUnclamped(vignetteColour, postProfile.vignette.settings.color, blend);
            }

            // Colour grading, colour wheel and channel mixer fields always blend both ways;
            // onlyRaiseIntensities does not affect them.
            if (layer.modifyColourGradingBasicTemperature) {
                colourGradingBasicTemperature = PrideTor.Lerp(colourGradingBasicTemperature, postProfile.colorGrading.settings.basic.temperature, blend);
            }
            if (layer.modifyColourGradingBasicTint) {
                colourGradingBasicTint = PrideTor.Lerp(colourGradingBasicTint, postProfile.colorGrading.settings.basic.tint, blend);
            }
            if (layer.modifyColourGradingBasicHueShift) {
                colourGradingBasicHueShift = PrideTor.Lerp(colourGradingBasicHueShift, postProfile.colorGrading.settings.basic.hueShift, blend);
            }
            if (layer.modifyColourGradingBasicSaturation) {
                colourGradingBasicSaturation = PrideTor.Lerp(colourGradingBasicSaturation, postProfile.colorGrading.settings.basic.saturation, blend);
            }
            if (layer.modifyColourGradingBasicContrast) {
                colourGradingBasicContrast = PrideTor.Lerp(colourGradingBasicContrast, postProfile.colorGrading.settings.basic.contrast, blend);
            }
            if (layer.modifyColourLogSlope) {
                colourLogSlope = Color.LerpUnclamped(colourLogSlope, postProfile.colorGrading.settings.colorWheels.log.slope, blend);
            }
            if (layer.modifyColourLogPower) {
                colourLogPower = Color.LerpUnclamped(colourLogPower, postProfile.colorGrading.settings.colorWheels.log.power, blend);
            }
            if (layer.modifyColourLogOffset) {
                colourLogOffset = Color.LerpUnclamped(colourLogOffset, postProfile.colorGrading.settings.colorWheels.log.offset, blend);
            }
            if (layer.modifyColourLinearLift) {
                colourLinearLift = Color.LerpUnclamped(colourLinearLift, postProfile.colorGrading.settings.colorWheels.linear.lift, blend);
            }
            if (layer.modifyColourLinearGamma) {
                colourLinearGamma = Color.LerpUnclamped(colourLinearGamma, postProfile.colorGrading.settings.colorWheels.linear.gamma, blend);
            }
            if (layer.modifyColourLinearGain) {
                colourLinearGain = Color.LerpUnclamped(colourLinearGain, postProfile.colorGrading.settings.colorWheels.linear.gain, blend);
            }
            if (layer.modifyChannelMixerRed) {
                channelMixerRed = Vector3.LerpUnclamped(channelMixerRed, postProfile.colorGrading.settings.channelMixer.red, blend);
            }
            if (layer.modifyChannelMixerGreen) {
                channelMixerGreen = Vector3.LerpUnclamped(channelMixerGreen, postProfile.colorGrading.settings.channelMixer.green, blend);
            }
            if (layer.modifyChannelMixerBlue) {
                channelMixerBlue = Vector3.LerpUnclamped(channelMixerBlue, postProfile.colorGrading.settings.channelMixer.blue, blend);
            }
            if (layer.modifyPostExposure) {
                colourGradingBasicPostExposure = PrideTor.Lerp(colourGradingBasicPostExposure, postProfile.colorGrading.settings.basic.postExposure, blend);
            }
        }

        /// <summary>
        /// Writes each field only when it differs from the controller's current value.
        /// </summary>
        public void ApplyIfChanged(PostProcessingController postController)
        {
            // Bloom, chromatic aberration and vignette writes do not set colorGrading.changed;
            // only colour grading fields do.
            if (bloomIntensity != postController.bloom.bloom.intensity) {
                postController.bloom.bloom.intensity = bloomIntensity;
            }
            if (colourGradingBasicTemperature != postController.colorGrading.basic.temperature) {
                postController.colorGrading.basic.temperature = colourGradingBasicTemperature;
                // Any colour grading field that differs sets this flag; it is never cleared here.
                postController.colorGrading.changed = true;
            }
            if (colourGradingBasicTint != postController.colorGrading.basic.tint) {
                postController.colorGrading.basic.tint = colourGradingBasicTint;
                postController.colorGrading.changed = true;
            }
            if (colourGradingBasicHueShift != postController.colorGrading.basic.hueShift) {
                postController.colorGrading.basic.hueShift = colourGradingBasicHueShift;
                postController.colorGrading.changed = true;
            }
            if (colourGradingBasicSaturation != postController.colorGrading.basic.saturation) {
                postController.colorGrading.basic.saturation = colourGradingBasicSaturation;
                postController.colorGrading.changed = true;
            }
            if (colourGradingBasicContrast != postController.colorGrading.basic.contrast) {
                postController.colorGrading.basic.contrast = colourGradingBasicContrast;
                postController.colorGrading.changed = true;
            }
            if (colourLogSlope != postController.colorGrading.colorWheels.log.slope) {
                postController.colorGrading.colorWheels.log.slope = colourLogSlope;
                postController.colorGrading.changed = true;
            }
            if (colourLogPower != postController.colorGrading.colorWheels.log.power) {
                postController.colorGrading.colorWheels.log.power = colourLogPower;
                postController.colorGrading.changed = true;
            }
            if (colourLogOffset != postController.colorGrading.colorWheels.log.offset) {
                postController.colorGrading.colorWheels.log.offset = colourLogOffset;
                postController.colorGrading.changed = true;
            }
            if (colourLinearLift != postController.colorGrading.colorWheels.linear.lift) {
                postController.colorGrading.colorWheels.linear.lift = colourLinearLift;
                postController.colorGrading.changed = true;
            }
            if (colourLinearGamma != postController.colorGrading.colorWheels.linear.gamma) {
                postController.colorGrading.colorWheels.linear.gamma = colourLinearGamma;
                postController.colorGrading.changed = true;
            }
            if (colourLinearGain != postController.colorGrading.colorWheels.linear.gain) {
                postController.colorGrading.colorWheels.linear.gain = colourLinearGain;
                postController.colorGrading.changed = true;
            }
            if (channelMixerRed != postController.colorGrading.channelMixer.red) {
                postController.colorGrading.channelMixer.red = channelMixerRed;
                postController.colorGrading.changed = true;
            }
            if (channelMixerGreen != postController.colorGrading.channelMixer.green) {
                postController.colorGrading.channelMixer.green = channelMixerGreen;
                postController.colorGrading.changed = true;
            }
            if (channelMixerBlue != postController.colorGrading.channelMixer.blue) {
                postController.colorGrading.channelMixer.blue = channelMixerBlue;
                postController.colorGrading.changed = true;
            }
            if (chromaticAberrationIntensity != postController.chromaticAberration.intensity) {
                postController.chromaticAberration.intensity = chromaticAberrationIntensity;
            }
            if (vignetteIntensity != postController.vignette.intensity) {
                postController.vignette.intensity = vignetteIntensity;
            }
            if (vignetteColour != postController.vignette.color) {
                postController.vignette.color = vignetteColour;
            }
            if (colourGradingBasicPostExposure != postController.colorGrading.basic.postExposure) {
                postController.colorGrading.basic.postExposure = colourGradingBasicPostExposure;
                postController.colorGrading.changed = true;
            }
        }
    }
    /// <summary>
    /// Rebuilt by ConstructPostProcessingForFrame, optionally raised by the vignette pulse in
    /// LateUpdate, then read by ApplyPostProcessingLayers, in that order.
    /// </summary>
    private PostProcessLayerSettings workingPostLayerSettings;
    /// <summary>
    /// Holds the random shake position between frames so only x and y are overwritten.
    /// </summary>
    private Vector3 offset;

    /// <summary>
    /// Merges with any shake already running by taking the larger of each value, so a weak shake
    /// cannot shorten or soften a strong one; the intensities are cleared once the timer runs out.
    /// </summary>
    public static void Shake(float xIntensity, float yIntensity, float duration)
    {
        CameraShakeIntensityX = Mathf.Max(CameraShakeIntensityX, xIntensity);
        CameraShakeIntensityY = Mathf.Max(CameraShakeIntensityY, yIntensity);
        CameraShakeTime = Mathf.Max(CameraShakeTime, duration);
    }

    /// <summary>
    /// Scales a shake by the distance from the main player, fading linearly to nothing at the
    /// radius; positions at or beyond it produce no call.
    /// </summary>
    public static void ProximityShake(float xIntensity, float yIntensity, float duration, float radius, Vector3 position)
    {
        float distSqr = PrideTor.DistanceSqr(EntityManager.MainPlayerTransformPosition, position);
        float radiusSqr = radius * radius;
        if (distSqr < radiusSqr)
        {
            // Example: radius 10 and distance 4 give scale 1 - 0.4 = 0.6, so an intensity of 2
            // becomes 1.2 on that axis.
            float scale = 1.0f - Mathf.Clamp01((Mathf.Sqrt(distSqr) / radius));
            Shake(xIntensity * scale, yIntensity * scale, duration);
        }
    }

    /// <summary>
    /// Replaces any pulse already running instead of merging like Shake; LateUpdate fades it from
    /// these maxima to the layered values over the duration.
    /// </summary>
    public static void VignetteBlur(float blurAmount, float abberationAmount, float duration)
    {
        CameraVignetteBlurAmount = blurAmount;
        CameraAberrationAmount = abberationAmount;
        CameraVignetteTime = duration;
        // Stores the reciprocal so the fade factor is remaining time times this; a duration of 2
        // stores 0.5.
        CameraVignetteRCP = 1.0f / duration;
    }

    private const float SnapTimeMin = 1.0f;
    private const float SnapTimeMax = 2.0f;
    /// <summary>
    /// Sets the tilted rotation at once and records it in snappedRotation, which LateUpdate eases
    /// back from while CameraSnapTime runs down.
    /// </summary>
    public static void SnapLeft(float strength)
    {
        // Quaternion.Lerp clamps strength to 0..1; strength 0.5 gives a yaw of about 14 degrees
        // left.
        CameraTransform.localRotation = Quaternion.Lerp(snapLeftRotationMin, snapLeftRotationMax, strength);
        snappedRotation = CameraTransform.localRotation;
        // Strength 0 gives 1 and strength 1 gives 2; at three units per second that is about 0.33
        // to 0.67 seconds of easing.
        CameraSnapTime = Mathf.Lerp(SnapTimeMin, SnapTimeMax, strength);
    }

    public static void SnapRight(float strength)
    {
        CameraTransform.localRotation = Quaternion.Lerp(snapRightRotationMin, snapRightRotationMax, strength);
        snappedRotation = CameraTransform.localRotation;
        CameraSnapTime = Mathf.Lerp(SnapTimeMin, SnapTimeMax, strength);
    }
    
    public static void SnapBack(float strength)
    {
        CameraTransform.localRotation = Quaternion.Lerp(snapBackRotationMin, snapBackRotationMax, strength);
        snappedRotation = CameraTransform.localRotation;
        CameraSnapTime = Mathf.Lerp(SnapTimeMin, SnapTimeMax, strength);
    }

    public static void SnapForward(float strength)
    {
        CameraTransform.localRotation = Quaternion.Lerp(snapForwardRotationMin, snapForwardRotationMax, strength);
        snappedRotation = CameraTransform.localRotation;
        CameraSnapTime = Mathf.Lerp(SnapTimeMin, SnapTimeMax, strength);
    }

    /// <summary>
    /// Swaps the base profile that every frame's blending starts from, releasing the clone made in
    /// OnEnable if this component owns one.
    /// </summary>
    public void SetDefaultProfile(PostProcessingProfile profile)
    {
        if (defaultIsInstance) {
            DestroyImmediate(postProfileDefault);
        }
        // Clearing ownership stops OnDisable from destroying a profile that belongs to the caller.
        defaultIsInstance = false;
        postProfileDefault = profile;
        PostProcessingController controller = GetComponent<PostProcessingController>();
        // Quality change handlers are called only when a controller exists and ChangeProfile
        // returns true.
        if (controller && controller.ChangeProfile(profile)) {
            GraphicsManager.CallAllQualityChangeHandlers();
        }
    }

    /// <summary>
    /// Clamps out-of-range orders into 0..MaxPostProcessingLayer with an error log rather than
    /// rejecting the layer; order 25 becomes 20 and order -3 becomes 0.
    /// </summary>
    public void AddPostProcessingLayer(PostProcessLayer layer)
    {
        if (layer.layer > MaxPostProcessingLayer) {
            layer.layer = MaxPostProcessingLayer;
            Debug.LogError("Layer assigned with a layer higher than the MaxPostProcessingLayer");
        }
        else if (layer.layer < 0) {
            layer.layer = 0;
            Debug.LogError("Layer assigned with a layer lower than 0");
        }
        // Duplicates are not checked; the same layer added twice is blended twice per frame.
        postProcessingLayers.Add(layer);
    }

    /// <summary>
    /// Publishes the statics, rebuilds every effect layer and hooks the brightness settings;
    /// OnDisable undoes the ownership, handler and static parts.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        JALVIRIOSoundManager.LastListenerLocation = transform.position;

        // Cancels any shake, snap or pulse left running from a previous enable.
        CameraSnapTime = 0.0f;
        CameraVignetteTime = 0.0f;
        CameraShakeTime = 0.0f;

        CameraTransform = transform;
        postBehaviour = GetComponent<PostProcessingBehaviour>();

        // Without a default set by SetDefaultProfile, clones the behaviour's profile so the
        // snapshot has a base of its own.
        if (postProfileDefault == null) {
            postProfileDefault = Instantiate(postBehaviour.profile);
            defaultIsInstance = true;
        }

        //New Post Processing v2
        newPostBehaviour = GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();

        postProcessingLayers.Clear();

        // Orders: shock and enemy kill at 4, most power layers at 5, dash and shockwave at 6,
        // pause screen at 20; within one order, blending follows this insertion order.
        postProfileLayerShock = new PostProcessLayer(4, postProfileShock, 0.0f);
        AddPostProcessingLayer(postProfileLayerShock);
        postProfileLayerShock.ModifyColourGrading(true, false, true);
        postProfileLayerShock.ModifyVignetteAberrationBloom(true, true, false);

        postProfileLayerBerserk = new PostProcessLayer(5, postProfileBerserk, 0.0f);
        AddPostProcessingLayer(postProfileLayerBerserk);
        postProfileLayerBerserk.ModifyAll(true);

        // The profile is chosen once here; a later change to SuperhotMaterials.DoSuperhot takes
        // effect only on the next enable.
        postProfileLayerSmite = new PostProcessLayer(5, SuperhotMaterials.DoSuperhot ? postProfileSmiteSuperhot : postProfileSmite, 0.0f);
        AddPostProcessingLayer(postProfileLayerSmite);
        // Smite can only raise bloom, aberration and vignette intensity, never lower what earlier
        // layers produced.
        postProfileLayerSmite.onlyRaiseIntensities = true;
        postProfileLayerSmite.ModifyColourGrading(true, false, false);
        postProfileLayerSmite.ModifyVignetteAberrationBloom(true, false, false);
        postProfileLayerSmite.modifyPostExposure = true;

        postProfileLayerSlowTime = new PostProcessLayer(5, postProfileSlowTime, 0.0f);
        AddPostProcessingLayer(postProfileLayerSlowTime);
        postProfileLayerSlowTime.ModifyColourGrading(true, false, false);
        postProfileLayerSlowTime.ModifyVignetteAberrationBloom(true, false, false);

        postProfileLayerChaos = new PostProcessLayer(5, postProfileChaos, 0.0f);
        AddPostProcessingLayer(postProfileLayerChaos);
        postProfileLayerChaos.ModifyAll(true);

        postProfileLayerTeleport = new PostProcessLayer(5, postProfileTeleport, 0.0f);
        AddPostProcessingLayer(postProfileLayerTeleport);
        postProfileLayerTeleport.ModifyAll(true);

        postProfileLayerRaiseDead = new PostProcessLayer(5, postProfileRaiseDead, 0.0f);
        AddPostProcessingLayer(postProfileLayerRaiseDead);
        postProfileLayerRaiseDead.ModifyAll(true);

        postProfileLayerSpeed = new PostProcessLayer(5, postProfileSpeed, 0.0f);
        AddPostProcessingLayer(postProfileLayerSpeed);
        postProfileLayerSpeed.ModifyAll(true);

        postProfileLayerRestoration = new PostProcessLayer(5, postProfileRestoration, 0.0f);
        AddPostProcessingLayer(postProfileLayerRestoration);
        postProfileLayerRestoration.ModifyColourGrading(true, false, false);

        postProfileLayerDash = new PostProcessLayer(6, postProfileDash, 0.0f);
        AddPostProcessingLayer(postProfileLayerDash);
        postProfileLayerDash.ModifyAll(true);

        postProfileLayerShockwave = new PostProcessLayer(6, postProfileShockwave, 0.0f);
        AddPostProcessingLayer(postProfileLayerShockwave);
        postProfileLayerShockwave.ModifyColourGrading(true, false, false);
        postProfileLayerShockwave.ModifyVignetteAberrationBloom(true, false, false);

        postProfileLayerEnemyKill = new PostProcessLayer(4, postProfileEnemyKill, 0.0f);
        AddPostProcessingLayer(postProfileLayerEnemyKill);
        postProfileLayerEnemyKill.ModifyColourGrading(true, false, false);

        postProfileLayerPauseScreen = new PostProcessLayer(20, postProfilePauseScreen, 0.0f);
        AddPostProcessingLayer(postProfileLayerPauseScreen);
        postProfileLayerPauseScreen.ModifyColourGrading(true, true, true);

        // Each handler registered here is deregistered in OnDisable with the same key and method,
        // and the current values are read once so Brightness is set before any change arrives.
        SettingsManager.RegisterHandler(SettingsManager.SettingKeys.Brightness, BrightnessSettingChanged);
        Brightness = SettingsManager.GetFloat(SettingsManager.SettingKeys.Brightness);
        SettingsManager.RegisterHandler(SettingsManager.SettingKeys.BrightnessHandheld, BrightnessHandheldSettingChanged);
        BrightnessHandheld = SettingsManager.GetFloat(SettingsManager.SettingKeys.BrightnessHandheld);
    }

    /// <summary>
    /// Releases the cloned default profile only if this component made it, and clears the statics
    /// so static calls stop seeing a disabled camera.
    /// </summary>
    private void OnDisable()
    {
        if (defaultIsInstance) {
            DestroyImmediate(postProfileDefault);
            postProfileDefault = null;
        }
        SettingsManager.DeregisterHandler(SettingsManager.SettingKeys.Brightness, BrightnessSettingChanged);
        SettingsManager.DeregisterHandler(SettingsManager.SettingKeys.BrightnessHandheld, BrightnessHandheldSettingChanged);

        Instance = null;
        CameraTransform = null;
    }

    /// <summary>
    /// Called through the settings handler; newValue must be a boxed float, or the cast throws
    /// InvalidCastException.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void BrightnessSettingChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue) {
        Brightness = (float)newValue;
    }

    /// <summary>
    /// Same as the brightness handler, for the handheld brightness setting.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void BrightnessHandheldSettingChanged(SettingsManager.SettingKeys settingName, object oldValue, object newValue) {
        BrightnessHandheld = (float)newValue;
    }

    /// <summary>
    /// Static and reassigned in Start from TopDownFlippedCam.
    /// </summary>
    private static Quaternion topDownRotation = Quaternion.Euler(77.0f, 180.0f, 0.0f);
    /// <summary>
    /// Added to the player's local position each top-down frame; Start replaces it with (0, 10, -2)
    /// when the camera is not flipped.
    /// </summary>
    public Vector3 topDownCameraOffset = new Vector3(0, 10.0f, 4.0f);
    /// <summary>
    /// Height above the player for the clip plane; the UGC sampling and the per-level values in
    /// LateUpdate overwrite it.
    /// </summary>
    public float topDownCameraClipOffset = 1.5f;
    /// <summary>
    /// Upper bound on the clip plane height; only the Saloon level lowers it.
    /// </summary>
    public float maxTopDownCameraClipOffset = 1000.0f;
    float desiredUGCTopDownCameraClipOffset = 1.5f;
    /// <summary>
    /// Rays start this far above the player's local position, so the sampled distances are measured
    /// from that point.
    /// </summary>
    private const float TopDownRaycastStart = 1.0f;
    /// <summary>
    /// The camera's audio listener, detached in top-down mode so LateUpdate can place it near the
    /// player.
    /// </summary>
    private AudioListener topDownListenerComponent;

    /// <summary>
    /// Runs as a coroutine: the top-down setup happens in the first frame, and the controller and
    /// fog setup only after one yield.
    /// </summary>
    IEnumerator Start()
    {
        // First frame may still get post effects due to animators running in the same frame (animation manually eval'd at level load
        if (postBehaviour) {
            postBehaviour.enabled = false;
        }

        // Runs only when the main player exists, because the camera is moved under the player's
        // parent.
        if (CameraManager.TopDownMode && EntityManager.MainPlayerTransform) {
            // A new empty object takes the camera's old place and rotation, so the view objects
            // moved below stay where the first-person camera was.
            Transform preCameraTransform = new GameObject().transform;
            preCameraTransform.SetParent(CameraTransform.parent);
            preCameraTransform.localPosition = CameraTransform.localPosition;
            preCameraTransform.localRotation = normalRotation;

            // The flipped view keeps the inspector offset; the unflipped view overwrites the
            // offset as well as the rotation.
            if (!CameraManager.TopDownFlippedCam) {
                topDownRotation = Quaternion.Euler(77.0f, 0.0f, 0.0f);
                topDownCameraOffset = new Vector3(0, 10.0f, -2.0f);
            } else {
                topDownRotation = Quaternion.Euler(77.0f, 180.0f, 0.0f);
            }


            topDownListenerComponent = CameraTransform.GetComponentInChildren<AudioListener>();
            if (topDownListenerComponent) {
                // Detached to the scene root with worldPositionStays false, so its rotation below
                // is set in world terms.
                topDownListenerComponent.transform.SetParent(null, false);
                if (CameraManager.TopDownFlippedCam) {
                    topDownListenerComponent.transform.localRotation = Quaternion.Euler(0, 180.0f, 0);
                } else {
                    topDownListenerComponent.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
            }

            // Moves every child except a HighlightCamera one under the holder object.
            for (int i = 0; i < CameraTransform.childCount; i++) {
                Transform child = CameraTransform.GetChild(i);
                if (!child.GetComponent<HighlightCamera>())
                {
                    child.SetParent(preCameraTransform, true);
                    // Reparenting removes the child from this camera's list, so the index steps
                    // back to reach the next child now at the same slot.
                    i--;
                }
            }
            // Sharing the player's parent lets LateUpdate place the camera with local positions as
            // player position plus offset.
            CameraTransform.SetParent(EntityManager.MainPlayerTransform.parent);
            GetComponent<Camera>().useOcclusionCulling = false;

        }

        // Waits one frame before handing vignette and aberration control to the controller and
        // setting up fog.
        yield return null;

        if (postController) {
            postController.controlVignette = true;
            postController.controlChromaticAberration = true;
        }

        // Levels with levelControlledFog set their own fog; otherwise height fog is enabled only
        // when heightFog is non-zero.
        if (LevelSetup.Instance && !LevelSetup.Instance.levelControlledFog) {
            SetupGlobalFog(LevelSetup.Instance.useGlobalFog, true, LevelSetup.Instance.heightFog != 0f, LevelSetup.Instance.heightFog);
        }
    }

    /// <summary>
    /// Builds and applies a frame with the pause layer at zero outside LateUpdate; the next
    /// LateUpdate sets the contribution again from GameManager.Paused.
    /// </summary>
    public void NoPauseScreenEffectForFrame()
    {
        postProfileLayerPauseScreen.contribution = 0.0f;
        ConstructPostProcessingForFrame();
        ApplyPostProcessingLayers();
    }

    /// <summary>
    /// Runs after gameplay updates so all effect amounts set this frame are blended; nothing here
    /// runs until a GameManager instance exists.
    /// </summary>
    void LateUpdate()
    {
        JALVIRIOSoundManager.LastListenerLocation = transform.position;

        if (GameManager.Instance) {
            // The pause layer is fully on or off; it has order 20, so it blends after every other
            // layer.
            postProfileLayerPauseScreen.contribution = GameManager.Paused ? 1.0f : 0.0f;
            if (postProfilePauseScreenNew) {
                if (GameManager.Paused) {
                    postProfilePauseScreenNew.enabled = true;
                }
                else {
                    postProfilePauseScreenNew.enabled = false;
                }
            }

            // Must come before the pulse below, which raises values in the freshly built snapshot,
            // and before ApplyPostProcessingLayers, which writes it out.
            ConstructPostProcessingForFrame();

            // Once the player is dead or the level is won, shake, snap, top-down placement and the
            // pulse stop, but the built layers are still applied.
            if (!GameManager.DeadOrWon && !GameManager.IsDead) {

                if (!CameraManager.TopDownMode) {
                    // Shake counts down in unscaled time so it keeps running while time is slowed
                    // or paused; the snap below uses scaled time.
                    if (CameraShakeTime > 0.0f && AllowCameraShake) {
                        // The camera gets a new random x and y offset within the intensities each
                        // frame; when the timer reaches zero the position returns to x and y zero.
                        CameraShakeTime -= Time.unscaledDeltaTime;
                        if (CameraShakeTime <= 0.0f) {
                            offset.x = 0.0f;
                            offset.y = 0.0f;
                        }
                        else {
                            offset.x = UnityEngine.Random.Range(-CameraShakeIntensityX, CameraShakeIntensityX);
                            offset.y = UnityEngine.Random.Range(-CameraShakeIntensityY, CameraShakeIntensityY);
                        }
                        transform.localPosition = offset;
                    }
                    else {
                        // Clearing here means the max-merge in Shake starts fresh for the next
                        // shake once the timer has run out.
                        CameraShakeIntensityX = 0.0f;
                        CameraShakeIntensityY = 0.0f;
                    }

                    if (CameraSnapTime > 0.0f) {
                        // Example: CameraSnapTime 1.5 runs out after 0.5 seconds of scaled time.
                        CameraSnapTime -= Time.deltaTime * 3.0f;
                        if (CameraSnapTime <= 0.0f) {
                            CameraSnapTime = 0.0f;
                            CameraTransform.localRotation = normalRotation;
                        }
                        else {
                            // Easing factor 1 - (1 - t)^2: t = 1.5 gives 0.75, t = 1 gives 1, t =
                            // 0.5 gives 0.75, t near 0 gives nearly 0; Slerp clamps it to 0..1.
                            CameraTransform.localRotation = Quaternion.Slerp(normalRotation, snappedRotation, 1.0f - Mathf.Pow(1.0f - CameraSnapTime, 2.0f));
                        }
                    }
                }
                else {
                    // User-generated levels sample the ceiling above the player to pick the clip
                    // height; built levels use the fixed values further down.
                    if (GameManager.IsUGC && !GameManager.DeadOrWon && EntityManager.MainPlayerTransform) {
                        float maxHitDistance = 5.0f;
                        float averageHit = 0.0f;
                        // The centre ray is capped at 5 units and its distance becomes the cap for
                        // the rings.
                        maxHitDistance = TopDownRaycastTest(0.0f, 0.0f, maxHitDistance);
                        averageHit += maxHitDistance;

                        // 3 rings of 8 rays at radii 0.5, 1.0 and 1.5; each hit shorter than the
                        // cap lowers the cap, so later rays are shorter.
                        for (int i = 0; i < 3; i++) {
                            for (int j = 0; j < 8; j++) {
                                // Ring ray angles are j times 1.2732395 radians.
                                float xc = Mathf.Sin(j * 1.2732395f) * (0.5f * (i + 1));
                                float zc = Mathf.Cos(j * 1.2732395f) * (0.5f * (i + 1));
                                float hit = TopDownRaycastTest(xc, zc, maxHitDistance);
                                if (hit < maxHitDistance) {
                                    maxHitDistance = hit;
                                }
                                averageHit += hit;
                            }
                        }
                        // 1 + 24 = 25 samples, so multiplying by 0.04 gives their mean; with
                        // nothing overhead every sample is 5 and the mean is 5.
                        averageHit *= (0.04f);
                        // Example: a mean of 5 gives 5 * 0.5 + 1 = 3.5 units above the player.
                        float newOffset = averageHit * 0.5f + 1.0f;

                        // Changes of 0.1 or less leave the target as it is, so small differences
                        // between frames do not move the clip height.
                        if (PrideTor.Difference(desiredUGCTopDownCameraClipOffset, newOffset) > 0.1f) {
                            desiredUGCTopDownCameraClipOffset = newOffset;
                        }
                        // Moves the height toward the target by a factor of ten times the frame
                        // time.
                        topDownCameraClipOffset = Mathf.Lerp(topDownCameraClipOffset, desiredUGCTopDownCameraClipOffset, Time.deltaTime * 10.0f);
                    }


                    if (!GameManager.DeadOrWon) {
                        if (EntityManager.MainPlayerTransform) {
                            // Keeps the camera at a fixed offset from the player without following
                            // the player's rotation.
                            CameraTransform.localPosition = EntityManager.MainPlayerTransform.localPosition + topDownCameraOffset;
                        }
                        CameraTransform.localRotation = topDownRotation;

                        var cam = GetComponent<Camera>();

                        // Read from the camera each frame, modified and written back below.
                        Matrix4x4 projection = cam.projectionMatrix;
                        // Per-level overrides replace the smoothed height every frame; Saloon also
                        // lowers the height cap.
                        if (GameManager.CurrentLevel == "Disco") {
                            topDownCameraClipOffset = 1.6f;
                        }
                        else if (GameManager.CurrentLevel == "Prison") {
                            topDownCameraClipOffset = 1.54f;
                        }
                        else if (GameManager.CurrentLevel == "PirateCove") {
                            topDownCameraClipOffset = 1.5f;
                        }
                        else if (GameManager.CurrentLevel == "Saloon") {
                            topDownCameraClipOffset = 2.9f;
                            maxTopDownCameraClipOffset = 8.1f;
                        }

                        // The plane sits this height above the player, capped at
                        // maxTopDownCameraClipOffset; with Saloon values a player at y 6 gives
                        // 8.9, capped to 8.1.
                        Vector3 clipOffset = EntityManager.MainPlayerTransform.localPosition + new Vector3(0.0f, topDownCameraClipOffset, 0.0f);
                        clipOffset.y = Mathf.Min(clipOffset.y, maxTopDownCameraClipOffset);

                        // Builds a downward-facing plane through that point and folds it into the
                        // projection matrix by reference before assigning it back.
                        Vector4 projectionSpace = CameraManager.CameraSpacePlane(cam, clipOffset, Vector3.down, 1.0f, 0.07f);
                        CameraManager.CalculateObliqueMatrix(ref projection, projectionSpace);
                        cam.projectionMatrix = projection;

                        // Places the listener one unit from the player toward the camera, so sound
                        // comes from close to the player while keeping the view direction.
                        if (EntityManager.MainPlayerTransform && topDownListenerComponent) {
                            Vector3 norm = (transform.position - EntityManager.MainPlayerTransform.position).normalized;
                            topDownListenerComponent.transform.position = EntityManager.MainPlayerTransform.position + norm;
                        }

                    }
                    else {
                        // Here the listener follows the camera's position and rotation.
                        if (topDownListenerComponent) {
                            topDownListenerComponent.transform.position = transform.position;
                            topDownListenerComponent.transform.rotation = transform.rotation;
                        }
                    }
                }

                // This fires cache misses as it modifies dozens of values on a dirty ass profile...
                if (postController && CameraVignetteTime > 0.0f) {
                    // The pulse counts down only while postController exists and the player is not
                    // dead or won.
                    CameraVignetteTime -= Time.deltaTime;

                    if (CameraVignetteTime > 0.0f) {
                        // Example: a 2 second pulse with 0.5 seconds left gives blend 0.25, so the
                        // target is a quarter of the way from the layered value to the pulse
                        // amount.
                        float blend = CameraVignetteTime * CameraVignetteRCP;
                        float newMaxVignetteIntensity = Mathf.Lerp(workingPostLayerSettings.vignetteIntensity, CameraVignetteBlurAmount, blend);
                        float newMaxAberrationAmount = Mathf.Lerp(workingPostLayerSettings.chromaticAberrationIntensity, CameraAberrationAmount, blend);

                        // Only raises the values, so a pulse weaker than the current layered
                        // vignette or aberration has no effect.
                        if (workingPostLayerSettings.vignetteIntensity < newMaxVignetteIntensity) {
                            workingPostLayerSettings.vignetteIntensity = newMaxVignetteIntensity;
                        }

                        if (workingPostLayerSettings.chromaticAberrationIntensity < newMaxAberrationAmount) {
                            workingPostLayerSettings.chromaticAberrationIntensity = newMaxAberrationAmount;
                        }
                    }
                }
            }

            // Also runs while dead or won, so layer changes still reach the controller.
            ApplyPostProcessingLayers();
        }
    }

    /// <summary>
    /// Casts up from above the player at an x/z offset, returning the hit distance or currentMax
    /// when nothing is hit within that length.
    /// </summary>
    float TopDownRaycastTest(float xOffset, float zOffset, float currentMax)
    {
        float returnHit = currentMax;
        RaycastHit hit;
        // Uses the player's local position as a world position, consistent with the camera sharing
        // the player's parent.
        if (Physics.Raycast(EntityManager.MainPlayerTransform.localPosition + new Vector3(xOffset, TopDownRaycastStart, zOffset),
                        Vector3.up, out hit, currentMax, LayerManager.StaticAndDynamicDefaultAndDoorMask)) {
            returnHit = hit.distance;
        }
        return returnHit;
    }

    /// <summary>
    /// Static values updated by the settings handlers.
    /// </summary>
    public static float Brightness = 1.0f;
    public static float BrightnessHandheld = 1.0f;
    /// <summary>
    /// Fog height and height flag are only changed when setHeightFog is true; otherwise only
    /// enabled is changed.
    /// </summary>
    public void SetupGlobalFog(bool on, bool setHeightFog = false, bool heightFog = false, float height = 0f)
    {
        SSMSGlobalFog fog = GetComponent<SSMSGlobalFog>();
        fog.enabled = on;
        if (setHeightFog) {
            fog.heightFog = heightFog;
            fog.height = height;
        }
    }

    /// <summary>
    /// Builds the frame's snapshot: resets it from the default profile and blends layers in
    /// ascending order, so higher orders override lower ones.
    /// </summary>
    public void ConstructPostProcessingForFrame()
    {
        // postProfileDefault is dereferenced here, so this must not run while it is null, such as
        // after OnDisable destroyed the owned clone.
        workingPostLayerSettings.From(postProfileDefault);
        int layerOrder = 0;
        int layersCompleted = 0;
        int layerCount = postProcessingLayers.Count;
        // Each pass scans the whole list for one order; with 13 layers and orders up to 20 this is
        // at most 21 scans of 13 entries.
        while (layersCompleted < layerCount) {
            for (int layerIndex = 0; layerIndex < layerCount; layerIndex++) {
                var layer = postProcessingLayers[layerIndex];
                if (layer.layer == layerOrder) {

                    // Layers at zero or below are skipped but still counted, so the loop can stop
                    // once every layer's order has been reached.
                    if (layer.contribution > 0.0f) {
                        workingPostLayerSettings.Blend(layer);
                    }

                    // AddPostProcessingLayer keeps orders in 0..20, so every layer is counted
                    // before the order limit is reached.
                    layersCompleted++;
                }
            }

            layerOrder++;
            // Stops scanning once every order up to the maximum has been checked.
            if (layerOrder > MaxPostProcessingLayer) {
                break;
            }
        }
    }

    /// <summary>
    /// Pushes the snapshot to the controller; call after ConstructPostProcessingForFrame.
    /// </summary>
    public void ApplyPostProcessingLayers()
    {
        workingPostLayerSettings.ApplyIfChanged(postController);
    }
    
    /// <summary>
    /// Zeroes eight of the effects; speed, dash, teleport and raise dead are left as they are.
    /// </summary>
    public void DisablePowerEffects()
    {
        SetBerserkEffectAmount(0.0f);
        SetShockEffectAmount(0.0f);
        SetSmiteEffectAmount(0.0f);
        SetEnemyKillEffectAmount(0.0f);
        SetShockwaveEffectAmount(0.0f);
        SetSlowTimeEffectAmount(0.0f);
        SetChaosEffectAmount(0.0f);
        SetRestorationEffectAmount(0.0f);
    }

    /// <summary>
    /// Sets both the layer contribution and the v2 volume weight; the volume field must be
    /// assigned, or the second line throws.
    /// </summary>
    public void SetBerserkEffectAmount(float intensity)
    {
        postProfileLayerBerserk.contribution = intensity;
        postProfileBerserkNew.weight = intensity;
    }
    
    public void SetShockEffectAmount(float intensity)
    {
        postProfileLayerShock.contribution = intensity;
        postProfileShockNew.weight = intensity;
    }

    public void SetSmiteEffectAmount(float intensity)
    {
        postProfileLayerSmite.contribution = intensity;
        postProfileSmiteNew.weight = intensity;
    }

    public void SetChaosEffectAmount(float intensity)
    {
        postProfileLayerChaos.contribution = intensity;
        postProfileChaosNew.weight = intensity;
    }

    public void SetRestorationEffectAmount(float intensity)
    {
        postProfileLayerRestoration.contribution = intensity;
        postProfileRestorationNew.weight = intensity;
    }

    public void SetSpeedEffectAmount(float intensity)
    {
        postProfileLayerSpeed.contribution = intensity;
        postProfileSpeedNew.weight = intensity;
    }

    /// <summary>
    /// Moves both values toward the target at one unit per second of scaled time; going from 0 to 1
    /// takes one second.
    /// </summary>
    public void SmoothSetSpeedEffectAmount(float intensity)
    {
        postProfileLayerSpeed.contribution = Mathf.MoveTowards(postProfileLayerSpeed.contribution, intensity, Time.deltaTime);
        postProfileSpeedNew.weight = Mathf.MoveTowards(postProfileSpeedNew.weight, intensity, Time.deltaTime);
    }

    /// <summary>
    /// Only the layer contribution is set; no v2 volume weight is changed for this effect.
    /// </summary>
    public void SetEnemyKillEffectAmount(float intensity)
    {
        postProfileLayerEnemyKill.contribution = intensity;
    }
    
    public void SetShockwaveEffectAmount(float intensity)
    {
        postProfileLayerShockwave.contribution = intensity;
        postProfileShockwaveNew.weight = intensity;
    }
    
    /// <summary>
    /// Like enemy kill, only the layer contribution is set.
    /// </summary>
    public void SetSlowTimeEffectAmount(float intensity)
    {
        postProfileLayerSlowTime.contribution = intensity;
    }

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable; the static Snap methods dereference it, so they
    /// need an enabled instance.
    /// </summary>
    public static Transform CameraTransform;
    /// <summary>
    /// The enabled component, cleared in OnDisable.
    /// </summary>
    public static CameraEffects Instance;
}
