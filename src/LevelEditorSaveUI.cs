/*
 * Drives the level editor's save panel, where the name field mirrors the editor's current level
 * name. Each frame, Update decides which save buttons are visible and how the main one is
 * labelled. Overwrite saves back to the current level, and Save stores under the typed name but
 * does nothing when the field is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class LevelEditorSaveUI : MonoBehaviour {

	public JALVIRIOButton overwriteButton;
	public JALVIRIOButton saveButton;
	public FinalMenuStandardButton saveButtonFM;
	public InputField nameInputField;

	/// <summary>
	/// Last name copied into the field; comparing against it means an editor-side rename replaces
	/// the field text once, without overwriting what the user types on later frames.
	/// </summary>
	string previousLevelSimpleName;

	void Start () {
		nameInputField.text = LevelEditor.CurrentLevelSimpleName;
		previousLevelSimpleName = LevelEditor.CurrentLevelSimpleName;
	}
	
	[SkipRename]
	public void Overwrite () {

		LevelEditor.Instance.SaveCurrentLevel ();
	}

	[SkipRename]
	public void Save () {

		if (nameInputField.text.Length > 0) {
			LevelEditor.Instance.SaveLevel (nameInputField.text);
		}
	}

	public void Setup () {
		nameInputField.text = LevelEditor.CurrentLevelSimpleName;
	}

	void Update () {

		if (previousLevelSimpleName != LevelEditor.CurrentLevelSimpleName) {
			nameInputField.text = LevelEditor.CurrentLevelSimpleName;
			previousLevelSimpleName = LevelEditor.CurrentLevelSimpleName;
		}

		// Overwrite is offered only when the current level has a file to write back to.
		if (!string.IsNullOrEmpty (LevelEditor.CurrentLevelFile)) {
			overwriteButton.gameObject.SetActive (true);
			overwriteButton.interactable = true;
		} else {
			overwriteButton.interactable = false;
			overwriteButton.gameObject.SetActive (false);
		}

		// For a non-empty name there are three cases. An unused name gives SAVE NEW. The name of
		// the level already open hides the button, since Overwrite covers that. Any other existing
		// name offers OVERWRITE EXISTING.
		if (nameInputField.text.Length > 0) {
			if (LevelEditor.IsUniqueLevelSaveName (nameInputField.text)) {
				saveButton.interactable = true;
				saveButton.gameObject.SetActive (true);
				saveButtonFM.SetLabel ("SAVE NEW");
			} else if (LevelEditor.CurrentLevelSimpleName == nameInputField.text) {
				saveButton.interactable = false;
				saveButton.gameObject.SetActive (false);
				saveButtonFM.SetLabel ("SAVE NEW");
			} else {
				saveButton.interactable = true;
				saveButton.gameObject.SetActive (true);
				saveButtonFM.SetLabel ("OVERWRITE EXISTING");
			}
		} else {
			saveButton.interactable = false;
			saveButton.gameObject.SetActive (false);
		}
	}

}
