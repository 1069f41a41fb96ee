/*
 * Drives a collectable that falls for a randomized delay, then loses physics and collision and
 * flies to the main player, adding its gold, energy and shard on arrival. Gold and energy pickups
 * then return to EntityManager pools. Reset restores physics and collision and restarts the
 * coroutine, so a pooled pickup can fly again.
 */
using System.Collections;
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public float pickupDelay = 1.2f;

	public float delayRange = 0.4f;

	public float speed = 10f;

	public float speedUpTime = 1f;

	public int gold;

	public int energy;

	public int shard;

	public bool noRigidbody;

	private Vector3 currentForce;

	protected TrailRenderer trailRenderer;

	protected Rigidbody rbody;

	protected Collider thisCollider;

	public void Reset(Vector3 position, Quaternion rotation)
	{
		base.transform.localPosition = position;
		base.transform.localRotation = rotation;
		if (!noRigidbody)
		{
			if (!rbody)
			{
				rbody = GetComponent<Rigidbody>();
				if (rbody && rbody.isKinematic)
				{
					rbody.isKinematic = false;
				}
			}
			else if (rbody.isKinematic)
			{
				rbody.isKinematic = false;
			}
		}
		if (!thisCollider)
		{
			thisCollider = GetComponent<Collider>();
			if (thisCollider)
			{
				thisCollider.enabled = true;
			}
		}
		else
		{
			thisCollider.enabled = true;
		}
		currentForce.Set(0f, 0f, 0f);
		StartCoroutine(Start());
	}

	protected void Awake()
	{
		trailRenderer = GetComponent<TrailRenderer>();
	}

	protected void OnDisable()
	{
		// Clearing the trail keeps a reused pickup from drawing a line from its old position.
		trailRenderer.Clear();
	}

	protected IEnumerator Start()
	{
		// With the defaults, the fall lasts 0.8 to 1.6 s.
		float t = Random.Range(0f - delayRange, delayRange) + pickupDelay;
		trailRenderer.enabled = false;
		Vector3 gravity = Physics.gravity;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			if (noRigidbody)
			{
				// Without a rigidbody, currentForce acts as a velocity that gravity accelerates.
				currentForce += Time.deltaTime * gravity;
				transform.localPosition += currentForce * Time.deltaTime;
			}
			yield return null;
		}
		if (!noRigidbody)
		{
			if (!rbody)
			{
				rbody = GetComponent<Rigidbody>();
				if (rbody && !rbody.isKinematic)
				{
					rbody.isKinematic = true;
				}
			}
			else if (!rbody.isKinematic)
			{
				rbody.isKinematic = true;
			}
		}
		if (!thisCollider)
		{
			thisCollider = GetComponent<Collider>();
			if (thisCollider)
			{
				thisCollider.enabled = false;
			}
		}
		else
		{
			thisCollider.enabled = false;
		}
		// Half of gold pickups get a trail; other pickups always do.
		if (gold > 0)
		{
			if (Random.Range(0, 2) == 0)
			{
				trailRenderer.enabled = true;
			}
		}
		else
		{
			trailRenderer.enabled = true;
		}
		Vector3 startPos = transform.localPosition;
		t = 0f;
		float tSpeedup = 0f;
		while (t < 1f)
		{
			// tSpeedup ramps from 0 to 1 over a second, so at speed 10 the flight ends after about
			// 0.45 s, since 10 × s²/2 = 1.
			if (tSpeedup < 1f)
			{
				tSpeedup += Time.deltaTime;
				if (tSpeedup >= 1f)
				{
					tSpeedup = 1f;
				}
			}
			t += tSpeedup * speed * Time.deltaTime;
			if (t >= 1f)
			{
				break;
			}
			// The player's position is re-read each frame, so a moving player is followed.
			transform.localPosition = Vector3.LerpUnclamped(startPos, EntityManager.MainPlayerTransformPosition, PrideTor.SmoothStep(0f, 1f, t));
			yield return null;
		}
		if (gold != 0)
		{
			Beneath.AddGold(gold);
		}
		if (energy != 0)
		{
			Beneath.AddEnergy(energy);
		}
		if (shard != 0)
		{
			Beneath.AddShard(shard);
		}
		// A pickup with gold joins the gold pool even if it also has energy.
		if (gold != 0)
		{
			EntityManager.AddGoldPickupToPool(this);
		}
		else if (energy != 0)
		{
			EntityManager.AddEnergyPickupToPool(this);
		}
		else
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void AddForce(Vector3 force)
	{
		if (!noRigidbody)
		{
			Rigidbody body = GetComponent<Rigidbody>();
			if (body)
			{
				body.AddForce(force);
			}
		}
		else
		{
			// The force becomes the starting velocity directly.
			currentForce = force;
		}
	}
}
