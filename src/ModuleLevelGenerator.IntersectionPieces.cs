/*
 * Places the small connecting prefabs of a generated multi-floor grid level, then finishes scene
 * setup once the layout exists. Each Place… coroutine takes a random key from a list in
 * useModuleCollection using levelRNG and waits for that prefab to load. It then hands the prefab
 * to PlaceIntersectionCommon, which instantiates it at a grid cell, adds it to corridorModules and
 * writes its tile types into BeneathLevel.tileTypes. Failure is ORed into the shared routineFailed
 * flag rather than returned. PlaceEndCaps and PlaceStartAndEndModules read that same tile grid to
 * decide where caps and stairs go, so rooms and corridors must already be written into it. The
 * other methods replace vending-machine placeholders, render reflection probes and shadow maps,
 * and size the pathfinding volume from level.levelMinMax.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Unity.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Walks every door of every module on every floor and puts an end cap where the cell beyond a
    /// door is not walkable. Each cap runs as a nested coroutine, so its prefab is loaded and its
    /// tiles are stamped before the next door's neighbour is read.
    /// </summary>
    private IEnumerator PlaceEndCaps()
    {
        for (int levelI = 0; levelI < level.numLevels; levelI++)
        {
            int numModules = sceneModules[levelI].Length;
            for (int roomI = 0; roomI < numModules; roomI++)
            {
                Module module = sceneModules[levelI][roomI];
                int numDoors = module.exitLevelPositions.Count;

                // Challenge and captive rooms get a fresh array with one false entry per door,
                // filled in below. Other modules keep whatever exitEndCaps they already had, and
                // this method never writes to it.
                if (module.isChallengeRoom || module.isCaptiveRoom)
                {
                    module.exitEndCaps = new bool[numDoors];
                }

                for (int doorI = 0; doorI < numDoors; doorI++)
                {
                    Vector3 exitPos = module.exitLevelPositions[doorI];
                    int x = Mathf.RoundToInt(exitPos.x);
                    int z = Mathf.RoundToInt(exitPos.z);
                    // Exit positions are floats, so they are rounded to the integer grid indices.
                    // Only a door whose own cell is a Door tile is examined further.
                    Module.TileType exitTileType = BeneathLevel.tileTypes[levelI][x, z];

                    bool endCapped = false;
                    if (exitTileType == Module.TileType.Door)
                    {
                        // Steps one cell along the exit direction to read the neighbour, then
                        // steps back. The cap is therefore placed on the door cell itself, not on
                        // the neighbour.
                        x += Mathf.RoundToInt(module.exits[doorI].direction.x);
                        z += Mathf.RoundToInt(module.exits[doorI].direction.z);
                        Module.TileType otherExitTileType = BeneathLevel.tileTypes[levelI][x, z];
                        x -= Mathf.RoundToInt(module.exits[doorI].direction.x);
                        z -= Mathf.RoundToInt(module.exits[doorI].direction.z);

                        // Any neighbour other than Room, Door, Corridor or SpecialGreen counts as
                        // a dead end that needs a cap.
                        if (otherExitTileType != Module.TileType.Room && otherExitTileType != Module.TileType.Door &&
                            otherExitTileType != Module.TileType.Corridor &&
                            otherExitTileType != Module.TileType.SpecialGreen)
                        {
                            // Rotations map +x to 0, -x to 180, +z to 270 and -z to 90 degrees
                            // about Y. Components are compared with 0.5, so only axis-aligned
                            // exits pick a branch. A zero direction places nothing here but still
                            // sets endCapped below.
                            if (module.exits[doorI].direction.x > 0.5f)
                            {
                                // place end cap - +x dir
                                yield return StartCoroutine(PlaceEndCap(levelI, x, z, 0));
                            }
                            else if (module.exits[doorI].direction.x < -0.5f)
                            {
                                // place end cap - -x dir
                                yield return StartCoroutine(PlaceEndCap(levelI, x, z, 180));
                            }
                            else if (module.exits[doorI].direction.z > 0.5f)
                            {
                                // place end cap - +z dir
                                yield return StartCoroutine(PlaceEndCap(levelI, x, z, 270));
                            }
                            else if (module.exits[doorI].direction.z < -0.5f)
                            {
                                // place end cap - -z dir
                                yield return StartCoroutine(PlaceEndCap(levelI, x, z, 90));
                            }

                            endCapped = true;
                        }
                    }

                    // A door is left uncapped when its cell is not a Door tile or its neighbour is
                    // already walkable. Only challenge and captive rooms record that, as true in
                    // exitEndCaps.
                    if (!endCapped)
                    {
                        if (module.isChallengeRoom || module.isCaptiveRoom)
                        {
                            module.exitEndCaps[doorI] = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks a top-floor door for the start stairs and a bottom-floor door for the end stairs. It
    /// sets level.startPosition, startRotation and, through PlaceEndStairs, exitPosition. At the
    /// end it reports through routineFailed whether both were found.
    /// </summary>
    private IEnumerator PlaceStartAndEndModules()
    {
        int topLevel = level.numLevels - 1;
        int bottomLevel = 0;

        bool startSuccess = false;
        bool endSuccess = false;

        // Find an available module in which to place the start zone
        if ((Beneath.CurrentLevel == 0 && Beneath.CurrentArea == 0) || Beneath.CurrentArea == 5)
        {
            // On level 0 of area 0, and anywhere in area 5, no start stairs are placed and the
            // start counts as found. startPosition and startRotation are then left as they were.
            startSuccess = true;
        }
        else
        {
            // Standard rooms on the top floor are tried from the highest index down. Only doors
            // whose exit y equals the top floor index qualify.
            for (int roomI = numStandardRooms[topLevel] - 1; roomI >= 0; roomI--)
            {
                Module module = sceneModules[topLevel][roomI];
                int numDoors = module.exitLevelPositions.Count;

                for (int doorI = 0; doorI < numDoors; doorI++)
                {
                    Vector3 exitPos = module.exitLevelPositions[doorI];
                    if (exitPos.y == level.numLevels - 1)
                    {
                        int x = Mathf.RoundToInt(exitPos.x);
                        int z = Mathf.RoundToInt(exitPos.z);
                        if (BeneathLevel.tileTypes[topLevel][x, z] == Module.TileType.Door)
                        {
                            bool continueRoutine = true;
                            // The three cells beyond the door along its exit direction must all
                            // hold the tile value 0. For example, a door at (10,4) facing +x needs
                            // (11,4), (12,4) and (13,4) to be 0.
                            for (int checkI = 0; checkI < 3; checkI++)
                            {
                                if (BeneathLevel.tileTypes[topLevel][
                                        x + Mathf.RoundToInt(module.exits[doorI].direction.x) * (checkI + 1),
                                        z + Mathf.RoundToInt(module.exits[doorI].direction.z) * (checkI + 1)] != 0)
                                {
                                    continueRoutine = false;
                                    break;
                                }
                            }

                            if (!continueRoutine)
                            {
                                // Skips only this door; the search goes on with the room's next
                                // door.
                                continue;
                            }

                            // Each branch pairs a stair angle with a start yaw 90 degrees further
                            // on: 180 with 270, 0 with 90, 90 with 180, and 270 with 0.
                            if (module.exits[doorI].direction.x > 0.5f)
                            {
                                // start zone - entrance facing +x
                                yield return StartCoroutine(PlaceStartStairs(topLevel, x, z, 180));
                                level.startRotation = Quaternion.Euler(0, 270, 0);
                            }
                            else if (module.exits[doorI].direction.x < -0.5f)
                            {
                                // start zone - entrance facing -x
                                yield return StartCoroutine(PlaceStartStairs(topLevel, x, z, 0));
                                level.startRotation = Quaternion.Euler(0, 90, 0);
                            }
                            else if (module.exits[doorI].direction.z > 0.5f)
                            {
                                // start zone - entrance facing +z
                                yield return StartCoroutine(PlaceStartStairs(topLevel, x, z, 90));
                                level.startRotation = Quaternion.Euler(0, 180, 0);
                            }
                            else if (module.exits[doorI].direction.z < -0.5f)
                            {
                                // start zone - entrance facing -z
                                yield return StartCoroutine(PlaceStartStairs(topLevel, x, z, 270));
                                level.startRotation = Quaternion.Euler(0, 0, 0);
                            }

                            startSuccess = true;

                            // The start position is the world point of the door cell itself, on
                            // the exit's floor, with its float y truncated to int.
                            level.startPosition = level.GridToWorldPoint(x, z, (int) exitPos.y);
                        }

                        // The first qualifying door wins. This break leaves the door loop, and the
                        // check after it leaves the room loop.
                        if (startSuccess)
                        {
                            break;
                        }
                    }
                }

                if (startSuccess)
                {
                    break;
                }
            }
        }

        if (startSuccess)
        {
            // Area 5 and levels with a boss room get no end stairs. In area 5 without a boss room,
            // the exit is set at the first bottom-floor module offset by PrideTor.Vector3Up. With
            // a boss room, exitPosition is not touched here.
            if (Beneath.CurrentArea == 5 || Beneath.CurrentLevelHasBossRoom())
            {
                if (!Beneath.CurrentLevelHasBossRoom())
                {
                    level.exitPosition = sceneModules[0][0].transform.position + PrideTor.Vector3Up;
                }

                endSuccess = true;
            }
            else
            {
                // The bottom-floor search makes up to two passes. The first pass skips stair
                // modules and the second considers only stair modules. The loop ends after the
                // second pass whether or not a door was found.
                int roomCount = numStandardRooms[bottomLevel];
                bool skipStairs = true;
                bool stairsOnly = false;
                while (true)
                {
                    for (int roomI = 0; roomI < roomCount; roomI++)
                    {
                        // With skipStairs set, this admits only non-stairs rooms. With stairsOnly
                        // set, it admits only stairs rooms.
                        if (!(sceneModules[bottomLevel][roomI].isStairs && skipStairs) &&
                            !(!sceneModules[bottomLevel][roomI].isStairs && stairsOnly))
                        {
                            Module module = sceneModules[bottomLevel][roomI];
                            int numDoors = module.exitLevelPositions.Count;

                            for (int doorI = 0; doorI < numDoors; doorI++)
                            {
                                Vector3 exitPos = module.exitLevelPositions[doorI];
                                // Only doors on floor 0 qualify, and they face the same three-cell
                                // clearance test as the start door.
                                if (exitPos.y == 0)
                                {
                                    int x = Mathf.RoundToInt(exitPos.x);
                                    int z = Mathf.RoundToInt(exitPos.z);
                                    if (BeneathLevel.tileTypes[bottomLevel][x, z] == Module.TileType.Door)
                                    {
                                        bool continueRoutine = true;
                                        for (int checkI = 0; checkI < 3; checkI++)
                                        {
                                            if (BeneathLevel.tileTypes[bottomLevel][
                                                    x + Mathf.RoundToInt(module.exits[doorI].direction.x) * (checkI + 1),
                                                    z + Mathf.RoundToInt(module.exits[doorI].direction.z) *
                                                    (checkI + 1)] != 0)
                                            {
                                                continueRoutine = false;
                                                break;
                                            }
                                        }

                                        if (!continueRoutine)
                                        {
                                            continue;
                                        }

                                        // Stair angles per direction match the start stairs.
                                        // exitPosition is set inside PlaceEndStairs, not here.
                                        if (module.exits[doorI].direction.x > 0.5f)
                                        {
                                            // end zone - entrance facing +x
                                            yield return StartCoroutine(
                                                PlaceEndStairs(bottomLevel, x, z, 180, Mathf.RoundToInt(exitPos.y)));
                                        }
                                        else if (module.exits[doorI].direction.x < -0.5f)
                                        {
                                            // end zone - entrance facing -x
                                            yield return StartCoroutine(
                                                PlaceEndStairs(bottomLevel, x, z, 0, Mathf.RoundToInt(exitPos.y)));
                                        }
                                        else if (module.exits[doorI].direction.z > 0.5f)
                                        {
                                            // end zone - entrance facing +z
                                            yield return StartCoroutine(
                                                PlaceEndStairs(bottomLevel, x, z, 90, Mathf.RoundToInt(exitPos.y)));
                                        }
                                        else if (module.exits[doorI].direction.z < -0.5f)
                                        {
                                            // end zone - entrance facing -z
                                            yield return StartCoroutine(
                                                PlaceEndStairs(bottomLevel, x, z, 270, Mathf.RoundToInt(exitPos.y)));
                                        }

                                        endSuccess = true;
                                    }

                                    if (endSuccess)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (endSuccess)
                            {
                                break;
                            }
                        }
                    }

                    if (endSuccess)
                    {
                        break;
                    }

                    // When the first pass finds nothing, the search switches to stairs-only and
                    // repeats. When that pass also fails, the loop stops with endSuccess still
                    // false.
                    if (skipStairs)
                    {
                        skipStairs = false;
                        stairsOnly = true;
                        continue;
                    }

                    if (stairsOnly)
                    {
                        break;
                    }
                }
            }
        }

        // This assignment replaces any earlier value, including values ORed in by the nested stair
        // placements. Afterwards the flag reflects only whether both searches found a door.
        routineFailed = !startSuccess || !endSuccess;
    }

    /// <summary>
    /// The length chooses the prefab list: 1 to 4 each have their own list, and any other value
    /// uses the length-6 list. This is the only placer that passes forceRoom true, so its footprint
    /// is written as Room tiles.
    /// </summary>
    private IEnumerator Place1WayIntersection(int levelI, int gridX, int gridZ, float rotation, int length)
    {
        AddressableModule moduleRef;
        if (length == 1)
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString,
                useModuleCollection.modules1WayL1Str[levelRNG.Range(0, useModuleCollection.modules1WayL1Str.Length)]);
        }
        else if (length == 2)
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString,
                useModuleCollection.modules1WayL2Str[levelRNG.Range(0, useModuleCollection.modules1WayL2Str.Length)]);
        }
        else if (length == 3)
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString,
                useModuleCollection.modules1WayL3Str[levelRNG.Range(0, useModuleCollection.modules1WayL3Str.Length)]);
        }
        else if (length == 4)
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString,
                useModuleCollection.modules1WayL4Str[levelRNG.Range(0, useModuleCollection.modules1WayL4Str.Length)]);
        }
        else
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString,
                useModuleCollection.modules1WayL6Str[levelRNG.Range(0, useModuleCollection.modules1WayL6Str.Length)]);
        }

        // Loading must finish before moduleRef.module is read on the next line.
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, true, out bool success);

        // The OR keeps a failure already recorded by an earlier placement.
        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Follows the shared sequence: pick a random key from the list, wait for the load, place
    /// through PlaceIntersectionCommon, then merge the result into routineFailed.
    /// </summary>
    private IEnumerator Place2WayIntersection(int levelI, int gridX, int gridZ, float rotation)
    {
        // This starting value is always overwritten by the out argument below.
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules2WayStr[levelRNG.Range(0, useModuleCollection.modules2WayStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the three-way list.
    /// </summary>
    private IEnumerator Place3WayIntersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules3WayStr[levelRNG.Range(0, useModuleCollection.modules3WayStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the turn-type-1 three-way list.
    /// </summary>
    private IEnumerator Place3WayTurnType1Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules3WayTurnType1Str[
                levelRNG.Range(0, useModuleCollection.modules3WayTurnType1Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the turn-type-2 three-way list.
    /// </summary>
    private IEnumerator Place3WayTurnType2Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules3WayTurnType2Str[
                levelRNG.Range(0, useModuleCollection.modules3WayTurnType2Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the turn-type-3 three-way list.
    /// </summary>
    private IEnumerator Place3WayTurnType3Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules3WayTurnType3Str[
                levelRNG.Range(0, useModuleCollection.modules3WayTurnType3Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the plain four-way list.
    /// </summary>
    private IEnumerator Place4WayIntersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules4WayStr[levelRNG.Range(0, useModuleCollection.modules4WayStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the type-1 four-way list.
    /// </summary>
    private IEnumerator Place4WayType1Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules4WayType1Str[
                levelRNG.Range(0, useModuleCollection.modules4WayType1Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the type-2 four-way list.
    /// </summary>
    private IEnumerator Place4WayType2Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules4WayType2Str[
                levelRNG.Range(0, useModuleCollection.modules4WayType2Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the type-3 four-way list.
    /// </summary>
    private IEnumerator Place4WayType3Intersection(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modules4WayType3Str[
                levelRNG.Range(0, useModuleCollection.modules4WayType3Str.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the S-turn list used along x.
    /// </summary>
    private IEnumerator PlaceSTurnX(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modulesSTurnXStr[levelRNG.Range(0, useModuleCollection.modulesSTurnXStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Same sequence, drawing from the S-turn list used along z.
    /// </summary>
    private IEnumerator PlaceSTurnZ(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modulesSTurnZStr[levelRNG.Range(0, useModuleCollection.modulesSTurnZStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Called from PlaceEndCaps. Its tiles are written into the grid immediately, so later
    /// neighbour checks in that same pass see the cap.
    /// </summary>
    private IEnumerator PlaceEndCap(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modulesEndCapsStr[levelRNG.Range(0, useModuleCollection.modulesEndCapsStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Only places the stairs; the caller sets the start position and rotation.
    /// </summary>
    private IEnumerator PlaceStartStairs(int levelI, int gridX, int gridZ, float rotation)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modulesStartStairsStr[
                levelRNG.Range(0, useModuleCollection.modulesStartStairsStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success);

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// exitPosY is used only for the fallback position when the prefab has no ModuleExitStairs.
    /// </summary>
    private IEnumerator PlaceEndStairs(int levelI, int gridX, int gridZ, float rotation, int exitPosY)
    {
        bool success = true;

        AddressableModule moduleRef = GetModuleResource(useModuleCollection.baseString,
            useModuleCollection.modulesEndStairsStr[
                levelRNG.Range(0, useModuleCollection.modulesEndStairsStr.Length)]);
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));

        // GetComponent runs on the Module that PlaceIntersectionCommon returns. It yields null
        // when the prefab lacks ModuleExitStairs.
        var exitStairs = PlaceIntersectionCommon(moduleRef.module, levelI, gridX, gridZ, rotation, false, out success)
            .GetComponent<ModuleExitStairs>();


        if (exitStairs)
        {
            level.exitPosition = exitStairs.exitZonePoint.position;
            if (useModuleCollection.exitDoorRef.RuntimeKeyIsValid())
            {
                // The door is spawned asynchronously as a child of exitDoorPoint and is not
                // awaited, so it can appear after this coroutine ends. The final true is the
                // Addressables trackHandle flag.
                Addressables.InstantiateAsync(useModuleCollection.exitDoorRef, exitStairs.exitDoorPoint.position,
                    exitStairs.exitDoorPoint.rotation, exitStairs.exitDoorPoint, true);
            }
        }
        else
        {
            Debug.Log("No exit stairs");
            // The fallback exit is the door cell's grid point on floor exitPosY, raised by 1.5 on
            // y.
            level.exitPosition = level.GridToWorldPoint(gridX, gridZ, exitPosY);
            level.exitPosition.y += 1.5f;
        }

        routineFailed = routineFailed || !success;
    }

    /// <summary>
    /// Instantiates the prefab at the grid cell, registers it, starts its decoration and stamps its
    /// footprint into the level grid. The only assignment to success is true.
    /// </summary>
    private Module PlaceIntersectionCommon(GameObject moduleOb, int levelI, int gridX, int gridZ, float rotation,
        bool forceRoom, out bool success)
    {
        success = true;

        // The floor index goes in as GridToWorldPoint's third argument, and rotation is applied
        // only about Y.
        GameObject addRef = Instantiate(moduleOb, level.GridToWorldPoint(gridX, gridZ, levelI),
            Quaternion.Euler(0, rotation, 0));
        addRef.transform.parent = levelTransform;

        Module newModule = addRef.GetComponent<Module>();
        // Runs before the footprint is copied below, which reads module.tileTypes.
        newModule.SetupTilesForRotation();
        // Every piece placed through here goes into corridorModules, including end caps and both
        // kinds of stairs.
        corridorModules.Add(newModule);

        if (newModule.decorationOptions.Length > 0)
        {
            // Decoration runs as its own coroutine and is not waited for, but it uses the same
            // levelRNG.
            StartCoroutine(newModule.CreateDecoration(levelRNG));
        }

        if (forceRoom)
        {
            AssignModuleTypesToLevelAsRoom(newModule, levelI, gridX, gridZ);
        }
        else
        {
            AssignModuleTypesToLevel(newModule, levelI, gridX, gridZ);
        }

        return newModule;
    }

    /// <summary>
    /// The footprint is a size-by-size square stored row by row (index z*size+x), offset by
    /// (size-1)/2 from the given cell. Every non-Blank tile becomes Room. For size 3 at (10,4) it
    /// covers x 9 to 11 and z 3 to 5. For size 4 it covers gridX-1 to gridX+2.
    /// </summary>
    private void AssignModuleTypesToLevelAsRoom(Module module, int levelI, int gridX, int gridZ)
    {
        gridX -= (module.size - 1) / 2;
        gridZ -= (module.size - 1) / 2;
        for (int z = 0; z < module.size; z++)
        {
            for (int x = 0; x < module.size; x++)
            {
                int moduleIndex = z * module.size + x;
                if (module.tileTypes[moduleIndex] != Module.TileType.Blank)
                {
                    BeneathLevel.tileTypes[levelI][gridX + x, gridZ + z] = Module.TileType.Room;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same footprint but copies each tile's own type. Blank tiles leave the existing grid
    /// value untouched.
    /// </summary>
    private void AssignModuleTypesToLevel(Module module, int levelI, int gridX, int gridZ)
    {
        gridX -= (module.size - 1) / 2;
        gridZ -= (module.size - 1) / 2;
        for (int z = 0; z < module.size; z++)
        {
            for (int x = 0; x < module.size; x++)
            {
                int moduleIndex = z * module.size + x;
                if (module.tileTypes[moduleIndex] != Module.TileType.Blank)
                {
                    BeneathLevel.tileTypes[levelI][gridX + x, gridZ + z] = module.tileTypes[moduleIndex];
                }
            }
        }
    }

    /// <summary>
    /// Turns each placeholder in vendingMachines into a machine made by
    /// EntityManager.CreateVendingMachine and destroys the placeholder. Normal levels choose a
    /// small set of placeholders to fill, one of which gets an item machine. Transition levels fill
    /// every placeholder, with the choice driven by its local position.
    /// </summary>
    private void ResolveVendingMachines()
    {
        if (!Beneath.InTransition)
        {
            int vendingMachineCount = vendingMachines.Count;
            if (vendingMachineCount <= 0)
            {
                return;
            }

            // This is the number of placeholders chosen to get machines; spawnInds is sized to it.
            // The Shopaholic item raises it to 12.
            int tarBothanSpawnThreshold = levelRNG.Range(4, 6);
            if (CharacterManager.DoesAnyPlayerHaveItem(Beneath.Item.Shopaholic))
            {
                tarBothanSpawnThreshold = 12;
            }

            // Picks which chosen placeholder, counted in ascending placeholder index, receives the
            // item machine.
            int tarBothanSpawnChoice = levelRNG.Range(0, tarBothanSpawnThreshold);
            int[] spawnInds = new int[tarBothanSpawnThreshold];
            int firstInd = levelRNG.Range(0, vendingMachineCount);
            // Only with more placeholders than slots are specific ones picked. Otherwise spawnInds
            // holds 0 to threshold-1, which covers every placeholder.
            if (vendingMachineCount > tarBothanSpawnThreshold)
            {
                int spawnCount = 0;
                spawnInds[spawnCount++] = firstInd;

                Vector3 firstVMPos = vendingMachines[firstInd].transform.position;

                // Half the time the first pick tries to pull in a list neighbour whose
                // PrideTor.DistanceSqr from it is below 100. The previous entry is tried before
                // the next one.
                int adjacencyChoice = levelRNG.Range(0, 2);

                if (adjacencyChoice == 0)
                {
                    if (firstInd > 0)
                    {
                        Vector3 previousVMPos = vendingMachines[firstInd - 1].transform.position;

                        if (PrideTor.DistanceSqr(firstVMPos, previousVMPos) < 100f)
                        {
                            spawnInds[spawnCount++] = firstInd - 1;

                            // Setting adjacencyChoice to -1 skips the next-neighbour check, so at
                            // most one neighbour is added.
                            adjacencyChoice = -1;
                        }
                    }

                    if (adjacencyChoice == 0 && firstInd < vendingMachineCount - 1)
                    {
                        Vector3 nextVMPos = vendingMachines[firstInd + 1].transform.position;

                        if (PrideTor.DistanceSqr(firstVMPos, nextVMPos) < 100f)
                        {
                            spawnInds[spawnCount++] = firstInd + 1;
                        }
                    }
                }

                // Fills the remaining slots with random indices. A duplicate draw decrements
                // spawnI and the slot is drawn again. Because there are more placeholders than
                // slots, enough distinct indices exist.
                for (int spawnI = spawnCount; spawnI < tarBothanSpawnThreshold; spawnI++)
                {
                    firstInd = levelRNG.Range(0, vendingMachineCount);

                    bool preventDoubling = false;
                    for (int spawnI2 = 0; spawnI2 < spawnCount; spawnI2++)
                    {
                        if (spawnInds[spawnI2] == firstInd)
                        {
                            firstInd++;
                            preventDoubling = true;
                            break;
                        }
                    }

                    if (!preventDoubling)
                    {
                        spawnInds[spawnI] = firstInd;
                        spawnCount++;
                    }
                    else
                    {
                        spawnI--;
                    }
                }
            }
            else
            {
                for (int spawnI = 0; spawnI < tarBothanSpawnThreshold; spawnI++)
                {
                    spawnInds[spawnI] = spawnI;
                }
            }

            int spawnedTarBothanCount = 0;
            // Every placeholder is destroyed. Unchosen ones get no machine.
            for (int vmI = 0; vmI < vendingMachineCount; vmI++)
            {
                bool forceTarBothan = false;
                for (int spawnI = 0; spawnI < tarBothanSpawnThreshold; spawnI++)
                {
                    if (spawnInds[spawnI] == vmI)
                    {
                        forceTarBothan = true;
                        break;
                    }
                }

                if (forceTarBothan)
                {
                    // Example: chosen placeholders {2, 5, 7, 9} with tarBothanSpawnChoice 1 means
                    // placeholder 5 gets the item machine.
                    if (spawnedTarBothanCount == tarBothanSpawnChoice)
                    {
                        int itemAttempts = 50;
                        int attemptCount = 0;
                        Beneath.Item vmItemType;
                        // Draws item values in 0 to 50 until Beneath.CanSpawnItem accepts one,
                        // which may also replace the value through its out argument. levelRNG is
                        // drawn even on multiplayer non-hosts, whose actual value comes from
                        // UnityEngine.Random, so levelRNG advances the same on every peer.
                        do
                        {
                            int itemInt = levelRNG.Range(0, itemAttempts);
                            if (NetworkManager.IsMultiplayerAndNotHost)
                            {
                                itemInt = UnityEngine.Random.Range(0, itemAttempts);
                            }

                            vmItemType = (Beneath.Item) itemInt;

                            attemptCount++;
                        } while (!Beneath.CanSpawnItem(vmItemType, attemptCount, out vmItemType));

                        // The type passed is the item value offset by 5, above the 0 to 4 range
                        // drawn for ordinary machines.
                        EntityManager.CreateVendingMachine(vendingMachines[vmI].transform.position,
                            vendingMachines[vmI].transform.rotation, (int) vmItemType + 5, false);
                    }
                    else
                    {
                        // The integer Random.Range(0, 5) yields 0 to 4. A 1 is turned into 0 when
                        // GetRandomValue is below 0.5. This draw uses UnityEngine.Random, not
                        // levelRNG.
                        int vmType = UnityEngine.Random.Range(0, 5);
                        if (vmType == 1 && GetRandomValue() < 0.5f)
                        {
                            vmType = 0;
                        }

                        EntityManager.CreateVendingMachine(vendingMachines[vmI].transform.position,
                            vendingMachines[vmI].transform.rotation, vmType, false);
                    }

                    spawnedTarBothanCount++;
                }

                Destroy(vendingMachines[vmI].gameObject);
            }
        }
        else
        {
            // In transition every placeholder gets a machine with the final flag true. Local x
            // below -45 gets an item machine. Otherwise the type is 0 when local z is negative and
            // 1 when it is not.
            for (int vmI = 0; vmI < vendingMachines.Count; vmI++)
            {
                if (vendingMachines[vmI].transform.localPosition.x < -45f)
                {
                    int itemAttempts = 50;
                    int attemptCount = 0;
                    Beneath.Item vmItemType;
                    do
                    {
                        int itemInt = levelRNG.Range(0, itemAttempts);
                        if (NetworkManager.IsMultiplayerAndNotHost)
                        {
                            itemInt = UnityEngine.Random.Range(0, itemAttempts);
                        }

                        vmItemType = (Beneath.Item) itemInt;

                        attemptCount++;
                    } while (!Beneath.CanSpawnItem(vmItemType, attemptCount, out vmItemType));

                    EntityManager.CreateVendingMachine(vendingMachines[vmI].transform.position,
                        vendingMachines[vmI].transform.rotation, (int) vmItemType + 5, true);
                    Destroy(vendingMachines[vmI].gameObject);
                }
                else
                {
                    EntityManager.CreateVendingMachine(vendingMachines[vmI].transform.position,
                        vendingMachines[vmI].transform.rotation,
                        vendingMachines[vmI].transform.localPosition.z < 0 ? 0 : 1, true);
                    Destroy(vendingMachines[vmI].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Sets every reflection probe in the scene to 256 resolution, HDR and realtime with scripted
    /// refresh, and renders each once. With ViaScripting refresh they update again only when code
    /// calls RenderProbe.
    /// </summary>
    private void RenderReflectionProbes()
    {
        ReflectionProbe[] reflectionProbes = FindObjectsOfType<ReflectionProbe>();
        for (int i = 0; i < reflectionProbes.Length; i++)
        {
            reflectionProbes[i].resolution = 256;
            reflectionProbes[i].hdr = true;
            reflectionProbes[i].refreshMode = ReflectionProbeRefreshMode.ViaScripting;
            reflectionProbes[i].mode = ReflectionProbeMode.Realtime;
            reflectionProbes[i].RenderProbe();
        }
    }

    /// <summary>
    /// Renders both shadow maps of every AdvancedLight found in the scene.
    /// </summary>
    private void RenderShadowMaps()
    {
        AdvancedLight[] advLights = FindObjectsOfType<AdvancedLight>();
        foreach (var TV in advLights)
        {
            TV.RenderBothShadowMaps();
        }
    }

    /// <summary>
    /// Merges the per-floor grid extents into one box and pads it by 2 cells. It scales the box to
    /// world units at 5 per cell, then pushes it to ScenePathfindingSettings, the Octree and the A*
    /// recast graph's forced bounds.
    /// </summary>
    private void SetupPathfindingValues()
    {
        int minX = Int32.MaxValue;
        int maxX = Int32.MinValue;
        int minZ = Int32.MaxValue;
        int maxZ = Int32.MinValue;
        for (int levelI = 0; levelI < level.numLevels; levelI++)
        {
            // From the usage here, levelMinMax entries are ordered min x, max x, min z, max z.
            if (level.levelMinMax[levelI][0] < minX)
            {
                minX = level.levelMinMax[levelI][0];
            }

            if (level.levelMinMax[levelI][1] > maxX)
            {
                maxX = level.levelMinMax[levelI][1];
            }

            if (level.levelMinMax[levelI][2] < minZ)
            {
                minZ = level.levelMinMax[levelI][2];
            }

            if (level.levelMinMax[levelI][3] > maxZ)
            {
                maxZ = level.levelMinMax[levelI][3];
            }
        }

        minX -= 2;
        maxX += 2;
        minZ -= 2;
        maxZ += 2;
        // Example: min x 0 and max x 20 pad to -2 and 22. That gives a width of 120 and a centre
        // of -10 + 60 = 50.
        float boundsX = (maxX - minX) * 5f;
        float boundsZ = (maxZ - minZ) * 5f;
        float boundsCenterX = minX * 5f + boundsX * 0.5f;
        float boundsCenterZ = minZ * 5f + boundsZ * 0.5f;

        if (Beneath.CurrentArea != 3)
        {
            // For every area except 3, the centre is shifted by -2555 on x and z.
            const float offset = 2555f;
            boundsCenterX -= offset;
            boundsCenterZ -= offset;
        }

        ScenePathfindingSettings scenePathfindingSettings = FindObjectOfType<ScenePathfindingSettings>();
        // The box runs from half a level height below floor 0 to half a level height above the top
        // floor. With 3 floors the centre is at 2 level heights and the size is 5, spanning -0.5
        // to 4.5.
        scenePathfindingSettings.center =
            new Vector3(boundsCenterX, (level.numLevels + 1) * BeneathLevel.LevelHeight * 0.5f, boundsCenterZ);
        scenePathfindingSettings.size =
            new Vector3(boundsX, (level.numLevels + 2) * BeneathLevel.LevelHeight, boundsZ);

        // Area 4 always, and area 5 on level 1, replace the computed box with fixed values. The
        // steps below use whichever box is final.
        switch (Beneath.CurrentArea)
        {
            case 4:
            {
                scenePathfindingSettings.center = new Vector3(0, 0, 0);
                scenePathfindingSettings.size = new Vector3(250, 100, 250);
                break;
            }
            case 5:
            {
                if (Beneath.CurrentLevel == 1)
                    {
                    scenePathfindingSettings.center = new Vector3(0, 0, 180);
                    scenePathfindingSettings.size = new Vector3(80, 50, 500);
                    }
                break;
            }
        }

        // These min and max corners are stored on the generator for use outside this method.
        levelMinPoint = scenePathfindingSettings.size * -0.5f + scenePathfindingSettings.center;
        levelMaxPoint = scenePathfindingSettings.size * 0.5f + scenePathfindingSettings.center;

        // The octree origin is the box's minimum corner. Zone counts divide the size by 8
        // horizontally and 4 vertically, rounding up: 120 wide gives 15 zones and 130 gives 17.
        // Blood decals are set up only when an Octree exists, falling back to a scene search when
        // Instance is unset.
        Octree octree = FindObjectOfType<Octree>();
        if (octree)
        {
            octree.transform.position = scenePathfindingSettings.center - scenePathfindingSettings.size * 0.5f;
            octree.numZonesX = Mathf.CeilToInt(scenePathfindingSettings.size.x / 8);
            octree.numZonesY = Mathf.CeilToInt(scenePathfindingSettings.size.y / 4);
            octree.numZonesZ = Mathf.CeilToInt(scenePathfindingSettings.size.z / 8);

            if (BloodDecalsManager.Instance)
            {
                BloodDecalsManager.Instance.Setup();
            }
            else
            {
                FindObjectOfType<BloodDecalsManager>().Setup();
            }
        }

        // Assumes the first A* graph is a RecastGraph; the cast throws InvalidCastException
        // otherwise.
        Pathfinding.RecastGraph graph = (Pathfinding.RecastGraph) AstarPath.active.graphs[0];
        graph.forcedBoundsCenter = scenePathfindingSettings.center;
        graph.forcedBoundsSize = scenePathfindingSettings.size;
    }
}
