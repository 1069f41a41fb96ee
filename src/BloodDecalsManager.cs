/*
 * A singleton that owns one decal system per octree zone, creating each one the first time a decal
 * lands in its zone, and picks blood colours. Callers mark changed systems through
 * AddModifiedDecalSystem under a lock. LateUpdate rebuilds those meshes once per frame and checks
 * up to 100 systems with stored data round-robin, dropping any that are destroyed or whose data
 * clears. It also keeps a fixed ring of reusable DecalJob objects that are handed out and returned
 * with interlocked index updates. CreateDecal does nothing until Setup has run, and OnEnable runs
 * Setup only outside the "LevelEditorPlay" scene and when GameManager.IsBeneath is false.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BloodDecalsManager : MonoBehaviour
{
	private PTTRDecalSystem[] bloodDecalMeshes;

	/// <summary>
	/// Each colour pair is interpolated at random in BloodColour; the first of a pair is also the
	/// fixed colour when randomness is off.
	/// </summary>
	public static Color BloodColour1 = new Color(0.647f, 0f, 0f, 0.936f);

	public static Color BloodColour2 = new Color(0.36f, 0f, 0f, 0.9f);

	public static Color BloodColour1Blue = new Color(0f, 0f, 0.647f, 0.936f);

	public static Color BloodColour2Blue = new Color(0f, 0f, 0.36f, 0.9f);

	public static Color BloodColour1Green = new Color(0f, 0.647f, 0f, 0.936f);

	public static Color BloodColour2Green = new Color(0f, 0.36f, 0f, 0.9f);

	public static Color BloodColour1Orange = new Color(0.874f, 0.451f, 0.035f, 0.936f);

	public static Color BloodColour2Orange = new Color(0.65f, 0.321f, 0f, 0.9f);

	public Vector3 m_DecalProjectorScaleMin = new Vector3(0.05f, 2f, 0.05f);

	public Vector3 m_DecalProjectorScaleMax = new Vector3(0.32f, 2f, 0.32f);

	private static Vector3 vec3Forward = Vector3.forward;

	private static Vector3 vec3Up = Vector3.up;

	private static Vector3 sizeVector = new Vector3(0f, 0f, 2f);

	/// <summary>
	/// Mirrors the size of ModifiedDecalSystems so LateUpdate can skip taking the lock when nothing
	/// changed.
	/// </summary>
	private static int ModifiedDecalSystemsCount = 0;

	public static HashSet<PTTRDecalSystem> ModifiedDecalSystems = new HashSet<PTTRDecalSystem>();

	public static List<PTTRDecalSystem> DecalSystemsWithStoredData = new List<PTTRDecalSystem>();

	/// <summary>
	/// Round-robin cursor kept across frames so the 100-per-frame checks walk the whole list over
	/// time.
	/// </summary>
	private static int DecalSystemsWithStoredDataReadIndex = 0;

	public static Dictionary<int, int> TransformToMeshMap = new Dictionary<int, int>();

	public static BloodDecalsManager Instance;

	public GameObject bloodDecalMeshPrefab;

	public GameObject bloodDecalSytemRendererTemplatePrefab;

	private const int DecalJobPoolSize = 300;

	public static DecalJob[] DecalJobPool = new DecalJob[DecalJobPoolSize];

	/// <summary>
	/// Starts at the full 300 because Setup fills every slot before any job is taken.
	/// </summary>
	private static int DecalJobsInPool = DecalJobPoolSize;

	private static int DecalJobPoolReadIndex = 0;

	private static int DecalJobPoolWriteIndex = 0;

	private static bool HasDecalJobsSetup = false;

	private static object modifiedSystemsLock = new object();

	private bool hasSetup;

	/// <summary>
	/// Any type other than Normal, Blue or Orange falls through to green. Example: Normal with
	/// Random.value 0.5 gives (0.5035, 0, 0, 0.918).
	/// </summary>
	public static Color BloodColour(EntityManager.BloodType bloodType = EntityManager.BloodType.Normal, bool doRandom = true)
	{
		if (!doRandom)
		{
			return bloodType switch
			{
				EntityManager.BloodType.Normal => BloodColour1, 
				EntityManager.BloodType.Blue => BloodColour1Blue, 
				EntityManager.BloodType.Orange => BloodColour1Orange, 
				_ => BloodColour1Green, 
			};
		}
		return bloodType switch
		{
			EntityManager.BloodType.Normal => Color.Lerp(BloodColour1, BloodColour2, Random.value), 
			EntityManager.BloodType.Blue => Color.Lerp(BloodColour1Blue, BloodColour2Blue, Random.value), 
			EntityManager.BloodType.Orange => Color.Lerp(BloodColour1Orange, BloodColour2Orange, Random.value), 
			_ => Color.Lerp(BloodColour1Green, BloodColour2Green, Random.value), 
		};
	}

	private void OnEnable()
	{
		Instance = this;
		// Instance is set even when Setup is skipped, so hasSetup stays false and both CreateDecal
		// overloads return early.
		if (SceneManager.GetActiveScene().name != "LevelEditorPlay" && !GameManager.IsBeneath)
		{
			Setup();
		}
	}

	private void OnDestroy()
	{
		// The static collections outlive this instance, so they are emptied here; the components
		// they hold are destroyed first.
		Instance = null;
		TransformToMeshMap.Clear();
		foreach (PTTRDecalSystem modifiedDecalSystem in ModifiedDecalSystems)
		{
			if (modifiedDecalSystem != null)
			{
				Object.Destroy(modifiedDecalSystem);
			}
		}
		ModifiedDecalSystems.Clear();
		int count = DecalSystemsWithStoredData.Count;
		for (int i = 0; i < count; i++)
		{
			if (DecalSystemsWithStoredData[i] != null)
			{
				Object.Destroy(DecalSystemsWithStoredData[i]);
			}
		}
		DecalSystemsWithStoredData.Clear();
		if (bloodDecalMeshes != null)
		{
			for (int j = 0; j < bloodDecalMeshes.Length; j++)
			{
				if (bloodDecalMeshes[j] != null)
				{
					Object.Destroy(bloodDecalMeshes[j]);
				}
			}
		}
		bloodDecalMeshes = null;
	}

	public void Setup()
	{
		hasSetup = true;
		// Octree setup has to come first because numZones sizes the per-zone array below.
		Octree.Instance.Setup(true);
		// The static flag fills the job pool once per run; later Setup calls keep the existing
		// pool.
		if (!HasDecalJobsSetup)
		{
			HasDecalJobsSetup = true;
			for (int i = 0; i < DecalJobPoolSize; i++)
			{
				DecalJobPool[i] = new DecalJob();
				DecalJobPool[i].fromPool = true;
			}
		}
		// Reset because CreateDecalInSystem overwrites this shared static on every call.
		sizeVector = new Vector3(0f, 0f, 2f);
		bloodDecalMeshes = new PTTRDecalSystem[Octree.numZones];
		TransformToMeshMap.Clear();
		ModifiedDecalSystems.Clear();
		ModifiedDecalSystemsCount = 0;
	}

	private void LateUpdate()
	{
		// The count is read outside the lock; a system marked during this check is handled on the
		// next frame.
		if (ModifiedDecalSystemsCount > 0)
		{
			lock (modifiedSystemsLock)
			{
				foreach (PTTRDecalSystem modifiedDecalSystem in ModifiedDecalSystems)
				{
					modifiedDecalSystem.UpdateMesh();
				}
				ModifiedDecalSystems.Clear();
				ModifiedDecalSystemsCount = 0;
			}
		}
		float time = Time.time;
		int count = DecalSystemsWithStoredData.Count;
		// At most 100 systems are checked per frame, whatever the list length.
		int checkCount = Mathf.Min(100, count);
		for (int i = 0; i < checkCount; i++)
		{
			if (DecalSystemsWithStoredDataReadIndex >= count)
			{
				DecalSystemsWithStoredDataReadIndex = 0;
			}
			PTTRDecalSystem pTTRDecalSystem = DecalSystemsWithStoredData[DecalSystemsWithStoredDataReadIndex];
			if (pTTRDecalSystem == null || pTTRDecalSystem.destroyed || pTTRDecalSystem.ClearMeshData(time))
			{
				// i-- keeps removals from using up the per-frame budget; the cursor still
				// advances, so the element that shifts into this index is visited on a later pass.
				DecalSystemsWithStoredData.RemoveAt(DecalSystemsWithStoredDataReadIndex);
				i--;
				// Stops once the list is empty, so the next iteration cannot index an empty list.
				if (--count == 0)
				{
					break;
				}
			}
			DecalSystemsWithStoredDataReadIndex++;
		}
	}

	private PTTRDecalSystem SetupDecalMeshForOctreeZone(int zoneIndex, Vector3 zonePos)
	{
		int meshIndex = zoneIndex;
		GameObject decalMeshObject = Object.Instantiate(bloodDecalMeshPrefab);
		decalMeshObject.layer = base.gameObject.layer;
		decalMeshObject.transform.parent = base.transform;
		PTTRDecalSystem zoneDecalSystem = decalMeshObject.GetComponent<PTTRDecalSystem>();
		bloodDecalMeshes[meshIndex] = zoneDecalSystem;
		zoneDecalSystem.Setup();
		// Snapping the point to its zone corner and adding half the zone size gives the zone's
		// centre, so the bounds cover exactly that zone.
		zoneDecalSystem.SetBounds(new Bounds(Octree.ZonePositionToWorldPosition(Octree.WorldPositionToZonePosition(zonePos)) + Octree.HalfZoneSize, Octree.ZoneSize));
		zoneDecalSystem.normalOffset = 0.005f;
		return zoneDecalSystem;
	}

	public static void CreateDecal(Vector3 point, Vector3 normal, Collider otherCollider, Color colour, float size = -1f)
	{
		// Requires Instance to exist; before Setup the call returns without doing anything.
		if (!Instance.hasSetup)
		{
			return;
		}
		int zoneIndex = Octree.WorldPositionToZoneIndex(point);
		// Points outside the octree give an out-of-range index and are dropped.
		if (zoneIndex >= 0 && zoneIndex < Octree.numZones)
		{
			PTTRDecalSystem zoneDecalSystem = Instance.bloodDecalMeshes[zoneIndex];
			if (zoneDecalSystem == null)
			{
				zoneDecalSystem = Instance.SetupDecalMeshForOctreeZone(zoneIndex, point);
			}
			// When a zone's system is full, the decal is dropped without notice.
			if (!zoneDecalSystem.atCapacity)
			{
				CreateDecalInSystem(Instance.bloodDecalMeshes[zoneIndex], point, normal, otherCollider.transform, colour, size);
			}
		}
	}

	/// <summary>
	/// This overload passes the caller's tangent and full size vector straight through, without the
	/// random size and spin of CreateDecalInSystem.
	/// </summary>
	public static void CreateDecal(Vector3 point, Vector3 normal, Vector3 tangent, Collider otherCollider, Color colour, Vector3 size)
	{
		if (!Instance.hasSetup)
		{
			return;
		}
		int zoneIndex = Octree.WorldPositionToZoneIndex(point);
		if (zoneIndex >= 0 && zoneIndex < Octree.numZones)
		{
			PTTRDecalSystem zoneDecalSystem = Instance.bloodDecalMeshes[zoneIndex];
			if (zoneDecalSystem == null)
			{
				zoneDecalSystem = Instance.SetupDecalMeshForOctreeZone(zoneIndex, point);
			}
			if (!zoneDecalSystem.atCapacity)
			{
				zoneDecalSystem.CreateDecal(otherCollider.transform, point, normal, tangent, size, colour);
			}
		}
	}

	/// <summary>
	/// Of the two candidate tangents from PrideTor, the longer one is kept. The tangent is then
	/// spun by a random angle about the normal, so neighbouring decals do not line up.
	/// </summary>
	public static void CreateDecalInSystem(PTTRDecalSystem decalSystem, Vector3 point, Vector3 normal, Transform hitTransform, Color colour, float size = -1f)
	{
		normal.Normalize();
		Vector3 tangent = default(Vector3);
		Vector3 upTangent = default(Vector3);
		PrideTor.CrossProductForwardWithV(ref tangent, normal);
		PrideTor.CrossProductUpWithV(ref upTangent, normal);
		if (tangent.sqrMagnitude < upTangent.sqrMagnitude)
		{
			tangent.x = upTangent.x;
			tangent.y = upTangent.y;
			tangent.z = upTangent.z;
		}
		// A size of 0 or less picks a random width between the min and max x scales (0.05 to 0.32)
		// and halves it into all three components; a width of 0.2 gives (0.1, 0.1, 0.1),
		// overwriting the initial z of 2.
		if (size <= 0f)
		{
			float width = Random.Range(Instance.m_DecalProjectorScaleMin.x, Instance.m_DecalProjectorScaleMax.x);
			sizeVector.y = (sizeVector.x = width * 0.5f);
			sizeVector.z = sizeVector.x;
		}
		else
		{
			sizeVector.y = (sizeVector.x = size * 0.5f);
			sizeVector.z = sizeVector.x;
		}
		tangent = Quaternion.AngleAxis(Random.Range(0f, 360f), normal) * tangent;
		decalSystem.CreateDecal(hitTransform, point, normal, tangent, sizeVector, colour);
	}

	/// <summary>
	/// The set stops duplicates, so marking the same system many times in a frame queues one mesh
	/// rebuild.
	/// </summary>
	public static void AddModifiedDecalSystem(PTTRDecalSystem decalSystem)
	{
		lock (modifiedSystemsLock)
		{
			if (!ModifiedDecalSystems.Contains(decalSystem))
			{
				ModifiedDecalSystems.Add(decalSystem);
				ModifiedDecalSystemsCount++;
			}
		}
	}

	/// <summary>
	/// Claims the slot at the read index only if no other thread moved the index first, and retries
	/// otherwise; the index wraps from 299 to 0. When the count reaches zero, it returns a new job
	/// marked fromPool = false.
	/// </summary>
	public static DecalJob GetJobFromPool()
	{
		while (DecalJobsInPool > 0)
		{
			int decalJobPoolReadIndex = DecalJobPoolReadIndex;
			int nextIndex = (decalJobPoolReadIndex + 1) % DecalJobPoolSize;
			int previousIndex = Interlocked.CompareExchange(ref DecalJobPoolReadIndex, nextIndex, decalJobPoolReadIndex);
			if (previousIndex == decalJobPoolReadIndex)
			{
				DecalJob result = DecalJobPool[previousIndex];
				Interlocked.Decrement(ref DecalJobsInPool);
				return result;
			}
		}
		return new DecalJob
		{
			fromPool = false
		};
	}

	/// <summary>
	/// Claims a write slot with the same compare-exchange retry, stores the job, and only then
	/// raises the count, so a reader cannot take the slot before it is filled.
	/// </summary>
	public static void AddJobToPool(DecalJob job)
	{
		int writeIndex;
		while (true)
		{
			writeIndex = DecalJobPoolWriteIndex;
			int nextIndex = (writeIndex + 1) % DecalJobPoolSize;
			if (Interlocked.CompareExchange(ref DecalJobPoolWriteIndex, nextIndex, writeIndex) == writeIndex)
			{
				break;
			}
		}
		DecalJobPool[writeIndex] = job;
		Interlocked.Increment(ref DecalJobsInPool);
	}
}
