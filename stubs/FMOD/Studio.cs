// Stand-in for FMOD Studio (namespaces FMOD.Studio and FMODUnity): no banks and no audio. Every event
// path resolves to a description, instances keep their parameters, volume, pause, 3D attributes and
// playback state, and calls answer RESULT.OK.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum LOADING_STATE { UNLOADING, UNLOADED, LOADING, LOADED, ERROR }

    public partial struct PARAMETER_ID { public uint data1, data2; }
    public partial struct PARAMETER_DESCRIPTION { public string name; public PARAMETER_ID id; }

    internal sealed class DescriptionState { public string path; public Guid guid; public bool sampleLoaded; }
    internal sealed class InstanceState
    {
        public EventDescription description;
        public Dictionary<uint, float> parameters = new Dictionary<uint, float>();
        public float volume = 1f;
        public bool paused, released;
        public ATTRIBUTES_3D attributes;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public ChannelGroup group;
        public Transform attachedTo;
    }
    internal sealed class BusState { public float volume = 1f; public bool paused; public ChannelGroup group; }

    // Names, paths and GUIDs known so far (there are no banks: every name is known once asked for).
    internal static class StudioNames
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, uint> parameterIds = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<Guid, IntPtr> descriptions = new Dictionary<Guid, IntPtr>();
        static readonly Dictionary<string, IntPtr> buses = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<uint, float> globalParameters = new Dictionary<uint, float>();

        public static PARAMETER_ID Parameter(string name)
        {
            lock (gate)
            {
                // Any new name gets the next id counting from 1, with data1 equal to data2; FMOD
                // instead returns ERR_EVENT_NOTFOUND for a parameter that no loaded bank defines
                // and uses the ids stored in the banks.
                if (!parameterIds.TryGetValue(name, out uint id)) parameterIds[name] = id = (uint)parameterIds.Count + 1;
                return new PARAMETER_ID { data1 = id, data2 = id };
            }
        }

        /// <summary>
        /// In FMOD Studio, GUIDs come from the banks; here the GUID is an MD5 hash of the
        /// lowercased path, so a GUID taken from a bank or given as braced text finds a different
        /// description from its path.
        /// </summary>
        public static Guid PathToGuid(string path) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path.ToLowerInvariant())));

        public static EventDescription Description(Guid guid, string path)
        {
            lock (gate)
            {
                if (!descriptions.TryGetValue(guid, out IntPtr h))
                    descriptions[guid] = h = FmodHandles.Add(new DescriptionState { guid = guid, path = path ?? guid.ToString("B") });
                return new EventDescription { handle = h };
            }
        }

        public static Bus Bus(string path)
        {
            lock (gate)
            {
                if (!buses.TryGetValue(path, out IntPtr h)) buses[path] = h = FmodHandles.Add(new BusState { group = ChannelGroup.Create() });
                return new Bus { handle = h };
            }
        }
    }

    public static partial class Util
    {
        public static RESULT parseID(string idString, out Guid id) => Guid.TryParse(idString, out id) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
    }

    public partial struct System
    {
        public IntPtr handle;
        internal static System Create() => new System { handle = FmodHandles.Add(new object()) };
        public bool isValid() => FmodHandles.Get<object>(handle) != null;
        public RESULT flushCommands() => isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        public RESULT lookupID(string path, out Guid id)
        {
            id = Guid.Empty;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_EVENT_NOTFOUND;
            id = StudioNames.PathToGuid(path);
            StudioNames.Description(id, path);
            return RESULT.OK;
        }

        public RESULT getBus(string path, out Bus bus)
        {
            bus = default;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_EVENT_NOTFOUND;
            bus = StudioNames.Bus(path);
            return RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_EVENT_NOTFOUND;
            parameter = new PARAMETER_DESCRIPTION { name = name, id = StudioNames.Parameter(name) };
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            if (id.data1 == 0) return RESULT.ERR_INVALID_PARAM;
            lock (StudioNames.globalParameters) StudioNames.globalParameters[id.data1] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            value = 0f;
            if (id.data1 == 0) return RESULT.ERR_INVALID_PARAM;
            lock (StudioNames.globalParameters) StudioNames.globalParameters.TryGetValue(id.data1, out value);
            return RESULT.OK;
        }
    }

    public partial struct EventDescription
    {
        public IntPtr handle;
        DescriptionState State => FmodHandles.Get<DescriptionState>(handle);
        public bool isValid() => State != null;

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (State == null) return RESULT.ERR_INVALID_HANDLE;
            instance.handle = FmodHandles.Add(new InstanceState { description = this });
            return RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (State == null) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_EVENT_NOTFOUND;
            parameter = new PARAMETER_DESCRIPTION { name = name, id = StudioNames.Parameter(name) };
            return RESULT.OK;
        }

        // No bank data: the length is unknown (0 ms), which the callers treat as "not known".
        public RESULT getLength(out int length) { length = 0; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }

        /// <summary>
        /// Every event counts as 3D here unless its path starts with snapshot:, while FMOD reads
        /// this from the event's data, so 2D events also report true.
        /// </summary>
        public RESULT is3D(out bool is3D)
        {
            DescriptionState d = State;
            is3D = d != null && !d.path.StartsWith("snapshot:", StringComparison.OrdinalIgnoreCase);
            return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getPath(out string path) { path = State?.path; return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT getID(out Guid id) { id = State?.guid ?? Guid.Empty; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }

        public RESULT loadSampleData() { DescriptionState d = State; if (d == null) return RESULT.ERR_INVALID_HANDLE; d.sampleLoaded = true; return RESULT.OK; }

        public RESULT getSampleLoadingState(out LOADING_STATE state)
        {
            DescriptionState d = State;
            state = d != null && d.sampleLoaded ? LOADING_STATE.LOADED : LOADING_STATE.UNLOADED;
            return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public partial struct EventInstance
    {
        public IntPtr handle;
        InstanceState State => FmodHandles.Get<InstanceState>(handle);
        public bool isValid() => State != null;
        public void clearHandle() => handle = IntPtr.Zero;

        /// <summary>
        /// The state jumps straight to PLAYING and stays there; in FMOD an event passes through
        /// STARTING and stops by itself when it ends.
        /// </summary>
        public RESULT start() { InstanceState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.state = PLAYBACK_STATE.PLAYING; return RESULT.OK; }

        /// <summary>
        /// The mode is ignored and the state goes straight to STOPPED; in FMOD, ALLOWFADEOUT passes
        /// through STOPPING first.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            InstanceState s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.state = PLAYBACK_STATE.STOPPED;
            if (s.released) FmodHandles.Remove(handle);
            return RESULT.OK;
        }

        // Freed at once when stopped, otherwise when it is stopped (nothing ends on its own).
        public RESULT release()
        {
            InstanceState s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.released = true;
            if (s.state == PLAYBACK_STATE.STOPPED) FmodHandles.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description) { description = State?.description ?? default; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT getPlaybackState(out PLAYBACK_STATE state) { state = State?.state ?? PLAYBACK_STATE.STOPPED; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            InstanceState s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (id.data1 == 0) return RESULT.ERR_INVALID_PARAM;
            s.parameters[id.data1] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            value = 0f;
            InstanceState s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (id.data1 == 0) return RESULT.ERR_INVALID_PARAM;
            s.parameters.TryGetValue(id.data1, out value);
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) =>
            string.IsNullOrEmpty(name) ? RESULT.ERR_EVENT_NOTFOUND : setParameterByID(StudioNames.Parameter(name), value);
        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            return string.IsNullOrEmpty(name) ? RESULT.ERR_EVENT_NOTFOUND : getParameterByID(StudioNames.Parameter(name), out value);
        }

        public RESULT setPaused(bool paused) { InstanceState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.paused = paused; return RESULT.OK; }
        public RESULT getPaused(out bool paused) { paused = State?.paused ?? false; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT setVolume(float volume) { InstanceState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = State?.volume ?? 0f; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { InstanceState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.attributes = attributes; return RESULT.OK; }
        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes) { attributes = State?.attributes ?? default; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            group = default;
            InstanceState s = State;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (s.group.handle == IntPtr.Zero) s.group = ChannelGroup.Create();
            group = s.group;
            return RESULT.OK;
        }

        internal void Attach(Transform transform) { InstanceState s = State; if (s != null) s.attachedTo = transform; }
    }

    public partial struct Bus
    {
        public IntPtr handle;
        BusState State => FmodHandles.Get<BusState>(handle);
        public bool isValid() => State != null;
        public RESULT setVolume(float volume) { BusState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = State?.volume ?? 0f; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT setPaused(bool paused) { BusState s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE; s.paused = paused; return RESULT.OK; }
        public RESULT getPaused(out bool paused) { paused = State?.paused ?? false; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        /// <summary>
        /// No instance is stopped: events routed through the bus keep their playback state, unlike
        /// FMOD, which stops them.
        /// </summary>
        public RESULT stopAllEvents(STOP_MODE mode) => State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        public RESULT lockChannelGroup() => State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        public RESULT getChannelGroup(out ChannelGroup group) { group = State?.group ?? default; return State == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }
}

namespace FMODUnity
{
    public static partial class RuntimeManager
    {
        static FMOD.Studio.System studioSystem;
        static FMOD.System coreSystem;
        static readonly List<EventInstance> attached = new List<EventInstance>();

        public static FMOD.Studio.System StudioSystem { get { if (studioSystem.handle == IntPtr.Zero) studioSystem = FMOD.Studio.System.Create(); return studioSystem; } }
        public static FMOD.System CoreSystem { get { if (coreSystem.handle == IntPtr.Zero) coreSystem = FMOD.System.Create(); return coreSystem; } }
        /// <summary>
        /// This is always true, even though no bank is ever loaded.
        /// </summary>
        public static bool HasBanksLoaded => true;

        public static EventDescription GetEventDescription(Guid guid) => guid == Guid.Empty ? default : StudioNames.Description(guid, null);

        /// <summary>
        /// An empty path or an unparsable braced GUID gives a default, invalid description, and
        /// CreateInstance then gives a default instance; FMODUnity's RuntimeManager throws
        /// EventNotFoundException here instead.
        /// </summary>
        public static EventDescription GetEventDescription(string path)
        {
            if (string.IsNullOrEmpty(path)) return default;
            if (path.StartsWith("{")) return Util.parseID(path, out Guid id) == RESULT.OK ? GetEventDescription(id) : default;
            return StudioNames.Description(StudioNames.PathToGuid(path), path);
        }

        public static EventInstance CreateInstance(string path) { GetEventDescription(path).createInstance(out EventInstance instance); return instance; }
        public static EventInstance CreateInstance(Guid guid) { GetEventDescription(guid).createInstance(out EventInstance instance); return instance; }

        public static Bus GetBus(string path) { StudioSystem.getBus(path, out Bus bus); return bus; }

        // Nothing is heard, so a one-shot leaves nothing behind.
        public static void PlayOneShot(Guid guid, Vector3 position = default) { }
        public static void PlayOneShotAttached(Guid guid, GameObject gameObject) { }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody = null) => Attach(instance, transform);
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, VECTOR velocity) => Attach(instance, transform);
        public static void AttachInstanceToGameObjectCalculateVelocity(EventInstance instance, Transform transform) => Attach(instance, transform);

        /// <summary>
        /// Only the transform is recorded: FMODUnity's RuntimeManager copies each attached
        /// transform into the instance's 3D attributes every frame, which never happens here, and
        /// this list keeps instances until ClearAttachedInstances.
        /// </summary>
        static void Attach(EventInstance instance, Transform transform)
        {
            instance.Attach(transform);
            lock (attached) attached.Add(instance);
        }

        public static void ClearAttachedInstances()
        {
            lock (attached)
            {
                foreach (EventInstance i in attached) i.Attach(null);
                attached.Clear();
            }
        }
    }

    public static partial class RuntimeUtils
    {
        static VECTOR V(Vector3 v) => new VECTOR { x = v.x, y = v.y, z = v.z };
        public static ATTRIBUTES_3D To3DAttributes(Vector3 position) =>
            new ATTRIBUTES_3D { position = V(position), forward = V(Vector3.forward), up = V(Vector3.up) };
        public static ATTRIBUTES_3D To3DAttributes(Transform transform) =>
            new ATTRIBUTES_3D { position = V(transform.position), forward = V(transform.forward), up = V(transform.up) };
    }

    public static partial class StudioListener
    {
        public static Vector3 SoundListenerPosition { get; set; }
    }
}
