/*
 * Starts combat once any watched transform has moved farther than minDistance on any axis from
 * where it sat when this component was enabled. Start polls about every 0.1 s. On movement it
 * marks listed enemies to attack the player first and starts global combat if everyoneGetsAngry.
 * It fires each listed trigger zone, then disables itself. With everyoneGetsAngry set, polling
 * also stops once combat has already begun elsewhere.
 */
using System.Collections;
using UnityEngine;

public class TransformMoveCombatTrigger : MonoBehaviour
{
	public bool everyoneGetsAngry = true;
	public float minDistance = 0.2f;
	public Transform[] watchTransforms;
	private Vector3[] originalPositions;
	public EnemyTriggerZone[] activateTriggerZones;
	public Enemy[] enemiesAttackPlayer;

	private void OnEnable()
	{
		// Baselines are captured on each enable, so re-enabling resets them.
		int numWatchTransforms = this.watchTransforms.Length;
		this.originalPositions = new Vector3[this.watchTransforms.Length];
		for (int i = 0; i < numWatchTransforms; i++)
		{
			this.originalPositions[i] = this.watchTransforms[i].position;
		}
	}

	private IEnumerator Start()
	{
		int numWatchTransforms = this.watchTransforms.Length;
		while (base.enabled)
		{
			if (this.everyoneGetsAngry && EntityManager.EveryoneIsAngry)
			{
				break;
			}
			float wait = 0.1f;
			// Counts scaled frame time down from 0.1 s, so the wait slows with timeScale.
			while (wait > 0f)
			{
				wait -= Time.deltaTime;
				yield return null;
			}
			for (int i = 0; i < numWatchTransforms; i++)
			{
				Transform watched = this.watchTransforms[i];
				if (watched)
				{
					Vector3 position = watched.position;
					// Checked per axis, not by length: a move of (0.15, 0.15, 0) stays under 0.2
					// on each axis and doesn't count, although its length is about 0.21.
					if (Mathf.Abs(position.x - this.originalPositions[i].x) > this.minDistance || Mathf.Abs(position.y - this.originalPositions[i].y) > this.minDistance || Mathf.Abs(position.z - this.originalPositions[i].z) > this.minDistance)
					{
						if (this.enemiesAttackPlayer != null)
						{
							int enemyCount = this.enemiesAttackPlayer.Length;
							for (int j = 0; j < enemyCount; j++)
							{
								this.enemiesAttackPlayer[j].attackPlayerFirst = true;
							}
						}
						if (this.everyoneGetsAngry)
						{
							EntityManager.StartCombat();
						}
						if (this.activateTriggerZones != null)
						{
							int zoneCount = this.activateTriggerZones.Length;
							for (int k = 0; k < zoneCount; k++)
							{
								this.activateTriggerZones[k].Trigger();
							}
						}
						// Disabling ends the outer while loop; the break only leaves the for loop.
						base.enabled = false;
						break;
					}
				}
			}
		}
	}
}
