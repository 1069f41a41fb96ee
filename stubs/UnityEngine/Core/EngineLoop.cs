// Stand-in for the Unity engine's player loop and Time (UnityEngine.Time): runs MonoBehaviour messages, coroutines,
// invokes and destroys frame by frame in the engine's order, with a simulated time step; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Time only reads simulated clocks that RunFrame advances by FrameStep each frame, scaled by
    /// timeScale and capped by maximumDeltaTime. Each frame raises FrameStarting, runs queued
    /// Starts, as many FixedUpdate steps as fit the scaled time, then Update, due invokes,
    /// coroutine resumes, LateUpdate, end-of-frame coroutines, due destroys and a pruning of
    /// destroyed entries. Messages are found by reflection and cached per type and name. Components
    /// are created uninitialized and then given their parameterless constructor. Instantiate copies
    /// a whole object tree and remaps references among the copies.
    /// </summary>
    public static class Time
    {
        internal static float frameTime, frameUnscaledTime, fixedTimeValue, scaledDelta, unscaledDelta, levelLoadTime, realAtFrameStart;
        internal static bool inFixedStep;
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double realClockAtFrameStart;
        public static float time => inFixedStep ? fixedTimeValue : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledTime => frameUnscaledTime;
        public static float unscaledDeltaTime => unscaledDelta;
        /// <summary>
        /// Returns the plain scaled delta here, whereas Unity's smoothDeltaTime is a smoothed
        /// average over recent frames.
        /// </summary>
        public static float smoothDeltaTime => scaledDelta;
        public static float fixedTime => fixedTimeValue;
        /// <summary>
        /// Returns the scaled fixed time here, so it differs from Unity, whose fixedUnscaledTime
        /// ignores timeScale, whenever timeScale is not 1.
        /// </summary>
        public static float fixedUnscaledTime => fixedTimeValue;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount => frameCount;
        /// <summary>
        /// Stored but never read by RunFrame here, whereas in Unity a nonzero value makes each
        /// frame advance time by 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => inFixedStep;
        public static float timeSinceLevelLoad => frameTime - levelLoadTime;
        // Simulated unscaled time at the frame's start plus the real time spent inside the frame.
        public static float realtimeSinceStartup => realAtFrameStart + (float)(clock.Elapsed.TotalSeconds - realClockAtFrameStart);
        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;
    }

    public static class EngineLoop
    {
        // Simulated length of one frame in unscaled seconds.
        public static float FrameStep { get; set; } = 1f / 60f;
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static int fixedSteps;
        // Raised each frame after Time advances, before Start and the updates (scene loads are carried out here).
        internal static event Action FrameStarting;
        internal class InvokeEntry { public MonoBehaviour owner; public string method; public float due, rate; }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDelta = FrameStep;
            Time.scaledDelta = Math.Min(FrameStep, Time.maximumDeltaTime) * Time.timeScale;
            Time.frameUnscaledTime += FrameStep;
            Time.frameTime += Time.scaledDelta;
            Time.realAtFrameStart = Math.Max(Time.frameUnscaledTime, Time.realtimeSinceStartup);
            Time.realClockAtFrameStart = Time.clock.Elapsed.TotalSeconds;

            try { FrameStarting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            RunStarts();
            while (Time.fixedDeltaTime > 0f && Time.fixedTimeValue + Time.fixedDeltaTime <= Time.frameTime + 1e-5f)
            {
                Time.fixedTimeValue += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    fixedSteps++;
                    ResumeCoroutines(Coroutine.Wait.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }
            Broadcast("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            Broadcast("LateUpdate");
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
            Compact();
        }

        // Destroys every object and clears the loop's state; Time starts again at 0.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray()) if (go.transform.parentT == null) DestroyNow(go);
            gameObjects.Clear(); behaviours.Clear(); startQueue.Clear(); coroutines.Clear(); pendingDestroys.Clear(); invokes.Clear();
            Time.frameCount = 0; Time.frameTime = Time.frameUnscaledTime = Time.fixedTimeValue = Time.scaledDelta = Time.unscaledDelta = Time.levelLoadTime = 0f;
            Time.realAtFrameStart = 0f; Time.realClockAtFrameStart = Time.clock.Elapsed.TotalSeconds;
            Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            fixedSteps = 0;
            QuitRequested = false;
            PlayerPrefs.Forget();
        }

        // For a scene load in single mode: destroys the root objects not kept by DontDestroyOnLoad; restarts timeSinceLevelLoad.
        public static void UnloadScene() => Unload(false);
        internal static void UnloadSceneNow() => Unload(true);
        static void Unload(bool now)
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !go.dontDestroyOnLoad) { if (now) DestroyNow(go); else Object.Destroy(go); }
            Time.levelLoadTime = Time.frameTime;
        }

        // Calls the static methods marked [RuntimeInitializeOnLoadMethod] in the given assembly, as the engine does at start.
        public static void RunRuntimeInitializeMethods(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
                        Call(null, m, null);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags InstanceAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo Message(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethods(InstanceAll).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
            return messageCache[(type, name)] = m;
        }

        internal static MethodInfo FindMethod(Type type, string name, object value)
        {
            MethodInfo zero = null, one = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo x in t.GetMethods(InstanceAll))
                {
                    if (x.Name != name || x.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = x.GetParameters();
                    if (ps.Length == 0) zero ??= x;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one ??= x;
                }
            return value != null ? one ?? zero : zero ?? one;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target as Object); return null; }
        }

        internal static void Send(Object target, string message)
        {
            MethodInfo m = Message(target.GetType(), message);
            if (m == null) return;
            object r = Call(target, m, null);
            // Any message that returns an IEnumerator becomes a coroutine here, whereas Unity
            // allows this only for some messages, such as Start, and reports an error for Awake or
            // Update.
            if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, null);
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.onEnabledCalled && Message(mb.GetType(), message) != null && mb.isActiveAndEnabled)
                    Send(mb, message);
        }

        internal static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Send(mb, message);
        }

        // ---- life cycle ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null || go.destroyed) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.transform)) return go.transform;
                if (!(go.transform is RectTransform) && typeof(RectTransform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            Component c = Create(type, go);
            go.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                InitSerializedFields(mb);
                if (go.activeInHierarchy) Activate(mb);
            }
            return c;
        }

        static Component Create(Type type, GameObject go)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.gameObject = go;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) throw new MissingMethodException(type.FullName + " has no parameterless constructor");
            try { ctor.Invoke(c, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return c;
        }

        static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform;
            var t = (Transform)Create(type, go);
            t.localPos = old.localPos; t.localRot = old.localRot; t.localScl = old.localScl;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
            t.parentT = old.parentT;
            foreach (Transform c in old.children) { c.parentT = t; t.children.Add(c); }
            old.children.Clear(); old.parentT = null; old.destroyed = true;
            go.components[0] = t;
            return t;
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabledCalled = true;
                Send(mb, "OnEnable");
                if (!mb.started && !mb.startQueued) { mb.startQueued = true; startQueue.Add(mb); }
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(mb, c => true);
            if (mb.onEnabledCalled)
            {
                mb.onEnabledCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledFlag) Activate(mb);
            else if (mb.onEnabledCalled) { mb.onEnabledCalled = false; Send(mb, "OnDisable"); }
        }

        // Sends Awake/OnEnable or OnDisable to the subtree of go when its activeInHierarchy changed.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now != wasActive) Walk(go, now);
        }

        // The root is walked even when its own flag was just cleared; inactive children were inactive before too.
        static void Walk(GameObject go, bool activate, bool root = true)
        {
            if (go.destroyed || (!root && !go.activeFlag)) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) { if (activate) Activate(mb); else Deactivate(mb); }
            foreach (Transform child in go.transform.children.ToArray()) Walk(child.gameObject, activate, false);
        }

        static void RunStarts()
        {
            for (int round = 0; round < 100 && startQueue.Count > 0; round++)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.due > Time.time) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.rate >= 0f) i.due += Math.Max(i.rate, 1e-4f); else invokes.Remove(i);
                if (!i.owner.gameObject.activeInHierarchy) continue;
                MethodInfo m = FindMethod(i.owner.GetType(), i.method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
            }
        }

        // ---- destruction ----
        static void RunDestroys()
        {
            for (int round = 0; round < 10; round++)
            {
                var due = pendingDestroys.Where(p => p.due <= Time.time).ToList();
                if (due.Count == 0) break;
                pendingDestroys.RemoveAll(p => p.due <= Time.time);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = new List<GameObject>();
                    Collect(go, tree);
                    if (go.activeInHierarchy) Walk(go, false);
                    foreach (GameObject g in tree)
                        foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                            if (!mb.destroyed) { StopCoroutines(mb, c => true); if (mb.awoken) Send(mb, "OnDestroy"); }
                    go.transform.parentT?.children.Remove(go.transform);
                    go.transform.parentT = null;
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g.components) c.destroyed = true;
                        g.destroyed = true;
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        Deactivate(m);
                        if (m.awoken) Send(m, "OnDestroy");
                    }
                    c.gameObject?.components.Remove(c);
                    c.destroyed = true;
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.transform.children) Collect(c.gameObject, into);
        }

        // Destroyed entries are skipped where met and dropped from the lists once a frame.
        static void Compact()
        {
            gameObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            invokes.RemoveAll(i => i.owner.destroyed);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine w in c.waiters.ToArray()) if (!w.done) Step(w);
            c.waiters.Clear();
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0 || c.owner.destroyed) { Finish(c); return; }
                IEnumerator e = c.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, c.owner); Finish(c); return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); continue; }
                object y = e.Current;
                c.waitFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: c.wait = Coroutine.Wait.Seconds; c.waitUntil = Time.time + w.seconds; return;
                    case WaitForFixedUpdate _: c.wait = Coroutine.Wait.Fixed; c.waitFrame = fixedSteps; return;
                    case WaitForEndOfFrame _: c.wait = Coroutine.Wait.EndOfFrame; return;
                    case Coroutine child:
                        if (child.done || child == c) continue;
                        c.wait = Coroutine.Wait.Child; child.waiters.Add(c); return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.wait = Coroutine.Wait.Async; c.waitOp = op; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: c.wait = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void ResumeCoroutines(Coroutine.Wait point)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                bool go = point switch
                {
                    Coroutine.Wait.Fixed => c.wait == Coroutine.Wait.Fixed && fixedSteps > c.waitFrame,
                    Coroutine.Wait.EndOfFrame => c.wait == Coroutine.Wait.EndOfFrame,
                    _ => Time.frameCount > c.waitFrame && (c.wait == Coroutine.Wait.Frame
                        || (c.wait == Coroutine.Wait.Seconds && Time.time >= c.waitUntil)
                        || (c.wait == Coroutine.Wait.Async && c.waitOp.isDone)),
                };
                if (go) Step(c);
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool setWorld, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
                else if (pair.Key is Transform st) CopyFields(st, pair.Value, map, typeof(Transform));
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.Attach(parent);
            if (setWorld) { copy.transform.position = position; copy.transform.rotation = rotation; }
            foreach (Object o in map.Values) if (o is MonoBehaviour mb) InitSerializedFields(mb);
            if (copy.activeInHierarchy) Walk(copy, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            Transform st = src.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            var go = new GameObject(src.name, t) { activeFlag = src.activeFlag, layer = src.layer, isStatic = src.isStatic, tag = src.tag, hideFlags = src.hideFlags };
            t.localPos = st.localPos; t.localRot = st.localRot; t.localScl = st.localScl;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = Create(c.GetType(), go);
                go.components.Add(n);
                if (n is MonoBehaviour mb) { mb.enabledFlag = ((MonoBehaviour)c).enabledFlag; behaviours.Add(mb); }
                else if (n is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = n;
            }
            foreach (Transform child in st.children) CloneTree(child.gameObject, map).transform.Attach(t);
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
            if (!IsEngineType(type))
                type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(copy, null);
            copy.NewIdentity();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map, typeof(Object));
            copy.hideFlags = original.hideFlags;
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so && !IsEngineType(type)) { InitSerializedFields(so); Send(so, "Awake"); Send(so, "OnEnable"); }
            return copy;
        }

        // ---- serialized fields ----
        static readonly Dictionary<Type, bool> engineTypes = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> serializableTypes = new Dictionary<Type, bool>();
        static readonly Dictionary<(Type, Type), FieldInfo[]> fieldCache = new Dictionary<(Type, Type), FieldInfo[]>();

        static bool IsEngineType(Type t)
        {
            if (!engineTypes.TryGetValue(t, out bool r)) engineTypes[t] = r = t.Assembly == typeof(Object).Assembly;
            return r;
        }
        static bool IsFramework(Type t) => t.Assembly == typeof(object).Assembly || (t.Assembly.GetName().Name ?? "").StartsWith("System");
        static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type t)
        {
            if (serializableTypes.TryGetValue(t, out bool r)) return r;
            serializableTypes[t] = false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) r = true;
            else if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t)) { Type e = ElementType(t); r = !e.IsArray && !IsList(e) && IsSerializable(e); }
            else if (t.IsValueType) r = IsEngineType(t) || (!IsFramework(t) && t.IsDefined(typeof(SerializableAttribute), false));
            else r = t.IsClass && !t.IsAbstract && !IsFramework(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.ContainsGenericParameters;
            return serializableTypes[t] = r;
        }
        static bool IsSerializedClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !IsList(t) && IsSerializable(t);

        // Fields copied by Instantiate: a game type's serialized fields; all fields of the engine's own types.
        static FieldInfo[] CopiedFields(Type type, Type stopAt)
        {
            if (fieldCache.TryGetValue((type, stopAt), out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != stopAt && !IsBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceAll))
                    if (IsEngineType(t) || (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)))
                        list.Add(f);
            return fieldCache[(type, stopAt)] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type stopAt = null, int depth = 0)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType(), stopAt))
                f.SetValue(dst, CopyValue(f.GetValue(src), IsEngineType(f.DeclaringType), map, depth));
        }

        static object CopyValue(object v, bool engine, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), engine, map, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var l = (IList)v;
                var r = (IList)Activator.CreateInstance(t, l.Count);
                foreach (object x in l) r.Add(CopyValue(x, engine, map, depth));
                return r;
            }
            if (IsSerializedClass(t) && depth < 10)
            {
                object r = NewSerialized(t);
                CopyFields(v, r, map, null, depth + 1);
                return r;
            }
            if (engine && t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                if (v is IDictionary d)
                {
                    var r = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in d) r[e.Key] = e.Value;
                    return r;
                }
                try { return Activator.CreateInstance(t, v); } catch (Exception) { }
            }
            return v;
        }

        static object NewSerialized(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // As the engine's loader leaves a new object: null strings "", null arrays/lists empty, [Serializable] classes constructed.
        internal static void InitSerializedFields(object obj) => InitFields(obj, new HashSet<Type>());

        static void InitFields(object obj, HashSet<Type> path)
        {
            Type type = obj.GetType();
            if (!path.Add(type)) return;
            foreach (FieldInfo f in CopiedFields(type, null))
            {
                if (IsEngineType(f.DeclaringType)) continue;
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) v = Activator.CreateInstance(ft);
                    else if (IsSerializedClass(ft) && !path.Contains(ft)) v = NewSerialized(ft);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (IsSerializedClass(v.GetType()) && path.Count < 10) InitFields(v, path);
            }
            path.Remove(type);
        }
    }
}
