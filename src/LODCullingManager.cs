/*
 * Wraps Unity CullingGroup with fixed pools of bounding spheres in static state shared by the
 * whole program. Objects register a position, radius and callback, get a slot index back, and are
 * called with visibility and distance band whenever these change. OnEnable creates the enemy group
 * with 400 slots, the main camera as reference and EnemyLODDistances as bands, and sets Active.
 * OnDestroy disposes the groups, drops the arrays and clears Active. Light registration mirrors
 * the enemy calls on a separate 200-slot pool.
 */
using UnityEngine;

public class LODCullingManager : MonoBehaviour
{
	private const int MaxSpheres = 400;
	private const int LightsMaxSpheres = 200;
	/// <summary>
	/// Band boundaries: band 0 is under 4 units, band 6 is beyond 140. An object 30 units away is
	/// in band 3 (20 to 40).
	/// </summary>
	public static readonly float[] EnemyLODDistances = new float[] { 4f, 12.5f, 20f, 40f, 90f, 140f };
	private static int NumSpheres = 0;
	public static readonly float[] LightsLODDistances = new float[] { 15f, 30f, 60f };
	private static int LightsNumSpheres = 0;
	/// <summary>
	/// True from OnEnable until OnDestroy; DeregisterLODObject checks it so a late call after
	/// teardown leaves the cleared arrays alone.
	/// </summary>
	public static bool Active = false;

	public delegate void StateChangedCallback(bool isVisible, int distanceLayer);
	private Camera cullingCamera;

	private static CullingGroup LODCullingGroup;
	/// <summary>
	/// The CullingGroup keeps a reference to this array, so writing a sphere's position here moves
	/// it without calling SetBoundingSpheres again.
	/// </summary>
	public static BoundingSphere[] BoundingSpheres;
	private static bool[] UsedSpheres;
	private static StateChangedCallback[] Callbacks;
	private static CullingGroup LightsLODCullingGroup;
	public static BoundingSphere[] LightsBoundingSpheres;
	private static bool[] LightsUsedSpheres;
	private static StateChangedCallback[] LightsCallbacks;

	private void OnEnable()
	{
		this.cullingCamera = Camera.main;
		LODCullingManager.LODCullingGroup = new CullingGroup();
		LODCullingManager.UsedSpheres = new bool[LODCullingManager.MaxSpheres];
		LODCullingManager.BoundingSpheres = new BoundingSphere[LODCullingManager.MaxSpheres];
		LODCullingManager.Callbacks = new StateChangedCallback[LODCullingManager.MaxSpheres];
		for (int i = 0; i < LODCullingManager.MaxSpheres; i++)
		{
			LODCullingManager.BoundingSpheres[i] = default(BoundingSphere);
			LODCullingManager.UsedSpheres[i] = false;
		}
		LODCullingManager.NumSpheres = 0;
		LODCullingManager.LODCullingGroup.SetBoundingSpheres(LODCullingManager.BoundingSpheres);
		LODCullingManager.LODCullingGroup.SetBoundingSphereCount(1);
		LODCullingManager.LODCullingGroup.SetBoundingDistances(LODCullingManager.EnemyLODDistances);
		// Distance bands are measured from the camera's transform.
		LODCullingManager.LODCullingGroup.SetDistanceReferencePoint(this.cullingCamera.transform);
		LODCullingManager.LODCullingGroup.targetCamera = this.cullingCamera;
		LODCullingManager.LODCullingGroup.onStateChanged = CullingGroupStateChanged;
		LODCullingManager.Active = true;
	}

	private void OnDestroy()
	{
		if (LODCullingManager.LODCullingGroup != null)
		{
			LODCullingManager.LODCullingGroup.Dispose();
			LODCullingManager.LODCullingGroup = null;
		}
		if (LODCullingManager.LightsLODCullingGroup != null)
		{
			LODCullingManager.LightsLODCullingGroup.Dispose();
			LODCullingManager.LightsLODCullingGroup = null;
		}
		if (LODCullingManager.Callbacks != null)
		{
			for (int i = 0; i < LODCullingManager.Callbacks.Length; i++)
			{
				LODCullingManager.Callbacks[i] = null;
			}
		}
		LODCullingManager.LightsCallbacks = null;
		if (LODCullingManager.LightsCallbacks != null)
		{
			for (int i = 0; i < LODCullingManager.LightsCallbacks.Length; i++)
			{
				LODCullingManager.LightsCallbacks[i] = null;
			}
		}
		LODCullingManager.LightsCallbacks = null;
		LODCullingManager.BoundingSpheres = null;
		LODCullingManager.LightsBoundingSpheres = null;
		LODCullingManager.UsedSpheres = null;
		LODCullingManager.LightsUsedSpheres = null;
		LODCullingManager.Active = false;
	}

