/*
 * Fires a random trigger from randomAnimations at start and again after each random wait of
 * randomMin to randomMax seconds, setting the trigger on the animator by name. The list needs at
 * least one entry, since an index into it is always taken.
 */
using UnityEngine;

public class EnemyRandomAnimation : EnemyNonCombatAnimation {
	
	public AnimationTriggers[] randomAnimations;

	public float randomMin = 5.0f;
	public float randomMax = 10.0f;

	private float timeUntilNextAnim;
	
	public override void StartAnimation(Enemy enemy, Animator animator) {
		updateRequired = true;

		int newAnim = Random.Range( 0, randomAnimations.Length );
		// Repeating an entry in the list makes that trigger more likely.
		animator.SetTrigger( randomAnimations[newAnim].ToString() );

		timeUntilNextAnim = RandomNextAnimTime();
	}

	public override void StopAnimation(Animator animator) {
		updateRequired = false;
	}

	public override void UpdateAnimation(Animator animator) {
		if (updateRequired) {
		
			timeUntilNextAnim -= Time.deltaTime;
			
			if (timeUntilNextAnim <= 0) {
				int newAnim = Random.Range( 0, randomAnimations.Length );
				animator.SetTrigger( randomAnimations[newAnim].ToString() );
				timeUntilNextAnim = RandomNextAnimTime();
			}
		}
	}

	private float RandomNextAnimTime() {
		return Random.Range( randomMin, randomMax );
	}

}
