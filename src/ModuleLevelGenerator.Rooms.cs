/*
 * Builds the room layout for a multi-level dungeon floor, drawing every random choice from
 * levelRNG so the order of draws shapes the result. It first decides how many rooms each level
 * gets from the current area and level, then reserves extra slots for the start room, shard lord
 * or captive rooms, challenge rooms, the shop and the blood tendril room, and marks which slots
 * become stair rooms. Levels are then filled from the top index down to 0: each room prefab is
 * loaded through Addressables, instantiated, and attached to an open door of an earlier room, or
 * pushed around until it fits. Stair rooms made on one level are carried into the array of the
 * level below. Special rooms come last, each placed near the middle of the widest gap between
 * consecutive rooms on its level. The results land in sceneModules, sceneModulesProgressOrder,
 * specialModules, challengeRooms and level, and routineFailed reports whether placement succeeded.
 */
using Cysharp.Threading.Tasks;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using TMPro;

public partial class ModuleLevelGenerator : MonoBehaviour
{
		/// <summary>
		/// STAIRS (1) marks a slot that must be filled by a stair room; any other value leaves the
		/// slot to the start, boss, trap or ordinary room rules in the main loop.
		/// </summary>
		enum STAIRS_LOC { NONE, STAIRS } // room type marks in roomTypesForLevel: 0 (a new array's value) is none
		/// <summary>
		/// Runs as a coroutine because it yields while prefabs load and while decoration and
		/// challenge chests are set up. A failed MoveRoomToValidLocation ends it early with
		/// routineFailed set to true; reaching the end sets it to false.
		/// </summary>
		private IEnumerator GenerateRooms(int seed, int numLevels)
		{
			// Holds the standard room count per level at first; slots for the start room, special
			// rooms and the shop are added on top before the arrays are sized.
			var numRooms = new int[numLevels];
			roomTypesForLevel = new int[numLevels][];
			
			var numStairsForLevel = new int[numLevels];
			
			// For areas 2 and 5 only numRooms[0] is set here, so any higher level starts with zero
			// and only gets slots added later.
			if (Beneath.CurrentArea == 2)
			{
				if (Beneath.CurrentLevel == 0)
					numRooms[0] = levelRNG.Range(5, 7);
				else if (Beneath.CurrentLevel == 1)
					numRooms[0] = levelRNG.Range(5, 9);
				else if (Beneath.CurrentLevel == 2)
					numRooms[0] = levelRNG.Range(7, 11);
			}
			else if (Beneath.CurrentArea == 5)
			{
				if (Beneath.CurrentLevel == 0)
					numRooms[0] = levelRNG.Range(5, 5);
				else if (Beneath.CurrentLevel == 1)
					numRooms[0] = 1;
			}
			else if (Beneath.CurrentArea == 1)
			{
				// The lowest level (l == 0) is drawn from a smaller range than the levels above
				// it.
				for (var l = 0; l < numLevels; l++) 
				{
					if (Beneath.CurrentLevel == 0)
					{
						if (l == 0)
							numRooms[l] = levelRNG.Range(2, 4);
						else
							numRooms[l] = levelRNG.Range(3, 5);
					}
					else if (l == 0)
						numRooms[l] = levelRNG.Range(3, 4);
					else
						numRooms[l] = levelRNG.Range(4, 6);
				}
			}
			else// regular areas
			{
				// When CurrentLevel is 0, only the lowest level gets a count here; higher levels
				// rely on slots added later.
				for (var l = 0; l < numLevels; l++) 
				{
					if(Beneath.CurrentLevel == 0)
					{
						if(l == 0)
							numRooms[l] = levelRNG.Range(4, 5);
					}
					else if (Beneath.CurrentLevel == 1)
					{
						if (l == 0)
							numRooms[l] = levelRNG.Range(2, 3);
						else
							numRooms[l] = levelRNG.Range(3, 6);
					}
					else if (l == 0)
						numRooms[l] = levelRNG.Range(3, 4);
					else
						numRooms[l] = levelRNG.Range(4, 6);
				}
			}
			
			// The start room slot goes on the top level, which is generated first; startRoomIndex
			// below makes it the last standard index, and the descending room loop visits that
			// index first.
			numRooms[numLevels - 1]++; // Start room
			if (Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 2)
				numRooms[0] += 1; // Moraxus room
			
			
			// Snapshot of the standard rooms, including the start and Moraxus slots, taken before
			// any special-room slots are added. The main loop fills only these standard indexes.
			numStandardModules = 0;
			numStandardRooms = new int[numLevels];
			for (var l = 0; l < numLevels; l++)
			{
				numStandardRooms[l] = numRooms[l];
				numStandardModules += numRooms[l];
			}
			
			// Added after the snapshot, so this slot stays free during the main loop and the blood
			// tendril block fills it at the next free index of level 0.
			if(Beneath.LevelIsBloodTendril)
				numRooms[0] += 1; // Blood Tendril Mage room. Each other room is accounted for but this needs 'slack'

			
			var numShardLords = 0;
			var hasCaptiveRoom = false;
			captiveRoom = null;
			int[] shardLordLevels = null;
			// Area 5 skips this block, leaving shardLordLevels null; numShardLords stays 0 there,
			// so the loops that read the array never run.
			if (Beneath.CurrentArea != 5)
			{
				// Once the captive is saved, a random draw decides whether shard lord rooms
				// appear, and a second draw picks one or two of them. Each one picks a random
				// level and reserves one extra slot there.
				if (Beneath.progression.GetValue(Beneath.SavedValues.CaptiveSaved).GetBool()) // 50% shard lord room
				{
					if (levelRNG.Range(0, 9) < 5)
					{
						numShardLords = levelRNG.Range(1, 8);
						
						if (numShardLords > 5)
							numShardLords = 2;// Double ShardLord room
						else
							numShardLords = 1;// Single ShardLord room
					}

					// Allocated even when no shard lord was rolled, in which case it is an empty
					// array.
					shardLordLevels = new int[numShardLords];
					for (var i = 0; i < numShardLords; i++) // Allocate rooms for ShardLord rooms
					{
						shardLordLevels[i] = levelRNG.Range(0, numLevels);
						numRooms[shardLordLevels[i]]++;
					}
				}
				else if (Beneath.CurrentArea == 0) // first area getting to the captive
				{
					// The captive's level comes from the master seed, not levelRNG: |seed| % 3
					// gives 0, 1 or 2, and 2 is folded to 0. For example, seed -7 gives 7 % 3 = 1,
					// so level 1.
					var captiveLevel = Mathf.Abs(Beneath.CurrentMasterSeed) % 3;
					if (captiveLevel > 1)
						captiveLevel = 0;
					
					Debug.Log("Captive will be on level " + captiveLevel);
					
					// Only the matching level gets the captive. It reuses the shard lord arrays
					// with a count of one, and hasCaptiveRoom later selects the captive prefab
					// instead of a shard lord room.
					if (captiveLevel == Beneath.CurrentLevel)
					{
						hasCaptiveRoom = true;
						numShardLords = 1;
						shardLordLevels = new int[numShardLords];
						
						for (var i = 0; i < numShardLords; i++)
						{
							shardLordLevels[i] = levelRNG.Range(0, numLevels);
							numRooms[shardLordLevels[i]]++;
						}
					}
					else
					{
						shardLordLevels = new int[numShardLords];
					}
				}
				else
				{
					shardLordLevels = new int[numShardLords];
				}
				
				Debug.Log("Has Captive Room: " + hasCaptiveRoom + " : " + Beneath.progression.GetValue(Beneath.SavedValues.CaptiveSaved).GetBool());
			}
			
			// Challenge rooms are only rolled in areas 0, 1 and 2. The count works like the shard
			// lord count: one or two rooms.
			var numChallengeRooms = 0;
			if (Beneath.CurrentArea == 0 ||
			    Beneath.CurrentArea == 1 ||
			    Beneath.CurrentArea == 2)
			{
				if (levelRNG.Range(0, 6) < 2) // 33% challenge room
				{
					numChallengeRooms = levelRNG.Range(1, 8);
					
					if (numChallengeRooms > 5)
						numChallengeRooms = 2;// Double challenge room
					else
						numChallengeRooms = 1;// Single challenge room
				}
			}
			
			
			
			// Each challenge room picks a random level and reserves one extra slot there; the
			// level is read back when the room is placed after the main loop.
			var challengeRoomLevels = new int[numChallengeRooms];
			for (var i = 0; i < numChallengeRooms; i++) // Allocate rooms for Challenge rooms
			{
				challengeRoomLevels[i] = levelRNG.Range(0, numLevels);
				numRooms[challengeRoomLevels[i]]++;
			}
			// A captive room is reported as captured and not as a shard lord, even though it
			// occupies a shard lord entry.
			Beneath.LevelHasChallenge = (numChallengeRooms > 0);
			Beneath.LevelHasShardLord = (!hasCaptiveRoom && numShardLords > 0);
			Beneath.LevelHasCaptured = hasCaptiveRoom;

			// Area 5 level 2 gets no shop. shopLevel is still drawn in that case, so the draws
			// that follow consume the same sequence either way.
			var numShops = Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 2 ? 0 : 1;
			var shopLevel = levelRNG.Range(0, numLevels);
			numRooms[shopLevel] += numShops;
			
			
			// Last standard index of the top level, before any stair rooms are inserted, which is
			// the slot reserved for the start room.
			var startRoomIndex = numStandardRooms[numLevels - 1] - 1;
			
			// Sizes each level's type array and, for every level above 0, writes STAIRS into its
			// first numStairsForLevel slots. Level 0 gets no stair marks because stairs lead down
			// from level l to level l - 1.
			for (var l = 0; l < numLevels; l++) 
			{
				roomTypesForLevel[l] = new int[numRooms[l]];
				numStairsForLevel[l] = 0;
				
				if (l > 0)
				{
					// The stair count is at least 1 and scales with the smaller of the two
					// neighbouring room counts. For example, 6 rooms here and 4 below give min 4,
					// halved to 2, so the count is Range(1, 2), raised to 1 if lower.
					numStairsForLevel[l] = Mathf.Max(1, levelRNG.Range(1, Mathf.Min(numRooms[l], numRooms[l - 1]) / 2));
					for (var i = 0; i < numStairsForLevel[l]; i++)
					{
						var roomInd = levelRNG.Range(0, numRooms[l] - (l == numLevels - 1 ? 1 : 0));
						if (roomTypesForLevel[l][i] == (int)STAIRS_LOC.STAIRS)
						{
							i--;
							continue;
						}
						
						roomTypesForLevel[l][i] = (int)STAIRS_LOC.STAIRS;
					}
				}
			}
			
			// Prepares the level's per-level storage before any SetRooms call below.
			level.Init(numLevels);
			
			sceneModules = new Module[numLevels][];
			sceneModulesProgressOrder.Clear();
			specialModules.Clear();
			challengeRooms.Clear();
			
			// Collects the stair rooms created on the current level so the next, lower level can
			// reuse them as preassigned rooms.
			var previousLevelsStairs = new List<Module>(10);
			// Counts filled slots per level; the special-room blocks use it as the next free index
			// in sceneModules.
			var numRoomsPlacedForLevel = new int[numLevels];

			// Works from the top level down so stair rooms already exist before the level they
			// reach into is built.
			for (var levelI = numLevels - 1; levelI >= 0; levelI--)
			{
				numRoomsPlacedForLevel[levelI] = 0;
				
				// MAIN ROOMS SETUP
				var startPos = new Vector3(0f, BeneathLevel.LevelHeight, 0f);
				// Number of stair rooms handed down from the level above; 0 on the top level.
				var previousIndex = previousLevelsStairs.Count;
				
				if (previousIndex > 0)
				{
					// The first inherited stair room becomes the anchor position for this level's
					// fallback placement.
					startPos = previousLevelsStairs[0].transform.position;
					
					// Spreads the inherited stair rooms across the standard slots. For example, 5
					// standard rooms and 2 stairs give a stride of 5 / 2 = 2, so they sit at slots
					// 0 and 2, and both counts grow by 2 so these rooms are visited by the main
					// loop.
					var index = Mathf.Clamp(numStandardRooms[levelI] / previousIndex, 1, numStandardRooms[levelI]);
					numRooms[levelI] += previousIndex;
					numStandardRooms[levelI] += previousIndex;
					
					sceneModules[levelI] = new Module[numRooms[levelI]];
					for (var i = 0; i < previousIndex; i++)
						sceneModules[levelI][i * index] = previousLevelsStairs[i]; // PLACE STAIR ROOMS
					
					var numPlaced = 0;
					// Rebuilds the type array around the preassigned slots. Filled slots get NONE,
					// and the others take the old marks in order, shifted by the number of filled
					// slots seen so far. For example, stairs at 0 and 2 with old marks [S, N] give
					// [NONE, S, NONE, N].
					var roomTypes = new int[numRooms[levelI]];
					for (var i = 0; i < numRooms[levelI]; i++)
					{
						if (sceneModules[levelI][i] != null)
						{
							roomTypes[i] = (int)STAIRS_LOC.NONE;
							numPlaced++;
							
							continue;
						}

						roomTypes[i] = roomTypesForLevel[levelI][i - numPlaced];
					}
					
					roomTypesForLevel[levelI] = roomTypes;
				}
				else
				{
					// Top level: no stair rooms come from above, so the array is sized to the
					// reserved count alone.
					sceneModules[levelI] = new Module[numRooms[levelI]];
				}
				
				// Cleared only after the stairs from above have been copied into sceneModules, so
				// it can now collect this level's stairs for the level below.
				previousLevelsStairs.Clear();
				// Positions are built as levelI * LevelHeight, so higher indexes sit higher; the
				// start room on the top level uses this height.
				startPos.y = levelI * BeneathLevel.LevelHeight;
				// unusedModuleExits holds every open door on this level in world space;
				// lastRoomModuleExits holds only the previous room's doors, which are tried first
				// when linking.
				var unusedModuleExits = new List<ModuleExit>();
				var lastRoomModuleExits = new List<ModuleExit>();
				
				// Random heading for fallback placement; it is rotated by up to 120 degrees per
				// fallback so rooms spread around the anchor.
				var previousRoomOffsetDirection = levelRNG.Range(0f, 360f);
				var previousRoomPosition = startPos;
				
				var numShardLordsForLevel = 0;
				for (var i = 0; i < numShardLords; i++)
				{
					if (shardLordLevels[i] != levelI)
						continue;
					
					numShardLordsForLevel++;
				}
				
				var numChallengeRoomsForLevel = 0;
				for (var i = 0; i < numChallengeRooms; i++)
				{
					if (challengeRoomLevels[i] != levelI)
						continue;
					
					numChallengeRoomsForLevel++;
				}
				
				// Runs from the last standard slot down to 0, so the start room is placed first
				// and slot 0, used for the boss or trap room, is placed last on its level.
				for (var i = numStandardRooms[levelI] - 1; i >= 0; i--)
				{
					var exitUsed = -1;
					Module newRoomModule;
					// A stair room from the level above is already positioned and set up; it only
					// contributes its doors to the exit lists below.
					if (sceneModules[levelI][i] != null)// preassigned room due to stairs above or below
					{
						newRoomModule = sceneModules[levelI][i];
					}
					else
					{
						GameObject newRoom = null;
						// Stair rooms are positioned one LevelHeight lower than ordinary rooms,
						// and their doors are matched at local height LevelHeight instead of 0.
						bool isStairs = roomTypesForLevel[levelI][i] == (int)STAIRS_LOC.STAIRS;
						
						if (isStairs)
						{
							var index = levelRNG.Range(0, useModuleCollection.moduleStairRoomsStr.Length);
							
							var moduleAddressable = GetModuleResource(useModuleCollection.baseString,
								useModuleCollection.moduleStairRoomsStr[index]);
							yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

							newRoom = Object.Instantiate(moduleAddressable.module);
							newRoomModule = newRoom.GetComponent<Module>();
							newRoomModule.isStairs = true;
						}
						else if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0 && levelI == numLevels - 1 && i == startRoomIndex && useModuleCollection.moduleStartRoomsStr.Length > 0)// Starting Room
						{
							var index = 0;
							
							var moduleAddressable = GetModuleResource(useModuleCollection.baseString,
								useModuleCollection.moduleStartRoomsStr[index]);
							yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

							newRoom = Object.Instantiate(moduleAddressable.module);
							newRoomModule = newRoom.GetComponent<Module>();
							newRoomModule.isStartingRoom = true;
							startRoom = newRoomModule.GetComponent<StartRoom>();
						}
						else if (i == 0 && Beneath.CurrentLevelHasBossRoom())
						{
							var index = levelRNG.Range(0, useModuleCollection.moduleBossRoomsStr.Length);
							
							var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleBossRoomsStr[index]);
							yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

							newRoom = Object.Instantiate(moduleAddressable.module);
							newRoomModule = newRoom.GetComponent<Module>();
							newRoomModule.isBossRoom = true;
							specialModules.Add(newRoomModule);
							newRoomModule.specialRoomConnectedFromIndex = i - 1;

							if (Beneath.CurrentArea == 2)
							{
								necromancerBossSetup = newRoomModule.GetComponent<NecromancerBossSetup>();
								necromancerBossSetup.module = newRoomModule;
							}
						}
						else
						{
							// Area 5, level 0 fills slot 0 with the first trap room prefab rather
							// than a random room.
							if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0 && i == 0) {
								var index = 0;

								var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleTrapRoomsStr[index]);
								yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

								newRoom = Object.Instantiate(moduleAddressable.module);
							}
							else
							{
								var index = levelRNG.Range(0,
									useModuleCollection.moduleRoomsStr.Length);
								
								var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleRoomsStr[index]);
								yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

								newRoom = Object.Instantiate(moduleAddressable.module);
							}

