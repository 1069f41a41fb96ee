/*
 * Editor-side operations on level objects: saving a selection as a prefab and loading one at the
 * cursor, adding rooms, platforms, logic zones and stairs, deleting them, grouping props and
 * tracking the current selection. The serialized level in ugcLevel holds lists such as roomStates,
 * platformStates, zoneStates, stairs, props, weapons and characters, and the scene lists (rooms,
 * platforms, zones, stairs, proxyProps, proxyWeapons, proxyCharacters, proxyPlayers) are read and
 * removed at the same index as their data entries. Most edits change ugcLevel first, then
 * optionally record an undo state, then call a Recreate method to rebuild the scene objects from
 * the data. RecordState runs the other way, copying proxy transforms back into the data before
 * recording. LateUpdate does per-frame upkeep: it flushes pending state records, resets the
 * cursor, scales the connection selector spheres and releases unused materials.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Pathfinding;
using Pathfinding.Serialization;
using Rewired;
using RTEditor;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class LevelEditor : MonoBehaviour
{
   /// <summary>
   /// Stores the current selection as a named prefab. On success the prefab file list is rescanned
   /// and the props options are reshown, so the new prefab can be picked right away.
   /// </summary>
   public void SaveSelectionAsPrefab(string prefabName)
    {
       // The size check below counts this derived parent list, not the raw selection.
       List<GameObject> selectedProps =
           GameObjectExtensions.GetParentsFromObjectCollection(MonoSingletonBase<EditorObjectSelection>.Instance
               .SelectedGameObjects);
       // Accepts 1 to 4999 entries, because 5000 fails the strict less-than test. An empty
       // selection shows the same error.
       if (selectedProps.Count > 0 && selectedProps.Count < 5000)
       {
           //Create and save prefab
           if (LevelEditorPrefab.CreateAndSave(prefabName, ugcLevel, selectedProps))
           {
               Debug.Log($"Created prefab {prefabName}");
               FindAllPrefabFiles();
               ShowPropsOptions(true);
           }
           else
           {
               Debug.Log($"Failed to create prefab {prefabName}");
           }
       }
       else
       {
           LevelEditorUI.ErrorText($"Must have 1 to 5000 props selected to create a Prefab");
       }
    }

   /// <summary>
   /// Spawns a saved prefab where the mouse ray hits scene geometry. A failed load is logged and
   /// also shown to the user as an error.
   /// </summary>
   public void LoadPrefab(string prefabName)
   {
       // Fallback position used when the ray hits nothing, placing the prefab far below the play
       // area.
       Vector3 position = new Vector3(0.0f, -100000.0f, 0.0f);
       RaycastHit hitInfo;
       if(Physics.Raycast(isoCamera.isoCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, float.PositiveInfinity))
       {
           position = hitInfo.point;
       }
       
       if (LevelEditorPrefab.Load(ugcLevel, prefabName, position))
       {
           Debug.Log($"Loaded prefab {prefabName}");
       }
       else
       {
           Debug.Log($"Failed to load prefab {prefabName}");
           LevelEditorUI.ErrorText($"Failed to load prefab {prefabName}");
       }
   }
   
    /// <summary>
    /// Runs after every Update, so state changes and cursor requests made during the frame are
    /// already in place when it acts.
    /// </summary>
    void LateUpdate()
    {
        // Recording is deferred to this point, so several changes flagged in one frame give one
        // recorded state.
        if (ugcLevel.hasHadStateChange)
        {
            ugcLevel.DoRecordState();
        }
        
        // If no code called the cursor change during this frame, the counter equals last frame's
        // value and the cursor goes back to Normal. For example, a count of 5 on both frames
        // resets it, while 6 after 5 leaves the requested cursor in place.
        if (cursorChangedCount == LevelEditorUI.CursorModeChangedCallCount)
        {
            LevelEditorUI.SetCursor(LevelEditorUI.CursorType.Normal);
        }

        // Store the count so that next frame can tell whether anything changed the cursor in
        // between.
        cursorChangedCount = LevelEditorUI.CursorModeChangedCallCount;
        
        // Selector spheres shrink as the camera comes close, so nearby connection targets don't
        // block the view.
        if (propSelectorsCreated)
        {
            Vector3 normal = new Vector3(0.1f, 0.1f, 0.1f);
            Vector3 big = new Vector3(1.0f, 1.0f, 1.0f);
            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                Vector3 cameraPosition = mainCamera.transform.position;
                int selectorCount = propSelectors.Count;
                for (int i = 0; i < selectorCount; ++i)
                {
                    SphereCollider selector = propSelectors[i].collider;
                    if (selector != null)
                    {
                        Transform selectorTransform = selector.transform;

                        float sqrMagnitude = Vector3.SqrMagnitude(cameraPosition - selectorTransform.position);
                        // Only selectors within 10 units (squared distance under 100) are
                        // rescaled; those farther away keep whatever scale they had last.
                        if (sqrMagnitude < 100)
                        {
                            float magnitude = Mathf.Sqrt(sqrMagnitude);
                            // Maps distance 0.5 to 10 onto scale 0.1 to 1.0. InverseLerp clamps,
                            // so anything closer than 0.5 stays at 0.1. At 5.25 units t is 0.5,
                            // giving a scale of 0.55 on each axis.
                            selectorTransform.localScale = Vector3.Lerp(normal, big, Mathf.InverseLerp(0.5f, 10.0f, magnitude));
                        }
                    }
                }
            }
        }
        // Releases materials only when the resource manager has flagged that some need it.
        if(PTTRResourceManager.MaterialsRequireRelease) {
            PTTRResourceManager.ReleaseUnusedMaterials();
        }
    }
    
    /// <summary>
    /// Renames the level only if every character is found in ValidLevelNameChars. An empty name
    /// passes, because the loop never runs. The return value tells the caller whether the rename
    /// was applied.
    /// </summary>
    public bool ChangeLevelName(string newName)
    {
        //don't let them use weird characters in the name. One possibly source of crashes
         bool newNameValid = true;
         for (int i = 0; i < newName.Length; ++i)
         {
             if (ValidLevelNameChars.IndexOf(newName[i]) < 0)
             {
                 newNameValid = false;
                 break;
             }
         }

         if (newNameValid)
         {
             ugcLevel.levelName = newName;
             UnsavedChanges = true;
             // Uniqueness stays at Checking until LevelCheckResult runs. When Steam is not
             // initialized no query is sent, so it is never resolved here.
             CurrentNameUniqueness = NameCheckResult.Checking;

             if (SteamManager.Initialized)
             {
                 JALVIRIOSteamUGC.IsLevelNameAvailable(newName, LevelCheckResult);
             }
         }
         
         return newNameValid;
    }
    
    /// <summary>
    /// Callback for the name query. Uniqueness is judged only from the match count; the success
    /// flag is not read, so a failed query that reports zero matches counts as Unique.
    /// </summary>
    public void LevelCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
    {
        CurrentNameUniqueness = result.totalMatchingResults == 0 ? NameCheckResult.Unique : NameCheckResult.NotUnique;
    }
    
    /// <summary>
    /// Places a selector sphere on the selected prop as a marker. ClearPropSelectors destroys it.
    /// </summary>
    void CreateSelectedPropGizmos()
    {
        if (HasSelectedProp())
        {
            selectedPropGizmo = UnityEngine.Object.Instantiate(enemySelector).GetComponent<SphereCollider>();
            selectedPropGizmo.transform.position = selectedProp.position;
        }
    }
    
    /// <summary>
    /// Rebuilds the clickable selector spheres used to make logic connections. When connectStarts
    /// is true, spheres go on props that can start a connection of any kind. Otherwise they go on
    /// props that can be connected to, plus characters. If fromProxy is given, targets are limited
    /// to the kinds that source can connect to.
    /// </summary>
    void CreatePropSelectors(bool connectStarts = false, LevelEditorProxy fromProxy = null)
    {
        // Old spheres are destroyed first, so repeated calls don't pile up duplicates.
        ClearPropSelectors();

        propSelectorsCreated = true;
        
        for (int i = 0; i < proxyProps.Count; ++i)
        {
            LevelEditorProxy proxy = proxyProps[i].GetComponent<LevelEditorProxy>();
            if (!HasSelectedProp() || (proxy.id != selectedProp.id))//don't list the currently selected prop
            {
                if ((connectStarts && (proxy.canConnectToCharacters || proxy.canConnectToDoors || proxy.canConnectToProps || proxy.canConnectToSpawners || proxy.canConnectToWaypoints || proxy.canConnectToPlatforms)) || (!connectStarts && proxy.canBeConnectedTo))
                {
                    // With no source, every candidate passes. Otherwise, non-waypoint props and
                    // weapons need canConnectToProps, waypoints need canConnectToWaypoints, and
                    // waypoint followers need canConnectToWaypointFollowers on the source.
                    if ((fromProxy == null) || 
                        ((proxy.isProp || proxy.isWeapon) && (!proxy.isWaypoint && fromProxy.canConnectToProps)) || (proxy.isWaypoint && fromProxy.canConnectToWaypoints) || (proxy.isWaypointFollower && fromProxy.canConnectToWaypointFollowers))
                    {
                        SphereCollider newobj = UnityEngine.Object.Instantiate(propSelector).GetComponent<SphereCollider>();
                        newobj.transform.position = proxy.transform.position;
                        // Prop selectors carry the object id in the fourth id slot and -1 in the
                        // other slots. Character selectors below use the third slot instead.
                        propSelectors.Add(new PropSelector(newobj, -1, -1, proxy.levelEditorObject.id, -1));
                    }
                }
            }
        }

        // Characters are only ever targets, so no character spheres are made when picking
        // connection starts.
        if (!connectStarts)
        {
            if ((fromProxy == null) || fromProxy.canConnectToCharacters) 
            {
                for (int i = 0; i < proxyCharacters.Count; ++i)
                {
                    SphereCollider newobj = UnityEngine.Object.Instantiate(enemySelector).GetComponent<SphereCollider>();
                    // Raised 0.75 units so the sphere sits on the body rather than at the
                    // character's feet.
                    newobj.transform.position = proxyCharacters[i].transform.position + new Vector3(0, 0.75f, 0);
                    // Reads the id from ugcLevel.characters at the proxy's index, which relies on
                    // both lists being in the same order.
                    propSelectors.Add(new PropSelector(newobj, -1, ugcLevel.characters[i].id, -1, -1));
                }
            }
        }
    }
    
    /// <summary>
    /// Destroys every selector sphere and the selected-prop marker, and clears the flag that
    /// LateUpdate checks before scaling selectors.
    /// </summary>
    public void ClearPropSelectors()
    {
        propSelectorsCreated = false;

        if (propSelectors != null)
        {
            for (int i = 0; i < propSelectors.Count; ++i)
            {
                UnityEngine.Object.Destroy(propSelectors[i].collider.gameObject);
            }
            propSelectors.Clear();
        }

        if (selectedPropGizmo)
        {
            UnityEngine.Object.Destroy(selectedPropGizmo.gameObject);
        }
    }

    /// <summary>
    /// Adds an axis-aligned rectangular room from a dragged box. It does nothing if the level
    /// already has 250 rooms, if the box overlaps an existing room, or if no free room id is left;
    /// only the first case reports an error.
    /// </summary>
    public void AddRoom(Vector3 min, Vector3 max, float height, bool recordState = true)
    {
        if(ugcLevel.roomStates.Count < 250)
        {
            // Floor height is clamped to -50..50, and values within 0.001 of zero snap to exactly
            // 0. For example, min.y = -70 with height 4 gives a floor of -50 and a top of -46.
            if(min.y < -50f) {
                min.y = -50f;
            } else if (min.y > 50f) {
                min.y = 50f;
            } else if (Mathf.Abs(min.y) < 0.001f) {
                min.y = 0;
            }
            max.y = min.y + height;
            //prevent adding rooms if it intersects with an existing room - otherwise there'll be a bazillion connections and massive slowness in the game (verified that that's a thing)
            if (!DoesBoxIntersectARoom(min, max, true))
            {
                bool idFound;
                byte newRoomID = ugcLevel.GetNewRoomID(out idFound);
                if (idFound)
                {
                    UGCLevel.RoomState state = new UGCLevel.RoomState();
                    state.roomID = newRoomID;
                    state.roomInfo.doBackfacesOnCeiling = false;
                    state.roomInfo.yPosition = min.y;
                    state.roomInfo.wallHeight = height;
                    state.ceilingMaterial = 7;
                    state.floorMaterial = 3;
                    state.wallMaterials[0] = 0;
                    // Four corners in XZ, in the order (min,min), (max,min), (max,max), (min,max).
                    // The four wall connections below give each wall one entry.
                    state.corners.Add(new UGCLevel.UGCVector2(min.x, min.z));
                    state.corners.Add(new UGCLevel.UGCVector2(max.x, min.z));
                    state.corners.Add(new UGCLevel.UGCVector2(max.x, max.z));
                    state.corners.Add(new UGCLevel.UGCVector2(min.x, max.z));
                    state.wallConnections.Add(new UGCLevel.WallConnection());
                    state.wallConnections.Add(new UGCLevel.WallConnection());
                    state.wallConnections.Add(new UGCLevel.WallConnection());
                    state.wallConnections.Add(new UGCLevel.WallConnection());
                    ugcLevel.roomStates.Add(state);
                    // Callers that add several rooms in a row can pass false and record once at
                    // the end.
                    if (recordState)
                    {
                        ugcLevel.RecordState();
                    }
                    // The room's scene object is built by this rebuild from roomStates; nothing is
                    // instantiated directly here.
                    RecreateRooms(true);
                }
            }
        } else {
            Debug.LogError("Reached room limit for level");
            LevelEditorUI.ErrorText("Reached room limit for level");
        }
    }

    /// <summary>
    /// Adds a rectangular platform from a dragged box, limited to 250 per level. Unlike rooms,
    /// platforms may overlap anything, and no wall connections are created. Running out of ids does
    /// nothing, without an error.
    /// </summary>
    public void AddPlatform(Vector3 min, Vector3 max, float height, bool recordState = true)
    {
        if(ugcLevel.platformStates.Count < 250) {
            bool idFound;
            byte newPlatformID = ugcLevel.GetNewPlatformID(out idFound);
            if (idFound)
            {        
                // Same floor clamp as rooms: -50..50, with near-zero values snapped to 0.
                if(min.y < -50f) {
                    min.y = -50f;
                } else if (min.y > 50f) {
                    min.y = 50f;
                } else if (Mathf.Abs(min.y) < 0.001f) {
                    min.y = 0;
                }
                max.y = min.y + height;
                UGCLevel.PlatformState state = new UGCLevel.PlatformState();
                state.platformID = newPlatformID;
                state.roomInfo.yPosition = min.y;
                state.roomInfo.wallHeight = height;
                state.ceilingMaterial = 4;
                state.floorMaterial = 4;
                state.wallMaterials[0] = 4;
                state.corners.Add(new UGCLevel.UGCVector2(min.x, min.z));
                state.corners.Add(new UGCLevel.UGCVector2(max.x, min.z));
                state.corners.Add(new UGCLevel.UGCVector2(max.x, max.z));
                state.corners.Add(new UGCLevel.UGCVector2(min.x, max.z));
                ugcLevel.platformStates.Add(state);
                if(recordState) {
                    ugcLevel.RecordState();
                }
                RecreatePlatforms();
            }
        } else {
            Debug.LogError("Reached platform limit for level");
            LevelEditorUI.ErrorText("Reached platform limit for level");
        }
    }

    /// <summary>
    /// Adds a rectangular logic zone, limited to 250 per level, with the same height clamp and
    /// corner order as rooms. No materials are set. If no id is free, nothing happens.
    /// </summary>
    public void AddZone(Vector3 min, Vector3 max, float height, bool recordState = true)
    {
        if(ugcLevel.zoneStates.Count < 250) {
            bool idFound;
            byte newZoneID = ugcLevel.GetNewZoneID(out idFound);
            if (idFound)
            {
                if(min.y < -50f) {
                    min.y = -50f;
                } else if (min.y > 50f) {
                    min.y = 50f;
                } else if (Mathf.Abs(min.y) < 0.001f) {
                    min.y = 0;
                }
                max.y = min.y + height;
                UGCLevel.ZoneState state = new UGCLevel.ZoneState();
                state.zoneID = newZoneID;
                state.roomInfo.yPosition = min.y;
                state.roomInfo.wallHeight = height;
                state.corners.Add(new UGCLevel.UGCVector2(min.x, min.z));
                state.corners.Add(new UGCLevel.UGCVector2(max.x, min.z));
                state.corners.Add(new UGCLevel.UGCVector2(max.x, max.z));
                state.corners.Add(new UGCLevel.UGCVector2(min.x, max.z));
                ugcLevel.zoneStates.Add(state);
                if(recordState) {
                    ugcLevel.RecordState();
                }
                RecreateZones();
            }
        } else {
            Debug.LogError("Reached logic zone limit for level");
            LevelEditorUI.ErrorText("Reached logic zone limit for level");
        }
    }

    /// <summary>
    /// Adds a stairs piece at a world position with the given size. It returns false, with the
    /// limit error, both when 250 stairs already exist and when no free id is left.
    /// </summary>
    public bool AddStairs(Vector3 position, bool recordState = true, float width = 3f, float height = 3f, float depth = 5f)
    {
        if(ugcLevel.stairs.Count < 250) {
            bool idFound;
            byte newStairsID = ugcLevel.GetNewStairsID(out idFound);
            if (idFound)
            {
                UGCLevel.StairsInfo stairs = new UGCLevel.StairsInfo();
                stairs.stairsID = newStairsID;
                stairs.depth = depth;
                stairs.height = height;
                stairs.width = width;
                stairs.position = position;
                ugcLevel.stairs.Add(stairs);
                if(recordState) {
                    ugcLevel.RecordState();
                }
                RecreateStairs();
                return true;
            }
        }

        Debug.LogError("Reached stairs limit for level");
        LevelEditorUI.ErrorText("Reached stairs limit for level");
        return false;
    }

    /// <summary>
    /// Copies every proxy's position and rotation back into the matching ugcLevel entry by index,
    /// then records an undo state. Entry i of each data list must belong to proxy i.
    /// </summary>
    public void RecordState()
    {
        for(int i = 0; i < proxyWeapons.Count; ++i)
        {
            ugcLevel.weapons[i].position = proxyWeapons[i].transform.position;
            ugcLevel.weapons[i].rotation = proxyWeapons[i].transform.rotation;
        }
        
        for(int i = 0; i < proxyProps.Count; ++i)
        {
            ugcLevel.props[i].position = proxyProps[i].transform.position;
            ugcLevel.props[i].rotation = proxyProps[i].transform.rotation;
            
            Transform propTransform = proxyProps[i].transform;
            LevelEditorProxy proxy = proxyProps[i].GetComponent<LevelEditorProxy>();
            // For a scalable prop whose root scale differs from 1 on any axis by more than 0.0001,
            // the scale is written into the prop data and moved onto scaleTransform, and the root
            // goes back to one. The next scaling gesture on the root then starts from unit scale.
            if(proxy.canScale)
            {
                Vector3 scale = propTransform.localScale;
                if(PrideTor.Difference(scale.x, 1) > 0.0001f || PrideTor.Difference(scale.y, 1) > 0.0001f || PrideTor.Difference(scale.z, 1) > 0.0001f)
                {
                    SetPropScale(ugcLevel.props[i], scale);
                    proxy.scaleTransform.localScale = scale;
                    propTransform.localScale = Vector3.one;
                }
            }
        }

        for(int i = 0; i < stairs.Count; ++i)
        {
            ugcLevel.stairs[i].position = stairs[i].transform.position;
            ugcLevel.stairs[i].rotation = stairs[i].transform.rotation;
        }

        for(int i = 0; i < proxyCharacters.Count; ++i)
        {
            ugcLevel.characters[i].position = proxyCharacters[i].transform.position;
            ugcLevel.characters[i].rotation = proxyCharacters[i].transform.rotation;
        }

        for(int i = 0; i < proxyPlayers.Count; ++i)
        {
            ugcLevel.playerSpawns[i].position = proxyPlayers[i].transform.position;
            ugcLevel.playerSpawns[i].rotation = proxyPlayers[i].transform.rotation;
        }        
            
        // The level's own record is taken only after all transforms are copied in, so the recorded
        // state matches the scene.
        ugcLevel.RecordState();
        // Path lines are recomputed because moved objects may have changed the connections they
        // draw.
        FindPathLines();
        RuntimeEditorApplication.RequiresUpdate = true;
    }

    /// <summary>
    /// Switches between free and isometric camera. Free mode enables the gizmo editor camera with
    /// perspective projection, and Iso mode uses orthographic projection. Requesting the current
    /// mode changes nothing.
    /// </summary>
    public void ChangeCamMode(CamMode newMode)
    {
        if (newMode != camMode)
        {
            camMode = newMode;
            gizmosEditorCamera.enabled = camMode == CamMode.Free;
            isoCamera.isoCamera.orthographic = camMode == CamMode.Iso;
            if(camMode == CamMode.Free) {
                // Entering free mode clears the iso camera's local offset and rotation, so it
                // starts aligned with its parent.
                isoCamera.isoCamera.transform.localPosition = new Vector3();
                isoCamera.isoCamera.transform.localRotation = Quaternion.identity;
            }

            // Setting Toggle.isOn raises its value-changed event. camMode is already updated, so a
            // call coming back from that event stops at the guard above.
            LevelEditorUI.Instance.changeCameraMode.isOn = newMode == CamMode.Iso;
        }
    }

    /// <summary>
    /// Rebuilds the selection state from the editor's selected objects and decides which property
    /// panels to show. The previous prop and its material index are captured first, because the
    /// rebuild overwrites selectedProp.
    /// </summary>
    public void ObjectSelectionChanged()
    {
        LevelEditorProp oldProp = selectedProp;
        bool hasMaterial = DoesPropHaveMaterial();
        int oldIndex = 0;

        if (hasMaterial)
        {
            oldIndex = selectedProp.objectIndex;
        }

        bool recordState = false;

        // In other modes the selection lists, counts and multiple-selection flags are left
        // untouched.
        if(CurrentMainMode == EditMode.Characters || CurrentMainMode == EditMode.Props)
        {
            List<GameObject> selectedObjects = GameObjectExtensions.GetParentsFromObjectCollection(editorObjectSelection.SelectedGameObjects);
            int selectedPropCount = 0;
            int selectedWeaponCount = 0;
            int selectedCharacterCount = 0;

            selectedCharacters.Clear();
            selectedProps.Clear();
            selectedWeapons.Clear();

            multipleCharacters = false;
            multipleProps = false;
            multipleWeapons = false;

            for (int i = 0; i < selectedObjects.Count; ++i)
            {
                LevelEditorProxy proxy = selectedObjects[i].GetComponent<LevelEditorProxy>();
                if (proxy.isWeapon)
                {
                    // Selecting a child part selects its parent weapon. The Contains check means a
                    // group with several selected parts counts once.
                    if (proxy.levelEditorObject.isChild)
                    {
                        selectedWeapon = GetWeaponFromID(ugcLevel, proxy.levelEditorObject.parentID);
                    }
                    else
                    {
                        selectedWeapon = proxy.levelEditorObject as LevelEditorWeapon;
                    }

                    if (!selectedWeapons.Contains(selectedWeapon))
                    {
                        ++selectedWeaponCount;
                        selectedWeapons.Add(selectedWeapon);
                    }
                }
                else if (proxy.isProp)
                {
                    // Same parent resolution and de-duplication for props, so clicking two parts
                    // of one group counts as one prop.
                    if (proxy.levelEditorObject.isChild)
                    {
                        selectedProp = GetPropFromID(ugcLevel, proxy.levelEditorObject.parentID);
                    }
                    else
                    {
                        selectedProp = proxy.levelEditorObject as LevelEditorProp;
                    }
                    
                    if (!selectedProps.Contains(selectedProp))
                    {
                        ++selectedPropCount;
                        selectedProps.Add(selectedProp);
                    }
                }
                else if (proxy.isCharacter)
                {
                    // Characters are not de-duplicated; each selected object adds to the count.
                    selectedCharacter = GetCharacterObjectFromID((byte) proxy.id);
                    ++selectedCharacterCount;
                    selectedCharacters.Add(selectedCharacter);
                }
            }

            // A single weapon is kept only when it is the only weapon and no props are selected.
            // One weapon plus any prop counts as a multi-selection.
            if (selectedWeaponCount > 1 || (selectedWeaponCount == 1 && selectedPropCount >= 1))
            {
                multipleWeapons = true;
                selectedWeapon = null;
            }
            else
            {
                if (selectedWeaponCount == 0 || selectedPropCount > 0)
                {
                    selectedWeapon = null;
                }
            }
                
            // The prop rules mirror the weapon ones. For example, one weapon and one prop set both
            // multiple flags and clear both single selections.
            if (selectedPropCount > 1 || (selectedWeaponCount >= 1 && selectedPropCount == 1))
            {
                multipleProps = true;
                selectedProp = null;
            }
            else if (selectedPropCount == 0 || selectedWeaponCount > 0)
            {
                selectedProp = null;
            }
            else if (selectedProp != null)
            {
                //if it's only one prop, and alt is down, then it's a parenting operation!
                if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    // Alt parenting needs a different, previously selected prop, neither prop may
                    // already be a child, and both proxies must allow parenting.
                    if (oldProp != null)
                    {
                        if (oldProp != selectedProp && !oldProp.isChild && !selectedProp.isChild)
                        {
                            LevelEditorProxy childProxy = GetPropProxyFromID(selectedProp.id);
                            LevelEditorProxy parentProxy = GetPropProxyFromID(oldProp.id);

                            if (childProxy && childProxy.canBeParented && parentProxy && parentProxy.canBeParented)
                            {
                                // Passes the previously selected prop first and the newly clicked
                                // one second, the same argument order GroupSelected uses for child
                                // and then parent.
                                ugcLevel.SetChildParentRelationship(oldProp, selectedProp);
                                RecordState();
                                recordState = true;
                            }
                        }
                    }
                }
            }

            // With several characters selected, entries 0 and 2 of the rotation gizmo's showAxes
            // are hidden.
            if (selectedCharacterCount > 1)
            {
                multipleCharacters = true;
                selectedCharacter = null;
                Instance.rotationGizmo.showAxes[0] = false;
                Instance.rotationGizmo.showAxes[2] = false;
            }
            else if (selectedCharacterCount == 0)
            {
                selectedCharacter = null;
            }
            else // one character is selected
            {
                // Of single characters, only those with these two enemy type indices get the two
                // extra rotation axes; every other single character gets them hidden.
                if (selectedCharacter != null &&
                    // ST_NET_CultistCaster
                    (selectedCharacter.enemyTypeIndex == 8 || 
                    // ST_NET_CultistShooter
                    selectedCharacter.enemyTypeIndex == 10))
                {
                    Instance.rotationGizmo.showAxes[0] = true;
                    Instance.rotationGizmo.showAxes[2] = true;
                }
                else
                {
                    Instance.rotationGizmo.showAxes[0] = false;
                    Instance.rotationGizmo.showAxes[2] = false;
                }
            }

            // The panels refresh from the single-selection references fixed above, so these calls
            // must come after the resolution steps.
            if (HasSelectedWeapon())
            {
                LevelEditorUI.Instance.UpdateWeaponProperties();
            }
            else if (multipleWeapons && !multipleProps)
            {
                LevelEditorUI.Instance.UpdateMultiWeaponProperties();
            }

            if (HasSelectedProp())
            {
                LevelEditorUI.Instance.UpdatePropProperties();
            }
            else if (multipleProps)
            {
                LevelEditorUI.Instance.UpdateMultiPropProperties();
            }

            if (selectedCharacter)
            {
                // Weapon and shield options are offered according to whether the character's
                // Weapon and Shield values are above zero.
                ShowWeaponsForCharacterOptions(selectedCharacter.character.Weapon > 0, selectedCharacter.character.Shield > 0);
                LevelEditorUI.Instance.UpdateCharacterProperties();
            }
            else if (multipleCharacters)
            {
                LevelEditorUI.Instance.UpdateMultiCharacterProperties();
                LevelEditorUI.Instance.selectorWindow.Hide();
            }
            else if (CurrentMainMode == EditMode.Characters)
            {
                LevelEditorUI.Instance.selectorWindow.Hide();
            }
        }

        //if props now have an arbitrary material, un-highlight the appropriate button
        if (hasMaterial && !DoesPropHaveMaterial() && CurrentMainMode == EditMode.Props)
        {
            // Reopens the material selector category with the previous material index selected,
            // without applying it.
            ShowPropsOptions(false);
            LevelEditorUI.Instance.selectorWindow.SetCategory(1, 9);
            LevelEditorUI.Instance.selectorWindow.Select(oldIndex, false);
        }

        //cleanup! Do this after updating the UI, because the UI might need prop info
        if (recordState)
        {
            RecreateObjects(false);
        }
    }
    
    /// <summary>
    /// Removes all children from the selected prop and from every other selected prop, then records
    /// and rebuilds. selectedProp is skipped in the loop so it is not cleared twice.
    /// </summary>
    public void UngroupSelected()
    {
        // Put the select object first for easier remove
        if (selectedProp != null)
        {
            ugcLevel.ClearChildrenFromParent(selectedProp.id);
        }
        
        for (int i = 0; i < selectedProps.Count; i++)
        {
            if (selectedProps[i] != selectedProp)
            {
                ugcLevel.ClearChildrenFromParent(selectedProps[i].id);
            }
        }
        
        RecordState();
        RecreateObjects(false);
    }

    /// <summary>
    /// Groups a multi-prop selection under one parent. A prop that is already a parent wins, and
    /// the search stops there. Otherwise the first prop whose proxy allows parenting is used. For
    /// example, [A parentable, B already a parent] gives B.
    /// </summary>
    public void GroupSelected()
    {
        bool recordState = false;

        if (multipleProps)
        {
            LevelEditorObject parent = null;
            //multiple props selected: look for objects that should be parented
            for (int i = 0; i < selectedProps.Count; ++i)
            {
                LevelEditorProp child = selectedProps[i];
                if(child != null)
                {
                    if (child.isParent)
                    {
                        //use the first parent found as our parent
                        parent = child;
                        break;
                    }
                    if(parent == null)
                    {
                        LevelEditorProxy proxy = child.gameObject.GetComponent<LevelEditorProxy>();
                        if (proxy && proxy.canBeParented)
                        {
                            parent = child;
                        }
                    }
                }
            }

            if(parent != null) {
                for (int i = 0; i < selectedProps.Count; ++i)
                {
                    LevelEditorProp child = selectedProps[i];
                    if(child != null && child != parent)
                    {
                        LevelEditorProxy childProxy = child.gameObject.GetComponent<LevelEditorProxy>();
                        if (childProxy && childProxy.canBeParented)
                        {
                            // The returned object becomes the parent for the remaining children,
                            // so later props attach to whatever the relationship call returned.
                            parent = ugcLevel.SetChildParentRelationship(child, parent);
                            recordState = true;
                        }
                    }
                }
            }
        }

        if (recordState)
        {
            // The selection is dropped before the rebuild, so it holds none of the objects that
            // RecreateObjects replaces.
            MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();
            RecordState();
            RecreateObjects(false);
        }
    }

    /// <summary>
    /// Refreshes one property panel after a move, picking the first match in this order: single
    /// prop, weapon, platform, stairs, zone, character, then the multi-selection panels. In Logic
    /// mode a single prop uses the logic panel.
    /// </summary>
    public void SelectedObjectsMoved()
    {
        if (HasSelectedProp())
        {
            if (CurrentMainMode == EditMode.Logic)
            {
                LevelEditorUI.Instance.UpdateLogicPropProperties();
            }
            else
            {
                LevelEditorUI.Instance.UpdatePropProperties();
            }
        }
        else if (HasSelectedWeapon())
        {
            LevelEditorUI.Instance.UpdateWeaponProperties();
        }
        else if (selectedPlatform != null)
        {
            LevelEditorUI.Instance.UpdatePlatformProperties();
        }
        else if (selectedStairs != null)
        {
            LevelEditorUI.Instance.UpdateStairsProperties();
        }
        else if (selectedZone != null)
        {
            LevelEditorUI.Instance.UpdateZoneProperties();
        }
        else if (selectedCharacter != null)
        {
            LevelEditorUI.Instance.UpdateCharacterProperties();
        }
        else if (multipleCharacters)
        {
            LevelEditorUI.Instance.UpdateMultiCharacterProperties();
        }
        else if (multipleProps)
        {
            LevelEditorUI.Instance.UpdateMultiPropProperties();
        }
        else if (multipleWeapons)
        {
            LevelEditorUI.Instance.UpdateMultiWeaponProperties();
        }
    }

    /// <summary>
    /// Linear search of the character proxies by characterId. It returns null on a miss.
    /// </summary>
    public LevelEditorCharacter GetCharacterObjectFromID(byte id)
    {
        int numCharacters = proxyCharacters.Count;
        for(int i = 0; i < numCharacters; ++i)
        {
            LevelEditorCharacter levelEditorCharacter = proxyCharacters[i].GetComponent<LevelEditorCharacter>();
            if(levelEditorCharacter.characterId == id)
            {
                return levelEditorCharacter;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search of the prop proxies by proxy id. It returns null on a miss.
    /// </summary>
    public LevelEditorProxy GetPropProxyFromID(ushort id)
    {
        int numProps = proxyProps.Count;
        for(int i = 0; i < numProps; ++i)
        {
            LevelEditorProxy proxy = proxyProps[i].GetComponent<LevelEditorProxy>();
            if(proxy.id == id)
            {
                return proxy;
            }
        }
        return null;
    }

    public LevelEditorProxy GetWeaponProxyFromID(ushort id)
    {
        int numWeapons = proxyWeapons.Count;
        for(int i = 0; i < numWeapons; ++i)
        {
            LevelEditorProxy proxy = proxyWeapons[i].GetComponent<LevelEditorProxy>();
            if(proxy.id == id)
            {
                return proxy;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike the static overload, a match here also assigns selectedProp. On a miss, selectedProp
    /// is left unchanged.
    /// </summary>
    public LevelEditorProp GetPropFromID(ushort id)
    {
        int numProps = proxyProps.Count;
        for(int i = 0; i < numProps; ++i)
        {
            LevelEditorProxy proxy = proxyProps[i].GetComponent<LevelEditorProxy>();
            if(proxy.id == id)
            {
                selectedProp = proxy.levelEditorObject as LevelEditorProp;
                return selectedProp;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Props are searched before weapons, so if a prop and a weapon share an id, the prop is
    /// returned. Weapons free their ids through FreePropID, so both kinds draw on one id pool.
    /// </summary>
    public static LevelEditorObject GetPropOrWeaponFromID(UGCLevel ugcLevel, ushort id)
    {
        int count = ugcLevel.props.Count;
        for(int i = 0; i < count; ++i)
        {
            if(ugcLevel.props[i].id == id)
            {
                return ugcLevel.props[i];
            }
        }

        count = ugcLevel.weapons.Count;
        for(int i = 0; i < count; ++i)
        {
            if(ugcLevel.weapons[i].id == id)
            {
                return ugcLevel.weapons[i];
            }
        }
        
        return null;
    }

    public static LevelEditorProp GetPropFromID(UGCLevel ugcLevel, ushort id)
    {
        int count = ugcLevel.props.Count;
        for(int i = 0; i < count; ++i)
        {
            if(ugcLevel.props[i].id == id)
            {
                return ugcLevel.props[i];
            }
        }
        
        return null;
    }

    public static LevelEditorWeapon GetWeaponFromID(UGCLevel ugcLevel, ushort id)
    {
        int count = ugcLevel.weapons.Count;
        for(int i = 0; i < count; ++i)
        {
            if(ugcLevel.weapons[i].id == id)
            {
                return ugcLevel.weapons[i];
            }
        }
        
        return null;
    }

    /// <summary>
    /// Works without an editor instance by passing the lookup to LevelEditorPlay. Id 255 is treated
    /// as "no room" and returns null without a search.
    /// </summary>
    public static LevelEditorRoom GetRoomByID(byte id)
    {
        if (!Instance)
            return LevelEditorPlay.GetRoomByID(id);
        if(id < 255)
        {
            for(int i = 0; i < Instance.rooms.Count; ++i)
            {
                if(Instance.rooms[i].roomState.roomID == id)
                {
                    return Instance.rooms[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the room's index in rooms, which is also its index in ugcLevel.roomStates. It
    /// returns -1 for 255 or an unknown id.
    /// </summary>
    public int GetRoomIndexFromID(byte id)
    {
        if(id < 255)
        {
            for(int i = 0; i < rooms.Count; ++i)
            {
                if(rooms[i].roomState.roomID == id)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Id 255 means "no platform" and returns null, as with rooms.
    /// </summary>
    public LevelEditorPlatform GetPlatformByID(byte id)
    {
        if(id < 255)
        {
            for(int i = 0; i < platforms.Count; ++i)
            {
                if(platforms[i].platformState.platformID == id)
                {
                    return platforms[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// doorProp indexes the door proxy table, and empty slots create nothing. The spawned proxy is
    /// tracked in proxyDoors and placed in the doorway at wallCorner.
    /// </summary>
    public void CreateDoorProxy(byte doorProp, LevelEditorRoom room, int wallCorner)
    {
        if(doors.proxies[doorProp] != null)
        {
            GameObject newobj = Instantiate(doors.proxies[doorProp]);
            proxyDoors.Add(newobj);
            room.AlignGameObjectToDoorway(newobj.transform, wallCorner);
        }   
    }
    
    /// <summary>
    /// Deletes a room and its data. Neighbours are disconnected first, so no remaining room keeps a
    /// wall connection to the removed id.
    /// </summary>
    public void DeleteRoom(LevelEditorRoom room, bool doSave = true)
    {
        int numConnections = room.roomState.wallConnections.Count;
        for(int i = 0; i < numConnections; ++i)
        {
            // A negative otherRoomWallIndex marks a wall with no neighbour, so there is nothing to
            // disconnect.
            if(room.roomState.wallConnections[i].otherRoomWallIndex >= 0)
            {
                room.roomState.wallConnections[i].otherRoom.DisconnectFromRoom(room.roomState.roomID);
            }
        }
        for(int i = 0; i < rooms.Count; ++i)
        {
            if(rooms[i] == room)
            {
                // Removes the same index from the scene list and the data list, relying on their
                // order matching.
                rooms.RemoveAt(i);
                ugcLevel.roomStates.RemoveAt(i);
                break;
            }
        }
        UnityEngine.Object.Destroy(room.gameObject);
        // With doSave false, no undo state is recorded and the rooms are not rebuilt here.
        if(doSave)
        {
            ugcLevel.RecordState();
            RecreateRooms(true);
        }        
    }

    /// <summary>
    /// Clears the editor selection before the stairs object is destroyed, then removes the same
    /// index from the scene and data lists.
    /// </summary>
    public void DeleteStairs(LevelEditorStairs stair, bool doSave = true)
    {
        MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();
        
        for(int i = 0; i < stairs.Count; ++i)
        {
            if(stairs[i] == stair)
            {
                stairs.RemoveAt(i);
                ugcLevel.stairs.RemoveAt(i);
                break;
            }
        }

        UnityEngine.Object.Destroy(stair.gameObject);

        if(doSave)
        {
            ugcLevel.RecordState();
            RecreateStairs();
        }        
    }

    /// <summary>
    /// Removes the platform at the same index from the scene and data lists. Recording and the
    /// rebuild run only when doSave is true.
    /// </summary>
    public void DeletePlatform(LevelEditorPlatform platform, bool doSave = true)
    {
        for(int i = 0; i < platforms.Count; ++i)
        {
            if(platforms[i] == platform)
            {
                platforms.RemoveAt(i);
                ugcLevel.platformStates.RemoveAt(i);
                break;
            }
        }
        UnityEngine.Object.Destroy(platform.gameObject);
        if(doSave)
        {
            ugcLevel.RecordState();
            RecreatePlatforms();
        }
    }

    /// <summary>
    /// Zones use the platform component type. They are removed from zones and zoneStates at the
    /// same index.
    /// </summary>
    public void DeleteZone(LevelEditorPlatform zone, bool doSave = true)
    {
        for(int i = 0; i < zones.Count; ++i)
        {
            if(zones[i] == zone)
            {
                zones.RemoveAt(i);
                ugcLevel.zoneStates.RemoveAt(i);
                break;
            }
        }
        UnityEngine.Object.Destroy(zone.gameObject);
        if(doSave)
        {
            ugcLevel.RecordState();
            RecreateZones();
        }
    }

    /// <summary>
    /// Deletes a prop or weapon's data, removes its proxy from the tracking list and destroys the
    /// proxy object. A proxy that is neither only has its object destroyed.
    /// </summary>
    public void DeleteLevelObjectAndProxy(LevelEditorProxy proxy, bool doSave = true)
    {
        if (proxy.isProp)
        {
            if (proxy.isStaticNav)
            {
                // Deleting a static-nav prop changes the navigation geometry, so the recast graph
                // view is flagged for a refresh.
                VisualiseRecastGraph.RequireUpdate = true;
            }
            DeleteProp(proxy, proxy.levelEditorObject as LevelEditorProp, doSave);
            proxyProps.Remove(proxy.gameObject);
        }
        else if (proxy.isWeapon)
        {
            DeleteWeapon(proxy.levelEditorObject as LevelEditorWeapon, doSave);
            proxyWeapons.Remove(proxy.gameObject);
        }

        UnityEngine.Object.Destroy(proxy.gameObject);
    }

    /// <summary>
    /// Only character proxies are handled; any other proxy is left alone, not destroyed.
    /// </summary>
    public void DeleteCharacterAndProxy(LevelEditorProxy proxy, bool doSave = true)
    {
        if (proxy.isCharacter)
        {
            DeleteCharacter(proxy.id, doSave);
            proxyCharacters.Remove(proxy.gameObject);
            UnityEngine.Object.Destroy(proxy.gameObject);
        }
    }
    
    /// <summary>
    /// Finds the weapon by reference, returns its id to the shared prop id pool and removes it. If
    /// it is not found, nothing is removed, but doSave still records and rebuilds.
    /// </summary>
    public void DeleteWeapon(LevelEditorWeapon weapon, bool doSave = true)
    {
        MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();

        int count = ugcLevel.weapons.Count;
        for(int i = 0; i < count; ++i)
        {
            if(ugcLevel.weapons[i] == weapon)
            {
                ugcLevel.FreePropID(weapon.id);
                ugcLevel.weapons.RemoveAt(i);
                break;
            }
        }

        if(doSave)    
        {
            RecordState();
            RecreateObjects(false);
        }
    }
}
