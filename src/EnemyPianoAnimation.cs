/*
 * Fires the main trigger and then sets the pose integer to a random 1 to 6 each time a timer runs
 * out; the timer starts at zero, so the first update picks a pose. Once
 * EntityManager.EveryoneIsAngry is true, PianoSpeed rises from 0.2 to 0.7 and poses change every
 * 0.02 to 0.25 seconds instead of 0.2 to 1.2.
 */
using UnityEngine;

public class EnemyPianoAnimation : EnemyNonCombatAnimation {

	const string AnimationPianoNum = "NCSPianoAnim";

	private int animationPianoNumHash;

	private float timeUntilNextPose;

	private int pose;

	private const int numPoses = 6;

	private bool slowSpeed = true;

	public override void StartAnimation(Enemy enemy, Animator animator) {
		this.enemy = enemy;
		updateRequired = true;
		animationPianoNumHash = Animator.StringToHash( AnimationPianoNum );

		mainAnimationHash = Animator.StringToHash( mainAnimation.ToString() );
		
		enemy.SetAnimationTrigger( mainAnimationHash, true );
		enemy.SetAnimationInt( animationPianoNumHash, 1, false );
		animator.SetFloat( "PianoSpeed", 0.2f );
	}

	public override void StopAnimation(Animator animator) {
		updateRequired = false;
	}

	public override void UpdateAnimation(Animator animator) {
		if (updateRequired) {
		
			timeUntilNextPose -= Time.deltaTime;

			if (slowSpeed && EntityManager.EveryoneIsAngry) {
				slowSpeed = false;
				animator.SetFloat( "PianoSpeed", 0.7f );
			}

			if (timeUntilNextPose <= 0) {
				timeUntilNextPose = slowSpeed ? Random.Range( 0.2f, 1.2f ) : Random.Range( 0.02f, 0.25f );
				// Range(0, 6) yields 0 to 5, so adding one gives 1 to 6.
				int newPose = Random.Range( 0, numPoses ) + 1;

				enemy.SetAnimationInt( animationPianoNumHash, newPose, false );
			}
		}
	}

}
