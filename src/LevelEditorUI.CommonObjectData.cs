/*
 * Drives the level editor's property panels. It shows the panel for the current edit mode and
 * builds the rows for each object's custom settings. It also merges the position, rotation and
 * flag values of a multi-object selection into the values a shared field should display. Custom
 * rows are created from prefabs under a weapon or prop parent, stacked 30 units apart, and tracked
 * in one list so ClearCustomFields can remove them all at once. The GetCommonObjectData overloads
 * start from the first selected object and turn any coordinate that differs across the selection
 * into a fixed marker value, and any disagreeing flag into 2. Numbers are written with the
 * invariant culture through FloatToString and read back through ParseFloat, which also accepts a
 * comma as the decimal mark.
 */
using Rewired;
using Rewired.UI.ControlMapper;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FMODUnity;
using Cysharp.Threading.Tasks;
using System.Globalization;

public partial class LevelEditorUI : MonoBehaviour
{
	private int infoTextFrame = -1;

	private Color colorWhite = new Color(1f, 1f, 1f, 1f);
	private Color colorWhiteHalfAlpha = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Every custom row made by the AddCustom methods, from both the weapon parent and the prop
	/// parent, is added here. ClearCustomFields destroys each row's GameObject and empties the
	/// list, so rows from an earlier selection don't pile up under the new ones.
	/// </summary>
	private List<LevelEditorCustomField> customFields = new List<LevelEditorCustomField>();

	/// <summary>
	/// Shows only the property panels that belong to LevelEditor.CurrentMainMode and hides the
	/// rest. For each group, alpha, blocksRaycasts and interactable are set together, so a hidden
	/// panel is both invisible and unable to take clicks or focus.
	/// </summary>
	public void ModeChanged()
	{
		roomPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms ? 1f : 0f;
		roomPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms;
		roomPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Rooms;

		generalObjectPropertiesGroup.alpha = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props ? 1f : 0f;
		generalObjectPropertiesGroup.blocksRaycasts = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props;
		generalObjectPropertiesGroup.interactable = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props;

		// The weapon, prop and both logic sub-groups are hidden here in every mode; nothing in
		// this method turns them back on.
		weaponPropertiesGroup.alpha = 0f;
		weaponPropertiesGroup.blocksRaycasts = false;
		weaponPropertiesGroup.interactable = false;

		propPropertiesGroup.alpha = 0f;
		propPropertiesGroup.blocksRaycasts = false;
		propPropertiesGroup.interactable = false;

		logicPropertiesGroupZones.alpha = 0f;
		logicPropertiesGroupZones.blocksRaycasts = false;
		logicPropertiesGroupZones.interactable = false;

		logicPropertiesGroupProps.alpha = 0f;
		logicPropertiesGroupProps.blocksRaycasts = false;
		logicPropertiesGroupProps.interactable = false;

		// data_en is reused for each of the four remaining groups; in Stairs mode, for example, it
		// ends true only for stairsPropertiesGroup, and the other three are hidden.
		bool data_en = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Characters;
		characterPropertiesGroup.alpha = data_en ? 1f : 0f;
		characterPropertiesGroup.blocksRaycasts = data_en;
		characterPropertiesGroup.interactable = data_en;

		data_en = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Logic;
		logicPropertiesGroup.alpha = data_en ? 1f : 0f;
		logicPropertiesGroup.blocksRaycasts = data_en;
		logicPropertiesGroup.interactable = data_en;

		data_en = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Platforms;
		platformPropertiesGroup.alpha = data_en ? 1f : 0f;
		platformPropertiesGroup.blocksRaycasts = data_en;
		platformPropertiesGroup.interactable = data_en;

		data_en = LevelEditor.CurrentMainMode == LevelEditor.EditMode.Stairs;
		stairsPropertiesGroup.alpha = data_en ? 1f : 0f;
		stairsPropertiesGroup.blocksRaycasts = data_en;
		stairsPropertiesGroup.interactable = data_en;
	}

	/// <summary>
	/// Hands the icons and categories to the selector window first and only then calls
	/// ChangedPaintOption, so that call runs after the selector holds the new set.
	/// </summary>
	public void SetupSelectorWindow(Texture2D[] icons, params LevelEditorSelector.PanelCategory[] categories)
	{
		selectorWindow.Setup(icons, categories);
		ChangedPaintOption();
	}

