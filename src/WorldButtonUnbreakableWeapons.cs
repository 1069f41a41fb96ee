/*
 * Turns the UnbreakableWeapons cheat on while the button is pressed and off on release.
 */
using UnityEngine;

public class WorldButtonUnbreakableWeapons : WorldButtonAction {
	public override bool DoPressAction() {
		CheatsManager.UnbreakableWeapons = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.UnbreakableWeapons = false;
	}
}
