/*
 * Ties the UnlimitedPower cheat to the button. Init presets pressed from the level modifier before
 * WorldButton reads it, so a set modifier starts the button down and turns the cheat on at once.
 */
using UnityEngine;

public class WorldButtonUnlimitedPower : WorldButtonAction {
	public override void Init(WorldButton worldButton) {
		worldButton.pressed = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower, false);
	}

	public override bool DoPressAction() {
		CheatsManager.UnlimitedPower = true;
		return true;
	}
	
	public override void DoUnpressAction() {
		CheatsManager.UnlimitedPower = false;
	}
}
