/*
 * Pins a door in place after the first second of the level, both for physics and after animation.
 * It also keeps the door upright, so only its heading about the vertical axis can change.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	private Vector3 position;

	private Rigidbody thisRigidbody;

	private void OnEnable()
	{
		position = base.transform.position;
		thisRigidbody = GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (!(GameManager.LevelTime <= 1f))
		{
			thisRigidbody.position = position;
		}
	}

	private void LateUpdate()
	{
		if (GameManager.LevelTime <= 1f)
		{
			return;
		}
		base.transform.position = position;
		if (!(base.transform.forward.y >= 1f))
		{
			Vector3 flatDown = -base.transform.up;
			flatDown.y = 0f;
			base.transform.rotation = Quaternion.LookRotation(flatDown.normalized);
			base.transform.Rotate(270f, 0f, 0f, Space.Self);
		}
	}
}
