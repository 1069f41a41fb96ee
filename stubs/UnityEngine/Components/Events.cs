// Stand-in for the Unity engine (UnityEngine.Events and the small namespaces the game imports: Assertions,
// Animations, Playables, Jobs, Rendering.LookDev, Experimental.Rendering, AOT, Unity.Profiling): written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Listeners added at run time; the persistent (editor-set) listeners of a scene are none here. Run-time listeners
    // are kept outside the event's fields, so Instantiate, which copies fields, doesn't hand them to the copy.
    [Serializable]
    public abstract class UnityEventBase
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<UnityEventBase, List<Delegate>> listeners = new();
        public int GetPersistentEventCount() => 0;
        public Object GetPersistentTarget(int index) => null;
        List<Delegate> Calls => listeners.GetValue(this, _ => new List<Delegate>());
        public void RemoveAllListeners() => Calls.Clear();
        protected void Add(Delegate d) { if (d != null) Calls.Add(d); }
        protected void Remove(Delegate d) => Calls.RemoveAll(x => x.Equals(d));
        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Snapshot()) a(arg0, arg1, arg2); }
    }
}

// Namespaces the game only imports.
namespace UnityEngine.Assertions { internal static class AssertionsPlaceholder { } }
namespace UnityEngine.Assertions.Must { internal static class MustPlaceholder { } }
namespace UnityEngine.Animations { internal static class AnimationsPlaceholder { } }
namespace UnityEngine.Playables { internal static class PlayablesPlaceholder { } }
namespace UnityEngine.Jobs { internal static class JobsPlaceholder { } }
namespace UnityEngine.Rendering.LookDev { internal static class LookDevPlaceholder { } }
namespace UnityEngine.Experimental.Rendering { internal static class ExperimentalRenderingPlaceholder { } }

namespace AOT { internal static class AOTPlaceholder { } }

namespace Unity.Profiling
{
    /// <summary>
    /// This stub marker only keeps the name it is given and has no Begin or End, whereas Unity's
    /// ProfilerMarker registers a marker with the profiler so that the code between its Begin and
    /// End shows as a named sample.
    /// </summary>
    public struct ProfilerMarker
    {
        public readonly string name;
        public ProfilerMarker(string name) { this.name = name; }
    }
}
