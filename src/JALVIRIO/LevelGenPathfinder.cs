// The game's own corridor pathfinder for Beneath level generation (lost from src, written anew from its callers):
// an A* search over one floor of BeneathLevel.tileTypes, 4-connected, from one room exit to another.
using System.Collections.Generic;
using UnityEngine;

namespace JALVIRIO
{
    public class LevelGenPath
    {
        /// <summary>
        /// Holds the tiles from start to end, both included, as grid x and z, and cost is the
        /// summed step costs of every tile entered after the start.
        /// </summary>
        public List<LevelGenPathNode> pathNodes = new List<LevelGenPathNode>();
        public float cost;
    }

    public static class LevelGenPathfinder
    {
        const int GridX = BeneathLevel.GridX, GridZ = BeneathLevel.GridZ;
        /// <summary>
        /// A room tile costs as much as three blank, corridor, door or SpecialGreen tiles, so a
        /// corridor goes around a room unless the detour is longer than that.
        /// </summary>
        const float RoomTileCost = 3f;

        /// <summary>
        /// One entry per tile of a floor, at index x * GridZ + z. It is shared by every call and is
        /// never cleared between searches, because stamps tell old entries apart.
        /// </summary>
        static LevelGenAstarPathNode[] nodes;
        static BinaryHeapLevelGen open;
        /// <summary>
        /// Each search gets the stamps reached = 2 * search and closed = 2 * search + 1. A node
        /// whose closed field holds neither stamp is untouched in this search, so its other fields
        /// are ignored.
        /// </summary>
        static int search;
        static readonly int[] stepX = { 1, -1, 0, 0 };
        static readonly int[] stepZ = { 0, 0, 1, -1 };

