/*
 * Turns a generated set of modules into a playable level: it builds and prunes the A* navmesh,
 * then places the exit, a chest, the pursuer portal, weapons and shop stock on it.
 * GeneratePathfindingGraph swaps each module's pre-pathfinding objects in for the scan, cuts small
 * disconnected regions through GraphNode passes, then destroys those objects. The passes share the
 * areaSizes and largestPathAreaSize state. Placement draws every choice from levelRNG and moves
 * points with GetNearestWalkablePoint, so results depend on the order of RNG draws. In
 * multiplayer, chest and portal placements go to the other peers, whose CreateSacrificialChest and
 * CreatePursuerPortal rebuild them from bytes.
 */
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;

public partial class ModuleLevelGenerator : MonoBehaviour
{

	#region Methods

	/// <summary>
	/// Coroutine that builds the navmesh and leaves only the wanted walkable regions.
	/// Pathfinding-only geometry is enabled before ScanAsync and destroyed only after the graph is
	/// final, so the scan sees it but play does not. The node passes need the scan and tile cutting
	/// to be done first. FloodFill must follow them so area numbers match the pruned graph.
	/// </summary>
	IEnumerator GeneratePathfindingGraph()
	{
		DateTime timeStart;

		timeStart = DateTime.UtcNow;
		// Every pass below works on graph 0 as a RecastGraph.
		RecastGraph recastGraph = (AstarPath.active.graphs[0] as RecastGraph);
		// For this one area and room pair, a smaller agent radius and cell size give a finer
		// navmesh that reaches narrower gaps. They are set before the scan so it uses them.
		if (Beneath.CurrentArea == 4 && Beneath.CurrentTricksterRoom == 2)
		{
			recastGraph.characterRadius = 0.2f;
			recastGraph.cellSize = 0.2f;
		}
		// For the scan, postPathfindingOnly objects are hidden and prePathfindingOnly ones shown,
		// in every level's scene modules and then in the corridor modules.
		for (int i = 0; i < level.numLevels; i++)
		{
			int j = sceneModules[i].Length;
			for (int k = 0; k < j; k++)
			{
				ObjectUtils.DeactivateGameobjects(sceneModules[i][k].postPathfindingOnly);
				ObjectUtils.ActivateGameobjects(sceneModules[i][k].prePathfindingOnly);
			}
		}
		int numCorridorModules = corridorModules.Count;
		for (int l = 0; l < numCorridorModules; l++)
		{
			ObjectUtils.DeactivateGameobjects(corridorModules[l].postPathfindingOnly);
			ObjectUtils.ActivateGameobjects(corridorModules[l].prePathfindingOnly);
		}
		AstarPath.active.ScanAsync();
		yield return null;        //NECESSARY FOR PATHFIND GRAPH TO INIT CORRECTLY
		// Waits a frame at a time until the asynchronous scan reports done.
		while (AstarPath.active.isScanning)
		{
			yield return null;
		}

		//if the pathfind grid scanning was recently completed, extra frames are often required for these two lines to actually clear memory/report it correctly
		if (AstarPath.AsyncScanProgress > 0.8f)
		{
			yield return null;
			yield return null;
			yield return null;
			yield return null;
		}

		Debug.Log("SCAN: " + ((float)((DateTime.UtcNow - timeStart).TotalSeconds)).ToString());

		TileHandlerHelper tileHandlerHelper = AstarPath.active.GetComponent<TileHandlerHelper>();
		tileHandlerHelper.updateInterval = -1;      //set so that it manually updates the tiles at specific times
		tileHandlerHelper.enabled = true;
		yield return null;

		timeStart = DateTime.UtcNow;
		// Cleared before the forced update so a later placement that sets it again (PlaceProps
		// does) marks another cutting pass as needed.
		RequiresNavmeshUpdate = false;
		tileHandlerHelper.ForceUpdate();
		AstarPath.active.FlushWorkItems();  //begin tile cutting here
		Debug.Log("TILE CUT: " + ((float)((DateTime.UtcNow - timeStart).TotalSeconds)).ToString());

		// Area 4 keeps every region, and no counting or pruning runs there. The three passes must
		// run in this order: SetNonWalkableNodes reads the areaSizes and largestPathAreaSize that
		// FindAreas fills. Each pass indexes areaSizes by node.Area, so every area must have been
		// counted first.
		if (Beneath.CurrentArea != 4)
		{
			recastGraph.GetNodes(FindAreas);    //find largest area
			Debug.Log("LARGEST AREA SIZE: " + largestPathAreaSize.ToString());
			recastGraph.GetNodes(SetNonWalkableNodes);
			recastGraph.GetNodes(SetShopToNonNav);
		}

		// The update covers the whole forced bounds with updatePhysics off, so colliders are not
		// rechecked and the walkability set by the passes is kept. FlushGraphUpdates applies it
		// now rather than later.
		GraphUpdateObject updateObject = new GraphUpdateObject(recastGraph.forcedBounds);
		updateObject.updatePhysics = false;
		AstarPath.active.UpdateGraphs(updateObject);
		AstarPath.active.FlushGraphUpdates();     //finalize changes to graph
		// Recomputes connected areas now that pruned nodes are unwalkable.
		AstarPath.active.FloodFill();

		// Swaps back: prePathfindingOnly objects are destroyed, not just hidden, and
		// postPathfindingOnly objects are shown, for the same module sets as before.
		for (int i = 0; i < level.numLevels; i++)
		{
			int j = sceneModules[i].Length;
			for (int k = 0; k < j; k++)
			{
				ObjectUtils.DestroyGameobjects(sceneModules[i][k].prePathfindingOnly);
				ObjectUtils.ActivateGameobjects(sceneModules[i][k].postPathfindingOnly);
			}
		}
		int numCorridorModules1 = corridorModules.Count;
		for (int l = 0; l < numCorridorModules1; l++)
		{
			ObjectUtils.DestroyGameobjects(corridorModules[l].prePathfindingOnly);
			ObjectUtils.ActivateGameobjects(corridorModules[l].postPathfindingOnly);
		}

		Level.GetLowestNavMeshHeight(true);
		SetChallengeGatesToInitialState();		//loads initial object states based on generation RNG

		yield break;
	}

