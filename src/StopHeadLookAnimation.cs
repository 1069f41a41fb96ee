/*
 * Turns head look off on the Enemy while the animator is in the attached state and back on when it
 * exits.
 */
using UnityEngine;

public class StopHeadLookAnimation : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().allowHeadLook = false;
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().allowHeadLook = true;
	}
}
