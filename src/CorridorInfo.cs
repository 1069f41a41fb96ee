/*
 * Corridor between two grid cells on one level, stored as a span of a shared path-node list.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIRIO;

public struct CorridorInfo
{
    public int startX;
    public int startZ;
    public int endX;
    public int endZ;
    public int levelIndex;
    public List<LevelGenPathNode> pathNodes;
    public int pathStartIndex;
    public int pathEndIndex;

    public LevelGenPathNode GetCenterPathPosition()
    {
        // Start 4 and end 9 give node 6, because the division rounds down.
        return pathNodes[pathStartIndex + ((pathEndIndex - pathStartIndex) / 2)];
    }
}