	/// <summary>
	/// ContextMenu lets this be run from the component's menu in the Unity inspector.
	/// </summary>
	[ContextMenu("UpdatePathCutting")]
	public void UpdatePathCutting()
	{
		UpdatePathTileCut();
	}

	/// <summary>
	/// Redoes tile cutting and region pruning after the level changes, working through the static
	/// Instance. Unlike GeneratePathfindingGraph, it runs in every area and keeps any region of at
	/// least MinWalkableAreaSize nodes rather than only the largest. It also only queues the graph
	/// update, with no flush or FloodFill, so the change lands when A* next processes updates.
	/// </summary>
	public static void UpdatePathTileCut()
	{
		RequiresNavmeshUpdate = false;
		AstarPath.active.GetComponent<TileHandlerHelper>().ForceUpdate();
		AstarPath.active.FlushWorkItems();  //begin tile cutting here

		RecastGraph recastGraph = (AstarPath.active.graphs[0] as RecastGraph);
		recastGraph.GetNodes(Instance.FindAreas);    //find largest area

		recastGraph.GetNodes(Instance.SetNonWalkableNodesMultipleLargeAreas);
		recastGraph.GetNodes(Instance.SetShopToNonNav);
        GraphUpdateObject updateObject = new GraphUpdateObject(recastGraph.forcedBounds);
        updateObject.updatePhysics = false;
        AstarPath.active.UpdateGraphs(updateObject);
	}

	/// <summary>
	/// Counts nodes per area in areaSizes and tracks the biggest count in largestPathAreaSize. The
	/// first node of an area stores 1 without touching the maximum; later nodes add one and may
	/// raise it. An area of 3 nodes goes 1, 2, 3 and can lift the maximum to 2 then 3, while a
	/// one-node area never sets it. Returns true for every node.
	/// </summary>
	private bool FindAreas(GraphNode node)
	{
		if (!areaSizes.ContainsKey(node.Area))
		{
			areaSizes[node.Area] = 1;
		}
		else
		{
			int value = areaSizes[node.Area] + 1;
			if (value > largestPathAreaSize) largestPathAreaSize = value;
			areaSizes[node.Area] = value;
		}
		return true;
	}

	/// <summary>
	/// Makes a node unwalkable, with area 0 and tag 2, when its area is too small. In area 5 the
	/// bar is MinFirAreaNavSize. Elsewhere an area survives only within one node of the largest:
	/// with largestPathAreaSize 500, an area of 499 stays (499 &lt; 499 is false) and one of 498
	/// goes.
	/// </summary>
	private bool SetNonWalkableNodes(GraphNode node)
	{
		if (Beneath.CurrentArea == 5)
		{
			if (areaSizes[node.Area] < MinFirAreaNavSize)
			{
				node.Walkable = false;
				node.Area = 0;
				node.Tag = 2;
			}

			return true;
		}

		if (areaSizes[node.Area] < largestPathAreaSize - (1))
		{
			node.Walkable = false;
			node.Area = 0;
			node.Tag = 2;       //make it unwalkable for player and keep onNavmesh false
		}
		return true;
	}

	/// <summary>
	/// Same node edit as SetNonWalkableNodes, but outside area 5 the bar is the fixed
	/// MinWalkableAreaSize, so several large regions can stay walkable at once.
	/// </summary>
	private bool SetNonWalkableNodesMultipleLargeAreas(GraphNode node)
	{
		if (Beneath.CurrentArea == 5)
		{
			if (areaSizes[node.Area] < MinFirAreaNavSize)
			{
				node.Walkable = false;
				node.Area = 0;
				node.Tag = 2;
			}

			return true;
		}

		if (areaSizes[node.Area] < MinWalkableAreaSize)
		{
			node.Walkable = false;
			node.Area = 0;
			node.Tag = 2;       //make it unwalkable for player and keep onNavmesh false
		}
		return true;
	}


