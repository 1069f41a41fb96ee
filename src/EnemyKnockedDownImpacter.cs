/*
 * Turns collisions of a knocked-down enemy's ragdoll part into effects: within a speed band,
 * striking another enemy's rigidbody knocks that enemy down, and striking static geometry deals
 * fall damage scaled by impact speed and airborne time, with blood and a possible part explosion.
 * FixedUpdate caches the squared speed read in OnCollisionEnter and turns off interpolation once
 * the part settles. LateUpdate advances age and time since the last static contact and removes the
 * component when its enemy is gone or dead on the ignore-others layer.
 */
using UnityEngine;

public class EnemyKnockedDownImpacter : MonoBehaviour
{
	/// <summary>
	/// Squared speeds: effects only occur between 6 and 50 units/s.
	/// </summary>
	private const float minVelocityForKnockdownSqr = 36f;

	private const float maxVelocityForKnockdownSqr = 2500f;

	/// <summary>
	/// Velocity damage starts at 8 units/s and peaks at squared speed 64 + 336 = 400, i.e. 20
	/// units/s.
	/// </summary>
	private const float minVelocityForDamageSqr = 64f;

	private const float velocityForDamageSqrRange = 336f;

	/// <summary>
	/// Explode thresholds are picked at random per hit, about 10–13.7 units/s while damaging and
	/// 10.5–14 units/s for dead enemies.
	/// </summary>
	private const float minVelocityForExplodeSqrMin = 100f;

	private const float minVelocityForExplodeSqrMax = 187.69f;

	private const float minVelocityForDeadExplodeSqrMin = 110.25f;

	private const float minVelocityForDeadExplodeSqrMax = 196f;

	private const float minVelocityDamage = 0.1f;

	private const float maxVelocityDamage = 0.7f;

	/// <summary>
	/// Fall-time damage starts after 2 seconds without a static contact and peaks at 6 seconds.
	/// </summary>
	private const float minFallTimeForDamage = 2f;

	private const float fallTimeForDamageRange = 4f;

	private const float minFallTimeDamage = 0.1f;

	private const float maxFallTimeDamage = 0.7f;

	public Rigidbody thisRigidbody;

	private bool isInterpolating = true;

	public Enemy enemy;

	public Bodypart bodyPart;

	private float sqrmag;

	private float fallTimeWithoutImpact;

	private float age;

	private void LateUpdate()
	{
		float deltaTime = Time.deltaTime;
		age += deltaTime;
		fallTimeWithoutImpact += deltaTime;
		if (enemy == null || (enemy.isDead && base.gameObject.layer == LayerManager.VoxelObjectIgnoreOthersLayer && !GameManager.IsCredits))
		{
			Object.Destroy(this);
		}
	}

	private void FixedUpdate()
	{
		if (thisRigidbody)
		{
			sqrmag = thisRigidbody.velocity.sqrMagnitude;
			// After 2 seconds of life, the first physics step below 0.5 units/s turns
			// interpolation off, once only.
			if (age > 2f && isInterpolating && sqrmag < 0.25f)
			{
				isInterpolating = false;
				thisRigidbody.interpolation = RigidbodyInterpolation.None;
			}
		}
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		if (collisionInfo.contactCount <= 0)
		{
			return;
		}
		ContactPoint contact = collisionInfo.GetContact(0);
		bool justFetchedRigidbody = false;
		// A rigidbody fetched here has no cached speed yet, so it is read directly below.
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
			justFetchedRigidbody = true;
		}
		Collider collider = collisionInfo.collider;
		int layer = collider.gameObject.layer;
		// Parts using ContinuousDynamic detection produce no knockdown, damage or explosion.
		if (thisRigidbody && bodyPart && enemy && thisRigidbody.collisionDetectionMode != CollisionDetectionMode.ContinuousDynamic)
		{
			if (justFetchedRigidbody)
			{
				sqrmag = thisRigidbody.velocity.sqrMagnitude;
			}
			if (sqrmag > minVelocityForKnockdownSqr && sqrmag < maxVelocityForKnockdownSqr)
			{
				if (collider.attachedRigidbody)
				{
					Enemy hitEnemy = collisionInfo.collider.attachedRigidbody.GetComponent<Enemy>();
					if (hitEnemy && enemy != hitEnemy && !hitEnemy.isDead && !hitEnemy.IsKnockedDown && hitEnemy.CanKnockdownFromImpacter)
					{
						hitEnemy.Knockdown(thisRigidbody.velocity * 10f, contact.point);
					}
				}
				else if (sqrmag > minVelocityForDamageSqr && (!GameManager.IsUGC || LevelEditorPlay.Instance == null || LevelEditorPlay.Instance.ugcLevel.GameModeEnemyFallDamage) && LayerManager.IsStaticLayer(layer))
				{
					// The cooldown lives on the enemy, so all its parts share one damage hit per
					// second.
					if (Time.time - enemy.lastRagdollCollisionDamageTime > 1f && bodyPart)
					{
						Vector3 point = contact.point;
						Vector3 normal = contact.normal;
						// Example: squared speed 232 gives (232 - 64) / 336 = 0.5, so 0.4 damage;
						// 4 seconds of falling adds (4 - 2) / 4 = 0.5, so another 0.4, total 0.8,
						// which triggers the head blood effect.
						float fallDamage = PrideTor.Lerp(minVelocityDamage, maxVelocityDamage, Mathf.Clamp01((sqrmag - minVelocityForDamageSqr) / velocityForDamageSqrRange));
						if (fallTimeWithoutImpact > minFallTimeForDamage)
						{
							fallDamage += PrideTor.Lerp(minFallTimeDamage, maxFallTimeDamage, Mathf.Clamp01((fallTimeWithoutImpact - minFallTimeForDamage) / fallTimeForDamageRange));
						}
						if (bodyPart.blood)
						{
							if (fallDamage > 0.3f)
							{
								EntityManager.BloodExplosionEffect(point, head: true, EntityManager.BloodType.Normal);
							}
							else if (fallDamage > 0.1f)
							{
								EntityManager.BloodExplosionEffect(point, head: false, EntityManager.BloodType.Normal);
							}
						}
						int num2 = 0;
						enemy.Damage(fallDamage * enemy.damageMultiplierFromKOCollisions, point, base.transform.InverseTransformDirection(normal), PrideTor.Vector3Zero, null, doHurtSound: true, forceHurtWeakSound: false, forceHurtStrongSound: false);
						if (num2 == 0 && enemy.IsDeadOrWillDie() && sqrmag > Random.Range(minVelocityForExplodeSqrMin, minVelocityForExplodeSqrMax))
						{
							bodyPart.Explode(200f, 500f, point);
						}
						enemy.lastRagdollCollisionDamageTime = Time.time;
					}
					else if (sqrmag > Random.Range(minVelocityForDeadExplodeSqrMin, minVelocityForDeadExplodeSqrMax) && bodyPart && enemy.IsDeadOrWillDie())
					{
						Vector3 point = contact.point;
						bodyPart.Explode(200f, 500f, point);
					}
				}
			}
		}
		// Any static contact resets the fall timer, even outside the speed band.
		if (LayerManager.IsStaticLayer(layer))
		{
			fallTimeWithoutImpact = 0f;
		}
	}
}