							newRoomModule = newRoom.GetComponent<Module>();
						}
						
						// Parented before localPosition is set, so the position is relative to
						// levelTransform.
						newRoom.transform.parent = levelTransform;
						
						// Stair rooms drop one level so they span from this level to the one
						// below.
						var randomStairsPos = isStairs ? BeneathLevel.LevelHeight : 0;
						newRoom.transform.localPosition = startPos - new Vector3(0f, randomStairsPos, 0f);
						// Rotation is one of four 90-degree steps. The two Setup calls below come
						// after it so exits and tiles match the rotated room.
						newRoom.transform.localRotation = Quaternion.Euler(0f, levelRNG.Range(0, 4) * 90f, 0f);
						if (isStairs)
							previousLevelsStairs.Add(newRoomModule);
						
						newRoomModule.SetupExitsForRotation();
						newRoomModule.SetupTilesForRotation();
						
						// On level index 1, the slot at numRooms - 1 (or numRooms - 2 when the
						// shop is on that level) skips door linking and keeps startPos. Every
						// other new room goes through linking or fallback.
						if (levelI != 1 || i != numRooms[levelI] - (shopLevel == levelI ? 2 : 1))
						{
							var keepTryingToPlace = true;
							// keepTryingToPlace stays true until a spot is accepted. The iterators
							// are declared outside the pass loop, so each pass resumes where the
							// previous pass stopped instead of starting over.
							var attemptsToMakeLink = levelRNG.Range(1, 5);
							
							var attemptsToShiftRoom = 3;
							var exitIterator = 0;

							var exitIterator2 = 0;
							var roomsInList = 0;
							var attemptsToSpawn = 0;
							
							for(var attempt = 0; attempt < attemptsToMakeLink; attempt++)
							{
								if(!keepTryingToPlace)
									break;
								
								var placedRoom = false;
								// Phase A tries the previous room's doors that lie at this level's
								// height, paired with new-room doors at its matching local height
								// that face exactly opposite (dot product of -1).
								for(; exitIterator < lastRoomModuleExits.Count; exitIterator++)
								{
									if (lastRoomModuleExits[exitIterator].position.y != levelI * BeneathLevel.LevelHeight)
										continue;
							
									exitIterator2 = 0;
									for(; exitIterator2 < newRoomModule.exits.Length; exitIterator2++)
									{
										var randomStairsPos2 = isStairs ? BeneathLevel.LevelHeight : 0;
										if (newRoomModule.exits[exitIterator2].position.y != randomStairsPos2)
											continue;
										
										var exitDir = newRoomModule.exits[exitIterator2].direction;
										if (!Mathf.Approximately(
											    Vector3.Dot(exitDir, lastRoomModuleExits[exitIterator].direction), -1f))// How exits connect to eachother
											continue;
										
										var doorsPosition = lastRoomModuleExits[exitIterator].position;
										// Horizontal vector from the room's pivot to its chosen
										// door. Subtracting it puts that door on the existing door
										// before the outward push is added.
										var centerOffset = newRoomModule.transform.TransformPoint(newRoomModule.exits[exitIterator2].position) - newRoomModule.transform.position;
										centerOffset.y = 0f;
										var isInValidLocationSimple = true;
										
										var numSpacing = 1;
										// Each failed try pushes the room one more 5-unit step
										// outward through numSpacing, up to attemptsToShiftRoom
										// tries per door pair.
										for (var i2 = 0; i2 < attemptsToShiftRoom; i2++) // Attempts to give space to connecting back to researcher
										{
											// The random part is max(Range(0, 5) - 2, 0) + 1, plus
											// both doors' offsets. For example, a draw of 3 with
											// zero offsets gives 2, so the first try sits 5 * (1 +
											// 2) = 15 units out.
											var numOffset = Mathf.Clamp(levelRNG.Range(0, 5) - 2, 0, 5) + 1 + newRoomModule.exits[exitIterator2].offset + lastRoomModuleExits[exitIterator].offset;
											if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 2)
												numOffset += 8;
											
											// Option 1 shifts the room sideways to one side of the
											// door, option 2 to the other, and 0 not at all. The
											// sideways distance is 5 * dirOffsetNum * 5, for
											// example 25 units when dirOffsetNum is 1.
											var dirOffsetOption = Mathf.Clamp(levelRNG.Range(0, 5) - 2, 0, 5);
											var dirOffsetNum = Mathf.Clamp(levelRNG.Range(0, 5) - 2, 0, 5) + 1;
											var finalDirOffset = Vector3.zero;
											if (dirOffsetOption == 1)
												finalDirOffset = Vector3.Cross(lastRoomModuleExits[exitIterator].direction, Vector3.up) * 5f;
											else if (dirOffsetOption == 2)
												finalDirOffset = -(Vector3.Cross(lastRoomModuleExits[exitIterator].direction, Vector3.up) * 5f);
											
											
											
											// Place the new room offset from our last room's door
											var centerDirOffset = (lastRoomModuleExits[exitIterator].direction * 5f * (numSpacing + numOffset)) + (finalDirOffset * (dirOffsetNum * 5f));
											newRoomModule.transform.localPosition = doorsPosition - centerOffset + centerDirOffset;
											
											
											// Make sure that the placed room's direct position doesn't intersect
											isInValidLocationSimple = CheckForIntersection(
												newRoomModule, 
												sceneModules[levelI], levelI + (isStairs ? -1 : 0)
											);
											
											// CheckForIntersection returning false is taken as a
											// clear spot. The used door is recorded so it isn't
											// re-added as open, and the parent door leaves the
											// open list.
											if (!isInValidLocationSimple)
											{
												Debug.Log($"(A) Room {levelI}-{i} has been placed via door ({exitIterator2}, {exitDir}) next to a previous room opposite door ({lastRoomModuleExits[exitIterator].direction}) with the offset: {centerDirOffset}. Final Pos: {newRoomModule.transform.localPosition}");

												exitUsed = exitIterator2;
												unusedModuleExits.Remove(lastRoomModuleExits[exitIterator]);
												break;
											}
											
											numSpacing++;
										}
										
										// Stops scanning new-room doors once a spot is accepted;
										// the checks below unwind the outer loops.
										if (!isInValidLocationSimple)
										{
											keepTryingToPlace = false;
											break;
										}
									}
									
									if(!keepTryingToPlace)
										break;
								}
								
								if (!keepTryingToPlace)
									break;

								// Phase B runs when phase A accepted nothing. It tries any open
								// door on this level, newest first. Each pass tests one new-room
								// door and then sets placedRoom, so the next pass continues with
								// the next new-room door against the same open door.
								if (!placedRoom)
								{
									for(; roomsInList < unusedModuleExits.Count; roomsInList++)
									{
										var roomInListIndex = unusedModuleExits.Count - roomsInList- 1;// Do in reverse
										
										if (unusedModuleExits[roomInListIndex].position.y != levelI * BeneathLevel.LevelHeight)
											continue;
							
										for(; attemptsToSpawn < newRoomModule.exits.Length; attemptsToSpawn++)
										{
											var randomStairsPos2 = isStairs ? BeneathLevel.LevelHeight : 0;
											if (newRoomModule.exits[attemptsToSpawn].position.y != randomStairsPos2)
												continue;
										
											var doorsPosition = unusedModuleExits[roomInListIndex].position;
											var centerOffset = newRoomModule.transform.TransformPoint(newRoomModule.exits[attemptsToSpawn].position) - newRoomModule.transform.localPosition;
											centerOffset.y = 0f;
											var isInValidLocationSimple = false;
											
											var numSpacing = 1;
											for (var i2 = 0; i2 < attemptsToShiftRoom; i2++)
											{
												// Separate random pushes for the open door and the
												// new room's door. For example, draws giving 1 and 2
												// with zero offsets and numSpacing 1 push 10 units
												// along the open door's direction and 10 units
												// against the new door's direction.
												var exitOffset = Mathf.Clamp(levelRNG.Range(0, 5) - 2, 0, 5) + 1 + unusedModuleExits[roomInListIndex].offset;
												var attemptOffset = Mathf.Clamp(levelRNG.Range(0, 5) - 2, 0, 5) + 1 + newRoomModule.exits[attemptsToSpawn].offset;
												
												// Place the new room offset from our last room's door
												var centerOffset2 = (unusedModuleExits[roomInListIndex].direction * 5f * (numSpacing + exitOffset)) + 
												                    ((-(newRoomModule.exits[attemptsToSpawn].direction) * 5f) * attemptOffset);
												// Unlike phase A, the new room's door isn't required
												// to face the open door; the offset only moves the
												// room away along both directions.
												newRoomModule.transform.localPosition = doorsPosition - centerOffset + centerOffset2;
												
												// Make sure that the placed room's direct position doesn't intersect
												isInValidLocationSimple = CheckForIntersection(
													newRoomModule, 
													sceneModules[levelI], levelI + (isStairs ? -1 : 0)
												);
										
												// Accepted spot: the open door is removed by index,
												// which is why the list is read in reverse here.
												if (!isInValidLocationSimple)
												{
													var attemptExitDir = newRoomModule.exits[attemptsToSpawn].direction;

													Debug.Log($"(B) Room {levelI}-{i} has been placed via door ({attemptsToSpawn}, {attemptExitDir}) next to a previous door ({unusedModuleExits[roomInListIndex].direction}) with the offset: {centerOffset2}. Final Pos: {newRoomModule.transform.localPosition}");
													
													exitUsed = attemptsToSpawn;
													unusedModuleExits.RemoveAt(roomInListIndex);
													break;
												}
												
												numSpacing++;
											}
											
											// Accepted in phase B, so the remaining passes are
											// skipped.
											if (!isInValidLocationSimple)
												keepTryingToPlace = false;

											placedRoom = true;
											attemptsToSpawn++;
											break;
										}
										
										if (!keepTryingToPlace)
											break;
									}
								}
								
								if (!keepTryingToPlace)
									break;
							}

							// No door worked, so the room starts at the previous room's position
							// and MoveRoomToValidLocation steps it in a heading turned from the
							// last one until it stops intersecting. If that fails, the whole
							// generation stops with routineFailed set.
							if (keepTryingToPlace)
							{
								newRoom.transform.localPosition = previousRoomPosition;
								previousRoomOffsetDirection = RandomDirectionAngle(previousRoomOffsetDirection, 120f);

								var setAttempts = 0;
								var success = MoveRoomToValidLocation(newRoomModule, sceneModules[levelI], previousRoomOffsetDirection, levelI + (isStairs ? -1 : 0), RoomMoveAttemptStyle.FourDirections, ref setAttempts);
								if (!success)
								{
									routineFailed = true;
									yield break;
								}
							
								Debug.Log($"(C) Room {levelI}-{i} could not find a good position offset from a previous door so we're just gonna shuffle it around until it fits. Attempts: {setAttempts}");
							}

							// Becomes the anchor for the next room's fallback, so fallback rooms
							// form a chain.
							previousRoomPosition = newRoom.transform.localPosition;
						}
						
						// Door matching may leave the room at a door's height, so y is reset to
						// the exact level height, lowered by one level for stair rooms.
						var finalPos = newRoom.transform.localPosition;
						var randomStairsPos4 = isStairs ? BeneathLevel.LevelHeight : 0;
						finalPos.y = levelI * BeneathLevel.LevelHeight - randomStairsPos4;
						newRoom.transform.localPosition = finalPos;
						
						// Decoration draws from levelRNG, so it advances the shared sequence in
						// room order.
						if (newRoomModule.decorationOptions.Length > 0)
							yield return StartCoroutine(newRoomModule.CreateDecoration(levelRNG));

						// Collected here for every newly created room on every level; the
						// special-room blocks add theirs as well.
						vendingMachines.AddRange(newRoomModule.GetComponentsInChildren<BeneathDisplayCaseProxy>());
						noEnemyAreas.AddRange(newRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());

						// Ordinary rooms get challenge chests with no owning ChallengeRoom.
						yield return StartCoroutine(newRoomModule.SetupChallengeChests(null, useModuleCollection.challengeChestRef));
						
						if (Beneath.CurrentArea == 5)
						{
							// The index is taken before this room is added to
							// sceneModulesProgressOrder, so it equals the room's position in that
							// list. Slot 0 keeps its existing value.
							var fir = newRoomModule.GetComponent<ModuleFIR>();
							if (fir && i != 0)
								fir.roomIndex = sceneModulesProgressOrder.Count;

							newRoomModule.SetupResetPoint();
						}
					
						// A later room with a special start point overrides one set earlier.
						if(newRoomModule.specialStartPosition)
						{
							level.startPosition = newRoomModule.specialStartPosition.position;
							level.startRotation = newRoomModule.specialStartPosition.rotation;
						}

						sceneModules[levelI][i] = newRoomModule;
						sceneModulesProgressOrder.Add(newRoomModule);

						// moduleCrabSwaps is appended in the same order as
						// sceneModulesProgressOrder for these rooms.
						var crabSwapList = newRoomModule.GetCrabSwapList();
						moduleCrabSwaps.Add(crabSwapList);

						newRoomModule.SetupEnemyTrigger();
						
						// Stair rooms are registered on the level below, where their floor now
						// sits.
						level.SetRooms(levelI + (isStairs ? -1 : 0), sceneModules[levelI], true);
					}
				

					// Assign possible more room connections
					lastRoomModuleExits.Clear();
					// Both new and preassigned rooms reach this point. A preassigned stair room
					// keeps exitUsed at -1, so all of its doors become open here.
					var numExits = newRoomModule.exits.Length;
					for (var exitIndex = 0; exitIndex < numExits; exitIndex++)
					{
						if (exitIndex == exitUsed)
							continue;
						
						// Doors are stored in world space so later rooms on this level can be
						// matched against them regardless of this room's rotation.
						var moduleExit = new ModuleExit
						{
							position = newRoomModule.transform.TransformPoint(newRoomModule.exits[exitIndex].position),
							direction = newRoomModule.exits[exitIndex].direction
						};
						
						// Each open door goes into both lists: lastRoomModuleExits is refilled
						// with only this room's doors, while unusedModuleExits keeps collecting
						// across the level.
						unusedModuleExits.Add(moduleExit);
						lastRoomModuleExits.Add(moduleExit);
					}
					
					// Includes preassigned stair rooms, so the special-room blocks write after
					// every filled standard slot.
					numRoomsPlacedForLevel[levelI]++;
				}
			}
			
			

			
			
			
			// SHOP ROOM SETUP
			if (numShops == 1)
			{
				// Searches consecutive filled slots by array index, not by distance order, for the
				// pair with the largest squared XZ distance. With only one room there is no pair,
				// so both indexes stay 0 and the target is that room's own position.
				var longestRoomDistance = 0f;
				var longestRoomDistanceA = 0;
				var longestRoomDistanceB = 0;
				var shopLevelDist = shopLevel;
				var numRoomsForLevel = numRoomsPlacedForLevel[shopLevelDist];
				
				for (var i = 0; i < numRoomsForLevel - 1; i++)
				{
					var dist = PrideTor.DistanceXZSqr(
						sceneModules[shopLevelDist][i].transform.localPosition,
						sceneModules[shopLevelDist][i + 1].transform.localPosition);
					
					if (dist <= longestRoomDistance)
						continue;
					
					longestRoomDistance = dist;
					longestRoomDistanceA = i;
					longestRoomDistanceB = i + 1;
				}
				
				// The midpoint of the widest pair is turned into a grid point for
				// PlaceRoomNearPoint.
				var centerPos = (sceneModules[shopLevelDist][longestRoomDistanceA].transform.localPosition + 
				                 sceneModules[shopLevelDist][longestRoomDistanceB].transform.localPosition) / 2f;
				var centerPosGridXZ = level.WorldToGridPoint(centerPos);
				
				GameObject newRoom = null;
				// Upgrade shop levels use the second shop prefab; all others use the first.
				if (Beneath.IsLevelWithUpgradeShop())
				{
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleShopRoomsStr[1]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));
					
					newRoom = Object.Instantiate(moduleAddressable.module);
				}
				else
				{
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleShopRoomsStr[0]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));
					
					newRoom = Object.Instantiate(moduleAddressable.module);
				}
				newRoom.transform.parent = levelTransform;
				// Placed at the origin of its level first; PlaceRoomNearPoint or
				// MoveRoomToValidLocation sets the final spot.
				newRoom.transform.localPosition = new Vector3(0f, BeneathLevel.LevelHeight * shopLevel, 0f);
				newRoom.transform.localRotation = Quaternion.Euler(0f, levelRNG.Range(0, 4) * 90f, 0f);
				var newRoomModule2 = newRoom.GetComponent<Module>();
				newRoomModule2.isShop = true;
				
				newRoomModule2.SetupExitsForRotation();
				newRoomModule2.SetupTilesForRotation();
					
				if (newRoomModule2.decorationOptions.Length > 0)
					yield return StartCoroutine(newRoomModule2.CreateDecoration(levelRNG));

				// Uses the next free slot on the shop level, reserved earlier when numShops was
				// added to numRooms.
				sceneModules[shopLevel][numRoomsForLevel] = newRoomModule2;
				numRoomsPlacedForLevel[shopLevel]++;
				
				// The shop is added to specialModules but, unlike the rooms below, not to
				// sceneModulesProgressOrder or moduleCrabSwaps.
				specialModules.Add(newRoomModule2);
				newRoomModule2.specialRoomConnectedFromIndex = longestRoomDistanceA;

				newRoomModule2.SetupEnemyTrigger();
				
				noEnemyAreas.AddRange(newRoomModule2.GetComponentsInChildren<BeneathNoEnemyArea>());
				
				// Tries near the gap midpoint first. Otherwise it moves the room from a random
				// heading, and a failure there aborts generation.
				if (!PlaceRoomNearPoint(newRoomModule2, centerPosGridXZ, shopLevel))
				{
					var setAttempts = 0;
					var success = MoveRoomToValidLocation(newRoomModule2, sceneModules[shopLevel], levelRNG.Range(0f, 360f), shopLevel, RoomMoveAttemptStyle.FourDirections, ref setAttempts);
					if (!success)
					{
						routineFailed = true;
						yield break;
					}
					
					Debug.Log($"Placed shop. Attempts: {setAttempts}");
				}
				
				// Both the level and the global Beneath state keep the shop's final world
				// position.
				level.shopPosition = newRoomModule2.transform.position;
				Beneath.ShopPosition = newRoomModule2.transform.position;
				level.SetRooms(shopLevel, sceneModules[shopLevel], true);
			}





			
			
			
			
			
			
			
			
			
			// SHARDLORD ROOM
			for (var s = 0; s < numShardLords; s++)
			{
				// The shop is placed first, so on a shared level its slot is included in this gap
				// search.
				var longestRoomDistance = 0f;
				var longestRoomDistanceA = 0;
				var longestRoomDistanceB = 0;
				var shardRoomLevel = shardLordLevels[s];
				var numRoomsForLevel = numRoomsPlacedForLevel[shardRoomLevel];
				
				for (var i = 0; i < numRoomsForLevel - 1; i++)
				{
					var dist = PrideTor.DistanceXZSqr(
						sceneModules[shardRoomLevel][i].transform.localPosition,
						sceneModules[shardRoomLevel][i + 1].transform.localPosition);
					
					if (dist <= longestRoomDistance)
						continue;
					
					longestRoomDistance = dist;
					longestRoomDistanceA = i;
					longestRoomDistanceB = i + 1;
				}
				
				var centerPos = (sceneModules[shardRoomLevel][longestRoomDistanceA].transform.localPosition + 
				                 sceneModules[shardRoomLevel][longestRoomDistanceB].transform.localPosition) / 2f;
				var centerPosGridXZ = level.WorldToGridPoint(centerPos);
				
				GameObject newRoom = null;
				
				// A captive run takes a random captive prefab; otherwise a random ordinary room
				// prefab is used and flagged as a shard lord room.
				if (hasCaptiveRoom) // Place captive room 
				{
					var randomIndex = levelRNG.Range(0, useModuleCollection.moduleCaptiveRoomsStr.Length);
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleCaptiveRoomsStr[randomIndex]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));
					
					newRoom = Object.Instantiate(moduleAddressable.module);
				}
				else
				{
					var randomIndex = levelRNG.Range(0, useModuleCollection.moduleRoomsStr.Length);
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString, useModuleCollection.moduleRoomsStr[randomIndex]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));
					
					newRoom = Object.Instantiate(moduleAddressable.module);
				}
				
				newRoom.transform.parent = levelTransform;
				newRoom.transform.localPosition = new Vector3(0f, BeneathLevel.LevelHeight * shardRoomLevel, 0f);
				newRoom.transform.localRotation = Quaternion.Euler(0f, levelRNG.Range(0, 4) * 90f, 0f);
				var shardLordRoomModule = newRoom.GetComponent<Module>();
				if (hasCaptiveRoom)
				{
					shardLordRoomModule.isCaptiveRoom = true;
					var captiveRoomScript = shardLordRoomModule.GetComponent<CaptiveRoom>();
					// The captive script gets its module reference before decoration and placement
					// run.
					captiveRoomScript.Setup(shardLordRoomModule);
				}
				else
				{
					shardLordRoomModule.isShardLordRoom = true;
				}
				
				shardLordRoomModule.SetupExitsForRotation();
				shardLordRoomModule.SetupTilesForRotation();
				
				if (shardLordRoomModule.decorationOptions.Length > 0)
					yield return StartCoroutine(shardLordRoomModule.CreateDecoration(levelRNG));
				
				// Fills the next free slot on the chosen level; two shard lords on the same level
				// take consecutive slots.
				sceneModules[shardRoomLevel][numRoomsForLevel] = shardLordRoomModule;
				numRoomsPlacedForLevel[shardRoomLevel]++;
				
				specialModules.Add(shardLordRoomModule);
				shardLordRoomModule.specialRoomConnectedFromIndex = longestRoomDistanceA;
				
				// Unlike the shop, these rooms join the progress order and the crab swap list.
				sceneModulesProgressOrder.Add(shardLordRoomModule);
				
				var crabSwapListShardLord = shardLordRoomModule.GetCrabSwapList();
				moduleCrabSwaps.Add(crabSwapListShardLord);
				
				shardLordRoomModule.SetupEnemyTrigger();
				
				noEnemyAreas.AddRange(shardLordRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());
				vendingMachines.AddRange(shardLordRoomModule.GetComponentsInChildren<BeneathDisplayCaseProxy>());
				
				yield return StartCoroutine(shardLordRoomModule.SetupChallengeChests(null, useModuleCollection.challengeChestRef));
				
				if (!PlaceRoomNearPoint(shardLordRoomModule, centerPosGridXZ, shardRoomLevel))
				{
					var setAttempts = 0;
					var success = MoveRoomToValidLocation(shardLordRoomModule, sceneModules[shardRoomLevel], levelRNG.Range(0f, 360f), shardRoomLevel, RoomMoveAttemptStyle.FourDirections, ref setAttempts);
					if (!success)
					{
						routineFailed = true;
						yield break;
					}
					
					Debug.Log($"Placed Shard Lord room. Attempts: {setAttempts}");
				}
				
				level.SetRooms(shardRoomLevel, sceneModules[shardRoomLevel], true);
			}
			
			
			
			
			
			
			
			
			
			
			// CHALLENGE ROOM
			for (var s = 0; s < numChallengeRooms; s++)
			{
				var longestRoomDistance = 0f;
				var longestRoomDistanceA = 0;
				var longestRoomDistanceB = 0;
				// Each challenge room uses the level chosen for it when slots were reserved.
				var challengeRoomLevel = challengeRoomLevels[s];
				var numRoomsForLevel = numRoomsPlacedForLevel[challengeRoomLevel];
				
				for (var i = 0; i < numRoomsForLevel - 1; i++)
				{
					var dist = PrideTor.DistanceXZSqr(
						sceneModules[challengeRoomLevel][i].transform.localPosition,
						sceneModules[challengeRoomLevel][i + 1].transform.localPosition);
					if (dist <= longestRoomDistance)
						continue;
					
					longestRoomDistance = dist;
					longestRoomDistanceA = i;
					longestRoomDistanceB = i + 1;
				}
				
				var centerPos = (sceneModules[challengeRoomLevel][longestRoomDistanceA].transform.localPosition + 
				                 sceneModules[challengeRoomLevel][longestRoomDistanceB].transform.localPosition) / 2f;
				var centerPosGridXZ = level.WorldToGridPoint(centerPos);
				
				GameObject newRoom = null;
				// Drawn before the prefab index, so it consumes a levelRNG value ahead of the
				// prefab pick; it is cast to ChallengeRoom.Type below.
				var challengeRoomType = levelRNG.Range(0, 3);
				
				{
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString,
						useModuleCollection.moduleChallengeRoomsStr[levelRNG.Range(0, 
							useModuleCollection.moduleChallengeRoomsStr.Length)]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

					newRoom = Object.Instantiate(moduleAddressable.module);
				}

				newRoom.transform.parent = levelTransform;
				newRoom.transform.localPosition = new Vector3(0f, BeneathLevel.LevelHeight * challengeRoomLevel, 0f);
				newRoom.transform.localRotation = Quaternion.Euler(0f, levelRNG.Range(0, 4) * 90f, 0f);
				var challengeRoomModule = newRoom.GetComponent<Module>();
				challengeRoomModule.isChallengeRoom = true;
				challengeRoomModule.SetupResetPoint();
				
				challengeRoomModule.SetupExitsForRotation();
				challengeRoomModule.SetupTilesForRotation();

				if (challengeRoomModule.decorationOptions.Length > 0)
					yield return StartCoroutine(challengeRoomModule.CreateDecoration(levelRNG));

				// Indexed through numRoomsPlacedForLevel directly, so the slot is the next free
				// one after any shop or shard lord rooms on that level.
				sceneModules[challengeRoomLevel][numRoomsPlacedForLevel[challengeRoomLevel]] = challengeRoomModule;
				numRoomsPlacedForLevel[challengeRoomLevel]++;
				
				
				
				specialModules.Add(challengeRoomModule);
				
				challengeRoomModule.specialRoomConnectedFromIndex = longestRoomDistanceA;
				
				sceneModulesProgressOrder.Add(challengeRoomModule);

				var crabSwapListChallenge = challengeRoomModule.GetCrabSwapList();
				moduleCrabSwaps.Add(crabSwapListChallenge);
				
				challengeRoomModule.SetupEnemyTrigger();
				
				noEnemyAreas.AddRange(challengeRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());
				vendingMachines.AddRange(challengeRoomModule.GetComponentsInChildren<BeneathDisplayCaseProxy>());
				
				// The ChallengeRoom component is added at runtime, and Setup runs before
				// SetupChallengeChests because the chests receive this instance.
				var challengeRoom = challengeRoomModule.gameObject.AddComponent<ChallengeRoom>();
				challengeRoom.Setup(null, challengeRoomModule, (ChallengeRoom.Type)challengeRoomType);
				
				yield return StartCoroutine(challengeRoomModule.SetupChallengeChests(challengeRoom, useModuleCollection.challengeChestRef));
				
				// The index equals the room's position in challengeRooms because it is read before
				// the Add.
				challengeRoom.index = challengeRooms.Count;
				challengeRooms.Add(challengeRoom);
				
				if (!PlaceRoomNearPoint(challengeRoomModule, centerPosGridXZ, challengeRoomLevel))
				{
					var setAttempts = 0;
					var success = MoveRoomToValidLocation(challengeRoomModule, sceneModules[challengeRoomLevel], levelRNG.Range(0f, 360f), challengeRoomLevel, RoomMoveAttemptStyle.FourDirections, ref setAttempts);
					if (!success)
					{
						routineFailed = true;
						yield break;
					}
					
					Debug.Log($"Placed challenge room. Attempts: {setAttempts}");
				}
				
				level.SetRooms(challengeRoomLevel, sceneModules[challengeRoomLevel], true);
			}
			
			
			
			// BLOOD TENDRIL ROOM
			if (Beneath.LevelIsBloodTendril) 
			{
				// The blood tendril room is fixed to level 0 and fills the slack slot reserved
				// there, searching the same consecutive-pair gap as the other special rooms.
				var longestRoomDistance = 0f;
				var longestRoomDistanceA = 0;
				var longestRoomDistanceB = 0;
				var challengeRoomLevel = 0;
				var numRoomsForLevel = numRoomsPlacedForLevel[challengeRoomLevel];
				
				for (var i = 0; i < numRoomsForLevel - 1; i++)
				{
					var dist = PrideTor.DistanceXZSqr(
						sceneModules[challengeRoomLevel][i].transform.localPosition,
						sceneModules[challengeRoomLevel][i + 1].transform.localPosition);
					if (dist <= longestRoomDistance)
						continue;
					
					longestRoomDistance = dist;
					longestRoomDistanceA = i;
					longestRoomDistanceB = i + 1;
				}
				
				var centerPos = (sceneModules[challengeRoomLevel][longestRoomDistanceA].transform.localPosition + 
				                 sceneModules[challengeRoomLevel][longestRoomDistanceB].transform.localPosition) / 2f;
				var centerPosGridXZ = level.WorldToGridPoint(centerPos);
				
				GameObject newRoom = null;
				{
					// Uses the captive prefab list but sets no room-type flag, challenge chests or
					// crab swap entry, unlike the shard lord block.
					var moduleAddressable = GetModuleResource(useModuleCollection.baseString,
						useModuleCollection.moduleCaptiveRoomsStr[levelRNG.Range(0, 
							useModuleCollection.moduleCaptiveRoomsStr.Length)]);
					yield return StartCoroutine(WaitForModuleToLoad(moduleAddressable));

					newRoom = Object.Instantiate(moduleAddressable.module);
				}

				newRoom.transform.parent = levelTransform;
				newRoom.transform.localPosition = new Vector3(0f, BeneathLevel.LevelHeight * 0, 0f);
				newRoom.transform.localRotation = Quaternion.Euler(0f, levelRNG.Range(0, 4) * 90f, 0f);
				var challengeRoomModule = newRoom.GetComponent<Module>();
				challengeRoomModule.SetupResetPoint();
				
				challengeRoomModule.SetupExitsForRotation();
				challengeRoomModule.SetupTilesForRotation();

				if (challengeRoomModule.decorationOptions.Length > 0)
					yield return StartCoroutine(challengeRoomModule.CreateDecoration(levelRNG));

				// Takes the next free slot on level 0, after any special rooms already placed
				// there.
				sceneModules[challengeRoomLevel][numRoomsPlacedForLevel[challengeRoomLevel]] = challengeRoomModule;
				numRoomsPlacedForLevel[challengeRoomLevel]++;
				
				specialModules.Add(challengeRoomModule);
				
				challengeRoomModule.specialRoomConnectedFromIndex = longestRoomDistanceA;
				
				sceneModulesProgressOrder.Add(challengeRoomModule);
				
				challengeRoomModule.SetupEnemyTrigger();
				
				noEnemyAreas.AddRange(challengeRoomModule.GetComponentsInChildren<BeneathNoEnemyArea>());
				vendingMachines.AddRange(challengeRoomModule.GetComponentsInChildren<BeneathDisplayCaseProxy>());
				
				// The log label for this room reads "trapped mage room", matching the blood
				// tendril mage slot reserved earlier.
				if (!PlaceRoomNearPoint(challengeRoomModule, centerPosGridXZ, 0))
				{
					var setAttempts = 0;
					var success = MoveRoomToValidLocation(challengeRoomModule, sceneModules[0], levelRNG.Range(0f, 360f), 0, RoomMoveAttemptStyle.FourDirections, ref setAttempts);
					if (!success)
					{
						routineFailed = true;
						yield break;
					}
					
					Debug.Log($"Placed trapped mage room. Attempts: {setAttempts}");
				}
				
				level.SetRooms(0, sceneModules[0], true);
			}
			
			// Runs only after every room, special ones included, has been registered with
			// SetRooms, so the tile swap and edge pass see the full layout.
			level.ChangeTileType(Module.TileType.Corridor, Module.TileType.Blank);
			level.SetLevelEdges();
			
			// Reached only when no placement step aborted.
			routineFailed = false;
		}
}
