/*
 * Splits space into a grid of zones, each 8 by 4 by 8 units, starting at this object's position
 * floored to whole units. Setup copies the inspector counts and the origin into static fields,
 * which the static conversion methods then share. Setup must therefore run before any conversion;
 * Awake calls it once. The conversions move between world positions, zone coordinates and one flat
 * zone index.
 */
using UnityEngine;

public class Octree : MonoBehaviour
{
	public const int zoneSizeXZ = 8;
	public const int zoneSizeY = 4;

	public int numZonesX = 5;
	public int numZonesY = 3;
	public int numZonesZ = 5;

	public static int NumZonesX = 5;
	public static int NumZonesY = 3;
	public static int NumZonesZ = 5;
	private static int numZonesYZ = 0;
	[System.NonSerialized]
	public static int numZones = 0;

	public static Vector3 ZoneSize = new Vector3();
	public static Vector3 HalfZoneSize = new Vector3();

	private static int octreeWorldPositionX;
	private static int octreeWorldPositionY;
	private static int octreeWorldPositionZ;

	private static Octree _instance = null;
	public static Octree Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<Octree>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;

		Setup();
	}

	private bool HasSetup;
	void OnDestroy()
	{
		_instance = null;
	}

	public void Setup(bool force = false)
	{
		// Later calls do nothing unless force is true, which is needed to pick up changed counts
		// or a moved transform.
		if(!force && HasSetup)
		{
			return;
		}
		HasSetup = true;

		numZonesYZ = numZonesY * numZonesZ;
		numZones = numZonesX * numZonesYZ;
		NumZonesX = numZonesX;
		NumZonesY = numZonesY;
		NumZonesZ = numZonesZ;

		octreeWorldPositionX = Mathf.FloorToInt(transform.position.x);
		octreeWorldPositionY = Mathf.FloorToInt(transform.position.y);
		octreeWorldPositionZ = Mathf.FloorToInt(transform.position.z);

		HalfZoneSize.x = zoneSizeXZ * 0.5f;
		HalfZoneSize.y = zoneSizeY * 0.5f;
		HalfZoneSize.z = zoneSizeXZ * 0.5f;
		ZoneSize.x = 8.0f;
		ZoneSize.y = 4.0f;
		ZoneSize.z = 8.0f;
	}

	public static int ZonePositionToIndex(int zoneX, int zoneY, int zoneZ)
	{
		// Zones are laid out x-major, then y, then z. With 5×3×5 zones, zone (1,2,3) gives 1*15 +
		// 2*5 + 3 = 28.
		return zoneX * numZonesYZ + zoneY * NumZonesZ + zoneZ;
	}

	public static int WorldPositionToZoneIndex(Vector3 worldPosition)
	{
		// The arithmetic right shifts by 3 and 2 divide by 8 and 4, rounding toward negative
		// infinity. With the origin at zero, the world point (17.5, 5, 3) maps to zone (2,1,0),
		// which is index 35 in a 5×3×5 grid. Nothing is clamped, so points outside the grid give
		// negative or out-of-range indices.
		int zoneX = (Mathf.FloorToInt(worldPosition.x) - octreeWorldPositionX) >> 3;
		int zoneY = (Mathf.FloorToInt(worldPosition.y) - octreeWorldPositionY) >> 2;
		int zoneZ = (Mathf.FloorToInt(worldPosition.z) - octreeWorldPositionZ) >> 3;

		return ZonePositionToIndex(zoneX, zoneY, zoneZ);
	}

	public static Vector3 WorldPositionToZonePosition(Vector3 worldPosition)
	{
		return new Vector3(
			(Mathf.FloorToInt(worldPosition.x) - octreeWorldPositionX) >> 3,
			(Mathf.FloorToInt(worldPosition.y) - octreeWorldPositionY) >> 2,
			(Mathf.FloorToInt(worldPosition.z) - octreeWorldPositionZ) >> 3);
	}

	public static Vector3 ZonePositionToWorldPosition(Vector3 zonePosition)
	{
		// Returns the zone's minimum corner, not its centre; HalfZoneSize would be added to reach
		// the centre.
		return new Vector3(
			zonePosition.x * zoneSizeXZ + octreeWorldPositionX,
			zonePosition.y * zoneSizeY + octreeWorldPositionY,
			zonePosition.z * zoneSizeXZ + octreeWorldPositionZ);
	}


	void OnDrawGizmosSelected()
	{
		Vector3 test = new Vector3(8, 4, 8);

		Vector3 halfTest = new Vector3(4, 2, 4);

		Vector3 forwardVector = Vector3.forward * 8;
		Vector3 upVector = Vector3.up * 4;
		Vector3 rightVector = Vector3.right * 8;

		for(int x = 0; x < numZonesX; x++)
		{
			for(int y = 0; y < numZonesY; y++)
			{
				for(int z = 0; z < numZonesZ; z++)
				{
					// Each cube is drawn centred half a zone in from its corner, using the current
					// inspector counts rather than the static copies.
					Gizmos.DrawWireCube(transform.position + (halfTest + (forwardVector * z) + (upVector * y) + (rightVector * x)), test);
				}
			}
		}
	}
}
