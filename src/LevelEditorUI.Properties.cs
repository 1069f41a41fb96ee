/*
 * Keeps the level editor's property panels in step with the current selection, in both directions.
 * The Update methods copy the selected character, prop or weapon (or the common values of a
 * multi-selection) into UI widgets, with UpdatingProperties raised for the whole copy. The Changed
 * handlers read the room, platform, zone, logic-prop and stairs widgets back, then clamp and
 * sanitize the numbers and write them into the selected object's data. When a handler sees a real
 * difference, it records an undo state and rebuilds that kind of geometry. Each Changed handler
 * returns at once while UpdatingProperties is set, so refilling widgets never feeds values back
 * into the level.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rewired;
using Beebyte.Obfuscator;


public partial class LevelEditorUI
	:	MonoBehaviour
{

	/// <summary>
	/// Fills the character panel from LevelEditor.Instance.selectedCharacter.character, decides
	/// which widgets stay editable from the body type, and shows or hides the selector window for
	/// the character's weapon or shield.
	/// </summary>
	[SkipRename]
	public void UpdateCharacterProperties() {

		// Setting .value, .text or .isOn on Unity UI widgets raises their change events, so the
		// flag must be set before any widget is written and cleared only at the end.
		UpdatingProperties = true;

		// selectedCharacter is dereferenced here without a check; the null test further down only
		// guards the selector window.
		characterProperties.bodyType.value = LevelEditor.Instance.selectedCharacter.character.bodyType;

		// Both flags come from the same bodyType number. For example, bodyType 5 gives isUnarmed
		// true and customBodyType true, while bodyType 8 gives isUnarmed true and customBodyType
		// false.
		bool isUnarmed = LevelEditor.Instance.selectedCharacter.character.bodyType > 4;
		// body types greater than this are custom, so don't have appearance options
		bool customBodyType = LevelEditor.Instance.selectedCharacter.character.bodyType < 7;

		characterProperties.enemyType.value = LevelEditor.Instance.selectedCharacter.character.enemyType;

		// Stored appearances from 500 upward are moved into the dropdown range that begins at
		// CustomAppearanceStartIndex. For example, 503 becomes CustomAppearanceStartIndex + 3, and
		// values below 500 are used as dropdown indices directly.
		if (LevelEditor.Instance.selectedCharacter.character.appearance >= 500) {
			characterProperties.appearance.value = (LevelEditor.Instance.selectedCharacter.character.appearance - 500) + CustomAppearanceStartIndex;
		} else {
			characterProperties.appearance.value = LevelEditor.Instance.selectedCharacter.character.appearance;
		}

		characterProperties.nonCombatAnimation.value = LevelEditor.Instance.selectedCharacter.character.nonCombatAnimation;
		characterProperties.faction.value = LevelEditor.Instance.selectedCharacter.character.faction;

		// Every numeric field is turned into text through SanitizeFloatToString before it is
		// shown, rather than written straight from the float.
		string healthStr = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.health);
		characterProperties.health.text = healthStr;

		string damageMul = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.damageMultiplier);
		characterProperties.attackDamage.text = damageMul;

		string speedMul = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.speedMultiplier);
		characterProperties.attackSpeed.text = speedMul;

		string proximityRange = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.proximityTriggerRange);
		characterProperties.proximityRange.text = proximityRange;

		string visionConeRange = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.visionConeRange);
		characterProperties.visionConeRange.text = visionConeRange;

		string minScaleStr = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.minScale);
		characterProperties.minScale.text = minScaleStr;

		string maxScaleStr = SanitizeFloatToString(LevelEditor.Instance.selectedCharacter.character.maxScale);
		characterProperties.maxScale.text = maxScaleStr;

		characterProperties.canBeKnockedDown.isOn = LevelEditor.Instance.selectedCharacter.character.CanBeKnockedDown;
		characterProperties.attackPlayerFirst.isOn = LevelEditor.Instance.selectedCharacter.character.AttackPlayerFirst;
		characterProperties.survivesBrainDamage.isOn = LevelEditor.Instance.selectedCharacter.character.SurvivesBrainDamage;
		characterProperties.dropsWeaponOnKnockdown.isOn = LevelEditor.Instance.selectedCharacter.character.DropsWeaponOnKnockdown;
		characterProperties.canPickUpWeapons.isOn = LevelEditor.Instance.selectedCharacter.character.CanPickUpWeapons;
		characterProperties.explodesOnKills.isOn = LevelEditor.Instance.selectedCharacter.character.ExplodesOnKills;
		characterProperties.randomlyMoveBeforeCombat.isOn = LevelEditor.Instance.selectedCharacter.character.RandomlyMoveBeforeCombat;
		characterProperties.unbreakableBones.isOn = LevelEditor.Instance.selectedCharacter.character.UnbreakableBones;
		characterProperties.proximityTrigger.isOn = LevelEditor.Instance.selectedCharacter.character.useProximityTrigger;
		characterProperties.visionConeTrigger.isOn = LevelEditor.Instance.selectedCharacter.character.useVisionCone;
		// customScale is stored as a number, and only the value 1 turns the toggle on; any other
		// value shows it off.
		characterProperties.customScale.isOn = LevelEditor.Instance.selectedCharacter.character.customScale == 1;

		// Weapon and Shield are one-based, with 0 meaning none, so any positive value ticks the
		// toggle.
		characterProperties.hasWeapon.isOn = (LevelEditor.Instance.selectedCharacter.character.Weapon > 0);
		characterProperties.hasShield.isOn = (LevelEditor.Instance.selectedCharacter.character.Shield > 0);

		// Only the appearance dropdown depends on customBodyType; every other widget listed below
		// follows isUnarmed.
		if (customBodyType) {
			characterProperties.appearance.interactable = true;
		} else {
			characterProperties.appearance.interactable = false;
		}

		// When isUnarmed is true, these combat, scale and equipment widgets are locked, but their
		// values were still filled in above. Health, faction, the triggers, unbreakableBones and
		// their ranges stay editable in both branches.
		if (isUnarmed) {
			characterProperties.canBeKnockedDown.interactable = false;
			characterProperties.attackPlayerFirst.interactable = false;
			characterProperties.survivesBrainDamage.interactable = false;
			characterProperties.dropsWeaponOnKnockdown.interactable = false;
			characterProperties.canPickUpWeapons.interactable = false;
			characterProperties.explodesOnKills.interactable = false;
			characterProperties.randomlyMoveBeforeCombat.interactable = false;
			characterProperties.customScale.interactable = false;
			characterProperties.hasWeapon.interactable = false;
			characterProperties.hasShield.interactable = false;
			characterProperties.attackDamage.interactable = false;
			characterProperties.attackSpeed.interactable = false;
			characterProperties.nonCombatAnimation.interactable = false;
			characterProperties.enemyType.interactable = false;
			characterProperties.minScale.interactable = false;
			characterProperties.maxScale.interactable = false;
		} else {
			characterProperties.canBeKnockedDown.interactable = true;
			characterProperties.attackPlayerFirst.interactable = true;
			characterProperties.survivesBrainDamage.interactable = true;
			characterProperties.dropsWeaponOnKnockdown.interactable = true;
			characterProperties.canPickUpWeapons.interactable = true;
			characterProperties.explodesOnKills.interactable = true;
			characterProperties.randomlyMoveBeforeCombat.interactable = true;
			characterProperties.customScale.interactable = true;
			characterProperties.hasWeapon.interactable = true;
			characterProperties.hasShield.interactable = true;
			characterProperties.attackDamage.interactable = true;
			characterProperties.attackSpeed.interactable = true;
			characterProperties.nonCombatAnimation.interactable = true;
			characterProperties.enemyType.interactable = true;
			characterProperties.minScale.interactable = true;
			characterProperties.maxScale.interactable = true;
		}

		// The selector window appears only in Characters mode, for a selected character that
		// carries a weapon or a shield; every other path hides it.
		if (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters) {
			if (LevelEditor.Instance.selectedCharacter)	{
				if (LevelEditor.Instance.selectedCharacter.character.Weapon > 0 || LevelEditor.Instance.selectedCharacter.character.Shield > 0) {
					selectorWindow.Show();
					// Category 0 prefers the weapon and falls back to the shield. Any other
					// category always selects the shield. The stored one-based value is turned
					// into a zero-based index by subtracting 1, so Weapon 3 selects entry 2.
					if (selectorWindow.currentCategory == 0) {
						if (LevelEditor.Instance.selectedCharacter.character.Weapon > 0) {
							selectorWindow.Select(LevelEditor.Instance.selectedCharacter.character.Weapon - 1, false);
						} else {
							// Shield indices are mapped through weapons.GetIndexFromShieldIndex
							// before selection, so shields and weapons share one index space in
							// the selector.
							selectorWindow.Select(LevelEditor.Instance.weapons.GetIndexFromShieldIndex(LevelEditor.Instance.selectedCharacter.character.Shield - 1), false);
						}
					} else {
						selectorWindow.Select(LevelEditor.Instance.weapons.GetIndexFromShieldIndex(LevelEditor.Instance.selectedCharacter.character.Shield - 1), false);
					}
				} else {
					selectorWindow.Hide();

				}
			} else {
				selectorWindow.Hide();
			}
		} else {
			selectorWindow.Hide();
		}

		// Cleared only after the selector window has been updated as well, so Select calls made
		// above are also made while the flag is raised.
		UpdatingProperties = false;

	}

	/// <summary>
	/// Fills the shared position and rotation fields and the custom fields from the single selected
	/// prop, then keeps the paint selector in step with that prop's material. With no selected
	/// prop, only the flag is toggled.
	/// </summary>
	[SkipRename]
	public void UpdatePropProperties() {

		UpdatingProperties = true;

		if (LevelEditor.Instance.selectedProp != null) {

			objectProperties.posX.text = FloatToString(LevelEditor.Instance.selectedProp.positionX);
			objectProperties.posY.text = FloatToString(LevelEditor.Instance.selectedProp.positionY);
			objectProperties.posZ.text = FloatToString(LevelEditor.Instance.selectedProp.positionZ);

			// Rotation is stored as a quaternion and shown as Euler angles, so the three rotation
			// fields may read differently from the angles that were typed earlier, for the same
			// orientation.
			Vector3 euler = LevelEditor.Instance.selectedProp.rotation.eulerAngles;

			objectProperties.rotX.text = FloatToString(euler.x);
			objectProperties.rotY.text = FloatToString(euler.y);
			objectProperties.rotZ.text = FloatToString(euler.z);

			// Props pass themselves as the second argument and null as the first;
			// UpdateWeaponProperties uses the opposite order.
			UGCExtraItemInfo.SetupCustomFields(null, LevelEditor.Instance.selectedProp);

			// If a prop has multiple materials, don't handle them here, this is handled in our multiple cube selection
			bool havePaintOptions = !LevelEditor.Instance.multipleProps && LevelEditor.Instance.DoesPropHaveMaterial();

			// CurrentSelectorSetting is read again in the next test. If ShowPaintOptions switches
			// the selector to Paint, the prop's material is selected in the same call; otherwise
			// it is selected on a later refresh.
			if (CurrentSelectorSetting != SelectorWindowSetting.Paint && havePaintOptions) {
				LevelEditor.Instance.ShowPaintOptions();
			}

			if (havePaintOptions && CurrentSelectorSetting == SelectorWindowSetting.Paint) {
				int materialValue = LevelEditor.Instance.GetPropMaterialValue(LevelEditor.Instance.selectedProp);
				selectorWindow.Select(materialValue, true);
			}

		}

		UpdatingProperties = false;

	}

	/// <summary>
	/// Single-weapon counterpart of UpdatePropProperties. It writes position, rotation and the four
	/// weapon flags from selectedWeapon, which is dereferenced without a null check.
	/// </summary>
	[SkipRename]
	public void UpdateWeaponProperties() {

		UpdatingProperties = true;

		objectProperties.posX.text = FloatToString(LevelEditor.Instance.selectedWeapon.positionX);
		objectProperties.posY.text = FloatToString(LevelEditor.Instance.selectedWeapon.positionY);
		objectProperties.posZ.text = FloatToString(LevelEditor.Instance.selectedWeapon.positionZ);

		Vector3 euler = LevelEditor.Instance.selectedWeapon.rotation.eulerAngles;

		objectProperties.rotX.text = FloatToString(euler.x);
		objectProperties.rotY.text = FloatToString(euler.y);
		objectProperties.rotZ.text = FloatToString(euler.z);

		// The multi-selection refreshes can dim these toggle graphics to half alpha, so a single
		// selection first puts all four back to plain white.
		weaponProperties.canBePickedUpByEnemies.graphic.color = colorWhite;
		weaponProperties.fixedInPlace.graphic.color = colorWhite;
		weaponProperties.unbreakable.graphic.color = colorWhite;
		weaponProperties.staticWeaponProp.graphic.color = colorWhite;

		weaponProperties.unbreakable.isOn = LevelEditor.Instance.selectedWeapon.unbreakable;
		weaponProperties.canBePickedUpByEnemies.isOn = LevelEditor.Instance.selectedWeapon.canBePickedUpByEnemies;
		weaponProperties.fixedInPlace.isOn = LevelEditor.Instance.selectedWeapon.fixedInPlace;
		weaponProperties.staticWeaponProp.isOn = LevelEditor.Instance.selectedWeapon.staticWeaponProp;

		UGCExtraItemInfo.SetupCustomFields(LevelEditor.Instance.selectedWeapon, null);

		UpdatingProperties = false;
	}

	/// <summary>
	/// Raises and clears the flag with no widget work in between.
	/// </summary>
	[SkipRename]
	public void UpdateMultiCharacterProperties() {

		UpdatingProperties = true;

		UpdatingProperties = false;
	}

	/// <summary>
	/// Shows the common values of several selected props together with any selected weapons. Each
	/// flag is 0, 1 or 2, turned into an on state and a graphic color as shown below.
	/// </summary>
	[SkipRename]
	public void UpdateMultiPropProperties() {

		UpdatingProperties = true;

		if (LevelEditor.Instance.multipleProps) {
			string posX, posY, posZ, rotX, rotY, rotZ;
			int canBePickedUpByEnemies, fixedInPlace, isUnbreakable, isStatic;
			// GetCommonObjectData returns the position and rotation fields as text and the four
			// flags as ints, through out parameters.
			GetCommonObjectData(LevelEditor.Instance.selectedProps, LevelEditor.Instance.selectedWeapons, out posX, out posY, out posZ, out rotX, out rotY, out rotZ, out canBePickedUpByEnemies, out fixedInPlace, out isUnbreakable, out isStatic);

			objectProperties.posX.text = posX;
			objectProperties.posY.text = posY;
			objectProperties.posZ.text = posZ;

			objectProperties.rotX.text = rotX;
			objectProperties.rotY.text = rotY;
			objectProperties.rotZ.text = rotZ;

			// A flag of 2 keeps the toggle on but dims its check mark to colorWhiteHalfAlpha. A
			// flag of 1 shows it on in white, and 0 shows it off in white.
			weaponProperties.unbreakable.graphic.color = isUnbreakable == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.unbreakable.isOn = isUnbreakable > 0;

			weaponProperties.canBePickedUpByEnemies.graphic.color = canBePickedUpByEnemies == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.canBePickedUpByEnemies.isOn = canBePickedUpByEnemies > 0;

			weaponProperties.fixedInPlace.graphic.color =  fixedInPlace == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.fixedInPlace.isOn = fixedInPlace > 0;

			weaponProperties.staticWeaponProp.graphic.color = isStatic == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.staticWeaponProp.isOn = isStatic > 0;
		}

		UpdatingProperties = false;

	}

	/// <summary>
	/// Same as UpdateMultiPropProperties, but it reads only the selected weapons, through the other
	/// GetCommonObjectData overload, and runs only when multipleWeapons is set.
	/// </summary>
	[SkipRename]
	public void UpdateMultiWeaponProperties() {

		UpdatingProperties = true;

		if (LevelEditor.Instance.multipleWeapons) {
			string posX, posY, posZ, rotX, rotY, rotZ;
			int canBePickedUpByEnemies, fixedInPlace, isUnbreakable, isStatic;
			GetCommonObjectData(LevelEditor.Instance.selectedWeapons, out posX, out posY, out posZ, out rotX, out rotY, out rotZ, out canBePickedUpByEnemies, out fixedInPlace, out isUnbreakable, out isStatic);

			objectProperties.posX.text = posX;
			objectProperties.posY.text = posY;
			objectProperties.posZ.text = posZ;

			objectProperties.rotX.text = rotX;
			objectProperties.rotY.text = rotY;
			objectProperties.rotZ.text = rotZ;


			// The same 0, 1 or 2 mapping as in the prop version: 2 is dimmed and on, 1 is on, 0 is
			// off.
			weaponProperties.unbreakable.graphic.color = isUnbreakable == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.unbreakable.isOn = isUnbreakable > 0;

			weaponProperties.canBePickedUpByEnemies.graphic.color = canBePickedUpByEnemies == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.canBePickedUpByEnemies.isOn = canBePickedUpByEnemies > 0;

			weaponProperties.fixedInPlace.graphic.color =  fixedInPlace == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.fixedInPlace.isOn = fixedInPlace > 0;

			weaponProperties.staticWeaponProp.graphic.color = isStatic == 2 ? colorWhiteHalfAlpha : colorWhite;
			weaponProperties.staticWeaponProp.isOn = isStatic > 0;
		}

		UpdatingProperties = false;

	}

	/// <summary>
	/// Reads the room panel back into the selected room's roomInfo and rebuilds all rooms if
	/// anything changed. It undoes the height and vertical position when the new bounds would
	/// overlap another room.
	/// </summary>
	[SkipRename]
	public void RoomPropertiesChanged() {

		// Set while an Update method is filling widgets; the change events it raises must not
		// write back into the level.
		if (UpdatingProperties) {
			return;
		}

		if (LevelEditor.Instance.selectedRoom) {

			// make a copy of the original room info
			UGCLevel.RoomInfo originalInfo = new UGCLevel.RoomInfo();
			// This copy is the reference both for deciding whether anything changed and for
			// putting values back after an overlap.
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.CopyTo(originalInfo);

			float val;
			// A field that fails ParseFloat is skipped and keeps its stored value. A parsed wall
			// height is clamped to between 2 and 100 and written back to the field, so typing 150
			// leaves 100 on screen.
			if (ParseFloat(roomProperties.wallHeight.text, out val)) {
				if (val < 2.0f) {
					val = 2.0f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight = val;
				roomProperties.wallHeight.text = FloatToString(val);

			}
			// The vertical position is clamped to between -50 and 50. Values inside that range are
			// also rounded to two decimals, for example 3.14159 becomes Mathf.Round(314.159) / 100
			// = 3.14. A clamped value skips the rounding.
			if (ParseFloat(roomProperties.yPosition.text, out val)) {
				if (val < -50.0f) {
					val = -50.0f;
				} else if (val > 50.0f) {
					val = 50.0f;
				} else {
					// Try to avoid float rounding issues with the room checks
					val = Mathf.Round(val * 100.0f) / 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = val;
				roomProperties.yPosition.text = FloatToString(val);

			}
			// The three UV scales are sanitized but not clamped, and their text fields are not
			// rewritten.
			if (ParseFloat(roomProperties.floorUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleFloor = val;
			}
			if (ParseFloat(roomProperties.wallsUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleWalls = val;
			}
			if (ParseFloat(roomProperties.ceilingUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedRoom.roomState.roomInfo.uvScaleCeiling = val;
			}

			// Toggles are copied every time. When they have not changed, the Equals comparison
			// below still sees no difference.
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveCeiling = roomProperties.ceiling.isOn;
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.haveFloor = roomProperties.floor.isOn;

			// Ceiling backfaces need both a ceiling and the showCeiling toggle; wall backfaces
			// follow allowIntersects alone.
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnCeiling = (roomProperties.ceiling.isOn && roomProperties.showCeiling.isOn);
			LevelEditor.Instance.selectedRoom.roomState.roomInfo.doBackfacesOnWalls = roomProperties.allowIntersects.isOn;

			// if really anything changed, rebuild this room
			if (!originalInfo.Equals(LevelEditor.Instance.selectedRoom.roomState.roomInfo)) {
			

				// The bounds are rebuilt from the edited roomInfo before the overlap test, so the
				// test sees the new height and position.
				LevelEditor.Instance.selectedRoom.SetupBounds();

				// if stuff intersected don't change and cancel
				if (LevelEditor.Instance.DoesRoomIntersectAnotherRoom(LevelEditor.Instance.selectedRoom)) {
					// return things back to normal
					LevelEditor.Instance.selectedRoom.roomState.roomInfo.yPosition = originalInfo.yPosition;
					// Only yPosition and wallHeight are put back, in both the data and the text
					// fields, and the bounds are rebuilt. The method then returns without
					// recording history or recreating rooms.
					roomProperties.yPosition.text = FloatToString(originalInfo.yPosition);

					LevelEditor.Instance.selectedRoom.roomState.roomInfo.wallHeight = originalInfo.wallHeight;
					roomProperties.wallHeight.text = FloatToString(originalInfo.wallHeight);


					// now our bounds match the room again
					LevelEditor.Instance.selectedRoom.SetupBounds();


					// return so we don't continue with recreating the room
					return;

				}



				// save the old state in our history management
				LevelEditor.Instance.ugcLevel.RecordState();

				// Reached only when the edit changed something and caused no overlap. The history
				// entry is recorded first, then every room is rebuilt.
				LevelEditor.Instance.RecreateRooms(true);
			}

		}

	}

	/// <summary>
	/// Reads the platform panel into selectedPlatform.platformState.roomInfo and rebuilds all
	/// platforms when it differs from the copy taken at the start.
	/// </summary>
	[SkipRename]
	public void PlatformPropertiesChanged() {

		if (UpdatingProperties) {
			return;
		}


		if (LevelEditor.Instance.selectedPlatform) {

			// make a copy of the original platform info
			UGCLevel.RoomInfo originalInfo = new UGCLevel.RoomInfo();
			LevelEditor.Instance.selectedPlatform.platformState.roomInfo.CopyTo(originalInfo);

			float val;
			// Platform height is clamped to between 0.1 and 100, and the vertical position to
			// between -50 and 100. Each clamped value is written back to its field.
			if (ParseFloat(platformProperties.height.text, out val)) {
				if (val < 0.1f) {
					val = 0.1f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedPlatform.platformState.roomInfo.wallHeight = val;
				platformProperties.height.text = FloatToString(val);

			}
			// Unlike rooms, platforms get no two-decimal rounding and no overlap check.
			if (ParseFloat(platformProperties.yPosition.text, out val)) {

				if (val < -50.0f) {
					val = -50.0f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedPlatform.platformState.roomInfo.yPosition = val;
				platformProperties.yPosition.text = FloatToString(val);

			}
			// Only the floor UV scale is sanitized before it is stored; the walls and ceiling UV
			// values are stored as parsed.
			if (ParseFloat(platformProperties.floorUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleFloor = val;
			}

			val = SanitizeFloat(val);

			if (ParseFloat(platformProperties.wallsUV.text, out val)) {
				
				LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleWalls = val;
			}

			val = SanitizeFloat(val);

			if (ParseFloat(platformProperties.ceilingUV.text, out val)) {
				
				LevelEditor.Instance.selectedPlatform.platformState.roomInfo.uvScaleCeiling = val;
			}

			// if really anything changed, rebuild this platform
			if (!originalInfo.Equals(LevelEditor.Instance.selectedPlatform.platformState.roomInfo)) {

				// save the old state in our history management
				LevelEditor.Instance.ugcLevel.RecordState();

				// Recording history before the rebuild lets a single edit be stepped back as one
				// change.
				LevelEditor.Instance.RecreatePlatforms();
			}

		}


	}

	/// <summary>
	/// Reads the zone panel into the selected zone and rebuilds all zones when roomInfo or any
	/// zoneState flag differs. dirtyZone collects the flag changes, because Equals on roomInfo does
	/// not cover zoneState.
	/// </summary>
	[SkipRename]
	public void ZonePropertiesChanged() {

		if (UpdatingProperties)	{
			return;
		}


		if (LevelEditor.Instance.selectedZone) {

			// make a copy of the original zone info
			UGCLevel.RoomInfo originalInfo = new UGCLevel.RoomInfo();
			LevelEditor.Instance.selectedZone.roomInfo.CopyTo(originalInfo);

			float val;
			// Zone height and vertical position use the same ranges as platforms: height 0.1 to
			// 100, position -50 to 100.
			if (ParseFloat(zoneProperties.height.text, out val)) {
				if (val < 0.1f) {
					val = 0.1f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedZone.roomInfo.wallHeight = val;
				zoneProperties.height.text = FloatToString(val);

			}
			if (ParseFloat(zoneProperties.yPosition.text, out val)) {

				if (val < -50.0f) {
					val = -50.0f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedZone.roomInfo.yPosition = val;
				zoneProperties.yPosition.text = FloatToString(val);

			}

			// Each flag is compared before it is overwritten. Comparing after the assignment would
			// always find them equal.
			bool dirtyZone = (LevelEditor.Instance.selectedZone.zoneState.EndZone != zoneProperties.endZone.isOn);

			LevelEditor.Instance.selectedZone.zoneState.EndZone = zoneProperties.endZone.isOn;

			dirtyZone = dirtyZone || (LevelEditor.Instance.selectedZone.zoneState.StartCombat != zoneProperties.startsCombat.isOn);

			LevelEditor.Instance.selectedZone.zoneState.StartCombat = zoneProperties.startsCombat.isOn;

			// For these three flags, the stored value is only written when it differs from the
			// toggle.
			if (zoneProperties.worksOnce.isOn != LevelEditor.Instance.selectedZone.zoneState.WorksOnce) {
				LevelEditor.Instance.selectedZone.zoneState.WorksOnce = zoneProperties.worksOnce.isOn;
				dirtyZone = true;
			}

			if (zoneProperties.killsEnemies.isOn != LevelEditor.Instance.selectedZone.zoneState.KillEnemies) {
				LevelEditor.Instance.selectedZone.zoneState.KillEnemies = zoneProperties.killsEnemies.isOn;
				dirtyZone = true;
			}

			if (zoneProperties.killsPlayers.isOn != LevelEditor.Instance.selectedZone.zoneState.KillPlayers) {
				LevelEditor.Instance.selectedZone.zoneState.KillPlayers = zoneProperties.killsPlayers.isOn;
				dirtyZone = true;
			}


			// logicEffect dropdown values: 0 is toggle, 1 is on, 2 is off. Any other value leaves
			// all three false, so LogicToggle becomes false and LogicOn is left as it was.
			bool LogicToggleVal = zoneProperties.logicEffect.value == 0;
			bool LogicOnVal = zoneProperties.logicEffect.value == 1;
			bool LogicOffVal = zoneProperties.logicEffect.value == 2;

			if (LevelEditor.Instance.selectedZone.zoneState.LogicToggle != LogicToggleVal) {
				LevelEditor.Instance.selectedZone.zoneState.LogicToggle = LogicToggleVal;
				dirtyZone = true;
			}

			// LogicOn is true for both toggle and on. For example, choosing 0 sets LogicToggle
			// true and LogicOn true, while choosing 2 sets LogicToggle false and LogicOn false.
			// Each is written only when it differs.
			if (LogicOffVal && LevelEditor.Instance.selectedZone.zoneState.LogicOn){
				LevelEditor.Instance.selectedZone.zoneState.LogicOn = false;
				dirtyZone = true;
			} else if (!LevelEditor.Instance.selectedZone.zoneState.LogicOn && (LogicOnVal || LogicToggleVal) ) {
				LevelEditor.Instance.selectedZone.zoneState.LogicOn = true;
				dirtyZone = true;
			}

			// triggerWhen value 0 sets OnEnter true; every other dropdown value sets it false.
			bool OnEnterVal = (zoneProperties.triggerWhen.value == 0);
			if (LevelEditor.Instance.selectedZone.zoneState.OnEnter != OnEnterVal) {
				LevelEditor.Instance.selectedZone.zoneState.OnEnter = OnEnterVal;
				dirtyZone = true;
			}


			// if really anything changed, rebuild the zones
			if (dirtyZone || !originalInfo.Equals(LevelEditor.Instance.selectedZone.roomInfo)) {

				// save the old state in our history management
				LevelEditor.Instance.ugcLevel.RecordState();

				// Rebuilds every zone, not only the selected one.
				LevelEditor.Instance.RecreateZones();
			}

		}


	}

	/// <summary>
	/// Updates the logic connection attached to the selected prop from the logic panel. It records
	/// history and rebuilds zones only when a field actually changes.
	/// </summary>
	[SkipRename]
	public void LogicPropPropertiesChanged() {

		if (UpdatingProperties)	{
			return;
		}


		if (LevelEditor.Instance.HasSelectedProp()) {

			bool changed = false;

			// The connection is looked up by the selected prop's id, with true passed as the
			// second argument, and edited in place.
			UGCLevel.LogicConnection logicConnection = LevelEditor.Instance.ugcLevel.GetLogicConnectionForProp(LevelEditor.Instance.selectedProp.id, true);


			// Each field is written only if it differs, and changed records whether any write
			// happened.
			if (logicConnection.LogicCanUnpress != logicPropProperties.canUnpress.isOn) {
				logicConnection.LogicCanUnpress = logicPropProperties.canUnpress.isOn;
				changed = true;
			}


			// Same dropdown mapping as the zone panel: 0 is toggle, 1 is on, 2 is off.
			bool LogicToggleVal = logicPropProperties.logicEffect.value == 0;
			bool LogicOnVal = logicPropProperties.logicEffect.value == 1;
			bool LogicOffVal = logicPropProperties.logicEffect.value == 2;

			if (logicConnection.LogicToggle != LogicToggleVal) {
				logicConnection.LogicToggle = LogicToggleVal;
				changed = true;
			}

			if (LogicOffVal && logicConnection.LogicOn){
				logicConnection.LogicOn = false;
				changed = true;
			} else if (!logicConnection.LogicOn && (LogicOnVal || LogicToggleVal) ) {
				logicConnection.LogicOn = true;
				changed = true;
			}

			// if really anything changed, rebuild the zones
			if (changed) {

				// save the old state in our history management
				LevelEditor.Instance.ugcLevel.RecordState();

				// Logic connections are rebuilt through RecreateZones, the same call the zone
				// panel uses.
				LevelEditor.Instance.RecreateZones();
			}

		}


	}

	/// <summary>
	/// Reads the stairs panel into selectedStairs.stairsInfo, with depth parsed before height
	/// because the height limit depends on the depth. It rebuilds all stairs when anything differs
	/// from the copy.
	/// </summary>
	[SkipRename]
	public void StairsPropertiesChanged() {

		if (UpdatingProperties)	{
			return;
		}

		if (LevelEditor.Instance.selectedStairs) {

			// make a copy of the original stairs info
			UGCLevel.StairsInfo originalInfo = new UGCLevel.StairsInfo();
			LevelEditor.Instance.selectedStairs.stairsInfo.CopyTo(originalInfo);

			float val;
			// Depth is clamped to between 1 and 110 and stored at once, so the height check below
			// uses the new depth.
			if (ParseFloat(stairsProperties.depth.text, out val)) {
				if (val < 1.0f) {
					val = 1.0f;
				} else if (val > 110.0f) {
					val = 110.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedStairs.stairsInfo.depth = val;
				stairsProperties.depth.text = FloatToString(val);

			}

			// Height is first clamped to between 0.3 and 100 and then bounded again by the ratio
			// depth / height.
			if (ParseFloat(stairsProperties.height.text, out val)) {

				if (val < 0.3f) {
					val = 0.3f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				// If the ratio falls outside 1.0416667 to 2.6666665, height is recomputed from
				// depth. For example, depth 5 and height 1 give a ratio of 5, so height becomes 5
				// / 2.6666665 ≈ 1.875. Depth 5 and height 10 give 0.5, so height becomes 5 /
				// 1.0416667 ≈ 4.8.
				float steepness = LevelEditor.Instance.selectedStairs.stairsInfo.depth / val;

				if (steepness < 1.0416667f) {
					val = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 1.0416667f;
				} else if (steepness > 2.6666665f) {
					val = LevelEditor.Instance.selectedStairs.stairsInfo.depth / 2.6666665f;
				}

				LevelEditor.Instance.selectedStairs.stairsInfo.height = val;
				stairsProperties.height.text = FloatToString(val);

			}

			// Width is clamped to between 1.2 and 100 and written back to its field.
			if (ParseFloat(stairsProperties.width.text, out val)) {
				if (val < 1.2f) {
					val = 1.2f;
				} else if (val > 100.0f) {
					val = 100.0f;
				}
				val = SanitizeFloat(val);

				LevelEditor.Instance.selectedStairs.stairsInfo.width = val;
				stairsProperties.width.text = FloatToString(val);

			}
			// The UV scales and rotationY are sanitized but not clamped, and their fields are not
			// rewritten.
			if (ParseFloat(stairsProperties.sideUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleWalls = val;
			}
			if (ParseFloat(stairsProperties.topUV.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedStairs.stairsInfo.uvScaleStairs = val;
			}
			if (ParseFloat(stairsProperties.rotationY.text, out val)) {
				
				val = SanitizeFloat(val);
				LevelEditor.Instance.selectedStairs.stairsInfo.rotationY = val;
			}

			// Copied on every call; when it has not changed, it leaves the comparison below
			// unaffected.
			LevelEditor.Instance.selectedStairs.stairsInfo.openUnder = stairsProperties.openUnder.isOn;

			// if really anything changed, rebuild the stairs
			if (!originalInfo.Equals(LevelEditor.Instance.selectedStairs.stairsInfo)) {

				// save the old state in our history management
				LevelEditor.Instance.ugcLevel.RecordState();

				// Rebuilds every stairs object after the history entry has been recorded.
				LevelEditor.Instance.RecreateStairs();
			}

		}


	}

}
