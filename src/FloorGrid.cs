/*
 * Lays out a 20 by 30 grid of 2.1-unit floor tiles, keeps an occupied flag for each tile, and
 * places trap prefabs on tiles whose position falls inside an oval arena area. SetupFloorMesh
 * clears the floor mesh and the flags before a new layout. CreateTile then marks tiles and, on the
 * host or in single player, spawns network objects parented to this grid. GetTilePosition uses the
 * same tile-to-position mapping as CreateTile but touches no state.
 */
using System;
using UnityEngine;

public class FloorGrid : MonoBehaviour
{
	public const int TilesX = 20;
	public const int TilesZ = 30;

	public const float TileSize = 2.1f;
	public const float TileBuffer = 0.2f;

	public const float ArenaTileAreaXRadius = 19f;
	public const float ArenaTileAreaXRadiusSqr = ArenaTileAreaXRadius * ArenaTileAreaXRadius;
	/// <summary>
	/// Equals 20/30, about 0.667. Multiplying z by it squeezes the longer axis, so one circular
	/// radius test covers an oval.
	/// </summary>
	public const float ArenaZScaleRecip = 1f / (TilesZ / (float)TilesX);
	
	void Start()
	{
	}
	
	public void SetupFloorMesh()
	{
		var arenaFloorMesh = FindObjectOfType<ArenaFloorMesh>();
		arenaFloorMesh.ClearMesh();

		tileOccupied = new bool[TilesX, TilesZ];
	}

	public void CreateFloorMesh()
	{
		var arenaFloorMesh = FindObjectOfType<ArenaFloorMesh>();
		arenaFloorMesh.CreateFloorMesh();
	}

	public bool HasTrap(int x, int z)
	{
		return tileOccupied[x, z];
	}
	
	/// <summary>
	/// This is an ellipse test with an x radius of 19 and a z radius of 28.5. For (0, 28), z
	/// becomes about 18.67 and 0 + 348.4 &lt; 361, so the point is inside. A point on the boundary
	/// counts as outside.
	/// </summary>
	public static bool PositionInsideOval(float x, float z)
	{
		z *= ArenaZScaleRecip;
		return (x * x) + (z * z) < ArenaTileAreaXRadiusSqr;
	}
	
	public bool CreateTile(int x, int z, float rotation, Arena.ChallengeTrap.Type trapType, out GameObject trapObject)
	{
		string trapPath = GetTrapPathFromType(trapType);
		return CreateTile(x, z, rotation, trapPath, out trapObject);
	}
	public bool CreateTile(int x, int z, float rotation, string trapPath, out GameObject trapObject)
	{
		bool created = false;
		
		float areaX = -19.95f;
		float areaZ = -30.449999f;

		trapObject = null;
		float posX = areaX + (x * TileSize);
		float posZ = areaZ + (z * TileSize);

		// The flag is set before the oval test, so HasTrap also reports tiles outside the oval. x
		// must be in 0..19 and z in 0..29, or the array access throws.
		tileOccupied[x, z] = true;

		if (PositionInsideOval(posX, posZ))
		{
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				NetObjectManager.Instantiate(trapPath, transform.position + new Vector3(posX, 0, posZ), Quaternion.Euler(0, rotation, 0));
				trapObject = NetObjectManager.LastInstantiatedObject;
				trapObject.transform.parent = transform;
			}
			// Returns true for any tile inside the oval, even on a client where nothing was
			// spawned and trapObject stays null.
			created = true;
		}

		return created;
	}

	public static Vector3 GetTilePosition(int x, int z)
	{
		float areaX = -19.95f;
		float areaZ = -30.449999f;
		
		float posX = areaX + (x * TileSize);
		float posZ = areaZ + (z * TileSize);
		return new Vector3(posX, 0, posZ);
	}
	/// <summary>
	/// The index runs z fastest. Index 35 gives x 1 and z 5, which maps to (-17.85, 0, -19.95).
	/// </summary>
	public static Vector3 GetTilePosition(int index)
	{
		int x = index / TilesZ;
		int z = index - (x * TilesZ);
		
		float areaX = -19.95f;
		float areaZ = -30.449999f;
		
		float posX = areaX + (x * TileSize);
		float posZ = areaZ + (z * TileSize);
		return new Vector3(posX, 0, posZ);
	}

	public string GetTrapPathFromType(Arena.ChallengeTrap.Type trapType)
	{
		string trapPath = null;
		switch (trapType)
		{
			case Arena.ChallengeTrap.Type.GroundSpikes:
			{
				trapPath = "Traps/TrapGroundSpikes";
				break;
			}
			case Arena.ChallengeTrap.Type.SpikePillar:
			{
				trapPath = "Traps/TrapSpikePillar";
				break;
			}
			case Arena.ChallengeTrap.Type.Blades:
			{
				trapPath = "Traps/TrapBlades";
				break;
			}
			case Arena.ChallengeTrap.Type.FirePit:
			{
				trapPath = "Traps/TrapFirePit";
				break;
			}
			case Arena.ChallengeTrap.Type.DirectionFlameThrower:
			{
				trapPath = "Traps/TrapDirectionalFlameThrower";
				break;
			}
			// Any type not listed above falls back to the ground spikes prefab.
			default:
			{
				trapPath = "Traps/TrapGroundSpikes";
				break;
			}
		}
		return trapPath;
	}

	/// <summary>
	/// The array is also allocated at construction, so HasTrap works before SetupFloorMesh runs.
	/// SetupFloorMesh replaces it with an all-false array.
	/// </summary>
	bool[,] tileOccupied = new bool[TilesX, TilesZ];
}
