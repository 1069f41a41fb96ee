/*
 * Stores a pathfinding bounds box, which a context-menu command fills in by copying the forced
 * bounds of a recast graph on the scene's AstarPath.
 */
using UnityEngine;

public class ScenePathfindingSettings : MonoBehaviour
{
    public Vector3 center;
    public Vector3 size;

    [ContextMenu("Copy from AStar")]
    void CopyFromAStar()
    {
        AstarPath astar = FindObjectOfType<AstarPath>();
        if (astar)
        {
            // With several recast graphs, the last one in the array wins. With none, center and
            // size keep their previous values.
            for (int i = 0; i < astar.graphs.Length; i++)
            {
                if (astar.graphs[i] != null && astar.graphs[i] is Pathfinding.RecastGraph)
                {
                    center = ((Pathfinding.RecastGraph)astar.graphs[i]).forcedBoundsCenter;
                    size = ((Pathfinding.RecastGraph)astar.graphs[i]).forcedBoundsSize;

                }
            }
        }
    }
}
