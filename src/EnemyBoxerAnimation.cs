/*
 * Plays attack sound 0 whenever animator layer 2 moves into a state whose nonzero tag hash differs
 * from the one seen on the previous call.
 */
using UnityEngine;

public class EnemyBoxerAnimation : EnemyNonCombatAnimation {
	
	private int tagHash;

	public override void UpdateAnimation(Animator animator) {
		
		int newHash = 0;
		if (animator) {
			newHash = animator.GetCurrentAnimatorStateInfo( 2 ).tagHash;
		}
		
		if (tagHash != newHash && newHash != 0 && enemy) {
			enemy.PlayAttackSoundSimple( 0 );
		}
		
		tagHash = newHash;
	}
}
