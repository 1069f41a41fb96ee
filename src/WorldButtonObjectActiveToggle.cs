/*
 * Activates objectToToggle on press and deactivates it on release; the field must be assigned.
 */
using UnityEngine;

public class WorldButtonObjectActiveToggle : WorldButtonAction {
	public GameObject objectToToggle;
	
	public override bool DoPressAction() {
		objectToToggle.SetActive(true);
		return true;
	}
	
	public override void DoUnpressAction() {
		objectToToggle.SetActive(false);
	}
}
