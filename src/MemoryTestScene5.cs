/*
 * Pressing 1 starts an Addressables load of a module prefab by key. Every frame, each finished
 * load has its GameObject's Module component, when present, run CreatePostNavmeshObject, and its
 * handle moves from handlesLoading to handlesLoaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using UnityEngine.AddressableAssets;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.ResourceManagement.AsyncOperations;

public class MemoryTestScene5 : MonoBehaviour {
    LevelRNG levelRNG;

    List<AsyncOperationHandle> handlesLoading = new List<AsyncOperationHandle>();
    List<AsyncOperationHandle> handlesLoaded = new List<AsyncOperationHandle>();

    // Start is called before the first frame update
    void Start()
    {
        levelRNG = new LevelRNG();
    }

    void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
        for(int i = 0; i < handlesLoading.Count; ++i)
        {
            if(handlesLoading[i].IsDone)
            {
                // Result is the loaded prefab asset, not a scene instance, so
                // CreatePostNavmeshObject runs on the asset's own Module.
                Module module = ((GameObject)handlesLoading[i].Result).GetComponent<Module>();
                if(module)
                {
                    module.CreatePostNavmeshObject();
                }
                handlesLoaded.Add(handlesLoading[i]);
                // Stepping i back after RemoveAt revisits the slot the next handle shifted into,
                // so no finished handle is skipped.
                handlesLoading.RemoveAt(i);
                i--;
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            AsyncOperationHandle<GameObject> asyncHandle = Addressables.LoadAssetAsync<GameObject>("Module_RUI_Room_4Way_Type1_001_Navmesh");
            handlesLoading.Add(asyncHandle);
        }
        if(Input.GetKeyDown(KeyCode.Backspace))
        {
            for(int i = 0; i < handlesLoaded.Count; ++i)
            {
            }
        }
    }
}
