/*
 * Starts the Enemy's combat animation, passing 0.3, when the attached state exits.
 */
using UnityEngine;

public class TransitionToCombat : StateMachineBehaviour {

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().StartCombatAnimation( 0.3f );
	}

}
