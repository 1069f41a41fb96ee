/*
 * Sets up a one-shot explosion. Setup copies the inspector settings into an AOEZone, its trigger
 * sphere and an RFX4_PhysicsForceCurves, and Run applies them, enables all three and destroys the
 * whole object one second later. Start calls Run when runOnAwake is set; Run can also be called
 * directly or from the context menu.
 */
using System;
using UnityEngine;

public class GeneralExplosion : MonoBehaviour
{
	private void Start()
	{
		if (this.runOnAwake)
		{
			this.Run();
		}
	}

	private void Setup()
	{
		// Knockdown is all-or-nothing: the chance is 1 or 0 for both near and far targets, and
		// knockback below works the same way.
		float enemyKOChanceClose = this.knockdown ? 1f : 0f;
		this.aoeZone.ignoreEnemy = this.ignoreEnemy;
		this.aoeZone.enemyKOChanceClose = enemyKOChanceClose;
		this.aoeZone.enemyKOChanceFar = enemyKOChanceClose;
		this.aoeZone.enemyKOForceClose = this.koForce;
		// The far KO force is 5% of the near force but at least 1, e.g. 5 gives 1 and 100 gives 5.
		this.aoeZone.enemyKOForceFar = Mathf.Max(1f, this.koForce * 0.05f);
		float enemyKnockbackChanceClose = this.knockback ? 1f : 0f;
		this.aoeZone.knockback = this.knockback;
		this.aoeZone.enemyKnockbackChanceClose = enemyKnockbackChanceClose;
		this.aoeZone.enemyKnockbackChanceFar = enemyKnockbackChanceClose;
		this.aoeZone.enemyKnockbackForceClose = this.knockbackForce;
		this.aoeZone.enemyKnockbackForceFar = 0.1f;
		this.aoeZone.radius = this.radius;
		this.aoeZone.maxEnemies = 24;
		this.aoeZone.shock = this.shock;
		this.aoeZone.shockTime = this.shockTime;
		this.aoeZone.fire = this.fire;
		this.aoeZone.poison = this.poison;
		this.aoeTrigger.radius = this.radius;
		this.aoeZone.playerDamageClose = this.playerDamageClose;
		this.aoeZone.playerDamageFar = this.playerDamageFar;
		this.physicsForce.ForceRadius = this.radius;
		// Without generalPhysics the force is still enabled in Run, but its multiplier is 0.
		this.physicsForce.ForceMultiplier = (this.generalPhysics ? this.generalForce : 0f);
		this.physicsForce.affectWeapons = this.weapons;
	}

	[ContextMenu("Run")]
	public void Run()
	{
		this.Setup();
		this.aoeZone.enabled = true;
		this.aoeTrigger.enabled = true;
		this.physicsForce.enabled = true;
		UnityEngine.Object.Destroy(base.gameObject, 1f);
	}

	public AOEZone aoeZone;

	public SphereCollider aoeTrigger;

	public RFX4_PhysicsForceCurves physicsForce;

	public bool runOnAwake = true;

	public float playerDamageClose;

	public float playerDamageFar;

	public bool knockdown;

	public bool knockback;

	public float radius = 5f;

	public float koForce = 5f;

	public float knockbackForce = 5f;

	public bool generalPhysics;

	public float generalForce = 5f;

	public bool weapons;

	public bool shock;

	public float shockTime = 2.3f;

	public bool fire;

	public bool poison;

	public Enemy ignoreEnemy;
}