        // Settings: hCost is height times the tile distance to the end (height 2 leans the search hard toward
        // the end); a tile is not entered when its hCost is over the start's hCost times maxHCostDistanceMultiplier
        // (but never closer than minDistanceBeforeFail tiles from the end), nor more than minDistanceBeforeFail
        // tiles outside the floor's used area (level.levelMinMax) and the two exits, so a search that fails stays small.
        public static LevelGenPath FindPath(BeneathLevel level, int levelI, Vector3 start, Vector3 end, LevelGenPathfinderSettings settings, out bool failed)
        {
            failed = true;
            // Start and end are rounded to the nearest tile. If either falls off the grid or
            // levelI is not a floor, the method returns null with failed still true.
            int sx = Mathf.RoundToInt(start.x), sz = Mathf.RoundToInt(start.z);
            int ex = Mathf.RoundToInt(end.x), ez = Mathf.RoundToInt(end.z);
            if (!InGrid(sx, sz) || !InGrid(ex, ez) || levelI < 0 || levelI >= BeneathLevel.tileTypes.Length)
            {
                return null;
            }

            if (nodes == null)
            {
                nodes = new LevelGenAstarPathNode[GridX * GridZ];
                open = new BinaryHeapLevelGen();
            }
            // Before 2 * search + 1 could overflow, every node is zeroed and the count restarts.
            // After that the first stamps are 2 and 3, which a zeroed node matches neither of.
            if (search >= int.MaxValue / 2 - 1)
            {
                System.Array.Clear(nodes, 0, nodes.Length);
                search = 0;
            }
            search++;
            int reached = search * 2, closed = search * 2 + 1;
            open.Clear();

            Module.TileType[,] tiles = BeneathLevel.tileTypes[levelI];
            // Example: height 2, start (0,0), end (3,4) gives startH 2 * 7 = 14. With multiplier
            // 1.5 and minDistanceBeforeFail 5, maxH = max(21, 10) = 21, so tiles more than 10.5
            // tiles from the end are skipped.
            float weight = Mathf.Max(settings.height, 1);
            float startH = weight * (Mathf.Abs(ex - sx) + Mathf.Abs(ez - sz));
            float maxH = Mathf.Max(startH * settings.maxHCostDistanceMultiplier, weight * settings.minDistanceBeforeFail);
            int pad = Mathf.CeilToInt(settings.minDistanceBeforeFail);
            int minX = Mathf.Min(sx, ex), maxX = Mathf.Max(sx, ex), minZ = Mathf.Min(sz, ez), maxZ = Mathf.Max(sz, ez);
            int[] used = level != null && level.levelMinMax != null && levelI < level.levelMinMax.Length ? level.levelMinMax[levelI] : null;
            if (used != null && used[0] <= used[1] && used[2] <= used[3])
            {
                minX = Mathf.Min(minX, used[0]); maxX = Mathf.Max(maxX, used[1]);
                minZ = Mathf.Min(minZ, used[2]); maxZ = Mathf.Max(maxZ, used[3]);
            }
            // The box is padded by pad on every side and then clamped to the grid, so neighbour
            // lookups never index outside nodes or tiles.
            minX = Mathf.Max(0, minX - pad); maxX = Mathf.Min(GridX - 1, maxX + pad);
            minZ = Mathf.Max(0, minZ - pad); maxZ = Mathf.Min(GridZ - 1, maxZ + pad);
            int startIndex = sx * GridZ + sz, endIndex = ex * GridZ + ez;
            // A parent of -1 marks the start and stops the walk back in BuildPath.
            nodes[startIndex].Set(startH, startH, 0f, -1, reached);
            open.Add(new LevelGenBHInt(startH, startIndex));

            while (open.Count > 0)
            {
                LevelGenBHInt top = open.Remove();
                int index = top.val;
                // The heap can hold older, dearer entries for a node whose cost was lowered later.
                // Those entries, and any node already closed, are dropped here.
                if (nodes[index].closed == closed || top.priority > nodes[index].fCost)
                {
                    continue;
                }
                nodes[index].closed = closed;
                // The end is tested when it leaves the heap, not when it is pushed, so a cheaper
                // route to it found in the meantime is the one returned.
                if (index == endIndex)
                {
                    failed = false;
                    return BuildPath(endIndex);
                }

                int x = index / GridZ, z = index % GridZ;
                for (int i = 0; i < 4; i++)
                {
                    int nx = x + stepX[i], nz = z + stepZ[i];
                    if (nx < minX || nx > maxX || nz < minZ || nz > maxZ)
                    {
                        continue;
                    }
                    int next = nx * GridZ + nz;
                    if (nodes[next].closed == closed)
                    {
                        continue;
                    }
                    // Entering the end tile always costs 1 whatever its type, so an exit tile that
                    // StepCost would refuse can still be reached.
                    float stepCost = next == endIndex ? 1f : StepCost(tiles[nx, nz]);
                    if (stepCost < 0f)
                    {
                        continue;
                    }
                    float h = weight * (Mathf.Abs(ex - nx) + Mathf.Abs(ez - nz));
                    if (h > maxH)
                    {
                        continue;
                    }
                    float g = nodes[index].gCost + stepCost;
                    // A tile already reached in this search keeps its route unless the new one is
                    // strictly cheaper.
                    if (nodes[next].closed == reached && nodes[next].gCost <= g)
                    {
                        continue;
                    }
                    // The node is pushed again instead of being updated in the heap, and the check
                    // at the top of the loop discards the copy that has gone stale.
                    nodes[next].Set(g + h, h, g, index, reached);
                    open.Add(new LevelGenBHInt(g + h, next));
                }
            }
            // The heap ran empty within the box and the maxH limit, so there is no path and failed
            // stays true.
            return null;
        }

        public static void ClearGlobals()
        {
            // Frees the heap and node array, and the next FindPath allocates them again.
            if (open != null)
            {
                open.Dispose();
                open = null;
            }
            nodes = null;
            search = 0;
        }

        static bool InGrid(int x, int z)
        {
            return x >= 0 && z >= 0 && x < GridX && z < GridZ;
        }

        // Cost of stepping onto a tile, or -1 where a corridor may not go.
        static float StepCost(Module.TileType tileType)
        {
            switch (tileType)
            {
                case Module.TileType.Blank:
                case Module.TileType.Corridor:
                case Module.TileType.Door:
                case Module.TileType.SpecialGreen:
                    return 1f;
                case Module.TileType.Room:
                    return RoomTileCost;
                default:
                    return -1f;
            }
        }

        static LevelGenPath BuildPath(int endIndex)
        {
            LevelGenPath path = new LevelGenPath();
            path.cost = nodes[endIndex].gCost;
            // Example: start (2,5) to end (4,5) over a blank tile gives nodes (2,5), (3,5), (4,5)
            // after Reverse, with cost 1 + 1 = 2.
            for (int index = endIndex; index >= 0; index = nodes[index].parent)
            {
                path.pathNodes.Add(new LevelGenPathNode(index / GridZ, index % GridZ));
            }
            path.pathNodes.Reverse();
            return path;
        }
    }
}
