/*
 * Lets a tentacle hit a living player once: it reports the hit to the observer and disables its
 * own collider, unless observer.LikesPlayerHost() is true.
 */
using UnityEngine;

public class ObserverTentaclePlayerHitter : MonoBehaviour
{
	public EnemyObserver observer;
	public EnemyObserver.Tentacle tentacle;

	public SphereCollider collider;

	void OnTriggerEnter(Collider other)
	{
		if (!collider.enabled || !observer)
			return;

		if (observer.LikesPlayerHost())
			return;
		
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player)
		{
			if (player.health > 0)
			{
				observer.TentacleHitPlayer(player, tentacle);
				collider.enabled = false;
			}
		}
	}
}
