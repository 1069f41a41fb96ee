/*
 * Keeps one editable room as a closed list of corners in the room's local x/z plane, plus a
 * parallel list of wall links, and builds the wall, floor and ceiling meshes from them. Wall i
 * always runs from corner i to corner i+1 and is described by wallConnections[i], so the two lists
 * must stay the same length. DoUpdate turns mouse and key input into hovering, selection, corner,
 * wall and room drags, corner insertion and corner removal. Edits raise a changed flag, and
 * LateUpdate or an explicit FullRegenerate triangulates the outline, rebuilds the meshes and
 * recreates the selector objects. Links are stored on both rooms as wall indices, so inserting or
 * removing a corner must also shift the indices the neighbouring rooms hold. A drag ends by
 * checking this room and every neighbour it moved, then either recording the new state or
 * reverting through UGCLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LevelEditorRoom : MonoBehaviour
{
	/// <summary>
	/// Set from outside. While true, LateUpdate skips rebuilds, FullRegenerate leaves the selectors
	/// alone, and the floor and ceiling gain play-only backfaces and colliders.
	/// </summary>
	[NonSerialized]
	public bool playing;

	/// <summary>
	/// Walls mesh, created in OnEnable and filled in place by UpdateWallMesh on each rebuild.
	/// </summary>
	private Mesh mesh;

	/// <summary>
	/// Copy of the walls mesh with all submeshes merged into one. It is drawn only for highlight
	/// tints and also serves as the walls collider.
	/// </summary>
	private Mesh wallsHighlightMesh;

	private Mesh floorMesh;

	private Mesh ceilingMesh;

	/// <summary>
	/// One selector per corner. Index i matches corner i, and the list is destroyed and rebuilt on
	/// each regenerate.
	/// </summary>
	public List<WallCornerSelector> cornerSelectors = new List<WallCornerSelector>(10);

	/// <summary>
	/// One selector per wall. Index i matches wall i, and the list is rebuilt alongside the corner
	/// selectors.
	/// </summary>
	public List<WallCenterSelector> centerSelectors = new List<WallCenterSelector>(10);

	/// <summary>
	/// Per-wall normals written by UpdateWallMesh. GenerateRoom resizes the array whenever the
	/// corner count changes.
	/// </summary>
	public Vector3[] wallNormals;

	/// <summary>
	/// True while a dragged wall is snapped onto another room's wall. The preview then uses
	/// cornerConnectionPositions instead of the stored corners.
	/// </summary>
	private bool usingWallConnectionPositions = false;

	/// <summary>
	/// Snapped start and end of the dragged wall, in this room's local space, valid while
	/// usingWallConnectionPositions is true.
	/// </summary>
	private UGCLevel.UGCVector2[] cornerConnectionPositions = new UGCLevel.UGCVector2[2];

	public GameObject wallCornerSelectorPrefab;

	public GameObject wallCenterSelectorPrefab;

	/// <summary>
	/// Live room data. corners and wallConnections are read and written directly through it.
	/// </summary>
	public UGCLevel.RoomState roomState;

	[NonSerialized]
	public UGCLevel ugcLevel;

	/// <summary>
	/// Corners saved by RecordState or BasicRecordState. A room drag restores from them when the
	/// move overlaps another room.
	/// </summary>
	public UGCLevel.UGCVector2[] lastStateCorners;

	public UGCLevel.RoomState lastRoomState;

	[NonSerialized]
	public Bounds bounds;

	/// <summary>
	/// Index being dragged, or -1 when idle. During a wall drag it is the wall's start corner,
	/// which is also the wall index.
	/// </summary>
	private int draggingCorner = -1;

	/// <summary>
	/// Set for Shift-drags that start on a wall centre. The drag ends when Shift is released.
	/// </summary>
	public bool draggingWall = false;

	private bool draggingRoom = false;

	/// <summary>
	/// Wall whose centre selector is selected, or -1. It keeps its highlight while other centres
	/// are cleared.
	/// </summary>
	public int wallCenterSelected = -1;

	/// <summary>
	/// Start corner of the wall carrying a pending snap link, or -1. It is read by
	/// HasWallConnection and by ApplyTemporaryWallConnection.
	/// </summary>
	public int temporaryWallConnectionCornerIndex = -1;

	/// <summary>
	/// Pending link built while a wall is dragged near another room's wall, committed only when the
	/// drag ends valid.
	/// </summary>
	public LevelEditorRoom.TemporaryWallConnection temporaryWallConnection = new LevelEditorRoom.TemporaryWallConnection();

	/// <summary>
	/// Neighbours whose corners this drag moved. On release they are all saved or all reverted
	/// together.
	/// </summary>
	private List<LevelEditorRoom> otherModifiedRooms = new List<LevelEditorRoom>(5);

	/// <summary>
	/// Snapshot of roomInfo taken in FullRegenerate. LateUpdate compares against it to notice
	/// settings changed elsewhere.
	/// </summary>
	private UGCLevel.RoomInfo previousRoomInfo = new UGCLevel.RoomInfo();

	/// <summary>
	/// Together with the next four flags this feeds Invalid. Each flag is cleared at drag start and
	/// by UpdateRebuildCheck.
	/// </summary>
	private bool invalidWallIntersect = false;

	private bool invalidRoomIntersect = false;

	private bool invalidModification = false;

	private bool invalidCornersClose = false;

	/// <summary>
	/// Forces the current drag to end and revert on the next DoUpdate. It is raised when a linked
	/// room would have to turn its outline inside out.
	/// </summary>
	private bool endModificationsAndRevert = false;

	private bool selected = false;

	public MeshFilter wallsMeshFilter;

	public MeshFilter floorMeshFilter;

	public MeshFilter ceilingMeshFilter;

	public MeshCollider floorCollider;

	public MeshCollider wallsCollider;

	public MeshCollider ceilingCollider;

	private MeshRenderer floorRenderer;

	public MeshRenderer wallsRenderer;

	private MeshRenderer ceilingRenderer;

	private MeshFilter wallsHighlightMeshFilter;

	private MeshRenderer wallsHighlightRenderer;

	private const float MinWallLengthForSplit = 1f;

	private const float MinWallLengthForSplitSqr = 1f;

	/// <summary>
	/// 30 pixels. The squared value 900 is what the hover searches compare against.
	/// </summary>
	private static float PixelSelectDistance = 30f;

	private static float PixelSelectDistanceSqr = LevelEditorRoom.PixelSelectDistance * LevelEditorRoom.PixelSelectDistance;

	/// <summary>
	/// Range used when looking for another room's wall centre to snap a dragged wall onto.
	/// </summary>
	private static float PixelSelectConnectionDistance = 30f;

	private static float PixelSelectConnectionDistanceSqr = LevelEditorRoom.PixelSelectConnectionDistance * LevelEditorRoom.PixelSelectConnectionDistance;

	private static Color AlignLineColour = new Color(1f, 0.3f, 1f);

	private static Color WallConnectionLineColour = new Color(1f, 5f, 0f);

	/// <summary>
	/// World mouse position from the last drag frame. Ungridded moves apply only the change since
	/// then, so the grab offset is kept.
	/// </summary>
	private Vector3 mousePositionWorldSpacePrevious;

	/// <summary>
	/// Raised by Changed. LateUpdate consumes it with one rebuild per frame, and UpdateRebuildCheck
	/// clears it.
	/// </summary>
	private bool changed = false;

	/// <summary>
	/// Returns the live list inside roomState, so assigning through it edits the room state
	/// directly.
	/// </summary>
	public List<UGCLevel.UGCVector2> corners
	{
		get
		{
			return this.roomState.corners;
		}
	}

	/// <summary>
	/// A pending link from one of this room's walls to a wall of another room. A wall index of -1
	/// means none.
	/// </summary>
	public class TemporaryWallConnection
	{
		public LevelEditorRoom otherRoom;

		public int otherRoomWallIndex;

		public float otherRoomWallLength;

		/// <summary>
		/// The length defaults to -1. CreateWallConnection compares it with this room's wall length
		/// to decide which room gets split.
		/// </summary>
		public void Set(LevelEditorRoom otherRoom, int otherRoomWallIndex, float otherRoomWallLength = -1f)
		{
			this.otherRoom = otherRoom;
			this.otherRoomWallIndex = otherRoomWallIndex;
			this.otherRoomWallLength = otherRoomWallLength;
		}
	}

	public bool HasSelectedWall()
	{
		return this.wallCenterSelected >= 0;
	}

	/// <summary>
	/// True if any of the five validity flags is set. DoUpdate tints the room with it every drag
	/// frame.
	/// </summary>
	public bool Invalid
	{
		get
		{
			return this.invalidWallIntersect || this.invalidRoomIntersect || this.invalidModification || this.endModificationsAndRevert || this.invalidCornersClose;
		}
	}

	public bool Selected
	{
		get
		{
			return this.selected;
		}
		// Selectors are shown or hidden only when they are created, so a change of selection
		// rebuilds them all.
		set
		{
			if (value != this.selected)
			{
				this.selected = value;
				this.UpdateCornerSelectors();
			}
		}
	}

	public void Changed()
	{
		this.changed = true;
	}

	/// <summary>
	/// Saves the current corners for room-drag rollback, then asks the level to record its undo
	/// state.
	/// </summary>
	public void RecordState()
	{
		this.lastStateCorners = this.roomState.corners.ToArray();
		this.ugcLevel.RecordState();
	}

	/// <summary>
	/// Builds a standalone lastRoomState. The lists are new, but their WallConnection entries are
	/// the same objects as the live ones, so later Set calls on a live entry also show in the
	/// snapshot.
	/// </summary>
	public void BasicRecordState()
	{
		this.lastStateCorners = this.roomState.corners.ToArray();
		this.lastRoomState = new UGCLevel.RoomState();
		this.lastRoomState.roomInfo = new UGCLevel.RoomInfo();
		this.roomState.roomInfo.CopyTo(this.lastRoomState.roomInfo);
		this.lastRoomState.corners.AddRange(this.roomState.corners.ToArray());
		this.lastRoomState.wallConnections.AddRange(this.roomState.wallConnections.ToArray());
	}

	/// <summary>
	/// FullRegenerate runs only when UGCLevel reports that a state was restored.
	/// </summary>
	public void RevertToPreviousState()
	{
		bool reverted = UGCLevel.RevertState(this.ugcLevel);
		if (reverted)
		{
			this.FullRegenerate();
		}
	}

	/// <summary>
	/// Replaces any mesh components already on this object with fresh ones. It creates the Floor,
	/// Ceiling and WallsHighlight children only when their references are empty, so re-enabling
	/// does not duplicate them.
	/// </summary>
	private void OnEnable()
	{
		// The existing component is destroyed immediately so AddComponent below attaches a new one
		// in the same call.
		if (base.GetComponent<MeshFilter>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<MeshFilter>());
		}
		this.wallsMeshFilter = base.gameObject.AddComponent<MeshFilter>();
		if (base.GetComponent<MeshCollider>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<MeshCollider>());
		}
		this.wallsCollider = base.gameObject.AddComponent<MeshCollider>();
		if (base.GetComponent<MeshRenderer>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<MeshRenderer>());
		}
		this.wallsRenderer = base.gameObject.AddComponent<MeshRenderer>();
		if (!this.floorMeshFilter)
		{
			GameObject floorObject = new GameObject("Floor");
			floorObject.layer = LayerManager.StaticDefaultLayer;
			floorObject.transform.SetParent(base.transform);
			floorObject.transform.localPosition = default(Vector3);
			floorObject.transform.localRotation = Quaternion.identity;
			this.floorMeshFilter = floorObject.AddComponent<MeshFilter>();
			this.floorCollider = floorObject.AddComponent<MeshCollider>();
			this.floorRenderer = floorObject.AddComponent<MeshRenderer>();
		}
		if (!this.ceilingMeshFilter)
		{
			GameObject ceilingObject = new GameObject("Ceiling");
			ceilingObject.layer = LayerManager.StaticDefaultLayer;
			ceilingObject.transform.SetParent(base.transform);
			ceilingObject.transform.localPosition = default(Vector3);
			ceilingObject.transform.localRotation = Quaternion.identity;
			this.ceilingMeshFilter = ceilingObject.AddComponent<MeshFilter>();
			this.ceilingCollider = ceilingObject.AddComponent<MeshCollider>();
			this.ceilingRenderer = ceilingObject.AddComponent<MeshRenderer>();
		}
		// The highlight child starts disabled. Highlight and InvalidHighlight switch it on.
		if (!this.wallsHighlightMeshFilter)
		{
			GameObject highlightObject = new GameObject("WallsHighlight");
			highlightObject.layer = LayerManager.StaticDefaultLayer;
			highlightObject.transform.SetParent(base.transform);
			highlightObject.transform.localPosition = default(Vector3);
			highlightObject.transform.localRotation = Quaternion.identity;
			this.wallsHighlightMeshFilter = highlightObject.AddComponent<MeshFilter>();
			this.wallsHighlightRenderer = highlightObject.AddComponent<MeshRenderer>();
			this.wallsHighlightRenderer.enabled = false;
		}
		// DontSave keeps the generated mesh out of saved scenes. Filter and collider share it
		// until UpdateWallMesh moves the collider onto the highlight mesh.
		this.mesh = new Mesh();
		this.mesh.hideFlags = HideFlags.DontSave;
		this.wallsMeshFilter.sharedMesh = this.mesh;
		this.wallsCollider.sharedMesh = this.mesh;
		base.gameObject.layer = LayerManager.StaticDefaultLayer;
	}

	/// <summary>
	/// Destroys the selector objects and every generated mesh.
	/// </summary>
	private void OnDestroy()
	{
		for (int i = 0; i < this.cornerSelectors.Count; i++)
		{
			if (this.cornerSelectors[i])
			{
				UnityEngine.Object.Destroy(this.cornerSelectors[i].gameObject);
			}
		}
		this.cornerSelectors.Clear();
		for (int j = 0; j < this.centerSelectors.Count; j++)
		{
			if (this.centerSelectors[j])
			{
				UnityEngine.Object.Destroy(this.centerSelectors[j].gameObject);
			}
		}
		this.centerSelectors.Clear();
		if (this.mesh)
		{
			UnityEngine.Object.DestroyImmediate(this.mesh);
		}
		if (this.wallsHighlightMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.wallsHighlightMesh);
		}
		if (this.floorMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.floorMesh);
		}
		if (this.ceilingMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.ceilingMesh);
		}
		// A mesh already destroyed through the fields tests false under Unity's overloaded truth
		// check, so this second pass only catches filter meshes not owned by those fields.
		if (this.ceilingMeshFilter.sharedMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.ceilingMeshFilter.sharedMesh);
		}
		if (this.floorMeshFilter.sharedMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.floorMeshFilter.sharedMesh);
		}
		if (this.wallsHighlightMeshFilter.sharedMesh)
		{
			UnityEngine.Object.DestroyImmediate(this.wallsHighlightMeshFilter.sharedMesh);
		}
		this.mesh = null;
		this.wallsHighlightMesh = null;
		this.floorMesh = null;
		this.ceilingMesh = null;
	}

	private bool ShiftHeld()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	private bool CtrlHeld()
	{
		return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
	}

	public void RevertChanges()
	{
		this.RevertToPreviousState();
	}

	/// <summary>
	/// Same check for callers that do not need to know whether the outline was inverted.
	/// </summary>
	public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges)
	{
		bool inverted;
		return this.UpdateRebuildCheck(revertChanges, saveChanges, out inverted);
	}

	/// <summary>
	/// Rebuilds this room with inversion fixing off, re-checks overlap, optionally reverts, then
	/// clears every validity flag. It returns true only if the room is valid and was not inverted.
	/// Neighbours are checked with it mid-drag, and again with saveChanges when a drag is
	/// committed.
	/// </summary>
	public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges, out bool inverted)
	{
		// PostChangeRebuild returns false when the outline came out inverted and it reverted, so
		// inverted means this rebuild was undone.
		inverted = !this.PostChangeRebuild(false);
		this.invalidRoomIntersect = LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this);
		this.invalidCornersClose = this.AreCornersTooClose();
		bool invalid = this.Invalid;
		// Reverting is left to the caller unless revertChanges is set. The saving branch only
		// logs.
		if (revertChanges && invalid)
		{
			this.RevertToPreviousState();
		}
		else if (!revertChanges && !inverted && !invalid && saveChanges)
		{
			Debug.Log(Time.time.ToString() + ": Valid action triggered by another room. Saving State.");
		}
		// The flags are reset even on failure, so a later check on this room starts from false.
		this.changed = false;
		this.invalidRoomIntersect = false;
		this.invalidWallIntersect = false;
		this.invalidModification = false;
		this.invalidCornersClose = false;
		this.endModificationsAndRevert = false;
		return !invalid && !inverted;
	}

	public UGCLevel.UGCVector2[] LastStateCorners()
	{
		return this.lastStateCorners;
	}

	/// <summary>
	/// Called per frame with the room active. While draggingCorner is set it continues or finishes
	/// a corner, wall or room drag. Otherwise it handles hovering and clicks on the selectors.
	/// Linked walls are drawn on every call.
	/// </summary>
	public void DoUpdate()
	{
		if (this.draggingCorner >= 0)
		{
			// Overlap is rechecked every drag frame so the invalid tint follows the mouse.
			this.invalidRoomIntersect = LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this);
			this.invalidCornersClose = this.AreCornersTooClose();
			// The drag ends on any of these: a pending forced revert, the left button released
			// this frame or no longer held, Shift released during a wall drag, or Ctrl released
			// during a room drag.
			if (this.endModificationsAndRevert || Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0) || (this.draggingWall && !this.ShiftHeld()) || (this.draggingRoom && !this.CtrlHeld()))
			{
				// valid starts from this room's own flags and is cleared below if any neighbour
				// fails its check.
				bool valid = !this.Invalid;
				if (valid)
				{
					// A wall drag that ended snapped to another room's wall is turned into a real
					// link first, so the neighbour checks see the final corners.
					if (this.draggingWall && this.temporaryWallConnectionCornerIndex >= 0)
					{
						int connectionCornerIndex = this.temporaryWallConnectionCornerIndex;
						int cornerCountBefore = this.corners.Count;
						this.ApplyTemporaryWallConnection(false);
						if (this.usingWallConnectionPositions)
						{
							this.corners[connectionCornerIndex] = this.cornerConnectionPositions[0];
							// ApplyTemporaryWallConnection can insert corners into this room, so
							// the count difference moves the wall's end index. With 4 corners and
							// one inserted, the difference is 1 and the end written is
							// NextCorner(index + 1).
							this.corners[this.NextCorner(connectionCornerIndex + (this.corners.Count - cornerCountBefore))] = this.cornerConnectionPositions[1];
						}
					}
					// Each moved neighbour is rebuilt and checked without reverting, and the first
					// failure marks the whole action invalid.
					for (int i = 0; i < this.otherModifiedRooms.Count; i++)
					{
						if (!this.otherModifiedRooms[i].UpdateRebuildCheck(false, false))
						{
							valid = false;
							break;
						}
					}
				}
				// Neighbours are settled together: a second check with saveChanges when everything
				// passed, otherwise each one reverts.
				for (int j = 0; j < this.otherModifiedRooms.Count; j++)
				{
					if (valid)
					{
						this.otherModifiedRooms[j].UpdateRebuildCheck(false, true);
					}
					else
					{
						this.otherModifiedRooms[j].RevertChanges();
					}
				}
				// Either this room's flags or a failed neighbour reverts the room through the
				// level's recorded state.
				if (this.Invalid || !valid)
				{
					Debug.Log(Time.time.ToString() + ": Invalid action. Reverting.");
					this.RevertToPreviousState();
				}
				else
				{
					Debug.Log(Time.time.ToString() + ": Valid action. Saving State.");
					// With no wall links, only this room and the snap target need rebuilding
					// before the state is recorded. With links, the state is recorded first and
					// LevelEditor.RecreateRooms rebuilds the rooms.
					if (!this.HasAWallConnection(false))
					{
						this.FullRegenerate();
						if (this.temporaryWallConnection.otherRoom)
						{
							this.temporaryWallConnection.otherRoom.FullRegenerate();
						}
						this.RecordState();
					}
					else
					{
						this.RecordState();
						LevelEditor.Instance.RecreateRooms(true);
					}
				}
				// Drag state is reset on every exit, valid or not, and the invalid tint is
				// removed.
				this.otherModifiedRooms.Clear();
				this.draggingCorner = -1;
				this.draggingWall = false;
				this.draggingRoom = false;
				this.usingWallConnectionPositions = false;
				this.temporaryWallConnectionCornerIndex = -1;
				this.temporaryWallConnection.Set(null, -1, -1f);
				this.InvalidHighlight(false);
				this.endModificationsAndRevert = false;
				return;
			}
			// cornerConnected refers to the wall starting at the dragged index, and
			// previousCornerConnected to the wall ending there. For a wall drag that index is the
			// wall's own start.
			bool cornerConnected = this.IsConnectedWallCorner(this.draggingCorner, false);
			bool previousCornerConnected = this.IsConnectedWallCorner(this.PreviousCorner(this.draggingCorner), false);
			bool anyCornerConnected = cornerConnected || previousCornerConnected;
			bool snappedToConnection = false;
			// Snapping to another room's wall is tried only for an unlinked wall whose
			// neighbouring walls are also unlinked.
			if (this.draggingWall && !anyCornerConnected && !this.HasAdjacentWallConnection(this.draggingCorner))
			{
				float otherWallDistance;
				LevelEditorRoom targetRoom;
				int targetWallIndex;
				// LevelEditor searches the other rooms for a wall centre within
				// PixelSelectConnectionDistanceSqr (900, i.e. 30 pixels). It returns the room, the
				// wall index and a distance used later as the wall length.
				bool foundWallCenter = LevelEditor.Instance.FindWallCenterInRange(this, LevelEditorRoom.PixelSelectConnectionDistanceSqr, out otherWallDistance, out targetRoom, out targetWallIndex);
				// A target wall next to an already linked wall is refused, matching the rule for
				// this room's own wall.
				if (foundWallCenter && !targetRoom.HasAdjacentWallConnection(targetWallIndex))
				{
					float wallLength = this.WallLength(this.draggingCorner);
					UGCLevel.UGCVector2 previousConnectionA = this.cornerConnectionPositions[0];
					UGCLevel.UGCVector2 previousConnectionB = this.cornerConnectionPositions[1];
					// The current endpoints go in as guesses in the target room's local space.
					// GetPointsAlongWall keeps their order so the snapped wall does not flip, and
					// returns world points that are then converted into this room's local space.
					this.cornerConnectionPositions[0] = targetRoom.WorldToLocalSpaceCorner(this.WorldSpaceCorner(this.draggingCorner, false));
					this.cornerConnectionPositions[1] = targetRoom.WorldToLocalSpaceCorner(this.WorldSpaceCorner(this.NextCorner(this.draggingCorner), false));
					// The snapped wall keeps this wall's length and is centred on the target wall,
					// at centerPercent 0.5.
					targetRoom.GetPointsAlongWall(targetWallIndex, 0.5f, wallLength, ref this.cornerConnectionPositions[0], ref this.cornerConnectionPositions[1], Space.World);
					this.cornerConnectionPositions[0] = this.WorldToLocalSpaceCorner(this.cornerConnectionPositions[0]);
					this.cornerConnectionPositions[1] = this.WorldToLocalSpaceCorner(this.cornerConnectionPositions[1]);
					this.temporaryWallConnectionCornerIndex = this.draggingCorner;
					this.temporaryWallConnection.Set(targetRoom, targetWallIndex, otherWallDistance);
					// Changed is raised only when the snapped positions are new, so hovering over
					// the same target does not rebuild every frame.
					if (!this.usingWallConnectionPositions || previousConnectionA != this.cornerConnectionPositions[0] || previousConnectionB != this.cornerConnectionPositions[1])
					{
						this.Changed();
					}
					this.usingWallConnectionPositions = true;
					snappedToConnection = true;
				}
				else
				{
					// Leaving snap range drops the pending link. A rebuild is requested only if
					// the previous frame had been snapped.
					if (foundWallCenter)
					{
						LevelEditorUI.WarningText("Can't connect a wall to a wall adjacent to a wall that has a connection");
					}
					this.temporaryWallConnection.Set(null, -1, -1f);
					this.temporaryWallConnectionCornerIndex = -1;
					if (this.usingWallConnectionPositions)
					{
						this.Changed();
					}
					this.usingWallConnectionPositions = false;
				}
			}
			// Ordinary movement runs only when the wall did not snap this frame. The stored
			// corners are left alone while snapped.
			if (!snappedToConnection)
			{
				UGCLevel.UGCVector2 corner = this.corners[this.draggingCorner];
				int otherCornerIndex = this.NextCorner(this.draggingCorner);
				// For a wall drag the partner is the wall's end corner. For a corner drag whose
				// own wall is unlinked, it is the previous corner.
				if (!this.draggingWall && !cornerConnected)
				{
					otherCornerIndex = this.PreviousCorner(this.draggingCorner);
				}
				UGCLevel.UGCVector2 otherCorner = this.corners[otherCornerIndex];
				UGCLevel.WallConnection wallConnection;
				// wallConnection becomes the link of the wall starting here or, failing that, of
				// the wall ending here. It is null when neither is linked and is read only inside
				// the anyCornerConnected branches.
				this.IsConnectedWallCorner(this.draggingCorner, out wallConnection, true);
				// The mouse is read relative to the grabbed selector: the corner selector for
				// corner and room drags, the wall centre selector for wall drags.
				Vector3 mouseWorld = (!this.draggingWall) ? IsoCamera.Current.WorldMouse(this.cornerSelectors[this.draggingCorner].transform.position) : IsoCamera.Current.WorldMouse(this.centerSelectors[this.draggingCorner].transform.position);
				Vector3 mouseDelta = mouseWorld - this.mousePositionWorldSpacePrevious;
				this.mousePositionWorldSpacePrevious = mouseWorld;
				if (this.draggingRoom)
				{
					// Rooms with any wall link cannot be moved as a whole, and a mouse that has
					// not moved in x or z changes nothing.
					if (!this.HasAWallConnection(false) && (mouseDelta.x != 0f || mouseDelta.z != 0f))
					{
						float moveX = 0f;
						float moveZ = 0f;
						// With the grid on, the shift is chosen so the dragged corner lands on the
						// snapped point. Without it, every corner moves by the raw mouse delta.
						if (LevelEditorGrid.ShowGrid)
						{
							Vector3 snapped = base.transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mouseWorld));
							if (corner.x != snapped.x || corner.y != snapped.z)
							{
								moveX = snapped.x - corner.x;
								moveZ = snapped.z - corner.y;
							}
						}
						else
						{
							moveX = mouseDelta.x;
							moveZ = mouseDelta.z;
						}
						for (int k = 0; k < this.corners.Count; k++)
						{
							UGCLevel.UGCVector2 movedCorner = this.corners[k];
							movedCorner.x += moveX;
							movedCorner.y += moveZ;
							this.corners[k] = movedCorner;
						}
						// A move that overlaps another room is undone at once. Every corner is
						// restored from lastStateCorners, so this relies on that array having the
						// same length as corners.
						if (LevelEditor.Instance.DoesRoomIntersectAnotherRoom(this))
						{
							for (int l = 0; l < this.corners.Count; l++)
							{
								this.corners[l] = this.lastStateCorners[l];
							}
						}
						else
						{
							this.Changed();
						}
					}
				}
				else if (this.draggingWall && ((previousCornerConnected && !cornerConnected) || (!anyCornerConnected && this.IsConnectedWallCorner(this.NextCorner(this.draggingCorner), false))))
				{
					Debug.Log("Can't wall move wall adjacent to connected wall");
				}
				else if (!LevelEditorGrid.ShowGrid)
				{
					if (!this.draggingWall)
					{
						// A linked corner first moves the matching corner of the other room's
						// wall. corners[draggingCorner] is passed as the compare position and the
						// new value is stored only at the end of this branch. The other room is
						// then rebuilt and checked immediately.
						if (anyCornerConnected)
						{
							corner.x += mouseDelta.x;
							corner.y += mouseDelta.z;
							wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex, this.corners[this.draggingCorner], corner);
							if (!this.otherModifiedRooms.Contains(wallConnection.otherRoom))
							{
								this.otherModifiedRooms.Add(wallConnection.otherRoom);
							}
							bool otherInverted;
							// A failed check marks this drag invalid. An inverted result in the
							// other room forces the drag to end and revert on the next call.
							this.invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out otherInverted);
							if (otherInverted)
							{
								this.endModificationsAndRevert = true;
							}
						}
						else
						{
							corner.x += mouseDelta.x;
							corner.y += mouseDelta.z;
						}
						this.corners[this.draggingCorner] = corner;
					}
					else
					{
						corner.x += mouseDelta.x;
						corner.y += mouseDelta.z;
						otherCorner.x += mouseDelta.x;
						otherCorner.y += mouseDelta.z;
						// For a linked wall, both endpoints of the other room's wall move. They
						// are assigned by their nearness to this wall's start before the move.
						if (anyCornerConnected)
						{
							wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex, this.corners[this.draggingCorner], corner, otherCorner);
							if (!this.otherModifiedRooms.Contains(wallConnection.otherRoom))
							{
								this.otherModifiedRooms.Add(wallConnection.otherRoom);
							}
							bool otherInverted;
							this.invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out otherInverted);
							if (otherInverted)
							{
								this.endModificationsAndRevert = true;
							}
							this.corners[this.draggingCorner] = corner;
							this.corners[otherCornerIndex] = otherCorner;
						}
						else
						{
							this.corners[this.draggingCorner] = corner;
							this.corners[otherCornerIndex] = otherCorner;
						}
					}
					// Ungridded drags request a rebuild every frame, even when only the other room
					// changed.
					this.Changed();
				}
				else
				{
					// Gridded mode places positions directly at the snapped mouse point and
					// requests a rebuild only when that point differs from the current position.
					Vector3 snappedLocal = base.transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(mouseWorld));
					if (!this.draggingWall)
					{
						if (corner.x != snappedLocal.x || corner.y != snappedLocal.z)
						{
							corner.x = snappedLocal.x;
							corner.y = snappedLocal.z;
							if (anyCornerConnected)
							{
								wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex, this.corners[this.draggingCorner], corner);
								if (!this.otherModifiedRooms.Contains(wallConnection.otherRoom))
								{
									this.otherModifiedRooms.Add(wallConnection.otherRoom);
								}
								bool otherInverted;
								this.invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out otherInverted);
								if (otherInverted)
								{
									this.endModificationsAndRevert = true;
								}
								this.corners[this.draggingCorner] = corner;
							}
							else
							{
								this.corners[this.draggingCorner] = corner;
							}
							this.Changed();
						}
					}
					else
					{
						// A wall snaps by its midpoint, and then each end is snapped again on its
						// own. For ends (0,0) and (3,0) the midpoint is (1.5,0). A snapped mouse
						// point of (2,1) gives the offset (0.5,1) and ends (0.5,1) and (3.5,1)
						// before the per-end snap.
						UGCLevel.UGCVector2 wallCenter = (corner + otherCorner) * 0.5f;
						if (wallCenter.x != snappedLocal.x || wallCenter.y != snappedLocal.z)
						{
							UGCLevel.UGCVector2 offset = new UGCLevel.UGCVector2(snappedLocal.x - wallCenter.x, snappedLocal.z - wallCenter.y);
							UGCLevel.UGCVector2 newCorner = corner + offset;
							UGCLevel.UGCVector2 newOtherCorner = otherCorner + offset;
							if (anyCornerConnected)
							{
								newCorner = this.WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(this.LocalToWorldSpaceCorner(newCorner)));
								newOtherCorner = this.WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(this.LocalToWorldSpaceCorner(newOtherCorner)));
								wallConnection.otherRoom.SetWallCornerMatchingPosition(wallConnection.otherRoomWallIndex, this.corners[this.draggingCorner], newCorner, newOtherCorner);
								if (!this.otherModifiedRooms.Contains(wallConnection.otherRoom))
								{
									this.otherModifiedRooms.Add(wallConnection.otherRoom);
								}
								bool otherInverted;
								this.invalidModification = !wallConnection.otherRoom.UpdateRebuildCheck(false, false, out otherInverted);
								if (otherInverted)
								{
									this.endModificationsAndRevert = true;
								}
								this.corners[this.draggingCorner] = newCorner;
								this.corners[otherCornerIndex] = newOtherCorner;
							}
							else
							{
								newCorner = this.WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(this.LocalToWorldSpaceCorner(newCorner)));
								newOtherCorner = this.WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(this.LocalToWorldSpaceCorner(newOtherCorner)));
								this.corners[this.draggingCorner] = newCorner;
								this.corners[otherCornerIndex] = newOtherCorner;
							}
							this.Changed();
						}
					}
					// Alignment guides are drawn from every other corner that shares an exact x or
					// y with corner. In a wall drag, corner still holds the wall start from before
					// this frame's move.
					for (int n = 0; n < this.corners.Count; n++)
					{
						if (n != this.draggingCorner && (this.corners[n].x == corner.x || this.corners[n].y == corner.y))
						{
							GLRendering.DrawLine(base.transform.TransformPoint(new Vector3(this.corners[n].x, 0f, this.corners[n].y)), base.transform.TransformPoint(new Vector3(corner.x, 0f, corner.y)), LevelEditorRoom.AlignLineColour);
						}
					}
				}
				// The status line shows world x, the room's y and world z. Room drags on linked
				// rooms explain why nothing moves.
				if (this.draggingCorner >= 0)
				{
					if (this.draggingWall)
					{
						UGCLevel.UGCVector2 wallStart = this.WorldSpaceCorner(this.draggingCorner, false);
						UGCLevel.UGCVector2 wallEnd = this.WorldSpaceCorner(otherCornerIndex, false);
						LevelEditorUI.InfoText(string.Format("Moving Wall. (Corner 1 Pos: {0}, {1}, {2} | Corner 2 Pos: {3}, {4}, {5})", new object[]
						{
							wallStart.x.ToString("0.00"),
							base.transform.position.y.ToString("0.00"),
							wallStart.y.ToString("0.00"),
							wallEnd.x.ToString("0.00"),
							base.transform.position.y.ToString("0.00"),
							wallEnd.y.ToString("0.00")
						}));
					}
					else if (this.draggingRoom)
					{
						if (this.HasAWallConnection(false))
						{
							LevelEditorUI.InfoText("Can't move rooms with wall connections");
						}
						else
						{
							LevelEditorUI.InfoText("Moving Room");
						}
					}
					else
					{
						UGCLevel.UGCVector2 cornerWorld = this.WorldSpaceCorner(this.draggingCorner, false);
						LevelEditorUI.InfoText(string.Format("Moving Corner. (Pos: {0}, {1}, {2})", cornerWorld.x.ToString("0.00"), base.transform.position.y.ToString("0.00"), cornerWorld.y.ToString("0.00")));
					}
				}
			}
			// The invalid tint is refreshed every frame of an ongoing drag.
			this.InvalidHighlight(this.Invalid);
		}
		else
		{
			// Hover mode compares the nearest corner and the nearest wall centre.
			// CornerInPixelRange first clears every corner highlight, and CenterInPixelRange
			// clears every centre highlight except the selected wall's.
			float cornerDistSqr = 0f;
			float centerDistSqr = 0f;
			int hoveredCorner = this.CornerInPixelRange(LevelEditorRoom.PixelSelectDistanceSqr, out cornerDistSqr);
			int hoveredCenter = this.CenterInPixelRange(LevelEditorRoom.PixelSelectDistanceSqr, out centerDistSqr);
			if (hoveredCorner >= 0 || hoveredCenter >= 0)
			{
				// The corner wins when no centre is in range or the corner is strictly nearer, so
				// ties go to the wall centre.
				if (hoveredCenter < 0 || cornerDistSqr < centerDistSqr)
				{
					this.cornerSelectors[hoveredCorner].Highlighted(true);
					if (Input.GetKey(KeyCode.X))
					{
						LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
					}
					if (Input.GetMouseButtonDown(0))
					{
						// A plain click starts a corner drag, or a room drag when Ctrl is held.
						// All validity flags start from false.
						if (!Input.GetKey(KeyCode.X))
						{
							this.draggingCorner = hoveredCorner;
							this.draggingRoom = this.CtrlHeld();
							this.draggingWall = false;
							this.wallCenterSelected = -1;
							this.invalidWallIntersect = false;
							this.invalidRoomIntersect = false;
							this.invalidModification = false;
							this.invalidCornersClose = false;
							this.endModificationsAndRevert = false;
							this.mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(this.cornerSelectors[this.draggingCorner].transform.position);
						}
						else
						{
							this.wallCenterSelected = -1;
							// An X-click removes the corner only while more than 4 remain.
							// Removing corner i merges walls i-1 and i, so the links of both walls
							// are cleared before the wall entry is removed.
							if (this.corners.Count > 4)
							{
								int previousCornerIndex = this.PreviousCorner(hoveredCorner);
								this.corners.RemoveAt(hoveredCorner);
								// Wall i's own entry is not cleared here because it is removed a
								// few lines below. Only the other room's side needs clearing.
								if (this.roomState.wallConnections[hoveredCorner].otherRoomWallIndex >= 0)
								{
									LevelEditorRoom otherRoom = this.roomState.wallConnections[hoveredCorner].otherRoom;
									otherRoom.roomState.wallConnections[this.roomState.wallConnections[hoveredCorner].otherRoomWallIndex].Set(null, -1);
									otherRoom.FullRegenerate();
								}
								if (this.roomState.wallConnections[previousCornerIndex].otherRoomWallIndex >= 0)
								{
									LevelEditorRoom previousOtherRoom = this.roomState.wallConnections[previousCornerIndex].otherRoom;
									previousOtherRoom.roomState.wallConnections[this.roomState.wallConnections[previousCornerIndex].otherRoomWallIndex].Set(null, -1);
									this.roomState.wallConnections[previousCornerIndex].Set(null, -1);
									previousOtherRoom.FullRegenerate();
								}
								// The entry is removed after the links are cleared.
								// DecrementOtherRoomsWallConnections then shifts down the
								// neighbours' indices above it.
								this.roomState.wallConnections.RemoveAt(hoveredCorner);
								this.DecrementOtherRoomsWallConnections(hoveredCorner);
								this.Changed();
							}
							else
							{
								LevelEditorUI.WarningText("Rooms must have a minimum of 4 corners");
							}
						}
					}
				}
				else
				{
					this.centerSelectors[hoveredCenter].Highlighted(true);
					// A Shift-click on a centre starts a wall drag indexed by the wall's start
					// corner and clears the wall selection.
					if (this.ShiftHeld())
					{
						if (Input.GetMouseButtonDown(0))
						{
							this.draggingCorner = hoveredCenter;
							this.wallCenterSelected = -1;
							this.draggingWall = true;
							this.invalidWallIntersect = false;
							this.invalidRoomIntersect = false;
							this.invalidModification = false;
							this.invalidCornersClose = false;
							this.endModificationsAndRevert = false;
							this.mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(this.centerSelectors[this.draggingCorner].transform.position);
						}
					}
					else
					{
						if (Input.GetKey(KeyCode.C))
						{
							LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Add);
						}
						// On an unlinked wall a click selects it, and a C-click splits it at its
						// centre.
						if (this.roomState.wallConnections[hoveredCenter].otherRoomWallIndex < 0)
						{
							if (Input.GetMouseButtonDown(0))
							{
								if (!Input.GetKey(KeyCode.C))
								{
									this.wallCenterSelected = hoveredCenter;
								}
								else
								{
									this.wallCenterSelected = -1;
									// The new corner goes at the centre selector's stored 2D
									// position. State is recorded at once because no drag follows
									// to do it.
									this.AddCorner(hoveredCenter, this.centerSelectors[hoveredCenter].position2D);
									this.Changed();
									this.RecordState();
								}
							}
						}
						else
						{
							if (Input.GetKey(KeyCode.X))
							{
								LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
							}
							if (Input.GetMouseButtonDown(0))
							{
								if (!Input.GetKey(KeyCode.X))
								{
									this.wallCenterSelected = hoveredCenter;
								}
								else
								{
									// An X-click on a linked wall removes the link from both rooms
									// and rebuilds the other room. This room rebuilds through
									// Changed.
									LevelEditorRoom connectedRoom = this.roomState.wallConnections[hoveredCenter].otherRoom;
									connectedRoom.roomState.wallConnections[this.roomState.wallConnections[hoveredCenter].otherRoomWallIndex].Set(null, -1);
									this.roomState.wallConnections[hoveredCenter].Set(null, -1);
									connectedRoom.FullRegenerate();
									this.Changed();
								}
							}
						}
					}
				}
			}
		}
		// Linked walls are outlined every call, whether or not the room is being edited.
		for (int wallIndex = 0; wallIndex < this.roomState.wallConnections.Count; wallIndex++)
		{
			if (this.roomState.wallConnections[wallIndex].otherRoomWallIndex >= 0)
			{
				Vector2 nextCorner = this.corners[this.NextCorner(wallIndex)].AsVector2;
				GLRendering.DrawLine(base.transform.TransformPoint(new Vector3(this.corners[wallIndex].x, 0f, this.corners[wallIndex].y)), base.transform.TransformPoint(new Vector3(nextCorner.x, 0f, nextCorner.y)), LevelEditorRoom.WallConnectionLineColour);
			}
		}
	}

	/// <summary>
	/// Inserts a corner after afterIndex together with an unlinked wall entry, keeping both lists
	/// the same length. Wall afterIndex keeps its link and now ends at the new corner, and the new
	/// wall afterIndex+1 starts unlinked.
	/// </summary>
	public void AddCorner(int afterIndex, UGCLevel.UGCVector2 position)
	{
		this.corners.Insert(afterIndex + 1, position);
		this.roomState.wallConnections.Insert(afterIndex + 1, new UGCLevel.WallConnection());
		// Neighbours' stored indices greater than afterIndex move up by one. Inserting after
		// corner 2 turns a neighbour's reference to wall 3 into 4, while a reference to wall 2
		// stays.
		this.IncrementOtherRoomsWallConnections(afterIndex);
	}

	/// <summary>
	/// Moves whichever end of wall cornerIndex is nearer comparePosition to setPosition. Ties move
	/// the end corner.
	/// </summary>
	public void SetWallCornerMatchingPosition(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition)
	{
		float distToStartSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[cornerIndex]);
		float distToEndSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[this.NextCorner(cornerIndex)]);
		if (distToStartSqr < distToEndSqr)
		{
			this.corners[cornerIndex] = setPosition;
		}
		else
		{
			this.corners[this.NextCorner(cornerIndex)] = setPosition;
		}
	}

	/// <summary>
	/// Moves both ends of wall cornerIndex. The end nearer comparePosition gets setPosition and the
	/// other end gets setPosition2, so the other room's wall keeps its orientation.
	/// </summary>
	public void SetWallCornerMatchingPosition(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition, UGCLevel.UGCVector2 setPosition2)
	{
		float distToStartSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[cornerIndex]);
		float distToEndSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[this.NextCorner(cornerIndex)]);
		if (distToStartSqr < distToEndSqr)
		{
			this.corners[cornerIndex] = setPosition;
			this.corners[this.NextCorner(cornerIndex)] = setPosition2;
		}
		else
		{
			this.corners[cornerIndex] = setPosition2;
			this.corners[this.NextCorner(cornerIndex)] = setPosition;
		}
	}

	/// <summary>
	/// Among the previous, current and next corners, only a strictly nearest one is moved. A tie
	/// for nearest leaves the corners unchanged.
	/// </summary>
	public void SetMatchingCornerNearIndex(int cornerIndex, UGCLevel.UGCVector2 comparePosition, UGCLevel.UGCVector2 setPosition)
	{
		float distPreviousSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[this.PreviousCorner(cornerIndex)]);
		float distCurrentSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[cornerIndex]);
		float distNextSqr = UGCLevel.UGCVector2.SqrMagnitude(comparePosition - this.corners[this.NextCorner(cornerIndex)]);
		if (distPreviousSqr < distCurrentSqr && distPreviousSqr < distNextSqr)
		{
			this.corners[this.PreviousCorner(cornerIndex)] = setPosition;
		}
		else if (distCurrentSqr < distPreviousSqr && distCurrentSqr < distNextSqr)
		{
			this.corners[cornerIndex] = setPosition;
		}
		else if (distNextSqr < distPreviousSqr && distNextSqr < distCurrentSqr)
		{
			this.corners[this.NextCorner(cornerIndex)] = setPosition;
		}
	}

	/// <summary>
	/// Rebuilds once per frame when Changed was raised or roomInfo differs from the snapshot taken
	/// in FullRegenerate. Settings changed by other code are picked up this way.
	/// </summary>
	private void LateUpdate()
	{
		if (this.playing)
		{
			return;
		}
		if (!this.changed && !this.roomState.roomInfo.Equals(this.previousRoomInfo))
		{
			this.changed = true;
		}
		if (this.changed)
		{
			// The outline is turned round only for an unlinked room outside a wall drag. In the
			// other cases an inverted rebuild reverts.
			this.PostChangeRebuild(!this.HasAWallConnection(false) && !this.draggingWall);
			this.changed = false;
		}
	}

	/// <summary>
	/// Regenerates the room. If the outline came out inverted, it either reverses the corner order
	/// in place or reverts. Returns false only when it reverted.
	/// </summary>
	private bool PostChangeRebuild(bool allowInvert = true)
	{
		bool result = true;
		this.FullRegenerate();
		if (this.IsLevelInverted())
		{
			if (allowInvert)
			{
				Debug.Log(Time.time.ToString() + ": Room inverted, fixing");
				// Corner 0 stays and the rest reverse: [A,B,C,D] becomes [A,D,C,B]. The dragged
				// index follows its corner: from the end backwards, the first old index that
				// matches draggingCorner remaps it.
				UGCLevel.UGCVector2[] oldCorners = this.corners.ToArray();
				int sourceIndex = oldCorners.Length - 1;
				bool draggingRemapped = false;
				for (int i = 1; i < oldCorners.Length; i++)
				{
					this.corners[i] = oldCorners[sourceIndex];
					if (!draggingRemapped && this.draggingCorner == sourceIndex)
					{
						this.draggingCorner = i;
						draggingRemapped = true;
					}
					sourceIndex--;
				}
				// New wall 0 (A to D) is old wall 3, and new wall 1 (D to C) is old wall 2.
				// Reversing the whole wallConnections list therefore keeps every link on its wall.
				this.roomState.wallConnections.Reverse();
				this.FullRegenerate();
			}
			else
			{
				// For a linked room, or a wall drag on a linked corner, the flag also ends the
				// drag on the next DoUpdate.
				if (this.HasAWallConnection(false) || (this.draggingWall && this.IsConnectedWallCorner(this.draggingCorner, true)))
				{
					Debug.Log(Time.time.ToString() + ": FORCE FAIL!");
					this.endModificationsAndRevert = true;
				}
				this.RevertToPreviousState();
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the distance from a to point divided by the segment length, negative when point lies
	/// behind a. It uses straight-line distance, not projection. For a (0,0) and b (4,0): point
	/// (2,0) gives 0.5, point (-2,0) gives -0.5, and point (0,2) gives 0.5, since Mathf.Sign(0) is
	/// 1.
	/// </summary>
	public float GetTAlongLine(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 direction = b - a;
		float length = direction.magnitude;
		direction /= length;
		Vector2 toPoint = point - a;
		float distance = toPoint.magnitude;
		toPoint /= distance;
		return distance * Mathf.Sign(Vector3.Dot(direction, toPoint)) / length;
	}

	/// <summary>
	/// Only the transform's x and z position are added, so rotation and scale play no part.
	/// lastState reads from lastStateCorners instead of the live list.
	/// </summary>
	public UGCLevel.UGCVector2 WorldSpaceCorner(int cornerIndex, bool lastState = false)
	{
		UGCLevel.UGCVector2 corner = (!lastState) ? this.corners[cornerIndex] : this.LastStateCorners()[cornerIndex];
		corner.x += base.transform.position.x;
		corner.y += base.transform.position.z;
		return corner;
	}

	/// <summary>
	/// Same translation-only shift as WorldSpaceCorner. WorldToLocalSpaceCorner below undoes it.
	/// </summary>
	public UGCLevel.UGCVector2 LocalToWorldSpaceCorner(UGCLevel.UGCVector2 localPos)
	{
		localPos.x += base.transform.position.x;
		localPos.y += base.transform.position.z;
		return localPos;
	}

	public UGCLevel.UGCVector2 WorldToLocalSpaceCorner(UGCLevel.UGCVector2 worldPos)
	{
		worldPos.x -= base.transform.position.x;
		worldPos.y -= base.transform.position.z;
		return worldPos;
	}

	/// <summary>
	/// t is clamped to 0..1 along the wall, measured from corner wallCornerIndex.
	/// </summary>
	public UGCLevel.UGCVector2 ClosestPointOnWallWorldSpace(int wallCornerIndex, UGCLevel.UGCVector2 pointInWorldSpace, out float t)
	{
		return LevelEditorRoom.ClosestPointOnLineSegment(this.WorldSpaceCorner(wallCornerIndex, false), this.WorldSpaceCorner(this.NextCorner(wallCornerIndex), false), pointInWorldSpace, out t);
	}

	/// <summary>
	/// True when the wall starting at cornerIndex is linked. With checkForSecondPoint, the wall
	/// ending there also counts.
	/// </summary>
	public bool IsConnectedWallCorner(int cornerIndex, bool checkForSecondPoint = true)
	{
		return this.roomState.wallConnections[cornerIndex].otherRoomWallIndex >= 0 || (checkForSecondPoint && this.roomState.wallConnections[this.PreviousCorner(cornerIndex)].otherRoomWallIndex >= 0);
	}

	/// <summary>
	/// Same test, but also returns the link, preferring the wall that starts at cornerIndex.
	/// </summary>
	public bool IsConnectedWallCorner(int cornerIndex, out UGCLevel.WallConnection wallConnection, bool checkForSecondPoint = true)
	{
		bool result = false;
		if (this.roomState.wallConnections[cornerIndex].otherRoomWallIndex >= 0)
		{
			wallConnection = this.roomState.wallConnections[cornerIndex];
			result = true;
		}
		else if (checkForSecondPoint && this.roomState.wallConnections[this.PreviousCorner(cornerIndex)].otherRoomWallIndex >= 0)
		{
			wallConnection = this.roomState.wallConnections[this.PreviousCorner(cornerIndex)];
			result = true;
		}
		else
		{
			wallConnection = null;
		}
		return result;
	}

	/// <summary>
	/// Clears this room's side of every link whose otherRoomID matches. The other room's entries
	/// are not touched.
	/// </summary>
	public void DisconnectFromRoom(byte roomID)
	{
		int count = this.roomState.wallConnections.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.roomState.wallConnections[i].otherRoomID == roomID)
			{
				this.roomState.wallConnections[i].Set(null, -1);
			}
		}
	}

	/// <summary>
	/// After wall decrementFromIndex is removed, neighbour entries pointing here with an index of
	/// decrementFromIndex or more drop by one. With walls 0 to 4 and wall 2 removed, a stored 3
	/// becomes 2. A link to the removed wall must be cleared first, as DoUpdate does, or it would
	/// shift onto wall 1.
	/// </summary>
	public void DecrementOtherRoomsWallConnections(int decrementFromIndex)
	{
		List<LevelEditorRoom> visitedRooms = new List<LevelEditorRoom>(5);
		int count = this.roomState.wallConnections.Count;
		for (int i = 0; i < count; i++)
		{
			LevelEditorRoom otherRoom = this.roomState.wallConnections[i].otherRoom;
			// Neighbours are reached through this room's own links and visited once each, so a
			// neighbour with no remaining link is skipped.
			if (otherRoom != null && !visitedRooms.Contains(otherRoom))
			{
				visitedRooms.Add(otherRoom);
				int otherCount = otherRoom.roomState.wallConnections.Count;
				for (int j = 0; j < otherCount; j++)
				{
					if (otherRoom.roomState.wallConnections[j].otherRoom == this && otherRoom.roomState.wallConnections[j].otherRoomWallIndex >= decrementFromIndex)
					{
						otherRoom.roomState.wallConnections[j].otherRoomWallIndex--;
					}
				}
			}
		}
	}

	/// <summary>
	/// Mirror of the decrement, used after a corner is inserted. Entries pointing here with an
	/// index above incrementAfterIndex rise by one.
	/// </summary>
	public void IncrementOtherRoomsWallConnections(int incrementAfterIndex)
	{
		List<LevelEditorRoom> visitedRooms = new List<LevelEditorRoom>(5);
		int count = this.roomState.wallConnections.Count;
		for (int i = 0; i < count; i++)
		{
			LevelEditorRoom otherRoom = this.roomState.wallConnections[i].otherRoom;
			if (otherRoom != null && !visitedRooms.Contains(otherRoom))
			{
				visitedRooms.Add(otherRoom);
				int otherCount = otherRoom.roomState.wallConnections.Count;
				for (int j = 0; j < otherCount; j++)
				{
					if (otherRoom.roomState.wallConnections[j].otherRoom == this && otherRoom.roomState.wallConnections[j].otherRoomWallIndex > incrementAfterIndex)
					{
						otherRoom.roomState.wallConnections[j].otherRoomWallIndex++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Commits the pending link built during a wall drag. clearTempData resets the pending fields
	/// afterwards, which the hand-off call from CreateWallConnection relies on.
	/// </summary>
	public void ApplyTemporaryWallConnection(bool clearTempData = false)
	{
		this.CreateWallConnection(this.temporaryWallConnection, this.temporaryWallConnectionCornerIndex);
		if (clearTempData)
		{
			this.temporaryWallConnectionCornerIndex = -1;
			this.temporaryWallConnection.Set(null, -1, -1f);
		}
	}

	/// <summary>
	/// Replaces only this room's entry. The other room's side is not set.
	/// </summary>
	public void ConnectWall(int cornerIndex, LevelEditorRoom toRoom, int toRoomCornerIndex)
	{
		this.roomState.wallConnections[cornerIndex] = new UGCLevel.WallConnection(toRoom, toRoomCornerIndex);
	}

	/// <summary>
	/// Links this room's wall cornerIndex with the given wall of the other room. The longer of the
	/// two walls is split so the linked walls become exactly the same segment.
	/// </summary>
	public void CreateWallConnection(LevelEditorRoom.TemporaryWallConnection wallConnection, int cornerIndex)
	{
		float wallLength = this.WallLength(cornerIndex);
		// If the other wall is longer, this room first commits its snapped positions. The roles
		// then swap: the other room gets a pending link to this wall and applies it, so the
		// splitting branch below runs on that room.
		if (wallConnection.otherRoomWallLength > wallLength)
		{
			if (this.usingWallConnectionPositions)
			{
				this.corners[cornerIndex] = this.cornerConnectionPositions[0];
				this.corners[this.NextCorner(cornerIndex)] = this.cornerConnectionPositions[1];
				this.usingWallConnectionPositions = false;
			}
			wallConnection.otherRoom.temporaryWallConnection.Set(this, cornerIndex, wallLength);
			wallConnection.otherRoom.temporaryWallConnectionCornerIndex = wallConnection.otherRoomWallIndex;
			wallConnection.otherRoom.ApplyTemporaryWallConnection(true);
		}
		else
		{
			// This wall is at least as long. Each end is matched to the nearer end of the other
			// wall, and if that end is more than 0.1 away it is inserted as a new corner. Example:
			// this wall (0,0)-(10,0) and other wall (6,0)-(3,0). (3,0) is inserted and becomes the
			// linked wall's start, then (6,0) is inserted after it, leaving (3,0)-(6,0).
			int nextCornerIndex = this.NextCorner(cornerIndex);
			int otherNextCornerIndex = wallConnection.otherRoom.NextCorner(wallConnection.otherRoomWallIndex);
			UGCLevel.UGCVector2 start = this.corners[cornerIndex];
			UGCLevel.UGCVector2 end = this.corners[nextCornerIndex];
			UGCLevel.UGCVector2 otherStart = wallConnection.otherRoom.corners[wallConnection.otherRoomWallIndex];
			UGCLevel.UGCVector2 otherEnd = wallConnection.otherRoom.corners[otherNextCornerIndex];
			float startToOtherStart = UGCLevel.UGCVector2.Distance(start, otherStart);
			float startToOtherEnd = UGCLevel.UGCVector2.Distance(start, otherEnd);
			if (startToOtherStart < startToOtherEnd)
			{
				if (startToOtherStart > 0.1f)
				{
					this.AddCorner(cornerIndex, otherStart);
					// cornerIndex moves to the inserted corner so the link below lands on the new
					// middle wall. end is re-read because the next corner has shifted.
					cornerIndex++;
					nextCornerIndex = this.NextCorner(cornerIndex);
					end = this.corners[nextCornerIndex];
				}
			}
			else if (startToOtherEnd > 0.1f)
			{
				this.AddCorner(cornerIndex, otherEnd);
				cornerIndex++;
				nextCornerIndex = this.NextCorner(cornerIndex);
				end = this.corners[nextCornerIndex];
			}
			// The end-side insertion goes after cornerIndex, splitting the remaining wall. The
			// link stays on cornerIndex.
			float endToOtherStart = UGCLevel.UGCVector2.Distance(end, otherStart);
			float endToOtherEnd = UGCLevel.UGCVector2.Distance(end, otherEnd);
			if (endToOtherStart < endToOtherEnd)
			{
				if (endToOtherStart > 0.1f)
				{
					this.AddCorner(cornerIndex, otherStart);
				}
			}
			else if (endToOtherEnd > 0.1f)
			{
				this.AddCorner(cornerIndex, otherEnd);
			}
			Debug.Log("CreateWallConnection");
			// Both sides point at each other's wall index. cornerIndex here already includes any
			// corners inserted above.
			this.roomState.wallConnections[cornerIndex].Set(wallConnection.otherRoom, wallConnection.otherRoomWallIndex);
			// If the link still reports IsConnectedToNothing, the stored door type loses its 200
			// offset. Otherwise it resets to 0. The other room's entry gets the same treatment
			// below.
			if (this.roomState.wallConnections[cornerIndex].IsConnectedToNothing())
			{
				this.roomState.wallConnections[cornerIndex].doorType -= 200;
			}
			else
			{
				this.roomState.wallConnections[cornerIndex].doorType = 0;
			}
			wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].Set(this, cornerIndex);
			if (wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].IsConnectedToNothing())
			{
				wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorType -= 200;
			}
			else
			{
				wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorType = 0;
			}
		}
	}

	/// <summary>
	/// Reports whether the outline is wound the wrong way for the generated faces. It reads the
	/// walls mesh, so UpdateWallMesh must run first.
	/// </summary>
	public bool IsLevelInverted()
	{
		// Without a floor there is no floor collider to probe, so the winding is read from the
		// signed area of the wall outline instead.
		if (!this.roomState.roomInfo.haveFloor)
		{
			Vector3[] wallVertices = this.mesh.vertices;
			int wallCount = this.corners.Count;
			float signedArea = 0f;
			// This is the shoelace sum over each wall's bottom start (vertex i*4) and bottom end
			// (i*4+2). In the default square (-5,-5),(5,-5),(5,5),(-5,5), each wall adds 50 for a
			// total of 200, so it is not inverted.
			for (int i = 0; i < wallCount; i++)
			{
				Vector3 start = wallVertices[i * 4];
				Vector3 end = wallVertices[i * 4 + 2];
				signedArea += start.x * end.z - end.x * start.z;
			}
			return signedArea < 0f;
		}
		// With a floor, a probe starts one unit above the first corner, moved 0.05 along the
		// average of the first and last walls' normals (vertex n*4-2 is the last wall's bottom
		// end), and casts 10 units down at the floor collider.
		Vector3 probeOrigin = base.transform.TransformPoint(this.mesh.vertices[0]);
		probeOrigin.y += 1f;
		Vector3 averageNormal = (base.transform.TransformVector(this.mesh.normals[0]) + base.transform.TransformVector(this.mesh.normals[this.corners.Count * 4 - 2])) * 0.5f;
		RaycastHit hit;
		// A correctly wound outline has inward normals, (0,0,1) and (1,0,0) for the default
		// square, so the probe lands over the floor. Reversed winding pushes it outside, and the
		// miss reports inversion.
		return !this.floorCollider.Raycast(new Ray(probeOrigin + averageNormal * 0.05f, Vector3.down), out hit, 10f);
	}

	/// <summary>
	/// includeHiddenWalls also counts walls marked as connected to nothing, as well as walls linked
	/// to a room.
	/// </summary>
	public bool HasAWallConnection(bool includeHiddenWalls = false)
	{
		int count = this.corners.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.roomState.wallConnections[i].otherRoomWallIndex >= 0 || (includeHiddenWalls && this.roomState.wallConnections[i].IsConnectedToNothing()))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True if the wall before or after is linked. The wall itself is not checked.
	/// </summary>
	public bool HasAdjacentWallConnection(int wallCornerIndex)
	{
		return this.roomState.wallConnections[this.PreviousCorner(wallCornerIndex)].otherRoomWallIndex >= 0 || this.roomState.wallConnections[this.NextCorner(wallCornerIndex)].otherRoomWallIndex >= 0;
	}

	/// <summary>
	/// A pending snap link to otherRoom counts as well as the stored links.
	/// </summary>
	public bool HasWallConnectionToRoom(LevelEditorRoom otherRoom)
	{
		if (this.temporaryWallConnectionCornerIndex >= 0 && this.temporaryWallConnection.otherRoom == otherRoom)
		{
			return true;
		}
		int count = this.corners.Count;
		for (int i = 0; i < count; i++)
		{
			if (this.roomState.wallConnections[i].otherRoom == otherRoom)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Matches the pending link or the stored link of wall cornerIndex against a given room and
	/// wall index. includeAdjacentWalls plays no part in the result.
	/// </summary>
	public bool HasWallConnection(int cornerIndex, LevelEditorRoom otherRoom, int otherRoomCornerIndex, bool includeAdjacentWalls = true, bool includeTemporaryConnection = true)
	{
		bool result = false;
		if (includeTemporaryConnection && this.temporaryWallConnectionCornerIndex == cornerIndex && this.temporaryWallConnection.otherRoom == otherRoom && this.temporaryWallConnection.otherRoomWallIndex == otherRoomCornerIndex)
		{
			result = true;
		}
		if (!result)
		{
			result = (this.roomState.wallConnections[cornerIndex].otherRoom == otherRoom && this.roomState.wallConnections[cornerIndex].otherRoomWallIndex == otherRoomCornerIndex);
		}
		return result;
	}

	/// <summary>
	/// Tests whether two room outlines overlap. Crossing edges are checked first, then whether one
	/// of the other room's corners lies inside this room's floor.
	/// </summary>
	public bool IntersectsOtherRoom(LevelEditorRoom other)
	{
		bool result = false;
		bool boundsIntersect = this.bounds.Intersects(other.bounds);
		bool connected = this.HasWallConnectionToRoom(other);
		// Edges are compared only when the bounds overlap or the rooms are linked. Linked rooms
		// share wall lines, so any pair involving a linked wall or a wall next to one is skipped.
		if (connected || boundsIntersect)
		{
			int cornerCount = this.corners.Count;
			int otherCornerCount = other.corners.Count;
			bool intersects = false;
			for (int i = 0; i < cornerCount && !intersects; i++)
			{
				// Previous and next indices wrap, so wall 0's previous wall is the last one.
				int previousIndex = (i != 0) ? (i - 1) : (cornerCount - 1);
				int nextIndex = (i + 1) % cornerCount;
				UGCLevel.UGCVector2 wallStart = this.WorldSpaceCorner(i, false);
				UGCLevel.UGCVector2 wallEnd = this.WorldSpaceCorner((i + 1) % cornerCount, false);
				for (int j = 0; j < otherCornerCount && !intersects; j++)
				{
					int otherPreviousIndex = (j != 0) ? (j - 1) : (otherCornerCount - 1);
					int otherNextIndex = (j + 1) % otherCornerCount;
					if (!this.HasWallConnection(i, other, j, false, true) && !this.HasWallConnection(i, other, otherPreviousIndex, false, true) && !this.HasWallConnection(i, other, otherNextIndex, false, true) && !this.HasWallConnection(previousIndex, other, j, false, true) && !this.HasWallConnection(nextIndex, other, j, false, true))
					{
						UGCLevel.UGCVector2 otherStart = other.WorldSpaceCorner(j, false);
						UGCLevel.UGCVector2 otherEnd = other.WorldSpaceCorner((j + 1) % otherCornerCount, false);
						// The test is strict, so segments that only touch or lie along the same
						// line do not count.
						intersects = LevelEditorRoom.LineSegment2DIntersection(wallStart, wallEnd, otherStart, otherEnd);
						if (intersects)
						{
							Debug.DrawLine(new Vector3(wallStart.x, 0f, wallStart.y), new Vector3(wallEnd.x, 0f, wallEnd.y), Color.red, 10f);
							Debug.DrawLine(new Vector3(otherStart.x, 0f, otherStart.y), new Vector3(otherEnd.x, 0f, otherEnd.y), Color.magenta, 10f);
						}
					}
				}
			}
			// With no crossing edges, one room could still sit wholly inside the other, so each of
			// the other room's corners is tested against this room's floor triangles. Linked rooms
			// skip this step.
			if (!intersects && !connected && boundsIntersect)
			{
				int[] triangles = this.floorMeshFilter.sharedMesh.triangles;
				int triangleIndexCount = triangles.Length;
				Vector3[] vertices = this.floorMeshFilter.sharedMesh.vertices;
				for (int k = 0; k < otherCornerCount; k++)
				{
					UGCLevel.UGCVector2 otherCorner = other.corners[k];
					for (int l = 0; l < triangleIndexCount; l += 3)
					{
						// The triangle vertices are passed in 0, 2, 1 order, which reverses the
						// winding stored by Triangulate.
						intersects = LevelEditorRoom.PointInTriangle2D(otherCorner.x, otherCorner.y, vertices[triangles[l]].x, vertices[triangles[l]].z, vertices[triangles[l + 2]].x, vertices[triangles[l + 2]].z, vertices[triangles[l + 1]].x, vertices[triangles[l + 1]].z);
						if (intersects)
						{
							break;
						}
					}
					if (intersects)
					{
						break;
					}
				}
			}
			result = intersects;
		}
		return result;
	}

	/// <summary>
	/// Tests the room outline against the axis-aligned box spanned by min and max in x and z.
	/// Bounds are checked first, then crossing edges, then whether a room corner lies inside the
	/// box.
	/// </summary>
	public bool IntersectsBox(Vector3 min, Vector3 max)
	{
		bool result = false;
		Bounds box = new Bounds((max + min) * 0.5f, max - min);
		if (this.bounds.Intersects(box))
		{
			// The box corners go round in the order (min,min), (max,min), (max,max), (min,max).
			// PointInBox2D accepts points inside that winding.
			UGCLevel.UGCVector2[] boxCorners = new UGCLevel.UGCVector2[]
			{
				new UGCLevel.UGCVector2(min.x, min.z),
				new UGCLevel.UGCVector2(max.x, min.z),
				new UGCLevel.UGCVector2(max.x, max.z),
				new UGCLevel.UGCVector2(min.x, max.z)
			};
			int count = this.corners.Count;
			int boxCornerCount = 4;
			bool intersects = false;
			for (int i = 0; i < count && !intersects; i++)
			{
				UGCLevel.UGCVector2 wallStart = this.WorldSpaceCorner(i, false);
				UGCLevel.UGCVector2 wallEnd = this.WorldSpaceCorner((i + 1) % count, false);
				for (int j = 0; j < boxCornerCount && !intersects; j++)
				{
					UGCLevel.UGCVector2 edgeStart = boxCorners[j];
					UGCLevel.UGCVector2 edgeEnd = boxCorners[(j + 1) % boxCornerCount];
					intersects = LevelEditorRoom.LineSegment2DIntersection(wallStart, wallEnd, edgeStart, edgeEnd);
					if (intersects)
					{
						Debug.DrawLine(new Vector3(wallStart.x, 0f, wallStart.y), new Vector3(wallEnd.x, 0f, wallEnd.y), Color.red, 10f);
						Debug.DrawLine(new Vector3(edgeStart.x, 0f, edgeStart.y), new Vector3(edgeEnd.x, 0f, edgeEnd.y), Color.magenta, 10f);
					}
				}
			}
			if (!intersects)
			{
				for (int k = 0; k < count; k++)
				{
					UGCLevel.UGCVector2 corner = this.corners[k];
					intersects = LevelEditorRoom.PointInBox2D(corner.x, corner.y, min.x, min.z, max.x, min.z, max.x, max.z, min.x, max.z);
					if (intersects)
					{
						break;
					}
				}
			}
			result = intersects;
		}
		return result;
	}

	/// <summary>
	/// Finds the corner selector nearest the mouse in screen pixels, measured to the selector's
	/// vertical line from the floor up to wall height, so a corner can be grabbed anywhere along
	/// its edge. Returns -1 and float.MaxValue when the best is not within PixelSelectDistanceSqr.
	/// </summary>
	private int CornerInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
	{
		float bestDistSqr = float.MaxValue;
		int bestIndex = -1;
		for (int i = 0; i < this.cornerSelectors.Count; i++)
		{
			WallCornerSelector selector = this.cornerSelectors[i];
			// Every corner highlight is cleared here. DoUpdate re-highlights only the winner.
			selector.Highlighted(false);
			Vector3 mousePosition = InputSystem.GetMousePosition();
			mousePosition.z = 0f;
			Vector3 bottomScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position);
			bottomScreen.z = 0f;
			// Top and bottom of the corner's vertical edge are projected to the screen with depth
			// dropped, so only on-screen distance counts.
			Vector3 topScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position + PrideTor.Vector3Up * this.roomState.roomInfo.wallHeight);
			topScreen.z = 0f;
			float distSqr;
			float topDistSqr = (mousePosition - topScreen).sqrMagnitude;
			float bottomDistSqr = (mousePosition - bottomScreen).sqrMagnitude;
			// When the helper returns true, its out distance joins the two endpoint distances in
			// the minimum. Otherwise only the endpoints count.
			if (PrideTor.DistancePointLineSqr(mousePosition.x, mousePosition.y, 0f, bottomScreen, topScreen, (topScreen - bottomScreen).sqrMagnitude, out distSqr))
			{
				distSqr = Mathf.Min(new float[]
				{
					topDistSqr,
					bottomDistSqr,
					distSqr
				});
			}
			else
			{
				distSqr = Mathf.Min(topDistSqr, bottomDistSqr);
			}
			if (distSqr < bestDistSqr)
			{
				bestDistSqr = distSqr;
				bestIndex = i;
			}
		}
		if (bestDistSqr < LevelEditorRoom.PixelSelectDistanceSqr)
		{
			resultDistSqr = bestDistSqr;
			return bestIndex;
		}
		resultDistSqr = float.MaxValue;
		return -1;
	}

	/// <summary>
	/// Same search over wall centres. It skips selectors that are not shown and leaves the selected
	/// wall's highlight on.
	/// </summary>
	private int CenterInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
	{
		float bestDistSqr = float.MaxValue;
		int bestIndex = -1;
		for (int i = 0; i < this.centerSelectors.Count; i++)
		{
			WallCenterSelector selector = this.centerSelectors[i];
			if (this.wallCenterSelected != i)
			{
				selector.Highlighted(false);
			}
			if (selector.shown)
			{
				Vector3 mousePosition = InputSystem.GetMousePosition();
				mousePosition.z = 0f;
				Vector3 bottomScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position);
				bottomScreen.z = 0f;
				Vector3 topScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position + PrideTor.Vector3Up * this.roomState.roomInfo.wallHeight);
				topScreen.z = 0f;
				float distSqr;
				float topDistSqr = (mousePosition - topScreen).sqrMagnitude;
				float bottomDistSqr = (mousePosition - bottomScreen).sqrMagnitude;
				if (PrideTor.DistancePointLineSqr(mousePosition.x, mousePosition.y, 0f, bottomScreen, topScreen, (topScreen - bottomScreen).sqrMagnitude, out distSqr))
				{
					distSqr = Mathf.Min(new float[]
					{
						topDistSqr,
						bottomDistSqr,
						distSqr
					});
				}
				else
				{
					distSqr = Mathf.Min(topDistSqr, bottomDistSqr);
				}
				if (distSqr < bestDistSqr)
				{
					bestDistSqr = distSqr;
					bestIndex = i;
				}
			}
		}
		if (bestDistSqr < LevelEditorRoom.PixelSelectDistanceSqr)
		{
			resultDistSqr = bestDistSqr;
			return bestIndex;
		}
		resultDistSqr = float.MaxValue;
		return -1;
	}

	/// <summary>
	/// Same search with no highlight side effects. ignoreConnected leaves out walls that are
	/// already linked.
	/// </summary>
	public int GetCenterInPixelRangeOfCursor(float pixelDistanceSqr, bool ignoreConnected = false)
	{
		float bestDistSqr = float.MaxValue;
		int bestIndex = -1;
		for (int i = 0; i < this.centerSelectors.Count; i++)
		{
			if (!ignoreConnected || this.roomState.wallConnections[i].otherRoomWallIndex < 0)
			{
				WallCenterSelector selector = this.centerSelectors[i];
				Vector3 mousePosition = InputSystem.GetMousePosition();
				mousePosition.z = 0f;
				Vector3 bottomScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position);
				bottomScreen.z = 0f;
				Vector3 topScreen = IsoCamera.CurrentCamera.WorldToScreenPoint(selector.transform.position + PrideTor.Vector3Up * this.roomState.roomInfo.wallHeight);
				topScreen.z = 0f;
				float distSqr;
				float topDistSqr = (mousePosition - topScreen).sqrMagnitude;
				float bottomDistSqr = (mousePosition - bottomScreen).sqrMagnitude;
				if (PrideTor.DistancePointLineSqr(mousePosition.x, mousePosition.y, 0f, bottomScreen, topScreen, (topScreen - bottomScreen).sqrMagnitude, out distSqr))
				{
					distSqr = Mathf.Min(new float[]
					{
						topDistSqr,
						bottomDistSqr,
						distSqr
					});
				}
				else
				{
					distSqr = Mathf.Min(topDistSqr, bottomDistSqr);
				}
				if (distSqr < bestDistSqr)
				{
					bestDistSqr = distSqr;
					bestIndex = i;
				}
			}
		}
		if (bestDistSqr < LevelEditorRoom.PixelSelectDistanceSqr)
		{
			return bestIndex;
		}
		return -1;
	}

	/// <summary>
	/// Rebuilds geometry, then the editor-only selectors and settings snapshot, then materials, and
	/// sets VisualiseRecastGraph.RequireUpdate. The snapshot stops LateUpdate from seeing the same
	/// settings as changed again.
	/// </summary>
	public void FullRegenerate()
	{
		this.GenerateRoom();
		if (!this.playing)
		{
			this.UpdateCornerSelectors();
			this.roomState.roomInfo.CopyTo(this.previousRoomInfo);
		}
		this.ApplyRoomMaterials();
		VisualiseRecastGraph.RequireUpdate = true;
	}

	/// <summary>
	/// Builds a vector by swapping the wall direction's components: a wall along (1,0) gives
	/// (0,0,1), and one along (0,-1) gives (-1,0,0). UpdateWallMesh compares two linked walls'
	/// values by dot product to tell whether they face the same way.
	/// </summary>
	public Vector3 GetWallNormal(int cornerIndex)
	{
		int nextIndex = this.NextCorner(cornerIndex);
		UGCLevel.UGCVector2 direction = new UGCLevel.UGCVector2(this.corners[nextIndex].x - this.corners[cornerIndex].x, this.corners[nextIndex].y - this.corners[cornerIndex].y);
		direction.Normalize();
		return new Vector3(direction.y, 0f, direction.x);
	}

	/// <summary>
	/// Builds the walls mesh with two submeshes per wall: submesh i is the wall's front and n+i its
	/// back. Vertices come in blocks of 4n: wall quads at i*4, opening quads at 4n+i*4, and a
	/// mirrored copy of both at 8n. A 4-corner room therefore has 64 vertices and 8 submeshes.
	/// </summary>
	private void UpdateWallMesh(UGCLevel.UGCVector2[] points)
	{
		Vector3 up = new Vector3(0f, 1f, 0f);
		int cornerCount = points.Length;
		// Outlines of fewer than 4 points leave the previous mesh in place.
		if (cornerCount <= 3)
		{
			return;
		}
		Bounds wallBounds = new Bounds(new Vector3(points[0].x, 0f, points[1].y), new Vector3(0f, 0f, 0f));
		int doorVertexOffset = cornerCount * 4;
		int backfaceOffset = doorVertexOffset + cornerCount * 4;
		Vector3[] vertices = new Vector3[backfaceOffset * 2];
		Vector3[] normals = new Vector3[backfaceOffset * 2];
		Vector4[] tangents = new Vector4[backfaceOffset * 2];
		Vector2[] uvs = new Vector2[backfaceOffset * 2];
		int[][] submeshTriangles = new int[cornerCount * 2][];
		float wallDistance = 0f;
		// u runs along the perimeter, so the texture continues across corners. With uvScaleWalls
		// 0.5 and 10-unit walls, wall 0 spans u 0 to 5 and wall 1 spans 5 to 10. v spans 0 to
		// wallHeight times the scale.
		uvs[0] = new Vector2(0f, 0f);
		uvs[1] = new Vector2(0f, this.roomState.roomInfo.wallHeight * this.roomState.roomInfo.uvScaleWalls);
		uvs[backfaceOffset] = uvs[0];
		uvs[backfaceOffset + 1] = uvs[1];
		for (int i = 0; i < cornerCount; i++)
		{
			int nextIndex = this.NextCorner(i);
			this.PreviousCorner(i);
			int bottomStart = i * 4;
			int topStart = i * 4 + 1;
			int bottomEnd = i * 4 + 2;
			int topEnd = i * 4 + 3;
			// Each wall's start UVs copy the previous wall's end UVs, which keeps u continuous.
			if (i > 0)
			{
				uvs[bottomStart] = uvs[bottomStart - 2];
				uvs[topStart] = uvs[bottomStart - 1];
				uvs[backfaceOffset + bottomStart] = uvs[bottomStart];
				uvs[backfaceOffset + topStart] = uvs[topStart];
			}
			vertices[bottomStart] = new Vector3(points[i].x, 0f, points[i].y);
			vertices[topStart] = new Vector3(points[i].x, this.roomState.roomInfo.wallHeight, points[i].y);
			vertices[bottomEnd] = new Vector3(points[nextIndex].x, 0f, points[nextIndex].y);
			vertices[topEnd] = new Vector3(points[nextIndex].x, this.roomState.roomInfo.wallHeight, points[nextIndex].y);
			vertices[backfaceOffset + bottomStart] = vertices[bottomStart];
			vertices[backfaceOffset + topStart] = vertices[topStart];
			vertices[backfaceOffset + bottomEnd] = vertices[bottomEnd];
			vertices[backfaceOffset + topEnd] = vertices[topEnd];
			wallBounds.Encapsulate(vertices[bottomStart]);
			wallBounds.Encapsulate(vertices[topStart]);
			Vector3 wallVector = vertices[bottomEnd] - vertices[bottomStart];
			// Cross(direction, up) gives (0,0,1) for a wall along +x, which faces the inside of a
			// counter-clockwise outline. IsLevelInverted relies on this. The mirrored copy gets
			// the negated normal.
			Vector3 wallNormal = Vector3.Cross(wallVector.normalized, up);
			this.wallNormals[i] = wallNormal;
			normals[bottomStart] = wallNormal;
			normals[topStart] = wallNormal;
			normals[bottomEnd] = wallNormal;
			normals[topEnd] = wallNormal;
			normals[backfaceOffset + bottomStart] = -wallNormal;
			normals[backfaceOffset + topStart] = normals[backfaceOffset + bottomStart];
			normals[backfaceOffset + bottomEnd] = normals[backfaceOffset + bottomStart];
			normals[backfaceOffset + topEnd] = normals[backfaceOffset + bottomStart];
			// The tangent runs along the wall. Its w sign is flipped on the back copy to match the
			// flipped normal.
			wallNormal = Vector3.Cross(up, wallNormal);
			tangents[bottomStart] = new Vector4(wallNormal.x, wallNormal.y, wallNormal.z, 1f);
			tangents[topStart] = tangents[bottomStart];
			tangents[bottomEnd] = tangents[bottomStart];
			tangents[topEnd] = tangents[bottomStart];
			tangents[backfaceOffset + bottomStart] = new Vector4(wallNormal.x, wallNormal.y, wallNormal.z, -1f);
			tangents[backfaceOffset + topStart] = tangents[backfaceOffset + bottomStart];
			tangents[backfaceOffset + bottomEnd] = tangents[backfaceOffset + bottomStart];
			tangents[backfaceOffset + topEnd] = tangents[backfaceOffset + bottomStart];
			// The wall length feeds both the running u coordinate and the door placement below.
			UGCLevel.UGCVector2 wallDirection = points[nextIndex] - points[i];
			float wallLength = wallDirection.magnitude;
			wallDirection /= wallLength;
			wallDistance += wallLength;
			Vector2 uvBottomEnd = new Vector2(wallDistance * this.roomState.roomInfo.uvScaleWalls, 0f);
			Vector2 uvTopEnd = new Vector2(uvBottomEnd.x, this.roomState.roomInfo.wallHeight * this.roomState.roomInfo.uvScaleWalls);
			uvs[bottomEnd] = uvBottomEnd;
			uvs[topEnd] = uvTopEnd;
			uvs[backfaceOffset + bottomEnd] = uvs[bottomEnd];
			uvs[backfaceOffset + topEnd] = uvs[topEnd];
			bool connectedToNothing = this.roomState.wallConnections[i].IsConnectedToNothing();
			bool buildFront;
			bool buildBack;
			// Solid branch: the wall is unlinked, or linked with the Wall door type, and is not
			// marked as connected to nothing. Unlinked walls get both faces.
			if ((this.roomState.wallConnections[i].otherRoomWallIndex < 0 || this.roomState.wallConnections[i].doorType == UGCLevel.WallConnection.DoorType_Wall) && !connectedToNothing)
			{
				buildFront = true;
				buildBack = true;
				if (this.roomState.wallConnections[i].otherRoomWallIndex >= 0)
				{
					LevelEditorRoom otherRoom = this.roomState.wallConnections[i].otherRoom;
					UGCLevel.UGCVector2 wallCenter = (points[i] + points[this.NextCorner(i)]) * 0.5f;
					// When two linked walls face the same way, only one face is drawn. The room
					// whose corners average nearer the wall centre builds its front, and the other
					// room's wall builds only its back. Linked walls facing opposite ways build
					// just the front.
					if (Vector3.Dot(this.GetWallNormal(i), otherRoom.GetWallNormal(this.roomState.wallConnections[i].otherRoomWallIndex)) > 0f)
					{
						List<UGCLevel.UGCVector2> ownCorners = this.corners;
						List<UGCLevel.UGCVector2> otherCorners = otherRoom.corners;
						int ownCount = ownCorners.Count;
						int otherCount = otherCorners.Count;
						float ownAverageDistance = 0f;
						float otherAverageDistance = 0f;
						for (int j = 0; j < ownCount; j++)
						{
							ownAverageDistance += (ownCorners[j] - wallCenter).magnitude;
						}
						ownAverageDistance /= ownCount;
						for (int k = 0; k < otherCount; k++)
						{
							otherAverageDistance += (otherCorners[k] - wallCenter).magnitude;
						}
						otherAverageDistance /= otherCount;
						buildFront = (ownAverageDistance < otherAverageDistance);
						buildBack = !buildFront;
					}
					else
					{
						buildFront = true;
						buildBack = false;
					}
				}
				if (buildFront)
				{
					submeshTriangles[i] = new int[6];
					submeshTriangles[i][0] = bottomStart;
					submeshTriangles[i][1] = bottomEnd;
					submeshTriangles[i][2] = topStart;
					submeshTriangles[i][3] = bottomEnd;
					submeshTriangles[i][4] = topEnd;
					submeshTriangles[i][5] = topStart;
				}
				else
				{
					// A face that is not built gets a three-index array of zeros, a single
					// degenerate triangle, so every submesh slot still exists for SetTriangles and
					// for the material array.
					submeshTriangles[i] = new int[3];
				}
				if (buildBack)
				{
					submeshTriangles[cornerCount + i] = new int[6];
					submeshTriangles[cornerCount + i][0] = backfaceOffset + bottomStart;
					submeshTriangles[cornerCount + i][1] = backfaceOffset + topStart;
					submeshTriangles[cornerCount + i][2] = backfaceOffset + bottomEnd;
					submeshTriangles[cornerCount + i][3] = backfaceOffset + bottomEnd;
					submeshTriangles[cornerCount + i][4] = backfaceOffset + topStart;
					submeshTriangles[cornerCount + i][5] = backfaceOffset + topEnd;
				}
				else
				{
					submeshTriangles[cornerCount + i] = new int[3];
				}
			}
			else
			{
				// Opening branch: the wall is linked with a door or open type, or marked as
				// connected to nothing. It is built as a frame around an opening quad.
				float openingTop = this.roomState.roomInfo.wallHeight;
				UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[i];
				LevelEditorRoom otherRoom = wallConnection.otherRoom;
				UGCLevel.UGCVector2 openingStart = points[i];
				UGCLevel.UGCVector2 openingEnd = points[this.NextCorner(i)];
				UGCLevel.UGCVector2 wallCenter = (openingStart + openingEnd) * 0.5f;
				float openingBottom;
				float openingStartT;
				float openingEndT;
				byte doorType;
				// Walls marked as connected to nothing open from the floor with both faces drawn.
				// Their stored door type carries the 200 offset, removed here before comparing.
				if (connectedToNothing)
				{
					openingBottom = 0f;
					doorType = (byte)(wallConnection.doorType - 200);
					buildFront = true;
					buildBack = true;
				}
				else
				{
					// A linked opening starts at the other room's floor when that is higher,
					// measured from this room's height. Rooms at y 0 and 1.5 give an opening
					// bottom of 1.5 in the lower room and 0 in the higher one.
					openingBottom = Mathf.Max(0f, otherRoom.transform.position.y - base.transform.position.y);
					Debug.DrawLine(new Vector3(wallCenter.x, 1f, wallCenter.y), new Vector3(wallCenter.x, 1f, wallCenter.y) + otherRoom.GetWallNormal(wallConnection.otherRoomWallIndex), Color.red, 2f);
					Debug.DrawLine(new Vector3(wallCenter.x, 1.5f, wallCenter.y), new Vector3(wallCenter.x, 1.5f, wallCenter.y) + otherRoom.GetWallNormal(wallConnection.otherRoomWallIndex), Color.green, 2f);
					if (Vector3.Dot(this.GetWallNormal(i), otherRoom.GetWallNormal(wallConnection.otherRoomWallIndex)) > 0f)
					{
						List<UGCLevel.UGCVector2> ownCorners = this.corners;
						List<UGCLevel.UGCVector2> otherCorners = otherRoom.corners;
						int ownCount = ownCorners.Count;
						int otherCount = otherCorners.Count;
						float ownAverageDistance = 0f;
						float otherAverageDistance = 0f;
						for (int l = 0; l < ownCount; l++)
						{
							ownAverageDistance += (ownCorners[l] - wallCenter).magnitude;
						}
						ownAverageDistance /= ownCount;
						for (int m = 0; m < otherCount; m++)
						{
							otherAverageDistance += (otherCorners[m] - wallCenter).magnitude;
						}
						otherAverageDistance /= otherCount;
						buildFront = (ownAverageDistance < otherAverageDistance);
						buildBack = !buildFront;
					}
					else
					{
						buildFront = true;
						buildBack = false;
					}
					doorType = wallConnection.doorType;
				}
				// Door types get a fixed-size opening centred on the wall. openingStartT and
				// openingEndT are fractions of the wall length, so a 2-wide door on a 10-unit wall
				// spans t 0.4 to 0.6.
				if (doorType == UGCLevel.WallConnection.DoorType_Single || doorType == UGCLevel.WallConnection.DoorType_SingleRedKey || doorType == UGCLevel.WallConnection.DoorType_SingleBlueKey || doorType == UGCLevel.WallConnection.DoorType_SingleYellowKey)
				{
					openingTop = openingBottom + UGCLevel.WallConnection.SingleDoorHeight;
					openingStart = wallCenter;
					openingStart -= wallDirection * UGCLevel.WallConnection.SingleDoorWidth * 0.5f;
					openingEnd = openingStart + wallDirection * UGCLevel.WallConnection.SingleDoorWidth;
					UGCLevel.UGCVector2 offset = openingStart - points[i];
					openingStartT = offset.magnitude / wallLength;
					offset = openingEnd - points[i];
					openingEndT = offset.magnitude / wallLength;
				}
				else if (doorType == UGCLevel.WallConnection.DoorType_Double || doorType == UGCLevel.WallConnection.DoorType_DoubleRedKey || doorType == UGCLevel.WallConnection.DoorType_DoubleBlueKey || doorType == UGCLevel.WallConnection.DoorType_DoubleYellowKey)
				{
					openingTop = openingBottom + UGCLevel.WallConnection.DoubleDoorHeight;
					openingStart = wallCenter;
					openingStart -= wallDirection * UGCLevel.WallConnection.DoubleDoorWidth * 0.5f;
					openingEnd = openingStart + wallDirection * UGCLevel.WallConnection.DoubleDoorWidth;
					UGCLevel.UGCVector2 offset = openingStart - points[i];
					openingStartT = offset.magnitude / wallLength;
					offset = openingEnd - points[i];
					openingEndT = offset.magnitude / wallLength;
				}
				else
				{
					// Other types open the whole width. The top stops at the lower of the two
					// rooms' ceilings, both measured from this room's floor.
					if (!connectedToNothing)
					{
						openingTop = Mathf.Min(this.roomState.roomInfo.wallHeight, otherRoom.transform.position.y - base.transform.position.y + otherRoom.roomState.roomInfo.wallHeight);
					}
					openingStartT = 0f;
					openingEndT = 1f;
				}
				// The opening quad uses the second vertex block. It is never filled itself and
				// only serves as the inner edge of the frame.
				int cutBottomStart = doorVertexOffset + bottomStart;
				int cutTopStart = doorVertexOffset + topStart;
				int cutBottomEnd = doorVertexOffset + bottomEnd;
				int cutTopEnd = doorVertexOffset + topEnd;
				vertices[cutBottomStart] = new Vector3(openingStart.x, openingBottom, openingStart.y);
				vertices[cutTopStart] = new Vector3(openingStart.x, openingTop, openingStart.y);
				vertices[cutBottomEnd] = new Vector3(openingEnd.x, openingBottom, openingEnd.y);
				vertices[cutTopEnd] = new Vector3(openingEnd.x, openingTop, openingEnd.y);
				vertices[backfaceOffset + cutBottomStart] = vertices[cutBottomStart];
				vertices[backfaceOffset + cutTopStart] = vertices[cutTopStart];
				vertices[backfaceOffset + cutBottomEnd] = vertices[cutBottomEnd];
				vertices[backfaceOffset + cutTopEnd] = vertices[cutTopEnd];
				wallVector = vertices[cutBottomEnd] - vertices[cutBottomStart];
				wallNormal = Vector3.Cross(wallVector.normalized, up);
				normals[cutBottomStart] = wallNormal;
				normals[cutTopStart] = wallNormal;
				normals[cutBottomEnd] = wallNormal;
				normals[cutTopEnd] = wallNormal;
				normals[backfaceOffset + cutBottomStart] = -wallNormal;
				normals[backfaceOffset + cutTopStart] = -wallNormal;
				normals[backfaceOffset + cutBottomEnd] = -wallNormal;
				normals[backfaceOffset + cutTopEnd] = -wallNormal;
				wallNormal = Vector3.Cross(up, wallNormal);
				Vector4 tangent = new Vector4(wallNormal.x, wallNormal.y, wallNormal.z, 1f);
				tangents[cutBottomStart] = (tangents[cutTopStart] = (tangents[cutBottomEnd] = (tangents[cutTopEnd] = tangent)));
				tangent = new Vector4(wallNormal.x, wallNormal.y, wallNormal.z, -1f);
				tangents[backfaceOffset + cutBottomStart] = (tangents[backfaceOffset + cutTopStart] = (tangents[backfaceOffset + cutBottomEnd] = (tangents[backfaceOffset + cutTopEnd] = tangent)));
				// The opening's UVs are interpolated inside the wall's own UV rectangle, so the
				// frame's texture lines up with a solid wall.
				float uStart = Mathf.Lerp(uvs[bottomStart].x, uvBottomEnd.x, openingStartT);
				float uEnd = Mathf.Lerp(uvs[bottomStart].x, uvBottomEnd.x, openingEndT);
				float vBottomT = openingBottom / this.roomState.roomInfo.wallHeight;
				float vTopT = openingTop / this.roomState.roomInfo.wallHeight;
				float vBottom = Mathf.Lerp(uvBottomEnd.y, uvTopEnd.y, vBottomT);
				float vTop = Mathf.Lerp(uvBottomEnd.y, uvTopEnd.y, vTopT);
				uvs[cutBottomStart] = new Vector2(uStart, vBottom);
				uvs[cutTopStart] = new Vector2(uStart, vTop);
				uvs[cutBottomEnd] = new Vector2(uEnd, vBottom);
				uvs[cutTopEnd] = new Vector2(uEnd, vTop);
				uvs[backfaceOffset + cutBottomStart] = uvs[cutBottomStart];
				uvs[backfaceOffset + cutTopStart] = uvs[cutTopStart];
				uvs[backfaceOffset + cutBottomEnd] = uvs[cutBottomEnd];
				uvs[backfaceOffset + cutTopEnd] = uvs[cutTopEnd];
				int triangleIndex = 0;
				// Eight triangles fill the wall around the hole: two each for the strips left of,
				// above, right of and below the opening. A full-width opening from the floor
				// leaves only the top strip with any area.
				if (buildFront)
				{
					submeshTriangles[i] = new int[24];
					submeshTriangles[i][triangleIndex] = cutBottomStart;
					submeshTriangles[i][triangleIndex + 1] = topStart;
					submeshTriangles[i][triangleIndex + 2] = bottomStart;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutBottomStart;
					submeshTriangles[i][triangleIndex + 1] = cutTopStart;
					submeshTriangles[i][triangleIndex + 2] = topStart;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutTopStart;
					submeshTriangles[i][triangleIndex + 1] = topEnd;
					submeshTriangles[i][triangleIndex + 2] = topStart;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutTopStart;
					submeshTriangles[i][triangleIndex + 1] = cutTopEnd;
					submeshTriangles[i][triangleIndex + 2] = topEnd;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutTopEnd;
					submeshTriangles[i][triangleIndex + 1] = bottomEnd;
					submeshTriangles[i][triangleIndex + 2] = topEnd;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutTopEnd;
					submeshTriangles[i][triangleIndex + 1] = cutBottomEnd;
					submeshTriangles[i][triangleIndex + 2] = bottomEnd;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutBottomEnd;
					submeshTriangles[i][triangleIndex + 1] = bottomStart;
					submeshTriangles[i][triangleIndex + 2] = bottomEnd;
					triangleIndex += 3;
					submeshTriangles[i][triangleIndex] = cutBottomEnd;
					submeshTriangles[i][triangleIndex + 1] = cutBottomStart;
					submeshTriangles[i][triangleIndex + 2] = bottomStart;
					triangleIndex += 3;
				}
				else
				{
					submeshTriangles[i] = new int[3];
				}
				// The back frame uses the mirrored vertices with each triangle's winding reversed,
				// so it faces the opposite side.
				if (buildBack)
				{
					triangleIndex = 0;
					submeshTriangles[cornerCount + i] = new int[24];
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutBottomStart;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + bottomStart;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + topStart;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutBottomStart;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + topStart;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + cutTopStart;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutTopStart;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + topStart;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + topEnd;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutTopStart;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + topEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + cutTopEnd;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutTopEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + topEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + bottomEnd;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutTopEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + bottomEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + cutBottomEnd;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutBottomEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + bottomEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + bottomStart;
					triangleIndex += 3;
					submeshTriangles[cornerCount + i][triangleIndex] = backfaceOffset + cutBottomEnd;
					submeshTriangles[cornerCount + i][triangleIndex + 1] = backfaceOffset + bottomStart;
					submeshTriangles[cornerCount + i][triangleIndex + 2] = backfaceOffset + cutBottomStart;
					triangleIndex += 3;
				}
				else
				{
					submeshTriangles[cornerCount + i] = new int[3];
				}
			}
		}
		if (this.mesh == null)
		{
			this.mesh = new Mesh();
			this.mesh.hideFlags = HideFlags.DontSave;
			this.wallsMeshFilter.sharedMesh = this.mesh;
		}
		else
		{
			this.mesh.Clear();
		}
		this.mesh.vertices = vertices;
		this.mesh.normals = normals;
		this.mesh.tangents = tangents;
		this.mesh.uv = uvs;
		// One submesh per face slot, matching the 2n materials set by ApplyRoomMaterials.
		this.mesh.subMeshCount = cornerCount * 2;
		for (int n = 0; n < cornerCount * 2; n++)
		{
			this.mesh.SetTriangles(submeshTriangles[n], n);
		}
		// The bounds come from the wall corners and heights collected above.
		this.mesh.bounds = wallBounds;
		if (this.wallsHighlightMesh == null)
		{
			this.wallsHighlightMesh = new Mesh();
			this.wallsHighlightMeshFilter.sharedMesh = this.wallsHighlightMesh;
		}
		this.wallsHighlightMesh.Clear();
		// The highlight mesh takes mesh.triangles, which merges all submeshes into one, so a
		// single highlight material covers every wall. The walls collider then switches to this
		// merged mesh.
		this.wallsHighlightMesh.vertices = this.mesh.vertices;
		this.wallsHighlightMesh.normals = this.mesh.normals;
		this.wallsHighlightMesh.tangents = this.mesh.tangents;
		this.wallsHighlightMesh.triangles = this.mesh.triangles;
		this.wallsHighlightMesh.bounds = wallBounds;
		this.wallsCollider.sharedMesh = this.wallsHighlightMesh;
	}

	/// <summary>
	/// Places xform at the wall's midpoint, at the higher of the two rooms' yPosition, or at the
	/// room's own yPosition for walls marked as connected to nothing. LookRotation along the wall
	/// followed by a 90° turn about y leaves its forward axis across the wall.
	/// </summary>
	public void AlignGameObjectToDoorway(Transform xform, int corner)
	{
		UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[corner];
		UGCLevel.UGCVector2 direction = this.corners[this.NextCorner(corner)] - this.corners[corner];
		float wallLength = direction.magnitude;
		direction /= wallLength;
		float floorHeight;
		if (wallConnection.IsConnectedToNothing())
		{
			floorHeight = this.roomState.roomInfo.yPosition;
		}
		else
		{
			floorHeight = Mathf.Max(this.roomState.roomInfo.yPosition, wallConnection.otherRoom.roomState.roomInfo.yPosition);
		}
		Vector3 position = new Vector3(this.corners[corner].x, 0f, this.corners[corner].y);
		position.x += direction.x * wallLength * 0.5f;
		position.z += direction.y * wallLength * 0.5f;
		position.y = floorHeight;
		xform.position = position;
		xform.rotation = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.y), PrideTor.Vector3Up) * Quaternion.Euler(0f, 90f, 0f);
	}

	/// <summary>
	/// Returns the same placement as AlignGameObjectToDoorway, plus the stored door type including
	/// any 200 offset.
	/// </summary>
	public void GetPositionAndRotationForDoor(int corner, out Vector3 position, out Quaternion rotation, out int doorType)
	{
		UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[corner];
		UGCLevel.UGCVector2 direction = this.corners[this.NextCorner(corner)] - this.corners[corner];
		float wallLength = direction.magnitude;
		direction /= wallLength;
		float floorHeight;
		if (wallConnection.IsConnectedToNothing())
		{
			floorHeight = this.roomState.roomInfo.yPosition;
		}
		else
		{
			floorHeight = Mathf.Max(this.roomState.roomInfo.yPosition, wallConnection.otherRoom.roomState.roomInfo.yPosition);
		}
		Vector3 doorPosition = new Vector3(this.corners[corner].x, 0f, this.corners[corner].y);
		doorPosition.x += direction.x * wallLength * 0.5f;
		doorPosition.z += direction.y * wallLength * 0.5f;
		doorPosition.y = floorHeight;
		position = doorPosition;
		rotation = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.y), PrideTor.Vector3Up) * Quaternion.Euler(0f, 90f, 0f);
		doorType = wallConnection.doorType;
	}

	/// <summary>
	/// Floor meshes need haveFloor, a floor filter and more than 3 points. Otherwise the existing
	/// floor mesh is left as it was.
	/// </summary>
	private void UpdateFloorMesh(Vector3[] points, int[] indices)
	{
		if (!this.roomState.roomInfo.haveFloor || !this.floorMeshFilter || points.Length <= 3)
		{
			return;
		}
		if (this.floorMesh == null)
		{
			this.floorMesh = new Mesh();
			this.floorMeshFilter.sharedMesh = this.floorMesh;
		}
		Bounds floorBounds = new Bounds(new Vector3(points[0].x, 0f, points[1].z), new Vector3(1f, 1f, 1f));
		int pointCount = points.Length;
		Vector3[] vertices = new Vector3[pointCount * 2];
		Vector3[] normals = new Vector3[pointCount * 2];
		Vector4[] tangents = new Vector4[pointCount * 2];
		Vector2[] uvs = new Vector2[pointCount * 2];
		// Points arrive with z already holding the outline's second coordinate, since GenerateRoom
		// swaps it in. Vertex i and pointCount+i share a position but face up and down
		// respectively.
		for (int i = 0; i < pointCount; i++)
		{
			vertices[i] = new Vector3(points[i].x, 0f, points[i].z);
			vertices[pointCount + i] = vertices[i];
			floorBounds.Encapsulate(vertices[i]);
			normals[i] = Vector3.up;
			normals[pointCount + i] = Vector3.down;
			tangents[i] = new Vector4(1f, 0f, 0f, -1f);
			tangents[pointCount + i] = new Vector4(1f, 0f, 0f, 1f);
			// Floor UVs are the local x/z position times uvScaleFloor, so textures line up across
			// the floor regardless of its shape.
			uvs[i] = new Vector2(points[i].x, points[i].z) * this.roomState.roomInfo.uvScaleFloor;
			uvs[pointCount + i] = uvs[i];
		}
		this.floorMesh.Clear();
		this.floorMesh.vertices = vertices;
		this.floorMesh.normals = normals;
		this.floorMesh.tangents = tangents;
		this.floorMesh.uv = uvs;
		// Backfaces are added when the floor asks for them, or in play when walls ask for them.
		if (this.roomState.roomInfo.doBackfacesOnFloor || (this.playing && this.roomState.roomInfo.doBackfacesOnWalls))
		{
			int indexCount = indices.Length;
			Array.Resize<int>(ref indices, indexCount * 2);
			int doubledCount = indices.Length;
			for (int j = indexCount; j < doubledCount; j += 3)
			{
				// Back triangles use the second vertex copy with the last two indices swapped.
				// With pointCount 5, (0,1,2) becomes (5,7,6).
				indices[j] = indices[j - indexCount] + pointCount;
				indices[j + 1] = indices[j + 2 - indexCount] + pointCount;
				indices[j + 2] = indices[j + 1 - indexCount] + pointCount;
			}
		}
		this.floorMesh.triangles = indices;
		this.floorMesh.bounds = floorBounds;
		this.floorCollider.sharedMesh = this.floorMesh;
	}

	/// <summary>
	/// Builds the ceiling from the floor triangulation at wall height. When the ceiling is off, it
	/// empties any existing ceiling mesh and collider.
	/// </summary>
	private void UpdateCeilingMesh(Vector3[] points, int[] indices)
	{
		if (this.roomState.roomInfo.haveCeiling && this.ceilingMeshFilter && points.Length > 3)
		{
			if (this.ceilingMesh == null)
			{
				this.ceilingMesh = new Mesh();
				this.ceilingMeshFilter.sharedMesh = this.ceilingMesh;
			}
			Bounds ceilingBounds = new Bounds(new Vector3(points[0].x, this.roomState.roomInfo.wallHeight, points[1].z), new Vector3(1f, 1f, 1f));
			int pointCount = points.Length;
			Vector3[] vertices = new Vector3[pointCount * 2];
			Vector3[] normals = new Vector3[pointCount * 2];
			Vector4[] tangents = new Vector4[pointCount * 2];
			Vector2[] uvs = new Vector2[pointCount * 2];
			for (int i = 0; i < pointCount; i++)
			{
				vertices[i] = new Vector3(points[i].x, this.roomState.roomInfo.wallHeight, points[i].z);
				vertices[pointCount + i] = vertices[i];
				ceilingBounds.Encapsulate(vertices[i]);
				// The ceiling faces down. Its back copy faces up with a flipped tangent sign.
				normals[i] = new Vector3(0f, -1f, 0f);
				tangents[i] = new Vector4(-1f, 0f, 0f, 1f);
				normals[pointCount + i] = new Vector3(0f, 1f, 0f);
				tangents[pointCount + i] = new Vector4(-1f, 0f, 0f, -1f);
				// The scale is negated, which mirrors the ceiling UVs against the floor's.
				uvs[i] = new Vector2(points[i].x, points[i].z) * -this.roomState.roomInfo.uvScaleCeiling;
				uvs[pointCount + i] = uvs[i];
			}
			this.ceilingMesh.Clear();
			this.ceilingMesh.vertices = vertices;
			this.ceilingMesh.normals = normals;
			this.ceilingMesh.tangents = tangents;
			this.ceilingMesh.uv = uvs;
			int indexCount = indices.Length;
			// The floor uses the triangulation with upward normals, so every ceiling triangle
			// swaps its second and third index. The back copy is made before the swap, so with
			// pointCount 5, (0,1,2) becomes front (0,2,1) and back (5,6,7).
			if (this.roomState.roomInfo.doBackfacesOnCeiling || (this.playing && this.roomState.roomInfo.doBackfacesOnWalls))
			{
				Array.Resize<int>(ref indices, indexCount * 2);
				Array.Copy(indices, 0, indices, indexCount, indexCount);
				for (int j = 0; j < indexCount; j += 3)
				{
					int swap = indices[j + 1];
					indices[j + 1] = indices[j + 2];
					indices[j + 2] = swap;
					indices[indexCount + j] += pointCount;
					indices[indexCount + j + 1] += pointCount;
					indices[indexCount + j + 2] += pointCount;
				}
			}
			else
			{
				// Without a resize, this swap rewrites the indices array GenerateRoom passed in,
				// which is why the floor is built first.
				for (int k = 0; k < indexCount; k += 3)
				{
					int swap = indices[k + 1];
					indices[k + 1] = indices[k + 2];
					indices[k + 2] = swap;
				}
			}
			this.ceilingMesh.triangles = indices;
			this.ceilingMesh.bounds = ceilingBounds;
			// The ceiling collider is attached only in play, so the editor's raycasts do not hit
			// it.
			if (this.playing)
			{
				this.ceilingCollider.sharedMesh = this.ceilingMesh;
			}
		}
		else if (this.ceilingMeshFilter)
		{
			// The mesh is emptied rather than destroyed, and the collider reference is cleared.
			Mesh sharedMesh = this.ceilingMeshFilter.sharedMesh;
			if (sharedMesh)
			{
				sharedMesh.Clear();
				this.ceilingMeshFilter.sharedMesh = sharedMesh;
			}
			this.ceilingCollider.sharedMesh = null;
		}
	}

	/// <summary>
	/// In play mode, draws every wall vertex's normal in red and its tangent in blue, each nudged
	/// by 0.1 in y so the two stay apart.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (Application.isPlaying)
		{
			Vector3[] vertices = this.mesh.vertices;
			Vector3[] normals = this.mesh.normals;
			Vector4[] tangents = this.mesh.tangents;
			for (int i = 0; i < vertices.Length; i++)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawLine(base.transform.TransformPoint(vertices[i]), base.transform.TransformPoint(vertices[i] + normals[i] - new Vector3(0f, 0.1f, 0f)));
				Gizmos.color = Color.blue;
				Vector3 tangentOffset = new Vector3(tangents[i].x, tangents[i].y + 0.1f, tangents[i].z);
				Gizmos.DrawLine(base.transform.TransformPoint(vertices[i]), base.transform.TransformPoint(vertices[i] + tangentOffset));
			}
		}
	}

	/// <summary>
	/// Wraps around the closed outline: with 4 corners, NextCorner(3) is 0.
	/// </summary>
	public int NextCorner(int cornerIndex)
	{
		if (cornerIndex + 1 >= this.corners.Count)
		{
			return 0;
		}
		return cornerIndex + 1;
	}

	/// <summary>
	/// Wraps the other way: PreviousCorner(0) is the last index.
	/// </summary>
	public int PreviousCorner(int cornerIndex)
	{
		if (cornerIndex == 0)
		{
			return this.corners.Count - 1;
		}
		return cornerIndex - 1;
	}

	public float WallLength(int cornerIndex)
	{
		return UGCLevel.UGCVector2.Distance(this.corners[cornerIndex], this.corners[this.NextCorner(cornerIndex)]);
	}

	public float WallLengthSqr(int cornerIndex)
	{
		return UGCLevel.UGCVector2.SqrMagnitude(this.corners[cornerIndex] - this.corners[this.NextCorner(cornerIndex)]);
	}

	/// <summary>
	/// Returns the fraction of the wall from its start to position, so 2.5 along a 10-unit wall
	/// gives 0.25. The error is logged when the direction to position is more than about 8 degrees
	/// off the wall (dot below 0.99), and the value is still returned.
	/// </summary>
	public float PositionInWall(UGCLevel.UGCVector2 position, int cornerIndex)
	{
		UGCLevel.UGCVector2 wallDirection = this.corners[this.NextCorner(cornerIndex)] - this.corners[cornerIndex];
		float wallLength = wallDirection.magnitude;
		wallDirection /= wallLength;
		UGCLevel.UGCVector2 toPosition = position - this.corners[cornerIndex];
		float distance = toPosition.magnitude;
		toPosition /= distance;
		if (UGCLevel.UGCVector2.Dot(wallDirection, toPosition) < 0.99f)
		{
			Debug.LogError("Position given does not lie on wall");
		}
		return distance / wallLength;
	}

	/// <summary>
	/// Returns a segment of length pointsLength centred at centerPercent of the wall. A wall
	/// (0,0)-(10,0) with 0.5 and 4 gives (3,0) and (7,0). pointA gets the start when it is nearer
	/// to the start than pointB is, otherwise the end, so the caller's orientation is kept.
	/// </summary>
	public void GetPointsAlongWall(int cornerIndex, float centerPercent, float pointsLength, ref UGCLevel.UGCVector2 pointA, ref UGCLevel.UGCVector2 pointB, Space space = Space.World)
	{
		UGCLevel.UGCVector2 wallVector = this.corners[this.NextCorner(cornerIndex)] - this.corners[cornerIndex];
		float wallLength = wallVector.magnitude;
		UGCLevel.UGCVector2 direction = wallVector / wallLength;
		UGCLevel.UGCVector2 start = this.corners[cornerIndex] + wallVector * centerPercent - direction * pointsLength * 0.5f;
		UGCLevel.UGCVector2 end = start + direction * pointsLength;
		if (UGCLevel.UGCVector2.SqrMagnitude(start - pointA) < UGCLevel.UGCVector2.SqrMagnitude(start - pointB))
		{
			pointA = start;
			pointB = end;
		}
		else
		{
			pointA = end;
			pointB = start;
		}
		// World space here means adding the room's x/z position, as in LocalToWorldSpaceCorner.
		if (space == Space.World)
		{
			pointA = this.LocalToWorldSpaceCorner(pointA);
			pointB = this.LocalToWorldSpaceCorner(pointB);
		}
	}

	/// <summary>
	/// Turns the corner list into meshes. It checks the outline for self-intersection, triangulates
	/// it for the floor and ceiling, and rebuilds meshes and bounds only when no edges cross.
	/// </summary>
	private void GenerateRoom()
	{
		// Outlines of fewer than 3 corners are replaced by a default square.
		if (this.corners.Count < 3)
		{
			this.AddDefaultCorners();
		}
		if (this.wallNormals == null || this.wallNormals.Length != this.corners.Count)
		{
			this.wallNormals = new Vector3[this.corners.Count];
		}
		UGCLevel.UGCVector2[] points = this.corners.ToArray();
		// During a snapped wall drag the preview uses the snap positions, while the stored corners
		// keep their values.
		if (this.draggingWall && this.usingWallConnectionPositions)
		{
			points[this.draggingCorner] = this.cornerConnectionPositions[0];
			points[this.NextCorner(this.draggingCorner)] = this.cornerConnectionPositions[1];
		}
		int pointCount = points.Length;
		if (pointCount > 2)
		{
			int otherEdgeCount = pointCount - 1;
			bool selfIntersecting = false;
			for (int i = 0; i < pointCount; i++)
			{
				if (selfIntersecting)
				{
					break;
				}
				UGCLevel.UGCVector2 a = points[i];
				UGCLevel.UGCVector2 b = points[(i + 1) % pointCount];
				// Each edge is compared with the edges that start two or more corners ahead. Pairs
				// that share an endpoint give a zero area, so the strict test never counts them.
				for (int j = 0; j < otherEdgeCount; j++)
				{
					if (selfIntersecting)
					{
						break;
					}
					UGCLevel.UGCVector2 c = points[(i + j + 2) % pointCount];
					UGCLevel.UGCVector2 d = points[(i + j + 3) % pointCount];
					selfIntersecting = LevelEditorRoom.LineSegment2DIntersection(a, b, c, d);
				}
			}
			// The triangulation works in x/y, so the outline's second coordinate goes into y here
			// and is moved back into z below.
			Vector3[] outline = new Vector3[pointCount];
			for (int k = 0; k < pointCount; k++)
			{
				outline[k] = new Vector3(points[k].x, points[k].y, 0f);
			}
			List<Vector3> circlePoints = new List<Vector3>();
			SelraFen.TriangulationForUnity.Examples.Data.ShapeGenerator shapeGenerator = new SelraFen.TriangulationForUnity.Examples.Data.ShapeGenerator();
			circlePoints.AddRange(shapeGenerator.CreateCircle(2f, 36));
			int[] indices;
			Vector3[] vertices;
			this.Triangulate(outline, null, outline, out indices, out vertices);
			int vertexCount = vertices.Length;
			for (int l = 0; l < vertexCount; l++)
			{
				vertices[l].z = vertices[l].y;
				vertices[l].y = 0f;
			}
			// A self-intersecting outline keeps the previous meshes and bounds, and only
			// invalidWallIntersect is raised.
			if (!selfIntersecting)
			{
				this.UpdateWallMesh(points);
				this.UpdateFloorMesh(vertices, indices);
				this.UpdateCeilingMesh(vertices, indices);
				this.SetupBounds();
			}
			this.invalidWallIntersect = selfIntersecting;
		}
	}

	/// <summary>
	/// Builds axis-aligned bounds from the local corners, wallHeight tall and centred vertically on
	/// yPosition plus half the height.
	/// </summary>
	public void SetupBounds()
	{
		float minX = this.corners[0].x;
		float minY = this.corners[0].y;
		float maxX = this.corners[0].x;
		float maxY = this.corners[0].y;
		for (int i = 1; i < this.corners.Count; i++)
		{
			if (this.corners[i].x < minX)
			{
				minX = this.corners[i].x;
			}
			else if (this.corners[i].x > maxX)
			{
				maxX = this.corners[i].x;
			}
			if (this.corners[i].y < minY)
			{
				minY = this.corners[i].y;
			}
			else if (this.corners[i].y > maxY)
			{
				maxY = this.corners[i].y;
			}
		}
		Vector3 size = new Vector3(maxX - minX, this.roomState.roomInfo.wallHeight, maxY - minY);
		this.bounds = new Bounds(new Vector3(minX + size.x * 0.5f, this.roomState.roomInfo.yPosition + size.y * 0.5f, minY + size.z * 0.5f), size);
	}

	/// <summary>
	/// Destroys every selector and creates a new pair per corner. Each wall centre selector carries
	/// the wall direction and wall height.
	/// </summary>
	private void UpdateCornerSelectors()
	{
		for (int i = 0; i < this.cornerSelectors.Count; i++)
		{
			if (this.cornerSelectors[i])
			{
				UnityEngine.Object.Destroy(this.cornerSelectors[i].gameObject);
			}
		}
		this.cornerSelectors.Clear();
		for (int j = 0; j < this.centerSelectors.Count; j++)
		{
			if (this.centerSelectors[j])
			{
				UnityEngine.Object.Destroy(this.centerSelectors[j].gameObject);
			}
		}
		this.centerSelectors.Clear();
		// With no drag, NextCorner(-1) is 0. The value is read only during a snapped wall drag.
		int nextDraggedCorner = this.NextCorner(this.draggingCorner);
		for (int k = 0; k < this.corners.Count; k++)
		{
			UGCLevel.UGCVector2 start = this.corners[k];
			int nextIndex = (k + 1) % this.corners.Count;
			UGCLevel.UGCVector2 end = this.corners[nextIndex];
			// While a wall drag is snapped, the selectors follow the snap positions, so handles
			// sit where the preview draws the wall.
			if (this.draggingWall && this.usingWallConnectionPositions)
			{
				if (k == this.draggingCorner)
				{
					start = this.cornerConnectionPositions[0];
				}
				else if (k == nextDraggedCorner)
				{
					start = this.cornerConnectionPositions[1];
				}
				if (nextIndex == this.draggingCorner)
				{
					end = this.cornerConnectionPositions[0];
				}
				else if (nextIndex == nextDraggedCorner)
				{
					end = this.cornerConnectionPositions[1];
				}
			}
			WallCornerSelector cornerSelector = UnityEngine.Object.Instantiate<GameObject>(this.wallCornerSelectorPrefab).GetComponent<WallCornerSelector>();
			cornerSelector.SetBoxes(base.transform.TransformPoint(start.x, 0f, start.y), this.roomState.roomInfo.wallHeight);
			if (this.selected)
			{
				cornerSelector.Show();
			}
			else
			{
				cornerSelector.Hide();
			}
			this.cornerSelectors.Add(cornerSelector);
			WallCenterSelector centerSelector = UnityEngine.Object.Instantiate<GameObject>(this.wallCenterSelectorPrefab).GetComponent<WallCenterSelector>();
			centerSelector.isConnection = (this.roomState.wallConnections[k].otherRoomWallIndex >= 0);
			Vector3 position;
			if (!centerSelector.isConnection)
			{
				position = new Vector3((start.x + end.x) * 0.5f, 0f, (start.y + end.y) * 0.5f);
			}
			else
			{
				// The centre selector of a linked wall sits at the midpoint of the other room's
				// wall, converted into this room's local space.
				LevelEditorRoom otherRoom = this.roomState.wallConnections[k].otherRoom;
				UGCLevel.UGCVector2 otherEnd = this.WorldToLocalSpaceCorner(otherRoom.WorldSpaceCorner(otherRoom.NextCorner(this.roomState.wallConnections[k].otherRoomWallIndex), false));
				UGCLevel.UGCVector2 otherStart = this.WorldToLocalSpaceCorner(otherRoom.WorldSpaceCorner(this.roomState.wallConnections[k].otherRoomWallIndex, false));
				position = new Vector3((otherEnd.x + otherStart.x) * 0.5f, 0f, (otherEnd.y + otherStart.y) * 0.5f);
			}
			float lengthSqr = UGCLevel.UGCVector2.SqrMagnitude(start - end);
			// Wall centres are shown only when the room is selected and the wall is longer than 1
			// unit (squared length over 1).
			if (this.selected && lengthSqr > 1f)
			{
				centerSelector.Show();
			}
			else
			{
				centerSelector.Hide();
			}
			UGCLevel.UGCVector2 wallVector = end - start;
			centerSelector.SetBoxes(new UGCLevel.UGCVector2(position.x, position.z), base.transform.TransformPoint(position), this.roomState.roomInfo.wallHeight, base.transform.TransformDirection(new Vector3(wallVector.x, 0f, wallVector.y)));
			this.centerSelectors.Add(centerSelector);
		}
	}

	/// <summary>
	/// Shows the centres of walls that are unlinked and whose neighbouring walls are unlinked.
	/// Other centres keep their current visibility.
	/// </summary>
	public void ShowAllWallCenters(bool onlyValidForConnections = false)
	{
		for (int i = 0; i < this.centerSelectors.Count; i++)
		{
			if (this.centerSelectors[i] && this.roomState.wallConnections[i].otherRoomWallIndex < 0 && this.roomState.wallConnections[this.NextCorner(i)].otherRoomWallIndex < 0 && this.roomState.wallConnections[this.PreviousCorner(i)].otherRoomWallIndex < 0)
			{
				this.centerSelectors[i].Show();
			}
		}
	}

	public void HideAllWallCenters()
	{
		for (int i = 0; i < this.centerSelectors.Count; i++)
		{
			if (this.centerSelectors[i])
			{
				this.centerSelectors[i].Hide();
			}
		}
	}

	/// <summary>
	/// Turns on the highlight mesh and adds the material as a second slot on the floor and ceiling
	/// renderers, so Unity draws those meshes a second time with it.
	/// </summary>
	public void Highlight(Material highlightMaterial)
	{
		this.wallsHighlightRenderer.sharedMaterial = highlightMaterial;
		this.wallsHighlightRenderer.enabled = true;
		// Material arrays are replaced only when they differ, so repeated calls do not rebuild
		// them.
		if (this.floorRenderer.sharedMaterials.Length != 2 || this.floorRenderer.sharedMaterials[1] != highlightMaterial)
		{
			this.floorRenderer.sharedMaterials = new Material[]
			{
				LevelEditor.GetMaterial(this.roomState.floorMaterial, true),
				highlightMaterial
			};
		}
		if (this.ceilingRenderer.sharedMaterials.Length != 2 || this.ceilingRenderer.sharedMaterials[1] != highlightMaterial)
		{
			this.ceilingRenderer.sharedMaterials = new Material[]
			{
				LevelEditor.GetMaterial(this.roomState.ceilingMaterial, true),
				highlightMaterial
			};
		}
	}

	/// <summary>
	/// Drops the extra slot and hides the walls highlight.
	/// </summary>
	public void RemoveHighlight()
	{
		this.wallsHighlightRenderer.enabled = false;
		if (this.floorRenderer.sharedMaterials.Length > 1)
		{
			this.floorRenderer.sharedMaterials = new Material[]
			{
				LevelEditor.GetMaterial(this.roomState.floorMaterial, true)
			};
		}
		if (this.ceilingRenderer.sharedMaterials.Length > 1)
		{
			this.ceilingRenderer.sharedMaterials = new Material[]
			{
				LevelEditor.GetMaterial(this.roomState.ceilingMaterial, true)
			};
		}
	}

	/// <summary>
	/// Same tinting as Highlight and RemoveHighlight, using LevelEditor's invalid-room material.
	/// DoUpdate calls it on each drag frame.
	/// </summary>
	public void InvalidHighlight(bool invalid)
	{
		Material invalidRoomMaterial = LevelEditor.Instance.invalidRoomMaterial;
		if (invalid)
		{
			this.wallsHighlightRenderer.sharedMaterial = invalidRoomMaterial;
			this.wallsHighlightRenderer.enabled = true;
			if (this.floorRenderer.sharedMaterials.Length != 2 || this.floorRenderer.sharedMaterials[1] != invalidRoomMaterial)
			{
				this.floorRenderer.sharedMaterials = new Material[]
				{
					LevelEditor.GetMaterial(this.roomState.floorMaterial, true),
					invalidRoomMaterial
				};
			}
			if (this.ceilingRenderer.sharedMaterials.Length != 2 || this.ceilingRenderer.sharedMaterials[1] != invalidRoomMaterial)
			{
				this.ceilingRenderer.sharedMaterials = new Material[]
				{
					LevelEditor.GetMaterial(this.roomState.ceilingMaterial, true),
					invalidRoomMaterial
				};
			}
		}
		else
		{
			this.wallsHighlightRenderer.enabled = false;
			if (this.floorRenderer.sharedMaterials.Length > 1)
			{
				this.floorRenderer.sharedMaterials = new Material[]
				{
					LevelEditor.GetMaterial(this.roomState.floorMaterial, true)
				};
			}
			if (this.ceilingRenderer.sharedMaterials.Length > 1)
			{
				this.ceilingRenderer.sharedMaterials = new Material[]
				{
					LevelEditor.GetMaterial(this.roomState.ceilingMaterial, true)
				};
			}
		}
	}

	/// <summary>
	/// Assigns 2n wall material slots, one per submesh, all from wallMaterials[0]. When the global
	/// material flag checked first is set, every surface gets the single shared material from
	/// EntityManager instead.
	/// </summary>
	private void ApplyRoomMaterials()
	{
		if (!SuperhotMaterials.DoSuperhot)
		{
			this.floorRenderer.sharedMaterial = LevelEditor.GetMaterial(this.roomState.floorMaterial, true);
			this.ceilingRenderer.sharedMaterial = LevelEditor.GetMaterial(this.roomState.ceilingMaterial, true);
			int materialCount = this.corners.Count * 2;
			Material[] materials = new Material[materialCount];
			for (int i = 0; i < materialCount; i++)
			{
				materials[i] = LevelEditor.GetMaterial(this.roomState.wallMaterials[0], true);
			}
			this.wallsRenderer.sharedMaterials = materials;
		}
		else
		{
			this.floorRenderer.sharedMaterial = EntityManager.Instance.superhotWhite;
			this.ceilingRenderer.sharedMaterial = EntityManager.Instance.superhotWhite;
			int materialCount = this.corners.Count * 2;
			Material[] materials = new Material[materialCount];
			for (int j = 0; j < materialCount; j++)
			{
				materials[j] = EntityManager.Instance.superhotWhite;
			}
			this.wallsRenderer.sharedMaterials = materials;
		}
	}

	/// <summary>
	/// Runs the triangulation library over the outline and returns a dense vertex array and a flat
	/// index list.
	/// </summary>
	private void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices)
	{
		SelraFen.TriangulationForUnity.TriangulationGenerator triangulationGenerator = new SelraFen.TriangulationForUnity.TriangulationGenerator();
		TriangulationLibrary.Mesh.ITriangulatedMesh triangulatedMesh = triangulationGenerator.Triangulate2DBase(points, boundaryPoints, holes);
		// Renumber comes before reading Ids, since each vertex's Id is used as its slot in the
		// output array.
		triangulatedMesh.Renumber();
		ICollection<TriangulationLibrary.IVertex> meshVertices = triangulatedMesh.Vertices;
		vertices = new Vector3[meshVertices.Count];
		foreach (TriangulationLibrary.IVertex vertex in meshVertices)
		{
			vertices[vertex.Id] = vertex.Position;
		}
		ICollection<TriangulationLibrary.Geometry.Topology.Triangle> triangles = triangulatedMesh.Triangles;
		indices = new int[triangles.Count * 3];
		int index = 0;
		foreach (TriangulationLibrary.Geometry.Topology.Triangle triangle in triangles)
		{
			// Each triangle is written in reverse vertex order (2, 1, 0).
			indices[index] = triangle.GetVertexID(2);
			indices[index + 1] = triangle.GetVertexID(1);
			indices[index + 2] = triangle.GetVertexID(0);
			index += 3;
		}
	}

	/// <summary>
	/// Highlights the centre selector and records it as selected, with no bounds check on index.
	/// </summary>
	public void SelectWall(int index)
	{
		this.centerSelectors[index].Highlighted(true);
		this.wallCenterSelected = index;
	}

	public void DeselectWall()
	{
		if (this.wallCenterSelected >= 0)
		{
			this.centerSelectors[this.wallCenterSelected].Highlighted(false);
			this.wallCenterSelected = -1;
		}
	}

	/// <summary>
	/// Returns the door type shown for the selected wall. Linked walls return the stored value.
	/// Unlinked walls marked as connected to nothing return it without the 200 offset unless
	/// adjustForConnected is false. Anything else, including no selection, returns 3.
	/// </summary>
	public byte GetDoorTypeOfSelectedWall(bool adjustForConnected = true)
	{
		if (this.wallCenterSelected >= 0)
		{
			UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[this.wallCenterSelected];
			if (wallConnection.otherRoomWallIndex < 0)
			{
				if (wallConnection.IsConnectedToNothing())
				{
					if (adjustForConnected)
					{
						return (byte)(wallConnection.doorType - 200);
					}
					return wallConnection.doorType;
				}
			}
			else
			{
				return wallConnection.doorType;
			}
		}
		return 3;
	}

	/// <summary>
	/// Returns the live entry, so edits to it change the room directly.
	/// </summary>
	public UGCLevel.WallConnection GetSelectedWall()
	{
		if (this.wallCenterSelected >= 0)
		{
			return this.roomState.wallConnections[this.wallCenterSelected];
		}
		return null;
	}

	/// <summary>
	/// Stores a door type on the selected wall, adding the 200 offset when the wall is unlinked,
	/// and copies it onto the linked wall of the other room. Returns true only when the value
	/// changed. No rebuild happens here.
	/// </summary>
	public bool SetDoorTypeOnSelectedWall(byte doorType)
	{
		if (this.wallCenterSelected >= 0)
		{
			UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[this.wallCenterSelected];
			if (wallConnection.otherRoomWallIndex < 0)
			{
				doorType += 200;
			}
			if (wallConnection.doorType != doorType)
			{
				wallConnection.doorType = doorType;
				if (wallConnection.otherRoomWallIndex >= 0)
				{
					wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorType = doorType;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the door prop on the selected wall and its linked partner. Returns true only when the
	/// value changed.
	/// </summary>
	public bool SetDoorPropOnSelectedWall(byte doorProp)
	{
		if (this.wallCenterSelected >= 0)
		{
			UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[this.wallCenterSelected];
			if (wallConnection.doorProp != doorProp)
			{
				wallConnection.doorProp = doorProp;
				if (wallConnection.otherRoomWallIndex >= 0)
				{
					wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorProp = doorProp;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same as SetDoorPropOnSelectedWall for an explicit wall index, without the selection check or
	/// a return value.
	/// </summary>
	public void SetDoorPropOnWall(int wallIndex, byte doorProp)
	{
		UGCLevel.WallConnection wallConnection = this.roomState.wallConnections[wallIndex];
		if (wallConnection.doorProp != doorProp)
		{
			wallConnection.doorProp = doorProp;
			if (wallConnection.otherRoomWallIndex >= 0)
			{
				wallConnection.otherRoom.roomState.wallConnections[wallConnection.otherRoomWallIndex].doorProp = doorProp;
			}
		}
	}

	/// <summary>
	/// Replaces an outline of fewer than 3 corners with a 10-by-10 square centred on the origin,
	/// counter-clockwise in x/z, and appends four unlinked wall entries.
	/// </summary>
	private void AddDefaultCorners()
	{
		if (this.corners.Count < 3)
		{
			this.corners.Clear();
			this.corners.Add(new UGCLevel.UGCVector2(-5f, -5f));
			this.corners.Add(new UGCLevel.UGCVector2(5f, -5f));
			this.corners.Add(new UGCLevel.UGCVector2(5f, 5f));
			this.corners.Add(new UGCLevel.UGCVector2(-5f, 5f));
			this.roomState.wallConnections.Add(new UGCLevel.WallConnection());
			this.roomState.wallConnections.Add(new UGCLevel.WallConnection());
			this.roomState.wallConnections.Add(new UGCLevel.WallConnection());
			this.roomState.wallConnections.Add(new UGCLevel.WallConnection());
		}
	}

	public bool AreCornersTooClose()
	{
		return false;
	}

	/// <summary>
	/// Checks whether segments ab and cd cross, and if so returns t along ab and the crossing
	/// point.
	/// </summary>
	public static bool LineSegment2DIntersectionReturningPoint(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref float t, ref Vector2 intersectionPoint)
	{
		bool result = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		// c and d must lie strictly on opposite sides of line ab. The next test requires a and b
		// on opposite sides of cd.
		if (areaABD * areaABC < 0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			// Derived from the other three areas instead of computed directly, since the four
			// signed areas satisfy this identity.
			float areaCDB = areaCDA + areaABC - areaABD;
			if (areaCDA * areaCDB < 0f)
			{
				// Example: a (0,0), b (2,2), c (0,2), d (2,0). The areas are -4 and 4 for d and c,
				// and -4 and 4 for a and b against cd, so t = -4 / (-4 - 4) = 0.5 and the crossing
				// point is (1,1).
				t = areaCDA / (areaCDA - areaCDB);
				intersectionPoint = a + t * (b - a);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Same strict test without the crossing point. Touching or collinear segments return false.
	/// </summary>
	public static bool LineSegment2DIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		bool result = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		if (areaABD * areaABC < 0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			float areaCDB = areaCDA + areaABC - areaABD;
			result = (areaCDA * areaCDB < 0f);
		}
		return result;
	}

	/// <summary>
	/// Identical test for UGCVector2 inputs.
	/// </summary>
	public static bool LineSegment2DIntersection(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 c, UGCLevel.UGCVector2 d)
	{
		bool result = false;
		float areaABD = (a.x - d.x) * (b.y - d.y) - (a.y - d.y) * (b.x - d.x);
		float areaABC = (a.x - c.x) * (b.y - c.y) - (a.y - c.y) * (b.x - c.x);
		if (areaABD * areaABC < 0f)
		{
			float areaCDA = (c.x - a.x) * (d.y - a.y) - (c.y - a.y) * (d.x - a.x);
			float areaCDB = areaCDA + areaABC - areaABD;
			result = (areaCDA * areaCDB < 0f);
		}
		return result;
	}

	/// <summary>
	/// Projects point onto segment ab with t clamped to 0..1. For a (0,0), b (4,0) and point (1,3),
	/// the raw dot is 4, the squared length is 16, so t is 0.25 and the result is (1,0).
	/// </summary>
	public static Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, out float t)
	{
		Vector2 result = default(Vector2);
		Vector2 segment = b - a;
		// t holds the unnormalised dot product until the clamps are decided, which saves a
		// division when the point falls outside the segment.
		t = Vector2.Dot(point - a, segment);
		if (t <= 0f)
		{
			t = 0f;
			result = a;
		}
		else
		{
			float segmentLengthSqr = Vector2.Dot(segment, segment);
			if (t >= segmentLengthSqr)
			{
				t = 1f;
				result = b;
			}
			else
			{
				t /= segmentLengthSqr;
				result = a + t * segment;
			}
		}
		return result;
	}

	/// <summary>
	/// Same projection for UGCVector2 inputs.
	/// </summary>
	public static UGCLevel.UGCVector2 ClosestPointOnLineSegment(UGCLevel.UGCVector2 a, UGCLevel.UGCVector2 b, UGCLevel.UGCVector2 point, out float t)
	{
		UGCLevel.UGCVector2 result = default(UGCLevel.UGCVector2);
		UGCLevel.UGCVector2 segment = b - a;
		t = UGCLevel.UGCVector2.Dot(point - a, segment);
		if (t <= 0f)
		{
			t = 0f;
			result = a;
		}
		else
		{
			float segmentLengthSqr = UGCLevel.UGCVector2.Dot(segment, segment);
			if (t >= segmentLengthSqr)
			{
				t = 1f;
				result = b;
			}
			else
			{
				t /= segmentLengthSqr;
				result = a + t * segment;
			}
		}
		return result;
	}

	/// <summary>
	/// True when the point is left of, or on, all three edges taken t0→t1→t2, so counter-clockwise
	/// triangles include their boundary. For (0,0),(1,0),(0,1) and point (0.2,0.2), the three
	/// values are 0.2, 0.6 and 0.2, so the point is inside.
	/// </summary>
	public static bool PointInTriangle2D(float x, float y, float t0X, float t0Y, float t1X, float t1Y, float t2X, float t2Y)
	{
		bool result = true;
		if (LevelEditorRoom.Cross2D(x - t0X, y - t0Y, t1X - t0X, t1Y - t0Y) < 0f || LevelEditorRoom.Cross2D(x - t1X, y - t1Y, t2X - t1X, t2Y - t1Y) < 0f || LevelEditorRoom.Cross2D(x - t2X, y - t2Y, t0X - t2X, t0Y - t2Y) < 0f)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The same edge test over four edges, so it accepts points inside or on a convex quad wound
	/// counter-clockwise.
	/// </summary>
	public static bool PointInBox2D(float x, float y, float t0X, float t0Y, float t1X, float t1Y, float t2X, float t2Y, float t3X, float t3Y)
	{
		bool result = true;
		if (LevelEditorRoom.Cross2D(x - t0X, y - t0Y, t1X - t0X, t1Y - t0Y) < 0f || LevelEditorRoom.Cross2D(x - t1X, y - t1Y, t2X - t1X, t2Y - t1Y) < 0f || LevelEditorRoom.Cross2D(x - t2X, y - t2Y, t3X - t2X, t3Y - t2Y) < 0f || LevelEditorRoom.Cross2D(x - t3X, y - t3Y, t0X - t3X, t0Y - t3Y) < 0f)
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns uY*vX - uX*vY, the negative of the usual u×v. Cross2D(p - t0, edge) is therefore the
	/// usual edge × (p - t0), which is positive when p lies left of the edge.
	/// </summary>
	public static float Cross2D(float uX, float uY, float vX, float vY)
	{
		return uY * vX - uX * vY;
	}
}
