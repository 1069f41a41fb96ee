/*
 * Turns the EnemiesIgnorePlayer cheat on while the button is pressed and off on release.
 */
using UnityEngine;

public class WorldButtonEnemiesIgnorePlayer : WorldButtonAction {
	public override bool DoPressAction() {
		CheatsManager.EnemiesIgnorePlayer = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.EnemiesIgnorePlayer = false;
	}
}
