/*
 * Applies repeated area effects from a sphere around this object. On each tick of LateUpdate it
 * gathers nearby enemies through spatial partitioning, passes those still in range to DamageEnemy,
 * and calls DamagePlayer when the player is inside the radius. Effects move from the Close values
 * to the Far values with distance, using the same falloff in both damage methods. DamageEnemy sets
 * a flag that LateUpdate reads on the next frame to restart the redamage countdown. The component
 * removes itself once lifeTime has passed.
 */
using System.Collections.Generic;

using UnityEngine;

public class AOEZone : MonoBehaviour
{
    public float lifeTime;
    float time;

    public Vector3 explosionCenterOffset = new Vector3(0, -1, 0);

    public float redamageTime = 1;
    /// <summary>
    /// Starts at -1 so the first LateUpdate ticks at once. After that tick it holds -1 +
    /// redamageTime, which is 0 with the default of 1. If no enemy set the reset flag, the next
    /// frame ticks again and leaves it at 1.
    /// </summary>
    float nextDamageTime = -1;
    /// <summary>
    /// Set by DamageEnemy and consumed on the next LateUpdate, which sets the countdown back to a
    /// full redamageTime.
    /// </summary>
    bool resetDamageCounter;
    /// <summary>
    /// When set outside multiplayer-client mode, OnEnable creates enemyDamageTimes. CanDamageEnemy
    /// needs that dictionary and returns false without it.
    /// </summary>
    public bool allowExternalEnemyDamage;
    int numEnemiesHit;

    public float radius = 0.5f;
    public int maxEnemies = 6;
    public float enemyKOChanceClose;
    public float enemyKOChanceFar;
    public float enemyKOForceClose;
    public float enemyKOForceFar;
    public float enemyDamageClose;
    public float enemyDamageFar;
    public float weakEnemyDamageMultiplier = 1;

    public bool explodeKilledWeakEnemies;

	public float enemyKnockbackChanceClose = 1f;
	public float enemyKnockbackChanceFar = 1f;
	public float enemyKnockbackForceClose = 10f;
	public float enemyKnockbackForceFar = 1f;

    public float playerKOForceClose;
    public float playerKOForceFar;
    public float playerDamageClose;
    public float playerDamageFar;

	public float fireChanceClose;
	public float fireChanceFar;

    public bool animateImpact;

	public bool damageMistAttack;

	public bool aoeEntangle;
	public bool drain;
	public bool aoeHeal;
	public bool stun;
	public bool knockback;

	public bool shock;
	public float shockTime = 2.3f;

	public bool fire;
	public bool poison;

	public bool inTheZone;

	public bool chaos;

	public bool theEndExplosion;

	public Enemy ignoreEnemy;

	/// <summary>
	/// Reused buffer filled by SpatialPartitioning.GetEnemies. LateUpdate removes entries that fail
	/// the range check.
	/// </summary>
	List<Enemy> enemies = new List<Enemy>();

	/// <summary>
	/// Time of the last accepted hit for each enemy, read and stamped by CanDamageEnemy. OnEnable
	/// creates it only off multiplayer clients and only when allowExternalEnemyDamage is set.
	/// </summary>
	Dictionary<Enemy, float> enemyDamageTimes;

	bool damagedPlayer;

	Vector3 explosionCenter;

    /// <summary>
    /// Sizes a sibling SphereCollider to radius and makes it a trigger on the characters layer. On
    /// a multiplayer client the component disables itself unless it has chaos, drain or player
    /// damage, since those are the only effects LateUpdate handles there.
    /// </summary>
    void OnEnable()
    {
        SphereCollider c = GetComponent<SphereCollider>();
        if (c)
        {
            c.isTrigger = true;
            c.radius = radius;
            gameObject.layer = LayerManager.CharactersLayer;
        }

		if(NetworkManager.IsMultiplayerAndNotHost)
		{
			if(!chaos && !drain && playerDamageClose == 0f && playerDamageFar == 0f)
			{
				enabled = false;
			}
		}
		else if(allowExternalEnemyDamage)
		{
			enemyDamageTimes = new Dictionary<Enemy, float>();
		}
    }

	/// <summary>
	/// Clears the player's inAOEZone flag, so a healing zone removed while the player stands in it
	/// does not leave the flag set.
	/// </summary>
	void OnDestroy()
	{
		if(aoeHeal && CharacterManager.player)
		{
			CharacterManager.player.inAOEZone = false;
		}
	}

