/*
 * Stores a list of meshes and offers an editor context-menu action that logs the index, vertex
 * count and name of each mesh with over 10000 vertices.
 */
using UnityEngine;

public class PausedMenuSceneAssets : ScriptableObject
{
    public Mesh[] meshes;

    [ContextMenu("Mesh Sizes")]
    public void LogMeshSizes ()
    {
        for (int i = 0; i < meshes.Length; i++)
        {
            if (meshes[i].vertexCount > 10000)
            {
                Debug.Log(i.ToString() + ": " + meshes[i].vertexCount.ToString() + " : " + meshes[i].name);
            }
        }
    }
}
