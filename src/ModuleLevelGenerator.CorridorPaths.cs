/*
 * Lays out and joins the rooms of a generated multi-floor level on a tile grid, then dresses it.
 * Rooms are nudged off overlaps, corridors are found between room exits with LevelGenPathfinder
 * and stamped into BeneathLevel.tileTypes, crowded corridor patches are rewritten from
 * find-and-replace pattern tables, and scenery, pursuers and challenge-room gates are spawned
 * around the placed modules. The shared state is the level object (grid conversion, intersection
 * tests, per-floor tile bounds in levelMinMax), the per-floor sceneModules arrays, the levelRNG
 * generator and the longCorridorsCreated list. Corridors need placed rooms, because paths start at
 * each module's exitLevelPositions, and the bounds they widen limit the later corridor sweep. The
 * public methods forward multiplayer events to the altar, trickster and fir boss setup objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using JALVIRIO;
using UnityEngine.AddressableAssets;
using Random = UnityEngine.Random;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    #region Room Bound Checks

    /// <summary>
    /// given a room and an array of rooms, checks to see if current room is intersecting with any other actual rooms
    /// </summary>
    /// <param name="room"></param>
    /// <param name="allRooms"></param>
    /// <returns></returns>
    private bool CheckForBoundsIntersection(Module room, Module[] allRooms)
    {
        // Collider bounds are world-space axis-aligned boxes, so rotated rooms are compared
        // through their enclosing boxes; the loop stops at the first overlap, so the result is
        // true as soon as any one other module overlaps.
        bool toReturn = false;
        Bounds bounds = room.GetComponent<BoxCollider>().bounds;
        for (int i = 0; i < allRooms.Length; i++)
        {
            // Empty slots and the room itself are skipped, so the room's own array can be passed
            // in without the room counting as overlapping itself.
            if (allRooms[i] == null || allRooms[i] == room)
            {
                continue;
            }

            if (allRooms[i].GetComponent<BoxCollider>().bounds.Intersects(bounds))
            {
                toReturn = true;
                break;
            }
        }

        return toReturn;
    }
    
    private bool CheckForIntersection(Module room, Module[] allRooms, int levelI)
    {
        // The result reduces to the grid test level.WouldRoomIntersect on floor levelI: true
        // exactly when that call reports an overlap.
        bool toReturn = true;

        if (toReturn && level.WouldRoomIntersect(room, levelI))
        {
            toReturn = true;
        }
        else
        {
            toReturn = false;
        }

        return toReturn;
    }

    /// <summary>
    /// returns false if placement failed => should change seed and start gen again.
    /// </summary>
    /// <param name="roomToMove"></param>
    /// <param name="allRooms"></param>
    /// <param name="moveDir"></param>
    private bool MoveRoomToValidLocation(Module roomToMove, Module[] allRooms, float moveDir, int levelI, RoomMoveAttemptStyle attemptStyle, ref int attempts)
    {
        // Fills the shared offsetDirs buffer with candidate directions: FourDirections uses
        // moveDir, both perpendiculars and the opposite; Arc fans out at 0, -35, -70, +35 and +70
        // degrees around moveDir; any other style uses moveDir alone. The buffer must hold at
        // least five entries for Arc, and only the first MaxInnerForLoopAttempt entries are read
        // below, so stale entries past that count are ignored.
        if (attemptStyle == RoomMoveAttemptStyle.FourDirections)
        {
            offsetDirs[0] = Vector2FromAngle(moveDir);
            offsetDirs[1] = Vector2FromAngle(moveDir + 90.0f);
            offsetDirs[2] = Vector2FromAngle(moveDir - 90.0f);
            offsetDirs[3] = Vector2FromAngle(moveDir + 180.0f);
        }
        else if (attemptStyle == RoomMoveAttemptStyle.Arc)
        {
            offsetDirs[0] = Vector2FromAngle(moveDir);
            offsetDirs[1] = Vector2FromAngle(moveDir - 35f);
            offsetDirs[2] = Vector2FromAngle(moveDir - 70f);
            offsetDirs[3] = Vector2FromAngle(moveDir + 35f);
            offsetDirs[4] = Vector2FromAngle(moveDir + 70f);
        }
        else
        {
            Vector2 dir = Vector2FromAngle(moveDir);
            offsetDirs[0].x = dir.x;
            offsetDirs[0].y = dir.y;
        }

        // Every candidate is measured from the starting position, not from the last spot tried, so
        // offsets never accumulate between directions or rounds.
        Vector3 originalPosition = roomToMove.transform.localPosition;
        Vector3 newPosition = roomToMove.transform.localPosition;
        
        bool Intersects = true;
        // attempts counts outer rounds and goes back through ref, so the caller can see how far
        // the search reached; each round tries every direction once.
        attempts = 0;
        
        int maxMoveAttempts = 150; 

        // Matches the number of directions filled above: 5 for Arc, 4 for FourDirections, 1 for
        // any other style.
        int MaxInnerForLoopAttempt = attemptStyle == RoomMoveAttemptStyle.Arc ? 5: attemptStyle == RoomMoveAttemptStyle.FourDirections ? 4 : 1;
        
        while (attempts < maxMoveAttempts)
        {
            for (int attemptLoop = 0; attemptLoop < MaxInnerForLoopAttempt; attemptLoop++)
            {
                // The test runs before the move, so the first pass checks the untouched starting
                // position, and each later test checks the position set on the previous iteration,
                // which may be the last direction of the prior round.
                if (level.WouldRoomIntersect(roomToMove, levelI) == false)
                {
                    Intersects = false;
                    break;
                }

                // The step grows with the round: 1 + 0.2·attempts through round 119, then 1 +
                // 0.3·attempts, so round 10 gives 3 and round 120 gives 37. Each axis offset is
                // rounded and scaled by 5, keeping the room on a 5-unit lattice around its start;
                // at round 0 a 45-degree direction gives 0.707, which rounds to 1, a 5-unit step
                // on both x and z.
                float addAmount = 1 + (attempts * (attempts < 120 ? 0.2f : 0.3f));
                
                newPosition.x = originalPosition.x + Mathf.Round(offsetDirs[attemptLoop].x * addAmount) * 5f;
                newPosition.z = originalPosition.z + Mathf.Round(offsetDirs[attemptLoop].y * addAmount) * 5f;
                roomToMove.transform.localPosition = newPosition;
            }

            // A free spot ends both loops at once and the room keeps that position.
            if (!Intersects)
            {
                break;
            }
            attempts++;
        }
        // Reaching 150 rounds means no tested spot was free (up to 750 candidates for Arc); the
        // room stays at the last position set instead of returning to originalPosition.
        if(attempts >= maxMoveAttempts)
        {
            Debug.Log("Reached attempt limit");
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// attempt to place a room exactly where designated on the X and Z. Doesn't care about y value.
    /// </summary>
    /// <returns></returns>
    private bool PlaceRoomNearPoint(Module roomToMove, int[] gridXZ, int levelI)
    {
        // Tries the exact grid point first, then rings of 20 positions 18 degrees apart at radii
        // 10, 20, … 200 world units, each offset snapped to a multiple of 5; the first spot that
        // does not intersect is kept. Only x and z change, so y stays the floor height from
        // GridToWorldPoint.
        Vector3 originalPosition = level.GridToWorldPoint(gridXZ[0], gridXZ[1], levelI);
        Vector3 newPosition = originalPosition;
        roomToMove.transform.localPosition = newPosition;
        if (level.WouldRoomIntersect(roomToMove, levelI) == false)
        {
            return true;
        }
        
        float spread = 10;
        for (int i = 0; i < 20; i++)
        {
            for (int j = 0; j < 20; j++)
            {
                // Example: i = 0, j = 5 is 90 degrees at radius 10; cos is about 0, giving offsetX
                // 0, and sin is 1, so 10 / 5 = 2 rounds to 2 and offsetZ is 10.
                float offsetX = Mathf.RoundToInt(Mathf.Cos(j * Mathf.PI * 0.1f) * (spread * (i + 1)) / 5f) * 5f;
                float offsetZ = Mathf.RoundToInt(Mathf.Sin(j * Mathf.PI * 0.1f) * (spread * (i + 1)) / 5f) * 5f;
                
                newPosition.x = originalPosition.x + offsetX;
                newPosition.z = originalPosition.z + offsetZ;
                roomToMove.transform.localPosition = newPosition;

                if (level.WouldRoomIntersect(roomToMove, levelI) == false)
                {
                    return true;
                }
            }
        }
        // All 400 ring positions overlapped; the room is left at the last one tried, 200 units out
        // at 342 degrees.
        return false;
    }
    
    #endregion

    #region Math Helper Functions
    
    float RandomDirectionAngle(float startingAngle, float maxAngleChange)
    {
        // Draws from the span startingAngle − maxAngleChange to startingAngle + maxAngleChange
        // using levelRNG, so the result follows the level's generator rather than
        // UnityEngine.Random.
        return levelRNG.Range(startingAngle - maxAngleChange, startingAngle + maxAngleChange);
    }

    private Vector2 RandomDirectionVector2(float startingAngle, float maxAngleChange)
    {
        // Same span as RandomDirectionAngle, turned into a unit vector by Vector2FromAngle.
        return Vector2FromAngle(levelRNG.Range(startingAngle - maxAngleChange, startingAngle + maxAngleChange));
    }

    private Vector2 Vector2FromAngle(float angle)
    {
        Vector2 vec;
        // Angles are degrees measured from +x toward +y, so 90 gives about (0, 1);
        // MoveRoomToValidLocation reads y as the world z offset.
        vec.x = Mathf.Cos(angle * Mathf.Deg2Rad);
        vec.y = Mathf.Sin(angle * Mathf.Deg2Rad);
        return vec;
    }
    
    private bool RoomBoundsIntersect(Module room1, Module room2)
    {
        // Reports no overlap for any pair; neither module is examined.
        return false;
    }
    
    
    private Vector2 RoundedVector2(Vector2 vec2)
    {
        Vector2 newVec;
        // Mathf.Round sends exact halves to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
        newVec.x = Mathf.Round(vec2.x);
        newVec.y = Mathf.Round(vec2.y);
        return newVec;
    }
    
    #endregion
    
    #region Corridor Creation
    
    /// <summary>
    /// returns false if path is missing somewhere
    /// </summary>
    /// <returns></returns>
    private bool GenerateCorridors()
    {
        // For each floor: chain the standard rooms i to i+1, add random back-links and
        // middle-third links when the current area is not 5, link the last standard room to
        // several earlier rooms on the last floor of area 0 level 0, then attach every special
        // room. Any false from a link returns at once, leaving corridors already stamped in place.
        for (int levelI = 0; levelI < level.numLevels; levelI++)
        {
            // Indexes below numStandardRooms are the chained main rooms; the rest of the floor's
            // array holds special rooms, handled by the last loop.
            int totalRooms = sceneModules[levelI].Length;
            // A floor with fewer than 2 rooms has nothing to connect, so it is skipped.
            if (totalRooms < 2)
            {
                continue;
            }
            int numStandardRooms = this.numStandardRooms[levelI];

            //everything is bidirectional.
            for (int i = 0; i < numStandardRooms - 1; i++)
            {
                // The chain link uses tryNextRoomOnFail, so if room i+1 cannot be reached the
                // search moves on to i+2 and beyond; generation fails only when no later room on
                // the floor is reachable.
                if (GenerateCorridorFromRoomToRoom(levelI, i, i + 1, true) == false)
                {
                    return false;
                }
                //If its not in the forest, (i.e. regular level), get more random connections at the front of the hallway
                if (Beneath.CurrentArea != 5)
                {
                    // Extra random links reach back over the chain; at i = 0, and at i = 0 or 1
                    // for the second link, the source index is negative and
                    // GenerateCorridorFromRoomToRoom returns true without building anything.
                    if (levelRNG.Range(0, 3) == 0)
                    {
                        if (GenerateCorridorFromRoomToRoom(levelI, i - 1, i + 1, false) == false)
                        {
                            return false;
                        }
                    }
                    if (levelRNG.Range(0, 6) == 0)
                    {
                        if (GenerateCorridorFromRoomToRoom(levelI, i - 2, i + 1, false) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            //If its not in the forest...
            if (Beneath.CurrentArea != 5)
            {
                //Connect a bunch of rooms together in the mid level if not fir
                int mid = numStandardRooms / 3;
                // i holds the loop end, 2·mid, and ii counts up from mid; every hit links room mid
                // to room 2·mid, so ii only sets how many draws are made. With 10 standard rooms
                // mid is 3, giving three draws, each success linking room 3 to room 6; with fewer
                // than 3 rooms mid is 0 and no draw happens.
                for (int i = mid * 2, ii = mid; ii < i; ii++)
                {
                    if (levelRNG.Range(0, 5) == 0)
                    {
                        if (GenerateCorridorFromRoomToRoom(levelI, mid, i, false) == false)
                        {
                            return false;
                        }
                    }
                }
                
                //Connect ending sequence to a random normal room in the bridge level
                if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0)
                {
                    // Only on the last floor; the connection count is drawn between
                    // numStandardRooms / 4 and numStandardRooms / 2, e.g. 3 to 6 for 12 rooms. The
                    // target is drawn below numStandardRooms − 2 and may advance on failure,
                    // skipping the source room.
                    if (levelI == level.numLevels - 1)
                    {
                        int connections = levelRNG.Range(numStandardRooms / 4, numStandardRooms / 2);
                        for (int i = 0; i < connections; i++)
                        {
                            if (GenerateCorridorFromRoomToRoom(levelI, numStandardRooms - 1,
                                    levelRNG.Range(0, numStandardRooms - 2), true) == false)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            //placed in order - the connectedRoom must be an "main" room (not placed special to that level / a wind tube etc)
            for (int i = numStandardRooms; i < totalRooms; i++)
            {
                //sanity check
                if (GenerateCorridorFromRoomToRoom(levelI, i, sceneModules[levelI][i].specialRoomConnectedFromIndex,
                        false) == false && GenerateCorridorFromRoomToRoom(levelI, i, 0, true) == false)
                {
                    // The && short-circuits, so the fallback search starting at room 0 runs only
                    // when the designated specialRoomConnectedFromIndex room cannot be reached;
                    // the floor fails only if both attempts find no path.
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Will connect exits from room1 to exits of room2. Will continue to look for room2 if room2 not connectable & tryNextRoomOnFail == true. Sequential room arrays.
    /// Returns true if all connections connected.
    /// </summary>
    /// <param name="room1">index</param>
    /// <param name="room2">index</param>
    private bool GenerateCorridorFromRoomToRoom(int levelI, int room1, int room2, bool tryNextRoomOnFail)
    {
        // A negative source, as produced by the i−1 and i−2 links at the start of the chain, or a
        // link from a room to itself, counts as success with nothing built.
        if (room1 < 0 || room1 == room2)
        {
            return true;
        }
        
        // Each while round compares every same-floor exit pair between room1 and room2 and keeps
        // the cheapest path; with no path and tryNextRoomOnFail set, room2 advances until the
        // floor's module array runs out.
        LevelGenPath path = null;
        LevelGenPathfinderSettings pathfindingSettings = LevelGenPathfinderSettings.Standard;
        while (path == null && room2 < sceneModules[levelI].Length)
        {
            for (int i = 0; i < sceneModules[levelI][room1].exits.Length; i++)
            {
                // An exit belongs to this floor only when its y, less (levelI − levelFloor) ·
                // LevelHeight, is about zero, so a module based on floor 0 examined at levelI 1
                // keeps only exits at y = LevelHeight and skips the rest.
                if (!Mathf.Approximately(sceneModules[levelI][room1].exits[i].position.y - ((levelI - sceneModules[levelI][room1].levelFloor) * BeneathLevel.LevelHeight), 0))
                {
                    continue;
                }
            
                for (int j = 0; j < sceneModules[levelI][room2].exits.Length; j++)
                {
                    if (!Mathf.Approximately(sceneModules[levelI][room2].exits[j].position.y -((levelI - sceneModules[levelI][room2].levelFloor) * BeneathLevel.LevelHeight), 0))
                    {
                        continue;
                    }

                    bool failed = false;
                    // Only paths FindPath reports as not failed are compared, and the lowest cost
                    // across all exit pairs wins, so one call stamps a single corridor between the
                    // two rooms.
                    LevelGenPath pathAttempt = LevelGenPathfinder.FindPath(level, levelI, sceneModules[levelI][room1].exitLevelPositions[i], sceneModules[levelI][room2].exitLevelPositions[j], pathfindingSettings, out failed);
                    if (failed == false)
                    {
                        if (path == null || pathAttempt.cost < path.cost)
                        {
                            path = pathAttempt;
                        }
                    }
                }   
            }
            if (path != null)
            {
                // Node positions are reshaped before stamping, so the tiles written below follow
                // the adjusted path.
                ResolvePathIssues(levelI, path);
                // Local copies of this floor's tile bounds, widened by each new corridor tile and
                // written back after the whole path is stamped.
                int minX = level.levelMinMax[levelI][0], maxX = level.levelMinMax[levelI][1], minZ = level.levelMinMax[levelI][2], maxZ = level.levelMinMax[levelI][3];
                // Trace: the first Blank tile sets the start with the counter at −1, and the
                // second sets it again at 0, so the first run records its second tile as start and
                // ends with a count one below its length; after a non-Blank tile resets the
                // counter to 0, later runs record their first tile and count every tile.
                int tilesInARow = -1;
                CorridorInfo cachedCorridorInfo;
                cachedCorridorInfo = new CorridorInfo();
                cachedCorridorInfo.levelIndex = levelI;
                cachedCorridorInfo.pathNodes = path.pathNodes;
                
                int totalPathCount = path.pathNodes.Count;
                for (int i = 0; i < totalPathCount; i++)
                {
                    int x = path.pathNodes[i].positionX, z = path.pathNodes[i].positionZ;

                    // Only Blank tiles turn into Corridor; tiles already owned by rooms or earlier
                    // corridors end the current run and keep their type.
                    if (BeneathLevel.tileTypes[levelI][x, z] == Module.TileType.Blank)
                    {
                        //this whole thing is just for resizing the level min-max X and Y to generate lights etc
                        if (minX > x)
                        {
                            minX = x;
                        }
                        else if (maxX < x)
                        {
                            maxX = x;
                        }

                        if (minZ > z)
                        {
                            minZ = z;
                        }
                        else if (maxZ < z)
                        {
                            maxZ = z;
                        }

                        
                        BeneathLevel.tileTypes[levelI][x, z] = Module.TileType.Corridor;
                        
                        if (tilesInARow <= 0)
                        {
                            cachedCorridorInfo.startX = x;
                            cachedCorridorInfo.startZ = z;
                            cachedCorridorInfo.pathStartIndex = i;
                        }
                        
                        cachedCorridorInfo.endX = x;
                        cachedCorridorInfo.endZ = z;
                        cachedCorridorInfo.pathEndIndex = i;

                        tilesInARow++;
                    }
                    else
                    {
                        // A run ending on a non-Blank tile is recorded when its count exceeds
                        // NumTilesInARowForLongCorridor; the check after the loop covers a run
                        // that reaches the path's final node.
                        if (tilesInARow > NumTilesInARowForLongCorridor)
                        {
                            longCorridorsCreated.Add(cachedCorridorInfo);
                        }
                        
                        tilesInARow = 0;
                    }
                }

                if (tilesInARow > NumTilesInARowForLongCorridor)
                {
                    longCorridorsCreated.Add(cachedCorridorInfo);
                }

                level.levelMinMax[levelI][0] = minX;
                level.levelMinMax[levelI][1] = maxX;
                level.levelMinMax[levelI][2] = minZ;
                level.levelMinMax[levelI][3] = maxZ;
                // The first round that yields a path stops the search over later rooms.
                break;
            }
            
            if (tryNextRoomOnFail)
            {
                // room2 steps to the next index and over room1, so a room is never paired with
                // itself; the while condition ends the search at the array end.
                room2++;
                if (room2 == room1)
                {
                    room2++;
                }
            }
            else
            {
                break;
            }
        }

        if (path == null)
        {
            // Passing the module as the log context lets the editor highlight the room that could
            // not be joined.
            Debug.Log("Failed to find way out of room on level " + levelI + ": " + sceneModules[levelI][room1].name, sceneModules[levelI][room1]);
            return false;
        }

        return true;
    }

    
    private void ResolvePathIssues(int levelFloor, LevelGenPath path)
    {
        // Scans the path for staircases, where the step kind alternates between steps that keep x
        // and steps that change x, and rewrites one node when three switches occur in a row. After
        // each rewrite the scan restarts from the first node, up to 50 restarts, so later nodes
        // are always judged on the edited path.
        int nodesOnTheSameSide = 0;
        int prevX = path.pathNodes[0].positionX;
        int count = path.pathNodes.Count;
        // A single-node path is left as it is, with a warning.
        if (count < 2)
        {
            Debug.LogWarning("Corridor path has less than 2 nodes");
            return;
        }

        // True when the first step keeps x, i.e. moves along z; the counter below grows only while
        // each step has the opposite kind to the one before.
        bool checkingVertically = path.pathNodes[0].positionX == path.pathNodes[1].positionX;

        bool resolvedProblem = false;
        int issueAttempts = 0;
        
        for (int i = 1; i < count; i++)
        {
            int x = path.pathNodes[i].positionX, z = path.pathNodes[i].positionZ;
            
            if (checkingVertically)
            {
                if (x != prevX)
                {
                    nodesOnTheSameSide++;
                }
                else
                {
                    nodesOnTheSameSide = 0;
                }
            }
            else
            {
                if (x == prevX)
                {
                    nodesOnTheSameSide++;
                }
                else
                {
                    nodesOnTheSameSide = 0;
                }
            }

            // Three switches in a row trigger the rewrite at node i, looking back at nodes i−1 and
            // i−2.
            if (nodesOnTheSameSide == 3)
            {
                nodesOnTheSameSide = 0;
                // The corner is node i mirrored through node i−1, and straight is the corner
                // mirrored away from node i−2. Example: nodes (0,0), (0,1), (1,1), (1,2), (2,2)
                // trigger at i = 4, giving corner (0,2) and straight (−1,3); the default case
                // moves node i−2 from (1,1) to (0,2), turning the staircase into the single bend
                // (0,0)…(0,2)…(2,2).
                int cornerX = path.pathNodes[i - 1].positionX + (path.pathNodes[i - 1].positionX - x);
                int cornerZ = path.pathNodes[i - 1].positionZ + (path.pathNodes[i - 1].positionZ - z);
                
                int straightX = cornerX + (cornerX - path.pathNodes[i - 2].positionX);
                int straightZ = cornerZ + (cornerZ - path.pathNodes[i - 2].positionZ);

                switch (BeneathLevel.tileTypes[levelFloor][straightX, straightZ])
                {
                    // When the straight tile is Wall, SpecialGreenWall or any SpecialRed kind,
                    // node i−1 moves instead, to node i−1 offset by (node i−2 − old corner); both
                    // inner branches make that same move, and the wall case only adds a log line.
                    case Module.TileType.Wall:
                    case Module.TileType.SpecialRed:
                    case Module.TileType.SpecialGreenWall:
                    case Module.TileType.SpecialRed20:
                    case Module.TileType.SpecialRed40:
                    case Module.TileType.SpecialRed60:
                    case Module.TileType.SpecialRed80:
                        //move previous index straight

                        cornerX = path.pathNodes[i - 1].positionX + (path.pathNodes[i - 2].positionX - cornerX);
                        cornerZ = path.pathNodes[i - 1].positionZ + (path.pathNodes[i - 2].positionZ - cornerZ);
                        
                        straightX = cornerX + (cornerX - path.pathNodes[i - 1].positionX);
                        straightZ = cornerZ + (cornerZ - path.pathNodes[i - 1].positionZ);

                        switch (BeneathLevel.tileTypes[levelFloor][straightX, straightZ])
                        {
                            case Module.TileType.Wall:
                            case Module.TileType.SpecialRed:
                            case Module.TileType.SpecialGreenWall:
                            case Module.TileType.SpecialRed20:
                            case Module.TileType.SpecialRed40:
                            case Module.TileType.SpecialRed60:
                            case Module.TileType.SpecialRed80:
                                path.pathNodes[i - 1].positionX = cornerX;
                                path.pathNodes[i - 1].positionZ = cornerZ;
                                Debug.Log("STUFF IN THE WAY OF DOING WHAT WE NEED BUT GONNA DO IT ANYWAY CAUSE OTHERWISE PROB HAVE BAD CORRIDORS");
                                break;
                            default:
                                path.pathNodes[i - 1].positionX = cornerX;
                                path.pathNodes[i - 1].positionZ = cornerZ;
                                break;
                        }
                        resolvedProblem = true;
                        break;
                    default:
                        path.pathNodes[i - 2].positionX = cornerX;
                        path.pathNodes[i - 2].positionZ = cornerZ;
                        resolvedProblem = true;
                        break;
                }
                
                // These values matter only once 50 restarts are spent; before that the restart
                // below overwrites them.
                prevX = path.pathNodes[i - 1].positionX;

                checkingVertically = prevX == path.pathNodes[i - 2].positionX;
            }
            else
            {
                checkingVertically = prevX == x;
                prevX = x;
            }

            if (resolvedProblem)
            {
                resolvedProblem = false;

                // Setting i to 0 makes the loop increment resume at node 1, rescanning the whole
                // edited path; after 50 restarts rewrites still happen but the scan simply carries
                // on forward.
                if (issueAttempts < 50)
                {
                    issueAttempts++;
                    i = 0;
                    nodesOnTheSameSide = 0;
                    prevX = path.pathNodes[0].positionX;
                    checkingVertically = path.pathNodes[0].positionX == path.pathNodes[1].positionX;
                }
            }
        }
       
    }
    
    #endregion

    #region Corridor Resolvers

    /// <summary>
    /// Sweeps a window anchored at each cell (xx, zz) of each floor's corridor bounds. Windows
    /// whose corridor-or-door count is high enough are matched against the find-and-replace tables
    /// from largest to smallest, and only the first match is rewritten; each rewrite steps the
    /// sweep back to recheck the cells it touched.
    /// </summary>
    private void ResolveCorridorIssues()
    {
        for (int levelI = 0; levelI < level.numLevels; levelI++)
        {
            // Bounds are padded by 2 cells and clamped to the range 2 to 1021 so windows stay
            // inside the grid arrays.
            int x = Mathf.Max(2, level.levelMinMax[levelI][0] - 2);
            int X = Mathf.Min(1021, level.levelMinMax[levelI][1] + 2);
            int z = Mathf.Max(2, level.levelMinMax[levelI][2] - 2);

            int Z = Mathf.Min(1021, level.levelMinMax[levelI][3] + 2); 

            // Counts rewrites on this floor; past 50 the method returns.
            int issueAttempts = 0;
            //search 5x5, 4x5, 5x4, 4x4, 3,4, 4,3, 3x3
            int infoSize5x5 = FindAndReplaceCorridorSections5x5.Length;
            int infoSize4x5_5x4 = FindAndReplaceCorridorSections4x5_5x4.Length;
            int infoSize4x4 = FindAndReplaceCorridorSections4x4.Length;
            int infoSize3x4_4x3 = FindAndReplaceCorridorSections3x4_4x3.Length;
            int infoSize3x3 = FindAndReplaceCorridorSections3x3.Length;
            
            for (int xx = x; xx < X; xx++)
            {
                bool foundCorridorInRow = false;

                for (int zz = z; zz < Z; zz++)
                {
                    bool foundCorridor = false;

                    //we replace groups of tiles with other kinds of groups of tiles:
                    //corridors in specific spaces are denser in the space, sure, but NOT impassable.

                    if (CorridorOrDoorInArea(levelI, xx, zz, 5, 5, out int doorCountIn5x5))
                    {
                        // The count returned by CorridorOrDoorInArea must exceed 4 for any table
                        // to be tried; below that the cell is skipped without marking the row.
                        if (doorCountIn5x5 <= 4)
                        {
                            continue;
                        }
                        
                        foundCorridorInRow = true;
                                    
                        // Square tables hold pairs: the pattern at i and its replacement at i + 1.
                        for (int i = 0; i < infoSize5x5; i += 2)  //arrays of 2
                        {
                            if (CorridorMatchEnforceEmpty(levelI, xx,zz, 5, 5, FindAndReplaceCorridorSections5x5[i]) == false)
                            {
                                continue;
                            }
                            
                            CorridorReplace(levelI, xx, zz, 5, 5, FindAndReplaceCorridorSections5x5[i + 1]);
                            foundCorridor = true;
                            break;
                        }

                        if (foundCorridor == false)
                        {
                            // Rectangular tables hold groups of four: a 4×5 pattern and
                            // replacement at i and i + 1, then a 5×4 pattern and replacement at i
                            // + 2 and i + 3; the 4×5 form is tried first within each group.
                            for (int i = 0; i < infoSize4x5_5x4; i += 4)
                            {
                                if (CorridorMatchEnforceEmpty(levelI, xx, zz, 4, 5, FindAndReplaceCorridorSections4x5_5x4[i]) == false)
                                {
                                    if (CorridorMatchEnforceEmpty(levelI, xx, zz, 5, 4, FindAndReplaceCorridorSections4x5_5x4[i + 2]) == false)
                                    {
                                        continue;
                                    }

                                    CorridorReplace(levelI, xx, zz, 5, 4, FindAndReplaceCorridorSections4x5_5x4[i + 3]);
                                    foundCorridor = true;
                                    break;
                                }

                                CorridorReplace(levelI, xx, zz, 4, 5, FindAndReplaceCorridorSections4x5_5x4[i + 1]);
                                foundCorridor = true;
                                break;
                            }

                            if (foundCorridor == false)
                            {
                                // The remaining tables follow in size order, 4×4, then 3×4 or 4×3,
                                // then 3×3, using the same pair or quad layout as above.
                                for (int i = 0; i < infoSize4x4; i += 2)
                                {
                                    if (CorridorMatchEnforceEmpty(levelI, xx, zz, 4, 4, FindAndReplaceCorridorSections4x4[i]) == false)
                                    {
                                        continue;
                                    }
                                    
                                    CorridorReplace(levelI, xx, zz, 4, 4, FindAndReplaceCorridorSections4x4[i + 1]);
                                    foundCorridor = true;
                                    break;
                                }

                                if (foundCorridor == false)
                                {
                                    for (int i = 0; i < infoSize3x4_4x3; i += 4)
                                    {
                                        if (CorridorMatchEnforceEmpty(levelI, xx, zz, 3, 4, FindAndReplaceCorridorSections3x4_4x3[i]) == false)
                                        {
                                            if (CorridorMatchEnforceEmpty(levelI, xx, zz, 4, 3, FindAndReplaceCorridorSections3x4_4x3[i + 2]) == false)
                                            {
                                                continue;
                                            }
                                            
                                            CorridorReplace(levelI, xx, zz, 4, 3, FindAndReplaceCorridorSections3x4_4x3[i + 3]);
                                            foundCorridor = true;
                                            break;
                                        }

                                        CorridorReplace(levelI, xx, zz, 3, 4, FindAndReplaceCorridorSections3x4_4x3[i + 1]);
                                        foundCorridor = true;
                                        break;
                                    }

                                    if (foundCorridor == false)
                                    {
                                        for (int i = 0; i < infoSize3x3; i += 2)
                                        {
                                            if (CorridorMatchEnforceEmpty(levelI, xx, zz, 3, 3, FindAndReplaceCorridorSections3x3[i]) == false)
                                            {
                                                continue;
                                            }
                                            
                                            CorridorReplace(levelI, xx, zz, 3, 3, FindAndReplaceCorridorSections3x3[i + 1]);
                                            foundCorridor = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (foundCorridor)
                        {
                            issueAttempts++;
                            if (issueAttempts > 50)
                            {
                                return;
                            }

                            // Stepping back 5 cells on both axes makes the sweep recheck windows
                            // that overlap the replaced area before moving on.
                            xx -= 5;
                            zz -= 5;
                            foundCorridorInRow = true;
                        }
                    }
                    else
                    {
                        zz++;
                        //skip a bigger amount because found a big empty space
                    }
                }
                
                if (foundCorridorInRow == false)
                {
                    xx++;
                    //skip a bigger amount because found a big empty space
                }
            }
        }
    }
    
    #endregion

    #region Additional Features Generation
    
    private bool PlaceAdditionalFeatures()
    {
        // Calls GetCenterPathPosition on each corridor recorded by GenerateCorridorFromRoomToRoom;
        // foundCorridorIssues keeps its false start value throughout.
        bool foundCorridorIssues = false;

        for (int i = longCorridorsCreated.Count, ii = 0; ii < i; ii++)
        {
            longCorridorsCreated[ii].GetCenterPathPosition();
        }

        return foundCorridorIssues;
    }
    
    #endregion
    
    #region Objects Generation

    private void PlaceAltar()
    {
        // Picks one ModuleAltar in the scene with GetRandomRange, not levelRNG, and instantiates
        // islandAltar at that altar's position and rotation.
        var foundAltars = FindObjectsOfType<ModuleAltar>(); 
        int totalAltars = foundAltars.Length;
        int r = GetRandomRange(0, totalAltars);

        Object.Instantiate(islandAltar, foundAltars[r].altarPosition.position,
            foundAltars[r].altarPosition.rotation);
    }


    public void OtherPlayerTriggeredIslandAltarSequence()
    {
        // Starts the sequence on the first IslandAltar found, if any, on every peer.
        IslandAltar foundAltar = FindObjectOfType<IslandAltar>();
        if (foundAltar)
        {
            foundAltar.BeginIslandArtifactSequence(); 
        }

        // Only the host relays the trigger message to the other players, zeroes intensity, stops
        // enemies targeting players and sets both enemy-destroy flags.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeIslandAltarTrigger), PTTRNet.MessageTypeIslandAltarTrigger);
            if (BeneathIntensity.Instance)
            {
                BeneathIntensity.Instance.zeroIntensity = true;
            }
            
            CharacterManager.StopEnemiesTargetingPlayer();
            DestroyAllOriginalEnemies = true;
            DestroyAllSpawnedEnemies = true;
        }
    }

    public void OtherPlayerTriggeredTricksterGlitchButton(byte buttonIndex)
    {
        // Null button slots are skipped and only the first button whose buttonNum matches fires
        // DoButtonEvent(true).
        if (tricksterBossSetup && tricksterBossSetup.powerButtons != null)
        {
            for (int i = tricksterBossSetup.powerButtons.Length, ii = 0; ii < i; ii++)
            {
                if (!tricksterBossSetup.powerButtons[ii])
                {
                    continue;
                }

                WorldButtonTriBoss wb = tricksterBossSetup.powerButtons[ii].GetComponent<WorldButtonTriBoss>();
                if (wb && wb.buttonNum == buttonIndex)
                {
                    wb.DoButtonEvent(true);
                    
                    break;
                }
            }
        }
    }

    public void CreateTricksterGlitchButton(byte buttonIndex)
    {
        if (tricksterBossSetup)
        {
            // Does nothing until a tricksterBossSetup is assigned.
            tricksterBossSetup.ClientCreatePowerButton(buttonIndex);
        }
    }
    
    #endregion
    
    #region Boss Arenas

    public void LaserKatanaRoutine(Weapon weapon)
    {
        // This and the following boss methods forward to firBossSetup and do nothing while it is
        // unset.
        if (firBossSetup)
        {
            firBossSetup.RunLaserKatanaRoutine2(weapon);
        }
    }
    
    public void EndBossFlash(float flashTime)
    {
        if (firBossSetup)
        {
            firBossSetup.ClientFlash(flashTime);
        }
    }
    
    public void EndBossPillar(byte pillarType)
    {
        if (firBossSetup)
        {
            // Values 0 to 3 select Pillars1, Pillars2, Pillars3 and PillarsComplete; any other
            // byte is ignored.
            switch (pillarType)
            {
                case 0:
                    firBossSetup.Pillars1();
                    break;
                case 1:
                    firBossSetup.Pillars2();
                    break;
                case 2:
                    firBossSetup.Pillars3();
                    break;
                case 3:
                    firBossSetup.PillarsComplete();
                    break;
            }
        }
    }

    public void EndBossThrone(byte throneType)
    {
        if (firBossSetup)
        {
            // The byte is passed through unchanged to ClientThroneSit.
            firBossSetup.ClientThroneSit(throneType);
        }
    }
    #endregion

    #region Enemies
    
    private void PlacePursuersInFir()
    {
        // Uses floor 0 modules as anchors for every pursuer.
        int sceneModulesLength = sceneModules[0].Length;

        for (int i = 0; i < firPursuers.Length; i++)
        {
            // Only a single player or the host chooses positions; other peers activate the pursuer
            // where it already is.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                bool placed = false;
                for (int c = 0; c < 10; c++)
                {
                    float angle = levelRNG.Range(0f, Mathf.PI * 2f);
                    float cos = Mathf.Cos(angle);
                    float sin = Mathf.Sin(angle);

                    // Each of up to 10 tries picks a random floor 0 module and a point 8 grid
                    // cells from it in a random direction, accepted only if it lies more than 30
                    // units from the start and has no module within range 2.
                    int r = levelRNG.Range(0, sceneModulesLength);

                    Module module = sceneModules[0][r];

                    int[] pos = level.WorldToGridPoint(module.transform.localPosition);
                    pos[0] += Mathf.RoundToInt(cos * 8);
                    pos[1] += Mathf.RoundToInt(sin * 8);

                    Vector3 worldPos = level.GridToWorldPoint(pos[0], pos[1], 0);

                    // Squared distances avoid a square root; 30f * 30f is 900.
                    if (PrideTor.DistanceSqr(worldPos, level.startPosition) > 30f * 30f)
                    {
                        if (!level.AnyModulesInRange(pos[0], pos[1], 0, 2))
                        {
                            firPursuers[i].transform.position = worldPos;
                            firPursuers[i].transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
                            placed = true;
                            break;
                        }
                    }
                }

                // The fallback draws a point within 80 units of the origin up to 10 times, seeking
                // one at least 30 units from the start; the last draw is used even if still too
                // close. These points and all rotations come from UnityEngine.Random, not
                // levelRNG.
                if (!placed)
                {
                    int iterations = 10;

                    Vector2 pos;

                    do
                    {
                        // The Vector2 holds x and z, which become x and z of the world position
                        // below with y set to 0.
                        pos = Random.insideUnitCircle * 80f;
                        iterations--;
                    } while (iterations > 0 && PrideTor.DistanceXZSqr(pos, level.startPosition) < 30f * 30f);

                    firPursuers[i].transform.position = new Vector3(pos.x, 0, pos.y);
                    firPursuers[i].transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
                }
            }

            // Every peer activates the pursuer and sets it idle, whoever chose the position.
            firPursuers[i].SetActive(true);
            firPursuers[i].GetComponent<EnemyGhost>().SetToIdle();

            // The host then syncs each ghost's position to the other players.
            if (NetworkManager.IsMultiplayerAndHost)
            {
                EnemyGhost ghost = firPursuers[i].GetComponent<EnemyGhost>();
                if (ghost)
                {
                    ghost.SyncPosition(); 
                }
            }
        }
    }

    #endregion
    
    #region Passive Scenery Generation

    private IEnumerator PlaceScenery()
    {
        // Scenery is placed on floor 0 in three passes, each at a fixed distance from a randomly
        // chosen room, with a required clearance from other modules.
        int numDistantSceneryModules = useModuleCollection.modulesSceneryDistantStr.Length;
        int numCloseSceneryModules = useModuleCollection.modulesSceneryCloseStr.Length;
        int numCloserSceneryModules = useModuleCollection.modulesSceneryCloserStr.Length;
        // hard coded level 1 scenery gen
        //distant first
        int numSceneModules = sceneModules[0].Length;
        // Distant pass: 20 items, 30 cells from a random room, with no module within range 15;
        // each item gets up to 10 tries and is dropped if all fail.
        for (int i = 0; i < 20; i++)
        {
            int[] gridPoint;
            for (int pass = 0; pass < 10; pass++)
            {
                float angle = levelRNG.Range(0, 360f);
                float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
                float sin = Mathf.Sin(angle * Mathf.Deg2Rad);

                Module tempMod = sceneModules[0][levelRNG.Range(0, numSceneModules)];

                gridPoint = level.WorldToGridPoint(tempMod.transform.localPosition);
                gridPoint[0] += Mathf.RoundToInt(cos * 30f);
                gridPoint[1] += Mathf.RoundToInt(sin * 30f);
                if (level.AnyModulesInRange(gridPoint[0], gridPoint[1], 0, 15) == false)
                {
                    ModuleLevelGenerator.AddressableModule amod = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modulesSceneryDistantStr[levelRNG.Range(0, numDistantSceneryModules)]);

                    // The coroutine waits for the addressable module to load before instantiating
                    // it, so only one scenery asset loads at a time.
                    yield return StartCoroutine(WaitForModuleToLoad(amod));

                    // Rotation is a multiple of 90 degrees drawn from levelRNG; the instance is
                    // parented to levelTransform and registered at its grid point with
                    // AssignModuleTypesToLevel.
                    GameObject spawnedSceneMod = Object.Instantiate(amod.module, level.GridToWorldPoint(gridPoint[0], gridPoint[1], 0), Quaternion.Euler(0f, 90f * levelRNG.Range(0, 4), 0f));
                    spawnedSceneMod.transform.parent = levelTransform;
                    AssignModuleTypesToLevel(spawnedSceneMod.GetComponent<Module>(), 0, gridPoint[0], gridPoint[1]);
                    break;
                }
            }
        }
        
        //close objects
        for (int i = 0; i < 40; i++)
        {
            // Close pass: 40 items, 13 cells from a random room, with no module within range 5, up
            // to 10 tries each.
            for (int pass = 0; pass < 10; pass++)
            {
                float angle = levelRNG.Range(0, 360f);
                float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
                float sin = Mathf.Sin(angle * Mathf.Deg2Rad);

                Module tempMod = sceneModules[0][levelRNG.Range(0, numSceneModules)];

                int[] gridPoint = level.WorldToGridPoint(tempMod.transform.localPosition);
                gridPoint[0] += Mathf.RoundToInt(cos * 13f);
                gridPoint[1] += Mathf.RoundToInt(sin * 13f);
                if (!level.AnyModulesInRange(gridPoint[0], gridPoint[1], 0, 5))
                {
                    ModuleLevelGenerator.AddressableModule amod = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modulesSceneryCloseStr[levelRNG.Range(0, numCloseSceneryModules)]);

                    yield return StartCoroutine(WaitForModuleToLoad(amod));

                    GameObject spawnedSceneMod = Object.Instantiate(amod.module, level.GridToWorldPoint(gridPoint[0], gridPoint[1], 0), Quaternion.Euler(0f, 90f * levelRNG.Range(0, 4), 0f));
                    spawnedSceneMod.transform.parent = levelTransform;
                    AssignModuleTypesToLevel(spawnedSceneMod.GetComponent<Module>(), 0, gridPoint[0], gridPoint[1]);
                    break;
                }
            }
        }
        
        //closest objects
        for (int i = 0; i < 60; i++)
        {
            // Closest pass: 60 items, 5 cells from a random room, with no module within range 2,
            // up to 10 tries each.
            for (int pass = 0; pass < 10; pass++)
            {
                // Here the angle is drawn in radians, 0 to 2π, where the earlier passes draw
                // degrees and convert.
                float angle = levelRNG.Range(0f, 360f * Mathf.Deg2Rad);
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);

                Module tempMod = sceneModules[0][levelRNG.Range(0, numSceneModules)];

                int[] gridPoint = level.WorldToGridPoint(tempMod.transform.localPosition);
                gridPoint[0] += Mathf.RoundToInt(cos * 5f);
                gridPoint[1] += Mathf.RoundToInt(sin * 5f);
                if (!level.AnyModulesInRange(gridPoint[0], gridPoint[1], 0, 2))
                {
                    ModuleLevelGenerator.AddressableModule amod = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modulesSceneryCloserStr[levelRNG.Range(0, numCloserSceneryModules)]);

                    yield return StartCoroutine(WaitForModuleToLoad(amod));

                    GameObject spawnedSceneMod = Object.Instantiate(amod.module, level.GridToWorldPoint(gridPoint[0], gridPoint[1], 0), Quaternion.Euler(0f, 90f * levelRNG.Range(0, 4), 0f));
                    spawnedSceneMod.transform.parent = levelTransform;
                    AssignModuleTypesToLevel(spawnedSceneMod.GetComponent<Module>(), 0, gridPoint[0], gridPoint[1]);
                    break;
                }
            }
        }
    }
    
    #endregion
    
    #region Challenge Room Gates

    private IEnumerator PlaceChallengeGates()
    {
        // Puts a gate on each exit of every challenge or captive room whose exitEndCaps entry is
        // set, one instantiation at a time.
        for (int lI = 0; lI < level.numLevels; lI++)
        {
            for (int i = 0; i < sceneModules[lI].Length; i++)
            {
                Module module = sceneModules[lI][i];

                if (module.isChallengeRoom || module.isCaptiveRoom)
                {
                    ChallengeRoom cr = module.GetComponent<ChallengeRoom>();
                    CaptiveRoom captr = module.GetComponent<CaptiveRoom>();
                    int numDoors = module.exitEndCaps.Length;
                    for (int j = 0; j < numDoors; j++)
                    {
                        // exitEndCaps is indexed in step with exits and exitLevelPositions, so j
                        // selects the same exit in all three.
                        if (module.exitEndCaps[j] == true)
                        {
                            Vector3 pos = module.exitLevelPositions[j];
                            
                            // exitLevelPositions store grid x, floor index as y and grid z, so y
                            // is cast to the floor for GridToWorldPoint.
                            pos = level.GridToWorldPoint(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z), (int)pos.y);

                            // The gate faces opposite the exit's direction.
                            AsyncOperationHandle<GameObject> operation =  Addressables.InstantiateAsync(useModuleCollection.challengeGateRef, pos, Quaternion.LookRotation(-module.exits[j].direction));
                            // Polls once per frame until the handle is done or no longer valid.
                            while (operation.IsValid() && !operation.IsDone)
                            {
                                yield return null;
                            }
                            
                            // The gate is registered with whichever of ChallengeRoom and
                            // CaptiveRoom the module carries, possibly both.
                            ChallengeRoomAirlock gate = operation.Result.GetComponent<ChallengeRoomAirlock>();
                            if (cr)
                            {
                                cr.AddAirlock(gate);
                            }

                            if (captr)
                            {
                                captr.AddAirlock(gate);
                                // captiveRoom ends up holding the captive room of the last gate
                                // placed.
                                captiveRoom = captr;
                            }

                            // Both gates of each new airlock are opened immediately after
                            // registration.
                            gate.OpenBothGates(true);
                        }
                    }
                }
            }
        }
    }
    
    #endregion
}
