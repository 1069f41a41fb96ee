/*
 * Connects the level editor's UI controls to the shared LevelEditor singleton. Toggle and
 * text-field handlers copy character settings into the selected character, clamping and rounding
 * each number and writing the cleaned value back into its field. Button handlers switch the
 * editor's main and sub modes through LevelEditor.SetMode. SetButtonsForMode repaints the mode
 * buttons from LevelEditor.CurrentMainMode and CurrentSubMode, shows or hides the selector window,
 * and then refreshes the modifier key help through SetModifierText. FillEnemyDropdowns builds the
 * character dropdown options from EntityManager and LevelEditor data, and the handlers that record
 * state call ugcLevel.RecordState before recreating the rooms, platforms, zones or characters they
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public partial class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// Copies every character property control into the selected character in one pass, so any
    /// control can call it. Toggles that differ from the stored flag, and scale edits, set
    /// createChars, which triggers a state record and a character rebuild at the end. Numeric
    /// fields are parsed, clamped, rounded and written back to both the character and the text
    /// field.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CharacterPropertiesChanged()
    {
        // Returns at once while UpdatingProperties is set, so a handler fired while that flag is
        // up changes nothing on the character.
        if (UpdatingProperties) { return; }
        // With no character selected the method does nothing, and the controls keep whatever was
        // typed.
        if (LevelEditor.Instance.selectedCharacter)
        {
            // Collects whether any change needs the level state recorded and the characters
            // recreated; it is checked once, after all fields are read.
            bool createChars = false;

            // Each boolean toggle follows the same pattern: only a toggle whose state differs from
            // the stored flag is written, and only then is a rebuild requested.
            if (LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst != characterProperties.attackPlayerFirst.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst = characterProperties.attackPlayerFirst.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown != characterProperties.canBeKnockedDown.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown = characterProperties.canBeKnockedDown.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage != characterProperties.survivesBrainDamage.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage = characterProperties.survivesBrainDamage.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown != characterProperties.dropsWeaponOnKnockdown.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown = characterProperties.dropsWeaponOnKnockdown.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons != characterProperties.canPickUpWeapons.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons = characterProperties.canPickUpWeapons.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.ExplodesOnKills != characterProperties.explodesOnKills.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.ExplodesOnKills = characterProperties.explodesOnKills.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.RandomlyMoveBeforeCombat != characterProperties.randomlyMoveBeforeCombat.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.RandomlyMoveBeforeCombat = characterProperties.randomlyMoveBeforeCombat.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.UnbreakableBones != characterProperties.unbreakableBones.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.UnbreakableBones = characterProperties.unbreakableBones.isOn;
            }

            // The vision cone and proximity trigger toggles switch those triggers on or off; their
            // ranges are read from the text fields further down.
            if (LevelEditor.Instance.selectedCharacter.character.useVisionCone != characterProperties.visionConeTrigger.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.useVisionCone = characterProperties.visionConeTrigger.isOn;
            }

            if (LevelEditor.Instance.selectedCharacter.character.useProximityTrigger != characterProperties.proximityTrigger.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.useProximityTrigger = characterProperties.proximityTrigger.isOn;
            }

            // customScale is stored as a byte, with 1 for on and 0 for off. The comparison reads
            // as (customScale == 1) != isOn, so a stored 0 with the toggle on gives false != true,
            // which writes 1.
            if (LevelEditor.Instance.selectedCharacter.character.customScale == 1 != characterProperties.customScale.isOn)
            {
                createChars = true;
                LevelEditor.Instance.selectedCharacter.character.customScale = characterProperties.customScale.isOn ? (byte)1 : (byte)0;
            }

            // Bounds shared by the health clamp and the two scale clamps below.
            const float _MinimumScale = 0.5f;
            const float _MaximumScale = 4f;
            const float _MaximumHealth = 50f;

            float customValue;
            // When ParseFloat fails, the field is left as typed and the stored health is
            // untouched. Otherwise a negative value becomes 0.1, anything above 50 becomes 50, and
            // values in range are rounded to two decimals, e.g. 3.14159 -> 314.159 -> 314 -> 3.14.
            if (ParseFloat(characterProperties.health.text, out customValue))
            {
                if (customValue < 0f)
                { customValue = 0.1f; }
                else if (customValue > _MaximumHealth)
                { customValue = _MaximumHealth; }
                else
                { customValue = Mathf.Round(customValue * 100f) / 100f; }

                customValue = SanitizeFloat(customValue);

                LevelEditor.Instance.selectedCharacter.character.health = customValue;
                // Writes the stored value back so the field shows what was kept, e.g. typing 70
                // leaves the field showing the value 50.
                characterProperties.health.text = FloatToString(customValue);
            }

            // Attack damage uses the same clamp with an upper limit of 10 and is stored as
            // damageMultiplier.
            if (ParseFloat(characterProperties.attackDamage.text, out customValue))
            {
                if (customValue < 0f)
                { customValue = 0.1f; }
                else if (customValue > 10f)
                { customValue = 10f; }
                else
                { customValue = Mathf.Round(customValue * 100f) / 100f; }

                customValue = SanitizeFloat(customValue);

                LevelEditor.Instance.selectedCharacter.character.damageMultiplier = customValue;
                characterProperties.attackDamage.text = FloatToString(customValue);
            }

            // Attack speed is capped at 5 and stored as speedMultiplier.
            if (ParseFloat(characterProperties.attackSpeed.text, out customValue))
            {
                if (customValue < 0f)
                { customValue = 0.1f; }
                else if (customValue > 5f)
                { customValue = 5f; }
                else
                { customValue = Mathf.Round(customValue * 100f) / 100f; }

                customValue = SanitizeFloat(customValue);

                LevelEditor.Instance.selectedCharacter.character.speedMultiplier = customValue;
                characterProperties.attackSpeed.text = FloatToString(customValue);
            }

            // Unlike the fields above, a negative range becomes 0 rather than 0.1; the cap is 50.
            if (ParseFloat(characterProperties.proximityRange.text, out customValue))
            {
                if (customValue < 0f)
                { customValue = 0f; }
                else if (customValue > 50f)
                {customValue = 50f;}
                else
                { customValue = Mathf.Round(customValue * 100f) / 100f; }
                customValue = SanitizeFloat(customValue);

                LevelEditor.Instance.selectedCharacter.character.proximityTriggerRange = customValue;
                characterProperties.proximityRange.text = FloatToString(customValue);
            }

            // Vision cone range uses the same 0 to 50 clamp as the proximity range.
            if (ParseFloat(characterProperties.visionConeRange.text, out customValue))
            {
                if (customValue < 0f)
                { customValue = 0f; }
                else if (customValue > 50f)
                {customValue = 50f;}
                else
                { customValue = Mathf.Round(customValue * 100f) / 100f; }
                customValue = SanitizeFloat(customValue);

                LevelEditor.Instance.selectedCharacter.character.visionConeRange = customValue;
                characterProperties.visionConeRange.text = FloatToString(customValue);
            }

            // minScale is clamped between 0.5 and the character's current maxScale and rounded to
            // three decimals, e.g. 1.23456 -> 1.235. It is handled before maxScale, so the
            // maxScale clamp below sees the new minimum.
            if (ParseFloat(characterProperties.minScale.text, out customValue))
            {
                if (customValue < _MinimumScale)
                { customValue = _MinimumScale; }
                else if (customValue > LevelEditor.Instance.selectedCharacter.character.maxScale)
                { customValue = LevelEditor.Instance.selectedCharacter.character.maxScale; }
                else
                { customValue = Mathf.Round(customValue * 1000f) / 1000f; }
                customValue = SanitizeFloat(customValue);

                if (LevelEditor.Instance.selectedCharacter.character.minScale != customValue)
                {
                    LevelEditor.Instance.selectedCharacter.character.minScale = customValue;
                    createChars = true;
                }
                characterProperties.minScale.text = FloatToString(customValue);
                createChars = true;
            }

            // maxScale is clamped between the minScale just stored and 4. For example, with
            // minScale 2, typing 1.5 stores 2, and typing 9 stores 4.
            if (ParseFloat(characterProperties.maxScale.text, out customValue))
            {
                if (customValue < LevelEditor.Instance.selectedCharacter.character.minScale)
                { customValue = LevelEditor.Instance.selectedCharacter.character.minScale; }
                else if (customValue > _MaximumScale)
                { customValue = _MaximumScale; }
                else
                { customValue = Mathf.Round(customValue * 1000f) / 1000f; }
                customValue = SanitizeFloat(customValue);

                if (LevelEditor.Instance.selectedCharacter.character.maxScale != customValue)
                {
                    LevelEditor.Instance.selectedCharacter.character.maxScale = customValue;
                    createChars = true;
                }

                LevelEditor.Instance.selectedCharacter.character.maxScale = customValue;
                characterProperties.maxScale.text = FloatToString(customValue);
                createChars = true;
            }

            // Records the level state before RecreateCharacters rebuilds the characters from their
            // edited data.
            if (createChars)
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    /// <summary>
    /// The toggle means hide, while SetWallsVisibility takes visibility, so the value is inverted.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void HideWallsChanged()
    {
        LevelEditor.Instance.SetWallsVisibility(!hideWalls.isOn);
    }

    /// <summary>
    /// Toggle on selects the isometric camera, toggle off the free camera.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ChangeCameraMode()
    {
        LevelEditor.Instance.ChangeCamMode(changeCameraMode.isOn ? LevelEditor.CamMode.Iso : LevelEditor.CamMode.Free);
    }

    /// <summary>
    /// Creates the new level first, then closes the menu overlay through the static instance.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonNewLevel()
    {
        LevelEditor.Instance.CreateNewLevel();
        LevelEditorUI.Instance.ButtonCloseMenuOverlay();
    }

    /// <summary>
    /// Repaints the mode buttons from the editor's static mode state. Rooms, Platforms, Stairs and
    /// Logic each have a sub-button group that is fully shown or fully hidden. Props and Characters
    /// only recolour their main button. The method then refreshes the modifier help and decides
    /// whether the selector window is visible.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetButtonsForMode()
    {
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
        {
            // Alpha, interactable and blocksRaycasts are set together, so a hidden group is
            // invisible and cannot take clicks.
            subButtonsGroupRooms.alpha = 1f;
            subButtonsGroupRooms.interactable = true;
            subButtonsGroupRooms.blocksRaycasts = true;

            mainButtonRooms.GetComponent<Image>().color = SelectedButtonColour;
            // Rooms, platforms and stairs all share the AddRooms, EditRooms and PaintRooms sub
            // modes, and only the matching sub button is coloured as selected.
            subButtonAddRooms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonEditRooms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonPaintRooms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? SelectedButtonColour : UnselectedButtonColour;

            // The "(TAB) " prefix goes on the sub mode that follows the current one in the cycle
            // Add, Edit, Paint, Add. For example, in AddRooms the edit button reads "(TAB) EDIT
            // ROOMS".
            subButtonAddRooms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? "(TAB) " + "ADD ROOMS" : "ADD ROOMS";
            subButtonEditRooms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? "(TAB) " + "EDIT ROOMS" : "EDIT ROOMS";
            subButtonPaintRooms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? "(TAB) " + "PAINT ROOMS" : "PAINT ROOMS";
        }
        else
        {
            // Out of this mode the group is hidden. Its sub button colours and labels are left as
            // they were and are repainted on the next entry.
            subButtonsGroupRooms.alpha = 0f;
            subButtonsGroupRooms.interactable = false;
            subButtonsGroupRooms.blocksRaycasts = false;
            mainButtonRooms.GetComponent<Image>().color = UnselectedButtonColour;
        }
        
        // Platforms mirror the rooms block with their own buttons and labels.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
        {
            subButtonsGroupPlatforms.alpha = 1f;
            subButtonsGroupPlatforms.interactable = true;
            subButtonsGroupPlatforms.blocksRaycasts = true;

            mainButtonPlatforms.GetComponent<Image>().color = SelectedButtonColour;
            subButtonAddPlatforms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonEditPlatforms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonPaintPlatforms.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? SelectedButtonColour : UnselectedButtonColour;

            subButtonAddPlatforms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? "(TAB) " + "ADD PLATFORMS" : "ADD PLATFORMS";
            subButtonEditPlatforms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? "(TAB) " + "EDIT PLATFORMS" : "EDIT PLATFORMS";
            subButtonPaintPlatforms.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? "(TAB) " + "PAINT PLATFORMS" : "PAINT PLATFORMS";
        }
        else
        {
            subButtonsGroupPlatforms.alpha = 0f;
            subButtonsGroupPlatforms.interactable = false;
            subButtonsGroupPlatforms.blocksRaycasts = false;
            mainButtonPlatforms.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Stairs mirror the rooms block with their own buttons and labels.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
        {
            subButtonsGroupStairs.alpha = 1f;
            subButtonsGroupStairs.interactable = true;
            subButtonsGroupStairs.blocksRaycasts = true;

            mainButtonStairs.GetComponent<Image>().color = SelectedButtonColour;
            subButtonAddStairs.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonEditStairs.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonPaintStairs.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? SelectedButtonColour : UnselectedButtonColour;

            subButtonAddStairs.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms ? "(TAB) " + "ADD STAIRS" : "ADD STAIRS";
            subButtonEditStairs.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? "(TAB) " + "EDIT STAIRS" : "EDIT STAIRS";
            subButtonPaintStairs.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? "(TAB) " + "PAINT STAIRS" : "PAINT STAIRS";
        }
        else
        {
            subButtonsGroupStairs.alpha = 0f;
            subButtonsGroupStairs.interactable = false;
            subButtonsGroupStairs.blocksRaycasts = false;
            mainButtonStairs.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Logic has only two sub buttons: AddRooms stands for adding a zone and EditRooms for
        // editing logic. The "(TAB) " marker alternates between them.
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic)
        {
            subButtonsGroupLogic.alpha = 1f;
            subButtonsGroupLogic.interactable = true;
            subButtonsGroupLogic.blocksRaycasts = true;

            mainButtonLogic.GetComponent<Image>().color = SelectedButtonColour;
            subButtonAddZone.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonEditLogic.GetComponent<Image>().color = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? SelectedButtonColour : UnselectedButtonColour;
            subButtonAddZone.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.EditRooms ? "(TAB) " + "ADD ZONE" : "ADD ZONE";
            subButtonEditLogic.GetComponentInChildren<Text>().text = LevelEditor.CurrentSubMode == LevelEditor.SubMode.AddRooms ? "(TAB) " + "EDIT LOGIC" : "EDIT LOGIC";
        }
        else
        {
            subButtonsGroupLogic.alpha = 0f;
            subButtonsGroupLogic.interactable = false;
            subButtonsGroupLogic.blocksRaycasts = false;
            mainButtonLogic.GetComponent<Image>().color = UnselectedButtonColour;
        }

        // Props and Characters have no sub groups, so only their main buttons show the selection.
        mainButtonProps.GetComponent<Image>().color = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props ? SelectedButtonColour : UnselectedButtonColour;
        mainButtonCharacters.GetComponent<Image>().color = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters ? SelectedButtonColour : UnselectedButtonColour;

        // Runs on every repaint so the key help always matches the mode just set.
        SetModifierText();

        // The selector window is shown in three cases: in paint sub mode for rooms, platforms or
        // stairs while a room, platform or stairs is selected; in Props mode; or in Characters
        // mode when the selected character has a Weapon or Shield value above 0. In every other
        // case it is hidden.
        if(
        ((LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms || LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs)
        && (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms &&
            (LevelEditor.Instance.selectedRoom != null || LevelEditor.Instance.selectedPlatform != null || LevelEditor.Instance.selectedStairs != null)))
         ||(LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props || (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters && LevelEditor.Instance.selectedCharacter != null && (LevelEditor.Instance.selectedCharacter.character.Weapon>0 || LevelEditor.Instance.selectedCharacter.character.Shield > 0)))
        )
        {
            selectorWindow.Show();
        }
        else
        {
            selectorWindow.Hide();
        }
    }

    /// <summary>
    /// Builds the modifier key help from a table of ModifierKeyInfo entries. Held keys are
    /// highlighted with the selected format. The method also toggles the deselect hint and the
    /// camera help text for the current camera mode.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void SetModifierText()
    {
        string modifierKeyText = "";
        // Rooms, platforms, stairs and most other modes use the room table. Logic mode switches to
        // the prop table only while a prop is selected.
        ModifierKeyInfo[] modifierArray = RoomSubModifierStrings;

        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic)
        {
            if (LevelEditor.Instance.HasSelectedProp())
            {
                modifierArray = LogicPropSubModifierStrings;
            }
        }

        int count = modifierArray.Length;
        bool isObjectSelected = LevelEditor.Instance.HasSelectedObject();
        for (int i = 0; i < count; i++)
        {
            ModifierKeyInfo info = modifierArray[i];
            if (info.editMode == LevelEditor.CurrentMainMode)
            {
                // An entry applies when its mode matches and either the mode has no sub modes or
                // its sub mode matches. Its requiresSelection must also equal the current
                // selection state, so selection-only hints appear only with a selection, and the
                // other hints only without one.
                if (!LevelEditor.DoesModeHaveSubModes(info.editMode) || (info.subMode == LevelEditor.CurrentSubMode))
                {
                    if (info.requiresSelection == isObjectSelected)
                    {
                        // KeyCode.End marks an unused key slot and is never polled. If either the
                        // main key or the alternate key is held, the entry uses the selected
                        // format.
                        if ((info.keyCode != KeyCode.End && Input.GetKey(info.keyCode)) ||
                            (info.keyCodeAlt != KeyCode.End && Input.GetKey(info.keyCodeAlt)))
                        {
                            modifierKeyText += string.Format(ModiferKeyTextFormatSelected, info.textKey, info.textInfo);
                        }
                        else
                        {
                            modifierKeyText += string.Format(ModiferKeyTextFormatUnselected, info.textKey, info.textInfo);
                        }
                    }
                }
            }
        }
        // The deselect hint shows only with a selection, and exactly one camera help text shows
        // when camMode is Iso or Free.
        deselectText.enabled = isObjectSelected ? true : false;
        camHelpIsoText.enabled = LevelEditor.Instance.camMode == LevelEditor.CamMode.Iso ? true : false;
        camHelpFreeText.enabled = LevelEditor.Instance.camMode == LevelEditor.CamMode.Free ? true : false;
        modifierKeysText.text = modifierKeyText;
    }

    /// <summary>
    /// Passes the created level names and both backup lists to the load UI, with the search text
    /// trimmed of surrounding spaces.
    /// </summary>
    public void SetupLoadUIButtons()
    { loadUI.SetupLevelButtons(LevelEditor.CreatedLevelSimpleNames, LevelEditor.CreatedLevelBackups, LevelEditor.CreatedLevelLastSuccessBackups, loadSearch.text.Trim()); }

    /// <summary>
    /// Rebuilds four character dropdowns, and each option index maps to the source arrays.
    /// Appearance uses 0 for "Default for type", then the editor appearances, then 12 custom
    /// entries. Animation uses 0 for "Default Idle", then the editor animations. Enemy type and
    /// body type map index t directly to their arrays.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    private void FillEnemyDropdowns()
    {
        int appearances = EntityManager.Instance.enemyAppearancesForEditorEnums.Length;
        List<string> customStrings = new List<string>(appearances);
        customStrings.Add("Default for type");
        for (int app = 0; app < appearances; app++)
        { customStrings.Add(EnemyAppearance.EnemyApparanceEnumCleanName(EntityManager.Instance.enemyAppearancesForEditorEnums[app])); }

        // Custom entries follow the default entry and the named appearances. With 5 appearances,
        // indices 1 to 5 are named, custom entries start at 6, and the last one is at 17.
        CustomAppearanceStartIndex = 1 + appearances;
        for (int i = 0; i < 12; i++)
        { customStrings.Add("Custom Appearance " + (i + 1)); }


        characterProperties.appearance.ClearOptions();
        characterProperties.appearance.AddOptions(customStrings);

        //fill non-combat animation dropdown
        int numsAnims = EntityManager.Instance.nonCombatAnimationsForEditor.Length;
        // nonCombatAnimationsForEditor holds indices into allNonCombatAnimations. Each label drops
        // "-NoRequiredWeapon" from the animation name, and the "Default Idle" entry shifts every
        // animation up by one.
        List<string> animStrings = new List<string>(numsAnims);

        animStrings.Add("Default Idle");
        for (int a = 0; a < numsAnims; a++)
        {
            string curString = EntityManager.Instance.allNonCombatAnimations[EntityManager.Instance.nonCombatAnimationsForEditor[a]].name;
            curString = curString.Replace("-NoRequiredWeapon", "");
            animStrings.Add(curString);
        }
        characterProperties.nonCombatAnimation.ClearOptions();
        characterProperties.nonCombatAnimation.AddOptions(animStrings);


        //fill character type dropdown
        int enemyTypes = LevelEditor.Instance.characters.enemyTypes.Length;
        // There is no default entry here, so dropdown index t is enemyTypes[t].
        List<string> typeStrings = new List<string>(enemyTypes);
        for (int t = 0; t < enemyTypes; t++)
        { typeStrings.Add(LevelEditor.Instance.characters.enemyTypes[t].name); }

        characterProperties.enemyType.ClearOptions();
        characterProperties.enemyType.AddOptions(typeStrings);

        //fill bodytype dropdown
        int numBodyTypes = LevelEditor.Instance.characters.beneathOptions.Length;
        // renameOptions is read with the same index as beneathOptions, so it must be at least as
        // long. A null or empty rename falls back to the beneathOptions value as a string.
        List<string> bodyTypes = new List<string>(numBodyTypes);
        for (int t = 0; t < numBodyTypes; t++)
        { 
            if(string.IsNullOrEmpty(LevelEditor.Instance.characters.renameOptions[t]))
            { bodyTypes.Add(LevelEditor.Instance.characters.beneathOptions[t].ToString()); }
            else
            { bodyTypes.Add(LevelEditor.Instance.characters.renameOptions[t]); }
        }

        characterProperties.bodyType.ClearOptions();
        characterProperties.bodyType.AddOptions(bodyTypes);
    }

    /// <summary>
    /// Rooms, Platforms and Stairs keep the current sub mode when their main button is pressed.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditRooms()
    { LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.CurrentSubMode); }

    /// <summary>
    /// Props and Characters always enter with EditRooms as the sub mode.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditProps()
    { LevelEditor.SetMode(LevelEditor.EditMode.Props, LevelEditor.SubMode.EditRooms); }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditCharacters()
    { LevelEditor.SetMode(LevelEditor.EditMode.Characters, LevelEditor.SubMode.EditRooms); }

    /// <summary>
    /// Logic always starts in AddRooms, which is its add-zone sub mode.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditLogic()
    { LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.AddRooms); }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditPlatforms()
    { LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.CurrentSubMode); }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonMainEditStairs()
    { LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.CurrentSubMode); }

    /// <summary>
    /// The add, edit and paint sub buttons keep Rooms or Platforms as the main mode and send any
    /// other main mode to Stairs. For example, pressing add while in Logic switches to Stairs in
    /// AddRooms.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonSubAddRooms()
    {
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.AddRooms); }
        else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.AddRooms); }
        else
        { LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.AddRooms); }
    }

    /// <summary>
    /// Same mode choice as the add button, with EditRooms as the sub mode.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonSubEditRooms()
    {
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.EditRooms); }
        else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.EditRooms); ; }
        else
        { LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.EditRooms); }
    }

    /// <summary>
    /// Same mode choice as the add button, with PaintRooms as the sub mode.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonSubPaintRooms()
    {
        if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Rooms, LevelEditor.SubMode.PaintRooms); }
        else if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms)
        { LevelEditor.SetMode(LevelEditor.EditMode.Platforms, LevelEditor.SubMode.PaintRooms); }
        else
        { LevelEditor.SetMode(LevelEditor.EditMode.Stairs, LevelEditor.SubMode.PaintRooms); }
    }

    /// <summary>
    /// The add-zone button reuses the AddRooms sub mode within Logic.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonSubAddZone()
    { LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.AddRooms); }

    /// <summary>
    /// The edit-logic button reuses the EditRooms sub mode within Logic.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonSubEditLogic()
    { LevelEditor.SetMode(LevelEditor.EditMode.Logic, LevelEditor.SubMode.EditRooms); }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonUngroupSelected()
    { LevelEditor.Instance.UngroupSelected(); }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonGroupSelected()
    { LevelEditor.Instance.GroupSelected(); }

    /// <summary>
    /// Moves the selected room vertically by amount, clamps the result to the range -50 to 50, and
    /// rounds it to two decimals. For example, 49.8 + 0.5 = 50.3 becomes 50. A move that would make
    /// the room intersect another room is undone.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonRoomChangeYPosition(float amount)
    {
        if (LevelEditor.Instance.selectedRoom)
        {
            float originalValue = LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition;
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition += amount;

            if (LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition < -50f)
            { LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = -50f; }
            if (LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition > 50f)
            { LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = 50f; }
            LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = Mathf.Round(LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition * 100f) / 100f;

            // If clamping leaves the height unchanged, for example when the room already sits at
            // 50 and amount is positive, nothing is recorded or rebuilt.
            if (originalValue != LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition)
            {
                // The bounds are rebuilt before the intersection test so the test uses the new
                // height. On a hit, the height and bounds are restored and no state is recorded.
                LevelEditor.Instance.selectedRoom.SetupBounds();
                if (LevelEditor.Instance.DoesRoomIntersectAnotherRoom(LevelEditor.Instance.selectedRoom))
                {
                    LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = originalValue;
                    LevelEditor.Instance.selectedRoom.SetupBounds();
                }
                else
                {
                    LevelEditor.Instance.ugcLevel.RecordState();
                    LevelEditor.Instance.RecreateRooms(true);
                }
                // The room properties panel is refreshed whether the move was kept or undone.
                UpdateRoomProperties();
            }
        }
    }

    /// <summary>
    /// Moves the selected platform or, when no platform is selected, the selected zone. It uses the
    /// same clamp and two-decimal rounding as rooms, but with no intersection check.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonPlatformChangeYPosition(float amount)
    {
        if (LevelEditor.Instance.selectedPlatform)
        {
            float originalValue = LevelEditor.Instance.selectedPlatform.roomInfo.yPosition;
            LevelEditor.Instance.selectedPlatform.roomInfo.yPosition += amount;

            if (LevelEditor.Instance.selectedPlatform.roomInfo.yPosition < -50f)
            { LevelEditor.Instance.selectedPlatform.roomInfo.yPosition = -50f; }
            if (LevelEditor.Instance.selectedPlatform.roomInfo.yPosition > 50f)
            { LevelEditor.Instance.selectedPlatform.roomInfo.yPosition = 50f; }
            LevelEditor.Instance.selectedPlatform.roomInfo.yPosition = Mathf.Round(LevelEditor.Instance.selectedPlatform.roomInfo.yPosition * 100f) / 100f;

            if (originalValue != LevelEditor.Instance.selectedPlatform.roomInfo.yPosition)
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreatePlatforms();
                UpdatePlatformProperties();
            }
        }
        else if(LevelEditor.Instance.selectedZone)
        {
            // Zones follow the same steps as platforms but rebuild with RecreateZones and refresh
            // the zone panel.
            float originalValue = LevelEditor.Instance.selectedZone.roomInfo.yPosition;
            LevelEditor.Instance.selectedZone.roomInfo.yPosition += amount;

            if (LevelEditor.Instance.selectedZone.roomInfo.yPosition < -50f)
            { LevelEditor.Instance.selectedZone.roomInfo.yPosition = -50f; }
            if (LevelEditor.Instance.selectedZone.roomInfo.yPosition > 50f)
            { LevelEditor.Instance.selectedZone.roomInfo.yPosition = 50f; }
            LevelEditor.Instance.selectedZone.roomInfo.yPosition = Mathf.Round(LevelEditor.Instance.selectedZone.roomInfo.yPosition * 100f) / 100f;

            if (originalValue != LevelEditor.Instance.selectedZone.roomInfo.yPosition)
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateZones();
                UpdateZoneProperties();
            }
        }
    }
}
