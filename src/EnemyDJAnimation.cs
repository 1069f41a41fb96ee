/*
 * Drives a DJ idle loop: starting fires the scratch trigger, then each update counts down a random
 * timer and, when it runs out, fires scratch, cheer or adjust with equal chance. A scratch is
 * followed by a longer wait (1 to 5 seconds) than cheer or adjust (0.7 to 3.5). Stopping clears
 * updateRequired, which halts the timer, and turns root motion off.
 */
using UnityEngine;

public class EnemyDJAnimation : EnemyNonCombatAnimation {
	
	const string AnimationDanceScratch = "NCDJScratch";
	const string AnimationDanceAdjust = "NCDJAdjust";
	const string AnimationDanceCheer = "NCDJCheer";

	private int animationDanceScratchHash = -1;
	private int animationDanceAdjustHash = -1;
	private int animationDanceCheerHash = -1;

	private float timeUntilNextAnim;
	
	private bool isScratching;

	public override void StartAnimation(Enemy enemy, Animator animator) {
		// Hashes are computed once per instance; -1 marks them as not yet computed.
		if (animationDanceScratchHash == -1) {
			animationDanceScratchHash = Animator.StringToHash( AnimationDanceScratch );
			animationDanceAdjustHash = Animator.StringToHash( AnimationDanceAdjust );
			animationDanceCheerHash = Animator.StringToHash( AnimationDanceCheer );
		}

		updateRequired = true;
		enemy.SetAnimationTrigger( animationDanceScratchHash, true );

		timeUntilNextAnim = RandomNextAnimTime( true );
	}

	public override void StopAnimation(Animator animator) {
		animator.applyRootMotion = false;
		updateRequired = false;
	}

	public override void UpdateAnimation(Animator animator) {
		if (updateRequired) {
		
			timeUntilNextAnim -= Time.deltaTime;

			if (timeUntilNextAnim <= 0) {
				// The integer Random.Range excludes its upper bound, so newAnim is 0, 1 or 2.
				int newAnim = Random.Range( 0, 3 );
				isScratching = (newAnim == 0);

				if (isScratching) {
					enemy.SetAnimationTrigger( animationDanceScratchHash, true );
				} else if (newAnim == 1) {
					enemy.SetAnimationTrigger( animationDanceCheerHash, true );
				} else {
					enemy.SetAnimationTrigger( animationDanceAdjustHash, true );
				}

				timeUntilNextAnim = RandomNextAnimTime( isScratching );
			}
		}
	}

	private float RandomNextAnimTime(bool isScratching) {
		
		if (isScratching) {
			return Random.Range( 1.0f, 5.0f );
		} else {
			return Random.Range( 0.7f, 3.5f );
		}
	}

}
