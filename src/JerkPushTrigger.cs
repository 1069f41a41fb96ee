/*
 * When a player enters the trigger, the jerk shoves, and 0.25 s later the player is knocked back
 * along jerkPoint's horizontal forward with force 10.
 */
using System.Collections;
using UnityEngine;

public class JerkPushTrigger : MonoBehaviour
{
	public Jerk jerk;
	public Transform jerkPoint;

	public void OnTriggerEnter(Collider collider)
	{
		var player = collider.GetComponent<PTTRPlayer>();
		if (player)
		{
			StartCoroutine(ShoveRoutnine(player));
		}
    }

	public IEnumerator ShoveRoutnine(PTTRPlayer player)
	{
		jerk.Push();
		yield return new WaitForSeconds(0.25f);

		var hitDirection = jerkPoint.forward;
		hitDirection.y = 0;
		player.ApplyImpactForce(hitDirection.normalized, 10);
	}
}
