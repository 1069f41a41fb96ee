/*
 * Edits the colour, specular and smoothness of a user-defined material while one is selected in
 * the editor. Update shows or hides the panel through its CanvasGroup and reloads the fields when
 * the selection changes. It also pushes picker colour and slider values into both the level's
 * stored material data and the live Material. Selector indices of 10000 and above map to custom
 * material slots at index minus 10000. SliderChanged and TextFieldChanged respond to UI events and
 * write back to the stored data, while the UpdatingValues flag stops them reacting while fields
 * are being filled in.
 */
using Beebyte.Obfuscator;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorCustomMaterialUI : MonoBehaviour
{
	private void OnEnable()
	{
		// Every other method uses canvasGroup, so it must be fetched here before the first Update
		// runs.
		this.canvasGroup = base.GetComponent<CanvasGroup>();
	}

	public void Show()
	{
		this.canvasGroup.alpha = 1f;
		this.canvasGroup.interactable = true;
		this.canvasGroup.blocksRaycasts = true;
	}

	public void Hide()
	{
		this.canvasGroup.alpha = 0f;
		this.canvasGroup.interactable = false;
		this.canvasGroup.blocksRaycasts = false;
	}

	private void Update()
	{
		// The panel applies when painting rooms, or in props mode with a prop that has a material,
		// and only while the selector category is 1 and the selected entry is a custom one (index
		// 10000 or more).
		bool shouldShow = (LevelEditor.CurrentSubMode == LevelEditor.SubMode.PaintRooms || (LevelEditor.CurrentMainMode == LevelEditor.EditMode.Props && LevelEditor.Instance.DoesPropHaveMaterial())) && LevelEditorUI.Instance.selectorWindow.currentCategory == 1 && LevelEditorUI.Instance.selectorWindow.currentIndex >= 10000;
		// blocksRaycasts doubles as the visibility state, so Show and Hide run only when that
		// state changes, not every frame.
		if (this.canvasGroup.blocksRaycasts && !shouldShow)
		{
			this.Hide();
		}
		else if (!this.canvasGroup.blocksRaycasts && shouldShow)
		{
			this.Show();
		}
		if (!this.canvasGroup.blocksRaycasts)
		{
			return;
		}
		// previousIndex starts at -1, so the first visible frame always loads the selected
		// material's values.
		if (LevelEditorUI.Instance.selectorWindow.currentIndex != this.previousIndex)
		{
			// Raised while fields are filled, because setting slider values and field text fires
			// their change events, which SliderChanged and TextFieldChanged must ignore.
			this.UpdatingValues = true;
			this.previousIndex = LevelEditorUI.Instance.selectorWindow.currentIndex;
			if (LevelEditorUI.Instance.selectorWindow.currentIndex >= 0)
			{
				this.SetValuesToCurrent();
			}
			this.UpdatingValues = false;
		}
		// A changed picker colour means the user dragged it. SetValuesToCurrent also sets
		// currentColour, so loading a material does not write its colour straight back.
		if (this.currentColour != this.colourPicker.pickedColor)
		{
			this.currentColour = this.colourPicker.pickedColor;
			Color32 color = this.currentColour;
			// Text is the channel times 255 as a float, so it can show a fraction such as 127.5
			// while the stored byte is whole.
			string redText = (this.currentColour.r * 255f).ToString();
			if (redText != this.red.text)
			{
				this.red.text = redText;
			}
			string greenText = (this.currentColour.g * 255f).ToString();
			if (greenText != this.green.text)
			{
				this.green.text = greenText;
			}
			string blueText = (this.currentColour.b * 255f).ToString();
			if (blueText != this.blue.text)
			{
				this.blue.text = blueText;
			}
			// Both the stored bytes and the live Material are updated, so saved data and what is
			// rendered agree.
			LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].r = color.r;
			LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].g = color.g;
			LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].b = color.b;
			LevelEditor.CustomMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].color = color;
			// Refreshes the selector icons so the swatch for this slot shows the new colour.
			LevelEditorUI.Instance.selectorWindow.UpdateIconColours();
		}
		if (this.specularSlider.value != this.specFloat)
		{
			this.specFloat = this.specularSlider.value;
			// The slider value is cast to a byte and used as a grey specular colour: 128 gives RGB
			// 128, 128, 128 with full alpha.
			LevelEditor.CustomMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].SetColor("_SpecColor", new Color32((byte)this.specFloat, (byte)this.specFloat, (byte)this.specFloat, byte.MaxValue));
		}
		if (this.smoothnessSlider.value != this.smoothnessFloat)
		{
			this.smoothnessFloat = this.smoothnessSlider.value;
			// Smoothness is scaled from 0–255 to the 0–1 range of _Glossiness: 255 gives 1 and 102
			// gives 0.4.
			LevelEditor.CustomMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].SetFloat("_Glossiness", this.smoothnessFloat / 255f);
		}
	}

	public void SetValuesToCurrent()
	{
		this.colourPicker.pickerGroup.alpha = 0f;
		UGCLevel.CustomMaterial customMaterial = LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000];
		this.specularSlider.value = customMaterial.spec;
		this.smoothnessSlider.value = customMaterial.gloss;
		this.specular.text = customMaterial.spec.ToString();
		this.smoothness.text = customMaterial.gloss.ToString();
		this.red.text = customMaterial.r.ToString();
		this.green.text = customMaterial.g.ToString();
		this.blue.text = customMaterial.b.ToString();
		this.colourPicker.pickedColor = new Color32(customMaterial.r, customMaterial.g, customMaterial.b, byte.MaxValue);
		this.currentColour = this.colourPicker.pickedColor;
		LevelEditorUI.Instance.selectorWindow.UpdateIconColours();
	}

	[SkipRename]
	public void SliderChanged()
	{
		if (this.UpdatingValues)
		{
			return;
		}
		// Writes only when the slider differs from the stored byte; the byte cast truncates any
		// fractional slider value.
		if (this.specularSlider.value != LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].spec)
		{
			LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].spec = (byte)this.specularSlider.value;
			this.specular.text = ((byte)this.specularSlider.value).ToString();
		}
		if (this.smoothnessSlider.value != LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].gloss)
		{
			LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000].gloss = (byte)this.smoothnessSlider.value;
			this.smoothness.text = ((byte)this.smoothnessSlider.value).ToString();
		}
	}

	[SkipRename]
	public void TextFieldChanged()
	{
		// Setting text and slider values below fires change events again, and the flag makes those
		// nested calls return at once.
		if (!this.UpdatingValues)
		{
			this.UpdatingValues = true;
			UGCLevel.CustomMaterial customMaterial = LevelEditor.Instance.ugcLevel.customMaterials[LevelEditorUI.Instance.selectorWindow.currentIndex - 10000];
			// Each field is applied only when its text differs from the stored value; text that
			// will not parse is left as typed and nothing is stored.
			if (this.specular.text != customMaterial.spec.ToString())
			{
				int specValue;
				if (int.TryParse(this.specular.text, out specValue))
				{
					// Clamping before the byte cast makes 300 become 255 and -5 become 0 instead
					// of wrapping around.
					customMaterial.spec = (byte)Mathf.Clamp(specValue, 0, 255);
					this.specular.text = customMaterial.spec.ToString();
					this.specularSlider.value = specValue;
				}
			}
			if (this.smoothness.text != customMaterial.gloss.ToString())
			{
				int glossValue;
				if (int.TryParse(this.smoothness.text, out glossValue))
				{
					customMaterial.gloss = (byte)Mathf.Clamp(glossValue, 0, 255);
					this.smoothness.text = customMaterial.gloss.ToString();
					this.smoothnessSlider.value = glossValue;
				}
			}
			if (this.red.text != customMaterial.r.ToString())
			{
				int redValue;
				if (int.TryParse(this.red.text, out redValue))
				{
					customMaterial.r = (byte)Mathf.Clamp(redValue, 0, 255);
					this.red.text = customMaterial.r.ToString();
					this.colourPicker.pickerGroup.alpha = 0f;
				}
			}
			if (this.green.text != customMaterial.g.ToString())
			{
				int greenValue;
				if (int.TryParse(this.green.text, out greenValue))
				{
					customMaterial.g = (byte)Mathf.Clamp(greenValue, 0, 255);
					this.green.text = customMaterial.g.ToString();
					this.colourPicker.pickerGroup.alpha = 0f;
				}
			}
			if (this.blue.text != customMaterial.b.ToString())
			{
				int blueValue;
				if (int.TryParse(this.blue.text, out blueValue))
				{
					customMaterial.b = (byte)Mathf.Clamp(blueValue, 0, 255);
					this.blue.text = customMaterial.b.ToString();
					this.colourPicker.pickerGroup.alpha = 0f;
				}
			}
			// The flag is lowered before the picker colour is set, so the next Update sees a new
			// pickedColor and copies the channels into the material.
			this.UpdatingValues = false;
			this.colourPicker.pickedColor = new Color32(customMaterial.r, customMaterial.g, customMaterial.b, byte.MaxValue);
		}
	}

	public InputField red;

	public InputField green;

	public InputField blue;

	public ColorPicker colourPicker;

	public InputField specular;

	public InputField smoothness;

	public Slider specularSlider;

	public Slider smoothnessSlider;

	private int previousIndex = -1;

	private Color currentColour;

	private float specFloat = 50f;

	private float smoothnessFloat = 100f;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// Re-entrancy guard shared by Update, SliderChanged and TextFieldChanged.
	/// </summary>
	private bool UpdatingValues;
}
