// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement), written from the game's calls. There is no
// scene data: loading a scene by name switches the active scene, destroys the old scene's objects on a Single load and
// raises the events, but creates nothing. SceneManager.sceneContentRequested lets a host (the start program) create a
// loaded scene's objects, as the scene file would, before sceneLoaded fires.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        SceneManager.SceneData Data => SceneManager.Find(handle);
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => Data?.loaded ?? false;
        public int rootCount => GetRootGameObjects().Length;

        // One scene holds objects at a time: the active scene's roots are every root not kept by DontDestroyOnLoad.
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (isLoaded && this == SceneManager.GetActiveScene())
                foreach (GameObject go in EngineLoop.gameObjects)
                    if (!go.destroyed && go.transform.parentT == null && !go.dontDestroyOnLoad) roots.Add(go);
            return roots.ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static partial class SceneManager
    {
        internal sealed class SceneData { public int handle, buildIndex; public string name; public bool loaded; }

        internal sealed class Request
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public bool ready;
            public Action<Request> onReady;
            public Scene scene;
        }

        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<string> buildNames = new List<string>();
        static readonly List<Request> pending = new List<Request>();
        static int nextHandle = 1;
        static SceneData active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // For the host: raised when a scene has been loaded and made active, before sceneLoaded; the handler
        // creates the scene's objects (their Awake/OnEnable run as they are added, Start on the next frame).
        public static event Action<Scene, LoadSceneMode> sceneContentRequested;

        static SceneManager()
        {
            active = new SceneData { handle = nextHandle++, name = "", buildIndex = -1, loaded = true };
            scenes.Add(active);
            all[active.handle] = active;
            EngineLoop.FrameStarting += ProcessPending;
        }

        // Every scene ever loaded, so an unloaded scene still tells its name.
        static readonly Dictionary<int, SceneData> all = new Dictionary<int, SceneData>();
        internal static SceneData Find(int handle) => all.TryGetValue(handle, out var d) ? d : null;

        public static int sceneCount => scenes.FindAll(s => s.loaded).Count;
        public static Scene GetActiveScene() => new Scene(active.handle);
        public static Scene GetSceneByName(string name)
        {
            var d = scenes.Find(s => s.loaded && s.name == name);
            return new Scene(d?.handle ?? 0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            var d = Find(scene.handle);
            if (d == null || !d.loaded) return false;
            var old = active;
            active = d;
            Application.loadedLevelName = d.name;
            if (old != d) activeSceneChanged?.Invoke(new Scene(old.handle), scene);
            return true;
        }

        // Scenes get build indices in the order their names are first loaded, as there are no build settings.
        static int BuildIndex(string name)
        {
            int i = buildNames.IndexOf(name);
            if (i < 0) { buildNames.Add(name); i = buildNames.Count - 1; }
            return i;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode)?.op;
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(NameOf(sceneBuildIndex), mode)?.op;

        static string NameOf(int index)
        {
            if (index >= 0 && index < buildNames.Count) return buildNames[index];
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings");
            return null;
        }

        internal static Request Queue(string name, LoadSceneMode mode, Action<Request> onReady = null)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var r = new Request { name = name, mode = mode, op = new AsyncOperation(), onReady = onReady };
            pending.Add(r);
            return r;
        }

        // At the start of each frame: a queued load is read (progress 0.9) and, once its operation allows
        // activation, becomes the loaded scene. Loads are carried out in the order they were asked for.
        static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                Request r = pending[0];
                if (!r.ready)
                {
                    r.ready = true;
                    r.op.SetProgress(0.9f);
                    r.onReady?.Invoke(r);
                }
                if (!r.op.allowSceneActivation) return;
                pending.RemoveAt(0);
                Activate(r);
            }
        }

        static void Activate(Request r)
        {
            var data = new SceneData { handle = nextHandle++, name = r.name, buildIndex = BuildIndex(r.name), loaded = true };
            all[data.handle] = data;
            r.scene = new Scene(data.handle);
            if (r.mode == LoadSceneMode.Single)
            {
                EngineLoop.UnloadSceneNow();
                foreach (SceneData old in scenes.ToArray())
                {
                    if (!old.loaded) continue;
                    old.loaded = false;
                    scenes.Remove(old);
                    Raise(() => sceneUnloaded?.Invoke(new Scene(old.handle)));
                }
                scenes.Add(data);
                var previous = active;
                active = data;
                Application.loadedLevelName = data.name;
                Raise(() => activeSceneChanged?.Invoke(new Scene(previous.handle), r.scene));
            }
            else scenes.Add(data);
            Raise(() => sceneContentRequested?.Invoke(r.scene, r.mode));
            Raise(() => sceneLoaded?.Invoke(r.scene, r.mode));
            r.op.SetDone();
        }

        // A handler's exception is logged and the load goes on, as in the engine.
        static void Raise(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