	/// <summary>
	/// Calls the slot's callback with the group's current state, since onStateChanged reports only
	/// changes. Indexes of unused slots are ignored.
	/// </summary>
	public static void ForceUpdateSphere(int sphereIndex)
	{
		if (LODCullingManager.UsedSpheres[sphereIndex])
		{
			StateChangedCallback callback = LODCullingManager.Callbacks[sphereIndex];
			if (callback != null)
			{
				bool isVisible = LODCullingManager.LODCullingGroup.IsVisible(sphereIndex);
				int distance = LODCullingManager.LODCullingGroup.GetDistance(sphereIndex);
				callback(isVisible, distance);
			}
		}
	}

	/// <summary>
	/// Takes the first free slot, so freed slots are reused. Example: with slots 0-2 in use, the
	/// next object gets 3 and the group count becomes 4, limiting CullingGroup to the first 4
	/// entries. Returns -1 before OnEnable, and -1 with an error log when all 400 slots are taken.
	/// </summary>
	public static int RegisterLODObject(Vector3 position, float radius, StateChangedCallback callback)
	{
		if (LODCullingManager.UsedSpheres != null)
		{
			for (int i = 0; i < LODCullingManager.MaxSpheres; i++)
			{
				if (!LODCullingManager.UsedSpheres[i])
				{
					LODCullingManager.UsedSpheres[i] = true;
					LODCullingManager.BoundingSpheres[i].position = position;
					LODCullingManager.BoundingSpheres[i].radius = radius;
					LODCullingManager.Callbacks[i] = callback;
					LODCullingManager.NumSpheres++;
					LODCullingManager.LODCullingGroup.SetBoundingSphereCount(Mathf.Min(LODCullingManager.NumSpheres, LODCullingManager.MaxSpheres));
					return i;
				}
			}
			Debug.LogError("YOU RAN OUT OF BOUNDING SPHERES!");
		}
		return -1;
	}

	/// <summary>
	/// Frees the slot for reuse and stops its callback.
	/// </summary>
	public static void DeregisterLODObject(int index)
	{
		if (LODCullingManager.Active)
		{
			LODCullingManager.UsedSpheres[index] = false;
			LODCullingManager.Callbacks[index] = null;
		}
	}

	/// <summary>
	/// Receives CullingGroup events; currentDistance is the band index, not a length in units.
	/// </summary>
	public void CullingGroupStateChanged(CullingGroupEvent sphere)
	{
		StateChangedCallback callback = LODCullingManager.Callbacks[sphere.index];
		if (callback != null)
		{
			callback(sphere.isVisible, sphere.currentDistance);
		}
	}

	/// <summary>
	/// Same first-free-slot scheme as RegisterLODObject, on the 200-slot light pool.
	/// </summary>
	public static int RegisterLightObject(Vector3 position, float radius, StateChangedCallback callback)
	{
		for (int i = 0; i < LODCullingManager.LightsMaxSpheres; i++)
		{
			if (!LODCullingManager.LightsUsedSpheres[i])
			{
				LODCullingManager.LightsUsedSpheres[i] = true;
				LODCullingManager.LightsBoundingSpheres[i].position = position;
				LODCullingManager.LightsBoundingSpheres[i].radius = radius;
				LODCullingManager.LightsCallbacks[i] = callback;
				LODCullingManager.LightsNumSpheres++;
				LODCullingManager.LightsLODCullingGroup.SetBoundingSphereCount(Mathf.Min(LODCullingManager.LightsNumSpheres, LODCullingManager.LightsMaxSpheres));
				return i;
			}
		}
		return -1;
	}

	public static void DeregisterLightObject(int index)
	{
		LODCullingManager.LightsUsedSpheres[index] = false;
		LODCullingManager.LightsCallbacks[index] = null;
	}

	public void LightsCullingGroupStateChanged(CullingGroupEvent sphere)
	{
		StateChangedCallback callback = LODCullingManager.LightsCallbacks[sphere.index];
		if (callback != null)
		{
			callback(sphere.isVisible, sphere.currentDistance);
		}
	}
}
