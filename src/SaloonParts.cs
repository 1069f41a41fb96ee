/*
 * Saloon props that react once and then remove their own component. A cage door swings open when a
 * living player enters its trigger or when its cashier is in combat or dead, and it swaps navmesh
 * cuts as it goes. Sawdust particles stop when their sawer fights or dies, and a wood piece
 * enables impact effects and plays a heavy collision sound when its joint breaks.
 */
using UnityEngine;

public class SaloonCageDoor : MonoBehaviour
{
	public Enemy cashier;

	bool opening;
	float openingT;
	BoxCollider trigger;

	public Transform doorTransform;
	public Transform doorTransformOpen;

	Vector3 startPosition;
	Quaternion startRotation;

	Vector3 endPosition;
	Quaternion endRotation;

	public Pathfinding.NavmeshCut navmeshCut;
	public Pathfinding.NavmeshCut navmeshCutOpen;

	private void Update()
	{
		if (opening)
		{
			openingT += Time.deltaTime;
			// openingT grows by one per second, so the swing takes one second; Lerp and Slerp
			// clamp it, so an overshoot on the last frame still ends on the open pose.
			doorTransform.localPosition = Vector3.Lerp(startPosition, endPosition, openingT);
			doorTransform.localRotation = Quaternion.Slerp(startRotation, endRotation, openingT);
			if (openingT >= 1)
			{
				// trigger navmesh
				navmeshCutOpen.gameObject.SetActive(true);

				// Removing the component ends both the animation and the cashier checks.
				Destroy(this);
				
			}
		}
		else if (cashier.inCombat || cashier.IsDead())
		{
			Open();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer dude = other.GetComponent<PTTRPlayer>();
		if (dude && dude.health > 0)
		{
			Open();
		}
	}

	void Open()
	{
		opening = true;
		// Removing the trigger collider keeps later player entries from calling Open again.
		if (GetComponent<BoxCollider>())
			Destroy(GetComponent<BoxCollider>());
		doorTransform.gameObject.SetActive(true);

		startPosition = doorTransform.localPosition;
		startRotation = doorTransform.localRotation;
		endPosition = doorTransformOpen.localPosition;
		endRotation = doorTransformOpen.localRotation;

		// The closed-door navmesh cut is removed at once; the open one is enabled only when the
		// swing finishes.
		Destroy(navmeshCut);
	}
}

public class SaloonSawDust : MonoBehaviour
{
	public Enemy sawer;

	private void Update()
	{
		if (sawer.IsDead() || sawer.inCombat)
		{
			ParticleSystem.EmissionModule emit = GetComponent<ParticleSystem>().emission;
			emit.enabled = false;
			Destroy(this);
		}
	}
}

public class SaloonWoodDrop : MonoBehaviour
{
	public ImpactEffects impactEffects;
	bool done;

	private void OnJointBreak(float breakForce)
	{
		done = true;
		if (impactEffects)
			impactEffects.enabled = true;
		// The velocity parameter is a fixed 10, not the break force.
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("HeavyWoodCollision"), transform.position, null, true, new string[] { "velocity" }, new float[] { 10f });
		Destroy(this);
	}
}
