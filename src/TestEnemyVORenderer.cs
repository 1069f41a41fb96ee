/*
 * Each LateUpdate draws every listed voxel object's mesh with its material at its current world
 * transform on the default layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestEnemyVORenderer : MonoBehaviour
{
    public List<VoxelObject> voxelObjects = new List<VoxelObject>();

    private void LateUpdate()
    {
        int count = voxelObjects.Count;
        for (int i = 0; i < count; i++)
        {
            Graphics.DrawMesh(voxelObjects[i].VoxelMesh, voxelObjects[i].transform.localToWorldMatrix, voxelObjects[i].ObjectMaterial, LayerManager.DefaultLayer);
        }
    }
}