    void LateUpdate()
    {
        time += Time.deltaTime;
        if (resetDamageCounter)
        {
            nextDamageTime = redamageTime;
            resetDamageCounter = false;
        }
        else if (nextDamageTime > 0)
        {
            nextDamageTime -= Time.deltaTime;
        }
    
        // Destroy(this) removes only this component, not its GameObject.
        if (time > lifeTime)
        {
            Destroy(this);
        }
        else if (nextDamageTime <= 0)
        {
            Vector3 position = transform.position;
            float sqrRadius = radius * radius;
            // Adding rather than assigning keeps the overshoot: a countdown at -0.2 with
            // redamageTime 1 becomes 0.8. The reset flag from DamageEnemy overwrites this on the
            // next frame.
            nextDamageTime += redamageTime;
            
			// Enemy effects run in single player or on the host, and on clients only for chaos or
			// drain zones.
			if(NetworkManager.IsSinglePlayerOrHost || chaos || drain)
			{
				int enemyCount = SpatialPartitioning.GetEnemies(position, radius, ref enemies);
				for (int i = 0; i < enemyCount; i++)
				{
					Enemy enemy = enemies[i];
					// This check compares the enemy's target position with the transform position.
					// DamageEnemy measures from the offset explosion centre instead, so an enemy
					// that passes here can still fall outside DamageEnemy's radius.
					if (enemy && !enemy.isDead &&
						PrideTor.DistanceSqr(enemy.GetTargetPosition(), position) <= sqrRadius)
					{
						// A theEndExplosion zone skips EnemyTheEnd enemies but keeps them in the
						// list.
						if(!theEndExplosion || !(enemy is EnemyTheEnd))
						{
							DamageEnemy(enemy);
						}
					}
					else
					{
						// Removing in place means i and enemyCount step back so the next enemy is not
						// skipped.
						enemies.RemoveAt(i);
						
						if (allowExternalEnemyDamage && enemy)
						{
							enemyDamageTimes.Remove(enemy);
						}
						
						i--;
						enemyCount--;
						numEnemiesHit--;
					}
				}
			}
			
			// Runs on every machine that kept the component enabled. damagedPlayer is cleared here
			// and set again by DamagePlayer. For healing zones, inAOEZone follows whether the
			// player is inside the radius.
			if (playerDamageClose != 0 || playerDamageFar != 0)
            {
                damagedPlayer = false;
                if (PrideTor.DistanceSqr(CharacterManager.player.GetTargetPosition(), position) <= sqrRadius)
                {
					if(aoeHeal)
					{
						CharacterManager.player.inAOEZone = true;
					}

					DamagePlayer(CharacterManager.player);
                }
				else if(aoeHeal)
				{
					CharacterManager.player.inAOEZone = false;
				}
            }
        }
    }