	/// <summary>
	/// Only in area 5 level 0, removes the region under the shop. It finds the point
	/// GetNearestWalkablePoint returns for ShopPosition. If that point is within a squared XZ
	/// distance of 50 (about 7.07 units) and its area is not uint.MaxValue, every node in that area
	/// is made unwalkable. The nearest-point query runs again for each node visited.
	/// </summary>
	private bool SetShopToNonNav(GraphNode node)
	{
		if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0)
		{
			uint area;
			Vector3 pos = GetNearestWalkablePoint(Beneath.ShopPosition, out area);
			if (PrideTor.DistanceXZSqr(pos, Beneath.ShopPosition) < 50)
			{
				if (area != uint.MaxValue)
				{
					if (node.Area == area)
					{
						node.Walkable = false;
						node.Area = 0;
						node.Tag = 2;
					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Links portal culling rooms whose portals coincide. All room bounds are updated before any
	/// portal is tested. Then, for each portal of each room, every other room with a portal less
	/// than 1 unit away is added to that portal's connectedRooms. With a threshold of 1, the
	/// squared and plain distance cut-offs are the same.
	/// </summary>
	private void FindPortalConnections()
	{
		float sqrtRoomDist = 1f;
		PortalCullingRoom[] rooms = FindObjectsOfType<PortalCullingRoom>();
		int numRooms = rooms.Length;
		for (int i = 0; i < numRooms; i++)
		{
			rooms[i].UpdateBounds();
		}
		for (int i = 0; i < numRooms; i++)
		{
			int numPortals = rooms[i].portals.Count;
			for (int p = 0; p < numPortals; p++)
			{
				rooms[i].portals[p].UpdateBounds();
				for (int j = 0; j < numRooms; j++)
				{
					if (j == i) continue;

					bool roomFound = false;
					int numPortal2 = rooms[j].portals.Count;
					for (int p2 = 0; p2 < numPortal2; p2++)
					{
						if (Vector3.SqrMagnitude(rooms[j].portals[p2].thisTransform.position - rooms[i].portals[p].thisTransform.position) < sqrtRoomDist)
						{
							roomFound = true;
							break;
						}
					}

					if (roomFound)
					{
						rooms[i].portals[p].connectedRooms.Add(rooms[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that places the level exit at level.exitPosition, then checks for a path from
	/// level.startPosition. Does nothing when textExit is unset.
	/// </summary>
	private IEnumerator PlaceTestExit()
	{
		if (textExit == null)
		{
			yield break;
		}

		Vector3 pos = level.exitPosition;
		GameObject exit = textExit;
		// The invisible exit is used during a transition in area 3 and on level 0 of areas 3 and
		// 5.
		if ((Beneath.InTransition && Beneath.CurrentArea == 3) || (Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 0) || (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0))
		{
			exit = invisibleExit;
		}
		// Outside a transition, area 5 level 0 raises the exit 4 units.
		if (!Beneath.InTransition)
		{
			if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0)
			{
				pos.y += 4;
			}
		}

		BeneathLevelExit exitComponent = Instantiate(exit, pos, Quaternion.identity).GetComponentInChildren<BeneathLevelExit>();

		// Area 3 level 0 also loads the exit door through Addressables, 5 units above the exit. It
		// waits a frame at a time until the load is done, then links the door's ISLPortal to the
		// exit just made.
		if (!Beneath.InTransition && Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 0)
		{
			AsyncOperationHandle<GameObject> op = Addressables.InstantiateAsync(useModuleCollection.exitDoorRef, pos + Vector3.up * 5, Quaternion.identity);
			while (op.IsValid() && !op.IsDone)
			{
					yield return null;
			}

			islPortal = op.Result.GetComponent<ISLPortal>();
			islPortal.exitComponent = exitComponent;
		}
		else if (Beneath.InTransition && Beneath.CurrentArea == 5)
		{
			BossDoorTrigger bossDoorTrigger = FindObjectOfType<BossDoorTrigger>();
			if (bossDoorTrigger)
			{
				exitComponent.Hide();
				exitComponent.gameObject.SetActive(false);
				bossDoorTrigger.exit = exitComponent;
			}
		}

		// WaitForPath blocks until the path is computed, so this check finishes in the same frame.
		// A failure is only logged and the exit stays.
		ABPath path = ABPath.Construct(level.startPosition, pos);
		AstarPath.StartPath(path);
		AstarPath.WaitForPath(path);
		if (path.error)
		{
			Debug.Log("Path to Exit failed.");
		}

		yield break;
	}

	/// <summary>
	/// Places the single sacrificial chest (except in areas 4 and 5) and the pursuer portal. It
	/// samples random points in module bounds and tests the navmesh around each one, then flags
	/// that tile cutting must be redone.
	/// </summary>
	private void PlaceProps()
	{
		int failsafe = 0;
		if (Beneath.CurrentArea != 4 && Beneath.CurrentArea != 5)
		{
			int success = 0;
			while (true)
			{
				// When the level has a boss room, the last module in progress order is left out of
				// the draw.
				int moduleIndex = levelRNG.Range(0, Beneath.CurrentLevelHasBossRoom() ? sceneModulesProgressOrder.Count - 1 : sceneModulesProgressOrder.Count);
				Module module = sceneModulesProgressOrder[moduleIndex];
				if (!module.isStartingRoom && !module.isShop && !module.isBossRoom)
				{
					BoxCollider boxCollider = module.GetComponent<BoxCollider>();
					// Random point inside the module's box, starting 3 units above its floor, then
					// moved by GetNearestWalkablePoint.
					Vector3 pos = new Vector3(levelRNG.Range(boxCollider.bounds.min.x, boxCollider.bounds.max.x), levelRNG.Range(boxCollider.bounds.min.y + 3, boxCollider.bounds.max.y), levelRNG.Range(boxCollider.bounds.min.z, boxCollider.bounds.max.z));
					uint area;
					Quaternion rotation = Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0);
					Vector3 dirRight = rotation * Vector3.right;
					Vector3 dirForward = rotation * Vector3.forward;
					pos = GetNearestWalkablePoint(pos, out area);
					// Eight probes along a random heading: outer ones 1.75 to each side and 2
					// ahead and behind, inner ones at half those offsets.
					Vector3 right = GetNearestWalkablePoint(pos + dirRight * 1.75f, out area);
					Vector3 left = GetNearestWalkablePoint(pos - dirRight * 1.75f, out area);
					Vector3 forward = GetNearestWalkablePoint(pos + dirForward * 2, out area);
					Vector3 backward = GetNearestWalkablePoint(pos - dirForward * 2, out area);
					Vector3 innerRight = GetNearestWalkablePoint(pos + dirRight * 0.875f, out area);
					Vector3 innerLeft = GetNearestWalkablePoint(pos - dirRight * 0.875f, out area);
					Vector3 innerForward = GetNearestWalkablePoint(pos + dirForward * 1, out area);
					Vector3 innerBackward = GetNearestWalkablePoint(pos - dirForward * 1, out area);
					// The candidate passes only when each pair of opposite probes keeps its
					// nominal spacing at about the same height. Outer pairs must be 3.5 and 4
					// apart within 0.2, inner pairs 1.75 and 2 within 0.15, and heights must match
					// within 0.2. Right and left probes 3.3 apart give |3.3 - 3.5| = 0.2, which is
					// not below 0.2, so the candidate is rejected.
					if (Mathf.Abs(right.y - left.y) < 0.2f && Mathf.Abs(PrideTor.Distance(right, left) - 3.5f) < 0.2f && Mathf.Abs(forward.y - backward.y) < 0.2f && Mathf.Abs(PrideTor.Distance(forward, backward) - 4f) < 0.2f &&
						Mathf.Abs(innerRight.y - innerLeft.y) < 0.2f && Mathf.Abs(PrideTor.Distance(innerRight, innerLeft) - 1.75f) < 0.15f && Mathf.Abs(innerForward.y - innerBackward.y) < 0.2f && Mathf.Abs(PrideTor.Distance(innerForward, innerBackward) - 2f) < 0.15f)
					{
						RaycastHit hit;
						// Drops the point onto static geometry with a 6-unit downward cast from
						// 1.5 above it. With no hit, the point is kept.
						if (Physics.Raycast(pos + Vector3.up * 1.5f, PrideTor.Vector3Down, out hit, 6, LayerManager.StaticDefaultMask))
						{
							pos = hit.point;
						}
						sacrificialChestInstance = UnityEngine.Object.Instantiate(sacrificialChest, pos, rotation, null);
						// Other peers get the position and rotation and build the chest in
						// CreateSacrificialChest.
						if (NetworkManager.IsMultiplayer)
						{
							NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.PosRotByteArray(pos, rotation, PTTRNet.MessageTypeBeneathCreateChest), PTTRNet.MessageTypeBeneathCreateChest);
						}
						success++;
						// One success ends the loop, so at most one chest is placed.
						if (success >= 1)
						{

							break;
						}
					}
					// Only candidates in an eligible module count toward the 1000-try cap. After
					// 1000 rejected candidates, no chest is placed.
					failsafe++;
					if (failsafe >= 1000)
					{
						break;
					}
				}
			}
		}
		//Pursuer Portal

		int portalPosModIndex = Mathf.FloorToInt(numStandardModules * 0.7f);
		failsafe = 0;
		while (true)
		{
			// The portal goes about 70% of the way through the standard modules. With
			// numStandardModules 10, portalPosModIndex is 7 and the draw is levelRNG.Range(6, 8).
			// The upper end is capped by the module count, minus one when there is a boss room.
			int minModuleIndex = Mathf.Max(portalPosModIndex - (1), 0);
			int maxModuleIndex = Mathf.Min(portalPosModIndex + (1), Beneath.CurrentLevelHasBossRoom() ? sceneModulesProgressOrder.Count - 1 : sceneModulesProgressOrder.Count);
			int moduleIndex = levelRNG.Range(minModuleIndex, maxModuleIndex);

			Module module = sceneModulesProgressOrder[moduleIndex];
			// Unlike the chest, boss rooms are not excluded here, and only the four outer probes
			// are tested.
			if (!module.isStartingRoom && !module.isShop)
			{
				BoxCollider boxCollider = module.GetComponent<BoxCollider>();
				Vector3 pos = new Vector3(levelRNG.Range(boxCollider.bounds.min.x, boxCollider.bounds.max.x), levelRNG.Range(boxCollider.bounds.min.y + 3, boxCollider.bounds.max.y), levelRNG.Range(boxCollider.bounds.min.z, boxCollider.bounds.max.z));
				uint area;
				Quaternion rotation = Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0);
				Vector3 dirRight = rotation * Vector3.right;
				Vector3 dirForward = rotation * Vector3.forward;
				pos = GetNearestWalkablePoint(pos, out area);
				Vector3 right = GetNearestWalkablePoint(pos + dirRight * 1.75f, out area);
				Vector3 left = GetNearestWalkablePoint(pos - dirRight * 1.75f, out area);
				Vector3 forward = GetNearestWalkablePoint(pos + dirForward * 2, out area);
				Vector3 backward = GetNearestWalkablePoint(pos - dirForward * 2, out area);
				// When failsafe reaches 999, the flatness test is skipped. The 1000th eligible
				// candidate is then used even on uneven ground.
				if (failsafe >= 999 || (Mathf.Abs(right.y - left.y) < 0.2f && Mathf.Abs(PrideTor.Distance(right, left) - 3.5f) < 0.2f && Mathf.Abs(forward.y - backward.y) < 0.2f && Mathf.Abs(PrideTor.Distance(forward, backward) - 4f) < 0.2f))
				{
					RaycastHit hit;
					if (Physics.Raycast(pos + Vector3.up * 1.5f, PrideTor.Vector3Down, out hit, 6, LayerManager.StaticDefaultMask))
					{
						pos = hit.point;
					}
					// Peers are sent the position and rotation before the local instance exists;
					// CreatePursuerPortal builds theirs.
					if (NetworkManager.IsMultiplayer)
					{
						NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.PosRotByteArray(pos, rotation, PTTRNet.MessageTypeBeneathCreatePursuerPortal), PTTRNet.MessageTypeBeneathCreatePursuerPortal);
					}
					pursuerSpawnPosition = pos;
					pursuerPortalInstance = UnityEngine.Object.Instantiate(pursuerPortal, pos, rotation, null);
					// Kept inactive until SpawnPursuerAndPortal turns it on.
					pursuerPortalInstance.SetActive(false);
					pursuerPortalComponent = pursuerPortalInstance.GetComponent<PursuerPortal>();
					break;
				}
				failsafe++;
				if (failsafe >= 1000)
				{
					break;
				}
			}
		}
		// Marks the navmesh as needing an update. GeneratePathfindingGraph and UpdatePathTileCut
		// clear this flag when they force tile cutting.
		RequiresNavmeshUpdate = true;
	}

	/// <summary>
	/// Peer-side chest placement. Reads a compressed position from bytes 0–5 and Euler angles from
	/// bytes 6–11; shorter data is ignored.
	/// </summary>
	public void CreateSacrificialChest(byte[] data, int dataLength)
	{
		if (dataLength >= 12)
		{
			sacrificialChestInstance = UnityEngine.Object.Instantiate(sacrificialChest, JALVIRIOCompression.DecompressVector3From6Bytes(data, 0), Quaternion.Euler(JALVIRIOCompression.DecompressVector3From6Bytes(data, 6)), null);
		}
	}

	/// <summary>
	/// Same 12-byte layout for the pursuer portal, which is left inactive like the local one.
	/// </summary>
	public void CreatePursuerPortal(byte[] data, int dataLength)
	{
		if (dataLength >= 12)
		{
			pursuerPortalInstance = UnityEngine.Object.Instantiate(pursuerPortal, JALVIRIOCompression.DecompressVector3From6Bytes(data, 0), Quaternion.Euler(JALVIRIOCompression.DecompressVector3From6Bytes(data, 6)), null);
			pursuerPortalInstance.SetActive(false);
			pursuerPortalComponent = pursuerPortalInstance.GetComponent<PursuerPortal>();
		}
	}

	/// <summary>
	/// Rebuilds the weighted weapon pools from area1Weapons. Default weapons go to the default pool
	/// and chancesTotal. Other weapons are added only if unlockedUpgrade, going to the unlocked
	/// pool and chancesTotalUnlockables; the rest are left out. Each chanceUsed is set to chance
	/// here, and that is the weight the picker subtracts.
	/// </summary>
	private void CreateAvailableWeaponsArray()
	{
		chancesTotal = 0.0f;
		chancesTotalUnlockables = 0.0f;
		availableWeapons = new List<BeneathWeaponInfo>(50);
		availableWeaponsDefault = new List<BeneathWeaponInfo>(50);
		availableWeaponsUnlocked = new List<BeneathWeaponInfo>(50);
		BeneathWeaponInfo[] area1Weapons = useModuleCollection.area1Weapons;
		int numArea1Weapons = area1Weapons.Length;
		BeneathWeaponInfo weaponInfo;
		for (int i = 0; i < numArea1Weapons; i++)
		{
			weaponInfo = area1Weapons[i];
			// The first pass takes melee weapons only and the second takes shields and guns. In
			// every pool, melee entries therefore come first and are reached first by the
			// cumulative walk in GetRandomWeaponFromAvailable.
			if (!weaponInfo.weaponInfo.isShield && !weaponInfo.weaponInfo.isGun)
			{
				if (weaponInfo.isDefault)
				{
					availableWeaponsDefault.Add(weaponInfo);
					availableWeapons.Add(weaponInfo);
					weaponInfo.chanceUsed = weaponInfo.chance;
					chancesTotal += weaponInfo.chanceUsed;
				}
				else if (weaponInfo.unlockedUpgrade)
				{
					availableWeaponsUnlocked.Add(weaponInfo);
					availableWeapons.Add(weaponInfo);
					weaponInfo.chanceUsed = weaponInfo.chance;
					chancesTotalUnlockables += weaponInfo.chanceUsed;
					// Each unlocked weapon adds 0.0375 to the chance of drawing from the unlocked
					// pool; four unlocked weapons add 0.15.
					unlockableChance += 0.0375f;
				}
			}
		}
		//Let's do guns after melee weapons.
		for (int i = 0; i < numArea1Weapons; i++)
		{
			weaponInfo = area1Weapons[i];
			if (weaponInfo.weaponInfo.isShield || weaponInfo.weaponInfo.isGun)
			{
				if (weaponInfo.isDefault)
				{
					availableWeaponsDefault.Add(weaponInfo);
					availableWeapons.Add(weaponInfo);
					weaponInfo.chanceUsed = weaponInfo.chance;
					chancesTotal += weaponInfo.chanceUsed;
				}
				else if (weaponInfo.unlockedUpgrade)
				{
					availableWeaponsUnlocked.Add(weaponInfo);
					availableWeapons.Add(weaponInfo);
					weaponInfo.chanceUsed = weaponInfo.chance;
					chancesTotalUnlockables += weaponInfo.chanceUsed;
					unlockableChance += 0.0375f;
				}
			}
		}
		numAvailableWeapons = availableWeapons.Count;
		numAvailableWeaponsDefault = availableWeaponsDefault.Count;
		numAvailableWeaponsUnlocked = availableWeaponsUnlocked.Count;
	}

	/// <summary>
	/// Weighted roll. When levelRNG.Value is below unlockableChance it draws from the unlocked
	/// pool, otherwise from the default pool. A roll in the range 0 to the pool's total has each
	/// entry's weight subtracted in order. The first allowed entry that brings it to zero or below
	/// wins.
	/// </summary>
	public static BeneathWeaponInfo GetRandomWeaponFromAvailable(bool shieldsAllowed = true, bool rangedWeaponsAllowed = true)
	{
		BeneathWeaponInfo weaponInfo = null;
		if (Instance.levelRNG.Value < Instance.unlockableChance)
		{
			float randomChance = Instance.levelRNG.Range(0.0f, Instance.chancesTotalUnlockables);
			for (int i = 0; i < Instance.numAvailableWeaponsUnlocked; i++)
			{
				BeneathWeaponInfo newWeaponInfo = Instance.availableWeaponsUnlocked[i];
				// Weight is subtracted before the filters, so a skipped shield or gun still uses
				// up its share and the roll falls to the next allowed entry. With weights 2, 3, 5
				// and a roll of 4, the roll goes to 2 then -1, picking the second. If that one is
				// a banned shield, the third is taken at -6.
				randomChance -= newWeaponInfo.chanceUsed;
				if (!shieldsAllowed && newWeaponInfo.weaponInfo.isShield) continue;
				if ((rangedWeaponsAllowed || !newWeaponInfo.weaponInfo.isGun) && randomChance <= 0)
				{
					weaponInfo = newWeaponInfo;
					break;
				}
			}
		}
		else
		{
			float randomChance = Instance.levelRNG.Range(0.0f, Instance.chancesTotal);
			for (int i = 0; i < Instance.numAvailableWeaponsDefault; i++)
			{
				BeneathWeaponInfo newWeaponInfo = Instance.availableWeaponsDefault[i];
				randomChance -= newWeaponInfo.chanceUsed;
				if (!shieldsAllowed && newWeaponInfo.weaponInfo.isShield) continue;
				if ((rangedWeaponsAllowed || !newWeaponInfo.weaponInfo.isGun) && randomChance <= 0)
				{
					weaponInfo = newWeaponInfo;
					break;
				}
			}
		}

		// When nothing qualified, a uniformly random default weapon is used, and this fallback
		// does not apply the shield and gun filters. The result is null only if the default pool
		// is also empty.
		if (weaponInfo == null && Instance.numAvailableWeaponsDefault > 0)
		{
			weaponInfo = Instance.availableWeaponsDefault[Instance.levelRNG.Range(0, Instance.numAvailableWeaponsDefault)];
		}

		return weaponInfo;
	}

	/// <summary>
	/// Scatters weapons and weapon containers through every module, then adds random weapons
	/// anywhere in the level, then stocks each shop module. CreateAvailableWeaponsArray runs first
	/// because every pool pick reads what it builds.
	/// </summary>
	private void PlaceWeapons(int shopItemPos)
	{
		CreateAvailableWeaponsArray();
		BeneathWeaponInfo[] area1WeaponsExtra = this.useModuleCollection.area1WeaponsExtra;
		GameObject[] extraWeaponContainers = this.useModuleCollection.extraWeaponContainers;
		int numWeaponLayouts = area1WeaponsExtra.Length;
		int numContainerVariations = extraWeaponContainers.Length;

		for (int i = 0, modulesCount = sceneModulesProgressOrder.Count; i < modulesCount; i++)
		{
			Module modules = sceneModulesProgressOrder[i];
			BeneathWeaponArea[] weaponAreas = modules.GetComponentsInChildren<BeneathWeaponArea>();
			int numWeaponLayoutAreas = weaponAreas.Length;
			for (int p = 0; p < numWeaponLayoutAreas; p++)
			{
				// Bounds are set up on every weapon area before any of them is sampled below.
				weaponAreas[p].SetupBounds();
			}
			BoxCollider boxCollider = modules.GetComponent<BoxCollider>();
			int numPropAreas = modules.currentDecorationData != null ? modules.currentDecorationData.propAreas.Length : 0;
			int numPoolWeapons = 0;
			if (modules.isChallengeRoom)
			{
				// Per module, numPoolWeapons rolls use the weighted pool, the next numExtraListWeapons use the extra list,
				// and the rest spawn containers instead of weapons.
				numPoolWeapons = levelRNG.Range(8, 11);
			}
			else if (modules.isCaptiveRoom)
			{
				numPoolWeapons = levelRNG.Range(8, 11);
			}
			else if (Beneath.CurrentArea == 5)
			{
				numPoolWeapons = levelRNG.Range(8, 10);
			}
			else
			{
				numPoolWeapons = levelRNG.Range(6, 9);
			}
			// Area extras: area 0 adds extra-list weapons, area 1 adds containers, area 2 adds
			// both and area 5 adds extra-list weapons. Other areas add none.
			int numExtraListWeapons = 0, numExtraWeaponLocations = 0;
			if (Beneath.CurrentArea == 0)
			{
				numExtraListWeapons = levelRNG.Range(2, 7);
			}
			else if (Beneath.CurrentArea == 1)
			{
				numExtraWeaponLocations = levelRNG.Range(2, 7);
			}
			else if (Beneath.CurrentArea == 2)
			{
				numExtraListWeapons = levelRNG.Range(0, 3);
				numExtraWeaponLocations = levelRNG.Range(1, 6);
			}
			else if (Beneath.CurrentArea == 5)
			{
				numExtraListWeapons = levelRNG.Range(5, 8);
			}
			// Slots are assigned by index j. With 7 pool, 1 extra and 3 locations, j 0–6 are
			// weighted picks, j 7 comes from area1WeaponsExtra and j 8–10 spawn containers.
			int count = numPoolWeapons + numExtraListWeapons + numExtraWeaponLocations;
			for (int j = 0; j < count; j++)
			{
				Vector3 spawnPosition;
				// Position source: weapon areas first, then decoration prop areas. Only when there
				// are neither is a random point in the module's box used, starting 3 above its
				// floor.
				if (numPropAreas == 0 && numWeaponLayoutAreas == 0)
				{
					spawnPosition = new Vector3(levelRNG.Range(boxCollider.bounds.min.x, boxCollider.bounds.max.x), levelRNG.Range(boxCollider.bounds.min.y + 3, boxCollider.bounds.max.y), levelRNG.Range(boxCollider.bounds.min.z, boxCollider.bounds.max.z));
				}
				else if (numWeaponLayoutAreas > 0)
				{
					spawnPosition = weaponAreas[levelRNG.Range(0, numWeaponLayoutAreas)].GetRandomPosition();
				}
				else
				{
					spawnPosition = modules.currentDecorationData.propAreas[levelRNG.Range(0, numPropAreas)].GetRandomPosition();
				}
				uint area;
				spawnPosition = GetNearestWalkablePoint(spawnPosition, out area);
				BeneathWeaponInfo weaponInfo = null;
				if (j < numPoolWeapons)
				{
					weaponInfo = GetRandomWeaponFromAvailable();
				}
				else if (j < numPoolWeapons + numExtraListWeapons)
				{
					weaponInfo = area1WeaponsExtra[levelRNG.Range(0, numWeaponLayouts)];
				}
				else
				{
					RaycastHit hit;
					Quaternion rotation;
					bool placeOnSurface = false;
					// Area 1 containers sit on the surface found by a 2-unit downward cast from
					// 0.5 above, facing along its normal. Area 2 uses the hit point but a random
					// yaw. Other areas keep the snapped point.
					if (Beneath.CurrentArea == 1)
					{
						if (UnityEngine.Physics.Raycast(spawnPosition + new Vector3(0, 0.5f, 0), PrideTor.Vector3Down, out hit, 2f, LayerManager.StaticDefaultMask))
						{
							spawnPosition = hit.point;
							rotation = Quaternion.LookRotation(hit.normal, -Vector3.forward);
							placeOnSurface = true;
						}
						else
						{
							rotation = Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0);
						}
					}
					else if (Beneath.CurrentArea == 2)
					{
						if (UnityEngine.Physics.Raycast(spawnPosition + new Vector3(0, 0.5f, 0), PrideTor.Vector3Down, out hit, 2f, LayerManager.StaticDefaultMask))
						{
							spawnPosition = hit.point;
							placeOnSurface = true;
						}
						rotation = Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0);
					}
					else
					{
						rotation = Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0);
						// Gives hit a value only so the compiler sees it assigned; it is read only
						// when placeOnSurface is true.
						hit = new RaycastHit();
					}
					GameObject obj = UnityEngine.Object.Instantiate(extraWeaponContainers[levelRNG.Range(0, numContainerVariations)], spawnPosition, rotation);
					// A container placed on a surface has its lights and BeneathCull components
					// added to the ObjectVisibility of the module owning that surface. That module
					// is found through a parent Module of the hit collider, or else a child
					// ModuleDecorationParent.
					if (placeOnSurface)
					{
						Module containingModule = hit.collider.GetComponentInParent<Module>();
						ObjectVisibility containingModuleVisibility = null;
						if (containingModule)
						{
							containingModuleVisibility = containingModule.GetComponentInChildren<ObjectVisibility>();
						}
						else
						{
							ModuleDecorationParent decorationModule = hit.collider.GetComponentInChildren<ModuleDecorationParent>();
							if (decorationModule)
							{
								containingModuleVisibility = decorationModule.GetComponentInChildren<ObjectVisibility>();
							}
						}

						if (containingModuleVisibility)
						{
							Light[] objLights = obj.GetComponentsInChildren<Light>();
							for (int i2 = 0; i2 < objLights.Length; i2++)
							{
								containingModuleVisibility.AddLight(objLights[i2]);
							}
							BeneathCull[] beneathCullComponents = obj.GetComponentsInChildren<BeneathCull>();
							for (int i2 = 0; i2 < beneathCullComponents.Length; i2++)
							{
								containingModuleVisibility.AddBeneathCull((Behaviour)beneathCullComponents[i2]);
							}
						}
					}
				}
				// Items spawn 1 unit above their point. For container slots weaponInfo stays null
				// and no weapon is made.
				spawnPosition.y++;
				if (weaponInfo != null)
				{
					EntityManager.CreateWeapon(weaponInfo.weaponInfo.assetRef, spawnPosition, Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0), PrideTor.Vector3Zero, 0, 0);
				}
			}
		}

		// Extra weapons at random points across the whole level box and height, moved by
		// GetNearestWalkablePoint and lifted 1 unit.
		int numExtra = levelRNG.Range(10, 20);
		for (int i = 0; i < numExtra; i++)
		{
			Vector3 pos = new Vector3(levelRNG.Range(levelMinPoint.x, levelMaxPoint.x), levelRNG.Range(0, BeneathLevel.LevelHeight * level.numLevels), levelRNG.Range(levelMinPoint.z, levelMaxPoint.z));
			uint area;
			pos = GetNearestWalkablePoint(pos, out area);
			pos.y++;
			EntityManager.CreateWeapon(GetRandomWeaponFromAvailable().weaponInfo.assetRef, pos, Quaternion.Euler(0, levelRNG.Range(0f, 360f), 0), PrideTor.Vector3Zero, 0, 0);
		}

		// Shops among the special modules generate their stock from area1Weapons using the level
		// RNG.
		int numModules = specialModules.Count;
		for (int i = 0; i < numModules; i++)
		{
			Module module = specialModules[i];
			if (module.isShop)
			{
				module.GetComponentInChildren<BeneathShop>().GenerateStock(useModuleCollection.area1Weapons, levelRNG, shopItemPos, pursuerTrap);
			}
		}
	}

	/// <summary>
	/// Spawns a weighted random weapon. With snapping on, the point is moved by
	/// GetNearestWalkablePoint and raised 1 unit; otherwise it is used as given. Nothing spawns
	/// when the picker returns null.
	/// </summary>
	public static void CreateRandomWeapon(Vector3 spawnPos, bool getNearestWalkablePoint = true)
	{
		uint area;
		if (getNearestWalkablePoint)
		{
			spawnPos = GetNearestWalkablePoint(spawnPos, out area);
			spawnPos.y++;
		}
		BeneathWeaponInfo weaponInfo = GetRandomWeaponFromAvailable();
		if (weaponInfo != null)
		{
			EntityManager.CreateWeapon(weaponInfo.weaponInfo.assetRef, spawnPos, Quaternion.Euler(0, Instance.levelRNG.Range(0f, 360f), 0), PrideTor.Vector3Zero, 0, 0);
		}
	}

	/// <summary>
	/// Starts the pursuer. Outside area 4, the portal and pursuer come from the generator instance
	/// if one exists. In area 4 it needs an instance with tricksterPurserSettings, and only a
	/// single player or host spawns the enemy at triPursuerPos. That spawn uses a yaw from
	/// UnityEngine.Random rather than levelRNG, and weapon type -1 when no weapon info is set.
	/// </summary>
	public static void CreatePursuer()
	{
		if (Beneath.CurrentArea != 4)
		{
			Beneath.PursuerActive = true;
			BeneathAreaUI.ShowPursuerText();
			if (Instance)
			{
				Instance.SpawnPursuerAndPortal();
			}
		}
		else if (Instance && Instance.tricksterPurserSettings)
		{
            Beneath.PursuerActive = true;
            BeneathAreaUI.ShowPursuerText();

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				Enemy.AdditionalSpawnInfo info = new Enemy.AdditionalSpawnInfo();
				info.nonCombatAnimation = short.MaxValue;
				info.faction = 20;
				EntityManager.SpawnEnemy(Instance.triPursuerPos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), Instance.tricksterPurserSettings, EnemyAppearance.EnumEnemyAppearance.None, info, Instance.tricksterPursuerWeaponInfo != null ? Instance.tricksterPursuerWeaponInfo.weaponTypeID : (short)-1, -1, Enemy.Type.KatanaPursuer);
			}
		}
	}

	/// <summary>
	/// Shows the portal made earlier, if any, and starts SpawnPursuerRoutine as a coroutine on this
	/// component.
	/// </summary>
	public void SpawnPursuerAndPortal()
	{
		if (pursuerPortalInstance)
		{
			pursuerPortalInstance.SetActive(true);
		}

		StartCoroutine(SpawnPursuerRoutine());
	}
	#endregion Methods

}
