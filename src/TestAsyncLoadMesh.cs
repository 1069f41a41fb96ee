/*
 * Times asynchronous mesh loading. A second after start it requests every named mesh from
 * Resources, then checks each frame until all requests finish. Meanwhile Update logs the frame
 * number and the loading flag every frame.
 */
using System.Collections;
using UnityEngine;

public class TestAsyncLoadMesh : MonoBehaviour
{
    public string[] meshes;

    bool loading = true;

    System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);

        int numMeshes = meshes.Length;
        var requests = new ResourceRequest[numMeshes];

        for (int a = 0; a < numMeshes; a++)
        {
            requests[a] = Resources.LoadAsync<Mesh>(meshes[a]);
        }

        while (loading)
        {
            loading = false;

            for (int a = 0; a < numMeshes; a++)
            {
                // A null request counts as finished, so loading clears once no request is still
                // pending.
                if (requests[a] != null && !requests[a].isDone)
                {
                    loading = true;
                }
            }

            yield return null;
        }
    }

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }

    void Update()
    {
        Debug.Log(Time.frameCount.ToString() + ": " + loading.ToString());
    }

}
