using System;
using System.Collections.Generic;
using System.Linq;
using RTEditor;
using UnityEngine;

public partial class LevelEditor : MonoBehaviour
{
    /// <summary>
    /// Removes a prop's logic links and its entry, freeing its id; with doSave the change is
    /// recorded for undo and proxies are rebuilt.
    /// </summary>
    public void DeleteProp(LevelEditorProxy proxy, LevelEditorProp prop, bool doSave = true)
    {
        // Selection is cleared first so the gizmo does not hold an object about to be destroyed.
        RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        ugcLevel.RemoveLogicConnectionForProp(prop.id);
        ugcLevel.RemovePropFromLogicConnections(prop.id);
        int count = ugcLevel.props.Count;
        for (int i = 0; i < count; i++)
        {
            if (ugcLevel.props[i] == prop)
            {
                ugcLevel.FreePropID(prop.id);
                ugcLevel.props.RemoveAt(i);
                break;
            }
        }
        if (doSave)
        {
            RecordState();
            RecreateObjects(false);
        }
    }

    /// <summary>
    /// Removes the first character with this id and its logic links; the id is narrowed to a byte
    /// for the logic-connection lookup.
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
    /// Destroys and rebuilds all room objects and door proxies from ugcLevel.roomStates,
    /// reselecting the room whose id matched the previous selection.
    /// </summary>
    public void RecreateRooms(bool canRedo = true)
    {
        // -1 means no room was selected; real room ids are non-negative.
        int selectedRoomID = -1;
        if (selectedRoom)
        {
            selectedRoomID = (int)selectedRoom.roomState.roomID;
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            GameObject.Destroy(rooms[i].gameObject);
        }
        rooms.Clear();
        for (int j = 0; j < proxyDoors.Count; j++)
        {
            UnityEngine.Object.Destroy(proxyDoors[j]);
        }
        proxyDoors.Clear();
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms && LevelEditorUI.Instance && LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms)
        {
            LevelEditorUI.Instance.selectorWindow.Hide();
        }
        for (int k = 0; k < ugcLevel.roomStates.Count; k++)
        {
            GameObject gameObject = new GameObject();
            LevelEditorRoom levelEditorRoom = gameObject.AddComponent<LevelEditorRoom>();
            levelEditorRoom.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorRoom.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorRoom.roomState = ugcLevel.roomStates[k];
            gameObject.transform.position = new Vector3(0f, levelEditorRoom.roomState.roomInfo.yPosition, 0f);
            levelEditorRoom.ugcLevel = ugcLevel;
            // Takes the room's initial snapshot before regeneration so later edits can be compared
            // against it.
            levelEditorRoom.BasicRecordState();
            rooms.Add(levelEditorRoom);
        }
        bool flag = LevelEditorUI.Instance.hideWalls.isOn;
        for (int l = 0; l < rooms.Count; l++)
        {
            LevelEditorRoom levelEditorRoom2 = rooms[l];
            if (selectedRoomID >= 0 && levelEditorRoom2.roomState.roomID == selectedRoomID)
            {
                selectedRoom = levelEditorRoom2;
                selectedRoom.Selected = true;
                selectedRoom.RemoveHighlight();
                if (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms)
                {
                    Instance.ShowPaintOptions();
                }
                LevelEditorUI.Instance.UpdateRoomProperties();
            }
            levelEditorRoom2.FullRegenerate();
            if (flag)
            {
                levelEditorRoom2.wallsRenderer.enabled = false;
            }
            if (levelEditorRoom2.HasAWallConnection(true))
            {
                for (int m = 0; m < levelEditorRoom2.roomState.wallConnections.Count; m++)
                {
                    // A door proxy is made only from the master side of a connection, so a shared
                    // wall gets one door rather than two.
                    if (levelEditorRoom2.roomState.wallConnections[m].NeedsDoor() && levelEditorRoom2.roomState.wallConnections[m].ThisRoomIsMaster(levelEditorRoom2, m))
                    {
                        CreateDoorProxy(levelEditorRoom2.roomState.wallConnections[m].doorProp, levelEditorRoom2, m);
                    }
                }
            }
        }
        // Geometry changed, so the navigation graph preview is flagged for refresh.
        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Rebuilds platform objects from ugcLevel.platformStates and restores the selection by
    /// platform id.
    /// </summary>
    public void RecreatePlatforms()
    {
        int selectedPlatformID = -1;
        if (selectedPlatform)
        {
            selectedPlatformID = (int)selectedPlatform.platformState.platformID;
        }
        for (int i = 0; i < platforms.Count; i++)
        {
            UnityEngine.Object.Destroy(platforms[i].gameObject);
        }
        platforms.Clear();
        for (int j = 0; j < ugcLevel.platformStates.Count; ++j)
        {
            GameObject gameObject = new GameObject();
            LevelEditorPlatform levelEditorPlatform = gameObject.AddComponent<LevelEditorPlatform>();
            levelEditorPlatform.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorPlatform.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorPlatform.platformState = ugcLevel.platformStates[j];
            levelEditorPlatform.roomInfo = levelEditorPlatform.platformState.roomInfo;
            gameObject.transform.position = new Vector3(0f, levelEditorPlatform.roomInfo.yPosition, 0f);
            levelEditorPlatform.ugcLevel = ugcLevel;
            // Stores the starting corners so later edits can be compared against or reverted to
            // them.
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
        // Regeneration runs after all platforms exist, in a separate pass.
        for (int k = 0; k < platforms.Count; ++k)
        {
            platforms[k].FullRegenerate();
        }

        VisualiseRecastGraph.RequireUpdate = true;
    }

    /// <summary>
    /// Zones reuse LevelEditorPlatform, forced convex and drawn with the zone or end-zone material.
    /// </summary>
    public void RecreateZones()
    {
        int selectedZoneID = -1;
        if (selectedZone)
        {
            selectedZoneID = (int)selectedZone.zoneState.zoneID;
        }
        for (int i = 0; i < zones.Count; i++)
        {
            GameObject.Destroy(zones[i].gameObject);
        }
        zones.Clear();
        for (int j = 0; j < ugcLevel.zoneStates.Count; ++j)
        {
            GameObject gameObject = new GameObject();
            LevelEditorPlatform levelEditorPlatform = gameObject.AddComponent<LevelEditorPlatform>();
            levelEditorPlatform.wallCornerSelectorPrefab = wallCornerSelectorPrefab;
            levelEditorPlatform.wallCenterSelectorPrefab = wallCenterSelectorPrefab;
            levelEditorPlatform.zoneState = ugcLevel.zoneStates[j];
            levelEditorPlatform.roomInfo = levelEditorPlatform.zoneState.roomInfo;
            gameObject.transform.position = new Vector3(0f, levelEditorPlatform.roomInfo.yPosition, 0f);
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
    /// Rebuilds stairs from ugcLevel.stairs; the gizmo selection is cleared first and reset to the
    /// reselected stairs' hierarchy.
    /// </summary>
    public void RecreateStairs()
    {
        int selectedStairsID = -1;
        if (selectedStairs)
        {
            selectedStairsID = (int)selectedStairs.stairsInfo.stairsID;
        }
        RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        for (int i = 0; i < stairs.Count; i++)
        {
            GameObject.Destroy(stairs[i]);
        }
        stairs.Clear();
        for (int j = 0; j < ugcLevel.stairs.Count; ++j)
        {
            GameObject gameObject = new GameObject();
            LevelEditorStairs levelEditorStairs = gameObject.AddComponent<LevelEditorStairs>();
            levelEditorStairs.stairsInfo = ugcLevel.stairs[j];
            gameObject.transform.position = levelEditorStairs.stairsInfo.position;
            gameObject.transform.rotation = levelEditorStairs.stairsInfo.rotation;
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
            {
                levelEditorStairs.proxy.SelectLayer();
            }
            stairs.Add(levelEditorStairs);
        }
        // Stairs are regenerated before reselection so the selected collection includes the
        // generated children.
        for (int k = 0; k < stairs.Count; ++k)
        {
            stairs[k].FullRegenerate();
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

    public void RecreateObjects(bool fullClear = false)
    {
        int selectedPropID = -1;
        int selectedWeaponID = -1;
        if (HasSelectedProp())
        {
            selectedPropID = (int)selectedProp.id;
        }
        if (HasSelectedWeapon())
        {
            selectedWeaponID = (int)selectedWeapon.id;
        }
        // The ids are captured first and the selected objects cleared, so selection is restored by
        // id against the rebuilt proxies.
        selectedProp = null;
        selectedWeapon = null;
        // Selection is kept only when several props, weapons or characters are selected and this
        // is not a full clear.
        if (fullClear || (!multipleProps && !multipleWeapons && !multipleCharacters))
        {
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.DeselectAllObjects();
        }
        else
        {
            List<GameObject> selectedGameObjects = RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectedGameObjects;
        }
        int count = proxyProps.Count;
        int count2 = proxyWeapons.Count;
        int count3 = ugcLevel.props.Count;
        int count4 = ugcLevel.weapons.Count;
        bool needsRecordState = false;
        bool[] array = null;
        bool[] array2 = null;
        if (!fullClear)
        {
            array = new bool[count3];
            array2 = new bool[count4];
        }
        // With fullClear false, proxies whose id is still in ugcLevel.props are kept and
        // re-synced; array[j] marks which level props already have a proxy so the creation loop
        // skips them.
        for (int i = 0; i < count; i++)
        {
            GameObject gameObject = proxyProps[i];
            if (!fullClear)
            {
                bool flag = false;
                LevelEditorProxy component = gameObject.GetComponent<LevelEditorProxy>();
                for (int j = 0; j < count3; j++)
                {
                    if (component.id == ugcLevel.props[j].id)
                    {
                        flag = true;
                        array[j] = true;
                        gameObject.transform.position = ugcLevel.props[j].position;
                        gameObject.transform.rotation = ugcLevel.props[j].rotation;
                        component.isProp = true;
                        component.levelEditorObject = ugcLevel.props[j];
                        component.id = component.levelEditorObject.id;
                        component.levelEditorObject.gameObject = gameObject;
                        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                        {
                            component.SelectLayer();
                        }
                        if (selectedPropID >= 0 && component.id == selectedPropID)
                        {
                            selectedProp = ugcLevel.props[j];
                            if (gameObject.GetComponent<LevelEditorChangeUVs>())
                            {
                                LevelEditor.SetUVsOnProxyPrimitive(gameObject, component.id, ugcLevel.props[j].objectIndex);
                            }
                            if (gameObject.GetComponent<LevelEditorProxyLight>())
                            {
                                LevelEditor.SetLightOnProxyPrimitive(gameObject, component.id, ugcLevel.props[j].objectIndex);
                            }
                            if (gameObject.GetComponent<LevelEditorText>())
                            {
                                LevelEditor.SetTextOnLevelEditorTextProxy(gameObject, component.id, ugcLevel.props[j].objectIndex);
                            }
                        }
                        break;
                    }
                }
                if (flag)
                {
                    continue;
                }
                // Removing the stale proxy shifts later entries down, so count and i are stepped
                // back to visit the item that moved into slot i.
                proxyProps.RemoveAt(i);
                count--;
                i--;
            }
            // Reached only for stale proxies or when fullClear is true; matched proxies continue
            // before this line.
            UnityEngine.Object.Destroy(gameObject);
        }
        for (int k = 0; k < count2; k++)
        {
            GameObject gameObject2 = proxyWeapons[k];
            if (!fullClear)
            {
                bool flag2 = false;
                LevelEditorProxy component2 = gameObject2.GetComponent<LevelEditorProxy>();
                for (int l = 0; l < count4; l++)
                {
                    if (component2.id == ugcLevel.weapons[l].id)
                    {
                        flag2 = true;
                        array2[l] = true;
                        gameObject2.transform.position = ugcLevel.weapons[l].position;
                        gameObject2.transform.rotation = ugcLevel.weapons[l].rotation;
                        component2.isWeapon = true;
                        component2.levelEditorObject = ugcLevel.weapons[l];
                        component2.id = component2.levelEditorObject.id;
                        component2.levelEditorObject.gameObject = gameObject2;
                        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                        {
                            component2.SelectLayer();
                        }
                        if (selectedWeaponID >= 0 && component2.id == (ushort)selectedWeaponID)
                        {
                            selectedWeapon = ugcLevel.weapons[l];
                        }
                        break;
                    }
                }
                if (flag2)
                {
                    continue;
                }
                proxyWeapons.RemoveAt(k);
                count2--;
                k--;
            }
            UnityEngine.Object.Destroy(gameObject2);
        }
        // On a full clear every proxy was destroyed above, so the lists are emptied here before
        // new proxies are added.
        if (fullClear)
        {
            proxyProps.Clear();
            proxyWeapons.Clear();
        }
        // Props without a surviving proxy are instantiated from props.proxies by objectIndex;
        // props that kept one only have scale, material and text refreshed.
        for (int m = 0; m < count3; m++)
        {
            if (fullClear || !array[m])
            {
                GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(props.proxies[(int)ugcLevel.props[m].objectIndex], ugcLevel.props[m].position, ugcLevel.props[m].rotation, null);
                LevelEditorProxy component3 = gameObject3.GetComponent<LevelEditorProxy>();
                proxyProps.Add(gameObject3);
                if (component3.canScale)
                {
                    component3.scaleTransform.localScale = this.GetPropScale(ugcLevel.props[m]);
                }
                if (component3.canChangeMaterial && component3.scaleTransform)
                {
                    MeshRenderer component4 = component3.scaleTransform.GetComponent<MeshRenderer>();
                    if (component4)
                    {
                        component4.sharedMaterial = LevelEditor.GetMaterial((ushort)this.GetPropMaterialValue(ugcLevel.props[m]), true);
                    }
                }
                component3.isProp = true;
                component3.levelEditorObject = ugcLevel.props[m];
                component3.id = component3.levelEditorObject.id;
                // snapPropId marks the prop to snap once on creation; it is reset to 65535 after
                // both loops, and the snap is recorded as an undo state at the end.
                if (component3.id == snapPropId)
                {
                    translationGizmo.SnapObject(gameObject3, component3.snapOffset);
                    needsRecordState = true;
                }
                component3.levelEditorObject.gameObject = gameObject3;
                if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                {
                    component3.SelectLayer();
                }
                if (component3.canChangeMaterial)
                {
                    LevelEditor.SetUVsOnProxyPrimitive(gameObject3, component3.id, ugcLevel.props[m].objectIndex);
                }
                if (component3.hasLight)
                {
                    LevelEditor.SetLightOnProxyPrimitive(gameObject3, component3.id, ugcLevel.props[m].objectIndex);
                }
                if (component3.GetComponent<LevelEditorText>())
                {
                    LevelEditor.SetTextOnLevelEditorTextProxy(gameObject3, component3.id, ugcLevel.props[m].objectIndex);
                }
                if (selectedPropID >= 0 && ugcLevel.props[m].id == (ushort)selectedPropID)
                {
                    selectedProp = ugcLevel.props[m];
                }
            }
            else
            {
                LevelEditorProxy propProxyFromID = this.GetPropProxyFromID(ugcLevel.props[m].id);
                GameObject gameObject4 = propProxyFromID.gameObject;
                if (propProxyFromID.canScale)
                {
                    propProxyFromID.scaleTransform.localScale = this.GetPropScale(ugcLevel.props[m]);
                }
                if (propProxyFromID.canChangeMaterial)
                {
                    MeshRenderer component5 = gameObject4.GetComponent<MeshRenderer>();
                    if (component5)
                    {
                        component5.sharedMaterial = LevelEditor.GetMaterial((ushort)this.GetPropMaterialValue(ugcLevel.props[m]), true);
                    }
                }
                if (propProxyFromID.GetComponent<LevelEditorText>())
                {
                    LevelEditor.SetTextOnLevelEditorTextProxy(gameObject4, propProxyFromID.id, ugcLevel.props[m].objectIndex);
                }
            }
        }
        for (int n = 0; n < count4; n++)
        {
            if (fullClear || !array2[n])
            {
                // A weapon whose objectIndex has no proxy prefab is removed from the level, its id
                // freed, and a state recorded.
                if (ugcLevel.weapons[n].objectIndex < weapons.proxies.Length)
                {
                    GameObject gameObject5 = UnityEngine.Object.Instantiate<GameObject>(weapons.proxies[(int)ugcLevel.weapons[n].objectIndex], ugcLevel.weapons[n].position, ugcLevel.weapons[n].rotation, null);
                    LevelEditorProxy component6 = gameObject5.GetComponent<LevelEditorProxy>();
                    proxyWeapons.Add(gameObject5);
                    component6.isWeapon = true;
                    component6.levelEditorObject = ugcLevel.weapons[n];
                    component6.id = component6.levelEditorObject.id;
                    if (component6.id == snapWeaponId)
                    {
                        translationGizmo.SnapObject(gameObject5, component6.snapOffset);
                        needsRecordState = true;
                    }
                    component6.levelEditorObject.gameObject = gameObject5;
                    if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
                    {
                        component6.SelectLayer();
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
                    // The removal shifts later weapons down, so n and count4 are stepped back to
                    // keep the index aligned; array2 is not shifted with them.
                    n--;
                    count4--;
                    RecordState();
                }
            }
        }
        snapPropId = 65535;
        snapWeaponId = 65535;
        if (multipleProps)
        {
            if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props)
            {
                LevelEditorUI.Instance.UpdateMultiPropProperties();
            }
        }
        else if (HasSelectedProp())
        {
            List<GameObject> allChildrenIncludingSelf2 = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedProp.gameObject);
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectGameObjectCollection(allChildrenIncludingSelf2);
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
        // With both several props and several weapons selected, the multi-prop panel set above
        // takes precedence.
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
            List<GameObject> allChildrenIncludingSelf3 = RTEditor.GameObjectExtensions.GetAllChildrenIncludingSelf(selectedWeapon.gameObject);
            RTEditor.MonoSingletonBase<RTEditor.EditorObjectSelection>.Instance.SelectGameObjectCollection(allChildrenIncludingSelf3);
            RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
            LevelEditorUI.Instance.UpdateWeaponProperties();
        }
        FindPathLines();
        // Parenting is reapplied last, after every proxy exists, since links resolve props to
        // their gameObject.
        LevelEditor.DoPropParenting(ugcLevel);
        if (needsRecordState)
        {
            RecordState();
        }
    }

    public static void DoPropParenting(UGCLevel ugcLevel)
    {
        // Every prop is first unparented (keeping world position) so links removed since the last
        // call do not linger in the hierarchy.
        int count = ugcLevel.props.Count;
        for (int i = 0; i < count; i++)
        {
            if (ugcLevel.props[i].gameObject)
            {
                ugcLevel.props[i].gameObject.transform.SetParent(null, true);
            }
        }
        int count2 = ugcLevel.parentChildRelationships.Count;
        int num = 0;
        for (int j = 0; j < count2; j++)
        {
            // A relationship's order sets its depth: the highest order is applied first, so nested
            // links are attached outer-level before inner ones; order 0 is applied last.
            if (ugcLevel.parentChildRelationships[j].order > num)
            {
                num = ugcLevel.parentChildRelationships[j].order;
            }
        }
        for (int k = num; k >= 0; k--)
        {
            for (int l = 0; l < count2; l++)
            {
                if (ugcLevel.parentChildRelationships[l].order == k)
                {
                    Transform transform = null;
                    LevelEditorProp propFromID = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[l].parentProp);
                    if (propFromID != null)
                    {
                        // A parent whose proxy has not been built yet is still flagged isParent,
                        // but its children stay unparented.
                        transform = ((!(propFromID.gameObject != null)) ? null : propFromID.gameObject.transform);
                        propFromID.isParent = true;
                    }
                    if (transform != null)
                    {
                        int count3 = ugcLevel.parentChildRelationships[l].childProps.Count;
                        for (int m = 0; m < count3; m++)
                        {
                            LevelEditorProp propFromID2 = LevelEditor.GetPropFromID(ugcLevel, ugcLevel.parentChildRelationships[l].childProps[m]);
                            if (propFromID2 != null && propFromID2.gameObject != null)
                            {
                                // worldPositionStays is true, so a child keeps its world placement
                                // when attached; its local transform is derived from the parent's
                                // current pose.
                                propFromID2.gameObject.transform.SetParent(transform, true);
                                propFromID2.isChild = true;
                                propFromID2.parentID = propFromID.id;
                            }
                        }
                    }
                }
            }
        }
    }

    private static void SetUVsOnProxyPrimitive(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        // Needs at least seven float values; indices 5 and 6 hold the UV values applied to the
        // mesh.
        if (extraObjectInfoForProp != null && extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 6)
        {
            float x = extraObjectInfoForProp.floatValues[5].value;
            float y = extraObjectInfoForProp.floatValues[6].value;
            LevelEditorChangeUVs levelEditorChangeUVs = go.GetComponent<LevelEditorChangeUVs>();
            // The UV component is added on demand, bound to the mesh under the proxy's
            // scaleTransform.
            if (levelEditorChangeUVs == null)
            {
                levelEditorChangeUVs = go.AddComponent<LevelEditorChangeUVs>();
                levelEditorChangeUVs.meshFilter = go.GetComponent<LevelEditorProxy>().scaleTransform.GetComponent<MeshFilter>();
            }
            levelEditorChangeUVs.Set(x, y);
        }
    }

    private static void SetLightOnProxyPrimitive(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        if (extraObjectInfoForProp != null)
        {
            LevelEditorProxyLight componentInChildren = go.GetComponent<LevelEditorProxyLight>();
            // intValues[0] toggles the light, [1] baked shadows, [2..4] the RGB colour when at
            // least five are present.
            if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 0)
            {
                componentInChildren.aLight.enabled = extraObjectInfoForProp.intValues[0].boolValue;
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 1)
                {
                    bool flag = extraObjectInfoForProp.intValues[1].boolValue;
                    componentInChildren.aLight.useBakedShadowMap = flag;
                }
            }
            if (componentInChildren.hasExtraSettings)
            {
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 4)
                {
                    int red = extraObjectInfoForProp.intValues[2].value;
                    int green = extraObjectInfoForProp.intValues[3].value;
                    int blue = extraObjectInfoForProp.intValues[4].value;
                    componentInChildren.aLight.m_Color = new Color32((byte)red, (byte)green, (byte)blue, byte.MaxValue);
                }
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 1)
                {
                    float num = extraObjectInfoForProp.floatValues[0].value;
                    float num2 = extraObjectInfoForProp.floatValues[1].value;
                    // Range is clamped to 0..100 and intensity to 0..10 regardless of the stored
                    // value.
                    componentInChildren.aLight.m_Range = Mathf.Clamp(num, 0f, 100f);
                    componentInChildren.aLight.m_Intensity = Mathf.Clamp(num2, 0f, 10f);
                }
            }
            // Reinitialised even when no values applied, so the light reflects its current
            // settings.
            componentInChildren.aLight.ReInitialise();
        }
    }

    public static void SetTextOnLevelEditorTextProxy(GameObject go, ushort id, int index)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp(id, -1, index, false, false);
        if (extraObjectInfoForProp != null)
        {
            go.GetComponent<LevelEditorText>().ReadInfoAndSetup(extraObjectInfoForProp);
        }
    }

    /// <summary>
    /// Four texture pack slots; each loaded pack is unloaded and its slot cleared.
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
    /// Besides unloading, the slot's 14 music entries are cleared; slot 2 covers entries 28..41.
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
            int num = i + index * 14;
            LevelEditor.CustomMusicFiles[num] = null;
            LevelEditor.CustomMusicNames[num] = null;
        }
    }

    /// <summary>
    /// The new pack is fully loaded before the old one in the slot is unloaded and replaced.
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
        // Each slot owns five appearances; slot 1 uses material indices 5..9.
        for (int i = 0; i < 5; i++)
        {
            int num = i + index * 5;
            // Face materials are only updated when the pack has that appearance's normal texture;
            // otherwise the previous textures stay.
            if (ugctexturePack.normal[i])
            {
                EntityManager.customAppearancesHeadMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesHeadMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.normal[i]);
                EntityManager.customAppearancesWinceMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesWinceMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.wince[i]);
                EntityManager.customAppearancesPainMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesPainMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.wince[i]);
                EntityManager.customAppearancesDeadMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesDeadMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.dead[i]);
                EntityManager.customAppearancesAngryMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesAngryMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.angry[i]);
                EntityManager.customAppearancesBlinkMaterials[num].SetTexture("_MainTex", ugctexturePack.head[i]);
                EntityManager.customAppearancesBlinkMaterials[num].SetTexture("_DetailAlbedoMap", ugctexturePack.blink[i]);
            }
            if (ugctexturePack.body[i])
            {
                EntityManager.customAppearancesBodyMaterials[num].SetTexture("_MainTex", ugctexturePack.body[i]);
                EntityManager.customAppearancesBodyNonVoxelMaterials[num].SetTexture("_MainTex", ugctexturePack.body[i]);
            }
        }
    }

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
        // All 14 entries are cleared before filling, so a smaller pack leaves no names from the
        // previous one.
        for (int i = 0; i < 14; i++)
        {
            int num = i + index * 14;
            LevelEditor.CustomMusicFiles[num] = null;
            LevelEditor.CustomMusicNames[num] = null;
        }
        // Entries past 14 would spill into the next slot's range; numFiles is used as given.
        for (int j = 0; j < ugcmusicPack.numFiles; j++)
        {
            int num2 = j + index * 14;
            LevelEditor.CustomMusicFiles[num2] = ugcmusicPack.files[j];
            // Shown names are file names without path or extension.
            LevelEditor.CustomMusicNames[num2] = SaveManager.StripExtension(SaveManager.StripPath(ugcmusicPack.files[j]));
        }
    }

    /// <summary>
    /// Returns false if any slot references a texture pack id that is not usable; 0 means the slot
    /// has no pack.
    /// </summary>
    public static bool HasAllCustomTexturePacksAvailable(UGCLevel level)
    {
        bool result = true;
        for (int i = 0; i < 4; i++)
        {
            ulong headSteamID = level.customCharacterTextures[i].headSteamID;
            bool flag = false;
            if (headSteamID > 0UL && !JALVIRIOSteamUGC.IsSubscribedTexturePackUsable(headSteamID, true, out flag))
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Music pack ids are read from the bodySteamID of customCharacterTextures; 0 means none.
    /// </summary>
    public static bool HasAllCustomMusicPacksAvailable(UGCLevel level)
    {
        bool result = true;
        for (int i = 0; i < 4; i++)
        {
            ulong bodySteamID = level.customCharacterTextures[i].bodySteamID;
            bool flag = false;
            if (bodySteamID > 0UL && !JALVIRIOSteamUGC.IsSubscribedMusicPackUsable(bodySteamID, true, out flag))
            {
                result = false;
            }
        }
        return result;
    }
}
