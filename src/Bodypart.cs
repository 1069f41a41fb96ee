/*
 * Base component for an enemy's damageable parts. It finds the owning Enemy and turns hits into
 * impact animations, plus either real damage or only a hurt sound. It also decides whether the
 * part still sprays blood and passes explosions to the attached VoxelElement. Subclasses override
 * Hit, Severing, CopyFrom and Explode and call back into these versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bodypart : MonoBehaviour
{
	public Enemy enemy;

	public Animator enemyAnimator;

	public bool impactAnimationHead;

	public bool impactAnimationBody;

	public bool severed;

	public float damageMultiplier = 1f;

	public bool dieOnSever = true;

	public bool doKnockedDownImpacter = true;

	public bool blood = true;

	public int impactMeta;

	[NonSerialized]
	public float timeDied = -1f;

	public EntityManager.BloodType bloodType;

	public EntityManager.ImpactEffect impactEffect = EntityManager.ImpactEffect.Rock;

	public EntityManager.ImpactEffect impactEffectFromBullets = EntityManager.ImpactEffect.Rock;

	public bool doImpactEffect;

	public bool doImpactEffectFromBullets;

	[NonSerialized]
	public bool isHead;

	public bool tinyFire;

	public bool largeFire;

	public bool canEntangle = true;

	private VoxelElement voxelElement;

	protected virtual void OnEnable()
	{
		// An enemy already assigned, in the inspector or by CopyFrom, is kept. Only a missing one
		// is looked up among the parents.
		if (enemy == null)
		{
			enemy = GetComponentInParent<Enemy>();
		}
		voxelElement = GetComponent<VoxelElement>();
	}

	public bool ShouldSprayBlood()
	{
		if (!severed)
		{
			// Blood sprays only while the part is attached and for under 3 seconds after this part
			// and its enemy died. For example, if the enemy died at t=10, t=12.5 gives true and
			// t=13 gives false.
			if (timeDied <= 0f || Time.time - timeDied < 3f)
			{
				if (enemy)
				{
					return enemy.timeDied <= 0f || Time.time - enemy.timeDied < 3f;
				}
				return true;
			}
			return false;
		}
		return false;
	}

	public virtual void CopyFrom(Bodypart copyPart)
	{
		enemy = copyPart.enemy;
		enemyAnimator = copyPart.enemyAnimator;
		impactAnimationBody = copyPart.impactAnimationBody;
		impactAnimationHead = copyPart.impactAnimationHead;
	}

	public virtual void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitDirection, float knockbackForce, float impactAnimationAmount, WeaponBase weapon, bool noWeaponPlayerAttack = false)
	{
		if (severed || enemy.isDead)
		{
			return;
		}
		if (impactAnimationHead || impactAnimationBody)
		{
			enemy.AnimateImpact(impactAnimationHead, impactAnimationBody, impactAnimationAmount, hitFromPoint, damage, impactMeta);
		}
		// Real damage applies only if the player attacked, the weapon is a gun or was last held by
		// the player, enemies may kill each other, or this enemy or the wielder's enemy likes the
		// player. Otherwise, a weapon with no holder always plays a hurt sound. A holder targeting
		// this enemy plays one half the time.
		if (noWeaponPlayerAttack || weapon.wasLastHeldByPlayer || weapon.IsGun() || CharacterManager.EnemiesKillEachother || enemy.LikesPlayer() || (weapon.characterHolding != null && weapon.characterHolding.GetEnemy().LikesPlayer()))
		{
			Vector3 dmgPoint = base.transform.InverseTransformPoint(hitPoint);
			Enemy damagedEnemy = enemy;
			float dmg = damage * damageMultiplier;
			Vector3 worldHitPoint = hitPoint;
			Vector3 localHitPoint = dmgPoint;
			Vector3 hitForce = hitDirection * knockbackForce;
			// Damage is credited to the weapon's holder if there is one, otherwise to the player.
			IEnemyTarget source;
			if (noWeaponPlayerAttack)
			{
				IEnemyTarget player = CharacterManager.player;
				source = player;
			}
			else if (weapon.characterHolding != null)
			{
				source = weapon.characterHolding;
			}
			else
			{
				IEnemyTarget player = CharacterManager.player;
				source = player;
			}
			damagedEnemy.Damage(dmg, worldHitPoint, localHitPoint, hitForce, source, doHurtSound: true, forceHurtWeakSound: false, forceHurtStrongSound: false);
		}
		else if (weapon == null || weapon.characterHolding == null)
		{
			enemy.PlayHurtSound(damage * damageMultiplier);
		}
		else if (weapon.characterHolding.GetTarget() == enemy && UnityEngine.Random.value > 0.5f)
		{
			enemy.PlayHurtSound(damage * damageMultiplier);
		}
	}

	public virtual void HitVisualOnly(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitDirection, float knockbackForce, float impactAnimationAmount, WeaponBase weapon, bool noWeaponPlayerAttack = false)
	{
		if (!severed && !enemy.isDead && (impactAnimationHead || impactAnimationBody))
		{
			enemy.AnimateImpact(impactAnimationHead, impactAnimationBody, impactAnimationAmount, hitFromPoint, damage, impactMeta);
		}
	}

	public virtual void DoDestroy(bool immediate)
	{
		if (immediate)
		{
			UnityEngine.Object.Destroy(this);
		}
		else
		{
			StartCoroutine(DestroyRoutine());
		}
	}

	/// <summary>
	/// After one frame, it puts back the saved position on both the transform and the Rigidbody. It
	/// then destroys only this component, not the GameObject.
	/// </summary>
	private IEnumerator DestroyRoutine()
	{
		Vector3 pos = base.transform.position;
		yield return null;
		base.transform.position = pos;
		GetComponent<Rigidbody>().position = pos;
		UnityEngine.Object.Destroy(this);
	}

	public virtual void Severing()
	{
		if (!severed)
		{
			severed = true;
		}
	}

	[ContextMenu("Explode")]
	public virtual void Explode(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
	{
		if (!voxelElement || (enemy && !enemy.canExplode))
		{
			return;
		}
		// A keepAmount of zero means a full explosion. A live enemy on an attached part is killed,
		// or asked to die through the client in multiplayer. The arena cheers even if nothing
		// died.
		if (keepAmount == 0f)
		{
			if (enemy && !enemy.isDead && !severed)
			{
				if (NetworkManager.IsMultiplayerAndNotHost)
				{
					enemy.KillByClient();
				}
				else
				{
					enemy.Kill(enemy.VeryRecentlyDamagedByPlayer(), enemy.hitPoint, enemy.hitForce);
				}
			}
			Arena.BigCheer();
		}
		voxelElement.ExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
	}
}
