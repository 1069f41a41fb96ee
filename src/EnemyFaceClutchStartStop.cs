/*
 * Sets the Enemy's inFaceClutchAnimation flag while the animator is in the attached state and
 * clears it when that state exits.
 */
using UnityEngine;

public class EnemyFaceClutchStartStop : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().inFaceClutchAnimation = true;
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().inFaceClutchAnimation = false;
	}
}
