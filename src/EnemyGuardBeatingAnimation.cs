/*
 * Plays a guard striking at the ground and pairs each strike with the nearest fetal enemy's hit
 * reaction. On start it scans every Enemy for one using EnemyFetalAnimation; each update counts
 * down a random 0.7 to 3.5 second timer that fires the attack trigger and arms a 0.5 second delay,
 * after which a hit sound plays and that enemy's FetalHit runs.
 */
using UnityEngine;

public class EnemyGuardBeatingAnimation : EnemyNonCombatAnimation {

	const string AnimationFetalIdle = "NCArmedLookGround";
	const string AnimationFetalHit = "NCAArmedAttackGround";

	private int animationFetalIdleHash = -1;
	private int animationFetalHitHash = -1;

	private float timeUntilNextAnim;

	public EnemyFetalAnimation fetal;
	public float fetalHit;

	public override void StartAnimation(Enemy enemy, Animator animator) {
		if (animationFetalHitHash == -1 && animationFetalIdleHash == -1) {
			animationFetalIdleHash = Animator.StringToHash( AnimationFetalIdle );
			animationFetalHitHash = Animator.StringToHash( AnimationFetalHit );
		}

		Vector3 thisPosition = enemy.transform.position;
		Enemy[] newFetal = GameObject.FindObjectsOfType<Enemy>();
		int length = newFetal.Length;
		float nearestDistance = Mathf.Infinity;
		for (int i = 0; i < length; i++) {
			if (newFetal[ i ].nonCombatAnimaton 
				&& newFetal[ i ].nonCombatAnimaton is EnemyFetalAnimation) {

				// Keeps the closest candidate whose DistanceSqr value is below 10 * 10; if none
				// qualifies, fetal keeps whatever it already held.
				float distance = PrideTor.DistanceSqr( newFetal[ i ].transform.position, thisPosition );
				if (nearestDistance > distance && distance < 10 * 10) {
					nearestDistance = distance;
					fetal = (EnemyFetalAnimation)newFetal[ i ].nonCombatAnimaton;
				}
			}
		}

		updateRequired = true;
		enemy.SetAnimationTrigger( animationFetalIdleHash, true );

		timeUntilNextAnim = RandomNextAnimTime();
	}

	public override void StopAnimation(Animator animator) {
		animator.applyRootMotion = false;
		updateRequired = false;
	}

	public override void UpdateAnimation(Animator animator) {
		
		if (updateRequired) {
		
			timeUntilNextAnim -= Time.deltaTime;

			// The delay set by a strike drops below zero once, so the hit sound and FetalHit run a
			// single time per strike.
			if (fetalHit > 0) {
				fetalHit -= Time.deltaTime;
				if (fetalHit <= 0 && fetal) {
					if (enemy) {
						// The sound comes from the held weapon if any, otherwise from the first
						// voxel of the left-hand punch weapon.
						if (enemy.weapon) {
							enemy.weapon.PlayHitSound( enemy.weapon.transform.position );
						} else if (enemy.leftHandPunchWeapon && enemy.leftHandPunchWeapon.voxelWeapons.Length != 0) {
							enemy.leftHandPunchWeapon.PlayHitSound( enemy.leftHandPunchWeapon.voxelWeapons[ 0 ].transform.position );
						}
					}
					fetal.FetalHit();
				}
			}

			if (timeUntilNextAnim <= 0) {
				enemy.PlayAttackSoundSimple( 1 );
				enemy.SetAnimationTrigger( animationFetalHitHash, true );
				fetalHit = 0.5f;

				timeUntilNextAnim = RandomNextAnimTime();
			}
		}
	}

	private float RandomNextAnimTime() {
		return Random.Range( 0.7f, 3.5f );
	}
}
