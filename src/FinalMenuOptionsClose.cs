/*
 * Closes an options menu when the cancel action is pressed while it is showing. Once the attached
 * transition has finished animating off, it destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuOptionsClose : MonoBehaviour
{
	private FinalMenuTransition transition;
	private bool closing = false;

	void OnEnable() {
		transition = GetComponent<FinalMenuTransition>();
	}
	
	void Update () {
		// Gamepad back handling is allowed only while this menu is visible, and this is refreshed
		// every frame.
		GamepadBackButton.AllowBackButton = transition.Showing;

		if (transition.Showing && InputSystem.GetButtonDown(InputSystem.ActionUICancel) && !InputSystem.IsPopupPreventingInput()) {
			DoClose();
			FinalMenu.BackSound();
		}

		// TransitionOff clears OperationFinished. Because of that, a close started earlier in this
		// Update does not destroy the object before the exit animation has played.
		if (closing && transition.OperationFinished) {
			GameObject.Destroy(this.gameObject);
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void DoClose() {
		closing = true;
		ControlMapperHelper.HideControlMapper();
		transition.TransitionOff();
	}
}
