/*
 * Rebuilds the editor's scene objects for rooms, platforms, zones, stairs, props and weapons from
 * the data held in ugcLevel, removes props and characters from that data, and loads or unloads
 * custom texture and music packs into fixed static slots. Each Recreate method follows one
 * pattern: remember the selected item's ID, destroy the old scene objects, build new ones from
 * ugcLevel, restore the selection by matching that ID, then regenerate geometry. DeleteProp and
 * DeleteCharacter edit ugcLevel first and, when saving, call RecordState before the matching
 * Recreate method so the rebuilt scene reflects the change. RecreateObjects keeps prop and weapon
 * proxies whose IDs survive and ends with DoPropParenting, which rebuilds the transform hierarchy
 * from the stored relationships. The pack loaders write into per-index slices of static arrays
 * shared with EntityManager materials and the custom music tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RTEditor;
using UnityEngine;

public partial class LevelEditor : MonoBehaviour
{
    /// <summary>
    /// Clears the editor selection first, so nothing stays selected on a proxy that the rebuild
    /// below may destroy. The prop is found by reference, not by id, and only the first match is
    /// removed. If it is not in the list, the logic-connection cleanup still runs and, with doSave,
    /// state is still recorded. Passing doSave false leaves RecordState and the proxy rebuild to
    /// the caller, which lets several deletions share one rebuild. The proxy argument is not read.
    /// </summary>
    public void DeleteProp(LevelEditorProxy proxy, LevelEditorProp prop, bool doSave = true)
    {
        RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        // Both logic-connection cleanups are keyed by the prop's id and run before the prop leaves
        // the list.
        ugcLevel.RemoveLogicConnectionForProp(prop.id);
        ugcLevel.RemovePropFromLogicConnections(prop.id);
        int count = ugcLevel.props.Count;
        for (int i = 0; i < count; i++)
        {
            if (ugcLevel.props[i] == prop)
            {
                // The ID is freed from the same prop reference, so doing it before or after
                // RemoveAt gives the same id.
                ugcLevel.FreePropID(prop.id);
                ugcLevel.props.RemoveAt(i);
                break;
            }
        }
        if (doSave)
        {
            // State is recorded after the list change, and the partial rebuild that follows
            // destroys only the proxy whose id is no longer in ugcLevel.props.
            RecordState();
            RecreateObjects(false);
        }
    }

    /// <summary>
    /// Unlike DeleteProp, the character is matched by id rather than by reference. Only the first
    /// character with that id is removed, and characters are rebuilt with RecreateCharacters
    /// instead of RecreateObjects.
    /// </summary>
    public void DeleteCharacter(ushort characterID, bool doSave = true)
    {
        RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        ugcLevel.RemoveCharacterFromLogicConnections((byte)characterID);
        int count = ugcLevel.characters.Count;
        for (int i = 0; i < count; i++)
        {
            if (ugcLevel.characters[i].id == characterID)
            {
                ugcLevel.characters.RemoveAt(i);
                break;
            }
        }
        if (doSave)
        {
            RecordState();
            RecreateCharacters();
        }
    }

    /// <summary>
    /// The selected room's ID is captured because selectedRoom points at a component whose
    /// GameObject is destroyed below. A value of -1 means nothing was selected. Rooms are built in
    /// two passes: the first creates and registers every LevelEditorRoom, and the second restores
    /// selection, regenerates geometry and creates door proxies. That order puts all rooms in the
    /// rooms list before any regeneration or wall-connection check runs. The canRedo parameter is
    /// not read.
    /// </summary>
    public void RecreateRooms(bool canRedo = true)
    {
        int selectedRoomID = -1;
        if (selectedRoom)
        {
            selectedRoomID = selectedRoom.roomState.roomID;
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            GameObject.Destroy(rooms[i].gameObject);
        }
        rooms.Clear();
        // Door proxies are tied to the old rooms, so they are destroyed and the list is emptied
        // before the rooms are rebuilt.
        for (int j = 0; j < proxyDoors.Count; j++)
        {
            UnityEngine.Object.Destroy(proxyDoors[j]);
        }
        proxyDoors.Clear();
        // The selector window is hidden only while the editor is in Rooms main mode with the
        // EditRooms sub mode and the UI instance exists.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms && LevelEditorUI.Instance && LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms)
        {
            LevelEditorUI.Instance.selectorWindow.Hide();
        }
        for (int k = 0; k < ugcLevel.roomStates.Count; k++)
        {
            GameObject roomObject = new GameObject();
            LevelEditorRoom levelEditorRoom = roomObject.AddComponent<LevelEditorRoom>();
            levelEditorRoom.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorRoom.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorRoom.roomState = ugcLevel.roomStates[k];
            // Only the height comes from roomInfo; the GameObject sits at x and z zero.
            roomObject.transform.position = new Vector3(0f, levelEditorRoom.roomState.roomInfo.yPosition, 0f);
            levelEditorRoom.ugcLevel = ugcLevel;
            // Each new room records its baseline state as soon as its roomState and ugcLevel are
            // assigned, before any regeneration.
            levelEditorRoom.BasicRecordState();
            rooms.Add(levelEditorRoom);
        }
        bool hideWalls = LevelEditorUI.Instance.hideWalls.isOn;
        for (int l = 0; l < rooms.Count; l++)
        {
            LevelEditorRoom editorRoom = rooms[l];
            // Selection is restored by ID match, so the freshly built room that carries the old
            // room's roomID becomes selectedRoom. It is marked selected and unhighlighted before
            // FullRegenerate runs. The paint options are shown only in the PaintRooms sub mode.
            if (selectedRoomID >= 0 && editorRoom.roomState.roomID == selectedRoomID)
            {
                selectedRoom = editorRoom;
                selectedRoom.Selected = true;
                selectedRoom.RemoveHighlight();
                if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms)
                {
                    Instance.ShowPaintOptions();
                }
                LevelEditorUI.Instance.UpdateRoomProperties();
            }
            editorRoom.FullRegenerate();
            // When the hide-walls toggle is on, the regenerated wall renderer is switched off so
            // the rebuild does not bring hidden walls back.
            if (hideWalls)
            {
                editorRoom.wallsRenderer.enabled = false;
            }
            if (editorRoom.HasAWallConnection(true))
            {
                for (int m = 0; m < editorRoom.roomState.wallConnections.Count; m++)
                {
                    // A door proxy is created only for a connection that needs a door and for
                    // which ThisRoomIsMaster returns true for this room and index, so the
                    // connection is not given a second door by the room on its other side.
                    if (editorRoom.roomState.wallConnections[m].NeedsDoor() && editorRoom.roomState.wallConnections[m].ThisRoomIsMaster(editorRoom, m))
                    {
                        CreateDoorProxy(editorRoom.roomState.wallConnections[m].doorProp, editorRoom, m);
                    }
                }
            }
        }
        // Room geometry has changed, so the recast graph visualisation is flagged for an update.
        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Platforms follow the same rebuild pattern as rooms, with two differences: selection is
    /// restored in the creation loop, and the paint options are shown whenever a platform is
    /// re-selected, with no sub-mode check. All platforms are created before any FullRegenerate
    /// call runs.
    /// </summary>
    public void RecreatePlatforms()
    {
        int selectedPlatformID = -1;
        if (selectedPlatform)
        {
            selectedPlatformID = selectedPlatform.platformState.platformID;
        }
        for (int i = 0; i < platforms.Count; i++)
        {
            UnityEngine.Object.Destroy(platforms[i].gameObject);
        }
        platforms.Clear();
        for (int j = 0; j < ugcLevel.platformStates.Count; ++j)
        {
            GameObject platformObject = new GameObject();
            LevelEditorPlatform levelEditorPlatform = platformObject.AddComponent<LevelEditorPlatform>();
            levelEditorPlatform.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorPlatform.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorPlatform.platformState = ugcLevel.platformStates[j];
            levelEditorPlatform.roomInfo = levelEditorPlatform.platformState.roomInfo;
            platformObject.transform.position = new Vector3(0f, levelEditorPlatform.roomInfo.yPosition, 0f);
            levelEditorPlatform.ugcLevel = ugcLevel;
            // corners is copied with ToArray, so lastStateCorners is a separate snapshot that
            // later edits to corners do not change.
            levelEditorPlatform.lastStateCorners = levelEditorPlatform.corners.ToArray();
            platforms.Add(levelEditorPlatform);
            if (selectedPlatformID >= 0 && levelEditorPlatform.platformState.platformID == selectedPlatformID)
            {
                selectedPlatform = levelEditorPlatform;
                selectedPlatform.Selected = true;
                selectedPlatform.RemoveHighlight();
                Instance.ShowPaintOptions();
                LevelEditorUI.Instance.UpdatePlatformProperties();
            }
        }
        for (int k = 0; k < platforms.Count; ++k)
        {
            platforms[k].FullRegenerate();
        }

        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Zones reuse the LevelEditorPlatform component but fill zoneState instead of platformState.
    /// Each zone is given a forced material, the end-zone material when EndZone is set and the
    /// normal zone material otherwise, and it is forced convex. As with platforms, all zones exist
    /// before FullRegenerate runs.
    /// </summary>
    public void RecreateZones()
    {
        int selectedZoneID = -1;
        if (selectedZone)
        {
            selectedZoneID = selectedZone.zoneState.zoneID;
        }
        for (int i = 0; i < zones.Count; i++)
        {
            GameObject.Destroy(zones[i].gameObject);
        }
        zones.Clear();
        for (int j = 0; j < ugcLevel.zoneStates.Count; ++j)
        {
            GameObject zoneObject = new GameObject();
            LevelEditorPlatform levelEditorPlatform = zoneObject.AddComponent<LevelEditorPlatform>();
            levelEditorPlatform.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorPlatform.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorPlatform.zoneState = ugcLevel.zoneStates[j];
            levelEditorPlatform.roomInfo = levelEditorPlatform.zoneState.roomInfo;
            zoneObject.transform.position = new Vector3(0f, levelEditorPlatform.roomInfo.yPosition, 0f);
            levelEditorPlatform.forceMaterial = (levelEditorPlatform.zoneState.EndZone ? zoneEndZoneMaterial : zoneMaterial);
            levelEditorPlatform.forceConvex = true;
            levelEditorPlatform.ugcLevel = ugcLevel;
            levelEditorPlatform.lastStateCorners = levelEditorPlatform.corners.ToArray();
            zones.Add(levelEditorPlatform);
            if (selectedZoneID >= 0 && levelEditorPlatform.zoneState.zoneID == selectedZoneID)
            {
                selectedZone = levelEditorPlatform;
                selectedZone.Selected = true;
                selectedZone.RemoveHighlight();
                LevelEditorUI.Instance.UpdateZoneProperties();
            }
        }
        for (int k = 0; k < zones.Count; ++k)
        {
            zones[k].FullRegenerate();
        }
        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Stairs are positioned and rotated directly from stairsInfo rather than from a roomInfo
    /// height. The editor selection is cleared before the old objects are destroyed, and the
    /// selected stairs are re-selected in the scene selection as well as flagged.
    /// </summary>
    public void RecreateStairs()
    {
        int selectedStairsID = -1;
        if (selectedStairs)
        {
            selectedStairsID = selectedStairs.stairsInfo.stairsID;
        }
        RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        for (int i = 0; i < stairs.Count; i++)
        {
            GameObject.Destroy(stairs[i]);
        }
        stairs.Clear();
        for (int j = 0; j < ugcLevel.stairs.Count; ++j)
        {
            GameObject stairsObject = new GameObject();
            LevelEditorStairs levelEditorStairs = stairsObject.AddComponent<LevelEditorStairs>();
            levelEditorStairs.stairsInfo = ugcLevel.stairs[j];
            stairsObject.transform.position = levelEditorStairs.stairsInfo.position;
            stairsObject.transform.rotation = levelEditorStairs.stairsInfo.rotation;
            // In Stairs mode the proxy's layer is set as each stairs object is built.
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
            {
                levelEditorStairs.proxy.SelectLayer();
            }
            stairs.Add(levelEditorStairs);
        }
        for (int k = 0; k < stairs.Count; ++k)
        {
            stairs[k].FullRegenerate();
            // Selection is restored in the same iteration after FullRegenerate, so the child
            // collection handed to the selection includes whatever regeneration created. Listeners
            // are then told the selection changed before the stairs properties panel is refreshed.
            if (selectedStairsID >= 0 && stairs[k].stairsInfo.stairsID == selectedStairsID)
            {
                selectedStairs = stairs[k];
                selectedStairs.selected = true;
                List<GameObject> allChildrenIncludingSelf = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(stairs[k].gameObject);
                RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectGameObjectCollection(allChildrenIncludingSelf);
                RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
                selectedStairs.RemoveHighlight();
                Instance.ShowPaintOptions();
                LevelEditorUI.Instance.UpdateStairsProperties();
            }
        }
        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Rebuilds prop and weapon proxies from ugcLevel. With fullClear every proxy is destroyed and
    /// recreated. Otherwise proxies whose id is still present are kept and re-synced, stale ones
    /// are destroyed, and only level items without a proxy are instantiated. Selection is carried
    /// across by id, a pending snap is applied to a newly created proxy, and prop parenting is
    /// rebuilt at the end.
    /// </summary>
    public void RecreateObjects(bool fullClear = false)
    {
        // -1 marks no selection. selectedProp and selectedWeapon are nulled next, so each is set
        // again only if an item with the remembered id comes through the rebuild.
        int selectedPropID = -1;
        int selectedWeaponID = -1;
        if (HasSelectedProp())
        {
            selectedPropID = selectedProp.id;
        }
        if (HasSelectedWeapon())
        {
            selectedWeaponID = selectedWeapon.id;
        }
        selectedProp = null;
        selectedWeapon = null;
        // The scene selection is cleared on a full clear, or when none of props, weapons or
        // characters is multi-selected. Otherwise the existing multi-selection is left in place.
        if (fullClear || (!multipleProps && !multipleWeapons && !multipleCharacters))
        {
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        }
        else
        {
            List<GameObject> selectedGameObjects = RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectedGameObjects;
        }
        int proxyPropCount = proxyProps.Count;
        int proxyWeaponCount = proxyWeapons.Count;
        int levelPropCount = ugcLevel.props.Count;
        int levelWeaponCount = ugcLevel.weapons.Count;
        bool needsRecordState = false;
        bool[] propHasProxy = null;
        bool[] weaponHasProxy = null;
        // The two flag arrays are parallel to ugcLevel.props and ugcLevel.weapons and exist only
        // for a partial rebuild. With fullClear they stay null, and the fullClear check at the
        // front of each later test keeps them from being read.
        if (!fullClear)
        {
            propHasProxy = new bool[levelPropCount];
            weaponHasProxy = new bool[levelWeaponCount];
        }
        // With fullClear false, proxies whose id is still in ugcLevel.props are kept and
        // re-synced; propHasProxy[j] marks which level props already have a proxy so the creation loop
        // skips them.
        for (int i = 0; i < proxyPropCount; i++)
        {
            GameObject propObject = proxyProps[i];
            if (!fullClear)
            {
                bool propStillInLevel = false;
                LevelEditorProxy propProxy = propObject.GetComponent<LevelEditorProxy>();
                for (int j = 0; j < levelPropCount; j++)
                {
                    if (propProxy.id == ugcLevel.props[j].id)
                    {
                        propStillInLevel = true;
                        propHasProxy[j] = true;
                        propObject.transform.position = ugcLevel.props[j].position;
                        propObject.transform.rotation = ugcLevel.props[j].rotation;
                        propProxy.isProp = true;
                        // The kept proxy and the level entry are linked both ways: the proxy
                        // points at the level object, and the level object's gameObject points
                        // back at the proxy.
                        propProxy.levelEditorObject = ugcLevel.props[j];
                        propProxy.id = propProxy.levelEditorObject.id;
                        propProxy.levelEditorObject.gameObject = propObject;
                        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                        {
                            propProxy.SelectLayer();
                        }
                        // Of the kept proxies, only the selected one has its UV, light and text
                        // settings re-applied here. Kept proxies of every prop get their scale,
                        // material and text refreshed later in the creation loop.
                        if (selectedPropID >= 0 && propProxy.id == selectedPropID)
                        {
                            selectedProp = ugcLevel.props[j];
                            if (propObject.GetComponent<LevelEditorChangeUVs>())
                            {
                                LevelEditor.SetUVsOnProxyPrimitive(propObject, propProxy.id, ugcLevel.props[j].objectIndex);
                            }
                            if (propObject.GetComponent<LevelEditorProxyLight>())
                            {
                                LevelEditor.SetLightOnProxyPrimitive(propObject, propProxy.id, ugcLevel.props[j].objectIndex);
                            }
                            if (propObject.GetComponent<LevelEditorText>())
                            {
                                LevelEditor.SetTextOnLevelEditorTextProxy(propObject, propProxy.id, ugcLevel.props[j].objectIndex);
                            }
                        }
                        break;
                    }
                }
                if (propStillInLevel)
                {
                    continue;
                }
                // Removing the stale proxy shifts later entries down, so proxyPropCount and i are stepped
                // back to visit the item that moved into slot i.
                proxyProps.RemoveAt(i);
                proxyPropCount--;
                i--;
            }
            // This Destroy is reached for every proxy on a full clear, and only for stale proxies
            // on a partial rebuild, because kept proxies continue past it.
            UnityEngine.Object.Destroy(propObject);
        }
        // Weapon proxies are reconciled the same way as prop proxies, with no UV, light or text
        // refresh.
        for (int k = 0; k < proxyWeaponCount; k++)
        {
            GameObject weaponObject = proxyWeapons[k];
            if (!fullClear)
            {
                bool weaponStillInLevel = false;
                LevelEditorProxy weaponProxy = weaponObject.GetComponent<LevelEditorProxy>();
                for (int l = 0; l < levelWeaponCount; l++)
                {
                    if (weaponProxy.id == ugcLevel.weapons[l].id)
                    {
                        weaponStillInLevel = true;
                        weaponHasProxy[l] = true;
                        weaponObject.transform.position = ugcLevel.weapons[l].position;
                        weaponObject.transform.rotation = ugcLevel.weapons[l].rotation;
                        weaponProxy.isWeapon = true;
                        weaponProxy.levelEditorObject = ugcLevel.weapons[l];
                        weaponProxy.id = weaponProxy.levelEditorObject.id;
                        weaponProxy.levelEditorObject.gameObject = weaponObject;
                        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                        {
                            weaponProxy.SelectLayer();
                        }
                        // The remembered weapon id is cast to ushort for the comparison. -1 never
                        // reaches this test because of the preceding check.
                        if (selectedWeaponID >= 0 && weaponProxy.id == (ushort)selectedWeaponID)
                        {
                            selectedWeapon = ugcLevel.weapons[l];
                        }
                        break;
                    }
                }
                if (weaponStillInLevel)
                {
                    continue;
                }
                proxyWeapons.RemoveAt(k);
                proxyWeaponCount--;
                k--;
            }
            UnityEngine.Object.Destroy(weaponObject);
        }
        // On a full clear the lists still hold references to the destroyed objects, so they are
        // emptied before the creation loops add new ones.
        if (fullClear)
        {
            proxyProps.Clear();
            proxyWeapons.Clear();
        }
        // Worked example of a partial rebuild: level prop ids 5, 7 and 9 with proxies for 5 and 9
        // give propHasProxy = true, false, true. Only prop 7 is instantiated from props.proxies at
        // its objectIndex; 5 and 9 go through the else branch and have their scale, material and
        // text refreshed.
        for (int m = 0; m < levelPropCount; m++)
        {
            if (fullClear || !propHasProxy[m])
            {
                GameObject newPropObject = UnityEngine.Object.Instantiate<GameObject>(props.proxies[ugcLevel.props[m].objectIndex], ugcLevel.props[m].position, ugcLevel.props[m].rotation, null);
                LevelEditorProxy newPropProxy = newPropObject.GetComponent<LevelEditorProxy>();
                proxyProps.Add(newPropObject);
                if (newPropProxy.canScale)
                {
                    newPropProxy.scaleTransform.localScale = this.GetPropScale(ugcLevel.props[m]);
                }
                // The material is set on the renderer under scaleTransform, using GetMaterial with
                // the prop's material value cast to ushort.
                if (newPropProxy.canChangeMaterial && newPropProxy.scaleTransform)
                {
                    MeshRenderer propRenderer = newPropProxy.scaleTransform.GetComponent<MeshRenderer>();
                    if (propRenderer)
                    {
                        propRenderer.sharedMaterial = LevelEditor.GetMaterial((ushort)this.GetPropMaterialValue(ugcLevel.props[m]), true);
                    }
                }
                newPropProxy.isProp = true;
                newPropProxy.levelEditorObject = ugcLevel.props[m];
                newPropProxy.id = newPropProxy.levelEditorObject.id;
                // snapPropId names a prop to be snapped by the translation gizmo once its proxy is
                // created. The snap changes its position, so needsRecordState makes one
                // RecordState run at the end of the rebuild.
                if (newPropProxy.id == snapPropId)
                {
                    translationGizmo.SnapObject(newPropObject, newPropProxy.snapOffset);
                    needsRecordState = true;
                }
                newPropProxy.levelEditorObject.gameObject = newPropObject;
                if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                {
                    newPropProxy.SelectLayer();
                }
                // New proxies get UV and light setup based on their canChangeMaterial and hasLight
                // flags, and text setup whenever a LevelEditorText component is present.
                if (newPropProxy.canChangeMaterial)
                {
                    LevelEditor.SetUVsOnProxyPrimitive(newPropObject, newPropProxy.id, ugcLevel.props[m].objectIndex);
                }
                if (newPropProxy.hasLight)
                {
                    LevelEditor.SetLightOnProxyPrimitive(newPropObject, newPropProxy.id, ugcLevel.props[m].objectIndex);
                }
                if (newPropProxy.GetComponent<LevelEditorText>())
                {
                    LevelEditor.SetTextOnLevelEditorTextProxy(newPropObject, newPropProxy.id, ugcLevel.props[m].objectIndex);
                }
                if (selectedPropID >= 0 && ugcLevel.props[m].id == (ushort)selectedPropID)
                {
                    selectedProp = ugcLevel.props[m];
                }
            }
            else
            {
                // propHasProxy[m] is true only when a proxy with this id was kept in proxyProps,
                // so GetPropProxyFromID has a proxy to find. Here the material is applied to the
                // MeshRenderer on the proxy's own GameObject.
                LevelEditorProxy propProxyFromID = this.GetPropProxyFromID(ugcLevel.props[m].id);
                GameObject existingPropObject = propProxyFromID.gameObject;
                if (propProxyFromID.canScale)
                {
                    propProxyFromID.scaleTransform.localScale = this.GetPropScale(ugcLevel.props[m]);
                }
                if (propProxyFromID.canChangeMaterial)
                {
                    MeshRenderer existingPropRenderer = existingPropObject.GetComponent<MeshRenderer>();
                    if (existingPropRenderer)
                    {
                        existingPropRenderer.sharedMaterial = LevelEditor.GetMaterial((ushort)this.GetPropMaterialValue(ugcLevel.props[m]), true);
                    }
                }
                if (propProxyFromID.GetComponent<LevelEditorText>())
                {
                    LevelEditor.SetTextOnLevelEditorTextProxy(existingPropObject, propProxyFromID.id, ugcLevel.props[m].objectIndex);
                }
            }
        }
        for (int n = 0; n < levelWeaponCount; n++)
        {
            if (fullClear || !weaponHasProxy[n])
            {
                // A weapon whose objectIndex has no proxy prefab is removed from the level: an
                // error is logged, its ID is freed, it is deleted from ugcLevel.weapons and state
                // is recorded once for each removal.
                if (ugcLevel.weapons[n].objectIndex < weapons.proxies.Length)
                {
                    GameObject newWeaponObject = UnityEngine.Object.Instantiate<GameObject>(weapons.proxies[ugcLevel.weapons[n].objectIndex], ugcLevel.weapons[n].position, ugcLevel.weapons[n].rotation, null);
                    LevelEditorProxy newWeaponProxy = newWeaponObject.GetComponent<LevelEditorProxy>();
                    proxyWeapons.Add(newWeaponObject);
                    newWeaponProxy.isWeapon = true;
                    newWeaponProxy.levelEditorObject = ugcLevel.weapons[n];
                    newWeaponProxy.id = newWeaponProxy.levelEditorObject.id;
                    if (newWeaponProxy.id == snapWeaponId)
                    {
                        translationGizmo.SnapObject(newWeaponObject, newWeaponProxy.snapOffset);
                        needsRecordState = true;
                    }
                    newWeaponProxy.levelEditorObject.gameObject = newWeaponObject;
                    if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                    {
                        newWeaponProxy.SelectLayer();
                    }
                    if (selectedWeaponID >= 0 && ugcLevel.weapons[n].id == selectedWeaponID)
                    {
                        selectedWeapon = ugcLevel.weapons[n];
                    }
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Weapon (id: {2}) with objectIndex ({0}) outside proxy array range ({1}). Removed weapon from level", new object[]
                    {
                        ugcLevel.weapons[n].objectIndex,
                        weapons.proxies.Length,
                        ugcLevel.weapons[n].id
                    });
                    if (ugcLevel.weapons.Count > n && ugcLevel.weapons[n] != null)
                    {
                        ugcLevel.FreePropID(ugcLevel.weapons[n].id);
                    }
                    ugcLevel.weapons.RemoveAt(n);
                    // The removal shifts later weapons down, so n and levelWeaponCount are stepped back to
                    // keep the index aligned; weaponHasProxy is not shifted with them.
                    n--;
                    levelWeaponCount--;
                    RecordState();
                }
            }
        }
        // Both snap ids are reset to the ushort maximum after the creation loops, so a snap
        // request applies to a single rebuild.
        snapPropId = 65535;
        snapWeaponId = 65535;
        // With several props selected, only the multi-prop panel is refreshed, and only in Props
        // mode. With a single prop, its gameObject now points at the kept or new proxy, so its
        // whole hierarchy is put back into the scene selection and the panel matching the current
        // mode is refreshed.
        if (multipleProps)
        {
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
            {
                LevelEditorUI.Instance.UpdateMultiPropProperties();
            }
        }
        else if (HasSelectedProp())
        {
            List<GameObject> propHierarchy = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedProp.gameObject);
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectGameObjectCollection(propHierarchy);
            RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
            {
                LevelEditorUI.Instance.UpdatePropProperties();
            }
            else
            {
                LevelEditorUI.Instance.UpdateLogicPropProperties();
            }
        }
        // The weapon branch runs only when props are not multi-selected, so a mixed
        // multi-selection is handled by the prop branch above.
        if (multipleWeapons && !multipleProps)
        {
            RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
            {
                LevelEditorUI.Instance.UpdateMultiWeaponProperties();
            }
        }
        else if (HasSelectedWeapon())
        {
            List<GameObject> weaponHierarchy = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedWeapon.gameObject);
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectGameObjectCollection(weaponHierarchy);
            RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
            LevelEditorUI.Instance.UpdateWeaponProperties();
        }
        FindPathLines();
        // Parenting runs after every proxy exists and every level object's gameObject is linked,
        // so parent and child lookups can reach their transforms.
        LevelEditor.DoPropParenting(ugcLevel);
        if (needsRecordState)
        {
            RecordState();
        }
    }

    /// <summary>
    /// Unparents every prop object, keeping its world pose, then reapplies parentChildRelationships
    /// from the highest order down to 0. Example: a relationship with order 1 puts prop 11 under
    /// prop 10, and one with order 0 puts prop 12 under prop 11. k = 1 runs first, then k = 0.
    /// Relationships with a negative order are never applied, because the loop stops at 0. The
    /// parent is marked isParent whenever it is found, even without a GameObject. Children are
    /// attached only when both objects exist.
    /// </summary>
    public static void DoPropParenting(UGCLevel ugcLevel)
    {
        int propCount = ugcLevel.props.Count;
        for (int i = 0; i < propCount; i++)
        {
            if (ugcLevel.props[i].gameObject)
            {
                ugcLevel.props[i].gameObject.transform.SetParent(null, true);
            }
        }
        int relationshipCount = ugcLevel.parentChildRelationships.Count;
        int maxOrder = 0;
        for (int j = 0; j < relationshipCount; j++)
        {
            if (ugcLevel.parentChildRelationships[j].order > maxOrder)
            {
                maxOrder = ugcLevel.parentChildRelationships[j].order;
            }
        }
        for (int k = maxOrder; k >= 0; k--)
        {
            for (int l = 0; l < relationshipCount; l++)
            {
                if (ugcLevel.parentChildRelationships[l].order == k)
                {
                    Transform parentTransform = null;
                    LevelEditorProp propFromID = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[l].parentProp);
                    if (propFromID != null)
                    {
                        parentTransform = ((!(propFromID.gameObject != null)) ? null : propFromID.gameObject.transform);
                        propFromID.isParent = true;
                    }
                    if (parentTransform != null)
                    {
                        int childCount = ugcLevel.parentChildRelationships[l].childProps.Count;
                        for (int m = 0; m < childCount; m++)
                        {
                            LevelEditorProp childProp = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[l].childProps[m]);
                            if (childProp != null && childProp.gameObject != null)
                            {
                                // worldPositionStays true keeps each child's world position,
                                // rotation and scale as it is attached to the parent.
                                childProp.gameObject.transform.SetParent(parentTransform, true);
                                childProp.isChild = true;
                                childProp.parentID = propFromID.id;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the stored UV values to a prop proxy. It needs at least seven float values and
    /// passes the ones at indices 5 and 6 to LevelEditorChangeUVs.Set. The component is added on
    /// demand, with its meshFilter taken from the proxy's scaleTransform. If the extra info is
    /// missing or too short, the proxy is left unchanged.
    /// </summary>
    private static void SetUVsOnProxyPrimitive(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        if (extraObjectInfoForProp != null && extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 6)
        {
            float x = extraObjectInfoForProp.floatValues[5].value;
            float y = extraObjectInfoForProp.floatValues[6].value;
            LevelEditorChangeUVs levelEditorChangeUVs = go.GetComponent<LevelEditorChangeUVs>();
            if (levelEditorChangeUVs == null)
            {
                levelEditorChangeUVs = go.AddComponent<LevelEditorChangeUVs>();
                levelEditorChangeUVs.meshFilter = go.GetComponent<LevelEditorProxy>().scaleTransform.GetComponent<MeshFilter>();
            }
            levelEditorChangeUVs.Set(x, y);
        }
    }

    /// <summary>
    /// Applies stored light settings to a proxy, which must carry LevelEditorProxyLight. Int 0
    /// switches the light on or off, and int 1 sets baked shadows when present. For lights with
    /// extra settings, ints 2 to 4 become an opaque RGB colour when at least five ints exist.
    /// Floats 0 and 1 become the range, clamped to 0 to 100, and the intensity, clamped to 0 to 10.
    /// A range of 150 therefore becomes 100. ReInitialise runs whenever extra info exists, even if
    /// no value was applied.
    /// </summary>
    private static void SetLightOnProxyPrimitive(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        if (extraObjectInfoForProp != null)
        {
            LevelEditorProxyLight proxyLight = go.GetComponent<LevelEditorProxyLight>();
            if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 0)
            {
                proxyLight.aLight.enabled = extraObjectInfoForProp.intValues[0].boolValue;
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 1)
                {
                    bool useBakedShadows = extraObjectInfoForProp.intValues[1].boolValue;
                    proxyLight.aLight.useBakedShadowMap = useBakedShadows;
                }
            }
            if (proxyLight.hasExtraSettings)
            {
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 4)
                {
                    int red = extraObjectInfoForProp.intValues[2].value;
                    int green = extraObjectInfoForProp.intValues[3].value;
                    int blue = extraObjectInfoForProp.intValues[4].value;
                    proxyLight.aLight.m_Color = new Color32((byte)red, (byte)green, (byte)blue, byte.MaxValue);
                }
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 1)
                {
                    float lightRange = extraObjectInfoForProp.floatValues[0].value;
                    float lightIntensity = extraObjectInfoForProp.floatValues[1].value;
                    proxyLight.aLight.m_Range = Mathf.Clamp(lightRange, 0f, 100f);
                    proxyLight.aLight.m_Intensity = Mathf.Clamp(lightIntensity, 0f, 10f);
                }
            }
            proxyLight.aLight.ReInitialise();
        }
    }

    /// <summary>
    /// Hands the prop's extra info to its LevelEditorText component, which must be present. If the
    /// prop has no extra info, nothing changes.
    /// </summary>
    public static void SetTextOnLevelEditorTextProxy(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        if (extraObjectInfoForProp != null)
        {
            go.GetComponent<LevelEditorText>().ReadInfoAndSetup(extraObjectInfoForProp);
        }
    }

    /// <summary>
    /// Unloads every occupied slot of the four texture-pack slots and nulls each one, so empty
    /// slots are skipped.
    /// </summary>
    public static void UnloadAllTexturePacks()
    {
        for (int i = 0; i < 4; i++)
        {
            if (LevelEditor.texturePacks[i] != null)
            {
                LevelEditor.texturePacks[i].Unload();
                LevelEditor.texturePacks[i] = null;
            }
        }
    }

    public static void UnloadTexturePack(int index)
    {
        if (LevelEditor.texturePacks[index] != null)
        {
            LevelEditor.texturePacks[index].Unload();
            LevelEditor.texturePacks[index] = null;
        }
    }

    public static void UnloadAllMusicPacks()
    {
        for (int i = 0; i < 4; i++)
        {
            if (LevelEditor.musicPacks[i] != null)
            {
                LevelEditor.musicPacks[i].Unload();
                LevelEditor.musicPacks[i] = null;
            }
        }
    }

    /// <summary>
    /// Besides unloading the pack, this clears the 14 custom music entries owned by the slot. For
    /// index 2 those are slots 28 to 41. The entries are cleared even when the slot held no pack.
    /// </summary>
    public static void UnloadMusicPack(int index)
    {
        if (LevelEditor.musicPacks[index] != null)
        {
            LevelEditor.musicPacks[index].Unload();
            LevelEditor.musicPacks[index] = null;
        }
        for (int i = 0; i < 14; i++)
        {
            int musicSlot = i + index * 14;
            LevelEditor.CustomMusicFiles[musicSlot] = null;
            LevelEditor.CustomMusicNames[musicSlot] = null;
        }
    }

    /// <summary>
    /// The new pack is loaded from the installed item's file before the slot's old pack is unloaded
    /// and replaced. Each pack index owns five appearance slots: index 1 covers slots 5 to 9. For
    /// each slot, the head-expression materials are updated only when the pack has a normal texture
    /// for that slot, and the body materials only when it has a body texture. Slots without
    /// textures keep their current ones.
    /// </summary>
    public static void LoadTexturePack(int index, JALVIRIOSteamUGC.UGCInstalled packUGC)
    {
        UGCTexturePack ugctexturePack = new UGCTexturePack();
        ugctexturePack.file = packUGC.levelFile;
        ugctexturePack.steamId = packUGC.publishedFileId.m_PublishedFileId;
        ugctexturePack.LoadFromFile();
        if (LevelEditor.texturePacks[index] != null)
        {
            LevelEditor.texturePacks[index].Unload();
        }
        LevelEditor.texturePacks[index] = ugctexturePack;
        for (int i = 0; i < 5; i++)
        {
            int appearanceSlot = i + index * 5;
            if (ugctexturePack.normal[i])
            {
                // Every expression material uses the head texture as its main texture and differs
                // only in its detail map: normal, wince (used by both wince and pain), dead, angry
                // or blink.
                EntityManager.customAppearancesHeadMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesHeadMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.normal[i]);
                EntityManager.customAppearancesWinceMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesWinceMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.wince[i]);
                EntityManager.customAppearancesPainMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesPainMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.wince[i]);
                EntityManager.customAppearancesDeadMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesDeadMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.dead[i]);
                EntityManager.customAppearancesAngryMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesAngryMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.angry[i]);
                EntityManager.customAppearancesBlinkMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesBlinkMaterials[appearanceSlot].SetTexture("_DetailAlbedoMap", ugctexturePack.blink[i]);
            }
            if (ugctexturePack.body[i])
            {
                EntityManager.customAppearancesBodyMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.body[i]);
                EntityManager.customAppearancesBodyNonVoxelMaterials[appearanceSlot].SetTexture("_MainTex", ugctexturePack.body[i]);
            }
        }
    }

    /// <summary>
    /// The new pack is loaded from the item's folder and manifest before the old pack in the slot
    /// is unloaded. All 14 of the slot's music entries are cleared before numFiles entries are
    /// filled, so a smaller pack leaves none of the previous pack's files behind. Each name is the
    /// file name with its path and extension stripped.
    /// </summary>
    public static void LoadMusicPack(int index, JALVIRIOSteamUGC.UGCInstalled packUGC)
    {
        UGCMusicPack ugcmusicPack = new UGCMusicPack();
        ugcmusicPack.directory = packUGC.folder;
        ugcmusicPack.manifestFile = packUGC.levelFile;
        ugcmusicPack.steamId = packUGC.publishedFileId.m_PublishedFileId;
        ugcmusicPack.LoadFromFile();
        if (LevelEditor.musicPacks[index] != null)
        {
            LevelEditor.musicPacks[index].Unload();
        }
        LevelEditor.musicPacks[index] = ugcmusicPack;
        for (int i = 0; i < 14; i++)
        {
            int musicSlot = i + index * 14;
            LevelEditor.CustomMusicFiles[musicSlot] = null;
            LevelEditor.CustomMusicNames[musicSlot] = null;
        }
        for (int j = 0; j < ugcmusicPack.numFiles; j++)
        {
            int musicSlot = j + index * 14;
            LevelEditor.CustomMusicFiles[musicSlot] = ugcmusicPack.files[j];
            LevelEditor.CustomMusicNames[musicSlot] = SaveManager.StripExtension(SaveManager.StripPath(ugcmusicPack.files[j]));
        }
    }

    /// <summary>
    /// Checks the headSteamID of all four custom character texture entries. Zero means no pack and
    /// is skipped. The result is false if any non-zero ID is reported unusable, and the loop does
    /// not stop early. The isSubscribing output is not used.
    /// </summary>
    public static bool HasAllCustomTexturePacksAvailable(UGCLevel level)
    {
        bool result = true;
        for (int i = 0; i < 4; i++)
        {
            ulong headSteamID = level.customCharacterTextures[i].headSteamID;
            bool isSubscribing = false;
            if (headSteamID > 0UL && !JALVIRIOSteamUGC.IsSubscribedTexturePackUsable(headSteamID, true, out isSubscribing))
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the same pattern as the texture check, but reads the bodySteamID of each of the four
    /// entries and tests it with IsSubscribedMusicPackUsable.
    /// </summary>
    public static bool HasAllCustomMusicPacksAvailable(UGCLevel level)
    {
        bool result = true;
        for (int i = 0; i < 4; i++)
        {
            ulong bodySteamID = level.customCharacterTextures[i].bodySteamID;
            bool isSubscribing = false;
            if (bodySteamID > 0UL && !JALVIRIOSteamUGC.IsSubscribedMusicPackUsable(bodySteamID, true, out isSubscribing))
            {
                result = false;
            }
        }
        return result;
    }
}
