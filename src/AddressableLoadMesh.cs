/*
 * Loads a mesh and a list of materials through Addressables and assigns them to the object's
 * MeshFilter and MeshRenderer, each only when its manage flag is set. Awake clears the managed
 * slots and hides the renderer, OnEnable starts new loads or reuses an existing mesh load, and the
 * completion callbacks assign the results and may show the renderer. OnDisable and OnDestroy clear
 * the mesh and release the handles taken in OnEnable. The meshLoaded, meshLoading and
 * materialsLoaded flags are shared across these methods to decide when to release a handle and
 * when to show the renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class AddressableLoadMesh : MonoBehaviour, ISerializationCallbackReceiver, BeneathCull
{
    public bool notOnSwitch;
    [SerializeField] MeshRenderer meshRenderer;
    [SerializeField] MeshFilter meshFilter;
    [SerializeField] AssetReference meshReference;
    [SerializeField] List<AssetReference> materialReferences;
    [SerializeField] bool manageMeshModel;
    [SerializeField] bool manageMeshMaterials;

    Material[] _savedMaterials;
    [SerializeField]
    bool showRendererAutomatically=true;
    
    
    /// <summary>
    /// meshLoading is true while this component holds a mesh handle that has not completed, and
    /// meshLoaded is true once the mesh is assigned or when the mesh is not managed at all.
    /// </summary>
    bool meshLoaded;
    bool meshLoading;
    bool materialsLoaded;

    AsyncOperationHandle<IList<Material>> _materialHandle;
    AsyncOperationHandle<Mesh> meshHandle;

    public void OnBeforeSerialize()
    {
       
    }

    public void OnAfterDeserialize()
    {
        
    }

    void Awake()
    {
        
        //Disable if requested
        if(manageMeshMaterials)
        {
            // Empties the materials and hides the renderer, so the object is not drawn until the
            // loaded materials are assigned.
            meshRenderer.sharedMaterials = new Material[0];
            materialsLoaded = false;
            meshRenderer.enabled = false;
        }else{
            materialsLoaded=true;
        }
       
        if(manageMeshModel)
        {
             meshFilter.sharedMesh = null;
        }
       
        // An unmanaged mesh counts as loaded from the start.
        meshLoaded = !manageMeshModel;
    }

    void OnEnable()
    {
        //Load Mesh
        if(manageMeshModel)
        {
            // A valid handle means the reference was already loaded elsewhere, so it is converted
            // and acquired to give this component its own reference count, which OnDisable or
            // OnDestroy later releases.
            if (meshReference.OperationHandle.IsValid())
            {
                meshHandle = meshReference.OperationHandle.Convert<Mesh>();
                Addressables.ResourceManager.Acquire(meshHandle);

                if (!meshHandle.IsDone)
                {
                    meshLoading = true;
                    meshHandle.Completed += (handle) => MeshLoadComplete(handle);
                }
                else
                {   
                    meshFilter.sharedMesh = meshHandle.Result;
                    meshLoaded = true;
                    // Shows the renderer only when materials are managed and already in place;
                    // with unmanaged materials, Awake never hid it.
                    if(showRendererAutomatically&&materialsLoaded&&manageMeshMaterials && meshRenderer != null)
                    {
                        meshRenderer.enabled = true;
                    }
                }
            }
            else
            {   
                meshLoading = true;
                meshHandle = meshReference.LoadAssetAsync<Mesh>();
                meshHandle.Completed += (handle) => MeshLoadComplete(handle);
            }
        }
        
        //Load Materials
        if(manageMeshMaterials)
        {
            
           _materialHandle = Addressables.LoadAssetsAsync<Material>(materialReferences,null,Addressables.MergeMode.Union);

           _materialHandle.Completed += (handle) =>
            {
                if(meshRenderer!=null)
                {
                    // The results are copied into a new array for assignment, and the field is
                    // cleared straight after so it keeps no reference to them.
                    _savedMaterials = new Material[handle.Result.Count];
                    handle.Result.CopyTo(_savedMaterials, 0);
                    meshRenderer.sharedMaterials = _savedMaterials;
                    _savedMaterials = null;
                    materialsLoaded = true;
                    // Runs whether or not the mesh has finished, so the renderer can appear before
                    // a managed mesh arrives.
                    if(showRendererAutomatically&&meshRenderer!=null)
                    {
                        meshRenderer.enabled = true;
                    }
                }
            };
        }
    }

    void MeshLoadComplete(AsyncOperationHandle<Mesh> handle)
    {
        //Release if we were destroyed
        if(this==null|| !enabled)
        {
            if (meshLoading && meshHandle.IsValid())
            {
                Addressables.Release(meshHandle);
            }

            meshLoading = false;
            return;
        }
        
        meshLoading = false;
        if (meshFilter != null)
        {
            meshFilter.sharedMesh = handle.Result;
            meshLoaded = true;
            if(showRendererAutomatically&&materialsLoaded&&manageMeshMaterials && meshRenderer != null)
            {
                meshRenderer.enabled = true;
            }
        } 
    }

    void OnDisable()
    {
        if(manageMeshModel)
        {
            meshFilter.sharedMesh = null;
            // Releases only if OnEnable took a mesh handle, either finished or still loading.
            if (meshLoaded || meshLoading)
            {
                if (meshHandle.IsValid())
                {
                    Addressables.Release(meshHandle);
                }
            }
            meshLoaded = false;
            meshLoading = false;
        }

        if(manageMeshMaterials && _materialHandle.IsValid())
        {
            Addressables.Release(_materialHandle);
        }
        
    }


    void OnDestroy()
    {
        if(manageMeshModel)
        {
            // Repeats the OnDisable cleanup; because OnDisable has already reset both flags, the
            // mesh release here runs only when OnDisable has not done it.
            meshFilter.sharedMesh = null;
            if (meshLoaded || meshLoading)
            {
                if (meshHandle.IsValid())
                {
                    Addressables.Release(meshHandle);
                }
            }
            meshLoaded = false;
            meshLoading = false;
        }

        if(manageMeshMaterials && _materialHandle.IsValid())
        {
            Addressables.Release(_materialHandle);
        }
    }
    
}
