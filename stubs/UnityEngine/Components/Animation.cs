// Stand-in for the Unity engine's animation (UnityEngine.Animator, AnimatorStateInfo, Animation, AnimationState,
// AnimationClip, AnimationEvent, RuntimeAnimatorController, StateMachineBehaviour and the enums): parameters and the
// state last played on each layer are held; there is no clip data, so a state runs one second per loop and poses nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6, Spine = 7, Chest = 8,
        Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16,
        LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21, RightEye = 22, Jaw = 23, UpperChest = 54, LastBone = 55,
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        public int shortNameHash => m_Name;
        public int tagHash => m_Tag;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Path; }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip; internal float m_Weight;
        public AnimationClip clip => m_Clip;
        public float weight => m_Weight;
    }

    public partial class RuntimeAnimatorController : Object
    {
    }

    public partial class Animator : Behaviour
    {
        internal struct LayerState { public int state; public float start, weight; }

        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        float localTime;

        // CRC-32 of the UTF-8 name: stable across runs.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized => runtimeAnimatorController != null && gameObject.activeInHierarchy;
        /// <summary>
        /// This counts the layers touched through this API, at least one once a controller is set,
        /// rather than the controller's layers as Unity does.
        /// </summary>
        public int layerCount => runtimeAnimatorController == null ? 0 : Math.Max(1, layers.Count);
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored, so the value is set at once, while Unity eases
        /// toward it.
        /// </summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!layers.TryGetValue(layer, out LayerState s)) layers[layer] = s = new LayerState { weight = layer == 0 ? 1f : 0f, start = Now };
            return s;
        }
        void Store(int layer, LayerState s) => layers[Math.Max(layer, 0)] = s;
        float Now => Time.time + localTime;
        /// <summary>
        /// Any weight is kept, even for layer 0, whose weight Unity always reports as 1.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) { LayerState s = Layer(layerIndex); s.weight = weight; Store(layerIndex, s); }
        public float GetLayerWeight(int layerIndex) => Layer(layerIndex).weight;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            LayerState s = Layer(layer);
            s.state = stateNameHash;
            // Without a time the state restarts even if it is already playing, while Unity then
            // continues it from its current time.
            s.start = Now - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) / Math.Max(Math.Abs(speed), 1e-6f);
            Store(layer, s);
        }
        /// <summary>
        /// The transition duration is ignored, so the state switches at once with no blending.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) => Play(stateHashName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = Layer(layerIndex);
            // The bare state hash also serves as the full path, so IsName matches the short name
            // but not "Layer.State" as it does in Unity, and the tag hash stays 0.
            return new AnimatorStateInfo { m_Name = s.state, m_Path = s.state, m_NormalizedTime = Math.Max(0f, (Now - s.start) * speed), m_Length = 1f, m_Speed = 1f, m_Loop = true };
        }

        // Bones are found by name among the children, as there is no avatar.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString().ToLowerInvariant();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (t.name.Replace(" ", "").Replace("_", "").ToLowerInvariant().EndsWith(bone)) return t;
            return null;
        }

        public void Update(float deltaTime) => localTime += deltaTime;
        public void Rebind()
        {
            floats.Clear(); ints.Clear(); bools.Clear(); triggers.Clear(); layers.Clear();
        }
    }


    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public sealed partial class AnimationEvent
    {
        internal AnimationState m_State;
        internal AnimatorClipInfo m_ClipInfo;
        public bool isFiredByLegacy => m_State != null;
        public AnimatorClipInfo animatorClipInfo => m_ClipInfo;
    }

    public sealed partial class AnimationState
    {
        internal float start;
        internal Animation owner;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length => clip != null ? clip.length : 1f;
        /// <summary>
        /// Time is rebuilt from the current speed, so changing speed rescales the time already
        /// elapsed. For example, 2 s after start at speed 1, setting speed to 2 makes time read 4,
        /// while Unity only speeds up what follows.
        /// </summary>
        public float time { get => enabled ? (Time.time - start) * speed : 0f; set { start = Time.time - value / Math.Max(Math.Abs(speed), 1e-6f); } }
        public float normalizedTime { get => time / length; set => time = value * length; }
        public float normalizedSpeed { get => speed / length; set => speed = value * length; }
    }

    // Legacy animation: one state per clip name, made when first asked for.
    public partial class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                // An unknown name gets a new state holding an empty clip of that name, while Unity
                // returns null.
                if (!states.TryGetValue(name, out AnimationState s))
                    states[name] = s = new AnimationState { name = name, clip = new AnimationClip { name = name }, wrapMode = wrapMode, owner = this };
                else if (s.owner != this) // a copy made by Instantiate gets its own states
                    states[name] = s = new AnimationState { name = name, clip = s.clip, wrapMode = s.wrapMode, speed = s.speed, layer = s.layer, blendMode = s.blendMode, owner = this };
                return s;
            }
        }
        public IEnumerator GetEnumerator() => new List<AnimationState>(states.Values).GetEnumerator();

        bool Running(AnimationState s) => s.enabled && (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever || s.time < s.length);
        public bool isPlaying { get { foreach (AnimationState s in states.Values) if (Running(s)) return true; return false; } }
        public bool IsPlaying(string name) => states.TryGetValue(name, out AnimationState s) && Running(s);

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = this[animation];
            foreach (AnimationState o in states.Values) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.weight = 0f; }
            s.enabled = true; s.weight = 1f; s.time = 0f;
            // This is always true, even for a name with no clip, while Unity returns false.
            return true;
        }
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation, mode);
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = this[animation]; if (!s.enabled) s.time = 0f; s.enabled = true; s.weight = targetWeight; }
        public void Stop() { foreach (AnimationState s in states.Values) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { if (states.TryGetValue(name, out AnimationState s)) { s.enabled = false; s.time = 0f; } }
    }
}
