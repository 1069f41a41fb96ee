using UnityEngine;

public class EndArmCutAnimation : StateMachineBehaviour
{
	/// <summary>
	/// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	/// </summary>
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Assumes the Animator shares a GameObject with an Enemy; without one this throws.
		animator.GetComponent<Enemy>().inArmCutAnimation = false;
	}
}