	/// <summary>
	/// Unity carries out Destroy at the end of the frame, so the row objects may still exist
	/// briefly. The list is cleared at once, so the next AddCustom call starts from an empty list.
	/// </summary>
	public void ClearCustomFields()
	{
		for(int i = 0; i < customFields.Count; i++)
		{
			Destroy(customFields[i].gameObject);
		}
		customFields.Clear();
	}

	/// <summary>
	/// Creates a toggle row under the weapon parent. The row keeps the prefab's anchored x and
	/// size, and its scale is reset to one. Its y comes from yOffset: row 0 sits at y 0 and row 3
	/// at 3 * -30 = -90, so rows stack downward 30 units apart. SetupBool receives both the default
	/// and the current int value, and the row is then tracked in customFields.
	/// </summary>
	public void AddCustomToggleWeapon(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomBool, weaponCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomBool.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomBool.GetComponent<RectTransform>().sizeDelta;
		customField.SetupBool(defaultIntValue, intValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Same layout as the weapon toggle, but built from prefabCustomField and filled through
	/// SetupInt.
	/// </summary>
	public void AddCustomIntWeapon(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomField, weaponCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomField.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomField.GetComponent<RectTransform>().sizeDelta;
		customField.SetupInt(defaultIntValue, intValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Same layout again from prefabCustomField; the default and current float values go to
	/// SetupFloat.
	/// </summary>
	public void AddCustomFloatWeapon(int yOffset, UGCExtraObjectInfo.FloatValue defaultFloatValue, UGCExtraObjectInfo.FloatValue floatValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomField, weaponCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomField.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomField.GetComponent<RectTransform>().sizeDelta;
		customField.SetupFloat(defaultFloatValue, floatValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Builds a dropdown row from prefabCustomDropdown under the weapon parent, with its options
	/// taken from MusicNamesForDropdowns.
	/// </summary>
	public void AddCustomMusicListWeapon(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomDropdown, weaponCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomDropdown.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomDropdown.GetComponent<RectTransform>().sizeDelta;


		// isMusicList is set before SetupDropdown runs, so the flag is already on the row during
		// setup.
		customField.isMusicList = true;
		customField.SetupDropdown(defaultIntValue, intValue, MusicNamesForDropdowns);
		customFields.Add(customField);
	}

	/// <summary>
	/// Prop counterpart of AddCustomToggleWeapon: same prefab and 30-unit spacing, but parented
	/// under propCustomFieldsParent. Prop rows and weapon rows go into the same customFields list.
	/// </summary>
	public void AddCustomToggleProp(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomBool, propCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomBool.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomBool.GetComponent<RectTransform>().sizeDelta;
		customField.SetupBool(defaultIntValue, intValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Int row for props, laid out like the other rows and filled by SetupInt.
	/// </summary>
	public void AddCustomIntProp(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomField, propCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomField.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomField.GetComponent<RectTransform>().sizeDelta;
		customField.SetupInt(defaultIntValue, intValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Float row for props, laid out the same way and filled by SetupFloat.
	/// </summary>
	public void AddCustomFloatProp(int yOffset, UGCExtraObjectInfo.FloatValue defaultFloatValue, UGCExtraObjectInfo.FloatValue floatValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomField, propCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomField.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomField.GetComponent<RectTransform>().sizeDelta;
		customField.SetupFloat(defaultFloatValue, floatValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// String row for props. It is instantiated from prefabCustomString and filled by SetupString.
	/// </summary>
	public void AddCustomStringProp(int yOffset, UGCExtraObjectInfo.StringValue defaultStringValue, UGCExtraObjectInfo.StringValue stringValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomString, propCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		// Anchored x and size are read from prefabCustomField, not from prefabCustomString, so the
		// string row takes the numeric field's layout.
		Vector2 anchoredPosition = prefabCustomField.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomField.GetComponent<RectTransform>().sizeDelta;
		customField.SetupString(defaultStringValue, stringValue);
		customFields.Add(customField);
	}

	/// <summary>
	/// Prop version of the music dropdown, with the same order: set the flag, then call
	/// SetupDropdown.
	/// </summary>
	public void AddCustomMusicListProp(int yOffset, UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		GameObject fieldObject = Instantiate(prefabCustomDropdown, propCustomFieldsParent);
		fieldObject.transform.localScale = Vector3.one;
		LevelEditorCustomField customField = fieldObject.GetComponent<LevelEditorCustomField>();
		Vector2 anchoredPosition = prefabCustomDropdown.GetComponent<RectTransform>().anchoredPosition;
		customField.GetComponent<RectTransform>().anchoredPosition = new Vector2(anchoredPosition.x, yOffset * -30f);
		customField.GetComponent<RectTransform>().sizeDelta = prefabCustomDropdown.GetComponent<RectTransform>().sizeDelta;


		customField.isMusicList = true;
		customField.SetupDropdown(defaultIntValue, intValue, MusicNamesForDropdowns);
		customFields.Add(customField);
	}

	public void GetCommonObjectData(List<LevelEditorCharacter> objects, out string posX, out string posY, out string posZ, out string rotX, out string rotY, out string rotZ)
	{
		posX = "";
		posY = "";
		posZ = "";

		rotX = "";
		rotY = "";
		rotZ = "";
	}

	/// <summary>
	/// Merges a prop selection and a weapon selection into one set of display strings. Each
	/// coordinate starts from the first prop, or from the first weapon when there are no props. It
	/// becomes the marker -1.1022322E+07f as soon as any other object differs, and is then shown as
	/// "". Any other value is formatted with FloatToString. Flags come only from weapons: 0 or 1
	/// when every weapon agrees, 2 when they don't. At least one list must hold an element, since
	/// the else branch reads objects2[0].
	/// </summary>
	public void GetCommonObjectData(List<LevelEditorProp> objects, List<LevelEditorWeapon> objects2, out string posX, out string posY, out string posZ, out string rotX, out string rotY, out string rotZ, out int canBePickedUpByEnemies, out int fixedInPlace, out int unbreakable, out int staticWeaponProp)
	{
		// With props but no weapons, the four flags keep these zeros.
		canBePickedUpByEnemies = 0;
		fixedInPlace = 0;
		unbreakable = 0;
		staticWeaponProp = 0;

		float combinedPosX, combinedPosY, combinedPosZ;
		float combinedRotX, combinedRotY, combinedRotZ;

		int objectCount = objects.Count;

		int objectCount2 = objects2.Count;

		if(objectCount > 0)
		{
			combinedPosX = objects[0].positionX;
			combinedPosY = objects[0].positionY;
			combinedPosZ = objects[0].positionZ;

			Vector3 eulers = objects[0].rotation.eulerAngles;
			combinedRotX = eulers.x;
			combinedRotY = eulers.y;
			combinedRotZ = eulers.z;

			for(int i = 1; i < objectCount; i++)
			{
				// Comparison is exact float equality. Example: props at X 1.5, 1.5 and 2 give
				// combinedPosX 1.5, which stays 1.5 for the second prop and becomes the marker at
				// the third, so posX ends as "".
				if(objects[i].positionX != combinedPosX)
				{
					combinedPosX = -1.1022322E+07f;
				}
				if(objects[i].positionY != combinedPosY)
				{
					combinedPosY = -1.1022322E+07f;
				}
				if(objects[i].positionZ != combinedPosZ)
				{
					combinedPosZ = -1.1022322E+07f;
				}

				// Rotations are compared axis by axis through eulerAngles, which Unity gives in
				// degrees, again with exact equality.
				eulers = objects[i].rotation.eulerAngles;
				if(eulers.x != combinedRotX)
				{
					combinedRotX = -1.1022322E+07f;
				}
				if(eulers.y != combinedRotY)
				{
					combinedRotY = -1.1022322E+07f;
				}
				if(eulers.z != combinedRotZ)
				{
					combinedRotZ = -1.1022322E+07f;
				}
			}

			if(objectCount2 > 0)
			{
				// Flags are seeded from the first weapon. The loop below starts at 0, so that
				// weapon is also compared against the prop-derived coordinates.
				canBePickedUpByEnemies = objects2[0].canBePickedUpByEnemies ? 1 : 0;
				fixedInPlace = objects2[0].fixedInPlace ? 1 : 0;
				unbreakable = objects2[0].unbreakable ? 1 : 0;
				staticWeaponProp = objects2[0].staticWeaponProp ? 1 : 0;

				for(int i = 0; i < objectCount2; i++)
				{
					// Weapon coordinates are checked against the values left by the props, so one
					// weapon away from the props' shared position clears that field.
					if(objects2[i].positionX != combinedPosX)
					{
						combinedPosX = -1.1022322E+07f;
					}
					if(objects2[i].positionY != combinedPosY)
					{
						combinedPosY = -1.1022322E+07f;
					}
					if(objects2[i].positionZ != combinedPosZ)
					{
						combinedPosZ = -1.1022322E+07f;
					}
					eulers = objects2[i].rotation.eulerAngles;
					if(eulers.x != combinedRotX)
					{
						combinedRotX = -1.1022322E+07f;
					}
					if(eulers.y != combinedRotY)
					{
						combinedRotY = -1.1022322E+07f;
					}
					if(eulers.z != combinedRotZ)
					{
						combinedRotZ = -1.1022322E+07f;
					}

					// Flag merge example: a first weapon with fixedInPlace true gives 1, and a
					// later false gives 0 != 1, so the flag becomes 2. Once it is 2, both 0 and 1
					// differ from it, so it stays 2.
					if((objects2[i].canBePickedUpByEnemies ? 1 : 0) != canBePickedUpByEnemies)
					{
						canBePickedUpByEnemies = 2;
					}

					if((objects2[i].fixedInPlace ? 1 : 0) != fixedInPlace)
					{
						fixedInPlace = 2;
					}

					if((objects2[i].unbreakable ? 1 : 0) != unbreakable)
					{
						unbreakable = 2;
					}

					if((objects2[i].staticWeaponProp ? 1 : 0) != staticWeaponProp)
					{
						staticWeaponProp = 2;
					}
				}
			}
		}
		else
		{
			// Weapons only: objects2[0] seeds every coordinate and flag, and the loop starts at 1.
			combinedPosX = objects2[0].positionX;
			combinedPosY = objects2[0].positionY;
			combinedPosZ = objects2[0].positionZ;
			
			Vector3 eulers = objects2[0].rotation.eulerAngles;
			combinedRotX = eulers.x;
			combinedRotY = eulers.y;
			combinedRotZ = eulers.z;

			canBePickedUpByEnemies = objects2[0].canBePickedUpByEnemies ? 1 : 0;
			fixedInPlace = objects2[0].fixedInPlace ? 1 : 0;
			unbreakable = objects2[0].unbreakable ? 1 : 0;
			staticWeaponProp = objects2[0].staticWeaponProp ? 1 : 0;

			for(int i = 1; i < objectCount2; i++)
			{
				if(objects2[i].positionX != combinedPosX)
				{
					combinedPosX = -1.1022322E+07f;
				}
				if(objects2[i].positionY != combinedPosY)
				{
					combinedPosY = -1.1022322E+07f;
				}
				if(objects2[i].positionZ != combinedPosZ)
				{
					combinedPosZ = -1.1022322E+07f;
				}
				eulers = objects2[i].rotation.eulerAngles;
				if(eulers.x != combinedRotX)
				{
					combinedRotX = -1.1022322E+07f;
				}
				if(eulers.y != combinedRotY)
				{
					combinedRotY = -1.1022322E+07f;
				}
				if(eulers.z != combinedRotZ)
				{
					combinedRotZ = -1.1022322E+07f;
				}

				if((objects2[i].canBePickedUpByEnemies ? 1 : 0) != canBePickedUpByEnemies)
				{
					canBePickedUpByEnemies = 2;
				}

				if((objects2[i].fixedInPlace ? 1 : 0) != fixedInPlace)
				{
					fixedInPlace = 2;
				}

				if((objects2[i].unbreakable ? 1 : 0) != unbreakable)
				{
					unbreakable = 2;
				}

				if((objects2[i].staticWeaponProp ? 1 : 0) != staticWeaponProp)
				{
					staticWeaponProp = 2;
				}
			}
		}

		// The marker is detected by exact equality with the same literal used above, so the two
		// must stay identical.
		posX = combinedPosX == -1.1022322E+07f ? "" : FloatToString(combinedPosX);
		posY = combinedPosY == -1.1022322E+07f ? "" : FloatToString(combinedPosY);
		posZ = combinedPosZ == -1.1022322E+07f ? "" : FloatToString(combinedPosZ);
		rotX = combinedRotX == -1.1022322E+07f ? "" : FloatToString(combinedRotX);
		rotY = combinedRotY == -1.1022322E+07f ? "" : FloatToString(combinedRotY);
		rotZ = combinedRotZ == -1.1022322E+07f ? "" : FloatToString(combinedRotZ);
	}

	/// <summary>
	/// Same merge as the string overload, but it returns raw floats. A mixed coordinate comes out
	/// as the marker -1.1022322E+07f itself, so callers must compare against that exact value
	/// rather than against an empty string.
	/// </summary>
	public void GetCommonObjectData(List<LevelEditorProp> objects, List<LevelEditorWeapon> objects2, out float posX, out float posY, out float posZ, out float rotX, out float rotY, out float rotZ, out int canBePickedUpByEnemies, out int fixedInPlace, out int unbreakable, out int staticWeaponProp)
	{
		canBePickedUpByEnemies = 0;
		fixedInPlace = 0;
		unbreakable = 0;
		staticWeaponProp = 0;

		float combinedPosX, combinedPosY, combinedPosZ;
		float combinedRotX, combinedRotY, combinedRotZ;

		int objectCount = objects.Count;
		int objectCount2 = objects2.Count;

		if(objectCount > 0)
		{
			combinedPosX = objects[0].positionX;
			combinedPosY = objects[0].positionY;
			combinedPosZ = objects[0].positionZ;

			Vector3 eulers = objects[0].rotation.eulerAngles;
			combinedRotX = eulers.x;
			combinedRotY = eulers.y;
			combinedRotZ = eulers.z;

			for(int i = 1; i < objectCount; i++)
			{
				if(objects[i].positionX != combinedPosX)
				{
					combinedPosX = -1.1022322E+07f;
				}
				if(objects[i].positionY != combinedPosY)
				{
					combinedPosY = -1.1022322E+07f;
				}
				if(objects[i].positionZ != combinedPosZ)
				{
					combinedPosZ = -1.1022322E+07f;
				}

				eulers = objects[i].rotation.eulerAngles;
				if(eulers.x != combinedRotX)
				{
					combinedRotX = -1.1022322E+07f;
				}
				if(eulers.y != combinedRotY)
				{
					combinedRotY = -1.1022322E+07f;
				}
				if(eulers.z != combinedRotZ)
				{
					combinedRotZ = -1.1022322E+07f;
				}
			}

			if(objectCount2 > 0)
			{
				canBePickedUpByEnemies = objects2[0].canBePickedUpByEnemies ? 1 : 0;
				fixedInPlace = objects2[0].fixedInPlace ? 1 : 0;
				unbreakable = objects2[0].unbreakable ? 1 : 0;
				staticWeaponProp = objects2[0].staticWeaponProp ? 1 : 0;

				for(int i = 0; i < objectCount2; i++)
				{
					if(objects2[i].positionX != combinedPosX)
					{
						combinedPosX = -1.1022322E+07f;
					}
					if(objects2[i].positionY != combinedPosY)
					{
						combinedPosY = -1.1022322E+07f;
					}
					if(objects2[i].positionZ != combinedPosZ)
					{
						combinedPosZ = -1.1022322E+07f;
					}
					eulers = objects2[i].rotation.eulerAngles;
					if(eulers.x != combinedRotX)
					{
						combinedRotX = -1.1022322E+07f;
					}
					if(eulers.y != combinedRotY)
					{
						combinedRotY = -1.1022322E+07f;
					}
					if(eulers.z != combinedRotZ)
					{
						combinedRotZ = -1.1022322E+07f;
					}

					if((objects2[i].canBePickedUpByEnemies ? 1 : 0) != canBePickedUpByEnemies)
					{
						canBePickedUpByEnemies = 2;
					}

					if((objects2[i].fixedInPlace ? 1 : 0) != fixedInPlace)
					{
						fixedInPlace = 2;
					}

					if((objects2[i].unbreakable ? 1 : 0) != unbreakable)
					{
						unbreakable = 2;
					}

					if((objects2[i].staticWeaponProp ? 1 : 0) != staticWeaponProp)
					{
						staticWeaponProp = 2;
					}
				}
			}
		}
		else
		{
			combinedPosX = objects2[0].positionX;
			combinedPosY = objects2[0].positionY;
			combinedPosZ = objects2[0].positionZ;
			
			Vector3 eulers = objects2[0].rotation.eulerAngles;
			combinedRotX = eulers.x;
			combinedRotY = eulers.y;
			combinedRotZ = eulers.z;

			canBePickedUpByEnemies = objects2[0].canBePickedUpByEnemies ? 1 : 0;
			fixedInPlace = objects2[0].fixedInPlace ? 1 : 0;
			unbreakable = objects2[0].unbreakable ? 1 : 0;
			staticWeaponProp = objects2[0].staticWeaponProp ? 1 : 0;

			for(int i = 1; i < objectCount2; i++)
			{
				if(objects2[i].positionX != combinedPosX)
				{
					combinedPosX = -1.1022322E+07f;
				}
				if(objects2[i].positionY != combinedPosY)
				{
					combinedPosY = -1.1022322E+07f;
				}
				if(objects2[i].positionZ != combinedPosZ)
				{
					combinedPosZ = -1.1022322E+07f;
				}
				eulers = objects2[i].rotation.eulerAngles;
				if(eulers.x != combinedRotX)
				{
					combinedRotX = -1.1022322E+07f;
				}
				if(eulers.y != combinedRotY)
				{
					combinedRotY = -1.1022322E+07f;
				}
				if(eulers.z != combinedRotZ)
				{
					combinedRotZ = -1.1022322E+07f;
				}

				if((objects2[i].canBePickedUpByEnemies ? 1 : 0) != canBePickedUpByEnemies)
				{
					canBePickedUpByEnemies = 2;
				}

				if((objects2[i].fixedInPlace ? 1 : 0) != fixedInPlace)
				{
					fixedInPlace = 2;
				}

				if((objects2[i].unbreakable ? 1 : 0) != unbreakable)
				{
					unbreakable = 2;
				}

				if((objects2[i].staticWeaponProp ? 1 : 0) != staticWeaponProp)
				{
					staticWeaponProp = 2;
				}
			}
		}

		posX = combinedPosX;
		posY = combinedPosY;
		posZ = combinedPosZ;
		rotX = combinedRotX;
		rotY = combinedRotY;
		rotZ = combinedRotZ;
	}

	/// <summary>
	/// Weapons-only merge producing the same strings and 0/1/2 flags as the combined overload.
	/// objects[0] is read before the count is taken, so the list must hold at least one weapon.
	/// </summary>
	public void GetCommonObjectData(List<LevelEditorWeapon> objects, out string posX, out string posY, out string posZ, out string rotX, out string rotY, out string rotZ, out int canBePickedUpByEnemies, out int fixedInPlace, out int unbreakable, out int staticWeaponProp)
	{
		float combinedPosX = objects[0].positionX;
		float combinedPosY = objects[0].positionY;
		float combinedPosZ = objects[0].positionZ;

		Vector3 eulers = objects[0].rotation.eulerAngles;
		float combinedRotX = eulers.x;
		float combinedRotY = eulers.y;
		float combinedRotZ = eulers.z;

		canBePickedUpByEnemies = objects[0].canBePickedUpByEnemies ? 1 : 0;
		fixedInPlace = objects[0].fixedInPlace ? 1 : 0;
		unbreakable = objects[0].unbreakable ? 1 : 0;
		staticWeaponProp = objects[0].staticWeaponProp ? 1 : 0;

		int objectCount;
		{
			objectCount = objects.Count;
			// Starts at 1 because element 0 already seeded every value.
			for(int i = 1; i < objectCount; i++)
			{
				if(objects[i].positionX != combinedPosX)
				{
					combinedPosX = -1.1022322E+07f;
				}
				if(objects[i].positionY != combinedPosY)
				{
					combinedPosY = -1.1022322E+07f;
				}
				if(objects[i].positionZ != combinedPosZ)
				{
					combinedPosZ = -1.1022322E+07f;
				}
				eulers = objects[i].rotation.eulerAngles;
				if(eulers.x != combinedRotX)
				{
					combinedRotX = -1.1022322E+07f;
				}
				if(eulers.y != combinedRotY)
				{
					combinedRotY = -1.1022322E+07f;
				}
				if(eulers.z != combinedRotZ)
				{
					combinedRotZ = -1.1022322E+07f;
				}

				if((objects[i].canBePickedUpByEnemies ? 1 : 0) != canBePickedUpByEnemies)
				{
					canBePickedUpByEnemies = 2;
				}

				if((objects[i].fixedInPlace ? 1 : 0) != fixedInPlace)
				{
					fixedInPlace = 2;
				}

				if((objects[i].unbreakable ? 1 : 0) != unbreakable)
				{
					unbreakable = 2;
				}

				if((objects[i].staticWeaponProp ? 1 : 0) != staticWeaponProp)
				{
					staticWeaponProp = 2;
				}
			}
		}

		posX = combinedPosX == -1.1022322E+07f ? "" : FloatToString(combinedPosX);
		posY = combinedPosY == -1.1022322E+07f ? "" : FloatToString(combinedPosY);
		posZ = combinedPosZ == -1.1022322E+07f ? "" : FloatToString(combinedPosZ);
		rotX = combinedRotX == -1.1022322E+07f ? "" : FloatToString(combinedRotX);
		rotY = combinedRotY == -1.1022322E+07f ? "" : FloatToString(combinedRotY);
		rotZ = combinedRotZ == -1.1022322E+07f ? "" : FloatToString(combinedRotZ);
	}

	/// <summary>
	/// Works through the static Instance, so that instance must be set before this is called.
	/// CursorModeChangedCallCount goes up on every call, even when the type is unchanged.
	/// Cursor.SetCursor runs only when the type actually changes.
	/// </summary>
	public static void SetCursor(CursorType cursorMode)
	{
		CursorModeChangedCallCount += 1;

		if(CurrentCursorMode != cursorMode)
		{
			CurrentCursorMode = cursorMode;
			Texture2D cursor = null;
			// Add, Subtract and Delete use the hotspot (32, 32). Any other type leaves a null
			// texture with a zero hotspot, and Unity's Cursor.SetCursor with a null texture
			// restores the default cursor.
			Vector2 mode;
			mode = default(Vector2);
			if(cursorMode == CursorType.Add)
			{
				cursor = Instance.cursorAdd;
				mode.x = 32f;
				mode.y = 32f;
			}
			else if(cursorMode == CursorType.Subtract)
			{
				cursor = Instance.cursorSubtract;
				mode.x = 32f;
				mode.y = 32f;
			}
			else if(cursorMode == CursorType.Delete)
			{
				cursor = Instance.cursorDelete;
				mode.x = 32f;
				mode.y = 32f;
			}

			Cursor.SetCursor(cursor, mode, CursorMode.Auto);
		}
	}

	public static void InfoText(string text)
	{
	}

	public static void WarningText(string text)
	{
	}

	public static void ErrorText(string text)
	{
	}

	/// <summary>
	/// Formats with the invariant culture, so the decimal mark is always '.' whatever the system
	/// locale, and ParseFloat can read the text back. Example: 1.5f becomes "1.5".
	/// </summary>
	public static string FloatToString(float val)
	{
		return System.Convert.ToString(val, CultureInfo.InvariantCulture.NumberFormat);
	}

	public static string IntegerToString(int val)
	{
		return val.ToString();
	}

	public static string ByteToString(byte val)
	{
		return val.ToString();
	}

	/// <summary>
	/// Returns false with val left at 0 for empty text or for anything Convert.ToSingle rejects. A
	/// null string throws when Length is read. Examples: ".25" becomes "0.25" and parses to 0.25f;
	/// "1,000" becomes "1.000" and parses to 1f, so a comma is never taken as a thousands
	/// separator.
	/// </summary>
	public static bool ParseFloat(string valString, out float val)
	{
		val = 0f;

		if(valString.Length == 0)
		{
			return false;
		}

		// A comma is read as the decimal mark, so "1,5" becomes "1.5".
		valString = valString.Replace(',', '.');

		// Only a leading '.' gets the "0" prefix; "-.5" starts with '-' and is passed on
		// unchanged.
		if(valString[0] == '.')
		{
			valString = "0" + valString;
		}
		else if(valString[0] == ',')
		{
			valString = "0" + valString;
		}

		// Convert.ToSingle throws on malformed or out-of-range text. Both cases are caught and
		// reported as false, with val still 0 from the first assignment.
		try
		{
			val = System.Convert.ToSingle(valString, CultureInfo.InvariantCulture.NumberFormat);
		}
		catch(Exception)
		{
			return false;
		}

		return true;
	}
}
