/*
 * Collects enemies that touch this trigger and, when asked, scores them into the intensity,
 * combat, count and tier-cap values that BeneathIntensity reads. Enemies are added on entry,
 * directly or through a body part, and removed during scoring once null, dead, disabled or beyond
 * 70 units horizontally. Outside Beneath the object destroys itself.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class BeneathIntensityEnemyTrigger : MonoBehaviour
{
	private void Start()
	{
		this.SoundOcclusionListenerInstance = SoundOcclusionListener.Instance;
		if (!GameManager.IsBeneath)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		Enemy enemy = other.GetComponentInParent<Enemy>();
		if (!enemy)
		{
			Bodypart componentInParent = other.GetComponentInParent<Bodypart>();
			if (componentInParent)
			{
				enemy = componentInParent.enemy;
			}
		}
		// Dead or dying enemies and duplicates are skipped, so each enemy is listed once.
		if (enemy && !enemy.IsDeadOrWillDie() && !this.enemies.Contains(enemy))
		{
			this.enemies.Add(enemy);
		}
	}

	public void UpdateEnemyIntensity()
	{
		this.combatIntensity = 0f;
		this.intensity = 0f;
		Vector3 position = base.transform.position;
		float time = Time.time;
		this.numEnemies = this.enemies.Count;
		this.numDetectedEnemies = 0;
		int numInCombat = 0;
		int numTier2 = 0;
		int numTier3 = 0;
		for (int i = 0; i < this.numEnemies; i++)
		{
			Enemy enemy = this.enemies[i];
			float distanceIntensity;
			if (enemy == null || enemy.IsDeadOrWillDie() || !enemy.enabled || !this.IntensityAtDistance(position, enemy.GetTargetPosition(), out distanceIntensity))
			{
				// Count and index both step back so the enemy shifted into this slot is not
				// skipped.
				this.enemies.RemoveAt(i);
				this.numEnemies--;
				i--;
			}
			else if (!enemy.LikesPlayer())
			{
				bool inCombat = enemy.InCombat();
				bool fightingPlayer = enemy.IsFightingAPlayer();
				// Weight is 0.1 out of combat, 0.4 in combat without fighting a player and 1 when
				// fighting one; only the last counts as detected, while tier counts include both
				// combat cases.
				float weight = 1f;
				if (!inCombat)
				{
					weight = 0.1f;
				}
				else if (!fightingPlayer)
				{
					if (enemy.beneathIntensityTier == 2)
					{
						numTier2++;
					}
					else if (enemy.beneathIntensityTier == 3)
					{
						numTier3++;
					}
					weight = 0.4f;
					numInCombat++;
				}
				else
				{
					if (enemy.beneathIntensityTier == 2)
					{
						numTier2++;
					}
					else if (enemy.beneathIntensityTier == 3)
					{
						numTier3++;
					}
					this.numDetectedEnemies++;
					numInCombat++;
				}
				// Each enemy adds 1 for attacking and 1 for being hit by a player within the last
				// 15 seconds.
				if (time - enemy.lastAttackTime < 15f)
				{
					this.combatIntensity += 1f;
				}
				if (time - enemy.lastHitByPlayerTime < 15f)
				{
					this.combatIntensity += 1f;
				}
				this.intensity += distanceIntensity * enemy.beneathIntensity * weight;
			}
		}
		// With no enemy in combat the distance-weighted intensity is discarded.
		if (numInCombat == 0)
		{
			this.intensity = 0f;
		}
		// Three tier-2 or one tier-3 enemy, or over ten detected with two tier-2, lift the cap to
		// 1; sixteen detected with one tier-2 gives 0.7.
		if (numTier2 >= 3 || numTier3 >= 1 || (this.numDetectedEnemies > 10 && numTier2 >= 2))
		{
			this.maxIntensityFromTier = 1f;
			return;
		}
		if (this.numDetectedEnemies > 15 && numTier2 >= 1)
		{
			this.maxIntensityFromTier = 0.7f;
			return;
		}
		this.maxIntensityFromTier = 0.5f;
	}

	/// <summary>
	/// False only beyond 70 units horizontally, which removes the enemy; beyond 10 vertically or 60
	/// horizontally it stays with zero intensity. Otherwise the listener distance gives 1 under 25,
	/// 0.5 over 60, and a blend between, so 42.5 gives 0.75.
	/// </summary>
	private bool IntensityAtDistance(Vector3 a, Vector3 enemyPosition, out float intensity)
	{
		float dx = a.x - enemyPosition.x;
		float dy = Mathf.Abs(a.y - enemyPosition.y);
		float dz = a.z - enemyPosition.z;
		float distanceXZSqr = dx * dx + dz * dz;
		intensity = 0f;
		if (distanceXZSqr > xzRangeRemoveRangeSqr)
		{
			return false;
		}
		if (dy > yRange || distanceXZSqr > xzRangeFarSqr)
		{
			return true;
		}
		float pointDistanceFromListener = this.SoundOcclusionListenerInstance.GetPointDistanceFromListener(enemyPosition);
		if (pointDistanceFromListener < xzRangeClose)
		{
			intensity = 1f;
		}
		else if (pointDistanceFromListener > xzRangeFar)
		{
			intensity = intensityScaleFar;
		}
		else
		{
			intensity = PrideTor.Lerp(intensityScaleFar, 1f, PrideTor.InverseLerp(xzRangeFar, xzRangeClose, pointDistanceFromListener));
		}
		return true;
	}

	public void OnPathComplete(Path p)
	{
		if (p.error)
		{
		}
	}

	private List<Enemy> enemies = new List<Enemy>();

	private const float xzRangeClose = 25f;

	private const float xzRangeFar = 60f;

	private const float xzRangeCloseSqr = 625f;

	private const float xzRangeFarSqr = 3600f;

	private const float xzRangeRemoveRangeSqr = 4900f;

	private const float yRange = 10f;

	public float intensity;

	public float combatIntensity;

	private const float intensityScaleFar = 0.5f;

	public float maxIntensityFromTier = 1f;

	private const int MaxSeekers = 32;

	private int currentSeeker;

	private Seeker[] seekers;

	[NonSerialized]
	public int numEnemies;

	[NonSerialized]
	public int numDetectedEnemies;

	private SoundOcclusionListener SoundOcclusionListenerInstance;
}
