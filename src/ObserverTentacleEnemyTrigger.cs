/*
 * Keeps a list of targets near one observer tentacle. Enemies of other factions are added and
 * removed by trigger events, while players are re-checked by distance on each GetRandomTarget
 * call. GetRandomTarget then picks from the list at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObserverTentacleEnemyTrigger : MonoBehaviour
{
	public EnemyObserver observer;

	[System.NonSerialized]
	public float radius = 5;
	
	private List<IEnemyTarget> targetsInRange = new List<IEnemyTarget>(32);
	
	
	void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("EnemyCollide");
		// The radius is the sphere radius times the x scale, so it assumes uniform scale: a radius
		// of 2 at scale 2.5 gives 5.
		radius = GetComponent<SphereCollider>().radius * transform.localScale.x;
	}

	void OnTriggerEnter(Collider other)
	{
		Enemy enemy = other.GetComponent<Enemy>();
		if (enemy == null)
		{
			Bodypart bp = other.GetComponent<Bodypart>();
			if (bp)
				enemy = bp.enemy;
		}
		if (enemy != null && !enemy.isDead)
		{
			// A negative faction on either side never counts as the same faction.
			if (observer.faction >= 0 && enemy.faction >= 0 && enemy.faction == observer.faction)
			{
				return;
			}
			// A collider that enters while the enemy's target position is still outside the radius
			// is not added.
			if (!targetsInRange.Contains(enemy) && PrideTor.DistanceSqr(enemy.GetTargetPosition(), transform.position) <= radius*radius)
			{
				targetsInRange.Add(enemy);
			}
		}
	}
	void OnTriggerExit(Collider other)
	{
		Enemy enemy = other.GetComponent<Enemy>();
		if (enemy == null)
		{
			Bodypart bp = other.GetComponent<Bodypart>();
			if (bp)
				enemy = bp.enemy;
		}
		if (enemy != null)
		{
			// Removal happens only if the target position is beyond the radius, so an entry can
			// remain after its collider exits.
			if (targetsInRange.Contains(enemy) && PrideTor.DistanceSqr(enemy.GetTargetPosition(), transform.position) > radius*radius)
			{
				targetsInRange.Remove(enemy);
			}
		}
	}
	
	// Returns true if target found
	public bool GetRandomTarget(out IEnemyTarget target)
	{
		FindNearbyPlayers();
		bool found = false;
		target = null;
		while (true)
		{
			int targetCount = targetsInRange.Count;
			if (targetCount > 0)
			{
				IEnemyTarget enemyTarget = targetsInRange[Random.Range(0, targetCount)];
				if (enemyTarget.GetFaction() != observer.faction || observer.faction < 0)
				{
					target = enemyTarget;
					found = true;
					break;
				}
				else
				{
					// A same-faction target that is drawn is dropped from the list for good, and
					// the draw repeats until a valid target is found or the list is empty.
					targetsInRange.Remove(enemyTarget);
					continue;
				}
			}
			break;
		}
		return found;
	}

	void FindNearbyPlayers()
	{
		if (observer.faction == 26)
			return;

		Vector3 pos = transform.position;
		// Players get a half-unit margin: a radius of 5 tests against 5.5² = 30.25.
		float radSqr = (radius + 0.5f) * (radius + 0.5f);
		
		if (PrideTor.DistanceSqr(CharacterManager.player.GetTargetPosition(), pos) < radSqr)
		{
			if (!targetsInRange.Contains(CharacterManager.player))
			{
				targetsInRange.Add(CharacterManager.player);
			}
		}
		else if (targetsInRange.Contains(CharacterManager.player))
		{
			targetsInRange.Remove(CharacterManager.player);
		}

		if (NetworkManager.IsMultiplayer)
		{
			for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
			{
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
				// Only remote players are checked here; the local player is handled above.
				if(!netPlayer.self)
				{
					NetPlayerModel targetScript = (NetPlayerModel) netPlayer.GetEnemyTarget();
					if (targetScript)
					{
						if (PrideTor.DistanceSqr(targetScript.GetTargetPosition(), pos) < radSqr)
						{
							if (!targetsInRange.Contains(targetScript))
							{
								targetsInRange.Add(targetScript);
							}
						}
						else if (targetsInRange.Contains(targetScript))
						{
							targetsInRange.Remove(targetScript);
						}
					}
				}
			}
		}
	}
}
