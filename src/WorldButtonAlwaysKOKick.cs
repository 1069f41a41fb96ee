/*
 * Turns the AlwaysKOKick cheat on while the button is pressed and off on release.
 */
using UnityEngine;

public class WorldButtonAlwaysKOKick : WorldButtonAction {
	public override bool DoPressAction() {
		CheatsManager.AlwaysKOKick = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.AlwaysKOKick = false;
	}
}
