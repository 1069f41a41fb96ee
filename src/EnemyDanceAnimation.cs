/*
 * Runs a dance loop whose pace comes from the danciness setting: Basic only holds the idle dance,
 * while IntoIt and Travolta pick a new random dance after each random wait. Spin dances turn the
 * character with root motion, and spinPosition counts net turns so the character never ends up
 * more than one spin either way from where it started.
 */
using UnityEngine;

public class EnemyDanceAnimation : EnemyNonCombatAnimation {
	
	const string AnimationDanceIdle = "NCDanceIdle";
	const string AnimationDancePointLeft = "NCDancePointLeft";
	const string AnimationDancePointRight = "NCDancePointRight";
	const string AnimationDanceSpinLeft = "NCDanceSpinLeft";
	const string AnimationDanceSpinRight = "NCDanceSpinRight";
	const string AnimationDanceHandCircles = "NCDanceHandCircles";
	const string AnimationDanceSideSwipes = "NCDanceSideSwipes";
	
	[Header("Ignore everything above")]
	public Danciness danciness;

	/// <summary>
	/// Stays in the range 0 to 2 and starts at 1; spin left lowers it and spin right raises it,
	/// e.g. two left spins in a row are impossible from the start.
	/// </summary>
	private byte spinPosition = 1;

	/// <summary>
	/// Index matches the trigger order below: 0 idle, 1 and 2 point, 3 spin left, 4 spin right, 5
	/// hand circles, 6 side swipes.
	/// </summary>
	private int[] danceHashes = new int[7];

	private float timeUntilNextDance;
	
	private const int NumDanceAnimations = 7;

	public override void StartAnimation(Enemy enemy, Animator animator) {
		this.enemy = enemy;

		if (danciness == Danciness.Basic) {
			updateRequired = false;
		} else {
			updateRequired = true;
		}

		danceHashes[0] = Animator.StringToHash( AnimationDanceIdle );
		danceHashes[1] = Animator.StringToHash( AnimationDancePointLeft );
		danceHashes[2] = Animator.StringToHash( AnimationDancePointRight );
		danceHashes[3] = Animator.StringToHash( AnimationDanceSpinLeft );
		danceHashes[4] = Animator.StringToHash( AnimationDanceSpinRight );
		danceHashes[5] = Animator.StringToHash( AnimationDanceHandCircles );
		danceHashes[6] = Animator.StringToHash( AnimationDanceSideSwipes );

		enemy.SetAnimationTrigger( danceHashes[0], true );

		timeUntilNextDance = RandomNextDanceTime();
	}

	public override void StopAnimation(Animator animator) {
		animator.applyRootMotion = false;
		updateRequired = false;
	}

	public override void UpdateAnimation(Animator animator) {
		if (updateRequired) {
		
			timeUntilNextDance -= Time.deltaTime;

			if (timeUntilNextDance <= 0) {
				timeUntilNextDance = RandomNextDanceTime();
				// Picks 1 to 6 and never 0, so the idle dance is only set in StartAnimation.
				int newDance = UnityEngine.Random.Range( 1, NumDanceAnimations );

				// Get a new dance while the proposed one will exceed our rotation constraint
				while ((newDance == 3 && spinPosition == 0) || (newDance == 4 && spinPosition == 2)) {
					newDance = UnityEngine.Random.Range( 1, NumDanceAnimations );
				}

				// Root motion is on only for spins so their turn moves the transform; every other
				// dance turns it back off.
				if (newDance == 3) {
					spinPosition--;
					animator.applyRootMotion = true;
				} else if (newDance == 4) {
					spinPosition++;
					animator.applyRootMotion = true;
				} else {
					animator.applyRootMotion = false;
				}

				enemy.SetAnimationTrigger( danceHashes[newDance], true );
			}
		}
	}

	private float RandomNextDanceTime() {
		switch (danciness) {
			case Danciness.Basic:
				// Basic never counts down because StartAnimation clears updateRequired, so this
				// value only keeps the timer far off.
				return 10000.0f;

			case Danciness.IntoIt:
				return Random.Range( 1.0f, 5.0f );

			case Danciness.Travolta:
				return Random.Range( 0.7f, 3.0f );

			default:
				return 1;
		}
	}

	public enum Danciness {
		Basic = 0,
		IntoIt = 1,
		Travolta = 2
	}
}
