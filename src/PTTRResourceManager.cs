/*
 * Caches game assets in several static tables and tracks how long each one stays referenced.
 * Path-loaded assets go through Resources.LoadAsync into LoadedResource entries.
 * UpdateLoadedResources must be polled to finish those loads and to unload entries left
 * unreferenced for fifteen seconds. Materials and prefabs come from Addressables keyed by asset
 * GUID, and callers poll GetMaterial or GetGameObject until they return true. Materials built at
 * runtime and enemy settings are cached by name, and each Unload method releases its table and
 * clears it.
 */
using FMODUnity;
using Rewired;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Profiling;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class PTTRResourceManager
{
    /// <summary>
    /// Checked by UpdateLoadedResources to decide whether to retry initialisation.
    /// </summary>
    private static AsyncOperationHandle<IResourceLocator> InitAsyncHandle;
    private static int InitAddressablesAttempts = 0;
    /// <summary>
    /// Keyed by Addressables asset GUID; an entry is added when its load starts and is removed only
    /// by UnloadGameObjects.
    /// </summary>
    public static Dictionary<string, GameObjectResource> GameObjectResources = new();
    /// <summary>
    /// Keyed by asset GUID; released entries stay in the table with state Unloaded, so a later
    /// GetMaterial reloads into the same entry object.
    /// </summary>
    public static Dictionary<string, MaterialResource> MaterialResources = new();
    /// <summary>
    /// Keyed by the source material's name plus a suffix; these materials are created here and
    /// destroyed by UnloadRuntimeMaterials.
    /// </summary>
    public static Dictionary<string, Material> RuntimeMaterials = new ();
    /// <summary>
    /// Keyed by the Resources path passed to GetEnemySettings; it can hold null for a path that did
    /// not load.
    /// </summary>
    public static Dictionary<string, EnemySettings> EnemySettingsResources = new ();
    /// <summary>
    /// Path-to-entry lookup kept in step with LoadedResourcesList; every add and remove touches
    /// both.
    /// </summary>
    public static Dictionary<string, LoadedResource> LoadedResources = new();
    /// <summary>
    /// Same entries as LoadedResources, held in a list so the update loop can index them and remove
    /// them in place.
    /// </summary>
    public static List<LoadedResource> LoadedResourcesList = new();
    /// <summary>
    /// Seconds of unscaled time an entry must sit at zero references before UpdateLoadedResources
    /// unloads it.
    /// </summary>
    private const float TimeUntilUnloadUnreferencedResource = 15f;
    /// <summary>
    /// Set when a material's count reaches zero and cleared by ReleaseUnusedMaterials, so a caller
    /// can run the release pass only when something needs it.
    /// </summary>
    public static bool MaterialsRequireRelease = false;
    public static int NumLoadingGameObjectResources = 0;
    /// <summary>
    /// Raised when a material load starts and lowered in its completion callback, whether the load
    /// failed or not.
    /// </summary>
    public static int NumLoadingMaterialResources = 0;
    public static int NumLoadingEnemyAppearances = 0;

    private static bool InitialisedAddressables = false;
    /// <summary>
    /// Appended to a material's name to form the RuntimeMaterials key for its copy with emission
    /// turned off.
    /// </summary>
    private const string NoEmissionSuffix = "_TEMPNOEMISSION";

    /// <summary>
    /// Sets the initialised flag only once Unity's Caching system reports ready; until then it
    /// returns early, and UpdateLoadedResources calls it again on each update.
    /// </summary>
    public static void InitAddressablesSystem()
    {
        if (Caching.ready == false)
        {
            UnityEngine.Debug.Log("Addressables System init awaiting Caching");
            return;
        }

        UnityEngine.Debug.Log("Attempt InitAddressablesSystem");
        InitialisedAddressables = true;
        UnityEngine.Debug.Log("Post Attempt InitAddressablesSystem");
    }

    private static void InitAddressablesDone(AsyncOperationHandle<IResourceLocator> obj)
    {
        UnityEngine.Debug.Log("InitAddressables success");
        InitialisedAddressables = true;
    }

    /// <summary>
    /// Returns the profiler's total allocated bytes, not a free-memory figure.
    /// </summary>
    public static long GetAvailableMemory()
    {
        return Profiler.GetTotalAllocatedMemoryLong();
    }

    public static bool AddressablesInitialised { get { return InitialisedAddressables; } }


    /// <summary>
    /// Returns true only when the path already has an entry, adding one reference to it. That entry
    /// may still be loading, in which case resourceObject comes back null and the caller can attach
    /// AddLoadCompletedCallback to the returned entry. Otherwise a new entry starts with one
    /// reference and a Resources.LoadAsync request typed as Mesh, and false is returned. Before
    /// initialisation it logs an error and returns false with both outputs null.
    /// </summary>
    public static bool LoadResourceAsync(string resourcePath, out UnityEngine.Object resourceObject, out LoadedResource loadedResource)
    {
        if (InitialisedAddressables)
        {
            bool loadedAlready = LoadedResources.TryGetValue(resourcePath, out loadedResource);
            if (loadedAlready)
            {
                loadedResource.refCount++;
                resourceObject = loadedResource.resourceObject;
                return true;
            }

            loadedResource = new LoadedResource(resourcePath);
            LoadedResources[resourcePath] = loadedResource;
            LoadedResourcesList.Add(loadedResource);

            loadedResource.refCount++;

            loadedResource.resourceRequest = Resources.LoadAsync<UnityEngine.Mesh>(resourcePath);
            resourceObject = null;
            return false;
        }
        else
        {
            UnityEngine.Debug.LogError("Can't load Async resource because system didn't initialise properly");
        }

        loadedResource = null;
        resourceObject = null;
        return false;
    }

    /// <summary>
    /// Finds the first entry whose object matches, using a linear scan, and drops one reference
    /// from it. Only a decrement that lands exactly on zero stamps the time that starts the unload
    /// countdown. An object that is not in the list is ignored.
    /// </summary>
    public static void RemoveResourceReference(UnityEngine.Object resourceObject)
    {
        if (InitialisedAddressables == false)
        {
            UnityEngine.Debug.LogError("Async system didn't initialise properly");
            return;
        }

        int len = LoadedResourcesList.Count;
        for (int i = 0; i < len; i++)
        {
            var loadedResource = LoadedResourcesList[i];

            if (loadedResource.resourceObject == resourceObject)
            {
                loadedResource.refCount--;
                if (loadedResource.refCount != 0)
                {
                    return;
                }

                loadedResource.lastTimeWithRefCount = UnityEngine.Time.unscaledTime;

                return;
            }
        }
        
    }

    /// <summary>
    /// Same as the overload above, but matches on the resource path.
    /// </summary>
    public static void RemoveResourceReference(string resourcePath)
    {
        if (InitialisedAddressables == false)
        {
            UnityEngine.Debug.LogError("Async system didn't initialise properly");
            return;
        }

        int len = LoadedResourcesList.Count;
        for (int i = 0; i < len; i++)
        {
            var loadedResource = LoadedResourcesList[i];

            if (loadedResource.resourcePath == resourcePath)
            {
                loadedResource.refCount--;
                if (loadedResource.refCount != 0)
                {
                    return;
                }

                loadedResource.lastTimeWithRefCount = UnityEngine.Time.unscaledTime;

                return;
            }
        }
    }

    /// <summary>
    /// Must be polled each update. Before initialisation it only retries init. Afterwards it checks
    /// each entry. A loading entry whose request has finished takes the asset, fires any callbacks
    /// added through AddLoadCompletedCallback, and clears its request and loading flag. A finished
    /// entry with no references, whose zero-count time is at least 15 seconds old, is unloaded and
    /// removed from both tables. Example: if the count reaches zero at time 100, the entry goes on
    /// the first update at or after time 115.
    /// </summary>
    public static void UpdateLoadedResources()
    {
        if (InitialisedAddressables == false)
        {
            UnityEngine.Debug.Log("Async system hasn't yet initialised properly");

            // Retries init when the handle is invalid, failed or done, or when its task has
            // finished; a handle still in progress is left to run.
            if (InitAsyncHandle.IsValid() == false ||
                 InitAsyncHandle.Status == AsyncOperationStatus.Failed ||
                 InitAsyncHandle.IsDone ||
                 InitAsyncHandle.Task == null ||
                InitAsyncHandle.Task.IsCompleted)
            {
                InitAddressablesSystem();
            }

            return;
        }


        int len = LoadedResourcesList.Count;
        // Entries whose zero-count time is at or before this value are old enough to unload.
        float timeThreshold = UnityEngine.Time.unscaledTime - TimeUntilUnloadUnreferencedResource;

        for (int i = 0; i < len; i++)
        {
            var loadedResource = LoadedResourcesList[i];

            if (loadedResource.loading && loadedResource.resourceRequest != null)
            {
                if (loadedResource.resourceRequest.isDone)
                {
                    var loadedAsset = loadedResource.resourceRequest.asset;
                    UnityEngine.Debug.Log("Resource loaded " + loadedAsset);
                    loadedResource.resourceObject = loadedAsset;
                    if (loadedResource.hasAddedACallback)
                    {
                        loadedResource.Completed(loadedAsset);
                    }

                    loadedResource.resourceRequest = null;
                    loadedResource.loading = false;
                }
            }
            else
            {


                // An entry that gains a reference again has refCount above zero and survives,
                // whatever time it has stored.
                if (loadedResource.loading == false && loadedResource.refCount <= 0 && loadedResource.lastTimeWithRefCount <= timeThreshold)
                {
                    UnityEngine.Debug.Log("Unloading unreferenced resource " + loadedResource.resourceObject);
                    Resources.UnloadAsset(loadedResource.resourceObject);

                    // Stepping i and len back keeps the loop on the element that shifted into this
                    // slot and inside the shorter list.
                    LoadedResourcesList.RemoveAt(i);
                    i--;
                    len--;
                    string path = loadedResource.resourcePath;
                    LoadedResources.Remove(path);
                }
            }
        }
    }

    /// <summary>
    /// Builds a text summary: the size of each table, then a numbered listing of loaded resources
    /// that have an object, GameObject and material entries with valid handles, and non-null
    /// runtime materials and enemy settings.
    /// </summary>
    public static void PrintLoadedResourceInformation()
    {
        StringBuilder sb = new StringBuilder();
        int len = LoadedResourcesList.Count;
        sb.Append("LoadedResources:");
        sb.Append(len);
        sb.Append("\n");
        int goLen = GameObjectResources.Count;
        sb.Append("GameObjectResources:");
        sb.Append(goLen);
        sb.Append("\n");
        int matLen = MaterialResources.Count;
        sb.Append("MaterialResources:");
        sb.Append(matLen);
        sb.Append("\n");
        int rtmatLen = RuntimeMaterials.Count;
        sb.Append("RuntimeMaterials:");
        sb.Append(rtmatLen);
        sb.Append("\n");
        int esLen = EnemySettingsResources.Count;
        sb.Append("EnemySettingsResources:");
        sb.Append(esLen);
        sb.Append("\n");
        sb.Append("\n");

        sb.Append(" --- --- --- --- --- ");
        sb.Append(" ---  RESOURCES  --- ");
        sb.Append(" --- --- --- --- --- ");
        sb.Append("\n");

        int counter = 0;
        for (int i = 0; i < len; i++)
        {
            if (LoadedResourcesList[i].resourceObject)
            {
                sb.Append(counter);
                sb.Append(": ");
                sb.Append(LoadedResourcesList[i].resourceObject.ToString());
                sb.Append("\n");
                counter++;
            }

        }

        sb.Append("\n");


        sb.Append(" --- --- --- --- --- ");
        sb.Append(" --- GAMEOBJECTS --- ");
        sb.Append(" --- --- --- --- --- ");
        sb.Append("\n");


        counter = 0;
        foreach (var resource in GameObjectResources)
        {
            var gameObResource = resource.Value;
            if (gameObResource._handle.IsValid())
            {
                sb.Append(counter);
                sb.Append(": ");
                sb.Append(gameObResource._gameObject == null ? "null" : gameObResource._gameObject.name);
                sb.Append("\n");
                counter++;
            }
        }
        sb.Append("\n");

        sb.Append(" --- --- --- --- --- ");
        sb.Append(" ---  MATERIALS  --- ");
        sb.Append(" --- --- --- --- --- ");
        sb.Append("\n");

        counter = 0;
        foreach (var resource in MaterialResources)
        {
            var materialResource = resource.Value;
            if (materialResource._handle.IsValid())
            {
                sb.Append(counter);
                sb.Append(": ");
                sb.Append(materialResource._material == null ? "null" : materialResource._material.name);
                sb.Append("\n");
                counter++;
            }
        }
        sb.Append("\n");

        sb.Append(" --- --- --- --- --- ");
        sb.Append(" --- RTMATERIALS --- ");
        sb.Append(" --- --- --- --- --- ");
        sb.Append("\n");

        counter = 0;
        foreach (var resource in RuntimeMaterials)
        {
            var materialResource = resource.Value;
            if (materialResource != null)
            {
                sb.Append(counter);
                sb.Append(": ");
                sb.Append(materialResource.ToString());
                sb.Append("\n");
                counter++;
            }
        }

        sb.Append("\n");

        sb.Append(" --- --- --- --- --- ");
        sb.Append(" ---  ESETTINGS  --- ");
        sb.Append(" --- --- --- --- --- ");
        sb.Append("\n");

        counter = 0;
        foreach (var resource in EnemySettingsResources)
        {
            var enSettingsResource = resource.Value;
            if (enSettingsResource != null)
            {
                sb.Append(counter);
                sb.Append(": ");
                sb.Append(enSettingsResource.ToString());
                sb.Append("\n");
                counter++;
            }
        }
    }

    /// <summary>
    /// Releases every table, including player-related and runtime materials.
    /// </summary>
    public static void UnloadAllResources()
    {
        UnloadMaterials();
        UnloadRuntimeMaterials();
        UnloadEnemyAppearances();
        UnloadEnemySettings();

        UnloadLoadedResources();
        UnloadGameObjects();
    }
    
    /// <summary>
    /// Same as UnloadAllResources, except that player-related Addressables materials and the
    /// RuntimeMaterials table are kept.
    /// </summary>
    public static void UnloadAllResourcesIgnorePlayerMaterials()
    {
        UnloadMaterialsNotPlayerRelated();
        UnloadEnemyAppearances();
        UnloadEnemySettings();

        UnloadLoadedResources();
        UnloadGameObjects();
    }

    /// <summary>
    /// Unloads every loaded object regardless of its reference count and empties both tables;
    /// entries that are still loading have no object to unload and are simply dropped.
    /// </summary>
    public static void UnloadLoadedResources()
    {
        if (InitialisedAddressables == false)
        {
            UnityEngine.Debug.LogError("Async system didn't initialise properly");
            return;
        }

        int len = LoadedResourcesList.Count;
        for (int i = 0; i < len; i++)
        {
            if (LoadedResourcesList[i].resourceObject)
            {
                Resources.UnloadAsset(LoadedResourcesList[i].resourceObject);
            }
        }

        LoadedResourcesList.Clear();
        LoadedResources.Clear();
    }

    /// <summary>
    /// Releases each valid handle, then clears the table and resets the loading counter.
    /// </summary>
    public static void UnloadGameObjects()
    {
        foreach (var materialResource in GameObjectResources)
        {
            var matResource = materialResource.Value;
            if (matResource._handle.IsValid())
            {
                UnityEngine.AddressableAssets.Addressables.Release(matResource._handle);
                matResource._gameObject = null;
            }
        }

        GameObjectResources.Clear();
        NumLoadingGameObjectResources = 0;
    }

    /// <summary>
    /// Releases each valid handle, then clears the table and resets the loading counter.
    /// </summary>
    public static void UnloadMaterials()
    {
        foreach (var materialResource in MaterialResources)
        {
            var matResource = materialResource.Value;
            if (matResource._handle.IsValid())
            {
                UnityEngine.AddressableAssets.Addressables.Release(matResource._handle);
                matResource._material = null;
            }
        }

        MaterialResources.Clear();
        NumLoadingMaterialResources = 0;
    }

    /// <summary>
    /// Releases only materials not marked player-related. Keys are collected first and removed
    /// after the loop, because removing from a Dictionary while enumerating it throws. Non-player
    /// entries whose handle is not valid remain in the table, and the loading counter is left as it
    /// is.
    /// </summary>
    public static void UnloadMaterialsNotPlayerRelated() 
    {
        List<string> removedKeys = new List<string>();
        foreach (var materialResource in MaterialResources)
        {
            var matResource = materialResource.Value;
            if (matResource.playerRelated == false)
            {
                if (matResource._handle.IsValid())
                {
                    UnityEngine.AddressableAssets.Addressables.Release(matResource._handle);
                    matResource._material = null;

                    removedKeys.Add(materialResource.Key);
                }
            }
        }

        var numRemoved = removedKeys.Count;
        for(int a = 0;a < numRemoved;a++)
        {
            MaterialResources.Remove(removedKeys[a]);
        }
    }

    /// <summary>
    /// Destroys each cached runtime material immediately rather than at the end of the frame, then
    /// empties the table.
    /// </summary>
    public static void UnloadRuntimeMaterials()
    {
        foreach (var entry in RuntimeMaterials)
        {
            var material = entry.Value;
            if (material != null)
            {
                UnityEngine.Object.DestroyImmediate(material);
                material = null;
            }
        }

        RuntimeMaterials.Clear();
    }

    public static void UnloadEnemyAppearances()
    {
    }

    /// <summary>
    /// Unloads each cached settings asset and empties the table, so the next GetEnemySettings call
    /// loads from Resources again.
    /// </summary>
    public static void UnloadEnemySettings()
    {
        foreach (var entry in EnemySettingsResources)
        {
            var settings = entry.Value;
            if (settings != null)
            {
                Resources.UnloadAsset(settings);
                settings = null;
            }
        }

        EnemySettingsResources.Clear();
    }

    /// <summary>
    /// Property IDs are looked up once here, so material calls avoid string lookups.
    /// </summary>
    private static int ShaderParam_MainTex = Shader.PropertyToID("_MainTex");
    private static int ShaderParam_EmissionMap = Shader.PropertyToID("_EmissionMap");
    private static int ShaderParam_EmissionColor = Shader.PropertyToID("_EmissionColor");
    /// <summary>
    /// Black with zero alpha, written to the emission colour of no-emission copies.
    /// </summary>
    private static UnityEngine.Color ColorBlack = new UnityEngine.Color(0, 0, 0, 0);

    /// <summary>
    /// One path-loaded asset: its request while loading, the object once done, a reference count,
    /// and the time the count last reached zero, all used by UpdateLoadedResources.
    /// </summary>
    public class LoadedResource
    {
        public string resourcePath;
        public UnityEngine.Object resourceObject;
        /// <summary>
        /// New entries start as loading; UpdateLoadedResources clears this when the request
        /// completes.
        /// </summary>
        public bool loading = true;

        public UnityEngine.ResourceRequest resourceRequest;
        public int refCount;
        public float lastTimeWithRefCount;

        public delegate void LoadCompletedCallback(UnityEngine.Object resourceObject);
        public LoadCompletedCallback Completed;
        /// <summary>
        /// Tells UpdateLoadedResources whether Completed has a target to invoke.
        /// </summary>
        public bool hasAddedACallback;

        /// <summary>
        /// The first callback replaces Completed and later ones are chained onto it. Completed
        /// fires only once, on the update where the request finishes, so a callback added after
        /// that never runs.
        /// </summary>
        public void AddLoadCompletedCallback(LoadCompletedCallback callback)
        {
            if (hasAddedACallback == false)
            {
                Completed = callback;
                hasAddedACallback = true;
                return;
            }
            
            Completed += callback;
        }

        public LoadedResource(string resourcePath)
        {
            this.resourcePath = resourcePath;
        }
    }

    /// <summary>
    /// Addressables material entry. GetMaterial moves a new or Unloaded entry to Loading, the load
    /// callback moves it to Loaded, and a release moves it back to Unloaded.
    /// </summary>
    public class MaterialResource
    {
        public enum State { Unloaded, Loading, Loaded }

        public AsyncOperationHandle<Material> _handle;
        public Material _material;
        public State _state;
        /// <summary>
        /// Raised only by GetMaterial calls that pass incrementRefCount, and lowered by
        /// ReleaseMaterialReference.
        /// </summary>
        public int refCount = 0;
        /// <summary>
        /// Once set true it is never cleared here; it keeps the material loaded through
        /// UnloadMaterialsNotPlayerRelated.
        /// </summary>
        public bool playerRelated = false;
    }

    /// <summary>
    /// Addressables prefab entry; it has no unloaded state, so a prefab stays cached until
    /// UnloadGameObjects.
    /// </summary>
    public class GameObjectResource
    {
        public enum State { Loading, Loaded }

        public AsyncOperationHandle<GameObject> _handle;
        public GameObject _gameObject;
        public State _state;
    }

    /// <summary>
    /// Poll this until it returns true. The first call for a GUID creates an entry and starts the
    /// load. Calls made while it is loading return false without starting another load. Once the
    /// completion callback stores the result, calls return true with the prefab.
    /// </summary>
    public static bool GetGameObject(AssetReference gameObjectRef, out GameObject gameObjectResult)
    {
        string guid = gameObjectRef.AssetGUID;

        bool loadedAlready = GameObjectResources.TryGetValue(guid, out GameObjectResource gameObResource);

        if (loadedAlready == true && gameObResource._state != GameObjectResource.State.Loading)
        {
            gameObjectResult = gameObResource._gameObject;
            return true;
        }

        if (loadedAlready == false)
        {
            GameObjectResource newResource = new GameObjectResource();
            newResource._state = GameObjectResource.State.Loading;
            GameObjectResources[guid] = newResource;

            NumLoadingMaterialResources++;

            newResource._handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(gameObjectRef);
            newResource._handle.Completed += (AsyncOperationHandle<GameObject> h) =>
            {
                if (newResource != null)
                {
                    newResource._gameObject = h.Result;
                    newResource._state = GameObjectResource.State.Loaded;

                    NumLoadingMaterialResources--;
                }
            };
        }

        gameObjectResult = null;
        return false;
    }

    /// <summary>
    /// Convenience overload that discards the resource entry.
    /// </summary>
    public static bool GetMaterial(AssetReference materialRef, out Material material, bool incrementRefCount = false, bool playerRelated = false)
    {
        MaterialResource outMaterialResource;
        return GetMaterial(materialRef, out  material, out outMaterialResource, incrementRefCount, playerRelated);
    }

    /// <summary>
    /// Returns true with the material only when the entry is Loaded. A missing or Unloaded entry
    /// starts a new load into the same entry and returns false, and a Loading entry returns false.
    /// In every branch, incrementRefCount adds one reference and playerRelated marks the entry. A
    /// caller that polls with incrementRefCount set therefore adds a reference on every call.
    /// Example: three polls while loading and one after it gives refCount 4.
    /// </summary>
    public static bool GetMaterial(AssetReference materialRef, out Material material, out MaterialResource materialResource, bool incrementRefCount = false, bool playerRelated = false)
    {
        MaterialResource matResource;
        string guid = materialRef.AssetGUID;
        bool loadedAlready = MaterialResources.TryGetValue(guid, out materialResource);

        if (loadedAlready == false || materialResource._state == MaterialResource.State.Unloaded)
        {
            if (loadedAlready == false)
            {
                materialResource = new MaterialResource();

                MaterialResources[guid] = materialResource;
            }

            // The callback captures this local so that it updates the entry that started the load.
            matResource = materialResource;

            materialResource._state = MaterialResource.State.Loading;

            if (playerRelated)
            {
                materialResource.playerRelated = true;
            }

            if (incrementRefCount)
            {
                materialResource.refCount += 1;
            }

            NumLoadingMaterialResources++;

            materialResource._handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Material>(materialRef);
            // handles received Material objects
            materialResource._handle.Completed += (AsyncOperationHandle<Material> h) =>
            {
                if (matResource != null)
                {
                    // On failure the loading count is still lowered, but neither _material nor the
                    // state is set.
                    if (h.Status == AsyncOperationStatus.Failed)
                    {
                        UnityEngine.Debug.LogError("Failed to load material " + guid + " : " + materialRef + " : " + materialRef.RuntimeKeyIsValid().ToString());
                        NumLoadingMaterialResources--;
                    }
                    else
                    {
                        matResource._material = h.Result;
                        matResource._state = MaterialResource.State.Loaded;
                        NumLoadingMaterialResources--;
                    }
                    
                }
            };

            material = null;
            return false;
        } 
        else if (materialResource._state == MaterialResource.State.Loading)
        {
            if (incrementRefCount)
            {
                materialResource.refCount += 1;
            }
            if (playerRelated)
            {
                materialResource.playerRelated = true;
            }
            material = null;
            return false;
        }

        if (incrementRefCount)
        {
            materialResource.refCount += 1;
        }
        if (playerRelated)
        {
            materialResource.playerRelated = true;
        }

        material = materialResource._material;
        return true;
        
    }

    /// <summary>
    /// Releases every entry holding this material at once, ignoring its reference count, and marks
    /// it Unloaded so that GetMaterial will load it again.
    /// </summary>
    public static void ReleaseMaterial(UnityEngine.Material material)
    {
        foreach (var entry in MaterialResources)
        {
            if (entry.Value._material == material)
            {
                UnityEngine.AddressableAssets.Addressables.Release(entry.Value._material);
                
                entry.Value._material = null;
                entry.Value._state = MaterialResource.State.Unloaded;
                entry.Value.refCount = 0;
            }
        }
    }

    /// <summary>
    /// Drops one reference from each entry holding the material; reaching exactly zero only flags a
    /// release, which happens later in ReleaseUnusedMaterials.
    /// </summary>
    public static void ReleaseMaterialReference(UnityEngine.Material material)
    {
        foreach (var entry in MaterialResources)
        {
            if (entry.Value._material == material)
            {
                entry.Value.refCount--;

                if (entry.Value.refCount == 0)
                {
                    MaterialsRequireRelease = true;
                }
            }
        }
    }

    /// <summary>
    /// Same as above, but matches on the entry object itself.
    /// </summary>
    public static void ReleaseMaterialReference(PTTRResourceManager.MaterialResource materialResource)
    {
        foreach (var entry in MaterialResources)
        {
            if (entry.Value == materialResource)
            {
                entry.Value.refCount--;

                if (entry.Value.refCount == 0)
                {
                    MaterialsRequireRelease = true;
                }
            }
        }
    }

    /// <summary>
    /// Releases loaded materials that have no references left and resets them to Unloaded. Loading
    /// entries are skipped even at zero, and the flag is cleared afterwards.
    /// </summary>
    public static void ReleaseUnusedMaterials()
    {
        foreach (var entry in MaterialResources)
        {
            if (entry.Value.refCount <= 0 &&
                entry.Value._state == MaterialResource.State.Loaded)
            {
                UnityEngine.AddressableAssets.Addressables.Release(entry.Value._material);
                entry.Value._material = null;
                entry.Value._state = MaterialResource.State.Unloaded;
                entry.Value.refCount = 0;
            }
        }

        MaterialsRequireRelease = false;
    }

    /// <summary>
    /// Lookup only; it never creates a material.
    /// </summary>
    public static bool GetRuntimeMaterial(string name, out UnityEngine.Material resultMaterial)
    {
        if (RuntimeMaterials.TryGetValue(name, out resultMaterial) == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Values below CustomAppearance0 map through the entity manager's enum table; values at or above it
    /// index custom appearances from zero, e.g. CustomAppearance2 gives custom index 2.
    /// </summary>
    public static EnemyAppearance GetEnemyAppearance(EnemyAppearance.EnumEnemyAppearance appearance)
    {
        EnemyAppearance result = null;

        if (appearance < EnemyAppearance.EnumEnemyAppearance.CustomAppearance0)
        {
            result = EntityManager.Instance.enemyAppearances[EntityManager.Instance.enemyAppearancesToEnumMap[(int)appearance]];
        }
        else
        {
            result = EntityManager.customAppearances[(int)appearance - (int)EnemyAppearance.EnumEnemyAppearance.CustomAppearance0];
        }

        return result;
    }

    /// <summary>
    /// Compares the name's GetHashCode with the precomputed hashes by index and returns the first
    /// match, or null when none matches; the stored hashes must be produced the same way for names
    /// to be found.
    /// </summary>
    public static EnemyAppearance GetEnemyAppearance(string appearanceName)
    {
        EnemyAppearance result = null;

        var len = EntityManager.Instance.enemyAppearances.Length;
        var hash = appearanceName.GetHashCode();
        for (int i = 0; i < len; i++)
        {
            if (EntityManager.Instance.enemyAppearancesNamesHashes[i] == hash)
            {
                result = EntityManager.Instance.enemyAppearances[i];
                break;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Builds, once per body-material name, a copy of the left-arm template carrying the body's
    /// main texture. When the body has an emission map, it uses the emissive template and copies
    /// the map too. The result is cached in RuntimeMaterials, so body materials that share a name
    /// share one arm material.
    /// </summary>
    public static UnityEngine.Material GetLeftArmMaterial(UnityEngine.Material bodyMaterial)
    {
        string matName = bodyMaterial.name + "_LEFTARM";

        bool materialFound = GetRuntimeMaterial(matName, out Material resultMaterial);
        if (materialFound == false)
        {
            Texture mainTex = bodyMaterial.GetTexture(ShaderParam_MainTex);
            Texture emissionMap = bodyMaterial.GetTexture(ShaderParam_EmissionMap);
            if (emissionMap == null)
            {
                resultMaterial = new Material(EntityManager.Instance.templateLeftArmMaterial);
                resultMaterial.SetTexture(ShaderParam_MainTex, mainTex);
            }
            else
            {
                resultMaterial = new Material(EntityManager.Instance.templateLeftArmMaterialEmissive);
                resultMaterial.SetTexture(ShaderParam_MainTex, mainTex);
                resultMaterial.SetTexture(ShaderParam_EmissionMap, emissionMap);
            }

            RuntimeMaterials[matName] = resultMaterial;
        }

        return resultMaterial;
    }

    /// <summary>
    /// Same as GetLeftArmMaterial, but with the right-arm templates and suffix.
    /// </summary>
    public static UnityEngine.Material GetRightArmMaterial(UnityEngine.Material bodyMaterial)
    {
        string matName = bodyMaterial.name + "_RIGHTARM";

        bool materialFound = GetRuntimeMaterial(matName, out Material resultMaterial);
        if (materialFound == false)
        {
            Texture mainTex = bodyMaterial.GetTexture(ShaderParam_MainTex);
            Texture emissionMap = bodyMaterial.GetTexture(ShaderParam_EmissionMap);
            if (emissionMap == null)
            {
                resultMaterial = new Material(EntityManager.Instance.templateRightArmMaterial);
                resultMaterial.SetTexture(ShaderParam_MainTex, mainTex);
            }
            else
            {
                resultMaterial = new Material(EntityManager.Instance.templateRightArmMaterialEmissive);
                resultMaterial.SetTexture(ShaderParam_MainTex, mainTex);
                resultMaterial.SetTexture(ShaderParam_EmissionMap, emissionMap);
            }

            RuntimeMaterials[matName] = resultMaterial;
        }

        return resultMaterial;
    }

    /// <summary>
    /// Copies the whole material, zeroes its emission colour and caches the copy under the name
    /// plus suffix; a later call with any material of that name gets the cached copy.
    /// </summary>
    public static UnityEngine.Material GetNoEmissionMaterial(UnityEngine.Material originalMaterial)
    {
        string matName = originalMaterial.name + NoEmissionSuffix;

        bool materialFound = GetRuntimeMaterial(matName, out Material resultMaterial);
        if (materialFound == false)
        {
            resultMaterial = new Material(originalMaterial);

            resultMaterial.SetColor(ShaderParam_EmissionColor, ColorBlack);

            RuntimeMaterials[matName] = resultMaterial;
        }

        return resultMaterial;
    }

    /// <summary>
    /// Loads synchronously from Resources on the first request and caches the result, including
    /// null, so a missing asset is looked up only once.
    /// </summary>
    public static EnemySettings GetEnemySettings(string name)
    {
       EnemySettings resultSettings;

        bool found = EnemySettingsResources.TryGetValue(name, out  resultSettings);

        if (found == false)
        {
            resultSettings = Resources.Load<EnemySettings>(name);
            EnemySettingsResources[name] = resultSettings;
        }

        return resultSettings;
    }

    /// <summary>
    /// Turns a project path into a Resources.Load path: the text after the first "Resources/", with
    /// the last extension removed. Example: "Assets/Art/Resources/Enemies/Grunt.asset" gives
    /// "Enemies/Grunt". Returns null when the path has no Resources folder.
    /// </summary>
    public static string GetCleanResourcePath(string assetPath)
    {
        int resourceFolderIndex = assetPath.IndexOf("Resources/");
        if (resourceFolderIndex >= 0)
        {
            // 10 is the length of "Resources/".
            assetPath = assetPath.Substring(resourceFolderIndex + 10, assetPath.Length - (resourceFolderIndex + 10));

            int extensionPos = assetPath.LastIndexOf('.');
            // A position of 0 would mean the whole name is an extension, so in that case it is
            // kept.
            if (extensionPos > 0)
            {
                assetPath = assetPath.Substring(0, extensionPos);
            }

            return assetPath;
        }

        return null;
    }
}
