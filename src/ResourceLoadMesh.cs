/*
 * Keeps a MeshFilter's shared mesh supplied by PTTRResourceManager only while the component is
 * enabled. OnEnable requests the mesh by its reference string and either assigns it at once or
 * registers ResourceLoadCompleted for when loading finishes. isRefCounted records that a reference
 * is held, so OnDisable or OnDestroy gives it back once per request.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Component that borrows its mesh from PTTRResourceManager while enabled and gives the
/// reference back on disable or destroy.
/// </summary>
public class ResourceLoadMesh : MonoBehaviour, ISerializationCallbackReceiver, BeneathCull
{
    private void Awake()
    {
        if (manageMeshModel)
        {
            // Clearing here means a mesh stored in the scene or prefab is not shown before the
            // managed load assigns one.
            meshFilter.sharedMesh = null;
        }
    }

    private void OnEnable()
    {
        if (manageMeshModel && meshReference != null)
        {
            PTTRResourceManager.LoadedResource loadedResource;
            UnityEngine.Object loadedObject;

            var loaded = PTTRResourceManager.LoadResourceAsync(meshReference, out loadedObject, out loadedResource);
            isRefCounted = true;

            // Both an unsatisfied request and a load still in progress defer the assignment to the
            // callback.
            if (!loaded || loadedResource.loading)
            {
                // Resource request started, add completion callback
                loadedResource.AddLoadCompletedCallback(ResourceLoadCompleted);
            }
            else
            {
                // Resource is already loaded, good to go
                meshFilter.sharedMesh = (Mesh)loadedObject;
                meshLoaded = true;
                if (showRendererAutomatically) meshRenderer.enabled = true;
            }
        }
    }

    public void ResourceLoadCompleted(UnityEngine.Object resourceObject)
    {
        // A callback arriving after OnDisable finds isRefCounted false, since the reference was
        // already released, so the late mesh is ignored.
        if (isRefCounted)
        {
            if (resourceObject != null)
            {
                meshFilter.sharedMesh = (Mesh)resourceObject;
                meshLoaded = true;
                if (showRendererAutomatically) meshRenderer.enabled = true;
            }
        }
    }

    private void OnDisable()
    {
        // The mesh is cleared only if this component assigned it, so a filter whose load never
        // finished is left as it is.
        if (manageMeshModel && meshLoaded) meshFilter.sharedMesh = null;

        if (isRefCounted)
        {
            PTTRResourceManager.RemoveResourceReference(meshReference);
            // Resetting this lets OnDestroy after OnDisable skip a second release.
            isRefCounted = false;
        }
    }

    void OnDestroy()
    {
        if (manageMeshModel && meshLoaded) meshFilter.sharedMesh = null;

        if (isRefCounted)
        {
            PTTRResourceManager.RemoveResourceReference(meshReference);
            isRefCounted = false;
        }
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {

    }

    [SerializeField]
    private MeshRenderer meshRenderer = null;
    [SerializeField]
    private MeshFilter meshFilter = null;
    [SerializeField]
    bool manageMeshModel = true;
    [SerializeField]
    bool showRendererAutomatically = true;

    /// <summary>
    /// A null value skips loading entirely in OnEnable.
    /// </summary>
    [ResourceRef]
    public string meshReference = null;

    bool meshLoaded = false;

    bool isRefCounted = false;
}
