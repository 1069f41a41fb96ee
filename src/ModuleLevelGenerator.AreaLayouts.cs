/*
 * Builds single-layer level layouts for special areas: one transition room, one boss room, one
 * room picked by a room index, or a chain of random island rooms placed relative to earlier ones.
 * Each coroutine resets the shared lists (sceneModules, sceneModulesProgressOrder, specialModules,
 * challengeRooms), calls level.Init(1), waits for module prefabs to load, instantiates them, runs
 * any decoration and writes start and exit positions into level. The boss, indexed and island
 * generators then pass the rooms to level.SetRooms and derive levelMinMax from the rooms'
 * BoxCollider bounds divided by 5. All of them must run as coroutines, because loading, decoration
 * and island placement yield across frames.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Picks one transition prefab from the pair of current area and previous area, then places it
    /// at the local origin of levelTransform. It sets start, exit and vending machine data, but
    /// unlike the other generators it doesn't call level.SetRooms or compute levelMinMax.
    /// </summary>
    IEnumerator GenerateTransition()
    {
        // Index 0 is used for any area pair not matched below. For example, CurrentArea 2 from
        // TransitionFrom 1 gives 1, and CurrentArea 4 from 2 gives 6 in multiplayer or 3
        // otherwise.
        int moduleIndex = 0;

        {
            if (Beneath.CurrentArea == 2 && Beneath.TransitionFrom == 1)
                moduleIndex = 1;
            else if (Beneath.CurrentArea == 3 && Beneath.TransitionFrom == 1)
                moduleIndex = 2;
            else if (Beneath.CurrentArea == 4 && Beneath.TransitionFrom == 2)
            {
                if (NetworkManager.IsMultiplayer)
                    moduleIndex = 6;
                else
                    moduleIndex = 3;
            }
            else if (Beneath.CurrentArea == 0 && Beneath.TransitionFrom == 4)
            {
                if (NetworkManager.IsMultiplayer)
                    moduleIndex = 7;
                else
                    moduleIndex = 4;
            }
            else if (Beneath.CurrentArea == 5 && Beneath.TransitionFrom == 2)
            {
                // Area 5 uses index 5 whether it is entered from area 2 or from area 3.
                moduleIndex = 5;
            }
            else if (Beneath.CurrentArea == 5 && Beneath.TransitionFrom == 3)
            {
                moduleIndex = 5;
            }
        }

        GameObject transitionModule = null;
        var transitionModuleRef = transitionModulesRefs[moduleIndex];
        // Polls the resource manager once per frame until it hands back a non-null object; if the
        // reference never resolves, this coroutine never finishes.
        while (transitionModule == null)
        {
            PTTRResourceManager.GetGameObject(transitionModuleRef, out transitionModule);
            yield return null;
        }

        level.Init(1);
        // One layer holding one module, which matches the single layer passed to level.Init.
        sceneModules = new Module[1][];
        sceneModules[0] = new Module[1];

        // These lists still hold entries from any earlier generation, so they are cleared before
        // the new room is added.
        sceneModulesProgressOrder.Clear();
        specialModules.Clear();
        challengeRooms.Clear();

        GameObject levelRoom = Instantiate(transitionModule);
        Module newRoomModule = levelRoom.GetComponent<Module>();
        // Decoration is awaited before the room is parented and moved to the local origin.
        if (newRoomModule.decorationOptions.Length > 0)
            yield return StartCoroutine(newRoomModule.CreateDecoration(levelRNG));
        sceneModules[0][0] = newRoomModule;
        sceneModulesProgressOrder.Add(newRoomModule);

        levelRoom.transform.parent = levelTransform;
        levelRoom.transform.localPosition = new Vector3();
        levelRoom.transform.localRotation = Quaternion.identity;

        // Entering through a portal prefers the second start marker when the prefab has one, and
        // otherwise falls back to the first.
        if (Beneath.EnteredFromPortal)
        {
            if (newRoomModule.specialStartPosition2)
                level.startPosition = newRoomModule.specialStartPosition2.position;
            else
                level.startPosition = newRoomModule.specialStartPosition.position;
        }
        else
            level.startPosition = newRoomModule.specialStartPosition.position;

        // Rotation always comes from specialStartPosition, even when the position came from
        // specialStartPosition2.
        level.startRotation = newRoomModule.specialStartPosition.rotation;

        if (NetworkManager.IsMultiplayer)
        {
            // Coop markers override both position and rotation only when at least four are
            // assigned. OurPlayerListIndex picks this player's marker, and with fewer markers the
            // single-player start stays in place.
            if (newRoomModule.specialStartPositionCoops != null && newRoomModule.specialStartPositionCoops.Length >= 4)
            {
                level.startPosition = newRoomModule.specialStartPositionCoops[NetworkManager.OurPlayerListIndex].position;
                level.startRotation = newRoomModule.specialStartPositionCoops[NetworkManager.OurPlayerListIndex].rotation;
            }
        }
        // Appends to vendingMachines without clearing it first.
        vendingMachines.AddRange(newRoomModule.GetComponentsInChildren<BeneathDisplayCaseProxy>());

        ModuleExitStairs aur = newRoomModule.GetComponent<ModuleExitStairs>();
        // When the room has no ModuleExitStairs, level.exitPosition keeps whatever value it held
        // before.
        if (aur) 
            level.exitPosition = aur.exitZonePoint.position;
    }

    /// <summary>
    /// Builds a one-room level from the first entry of moduleBossRoomsStr and hooks up its
    /// FIRBossSetup.
    /// </summary>
    IEnumerator GenerateFIRBossRoom()
    {
        int numRooms = 1;

        level.Init(1);

        sceneModules = new Module[1][];
        sceneModules[0] = new Module[numRooms];

        // Both standard-room counts include every room, which here is just the one boss room.
        numStandardRooms = new int[1];
        numStandardRooms[0] = numRooms;
        numStandardModules = numRooms;

        sceneModulesProgressOrder.Clear();
        specialModules.Clear();
        challengeRooms.Clear();

        var moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleBossRoomsStr[0]);
        // moduleRef.module is only read after WaitForModuleToLoad has finished.
        yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
        GameObject newRoomObject = Instantiate(moduleRef.module);
        Module newRoomModule = newRoomObject.GetComponent<Module>();
        // noEnemyAreas accumulates across calls, because it is not cleared here.
        noEnemyAreas.AddRange(newRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());
        newRoomModule.isBossRoom = true;
        specialModules.Add(newRoomModule);
        // The boss prefab needs FIRBossSetup on its root object, since its module field is
        // assigned straight away.
        firBossSetup = newRoomModule.GetComponent<FIRBossSetup>();
        firBossSetup.module = newRoomModule;

        sceneModules[0][0] = newRoomModule;
        sceneModulesProgressOrder.Add(newRoomModule);

        if (newRoomModule.decorationOptions.Length > 0)
            yield return StartCoroutine(newRoomModule.CreateDecoration(levelRNG));

        level.startPosition = newRoomModule.specialStartPosition.position;
        level.startRotation = newRoomModule.specialStartPosition.rotation;
        level.exitPosition = newRoomModule.specialExitPosition.position;

        level.SetRooms(0, sceneModules[0], false);

        // The extremes start at the infinities, so the first module's bounds always replace them.
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minZ = Mathf.Infinity;
        float maxZ = Mathf.NegativeInfinity;

        for (int i = 0; i < sceneModules[0].Length; i++)
        {
            Bounds moduleBounds = sceneModules[0][i].GetComponent<BoxCollider>().bounds;
            if (moduleBounds.min.x < minX)
                minX = moduleBounds.min.x;
            if (moduleBounds.max.x > maxX)
                maxX = moduleBounds.max.x;
            if (moduleBounds.min.z < minZ)
                minZ = moduleBounds.min.z;
            if (moduleBounds.max.z > maxZ)
                maxZ = moduleBounds.max.z;
        }
        // Converts world bounds to units of 5, using floor for X and ceiling for Z. For example,
        // minX -12 and maxX 12 give -3 and 2, while minZ -12 and maxZ 12 give -2 and 3. Each room
        // needs a BoxCollider on its root.
        level.levelMinMax[0][0] = Mathf.FloorToInt(minX / 5f);
        level.levelMinMax[0][1] = Mathf.FloorToInt(maxX / 5f);
        level.levelMinMax[0][2] = Mathf.CeilToInt(minZ / 5f);
        level.levelMinMax[0][3] = Mathf.CeilToInt(maxZ / 5f);
    }

    /// <summary>
    /// Builds a one-room level whose room depends on Beneath.CurrentTricksterRoom. A value of 4
    /// picks the first boss room, 0 or above indexes moduleRoomsStr, and a negative value picks the
    /// first start room.
    /// </summary>
    IEnumerator GenerateTRIRooms()
    {
        int numRooms = 1;

        level.Init(1);

        sceneModules = new Module[1][];
        sceneModules[0] = new Module[numRooms];

        numStandardRooms = new int[1];
        numStandardRooms[0] = numRooms;
        numStandardModules = numRooms;

        sceneModulesProgressOrder.Clear();
        specialModules.Clear();
        challengeRooms.Clear();

        Debug.Log("Beneath.CurrentTricksterRoom = " + Beneath.CurrentTricksterRoom + " , Beneath.NextTricksterRoom = " + Beneath.NextTricksterRoom);

        // Create the module to be in the level

        AddressableModule moduleRef;
        GameObject newRoomObject;

        if (Beneath.CurrentTricksterRoom == 4)
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleBossRoomsStr[0]);
            yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
            newRoomObject = Instantiate(moduleRef.module);
        }
        else if (Beneath.CurrentTricksterRoom >= 0)
        {
            // CurrentTricksterRoom must be a valid index into moduleRoomsStr.
            moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleRoomsStr[Beneath.CurrentTricksterRoom]);
            yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
            newRoomObject = Instantiate(moduleRef.module);
        }
        else
        {
            moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleStartRoomsStr[0]);
            yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
            newRoomObject = Instantiate(moduleRef.module);
        }

        Module newRoomModule = newRoomObject.GetComponent<Module>();
        noEnemyAreas.AddRange(newRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());
        

        // Room 4 is always flagged as a boss room and listed as special, but TRIBossSetup is
        // linked only when CurrentArea is 4.
        if (Beneath.CurrentTricksterRoom == 4)
        {
            newRoomModule.isBossRoom = true;
            specialModules.Add(newRoomModule);
            if(Beneath.CurrentArea == 4)
            { 
                tricksterBossSetup = newRoomModule.GetComponent<TRIBossSetup>();
                tricksterBossSetup.module = newRoomModule;
            }
        }

        // Sort modules into their groups

        sceneModules[0][0] = newRoomModule;
        sceneModulesProgressOrder.Add(newRoomModule);

        // Module might need to create decoration within itself.

        if (newRoomModule.decorationOptions.Length > 0)
            yield return StartCoroutine(newRoomModule.CreateDecoration(levelRNG));

        level.startPosition = newRoomModule.specialStartPosition.position;
        level.startRotation = newRoomModule.specialStartPosition.rotation;
        // Every prefab kind used here must define specialStartPosition and specialExitPosition.
        level.exitPosition = newRoomModule.specialExitPosition.position;

        // Deliver data to level.

        level.SetRooms(0, sceneModules[0], false);

        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minZ = Mathf.Infinity;
        float maxZ = Mathf.NegativeInfinity;

        for (int i = 0; i < sceneModules[0].Length; i++)
        {
            Bounds moduleBounds = sceneModules[0][i].GetComponent<BoxCollider>().bounds;
            if (moduleBounds.min.x < minX)
                minX = moduleBounds.min.x;
            if (moduleBounds.max.x > maxX)
                maxX = moduleBounds.max.x;
            if (moduleBounds.min.z < minZ)
                minZ = moduleBounds.min.z;
            if (moduleBounds.max.z > maxZ)
                maxZ = moduleBounds.max.z;
        }
        level.levelMinMax[0][0] = Mathf.FloorToInt(minX / 5f);
        level.levelMinMax[0][1] = Mathf.FloorToInt(maxX / 5f);
        level.levelMinMax[0][2] = Mathf.CeilToInt(minZ / 5f);
        level.levelMinMax[0][3] = Mathf.CeilToInt(maxZ / 5f);
    }
    
    /// <summary>
    /// Builds a chain of island rooms on one layer. Each room after the first is positioned against
    /// an earlier room by PositionIsland, with retries, and a boss room takes the last standard
    /// slot on boss levels.
    /// </summary>
    IEnumerator GenerateISLRooms()
    {
        // Cleared at the start so that entries from a previous layout aren't kept.
        validISLPathBounds.Clear();

        // Worked example: 2 special rooms and 9 standard rooms give 11 in total. On level 2, one
        // extra standard room makes it 10 standard and 12 in total.
        int numRoomsSpecial = levelRNG.Range(1, 4);
        int numRoomsStandard = levelRNG.Range(7, 12);
        int numRooms = numRoomsStandard + numRoomsSpecial;

        if(Beneath.CurrentLevel == 2)
        {
            numRooms++;
            numRoomsStandard++;
        }

        level.Init(1);

        sceneModules = new Module[1][];
        sceneModules[0] = new Module[numRooms];

        numStandardRooms = new int[1];
        numStandardRooms[0] = numRooms;
        numStandardModules = numRooms;

        sceneModulesProgressOrder.Clear();
        specialModules.Clear();
        challengeRooms.Clear();

        // The boss check is cached here, while the loop below calls CurrentLevelHasBossRoom again
        // on each pass.
        bool bossRoomLevel = Beneath.CurrentLevelHasBossRoom();

        for (int i = 0; i < numRooms; i++)
        {
            bool isBossRoom = false;

            AddressableModule moduleRef;
            GameObject newRoomObject;
            // The boss room takes index numRoomsStandard - 1, the last standard slot; indices from
            // numRoomsStandard upward are the special rooms.
            if (Beneath.CurrentLevelHasBossRoom() && i == numRoomsStandard - 1)
            {
                moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleBossRoomsStr[levelRNG.Range(0, useModuleCollection.moduleBossRoomsStr.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
                newRoomObject = Instantiate(moduleRef.module);
                isBossRoom = true;
            }
            else
            {
                moduleRef = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleRoomsStr[levelRNG.Range(0, useModuleCollection.moduleRoomsStr.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(moduleRef));
                newRoomObject = Instantiate(moduleRef.module);
            }

            Module newRoomModule = newRoomObject.GetComponent<Module>();
            ModuleIsland islandModule = newRoomObject.GetComponent<ModuleIsland>();
            sceneModules[0][i] = newRoomModule;
            sceneModulesProgressOrder.Add(newRoomModule);

            newRoomObject.transform.parent = levelTransform;
            // Gives each room a random rotation about Y in steps of 90 degrees.
            newRoomObject.transform.localRotation = Quaternion.Euler(0, levelRNG.Range(0, 4) * 90, 0);

            if (isBossRoom)
            {
                newRoomModule.isBossRoom = true;
                specialModules.Add(newRoomModule);
                // Records the standard room just before the boss room as the room it connects
                // from.
                newRoomModule.specialRoomConnectedFromIndex = i - 1;
                islBossSetup = newRoomModule.GetComponent<ISLBossSetup>();
                islBossSetup.module = newRoomModule;
            }

            // Room 0 is not repositioned; it stays where it was instantiated under levelTransform
            // and anchors the chain.
            if (i > 0)
            {
                int positionAttempts = 0;
                bool successful;

                do
                {
                    if (i < numRoomsStandard)
                    {
                        // Each retry steps one room further back, clamped at room 0. For i = 3,
                        // the attempts use rooms 2, 1, 0, 0 and so on.
                        Module previousModule = sceneModules[0][Mathf.Max(0, i - 1 - positionAttempts)];
                        ModuleIsland previousModuleIsland = previousModule.GetComponent<ModuleIsland>();

                        // PositionIsland's outcome is read from the shared routineFailed field, so
                        // the field is reset before each call and checked right after it.
                        routineFailed = false;

                        yield return StartCoroutine(PositionIsland(sceneModules[0], previousModule, previousModuleIsland, newRoomModule, islandModule));

                        successful = !routineFailed;
                    }
                    else
                    {
                        // A special room attaches to a randomly chosen earlier room. On boss
                        // levels, the upper bound is numRoomsStandard - 1, the boss room's index,
                        // rather than i.
                        Module previousModule;
                        if (!bossRoomLevel)
                            previousModule = sceneModules[0][levelRNG.Range(0, i)];
                        else
                            previousModule = sceneModules[0][levelRNG.Range(0, numRoomsStandard - 1)];
                        ModuleIsland previousModuleIsland = previousModule.GetComponent<ModuleIsland>();

                        routineFailed = false;

                        yield return StartCoroutine(PositionIsland(sceneModules[0], previousModule, previousModuleIsland, newRoomModule, islandModule));

                        successful = !routineFailed;
                    }

                    positionAttempts++;

                } while (!successful && positionAttempts < 12);

                // After 12 failed attempts the failure is only logged: the room stays in
                // sceneModules and generation carries on.
                if (!successful) Debug.LogError($"Failed to place island {i} : {islandModule}", islandModule);
            }

            // Module might need to create decoration within itself.

            if (newRoomModule.decorationOptions.Length > 0)
                yield return StartCoroutine(newRoomModule.CreateDecoration(levelRNG));

            if (i == 0)
            {
                // The player starts just above room 0's first node, turned 180 degrees about Y
                // from that node's rotation.
                level.startPosition = islandModule.nodeChildren[0].transform.position + PrideTor.Vector3Up;
                level.startRotation = islandModule.nodeChildren[0].transform.rotation * Quaternion.Euler(0, 180, 0);
            }

            // The exit goes above the first node of the last standard room, which on boss levels
            // is the boss room.
            if (i == numRoomsStandard - 1)
                level.exitPosition = islandModule.nodeChildren[0].transform.position + PrideTor.Vector3Up;
        }


        // Deliver data to level.

        level.SetRooms(0, sceneModules[0], false);

        // Bounds are gathered only after every island has been placed, so levelMinMax covers the
        // whole chain.
        float minX = Mathf.Infinity;
        float maxX = Mathf.NegativeInfinity;
        float minZ = Mathf.Infinity;
        float maxZ = Mathf.NegativeInfinity;

        for (int i = 0; i < sceneModules[0].Length; i++)
        {
            Bounds moduleBounds = sceneModules[0][i].GetComponent<BoxCollider>().bounds;
            if (moduleBounds.min.x < minX)
                minX = moduleBounds.min.x;
            if (moduleBounds.max.x > maxX)
                maxX = moduleBounds.max.x;
            if (moduleBounds.min.z < minZ)
                minZ = moduleBounds.min.z;
            if (moduleBounds.max.z > maxZ)
                maxZ = moduleBounds.max.z;
        }
        level.levelMinMax[0][0] = Mathf.FloorToInt(minX / 5f);
        level.levelMinMax[0][1] = Mathf.FloorToInt(maxX / 5f);
        level.levelMinMax[0][2] = Mathf.CeilToInt(minZ / 5f);
        level.levelMinMax[0][3] = Mathf.CeilToInt(maxZ / 5f);
    }
}
