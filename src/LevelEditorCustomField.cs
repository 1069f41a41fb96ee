/*
 * Binds one editable property of a level object to a UI control. Each Setup call stores a default
 * entry, which carries the name, limits and max length, next to the live entry, and fills the
 * label and the control. The change handlers clamp the control's value to those limits and write
 * it to the live entry only when it differs. After each write they call RecordState and then
 * rebuild the level's objects.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorCustomField : MonoBehaviour
{
	public void SetupInt(UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		this.label.text = defaultIntValue.name;
		this.defaultIntValue = defaultIntValue;
		this.intValue = intValue;
		this.inputField.contentType = InputField.ContentType.IntegerNumber;
		this.inputField.text = intValue.value.ToString();
	}

	public void SetupBool(UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue)
	{
		this.label.text = defaultIntValue.name;
		this.defaultIntValue = defaultIntValue;
		this.intValue = intValue;
		// Bool fields share the int entry: 1 shows as on and any other value as off.
		this.toggle.isOn = (intValue.value == 1);
	}

	public void SetupDropdown(UGCExtraObjectInfo.IntValue defaultIntValue, UGCExtraObjectInfo.IntValue intValue, List<string> values)
	{
		this.label.text = defaultIntValue.name;
		this.defaultIntValue = defaultIntValue;
		this.intValue = intValue;
		this.dropdown.ClearOptions();
		this.dropdown.AddOptions(values);
		// For music lists the stored value is a music index, which is mapped to its position in
		// the dropdown; DropdownChanged maps it back.
		if (this.isMusicList)
		{
			this.dropdown.value = LevelEditorUI.Instance.GetListIndexFromMusicIndex(intValue.value);
			return;
		}
		this.dropdown.value = intValue.value;
	}

	public void SetupFloat(UGCExtraObjectInfo.FloatValue defaultFloatValue, UGCExtraObjectInfo.FloatValue floatValue)
	{
		this.label.text = defaultFloatValue.name;
		this.defaultFloatValue = defaultFloatValue;
		this.floatValue = floatValue;
		this.inputField.contentType = InputField.ContentType.DecimalNumber;
		this.inputField.text = floatValue.value.ToString();
	}

	public void SetupString(UGCExtraObjectInfo.StringValue defaultStringValue, UGCExtraObjectInfo.StringValue stringValue)
	{
		this.label.text = defaultStringValue.name;
		this.defaultStringValue = defaultStringValue;
		this.stringValue = stringValue;
		this.inputField.contentType = InputField.ContentType.Standard;
		this.inputField.text = stringValue.value;
	}

	/// <summary>
	/// Returns the character unchanged when input parses as an int within the optional min and max,
	/// and '\0' otherwise. With a min of 10, an input of 5 returns '\0'.
	/// </summary>
	private char IntValidate(string input, char charToValidate)
	{
		int parsedValue = 0;
		if (int.TryParse(input, out parsedValue))
		{
			if (this.defaultIntValue.hasMin && parsedValue < this.defaultIntValue.minValue)
			{
				charToValidate = '\0';
			}
			else if (this.defaultIntValue.hasMax && parsedValue > this.defaultIntValue.maxValue)
			{
				charToValidate = '\0';
			}
		}
		else
		{
			charToValidate = '\0';
		}
		return charToValidate;
	}

	/// <summary>
	/// Same rule as IntValidate, applied to floats.
	/// </summary>
	private char FloatValidate(string input, char charToValidate)
	{
		float parsedValue = 0f;
		if (float.TryParse(input, out parsedValue))
		{
			if (this.defaultFloatValue.hasMin && parsedValue < this.defaultFloatValue.minValue)
			{
				charToValidate = '\0';
			}
			else if (this.defaultFloatValue.hasMax && parsedValue > this.defaultFloatValue.maxValue)
			{
				charToValidate = '\0';
			}
		}
		else
		{
			charToValidate = '\0';
		}
		return charToValidate;
	}

	[SkipRename]
	public void ToggleChanged()
	{
		if (this.intValue != null)
		{
			// Comparing before writing means a toggle that lands on the stored value neither
			// records a state nor rebuilds.
			int newValue = this.toggle.isOn ? 1 : 0;
			if (this.intValue.value != newValue)
			{
				this.intValue.value = newValue;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
	}

	/// <summary>
	/// The slider only feeds float entries, and its value is clamped to the entry's limits before
	/// the compare.
	/// </summary>
	[SkipRename]
	public void SliderChanged()
	{
		if (this.floatValue != null)
		{
			float newValue = this.slider.value;
			if (this.defaultFloatValue.hasMin && newValue < this.defaultFloatValue.minValue)
			{
				newValue = this.defaultFloatValue.minValue;
			}
			if (this.defaultFloatValue.hasMax && newValue > this.defaultFloatValue.maxValue)
			{
				newValue = this.defaultFloatValue.maxValue;
			}
			if (this.floatValue.value != newValue)
			{
				this.floatValue.value = newValue;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
	}

	[SkipRename]
	public void DropdownChanged()
	{
		if (this.intValue != null)
		{
			int newValue;
			if (!this.isMusicList)
			{
				newValue = this.dropdown.value;
			}
			else
			{
				newValue = LevelEditorUI.Instance.GetMusicIndexFromListIndex(this.dropdown.value);
			}
			if (this.intValue.value != newValue)
			{
				this.intValue.value = newValue;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
	}

	[SkipRename]
	public void InputFieldChanged()
	{
		// The int and float branches clamp the parsed number and write the clamped text back to
		// the field. Typing 150 with a max of 100 shows 100 and stores 100. Text that does not
		// parse is ignored and leaves the stored value as it was.
		int intInput;
		if (this.intValue != null && int.TryParse(this.inputField.text, out intInput))
		{
			if (this.defaultIntValue.hasMin && intInput < this.defaultIntValue.minValue)
			{
				intInput = this.defaultIntValue.minValue;
				this.inputField.text = intInput.ToString();
			}
			if (this.defaultIntValue.hasMax && intInput > this.defaultIntValue.maxValue)
			{
				intInput = this.defaultIntValue.maxValue;
				this.inputField.text = intInput.ToString();
			}
			if (this.intValue.value != intInput)
			{
				this.intValue.value = intInput;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
		float floatInput;
		if (this.floatValue != null && float.TryParse(this.inputField.text, out floatInput))
		{
			if (this.defaultFloatValue.hasMin && floatInput < this.defaultFloatValue.minValue)
			{
				floatInput = this.defaultFloatValue.minValue;
				// Clamped floats are written back through SanitizeFloatToString rather than
				// ToString.
				this.inputField.text = LevelEditorUI.SanitizeFloatToString(floatInput);
			}
			if (this.defaultFloatValue.hasMax && floatInput > this.defaultFloatValue.maxValue)
			{
				floatInput = this.defaultFloatValue.maxValue;
				this.inputField.text = LevelEditorUI.SanitizeFloatToString(floatInput);
			}
			if (this.floatValue.value != floatInput)
			{
				this.floatValue.value = floatInput;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
		if (this.stringValue != null)
		{
			string fieldText = this.inputField.text;
			if (this.stringValue.value != fieldText)
			{
				// Text longer than maxLength is cut before storing, so 12 characters with a max of
				// 10 stores the first 10. The field's own text is not changed here.
				if (fieldText.Length > this.defaultStringValue.maxLength)
				{
					fieldText = fieldText.Substring(0, this.defaultStringValue.maxLength);
				}
				this.stringValue.value = fieldText;
				LevelEditor.Instance.ugcLevel.RecordState();
				LevelEditor.Instance.RecreateObjects(false);
			}
		}
	}

	public Text label;

	public Toggle toggle;

	public InputField inputField;

	public Slider slider;

	public Dropdown dropdown;

	/// <summary>
	/// Not serialized, so it is false unless code sets it.
	/// </summary>
	[NonSerialized]
	public bool isMusicList;

	private UGCExtraObjectInfo.IntValue defaultIntValue;

	private UGCExtraObjectInfo.FloatValue defaultFloatValue;

	private UGCExtraObjectInfo.StringValue defaultStringValue;

	private UGCExtraObjectInfo.IntValue intValue;

	private UGCExtraObjectInfo.FloatValue floatValue;

	private UGCExtraObjectInfo.StringValue stringValue;
}
