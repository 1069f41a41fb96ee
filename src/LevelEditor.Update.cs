/*
 * Runs the level editor's work for each frame. It first drops selections whose scene objects were
 * destroyed and advances the camera. Once a level is loaded, it handles the save, undo/redo,
 * camera and play shortcuts. When the level data is flagged as changed, it rebuilds rooms,
 * platforms, zones, stairs, objects and characters from that data. It then works out one cursor
 * position on the grid and shares it with whichever edit mode is active: rooms, platforms, logic,
 * stairs, props or characters. Each mode hovers, selects, adds, duplicates, deletes or paints its
 * own objects. Most edits write to the level's state lists, record a state for undo and then call
 * the matching Recreate method, so the scene follows the data.
 */
using Pathfinding;
using RTEditor;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelEditor : MonoBehaviour {
    private void Update() {
        // A selection can outlive its scene object. Unity's overloaded equality reports a
        // destroyed GameObject as null, so a stale reference is cleared here before any mode below
        // reads it this frame.
        if (selectedProp != null && selectedProp.gameObject == null) {
            selectedProp = null;
        }

        // Weapons get the same check as props. Without it, later code could touch a destroyed
        // object through the old selection.
        if (selectedWeapon != null && selectedWeapon.gameObject == null) {
            selectedWeapon = null;
        }

        // The camera updates every frame, even with no level loaded. This happens before the
        // raycasts below, so they use this frame's camera transform.
        isoCamera.DoUpdate(camMode);

        // Everything below needs a loaded level. With no level, the editor only moves the camera.
        if (ugcLevel != null) {
            // Shortcuts are ignored while a UI field has focus, so typing F5, Z, V or P into a
            // text box does not trigger editor actions.
            if (!LevelEditorUI.Instance.IsUIFocused()) {
                if (Input.GetKeyDown(KeyCode.F5)) {
                    SaveCurrentLevel();
                }
            }

            // The changed flag means the level data was altered, for example by undo/redo or by UI
            // panels. All scene objects are rebuilt from the data in a fixed order, and
            // ugcLevel.recreate decides how RecreateObjects rebuilds. Both flags are cleared
            // afterwards, so the rebuild runs once per change rather than every frame.
            if (ugcLevel.changed) {
                RecreateRooms();
                RecreatePlatforms();
                RecreateZones();
                RecreateStairs();
                RecreateObjects(ugcLevel.recreate);
                RecreateCharacters();

                // The level settings panel is refreshed after the rebuild, so it shows values from
                // the new data.
                LevelEditorUI.Instance.UpdateLevelSettingsOptions();

                ugcLevel.changed = false;
                ugcLevel.recreate = false;

                // This tells the runtime editor library to refresh itself, because its tracked
                // objects may have been replaced by the rebuild.
                RuntimeEditorApplication.RequiresUpdate = true;
            }

            if (!LevelEditorUI.Instance.IsUIFocused()) {
                // Undo/Redo
                if (Application.isEditor) {
                    // Inside the Unity editor, undo and redo also need Shift: Ctrl/Cmd+Shift+Z
                    // goes back and Ctrl/Cmd+Shift+Y goes forward. In a build, Ctrl/Cmd with Z or
                    // Y alone is enough. Stepping the history presumably sets the changed flag, so
                    // next frame's rebuild shows the result.
                    if (Input.GetKeyDown(KeyCode.Z) && IsAnyCtrlOrCommandKeyPressed() && IsAnyShiftKeyPressed()) {
                        UGCLevel.BackOneState(ugcLevel);
                    } else if (Input.GetKeyDown(KeyCode.Y) && IsAnyCtrlOrCommandKeyPressed() && IsAnyShiftKeyPressed()) {
                        UGCLevel.ForwardOneState(ugcLevel);
                    }
                } else {
                    if (Input.GetKeyDown(KeyCode.Z) && IsAnyCtrlOrCommandKeyPressed()) {
                        UGCLevel.BackOneState(ugcLevel);
                    } else if (Input.GetKeyDown(KeyCode.Y) && IsAnyCtrlOrCommandKeyPressed()) {
                        UGCLevel.ForwardOneState(ugcLevel);
                    }
                }

                // Toggle camera
                if (Input.GetKeyDown(KeyCode.V)) {
                    // V flips between the free camera and the isometric camera. Any other mode is
                    // treated like Iso and switches to Free.
                    ChangeCamMode((camMode == CamMode.Free) ? CamMode.Iso : CamMode.Free);
                }

                // Ctrl/Cmd+P starts play through the same handler as the UI's play button.
                if (IsAnyCtrlOrCommandKeyPressed() && Input.GetKeyDown(KeyCode.P)) {
                    LevelEditorUI.Instance.ButtonPlay();
                }
            }

            // Raycast to place objects and rooms
            Vector3 gridPos;

            // The cursor ray is tested only against the two static layers, so props and characters
            // under the cursor do not move the placement point. When the grid is visible, the hit
            // is snapped to it.
            if (Physics.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit gridHit, Mathf.Infinity, LayerManager.StaticDefaultMask | LayerManager.StaticDefaultNoParticlesMask)) {
                gridPos = LevelEditorGrid.ShowGrid ? LevelEditorGrid.SnapToGrid(gridHit.point) : gridHit.point;
            } else {
                // When nothing static is hit, the position falls back to the floor under the
                // cursor. The mouse position is turned into viewport coordinates by dividing by
                // the screen size. For example, a mouse at (960, 540) on a 1920×1080 screen gives
                // (0.5, 0.5).
                Vector3 initialPoint = IsoCamera.Current.WorldMouse(IsoCamera.Current.GetFloorPositionAtViewport(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height));
                gridPos = LevelEditorGrid.ShowGrid ? LevelEditorGrid.SnapToGrid(initialPoint) : initialPoint;
            }

            // Rooms mode. Hovering and selecting run in the edit and paint sub-modes. Drag
            // placement, door assignment and painting follow further down, keyed on the sub-mode.
            if (CurrentMainMode == EditMode.Rooms) {
                if (CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms) {
                    // With no room selected, the room under the cursor is found and highlighted.
                    // Each room is tested, and the one with the smallest hit value wins.
                    if (!selectedRoom) {
                        int l = rooms.Count;
                        float nearest = Mathf.Infinity;
                        int nearestRoomIndex = -1;

                        for (int i = 0; i < l; i++) {
                            if (!LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToRoom(rooms[i], out float point)) {
                                bool prefer = false;
                                // Hits within 0.1 of the current best count as a tie, and the room
                                // with smaller bounds wins the tie. For example, a large room hit
                                // at 5.00 with extents squared 50 loses to a small room hit at
                                // 5.05 with extents squared 8. This lets a small room be picked
                                // where it overlaps a larger one.
                                float diff = Mathf.Abs(point - nearest);
                                if (nearestRoomIndex >= 0 && diff < 0.1f) {
                                    if (rooms[i].bounds.extents.sqrMagnitude < rooms[nearestRoomIndex].bounds.extents.sqrMagnitude) {
                                        prefer = true;
                                    }
                                }

                                // Only the current winner keeps a highlight candidate. A displaced
                                // winner and every loser have their highlight removed, so at most
                                // one room is highlighted after the loop.
                                if (prefer || point < nearest) {
                                    if (nearestRoomIndex >= 0) {
                                        rooms[nearestRoomIndex].RemoveHighlight();
                                    }

                                    nearest = point;
                                    nearestRoomIndex = i;
                                } else {
                                    rooms[i].RemoveHighlight();
                                }
                            } else {
                                // Rooms the cursor misses, and all rooms while the mouse is over
                                // UI, lose their highlight.
                                rooms[i].RemoveHighlight();
                            }
                        }

                        if (nearestRoomIndex >= 0) {
                            // A click on the hovered room selects it. Its hover highlight is
                            // removed so the selection look replaces it, and the room and paint
                            // panels are refreshed for it.
                            if (Input.GetMouseButtonDown(0)) {
                                selectedRoom = rooms[nearestRoomIndex];
                                selectedRoom.Selected = true;
                                selectedRoom.RemoveHighlight();

                                if (CurrentSubMode == SubMode.PaintRooms) {
                                    Instance.ShowPaintOptions();
                                }

                                LevelEditorUI.Instance.ChangedPaintOption();
                                LevelEditorUI.Instance.UpdateRoomProperties();
                            } else {
                                // Without a click, the nearest room only gets the hover material.
                                // This is redone every frame while the cursor stays over it.
                                rooms[nearestRoomIndex].Highlight(highlightRoomMaterial);
                            }
                        }
                    } else {
                        // A room is selected: keyboard commands apply to it, but only when no UI
                        // field has focus and the mouse is not over UI.
                        if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                            if (Input.GetKeyDown(KeyCode.Escape)) {
                                // Escape backs out one step at a time. It first deselects a
                                // selected wall, and only a second press releases the room.
                                if (selectedRoom.HasSelectedWall()) {
                                    selectedRoom.DeselectWall();
                                } else {
                                    selectedRoom.Selected = false;
                                    selectedRoom = null;
                                }
                            } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                                DeleteRoom(selectedRoom);
                            } else if (Input.GetKeyDown(KeyCode.D) && !Input.GetMouseButton(1)) {
                                if ((Application.isEditor && Input.GetKey(KeyCode.LeftShift)) || (!Application.isEditor && Input.GetKey(KeyCode.LeftControl))) {
                                    UGCLevel.RoomState newRoomState = new UGCLevel.RoomState();
                                    // Duplicating needs a free room ID. When none is found, the
                                    // key press does nothing and no state is recorded.
                                    byte newID = ugcLevel.GetNewRoomID(out bool foundID);

                                    if (foundID) {
                                        newRoomState.roomID = newID;
                                        selectedRoom.roomState.CopyTo(newRoomState);

                                        // Offset from old room
                                        int corners = newRoomState.corners.Count;
                                        // The copy is shifted right along x by the room's width
                                        // plus one unit, so it sits next to the original with a
                                        // gap. For example, corners spanning x = 2 to 6 give a
                                        // width of 4 and a shift of 5, so the copy spans 7 to 11.
                                        float nearestCorner = Mathf.Infinity;
                                        float farCorner = -Mathf.Infinity;

                                        for (int i = 0; i < corners; i++) {
                                            if (newRoomState.corners[i].x < nearestCorner) {
                                                nearestCorner = newRoomState.corners[i].x;
                                            }

                                            if (newRoomState.corners[i].x > farCorner) {
                                                farCorner = newRoomState.corners[i].x;
                                            }
                                        }

                                        for (int i = 0; i < corners; i++) {
                                            newRoomState.corners[i] = new UGCLevel.UGCVector2(newRoomState.corners[i].x + 1.0f + (farCorner - nearestCorner), newRoomState.corners[i].y);
                                        }

                                        // The copy is added to the level data, not to the scene.
                                        // The following RecreateRooms builds its scene object.
                                        ugcLevel.roomStates.Add(newRoomState);

                                        // The old room is released before the rebuild. That way no
                                        // room from before the rebuild stays marked as selected.
                                        selectedRoom.Selected = false;
                                        selectedRoom.RemoveHighlight();
                                        selectedRoom = null;

                                        ugcLevel.RecordState();
                                        RecreateRooms();

                                        // Picking the last rebuilt room as the new selection
                                        // assumes RecreateRooms builds rooms in the order of
                                        // roomStates, so the copy just appended comes last.
                                        selectedRoom = rooms[rooms.Count - 1];
                                        selectedRoom.Selected = true;
                                    }
                                }
                            }
                        }

                        // The selection may have been cleared or deleted earlier this frame, so it
                        // is checked again before its own per-frame update runs.
                        if (!LevelEditorUI.MouseObscured && selectedRoom) {
                            selectedRoom.DoUpdate();

                            // While a wall of the selected room is dragged, every other room shows
                            // its wall centers. Otherwise they are hidden. The selected room's own
                            // centers are not touched here.
                            if (selectedRoom.draggingWall) {
                                // Show all of the rooms
                                int l = rooms.Count;
                                for (int i = 0; i < l; i++) {
                                    if (selectedRoom != rooms[i]) {
                                        rooms[i].ShowAllWallCenters();
                                    }
                                }
                            } else {
                                // Hide all of the rooms
                                int l = rooms.Count;
                                for (int i = 0; i < l; i++) {
                                    if (selectedRoom != rooms[i]) {
                                        rooms[i].HideAllWallCenters();
                                    }
                                }
                            }
                        }
                    }
                }

                // Adding rooms works in three phases. While the button is up, the start follows
                // the cursor and a zero-size preview is shown. While it is held, the start is
                // fixed on the press frame and the preview stretches to the cursor. On release,
                // the room is created.
                if (CurrentSubMode == SubMode.AddRooms) {
                    if (!LevelEditorUI.MouseObscured) {
                        if (!Input.GetMouseButton(0)) {
                            // GetMouseButton is already false on the release frame, so the release
                            // is handled inside the not-held branch. Set with true reports whether
                            // the rectangle is a valid placement, and its min and max corners
                            // become the new room's extent.
                            if (Input.GetMouseButtonUp(0)) {
                                if (Instance.roomPlacer.Set(startAddRoomPosition, gridPos, true)) {
                                    AddRoom(Instance.roomPlacer.min, Instance.roomPlacer.max, 4.0f, true);
                                } else {
                                    LevelEditorUI.WarningText("Can't place room intersecting another");
                                }
                            } else {
                                // Keeping the start at the cursor while idle means a press lands
                                // on the current grid position even on the press frame.
                                startAddRoomPosition = gridPos;
                                Instance.roomPlacer.Set(startAddRoomPosition, gridPos, false);
                            }
                        } else {
                            if (Input.GetMouseButtonDown(0)) {
                                startAddRoomPosition = gridPos;
                            }

                            // This runs every frame of the drag, so the preview rectangle follows
                            // the snapped cursor.
                            Instance.roomPlacer.Set(startAddRoomPosition, gridPos);
                        }
                    }
                } else if (CurrentSubMode == SubMode.EditRooms) {
                    // When a wall is selected and the selector shows single or double doors,
                    // picking a different door writes it to the wall. Comparing with the wall's
                    // current doorProp makes this run once per change, not every frame.
                    if (selectedRoom && selectedRoom.HasSelectedWall()) {
                        if ((LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.SingleDoors ||
                            LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.DoubleDoors) &&
                            selectedRoom.GetSelectedWall().doorProp != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            // The wall index is saved first, because the rebuild clears the wall
                            // selection. The same wall is then selected again afterwards.
                            int wall = selectedRoom.wallCenterSelected;
                            selectedRoom.SetDoorPropOnSelectedWall((byte)LevelEditorUI.Instance.selectorWindow.currentIndex);

                            ugcLevel.RecordState();
                            RecreateRooms();
                            selectedRoom.SelectWall(wall);
                        }
                    }
                } else if (CurrentSubMode == SubMode.PaintRooms) {
                    // Paint
                    if (selectedRoom) {
                        // Painting applies the selector's current index to the selected room. Only
                        // the first enabled target that differs is changed each frame, checked in
                        // the order floor, walls, ceiling. Walls compare and set only
                        // wallMaterials[0]. A state is recorded only when a value actually
                        // changes.
                        if (LevelEditorUI.Instance.roomProperties.paintFloor.isOn && selectedRoom.roomState.floorMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedRoom.roomState.floorMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            ugcLevel.RecordState();
                            RecreateRooms();
                        } else if (LevelEditorUI.Instance.roomProperties.paintWalls.isOn && selectedRoom.roomState.wallMaterials[0] != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedRoom.roomState.wallMaterials[0] = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            ugcLevel.RecordState();
                            RecreateRooms();
                        } else if (LevelEditorUI.Instance.roomProperties.paintCeiling.isOn && selectedRoom.roomState.ceilingMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedRoom.roomState.ceilingMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            ugcLevel.RecordState();
                            RecreateRooms();
                        }
                    }
                }
            } else if (CurrentMainMode == EditMode.Platforms) {
                // Platforms mode follows rooms mode, with these differences. Escape deselects at
                // once, because there is no wall level. The paint option refresh happens only in
                // the paint sub-mode. Wall centers are not shown.
                if (CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms) {
                    if (!selectedPlatform) {
                        int l = platforms.Count;
                        float nearest = Mathf.Infinity;
                        int nearestPlatformIndex = -1;

                        for (int i = 0; i < l; i++) {
                            // The platforms under the cursor are ranked with the same nearest-hit
                            // rule and 0.1 tie-break as rooms, where smaller bounds win.
                            if (!LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToPlatform(platforms[i], out float point)) {
                                bool prefer = false;
                                float diff = Mathf.Abs(point - nearest);
                                if (nearestPlatformIndex >= 0 && diff < 0.1f) {
                                    if (platforms[i].bounds.extents.sqrMagnitude < platforms[nearestPlatformIndex].bounds.extents.sqrMagnitude) {
                                        prefer = true;
                                    }
                                }

                                if (prefer || point < nearest) {
                                    if (nearestPlatformIndex >= 0) {
                                        platforms[nearestPlatformIndex].RemoveHighlight();
                                    }

                                    nearest = point;
                                    nearestPlatformIndex = i;
                                } else {
                                    platforms[i].RemoveHighlight();
                                }
                            } else {
                                platforms[i].RemoveHighlight();
                            }
                        }

                        if (nearestPlatformIndex >= 0) {
                            if (Input.GetMouseButtonDown(0)) {
                                selectedPlatform = platforms[nearestPlatformIndex];
                                selectedPlatform.Selected = true;
                                selectedPlatform.RemoveHighlight();

                                if (CurrentSubMode == SubMode.PaintRooms) {
                                    Instance.ShowPaintOptions();
                                    LevelEditorUI.Instance.ChangedPaintOption();
                                }

                                LevelEditorUI.Instance.UpdatePlatformProperties();
                            } else {
                                platforms[nearestPlatformIndex].Highlight(highlightPlatformMaterial);
                            }
                        }
                    } else {
                        if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                            if (Input.GetKeyDown(KeyCode.Escape)) {
                                selectedPlatform.Selected = false;
                                selectedPlatform = null;
                            } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                                DeletePlatform(selectedPlatform);
                            } else if (Input.GetKeyDown(KeyCode.D) && !Input.GetMouseButton(1)) {
                                // Duplicating a platform uses the same keys and the same rightward
                                // offset of width plus one unit as rooms. Without a free platform
                                // ID, nothing happens.
                                if ((Application.isEditor && Input.GetKey(KeyCode.LeftShift)) || (!Application.isEditor && Input.GetKey(KeyCode.LeftControl))) {
                                    UGCLevel.PlatformState newRoomState = new UGCLevel.PlatformState();
                                    byte newID = ugcLevel.GetNewPlatformID(out bool foundID);

                                    if (foundID) {
                                        newRoomState.platformID = newID;
                                        selectedPlatform.platformState.CopyTo(newRoomState);

                                        // Offset from old room
                                        int corners = newRoomState.corners.Count;
                                        float nearestCorner = Mathf.Infinity;
                                        float farCorner = -Mathf.Infinity;

                                        for (int i = 0; i < corners; i++) {
                                            if (newRoomState.corners[i].x < nearestCorner) {
                                                nearestCorner = newRoomState.corners[i].x;
                                            }

                                            if (newRoomState.corners[i].x > farCorner) {
                                                farCorner = newRoomState.corners[i].x;
                                            }
                                        }

                                        for (int i = 0; i < corners; i++) {
                                            newRoomState.corners[i] = new UGCLevel.UGCVector2(newRoomState.corners[i].x + 1.0f + (farCorner - nearestCorner), newRoomState.corners[i].y);
                                        }

                                        ugcLevel.platformStates.Add(newRoomState);

                                        selectedPlatform.Selected = false;
                                        selectedPlatform.RemoveHighlight();
                                        selectedPlatform = null;

                                        ugcLevel.RecordState();
                                        RecreatePlatforms();

                                        // The last rebuilt platform is treated as the copy, which
                                        // assumes RecreatePlatforms keeps the order of
                                        // platformStates.
                                        selectedPlatform = platforms[platforms.Count - 1];
                                        selectedPlatform.Selected = true;
                                    }
                                }
                            }
                        }

                        // The selected platform's per-frame update runs only while the mouse is
                        // off the UI, and only if a platform is still selected.
                        if (!LevelEditorUI.MouseObscured) {
                            if (selectedPlatform) {
                                selectedPlatform.DoUpdate();
                            }
                        }
                    }
                }

                // Platforms use the same three-phase drag placement as rooms. The extra true
                // argument to Set is passed in every phase.
                if (CurrentSubMode == SubMode.AddRooms) {
                    if (!LevelEditorUI.MouseObscured) {
                        if (!Input.GetMouseButton(0)) {
                            if (Input.GetMouseButtonUp(0)) {
                                if (Instance.roomPlacer.Set(startAddPlatformPosition, gridPos, true, true)) {
                                    AddPlatform(Instance.roomPlacer.min, Instance.roomPlacer.max, 1.0f, true);
                                } else {
                                    LevelEditorUI.WarningText("Can't place platform intersecting another");
                                }
                            } else {
                                startAddPlatformPosition = gridPos;
                                Instance.roomPlacer.Set(startAddPlatformPosition, gridPos, false, true);
                            }
                        } else {
                            if (Input.GetMouseButtonDown(0)) {
                                startAddPlatformPosition = gridPos;
                            }

                            Instance.roomPlacer.Set(startAddPlatformPosition, gridPos, true, true);
                        }
                    }
                } else if (CurrentSubMode == SubMode.PaintRooms) {
                    // Platform painting records through this class's RecordState rather than
                    // ugcLevel.RecordState, then rebuilds only platforms.
                    if (selectedPlatform) {
                        if (LevelEditorUI.Instance.platformProperties.paintFloor.isOn && selectedPlatform.platformState.floorMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedPlatform.platformState.floorMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            RecordState();
                            RecreatePlatforms();
                        } else if (LevelEditorUI.Instance.platformProperties.paintWalls.isOn && selectedPlatform.platformState.wallMaterials[0] != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedPlatform.platformState.wallMaterials[0] = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            RecordState();
                            RecreatePlatforms();
                        } else if (LevelEditorUI.Instance.platformProperties.paintCeiling.isOn && selectedPlatform.platformState.ceilingMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedPlatform.platformState.ceilingMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            RecordState();
                            RecreatePlatforms();
                        }
                    }
                }
            } else if (CurrentMainMode == EditMode.Logic) {
                // Logic mode edits zones and the links between props, characters and zones. Path
                // lines are drawn every frame in the edit sub-mode.
                if (CurrentSubMode == SubMode.EditRooms) {
                    DrawPathLines();

                    // With no zone or prop selected, prop selectors are created once and tracked
                    // by propSelectorsCreated. Clicking one selects its prop. Otherwise a zone
                    // under the cursor can be chosen.
                    if (!selectedZone && !HasSelectedProp()) {
                        if (!propSelectorsCreated) {
                            CreatePropSelectors();
                        }

                        int hover = -1;

                        // Highlight
                        for (int i = 0; i < propSelectors.Count; i++) {
                            // The cursor ray is tested against each selector's own collider. A
                            // hovered selector is scaled to 1.1, and the loop does not stop, so
                            // with overlapping selectors the last one hit sets hover.
                            if (propSelectors[i].collider.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity)) {
                                hover = propSelectors[i].propId;
                                propSelectors[i].collider.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                                propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorSelectedMaterial;
                            } else {
                                propSelectors[i].collider.transform.localScale = PrideTor.Vector3One;
                                propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorSelectedMaterial;
                            }
                        }

                        // A click on a hovered selector makes its prop the selection. Selectors
                        // are cleared and gizmos are created for that prop. Any click also ends a
                        // pending logic connection.
                        if (Input.GetMouseButtonDown(0)) {
                            if (hover >= 0) {
                                selectedProp = GetPropFromID((ushort)hover);
                                ClearPropSelectors();
                                CreateSelectedPropGizmos();
                                LevelEditorUI.Instance.UpdateLogicPropProperties();
                            }

                            connectingLogic = false;
                        }

                        // Zones are searched only if this frame's click did not select a prop, so
                        // one click never selects both.
                        if (!HasSelectedProp()) {
                            int l = zones.Count;
                            float nearest = Mathf.Infinity;
                            int nearestZoneIndex = -1;

                            for (int i = 0; i < l; i++) {
                                // Zones are hit-tested with the platform raycast and ranked like
                                // rooms: nearest hit first, with smaller bounds winning a tie
                                // within 0.1.
                                if (!LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToPlatform(zones[i], out float point)) {
                                    bool prefer = false;
                                    float diff = Mathf.Abs(point - nearest);
                                    if (nearestZoneIndex >= 0 && diff < 0.1f) {
                                        if (zones[i].bounds.extents.sqrMagnitude < zones[nearestZoneIndex].bounds.extents.sqrMagnitude) {
                                            prefer = true;
                                        }
                                    }

                                    if (prefer || point < nearest) {
                                        if (nearestZoneIndex >= 0) {
                                            zones[nearestZoneIndex].RemoveHighlight();
                                        }

                                        nearest = point;
                                        nearestZoneIndex = i;
                                    } else {
                                        zones[i].RemoveHighlight();
                                    }
                                } else {
                                    zones[i].RemoveHighlight();
                                }
                            }

                            if (nearestZoneIndex >= 0) {
                                if (Input.GetMouseButtonDown(0)) {
                                    selectedZone = zones[nearestZoneIndex];
                                    selectedZone.Selected = true;
                                    selectedZone.RemoveHighlight();

                                    if (CurrentSubMode == SubMode.PaintRooms) {
                                        Instance.ShowPaintOptions();
                                        LevelEditorUI.Instance.ChangedPaintOption();
                                    }

                                    LevelEditorUI.Instance.UpdateZoneProperties();
                                } else {
                                    zones[nearestZoneIndex].Highlight(highlightZoneMaterial);
                                }
                            }
                        }
                    } else {
                        // Deselect? Duplicate? Delete?
                        if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                            // The proxy is needed for the prop's connection rules below. When only
                            // a zone is selected, it stays null.
                            LevelEditorProxy proxy = null;

                            if (HasSelectedProp()) {
                                proxy = props.proxies[selectedProp.objectIndex].GetComponent<LevelEditorProxy>();
                            }

                            // Escape first cancels a pending connection. Otherwise it drops both
                            // the prop and the zone selection and brings back the selectors for
                            // picking.
                            if (Input.GetKeyDown(KeyCode.Escape)) {
                                if (connectingLogic) {
                                    connectingLogic = false;
                                    ClearPropSelectors();
                                } else {
                                    if (selectedZone) {
                                        selectedZone.Selected = false;
                                    }

                                    selectedProp = null;
                                    selectedZone = null;
                                    CreatePropSelectors();
                                }
                            } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                                // Delete removes only a selected zone, then restores the selectors
                                // so another object can be picked.
                                if (selectedZone) {
                                    DeleteZone(selectedZone);
                                    CreatePropSelectors();
                                }
                            } else if (Input.GetKeyDown(KeyCode.T)) {
                                if (!connectingLogic) {
                                    CreatePropSelectors(false, proxy);
                                }

                                connectingLogic = true;
                            } else if (Input.GetKeyDown(KeyCode.D) && !Input.GetMouseButton(1)) {
                                // Zone duplication uses the same keys, free-ID check and rightward
                                // offset of width plus one unit as rooms and platforms.
                                if ((Application.isEditor && Input.GetKey(KeyCode.LeftShift)) || (!Application.isEditor && Input.GetKey(KeyCode.LeftControl))) {
                                    UGCLevel.ZoneState newZoneState = new UGCLevel.ZoneState();
                                    byte newID = ugcLevel.GetNewZoneID(out bool foundID);

                                    if (foundID) {
                                        newZoneState.zoneID = newID;
                                        selectedZone.zoneState.CopyTo(newZoneState);

                                        // Offset from old room
                                        int corners = newZoneState.corners.Count;
                                        float nearestCorner = Mathf.Infinity;
                                        float farCorner = -Mathf.Infinity;

                                        for (int i = 0; i < corners; i++) {
                                            if (newZoneState.corners[i].x < nearestCorner) {
                                                nearestCorner = newZoneState.corners[i].x;
                                            }

                                            if (newZoneState.corners[i].x > farCorner) {
                                                farCorner = newZoneState.corners[i].x;
                                            }
                                        }

                                        for (int i = 0; i < corners; i++) {
                                            newZoneState.corners[i] = new UGCLevel.UGCVector2(newZoneState.corners[i].x + 1.0f + (farCorner - nearestCorner), newZoneState.corners[i].y);
                                        }

                                        ugcLevel.zoneStates.Add(newZoneState);

                                        selectedZone.Selected = false;
                                        selectedZone.RemoveHighlight();
                                        selectedZone = null;

                                        ugcLevel.RecordState();
                                        RecreateZones();

                                        // The last rebuilt zone is taken as the copy, which
                                        // assumes RecreateZones keeps the order of zoneStates.
                                        selectedZone = zones[zones.Count - 1];
                                        selectedZone.Selected = true;
                                    }
                                }
                            }

                            if (HasSelectedProp()) {
                                // The connection record lists the characters and props linked to
                                // the selected prop. Lines are drawn to each of them every frame.
                                UGCLevel.LogicConnection connection = ugcLevel.GetLogicConnectionForProp(selectedProp.id, true);

                                // Draw relationship lines
                                for (int c = 0; c < ugcLevel.characters.Count; c++) {
                                    if (connection.characters != null) {
                                        for (int i = 0; i < connection.characters.Count; i++) {
                                            if (connection.characters[i] == ugcLevel.characters[c].id) {
                                                // Lines to characters end 0.75 units above the
                                                // character's stored position, while lines to props
                                                // end at the prop's position.
                                                GLRendering.DrawLine(selectedProp.position, ugcLevel.characters[c].position + new Vector3(0.0f, 0.75f, 0.0f));
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Each linked prop ID is looked up by scanning the level's props.
                                // An ID with no matching prop draws no line.
                                for (int p = 0; p < connection.props.Count; p++) {
                                    ushort conId = connection.props[p];

                                    for (int o = 0, ol = ugcLevel.props.Count; o < ol; o++) {
                                        if (ugcLevel.props[o].id == conId) {
                                            GLRendering.DrawLine(selectedProp.position, ugcLevel.props[o].position);
                                            break;
                                        }
                                    }
                                }

                                // While connecting, a line follows the mouse in world space, and
                                // each selector shows whether it is already linked.
                                if (connectingLogic) {
                                    Vector3 mousePos = IsoCamera.Current.mousePositionWorldSpace;
                                    GLRendering.DrawLine(selectedProp.position, mousePos);

                                    int hover = -1;
                                    int isCharacterConnection = -1;
                                    int isPropConnection = -1;

                                    for (int i = 0; i < propSelectors.Count; i++) {
                                        int charConn = -1;
                                        int propConn = -1;
                                        bool isConnection = false;

                                        // A selector counts as a character when characterId is 0
                                        // or more, and that check comes first. Its propId is
                                        // checked only when characterId is negative. The index
                                        // found is where that link sits in the connection's list.
                                        if (propSelectors[i].characterId >= 0) {
                                            if (connection.characters != null) {
                                                for (int c = 0; c < connection.characters.Count; c++) {
                                                    if (connection.characters[c] == propSelectors[i].characterId) {
                                                        isConnection = true;
                                                        charConn = c;
                                                    }
                                                }
                                            }
                                        } else if (propSelectors[i].propId >= 0) {
                                            if (connection.props != null) {
                                                for (int p = 0; p < connection.props.Count; p++) {
                                                    if (connection.props[p] == propSelectors[i].propId) {
                                                        isConnection = true;
                                                        propConn = p;
                                                    }
                                                }
                                            }
                                        }

                                        // The loop stops at the first selector hit, so selectors
                                        // after it keep their look from the previous frame. Hover
                                        // then holds a selector index, not a prop ID as in the
                                        // loop above.
                                        if (propSelectors[i].collider.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity)) {
                                            hover = i;

                                            if (isConnection) {
                                                isCharacterConnection = charConn;
                                                isPropConnection = propConn;
                                            }

                                            propSelectors[i].collider.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                                            propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorSelectedMaterial;
                                        } else {
                                            propSelectors[i].collider.transform.localScale = PrideTor.Vector3One;
                                            // Selectors that are not hovered show the selected
                                            // material when already linked, so existing links stay
                                            // visible.
                                            propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = isConnection ? enemySelectorSelectedMaterial : enemySelectorUnselectedMaterial;
                                        }

                                        if (hover >= 0) {
                                            break;
                                        }
                                    }

                                    // Clicking a hovered selector toggles its link. An existing
                                    // link is removed and its selector goes back to the unselected
                                    // look. A new target is added under the proxy's rules.
                                    if (Input.GetMouseButtonDown(0)) {
                                        bool close = true;

                                        // See if we are connecting to something
                                        if (hover >= 0) {
                                            if (isCharacterConnection >= 0) {
                                                connection.characters.RemoveAt(isCharacterConnection);
                                                propSelectors[hover].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorUnselectedMaterial;
                                            } else if (isPropConnection >= 0) {
                                                connection.props.RemoveAt(isPropConnection);
                                                propSelectors[hover].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorUnselectedMaterial;
                                            } else {
                                                if (propSelectors[hover].characterId >= 0) {
                                                    connection.characters.Add((byte)propSelectors[hover].characterId);
                                                } else if (propSelectors[hover].propId >= 0) {
                                                    // A proxy limited to one prop first empties its
                                                    // list, so the new prop replaces any earlier one.
                                                    if (proxy.canOnlyConnectToOneProp) {
                                                        connection.props.Clear();
                                                        connection.props.Add((ushort)propSelectors[hover].propId);
                                                    } else if (proxy.canOnlyConnectToOneWaypoint) {
                                                        // Replace any
                                                        bool isWaypoint = GetPropProxyFromID((ushort)propSelectors[hover].propId).isWaypoint;

                                                        if (isWaypoint) {
                                                            // After RemoveAt, the index is stepped back so the
                                                            // entry that moved into slot p is not skipped. Links
                                                            // whose prop no longer resolves are removed too.
                                                            for (int p = 0; p < connection.props.Count; p++) {
                                                                LevelEditorProxy proxy2 = GetPropProxyFromID(connection.props[p]);

                                                                if (proxy2 == null) {
                                                                    Debug.LogWarning("Found null connected prop on waypoint. Removing");
                                                                    connection.props.RemoveAt(p);
                                                                    p--;
                                                                } else if (proxy2.isWaypoint) {
                                                                    connection.props.RemoveAt(p);
                                                                    p--;
                                                                }
                                                            }
                                                        }

                                                        connection.props.Add((ushort)propSelectors[hover].propId);

                                                        // Keep connecting
                                                        if (isWaypoint && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) {
                                                            selectedProp = GetPropFromID((ushort)propSelectors[hover].propId);
                                                            ClearPropSelectors();
                                                            CreateSelectedPropGizmos();
                                                            LevelEditorUI.Instance.UpdateLogicPropProperties();
                                                            CreatePropSelectors(false, proxy);
                                                            close = false;
                                                        }
                                                    } else {
                                                        connection.props.Add((ushort)propSelectors[hover].propId);
                                                    }
                                                }
                                            }

                                            // Any click on a selector records a state and
                                            // recomputes the path lines. A click that hits nothing
                                            // changes no data.
                                            ugcLevel.RecordState();
                                            FindPathLines();
                                        }

                                        if (close) {
                                            connectingLogic = false;
                                        }
                                    }
                                }
                            } else if (selectedZone) {
                                // Draw relationship lines
                                for (int c = 0; c < ugcLevel.characters.Count; c++) {
                                    if (selectedZone.zoneState.characters != null) {
                                        for (int i = 0; i < selectedZone.zoneState.characters.Count; i++) {
                                            if (selectedZone.zoneState.characters[i] == ugcLevel.characters[c].id) {
                                                GLRendering.DrawLine(selectedZone.Center, ugcLevel.characters[c].position + new Vector3(0.0f, 0.75f, 0.0f));
                                                break;
                                            }
                                        }
                                    }
                                }

                                for (int p = 0; p < selectedZone.zoneState.props.Count; p++) {
                                    int conId = selectedZone.zoneState.props[p];

                                    for (int o = 0, ol = ugcLevel.props.Count; o < ol; o++) {
                                        if (ugcLevel.props[o].id == conId) {
                                            GLRendering.DrawLine(selectedZone.Center, ugcLevel.props[o].position);
                                            break;
                                        }
                                    }
                                }

                                if (connectingLogic) {
                                    Vector3 mousePos = IsoCamera.Current.mousePositionWorldSpace;
                                    GLRendering.DrawLine(selectedZone.Center, mousePos);

                                    int hover = -1;
                                    int isCharacterConnection = -1;
                                    int isPropConnection = -1;

                                    for (int i = 0; i < propSelectors.Count; i++) {
                                        int charConn = -1;
                                        int propConn = -1;
                                        bool isConnection2 = false;

                                        // A zone's links are classified the same way as a prop's,
                                        // with characters checked before props.
                                        if (propSelectors[i].characterId >= 0) {
                                            if (selectedZone.zoneState.characters != null) {
                                                for (int c = 0; c < selectedZone.zoneState.characters.Count; c++) {
                                                    if (selectedZone.zoneState.characters[c] == propSelectors[i].characterId) {
                                                        isConnection2 = true;
                                                        charConn = c;
                                                    }
                                                }
                                            }
                                        } else if (propSelectors[i].propId >= 0) {
                                            if (selectedZone.zoneState.props != null) {
                                                for (int p = 0; p < selectedZone.zoneState.props.Count; p++) {
                                                    if (selectedZone.zoneState.props[p] == propSelectors[i].propId) {
                                                        isConnection2 = true;
                                                        propConn = p;
                                                    }
                                                }
                                            }
                                        }

                                        if (propSelectors[i].collider.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity)) {
                                            hover = i;

                                            if (isConnection2) {
                                                isCharacterConnection = charConn;
                                                isPropConnection = propConn;
                                            }

                                            propSelectors[i].collider.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                                            propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorSelectedMaterial;
                                        } else {
                                            propSelectors[i].collider.transform.localScale = PrideTor.Vector3One;
                                            propSelectors[i].collider.GetComponent<Renderer>().sharedMaterial = isConnection2 ? enemySelectorSelectedMaterial : enemySelectorUnselectedMaterial;
                                        }

                                        if (hover >= 0) {
                                            break;
                                        }
                                    }

                                    if (Input.GetMouseButtonDown(0)) {
                                        // See if we are connecting to something
                                        if (hover >= 0) {
                                            if (isCharacterConnection >= 0) {
                                                selectedZone.zoneState.characters.RemoveAt(isCharacterConnection);
                                                propSelectors[hover].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorUnselectedMaterial;
                                            } else if (isPropConnection >= 0) {
                                                selectedZone.zoneState.props.RemoveAt(isPropConnection);
                                                propSelectors[hover].collider.GetComponent<Renderer>().sharedMaterial = enemySelectorUnselectedMaterial;
                                            } else {
                                                // Linking a character to a zone also sets
                                                // StartCombat on the zone. Unlinking leaves that
                                                // flag unchanged.
                                                if (propSelectors[hover].characterId >= 0) {
                                                    selectedZone.zoneState.characters.Add((byte)propSelectors[hover].characterId);
                                                    selectedZone.zoneState.StartCombat = true;
                                                } else if (propSelectors[hover].propId >= 0) {
                                                    selectedZone.zoneState.props.Add((ushort)propSelectors[hover].propId);
                                                }
                                            }

                                            ugcLevel.RecordState();
                                        }

                                        // Unlike props, a zone click always ends connecting, so
                                        // there is no chaining, and the path lines are not
                                        // recomputed.
                                        connectingLogic = false;
                                    }
                                }
                            }
                        }

                        // The selected zone's own update runs only when no connection is in
                        // progress, so dragging does not compete with linking clicks.
                        if (!connectingLogic && !LevelEditorUI.MouseObscured) {
                            int l = zones.Count;

                            for (int i = 0; i < l; i++) {
                                if (selectedZone == zones[i]) {
                                    zones[i].DoUpdate();
                                }
                            }
                        }
                    }
                }

                // Zones use the same three-phase drag placement as platforms.
                if (CurrentSubMode == SubMode.AddRooms) {
                    if (!LevelEditorUI.MouseObscured) {
                        if (!Input.GetMouseButton(0)) {
                            if (Input.GetMouseButtonUp(0)) {
                                if (Instance.roomPlacer.Set(startAddZonePosition, gridPos, true, true)) {
                                    AddZone(Instance.roomPlacer.min, Instance.roomPlacer.max, 1.0f, true);
                                } else {
                                    LevelEditorUI.WarningText("Can't place platform intersecting another");
                                }
                            } else {
                                startAddZonePosition = gridPos;
                                Instance.roomPlacer.Set(startAddZonePosition, gridPos, false, true);
                            }
                        } else {
                            if (Input.GetMouseButtonDown(0)) {
                                startAddZonePosition = gridPos;
                            }

                            Instance.roomPlacer.Set(startAddZonePosition, gridPos, true, true);
                        }
                    }
                }
            } else if (CurrentMainMode == EditMode.Stairs) {
                if (CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms) {
                    // In the edit and paint sub-modes, the runtime object selection is turned on.
                    // It is turned off again in the add sub-mode.
                    editorObjectSelection.enabled = true;

                    int l = stairs.Count;
                    // Stairs are tested in list order, and found stops any later stairs from being
                    // handled once one is under the cursor. The first stairs in the list wins, not
                    // the nearest.
                    bool found = false;

                    for (int i = 0; i < l; i++) {
                        if (!found && !LevelEditorUI.MouseObscured && isoCamera.RaycastCursorToStairs(stairs[i])) {
                            if (Input.GetMouseButtonDown(0)) {
                                // Selecting different stairs clears the flag on the previous ones,
                                // so only one set is marked as selected.
                                if (selectedStairs != null && selectedStairs != stairs[i]) {
                                    selectedStairs.selected = false;
                                }

                                selectedStairs = stairs[i];
                                selectedStairs.selected = true;
                                selectedStairs.RemoveHighlight();

                                // Paint options are shown on every stairs selection, in the edit
                                // sub-mode as well as paint.
                                Instance.ShowPaintOptions();
                                LevelEditorUI.Instance.ChangedPaintOption();
                                LevelEditorUI.Instance.UpdateStairsProperties();
                            } else {
                                stairs[i].Highlight(highlightStairsMaterial);
                            }

                            found = true;
                        } else {
                            stairs[i].RemoveHighlight();
                        }
                    }

                    if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                        if (Input.GetKeyDown(KeyCode.Escape)) {
                            if (selectedStairs) {
                                selectedStairs.selected = false;
                            }

                            selectedStairs = null;

                            // Escape also clears the runtime object selection, so stairs picked
                            // through it are released too.
                            editorObjectSelection.DeselectAllObjects();
                        } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                            DeleteStairs(selectedStairs);
                        }
                    }
                }

                if (CurrentSubMode == SubMode.AddRooms) {
                    editorObjectSelection.enabled = false;

                    if (!LevelEditorUI.MouseObscured && Input.GetMouseButtonDown(0)) {
                        // A click places new stairs at the snapped cursor position, with fixed
                        // arguments for their size.
                        AddStairs(gridPos, true, 3.0f, 3.0f, 5.0f);
                    }
                } else if (CurrentSubMode == SubMode.PaintRooms) {
                    if (selectedStairs) {
                        // Stairs painting changes only one target per frame, treads before sides,
                        // and records only when the material differs from the selector index.
                        if (LevelEditorUI.Instance.stairsProperties.paintStairs.isOn && selectedStairs.stairsInfo.stairsMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedStairs.stairsInfo.stairsMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            ugcLevel.RecordState();
                            RecreateStairs();
                        } else if (LevelEditorUI.Instance.stairsProperties.paintSides.isOn && selectedStairs.stairsInfo.sideMaterial != LevelEditorUI.Instance.selectorWindow.currentIndex) {
                            selectedStairs.stairsInfo.sideMaterial = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                            ugcLevel.RecordState();
                            RecreateStairs();
                        }
                    }
                }
            } else if (CurrentMainMode == EditMode.Props) {
                // The selector window's current category and index decide what C places: category
                // 0 is a prop, 1 a weapon, 2 a prefab.
                int category = LevelEditorUI.Instance.selectorWindow.currentCategory;
                int subCategory = LevelEditorUI.Instance.selectorWindow.currentSubCategory;
                ushort index = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;

                if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                    if (HasSelectedProp()) {
                        // Holding Alt with a prop that can take children switches the cursor to
                        // the add cursor.
                        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
                            if (CanPropDoParenting(selectedProp)) {
                                LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Add);
                            }
                        }
                    }

                    // C places at whatever the cursor ray hits, with no layer mask, unlike the
                    // grid raycast above. It is ignored while the selected prop shows a material
                    // palette.
                    if (Input.GetKeyDown(KeyCode.C) && !DoesPropHaveMaterial()) {
                        if (Physics.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity)) {
                            if (category == 1) {
                                ushort id = ugcLevel.GetNewPropID(out bool found);

                                if (!found) {
                                    LevelEditorWeapon newWeapon = new LevelEditorWeapon();
                                    newWeapon.objectIndex = index;
                                    newWeapon.position = hit.point;

                                    // Make things a little more tidy.
                                    if (Mathf.Abs(newWeapon.positionX) < 0.001f) {
                                        newWeapon.positionX = 0.0f;
                                    }

                                    if (Mathf.Abs(newWeapon.positionY) < 0.001f) {
                                        newWeapon.positionY = 0.0f;
                                    }

                                    if (Mathf.Abs(newWeapon.positionZ) < 0.001f) {
                                        newWeapon.positionZ = 0.0f;
                                    }

                                    newWeapon.id = id;
                                    // The new weapon's ID is kept in snapWeaponId. The new prop's
                                    // ID below is kept in snapPropId in the same way.
                                    snapWeaponId = newWeapon.id;
                                    ugcLevel.weapons.Add(newWeapon);

                                    RecordState();
                                    RecreateObjects();
                                }
                            } else if (category == 0) {
                                bool found;
                                ushort id = ugcLevel.GetNewPropID(out found);

                                if (!found) {
                                    LevelEditorProp newInstance = new LevelEditorProp();
                                    newInstance.objectIndex = index;
                                    newInstance.position = hit.point;

                                    // Make things a little more tidy.
                                    if (Mathf.Abs(newInstance.positionX) < 0.001f) {
                                        newInstance.positionX = 0.0f;
                                    }

                                    if (Mathf.Abs(newInstance.positionY) < 0.001f) {
                                        newInstance.positionY = 0.0f;
                                    }

                                    if (Mathf.Abs(newInstance.positionZ) < 0.001f) {
                                        newInstance.positionZ = 0.0f;
                                    }

                                    // A new prop starts with the Euler rotation stored for its
                                    // item in props.autoRotation.
                                    newInstance.rotation = Quaternion.Euler(props.autoRotation[index]);
                                    newInstance.id = id;
                                    snapPropId = newInstance.id;
                                    ugcLevel.props.Add(newInstance);

                                    RecordState();
                                    RecreateObjects();

                                    // Placing a prop also flags the recast graph view for an
                                    // update.
                                    VisualiseRecastGraph.RequireUpdate = true;
                                }
                            } else if (category == 2) {
                                // The prefab index is checked against prefabFiles before loading.
                                // An index outside it only shows an error.
                                if (index >= 0 && index < prefabFiles.Length) {
                                    LoadPrefab(prefabFiles[index]);
                                } else {
                                    LevelEditorUI.ErrorText("Error placing prefab");
                                }
                            }
                        }
                    } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                        // The parents of the selected objects are collected before the selection
                        // is cleared, because clearing would leave nothing to collect. Each one is
                        // then deleted through its proxy, followed by one recorded state and one
                        // rebuild.
                        List<GameObject> toDelete = EditorObjectSelection.Instance.SelectedGameObjects.GetParentsFromObjectCollection();
                        editorObjectSelection.DeselectAllObjects();

                        for (int i = 0; i < toDelete.Count; i++) {
                            DeleteLevelObjectAndProxy(toDelete[i].GetComponent<LevelEditorProxy>());
                        }

                        RecordState();
                        RecreateObjects();
                    } else if (Input.GetKeyDown(KeyCode.Escape)) {
                        editorObjectSelection.DeselectAllObjects();
                    }
                }

                // With several props, none, or a prop without a material, the props panel is
                // shown. Otherwise the paint panel is shown. A true return means the panel just
                // changed, and the UI is told so.
                if (multipleProps || !HasSelectedProp() || !DoesPropHaveMaterial()) {
                    if (Instance.ShowPropsOptions(false)) {
                        LevelEditorUI.Instance.ModeChanged();
                    }
                } else {
                    if (Instance.ShowPaintOptions()) {
                        LevelEditorUI.Instance.ModeChanged();
                    } else {
                        // Only once the paint panel is already showing does the selector index set
                        // the prop's material, and only when it differs from the current value.
                        int materialIndex = GetPropMaterialValue(selectedProp);

                        if (LevelEditorUI.Instance.selectorWindow.currentIndex != materialIndex) {
                            SetPropMaterialValue(selectedProp, LevelEditorUI.Instance.selectorWindow.currentIndex);
                        }
                    }
                }
            } else if (CurrentMainMode == EditMode.Characters) {
                // Place character
                if (!LevelEditorUI.Instance.IsUIFocused() && !LevelEditorUI.MouseObscured) {
                    if (Input.GetKeyDown(KeyCode.C)) {
                        // A character is placed only where the cursor ray hits something and while
                        // the level has fewer than 254 characters. It also needs a free byte ID.
                        if (Physics.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity) && ugcLevel.characters.Count < 254) {
                            byte id = ugcLevel.GetNewCharacterID(out bool found);

                            if (found) {
                                UGCLevel.Character newInstance = new UGCLevel.Character();
                                newInstance.position = hit.point;
                                newInstance.id = id;

                                // A new character starts with weapon and shield set to 0 and a
                                // random enemy type, drawn with UnityEngine.Random.Range(0,
                                // enemyTypes.Length - 1).
                                newInstance.Weapon = 0;
                                newInstance.Shield = 0;

                                newInstance.enemyType = (ushort)UnityEngine.Random.Range(0, characters.enemyTypes.Length - 1);
                                newInstance.bodyType = 0;

                                // The per-instance settings, such as behavior flags, health,
                                // multipliers and trigger ranges, are copied from the chosen enemy
                                // type's defaults. They can then be edited per character.
                                newInstance.AttackPlayerFirst = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.attackPlayerFirst;
                                newInstance.CanBeKnockedDown = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.canBeKnockedDown;
                                newInstance.SurvivesBrainDamage = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.survivesBrainDamage;
                                newInstance.DropsWeaponOnKnockdown = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.dropsWeaponOnKnockDown;
                                newInstance.CanPickUpWeapons = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.canPickUpWeapons;
                                newInstance.ExplodesOnKills = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.explodeOnHits;
                                newInstance.RandomlyMoveBeforeCombat = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.randomlyMoveBeforeCombat;
                                newInstance.UnbreakableBones = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.bonesCantBreakWhileAlive;
                                newInstance.health = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.health;
                                newInstance.damageMultiplier = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.attackDamageMultiplier;
                                newInstance.speedMultiplier = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.attackSpeedMultiplier;
                                newInstance.useProximityTrigger = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.useProximitySphere;
                                newInstance.useVisionCone = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.useVisionCone;
                                newInstance.proximityTriggerRange = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.proximitySphereRange;
                                newInstance.visionConeRange = characters.enemyTypes[newInstance.enemyType].settings.enemyInstanceSettings.visionConeRange;

                                ugcLevel.characters.Add(newInstance);

                                RecordState();
                                RecreateCharacters();
                            }
                        }
                    } else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace)) {
                        // Characters are deleted like props. Parents are gathered before the
                        // selection is cleared, then each is deleted through its proxy, followed
                        // by one recorded state and a rebuild.
                        List<GameObject> toDelete = EditorObjectSelection.Instance.SelectedGameObjects.GetParentsFromObjectCollection();
                        editorObjectSelection.DeselectAllObjects();

                        for (int i = 0; i < toDelete.Count; i++) {
                            DeleteCharacterAndProxy(toDelete[i].GetComponent<LevelEditorProxy>());
                        }

                        ugcLevel.RecordState();
                        RecreateCharacters();
                    } else if (Input.GetKeyDown(KeyCode.Escape)) {
                        editorObjectSelection.DeselectAllObjects();
                    }
                }

                // With a character selected and the selector open, the chosen item is written to
                // the character once it differs. Stored values are one above the selector index,
                // for example index 2 is stored as 3. Three cases are handled, checked in this
                // order.
                if (selectedCharacter && LevelEditorUI.Instance.selectorWindow.showing) {
                    // Category 0 sets the weapon, but only for a character whose weapon value is
                    // already above 0.
                    if (selectedCharacter.character.Weapon > 0 && LevelEditorUI.Instance.selectorWindow.currentCategory == 0 && selectedCharacter.character.Weapon != (LevelEditorUI.Instance.selectorWindow.currentIndex + 1)) {
                        selectedCharacter.character.Weapon = (ushort)(LevelEditorUI.Instance.selectorWindow.currentIndex + 1);

                        ugcLevel.RecordState();
                        RecreateCharacters();
                    } else if (selectedCharacter.character.Weapon > 0 && LevelEditorUI.Instance.selectorWindow.currentCategory == 1 && selectedCharacter.character.Shield != (weapons.GetShieldIndex(LevelEditorUI.Instance.selectorWindow.currentIndex) + 1)) {
                        selectedCharacter.character.Shield = (ushort)(weapons.GetShieldIndex(LevelEditorUI.Instance.selectorWindow.currentIndex) + 1);

                        ugcLevel.RecordState();
                        RecreateCharacters();
                    } else if (selectedCharacter.character.Weapon == 0 && selectedCharacter.character.Shield > 0 && LevelEditorUI.Instance.selectorWindow.currentCategory == 0 && selectedCharacter.character.Shield != (weapons.GetShieldIndex(LevelEditorUI.Instance.selectorWindow.currentIndex) + 1)) {
                        selectedCharacter.character.Shield = (ushort)(weapons.GetShieldIndex(LevelEditorUI.Instance.selectorWindow.currentIndex) + 1);

                        ugcLevel.RecordState();
                        RecreateCharacters();
                    }
                }
            }
        }
    }
}
