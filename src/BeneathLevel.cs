/*
 * Keeps a shared tile grid of the generated level and drives the level's timers each frame.
 * SetRooms stamps rooms into the static tileTypes grids: each room's footprint goes from world
 * space to 5-unit cells through WorldToGridPoint, and levelMinMax widens to match.
 * WouldRoomIntersect and AnyModulesInRange query those same grids while further rooms are placed.
 * Init must run first, since it sizes rooms and levelMinMax and blanks the grids.
 * CreateVolumetricFogTexture reads the stored rooms again to paint a 1024×1024 fog colour array,
 * and Update advances the pursuer and exit-open timers, messaging other players when the host
 * spawns the pursuer and periodically resending exit progress.
 */
using System;
using FMODUnity;
using Rewired;
using TNet;
using UnityEngine;

public class BeneathLevel : MonoBehaviour
{
	/// <summary>
	/// Precondition: numLevels may not exceed the two grids allocated in tileTypes, because every
	/// level index is used directly in that array. Each level's bounds start inverted, with min at
	/// the grid size and max at zero, so stamped tiles pull them toward the rooms.
	/// </summary>
	public void Init(int numLevels)
	{
		// The area's floor-to-floor height; its reciprocal turns a world y into a level index in
		// GetTileTypesFromRooms, and the height is also published to shaders.
		BeneathLevel.LevelHeight = Beneath.GetCurrentAreaHeight();
		BeneathLevel.LevelHeightRecip = 1f / BeneathLevel.LevelHeight;
		Shader.SetGlobalFloat("_FogLevelHeight", BeneathLevel.LevelHeight);
		this.numLevels = numLevels;
		this.rooms = new Module[numLevels][];
		this.levelMinMax = new int[numLevels][];
		for (int i = 0; i < numLevels; i++)
		{
			this.levelMinMax[i] = new int[4];
			this.levelMinMax[i][0] = BeneathLevel.GridX;
			this.levelMinMax[i][2] = BeneathLevel.GridZ;
		}
		for (int j = 0; j < numLevels; j++)
		{
			for (int k = 0; k < BeneathLevel.GridX; k++)
			{
				for (int l = 0; l < BeneathLevel.GridZ; l++)
				{
					BeneathLevel.tileTypes[j][k, l] = Module.TileType.Blank;
				}
			}
		}
	}

