/*
 * Turns the EnemiesKillEachother cheat on while the button is pressed and off on release.
 */
using UnityEngine;

public class WorldButtonEnemiesKillEachother : WorldButtonAction {
	public override bool DoPressAction() {
		CheatsManager.EnemiesKillEachother = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.EnemiesKillEachother = false;
	}
}
