/*
 * Lets a level editor shape a platform or zone outline on the ground plane by dragging, inserting
 * and deleting corners, and builds the wall, floor and ceiling meshes and colliders from that
 * outline. The outline lives in the corners list of whichever state object is set. DoUpdate edits
 * that list from mouse and key input and calls Changed. LateUpdate then runs PostChangeRebuild,
 * which regenerates geometry, selectors and materials through FullRegenerate, and reverses the
 * corner order (or reverts during a wall drag) when a floor raycast reports the outline as inside
 * out. A drag ends in DoUpdate with either RecordState, which snapshots the corners and the level,
 * or RevertToPreviousState when any validity flag is raised; UpdateRebuildCheck runs the same
 * validation for edits made elsewhere and clears every flag afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using static UGCLevel;
using System;

/// <summary>
/// OnEnable must run before any rebuild, because it creates the wall components and the Floor,
/// Ceiling and WallsHighlight children that the mesh builders write into.
/// </summary>
public class LevelEditorPlatform : MonoBehaviour
{
    private const float MinWallLengthForSplit = 1f;
    /// <summary>
    /// Squared form of the 1-unit minimum, compared against squared wall lengths in
    /// UpdateCornerSelectors.
    /// </summary>
    private const float MinWallLengthForSplitSqr = 1f;

    /// <summary>
    /// Returns the live list from platformState when it is set and from zoneState otherwise, so
    /// every edit below writes straight into that state object; with both null the getter throws.
    /// </summary>
    public List<UGCVector2> corners  { get { return platformState == null ? zoneState.corners : platformState.corners; } }

    [NonSerialized]
    public bool playing;

    public List<WallCornerSelector> cornerSelectors = new List<WallCornerSelector>(10);
    public List<WallCenterSelector> centerSelectors = new List<WallCenterSelector>(10);

    private Mesh mesh;
    private Mesh wallsHighlightMesh;
    private Mesh floorMesh;
    private Mesh ceilingMesh;

    public GameObject wallCornerSelectorPrefab;
    public GameObject wallCenterSelectorPrefab;

    public RoomInfo roomInfo;
    public PlatformState platformState;
    public ZoneState zoneState;

    [NonSerialized]
    public UGCLevel ugcLevel;

    /// <summary>
    /// Copy of the corners taken by RecordState; WorldSpaceCorner reads it when asked for
    /// lastState, and it stays null until the first RecordState.
    /// </summary>
    public UGCVector2[] lastStateCorners;

    [NonSerialized]
    public Bounds bounds;

    /// <summary>
    /// Snapshot of roomInfo taken by FullRegenerate in the editor; LateUpdate compares against it
    /// so a change to roomInfo triggers a rebuild without Changed being called.
    /// </summary>
    private RoomInfo previousRoomInfo = new RoomInfo();

    /// <summary>
    /// draggingWall and draggingRoom pick which drag mode DoUpdate runs while draggingCorner is
    /// non-negative; with both off a single corner is dragged.
    /// </summary>
    private bool draggingWall;
    private bool draggingRoom;
    /// <summary>
    /// Each flag here feeds Invalid. GenerateRoom sets the wall-intersection and concave flags,
    /// DoUpdate and UpdateRebuildCheck set invalidCornersClose, and all of them are cleared when a
    /// drag starts and when UpdateRebuildCheck finishes.
    /// </summary>
    private bool invalidWallIntersect;
    private bool invalidRoomIntersect;
    private bool invalidModification;
    private bool invalidCornersClose;
    private bool invalidConcave;
    private bool endModificationsAndRevert;

    /// <summary>
    /// Any raised flag marks the current outline as invalid, which makes DoUpdate revert at the end
    /// of a drag and makes UpdateRebuildCheck return false.
    /// </summary>
    public bool Invalid { get { return invalidWallIntersect || invalidRoomIntersect || invalidModification || endModificationsAndRevert || invalidConcave || invalidCornersClose; } }

    private bool selected;

    /// <summary>
    /// Setting a different value rebuilds all selectors so they are shown or hidden to match;
    /// setting the same value does nothing.
    /// </summary>
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            if (value != selected)
            {
                selected = value;
                UpdateCornerSelectors();
            }
        }
    }

    public Material forceMaterial;
    /// <summary>
    /// When set, the walls collider is made convex and the ceiling collider is disabled, and so is
    /// the floor collider during play. In the editor the walls, floor and ceiling objects go to the
    /// ignore-raycast layer; during play the walls collider becomes a trigger.
    /// </summary>
    public bool forceConvex;

    public MeshFilter wallsMeshFilter;
    public MeshFilter floorMeshFilter;
    public MeshFilter ceilingMeshFilter;

    public MeshCollider floorCollider;
    public MeshCollider wallsCollider;
    public MeshCollider ceilingCollider;

    public MeshRenderer floorRenderer;
    private MeshRenderer wallsRenderer;
    public MeshRenderer ceilingRenderer;

    private MeshFilter wallsHighlightMeshFilter;
    public MeshRenderer wallsHighlightRenderer;

    /// <summary>
    /// Averages the local corner coordinates for x and z and puts y halfway up the wall; e.g.
    /// corners (0,0), (4,0), (4,2), (0,2) with yPosition 1 and wallHeight 3 give (2, 2.5, 1).
    /// </summary>
    public Vector3 Center
    {
        get
        {
            float accumilatedX = 0f;
            float accumilatedY = 0f;
            int cornerCount = corners.Count;
            for (int i = 0; i < cornerCount; i++)
            {
                accumilatedX += corners[i].x;
                accumilatedY += corners[i].y;
            }
            return new Vector3(accumilatedX / cornerCount, roomInfo.yPosition + roomInfo.wallHeight * 0.5f, accumilatedY / cornerCount);
        }
    }

    /// <summary>
    /// Index of the dragged corner, or of the dragged wall (wall i runs from corner i to the next
    /// corner), or -1 when idle; DoUpdate uses it to test whether a drag is in progress.
    /// </summary>
    private int draggingCorner = -1;
    public bool useCenterSelectors = true;

    /// <summary>
    /// World-space mouse position from the previous frame of a drag; DoUpdate subtracts it to get
    /// the per-frame movement, and it is set when a drag starts so the first frame does not jump.
    /// </summary>
    private Vector3 mousePositionWorldSpacePrevious;

    private static float PixelSelectDistance = 30f;
    /// <summary>
    /// 30 pixels squared is 900; the pixel-range searches compare squared screen distances against
    /// this value.
    /// </summary>
    private static float PixelSelectDistanceSqr = PixelSelectDistance * PixelSelectDistance;
    private static float PixelSelectConnectionDistance = 30f;
    private static float PixelSelectConnectionDistanceSqr = PixelSelectConnectionDistance * PixelSelectConnectionDistance;

    private static Color AlignLineColour = new Color(1f, 0.3f, 1f);

    /// <summary>
    /// Set by Changed or by a roomInfo difference; LateUpdate consumes it and clears it after one
    /// rebuild.
    /// </summary>
    private bool changed;

    public void Changed()
    {
        changed = true;
    }

    /// <summary>
    /// Must be called after the corners reach their final values, because the snapshot feeds both
    /// lastStateCorners and the level's own state record.
    /// </summary>
    public void RecordState()
    {
        lastStateCorners = corners.ToArray();
        ugcLevel.RecordState();
    }

    /// <summary>
    /// Geometry is rebuilt only when UGCLevel.RevertState reports success; otherwise the meshes
    /// keep showing the current corners.
    /// </summary>
    public void RevertToPreviousState()
    {
        if (UGCLevel.RevertState(ugcLevel))
        {
            FullRegenerate();
        }
    }

    /// <summary>
    /// Any MeshFilter, MeshCollider or MeshRenderer already on this object is removed with
    /// DestroyImmediate before a new one is added, so the walls get fresh components within the
    /// same call. The floor, ceiling and highlight children are created only when their fields are
    /// empty, so enabling the component again reuses them.
    /// </summary>
    void OnEnable()
    {
        if (GetComponent<MeshFilter>())
        {
            DestroyImmediate(GetComponent<MeshFilter>());
        }
        wallsMeshFilter = gameObject.AddComponent<MeshFilter>();
        if (GetComponent<MeshCollider>())
        {
            DestroyImmediate(GetComponent<MeshCollider>());
        }
        wallsCollider = gameObject.AddComponent<MeshCollider>();
        if (GetComponent<MeshRenderer>())
        {
            DestroyImmediate(GetComponent<MeshRenderer>());
        }
        wallsRenderer = gameObject.AddComponent<MeshRenderer>();

        if (!floorMeshFilter)
        {
            var floorGO = new GameObject("Floor");
            floorGO.layer = LayerManager.StaticDefaultLayer;
            floorGO.transform.SetParent(transform);
            floorGO.transform.localPosition = new Vector3();
            floorGO.transform.localRotation = Quaternion.identity;
            floorMeshFilter = floorGO.AddComponent<MeshFilter>();
            // The floor collider is skipped only when forceConvex and playing are both true at
            // this point; UpdateFloorMesh checks the same pair before using it.
            if (!forceConvex || !playing)
            {
                floorCollider = floorGO.AddComponent<MeshCollider>();
            }
            floorRenderer = floorGO.AddComponent<MeshRenderer>();
        }
        if (!ceilingMeshFilter)
        {
            var ceilingGO = new GameObject("Ceiling");
            ceilingGO.layer = LayerManager.StaticDefaultLayer;
            ceilingGO.transform.SetParent(transform);
            ceilingGO.transform.localPosition = new Vector3();
            ceilingGO.transform.localRotation = Quaternion.identity;
            ceilingMeshFilter = ceilingGO.AddComponent<MeshFilter>();
            if (!forceConvex || !playing)
            {
                ceilingCollider = ceilingGO.AddComponent<MeshCollider>();
            }
            ceilingRenderer = ceilingGO.AddComponent<MeshRenderer>();
        }

        if (!wallsHighlightMeshFilter)
        {
            var wallHighlightGO = new GameObject("WallsHighlight");
            wallHighlightGO.layer = LayerManager.StaticDefaultLayer;
            wallHighlightGO.transform.SetParent(transform);
            wallHighlightGO.transform.localPosition = new Vector3();
            wallHighlightGO.transform.localRotation = Quaternion.identity;
            wallsHighlightMeshFilter = wallHighlightGO.AddComponent<MeshFilter>();
            wallsHighlightRenderer = wallHighlightGO.AddComponent<MeshRenderer>();
            // The highlight copy of the walls stays hidden until Highlight or InvalidHighlight
            // enables it.
            wallsHighlightRenderer.enabled = false;
        }

        gameObject.layer = LayerManager.StaticDefaultLayer;

        // A fresh mesh shared by the walls filter and the walls collider; UpdateWallMesh later
        // points the collider at wallsHighlightMesh instead.
        mesh = new Mesh();
        wallsMeshFilter.sharedMesh = mesh;
        wallsCollider.sharedMesh = mesh;
        if (forceConvex)
        {
            wallsCollider.convex = true;
        }
    }

    /// <summary>
    /// Selectors are destroyed through their game objects, then every generated mesh. The second
    /// group destroys whatever mesh each child filter still holds; a mesh already destroyed above
    /// tests false there and is skipped.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < cornerSelectors.Count; i++)
        {
            if (cornerSelectors[i]) 
            {
                Destroy(cornerSelectors[i].gameObject);
            }
        }
        cornerSelectors.Clear();

        for (int i = 0; i < centerSelectors.Count; i++)
        {
            if (centerSelectors[i])
            {
                Destroy(centerSelectors[i].gameObject);
            }
        }
        centerSelectors.Clear();

        if (mesh)
        {
            DestroyImmediate(mesh);
        }
        if (wallsHighlightMesh)
        {
            DestroyImmediate(wallsHighlightMesh);
        }
        if (floorMesh)
        {
            DestroyImmediate(floorMesh);
        }
        if (ceilingMesh)
        {
            DestroyImmediate(ceilingMesh);
        }

        if (ceilingMeshFilter.sharedMesh)
        {
            DestroyImmediate(ceilingMeshFilter.sharedMesh);
        }
        if (floorMeshFilter.sharedMesh)
        {
            DestroyImmediate(floorMeshFilter.sharedMesh);
        }
        if (wallsHighlightMeshFilter.sharedMesh)
        {
            DestroyImmediate(wallsHighlightMeshFilter.sharedMesh);
        }

        mesh = null;
        wallsHighlightMesh = null;
        floorMesh = null;
        ceilingMesh = null;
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
        RevertToPreviousState();
    }

    /// <summary>
    /// Convenience overload that discards the inverted result.
    /// </summary>
    public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges)
    {
        return UpdateRebuildCheck(revertChanges, saveChanges, out var inverted);
    }
    /// <summary>
    /// inverted comes from PostChangeRebuild with inversion not allowed, which reverts on its own
    /// and returns false when the floor raycast says the outline is inside out. Validity is then
    /// read from the flags GenerateRoom just set, plus a fresh too-close check, after the
    /// room-intersection flag is cleared.
    /// </summary>
    public bool UpdateRebuildCheck(bool revertChanges, bool saveChanges, out bool inverted)
    {
        inverted = !PostChangeRebuild(false); //Check for inversion. If it is inverted, revert.

        invalidRoomIntersect = false;
        invalidCornersClose = AreCornersTooClose();

        bool invalid = Invalid;

        // Reverts only on request; with revertChanges false an invalid outline is left in place
        // and only reported through the return value.
        if (revertChanges && invalid)
        {
            RevertToPreviousState();
        }
        else if (!revertChanges && !inverted && !invalid && saveChanges)
        {
            Debug.Log(Time.time + ": Valid action triggered by another room. Saving State.");
            RecordState();
        }

        // Flags are cleared on every exit, so a later DoUpdate or a later read of Invalid does not
        // see the result of this check.
        changed = false;
        invalidRoomIntersect = false;
        invalidWallIntersect = false;
        invalidModification = false;
        invalidConcave = false;
        invalidCornersClose = false;
        endModificationsAndRevert = false;

        return !invalid && !inverted;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy.
    /// </summary>
    public UGCVector2[] LastStateCorners()
    {
        return lastStateCorners;
    }

    /// <summary>
    /// Runs one frame of editing input. While a drag is active it moves corners and shows info
    /// text. Otherwise it finds the corner or wall-center selector nearest the cursor and,
    /// depending on the mouse and the keys held, starts a drag, deletes a corner or inserts one.
    /// </summary>
    public void DoUpdate()
    {
        if (draggingCorner >= 0)
        {
            invalidRoomIntersect = false;
            invalidCornersClose = AreCornersTooClose();
            // A drag ends when the left button is released or no longer held, when a wall drag
            // loses Shift, when a room drag loses Ctrl, or when endModificationsAndRevert is set.
            // The outcome is then either a revert or a rebuild followed by RecordState, never
            // both.
            if (endModificationsAndRevert || Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0) || (draggingWall && !ShiftHeld()) || (draggingRoom && !CtrlHeld()))
            {
                if (Invalid)
                {
                    Debug.Log(Time.time + ": Invalid action. Reverting.");
                    RevertToPreviousState();
                }
                else
                {
                    FullRegenerate();
                    Debug.Log(Time.time + ": Valid action. Saving State.");
                    RecordState();
                }
                draggingCorner = -1;
                draggingWall = false;
                draggingRoom = false;
                InvalidHighlight(false);
                endModificationsAndRevert = false;
                return;
            }

            UGCVector2 positionActual = corners[draggingCorner];
            // connectedCorner is the next corner for a wall drag, where the wall spans
            // draggingCorner to its next corner, and the previous corner otherwise; only the
            // wall-drag paths read it.
            int connectedCorner = NextCorner(draggingCorner);
            if (!draggingWall)
            {
                connectedCorner = PreviousCorner(draggingCorner);
            }
            UGCVector2 connectedPositionActual = corners[connectedCorner];

            // The mouse is turned into a world position with the grabbed selector's position as
            // reference: the wall-center selector for a wall drag and the corner selector
            // otherwise.
            Vector3 currentMousePositionWorldSpace = draggingWall ? IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position) : IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
            Vector3 change = currentMousePositionWorldSpace - mousePositionWorldSpacePrevious;
            mousePositionWorldSpacePrevious = currentMousePositionWorldSpace;

            // A room drag moves every corner by the same amount. With the grid shown, that amount
            // is the offset from the grabbed corner to the snapped mouse position, so the grabbed
            // corner lands on the grid and the shape is kept; e.g. a grabbed corner at (1,1) and a
            // snapped mouse at (2,1) move all corners by (1,0). Without the grid the amount is the
            // raw mouse movement.
            if (draggingRoom)
            {
                // change.x and change.z are tested here, the same axes the corners move by.
                if (change.x != 0 || change.z != 0)
                {
                    float snapChangeX = 0, snapChangeY = 0;
                    if (LevelEditorGrid.ShowGrid)
                    {
                        Vector3 currentPositionSnapped = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(currentMousePositionWorldSpace));
                        if (positionActual.x != currentPositionSnapped.x || positionActual.y != currentPositionSnapped.z)
                        {
                            snapChangeX = currentPositionSnapped.x - positionActual.x;
                            snapChangeY = currentPositionSnapped.z - positionActual.y;
                        }
                    }
                    else
                    {
                        snapChangeX = change.x;
                        snapChangeY = change.z;
                    }

                    for (int i = 0; i < corners.Count; i++)
                    {
                        var corner = corners[i];
                        corner.x += snapChangeX;
                        corner.y += snapChangeY;
                        corners[i] = corner;
                    }
                    Changed();
                }
            }
            else
            {
                // Without the grid, a single corner or both ends of the wall follow the raw mouse
                // movement on x and z; a corner's y component stores the ground-plane z
                // coordinate.
                if (!LevelEditorGrid.ShowGrid)
                {
                    if (!draggingWall)
                    {
                        positionActual.x += change.x;
                        positionActual.y += change.z;
                        corners[draggingCorner] = positionActual;
                    }
                    else
                    {
                        positionActual.x += change.x;
                        positionActual.y += change.z;
                        connectedPositionActual.x += change.x;
                        connectedPositionActual.y += change.z;
                        corners[draggingCorner] = positionActual;
                        corners[connectedCorner] = connectedPositionActual;
                    }
                    Changed();
                }
                else
                {
                    // The snapped mouse position is converted into this object's local space
                    // before it is compared with the local corners.
                    Vector3 currentPositionSnapped = transform.InverseTransformPoint(LevelEditorGrid.SnapToGrid(currentMousePositionWorldSpace));
                    if (!draggingWall)
                    {
                        // The corner is written and Changed raised only when the snapped position
                        // differs, so holding the mouse inside one grid cell does not trigger a
                        // rebuild every frame.
                        if (positionActual.x != currentPositionSnapped.x || positionActual.y != currentPositionSnapped.z)
                        {
                            positionActual.x = currentPositionSnapped.x;
                            positionActual.y = currentPositionSnapped.z;
                            corners[draggingCorner] = positionActual;
                            Changed();
                        }
                    }
                    else
                    {
                        // A snapped wall drag moves the wall's midpoint to the snapped mouse
                        // position and then snaps each end separately. E.g. ends (0,0) and (4,0)
                        // have midpoint (2,0), so a snapped mouse at (2,1) shifts both ends by
                        // (0,1) to (0,1) and (4,1) before each is snapped.
                        UGCVector2 dragWallPositionReal = (positionActual + connectedPositionActual) * 0.5f;
                        if (dragWallPositionReal.x != currentPositionSnapped.x || dragWallPositionReal.y != currentPositionSnapped.z)
                        {
                            UGCVector2 changeAroundWall = new UGCVector2(currentPositionSnapped.x - dragWallPositionReal.x, currentPositionSnapped.z - dragWallPositionReal.y);
                            UGCVector2 cornerAPositionPrev = positionActual + changeAroundWall;
                            UGCVector2 cornerBPositionPrev = connectedPositionActual + changeAroundWall;
                            
                            //Apply a grid snap for each corner.
                            cornerAPositionPrev = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(cornerAPositionPrev)));
                            cornerBPositionPrev = WorldToLocalSpaceCorner(LevelEditorGrid.SnapToGrid(LocalToWorldSpaceCorner(cornerBPositionPrev)));

                            // Writes back only when either end moved after snapping.
                            if (positionActual.x != cornerAPositionPrev.x || positionActual.y != cornerAPositionPrev.y
                                || connectedPositionActual.x != cornerBPositionPrev.x || connectedPositionActual.y != cornerBPositionPrev.y)
                            {
                                corners[draggingCorner] = cornerAPositionPrev;
                                corners[connectedCorner] = cornerBPositionPrev;
                                Changed();
                            }
                        }
                    }

                    //Alignment Lines
                    for (int i = 0; i < corners.Count; i++)
                    {
                        // Draws a guide line to every other corner whose x or z equals that of
                        // positionActual exactly; in a corner drag positionActual holds the newly
                        // snapped position.
                        if (i != draggingCorner)
                        {
                            if (corners[i].x == positionActual.x || corners[i].y == positionActual.y)
                            {
                                GLRendering.DrawLine(transform.TransformPoint(new Vector3(corners[i].x, 0, corners[i].y)), transform.TransformPoint(new Vector3(positionActual.x, 0, positionActual.y)), AlignLineColour);
                            }
                        }
                    }
                }
            }

            if (draggingCorner >= 0)
            {
                if (draggingWall)
                {
                    // WorldSpaceCorner offsets only by the transform position, so the shown
                    // coordinates are the local corner plus the object's x and z, with the
                    // object's world y between them.
                    var off1 = WorldSpaceCorner(draggingCorner);
                    var off2 = WorldSpaceCorner(connectedCorner);

                    LevelEditorUI.InfoText(string.Format("Moving Platform. (Corner 1 Pos: {0}, {1}, {2} | Corner 2 Pos: {3}, {4}, {5})", off1.x.ToString("0.00"), transform.position.y.ToString("0.00"), off1.y.ToString("0.00"), off2.x.ToString("0.00"), transform.position.y.ToString("0.00"), off2.y.ToString("0.00")));
                }
                else if (draggingRoom)
                {
                    LevelEditorUI.InfoText("Moving Platform");
                }
                else
                {
                    var off1 = WorldSpaceCorner(draggingCorner);
                    LevelEditorUI.InfoText(string.Format("Moving Platform Corner. (Pos: {0}, {1}, {2})", off1.x.ToString("0.00"), transform.position.y.ToString("0.00"), off1.y.ToString("0.00")));
                }
            }


            // The invalid highlight follows Invalid on every frame of a drag and is switched off
            // when the drag ends.
            InvalidHighlight(Invalid);
        }
        else
        {
            float selectorCornerClosestDist = 0f;
            float selectorCenterClosestDist = 0f;
            // Both searches also clear the highlight on each selector they scan, so only the
            // selector picked below ends up highlighted this frame.
            int selectorCornerClosestIndex = CornerInPixelRange(PixelSelectDistanceSqr, out selectorCornerClosestDist);
            int selectorCenterClosestIndex = CenterInPixelRange(PixelSelectDistanceSqr, out selectorCenterClosestDist);
            if (selectorCornerClosestIndex >= 0 || selectorCenterClosestIndex >= 0)
            {
                // The corner wins when no center is in range or when it is strictly closer. An
                // out-of-range corner reports float.MaxValue, so any center in range beats it, and
                // a tie goes to the center.
                if (selectorCenterClosestIndex < 0 || selectorCornerClosestDist < selectorCenterClosestDist)
                {
                    cornerSelectors[selectorCornerClosestIndex].Highlighted(true);
                    if (Input.GetKey(KeyCode.X))
                    {
                        //Click to delete
                        LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Subtract);
                    }
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (!Input.GetKey(KeyCode.X))
                        {
                            draggingCorner = selectorCornerClosestIndex;
                            // Ctrl held at the moment of the click turns a corner grab into a room
                            // drag; the flags are cleared so leftovers from an earlier action
                            // cannot mark the new drag invalid.
                            draggingRoom = CtrlHeld();
                            draggingWall = false;
                            invalidWallIntersect = false;
                            invalidRoomIntersect = false;
                            invalidModification = false;
                            invalidConcave = false;
                            invalidCornersClose = false;
                            endModificationsAndRevert = false;
                            mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(cornerSelectors[draggingCorner].transform.position);
                        }
                        else
                        {
                            // delete selected point
                            if (corners.Count > 4)
                            {
                                // Deletion is refused at four corners or fewer. The selectors of
                                // the removed corner are rebuilt only when LateUpdate handles
                                // Changed.
                                corners.RemoveAt(selectorCornerClosestIndex);
                                Changed();
                            }
                            else
                            {
                                if (platformState != null)
                                {
                                    LevelEditorUI.WarningText("Platforms must have a minimum of 4 corners");
                                }
                                else
                                {
                                    LevelEditorUI.WarningText("Zones must have a minimum of 4 corners");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Shift plus a click on a wall center starts a wall drag, with draggingCorner
                    // set to that wall's index.
                    centerSelectors[selectorCenterClosestIndex].Highlighted(true);
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            draggingCorner = selectorCenterClosestIndex;
                            draggingWall = true;
                            invalidWallIntersect = false;
                            invalidRoomIntersect = false;
                            invalidModification = false;
                            invalidConcave = false;
                            invalidCornersClose = false;
                            endModificationsAndRevert = false;
                            mousePositionWorldSpacePrevious = IsoCamera.Current.WorldMouse(centerSelectors[draggingCorner].transform.position);
                        }
                    }
                    else
                    {
                        if (Input.GetKey(KeyCode.C))
                        {
                            LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Add);
                        }
                        if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.C))
                        {
                            // With C held, a click inserts a new corner at the wall center's
                            // stored 2D position, right after the wall's first corner, which
                            // splits the wall in two; e.g. wall 1 of (0,0), (4,0), (4,4), (0,4)
                            // gains (4,2) at index 2.
                            corners.Insert(selectorCenterClosestIndex+1, centerSelectors[selectorCenterClosestIndex].position2D);
                            Changed();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Editor-only rebuild hook that does nothing during play.
    /// </summary>
    void LateUpdate()
    {
        if (playing) { return; }

        if (!changed)
        {
            if (!roomInfo.Equals(previousRoomInfo))
            {
                changed = true;
            }
        }
        // At most one rebuild runs per frame, however many Changed calls happened since the last
        // one.
        if (changed)
        {
            PostChangeRebuild(!draggingWall);//Don't allow invert while dragging a wall.

            changed = false;
        }
    }

    /// <summary>
    /// Rebuilds, then tests the orientation with IsLevelInverted. If the outline is inverted and
    /// inversion is allowed, corner 0 is kept and the rest are reversed, e.g. A,B,C,D becomes
    /// A,D,C,B, and the geometry is rebuilt again. If inversion is not allowed, it reverts to the
    /// last recorded state and returns false; every other case returns true.
    /// </summary>
    private bool PostChangeRebuild(bool allowInvert = true)
    {
        bool didntInvert = true;
        FullRegenerate();
        if (IsLevelInverted())
        {
            if (allowInvert) //If we are altering points one at a time, because it moves instantly we might invert the platform by accident. This stops that.
            {
                Debug.Log(Time.time + ": Room inverted, fixing");
                UGCVector2[] lastStateCornersCopy = corners.ToArray();

                int cornerOppositeIndex = lastStateCornersCopy.Length - 1;

                bool foundSelected = false;

                // The dragged index is remapped to the corner's new slot so a drag in progress
                // keeps holding the same point. foundSelected stops a second match: dragging 3 of
                // 4 becomes 1 at i = 1, and without the guard it would flip back to 3 when i
                // reaches 3.
                for (int i = 1; i < lastStateCornersCopy.Length; i++)
                {
                    corners[i] = lastStateCornersCopy[cornerOppositeIndex];

                    if (!foundSelected) //Catch the selected point.
                    {
                        if (draggingCorner == cornerOppositeIndex)
                        {
                            draggingCorner = i;
                            foundSelected = true;
                        }
                    }

                    cornerOppositeIndex--;
                }
                FullRegenerate();
            }
            else
            {
                RevertToPreviousState();
                didntInvert = false;
            }
        }

        return didntInvert;
    }

    /// <summary>
    /// Returns the distance from a to point divided by the length of ab, with the sign of whether
    /// point lies ahead of or behind a along ab. It is a distance ratio rather than a projection,
    /// so a(0,0), b(4,0) and point (2,2) give about 0.71, not 0.5.
    /// </summary>
    public float GetTAlongLine(Vector2 a, Vector2 b, Vector2 point)
    {
        Vector2 ab = b - a;
        float abMag = ab.magnitude;
        ab /= abMag;
        Vector2 ap = point - a;
        float pap = ap.magnitude;
        ap /= pap;
        return pap * Mathf.Sign(Vector3.Dot(ab, ap)) / abMag;
    }

    /// <summary>
    /// World position on the ground plane, found by adding the transform's x and z to the local
    /// corner; rotation and scale are not applied. With lastState true it reads lastStateCorners,
    /// which must already have been recorded.
    /// </summary>
    public UGCVector2 WorldSpaceCorner(int cornerIndex, bool lastState = false)
    {
        var corner = lastState ? LastStateCorners()[cornerIndex] : corners[cornerIndex];
        return new UGCVector2(corner.x + transform.position.x, corner.y + transform.position.z);
    }

    /// <summary>
    /// Adds the same x and z offset as WorldSpaceCorner; the wall drag uses it to snap a local
    /// point to the world grid.
    /// </summary>
    public UGCVector2 LocalToWorldSpaceCorner(UGCVector2 localPos)
    {
        return new UGCVector2(localPos.x + transform.position.x, localPos.y + transform.position.z);
    }

    /// <summary>
    /// Reverses LocalToWorldSpaceCorner by subtracting the transform's x and z.
    /// </summary>
    public UGCVector2 WorldToLocalSpaceCorner(UGCVector2 worldPos)
    {
        return new UGCVector2(worldPos.x - transform.position.x, worldPos.y - transform.position.z);
    }

    /// <summary>
    /// t is the clamped 0 to 1 fraction along the wall from wallCornerIndex to the next corner, as
    /// computed by ClosestPointOnLineSegment.
    /// </summary>
    public UGCVector2 ClosestPointOnWallWorldSpace(int wallCornerIndex, UGCVector2 pointInWorldSpace, out float t)
    {
        return ClosestPointOnLineSegment(WorldSpaceCorner(wallCornerIndex), WorldSpaceCorner(NextCorner(wallCornerIndex)), pointInWorldSpace, out t);
    }

    /// <summary>
    /// Takes the floor vertex at corner 0, moves it 1 unit down and 0.05 units against the average
    /// of the first wall's normal and the last wall's normal (index corners.Count * 4 - 2 is the
    /// last wall's third vertex), and casts 10 units up at the floor collider; a miss counts as
    /// inverted. Relies on mesh and floorCollider having been built by GenerateRoom.
    /// </summary>
    public bool IsLevelInverted() //Need to just raycast to verify if we are oriented correctly, normals may not be the best way to calculate this.
    {
        Vector3 r = transform.TransformPoint(mesh.vertices[0]); //Position of one point on the walls.
        r.y -= 1f; //Should never be above this point.
        Vector3 wallNormal = (transform.TransformVector(mesh.normals[0]) + transform.TransformVector(mesh.normals[corners.Count * 4 - 2])) * 0.5f; //Average first and third wall.

        Ray floorRay = new Ray(r - wallNormal * 0.05f, Vector3.up);
        return !floorCollider.Raycast(floorRay, out var hit, 10f);
    }

    /// <summary>
    /// Runs a broad test against bounds first, then checks every wall in world x and z against the
    /// four box edges with LineSegment2DIntersection. Only proper edge crossings count, so a box
    /// wholly inside or wholly outside the outline returns false. Crossing pairs are drawn as debug
    /// lines for 10 seconds.
    /// </summary>
    public bool IntersectsBox(Vector3 min, Vector3 max)
    {
        bool intersects = false;
        Bounds boxBounds = new Bounds((max + min) * 0.5f, max - min);
        if (bounds.Intersects(boxBounds)) //Not an exact test but acts as a preliminary check.
        {
            UGCVector2[] boxCorners = new UGCVector2[4]
            {
                new UGCVector2(min.x, min.z),
                new UGCVector2(max.x, min.z),
                new UGCVector2(max.x, max.z),
                new UGCVector2(min.x, max.z),
            };

            //Check if the walls intersect the box, flat to the ground.
            int cornersNumber = corners.Count;
            int boxCornersNumber = 4;

            bool hitIntersection = false;
            for (int i = 0; i < cornersNumber && !hitIntersection; i++)
            {
                UGCVector2 pointA = WorldSpaceCorner(i);
                UGCVector2 pointB = WorldSpaceCorner((i + 1) % cornersNumber);
                for(int j = 0; j < boxCornersNumber && !hitIntersection; j++)
                {
                    UGCVector2 boxPointA = boxCorners[j];
                    UGCVector2 boxPointB = boxCorners[(j + 1) % boxCornersNumber];
                    hitIntersection = LineSegment2DIntersection(pointA, pointB, boxPointA, boxPointB);
                    if (hitIntersection)
                    {
                        Debug.DrawLine(new Vector3(pointA.x, 0, pointA.y), new Vector3(pointB.x, 0, pointB.y), Color.red, 10f);
                        Debug.DrawLine(new Vector3(boxPointA.x, 0, boxPointA.y), new Vector3(boxPointB.x, 0, boxPointB.y), Color.magenta, 10f);
                    }
                }
            }
            intersects = hitIntersection;
        }

          return intersects;
    }

    /// <summary>
    /// For each corner selector, projects its base and a point wallHeight above it into screen
    /// space, drops depth, and takes the smallest squared pixel distance from the mouse to either
    /// point, also including the t from PrideTor.DistancePointLineSqr when that call returns true.
    /// The nearest result is accepted only under PixelSelectDistanceSqr (900, i.e. 30 pixels);
    /// otherwise the method returns -1 with float.MaxValue. Each selector's highlight is cleared
    /// along the way.
    /// </summary>
    private int CornerInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
    {
        float dist = float.MaxValue;
        int closestSelectorIndex = -1;

        for (int i = 0; i < cornerSelectors.Count; i++)
        {
            WallCornerSelector cornerSelector = cornerSelectors[i];
            cornerSelector.Highlighted(false);

            Vector3 pointStart = InputSystem.GetMousePosition();
            pointStart.z = 0;

            Vector3 cameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position);
            cameraPos.z = 0;

            Vector3 topCameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position + PrideTor.Vector3Up * roomInfo.wallHeight);
            topCameraPos.z = 0;

            float distToTopPoint = Vector3.SqrMagnitude(pointStart - topCameraPos);
            float distToBottomPoint = Vector3.SqrMagnitude(pointStart - cameraPos);

            float t;
            float distanceToPoint;
            if (PrideTor.DistancePointLineSqr(pointStart.x, pointStart.y, 0, cameraPos, topCameraPos, Vector3.SqrMagnitude(topCameraPos - cameraPos), out t))
            {
                distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint, t);
            }
            else
            {
                distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint);
            }
            if (distanceToPoint < dist)
            {
                dist = distanceToPoint;
                closestSelectorIndex = i;
            }
        }

        if (dist < PixelSelectDistanceSqr)
        {
            resultDistSqr = dist;
            return closestSelectorIndex;
        }

        resultDistSqr = float.MaxValue;
        return -1;
    }

    /// <summary>
    /// Same search over the wall-center selectors, except that selectors whose shown field is false
    /// are skipped.
    /// </summary>
    private int CenterInPixelRange(float pixelDistanceSqr, out float resultDistSqr)
    {
        float dist = float.MaxValue;
        int closestSelectorIndex = -1;

        for (int i = 0; i < centerSelectors.Count; i++)
        {
            WallCenterSelector cornerSelector = centerSelectors[i];
            cornerSelector.Highlighted(false);

            if (cornerSelector.shown)
            {
                Vector3 pointStart = InputSystem.GetMousePosition();
                pointStart.z = 0;

                Vector3 cameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position);
                cameraPos.z = 0;

                Vector3 topCameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position + PrideTor.Vector3Up * roomInfo.wallHeight);
                topCameraPos.z = 0;

                float distToTopPoint = Vector3.SqrMagnitude(pointStart - topCameraPos);
                float distToBottomPoint = Vector3.SqrMagnitude(pointStart - cameraPos);

                float t;
                float distanceToPoint;
                if (PrideTor.DistancePointLineSqr(pointStart.x, pointStart.y, 0, cameraPos, topCameraPos, Vector3.SqrMagnitude(topCameraPos - cameraPos), out t))
                {
                    distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint, t);
                }
                else
                {
                    distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint);
                }
                if (distanceToPoint < dist)
                {
                    dist = distanceToPoint;
                    closestSelectorIndex = i;
                }
            }
        }

        if (dist < PixelSelectDistanceSqr)
        {
            resultDistSqr = dist;
            return closestSelectorIndex;
        }

        resultDistSqr = float.MaxValue;
        return -1;
    }

    /// <summary>
    /// Public variant of the center search: it neither clears highlights nor skips hidden
    /// selectors, and it returns only the index.
    /// </summary>
    public int GetCenterInPixelRangeOfCursor(float pixelDistanceSqr)
    {
        float dist = float.MaxValue;
        int closestSelectorIndex = -1;

        for (int i = 0; i < centerSelectors.Count; i++)
        {
            WallCenterSelector cornerSelector = centerSelectors[i];

            Vector3 pointStart = InputSystem.GetMousePosition();
            pointStart.z = 0;

            Vector3 cameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position);
            cameraPos.z = 0;

            Vector3 topCameraPos = IsoCamera.CurrentCamera.WorldToScreenPoint(cornerSelector.transform.position + PrideTor.Vector3Up * roomInfo.wallHeight);
            topCameraPos.z = 0;

            float distToTopPoint = Vector3.SqrMagnitude(pointStart - topCameraPos);
            float distToBottomPoint = Vector3.SqrMagnitude(pointStart - cameraPos);

            float t;
            float distanceToPoint;
            if (PrideTor.DistancePointLineSqr(pointStart.x, pointStart.y, 0, cameraPos, topCameraPos, Vector3.SqrMagnitude(topCameraPos - cameraPos), out t))
            {
                distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint, t);
            }
            else
            {
                distanceToPoint = Mathf.Min(distToTopPoint, distToBottomPoint);
            }
            if (distanceToPoint < dist)
            {
                dist = distanceToPoint;
                closestSelectorIndex = i;
            }
        }

        if (dist < PixelSelectDistanceSqr)
        {
            return closestSelectorIndex;
        }

        return -1;
    }

    /// <summary>
    /// The order matters: GenerateRoom sets the meshes and validity flags before the selectors are
    /// placed on the new corners and roomInfo is snapshotted, and the snapshot stops LateUpdate
    /// from reacting to the same roomInfo change again. During play the selectors and the snapshot
    /// are left alone.
    /// </summary>
    public void FullRegenerate()
    {
        GenerateRoom();
        if (!playing)
        {
            UpdateCornerSelectors();
            roomInfo.CopyTo(previousRoomInfo);
        }

        ApplyRoomMaterials();
        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Builds the geometry for play and keeps only its collision: the walls collider moves to the
    /// default layer and all three renderers are turned off.
    /// </summary>
    public void GenerateZoneForRuntime()
    {
        GenerateRoom();
        wallsCollider.gameObject.layer = LayerManager.DefaultLayer; //To interact with blockers.
        wallsRenderer.enabled = false;
        floorRenderer.enabled = false;
        ceilingRenderer.enabled = false;
    }

    //MARK: Mesh Generation
    private void UpdateWallMesh(UGCVector2[] points)
    {
        // Each wall gets four vertices of its own (the base and top of its start corner, then of
        // its end corner), its own normal and tangent, and its own submesh, so the number of
        // submeshes equals the number of corners that ApplyRoomMaterials fills. An outline of
        // three points or fewer leaves the mesh untouched.
        Vector3 normalUp = new Vector3(0, 1, 0);

        int pointsLength = points.Length;
        if (pointsLength > 3)
        {
            Bounds meshBounds = new Bounds(new Vector3(points[0].x, 0, points[1].y), new Vector3(1, 1, 1));

            // Four vertices per wall; this sizes every per-vertex array.
            int triangleCount = pointsLength * 4;

            var vertices = new Vector3[triangleCount];
            var normals = new Vector3[triangleCount];
            var tangents = new Vector4[triangleCount];
            var uvs = new Vector2[triangleCount];

            int[][] wallTris = new int[pointsLength][];

            // u runs along the outline. Each wall's first two UVs copy the previous wall's last
            // two, and its end gets the running wall length times uvScaleWalls, so the texture
            // continues around corners; e.g. walls 4 and 3 long with scale 0.5 span u 0 to 2 and 2
            // to 3.5. v is 0 at the base and wallHeight times the scale at the top.
            float alongWallDist = 0;
            uvs[0] = new Vector2(0, 0);
            uvs[1] = new Vector2(0, roomInfo.wallHeight * roomInfo.uvScaleWalls);

            for (int i = 0; i < pointsLength; i++)
            {
                int nextIndex = NextCorner(i);

                int v1 = i * 4 + 0;
                int v2 = i * 4 + 1;
                int v3 = i * 4 + 2;
                int v4 = i * 4 + 3;

                if (i > 0)
                {
                    // v1 - 2 and v1 - 1 are the previous wall's v3 and v4.
                    uvs[v1] = uvs[v1 - 2]; // Repeated data
                    uvs[v2] = uvs[v1 - 1]; // Repeated data
                }

                vertices[v1] = new Vector3(points[i].x, 0, points[i].y);
                vertices[v2] = new Vector3(points[i].x, roomInfo.wallHeight, points[i].y);
                vertices[v3] = new Vector3(points[nextIndex].x, 0, points[nextIndex].y);
                vertices[v4] = new Vector3(points[nextIndex].x, roomInfo.wallHeight, points[nextIndex].y);
                // Only each start corner's base and top are added; since every corner starts some
                // wall, the bounds still cover all vertices.
                meshBounds.Encapsulate(vertices[v1]);
                meshBounds.Encapsulate(vertices[v2]);

                //setup quad.
                Vector3 normal = -Vector3.Cross((vertices[v3] - vertices[v1]).normalized, normalUp);

                // The normal is the negated cross product of the wall direction with up, so it is
                // horizontal and perpendicular to the wall. Which side it faces follows the corner
                // winding, and reversing the corner order flips every wall's normal.
                normals[v1] = normal;
                normals[v2] = normal;
                normals[v3] = normal;
                normals[v4] = normal;

                //needs tangent, use normal.
                Vector3 tangent = -Vector3.Cross(normalUp, normal);
                // The tangent lies along the wall with handedness -1 and is shared by all four
                // vertices.
                tangents[v1] = new Vector4(tangent.x, tangent.y, tangent.z, -1f);
                tangents[v2] = tangents[v1];
                tangents[v3] = tangents[v1];
                tangents[v4] = tangents[v1];

                UGCVector2 fromPrevToNext = points[nextIndex] - points[i];
                float nextWallDist = fromPrevToNext.magnitude;

                alongWallDist += nextWallDist;
                Vector2 uv1 = new Vector2(alongWallDist * roomInfo.uvScaleWalls, 0);
                Vector2 uv2 = new Vector2(uv1.x, roomInfo.wallHeight * roomInfo.uvScaleWalls);

                uvs[v3] = uv1;
                uvs[v4] = uv2;
                // Two triangles per wall, v1-v2-v3 and v3-v2-v4, kept in a separate array per wall
                // so each wall can go into its own submesh.
                wallTris[i] = new int[6];
                //All tris are counter clockwise
                wallTris[i][0] = v1;
                wallTris[i][1] = v2;
                wallTris[i][2] = v3;
                wallTris[i][3] = v3;
                wallTris[i][4] = v2;
                wallTris[i][5] = v4;
            }

            // The mesh is reused and cleared rather than replaced, so the filter already pointing
            // at it stays valid.
            if (mesh == null)
            {
                mesh = new Mesh();
                wallsMeshFilter.sharedMesh = mesh;
            }
            else
            {
                mesh.Clear();
            }
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.uv = uvs;
            // The submesh count must be set before SetTriangles can address index i.
            mesh.subMeshCount = pointsLength;

            for (int i = 0; i < pointsLength; i++)
            {
                mesh.SetTriangles(wallTris[i], i);
            }

            mesh.bounds = meshBounds;

            // The highlight mesh copies the vertices, normals and tangents, and takes
            // mesh.triangles, which gathers all submeshes into one, so a single material can tint
            // every wall; UVs are not copied.
            if (wallsHighlightMesh == null)
            {
                wallsHighlightMesh = new Mesh();
                wallsHighlightMeshFilter.sharedMesh = wallsHighlightMesh;
            }

            wallsHighlightMesh.Clear();
            wallsHighlightMesh.vertices = mesh.vertices;
            wallsHighlightMesh.normals = mesh.normals;
            wallsHighlightMesh.tangents = mesh.tangents;
            wallsHighlightMesh.triangles = mesh.triangles;

            wallsHighlightMesh.bounds = meshBounds;

            // The walls collider uses this single-submesh copy rather than mesh.
            wallsCollider.sharedMesh = wallsHighlightMesh;

            // Under forceConvex the collider is turned non-convex and then convex again after the
            // mesh swap. During play isTrigger is cleared first and restored afterwards, so the
            // collider is never a non-convex trigger in between; in the editor the whole object
            // goes to the ignore-raycast layer.
            if (forceConvex)
            {

                if (playing)
                {
                    wallsCollider.isTrigger = false;
                }
                wallsCollider.convex = false;
                wallsCollider.convex = true;

                if (playing)
                {
                    wallsCollider.isTrigger = true;
                }
                else
                {
                    gameObject.layer = LayerManager.IgnoreRaycastLayer;
                }

            }
        }
    }

    /// <summary>
    /// Builds the downward-facing floor from triangulated points whose x and z hold the outline,
    /// with planar UVs of x and z times uvScaleFloor. It needs more than three points and a floor
    /// filter.
    /// </summary>
    private void UpdateFloorMesh(Vector3[] points, int[] indices)
    {
        if (floorMeshFilter && points.Length > 3)
        {
            if (floorMesh == null)
            {
                floorMesh = new Mesh();
                floorMeshFilter.sharedMesh = floorMesh;
            }

            Bounds meshBounds = new Bounds(new Vector3(points[0].x, 0, points[1].z), new Vector3(1, 1, 1));
            int pointsLength = points.Length;

            var vertices = new Vector3[pointsLength];
            var normals = new Vector3[pointsLength];
            var tangents = new Vector4[pointsLength];
            var uvs = new Vector2[pointsLength];

            for (int i = 0; i < pointsLength; i++)
            {
                vertices[i] = new Vector3(points[i].x, 0, points[i].z);
                meshBounds.Encapsulate(vertices[i]);

                normals[i] = new Vector3(0, -1, 0);

                tangents[i] = new Vector4(1, 0, 0, 1);

                uvs[i] = new Vector2(points[i].x, points[i].z) * roomInfo.uvScaleFloor;
            }

            floorMesh.Clear();
            floorMesh.vertices = vertices;

            floorMesh.normals = normals;

            floorMesh.tangents = tangents;

            floorMesh.uv = uvs;

            //Reverse sort triangles to match mirroring.
            int indicesLength = indices.Length;
            // Swaps the second and third index of each triangle in place. GenerateRoom passes the
            // same indices array to UpdateCeilingMesh right after, so the ceiling's own swap
            // undoes this one and the two surfaces get opposite windings, matching their opposite
            // normals.
            for (int i = 0; i < indicesLength; i += 3)
            {
                int temp = indices[i + 1];
                indices[i + 1] = indices[i + 2];
                indices[i + 2] = temp;
            }

            floorMesh.triangles = indices;

            floorMesh.bounds = meshBounds;

            // floorCollider is null when OnEnable ran with forceConvex and playing both set, which
            // is why the disable path checks it for null.
            if (!forceConvex || !playing)
            {
                floorCollider.sharedMesh = floorMesh;
            }
            else if (floorCollider)
            {
                floorCollider.enabled = false;
            }
            
        }
        // In the editor a forceConvex floor is moved to the ignore-raycast layer even when its
        // mesh was not rebuilt.
        if (forceConvex && !playing)
        {
            floorCollider.gameObject.layer = LayerManager.IgnoreRaycastLayer;
        }
    }

    /// <summary>
    /// Mirrors UpdateFloorMesh at wallHeight, with upward normals, a negated UV scale and a tangent
    /// of (-1,0,0,-1), and creates the mesh with DontSave. With too few points the existing ceiling
    /// mesh is cleared and, without forceConvex, the collider loses its mesh.
    /// </summary>
    private void UpdateCeilingMesh(Vector3[] points, int[] indices)
    {
        if (ceilingMeshFilter && points.Length > 3)
        {
            if (ceilingMesh == null)
            {
                ceilingMesh = new Mesh();
                ceilingMesh.hideFlags = HideFlags.DontSave;
                ceilingMeshFilter.sharedMesh = ceilingMesh;
            }

            Bounds meshBounds = new Bounds(new Vector3(points[0].x, roomInfo.wallHeight, points[1].z), new Vector3(1, 1, 1));
            int pointsLength = points.Length;

            var vertices = new Vector3[pointsLength];
            var normals = new Vector3[pointsLength];
            var tangents = new Vector4[pointsLength];
            var uvs = new Vector2[pointsLength];

            for (int i = 0; i < pointsLength; i++)
            {
                vertices[i] = new Vector3(points[i].x, roomInfo.wallHeight, points[i].z);
                meshBounds.Encapsulate(vertices[i]);

                normals[i] = new Vector3(0, 1, 0);

                tangents[i] = new Vector4(-1, 0, 0, -1);

                uvs[i] = new Vector2(points[i].x, points[i].z) * -roomInfo.uvScaleCeiling;
            }

            ceilingMesh.Clear();
            ceilingMesh.vertices = vertices;

            ceilingMesh.normals = normals;

            ceilingMesh.tangents = tangents;

            ceilingMesh.uv = uvs;

            //Reverse sort triangles to match mirroring.
            int indicesLength = indices.Length;
            for (int i = 0; i < indicesLength; i += 3)
            {
                int temp = indices[i + 1];
                indices[i + 1] = indices[i + 2];
                indices[i + 2] = temp;
            }

            ceilingMesh.triangles = indices;

            ceilingMesh.bounds = meshBounds;

            // Unlike the floor collider, the ceiling collider is disabled whenever forceConvex is
            // set, in play or not.
            if (!forceConvex)
            {
                ceilingCollider.sharedMesh = ceilingMesh;
            }
            else if (ceilingCollider)
            {
                ceilingCollider.enabled = false;
            }
        }
        else if (ceilingMeshFilter)
        {
            Mesh ceilingMeshLocal = ceilingMeshFilter.sharedMesh;
            if (ceilingMeshLocal)
            {
                ceilingMeshLocal.Clear();
                ceilingMeshFilter.sharedMesh = ceilingMeshLocal;
            }
            if (!forceConvex)
            {
                ceilingCollider.sharedMesh = null;
            }
            else if (ceilingCollider)
            {
                ceilingCollider.enabled = false;
            }
        }
        if (forceConvex && !playing)
        {
            ceilingMeshFilter.gameObject.layer = LayerManager.IgnoreRaycastLayer;
        }
    }

    /// <summary>
    /// Debug aid during play that draws every wall vertex's normal in red and its tangent in blue.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            var verts = this.mesh.vertices;
            var normals = this.mesh.normals;
            var tangents = this.mesh.tangents;
            for (int i = 0; i < verts.Length; i++)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(transform.TransformPoint(verts[i]), transform.TransformPoint(verts[i] + normals[i]));
                Gizmos.color = Color.blue;
                Vector3 tangent = new Vector3(tangents[i].x, tangents[i].y, tangents[i].z);
                Gizmos.DrawLine(transform.TransformPoint(verts[i]), transform.TransformPoint(verts[i] + tangent));
            }
        }
    }

    /// <summary>
    /// Wraps the last index to 0; with 4 corners, 3 gives 0.
    /// </summary>
    public int NextCorner(int cornerIndex)
    {
        if (cornerIndex + 1 >= corners.Count)
        {
            return 0;
        }
        else
        {
            return cornerIndex + 1;
        }
    }

    /// <summary>
    /// Wraps 0 to the last index; with 4 corners, 0 gives 3.
    /// </summary>
    public int PreviousCorner(int cornerIndex)
    {
        if (cornerIndex == 0)
        {
            return corners.Count - 1;
        }
        else
        {
            return cornerIndex - 1;
        }
    }

    /// <summary>
    /// Length of wall cornerIndex, measured from that corner to the next one with wrap-around.
    /// </summary>
    public float WallLength(int cornerIndex)
    {
        return UGCVector2.Distance(corners[cornerIndex], corners[NextCorner(cornerIndex)]);
    }

    /// <summary>
    /// Squared form, which avoids the square root when only comparing lengths.
    /// </summary>
    public float WallLengthSqr(int cornerIndex)
    {
        return UGCVector2.SqrMagnitude(corners[cornerIndex] - corners[NextCorner(cornerIndex)]);
    }

    /// <summary>
    /// Returns how far position lies along the wall as a fraction of its length; e.g. wall
    /// (0,0)-(4,0) and position (1,0) give 0.25. Only the direction is checked, and a dot product
    /// below 0.99 logs an error; the distance itself is unsigned and not clamped.
    /// </summary>
    public float PositionInWall(UGCVector2 position, int cornerIndex)
    {
        UGCVector2 wall = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
        float wallMag = wall.magnitude;
        UGCVector2 wallNorm = wall / wallMag;

        UGCVector2 point = position - corners[cornerIndex];
        float pointMag = point.magnitude;
        UGCVector2 pointNorm = point / pointMag;

        if (UGCVector2.Dot(wallNorm, pointNorm) < 0.99f) //Shouldnt happen
        {
            Debug.LogError("Position given does not lie on wall");
        }
        return pointMag / wallMag;
    }

    /// <summary>
    /// Places a segment pointsLength long, centred at centerPercent along the wall; e.g. wall
    /// (0,0)-(10,0) with 0.5 and 2 gives (4,0) and (6,0). If the first end is nearer the old pointA
    /// than the old pointB it becomes pointA, otherwise the ends are swapped, so the pair keeps its
    /// orientation across calls. In world space the transform's x and z are added.
    /// </summary>
    public void GetPointsAlongWall(int cornerIndex, float centerPercent, float pointsLength, ref UGCVector2 pointA, ref UGCVector2 pointB, Space space = Space.World)
    {
        UGCVector2 wall = corners[NextCorner(cornerIndex)] - corners[cornerIndex];
        float wallMag = wall.magnitude;
        UGCVector2 wallNorm = wall / wallMag;

        UGCVector2 width = corners[cornerIndex] + wall * centerPercent;

        UGCVector2 posA = width - wallNorm * pointsLength * 0.5f;
        UGCVector2 posB = posA + wallNorm * pointsLength;

        if (UGCVector2.SqrMagnitude(posA - pointA) < UGCVector2.SqrMagnitude(posA - pointB))
        {
            pointA = posA;
            pointB = posB;
        }
        else
        {
            pointA = posB;
            pointB = posA;
        }
        
        if (space == Space.World)
        {
            pointA = LocalToWorldSpaceCorner(pointA);
            pointB = LocalToWorldSpaceCorner(pointB);
        }
    }

    /// <summary>
    /// Replaces an outline of fewer than three corners with a 4 by 4 square, checks every wall
    /// against the others for crossings, and triangulates the outline. Walls, floor, ceiling and
    /// bounds are rebuilt only when nothing crosses. The flags are set either way, so an invalid
    /// outline keeps its last good meshes while Invalid turns true.
    /// </summary>
    private void GenerateRoom()
    {
        if (corners.Count < 3)
        {
            AddDefaultCorners();
        }

        UGCVector2[] localCorners = corners.ToArray();
        int cornerCount = localCorners.Length;

        if (cornerCount > 2)
        {
            int cornersShifted = cornerCount - 1;
            bool isViolatingIntersectionRule = false;

            // For wall i, j walks the walls that start two or more corners later. The last steps
            // reach the previous wall and wall i itself, but those share endpoints, and the strict
            // test in LineSegment2DIntersection returns false for them. With 4 corners and i = 0,
            // j visits walls 2-3, 3-0 and 0-1.
            for (int i = 0; i < cornerCount && !isViolatingIntersectionRule; i++)
            {
                UGCVector2 pointA = localCorners[i];
                UGCVector2 pointB = localCorners[(i + 1) % cornerCount];
                for (int j = 0; j < cornersShifted && !isViolatingIntersectionRule; j++)
                {
                    UGCVector2 p = localCorners[(i + j + 2) % cornerCount];
                    UGCVector2 q = localCorners[(i + j + 3) % cornerCount];
                    isViolatingIntersectionRule = LineSegment2DIntersection(pointA, pointB, p, q);
                }
            }

            //GenerateMesh
            Vector3[] localCornersPoly2Tri = new Vector3[cornerCount];
            // The triangulation works in x and y, so the corners go in as (x, y, 0) and the
            // results are moved back to x and z below.
            for (int i = 0; i < cornerCount; i++)
            {
                localCornersPoly2Tri[i] = new Vector3(localCorners[i].x, localCorners[i].y, 0);
            }

            Triangulate(localCornersPoly2Tri, null, localCornersPoly2Tri, out var indices, out var vertices);
            
            // Convexity applies only to zones; platforms always pass. It is tested on the
            // triangulation's vertices before their y is moved to z.
            bool isConvex = zoneState == null ? true : IsConvex(vertices);

            int verticesLength = vertices.Length;
            for (int i = 0; i < verticesLength; i++)
            {
                vertices[i].z = vertices[i].y;
                vertices[i].y = 0;
            }
            if (!isViolatingIntersectionRule)
            {
                UpdateWallMesh(localCorners);
                UpdateFloorMesh(vertices, indices);
                UpdateCeilingMesh(vertices, indices);
                SetupBounds();
            }

            invalidWallIntersect = isViolatingIntersectionRule;

            invalidConcave = !isConvex;
        }
    }

    /// <summary>
    /// Axis-aligned box around the local corners, spanning yPosition to yPosition plus wallHeight;
    /// e.g. corners from (-2,-2) to (2,2) with yPosition 0 and height 3 give centre (0,1.5,0) and
    /// size (4,3,4). The else-if is enough because min and max both start at corner 0.
    /// </summary>
    private void SetupBounds()
    {
        float minX = corners[0].x;
        float minY = corners[0].y;
        float maxX = corners[0].x;
        float maxY = corners[0].y;
        for (int i = 1; i < corners.Count; i++)
        {
            if (corners[i].x < minX)
                minX = corners[i].x;
            else if (corners[i].x > maxX)
                maxX = corners[i].x;
            if (corners[i].y < minY)
                minY = corners[i].y;
            else if (corners[i].y > maxY)
                maxY = corners[i].y;
        }
        Vector3 size = new Vector3(maxX - minX, roomInfo.wallHeight, maxY - minY);
        bounds = new Bounds(new Vector3(minX + size.x * 0.5f, roomInfo.yPosition + size.y * 0.5f, minY + size.z * 0.5f), size);
    }

    /// <summary>
    /// Every call destroys all selectors and creates new ones from the prefabs: one corner selector
    /// per corner and, with useCenterSelectors, one center selector per wall at its midpoint.
    /// Corner selectors show only when selected. Center selectors also need a wall longer than 1
    /// unit, so short walls cannot be split.
    /// </summary>
    private void UpdateCornerSelectors()
    {
        for (int i = 0; i < cornerSelectors.Count; i++)
        {
            if (cornerSelectors[i])
            {
                Destroy(cornerSelectors[i].gameObject);
            }
        }
        cornerSelectors.Clear();

        for (int i = 0; i < centerSelectors.Count; i++)
        {
            if (centerSelectors[i])
            {
                Destroy(centerSelectors[i].gameObject);
            }
        }
        centerSelectors.Clear();

        for (int i = 0; i < corners.Count; i++)
        {
            UGCVector2 cornerPosition = corners[i];

            int nextCornerIndex = (i + 1) % corners.Count;
            UGCVector2 nextCornerPosition = corners[nextCornerIndex];
            var guiSelector = Instantiate(wallCornerSelectorPrefab).GetComponent<WallCornerSelector>();

            guiSelector.SetBoxes(transform.TransformPoint(cornerPosition.x, 0, cornerPosition.y), roomInfo.wallHeight);
            if (selected)
            {
                guiSelector.Show();
            }
            else
            {
                guiSelector.Hide();
            }
            cornerSelectors.Add(guiSelector);

            if (useCenterSelectors)
            {
                var guiCenterSelector = Instantiate(wallCenterSelectorPrefab).GetComponent<WallCenterSelector>();

                Vector3 wallCenterPosition = new Vector3((cornerPosition.x + nextCornerPosition.x) * 0.5f, 0, (cornerPosition.y + nextCornerPosition.y) * 0.5f);
                float cornerSqrDistance = UGCVector2.SqrMagnitude(cornerPosition - nextCornerPosition);

                if (selected && cornerSqrDistance > MinWallLengthForSplitSqr)
                {
                    guiCenterSelector.Show();
                }
                else
                {
                    guiCenterSelector.Hide();
                }

                // The local 2D midpoint is stored next to the world position; DoUpdate inserts
                // that local value as the new corner.
                guiCenterSelector.SetBoxes(new UGCVector2(wallCenterPosition.x, wallCenterPosition.z), transform.TransformPoint(wallCenterPosition), roomInfo.wallHeight, Vector3.forward);
                centerSelectors.Add(guiCenterSelector);
            }
        }
    }

    /// <summary>
    /// Shows the wall highlight copy with the given material and adds that material as a second
    /// slot on the floor and ceiling, which Unity draws over their single submesh. Materials are
    /// reassigned only when slot 1 differs, so calling this every frame does not rebuild the
    /// arrays. Without forceMaterial, the base materials come from platformState.
    /// </summary>
    public void Highlight(Material highlightMaterial)
    {
        wallsHighlightRenderer.sharedMaterial = highlightMaterial;
        wallsHighlightRenderer.enabled = true;

        if (forceMaterial)
        {
            if (floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
            {
                floorRenderer.sharedMaterials = new Material[] { forceMaterial, highlightMaterial };
            }
            if (ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
            {
                ceilingRenderer.sharedMaterials = new Material[] { forceMaterial, highlightMaterial };
            }
        }
        else
        {
            if (floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlightMaterial)
            {
                floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.floorMaterial, true), highlightMaterial };
            }
            if (ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlightMaterial)
            {
                ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.ceilingMaterial, true), highlightMaterial };
            }
        }
    }

    /// <summary>
    /// Reverses Highlight: hides the wall copy and drops the floor and ceiling back to one material
    /// when they have more.
    /// </summary>
    public void RemoveHighlight()
    {
        wallsHighlightRenderer.enabled = false;
        if (forceMaterial)
        {
            if (floorRenderer.sharedMaterials.Length > 1)
            {
                floorRenderer.sharedMaterials = new Material[] { forceMaterial };
            }
            if (ceilingRenderer.sharedMaterials.Length > 1)
            {
                ceilingRenderer.sharedMaterials = new Material[] { forceMaterial };
            }
        }
        else
        {
            if (floorRenderer.sharedMaterials.Length > 1)
            {
                floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.floorMaterial, true) };
            }
            if (ceilingRenderer.sharedMaterials.Length > 1)
            {
                ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.ceilingMaterial, true) };
            }
        }
    }

    /// <summary>
    /// Uses the same two-slot scheme as Highlight and RemoveHighlight with the editor's
    /// invalid-room material; true adds the overlay and false removes it.
    /// </summary>
    public void InvalidHighlight(bool invalid)
    {
        Material highlight = LevelEditor.Instance.invalidRoomMaterial;

        if (invalid)
        {
            wallsHighlightRenderer.sharedMaterial = highlight;
            wallsHighlightRenderer.enabled = true;
            if (forceMaterial)
            {
                if (floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlight)
                {
                    floorRenderer.sharedMaterials = new Material[] { forceMaterial, highlight };
                }
                
                if (ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlight)
                {
                    ceilingRenderer.sharedMaterials = new Material[] { forceMaterial, highlight };
                }
            }
            else
            {
                if (floorRenderer.sharedMaterials.Length != 2 || floorRenderer.sharedMaterials[1] != highlight)
                {
                    floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.floorMaterial, true), highlight };
                }
                if (ceilingRenderer.sharedMaterials.Length != 2 || ceilingRenderer.sharedMaterials[1] != highlight)
                {
                    ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.ceilingMaterial, true), highlight };
                }
            }
        }
        else
        {
            wallsHighlightRenderer.enabled = false;
            if (forceMaterial)
            {
                if (floorRenderer.sharedMaterials.Length > 1)
                {
                    floorRenderer.sharedMaterials = new Material[] { forceMaterial };
                }
                if (ceilingRenderer.sharedMaterials.Length > 1)
                {
                    ceilingRenderer.sharedMaterials = new Material[] { forceMaterial };
                }
            }
            else
            {
                if (floorRenderer.sharedMaterials.Length > 1)
                {
                    floorRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.floorMaterial, true) };
                }
                if (ceilingRenderer.sharedMaterials.Length > 1)
                {
                    ceilingRenderer.sharedMaterials = new Material[] { LevelEditor.GetMaterial(platformState.ceilingMaterial, true) };
                }
            }
        }
    }

    /// <summary>
    /// When forceMaterial or SuperhotMaterials.DoSuperhot is set, one material paints the floor,
    /// the ceiling and every wall submesh, and DoSuperhot also overwrites forceMaterial, so the
    /// override persists afterwards. Otherwise a platform gets its floor and ceiling materials and
    /// wallMaterials[0] on every wall, and a zone without forceMaterial gets nothing. The wall
    /// array has one entry per corner to match the submeshes from UpdateWallMesh.
    /// </summary>
    private void ApplyRoomMaterials()
    {
        if (forceMaterial || SuperhotMaterials.DoSuperhot)
        {
            if (SuperhotMaterials.DoSuperhot)
            {
                forceMaterial = EntityManager.Instance.superhotWhite;
            }

            floorRenderer.sharedMaterial = forceMaterial;
            ceilingRenderer.sharedMaterial = forceMaterial;
            int cornerCount = corners.Count;
            var wallMaterialArray = new Material[cornerCount];
            for (int i = 0; i < cornerCount; i++)
            {
                wallMaterialArray[i] = forceMaterial;
            }
            wallsRenderer.sharedMaterials = wallMaterialArray;
        }
        else if (platformState != null)
        {
            floorRenderer.sharedMaterial = LevelEditor.GetMaterial(platformState.floorMaterial, true);
            ceilingRenderer.sharedMaterial = LevelEditor.GetMaterial(platformState.ceilingMaterial, true);
            int cornerCount = corners.Count;
            var wallMaterialArray = new Material[cornerCount];
            for (int i = 0; i < cornerCount; i++)
            {
                wallMaterialArray[i] = LevelEditor.GetMaterial(platformState.wallMaterials[0], true);
            }
            wallsRenderer.sharedMaterials = wallMaterialArray;
        }
    }

    /// <summary>
    /// Runs the triangulation library on the outline with no holes, renumbers its vertices so each
    /// Id indexes the output array, and writes each triangle's indices in reverse order (2, 1, 0).
    /// </summary>
    private void Triangulate(Vector3[] points, Vector3[][] holes, Vector3[] boundaryPoints, out int[] indices, out Vector3[] vertices)
    {
        var triangulationGenerator = new SelraFen.TriangulationForUnity.TriangulationGenerator();
        TriangulationLibrary.Mesh.ITriangulatedMesh triangulation = triangulationGenerator.Triangulate2DBase(points, boundaryPoints, holes);
        triangulation.Renumber();

        var verts = triangulation.Vertices;
        vertices = new Vector3[verts.Count];
        foreach (var point in verts)
        {
            vertices[point.Id] = point.Position;
        }
        var tris = triangulation.Triangles;
        indices = new int[tris.Count * 3];
        int i = 0;
        //clockwise

        foreach (var tri in tris)
        {
            indices[i] = tri.GetVertexID( 2);
            indices[i +1] = tri.GetVertexID(1);
            indices[i+ 2] = tri.GetVertexID(0);

            i += 3;
        }
    }

    /// <summary>
    /// Acts only below three corners: clears the list and adds a 4 by 4 square centred on the local
    /// origin.
    /// </summary>
    private void AddDefaultCorners()
    {
        if (corners.Count < 3)
        {
            corners.Clear();
            corners.Add(new UGCVector2(-2, -2));
            corners.Add(new UGCVector2(2, -2));
            corners.Add(new UGCVector2(2, 2));
            corners.Add(new UGCVector2(-2, 2));
        }
    }

    /// <summary>
    /// Any two distinct corners closer than 0.25 units make this true; e.g. (0,0) and (0.2,0.1) are
    /// about 0.22 apart. Each pair is checked twice, which does not change the answer.
    /// </summary>
    public bool AreCornersTooClose()
    {
        int cornerCount = corners.Count;
        for (int i = 0; i < cornerCount; i++)
        {
            for (int j = 0; j < cornerCount; j++)
            {
                if (i == j)
                    continue;
                if (UGCVector2.Distance(corners[i], corners[j]) < 0.25f)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A point counts as inside when it is within bounds, strictly between floor and ceiling
    /// height, and a ray from 1 unit below the floor going 2 units up hits the floor collider, so
    /// the x and z test uses the floor shape rather than the box.
    /// </summary>
    public bool ContainsWorldSpacePoint(Vector3 point)
    {
        if (bounds.Contains(point))
        {
            if (point.y > roomInfo.yPosition && point.y < roomInfo.yPosition + roomInfo.wallHeight)
            {
                point.y = roomInfo.yPosition - 1;
                RaycastHit hit;
                if (floorCollider.Raycast(new Ray(point, Vector3.up), out hit, 2f))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// computeApprox and computeX are the signed areas of C and D against line AB; testAMinusC and
    /// testAMinusCPlus are those of A and B against line CD, the last derived from the other three.
    /// Both pairs must have strictly opposite signs, so touching ends and collinear overlaps are
    /// not counted. t is the fraction along AB: A(0,0), B(1,0), C(0.5,-1), D(0.5,1) give A and B
    /// areas of 1 and -1, so t = 0.5 and the point is (0.5,0). t and intersectionPoint are left
    /// unchanged on false.
    /// </summary>
    public static bool LineSegment2DIntersectionReturningPoint(Vector2 A, Vector2 B, Vector2 C, Vector2 D, ref float t, ref Vector2 intersectionPoint)
    {
        bool intersects = false;
        float computeX = (A.x - D.x) * (B.y - D.y) - (A.y - D.y) * (B.x - D.x);
        float computeApprox = (A.x - C.x) * (B.y - C.y) - (A.y - C.y) * (B.x - C.x);
        if (computeX * computeApprox < 0)
        {
            float testAMinusC = (C.x - A.x) * (D.y - A.y) - (C.y - A.y) * (D.x - A.x);
            float testAMinusCPlus = testAMinusC + (computeApprox - computeX);
            if (testAMinusC * testAMinusCPlus < 0)
            {
                t = testAMinusC / (testAMinusC - testAMinusCPlus);
                intersectionPoint = A + t * (B - A);
                intersects = true;
            }
        }
        return intersects;
    }

    /// <summary>
    /// Same test as LineSegment2DIntersectionReturningPoint, without computing the point.
    /// </summary>
    public static bool LineSegment2DIntersection(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
    {
        bool intersects = false;
        float computeX = (A.x - D.x) * (B.y - D.y) - (A.y - D.y) * (B.x - D.x);
        float computeApprox = (A.x - C.x) * (B.y - C.y) - (A.y - C.y) * (B.x - C.x);
        if (computeX * computeApprox < 0)
        {
            float testAMinusC = (C.x - A.x) * (D.y - A.y) - (C.y - A.y) * (D.x - A.x);
            float testAMinusCPlus = testAMinusC + (computeApprox - computeX);
            intersects = testAMinusC * testAMinusCPlus < 0;
        }
        return intersects;
    }
    
    /// <summary>
    /// UGCVector2 overload of the same test, used for corner outlines.
    /// </summary>
    public static bool LineSegment2DIntersection(UGCVector2 A, UGCVector2 B, UGCVector2 C, UGCVector2 D)
    {
        bool intersects = false;
        float computeX = (A.x - D.x) * (B.y - D.y) - (A.y - D.y) * (B.x - D.x);
        float computeApprox = (A.x - C.x) * (B.y - C.y) - (A.y - C.y) * (B.x - C.x);
        if (computeX * computeApprox < 0)
        {
            float testAMinusC = (C.x - A.x) * (D.y - A.y) - (C.y - A.y) * (D.x - A.x);
            float testAMinusCPlus = testAMinusC + (computeApprox - computeX);
            intersects = testAMinusC * testAMinusCPlus < 0;
        }
        return intersects;
    }

    /// <summary>
    /// Projects point onto ab and clamps the result: t is 0 before a, 1 past b, and otherwise the
    /// fraction along the segment. E.g. a(0,0), b(4,0) and point (1,3) give a dot product of 4 over
    /// a squared length of 16, so t = 0.25 and the point is (1,0). A zero-length segment returns a
    /// with t = 0.
    /// </summary>
    public static Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, out float t)
    {
        Vector2 result = new Vector2();
        Vector2 direction = b - a;

        t = Vector2.Dot(point - a, direction);

        if (t <= 0)
        {
            t = 0;
            result = a;
        }
        else
        {
            float mag = Vector2.Dot(direction, direction);

            if (t >= mag)
            {
                t = 1;
                result = b;
            }
            else
            {
                t = t / mag;
                result = a + t * direction;
            }
        }

        return result;
    }

    /// <summary>
    /// UGCVector2 overload of the same clamped projection.
    /// </summary>
    public static UGCVector2 ClosestPointOnLineSegment(UGCVector2 a, UGCVector2 b, UGCVector2 point, out float t)
    {
        UGCVector2 result = new UGCVector2();
        UGCVector2 direction = b - a;

        t = UGCVector2.Dot(point - a, direction);

        if (t <= 0)
        {
            t = 0;
            result = a;
        }
        else
        {
            float mag = UGCVector2.Dot(direction, direction);

            if (t >= mag)
            {
                t = 1;
                result = b;
            }
            else
            {
                t = t / mag;
                result = a + t * direction;
            }
        }

        return result;
    }

    public static bool IsConvex(Vector3[] vertices) //Compares Cross Product to all, if any negative falls under concave, else positive means convex and zero means its a straight line.
    {
        // Fewer than four vertices always counts as convex.
        if (vertices.Length < 4)
        {
            return true;
        }

        bool sign = false;
        int verticesLength = vertices.Length;
        // At each vertex i+1, the cross product of the edges to i+2 and to i must keep the sign of
        // the first one. Zero is grouped with the negatives, so a straight run among positive
        // turns fails; a square taken in order gives the same sign at every vertex.
        for (int i = 0; i < verticesLength; i++)
        {
            // need double due to precision issues.
            double dx1 = vertices[(i + 2) % verticesLength].x - vertices[(i + 1) % verticesLength].x;
            double dy1 = vertices[(i + 2) % verticesLength].y - vertices[(i + 1) % verticesLength].y;
            double dx2 = vertices[i].x - vertices[(i + 1) % verticesLength].x;
            double dy2 = vertices[i].y - vertices[(i + 1) % verticesLength].y;
            double crossProduct = (dx1 * dy2) - (dy1 * dx2);
            if (i == 0)
                sign = crossProduct > 0;
            else if (sign != (crossProduct > 0))
                return false;
        }
        return true;
    }
}
