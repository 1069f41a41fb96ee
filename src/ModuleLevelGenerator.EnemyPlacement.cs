/*
 * Rolls the enemy list for every room of a generated level and spawns it, runs the timed arrival
 * of a pursuer, and keeps multiplayer peers in step when FIR rooms are entered and completed.
 * PlaceEnemies fills enemiesForRooms and numEnemiesInRooms from levelRNG, with its own rules for
 * area 3 and area 5. It then passes them to PlaceEnemies2, which finds a floor position for each
 * entry and calls EntityManager.SpawnEnemy. For FIR rooms the host runs EnteredNewFIRRoom, which
 * broadcasts a 12-byte packet and spawns that room's stored list; clients apply the packet through
 * FirRoomTriggered. FIRRoomComplete sends room code 255, which raises the corridors again.
 * currentEnteredFirRoom is shared state: while it is set, CanEnterFirRoom returns false and
 * AnotherPlayerEnteredFIRRoom does nothing.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class ModuleLevelGenerator : MonoBehaviour
{
	/// <summary>
	/// Coroutine with three timed phases. After 4 seconds it moves the pursuer to the portal (or
	/// pursuerSpawnPosition when there is no portal instance), activates it and plays its spawn
	/// effect. After 4 more seconds it closes the portal, if there is one. On blood tendril levels
	/// it hands the portal to DoTendrils and stops there. Otherwise it stops the stones and waits 2
	/// seconds before calling Exit.
	/// </summary>
	private IEnumerator SpawnPursuerRoutine()
	{
		float downTime = 4f;
		while (downTime > 0f)
		{
			downTime -= Time.deltaTime;
			yield return null;
		}
		// The portal's world position is written into localPosition, so this only lines up when
		// the pursuer has no offset parent.
		pursuer.transform.localPosition = ((pursuerPortalInstance != null) ? pursuerPortalInstance.transform.position : pursuerSpawnPosition);
		pursuer.SetActive(value: true);
		pursuer.GetComponent<EnemyGhost>().SpawnEffect();
		downTime = 4f;
		while (downTime > 0f)
		{
			downTime -= Time.deltaTime;
			yield return null;
		}
		if (pursuerPortalComponent)
		{
			if (Beneath.LevelIsBloodTendril)
			{
				pursuerPortalComponent.DoTendrils();
				yield break;
			}
			pursuerPortalComponent.StopStones();
			downTime = 2f;
			while (downTime > 0f)
			{
				downTime -= Time.deltaTime;
				yield return null;
			}
			pursuerPortalComponent.Exit();
		}
	}

	/// <summary>
	/// Only hides the pursuer object. SpawnPursuerRoutine can show it again, because it calls
	/// SetActive(true) on the same object.
	/// </summary>
	public void DeactivatePursuer()
	{
		pursuer.SetActive(value: false);
	}

	/// <summary>
	/// Static form for callers without a reference. Despite the name it only deactivates the
	/// object, and does nothing when there is no Instance or no pursuer.
	/// </summary>
	public static void DestroyPursuer()
	{
		if (Instance && Instance.pursuer)
		{
			Instance.pursuer.SetActive(value: false);
		}
	}

	/// <summary>
	/// Runs when another player reports entering a FIR room. It is ignored while this peer already
	/// tracks an entered room. For every matching ModuleFIR that has not yet activated, it removes
	/// the entry trigger so the room cannot be re-entered locally, records the sender as the
	/// entrant, and teleports the living local player into that room.
	/// </summary>
	public void AnotherPlayerEnteredFIRRoom(int roomIndex)
	{
		if (currentEnteredFirRoom == null)
		{
			// 250 is the byte used on the wire for room index -1, because EnteredNewFIRRoom
			// encodes -1 as 250 before sending.
			if (roomIndex == 250)
			{
				roomIndex = -1;
			}
			int moduleCount = sceneModulesProgressOrder.Count;
			for (int i = 0; i < moduleCount; i++)
			{
				ModuleFIR moduleFIR = sceneModulesProgressOrder[i].GetComponent<ModuleFIR>();
				if (moduleFIR && !moduleFIR.HasActivated() && moduleFIR.roomIndex == roomIndex)
				{
					ModuleFIRTrigger trigger = moduleFIR.GetComponentInChildren<ModuleFIRTrigger>();
					if (trigger)
					{
						// Only the first trigger found in the children is destroyed here.
						// FirRoomTriggered destroys all of them.
						UnityEngine.Object.Destroy(trigger);
					}
					moduleFIR.PlayerEntered(NetworkManager.Instance.CurrentPacketSender.playerID);
					if (GameManager.IsDead)
					{
						continue;
					}
					Vector3 roomPosition = moduleFIR.transform.position;
					if (NetworkManager.Instance.CurrentPacketSender.netPlayerModel)
					{
						// When the sender has a visible model, the local player lands next to it,
						// offset by up to 2 units on x and z and lifted 1 unit.
						StartCoroutine(CharacterManager.player.TeleportOverTime(NetworkManager.Instance.CurrentPacketSender.netPlayerModel.GetTargetPosition() + new Vector3(UnityEngine.Random.Range(-2f, 2f), 1f, UnityEngine.Random.Range(-2f, 2f))));
						continue;
					}
					Vector3 teleportPosition = CharacterManager.player.GetTargetPosition();
					// Up to three random points within 70 units of the room centre, kept at the
					// room's height, are tested. The first one CheckPositionIsInRoom accepts wins.
					// If all three fail, teleportPosition holds whatever the last check wrote to
					// its out value.
					for (int j = 0; j < 3; j++)
					{
						teleportPosition = moduleFIR.transform.position + UnityEngine.Random.insideUnitSphere * 70f;
						teleportPosition.y = roomPosition.y;
						if (moduleFIR.CheckPositionIsInRoom(teleportPosition, out teleportPosition))
						{
							break;
						}
					}
					StartCoroutine(CharacterManager.player.TeleportOverTime(teleportPosition));
				}
			}
		}
	}

	/// <summary>
	/// Client-side handler for the host's FIR packet. The offsets used match the layout built in
	/// EnteredNewFIRRoom: byte 1 is the room, bytes 2 to 9 are the entering player ID, and byte 10
	/// is the corridor flag. Room code 255 is the completion signal from FIRRoomComplete and only
	/// raises the corridors.
	/// </summary>
	public void FirRoomTriggered(int roomIndex, byte[] data)
	{
		if (roomIndex == 250)
		{
			roomIndex = -1;
		}
		if (roomIndex == 255)
		{
			Instance.RaiseCorridors();
			return;
		}
		int moduleCount = sceneModulesProgressOrder.Count;
		for (int i = 0; i < moduleCount; i++)
		{
			ModuleFIR moduleFIR = sceneModulesProgressOrder[i].GetComponent<ModuleFIR>();
			if (!moduleFIR || moduleFIR.roomIndex != roomIndex)
			{
				continue;
			}
			// All entry triggers in the room are removed, so this client cannot start the room a
			// second time after the host has started it.
			ModuleFIRTrigger[] triggers = moduleFIR.GetComponentsInChildren<ModuleFIRTrigger>();
			for (int j = 0; j < triggers.Length; j++)
			{
				if (triggers[j])
				{
					UnityEngine.Object.Destroy(triggers[j]);
				}
			}
			// Mirrors the host's choice to lower corridors. Packets shorter than 11 bytes leave
			// the corridors alone.
			if (data.Length > 10 && data[10] == 1)
			{
				Instance.LowerCorridors();
			}
			if (moduleFIR && moduleFIR.roomIndex >= 0)
			{
				Debug.Log("EnteredNewFIRRoom: " + moduleFIR.roomIndex);
				if (!GameManager.IsDead)
				{
					Vector3 roomPosition = moduleFIR.transform.position;
					ulong enteringPlayerID = 0uL;
					bool teleportToPlayer = false;
					bool enteredBySelf = false;
					IEnemyTarget enemyTarget = NetworkManager.Instance.CurrentPacketSender.GetEnemyTarget();
					// The entrant's ID is read from offset 2. An ID of 0, or one that matches no
					// connected player, falls through to a random point inside the room.
					if (data.Length >= 11)
					{
						enteringPlayerID = BitConverter.ToUInt64(data, 2);
						if (enteringPlayerID != 0)
						{
							for (int k = 0; k < NetworkManager.Instance.numPlayers; k++)
							{
								if (NetworkManager.Instance.connectedPlayers[k] != null && NetworkManager.Instance.connectedPlayers[k].playerID == enteringPlayerID)
								{
									// When the local player is the entrant, it is already inside
									// and is not moved.
									if (NetworkManager.Instance.connectedPlayers[k].self)
									{
										enteredBySelf = true;
										break;
									}
									enemyTarget = NetworkManager.Instance.connectedPlayers[k].GetEnemyTarget();
									teleportToPlayer = true;
									break;
								}
							}
						}
					}
					if (!enteredBySelf)
					{
						if (teleportToPlayer)
						{
							// Lands within 2 units on x and z of the entrant, with no height
							// offset. The other handler adds 1 unit of height.
							StartCoroutine(CharacterManager.player.TeleportOverTime(enemyTarget.GetTargetPosition() + new Vector3(UnityEngine.Random.Range(-2f, 2f), 0f, UnityEngine.Random.Range(-2f, 2f))));
						}
						else
						{
							Vector3 teleportPosition = CharacterManager.player.GetTargetPosition();
							// Same three-try search inside a 70 unit radius as in
							// AnotherPlayerEnteredFIRRoom.
							for (int l = 0; l < 3; l++)
							{
								teleportPosition = moduleFIR.transform.position + UnityEngine.Random.insideUnitSphere * 70f;
								teleportPosition.y = roomPosition.y;
								if (moduleFIR.CheckPositionIsInRoom(teleportPosition, out teleportPosition))
								{
									break;
								}
							}
							StartCoroutine(CharacterManager.player.TeleportOverTime(teleportPosition));
						}
					}
				}
			}
			else
			{
				// Room index -1 has no enemies. Entering it shows its activateOnEnter object and
				// fully opens the exit.
				if (moduleFIR.activateOnEnter)
				{
					moduleFIR.activateOnEnter.SetActive(value: true);
				}
				Beneath.ExitOpenProgress = 1f;
			}
			// Counted once for each matching module, so the count stays equal to the host's
			// numFirRoomsEntered, which EnteredNewFIRRoom uses to decide about corridors.
			Instance.numFirRoomsEntered++;
		}
	}

	/// <summary>
	/// True only while no FIR room is being fought. The field is set in EnteredNewFIRRoom and
	/// cleared in FIRRoomComplete.
	/// </summary>
	public static bool CanEnterFirRoom()
	{
		return Instance.currentEnteredFirRoom == null;
	}

	/// <summary>
	/// Host or single-player entry point for a FIR room. The order of steps matters: it lowers
	/// corridors, tells clients, and then spawns the room's stored enemies with PlaceEnemies2.
	/// </summary>
	public static void EnteredNewFIRRoom(ModuleFIR moduleFIR)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Debug.LogError("EnteredNewFIRRoom should not be entered by clients");
			return;
		}
		bool corridorsLowered = false;
		// Corridors are lowered only for the 2nd to 5th room entered (counts 1 to 4 before this
		// increment), and never for room -1. For example, the first room entered has count 0 and
		// leaves them up.
		if (Instance.numFirRoomsEntered > 0 && Instance.numFirRoomsEntered < 5 && moduleFIR.roomIndex >= 0)
		{
			corridorsLowered = true;
			Instance.LowerCorridors();
		}
		if (NetworkManager.IsMultiplayer)
		{
			// Packet layout: byte 0 is the sync ID, byte 1 is the room, bytes 2 to 9 are the
			// entrant's ID, byte 10 is the corridor flag (1 means lowered), and byte 11 is the
			// packet type with the level packet ID in its upper bit.
			byte[] packet = new byte[12];
			packet[0] = Beneath.BeneathSyncID_FirRoomEntered;
			byte roomByte = (byte)moduleFIR.roomIndex;
			// -1 cannot pass through the byte cast in a way that survives, so it is sent as 250
			// and decoded back on clients.
			if (moduleFIR.roomIndex == -1)
			{
				roomByte = 250;
			}
			packet[1] = roomByte;
			Array.Copy(BitConverter.GetBytes(moduleFIR.playerThatEnteredID), 0, packet, 2, 8);
			packet[10] = ((!corridorsLowered) ? ((byte)0) : ((byte)1));
			packet[11] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathSync);
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, packet, PTTRNet.MessageTypeBeneathSync);
		}
		if (moduleFIR && moduleFIR.roomIndex >= 0)
		{
			// The room is locked as the current fight only if at least one enemy actually spawned.
			// A room whose spawns all failed leaves CanEnterFirRoom true.
			if (Instance.PlaceEnemies2(particularRoom: true, moduleFIR.roomIndex) > 0)
			{
				Instance.currentEnteredFirRoom = moduleFIR;
			}
		}
		else
		{
			if (moduleFIR.activateOnEnter)
			{
				moduleFIR.activateOnEnter.SetActive(value: true);
			}
			Beneath.ExitOpenProgress = 1f;
		}
		Instance.numFirRoomsEntered++;
	}

	/// <summary>
	/// Tells clients with room code 255, raises the corridors, and frees the lock so another FIR
	/// room can be entered.
	/// </summary>
	public static void FIRRoomComplete(ModuleFIR moduleFIR)
	{
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(Beneath.BeneathSyncID_FirRoomEntered, 255, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		Instance.RaiseCorridors();
		Instance.currentEnteredFirRoom = null;
	}

	/// <summary>
	/// Rolls enemies for every room into enemiesForRooms and numEnemiesInRooms and reports the
	/// total to LevelProgression. Except in area 5, it also spawns them at once. All choices come
	/// from levelRNG. weakestEnemyExtra widens the "weakest" band above the lowest difficulty
	/// found, which puts more enemy kinds into the starting pool of standard rooms.
	/// </summary>
	private void PlaceEnemies(float weakestEnemyExtra = 0f)
	{
		// Area 4, and level 2 of area 5, get no pre-rolled enemies at all.
		if (Beneath.CurrentArea == 4)
		{
			return;
		}
		if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 2)
		{
			return;
		}
		ModulesForEnemies.Clear();
		AreasForEnemies.Clear();
		// noEnemyAreasCount is cached here and read by PlaceEnemies2, so this method must run
		// before any spawn pass.
		noEnemyAreasCount = noEnemyAreas.Count;
		for (int i = 0; i < noEnemyAreasCount; i++)
		{
			noEnemyAreas[i].SetupBounds();
		}
		int totalEnemies = 0;
		totalNumRooms = sceneModulesProgressOrder.Count;
		int gremlinRoom = levelRNG.Range(0, numStandardModules);
		numEnemiesInRooms = new int[totalNumRooms];
		enemiesForRooms = new BeneathEnemyInfo[totalNumRooms][];
		// Standard areas. Areas 3 and 5 are handled in their own blocks below.
		if (Beneath.CurrentArea != 3 && Beneath.CurrentArea != 5)
		{
			int goldenGlovesRoom = -1;
			if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.GoldenGloves) && GoldenGlovesArea == Beneath.CurrentArea && GoldenGlovesLevel == Beneath.CurrentLevel)
			{
				goldenGlovesRoom = levelRNG.Range(0, numStandardModules - 1);
			}
			int minEnemies = 8;
			int maxEnemies = 24;
			if (Beneath.CurrentArea == 3)
			{
				minEnemies = 2;
				maxEnemies = 7;
			}
			float[] roomDifficulty = new float[totalNumRooms];
			// Enemy pools are picked by CurrentLevel, not by CurrentArea.
			BeneathEnemyInfo[] areaEnemies = ((Beneath.CurrentLevel == 0) ? useModuleCollection.area1Enemies : ((Beneath.CurrentLevel == 1) ? useModuleCollection.area2Enemies : useModuleCollection.area3Enemies));
			BeneathEnemyInfo[] shardLords = ((Beneath.CurrentLevel == 0) ? useModuleCollection.area1ShardLords : ((Beneath.CurrentLevel == 1) ? useModuleCollection.area2ShardLords : useModuleCollection.area3ShardLords));
			BeneathEnemyInfo[] weakestEnemies = new BeneathEnemyInfo[areaEnemies.Length];
			int numShardLords = shardLords.Length;
			bool[] shardLordUsed = new bool[numShardLords];
			int numWeakest = 0;
			float weakestDifficulty = float.PositiveInfinity;
			for (int j = 0; j < areaEnemies.Length; j++)
			{
				if (areaEnemies[j].difficulty < weakestDifficulty)
				{
					weakestDifficulty = areaEnemies[j].difficulty;
				}
			}
			// Example: if the lowest difficulty is 1 and weakestEnemyExtra is 0.5, every enemy of
			// difficulty 1.5 or less counts as weakest, and the rest form strongerEnemies.
			weakestDifficulty += weakestEnemyExtra;
			for (int k = 0; k < areaEnemies.Length; k++)
			{
				if (areaEnemies[k].difficulty <= weakestDifficulty)
				{
					weakestEnemies[numWeakest] = areaEnemies[k];
					numWeakest++;
				}
			}
			BeneathEnemyInfo[] strongerEnemies = new BeneathEnemyInfo[areaEnemies.Length - numWeakest];
			int numStronger = 0;
			for (int l = 0; l < areaEnemies.Length; l++)
			{
				if (areaEnemies[l].difficulty > weakestDifficulty)
				{
					strongerEnemies[numStronger] = areaEnemies[l];
					numStronger++;
				}
			}
			for (int room = 0; room < totalNumRooms; room++)
			{
				Module module = sceneModulesProgressOrder[room];
				float progress = (room + 1) / (float)totalNumRooms;
				float roll = levelRNG.Range(0f, 1f);
				int numEnemies = 0;
				if (module.isChallengeRoom)
				{
					ChallengeRoom challengeRoom = module.GetComponent<ChallengeRoom>();
					numEnemies = ((challengeRoom.roomType == ChallengeRoom.Type.KillAllQuick) ? levelRNG.Range(8, 11) : ((challengeRoom.roomType != ChallengeRoom.Type.NoDamage) ? levelRNG.Range(8, 13) : levelRNG.Range(10, 13)));
				}
				else
				{
					// Normal rooms are skewed toward the minimum because the roll is raised to the
					// power 1.5. Example: roll 0.5 gives 0.354 × 16 = 5.66, which rounds to 6, so
					// the room has 14 enemies. Roll 1 gives 24.
					numEnemies = ((!module.isCaptiveRoom) ? (minEnemies + Mathf.RoundToInt((maxEnemies - minEnemies) * Mathf.Pow(roll, 1.5f))) : levelRNG.Range(10, 15));
				}
				totalEnemies += numEnemies;
				numEnemiesInRooms[room] = numEnemies;
				// Target difficulty grows with position in the level, area and level. Example: in
				// area 0, level 0 the last room (progress 1) targets (7 + 12 + 6 + 9) × 0.5 = 17.
				// The first of 10 rooms (progress 0.1) targets 11.6.
				roomDifficulty[room] = (7f + progress * 12f + (Beneath.CurrentArea + 1) * 6f + (Beneath.CurrentLevel + 1) * 9f) * 0.5f;
				if (NetworkManager.IsMultiplayer)
				{
					// Indexed by player count minus one, so the table needs one entry per possible
					// player count.
					roomDifficulty[room] *= MultiplierRoomDifficultyModifier[NetworkManager.Instance.numPlayers - 1];
				}
				enemiesForRooms[room] = new BeneathEnemyInfo[numEnemies];
				if (room >= totalNumRooms)
				{
					continue;
				}
				float difficulty = 0f;
				// Captive and challenge rooms draw from the whole pool. Normal rooms start with
				// weakest enemies only and are toughened below.
				if (module.isCaptiveRoom || module.isChallengeRoom)
				{
					for (int e = 0; e < numEnemies; e++)
					{
						enemiesForRooms[room][e] = areaEnemies[levelRNG.Range(0, areaEnemies.Length)];
						difficulty += enemiesForRooms[room][e].difficulty;
					}
				}
				else
				{
					for (int e = 0; e < numEnemies; e++)
					{
						enemiesForRooms[room][e] = weakestEnemies[levelRNG.Range(0, numWeakest)];
						difficulty += enemiesForRooms[room][e].difficulty;
					}
				}
				if (difficulty >= roomDifficulty[room])
				{
					// When the room already meets its target, up to 3 leading slots may still be
					// swapped for random pool enemies. The swap count is Range(0, min(6, n + 2))
					// minus 2, clamped to the range 0 to n.
					int numSwaps = Mathf.Clamp(levelRNG.Range(0, Mathf.Min(6, numEnemies + 2)) - 2, 0, numEnemies);
					for (int e = 0; e < numSwaps; e++)
					{
						difficulty -= enemiesForRooms[room][e].difficulty;
						enemiesForRooms[room][e] = areaEnemies[levelRNG.Range(0, areaEnemies.Length)];
						difficulty += enemiesForRooms[room][e].difficulty;
					}
				}
				// Slots are upgraded from the front, one at a time, to stronger enemies until the
				// target is met or every slot has been replaced.
				for (int e = 0; e < numEnemies && numStronger > 0 && difficulty < roomDifficulty[room]; e++)
				{
					difficulty -= enemiesForRooms[room][e].difficulty;
					enemiesForRooms[room][e] = strongerEnemies[levelRNG.Range(0, numStronger)];
					difficulty += enemiesForRooms[room][e].difficulty;
				}
				if (sceneModulesProgressOrder[room].isShardLordRoom && !sceneModulesProgressOrder[room].isCaptiveRoom)
				{
					// Slot 0 becomes a shard lord. It tries up to 10 draws to find one not yet
					// used this level. If all 10 hit used ones, the last draw stays, so a repeat
					// is possible.
					difficulty -= enemiesForRooms[room][0].difficulty;
					for (int attempt = 0; attempt < 10; attempt++)
					{
						int shardLordIndex = levelRNG.Range(0, numShardLords);
						enemiesForRooms[room][0] = shardLords[shardLordIndex];
						if (!shardLordUsed[shardLordIndex])
						{
							shardLordUsed[shardLordIndex] = true;
							break;
						}
					}
					difficulty += enemiesForRooms[room][0].difficulty;
				}
				// Golden gloves and the gremlin are appended as extra slots after the difficulty
				// has been balanced, and both raise the total.
				if (goldenGlovesRoom == room)
				{
					numEnemies++;
					totalEnemies++;
					Array.Resize(ref enemiesForRooms[room], numEnemies);
					numEnemiesInRooms[room] = numEnemies;
					enemiesForRooms[room][numEnemies - 1] = goldenGlovesInfo;
					Debug.Log("Spawning Golden Gloves in room " + room);
				}
				if (gremlinRoom == room)
				{
					numEnemies++;
					totalEnemies++;
					Array.Resize(ref enemiesForRooms[room], numEnemies);
					numEnemiesInRooms[room] = numEnemies;
					enemiesForRooms[room][numEnemies - 1] = gremlinInfo;
					Debug.Log("Spawning Gremlin in room " + room);
				}
				if (module.isCaptiveRoom || module.isChallengeRoom || Beneath.CurrentArea == 3)
				{
					continue;
				}
				// Normal rooms that still fall short get batches of 1 to 4 random pool enemies
				// until the summed difficulty reaches the target.
				while (difficulty < roomDifficulty[room])
				{
					int extraEnemies = levelRNG.Range(1, 5);
					numEnemies += extraEnemies;
					Array.Resize(ref enemiesForRooms[room], numEnemies);
					totalEnemies += extraEnemies;
					numEnemiesInRooms[room] = numEnemies;
					for (int e = numEnemies - extraEnemies; e < numEnemies; e++)
					{
						enemiesForRooms[room][e] = areaEnemies[levelRNG.Range(0, areaEnemies.Length)];
						difficulty += enemiesForRooms[room][e].difficulty;
					}
				}
			}
		}
		// Island area: uses the area 1 pools, 1 or 2 shard lord rooms and a few enemies per room.
		// It also picks which enemies are "specials", which IsEnemyAnIslandSpecial reads at spawn
		// time.
		if (Beneath.CurrentArea == 3)
		{
			int numObservers = 0;
			BeneathEnemyInfo[] islandEnemies = useModuleCollection.area1Enemies;
			BeneathEnemyInfo[] islandShardLords = useModuleCollection.area1ShardLords;
			int numIslandShardLords = islandShardLords.Length;
			bool[] islandShardLordUsed = new bool[numIslandShardLords];
			int numShardLordRooms = levelRNG.Range(1, 3);
			int[] shardLordRooms = new int[numShardLordRooms];
			for (int s = 0; s < numShardLordRooms; s++)
			{
				shardLordRooms[s] = levelRNG.Range(0, totalNumRooms);
			}
			// A duplicate is compared with the first pick only and is moved one room forward,
			// wrapping at the end.
			for (int s = 1; s < numShardLordRooms; s++)
			{
				if (shardLordRooms[s] == shardLordRooms[0])
				{
					shardLordRooms[s] = (shardLordRooms[s] + 1) % totalNumRooms;
				}
			}
			int observerChance = ((Beneath.CurrentLevel != 0) ? 2 : 3);
			// Rooms are filled from last to first. Because observerChance grows after each
			// observer, the rooms handled earlier (the later rooms) are more likely to get one.
			for (int room = totalNumRooms - 1; room >= 0; room--)
			{
				int roomEnemies = ((Beneath.CurrentLevel != 0) ? levelRNG.Range(3, 7) : levelRNG.Range(2, 6));
				bool hasShardLord = false;
				for (int s = 0; s < numShardLordRooms; s++)
				{
					if (shardLordRooms[s] == room)
					{
						hasShardLord = true;
						roomEnemies++;
						break;
					}
				}
				bool hasGremlin = gremlinRoom == room;
				if (hasGremlin)
				{
					roomEnemies++;
				}
				totalEnemies += roomEnemies;
				enemiesForRooms[room] = new BeneathEnemyInfo[roomEnemies];
				numEnemiesInRooms[room] = roomEnemies;
				// The gremlin takes the last slot, a shard lord the slot before it, and an
				// observer the next free slot from the end. The observer is always the last entry
				// of the island pool.
				if (hasGremlin)
				{
					roomEnemies--;
					enemiesForRooms[room][roomEnemies] = gremlinInfo;
					Debug.Log("Spawning Gremlin in room " + room);
				}
				if (hasShardLord)
				{
					roomEnemies--;
					for (int attempt = 0; attempt < 10; attempt++)
					{
						int shardLordIndex = levelRNG.Range(0, numIslandShardLords);
						enemiesForRooms[room][roomEnemies] = islandShardLords[shardLordIndex];
						if (!islandShardLordUsed[shardLordIndex])
						{
							islandShardLordUsed[shardLordIndex] = true;
							break;
						}
					}
				}
				if (levelRNG.Range(0, observerChance) == 0)
				{
					observerChance++;
					roomEnemies--;
					enemiesForRooms[room][roomEnemies] = islandEnemies[islandEnemies.Length - 1];
					numObservers++;
				}
				// The remaining slots use every island enemy except the last one, so observers
				// appear only through the roll above.
				for (int e = 0; e < roomEnemies; e++)
				{
					enemiesForRooms[room][e] = islandEnemies[levelRNG.Range(0, islandEnemies.Length - 1)];
				}
			}
			// There are always 3 specials in total, and each shard lord room counts as one.
			// Example: with 1 shard lord room and 4 observers, observer specials are min(2, 4, 2)
			// = 2 and standard specials are 0. With 2 shard lord rooms and no observers, one
			// standard enemy is special.
			numObserverSpecials = Mathf.Min(new int[3] { 3 - numShardLordRooms, numObservers, 2 });
			randomObserverSpecials = new int[numObserverSpecials];
			for (int s = 0; s < numObserverSpecials; s++)
			{
				// Values are observer ordinals in spawn order. A repeat of the previous pick moves
				// one forward, modulo the observer count.
				randomObserverSpecials[s] = levelRNG.Range(0, numObservers);
				if (s > 0 && randomObserverSpecials[s] == randomObserverSpecials[s - 1])
				{
					randomObserverSpecials[s] = (randomObserverSpecials[s] + 1) % numObservers;
				}
			}
			numStandardEnemySpecials = 3 - numObserverSpecials - numShardLordRooms;
			specialEnemiesIndices = new int[numStandardEnemySpecials];
			for (int s = 0; s < numStandardEnemySpecials; s++)
			{
				// Standard specials are enemy indices below totalEnemies. A pick that equals
				// either of the two before it is re-rolled by stepping s back.
				specialEnemiesIndices[s] = levelRNG.Range(0, totalEnemies);
				if ((s > 0 && specialEnemiesIndices[s] == specialEnemiesIndices[s - 1]) || (s > 1 && specialEnemiesIndices[s] == specialEnemiesIndices[s - 2]))
				{
					s--;
				}
			}
		}
		// Undead area: 2 shard lord rooms. Only rooms 1 to totalNumRooms-2 are filled, so the
		// first and last rooms keep no list and a count of 0.
		if (Beneath.CurrentArea == 5)
		{
			BeneathEnemyInfo[] undeadEnemies = useModuleCollection.area1Enemies;
			BeneathEnemyInfo[] undeadShardLords = useModuleCollection.area1ShardLords;
			int numUndeadShardLords = undeadShardLords.Length;
			bool[] undeadShardLordUsed = new bool[numUndeadShardLords];
			int numShardLordRooms = 2;
			int[] shardLordRooms = new int[numShardLordRooms];
			for (int s = 0; s < numShardLordRooms; s++)
			{
				shardLordRooms[s] = levelRNG.Range(0, totalNumRooms - 1);
			}
			for (int s = 1; s < numShardLordRooms; s++)
			{
				if (shardLordRooms[s] == shardLordRooms[0])
				{
					shardLordRooms[s] = (shardLordRooms[s] + 1) % (totalNumRooms - 1);
				}
			}
			for (int room = totalNumRooms - 2; room >= 1; room--)
			{
				int roomEnemies = levelRNG.Range(3, 7);
				bool hasShardLord = false;
				for (int s = 0; s < numShardLordRooms; s++)
				{
					if (shardLordRooms[s] == room)
					{
						hasShardLord = true;
						roomEnemies++;
						break;
					}
				}
				totalEnemies += roomEnemies;
				enemiesForRooms[room] = new BeneathEnemyInfo[roomEnemies];
				numEnemiesInRooms[room] = roomEnemies;
				if (hasShardLord)
				{
					roomEnemies--;
					for (int attempt = 0; attempt < 10; attempt++)
					{
						int shardLordIndex = levelRNG.Range(0, numUndeadShardLords);
						enemiesForRooms[room][roomEnemies] = undeadShardLords[shardLordIndex];
						if (!undeadShardLordUsed[shardLordIndex])
						{
							undeadShardLordUsed[shardLordIndex] = true;
							break;
						}
					}
				}
				bool hasStatue = false;
				int slot = 0;
				// Each room allows at most one enemy whose first type is Statue. A second statue
				// draw repeats the same slot until something else comes up.
				while (slot < roomEnemies)
				{
					enemiesForRooms[room][slot] = undeadEnemies[levelRNG.Range(0, undeadEnemies.Length)];
					if (hasStatue && enemiesForRooms[room][slot].enemyType[0] == Enemy.Type.Statue)
					{
						continue;
					}
					if (enemiesForRooms[room][slot].enemyType[0] == Enemy.Type.Statue)
					{
						hasStatue = true;
					}
					slot++;
				}
			}
		}
		// Only the authority resets progression and sets the enemy count. In multiplayer it then
		// syncs the match info to clients.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			LevelProgression.Instance.Reset();
			LevelProgression.Instance.SetNumEnemies(totalEnemies);
			if (NetworkManager.IsMultiplayer)
			{
				NetSceneManager.Instance.MatchInfoSync();
			}
		}
		// Area 5 stops after storing its lists and spawns nothing here.
		if (Beneath.CurrentArea == 5)
		{
			return;
		}
		for (int room = 0; room < totalNumRooms; room++)
		{
			// Each module's roomIndex becomes its position in progress order. This is the index
			// PlaceEnemies2 later matches when particularRoom is true.
			sceneModulesProgressOrder[room].roomIndex = room;
		}
		PlaceEnemies2(particularRoom: false, -1, store: true, 1);
	}

	/// <summary>
	/// Spawns the stored enemy lists for every room, or for one room when particularRoom is true,
	/// and returns how many were actually spawned. A startEnemyIndex above 0 restarts enemy
	/// numbering. Otherwise numbering continues from the last pass, so FIR room spawns get IDs
	/// after the level-wide ones. Boss rooms are always skipped.
	/// </summary>
	private int PlaceEnemies2(bool particularRoom = false, int roomIndex = -1, bool store = false, int startEnemyIndex = -1)
	{
		int numSpawned = 0;
		if (startEnemyIndex > 0)
		{
			enemyIndex = startEnemyIndex;
		}
		// AreasForEnemies gets a placeholder at position 0. Because the level-wide pass starts at
		// enemy index 1, each appended area then sits at the same position as its enemy index.
		if (AreasForEnemies.Count == 0)
		{
			AreasForEnemies.Add(0u);
		}
		Vector3 spawnPosition = Vector3.zero;
		for (int i = 0; i < totalNumRooms; i++)
		{
			if (particularRoom && roomIndex != i)
			{
				continue;
			}
			Module module = sceneModulesProgressOrder[i];
			if (module.isBossRoom)
			{
				continue;
			}
			BoxCollider roomBounds = module.GetComponent<BoxCollider>();
			BeneathEnemyArea[] enemyAreas = module.GetComponentsInChildren<BeneathEnemyArea>();
			int numEnemyAreas = enemyAreas.Length;
			for (int a = 0; a < numEnemyAreas; a++)
			{
				enemyAreas[a].SetupBounds();
			}
			for (int j = 0; j < numEnemiesInRooms[i]; j++)
			{
				// forceEnemy, when set, replaces every stored entry.
				BeneathEnemyInfo enemyInfo = ((forceEnemy != null) ? forceEnemy : enemiesForRooms[i][j]);
				Enemy.Type type = enemyInfo.enemyType[levelRNG.Range(0, enemyInfo.enemyType.Length)];
				WeaponInfo weaponInfo = ((enemyInfo.enemyWeaponI.Length != 0) ? enemyInfo.enemyWeaponI[levelRNG.Range(0, enemyInfo.enemyWeaponI.Length)] : null);
				EnemySettings enemySetting = ((enemyInfo.enemySettings.Length != 0) ? enemyInfo.enemySettings[levelRNG.Range(0, enemyInfo.enemySettings.Length)] : null);
				EnemyAppearance.EnumEnemyAppearance appearance = ((enemyInfo.enemyAppearanceOptions.Length != 0) ? enemyInfo.enemyAppearanceOptions[levelRNG.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : default(EnemyAppearance.EnumEnemyAppearance));
				short weaponID = ((weaponInfo != null) ? weaponInfo.weaponTypeID : ((short)(-1)));
				short shieldID = -1;
				Quaternion rotation = Quaternion.Euler(0f, levelRNG.Range(0f, 360f), 0f);
				// BeneathHuman always gets an acolyte weapon. In area 4, while fewer than 4
				// trickster rooms are cleared, any type has a 25% chance of getting one.
				if (type == Enemy.Type.BeneathHuman || (Beneath.CurrentArea == 4 && Beneath.NumTricksterRoomsCleared < 4 && levelRNG.Value < 0.25f))
				{
					BeneathWeaponInfo acolyteWeapon = useModuleCollection.acolyteWeapons[levelRNG.Range(0, useModuleCollection.acolyteWeapons.Length)];
					if (acolyteWeapon != null)
					{
						weaponID = acolyteWeapon.weaponInfo.weaponTypeID;
						// A shield fills the shield slot. Draws then repeat until a non-null,
						// non-shield weapon is found for the hand.
						if (acolyteWeapon.isShield)
						{
							shieldID = weaponID;
							do
							{
								acolyteWeapon = useModuleCollection.acolyteWeapons[levelRNG.Range(0, useModuleCollection.acolyteWeapons.Length)];
							}
							while (!(acolyteWeapon != null) || acolyteWeapon.isShield);
							weaponID = acolyteWeapon.weaponInfo.weaponTypeID;
						}
					}
				}
				if (type == Enemy.Type.Zombie || type == Enemy.Type.ZombieFast)
				{
					BeneathWeaponInfo zombieWeapon = useModuleCollection.zombieWeapons[levelRNG.Range(0, useModuleCollection.zombieWeapons.Length)];
					if (zombieWeapon != null)
					{
						weaponID = zombieWeapon.weaponInfo.weaponTypeID;
					}
				}
				bool validPosition = false;
				// Crystal crabs take the place and rotation of one of the room's crab swap
				// markers, which is destroyed and removed. The host sends the room and list
				// position so RemoveCrystal removes the same marker on clients. Because RemoveAt
				// shifts later entries, clients must apply these packets in the same order.
				if (type == Enemy.Type.CrystalCrab)
				{
					int numCrabSwaps = moduleCrabSwaps[i].Count;
					if (numCrabSwaps > 0)
					{
						int swapIndex = levelRNG.Range(0, numCrabSwaps);
						spawnPosition = moduleCrabSwaps[i][swapIndex].transform.position;
						rotation = moduleCrabSwaps[i][swapIndex].transform.rotation;
						UnityEngine.Object.Destroy(moduleCrabSwaps[i][swapIndex].gameObject);
						moduleCrabSwaps[i].RemoveAt(swapIndex);
						if (NetworkManager.IsMultiplayerAndHost)
						{
							byte[] packet = new byte[3]
							{
								(byte)i,
								(byte)swapIndex,
								0
							};
							packet[2] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathRemoveCrystal);
							NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, packet, PTTRNet.MessageTypeBeneathRemoveCrystal);
						}
						validPosition = true;
					}
				}
				uint startArea = uint.MaxValue;
				if (!validPosition)
				{
					RaycastHit hitInfo;
					int attempts = 0;
					// At most 100 tries. Each try picks a point, snaps it to walkable ground, and
					// rejects it if it lies inside a no-enemy area.
					while (!validPosition)
					{
						validPosition = true;
						if (numEnemyAreas == 0)
						{
							// A room with no enemy areas uses a random point in its box collider.
							// The height runs from 1 above the collider's local y up to the top of
							// the bounds. A downward ray of up to 50 units then drops it to 1 unit
							// above static ground.
							spawnPosition = new Vector3(levelRNG.Range(roomBounds.bounds.min.x, roomBounds.bounds.max.x), levelRNG.Range(roomBounds.transform.localPosition.y + 1f, roomBounds.bounds.max.y), levelRNG.Range(roomBounds.bounds.min.z, roomBounds.bounds.max.z));
							if (Physics.Raycast(spawnPosition, Vector3.down, out hitInfo, 50f, LayerManager.StaticDefaultMask))
							{
								spawnPosition = hitInfo.point + Vector3.up;
							}
						}
						else
						{
							spawnPosition = enemyAreas[levelRNG.Range(0, numEnemyAreas)].GetRandomPosition();
						}
						spawnPosition = GetWalkablePointAvoidWalls(spawnPosition, 1f, 10f, 5f, out startArea);
						// Final snap: a ray starting 1 unit above the walkable point and reaching
						// 5 units down puts the enemy on the surface.
						if (Physics.Raycast(spawnPosition + Vector3.up * 1f, Vector3.down, out hitInfo, 5f, LayerManager.StaticDefaultAndNoParticlesMask))
						{
							spawnPosition = hitInfo.point;
						}
						for (int k = 0; k < noEnemyAreasCount; k++)
						{
							if (noEnemyAreas[k].IsPointInsideArea(spawnPosition))
							{
								validPosition = false;
								break;
							}
						}
						if (!validPosition)
						{
							attempts++;
							if (attempts >= 100)
							{
								Debug.Log(string.Format("Failed to find valid spawn point for enemy {0} ({1}) before hitting max attempts. Last spawn tried: {2}", j, type, spawnPosition));
								// After 100 rejected points the enemy is skipped, and nothing is
								// added to the module or area maps.
								break;
							}
						}
					}
				}
				if (validPosition)
				{
					Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo
					{
						nonCombatAnimation = short.MaxValue,
						faction = 1
					};
					ModulesForEnemies[enemyIndex] = module;
					AreasForEnemies.Add(startArea);
					if (type == Enemy.Type.FloatingHead)
					{
						// This height offset uses UnityEngine.Random, so it does not advance
						// levelRNG.
						spawnPosition.y += UnityEngine.Random.Range(2f, 3f);
					}
					if (Beneath.CurrentArea == 5)
					{
						EntityManager.CreateRessurectSpawnEffect(spawnPosition, rotation);
					}
					// The last argument is a per-enemy seed drawn from levelRNG. enemyIndex is
					// only advanced for enemies that really spawn.
					EntityManager.SpawnEnemy(spawnPosition, rotation, enemySetting, appearance, additionalSpawnInfo, weaponID, shieldID, type, enemyIndex, levelRNG.Range(1, 20000));
					enemyIndex++;
					numSpawned++;
				}
				else
				{
					Debug.Log(string.Format("Spawn not allowed.. {0} : {1} : {2}", j, type, spawnPosition));
				}
			}
		}
		return numSpawned;
	}

	/// <summary>
	/// Only for area 3, level 0. Shard lords are always special. Observers are counted in the order
	/// this is called, and the nth observer is special when n is in randomObserverSpecials, so it
	/// must be called once per observer in spawn order. Other types are special when their index is
	/// in specialEnemiesIndices.
	/// </summary>
	private bool IsEnemyAnIslandSpecial(int enemyIndex, Enemy.Type enemyType)
	{
		if (Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 0)
		{
			if (CharacterManager.IsShardLord(enemyType))
			{
				return true;
			}
			if (enemyType == Enemy.Type.Observer)
			{
				for (int i = 0; i < Instance.numObserverSpecials; i++)
				{
					if (Instance.randomObserverSpecials[i] == Instance.numObserversPreSpawned)
					{
						Instance.numObserversPreSpawned++;
						return true;
					}
				}
				Instance.numObserversPreSpawned++;
			}
			else
			{
				for (int j = 0; j < Instance.numStandardEnemySpecials; j++)
				{
					if (Instance.specialEnemiesIndices[j] == enemyIndex)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Client side of the host's crystal crab packet: byte 0 is the room and byte 1 is the marker
	/// position. Indices outside the current lists are ignored instead of throwing.
	/// </summary>
	public void RemoveCrystal(byte[] data, int dataLength)
	{
		if (dataLength > 1)
		{
			int roomIndex = data[0];
			int swapIndex = data[1];
			if (moduleCrabSwaps != null && moduleCrabSwaps.Count > roomIndex && moduleCrabSwaps[roomIndex].Count > swapIndex)
			{
				UnityEngine.Object.Destroy(moduleCrabSwaps[roomIndex][swapIndex].gameObject);
				moduleCrabSwaps[roomIndex].RemoveAt(swapIndex);
			}
		}
	}

	/// <summary>
	/// Rolls a random yaw from UnityEngine.Random, not levelRNG, and passes it on to the overload
	/// that takes a rotation.
	/// </summary>
	public static Enemy.Type SpawnRandomEnemySelective(Vector3 spawnPos, Enemy.Type skipType)
	{
		Quaternion rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		return SpawnRandomEnemySelective(spawnPos, rot, skipType);
	}
}
