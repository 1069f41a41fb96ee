// Stand-in for the post-processing stacks v1 (UnityEngine.PostProcessing) and v2 (UnityEngine.Rendering.PostProcessing) as the game's modified copies expose them: profiles, volumes and controllers that hold their values, written from the game's calls. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public abstract partial class PostProcessingModel
    {
        public bool enabled;
    }

    [Serializable]
    public partial class BloomModel : PostProcessingModel
    {
        [Serializable] public struct BloomSettings { public float intensity; public float threshold; }
        [Serializable] public struct Settings { public BloomSettings bloom; }
        /// <summary>
        /// Starts all zero here. In post-processing stack v1, a new model's settings start from
        /// that effect's default settings.
        /// </summary>
        public Settings settings;
    }

    [Serializable]
    public partial class ColorGradingModel : PostProcessingModel
    {
        [Serializable] public struct BasicSettings { public float postExposure, temperature, tint, hueShift, saturation, contrast; }
        [Serializable] public struct LogWheelsSettings { public Color slope, power, offset; }
        [Serializable] public struct LinearWheelsSettings { public Color lift, gamma, gain; }
        [Serializable] public struct ColorWheelsSettings { public LogWheelsSettings log; public LinearWheelsSettings linear; }
        [Serializable] public struct ChannelMixerSettings { public Vector3 red, green, blue; }
        [Serializable]
        public struct Settings
        {
            public BasicSettings basic;
            public ColorWheelsSettings colorWheels;
            public ChannelMixerSettings channelMixer;
        }
        public Settings settings;
    }

    [Serializable]
    public partial class VignetteModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public Color color; public float intensity; }
        public Settings settings;
    }

    [Serializable]
    public partial class ChromaticAberrationModel : PostProcessingModel
    {
        [Serializable] public struct Settings { public float intensity; }
        public Settings settings;
    }

    [Serializable]
    public partial class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }
        [Serializable] public struct Settings { public Method method; }
        public Settings settings;
    }

    public partial class PostProcessingProfile : ScriptableObject
    {
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
        public AntialiasingModel antialiasing = new AntialiasingModel();
    }

    public partial class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}

namespace UnityEngine.PostProcessing.Utilities
{
    // Holds the values the game drives each frame; Init and ChangeProfile read them from the profile.
    public partial class PostProcessingController : MonoBehaviour
    {
        [Serializable]
        public struct ColorGradingValues
        {
            public ColorGradingModel.BasicSettings basic;
            public ColorGradingModel.ColorWheelsSettings colorWheels;
            public ColorGradingModel.ChannelMixerSettings channelMixer;
            public bool changed;
        }

        public bool controlAntialiasing, controlBloom, controlChromaticAberration, controlColorGrading, controlGrain,
            controlMotionBlur, controlScreenSpaceReflection, controlUserLut, controlVignette;
        public bool enableAntialiasing, enableBloom, enableChromaticAberration, enableColorGrading, enableGrain,
            enableMotionBlur, enableScreenSpaceReflection, enableUserLut, enableVignette;

        public AntialiasingModel.Settings antialiasing;
        public BloomModel.Settings bloom;
        public ChromaticAberrationModel.Settings chromaticAberration;
        public ColorGradingValues colorGrading;
        public VignetteModel.Settings vignette;

        public void Init()
        {
            var behaviour = GetComponent<PostProcessingBehaviour>();
            if (behaviour != null && behaviour.profile != null) ReadProfile(behaviour.profile);
        }

        // Answers whether the behaviour's profile was a different one.
        public bool ChangeProfile(PostProcessingProfile profile)
        {
            var behaviour = GetComponent<PostProcessingBehaviour>();
            bool changed = behaviour != null && behaviour.profile != profile;
            if (behaviour != null) behaviour.profile = profile;
            if (profile != null) ReadProfile(profile);
            return changed;
        }

        void ReadProfile(PostProcessingProfile p)
        {
            antialiasing = p.antialiasing.settings;
            bloom = p.bloom.settings;
            chromaticAberration = p.chromaticAberration.settings;
            vignette = p.vignette.settings;
            colorGrading.basic = p.colorGrading.settings.basic;
            colorGrading.colorWheels = p.colorGrading.settings.colorWheels;
            colorGrading.channelMixer = p.colorGrading.settings.channelMixer;
            colorGrading.changed = true;
        }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract partial class ParameterOverride
    {
        public bool overrideState;
        internal ParameterOverride Clone() => (ParameterOverride)MemberwiseClone();
    }

    [Serializable]
    public partial class ParameterOverride<T> : ParameterOverride
    {
        public T value;
    }

    [Serializable] public sealed partial class BoolParameter : ParameterOverride<bool> { }

    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();

        internal PostProcessEffectSettings Copy()
        {
            var copy = (PostProcessEffectSettings)Activator.CreateInstance(GetType());
            copy.name = name;
            foreach (var f in GetType().GetFields())
            {
                var v = f.GetValue(this);
                f.SetValue(copy, v is ParameterOverride p ? p.Clone() : v);
            }
            return copy;
        }
    }

    [Serializable] public sealed partial class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed partial class MotionBlur : PostProcessEffectSettings { }
    [Serializable] public sealed partial class ScreenSpaceReflections : PostProcessEffectSettings { }

    // The game's own bloom effect, part of its modified copy of the stack.
    [Serializable]
    public sealed partial class ComputeBloom : PostProcessEffectSettings
    {
        public BoolParameter HighQualityBloom = new BoolParameter();
    }

    public partial class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (var s in settings) if (s is T t) return t;
            return null;
        }
    }

    public partial class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        /// <summary>
        /// Weight, priority and isGlobal are only stored, and no volumes are blended here. In
        /// post-processing stack v2, these values decide how the volumes' profiles are blended for
        /// each layer.
        /// </summary>
        public float weight = 1f;
        public float priority;
        PostProcessProfile instance;

        // Reading profile makes (once) an own copy of the shared profile, which the caller then owns.
        public PostProcessProfile profile
        {
            get
            {
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                    {
                        instance.name = sharedProfile.name;
                        foreach (var s in sharedProfile.settings) instance.settings.Add(s.Copy());
                    }
                }
                return instance;
            }
            set => instance = value;
        }
    }

    public partial class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        [Serializable]
        public sealed partial class Fog { public bool enabled = true; public bool excludeSkybox = true; }

        // A brightness offset that the game's modified copy of the stack adds.
        public static float BrighnessMod;

        public Antialiasing antialiasingMode = Antialiasing.None;
        public Fog fog = new Fog();
    }

    public sealed partial class PostProcessManager
    {
        static PostProcessManager s_Instance;
        public static PostProcessManager instance => s_Instance ??= new PostProcessManager();

        // In the game's modified copy this re-evaluates the volumes; there is nothing to re-evaluate here.
        public void RedoZero() { }
    }
}