	private void Update()
	{
		if (ModuleLevelGenerator.GeneratingLevel)
		{
			return;
		}
		// Runs only after generation ends, and then skips 11 more frames: framesIgnore counts down
		// from 10 to -1, returning on each of those frames.
		if (this.framesIgnore >= 0)
		{
			this.framesIgnore--;
			return;
		}
		// A boss fight removes an active pursuer; unlike the timer below, this runs on every peer.
		if (Beneath.PursuerActive && Beneath.InBossFight)
		{
			Beneath.PursuerActive = false;
			ModuleLevelGenerator.Instance.DeactivatePursuer();
		}
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// Pursuer progress accumulates in seconds only in normal play: not in challenge or
			// captive rooms, boss fights, shops or transitions, not after the boss dies, on death
			// or win, or in area 5.
			if (!Beneath.InChallengeOrCaptive() && !Beneath.InBossFight && !Beneath.AllInShop() && !GameManager.DeadOrWon && !Beneath.InTransition && !Beneath.BossKilledThisLevel && Beneath.CurrentArea != 5)
			{
				if (Beneath.LevelHasPursuer)
				{
					Beneath.PursuerProgress += Time.deltaTime;
				}
				// In area 4 the pursuer can arrive only while a trickster room is current (index 0
				// or above); requiring it not to be active yet keeps it from being created again
				// every frame.
				if ((Beneath.CurrentArea != 4 || Beneath.CurrentTricksterRoom >= 0) && !Beneath.PursuerActive && Beneath.PursuerProgress >= Beneath.GetPursuerArriveTime())
				{
					ModuleLevelGenerator.CreatePursuer();
					if (NetworkManager.IsMultiplayerAndHost)
					{
						NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_PursuerArrive, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
					}
				}
			}
			else if (Beneath.InChallengeOrCaptive())
			{
				// In a challenge the timer runs at a fifth of normal speed until it reaches the
				// pause time, and is pulled back if already past; e.g. with a 30 s pause time and
				// no active pursuer, progress of 35 becomes 30. An active pursuer keeps it
				// running.
				float pursuerPauseTimeInChallenge = Beneath.GetPursuerPauseTimeInChallenge();
				if (Beneath.PursuerActive || Beneath.PursuerProgress < pursuerPauseTimeInChallenge)
				{
					Beneath.PursuerProgress += Time.deltaTime * 0.2f;
				}
				else if (!Beneath.PursuerActive && Beneath.PursuerProgress > pursuerPauseTimeInChallenge)
				{
					Beneath.PursuerProgress = pursuerPauseTimeInChallenge;
				}
			}
		}
		// Levels with a boss room never advance ExitOpenProgress here; area 4 forces it to full
		// every frame and returns.
		if (Beneath.CurrentLevelHasBossRoom() || Beneath.CurrentArea == 4)
		{
			if (Beneath.CurrentArea == 4)
			{
				Beneath.ExitOpenProgress = 1f;
				return;
			}
		}
		else
		{
			// 0.0033333334 is 1/300, so the exit opens after 300 seconds counted here;
			// BeneathLevelExit shows the exit once this reaches 1.
			Beneath.ExitOpenProgress += Time.deltaTime * 0.0033333334f;
			// The host resends progress, packed into one byte, at most every 10 seconds; the first
			// send waits until Time.time passes 10 because exitTimeSyncTime starts there.
			if (this.exitTimeSyncTime < Time.time && NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, PTTRNet.TwoByteArray(Beneath.BeneathSyncID_ExitTimeSync, JALVIRIOCompression.Float01ToByte(Beneath.ExitOpenProgress), PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
				this.exitTimeSyncTime = Time.time + 10f;
			}
		}
	}

	/// <summary>
	/// Stamps the new rooms into the grid at once; rooms already stamped (levelFloor set) are
	/// skipped, so passing the same modules again does not write them twice.
	/// </summary>
	public void SetRooms(int levelIndex, Module[] newRooms, bool addTempCorridorTiles = false)
	{
		this.rooms[levelIndex] = newRooms;
		this.GetTileTypesFromRooms(levelIndex, addTempCorridorTiles);
	}

