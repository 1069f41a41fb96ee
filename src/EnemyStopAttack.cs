/*
 * Tells the Enemy to stop attacking when the animator leaves the attached state.
 */
using UnityEngine;

public class EnemyStopAttack : StateMachineBehaviour {

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().StopAttacking();
	}

}
