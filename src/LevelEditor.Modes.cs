/*
 * Drives the level editor's mode switching and the per-object queries and edits used while a level
 * is built. SetupCustomAppearances turns the level's custom appearance slots into material groups
 * on EntityManager.customAppearances. RecreateCharacters then rebuilds character proxies on top of
 * those appearances and restores the selection by character id. SetMode is the central state
 * change: it clears selections, swaps proxy layers and gizmo settings, and opens the paint or prop
 * selector through ShowPaintOptions, which in turn uses GetMaterial-indexed paint sets. The prop,
 * room, music and selection helpers all read shared editor state such as selectedProp, rooms,
 * CurrentMainMode and currentMusicIndex.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using RTEditor;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class LevelEditor : MonoBehaviour
{
    /// <summary>
    /// Fills all 12 entries of EntityManager.customAppearances from the level's 12 slots. Each slot
    /// collects the head and body materials flagged in its appearance data, then picks one of four
    /// outcomes. With neither set, it copies the fallback appearance's heads and body refs. With
    /// only bodies, it uses the fallback heads with the custom bodies. With only heads, it uses the
    /// custom heads and takes the body from the fallback. With both, every custom head gets its own
    /// copy of the custom body list.
    /// </summary>
    public static void SetupCustomAppearances(UGCLevel level, bool requireAll = true)
    {
        for (int i = 0; i < 12; i++)
        {
            // A nonzero id names a subscribed texture pack; zero means the slot uses no pack and
            // is always treated as usable.
            ulong headSteamID = level.customCharacterTextures[i].headSteamID;
            bool isNotDownloaded = false;
            bool texturesUsable = true;
            List<Enemy.HeadMaterialGroup> headGroups = new List<Enemy.HeadMaterialGroup>();
            List<Enemy.BodyMaterialGroup> bodyGroups = new List<Enemy.BodyMaterialGroup>();
            // If the pack is not usable, no custom groups are collected, so the slot falls through
            // to the fallback-only branch below.
            if (headSteamID > 0 && !JALVIRIOSteamUGC.IsSubscribedTexturePackUsable(headSteamID, true, out isNotDownloaded))
            {
                texturesUsable = false;
            }
            if (texturesUsable)
            {
                // The two loops walk the 20 custom material indices as 4 rows of 5. For example, j
                // = 2 and k = 1 give index 11, and both head and body flags are tested for each
                // index.
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 5; k++)
                    {
                        int index = j * 5 + k;
                        if (level.customAppearanceData[i].IsHeadSet(index))
                        {
                            // A head group bundles the six expression materials that share one
                            // index in the EntityManager tables.
                            Enemy.HeadMaterialGroup headGroup = new Enemy.HeadMaterialGroup
                            {
                                face = EntityManager.customAppearancesHeadMaterials[index],
                                faceMad = EntityManager.customAppearancesAngryMaterials[index],
                                faceBlink = EntityManager.customAppearancesBlinkMaterials[index],
                                faceDead = EntityManager.customAppearancesDeadMaterials[index],
                                faceWince = EntityManager.customAppearancesWinceMaterials[index],
                                facePain = EntityManager.customAppearancesPainMaterials[index]
                            };
                            headGroups.Add(headGroup);
                        }
                        if (level.customAppearanceData[i].IsBodySet(index))
                        {
                            // BodyMaterialGroup starts from default and has fields assigned on it
                            // directly, so it is a value type. The copies placed in lists and
                            // arrays are independent.
                            Enemy.BodyMaterialGroup bodyGroup = default(Enemy.BodyMaterialGroup);
                            bodyGroup.voxelMaterial = EntityManager.customAppearancesBodyMaterials[index];
                            bodyGroup.nonVoxelMaterial = EntityManager.customAppearancesBodyNonVoxelMaterials[index];
                            bodyGroups.Add(bodyGroup);
                        }
                    }
                }
            }
            // The fallback appearance is looked up from the slot's stored fallback index. It
            // supplies whatever the custom data leaves unset.
            EnemyAppearance enemyAppearance = PTTRResourceManager.GetEnemyAppearance(EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)level.customAppearanceData[i].fallbackAppearance));
            Enemy.BodyMaterialGroup[] bodyMaterials = null;
            // bodyMaterials stays null when no custom body was flagged. The later branches rely on
            // that null or on the fallback list.
            if (bodyGroups.Count > 0)
            {
                bodyMaterials = bodyGroups.ToArray();
            }
            // No custom heads: the fallback heads are copied together with the custom bodies, or
            // with null when there are none.
            if (headGroups.Count == 0)
            {
                EntityManager.customAppearances[i].CopyHeadGroups(enemyAppearance.overrideHeadMaterial, bodyMaterials);
                // Neither heads nor bodies: the slot mirrors the fallback's body asset references
                // and is done.
                if (bodyGroups.Count == 0)
                {
                    EntityManager.customAppearances[i].overrideBodyMaterialRef = enemyAppearance.overrideBodyMaterialRef;
                    EntityManager.customAppearances[i].overrideBodyMaterialNonVoxelRef = enemyAppearance.overrideBodyMaterialNonVoxelRef;
                    continue;
                }
                // Custom bodies only: the appearance-wide body material and references are
                // cleared, leaving the bodies to the copied head groups.
                EntityManager.customAppearances[i].overrideBodyMaterial = null;
                EntityManager.customAppearances[i].overrideBodyMaterialNonVoxel = null;
                EntityManager.customAppearances[i].overrideBodyMaterialRef = new AssetReference();
                EntityManager.customAppearances[i].overrideBodyMaterialNonVoxelRef = new AssetReference();
                continue;
            }
            else if (bodyGroups.Count == 0)
            {
                // Heads only: this reads the fallback's first head group, so the fallback
                // appearance must have at least one head group.
                bodyMaterials = enemyAppearance.overrideHeadMaterial[0].randomBodyMaterials;
                if (bodyMaterials != null && bodyMaterials.Length > 0)
                {
                    // Each custom head gets an empty random-body list. The body instead comes from
                    // the first fallback random body, stored as asset references.
                    Enemy.HeadMaterialGroup[] fallbackBodyHeads = headGroups.ToArray();
                    for (int l = 0; l < fallbackBodyHeads.Length; l++)
                    {
                        fallbackBodyHeads[l].randomBodyMaterials = new Enemy.BodyMaterialGroup[0];
                    }
                    EntityManager.customAppearances[i].overrideHeadMaterial = fallbackBodyHeads;
                    // The Unity object bool test is false for a missing material. The reference is
                    // written only when no loaded material is already assigned, so an assigned
                    // material is left in place.
                    if (!EntityManager.customAppearances[i].overrideBodyMaterial)
                    {
                        EntityManager.customAppearances[i].overrideBodyMaterialRef = bodyMaterials[0].voxelMaterialRef;
                    }
                    if (!EntityManager.customAppearances[i].overrideBodyMaterialNonVoxel)
                    {
                        EntityManager.customAppearances[i].overrideBodyMaterialNonVoxelRef = bodyMaterials[0].nonVoxelMaterialRef;
                    }
                    continue;
                }
                // The fallback has no random bodies, so the heads get empty lists and the
                // fallback's own body references are used.
                Enemy.HeadMaterialGroup[] plainHeads = headGroups.ToArray();
                for (int n = 0; n < plainHeads.Length; n++)
                {
                    plainHeads[n].randomBodyMaterials = new Enemy.BodyMaterialGroup[0];
                }
                EntityManager.customAppearances[i].overrideHeadMaterial = plainHeads;
                EntityManager.customAppearances[i].overrideBodyMaterialRef = enemyAppearance.overrideBodyMaterialRef;
                EntityManager.customAppearances[i].overrideBodyMaterialNonVoxelRef = enemyAppearance.overrideBodyMaterialNonVoxelRef;
                continue;
            }
            // Both heads and bodies are set. For example, heads at indices 3 and 7 with a body at
            // index 2 give two heads, each with a one-element body list.
            Enemy.HeadMaterialGroup[] mixedHeads = headGroups.ToArray();
            for (int h = 0; h < mixedHeads.Length; h++)
            {
                // A fresh array is made for each head so that no two heads share one body array.
                mixedHeads[h].randomBodyMaterials = new Enemy.BodyMaterialGroup[bodyMaterials.Length];
                for (int m = 0; m < bodyMaterials.Length; m++)
                {
                    mixedHeads[h].randomBodyMaterials[m].nonVoxelMaterial = bodyMaterials[m].nonVoxelMaterial;
                    mixedHeads[h].randomBodyMaterials[m].voxelMaterial = bodyMaterials[m].voxelMaterial;
                    // The asset reference is copied only when the loaded material is missing, so a
                    // loaded material takes precedence over its reference.
                    if (!bodyMaterials[m].nonVoxelMaterial)
                    {
                        mixedHeads[h].randomBodyMaterials[m].nonVoxelMaterialRef = bodyMaterials[m].nonVoxelMaterialRef;
                    }
                    if (!bodyMaterials[m].voxelMaterial)
                    {
                        mixedHeads[h].randomBodyMaterials[m].voxelMaterialRef = bodyMaterials[m].voxelMaterialRef;
                    }
                }
            }
            EntityManager.customAppearances[i].overrideHeadMaterial = mixedHeads;
            // The appearance-wide body overrides are cleared here because each head now carries
            // its own bodies.
            EntityManager.customAppearances[i].overrideBodyMaterial = null;
            EntityManager.customAppearances[i].overrideBodyMaterialNonVoxel = null;
            EntityManager.customAppearances[i].overrideBodyMaterialRef = new AssetReference();
            EntityManager.customAppearances[i].overrideBodyMaterialNonVoxelRef = new AssetReference();
        }
    }

    /// <summary>
    /// Rebuilds every character proxy from ugcLevel after the appearances are refreshed. It keeps
    /// the previously selected character selected when one with the same id still exists.
    /// </summary>
    public void RecreateCharacters()
    {
        // Appearances must be rebuilt before the proxies are created, because Setup below draws on
        // EntityManager.customAppearances.
        SetupCustomAppearances(ugcLevel, false);
        // -1 marks "nothing was selected". The id is kept because the selected component is
        // destroyed with the old proxies.
        int previousCharacterId = -1;
        if (selectedCharacter != null)
        {
            previousCharacterId = selectedCharacter.characterId;
        }
        selectedCharacter = null;
        // The selection is cleared before the objects are destroyed, so the gizmo does not keep
        // references to destroyed objects.
        MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();
        for (int i = 0; i < proxyCharacters.Count; i++)
        {
            UnityEngine.Object.Destroy(proxyCharacters[i]);
        }
        proxyCharacters.Clear();
        for (int j = 0; j < ugcLevel.characters.Count; j++)
        {
            // The proxy prefab is chosen by bodyType, so every bodyType value must be a valid
            // index into beneathProxies.
            GameObject proxyObject = UnityEngine.Object.Instantiate(characters.beneathProxies[ugcLevel.characters[j].bodyType], ugcLevel.characters[j].position, ugcLevel.characters[j].rotation);
            // With customScale equal to 1, the preview uses the midpoint of the scale range. For
            // example, min 0.8 and max 1.2 give a uniform scale of 1.0. Otherwise the prefab scale
            // is kept.
            if (ugcLevel.characters[j].customScale == 1)
            {
                float scale = (ugcLevel.characters[j].minScale + ugcLevel.characters[j].maxScale) * 0.5f;
                proxyObject.transform.localScale = new Vector3(scale, scale, scale);
            }
            LevelEditorProxy proxy = proxyObject.GetComponent<LevelEditorProxy>();
            proxy.isCharacter = true;
            proxy.id = ugcLevel.characters[j].id;
            LevelEditorCharacter editorCharacter = proxyObject.GetComponent<LevelEditorCharacter>();
            editorCharacter.characterId = ugcLevel.characters[j].id;
            editorCharacter.character = ugcLevel.characters[j];
            editorCharacter.enemyTypeIndex = ugcLevel.characters[j].bodyType;
            editorCharacter.Setup();
            // In Characters mode, new proxies go straight onto the selectable layer, matching what
            // SetMode does for existing ones.
            if (CurrentMainMode == EditMode.Characters)
            {
                proxy.SelectLayer();
            }
            proxyCharacters.Add(proxyObject);
            GameObject factionMarker = null;
            // Faction 7 gets the player marker and factions 1 to 6 map to factionObjects[0] to
            // [5]. For example, faction 3 uses factionObjects[2]. Faction 0 or anything above 7
            // gets no marker.
            if (editorCharacter.character.faction == 7)
            {
                factionMarker = UnityEngine.Object.Instantiate(factionPlayer);
            }
            else if (editorCharacter.character.faction > 0 && editorCharacter.character.faction < 7)
            {
                factionMarker = UnityEngine.Object.Instantiate(factionObjects[editorCharacter.character.faction - 1]);
            }
            if (factionMarker != null)
            {
                // The marker is parented and zeroed so it sits exactly at the proxy's origin and
                // turns with it.
                factionMarker.transform.SetParent(proxyObject.transform);
                factionMarker.transform.localPosition = default(Vector3);
                factionMarker.transform.localRotation = Quaternion.identity;
            }
            // The check against -1 comes first so the ushort cast is applied only to a real id.
            if (previousCharacterId >= 0 && editorCharacter.characterId == (ushort)previousCharacterId)
            {
                selectedCharacter = editorCharacter;
            }
        }
        // The player proxies are reused rather than recreated. Each one is moved to the spawn with
        // the same index, so playerSpawns needs at least as many entries as proxyPlayers.
        for (int k = 0; k < proxyPlayers.Count; k++)
        {
            proxyPlayers[k].transform.position = ugcLevel.playerSpawns[k].position;
            proxyPlayers[k].transform.rotation = ugcLevel.playerSpawns[k].rotation;
            LevelEditorProxy playerProxy = proxyPlayers[k].GetComponent<LevelEditorProxy>();
            playerProxy.isPlayer = true;
            if (CurrentMainMode == EditMode.Characters)
            {
                playerProxy.SelectLayer();
            }
        }
        // When the old selection survived, the gizmo selection, listeners, weapon options and
        // property panel are all refreshed to point at the new proxy.
        if (selectedCharacter != null)
        {
            List<GameObject> allChildrenIncludingSelf = selectedCharacter.gameObject.GetAllChildrenIncludingSelf();
            MonoSingletonBase<EditorObjectSelection>.Instance.SelectGameObjectCollection(allChildrenIncludingSelf);
            ObjectSelectionChangedMessage.SendToInterestedListeners();
            ShowWeaponsForCharacterOptions(selectedCharacter.character.Weapon > 0, selectedCharacter.character.Shield > 0);
            LevelEditorUI.Instance.UpdateCharacterProperties();
        }
    }

    public void SetWallsVisibility(bool visible)
    {
        int count = rooms.Count;
        for (int i = 0; i < count; i++)
        {
            rooms[i].wallsRenderer.enabled = visible;
        }
    }

    /// <summary>
    /// Scaling is allowed only for a single selected prop that is neither a parent nor a child, and
    /// only when its prefab proxy permits it.
    /// </summary>
    public bool CanUseScale()
    {
        if (!multipleProps && HasSelectedProp() && !selectedProp.isParent && !selectedProp.isChild)
        {
            return props.proxies[selectedProp.objectIndex].GetComponent<LevelEditorProxy>().canScale;
        }
        return false;
    }

    /// <summary>
    /// The prefab proxy at the prop's object index decides whether the prop can be painted. A
    /// multi-selection always returns false.
    /// </summary>
    public bool DoesPropHaveMaterial()
    {
        if (!multipleProps && HasSelectedProp())
        {
            return props.proxies[selectedProp.objectIndex].GetComponent<LevelEditorProxy>().canChangeMaterial;
        }
        return false;
    }

    public bool CanPropDoParenting(LevelEditorProp prop)
    {
        return props.proxies[selectedProp.objectIndex].GetComponent<LevelEditorProxy>().canBeParented;
    }

    /// <summary>
    /// Returns the stored material of a prop, or 0 when it cannot be found. The material slot is
    /// the first int value flagged isMaterial in the defaults for this object type. For example,
    /// default flags [false, true] give slot 1, and intValues[1].value is returned.
    /// </summary>
    public int GetPropMaterialValue(LevelEditorProp prop)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = ugcLevel.GetExtraObjectInfoForProp(prop.id, -1, prop.objectIndex, false, true);
        if (extraObjectInfoForProp != null && extraObjectInfoForProp.intValues != null)
        {
            uint defaultValueId = UGCExtraItemInfo.GetDefaultValueId(-1, prop.objectIndex);
            int materialSlot = -1;
            if (UGCExtraItemInfo.Defaults.TryGetValue(defaultValueId, out var value) && value != null && value.intValues != null)
            {
                int count = value.intValues.Length;
                for (int i = 0; i < count; i++)
                {
                    if (value.intValues[i].isMaterial)
                    {
                        materialSlot = i;
                        break;
                    }
                }
            }
            // The length check covers stored info that has fewer int values than the defaults
            // describe.
            if (materialSlot >= 0 && extraObjectInfoForProp.intValues.Length > materialSlot)
            {
                return extraObjectInfoForProp.intValues[materialSlot].value;
            }
        }
        return 0;
    }

    /// <summary>
    /// Stores the selector window's current index as the prop's material and repaints the proxy at
    /// once. It finds the material slot the same way GetPropMaterialValue does.
    /// </summary>
    public void SetPropMaterialValue(LevelEditorProp prop, int newValue)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = ugcLevel.GetExtraObjectInfoForProp(prop.id, -1, prop.objectIndex, true, true);
        if (extraObjectInfoForProp == null || extraObjectInfoForProp.intValues == null)
        {
            return;
        }
        uint defaultValueId = UGCExtraItemInfo.GetDefaultValueId(-1, prop.objectIndex);
        int materialSlot = -1;
        if (UGCExtraItemInfo.Defaults.TryGetValue(defaultValueId, out var value) && value != null && value.intValues != null)
        {
            int count = value.intValues.Length;
            for (int i = 0; i < count; i++)
            {
                if (value.intValues[i].isMaterial)
                {
                    materialSlot = i;
                    break;
                }
            }
        }
        // Nothing is written when the object type has no material slot or the stored array is too
        // short.
        if (materialSlot < 0 || extraObjectInfoForProp.intValues.Length <= materialSlot)
        {
            return;
        }
        // The index passes through ushort, which is the type GetMaterial takes, before it is
        // stored as a short. Custom indices start at 10000 and still fit.
        ushort materialIndex = (ushort)LevelEditorUI.Instance.selectorWindow.currentIndex;
        extraObjectInfoForProp.intValues[materialSlot].value = (short)materialIndex;
        // Only the mesh renderer on the proxy's scaleTransform is updated, as a preview. It uses
        // the editor's alternate material when one exists.
        LevelEditorProxy proxy = prop.gameObject.GetComponent<LevelEditorProxy>();
        if (proxy != null && proxy.scaleTransform != null)
        {
            MeshRenderer meshRenderer = proxy.scaleTransform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.sharedMaterial = GetMaterial(materialIndex, allowAlt: true);
            }
        }
    }

    /// <summary>
    /// The first three float values hold the x, y and z scale. When fewer than three are stored,
    /// the unit scale (1, 1, 1) is returned.
    /// </summary>
    public Vector3 GetPropScale(LevelEditorProp prop)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = ugcLevel.GetExtraObjectInfoForProp(prop.id, -1, prop.objectIndex, true, true);
        if (extraObjectInfoForProp != null && extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 2)
        {
            return new Vector3(extraObjectInfoForProp.floatValues[0].value, extraObjectInfoForProp.floatValues[1].value, extraObjectInfoForProp.floatValues[2].value);
        }
        return new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// The scale is written only when at least three float values exist. Otherwise the call does
    /// nothing.
    /// </summary>
    public void SetPropScale(LevelEditorProp prop, Vector3 scale)
    {
        UGCExtraObjectInfo extraObjectInfoForProp = ugcLevel.GetExtraObjectInfoForProp(prop.id, -1, prop.objectIndex, true, true);
        if (extraObjectInfoForProp != null && extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 2)
        {
            extraObjectInfoForProp.floatValues[0].value = scale.x;
            extraObjectInfoForProp.floatValues[1].value = scale.y;
            extraObjectInfoForProp.floatValues[2].value = scale.z;
        }
    }

    /// <summary>
    /// The room must be in rooms. IndexOf returns -1 for a missing room, and the overload would
    /// then index out of range.
    /// </summary>
    public bool DoesRoomIntersectAnotherRoom(LevelEditorRoom room)
    {
        int roomIndex = rooms.IndexOf(room);
        return DoesRoomIntersectAnotherRoom(roomIndex);
    }

    public bool DoesRoomIntersectAnotherRoom(int roomIndex)
    {
        int count = rooms.Count;
        for (int i = 0; i < count; i++)
        {
            // An overlap is ignored only when both rooms draw wall backfaces. If either lacks
            // them, any intersection counts. Null entries are skipped.
            if (roomIndex != i && rooms[i] != null && (!rooms[roomIndex].roomState.roomInfo.doBackfacesOnWalls || !rooms[i].roomState.roomInfo.doBackfacesOnWalls) && rooms[roomIndex].IntersectsOtherRoom(rooms[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When doesAllowIntersects is true, rooms that draw wall backfaces are ignored. When it is
    /// false, every room is tested against the box.
    /// </summary>
    public bool DoesBoxIntersectARoom(Vector3 min, Vector3 max, bool doesAllowIntersects)
    {
        int count = rooms.Count;
        for (int i = 0; i < count; i++)
        {
            if ((!doesAllowIntersects || !rooms[i].roomState.roomInfo.doBackfacesOnWalls) && rooms[i].IntersectsBox(min, max))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the first room in list order, other than ignoreRoom, whose wall centre lies within the
    /// squared pixel distance of the cursor. It reports that room, the wall's starting corner and
    /// the wall's length. All three outputs are -1 or null and the result is false when no room
    /// qualifies.
    /// </summary>
    public bool FindWallCenterInRange(LevelEditorRoom ignoreRoom, float pixelDistanceSqr, out float otherRoomsWallLength, out LevelEditorRoom foundRoom, out int foundRoomCornerIndex)
    {
        bool result = false;
        foundRoom = null;
        foundRoomCornerIndex = -1;
        otherRoomsWallLength = -1f;
        int count = rooms.Count;
        for (int i = 0; i < count; i++)
        {
            LevelEditorRoom levelEditorRoom = rooms[i];
            if (levelEditorRoom == ignoreRoom)
            {
                continue;
            }
            int cornerIndex = levelEditorRoom.GetCenterInPixelRangeOfCursor(pixelDistanceSqr, true);
            if (cornerIndex >= 0)
            {
                UGCLevel.UGCVector2 corner = levelEditorRoom.corners[cornerIndex];
                // A wall runs from a corner to the next corner, so its length is the distance
                // between those two points.
                UGCLevel.UGCVector2 nextCorner = levelEditorRoom.corners[levelEditorRoom.NextCorner(cornerIndex)];
                foundRoom = levelEditorRoom;
                foundRoomCornerIndex = cornerIndex;
                otherRoomsWallLength = Vector2.Distance(corner.AsVector2, nextCorner.AsVector2);
                result = true;
                break;
            }
        }
        return result;
    }

    public void RemoveHighlightFromAllRooms()
    {
        int count = rooms.Count;
        for (int i = 0; i < count; i++)
        {
            rooms[i].RemoveHighlight();
        }
    }

    public void RemoveHighlightFromAllPlatforms()
    {
        int count = platforms.Count;
        for (int i = 0; i < count; i++)
        {
            platforms[i].RemoveHighlight();
        }
    }

    public void RemoveHighlightFromAllStairs()
    {
        int count = stairs.Count;
        for (int i = 0; i < count; i++)
        {
            stairs[i].RemoveHighlight();
        }
    }

    /// <summary>
    /// Index 0 stops the music. Indices from 1 up to names.Length - 1 play built-in FMOD events.
    /// Indices from 100 up stream custom files, so 103 plays CustomMusicFiles[3]. Any index in
    /// between stops the music.
    /// </summary>
    public void PlayMusic(int musicIndex)
    {
        if (musicIndex == 0)
        {
            StopMusic();
            return;
        }
        if (musicIndex < music.names.Length)
        {
            // A track restarts only when the index changed or resuming the paused source fails, so
            // replaying the same index continues from where it paused.
            if (currentMusicIndex != musicIndex || !musicSource.FMODResume())
            {
                currentMusicIndex = musicIndex;
                SoundLibrary.PrepareSourceForFModEvent(music.fmodEvents[musicIndex], musicSource);
                musicSource.Play();
            }
            return;
        }
        if (musicIndex >= 100)
        {
            string musicFilePath = CustomMusicFiles[musicIndex - 100];
            // A null file path leaves the current playback and index untouched.
            if (musicFilePath != null && (currentMusicIndex != musicIndex || !musicSource.FMODResume()))
            {
                currentMusicIndex = musicIndex;
                musicSource.FMODStreamFile(musicFilePath, false, false);
            }
        }
        else
        {
            StopMusic();
        }
    }

    public void PauseMusic()
    {
        musicSource.FMODPause();
    }

    public void StopMusic()
    {
        // Resetting the index to -1 makes the next PlayMusic call always start its track afresh
        // instead of trying to resume.
        currentMusicIndex = -1;
        musicSource.Stop(true, false);
    }

    /// <summary>
    /// The selected prop counts only when both the reference and its GameObject compare non-null.
    /// </summary>
    public bool HasSelectedProp()
    {
        if (selectedProp != null)
        {
            return selectedProp.gameObject != null;
        }
        return false;
    }

    public bool HasSelectedWeapon()
    {
        if (selectedWeapon != null)
        {
            return selectedWeapon.gameObject != null;
        }
        return false;
    }

    /// <summary>
    /// Whether something counts as selected depends on the main mode. Props mode also accepts
    /// weapons and multi-selections, and Logic mode accepts a zone or a prop.
    /// </summary>
    public bool HasSelectedObject()
    {
        if (CurrentMainMode == EditMode.Characters && selectedCharacter != null)
        {
            return true;
        }
        if (CurrentMainMode == EditMode.Rooms && selectedRoom != null)
        {
            return true;
        }
        if (CurrentMainMode == EditMode.Props && (HasSelectedProp() || HasSelectedWeapon() || Instance.multipleProps || Instance.multipleWeapons))
        {
            return true;
        }
        if (CurrentMainMode == EditMode.Platforms && selectedPlatform != null)
        {
            return true;
        }
        if (CurrentMainMode == EditMode.Stairs && selectedStairs != null)
        {
            return true;
        }
        if (CurrentMainMode == EditMode.Logic && (selectedZone != null || HasSelectedProp()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Switches the editor's main and sub mode. Prop selectors and logic connecting are reset on
    /// every call, even when nothing changes. All other work happens only when the mode actually
    /// changes. Until CurrentMainMode is assigned, it still holds the previous mode, and later
    /// checks read the new one.
    /// </summary>
    public static void SetMode(EditMode mainMode, SubMode subMode = SubMode.EditRooms)
    {
        Instance.ClearPropSelectors();
        Instance.connectingLogic = false;
        // Only Rooms, Platforms, Stairs and Logic take a sub mode. Every other mode keeps the
        // current sub mode, so only the main mode change matters for them.
        if (mainMode != EditMode.Rooms && mainMode != EditMode.Platforms && mainMode != EditMode.Stairs && mainMode != EditMode.Logic)
        {
            subMode = CurrentSubMode;
        }
        if (mainMode != CurrentMainMode || subMode != CurrentSubMode)
        {
            // Each selection of the four kinds below is kept only when the editor stays in that
            // object's mode with a sub mode other than EditRooms, such as painting. Otherwise it
            // is unhighlighted and dropped.
            if (mainMode != EditMode.Rooms || subMode == SubMode.EditRooms)
            {
                if (Instance.selectedRoom != null)
                {
                    Instance.selectedRoom.RemoveHighlight();
                    Instance.selectedRoom.Selected = false;
                }
                Instance.selectedRoom = null;
            }
            if (mainMode != EditMode.Platforms || subMode == SubMode.EditRooms)
            {
                if (Instance.selectedPlatform != null)
                {
                    Instance.selectedPlatform.RemoveHighlight();
                    Instance.selectedPlatform.Selected = false;
                }
                Instance.selectedPlatform = null;
            }
            if (mainMode != EditMode.Stairs || subMode == SubMode.EditRooms)
            {
                if (Instance.selectedStairs != null)
                {
                    Instance.selectedStairs.RemoveHighlight();
                    Instance.selectedStairs.selected = false;
                }
                // Leaving stair editing also clears the gizmo selection, since stairs are selected
                // through it.
                MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();
                Instance.selectedStairs = null;
            }
            if (mainMode != EditMode.Logic || subMode == SubMode.EditRooms)
            {
                if (Instance.selectedZone != null)
                {
                    Instance.selectedZone.RemoveHighlight();
                    Instance.selectedZone.Selected = false;
                }
                Instance.ClearPropSelectors();
                Instance.selectedZone = null;
                Instance.selectedProp = null;
            }
            // Multi-selection is turned off in Stairs and Logic modes and on in every other mode.
            Instance.editorObjectSelection.ObjectSelectionSettings.CanMultiSelect = mainMode != EditMode.Stairs && mainMode != EditMode.Logic;
            // Stairs and Characters hide rotation axes 0 and 2, leaving only the axis at index 1.
            if (mainMode == EditMode.Stairs || mainMode == EditMode.Characters)
            {
                Instance.rotationGizmo.showAxes[0] = false;
                Instance.rotationGizmo.showAxes[2] = false;
            }
            else
            {
                Instance.rotationGizmo.showAxes[0] = true;
                Instance.rotationGizmo.showAxes[2] = true;
            }
            // This test uses the previous mode. Leaving a room, platform or stair edit or paint
            // mode clears highlights on all three kinds of object.
            if ((CurrentMainMode == EditMode.Rooms || CurrentMainMode == EditMode.Platforms || CurrentMainMode == EditMode.Stairs) && (CurrentSubMode == SubMode.EditRooms || CurrentSubMode == SubMode.PaintRooms))
            {
                Instance.RemoveHighlightFromAllRooms();
                Instance.RemoveHighlightFromAllPlatforms();
                Instance.RemoveHighlightFromAllStairs();
            }
            // On a main mode change, the previous mode's proxies move to the non-selectable layer
            // before the new mode's proxies are raised below.
            if (mainMode != CurrentMainMode)
            {
                MonoSingletonBase<EditorObjectSelection>.Instance.DeselectAllObjects();
                if (CurrentMainMode == EditMode.Stairs)
                {
                    for (int i = 0; i < Instance.stairs.Count; i++)
                    {
                        Instance.stairs[i].proxy.NonSelectLayer();
                    }
                }
                else if (CurrentMainMode == EditMode.Props)
                {
                    for (int i = 0; i < Instance.proxyProps.Count; i++)
                    {
                        Instance.proxyProps[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
                    }
                    for (int i = 0; i < Instance.proxyWeapons.Count; i++)
                    {
                        Instance.proxyWeapons[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
                    }
                }
                else if (CurrentMainMode == EditMode.Characters)
                {
                    for (int i = 0; i < Instance.proxyCharacters.Count; i++)
                    {
                        Instance.proxyCharacters[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
                    }
                    for (int i = 0; i < Instance.proxyPlayers.Count; i++)
                    {
                        Instance.proxyPlayers[i].GetComponent<LevelEditorProxy>().NonSelectLayer();
                    }
                }
            }
            CurrentMainMode = mainMode;
            CurrentSubMode = subMode;
            LevelEditorUI.Instance.SetButtonsForMode();
            // The room placer appears only in EditRooms for the geometry modes and for Logic.
            if ((CurrentMainMode == EditMode.Rooms || CurrentMainMode == EditMode.Platforms || CurrentMainMode == EditMode.Logic || CurrentMainMode == EditMode.Stairs) && CurrentSubMode == SubMode.EditRooms)
            {
                Instance.roomPlacer.Show();
            }
            else
            {
                Instance.roomPlacer.Hide();
            }
            if (CurrentMainMode == EditMode.Stairs)
            {
                for (int i = 0; i < Instance.stairs.Count; i++)
                {
                    Instance.stairs[i].proxy.SelectLayer();
                }
            }
            else if (CurrentMainMode == EditMode.Props)
            {
                for (int i = 0; i < Instance.proxyProps.Count; i++)
                {
                    Instance.proxyProps[i].GetComponent<LevelEditorProxy>().SelectLayer();
                }
                for (int i = 0; i < Instance.proxyWeapons.Count; i++)
                {
                    Instance.proxyWeapons[i].GetComponent<LevelEditorProxy>().SelectLayer();
                }
            }
            else if (CurrentMainMode == EditMode.Characters)
            {
                for (int i = 0; i < Instance.proxyCharacters.Count; i++)
                {
                    Instance.proxyCharacters[i].GetComponent<LevelEditorProxy>().SelectLayer();
                }
                for (int i = 0; i < Instance.proxyPlayers.Count; i++)
                {
                    Instance.proxyPlayers[i].GetComponent<LevelEditorProxy>().SelectLayer();
                }
            }
            // Gizmo-based selection is off in Rooms, Platforms and Logic, which use their own
            // selection.
            Instance.editorObjectSelection.enabled = mainMode != EditMode.Rooms && mainMode != EditMode.Platforms && mainMode != EditMode.Logic;
            // Entering a paint sub mode opens the paint selector only when a matching object is
            // still selected. Platforms and stairs also refresh the chosen paint option.
            if (mainMode == EditMode.Rooms && subMode == SubMode.PaintRooms)
            {
                if (Instance.selectedRoom != null)
                {
                    Instance.ShowPaintOptions();
                }
            }
            else if (mainMode == EditMode.Platforms && subMode == SubMode.PaintRooms)
            {
                if (Instance.selectedPlatform != null)
                {
                    Instance.ShowPaintOptions();
                    LevelEditorUI.Instance.ChangedPaintOption();
                }
            }
            else if (mainMode == EditMode.Stairs && subMode == SubMode.PaintRooms)
            {
                if (Instance.selectedStairs != null)
                {
                    Instance.ShowPaintOptions();
                    LevelEditorUI.Instance.ChangedPaintOption();
                }
            }
            else if (mainMode == EditMode.Props)
            {
                // In Props mode, paintable props get the paint selector and all other props get
                // the props selector.
                if (Instance.DoesPropHaveMaterial())
                {
                    Instance.ShowPaintOptions();
                }
                else
                {
                    Instance.ShowPropsOptions(false);
                }
            }
            LevelEditorUI.Instance.ModeChanged();
        }
    }

    /// <summary>
    /// Returns true for Rooms, Platforms and Stairs only.
    /// </summary>
    public static bool DoesModeHaveSubModes(EditMode mode)
    {
        if (mode != EditMode.Rooms && mode != EditMode.Platforms)
        {
            return mode == EditMode.Stairs;
        }
        return true;
    }

    /// <summary>
    /// Indices of 10000 and above select custom materials, so 10002 gives CustomMaterials[2].
    /// Without an editor instance, the play-mode paint set is used. In the editor, a non-null
    /// alternate material at the same index takes precedence when allowAlt is true.
    /// </summary>
    public static Material GetMaterial(ushort index, bool allowAlt = true)
    {
        if (index >= 10000)
        {
            return CustomMaterials[index - 10000];
        }
        if (Instance == null)
        {
            return LevelEditorPlay.Instance.paintMaterials.all[index];
        }
        if (allowAlt)
        {
            Material[] allAltForEditor = Instance.paintMaterials.allAltForEditor;
            if (allAltForEditor.Length > index && allAltForEditor[index] != null)
            {
                return allAltForEditor[index];
            }
        }
        return Instance.paintMaterials.all[index];
    }

    /// <summary>
    /// Switches the selector window to paint. It returns true when the window did not already show
    /// the two-category PAINT layout. The categories are rebuilt only when the window's first icon
    /// differs from the first paint icon, so repeated calls do not rebuild the window.
    /// </summary>
    public bool ShowPaintOptions()
    {
        LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.Paint;
        bool result = false;
        // The window already counts as a paint window when it has exactly two categories and the
        // first is named "PAINT".
        if (LevelEditorUI.Instance.selectorWindow.panelCategories != null && LevelEditorUI.Instance.selectorWindow.panelCategories.Length == 2 && LevelEditorUI.Instance.selectorWindow.panelCategories[0].name == "PAINT")
        {
            result = true;
        }
        if (!result)
        {
            LevelEditorUI.Instance.selectorWindow.Select(0, false);
            if (LevelEditorUI.Instance.selectorWindow.icons == null || LevelEditorUI.Instance.selectorWindow.icons.Length == 0 || LevelEditorUI.Instance.selectorWindow.icons[0] == null || LevelEditorUI.Instance.selectorWindow.icons[0].Length == 0 || LevelEditorUI.Instance.selectorWindow.icons[0][0] != paintMaterials.icons[0])
            {
                // The built-in paints are grouped into six finish filters over paintMaterials'
                // index lists. Custom paints get a single ALL list.
                LevelEditorSelector.PanelSubCategory[] subCategories = new LevelEditorSelector.PanelSubCategory[6]
                {
                    new LevelEditorSelector.PanelSubCategory("ALL", paintMaterials.indicesAll),
                    new LevelEditorSelector.PanelSubCategory("MATTE", paintMaterials.indicesMatte),
                    new LevelEditorSelector.PanelSubCategory("GLOSSY", paintMaterials.indicesGlossy),
                    new LevelEditorSelector.PanelSubCategory("TEXTURED", paintMaterials.indicesTextured),
                    new LevelEditorSelector.PanelSubCategory("BUMPED", paintMaterials.indicesBumped),
                    new LevelEditorSelector.PanelSubCategory("TRANSLUCENT", paintMaterials.indicesTranslucent)
                };
                LevelEditorSelector.PanelSubCategory[] customSubCategories = new LevelEditorSelector.PanelSubCategory[1]
                {
                    new LevelEditorSelector.PanelSubCategory("ALL", customPaintMaterialsIndices)
                };
                LevelEditorSelector.PanelCategory[] panelCategories = new LevelEditorSelector.PanelCategory[2]
                {
                    new LevelEditorSelector.PanelCategory("PAINT", false, subCategories),
                    new LevelEditorSelector.PanelCategory("CUSTOM PAINT", false, customSubCategories)
                };
                LevelEditorUI.Instance.SetupSelectorWindow(paintMaterials.icons, panelCategories);
            }
        }
        return !result;
    }
}
