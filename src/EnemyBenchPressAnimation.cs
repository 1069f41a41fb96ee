/*
 * Drives an enemy's bench-press routine through animator triggers. StartAnimation sets the idle
 * trigger, then UpdateAnimation alternates start-reps and stop triggers at random intervals of 6
 * to 12 seconds. It also toggles showStaticWeapon: the weapon shows during the first 70% of the
 * liftoff clip on layer 2, stays hidden through the reps, and shows again 0.4 seconds after a stop
 * trigger.
 */
using UnityEngine;

public class EnemyBenchPressAnimation : EnemyNonCombatAnimation
{
	private const string AnimationBenchIdle = "NCBenchIdle";
	private const string AnimationBenchReps = "NCBenchReps";
	private const string AnimationBenchStart = "NCBenchStart";
	private const string AnimationBenchStop = "NCBenchStop";
	private const string AnimationNameStart = "bench_press_liftoff";

	/// <summary>
	/// Trigger hashes are computed on the first StartAnimation; -1 marks them as not yet computed.
	/// </summary>
	private int animationBenchIdleHash = -1;
	private int animationBenchRepsHash = -1;
	private int animationBenchStartHash = -1;
	private int animationBenchStopHash = -1;

	private float timeUntilNextAnim;
	private bool isReps;
	private float stopCarryingIn;

	public override void StartAnimation(Enemy enemy, Animator animator)
	{
		if (animationBenchIdleHash == -1)
		{
			animationBenchIdleHash = Animator.StringToHash(AnimationBenchIdle);
			animationBenchRepsHash = Animator.StringToHash(AnimationBenchReps);
			animationBenchStartHash = Animator.StringToHash(AnimationBenchStart);
			animationBenchStopHash = Animator.StringToHash(AnimationBenchStop);
		}

		updateRequired = true;
		showStaticWeapon = true;
		enemy.SetAnimationTrigger(animationBenchIdleHash, true);
		timeUntilNextAnim = RandomNextAnimTime();
	}
	
	public override void StopAnimation(Animator animator)
	{
		animator.applyRootMotion = false;
		updateRequired = false;
		showStaticWeapon = false;
	}

	public override void UpdateAnimation(Animator animator)
	{
		if (updateRequired)
		{
			if(requiredWeaponInfo && animator)
			{
				animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
			
			timeUntilNextAnim -= UnityEngine.Time.deltaTime;

			// While the post-stop delay counts down, the liftoff check is skipped. When the delay
			// runs out, the static weapon shows again.
			if (stopCarryingIn > 0f)
			{
				stopCarryingIn -= UnityEngine.Time.deltaTime;
				if (stopCarryingIn <= 0f)
				{
					showStaticWeapon = true;
				}
			}
			else if (animator.GetCurrentAnimatorStateInfo(2).IsName(AnimationNameStart))
			{
				// Past 70% of the liftoff clip this becomes false, and it stays false until a stop
				// trigger's delay ends.
				showStaticWeapon = (animator.GetCurrentAnimatorStateInfo(2).normalizedTime < 0.7f);
			}

			if (timeUntilNextAnim <= 0f)
			{
				// isReps starts false, so the first timeout fires the start trigger, and later
				// timeouts alternate stop and start.
				if (isReps)
				{
					isReps = false;
					enemy.SetAnimationTrigger(animationBenchStopHash, true);
					stopCarryingIn = 0.4f;
				}
				else
				{
					isReps = true;
					enemy.SetAnimationTrigger(animationBenchStartHash, true);
				}
				timeUntilNextAnim = RandomNextAnimTime();
			}
		}
	}

	/// <summary>
	/// Seconds until the next switch between idle and reps.
	/// </summary>
	private float RandomNextAnimTime()
	{
		return UnityEngine.Random.Range(6f, 12f);
	}
}
