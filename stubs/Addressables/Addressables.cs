// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*), written from the
// game's calls. There is no content catalogue: every asset load and instantiation completes at once as Failed with a
// null result, as for a missing key; a scene load goes through SceneManager (see there) and succeeds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // The shared state behind handles; released when its reference count drops to 0, which invalidates the handles.
    internal sealed class AsyncOp
    {
        public AsyncOperationStatus status;
        public object result;
        public bool done, released;
        public float percent;
        public int refCount = 1;
        public Exception exception;
        public Action<AsyncOp> completed;
        public TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

        public void Complete(object result, AsyncOperationStatus status, Exception exception = null)
        {
            if (done) return;
            this.result = result; this.status = status; this.exception = exception;
            percent = 1f; done = true;
            tcs.TrySetResult(result);
            var handlers = completed; completed = null;
            try { handlers?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }

        public void OnCompleted(Action<AsyncOp> handler)
        {
            if (done) { try { handler(this); } catch (Exception e) { Debug.LogException(e); } }
            else completed += handler;
        }
    }

    public partial struct AsyncOperationHandle
    {
        internal readonly AsyncOp op;
        internal AsyncOperationHandle(AsyncOp op) { this.op = op; }
        internal AsyncOp Op => op != null && !op.released ? op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => IsValid() && op.done;
        public AsyncOperationStatus Status => Op.status;
        public object Result => Op.result;
        public float PercentComplete => Op.percent;
        public Exception OperationException => Op.exception;
        public Task<object> Task => Op.tcs.Task;
        /// <summary>
        /// Gives back the current result without waiting. A scene load that has not finished
        /// therefore gives null here, whereas Addressables' WaitForCompletion blocks until the
        /// operation completes.
        /// </summary>
        public object WaitForCompletion() => Op.result;
        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>(Op);
        public event Action<AsyncOperationHandle> Completed
        {
            add { var h = value; Op.OnCompleted(o => h(new AsyncOperationHandle(o))); }
            // Removing a Completed handler does nothing in this stub, whereas Addressables
            // unsubscribes it. A handler added before completion still runs when the operation
            // completes.
            remove { }
        }
    }

    public partial struct AsyncOperationHandle<TObject>
    {
        internal readonly AsyncOp op;
        internal AsyncOperationHandle(AsyncOp op) { this.op = op; }
        internal AsyncOp Op => op != null && !op.released ? op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => IsValid() && op.done;
        public AsyncOperationStatus Status => Op.status;
        public TObject Result => Op.result is TObject t ? t : default;
        public float PercentComplete => Op.percent;
        public Exception OperationException => Op.exception;
        public Task<TObject> Task => Op.tcs.Task.ContinueWith(t => t.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously);
        /// <summary>
        /// As on the untyped handle, this does not block, whereas Addressables waits for
        /// completion. An unfinished scene load gives default here.
        /// </summary>
        public TObject WaitForCompletion() => Result;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = value; Op.OnCompleted(o => h(new AsyncOperationHandle<TObject>(o))); }
            // Removing a handler is ignored here too, whereas Addressables unsubscribes it.
            remove { }
        }
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);
    }
}

namespace UnityEngine.ResourceManagement
{
    public partial class ResourceManager
    {
        public void Acquire(AsyncOperationHandle handle) { handle.Op.refCount++; }
        public void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid()) { Debug.LogError("Attempting to use an invalid operation handle"); return; }
            if (--handle.op.refCount <= 0) handle.op.released = true;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public partial struct SceneInstance
    {
        internal AsyncOperation operation;
        public Scene Scene { get; internal set; }
        // Lets a load made with activateOnLoad false go on to activate the scene (at the start of the next frame).
        public AsyncOperation ActivateAsync()
        {
            if (operation != null) operation.allowSceneActivation = true;
            return operation;
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public partial interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public partial class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base("No Location found for Key=" + key) { }
    }

    // The catalogue is empty: no key names an asset.
    sealed class EmptyLocator : IResourceLocator
    {
        public string LocatorId => "AddressablesMainContentCatalog";
        public IEnumerable<object> Keys => Array.Empty<object>();
    }

    public static partial class Addressables
    {
        public enum MergeMode { None = 0, UseFirst = 0, Union = 1, Intersection = 2 }

        static readonly ResourceManager resourceManager = new ResourceManager();
        static AsyncOp initOp;
        static readonly HashSet<string> reported = new HashSet<string>();

        public static ResourceManager ResourceManager => resourceManager;

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            if (initOp == null) { initOp = new AsyncOp(); initOp.Complete(new EmptyLocator(), AsyncOperationStatus.Succeeded); }
            initOp.refCount++;
            return new AsyncOperationHandle<IResourceLocator>(initOp);
        }

        static AsyncOp Missing(object key)
        {
            var e = new InvalidKeyException(key);
            if (reported.Add(key?.ToString() ?? "null")) Debug.LogException(e);
            var op = new AsyncOp();
            op.Complete(null, AsyncOperationStatus.Failed, e);
            return op;
        }

        static object KeyOf(object key) => key is AssetReference r ? r.RuntimeKey : key;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => new AsyncOperationHandle<TObject>(Missing(KeyOf(key)));

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode)
        {
            var names = new List<string>();
            foreach (object k in keys) names.Add(KeyOf(k)?.ToString());
            return new AsyncOperationHandle<IList<TObject>>(Missing(string.Join(",", names)));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
            => new AsyncOperationHandle<GameObject>(Missing(KeyOf(key)));
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
            => new AsyncOperationHandle<GameObject>(Missing(KeyOf(key)));

        // Loads through SceneManager. With activateOnLoad false the handle completes once the scene is read and
        // SceneInstance.ActivateAsync lets it activate; otherwise it completes when the scene is active.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var op = new AsyncOp();
            var request = SceneManager.Queue(KeyOf(key)?.ToString(), loadMode, r =>
            {
                op.percent = 0.9f;
                if (!activateOnLoad) op.Complete(new SceneInstance { operation = r.op }, AsyncOperationStatus.Succeeded);
            });
            if (request == null) return new AsyncOperationHandle<SceneInstance>(Missing(key));
            request.op.allowSceneActivation = activateOnLoad;
            request.op.priority = priority;
            request.op.completed += a =>
            {
                if (op.done) { var si = (SceneInstance)op.result; si.Scene = request.scene; op.result = si; }
                else op.Complete(new SceneInstance { operation = request.op, Scene = request.scene }, AsyncOperationStatus.Succeeded);
            };
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static void Release(AsyncOperationHandle handle) => resourceManager.Release(handle);
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => resourceManager.Release(handle);
        // Loaded assets are never handed out, so releasing one by object has nothing to release.
        public static void Release<TObject>(TObject obj) { }

        // Nothing is instantiated through Addressables here, so the instance is simply destroyed.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }
    }

    [Serializable]
    public partial class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        AsyncOperationHandle operation;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID ?? "";
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);
        public AsyncOperationHandle OperationHandle => operation;
        public bool IsValid() => operation.IsValid();
        public bool IsDone => operation.IsDone;
        public virtual Object Asset => operation.IsValid() ? operation.Result as Object : null;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (operation.IsValid()) Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            var h = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            operation = h;
            return h;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);

        public virtual void ReleaseAsset()
        {
            if (!operation.IsValid()) return;
            Addressables.Release(operation);
            operation = default;
        }

        public override string ToString() => "[" + m_AssetGUID + "]";
    }
}