    /// <summary>
    /// Applies each enabled effect to one enemy. Each effect is scaled by the distance from the
    /// explosion centre (the transform plus explosionCenterOffset) to the enemy's hips when it has
    /// them. Outside the radius nothing is applied, but resetTimer still flags the countdown for a
    /// restart. Passing false lets a caller hit an enemy without delaying the zone's own tick.
    /// </summary>
    public void DamageEnemy(Enemy enemy, bool resetTimer = true)
    {
        if (enemy && enemy.transform)
        {
            Vector3 enemyPos = enemy.transform.position;
            if (enemy.hips)
            {
                enemyPos = enemy.hipsTransform.position;
            }

			explosionCenter = transform.TransformPoint(explosionCenterOffset);
            Vector3 vec = enemyPos - explosionCenter;

            float dist = vec.magnitude;
			if(dist < radius)
			{
				vec /= dist;

				// t is 1 at the centre and 0 at the edge, and tt = 1 - t² is the Lerp weight from
				// Close to Far. With radius 2 and distance 1, t = 0.5 and tt = 0.75, so each value
				// is three quarters of the way to its Far setting.
				float t = 1f - (dist / radius);
				float tt = 1 - t*t;

				// This fire roll is separate from the fire flag below, which ignites on every hit
				// in range.
				if(Mathf.Lerp(fireChanceClose, fireChanceFar, tt) > Random.value)
				{
					enemy.SetOnFire();
				}

				float force = Mathf.Lerp(enemyKOForceClose, enemyKOForceFar, tt);
				// Knockdown chance and force use the same falloff. force_v points away from the
				// centre because vec was normalised above.
				bool knockDown = Mathf.Lerp(enemyKOChanceClose, enemyKOChanceFar, tt) > Random.value;
				Vector3 force_v = vec * force;

				if(knockDown)
				{
					enemy.Knockdown(force_v, explosionCenter, false);

					if(enemyDamageClose <= 0)
					{
						enemy.PlayHurtSound();
					}
				}

				if(animateImpact)
				{
					enemy.AnimateImpact(true, true, 1, explosionCenter);
				}
				
				if (enemyDamageClose > 0 || enemyDamageFar > 0)
				{
					float damage = Mathf.Lerp(enemyDamageClose, enemyDamageFar, tt);

					if(drain)
					{
						// Drain heals the player about a third of the unscaled damage, so 30
						// damage returns about 10 health.
						CharacterManager.player.AddHealth(damage * 0.3334f);
					}
					// Only enemies weak to power attacks get the multiplier; the drain heal above
					// does not include it.
					float tDamage = damage * (enemy.weakToPowerAttacks ? weakEnemyDamageMultiplier : 1);

					enemy.Damage(tDamage, explosionCenter, vec, force_v, drain ? CharacterManager.player : null, true, false);
					// With explodeKilledWeakEnemies, a weak enemy that this hit will kill is also
					// blown apart.
					if(explodeKilledWeakEnemies && enemy.weakToPowerAttacks && enemy.IsntDeadButWillDie())
					{
						enemy.Explode(enemyKOForceFar, enemyKOForceClose, explosionCenter, false);
					}
				}

				if(aoeEntangle)
				{
					// Necromancer players give a longer entangle: 22.5 instead of 15.
					enemy.Entangle(CharacterManager.player.playerClass==PTTRPlayer.PlayerClass.Necromancer?22.5f:15f);
				}

				if(drain)
				{
					Vector3 emyPos = enemy.GetTargetLookAtPosition();
					emyPos.y -= 0.3f;
					Vector3 emPos = CharacterManager.player.GetTargetLookAtPosition();
					emPos.y -= 0.4f;

					EntityManager.CreateDrainAttack(emyPos, Quaternion.LookRotation((emPos - emyPos).normalized), true);
				}

				if(stun)
				{
					// The stunned visual is spawned only if the enemy was not already stunned, so
					// repeated ticks do not stack effects. StunnedEffect removes it when the stun
					// ends.
					bool wasStunned = enemy.stunned;
					enemy.Stun();

					if(!wasStunned)
					{
						EntityManager.CreateStunnedEffect(enemy.GetTargetPosition() + PrideTor.Vector3Up, Quaternion.Euler(0, Random.value*360, 0), enemy);
					}
				}

				if(shock)
				{
					enemy.Shock(shockTime);
				}

				if(fire)
				{
					enemy.SetOnFire();
				}

				if(poison)
				{
					enemy.SetPoisoned();
				}

				if(chaos)
				{
					enemy.SetChaosTime(3);
				}


				if(knockback)
				{
					
					// Knockback has its own chance and force pair, separate from the knockdown
					// values.
					if (Mathf.Lerp(enemyKnockbackChanceClose, enemyKnockbackChanceFar, tt) > Random.value)
					{
						float knockbackForce = Mathf.Lerp(enemyKnockbackForceClose, enemyKnockbackForceFar, tt);
						Vector3 knockbackForce_v = vec * knockbackForce;
						enemy.Knockback(knockbackForce_v);
					}
				}
			}
        }

        if (resetTimer)
        {
            resetDamageCounter = true;
        }
    }

	/// <summary>
	/// Uses the same falloff as DamageEnemy, measured to the player's target position. A negative
	/// result heals by its size, but only while neither the game nor the player is dead. Zero or
	/// more is dealt as damage, with deathMethod set first so a lethal hit is recorded as an
	/// explosion. damagedPlayer is set even when the player is out of range.
	/// </summary>
	public void DamagePlayer(PTTRPlayer player)
	{
		damagedPlayer = true;
		
		Vector3 playerPos = player.GetTargetPosition();
		
		explosionCenter = transform.TransformPoint(explosionCenterOffset);
		Vector3 vec = playerPos - explosionCenter;

		float dist = vec.magnitude;

		if(dist < radius)
		{
			float t = 1f - (dist / radius);
			float tt = 1 - t*t;

			float damage = Mathf.Lerp(playerDamageClose, playerDamageFar, tt);
			if(damage < 0)
			{
				if(!GameManager.IsDead && !player.IsDead())
				{
					player.AddHealth(-damage);
				}
			}
			else
			{
				player.deathMethod = PTTRPlayer.DeathMethod.Explosion;
				player.SubtractHealth(damage);
			}
		}
	}

	/// <summary>
	/// Limits how often callers outside this component can hit an enemy. It returns true only when
	/// the enemy already has an entry older than redamageTime, and then stamps the current time. A
	/// null enemy, a missing entry or a missing dictionary all give false. With redamageTime 1, an
	/// entry stamped at 10.0 passes only once Time.time is past 11.0.
	/// </summary>
	public bool CanDamageEnemy(Enemy enemy)
	{
		bool canDamage = false;
		
		if(enemyDamageTimes == null || enemy == null)
			return false;
		
		float lastTime;
		if (enemyDamageTimes.TryGetValue(enemy, out lastTime))
		{
			if (lastTime < Time.time - redamageTime)
			{
				enemyDamageTimes[enemy] = Time.time;
				canDamage = true;
			}
		}

		return canDamage;
	}
}
