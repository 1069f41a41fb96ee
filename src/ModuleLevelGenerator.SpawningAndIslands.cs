/*
 * Spawns and sets up enemies for the generated level, lays out floating islands joined by straight
 * path pieces, and answers navmesh walkability queries. Random spawns pick from a pool chosen by
 * the current level, roll a type, weapon, settings and appearance, and pass them to EntityManager.
 * SetupEnemy then routes each spawned enemy by the current area: to its generation module, to a
 * boss setup, or to the runtime spawned list. Clients take a shorter path through it. Island
 * placement runs as coroutines on the shared levelRNG, with PositionIsland recording each accepted
 * corridor in validISLPathBounds before CreateISLPath builds it. Walkability helpers cache the
 * first A* recast graph in CurrentGraph, and BeneathStateSync tracks the host/client handshake.
 */
using System;
using System.Collections;

using Pathfinding;

using UnityEngine;

public partial class ModuleLevelGenerator : MonoBehaviour
{
	/// <summary>
	/// Host-only spawn that rerolls both the pool entry and its type until the type differs from
	/// skipType, then returns the type it spawned. The pool must hold at least one type other than
	/// skipType for the loop to finish. On clients it logs an error, spawns nothing and returns
	/// BeneathHuman.
	/// </summary>
	public static Enemy.Type SpawnRandomEnemySelective(Vector3 spawnPos, Quaternion spawnRot, Enemy.Type skipType)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Debug.LogError("Client should not call this SpawnRandomEnemy");
			return Enemy.Type.BeneathHuman;
		}

		// Level 0 uses area1Enemies and level 1 uses area2Enemies. Any other level value,
		// including negative ones, falls through to area3Enemies.
		BeneathEnemyInfo[] enemyArray = Beneath.CurrentLevel == 0 ? Instance.useModuleCollection.area1Enemies : (Beneath.CurrentLevel == 1 ? Instance.useModuleCollection.area2Enemies : Instance.useModuleCollection.area3Enemies);

		BeneathEnemyInfo enemyInfoSelected;
		Enemy.Type enemyTypeSelected;
		do
		{
			// Both picks are redone together on each retry, so an entry whose only types equal
			// skipType can be drawn and rejected again.
			enemyInfoSelected = enemyArray[UnityEngine.Random.Range(0, enemyArray.Length)];
			enemyTypeSelected = enemyInfoSelected.enemyType[UnityEngine.Random.Range(0, enemyInfoSelected.enemyType.Length)];
		}
		while (enemyTypeSelected == skipType);
		
		// Each empty option array falls back to its default: weapon ID -1, null settings, or
		// appearance None. Integer UnityEngine.Random.Range excludes its upper bound, so every
		// index stays in range.
		short weaponTypeSelected = (enemyInfoSelected.enemyWeaponI.Length != 0) ? enemyInfoSelected.enemyWeaponI[UnityEngine.Random.Range(0, enemyInfoSelected.enemyWeaponI.Length)].weaponTypeID : (short)-1;
		EnemySettings enemySettingsSelected = (enemyInfoSelected.enemySettings.Length != 0) ? enemyInfoSelected.enemySettings[UnityEngine.Random.Range(0, enemyInfoSelected.enemySettings.Length)] : null;
		EnemyAppearance.EnumEnemyAppearance enemyAppearanceSelected = (enemyInfoSelected.enemyAppearanceOptions.Length != 0) ? enemyInfoSelected.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfoSelected.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;

		// Every enemy from these random helpers joins faction 1, whatever the pool entry holds.
		Enemy.AdditionalSpawnInfo spawnInfo = new Enemy.AdditionalSpawnInfo()
		{
			nonCombatAnimation = short.MaxValue,	// Always disable idle activiites
			faction = 1
		};

		EntityManager.SpawnEnemy(spawnPos, spawnRot, enemySettingsSelected, enemyAppearanceSelected, spawnInfo, weaponTypeSelected, -1, enemyTypeSelected);

		return enemyTypeSelected;
	}

	/// <summary>
	/// Gives the enemy a random yaw from 0 to 360 degrees about the vertical axis. The two-argument
	/// overload then does the host check and the actual roll.
	/// </summary>
	public static void SpawnRandomEnemy(Vector3 spawnPos)
	{
		Quaternion spawnRot = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
		SpawnRandomEnemy(spawnPos, spawnRot);
	}

	/// <summary>
	/// Same roll as SpawnRandomEnemySelective, but with no type excluded and no result returned. On
	/// clients it only logs an error.
	/// </summary>
	public static void SpawnRandomEnemy(Vector3 spawnPos, Quaternion spawnRot)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Debug.LogError("Client should not call this SpawnRandomEnemy");
			return;
		}

		BeneathEnemyInfo[] enemyArray = Beneath.CurrentLevel == 0 ? Instance.useModuleCollection.area1Enemies : (Beneath.CurrentLevel == 1 ? Instance.useModuleCollection.area2Enemies : Instance.useModuleCollection.area3Enemies);

		BeneathEnemyInfo enemyInfoSelected = enemyArray[UnityEngine.Random.Range(0, enemyArray.Length)];
		Enemy.Type enemyTypeSelected = enemyInfoSelected.enemyType[UnityEngine.Random.Range(0, enemyInfoSelected.enemyType.Length)];
		short weaponTypeSelected = (enemyInfoSelected.enemyWeaponI.Length != 0) ? enemyInfoSelected.enemyWeaponI[UnityEngine.Random.Range(0, enemyInfoSelected.enemyWeaponI.Length)].weaponTypeID : (short)-1;
		EnemySettings enemySettingsSelected = (enemyInfoSelected.enemySettings.Length != 0) ? enemyInfoSelected.enemySettings[UnityEngine.Random.Range(0, enemyInfoSelected.enemySettings.Length)] : null;
		EnemyAppearance.EnumEnemyAppearance enemyAppearanceSelected = (enemyInfoSelected.enemyAppearanceOptions.Length != 0) ? enemyInfoSelected.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfoSelected.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;

		Enemy.AdditionalSpawnInfo spawnInfo = new Enemy.AdditionalSpawnInfo()
		{
			nonCombatAnimation = short.MaxValue,	// Always disable idle activiites
			faction = 1
		};

		EntityManager.SpawnEnemy(spawnPos, spawnRot, enemySettingsSelected, enemyAppearanceSelected, spawnInfo, weaponTypeSelected, -1, enemyTypeSelected);
	}

	/// <summary>
	/// Writes into the shared static Enemy.instanceSettings, so whatever it sets carries over to
	/// later enemies until changed again. In area 5, non-friendly enemies lose both detection aids,
	/// join faction 1 and target the player first. Friendly enemies in area 5 fall to the last
	/// branch and get both aids active before combat.
	/// </summary>
	public static void SetupSettingsForEnemy(int enemyIndex, bool isFriendly = false)
	{
		//Setup combat settings for enemies based on areas.
		if (!isFriendly && Beneath.CurrentArea == 5)
		{
			Enemy.instanceSettings.useProximitySphere = false;
			Enemy.instanceSettings.useVisionCone = false;
			Enemy.instanceSettings.proximitySphereActiveBeforeCombat = false;
			Enemy.instanceSettings.visionConeActiveBeforeCombat = false;
			Enemy.instanceSettings.faction = 1;

			Enemy.instanceSettings.attackPlayerFirst = true;
		}
		else
		{
			if(Beneath.CurrentArea == 4) {
				Enemy.instanceSettings.useProximitySphere = false;
				Enemy.instanceSettings.useVisionCone = false;
				Enemy.instanceSettings.proximitySphereActiveBeforeCombat = false;
				Enemy.instanceSettings.visionConeActiveBeforeCombat = false;

                // faction here is whatever instanceSettings already holds, since this branch never
                // assigns it.
                if(Enemy.instanceSettings.faction == 20)
                {
					Enemy.instanceSettings.attackPlayerFirst = true;
                }
            }
			else
			{
                Enemy.instanceSettings.proximitySphereActiveBeforeCombat = true;
                Enemy.instanceSettings.visionConeActiveBeforeCombat = true;
            }
        }
	}

	/// <summary>
	/// Registers a freshly spawned enemy. Clients only refresh LOD and animator state and add shard
	/// lords to the compass, except in area 5 level 1; in area 4 they also force right-handedness
	/// and start combat. The host stamps the spawn time and then takes one of three routes. An
	/// index mapped to a module joins that module and any room handler. An enemy from a boss room
	/// goes to that area's boss setup. Anything else is set up as a runtime spawn with no drops and
	/// added to spawnedEnemies.
	/// </summary>
	public static void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			if (Beneath.CurrentArea == 5)	// FIR
			{
				enemy.UpdateLOD();
				enemy.AnimatorCull(false);
				enemy.WasSpawnedIn();
			}
			else            //NEC & ISL
			{
				enemy.UpdateLOD();
				enemy.AnimatorCull(false);
				enemy.WasSpawnedIn();
			}

			if ((Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1) == false)
			{
				string key;
				if (CharacterManager.IsShardLord(enemy.thisEnemyType, out key))
					Instance.compass.AddShardLord(enemy);
			}

			if (Beneath.CurrentArea == 4)
			{
				enemy.forceRightHand = true;
				enemy.SetHandedness(true);

				// On clients every area 4 enemy gets forced right-handedness, while
				// TricksterPursuer is added only for faction 20. On the host's fallback path both
				// depend on faction 20.
				if (enemy.faction == 20)
					enemy.gameObject.AddComponent<TricksterPursuer>();

				enemy.StartCombat(0, true, 15f);
			}

			// Clients stop here, leaving module lists, despawn flags, drops and spawnedEnemies
			// untouched.
			return;
		}

		// Set before any branch, so module, boss and runtime enemies all carry their spawn time.
		enemy.timeSpawned = Time.time;

		Module mod = null;
		// ModulesForEnemies maps enemy indices to their module. Indices with no entry continue to
		// the boss and fallback handling below.
		if (ModulesForEnemies.TryGetValue(enemyIndex, out mod))
		{
			mod.enemies.Add(enemy);
			Instance.originalEnemies.Add(enemy);

			// Captive and challenge rooms keep their enemies permanently and pass along the area
			// stored for that index in AreasForEnemies.
			if (mod.isCaptiveRoom)
			{
				enemy.canDespawn = false;
				mod.GetComponent<CaptiveRoom>().AddEnemy(enemy, AreasForEnemies[enemyIndex]);
			}
			else if (mod.isChallengeRoom)
			{
				enemy.canDespawn = false;
				mod.GetComponent<ChallengeRoom>().AddEnemy(enemy, AreasForEnemies[enemyIndex]);
			}

			string key;
			if (CharacterManager.IsShardLord(enemy.thisEnemyType, out key))
				Instance.compass.AddShardLord(enemy);

			// Module enemies in area 4 keep their drops unless they are in faction 26, and they
			// enter combat immediately.
			if (Beneath.CurrentArea == 4)
			{
                if (enemy.faction == 26)
				{
					enemy.goldDropAmount = 0;
					enemy.energyDropAmount = 0;
				}

                enemy.StartCombat(0, true, 15f);
			}

			// Module enemies in area 5 enter combat, can never despawn, and are handed to the
			// module's ModuleFIR component when it has one.
			if (Beneath.CurrentArea == 5)
			{
				enemy.StartCombat(0, true, 15f);

                enemy.UpdateLOD();
				enemy.AnimatorCull(false);
				enemy.WasSpawnedIn();
				enemy.canDespawn = false;

				ModuleFIR fir = mod.GetComponent<ModuleFIR>();
				if (fir)
					fir.AddEnemy(enemy);
			}

			// In area 3 level 0, selected enemies get an ISLSpecialEnemy, each taking the next
			// islSpecialEnemiesAdded value as its slot. Selection covers every shard lord, the
			// Observers whose spawn order is listed in randomObserverSpecials, and other enemies
			// whose index is listed in specialEnemiesIndices.
			if (Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 0)
			{
				//Spawn shard lords that are special enemies
				if (enemy.shardLord)
				{
					enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
					enemy.canDespawn = false;
					Instance.islSpecialEnemiesAdded++;
				}

				else if (enemy.thisEnemyType == Enemy.Type.Observer)
				{
					// numObserversSpawned counts Observers from 0 in spawn order. Example: with
					// numObserverSpecials 2 and randomObserverSpecials {2, 5}, the third and sixth
					// Observers spawned become special.
					for (int e = 0; e < Instance.numObserverSpecials; e++)
					{
						if (Instance.randomObserverSpecials[e] == Instance.numObserversSpawned)
						{
							enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
							enemy.canDespawn = false;
							Instance.islSpecialEnemiesAdded += 1;
						}
					}
					Instance.numObserversSpawned++;
				}
				else
				{
					for (int f = 0; f < Instance.numStandardEnemySpecials; f++)
					{
						if (Instance.specialEnemiesIndices[f] == enemyIndex)
						{
							enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
							enemy.canDespawn = false;
							Instance.islSpecialEnemiesAdded += 1;
						}
					}
				}
			}

			// Module enemies end here and are never added to spawnedEnemies.
			return;
		}

		// Areas 2 and 3 ask their boss setup whether this index belongs to the boss room. A
		// claimed enemy is handed over, kept from despawning, and skips the runtime setup below.
		if (Beneath.CurrentArea == 2)
		{
			if (Instance.necromancerBossSetup != null && Instance.necromancerBossSetup.IsEnemyFromBossRoom(enemyIndex))
			{
				Instance.necromancerBossSetup.SetupEnemy(enemyIndex, enemy);

				enemy.canDespawn = false;

				return;
			}
		}
		else if(Beneath.CurrentArea == 3)
		{
			if (Instance.islBossSetup != null && Instance.islBossSetup.IsEnemyFromBossRoom(enemyIndex))
			{
				Instance.islBossSetup.SetupEnemy(enemyIndex, enemy);

				enemy.canDespawn = false;

				return;
			}
		}
		else if(Beneath.CurrentArea == 5)
		{
			// Area 5 claims every non-module enemy for the boss setup unless the enemy's own
			// faction or the current instanceSettings faction is 26.
			if (Instance.firBossSetup != null
				&& enemy.faction != 26
				&& Enemy.instanceSettings.faction != 26)
			{
				Instance.firBossSetup.SetupEnemy(enemyIndex, enemy);

				enemy.canDespawn = false;

				return;
			}
		}
		else if (Beneath.CurrentArea == 4)  //TRI
		{
			// Area 4 enemies do not return here. After this block they still get the shared
			// runtime setup below, which zeroes drops and calls StartCombat again.
			if (enemy.faction == 20)
			{
				enemy.forceRightHand = true;
				enemy.SetHandedness(true);
                enemy.gameObject.AddComponent<TricksterPursuer>();
			}

            enemy.StartCombat(0, true, 15f);

			EntityManager.StartCombat();
        }

		// Runtime spawns that reach this point drop no gold or energy, enter combat and are
		// tracked in spawnedEnemies. Their canDespawn value is left as it was.
		enemy.goldDropAmount = 0;
		enemy.energyDropAmount = 0;
		enemy.StartCombat(0, true, 15f);
		enemy.UpdateLOD();
		enemy.AnimatorCull(false);
		enemy.WasSpawnedIn();

		Instance.spawnedEnemies.Add(enemy);
	}

	/// <summary>
	/// Reads three 16-bit enemy IDs at byte offsets 1, 3 and 5 using BitConverter's machine byte
	/// order, so data needs at least 7 bytes; byte 0 is not read. Each known enemy without an
	/// ISLSpecialEnemy gets one with the next slot number. Unknown IDs and enemies that are already
	/// special are skipped, so a repeated message adds nothing.
	/// </summary>
	public void SetEnemiesForIslandPortal(byte[] data)
	{
		short enemyID = System.BitConverter.ToInt16(data, 1);
		short enemyID2 = System.BitConverter.ToInt16(data, 3);
		short enemyID3 = System.BitConverter.ToInt16(data, 5);

		Enemy enemy = null;
		if (CharacterManager.GetEnemyByID(enemyID, out enemy))
        {
            if (enemy.gameObject.GetComponent<ISLSpecialEnemy>() == null)
            {
                enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
                Instance.islSpecialEnemiesAdded++;
            }
        }

		if (CharacterManager.GetEnemyByID(enemyID2, out enemy))
        {
            if (enemy.gameObject.GetComponent<ISLSpecialEnemy>() == null)
            {
				enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
                Instance.islSpecialEnemiesAdded++;
            }
        }

        if (CharacterManager.GetEnemyByID(enemyID3, out enemy))
        {
            if (enemy.gameObject.GetComponent<ISLSpecialEnemy>() == null)
            {
				enemy.gameObject.AddComponent<ISLSpecialEnemy>().Setup(enemy, Instance.islPortal, Instance.islSpecialEnemiesAdded);
                Instance.islSpecialEnemiesAdded++;
            }
        }
    }

	/// <summary>
	/// Coroutine that places islandModule's room beside previousIsland and joins the two with a
	/// path. It starts from a random one of four directions and tries each direction four times,
	/// drawing fresh nodes each time and testing up to 12 distances. The outer loop runs at most 12
	/// times, so each direction is visited three times, for at most 576 placements. A spot is
	/// accepted only when the room's box clears earlier corridors, every scene module and its own
	/// corridor. The nodes are then created and CreateISLPath is awaited.
	/// </summary>
	IEnumerator PositionIsland(Module[] sceneModules, Module previousRoom, ModuleIsland previousIsland, Module newRoomModule, ModuleIsland islandModule)
	{
		bool success = false;
		int direction = levelRNG.Range(0, 4);

		int attempts = 0;
		do
		{
			int thisDirAttempts = 0;
			while (thisDirAttempts < 4)
			{
                //Get islands nodes - Points we can spawn islands between
                int previousRoomIslandNode = previousIsland.GetRandomNode(levelRNG, direction, out Vector3 roomHandPositionGlobal);
				// InverseISLNodeDirection gives the opposite facing, so the two nodes point at
				// each other. A negative result means no usable node, and the loop below turns the
				// whole room 90 degrees at a time, at most one full turn, retrying after each
				// turn.
				int newRoomIslandNode = islandModule.GetRandomNode(levelRNG, InverseISLNodeDirection[direction], out Vector3 newRoomHandPositionGlobal);

				for (int i = 0; i < 4 && newRoomIslandNode < 0; ++i)
				{
					newRoomModule.transform.Rotate(0f, 90f, 0f);
					newRoomIslandNode = islandModule.GetRandomNode(levelRNG, InverseISLNodeDirection[direction], out newRoomHandPositionGlobal);
				}

				//Get difference between the islands of the node
				Vector3 newRoomHandOffsetPos = newRoomModule.transform.position - newRoomHandPositionGlobal;

				//Move the module away based on which we find free
				int placementTries = 0;
				// The offset in 0..7 shifts which of the 12 distance steps is tried first.
				// Example: offset 3 gives dirTrial 4 through 11, then 0 through 3, so the node is
				// placed 25 to 60 units out, then 5 to 20.
				int directionTriesOffset = levelRNG.Range(0, 8);
				while (placementTries < 12)
				{
					placementTries++;
					int dirTrial = (placementTries + directionTriesOffset) % 12;
					Vector3 newRoomTestPosition = roomHandPositionGlobal + IslandNodeDirections[direction] * (dirTrial + 1) * 5f;
					// Adding the stored offset puts the new room's node on the test point, so the
					// whole room moves rather than its origin landing there.
					newRoomModule.transform.position = newRoomTestPosition + newRoomHandOffsetPos;

					// Allows the check for intersection to actually work properly
					Physics.SyncTransforms();
					// pathBounds is only assigned once the first two checks pass, and that is also
					// the only case in which it is used.
					if (!CheckForBoundsIntersectionWithPaths(newRoomModule) && !CheckForBoundsIntersection(newRoomModule, sceneModules)
							&& !CheckForISLPathIntersection(roomHandPositionGlobal, newRoomTestPosition, newRoomModule, previousRoom, sceneModules, out Bounds pathBounds))
					{
						GameObject roomHand = previousIsland.CreateNode(previousRoomIslandNode, islandNodePrefab[levelRNG.Range(0, islandNodePrefab.Length)]);
						GameObject newRoomHand = islandModule.CreateNode(newRoomIslandNode, islandNodePrefab[levelRNG.Range(0, islandNodePrefab.Length)]);

						// Recorded before the path is built, so later islands in this generation
						// reject spots that overlap this corridor.
						validISLPathBounds.Add(pathBounds);

						yield return StartCoroutine(CreateISLPath(roomHand, newRoomHand));
						success = true;

						break;
					}
				}

				if (success)
					break;

				thisDirAttempts++;
			}

			direction = (direction + 1) % 4;
			attempts++;
		}
		while (!success && attempts < 12);

		if (!success)
		{
			Debug.LogWarning("Failed to place island " + attempts + " : " + success + " : " + previousIsland + " : " + islandModule, islandModule);
		}

		// Assigned on success as well as failure, so a failure left from an earlier placement is
		// cleared.
		routineFailed = !success;
	}

	/// <summary>
	/// Fills the straight gap between two island nodes with one-way path pieces laid end to end,
	/// each space being 5 units. Both ends are pulled 5 units inward along the start node's
	/// forward, and the rest is rounded to whole spaces. Pieces of 6 down to 1 spaces are then
	/// chosen greedily and loaded one after another. Example: 13 spaces become 6, 6 and 1. Both
	/// nodes and every piece are added to ISLPathObjects.
	/// </summary>
	IEnumerator CreateISLPath(GameObject startNode, GameObject endNode)   //Creates the ISL Path between island nodes
	{
        Vector3 start = startNode.transform.position;
		Vector3 eend = endNode.transform.position;
		Quaternion rotation = startNode.transform.rotation * Quaternion.Euler(0, 270f, 0f);

		Vector3 direction = startNode.transform.forward;
		start += direction * 5f;
		eend -= direction * 5f;

		// A remaining gap below 2.5 units rounds to 0 spaces, and no pieces are placed.
		int numSpaces = Mathf.RoundToInt(PrideTor.Distance(start, eend) / 5f);

		ISLPathObjects.Add(startNode);
		ISLPathObjects.Add(endNode);

		while (numSpaces > 0)
		{
			GameObject path = null;

			if (numSpaces > 5)
			{
				var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL6Str[levelRNG.Range(0, useModuleCollection.modules1WayL6Str.Length)]);
				// Each piece waits for its resource to finish loading before it is instantiated,
				// so pieces are created strictly in order.
				yield return StartCoroutine(WaitForModuleToLoad(module));

				path = Instantiate(module.module, start, rotation);

				numSpaces -= 6;
				// start advances by the piece's full length, so the next piece begins where this
				// one ends.
				start += (direction * 5f * 6);
			}
			else if (numSpaces > 4)
			{
                var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL5Str[levelRNG.Range(0, useModuleCollection.modules1WayL5Str.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(module));

                path = Instantiate(module.module, start, rotation);

				numSpaces -= 5;
				start += (direction * 5f * 5);
			}
			else if (numSpaces > 3)
			{
                var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL4Str[levelRNG.Range(0, useModuleCollection.modules1WayL4Str.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(module));

                path = Instantiate(module.module, start, rotation);

				numSpaces -= 4;
				start += (direction * 5f * 4);
			}
			else if (numSpaces > 2)
			{
                var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL3Str[levelRNG.Range(0, useModuleCollection.modules1WayL3Str.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(module));

                path = Instantiate(module.module, start, rotation);

				numSpaces -= 3;
				start += (direction * 5f * 3);
			}
			else if (numSpaces > 1)
			{
                var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL2Str[levelRNG.Range(0, useModuleCollection.modules1WayL2Str.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(module));

                path = Instantiate(module.module, start, rotation);

				numSpaces -= 2;
				start += (direction * 5f * 2);
			}
			else
			{
                var module = GetModuleResource(useModuleCollection.baseString, useModuleCollection.modules1WayL1Str[levelRNG.Range(0, useModuleCollection.modules1WayL1Str.Length)]);
                yield return StartCoroutine(WaitForModuleToLoad(module));

                path = Instantiate(module.module, start, rotation);

				numSpaces -= 1;
				start += (direction * 5f);
			}
			
			ISLPathObjects.Add(path);
		}
	}

	/// <summary>
	/// Only sets a flag; nothing is lowered or destroyed during this call.
	/// </summary>
	public void LowerAndDestroyISLStuff()
	{
		this.lowerAndDestroyISLStuff = true;
	}

	/// <summary>
	/// Only sets a flag; nothing is destroyed during this call.
	/// </summary>
	public void DestroyRUIStuff()
	{
		this.destroyRUIStuff = true;
	}

	/// <summary>
	/// True when the room's box collider bounds overlap any corridor in validISLPathBounds, and
	/// false when none are recorded. The room must have a BoxCollider.
	/// </summary>
	bool CheckForBoundsIntersectionWithPaths(Module room)
	{
		bool intersected = false;

		int numPaths = validISLPathBounds.Count;

		Bounds newRoomBoxColliderBounds = room.GetComponent<BoxCollider>().bounds;
		for (int p = 0; p < numPaths; p++)
		{
			if (validISLPathBounds[p].Intersects(newRoomBoxColliderBounds))
			{
				intersected = true;
				break;
			}
		}

		return intersected;
	}

	/// <summary>
	/// Builds the corridor bounds between two node points and reports whether any room other than
	/// the two ignored ones overlaps it. The ends are pulled 3 units inward along z when the x
	/// values match, otherwise along x, and y spans -10 to 10. Example: (0,0,0) and (0,0,40) become
	/// (0,-10,3) and (0,10,37). The bounds are output even when the result is true.
	/// </summary>
	bool CheckForISLPathIntersection(Vector3 point1, Vector3 point2, Module ignoreRoom1, Module ignoreRoom2, Module[] allRooms, out Bounds bounds)
	{
		if (Mathf.Approximately(point1.x, point2.x))
		{
			point1.z += 3f;
			point2.z -= 3f;
		}
		else
		{
			point1.x += 3f;
			point2.x -= 3f;
		}

		point1.y = -10f;
		point2.y = 10f;

		bounds = new Bounds(point1, PrideTor.Vector3One);
		bounds.Encapsulate(point1);
		bounds.Encapsulate(point2);

		bool intersected = false;
		int numRooms = allRooms.Length;
		for (int r = 0; r < numRooms; r++)
		{
			// Null slots and the two rooms at the corridor's ends are skipped, since the corridor
			// necessarily touches them.
			if (allRooms[r] == null) continue;
			if (allRooms[r] == ignoreRoom1) continue;
			if (allRooms[r] == ignoreRoom2) continue;

			Bounds roomBounds = allRooms[r].GetComponent<BoxCollider>().bounds;
			if (roomBounds.Intersects(bounds))
			{
				intersected = true;
				break;
			}
		}

		return intersected;
	}

	/// <summary>
	/// Returns enemyIndex and then advances it, so indices are handed out in increasing order.
	/// PeekNextEnemyIndex returns the same value without consuming it.
	/// </summary>
	public static int GetNextEnemyIndex()
	{
		int returnValue = Instance.enemyIndex;
		Instance.enemyIndex += 1;
		return returnValue;
	}

	public static int PeekNextEnemyIndex()
	{
		return Instance.enemyIndex;
	}

	/// <summary>
	/// Runs whichever boss end steps exist and kills every character only on single player or the
	/// host. Every machine sets exit progress to full.
	/// </summary>
	public static void KillAllAndShowEndZone()
	{
		if (Instance.necromancerBossSetup)
		{
			Instance.necromancerBossSetup.OpenMainGateAfter();
		}

		if(Instance.islBossSetup)
		{
            Instance.islBossSetup.DoEndStuff();
		}
		
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			CharacterManager.KillEverything();
		}

		Beneath.ExitOpenProgress = 1f;
	}

	/// <summary>
	/// Editor context-menu helpers that log, or reset to defaults, the saved progression values.
	/// </summary>
	[ContextMenu("Print Save Data")]
	public void PrintBeneathSavedData()
	{
		Debug.Log(Beneath.progression.PrintSaveData());
	}

	[ContextMenu("Reset Saved Value Data")]
	public void ResetSavedAValueData()
	{
		Beneath.progression.ResetSavedValuesToDefaults();
	}

	/// <summary>
	/// Applies the module collection's ambient colours, lights, skybox and fog, then overrides them
	/// by state. During a transition the sky is removed, ambient is dim grey and fog is black. In
	/// area 4 with CurrentTricksterRoom below 0 everything goes black, and otherwise in area 4 a
	/// copy of triSkybox is used. Area 5 level 1 only lowers fog density.
	/// </summary>
	void SetupLighting()
	{
		RenderSettings.ambientSkyColor = useModuleCollection.skyColor;
		RenderSettings.ambientEquatorColor = useModuleCollection.equatorColor;
		RenderSettings.ambientGroundColor = useModuleCollection.groundColor;

		upLight.intensity = useModuleCollection.upLightIntensity;
		downLight.intensity = useModuleCollection.downLightIntensity;
		downLight.shadows = useModuleCollection.downLightShadows ? LightShadows.Soft : LightShadows.None;

		upLight.color = useModuleCollection.upLightColour;
		downLight.color = useModuleCollection.downLightColour;

		RenderSettings.skybox = useModuleCollection.skyboxMaterial;

		RenderSettings.fogColor = useModuleCollection.fogColour;
		RenderSettings.fogDensity = useModuleCollection.fogDensity;

		if (Beneath.InTransition)
		{
			RenderSettings.skybox = null;

			RenderSettings.ambientSkyColor = Color.white * 0.25f;
			RenderSettings.ambientEquatorColor = Color.white * 0.25f;
			RenderSettings.ambientGroundColor = Color.white * 0.25f;
            RenderSettings.fogColor = Color.black;
        }
		else if (Beneath.CurrentArea == 4
			&& Beneath.CurrentTricksterRoom < 0)
		{
			RenderSettings.skybox = null;

			RenderSettings.ambientSkyColor = Color.black;
			RenderSettings.ambientEquatorColor = Color.black;
			RenderSettings.ambientGroundColor = Color.black;
            RenderSettings.fogColor = Color.black;
        }
		else if(Beneath.CurrentArea == 4)
		{
			// A new Material copy is made on each call, so changes to triSkyboxInstance leave the
			// triSkybox asset untouched.
			triSkyboxInstance = new Material(triSkybox);
			RenderSettings.skybox = triSkyboxInstance;
		}
		else if(Beneath.CurrentArea == 5
			&& Beneath.CurrentLevel == 1)
		{
			RenderSettings.fogDensity = 0.015f;
		}
    }

	public static float PathDistance(Vector3 from, Vector3 to)
	{
		return 0;
	}

	public static Vector3 GetNearestWalkablePoint(Vector3 position)
	{
		uint area;
		return GetNearestWalkablePoint(position, out area);
	}

	/// <summary>
	/// Snaps a position to the nearest walkable, tag-allowed point on the recast graph and reports
	/// that node's area, or 0 when no node is found. The graph is found once and cached in
	/// CurrentGraph. With no AstarPath in the scene, the input comes back unchanged with area 0 and
	/// nothing is cached, so the search repeats on every call.
	/// </summary>
	public static Vector3 GetNearestWalkablePoint(Vector3 position, out uint area)
	{
		if (CurrentGraph == null)
		{
			AstarPath[] defActivePathFind = FindObjectsOfType(typeof(AstarPath)) as AstarPath[];
			if (defActivePathFind.Length == 0)
			{
				area = 0;
                return position;
			}

			CurrentGraph = defActivePathFind[0].graphs[0] as RecastGraph;
		}

		nnConstraint.constrainWalkability = true;
		nnConstraint.walkable = true;
		nnConstraint.constrainTags = true;
		// nnConstraint is shared state reset on each call. The tags bitmask -3 has every bit set
		// except bit 1, so nodes with tag 1 are excluded.
		nnConstraint.tags = -3;

		NNInfo nnInfo = CurrentGraph.GetNearestForce(position, nnConstraint);
		if (nnInfo.node != null)
		{
			area = nnInfo.node.Area;
		}
		else
		{
			area = 0;
		}

		return nnInfo.clampedPosition;
	}

	/// <summary>
	/// Snaps the position to the navmesh and probes eight points checkDistance away at 45-degree
	/// steps, summing the walkable directions. Example: if only the probes at 0, 45 and 90 degrees
	/// are walkable, the sum points at 45 degrees, away from the blocked side. When some but not
	/// all probes are walkable, the point is pushed along that sum by a random distance between
	/// minAdjust and maxAdjust. The push is halved if that lands off the mesh, and the snapped
	/// point is kept if the half step also fails.
	/// </summary>
	public static Vector3 GetWalkablePointAvoidWalls(Vector3 position, float minAdjust, float maxAdjust, float checkDistance, out uint area)
	{
        float startAngle = 0;
		Vector3 walkablePosition = GetNearestWalkablePoint(position, out area);
		Vector3 direction = default(Vector3);

		Vector3 directionTest = default(Vector3);
		int walkable = 0;

		for(int i = 0; i < 8; ++i)
		{
			directionTest.x = Mathf.Cos(startAngle) * checkDistance;
			directionTest.z = Mathf.Sin(startAngle) * checkDistance;
			startAngle += Mathf.PI * 0.25f;

			if(ModuleLevelGenerator.IsPointWalkable(walkablePosition + directionTest, out area))
			{
				direction += directionTest;
				walkable++;
			}
		}

		Vector3 newPosition = walkablePosition;
		if(walkable > 0 && walkable < 8)
		{
			Vector3 offset = (direction.normalized) * UnityEngine.Random.Range(minAdjust, maxAdjust);
            newPosition = walkablePosition + offset;

			if(!IsPointWalkable(newPosition, out area))
			{
				newPosition = walkablePosition + offset * 0.5f;

				if(!IsPointWalkable(newPosition, out area))
				{
					return walkablePosition;
				}
			}
        }

		return newPosition;
    }

	public static bool IsPointWalkable(Vector3 position)
	{
		uint area;
		return IsPointWalkable(position, out area);
	}

	/// <summary>
	/// Walkable means the snap moved the point less than 0.5 units, measured as x distance plus z
	/// distance. Its height must also lie strictly between walkY minus (LevelHeight minus 1) and
	/// walkY plus 1. Example: snapping by 0.3 in x and 0.3 in z sums to 0.6 and fails.
	/// </summary>
	public static bool IsPointWalkable(Vector3 position, out uint area)
	{
		Vector3 walkablePosition = GetNearestWalkablePoint(position, out area);

		if(Mathf.Abs(walkablePosition.x - position.x) + Mathf.Abs(walkablePosition.z - position.z) < 0.5f)
		{
			if(position.y <= walkablePosition.y - (BeneathLevel.LevelHeight - 1f)
				|| position.y >= walkablePosition.y + 1f)
			{
				return false;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// True when the carried shield's weapon string contains "IslandArtifact", or when any Shield
	/// found by FindObjectsOfType, which returns only active objects, is flagged as the island
	/// artifact.
	/// </summary>
	public static bool IsArtifactInLevel()
	{
		if (Beneath.CarriedShield != null && Beneath.CarriedShield.weapon.Contains("IslandArtifact"))
			return true;

		Shield[] allShields = FindObjectsOfType<Shield>();
		for (int s = 0; s < allShields.Length; ++s)
		{
			if (allShields[s] == null) continue;
			if (allShields[s].shieldIsISLArtifact) return true;
		}

		return false;
	}

	/// <summary>
	/// Builds a bare GameObject whose Module copies original's layout data: exit level positions,
	/// exits, size, extra level counts and tile type arrays. Each exit is a new ModuleExit, not a
	/// shared reference. The optional level tile arrays stay unset when the original's are null.
	/// The original must carry a Module component.
	/// </summary>
	public static GameObject CreateTestModule(GameObject original)
	{
		GameObject newObject = new GameObject();
		Module newModule = newObject.AddComponent<Module>();
		Module orig = original.GetComponent<Module>();

		//Module Types
		newModule.exitLevelPositions.AddRange(orig.exitLevelPositions);

		int exitsLength = orig.exits.Length;
		newModule.exits = new ModuleExit[exitsLength];
		for (int e = 0; e < exitsLength; e++)
		{
			newModule.exits[e] = new ModuleExit();
			newModule.exits[e].direction = orig.exits[e].direction;
			newModule.exits[e].offset = orig.exits[e].offset;
			newModule.exits[e].position = orig.exits[e].position;
		}

		newModule.size = orig.size;
		newModule.numExtraLevels = orig.numExtraLevels;
		newModule.numExtraLevelsUnder = orig.numExtraLevelsUnder;

		newModule.tileTypes = new Module.TileType[orig.tileTypes.Length];
		Array.Copy(orig.tileTypes, newModule.tileTypes, newModule.tileTypes.Length);

		if (orig.tileTypesLevels != null)
		{
			newModule.tileTypesLevels = new Module.TileType[orig.tileTypesLevels.Length];
			Array.Copy(orig.tileTypesLevels, newModule.tileTypesLevels, newModule.tileTypesLevels.Length);
		}

		if (orig.tileTypesLevelsUnder != null)
		{
			newModule.tileTypesLevelsUnder = new Module.TileType[orig.tileTypesLevelsUnder.Length];
			Array.Copy(orig.tileTypesLevelsUnder, newModule.tileTypesLevelsUnder, newModule.tileTypesLevelsUnder.Length);
		}
		
		return newObject;
	}

	/// <summary>
	/// Byte 0 selects the message. Value 1 carries the master seed as a 32-bit int at offset 1,
	/// value 2 marks the sender as done generating, and value 3 starts play; other values are
	/// ignored.
	/// </summary>
	public static void BeneathStateSync(byte[] data)
	{
		//Handles messages for master seed, level generated, and begin playing
		if (data[0] == 1)
		{
			Beneath.CurrentMasterSeed = System.BitConverter.ToInt32(data, 1);
			Debug.Log("Received run Master Seed from the host: " + Beneath.CurrentMasterSeed);

			HasMasterSeedFromHost = true;
		}
		else if (data[0] == 2)
		{
			Debug.Log("Received client message that level has been generated: " + NetworkManager.Instance.CurrentPacketSender.playerName);
			// Up to four player slots are tracked, and the sender's slot is found by matching it
			// against connectedPlayers.
			for (int p = 0; p < 4; ++p)
			{
				if (NetworkManager.Instance.connectedPlayers.Count > p && NetworkManager.Instance.CurrentPacketSender == NetworkManager.Instance.connectedPlayers[p])
				{
					WaitingOnPlayersToGenerateLevel[p] = false;
				}
			}

			//Determine whether all clientss are done
			bool loaded = true;
			// HaveClientsGeneratedLevel becomes true only once no slot is still waiting. Slots
			// never marked as waiting count as done.
			for (int p = 0; p < 4; ++p)
			{
				if (WaitingOnPlayersToGenerateLevel[p])
				{
					loaded = false;
					break;
				}
			}

			Debug.Log("All loaded? " + loaded);
			HaveClientsGeneratedLevel = loaded;
		}
		else if (data[0] == 3)
		{
			Debug.Log("Received run begin playing message from the host");
			HasBeginPlayingFromHost = true;
		}
    }
}