	/// <summary>
	/// Visits every cell of every level, 1023×1023×numLevels checks, however few cells match.
	/// </summary>
	public void ChangeTileType(Module.TileType from, Module.TileType to)
	{
		for (int i = 0; i < BeneathLevel.GridX; i++)
		{
			for (int j = 0; j < BeneathLevel.GridZ; j++)
			{
				for (int k = 0; k < this.numLevels; k++)
				{
					if (BeneathLevel.tileTypes[k][i, j] == from)
					{
						BeneathLevel.tileTypes[k][i, j] = to;
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks a two-cell border on each side (indices 0-1 and 1021-1022) as LevelEdge on every
	/// level. WouldRoomIntersect lets room tiles overlap LevelEdge cells, so the border is not
	/// treated as an obstacle there.
	/// </summary>
	public void SetLevelEdges()
	{
		for (int i = 0; i < BeneathLevel.GridX; i++)
		{
			for (int j = 0; j < BeneathLevel.GridZ; j++)
			{
				if (i <= 1 || i >= 1021 || j <= 1 || j >= 1021)
				{
					for (int k = 0; k < this.numLevels; k++)
					{
						BeneathLevel.tileTypes[k][i, j] = Module.TileType.LevelEdge;
					}
				}
			}
		}
	}

	/// <summary>
	/// Tests a room at its current transform against the grid before it is stamped, level by level
	/// from numExtraLevelsUnder below levelI to numExtraLevels above; levels outside the grid are
	/// ignored. A footprint tile collides with any non-blank, non-edge cell, and a door tile also
	/// fails if the window around it holds wall, room, corridor or special cells.
	/// </summary>
	public bool WouldRoomIntersect(Module room, int levelI)
	{
		bool result = false;
		Transform roomTransform = room.transform;
		Vector3 position = roomTransform.position;
		// Only allocates the array that the ref overload overwrites for each cell.
		int[] gridPoint = this.WorldToGridPoint(roomTransform.position);
		int levelEnd = room.numExtraLevels + 1;
		for (int i = -room.numExtraLevelsUnder; i < levelEnd; i++)
		{
			int gridLevel = levelI + i;
			if (gridLevel >= 0 && gridLevel < this.numLevels)
			{
				// Start of this level's tiles in the room's arrays: levels below count up from the
				// lowest, levels above from the first extra level. E.g. size 4 with two levels
				// under: i=-2 starts at 0 and i=-1 at 16; i=1 starts at 0 and i=2 at 16.
				int tileOffset = 0;
				if (i < 0)
				{
					tileOffset = (room.numExtraLevelsUnder + i) * room.size * room.size;
				}
				else if (i > 0)
				{
					tileOffset = (i - 1) * room.size * room.size;
				}
				// The footprint spans size cells per axis centred on the transform; for size 4 the
				// offsets are -7.5, -2.5, 2.5 and 7.5, one 5-unit cell apart.
				float minOffsetX = room.size * -2.5f + 2.5f;
				float maxOffsetX = room.size * 2.5f + 2.5f;
				float minOffsetZ = room.size * -2.5f + 2.5f;
				float maxOffsetZ = room.size * 2.5f + 2.5f;
				int tileIndex = 0;
				for (float offsetZ = minOffsetZ; offsetZ < maxOffsetZ; offsetZ += 5f)
				{
					for (float offsetX = minOffsetX; offsetX < maxOffsetX; offsetX += 5f)
					{
						this.WorldToGridPoint(roomTransform.position + new Vector3(offsetX, 0f, offsetZ), ref gridPoint);
						// Footprint cells that fall off the grid are skipped, but tileIndex still
						// advances so the tile index stays aligned.
						if (gridPoint[0] >= 0 && gridPoint[1] >= 0 && BeneathLevel.GridX > gridPoint[0] && BeneathLevel.GridZ > gridPoint[1])
						{
							Module.TileType tileType = room.TileTypesForLevel(i)[tileOffset + tileIndex];
							Module.TileType gridTileType = BeneathLevel.tileTypes[gridLevel][gridPoint[0], gridPoint[1]];
							if (tileType != Module.TileType.Blank && gridTileType != Module.TileType.Blank && gridTileType != Module.TileType.LevelEdge)
							{
								result = true;
								break;
							}
							if (tileType == Module.TileType.Door)
							{
								// The base window around a door runs from -3 to 5 cells on both
								// axes, a 9×9 square.
								int doorMarginMin = -3;
								int doorMarginMax = 6;
								// A room with a single exit widens the window at both ends by that
								// exit's offset, so offset 2 turns -3..5 into -5..7. Neighbours
								// are read without a bounds check, so a door must lie far enough
								// inside the grid.
								if (room.exits.Length == 1)
								{
									doorMarginMin -= room.exits[0].offset;
									doorMarginMax += room.exits[0].offset;
								}
								for (int j = doorMarginMin; j < doorMarginMax; j++)
								{
									for (int k = doorMarginMin; k < doorMarginMax; k++)
									{
										gridTileType = BeneathLevel.tileTypes[gridLevel][gridPoint[0] + j, gridPoint[1] + k];
										if (gridTileType == Module.TileType.Wall || gridTileType == Module.TileType.Room || gridTileType == Module.TileType.Corridor || gridTileType == Module.TileType.SpecialRed || gridTileType == Module.TileType.SpecialGreen || gridTileType == Module.TileType.SpecialGreenWall || gridTileType == Module.TileType.SpecialRed20 || gridTileType == Module.TileType.SpecialRed40 || gridTileType == Module.TileType.SpecialRed60 || gridTileType == Module.TileType.SpecialRed80)
										{
											result = true;
											break;
										}
									}
								}
							}
						}
						tileIndex++;
					}
					if (result)
					{
						break;
					}
				}
				if (result)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Checks a square of side 2*range+1 centred on the cell on one level; e.g. range 2 at (10,10)
	/// covers x and z from 8 to 12. There is no bounds check, so the square must fit inside the
	/// grid.
	/// </summary>
	public bool AnyModulesInRange(int gridX, int gridZ, int levelI, int range)
	{
		bool result = false;
		int minX = gridX - range;
		int maxX = gridX + range + 1;
		int minZ = gridZ - range;
		int maxZ = gridZ + range + 1;
		for (int i = minX; i < maxX; i++)
		{
			for (int j = minZ; j < maxZ; j++)
			{
				if (BeneathLevel.tileTypes[levelI][i, j] != Module.TileType.Blank)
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
	/// Stamps each room that is not yet stamped into the grid, records its exits in grid terms, and
	/// writes the widened bounds back to levelMinMax. A cell takes a room tile only if it is Blank
	/// or Corridor, so rooms stamped earlier keep their cells while temporary corridor cells get
	/// overwritten.
	/// </summary>
	private void GetTileTypesFromRooms(int levelIndex, bool addTempCorridorTiles = false)
	{
		int minX = this.levelMinMax[levelIndex][0];
		int maxX = this.levelMinMax[levelIndex][1];
		int minZ = this.levelMinMax[levelIndex][2];
		int maxZ = this.levelMinMax[levelIndex][3];
		int roomCount = this.rooms[levelIndex].Length;
		for (int i = 0; i < roomCount; i++)
		{
			Module module = this.rooms[levelIndex][i];
			// A negative levelFloor marks a room as not yet stamped; it is set to this level
			// further down, so each room is processed once.
			if (module != null && module.levelFloor < 0)
			{
				Transform moduleTransform = module.transform;
				Vector3 position = moduleTransform.position;
				// The 0.25 nudge keeps a point that lies on a 5-unit cell edge, or just under it
				// through float error, in the intended cell when floored.
				int[] gridPoint = this.WorldToGridPoint(moduleTransform.position + new Vector3(0.25f, 0f, 0.25f));
				// Rebuilt as one (gridX, level, gridZ) entry per exit, in the order of
				// module.exits.
				module.exitLevelPositions.Clear();
				for (int j = 0; j < module.exits.Length; j++)
				{
					Vector3 exitWorldPosition = moduleTransform.TransformPoint(module.exits[j].position);
					this.WorldToGridPoint(exitWorldPosition + new Vector3(0.25f, 0f, 0.25f), ref gridPoint);
					// Exit height becomes a level index: with LevelHeight 15, y 15 gives 1 and y 0
					// gives 0. That index selects the grid, so each exit must sit on an existing
					// level.
					int exitLevel = Mathf.RoundToInt(exitWorldPosition.y * BeneathLevel.LevelHeightRecip);
					module.exitLevelPositions.Add(new Vector3(gridPoint[0], exitLevel, gridPoint[1]));
					if (addTempCorridorTiles)
					{
						// Reserves a 9×9 patch (offsets -4..4) around the exit on the exit's
						// level, turning only Blank cells into Corridor so existing tiles stay.
						for (int k = -4; k < 5; k++)
						{
							for (int l = -4; l < 5; l++)
							{
								if (BeneathLevel.tileTypes[exitLevel][gridPoint[0] + k, gridPoint[1] + l] == Module.TileType.Blank)
								{
									BeneathLevel.tileTypes[exitLevel][gridPoint[0] + k, gridPoint[1] + l] = Module.TileType.Corridor;
								}
							}
						}
						// Bounds grow with a point 4 cells out along the exit direction, not with
						// the exit cell itself.
						gridPoint[0] += Mathf.RoundToInt(module.exits[j].direction.x) * 4;
						gridPoint[1] += Mathf.RoundToInt(module.exits[j].direction.z) * 4;
						if (gridPoint[0] < minX)
						{
							minX = gridPoint[0];
						}
						else if (gridPoint[0] > maxX)
						{
							maxX = gridPoint[0];
						}
						if (gridPoint[1] < minZ)
						{
							minZ = gridPoint[1];
						}
						else if (gridPoint[1] > maxZ)
						{
							maxZ = gridPoint[1];
						}
					}
				}
				module.levelFloor = levelIndex;
				float minOffsetX = module.size * -2.5f + 2.5f;
				float maxOffsetX = module.size * 2.5f + 2.5f;
				float minOffsetZ = module.size * -2.5f + 2.5f;
				float maxOffsetZ = module.size * 2.5f + 2.5f;
				int levelEnd = module.numExtraLevels + 1;
				// tileIndex restarts for each level because GetTileType takes the relative level
				// plus an index within that level.
				for (int m = -module.numExtraLevelsUnder; m < levelEnd; m++)
				{
					int gridLevel = levelIndex + m;
					if (gridLevel < this.numLevels && gridLevel >= 0)
					{
						int tileIndex = 0;
						for (float offsetZ = minOffsetZ; offsetZ < maxOffsetZ; offsetZ += 5f)
						{
							for (float offsetX = minOffsetX; offsetX < maxOffsetX; offsetX += 5f)
							{
								Module.TileType tileType = module.GetTileType(m, tileIndex);
								if (tileType != Module.TileType.Blank)
								{
									this.WorldToGridPoint(moduleTransform.position + new Vector3(offsetX + 0.25f, 0f, offsetZ + 0.25f), ref gridPoint);
									Module.TileType gridTileType = BeneathLevel.tileTypes[gridLevel][gridPoint[0], gridPoint[1]];
									if (gridTileType == Module.TileType.Blank || gridTileType == Module.TileType.Corridor)
									{
										BeneathLevel.tileTypes[gridLevel][gridPoint[0], gridPoint[1]] = tileType;
										if (gridPoint[0] < minX)
										{
											minX = gridPoint[0];
										}
										else if (gridPoint[0] > maxX)
										{
											maxX = gridPoint[0];
										}
										if (gridPoint[1] < minZ)
										{
											minZ = gridPoint[1];
										}
										else if (gridPoint[1] > maxZ)
										{
											maxZ = gridPoint[1];
										}
									}
								}
								tileIndex++;
							}
						}
					}
				}
			}
		}
		// Layout per level is minX, maxX, minZ, maxZ, in grid cells.
		this.levelMinMax[levelIndex][0] = minX;
		this.levelMinMax[levelIndex][1] = maxX;
		this.levelMinMax[levelIndex][2] = minZ;
		this.levelMinMax[levelIndex][3] = maxZ;
	}

	/// <summary>
	/// Shifts world x and z by 2555 and floors at 5 units per cell: world 0 lands in cell 511,
	/// -2555 in cell 0, 2557.5 in cell 1022, so the grid spans -2555 up to 2560. Results outside
	/// 0..1022 come back unclamped.
	/// </summary>
	public int[] WorldToGridPoint(Vector3 worldPosition)
	{
		worldPosition.x += BeneathLevel.gridXCenterOffset;
		worldPosition.z += BeneathLevel.gridZCenterOffset;
		return new int[]
		{
			Mathf.FloorToInt(worldPosition.x * 0.2f),
			Mathf.FloorToInt(worldPosition.z * 0.2f)
		};
	}

	/// <summary>
	/// Same conversion written into an existing two-element array, so loops over many cells reuse
	/// one array.
	/// </summary>
	public void WorldToGridPoint(Vector3 worldPosition, ref int[] gridPoint)
	{
		worldPosition.x += BeneathLevel.gridXCenterOffset;
		worldPosition.z += BeneathLevel.gridZCenterOffset;
		gridPoint[0] = Mathf.FloorToInt(worldPosition.x * 0.2f);
		gridPoint[1] = Mathf.FloorToInt(worldPosition.z * 0.2f);
	}

	/// <summary>
	/// Returns the cell's minimum corner: cell 511 maps back to world 0, so world 3 round-trips to
	/// 0. Y is level times LevelHeight.
	/// </summary>
	public Vector3 GridToWorldPoint(int x, int z, int level = 0)
	{
		return new Vector3(x * 5f - BeneathLevel.gridXCenterOffset, level * BeneathLevel.LevelHeight, z * 5f - BeneathLevel.gridZCenterOffset);
	}

	public void SetNoVolumetricFog()
	{
		this.volumetricFog.enabled = false;
	}

	public void EnableMatrixEffect()
	{
		this.matrixGridEffect.enabled = true;
	}

	public void EnableGlobalFog()
	{
		LevelSetup.Instance.useGlobalFog = true;
		CameraEffects.Instance.SetupGlobalFog(true, false, false, 0f);
	}

	public void SetVolumetricFogForIsland(Color32 closeColour, Color32 farLowColour, Color32 farHighColour)
	{
		this.volumetricFog.SetToISLShader(closeColour, farLowColour, farHighColour);
	}

	public void SetVolumetricFogEndFlash(float flash)
	{
		this.volumetricFog.SetEndFlash(flash);
	}

	/// <summary>
	/// Builds a 1024×1024 colour array (1048576 texels), one texel per 5-unit cell. Level 0 is
	/// written from texel 256 on both axes and level 1 from 512 further along both, giving each
	/// level its own diagonal quadrant; texel indices are clamped to 0..1023.
	/// </summary>
	public void CreateVolumetricFogTexture(LevelRNG levelRNG, Color32 defaultFog)
	{
		int texelCount = 1048576;
		for (int i = 0; i < texelCount; i++)
		{
			VolumetricFog.ColoursArray[i] = defaultFog;
		}
		for (int j = 0; j < this.numLevels; j++)
		{
			if (this.rooms.Length > j)
			{
				int roomCount = this.rooms[j].Length;
				for (int k = 0; k < roomCount; k++)
				{
					Module module = this.rooms[j][k];
					if (module != null)
					{
						// A room's colour is drawn from levelRNG only once and kept on the module,
						// so later rebuilds reuse it without using more random values.
						if (!module.doneFog)
						{
							module.doneFog = true;
							float hue = levelRNG.Range(0f, 1f);
							// Fixed saturation and low value give a dark tint of the random hue.
							float s = 0.73f;
							float v = 0.16f;
							module.fogColour = Color.HSVToRGB(hue, s, v);
							module.fogColour.a = (byte)levelRNG.Range(178, 255);
						}
						Color32 fogColour = module.fogColour;
						Transform moduleTransform = module.transform;
						Vector3 position = moduleTransform.position;
						float minOffsetX = module.size * -2.5f + 2.5f;
						float maxOffsetX = module.size * 2.5f + 2.5f;
						float minOffsetZ = module.size * -2.5f + 2.5f;
						float maxOffsetZ = module.size * 2.5f + 2.5f;
						int levelEnd = module.numExtraLevels + 1;
						for (int l = -module.numExtraLevelsUnder; l < levelEnd; l++)
						{
							int gridLevel = j + l;
							if (gridLevel < this.numLevels && gridLevel >= 0)
							{
								int tileIndex = 0;
								for (float offsetZ = minOffsetZ; offsetZ < maxOffsetZ; offsetZ += 5f)
								{
									for (float offsetX = minOffsetX; offsetX < maxOffsetX; offsetX += 5f)
									{
										Module.TileType tileType = module.GetTileType(l, tileIndex);
										if (tileType != Module.TileType.Blank)
										{
											// Red special tiles blend toward red by that colour's
											// alpha (0.7 for SpecialRed, 0.14 to 0.595 for the
											// graded ones); green tiles replace the colour
											// outright.
											Color32 color = fogColour;
											if (tileType == Module.TileType.SpecialRed)
											{
												color = Color.Lerp(fogColour, BeneathLevel.SpecialRedFogColour, BeneathLevel.SpecialRedFogColour.a);
											}
											else if (tileType == Module.TileType.SpecialGreen || tileType == Module.TileType.SpecialGreenWall)
											{
												color = BeneathLevel.SpecialGreenFogColour;
											}
											else if (tileType == Module.TileType.SpecialRed20)
											{
												color = Color.Lerp(fogColour, BeneathLevel.SpecialRed20FogColour, BeneathLevel.SpecialRed20FogColour.a);
											}
											else if (tileType == Module.TileType.SpecialRed40)
											{
												color = Color.Lerp(fogColour, BeneathLevel.SpecialRed40FogColour, BeneathLevel.SpecialRed40FogColour.a);
											}
											else if (tileType == Module.TileType.SpecialRed60)
											{
												color = Color.Lerp(fogColour, BeneathLevel.SpecialRed60FogColour, BeneathLevel.SpecialRed60FogColour.a);
											}
											else if (tileType == Module.TileType.SpecialRed80)
											{
												color = Color.Lerp(fogColour, BeneathLevel.SpecialRed80FogColour, BeneathLevel.SpecialRed80FogColour.a);
											}
											Vector3 tilePosition = position + new Vector3(offsetX + 0.25f, 0f, offsetZ + 0.25f);
											if (this.numLevels > 1)
											{
												// E.g. world x 100 on level 0 gives texel 20+256 =
												// 276; on level 1, 276+512 = 788.
												int texelX = Mathf.RoundToInt(tilePosition.x / 5f) + 256 + 512 * gridLevel;
												int texelZ = Mathf.RoundToInt(tilePosition.z / 5f) + 256 + 512 * gridLevel;
												if (texelX < 0)
												{
													texelX = 0;
												}
												else if (texelX > 1023)
												{
													texelX = 1023;
												}
												if (texelZ < 0)
												{
													texelZ = 0;
												}
												else if (texelZ > 1023)
												{
													texelZ = 1023;
												}
												VolumetricFog.ColoursArray[texelZ * 1024 + texelX] = color;
												// Also writes into the other level's quadrant, but
												// only where that texel still holds the default
												// colour, so a level's own rooms win over the other
												// level's. The 1 - gridLevel step assumes exactly
												// two levels.
												int otherLevel = 1 - gridLevel;
												texelX = Mathf.RoundToInt(tilePosition.x / 5f) + 256 + 512 * otherLevel;
												texelZ = Mathf.RoundToInt(tilePosition.z / 5f) + 256 + 512 * otherLevel;
												if (texelX < 0)
												{
													texelX = 0;
												}
												else if (texelX > 1023)
												{
													texelX = 1023;
												}
												if (texelZ < 0)
												{
													texelZ = 0;
												}
												else if (texelZ > 1023)
												{
													texelZ = 1023;
												}
												Color32 existingColor = VolumetricFog.ColoursArray[texelZ * 1024 + texelX];
												if (existingColor.r == defaultFog.r && existingColor.g == defaultFog.g && existingColor.b == defaultFog.b && existingColor.a == defaultFog.a)
												{
													VolumetricFog.ColoursArray[texelZ * 1024 + texelX] = color;
												}
											}
											else
											{
												// With one level the colour goes into both the
												// level-0 quadrant and the quadrant 512 texels
												// further on each axis, unconditionally.
												int texelX = Mathf.RoundToInt(tilePosition.x / 5f) + 256;
												int texelZ = Mathf.RoundToInt(tilePosition.z / 5f) + 256;
												if (texelX < 0)
												{
													texelX = 0;
												}
												else if (texelX > 1023)
												{
													texelX = 1023;
												}
												if (texelZ < 0)
												{
													texelZ = 0;
												}
												else if (texelZ > 1023)
												{
													texelZ = 1023;
												}
												VolumetricFog.ColoursArray[texelZ * 1024 + texelX] = color;
												texelX += 512;
												texelZ += 512;
												if (texelX < 0)
												{
													texelX = 0;
												}
												else if (texelX > 1023)
												{
													texelX = 1023;
												}
												if (texelZ < 0)
												{
													texelZ = 0;
												}
												else if (texelZ > 1023)
												{
													texelZ = 1023;
												}
												VolumetricFog.ColoursArray[texelZ * 1024 + texelX] = color;
											}
										}
										tileIndex++;
									}
								}
							}
						}
					}
				}
			}
		}
		this.volumetricFog.SetColours(VolumetricFog.ColoursArray);
	}

	/// <summary>
	/// Fills every texel with one colour and skips the per-room pass.
	/// </summary>
	public void CreateVolumetricFogTextureSimple(Color32 fogColour)
	{
		int texelCount = 1048576;
		for (int i = 0; i < texelCount; i++)
		{
			VolumetricFog.ColoursArray[i] = fogColour;
		}
		this.volumetricFog.SetColours(VolumetricFog.ColoursArray);
	}

	/// <summary>
	/// Draws the grid in the editor: world -2555 to 2560 in 5-unit steps is exactly 1023 cells per
	/// axis, so cellX and cellZ follow the loop positions. debugShowSpecificLevel limits drawing to
	/// debugShowLevel.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (this.debugShowLevel > this.numLevels)
		{
			this.debugShowLevel = this.numLevels;
		}
		float minX = -2555f;
		float maxX = 2560f;
		float minZ = -2555f;
		float maxZ = 2560f;
		for (int i = 0; i < this.numLevels; i++)
		{
			if (!this.debugShowSpecificLevel || this.debugShowLevel == i)
			{
				int cellX = 0;
				int cellZ = 0;
				for (float worldZ = minZ; worldZ < maxZ; worldZ += 5f)
				{
					cellX = 0;
					for (float worldX = minX; worldX < maxX; worldX += 5f)
					{
						if (BeneathLevel.tileTypes[i][cellX, cellZ] != Module.TileType.Blank)
						{
							Gizmos.color = Module.TileTypeColours[(int)BeneathLevel.tileTypes[i][cellX, cellZ]];
							Gizmos.DrawCube(new Vector3(worldX, i * BeneathLevel.LevelHeight, worldZ), new Vector3(4.8f, 0.1f, 4.8f));
						}
						cellX++;
					}
					cellZ++;
				}
			}
		}
		Gizmos.color = Color.white;
	}

	/// <summary>
	/// Default until Init reads the area's height; LevelHeightRecip must stay equal to
	/// 1/LevelHeight.
	/// </summary>
	public static float LevelHeight = 15f;

	public static float LevelHeightRecip = 0.06666667f;

	public int numLevels = 1;

	public const int GridX = 1023;

	public const int GridZ = 1023;

	public const float gridXCenterOffset = 2555f;

	public const float gridZCenterOffset = 2555f;

	public bool debugShowSpecificLevel;

	public int debugShowLevel;

	private Module[][] rooms = new Module[0][];

	/// <summary>
	/// Static, so every caller shares the same two level grids; Init blanks them for each new
	/// level.
	/// </summary>
	public static Module.TileType[][,] tileTypes = new Module.TileType[][,]
	{
		new Module.TileType[BeneathLevel.GridX, BeneathLevel.GridZ],
		new Module.TileType[BeneathLevel.GridX, BeneathLevel.GridZ]
	};

	public int[][] levelMinMax;

	public Vector3 startPosition;

	public Quaternion startRotation;

	public Vector3 exitPosition;

	public Vector3 shopPosition;

	public VolumetricFog volumetricFog;

	public MatrixGridEffect matrixGridEffect;

	/// <summary>
	/// Next Time.time at which the host may resend exit progress.
	/// </summary>
	private float exitTimeSyncTime = 10f;

	/// <summary>
	/// Frames Update skips after generation ends, counted down to -1.
	/// </summary>
	private int framesIgnore = 10;

	/// <summary>
	/// The alpha of these colours is used as the blend weight toward red in the fog array.
	/// </summary>
	public static Color SpecialRedFogColour = new Color(0.8f, 0f, 0f, 0.7f);

	public static Color SpecialRed20FogColour = new Color(0.8f, 0f, 0f, 0.14f);

	public static Color SpecialRed40FogColour = new Color(0.8f, 0f, 0f, 0.35f);

	public static Color SpecialRed60FogColour = new Color(0.8f, 0f, 0f, 0.49f);

	public static Color SpecialRed80FogColour = new Color(0.8f, 0f, 0f, 0.595f);

	public static Color SpecialGreenFogColour = new Color(0.2f, 0.3f, 0.05f, 0.35f);
}
