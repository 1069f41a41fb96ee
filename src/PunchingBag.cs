/*
 * About once per second of physics time, wakes the sleeping Rigidbody unless everyone is angry,
 * the main player is outside squared distance 25, and the boxer is missing or in combat.
 */
using UnityEngine;

public class PunchingBag : MonoBehaviour
{
	private float t;

	public Enemy boxer;

	private Rigidbody rbody;

	private void OnEnable()
	{
		if (!rbody)
		{
			rbody = GetComponent<Rigidbody>();
		}
	}

	private void FixedUpdate()
	{
		t += Time.deltaTime;
		if (!(t > 1f))
		{
			return;
		}
		t = 0f;
		if (!EntityManager.EveryoneIsAngry || EntityManager.WithinSqrDistanceFromMainPlayer(base.transform.position, 25f) || (boxer != null && !boxer.inCombat))
		{
			if (rbody && rbody.IsSleeping())
			{
				rbody.WakeUp();
			}
		}
	}
}
