/*
 * Builds the corridor geometry of a generated level from the per-level tile grid in
 * BeneathLevel.tileTypes, and forwards boss, captive and challenge room events to their
 * components. PlaceCorriderModules runs four placement coroutines in order: intersections,
 * straight corridors, start and end modules, then end caps. Every placement step shares the
 * routineFailed flag, and each scan stops with yield break as soon as it is set. In area 5 the
 * corridors are built under a separate corridorParent transform. LowerCorridors and RaiseCorridors
 * later slide that transform down and back up with an eased coroutine, and play a sound at nearby
 * firPlatformSoundPoints.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public partial class ModuleLevelGenerator : MonoBehaviour
{
	/// <summary>
	/// Visits every module of every level and resets the airlocks of any challenge or captive room
	/// component it finds. A module that carries the flag but lacks the component is skipped.
	/// result is never reassigned, so the method returns true in every case.
	/// </summary>
	private bool SetChallengeGatesToInitialState()
	{
		bool result = true;
		for (int i = 0; i < this.level.numLevels; i++)
		{
			for (int j = 0; j < this.sceneModules[i].Length; j++)
			{
				Module module = this.sceneModules[i][j];
				if (module.isChallengeRoom || module.isCaptiveRoom)
				{
					ChallengeRoom moduleChallengeRoom = module.GetComponent<ChallengeRoom>();
					CaptiveRoom moduleCaptiveRoom = module.GetComponent<CaptiveRoom>();
					if (moduleChallengeRoom)
					{
						moduleChallengeRoom.SetAirlocksToInitialState();
					}
					if (moduleCaptiveRoom)
					{
						moduleCaptiveRoom.SetAirlocksToInitialState();
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Each boss entry point below calls its setup component only when it is assigned. Unity's
	/// object truth test also treats a destroyed component as absent, so calls made while that boss
	/// is not in the level do nothing.
	/// </summary>
	public void BeginBoss1()
	{
		if (this.necromancerBossSetup)
		{
			this.necromancerBossSetup.AllPlayersInEntrance();
		}
	}

	public void CloseBossFight1()
	{
		if (this.necromancerBossSetup)
		{
			this.necromancerBossSetup.AllPlayersThroughEntrance();
		}
	}

	public void BeginBoss2()
	{
		if (this.islBossSetup)
		{
			this.islBossSetup.AllPlayersInEntrance();
		}
	}

	public void CloseBossFight2()
	{
		if (this.islBossSetup)
		{
			this.islBossSetup.AllPlayersThroughEntrance();
		}
	}

	public void EndBossFight2()
	{
		if (this.islBossSetup)
		{
			this.islBossSetup.EndFight();
		}
	}

	public void BeginBoss4()
	{
		if (this.firBossSetup)
		{
			this.firBossSetup.AllPlayersInEntrance();
		}
	}

	public void EndBossFight4()
	{
		if (this.firBossSetup)
		{
			this.firBossSetup.GameOverInAGoodWay();
		}
	}

	public void EndBossFight3()
	{
		if (this.tricksterBossSetup)
		{
			this.tricksterBossSetup.End();
		}
	}

	/// <summary>
	/// Needs both the trickster setup and its bossEnemy to be present before it asks the enemy to
	/// run its kill routine.
	/// </summary>
	public void EndBossFight3Routine()
	{
		if (this.tricksterBossSetup && this.tricksterBossSetup.bossEnemy)
		{
			this.tricksterBossSetup.bossEnemy.ClientKillRoutine();
		}
	}

	public void BeginCaptive()
	{
		if (this.captiveRoom)
		{
			this.captiveRoom.Begin();
		}
	}

	public void EndCaptive()
	{
		if (this.captiveRoom)
		{
			this.captiveRoom.CaptiveSaved();
		}
	}

	/// <summary>
	/// Only the upper bound is checked. An index at or past challengeRooms.Count is ignored without
	/// error, and the same holds for the next three methods.
	/// </summary>
	public void BeginChallenge(int index)
	{
		if (this.challengeRooms.Count > index)
		{
			this.challengeRooms[index].Begin();
		}
	}

	public void EndChallenge(int index, bool success)
	{
		if (this.challengeRooms.Count > index)
		{
			this.challengeRooms[index].EndChallenge(success);
		}
	}

	public void OpenChallengeChest(int index)
	{
		if (this.challengeRooms.Count > index)
		{
			this.challengeRooms[index].OpenChest();
		}
	}

	public void CheckChallengeRoomAirlocks(byte index, bool entered)
	{
		if (this.challengeRooms.Count > index)
		{
			this.challengeRooms[index].CheckAirlocks(entered);
		}
	}

	public void CheckCaptiveRoomAirlocks(bool entered)
	{
		if (this.captiveRoom)
		{
			this.captiveRoom.CheckAirlocks(entered);
		}
	}

	/// <summary>
	/// Checks the setups in a fixed priority order: necromancer, then isl, then fir. Only the first
	/// one present receives the call, because the early returns skip the rest.
	/// </summary>
	public void CheckBossRoomAirlock(bool entered)
	{
		if (this.necromancerBossSetup)
		{
			this.necromancerBossSetup.CheckAirlock(entered);
			return;
		}
		if (this.islBossSetup)
		{
			this.islBossSetup.CheckAirlock(entered);
			return;
		}
		if (this.firBossSetup)
		{
			this.firBossSetup.CheckAirlock(entered);
		}
	}

	/// <summary>
	/// Starts the sink animation and, in the same frame, plays the collapse sound at each sound
	/// point whose PrideTor.DistanceXZSqr value to the main player is below 10000. Points farther
	/// away stay silent.
	/// </summary>
	public void LowerCorridors()
	{
		base.StartCoroutine(this.LowerCorridorsRoutine());
		Vector3 mainPlayerTransformPosition = EntityManager.MainPlayerTransformPosition;
		for (int i = 0; i < this.firPlatformSoundPoints.Length; i++)
		{
			if (PrideTor.DistanceXZSqr(this.firPlatformSoundPoints[i], mainPlayerTransformPosition) < 10000f)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundPlatformCollapse), this.firPlatformSoundPoints[i], null, false, null, null, false, false, null);
			}
		}
	}

	/// <summary>
	/// t rises by 0.2 per second of frame time, so the move takes about 5 seconds. For example, at
	/// 60 fps each frame adds about 0.0033. The clamp makes the last frame land exactly at t = 1.
	/// </summary>
	private IEnumerator LowerCorridorsRoutine()
	{
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.2f;
			if (t > 1f)
			{
				t = 1f;
			}
			// Moves corridorParent from the origin down to y = -5, with t reshaped by
			// PrideTor.Acceleration. LerpUnclamped lets any eased value outside 0..1 carry through
			// to the position. corridorParent is only created in area 5.
			this.corridorParent.transform.position = Vector3.LerpUnclamped(new Vector3(0f, 0f, 0f), new Vector3(0f, -5f, 0f), PrideTor.Acceleration(0f, 1f, t));
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Mirror of LowerCorridors: it plays the surface sound and moves corridorParent from y = -5
	/// back to the origin over the same 5-second span, using PrideTor.Deceleration instead.
	/// </summary>
	public void RaiseCorridors()
	{
		base.StartCoroutine(this.RaiseCorridorsRoutine());
		Vector3 mainPlayerTransformPosition = EntityManager.MainPlayerTransformPosition;
		for (int i = 0; i < this.firPlatformSoundPoints.Length; i++)
		{
			if (PrideTor.DistanceXZSqr(this.firPlatformSoundPoints[i], mainPlayerTransformPosition) < 10000f)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundPlatformSurface), this.firPlatformSoundPoints[i], null, false, null, null, false, false, null);
			}
		}
	}

	private IEnumerator RaiseCorridorsRoutine()
	{
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.2f;
			if (t > 1f)
			{
				t = 1f;
			}
			this.corridorParent.transform.position = Vector3.LerpUnclamped(new Vector3(0f, -5f, 0f), new Vector3(0f, 0f, 0f), PrideTor.Deceleration(0f, 1f, t));
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Runs the placement stages strictly in sequence. A later stage starts only if routineFailed
	/// is still false after the earlier one, and the stage that failed is logged.
	/// </summary>
	private IEnumerator PlaceCorriderModules()
	{
		Transform actualLevelTransform = this.levelTransform;
		// In area 5, levelTransform is temporarily pointed at a new CorridorParent child. Anything
		// parented to levelTransform during these stages therefore ends up under the object that
		// LowerCorridors and RaiseCorridors move as one unit.
		if (Beneath.CurrentArea == 5)
		{
			this.corridorParent = new GameObject("CorridorParent").transform;
			this.corridorParent.SetParent(this.levelTransform);
			this.levelTransform = this.corridorParent;
		}
		yield return base.StartCoroutine(this.PlaceIntersections());
		if (!this.routineFailed)
		{
			yield return base.StartCoroutine(this.PlaceStraightCorridors());
			if (!this.routineFailed)
			{
				yield return base.StartCoroutine(this.PlaceStartAndEndModules());
				if (!this.routineFailed)
				{
					yield return base.StartCoroutine(this.PlaceEndCaps());
				}
				else
				{
					UnityEngine.Debug.Log("Stairs failed");
				}
			}
			else
			{
				UnityEngine.Debug.Log("Straights failed");
			}
		}
		else
		{
			UnityEngine.Debug.Log("Intersections failed");
		}
		// Restores the saved level transform on every path through the if/else chain, including
		// after a failed stage.
		this.levelTransform = actualLevelTransform;
		yield break;
	}

	/// <summary>
	/// For each level, scans the tile grid in six passes. The passes go from the largest patterns
	/// (4x4) to 4x3 and 3x4 patterns, S-turns, 3-way and 4-way junctions, 2-way corners, and
	/// finally adjacent door pairs. After each placement the shared routineFailed flag is checked,
	/// and the whole scan ends at once if it is set.
	/// </summary>
	private IEnumerator PlaceIntersections()
	{
		int nextCoord;
		for (int i = 0; i < this.level.numLevels; i++)
		{
			// The level's bounding box is padded by 4 tiles and clamped to 3..1018. The lower
			// clamp keeps the x - 2 and z - 2 neighbour reads in the later passes at index 1 or
			// above.
			int xStart = Mathf.Max(3, this.level.levelMinMax[i][0] - 4);
			int xEnd = Mathf.Min(1018, this.level.levelMinMax[i][1] + 4);
			int zStart = Mathf.Max(3, this.level.levelMinMax[i][2] - 4);
			int zEnd = Mathf.Min(1018, this.level.levelMinMax[i][3] + 4);
			int x;
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				bool foundCorridor = false;
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					// When the 4x4 window at (x, z) has no corridor or door, the else branch adds
					// 3 and the loop adds 1, so z jumps 4 tiles. For example, an empty window at z
					// = 10 makes the next window start at z = 14.
					if (this.CorridorOrDoorInArea(i, x, z, 4, 4))
					{
						// CorridorMatch only requires the cells marked 1 to be corridor or door.
						// Cells marked 0 are not checked, so extra corridor tiles there do not
						// prevent a match. The four 4x4 patterns are tried in order, and only the
						// first match places a module.
						if (this.CorridorMatch(i, x, z, 4, 4, new byte[]
						{
							0,
							1,
							0,
							0,
							1,
							1,
							0,
							0,
							0,
							1,
							1,
							1,
							0,
							0,
							1,
							0
						}))
						{
							// The anchor handed to the placement is offset from the window corner
							// by one or two tiles, and that offset differs with the rotation
							// chosen for each pattern.
							yield return base.StartCoroutine(this.Place4WayType3Intersection(i, x + 1, z + 1, 270f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 4, 4, new byte[]
						{
							0,
							0,
							1,
							0,
							0,
							1,
							1,
							1,
							1,
							1,
							0,
							0,
							0,
							1,
							0,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType3Intersection(i, x + 1, z + 2, 0f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 4, 4, new byte[]
						{
							0,
							1,
							0,
							0,
							1,
							1,
							1,
							0,
							0,
							0,
							1,
							1,
							0,
							0,
							1,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType3Intersection(i, x + 2, z + 2, 90f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 4, 4, new byte[]
						{
							0,
							0,
							1,
							0,
							0,
							0,
							1,
							1,
							1,
							1,
							1,
							0,
							0,
							1,
							0,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType3Intersection(i, x + 2, z + 1, 180f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						foundCorridor = true;
					}
					else
					{
						z += 3;
					}
				}
				// If no window in the whole z sweep held a corridor or door, x also jumps 4
				// columns, through the extra 3 plus the loop increment.
				if (!foundCorridor)
				{
					x += 3;
				}
			}
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				bool foundCorridor = false;
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					if (this.CorridorOrDoorInArea(i, x, z, 4, 4))
					{
						// The second pass uses 4x3 and 3x4 windows. CorridorMatch reads the
						// 12-entry pattern as numX rows of numZ cells, so the same byte sequence
						// describes a different shape depending on which size is passed.
						if (this.CorridorMatch(i, x, z, 4, 3, new byte[]
						{
							0,
							1,
							0,
							0,
							1,
							1,
							1,
							1,
							0,
							0,
							1,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType1Intersection(i, x + 1, z + 1, 270f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 3, 4, new byte[]
						{
							0,
							1,
							0,
							0,
							1,
							1,
							1,
							1,
							0,
							0,
							1,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType1Intersection(i, x + 1, z + 2, 0f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 4, 3, new byte[]
						{
							0,
							1,
							0,
							1,
							1,
							0,
							0,
							1,
							1,
							0,
							1,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType2Intersection(i, x + 1, z + 1, 270f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (this.CorridorMatch(i, x, z, 3, 4, new byte[]
						{
							0,
							0,
							1,
							0,
							1,
							1,
							1,
							1,
							0,
							1,
							0,
							0
						}))
						{
							yield return base.StartCoroutine(this.Place4WayType2Intersection(i, x + 1, z + 2, 0f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						foundCorridor = true;
					}
					else
					{
						// Steps here are 3 tiles, not the 4 of the first pass: the extra 2 plus
						// the loop increment.
						z += 2;
					}
				}
				if (!foundCorridor)
				{
					x += 2;
				}
			}
			// The third pass looks for S-turns around each corridor or door tile, checked
			// separately in four directions. Several of these checks can fire for the same tile.
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					if (this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[i][x, z]))
					{
						Module.TileType tileType = BeneathLevel.tileTypes[i][x + 1, z];
						if (this.TileIsCorridorOrDoor(tileType))
						{
							Module.TileType tileType2 = BeneathLevel.tileTypes[i][x + 1, z + 1];
							// Eastward case: (x+1, z) and (x+1, z+1) must be corridor, with (x+1,
							// z-1) and (x+1, z+2) exactly Blank, and (x+2, z+1) corridor as well.
							// Because the test is == Blank, any non-Blank tile type blocks the
							// turn, not just corridors.
							if (this.TileIsCorridorOrDoor(tileType2) && BeneathLevel.tileTypes[i][x + 1, z - 1] == Module.TileType.Blank && BeneathLevel.tileTypes[i][x + 1, z + 2] == Module.TileType.Blank)
							{
								Module.TileType tileType3 = BeneathLevel.tileTypes[i][x + 2, z + 1];
								if (this.TileIsCorridorOrDoor(tileType3))
								{
									yield return base.StartCoroutine(this.PlaceSTurnZ(i, x + 1, z, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
						// Westward case: the same shape reflected along x, using the x - 1 and x -
						// 2 columns. It places PlaceSTurnX at rotation 270.
						Module.TileType tileType4 = BeneathLevel.tileTypes[i][x - 1, z];
						if (this.TileIsCorridorOrDoor(tileType4))
						{
							Module.TileType tileType5 = BeneathLevel.tileTypes[i][x - 1, z + 1];
							if (this.TileIsCorridorOrDoor(tileType5) && BeneathLevel.tileTypes[i][x - 1, z - 1] == Module.TileType.Blank && BeneathLevel.tileTypes[i][x - 1, z + 2] == Module.TileType.Blank)
							{
								Module.TileType tileType6 = BeneathLevel.tileTypes[i][x - 2, z + 1];
								if (this.TileIsCorridorOrDoor(tileType6))
								{
									yield return base.StartCoroutine(this.PlaceSTurnX(i, x - 1, z, 270f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
						// The two z-direction cases swap the roles of the axes. They check columns
						// x - 1 and x + 2 for Blank and use (x+1, z±2) as the far tile.
						Module.TileType tileType7 = BeneathLevel.tileTypes[i][x, z + 1];
						if (this.TileIsCorridorOrDoor(tileType7))
						{
							Module.TileType tileType8 = BeneathLevel.tileTypes[i][x + 1, z + 1];
							if (this.TileIsCorridorOrDoor(tileType8) && BeneathLevel.tileTypes[i][x - 1, z + 1] == Module.TileType.Blank && BeneathLevel.tileTypes[i][x + 2, z + 1] == Module.TileType.Blank)
							{
								Module.TileType tileType9 = BeneathLevel.tileTypes[i][x + 1, z + 2];
								if (this.TileIsCorridorOrDoor(tileType9))
								{
									yield return base.StartCoroutine(this.PlaceSTurnX(i, x, z + 1, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
						Module.TileType tileType10 = BeneathLevel.tileTypes[i][x, z - 1];
						if (this.TileIsCorridorOrDoor(tileType10))
						{
							Module.TileType tileType11 = BeneathLevel.tileTypes[i][x + 1, z - 1];
							if (this.TileIsCorridorOrDoor(tileType11) && BeneathLevel.tileTypes[i][x - 1, z - 1] == Module.TileType.Blank && BeneathLevel.tileTypes[i][x + 2, z - 1] == Module.TileType.Blank)
							{
								Module.TileType tileType12 = BeneathLevel.tileTypes[i][x + 1, z - 2];
								if (this.TileIsCorridorOrDoor(tileType12))
								{
									yield return base.StartCoroutine(this.PlaceSTurnZ(i, x, z - 1, 90f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
					}
				}
			}
			// The fourth pass handles only tiles that are exactly Corridor, so door tiles are not
			// centres here. A tile counts as a 4-way junction when all four orthogonal neighbours
			// are corridor or door. A tile with three such neighbours becomes a 3-way, and its
			// variant is chosen from the two diagonals.
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					if (BeneathLevel.tileTypes[i][x, z] == Module.TileType.Corridor)
					{
						Module.TileType tileType13 = BeneathLevel.tileTypes[i][x + 1, z];
						Module.TileType tileType14 = BeneathLevel.tileTypes[i][x - 1, z];
						Module.TileType tileType15 = BeneathLevel.tileTypes[i][x, z + 1];
						Module.TileType tileType16 = BeneathLevel.tileTypes[i][x, z - 1];
						Module.TileType tileType17 = BeneathLevel.tileTypes[i][x + 1, z + 1];
						Module.TileType tileType18 = BeneathLevel.tileTypes[i][x - 1, z + 1];
						Module.TileType tileType19 = BeneathLevel.tileTypes[i][x + 1, z - 1];
						Module.TileType tileType20 = BeneathLevel.tileTypes[i][x - 1, z - 1];
						// When both x neighbours are open but neither z neighbour is, none of the
						// branches below matches and nothing is placed for this tile.
						if (this.TileIsCorridorOrDoor(tileType13) && this.TileIsCorridorOrDoor(tileType14))
						{
							if (this.TileIsCorridorOrDoor(tileType15) && this.TileIsCorridorOrDoor(tileType16))
							{
								yield return base.StartCoroutine(this.Place4WayIntersection(i, x, z, 0f));
								if (this.routineFailed)
								{
									yield break;
								}
							}
							else if (this.TileIsCorridorOrDoor(tileType15))
							{
								// North branch (z + 1 open): the diagonals checked are the two on
								// the z - 1 side. Both open gives Type3, only (x+1, z-1) open
								// gives Type1, only (x-1, z-1) open gives Type2, and neither gives
								// a plain 3-way at 270.
								if (this.TileIsCorridorOrDoor(tileType20) && this.TileIsCorridorOrDoor(tileType19))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType3Intersection(i, x, z, 180f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType19))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType1Intersection(i, x, z, 180f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType20))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType2Intersection(i, x, z, 180f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else
								{
									yield return base.StartCoroutine(this.Place3WayIntersection(i, x, z, 270f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
							else if (this.TileIsCorridorOrDoor(tileType16))
							{
								// South branch: the same rule, but it uses the z + 1 diagonals and
								// rotations 0 and 90.
								if (this.TileIsCorridorOrDoor(tileType18) && this.TileIsCorridorOrDoor(tileType17))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType3Intersection(i, x, z, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType18))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType1Intersection(i, x, z, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType17))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType2Intersection(i, x, z, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else
								{
									yield return base.StartCoroutine(this.Place3WayIntersection(i, x, z, 90f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
						else if (this.TileIsCorridorOrDoor(tileType15) && this.TileIsCorridorOrDoor(tileType16))
						{
							// Both z neighbours are open here, so the x side that is open selects
							// the branch. The diagonals on the opposite x side pick the variant,
							// the same way as above.
							if (this.TileIsCorridorOrDoor(tileType13))
							{
								if (this.TileIsCorridorOrDoor(tileType18) && this.TileIsCorridorOrDoor(tileType20))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType3Intersection(i, x, z, 270f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType18))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType2Intersection(i, x, z, 270f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType20))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType1Intersection(i, x, z, 270f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else
								{
									yield return base.StartCoroutine(this.Place3WayIntersection(i, x, z, 0f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
							else if (this.TileIsCorridorOrDoor(tileType14))
							{
								if (this.TileIsCorridorOrDoor(tileType17) && this.TileIsCorridorOrDoor(tileType19))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType3Intersection(i, x, z, 90f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType19))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType2Intersection(i, x, z, 90f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else if (this.TileIsCorridorOrDoor(tileType17))
								{
									yield return base.StartCoroutine(this.Place3WayTurnType1Intersection(i, x, z, 90f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
								else
								{
									yield return base.StartCoroutine(this.Place3WayIntersection(i, x, z, 180f));
									if (this.routineFailed)
									{
										yield break;
									}
								}
							}
						}
					}
				}
			}
			// The fifth pass places 2-way corners where exactly one x neighbour is corridor or
			// door. The z - 1 check in the else-if does not look at z + 1, so a tile open on both
			// z sides takes the 0 or 90 rotation.
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					if (BeneathLevel.tileTypes[i][x, z] == Module.TileType.Corridor)
					{
						Module.TileType tileType21 = BeneathLevel.tileTypes[i][x + 1, z];
						Module.TileType tileType22 = BeneathLevel.tileTypes[i][x - 1, z];
						Module.TileType tileType23 = BeneathLevel.tileTypes[i][x, z + 1];
						Module.TileType tileType24 = BeneathLevel.tileTypes[i][x, z - 1];
						// Example: east open, west closed, north open, south closed gives rotation
						// 270. The same east-only tile with south open gives rotation 0.
						if (this.TileIsCorridorOrDoor(tileType21) && !this.TileIsCorridorOrDoor(tileType22))
						{
							if (this.TileIsCorridorOrDoor(tileType23) && !this.TileIsCorridorOrDoor(tileType24))
							{
								yield return base.StartCoroutine(this.Place2WayIntersection(i, x, z, 270f));
								if (this.routineFailed)
								{
									yield break;
								}
							}
							else if (this.TileIsCorridorOrDoor(tileType24))
							{
								yield return base.StartCoroutine(this.Place2WayIntersection(i, x, z, 0f));
								if (this.routineFailed)
								{
									yield break;
								}
							}
						}
						else if (this.TileIsCorridorOrDoor(tileType22) && !this.TileIsCorridorOrDoor(tileType21))
						{
							if (this.TileIsCorridorOrDoor(tileType23) && !this.TileIsCorridorOrDoor(tileType24))
							{
								yield return base.StartCoroutine(this.Place2WayIntersection(i, x, z, 180f));
								if (this.routineFailed)
								{
									yield break;
								}
							}
							else if (this.TileIsCorridorOrDoor(tileType24))
							{
								yield return base.StartCoroutine(this.Place2WayIntersection(i, x, z, 90f));
								if (this.routineFailed)
								{
									yield break;
								}
							}
						}
						else if (this.TileIsCorridorOrDoor(tileType22) && this.TileIsCorridorOrDoor(tileType21) && !this.TileIsCorridorOrDoor(tileType23) && this.TileIsCorridorOrDoor(tileType24))
						{
							// Both x sides open, north closed and south open: a plain 3-way at
							// rotation 180.
							yield return base.StartCoroutine(this.Place3WayIntersection(i, x, z, 180f));
							if (this.routineFailed)
							{
								yield break;
							}
						}
					}
				}
			}
			// The last pass pairs door tiles. A door with another door beside it along x gets
			// rotation 0, and one with a door along z gets rotation 270. The trailing argument
			// passed in this pass is always 1.
			for (x = xStart; x < xEnd; nextCoord = x + 1, x = nextCoord)
			{
				for (int z = zStart; z < zEnd; nextCoord = z + 1, z = nextCoord)
				{
					if (BeneathLevel.tileTypes[i][x, z] == Module.TileType.Door)
					{
						if (BeneathLevel.tileTypes[i][x + 1, z] == Module.TileType.Door)
						{
							yield return base.StartCoroutine(this.Place1WayIntersection(i, x, z, 0f, 1));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (BeneathLevel.tileTypes[i][x - 1, z] == Module.TileType.Door)
						{
							yield return base.StartCoroutine(this.Place1WayIntersection(i, x, z, 0f, 1));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (BeneathLevel.tileTypes[i][x, z + 1] == Module.TileType.Door)
						{
							yield return base.StartCoroutine(this.Place1WayIntersection(i, x, z, 270f, 1));
							if (this.routineFailed)
							{
								yield break;
							}
						}
						else if (BeneathLevel.tileTypes[i][x, z - 1] == Module.TileType.Door)
						{
							yield return base.StartCoroutine(this.Place1WayIntersection(i, x, z, 270f, 1));
							if (this.routineFailed)
							{
								yield break;
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// True only for Corridor. Door tiles do not count, unlike the helper below.
	/// </summary>
	private bool TileIsCorridor(Module.TileType tileType)
	{
		return tileType == Module.TileType.Corridor;
	}

	/// <summary>
	/// Treats Door as a walkable corridor tile, so doors join corridor runs and pattern matches.
	/// </summary>
	private bool TileIsCorridorOrDoor(Module.TileType tileType)
	{
		return tileType == Module.TileType.Corridor || tileType == Module.TileType.Door;
	}

	/// <summary>
	/// Scans the numX by numZ block with x as the outer loop and returns the first exact Corridor
	/// tile found. xPos and zPos stay 0 when none is found. No bounds checks are made, so callers
	/// must keep x + numX and z + numZ inside the grid.
	/// </summary>
	private bool CorridorInArea(int levelIndex, int x, int z, int numX, int numZ, out int xPos, out int zPos)
	{
		bool result = false;
		xPos = 0;
		zPos = 0;
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				if (this.TileIsCorridor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]))
				{
					xPos = x + i;
					zPos = z + j;
					result = true;
					break;
				}
			}
			if (result)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns true at the first corridor or door tile in the block, stopping both loops early.
	/// </summary>
	private bool CorridorOrDoorInArea(int levelIndex, int x, int z, int numX, int numZ)
	{
		bool result = false;
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				if (this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]))
				{
					result = true;
					break;
				}
			}
			if (result)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike the overload above, this one keeps scanning the whole block so that numFound counts
	/// every corridor or door tile. For example, a 2x2 block with three such tiles returns true
	/// with numFound = 3.
	/// </summary>
	private bool CorridorOrDoorInArea(int levelIndex, int x, int z, int numX, int numZ, out int numFound)
	{
		bool result = false;
		numFound = 0;
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				if (this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]))
				{
					result = true;
					numFound++;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// matchThis is read in x-major order and must hold at least numX * numZ entries. Only cells
	/// marked 1 are tested, and any other value never fails the match.
	/// </summary>
	private bool CorridorMatch(int levelIndex, int x, int z, int numX, int numZ, byte[] matchThis)
	{
		bool result = true;
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				// Example: with numX = 4 and numZ = 3, the cell at offset (2, 1) reads pattern
				// index 2 * 3 + 1 = 7.
				int patternIndex = i * numZ + j;
				if (matchThis[patternIndex] == 1 && !this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]))
				{
					result = false;
					break;
				}
			}
			if (!result)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Strict form of CorridorMatch: cells marked 0 must also be non-corridor, so the block must
	/// equal the pattern exactly. A pattern byte other than 0 or 1 never fails.
	/// </summary>
	private bool CorridorMatchEnforceEmpty(int levelIndex, int x, int z, int numX, int numZ, byte[] matchThis)
	{
		bool result = true;
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				int patternIndex = i * numZ + j;
				byte patternCell = matchThis[patternIndex];
				bool isCorridor = this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]);
				if ((patternCell == 1 && !isCorridor) || (patternCell == 0 && isCorridor))
				{
					result = false;
					break;
				}
			}
			if (!result)
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Rewrites the block to fit the pattern: a 1 over a non-corridor tile becomes Corridor, and a
	/// 0 over a corridor or door becomes Blank. A Door under a 1 is left as Door, because it
	/// already counts as corridor.
	/// </summary>
	private void CorridorReplace(int levelIndex, int x, int z, int numX, int numZ, byte[] matchThis)
	{
		for (int i = 0; i < numX; i++)
		{
			for (int j = 0; j < numZ; j++)
			{
				int patternIndex = i * numZ + j;
				byte patternCell = matchThis[patternIndex];
				bool isCorridor = this.TileIsCorridorOrDoor(BeneathLevel.tileTypes[levelIndex][x + i, z + j]);
				if (patternCell == 1 && !isCorridor)
				{
					BeneathLevel.tileTypes[levelIndex][x + i, z + j] = Module.TileType.Corridor;
				}
				else if (patternCell == 0 && isCorridor)
				{
					// Doors under a 0 are also cleared to Blank, since isCorridor includes Door.
					BeneathLevel.tileTypes[levelIndex][x + i, z + j] = Module.TileType.Blank;
				}
			}
		}
	}

	/// <summary>
	/// For every tile that is still exactly Corridor when visited, measures the straight run it
	/// belongs to and fills that run with corridor pieces. The bounds are padded by 2 and clamped
	/// to 2..1021.
	/// </summary>
	private IEnumerator PlaceStraightCorridors()
	{
		for (int i = 0; i < this.level.numLevels; i++)
		{
			int xStart = Mathf.Max(2, this.level.levelMinMax[i][0] - 2);
			int xEnd = Mathf.Min(1021, this.level.levelMinMax[i][1] + 2);
			int zStart = Mathf.Max(2, this.level.levelMinMax[i][2] - 2);
			int zEnd = Mathf.Min(1021, this.level.levelMinMax[i][3] + 2);
			for (int x = xStart; x < xEnd; x++)
			{
				for (int z = zStart; z < zEnd; z++)
				{
					if (BeneathLevel.tileTypes[i][x, z] == Module.TileType.Corridor)
					{
						int[] start = new int[2];
						int[] end = new int[2];
						// An open east neighbour makes the run horizontal. Otherwise it is treated
						// as vertical, even when z + 1 is closed, so an isolated tile gives a run
						// whose start equals its end.
						Module.TileType tileType = BeneathLevel.tileTypes[i][x + 1, z];
						if (this.TileIsCorridorOrDoor(tileType))
						{
							int xDistance = 0;
							// The walk begins at distance 0, the tile itself, and stops on the
							// first non-corridor tile. Example: a run from x = 10 to 15 visited at
							// x = 12 stops back at distance 3 (x = 9), so start = 12 - 3 + 1 = 10.
							// Forward it stops at 4 (x = 16), so end = 12 + 4 - 1 = 15.
							Module.TileType backTileType = BeneathLevel.tileTypes[i][x - xDistance, z];
							while (this.TileIsCorridorOrDoor(backTileType))
							{
								xDistance++;
								backTileType = BeneathLevel.tileTypes[i][x - xDistance, z];
							}
							start[0] = x - xDistance + 1;
							start[1] = z;
							xDistance = 0;
							tileType = BeneathLevel.tileTypes[i][x + xDistance, z];
							while (this.TileIsCorridorOrDoor(tileType))
							{
								xDistance++;
								tileType = BeneathLevel.tileTypes[i][x + xDistance, z];
							}
							end[0] = x + xDistance - 1;
							end[1] = z;
						}
						else
						{
							int zDistance = 0;
							Module.TileType backTileType = BeneathLevel.tileTypes[i][x, z - zDistance];
							while (this.TileIsCorridorOrDoor(backTileType))
							{
								zDistance++;
								backTileType = BeneathLevel.tileTypes[i][x, z - zDistance];
							}
							start[0] = x;
							start[1] = z - zDistance + 1;
							zDistance = 0;
							tileType = BeneathLevel.tileTypes[i][x, z + zDistance];
							while (this.TileIsCorridorOrDoor(tileType))
							{
								zDistance++;
								tileType = BeneathLevel.tileTypes[i][x, z + zDistance];
							}
							end[0] = x;
							end[1] = z + zDistance - 1;
						}
						// Each run is filled in one call, and the scan ends early if the fill sets
						// routineFailed.
						yield return base.StartCoroutine(this.FillCorridor(i, start, end));
						if (this.routineFailed)
						{
							yield break;
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Splits the run from startPoint to endPoint into pieces of different sizes and places each
	/// through Place1WayIntersection. The last argument changes with the step taken.
	/// </summary>
	private IEnumerator FillCorridor(int levelI, int[] startPoint, int[] endPoint)
	{
		int[] dir = new int[2];
		float rotation = 0f;
		int distance = 0;
		// An equal x means the run goes along z, with rotation 270. Otherwise it goes along x with
		// rotation 0. distance is the difference between the end coordinates, one less than the
		// tile count.
		if (startPoint[0] == endPoint[0])
		{
			dir[1] = 1;
			rotation = 270f;
			distance = Mathf.Abs(endPoint[1] - startPoint[1]);
		}
		else
		{
			dir[0] = 1;
			distance = Mathf.Abs(endPoint[0] - startPoint[0]);
		}
		// Placement begins one tile past startPoint.
		int[] createPoint = new int[2];
		createPoint[0] = startPoint[0] + dir[0];
		createPoint[1] = startPoint[1] + dir[1];
		// numPieces is distance / 2 rounded up. Besides the decrement inside each branch, the loop
		// takes one more off at the end of every pass.
		float numPiecesF = distance / 2f;
		int numPieces = Mathf.CeilToInt(numPiecesF);
		// Example, distance 5: numPiecesF = 2.5 and numPieces = 3. The first pass is odd, so it
		// places 3 at start + 1, moves to start + 4 and leaves 1. The next pass places 2 there and
		// ends at 0. A distance of 0 places nothing.
		for (int i = 0; numPieces > 0; i++)
		{
			// Only an odd distance on the first pass takes this branch. It starts with the piece
			// sized 3 so that the remaining count is even.
			if (i == 0 && numPiecesF != numPieces)
			{
				numPieces--;
				yield return base.StartCoroutine(this.Place1WayIntersection(levelI, createPoint[0], createPoint[1], rotation, 3));
				if (this.routineFailed)
				{
					yield break;
				}
				createPoint[0] += dir[0] * 3;
				createPoint[1] += dir[1] * 3;
			}
			else if (numPieces >= 3)
			{
				// Example, distance 8: numPieces = 4, so this branch moves 2 to start + 3 and
				// places 6. It then moves 4 to start + 7, the loop end leaves 1, and the final
				// pass places 2.
				numPieces -= 2;
				createPoint[0] += dir[0] * 2;
				createPoint[1] += dir[1] * 2;
				yield return base.StartCoroutine(this.Place1WayIntersection(levelI, createPoint[0], createPoint[1], rotation, 6));
				if (this.routineFailed)
				{
					yield break;
				}
				createPoint[0] += dir[0] * 4;
				createPoint[1] += dir[1] * 4;
			}
			else if (numPieces == 2)
			{
				// Example, distance 4: numPieces = 2, so it steps 1 to start + 2, places 4, and
				// the loop ends at 0.
				numPieces--;
				createPoint[0] += dir[0];
				createPoint[1] += dir[1];
				yield return base.StartCoroutine(this.Place1WayIntersection(levelI, createPoint[0], createPoint[1], rotation, 4));
				if (this.routineFailed)
				{
					yield break;
				}
				createPoint[0] += dir[0] * 3;
				createPoint[1] += dir[1] * 3;
			}
			else
			{
				// Reached when one piece remains. It places 2 at the current point and moves two
				// tiles on.
				yield return base.StartCoroutine(this.Place1WayIntersection(levelI, createPoint[0], createPoint[1], rotation, 2));
				if (this.routineFailed)
				{
					yield break;
				}
				createPoint[0] += dir[0] * 2;
				createPoint[1] += dir[1] * 2;
			}
			// Combined with the branch's own decrement, the count can drop below zero. The
			// numPieces > 0 test still stops the loop, as in distance 1, where 1 becomes -1 after
			// the first piece.
			numPieces--;
		}
		yield break;
	}
}
