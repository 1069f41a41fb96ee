/*
 * Connects the level editor's buttons, dropdowns, toggles and text fields to the level data held
 * by LevelEditor.Instance. The handlers change the selected platform, zone, stairs, room wall or
 * character, or change level-wide settings on ugcLevel. Most handlers share one sequence: compare
 * the control's value with the stored one, write it, call ugcLevel.RecordState, rebuild the
 * affected objects with a Recreate call, and refresh the matching properties panel.
 * UpdateLevelSettingsOptions copies stored values back into the controls while the
 * UpdatingGameSettings flag is set, and the level-settings handlers ignore calls made while that
 * flag is true. Music dropdown positions are translated to and from stored music indices through
 * CustomMusicListIndicies and CustomMusicListIndiciesMap.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// Adds amount to the wall height of the selected platform, or of the selected zone when no
    /// platform is selected, so a platform takes precedence if both are set. The result is kept
    /// within 0.1 to 100. Example: a height of 0.3 with amount -0.5 gives -0.2, which is raised to
    /// 0.1.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
	public void ButtonPlatformChangeHeight( float amount )
	{
		if( LevelEditor.Instance.selectedPlatform )
		{
			float oldWallHeight = LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight;
			LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight += amount;
			if( LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight < 0.1f )
			{
				LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight = 0.1f;
			}
            if (LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight > 100f)
            {
                LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight = 100f;
            }

            // State is recorded and platforms are rebuilt only when the clamped height differs
            // from the old one, so pressing +1 at a height of 100 leaves the undo history and
            // scene untouched.
            if ( oldWallHeight != LevelEditor.Instance.selectedPlatform.roomInfo.wallHeight )
			{
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreatePlatforms();
				UpdatePlatformProperties();
			}
		}
        else if(LevelEditor.Instance.selectedZone)
        {
            // Follows the same clamping and change test as the platform branch, but rebuilds zones
            // and refreshes the zone panel instead.
            float oldWallHeight = LevelEditor.Instance.selectedZone.roomInfo.wallHeight;
            LevelEditor.Instance.selectedZone.roomInfo.wallHeight += amount;
            if (LevelEditor.Instance.selectedZone.roomInfo.wallHeight < 0.1f)
            {
                LevelEditor.Instance.selectedZone.roomInfo.wallHeight = 0.1f;
            }
            if (LevelEditor.Instance.selectedZone.roomInfo.wallHeight > 100f)
            {
                LevelEditor.Instance.selectedZone.roomInfo.wallHeight = 100f;
            }

            if (oldWallHeight != LevelEditor.Instance.selectedZone.roomInfo.wallHeight)
            {
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateZones();
                UpdateZoneProperties();
            }
        }
    }

    /// <summary>
    /// Changes the height of the selected stairs. The handler expects selectedStairs to be set and
    /// does not check for null. Height is first held to 0.3 to 100, then the depth/height ratio is
    /// held within fixed bounds.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonStairsChangeHeight(float amount)
    {
        float oldY = LevelEditor.Instance.selectedStairs.stairsInfo.height;

        LevelEditor.Instance.selectedStairs.stairsInfo.height += amount;

        float height = LevelEditor.Instance.selectedStairs.stairsInfo.height;
        if (height < 0.3f)
        {
            height = 0.3f;
        }
        else if (height > 100f)
        {
            height = 100f;
        }

        // The ratio step runs after the range clamp, so the ratio bound wins when the two
        // conflict. Example: depth 5 and height 1.5 give a ratio of 3.33, above 2.6666665, so
        // height becomes 5 / 2.6666665 ≈ 1.875. Depth 5 and height 6 give 0.83, below 1.0416667,
        // so height becomes 4.8. Depth 1 and height 0.3 give 3.33, so height becomes 0.375.
        float steepness = LevelEditor.Instance.selectedStairs.stairsInfo.depth / height;

        if (steepness < 1.0416667f)
        {
            height = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 1.0416667f;
        }
        else if (steepness > 2.6666665f)
        {
            height = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 2.6666665f;
        }

        LevelEditor.Instance.selectedStairs.stairsInfo.height = height;

        // oldY was read before the += was applied, so this compares the final height with the
        // height before the press.
        if (oldY != LevelEditor.Instance.selectedStairs.stairsInfo.height)
        {
            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateStairs();
            UpdateStairsProperties();
        }
    }

    /// <summary>
    /// Width is held to 1.2 to 100 with no ratio check. State is recorded only when the final width
    /// differs from the starting width.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonStairsChangeWidth(float amount)
    {
        float oldWidth = LevelEditor.Instance.selectedStairs.stairsInfo.width;

        LevelEditor.Instance.selectedStairs.stairsInfo.width += amount;

        float width = LevelEditor.Instance.selectedStairs.stairsInfo.width;
        if (width < 1.2f)
        {
            width = 1.2f;
        }
        else if (width > 100f)
        {
            width = 100f;
        }

        LevelEditor.Instance.selectedStairs.stairsInfo.width = width;

        if (oldWidth != LevelEditor.Instance.selectedStairs.stairsInfo.width)
        {
            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateStairs();
            UpdateStairsProperties();
        }
    }

    /// <summary>
    /// Depth is held to 1 to 110. Changing depth here does not reapply the steepness bound to
    /// height, so the depth/height ratio can fall outside the bounds that the height handler
    /// enforces.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonStairsChangeDepth(float amount)
    {
        float oldDepth = LevelEditor.Instance.selectedStairs.stairsInfo.depth;

        LevelEditor.Instance.selectedStairs.stairsInfo.depth += amount;

        float depth = LevelEditor.Instance.selectedStairs.stairsInfo.depth;
        if (depth < 1f)
        {
            depth = 1f;
        }
        else if (depth > 110f)
        {
            depth = 110f;
        }

        LevelEditor.Instance.selectedStairs.stairsInfo.depth = depth;

        if (oldDepth != LevelEditor.Instance.selectedStairs.stairsInfo.depth)
        {
            LevelEditor.Instance.ugcLevel.RecordState();
            LevelEditor.Instance.RecreateStairs();
            UpdateStairsProperties();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonStairsChangeYRotation(float amount)
    {
        // Snaps the current rotation to the nearest multiple of |amount| and then steps by amount.
        // Example: rotation 100 with amount 45 gives Round(2.22)=2, then 2*45+45=135. With amount
        // -45 the result is 2*45-45=45.
        float t = Mathf.Round(LevelEditor.Instance.selectedStairs.stairsInfo.rotationY / Mathf.Abs(amount));
        LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = t * Mathf.Abs(amount) + amount;

        // Only negative results are wrapped, by adding 360 once. For example, 0 with amount -45
        // becomes 315. A result of 360 or more is stored as it is.
        if (LevelEditor.Instance.selectedStairs.stairsInfo.rotationY < 0)
        {
            LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = 360 + LevelEditor.Instance.selectedStairs.stairsInfo.rotationY;
        }

        // Unlike the other stairs handlers, this records state and rebuilds on every call, without
        // comparing the old and new values.
        LevelEditor.Instance.ugcLevel.RecordState();
        LevelEditor.Instance.RecreateStairs();
        UpdateStairsProperties();
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonOpenLastWorkshopLink()
    {
        // The link is opened only when LastWorkshopLink is neither null nor empty.
        if(!string.IsNullOrEmpty(LevelEditor.LastWorkshopLink))
        {
            GameManager.OpenURL(LevelEditor.LastWorkshopLink);
        }
    }

    /// <summary>
    /// Applies the door-type dropdown to the selected wall of the selected room. The rest of the
    /// handler runs only when SetDoorTypeOnSelectedWall returns true.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void DoorTypeOptionChanged()
	{
        if(LevelEditor.Instance.selectedRoom)
        {
            if(LevelEditor.Instance.selectedRoom.SetDoorTypeOnSelectedWall((byte)roomProperties.doorTypes.value))
            {
                // The selected wall index is captured before the rooms are rebuilt and passed to
                // SelectWall afterwards, so the same wall is selected again. A negative index
                // means no wall is selected, and in that case the door prop handling is skipped.
                int oldWallSelected = LevelEditor.Instance.selectedRoom.wallCenterSelected;
                if(oldWallSelected >= 0)
                {
                    UGCLevel.WallConnection wc = LevelEditor.Instance.selectedRoom.GetSelectedWall();
                    byte newDoorType = LevelEditor.Instance.selectedRoom.GetDoorTypeOfSelectedWall(true);

                    // These eight types are the single and double doors, with and without a
                    // coloured key. For these types a door prop is chosen through selectorWindow.
                    // Any other type clears the prop.
                    if (newDoorType == UGCLevel.WallConnection.DoorType_Single ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleRedKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleBlueKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleYellowKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_Double ||
                        newDoorType == UGCLevel.WallConnection.DoorType_DoubleRedKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_DoubleBlueKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_DoubleYellowKey)
                    {
                        // The four single-door types show the single-door options. Every
                        // double-door type falls through to the double-door options.
                        if (newDoorType == UGCLevel.WallConnection.DoorType_Single ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleBlueKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleRedKey ||
                        newDoorType == UGCLevel.WallConnection.DoorType_SingleYellowKey)
                        {
                            LevelEditor.Instance.ShowSingleDoorOptions();
                        }
                        else
                        {
                            LevelEditor.Instance.ShowDoubleDoorOptions();
                        }

                        // If the wall's current doorProp cannot be selected in the list now shown,
                        // the wall gets the first item of the current subcategory, and that item
                        // is selected in the window so the UI and the data match.
                        if (!selectorWindow.Select(wc.doorProp, false))
                        {
                            LevelEditor.Instance.selectedRoom.SetDoorPropOnSelectedWall((byte)selectorWindow.FirstItemInCurrentSubCategory());
                            selectorWindow.Select(selectorWindow.FirstItemInCurrentSubCategory(), false);
                        }
                    }
                    else
                    {
                        // For a wall type that is not a door, prop 0 is stored and selected.
                        LevelEditor.Instance.selectedRoom.SetDoorPropOnSelectedWall(0);
                        selectorWindow.Select(0, false);
                    }
                }

                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateRooms(true);
                // Passes the index captured before the rebuild so the same wall is selected again
                // after RecreateRooms.
                LevelEditor.Instance.selectedRoom.SelectWall(oldWallSelected);
            }
        }
	}

    /// <summary>
    /// Returns '\0' for any character not found in the allowed set, and returns the character
    /// unchanged otherwise. Letters, digits, space and the listed punctuation pass; for example a
    /// tab or an accented letter becomes '\0'.
    /// </summary>
    char LevelNameValidate(char charToValidate)
    {
        if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:".IndexOf(charToValidate) < 0)
        {
            charToValidate = '\0';
        }
        return charToValidate;
    }

    /// <summary>
    /// Works the same way as LevelNameValidate, but the allowed characters come from
    /// ValidPrefabNameChars.
    /// </summary>
    char PrefabNameValidate(char charToValidate)
    {
        if (ValidPrefabNameChars.IndexOf(charToValidate) < 0)
        {
            charToValidate = '\0';
        }

        return charToValidate;
    }

    /// <summary>
    /// Runs only when the body-type dropdown differs from the stored body type. It then resets
    /// every behaviour toggle and multiplier of the character to the defaults of the new type,
    /// which overwrites any values edited before.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void BodyTypeOptionChanged()
	{
		if( LevelEditor.Instance.selectedCharacter )
		{
			if( LevelEditor.Instance.selectedCharacter.character.bodyType != (byte)characterProperties.bodyType.value )
			{
				LevelEditor.Instance.selectedCharacter.character.bodyType = (byte)characterProperties.bodyType.value;
                Enemy.EnemyInstanceSettings eis;
                // Body types below 5 take their defaults from enemyTypes, indexed by the
                // character's enemyType. Body type 5 and above take them from the first
                // enemySettings entry of beneathOptions, indexed by the body type itself.
                if (LevelEditor.Instance.selectedCharacter.character.bodyType < 5)
                {
                    eis = LevelEditor.Instance.characters.enemyTypes[LevelEditor.Instance.selectedCharacter.character.enemyType].settings.enemyInstanceSettings;
                }
                else
                {
                    eis = LevelEditor.Instance.characters.beneathOptions[LevelEditor.Instance.selectedCharacter.character.bodyType].enemySettings[0].enemyInstanceSettings;
                }

                // set toggles to defaults for new body type
                LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst = eis.attackPlayerFirst;
                LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown = eis.canBeKnockedDown;
                LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage = eis.survivesBrainDamage;
                LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown = eis.dropsWeaponOnKnockDown;
                LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons = eis.canPickUpWeapons;
                LevelEditor.Instance.selectedCharacter.character.ExplodesOnKills = eis.explodeOnHits;
                LevelEditor.Instance.selectedCharacter.character.RandomlyMoveBeforeCombat = eis.randomlyMoveBeforeCombat;
                LevelEditor.Instance.selectedCharacter.character.UnbreakableBones = eis.bonesCantBreakWhileAlive;

                // force new values on multipliers
                LevelEditor.Instance.selectedCharacter.character.health = eis.health;
                LevelEditor.Instance.selectedCharacter.character.speedMultiplier = eis.attackSpeedMultiplier;
                LevelEditor.Instance.selectedCharacter.character.damageMultiplier = eis.attackDamageMultiplier;
                LevelEditor.Instance.selectedCharacter.character.useProximityTrigger = eis.useProximitySphere;
                LevelEditor.Instance.selectedCharacter.character.proximityTriggerRange = eis.proximitySphereRange;
                LevelEditor.Instance.selectedCharacter.character.useVisionCone = eis.useVisionCone;
                LevelEditor.Instance.selectedCharacter.character.visionConeRange = eis.visionConeRange;

                LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateCharacters();
			}
		}
	}
	
    /// <summary>
    /// Runs when either the enemy-type dropdown or the body-type dropdown differs from the stored
    /// value, but only enemyType is written here. Defaults are then reloaded exactly as in
    /// BodyTypeOptionChanged.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
	public void EnemyTypeOptionChanged()
	{
		if( LevelEditor.Instance.selectedCharacter )
		{
			if( LevelEditor.Instance.selectedCharacter.character.enemyType != (ushort)characterProperties.enemyType.value
                || LevelEditor.Instance.selectedCharacter.character.bodyType != (byte)characterProperties.bodyType.value)
			{
				LevelEditor.Instance.selectedCharacter.character.enemyType = (ushort)characterProperties.enemyType.value;

                Enemy.EnemyInstanceSettings eis;
                // Uses the same lookup as the body-type handler: below 5 it indexes enemyTypes by
                // the newly set enemyType, otherwise it uses the beneathOptions entry for the body
                // type.
                if (LevelEditor.Instance.selectedCharacter.character.bodyType < 5)
                {
                    eis = LevelEditor.Instance.characters.enemyTypes[LevelEditor.Instance.selectedCharacter.character.enemyType].settings.enemyInstanceSettings;
                }
                else
                {
                    eis = LevelEditor.Instance.characters.beneathOptions[LevelEditor.Instance.selectedCharacter.character.bodyType].enemySettings[0].enemyInstanceSettings;
                }

                // set toggles to defaults for new enemy type
                LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst = eis.attackPlayerFirst;
                LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown = eis.canBeKnockedDown;
                LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage = eis.survivesBrainDamage;
                LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown = eis.dropsWeaponOnKnockDown;
                LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons = eis.canPickUpWeapons;
                LevelEditor.Instance.selectedCharacter.character.ExplodesOnKills = eis.explodeOnHits;
                LevelEditor.Instance.selectedCharacter.character.RandomlyMoveBeforeCombat = eis.randomlyMoveBeforeCombat;
                LevelEditor.Instance.selectedCharacter.character.UnbreakableBones = eis.bonesCantBreakWhileAlive;

                // force new values on multipliers
                LevelEditor.Instance.selectedCharacter.character.health = eis.health;
                LevelEditor.Instance.selectedCharacter.character.speedMultiplier = eis.attackSpeedMultiplier;
                LevelEditor.Instance.selectedCharacter.character.damageMultiplier = eis.attackDamageMultiplier;
                LevelEditor.Instance.selectedCharacter.character.useProximityTrigger = eis.useProximitySphere;
                LevelEditor.Instance.selectedCharacter.character.proximityTriggerRange = eis.proximitySphereRange;
                LevelEditor.Instance.selectedCharacter.character.useVisionCone = eis.useVisionCone;
                LevelEditor.Instance.selectedCharacter.character.visionConeRange = eis.visionConeRange;

                LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateCharacters();
			}
		}
    }

    /// <summary>
    /// Converts the dropdown position to a stored appearance value. Positions before
    /// CustomAppearanceStartIndex are stored as they are, and later ones are shifted up so that the
    /// first custom entry is stored as 500.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void AppearanceOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            int targetAppearanceValue = characterProperties.appearance.value;
            if(targetAppearanceValue >= CustomAppearanceStartIndex)
            {
                // Example: if CustomAppearanceStartIndex were 20, position 22 would become 22 +
                // 480 = 502.
                targetAppearanceValue += 500 - CustomAppearanceStartIndex;
            }

            if (LevelEditor.Instance.selectedCharacter.character.appearance != (ushort)targetAppearanceValue)
            {
                LevelEditor.Instance.selectedCharacter.character.appearance = (ushort)targetAppearanceValue;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    /// <summary>
    /// Stores the dropdown value cast to ushort, and records and rebuilds only when it differs from
    /// the stored value.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void NonCombatAnimationOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            if (LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation != (ushort)characterProperties.nonCombatAnimation.value)
            {
                LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation = (ushort)characterProperties.nonCombatAnimation.value;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    /// <summary>
    /// Stores the dropdown value cast to byte, and records and rebuilds only when it differs from
    /// the stored value.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void FactionOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            if (LevelEditor.Instance.selectedCharacter.character.faction != (byte)characterProperties.faction.value)
            {
                LevelEditor.Instance.selectedCharacter.character.faction = (byte)characterProperties.faction.value;
                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void HasWeaponOptionChanged()
	{
		if( LevelEditor.Instance.selectedCharacter )
		{
            // Any positive Weapon value counts as armed. Switching the toggle on stores 1 rather
            // than any earlier weapon id, and switching it off stores 0.
            bool hasWeapon = LevelEditor.Instance.selectedCharacter.character.Weapon > 0;
			if( hasWeapon != characterProperties.hasWeapon.isOn )
			{
				if( hasWeapon )
				{
					LevelEditor.Instance.selectedCharacter.character.Weapon = 0;
				}
				else
				{
					LevelEditor.Instance.selectedCharacter.character.Weapon = 1;
				}

				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateCharacters();
			}
		}
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void HasShieldOptionChanged()
    {
        if (LevelEditor.Instance.selectedCharacter)
        {
            // Works like the weapon toggle: a positive Shield counts as having a shield, and the
            // handler stores 1 or 0.
            bool hasShield = LevelEditor.Instance.selectedCharacter.character.Shield > 0;
            if (hasShield != characterProperties.hasShield.isOn)
            {
                if (hasShield)
                {
                    LevelEditor.Instance.selectedCharacter.character.Shield = 0;
                }
                else
                {
                    LevelEditor.Instance.selectedCharacter.character.Shield = 1;
                }

                LevelEditor.Instance.ugcLevel.RecordState();
                LevelEditor.Instance.RecreateCharacters();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void LevelNameChanged()
	{
        // The trimmed text is written back to the field first. If ChangeLevelName rejects it, the
        // field shows the level's current name again.
        levelName.text = levelName.text.Trim();
		if( !LevelEditor.Instance.ChangeLevelName( levelName.text ) )
		{
			levelName.text = LevelEditor.Instance.ugcLevel.levelName;		
		}
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void GizmoTypeChanged()
    {
        // Checks move, then rotate, then scale. The first toggle that is on and whose gizmo is not
        // already active decides which type change action is executed.
        RTEditor.EditorGizmoSystem EGS = RTEditor.EditorGizmoSystem.Instance;

        bool bTranslation = EGS.ActiveGizmoType == RTEditor.GizmoType.Translation;
        bool bRotation = EGS.ActiveGizmoType == RTEditor.GizmoType.Rotation;
        bool bScale = EGS.ActiveGizmoType == RTEditor.GizmoType.Scale;

        if (toggleMove.isOn && !bTranslation)
        {
            RTEditor.ActiveGizmoTypeChangeAction activeGizmoTypeChange = new RTEditor.ActiveGizmoTypeChangeAction(EGS.ActiveGizmoType, RTEditor.GizmoType.Translation);
            activeGizmoTypeChange.Execute();
        }
        else if (toggleRotate.isOn && !bRotation)
        {
            RTEditor.ActiveGizmoTypeChangeAction activeGizmoTypeChange = new RTEditor.ActiveGizmoTypeChangeAction(EGS.ActiveGizmoType, RTEditor.GizmoType.Rotation);
            activeGizmoTypeChange.Execute();
        }
        else if (toggleScale.isOn && !bScale)
        {
            // When scale cannot be used, no gizmo change is made. The scale toggle is switched off
            // and the move toggle on, so the UI shows the move mode again.
            if (LevelEditor.Instance.CanUseScale())
            {
                RTEditor.ActiveGizmoTypeChangeAction activeGizmoTypeChange = new RTEditor.ActiveGizmoTypeChangeAction(EGS.ActiveGizmoType, RTEditor.GizmoType.Scale);
                activeGizmoTypeChange.Execute();
            }
            else
            {
                toggleScale.isOn = false;
                toggleMove.isOn = true;
            }            
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void LoadSearchChanged()
    {
        // Rebuilds the load list from the created-level names and their backups, filtered by the
        // trimmed search text.
        string searchText = loadSearch.text.Trim();
        loadUI.SetupLevelButtons(LevelEditor.CreatedLevelSimpleNames, LevelEditor.CreatedLevelBackups, LevelEditor.CreatedLevelLastSuccessBackups, searchText);
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void AmbientLightChanged()
    {
        // Ignored while UpdateLevelSettingsOptions is writing to these fields. This keeps the
        // programmatic text changes from being handled as user edits.
        if (!UpdatingGameSettings)
        {
            int ambientRVal = 0;
            int ambientGVal = 0;
            int ambientBVal = 0;

            // If a field does not parse, TryParse leaves the value at 0 and the field keeps its
            // text, so that channel is stored as 0. A parsed value is clamped to 0–255 and written
            // back, so "300" becomes "255".
            if (Int32.TryParse(ambientRed.text, out ambientRVal))
            {
                ambientRVal = Mathf.Clamp(ambientRVal, 0, 255);
                ambientRed.text = ambientRVal.ToString();
            }
            if (Int32.TryParse(ambientGreen.text, out ambientGVal))
            {
                ambientGVal = Mathf.Clamp(ambientGVal, 0, 255);
                ambientGreen.text = ambientGVal.ToString();
            }
            if (Int32.TryParse(ambientBlue.text, out ambientBVal))
            {
                ambientBVal = Mathf.Clamp(ambientBVal, 0, 255);
                ambientBlue.text = ambientBVal.ToString();
            }
            LevelEditor.Instance.ugcLevel.ambientR = (byte)ambientRVal;
            LevelEditor.Instance.ugcLevel.ambientG = (byte)ambientGVal;
            LevelEditor.Instance.ugcLevel.ambientB = (byte)ambientBVal;



            int fogRVal = 0;
            int fogGVal = 0;
            int fogBVal = 0;

            if (Int32.TryParse(fogRed.text, out fogRVal))
            {
                fogRVal = Mathf.Clamp(fogRVal, 0, 255);
                fogRed.text = fogRVal.ToString();
            }
            if (Int32.TryParse(fogGreen.text, out fogGVal))
            {
                fogGVal = Mathf.Clamp(fogGVal, 0, 255);
                fogGreen.text = fogGVal.ToString();
            }
            if (Int32.TryParse(fogBlue.text, out fogBVal))
            {
                fogBVal = Mathf.Clamp(fogBVal, 0, 255);
                fogBlue.text = fogBVal.ToString();
            }

            LevelEditor.Instance.ugcLevel.fogR = (byte)fogRVal;
            LevelEditor.Instance.ugcLevel.fogG = (byte)fogGVal;
            LevelEditor.Instance.ugcLevel.fogB = (byte)fogBVal;

            // Records state on every call, without comparing the new colours with the old ones.
            LevelEditor.Instance.ugcLevel.RecordState();
        }
    }

    /// <summary>
    /// The duplication offset is kept in SettingsManager as an editor setting, not in ugcLevel.
    /// Each axis that parses is clamped to -500 to 500 and the field shows the clamped value.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void PropDuplicationOffsetChanged()
    {
        if (!UpdatingGameSettings)
        {
            float xVal = 0;
            float yVal = 0;
            float zVal = 0;

            if (ParseFloat(propDuplicationOffsetX.text, out xVal))
            {
                xVal = Mathf.Clamp(xVal, -500, 500);
                propDuplicationOffsetX.text = xVal.ToString();
            }
            if (ParseFloat(propDuplicationOffsetY.text, out yVal))
            {
                yVal = Mathf.Clamp(yVal, -500, 500);
                propDuplicationOffsetY.text = yVal.ToString();
            }
            if (ParseFloat(propDuplicationOffsetZ.text, out zVal))
            {
                zVal = Mathf.Clamp(zVal, -500, 500);
                propDuplicationOffsetZ.text = zVal.ToString();
            }

            // Each axis is saved only when it differs from the value already stored in
            // SettingsManager.
            if(SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetX) != xVal)
            {
                SettingsManager.SaveSetting(SettingsManager.SettingKeys.EditorPropDuplicationOffsetX, xVal, false);
            }
            if (SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetY) != yVal)
            {
                SettingsManager.SaveSetting(SettingsManager.SettingKeys.EditorPropDuplicationOffsetY, yVal, false);
            }
            if (SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetZ) != zVal)
            {
                SettingsManager.SaveSetting(SettingsManager.SettingKeys.EditorPropDuplicationOffsetZ, zVal, false);
            }

            LevelEditor.Instance.ugcLevel.RecordState();
        }
    }

    /// <summary>
    /// Maps a dropdown position to a music index. Any position at or beyond the count of
    /// CustomMusicListIndicies gives 0.
    /// </summary>
    public int GetMusicIndexFromListIndex(int listIndex)
    {
        if(CustomMusicListIndicies.Count > listIndex)
        {
            return CustomMusicListIndicies[listIndex];
        }

        return 0;
    }

    /// <summary>
    /// Works in reverse of GetMusicIndexFromListIndex. A music index not in the map gives list
    /// position 0.
    /// </summary>
    public int GetListIndexFromMusicIndex(int musicIndex)
    {
        if(CustomMusicListIndiciesMap.ContainsKey(musicIndex))
        {
            return CustomMusicListIndiciesMap[musicIndex];
        }

        return 0;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void PreCombatMusicChanged()
    {
        if (!UpdatingGameSettings)
        {
            // The music index is cast to byte before it is compared and stored.
            byte pcm = (byte)GetMusicIndexFromListIndex(preCombatMusic.value);

            if(LevelEditor.Instance.ugcLevel.preCombatMusic != pcm)
            {
                LevelEditor.Instance.ugcLevel.preCombatMusic = pcm;
                LevelEditor.Instance.ugcLevel.RecordState();

                // If either of the other two play buttons is shown, all three button pairs are set
                // back to their play state and the music stops, so no preview keeps going after
                // the selection changes.
                if (playCombatMusicButton.activeSelf || playVictoryMusicButton.activeSelf)
                {
                    playPreCombatMusicButton.SetActive(true);
                    stopPreCombatMusicButton.SetActive(false);

                    playCombatMusicButton.SetActive(true);
                    stopCombatMusicButton.SetActive(false);
                    
                    playVictoryMusicButton.SetActive(true);
                    stopVictoryMusicButton.SetActive(false);

                    LevelEditor.Instance.StopMusic();
                }
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CombatMusicChanged()
    {
        if (!UpdatingGameSettings)
        {
            // Same flow as PreCombatMusicChanged, but for the combat track and its stored field.
            byte cm = (byte)GetMusicIndexFromListIndex(combatMusic.value);

            if (LevelEditor.Instance.ugcLevel.combatMusic != cm)
            {
                LevelEditor.Instance.ugcLevel.combatMusic = cm;
                LevelEditor.Instance.ugcLevel.RecordState();

                if (playPreCombatMusicButton.activeSelf || playVictoryMusicButton.activeSelf)
                {
                    playCombatMusicButton.SetActive(true);
                    stopCombatMusicButton.SetActive(false);

                    playPreCombatMusicButton.SetActive(true);
                    stopPreCombatMusicButton.SetActive(false);

                    playVictoryMusicButton.SetActive(true);
                    stopVictoryMusicButton.SetActive(false);

                    LevelEditor.Instance.StopMusic();
                }
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void VictoryMusicChanged()
    {
        if (!UpdatingGameSettings)
        {
            // The victory selection is stored in ugcLevel.colorGrading, and
            // UpdateLevelSettingsOptions reads it back from that same field.
            byte vm = (byte)GetMusicIndexFromListIndex(victoryMusic.value);

            if (LevelEditor.Instance.ugcLevel.colorGrading != vm)
            {
                LevelEditor.Instance.ugcLevel.colorGrading = vm;
                LevelEditor.Instance.ugcLevel.RecordState();

                if (playCombatMusicButton.activeSelf || playPreCombatMusicButton.activeSelf)
                {
                    playVictoryMusicButton.SetActive(true);
                    stopVictoryMusicButton.SetActive(false);

                    playCombatMusicButton.SetActive(true);
                    stopCombatMusicButton.SetActive(false);

                    playPreCombatMusicButton.SetActive(true);
                    stopPreCombatMusicButton.SetActive(false);

                    LevelEditor.Instance.StopMusic();
                }
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void PlayerTextureChanged()
    {
        if (!UpdatingGameSettings)
        {
            // The dropdown position is stored directly as the texture value, with no index
            // mapping.
            if (LevelEditor.Instance.ugcLevel.playerTexture != (byte)playerTextureDropdown.value)
            {
                LevelEditor.Instance.ugcLevel.playerTexture = (byte)playerTextureDropdown.value;
                LevelEditor.Instance.ugcLevel.RecordState();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void GameSettingsChanged()
    {
        if (!UpdatingGameSettings)
        {
            // Copies each game-mode toggle that differs from the stored flag. State is recorded
            // once at the end, and only if at least one flag changed.
            bool recordChange = false;
            if (LevelEditor.Instance.ugcLevel.GameModeAllKill != gameModeAllKill.isOn)
            {
                LevelEditor.Instance.ugcLevel.GameModeAllKill = gameModeAllKill.isOn;
                recordChange = true;
            }
            if (LevelEditor.Instance.ugcLevel.GameModeEndZone != gameModeEndZone.isOn)
            {
                LevelEditor.Instance.ugcLevel.GameModeEndZone = gameModeEndZone.isOn;
                recordChange = true;
            }
            if (LevelEditor.Instance.ugcLevel.GameModeFriendsTurn != gameModeFriendsTurn.isOn)
            {
                LevelEditor.Instance.ugcLevel.GameModeFriendsTurn = gameModeFriendsTurn.isOn;
                recordChange = true;
            }
            if (LevelEditor.Instance.ugcLevel.GameModePlayerFallDamage != gameModePlayerFallDamage.isOn)
            {
                LevelEditor.Instance.ugcLevel.GameModePlayerFallDamage = gameModePlayerFallDamage.isOn;
                recordChange = true;
            }
            if (LevelEditor.Instance.ugcLevel.GameModeEnemyFallDamage != gameModeEnemyFallDamage.isOn)
            {
                LevelEditor.Instance.ugcLevel.GameModeEnemyFallDamage = gameModeEnemyFallDamage.isOn;
                recordChange = true;
            }

            if (recordChange)
            {
                LevelEditor.Instance.ugcLevel.RecordState();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void UpdateCustomTexturePackLists()
    {
        // Does nothing when customTextureMenu is not assigned.
        if(customTextureMenu)
        {
            customTextureMenu.UpdatePackDropdowns();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void UpdateCustomMusicPackLists()
    {
        // Does nothing when customMusicMenu is not assigned.
        if (customMusicMenu)
        {
            customMusicMenu.UpdatePackDropdowns();
        }
    }

    /// <summary>
    /// Copies the stored level settings and the editor offsets into the controls. Setting a field's
    /// text, a dropdown's value or a toggle's isOn can fire the handlers above, which is why the
    /// flag is raised first.
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void UpdateLevelSettingsOptions()
    {
        UpdatingGameSettings = true;
        ambientRed.text = LevelEditor.Instance.ugcLevel.ambientR.ToString();
        ambientGreen.text = LevelEditor.Instance.ugcLevel.ambientG.ToString();
        ambientBlue.text = LevelEditor.Instance.ugcLevel.ambientB.ToString();

        fogRed.text = LevelEditor.Instance.ugcLevel.fogR.ToString();
        fogGreen.text = LevelEditor.Instance.ugcLevel.fogG.ToString();
        fogBlue.text = LevelEditor.Instance.ugcLevel.fogB.ToString();

        propDuplicationOffsetX.text = FloatToString(SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetX));
        propDuplicationOffsetY.text = FloatToString(SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetY));
        propDuplicationOffsetZ.text = FloatToString(SettingsManager.GetFloat(SettingsManager.SettingKeys.EditorPropDuplicationOffsetZ));

        // Music indices are turned back into dropdown positions. An index with no list entry shows
        // position 0.
        preCombatMusic.value = GetListIndexFromMusicIndex(LevelEditor.Instance.ugcLevel.preCombatMusic);
        combatMusic.value = GetListIndexFromMusicIndex(LevelEditor.Instance.ugcLevel.combatMusic);
        victoryMusic.value = GetListIndexFromMusicIndex(LevelEditor.Instance.ugcLevel.colorGrading);
        playerTextureDropdown.value = LevelEditor.Instance.ugcLevel.playerTexture;

        gameModeAllKill.isOn = LevelEditor.Instance.ugcLevel.GameModeAllKill;
        gameModeEndZone.isOn = LevelEditor.Instance.ugcLevel.GameModeEndZone;
        gameModeFriendsTurn.isOn = LevelEditor.Instance.ugcLevel.GameModeFriendsTurn;
        gameModePlayerFallDamage.isOn = LevelEditor.Instance.ugcLevel.GameModePlayerFallDamage;
        gameModeEnemyFallDamage.isOn = LevelEditor.Instance.ugcLevel.GameModeEnemyFallDamage;

        // Unlike the two Update…PackLists methods, these Setup calls do not check the menus for
        // null. UpdatingGameSettings is cleared only after both menus are set up.
        customTextureMenu.Setup(LevelEditor.Instance.ugcLevel);
        customMusicMenu.Setup(LevelEditor.Instance.ugcLevel);
        UpdatingGameSettings = false;
    }
}
