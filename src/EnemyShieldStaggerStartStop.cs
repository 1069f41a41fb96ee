using UnityEngine;

/// <summary>
/// Sets the Enemy's inShieldStaggerAnimation flag while the animator is in the attached state and
/// clears it when that state exits.
/// </summary>
public class EnemyShieldStaggerStartStop : StateMachineBehaviour {

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().inShieldStaggerAnimation = true;
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<Enemy>().inShieldStaggerAnimation = false;
	}
}
