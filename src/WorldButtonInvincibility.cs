/*
 * Turns the Invincibility cheat on while the button is pressed and off on release.
 */
using UnityEngine;

public class WorldButtonInvincibility : WorldButtonAction {
	public override bool DoPressAction() {
		CheatsManager.Invincibility = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.Invincibility = false;
	}
}
