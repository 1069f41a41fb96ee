using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class SettingSlider : MonoBehaviour
{
	private const string FloatStringFormat = "0.0#";
	private const string SuffixTextFormat = " ({0})";

	public string settingName;
	public SettingsManager.SettingKeys setting;
	public Slider slider;
	public bool suffixValue;
	public string defaultText;
	public UnityEngine.UI.Text headerText;

	#if !PTTR_PAID_ONLY
	private void OnEnable()
	{
		if(slider.wholeNumbers)
		{
			slider.value = SettingsManager.GetInt(setting);
		}
		else
		{
			slider.value = SettingsManager.GetFloat(setting);
		}

		if(suffixValue)
		{
			SetSuffixText();
		}
	}

	private void Start()
	{
		if(suffixValue)
		{
			SetSuffixText();
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void SliderChanged()
	{
		if(slider.wholeNumbers)
		{
			SettingsManager.SaveSetting(setting, Mathf.RoundToInt(slider.value));
		}
		else
		{
			SettingsManager.SaveSetting(setting, slider.value);
		}
		
		if(suffixValue)
		{
			SetSuffixText();
		}
	}

	public void SetValue(float newValue)
	{
		slider.SetValueWithoutNotify(newValue);
		SliderChanged();
	}

	public void SetSuffixText()
	{
		if(slider.wholeNumbers)
		{
			headerText.text = LocalisationManager.Translate(defaultText) + string.Format(SuffixTextFormat, Mathf.RoundToInt(slider.value).ToString());
		}
		else
		{
			headerText.text = LocalisationManager.Translate(defaultText) + string.Format(SuffixTextFormat, slider.value.ToString(FloatStringFormat));
		}
	}

	public void SetValueToSettingValue()
	{
		if(slider.wholeNumbers)
		{
			slider.value = SettingsManager.GetInt(setting);
		}
		else
		{
			slider.value = SettingsManager.GetFloat(setting);
		}

		if(suffixValue)
		{
			SetSuffixText();
		}
	}
	#endif
}
