/*
 * Event handlers for the level editor's UI: they read input fields and toggles and write the
 * results into the objects held by LevelEditor.Instance. Edits to level data (position, rotation,
 * weapon flags) finish by calling ugcLevel.RecordState and then RecreateObjects(false), in that
 * order, so the recorded state and the rebuilt scene both reflect the edit. The menu handlers turn
 * on menuOverlay and exactly one of thirteen sub-panels, switching the other twelve off, and
 * ButtonCloseMenuOverlay hides the overlay again. The music handlers play one of the level's
 * tracks and swap play/stop buttons so that, after any handler that acts, at most one stop button
 * is showing.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public partial class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// Applies the six transform fields to the current selection. Each field is parsed on its own,
    /// and a field that fails to parse falls back to a value read from the selection. With a
    /// multi-selection, every selected prop and weapon gets the same values, but only for fields
    /// whose value is at least -2000. With a single selection, all six values are written to the
    /// selected weapon and/or prop. The method always records a state and recreates objects at the
    /// end, even when nothing differs.
    /// </summary>
    [SkipRename]
    public void ObjectPositionRotationChanged()
    {
        // These hold the final values for each axis. Every path below assigns them, either from a
        // successful parse or from a fallback.
        float numX = 0f;
        float numY = 0f;
        float numZ = 0f;
        float rotX = 0f;
        float rotY = 0f;
        float rotZ = 0f;
        // These are filled by GetCommonObjectData only in the multi-selection case, where they
        // become the fallback for any field that does not parse. The four ints are outputs of that
        // call and are not read again in this method.
        float commonPosX = 0f;
        float commonPosY = 0f;
        float commonPosZ = 0f;
        float commonRotX = 0f;
        float commonRotY = 0f;
        float commonRotZ = 0f;
        int commonInt1 = 0;
        int commonInt2 = 0;
        int commonInt3 = 0;
        int commonInt4 = 0;
        // Multi-selection is signalled by either flag. Prop and weapon selections are both read,
        // so a mixed selection shares one set of common values.
        if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
        {
            GetCommonObjectData(LevelEditor.Instance.selectedProps, LevelEditor.Instance.selectedWeapons, out commonPosX, out commonPosY, out commonPosZ, out commonRotX, out commonRotY, out commonRotZ, out commonInt1, out commonInt2, out commonInt3, out commonInt4);
        }
        // A field that fails to parse, for example an empty box, is not treated as zero. It takes
        // the current value from the selection instead, so the object stays where it was on that
        // axis.
        bool parsedPosX = ParseFloat(objectProperties.posX.text, out numX);
        if (!parsedPosX)
        {
            // Single-selection fallback. Weapon and prop are checked in turn, so if both are
            // selected the prop's value is read last and wins.
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    numX = LevelEditor.Instance.selectedWeapon.positionX;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    numX = LevelEditor.Instance.selectedProp.positionX;
                }
            }
            else
            {
                // Multi-selection fallback. The common value is used, and the per-object loops
                // below write it only if it is at least -2000.
                numX = commonPosX;
            }
        }
        else
        {
            // Parsed positions are limited to [-2000, 2000]. "5000" becomes 2000 and "-3000"
            // becomes -2000, so a parsed position always passes the later >= -2000 checks.
            numX = Mathf.Clamp(numX, -2000f, 2000f);
        }
        // Same parse, fallback and clamp rules as the X position, applied to Y.
        bool parsedPosY = ParseFloat(objectProperties.posY.text, out numY);
        if (!parsedPosY)
        {
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    numY = LevelEditor.Instance.selectedWeapon.positionY;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    numY = LevelEditor.Instance.selectedProp.positionY;
                }
            }
            else
            {
                numY = commonPosY;
            }
        }
        else
        {
            numY = Mathf.Clamp(numY, -2000f, 2000f);
        }
        // Same parse, fallback and clamp rules as the X position, applied to Z.
        bool parsedPosZ = ParseFloat(objectProperties.posZ.text, out numZ);
        if (!parsedPosZ)
        {
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    numZ = LevelEditor.Instance.selectedWeapon.positionZ;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    numZ = LevelEditor.Instance.selectedProp.positionZ;
                }
            }
            else
            {
                numZ = commonPosZ;
            }
        }
        else
        {
            numZ = Mathf.Clamp(numZ, -2000f, 2000f);
        }
        // Rotations use the same fallback rules as positions but are not clamped. A parsed angle
        // is reduced with the remainder operator instead.
        bool parsedRotX = ParseFloat(objectProperties.rotX.text, out rotX);
        if (!parsedRotX)
        {
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    rotX = LevelEditor.Instance.selectedWeapon.rotationX;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    rotX = LevelEditor.Instance.selectedProp.rotationX;
                }
            }
            else
            {
                rotX = commonRotX;
            }
        }
        else
        {
            // The C# remainder keeps the sign, so 450 becomes 90 and -450 becomes -90. A parsed
            // angle therefore lies in (-360, 360) and always passes the >= -2000 checks below.
            rotX %= 360f;
        }
        // Same parse, fallback and remainder rules as rotX, applied to Y.
        bool parsedRotY = ParseFloat(objectProperties.rotY.text, out rotY);
        if (!parsedRotY)
        {
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    rotY = LevelEditor.Instance.selectedWeapon.rotationY;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    rotY = LevelEditor.Instance.selectedProp.rotationY;
                }
            }
            else
            {
                rotY = commonRotY;
            }
        }
        else
        {
            rotY %= 360f;
        }
        // Same parse, fallback and remainder rules as rotX, applied to Z.
        bool parsedRotZ = ParseFloat(objectProperties.rotZ.text, out rotZ);
        if (!parsedRotZ)
        {
            if (!LevelEditor.Instance.multipleProps && !LevelEditor.Instance.multipleWeapons)
            {
                if (LevelEditor.Instance.HasSelectedWeapon())
                {
                    rotZ = LevelEditor.Instance.selectedWeapon.rotationZ;
                }
                if (LevelEditor.Instance.HasSelectedProp())
                {
                    rotZ = LevelEditor.Instance.selectedProp.rotationZ;
                }
            }
            else
            {
                rotZ = commonRotZ;
            }
        }
        else
        {
            rotZ %= 360f;
        }
        // In this branch a value below -2000 can only come from the common-value fallback. Each
        // write is guarded so that such a value leaves that field of every selected object
        // unchanged.
        if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
        {
            if (LevelEditor.Instance.multipleProps)
            {
                int i = 0;
                int count = LevelEditor.Instance.selectedProps.Count;
                while (i < count)
                {
                    // Each position axis is applied on its own. For example, if only X is at least
                    // -2000, every prop moves on X and keeps its Y and Z.
                    if (numX >= -2000f)
                    {
                        LevelEditor.Instance.selectedProps[i].positionX = numX;
                    }
                    if (numY >= -2000f)
                    {
                        LevelEditor.Instance.selectedProps[i].positionY = numY;
                    }
                    if (numZ >= -2000f)
                    {
                        LevelEditor.Instance.selectedProps[i].positionZ = numZ;
                    }
                    // The rotation is rebuilt only if at least one axis is to be applied.
                    // Otherwise the stored quaternion is left exactly as it is.
                    if (rotX >= -2000f || rotY >= -2000f || rotZ >= -2000f)
                    {
                        // When all three axes are applied, the rotation is built directly from
                        // them and the current rotation is not read.
                        if (rotX >= -2000f && rotY >= -2000f && rotZ >= -2000f)
                        {
                            LevelEditor.Instance.selectedProps[i].rotation = Quaternion.Euler(rotX, rotY, rotZ);
                        }
                        else
                        {
                            // Axes that are not applied keep this object's own current angle,
                            // taken from its quaternion's Euler angles. Unity reports those in [0,
                            // 360), so each object in the selection can keep a different value on
                            // those axes.
                            Vector3 eulerAngles = LevelEditor.Instance.selectedProps[i].rotation.eulerAngles;
                            float x = (rotX >= -2000f) ? rotX : eulerAngles.x;
                            float y = (rotY >= -2000f) ? rotY : eulerAngles.y;
                            float z = (rotZ >= -2000f) ? rotZ : eulerAngles.z;
                            LevelEditor.Instance.selectedProps[i].rotation = Quaternion.Euler(x, y, z);
                        }
                    }
                    i++;
                }
            }
            // Weapons receive the same per-axis rules as props. Both loops can run when props and
            // weapons are selected together.
            if (LevelEditor.Instance.multipleWeapons)
            {
                int j = 0;
                int count2 = LevelEditor.Instance.selectedWeapons.Count;
                while (j < count2)
                {
                    if (numX >= -2000f)
                    {
                        LevelEditor.Instance.selectedWeapons[j].positionX = numX;
                    }
                    if (numY >= -2000f)
                    {
                        LevelEditor.Instance.selectedWeapons[j].positionY = numY;
                    }
                    if (numZ >= -2000f)
                    {
                        LevelEditor.Instance.selectedWeapons[j].positionZ = numZ;
                    }
                    if (rotX >= -2000f || rotY >= -2000f || rotZ >= -2000f)
                    {
                        if (rotX >= -2000f && rotY >= -2000f && rotZ >= -2000f)
                        {
                            LevelEditor.Instance.selectedWeapons[j].rotation = Quaternion.Euler(rotX, rotY, rotZ);
                        }
                        else
                        {
                            Vector3 eulerAngles2 = LevelEditor.Instance.selectedWeapons[j].rotation.eulerAngles;
                            float x2 = (rotX >= -2000f) ? rotX : eulerAngles2.x;
                            float y2 = (rotY >= -2000f) ? rotY : eulerAngles2.y;
                            float z2 = (rotZ >= -2000f) ? rotZ : eulerAngles2.z;
                            LevelEditor.Instance.selectedWeapons[j].rotation = Quaternion.Euler(x2, y2, z2);
                        }
                    }
                    j++;
                }
            }
        }
        else
        {
            // Single selection writes all six values with no -2000 guard, because a failed parse
            // already fell back to the object's own current value.
            if (LevelEditor.Instance.HasSelectedWeapon())
            {
                LevelEditor.Instance.selectedWeapon.positionX = numX;
                LevelEditor.Instance.selectedWeapon.positionY = numY;
                LevelEditor.Instance.selectedWeapon.positionZ = numZ;
                LevelEditor.Instance.selectedWeapon.rotation = Quaternion.Euler(rotX, rotY, rotZ);
            }
            // If both a weapon and a prop are selected, both receive the same transform.
            if (LevelEditor.Instance.HasSelectedProp())
            {
                LevelEditor.Instance.selectedProp.positionX = numX;
                LevelEditor.Instance.selectedProp.positionY = numY;
                LevelEditor.Instance.selectedProp.positionZ = numZ;
                LevelEditor.Instance.selectedProp.rotation = Quaternion.Euler(rotX, rotY, rotZ);
            }
        }
        // RecordState comes before RecreateObjects, so the recorded state is the one the objects
        // are rebuilt from.
        LevelEditor.Instance.ugcLevel.RecordState();
        LevelEditor.Instance.RecreateObjects(false);
    }

    /// <summary>
    /// Copies the "can be picked up by enemies" toggle into the selected weapon or weapons. A state
    /// is recorded only when at least one weapon actually changes.
    /// </summary>
    [SkipRename]
    public void WeaponOptionCanBePickedUpChanged()
    {
        // Nothing is written while UpdatingProperties is true, so toggles set while it is on don't
        // change the selection or record a state.
        if (!UpdatingProperties)
        {
            // In a multi-selection only selectedWeapons is walked. A selection of props alone
            // loops zero times, leaves changed false and records nothing.
            if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
            {
                bool changed = false;
                int i = 0;
                int count = LevelEditor.Instance.selectedWeapons.Count;
                while (i < count)
                {
                    if (LevelEditor.Instance.selectedWeapons[i].canBePickedUpByEnemies != weaponProperties.canBePickedUpByEnemies.isOn)
                    {
                        LevelEditor.Instance.selectedWeapons[i].canBePickedUpByEnemies = weaponProperties.canBePickedUpByEnemies.isOn;
                        changed = true;
                    }
                    i++;
                }
                // Recording once after the loop gives a single state for the whole batch, and none
                // at all if every weapon already matched the toggle.
                if (changed)
                {
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateObjects(false);
                }
            }
            else if (LevelEditor.Instance.HasSelectedWeapon() && LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies != weaponProperties.canBePickedUpByEnemies.isOn)
            {
                // Single selection is reached only when a weapon is selected and its flag differs
                // from the toggle, so clicking a toggle to its current value records nothing.
                LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies = weaponProperties.canBePickedUpByEnemies.isOn;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateObjects(false);
            }
        }
    }

    /// <summary>
    /// Same pattern as WeaponOptionCanBePickedUpChanged, applied to the fixedInPlace flag and its
    /// toggle.
    /// </summary>
    [SkipRename]
    public void WeaponOptionFixedInPlace()
    {
        if (!UpdatingProperties)
        {
            if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
            {
                bool changed = false;
                int i = 0;
                int count = LevelEditor.Instance.selectedWeapons.Count;
                while (i < count)
                {
                    if (LevelEditor.Instance.selectedWeapons[i].fixedInPlace != weaponProperties.fixedInPlace.isOn)
                    {
                        LevelEditor.Instance.selectedWeapons[i].fixedInPlace = weaponProperties.fixedInPlace.isOn;
                        changed = true;
                    }
                    i++;
                }
                if (changed)
                {
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateObjects(false);
                }
            }
            else if (LevelEditor.Instance.HasSelectedWeapon() && LevelEditor.Instance.selectedWeapon.fixedInPlace != weaponProperties.fixedInPlace.isOn)
            {
                LevelEditor.Instance.selectedWeapon.fixedInPlace = weaponProperties.fixedInPlace.isOn;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateObjects(false);
            }
        }
    }

    /// <summary>
    /// Same pattern as WeaponOptionCanBePickedUpChanged, applied to the unbreakable flag and its
    /// toggle.
    /// </summary>
    [SkipRename]
    public void WeaponOptionUnbreakable()
    {
        if (!UpdatingProperties)
        {
            if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
            {
                bool changed = false;
                int i = 0;
                int count = LevelEditor.Instance.selectedWeapons.Count;
                while (i < count)
                {
                    if (LevelEditor.Instance.selectedWeapons[i].unbreakable != weaponProperties.unbreakable.isOn)
                    {
                        LevelEditor.Instance.selectedWeapons[i].unbreakable = weaponProperties.unbreakable.isOn;
                        changed = true;
                    }
                    i++;
                }
                if (changed)
                {
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateObjects(false);
                }
            }
            else if (LevelEditor.Instance.HasSelectedWeapon() && LevelEditor.Instance.selectedWeapon.unbreakable != weaponProperties.unbreakable.isOn)
            {
                LevelEditor.Instance.selectedWeapon.unbreakable = weaponProperties.unbreakable.isOn;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateObjects(false);
            }
        }
    }

    /// <summary>
    /// Same pattern as WeaponOptionCanBePickedUpChanged, applied to the staticWeaponProp flag and
    /// its toggle.
    /// </summary>
    [SkipRename]
    public void WeaponOptionStaticWeaponProp()
    {
        if (!UpdatingProperties)
        {
            if (LevelEditor.Instance.multipleProps || LevelEditor.Instance.multipleWeapons)
            {
                bool changed = false;
                int i = 0;
                int count = LevelEditor.Instance.selectedWeapons.Count;
                while (i < count)
                {
                    if (LevelEditor.Instance.selectedWeapons[i].staticWeaponProp != weaponProperties.staticWeaponProp.isOn)
                    {
                        LevelEditor.Instance.selectedWeapons[i].staticWeaponProp = weaponProperties.staticWeaponProp.isOn;
                        changed = true;
                    }
                    i++;
                }
                if (changed)
                {
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateObjects(false);
                }
            }
            else if (LevelEditor.Instance.HasSelectedWeapon() && LevelEditor.Instance.selectedWeapon.staticWeaponProp != weaponProperties.staticWeaponProp.isOn)
            {
                LevelEditor.Instance.selectedWeapon.staticWeaponProp = weaponProperties.staticWeaponProp.isOn;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateObjects(false);
            }
        }
    }

    /// <summary>
    /// Does nothing when no room is selected. Otherwise it hands the selected room to
    /// LevelEditor.DeleteRoom.
    /// </summary>
    [SkipRename]
    public void ButtonDeleteRoom()
    {
        if (LevelEditor.Instance.selectedRoom != null)
        {
            LevelEditor.Instance.DeleteRoom(LevelEditor.Instance.selectedRoom, true);
        }
    }

    /// <summary>
    /// Opens the Workshop legal agreement page through GameManager.OpenURL.
    /// </summary>
    [SkipRename]
    public void ButtonWorkhopTermsOfService()
    {
        GameManager.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
    }

    /// <summary>
    /// Each panel handler from here on follows the same form: menuOverlay goes on, one named panel
    /// goes on, and the other twelve are set off explicitly, so switching panels never leaves two
    /// showing. A new panel has to be added to every one of these lists.
    /// </summary>
    [SkipRename]
    public void ButtonPlay()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(true);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    [SkipRename]
    public void ButtonUpload()
    {
        // The upload panel's Setup runs before the panel is switched on.
        uploadOverlayPanel.GetComponent<LevelEditorUploadUI>().Setup();
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(true);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the panel for naming a prefab. The save itself happens in ButtonDoPrefabSave.
    /// </summary>
    [SkipRename]
    public void ButtonPrefabSave()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(true);
    }

    /// <summary>
    /// Saves the current selection as a prefab under the name typed in prefabNameField, then closes
    /// the menu overlay.
    /// </summary>
    [SkipRename]
    public void ButtonDoPrefabSave()
    {
        LevelEditor.Instance.SaveSelectionAsPrefab(prefabNameField.text);
        ButtonCloseMenuOverlay();
    }

    /// <summary>
    /// Shows the save panel, leaving every other sub-panel off.
    /// </summary>
    [SkipRename]
    public void ButtonSave()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(true);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// SetupLoadUIButtons runs before the load panel is switched on.
    /// </summary>
    [SkipRename]
    public void ButtonLoad()
    {
        SetupLoadUIButtons();
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(true);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the settings panel, leaving every other sub-panel off.
    /// </summary>
    [SkipRename]
    public void ButtonSettings()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(true);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the custom appearances panel, leaving every other sub-panel off.
    /// </summary>
    [SkipRename]
    public void ButtonCustomAppearances()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(true);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the custom music panel, leaving every other sub-panel off.
    /// </summary>
    [SkipRename]
    public void ButtonCustomMusic()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(true);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the quit confirmation panel. Unlike the other panel handlers, it can also move UI
    /// focus.
    /// </summary>
    [SkipRename]
    public void ButtonQuit()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(true);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
        // With a controller in use, focus moves to the first JALVIRIOButton in the quit panel so the
        // player can confirm without a pointer. If the panel has no JALVIRIOButton, focus is left
        // unchanged.
        if (InputSystem.ControllerFocused)
        {
            JALVIRIOButton quitButton = quitOverlayPanel.GetComponentInChildren<JALVIRIOButton>();
            if (quitButton != null)
            {
                InputSystem.SelectUIObject(quitButton.gameObject);
            }
        }
    }

    /// <summary>
    /// Shows the panel for a finished upload. Like the other Show methods, it is not tied to any
    /// one button.
    /// </summary>
    [SkipRename]
    public void ShowUploadedPanel()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(true);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the panel for a failed upload, switching the other panels off.
    /// </summary>
    [SkipRename]
    public void ShowUploadedFailedPanel()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(true);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the panel for an upload in progress.
    /// </summary>
    [SkipRename]
    public void ShowUploadingPanel()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(true);
        updateOverlayPanel.SetActive(false);
        savePrefabOverlayPanel.SetActive(false);
        // Here Setup runs after the panel has been switched on, unlike ButtonUpload, which runs
        // Setup first.
        uploadingOverlayPanel.GetComponent<LevelEditorUploadingUI>().Setup();
    }

    /// <summary>
    /// Shows the update panel, leaving every other sub-panel off.
    /// </summary>
    [SkipRename]
    public void ShowUpdatePanel()
    {
        menuOverlay.SetActive(true);
        playOverlayPanel.SetActive(false);
        uploadOverlayPanel.SetActive(false);
        saveOverlayPanel.SetActive(false);
        loadOverlayPanel.SetActive(false);
        settingsOverlayPanel.SetActive(false);
        customAppearancesOverlayPanel.SetActive(false);
        customMusicOverlayPanel.SetActive(false);
        quitOverlayPanel.SetActive(false);
        uploadedOverlayPanel.SetActive(false);
        uploadedFailedOverlayPanel.SetActive(false);
        uploadingOverlayPanel.SetActive(false);
        updateOverlayPanel.SetActive(true);
        savePrefabOverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Resets the selected character's health to its type's default and writes the value back into
    /// the health field. It does nothing if no character is selected.
    /// </summary>
    [SkipRename]
    public void ButtonDefaultHealth()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            Enemy.EnemyInstanceSettings enemyInstanceSettings;
            // The default source depends on bodyType. Values below 5 look the type up in
            // enemyTypes by enemyType, and anything else looks it up in beneathOptions by
            // bodyType.
            if (LevelEditor.Instance.selectedCharacter.character.bodyType < 5)
            {
                enemyInstanceSettings = LevelEditor.Instance.characters.enemyTypes[LevelEditor.Instance.selectedCharacter.character.enemyType].settings.enemyInstanceSettings;
            }
            else
            {
                // For this branch, the default is taken from the first entry of enemySettings.
                enemyInstanceSettings = LevelEditor.Instance.characters.beneathOptions[LevelEditor.Instance.selectedCharacter.character.bodyType].enemySettings[0].enemyInstanceSettings;
            }
            float health = enemyInstanceSettings.health;
            LevelEditor.Instance.selectedCharacter.character.health = health;
            // The field is refreshed with FloatToString, so it shows the value that was stored.
            // This method does not record a state or recreate objects.
            characterProperties.health.text = FloatToString(health);
        }
    }

    [SkipRename]
    public void ButtonDoUpload()
    {
    }

    [SkipRename]
    public void ButtonDoLoad(int levelIndex)
    {
    }

    [SkipRename]
    public void ButtonDoSave()
    {
    }

    /// <summary>
    /// Opens a help page through GameManager.OpenURL.
    /// </summary>
    [SkipRename]
    public void ButtonHelp()
    {
        GameManager.OpenURL("http://steamcommunity.com/sharedfiles/filedetails/?id=822351096");
    }

    /// <summary>
    /// Play-tests the level with TestingWithCheats off. The flag is set before SaveTemp and
    /// PlayTemp, and SaveTemp comes before PlayTemp, so the test starts from the latest edits.
    /// </summary>
    [SkipRename]
    public void ButtonDoPlay()
    {
        LevelEditor.TestingWithCheats = false;
        LevelEditor.SaveTemp();
        LevelEditor.PlayTemp();
    }

    /// <summary>
    /// Same sequence as ButtonDoPlay, but with TestingWithCheats on.
    /// </summary>
    [SkipRename]
    public void ButtonDoPlayEasy()
    {
        LevelEditor.TestingWithCheats = true;
        LevelEditor.SaveTemp();
        LevelEditor.PlayTemp();
    }

    /// <summary>
    /// Leaves the editor by loading the menu through GameManager.
    /// </summary>
    [SkipRename]
    public void ButtonDoQuit()
    {
        GameManager.LoadMenu(true, false);
    }

    [SkipRename]
    public void ButtonOpenLevelFolder()
    {
        Application.OpenURL("file://" + SaveManager.LocalCreatedLevelsDirectory());
    }

    /// <summary>
    /// Hides the menu overlay and clears the UI selection, so controller focus is not left on a
    /// hidden control. The sub-panels keep their own active state.
    /// </summary>
    [SkipRename]
    public void ButtonCloseMenuOverlay()
    {
        menuOverlay.SetActive(false);
        InputSystem.SelectUIObject(null);
    }

    /// <summary>
    /// Plays the level's combat track only when its index is above zero. On zero or less, neither
    /// the music nor the buttons change.
    /// </summary>
    [SkipRename]
    public void ButtonPlayCombatMusic()
    {
        if (LevelEditor.Instance.ugcLevel.combatMusic > 0)
        {
            // Only combat shows its stop button. The pre-combat and victory buttons go back to
            // "play", matching the single track that PlayMusic now plays.
            LevelEditor.Instance.PlayMusic(LevelEditor.Instance.ugcLevel.combatMusic);
            playCombatMusicButton.SetActive(false);
            stopCombatMusicButton.SetActive(true);
            playPreCombatMusicButton.SetActive(true);
            stopPreCombatMusicButton.SetActive(false);
            playVictoryMusicButton.SetActive(true);
            stopVictoryMusicButton.SetActive(false);
        }
    }

    /// <summary>
    /// Pauses the music and resets all three pairs to "play", whichever track was playing.
    /// </summary>
    [SkipRename]
    public void ButtonStopCombatMusic()
    {
        LevelEditor.Instance.PauseMusic();
        playCombatMusicButton.SetActive(true);
        stopCombatMusicButton.SetActive(false);
        playPreCombatMusicButton.SetActive(true);
        stopPreCombatMusicButton.SetActive(false);
        playVictoryMusicButton.SetActive(true);
        stopVictoryMusicButton.SetActive(false);
    }

    /// <summary>
    /// Same as ButtonPlayCombatMusic, but for preCombatMusic, with only the pre-combat stop button
    /// shown.
    /// </summary>
    [SkipRename]
    public void ButtonPlayPreCombatMusic()
    {
        if (LevelEditor.Instance.ugcLevel.preCombatMusic > 0)
        {
            LevelEditor.Instance.PlayMusic(LevelEditor.Instance.ugcLevel.preCombatMusic);
            playPreCombatMusicButton.SetActive(false);
            stopPreCombatMusicButton.SetActive(true);
            playCombatMusicButton.SetActive(true);
            stopCombatMusicButton.SetActive(false);
            playVictoryMusicButton.SetActive(true);
            stopVictoryMusicButton.SetActive(false);
        }
    }

    /// <summary>
    /// Same as ButtonStopCombatMusic. All three pairs return to "play".
    /// </summary>
    [SkipRename]
    public void ButtonStopPreCombatMusic()
    {
        LevelEditor.Instance.PauseMusic();
        playPreCombatMusicButton.SetActive(true);
        stopPreCombatMusicButton.SetActive(false);
        playCombatMusicButton.SetActive(true);
        stopCombatMusicButton.SetActive(false);
        playVictoryMusicButton.SetActive(true);
        stopVictoryMusicButton.SetActive(false);
    }

    /// <summary>
    /// Acts only when ugcLevel.colorGrading is above zero, passes that value to PlayMusic, and
    /// shows only the victory stop button.
    /// </summary>
    [SkipRename]
    public void ButtonPlayVictoryMusic()
    {
        if (LevelEditor.Instance.ugcLevel.colorGrading > 0)
        {
            LevelEditor.Instance.PlayMusic(LevelEditor.Instance.ugcLevel.colorGrading);
            playCombatMusicButton.SetActive(true);
            stopCombatMusicButton.SetActive(false);
            playPreCombatMusicButton.SetActive(true);
            stopPreCombatMusicButton.SetActive(false);
            playVictoryMusicButton.SetActive(false);
            stopVictoryMusicButton.SetActive(true);
        }
    }

    /// <summary>
    /// Same as the other stop handlers. The music is paused and all three pairs return to "play".
    /// </summary>
    [SkipRename]
    public void ButtonStopVictoryMusic()
    {
        LevelEditor.Instance.PauseMusic();
        playCombatMusicButton.SetActive(true);
        stopCombatMusicButton.SetActive(false);
        playPreCombatMusicButton.SetActive(true);
        stopPreCombatMusicButton.SetActive(false);
        playVictoryMusicButton.SetActive(true);
        stopVictoryMusicButton.SetActive(false);
    }

    /// <summary>
    /// Points the selector window at the material the chosen paint option would edit. Only the
    /// first selected kind is used, in the order room, platform, stairs.
    /// </summary>
    [SkipRename]
    public void ChangedPaintOption()
    {
        if (LevelEditor.Instance.selectedRoom)
        {
            // For rooms and platforms, floor takes priority over walls. If neither toggle is on,
            // the ceiling material is selected.
            if (roomProperties.paintFloor.isOn)
            {
                selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.floorMaterial, false);
                return;
            }
            if (roomProperties.paintWalls.isOn)
            {
                // Walls can hold several materials, but only the first, wallMaterials[0], is shown
                // in the selector.
                selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.wallMaterials[0], false);
                return;
            }
            selectorWindow.Select(LevelEditor.Instance.selectedRoom.roomState.ceilingMaterial, false);
            return;
        }
        else if (LevelEditor.Instance.selectedPlatform)
        {
            if (platformProperties.paintFloor.isOn)
            {
                selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.floorMaterial, false);
                return;
            }
            if (platformProperties.paintWalls.isOn)
            {
                selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.wallMaterials[0], false);
                return;
            }
            selectorWindow.Select(LevelEditor.Instance.selectedPlatform.platformState.ceilingMaterial, false);
            return;
        }
        else if (LevelEditor.Instance.selectedStairs)
        {
            // Stairs have two options. The side material is used when paintSides is on, and the
            // stairs material otherwise.
            if (stairsProperties.paintSides.isOn)
            {
                selectorWindow.Select(LevelEditor.Instance.selectedStairs.stairsInfo.sideMaterial, false);
                return;
            }
            selectorWindow.Select(LevelEditor.Instance.selectedStairs.stairsInfo.stairsMaterial, false);
        }
    }
}
