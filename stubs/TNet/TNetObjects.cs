// Stand-in for TNet (TNObject, [RFC]/[RCC], Target, Player, List<T>, CachedFunc, UnityTools): written from the game's calls.
// Nothing goes over a network: this machine is the only player and the host, so a send that reaches
// this player calls the matching [RFC(id)] method here, found by reflection on the object's components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TNet
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed partial class RFC : Attribute
    {
        public int id;
        public RFC(int rid) { id = rid; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed partial class RCC : Attribute
    {
        public int id;
        public RCC(int rid) { id = rid; }
    }

    public enum Target { All, AllSaved, Others, OthersSaved, Host }

    public partial class Player
    {
        public int id;
        public string name;
        public Player(int id, string name) { this.id = id; this.name = name; }
    }

    public partial class List<T>
    {
        public T[] buffer = new T[0];
        public int size;
        public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }
    }

    // A reflected (static) method, called with the argument matching used for RFCs.
    public partial class CachedFunc
    {
        public MethodInfo func;

        public object Execute(params object[] args)
        {
            if (func == null) return null;
            object[] callArgs = Invoker.Bind(func.GetParameters(), args ?? new object[0], false);
            if (callArgs == null)
            {
                Debug.LogError("[TNet] Arguments do not match " + func.DeclaringType + "." + func.Name);
                return null;
            }
            return Invoker.Call(func, null, callArgs);
        }
    }

    internal static class Invoker
    {
        static readonly Dictionary<Type, System.Collections.Generic.List<KeyValuePair<int, MethodInfo>>> rfcs = new Dictionary<Type, System.Collections.Generic.List<KeyValuePair<int, MethodInfo>>>();

        internal static System.Collections.Generic.List<KeyValuePair<int, MethodInfo>> RFCsOf(Type type)
        {
            lock (rfcs)
            {
                if (rfcs.TryGetValue(type, out var list)) return list;
                list = new System.Collections.Generic.List<KeyValuePair<int, MethodInfo>>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = mi.GetCustomAttribute<RFC>(false);
                        if (attr != null) list.Add(new KeyValuePair<int, MethodInfo>(attr.id, mi));
                    }
                rfcs[type] = list;
                return list;
            }
        }

        // Arguments for the parameters, or null when they don't fit. Strict: only exact/assignable types.
        internal static object[] Bind(ParameterInfo[] ps, object[] args, bool strict)
        {
            int n = ps.Length;
            bool packParams = n > 0 && ps[n - 1].IsDefined(typeof(ParamArrayAttribute), false)
                && !(args.Length == n && (args[n - 1] == null || ps[n - 1].ParameterType.IsInstanceOfType(args[n - 1])));
            if (!packParams && args.Length > n) return null;
            var result = new object[n];
            for (int i = 0; i < n; i++)
            {
                Type pt = ps[i].ParameterType;
                if (packParams && i == n - 1)
                {
                    Type et = pt.GetElementType();
                    int count = Math.Max(0, args.Length - i);
                    Array arr = Array.CreateInstance(et, count);
                    for (int j = 0; j < count; j++)
                    {
                        if (!TryConvert(args[i + j], et, strict, out object v)) return null;
                        arr.SetValue(v, j);
                    }
                    result[i] = arr;
                }
                else if (i < args.Length)
                {
                    if (!TryConvert(args[i], pt, strict, out result[i])) return null;
                }
                else if (ps[i].HasDefaultValue) result[i] = ps[i].DefaultValue;
                else return null;
            }
            return result;
        }

        static bool TryConvert(object value, Type type, bool strict, out object result)
        {
            result = value;
            if (type.IsByRef) type = type.GetElementType();
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            if (strict) return false;
            try
            {
                if (type.IsEnum && (value is IConvertible || value.GetType().IsEnum))
                {
                    result = Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
                    return true;
                }
                if (type.IsArray && value is Array src)
                {
                    Type et = type.GetElementType();
                    Array dst = Array.CreateInstance(et, src.Length);
                    for (int i = 0; i < src.Length; i++)
                    {
                        if (!TryConvert(src.GetValue(i), et, false, out object v)) return false;
                        dst.SetValue(v, i);
                    }
                    result = dst;
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && type != typeof(string) && !(value is string))
                {
                    result = Convert.ChangeType(value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value, type);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        internal static object Call(MethodInfo mi, object target, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
    }

    public partial class TNObject : MonoBehaviour
    {
        static readonly Dictionary<uint, TNObject> registered = new Dictionary<uint, TNObject>();

        [SerializeField] uint mUID;
        [NonSerialized] uint mRegisteredUID;

        public uint uid { get { return mUID; } set { mUID = value; } }

        // Every object here is the scene's (none is created through TNManager.Create), and the host
        // owns those.
        public bool isMine { get { return TNManager.isHosting; } }

        void Awake() { if (mUID != 0) Register(); }

        void OnDestroy() { Unregister(); }

        public void Register()
        {
            Unregister();
            if (mUID == 0) return;
            registered[mUID] = this;
            mRegisteredUID = mUID;
        }

        void Unregister()
        {
            if (mRegisteredUID != 0 && registered.TryGetValue(mRegisteredUID, out TNObject tno) && ReferenceEquals(tno, this))
                registered.Remove(mRegisteredUID);
            mRegisteredUID = 0;
        }

        public static TNObject Find(int channelID, uint tnID)
        {
            // channelID is ignored, so objects are found by uid alone, whereas TNet keeps its
            // objects per channel. Here a second object registered with the same uid replaces the
            // first in the table.
            if (tnID == 0 || !registered.TryGetValue(tnID, out TNObject tno)) return null;
            if (tno == null) { registered.Remove(tnID); return null; }
            return tno;
        }

        public static bool FindAndExecute(int channelID, uint objID, byte funcID, params object[] parameters)
        {
            TNObject tno = Find(channelID, objID);
            return tno != null && tno.Execute(funcID, parameters);
        }

        // Calls the [RFC(funcID)] method on this object's components and on those of its children
        // that have no TNObject of their own: on each component, the overload the arguments fit.
        bool Execute(byte funcID, object[] parameters)
        {
            object[] args = parameters ?? new object[0];
            var targets = new System.Collections.Generic.List<KeyValuePair<MonoBehaviour, MethodInfo>>();
            Collect(transform, funcID, targets);
            if (targets.Count == 0)
            {
                Debug.LogError("[TNet] RFC " + funcID + " not found on " + name);
                return false;
            }
            bool called = false;
            var done = new HashSet<MonoBehaviour>();
            foreach (bool strict in new[] { true, false })
                foreach (var pair in targets)
                {
                    if (done.Contains(pair.Key)) continue;
                    object[] callArgs = Invoker.Bind(pair.Value.GetParameters(), args, strict);
                    if (callArgs == null) continue;
                    done.Add(pair.Key);
                    Invoker.Call(pair.Value, pair.Value.IsStatic ? null : pair.Key, callArgs);
                    called = true;
                }
            if (!called) Debug.LogError("[TNet] RFC " + funcID + " on " + name + " does not take the arguments sent");
            return called;
        }

        void Collect(Transform t, byte funcID, System.Collections.Generic.List<KeyValuePair<MonoBehaviour, MethodInfo>> targets)
        {
            foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                foreach (var pair in Invoker.RFCsOf(mb.GetType()))
                    if (pair.Key == funcID) targets.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, pair.Value));
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.GetComponent<TNObject>() == null) Collect(child, funcID, targets);
            }
        }

        public void Send(byte rfcID, Target target, params object[] objs)
        {
            // Others: there is no other player. Every other target includes this machine (the host).
            if (target == Target.Others || target == Target.OthersSaved) return;
            Execute(rfcID, objs);
        }

        public void Send(byte rfcID, Player target, params object[] objs)
        {
            // Only a call addressed to this machine's own player runs; any other player, or null,
            // gets nothing. TNet would deliver the call to that player over the network.
            if (target != null && target.id == TNManager.player.id) Execute(rfcID, objs);
        }

        /// <summary>
        /// Same as Send in this stub. TNet sends SendQuickly calls over UDP when it can, with no
        /// guarantee of delivery.
        /// </summary>
        public void SendQuickly(byte rfcID, Target target, params object[] objs) { Send(rfcID, target, objs); }

        public void SendQuickly(byte rfcID, Player target, params object[] objs) { Send(rfcID, target, objs); }
    }

    public static partial class UnityTools
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static GameObject dummy;

        public static GameObject LoadPrefab(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (prefabs.TryGetValue(path, out GameObject go) && go != null) return go;
            go = Resources.Load<GameObject>(path);
            if (go != null) prefabs[path] = go;
            return go;
        }

        public static void ClearPrefabCache() { prefabs.Clear(); }

        public static GameObject GetDummyObject()
        {
            if (dummy == null)
            {
                dummy = new GameObject("Dummy object");
                dummy.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(dummy);
            }
            return dummy;
        }

        public static void Clear(object[] objs)
        {
            if (objs != null) for (int i = 0; i < objs.Length; i++) objs[i] = null;
        }

        public static GameObject Instantiate(GameObject go, Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity)
        {
            if (go == null) return null;
            GameObject inst = UnityEngine.Object.Instantiate(go, pos, rot);
            Rigidbody rb = inst.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = velocity;
                rb.angularVelocity = angularVelocity;
            }
            return inst;
        }
    }
}
