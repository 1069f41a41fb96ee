/*
 * Holds an enemy in a fetal idle pose and lets another object trigger a hit reaction; nothing
 * happens per frame. EnemyGuardBeatingAnimation finds the nearest instance and calls FetalHit so
 * the victim's flinch and hurt sound line up with its strikes.
 */
using UnityEngine;

public class EnemyFetalAnimation : EnemyNonCombatAnimation {

	const string AnimationFetalIdle = "NCFetal";
	const string AnimationFetalHit = "NCAFetalHit";

	private int animationFetalIdleHash = -1;
	private int animationFetalHitHash = -1;

	private Animator thisAnimator;

	public override void StartAnimation(Enemy enemy, Animator animator) {
		if (animationFetalHitHash == -1 && animationFetalIdleHash == -1) {
			animationFetalIdleHash = Animator.StringToHash( AnimationFetalIdle );
			animationFetalHitHash = Animator.StringToHash( AnimationFetalHit );
		}
		
		enemy.SetAnimationTrigger( animationFetalIdleHash, true );

		this.enemy = enemy;
		thisAnimator = animator;
	}

	public override void StopAnimation(Animator animator) {
		animator.applyRootMotion = false;
	}

	public override void UpdateAnimation(Animator animator) {

	}

	public void FetalHit() {
		// Skipped until StartAnimation has computed the hashes, so calling FetalHit earlier does
		// nothing.
		if (animationFetalHitHash != -1) {
			enemy.SetAnimationTrigger( animationFetalHitHash, true );

			enemy.PlayHurtSoundInstant( 1 );
		}
	}
}
