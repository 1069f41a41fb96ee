/*
 * Moves a shark around a flat rectangle centred on its start point, steering toward random targets
 * at a limited turn rate while bobbing up and down. It speeds up when facing its target and slows
 * when turned away. It picks a new target on arrival or after a timeout.
 */
using UnityEngine;

public class Shark : MonoBehaviour
{
	const float RotationDegreesPerSecond = 70f;

	public float swimAreaWidth = 5f;
	public float swimAreaDepth = 5f;

	private float heightT = 0f;
	private Vector3 targetPosition;
	private Vector3 bottomLeft;
	private Vector3 topRight;
	private float speed = (0.400000006f);
	private float speedBlend = 0f;
	private float speedMin = (0.400000006f);
	private float speedMax = (5f);
	private Vector3 position;
	private float newTargetTime = 3f;

	private void Start()
	{
		position = transform.position;

		// Width and depth are scaled through the transform, and both corners are flattened to the
		// start height.
		Vector3 areaExtents = transform.TransformVector(new Vector3(swimAreaWidth, 1f, swimAreaDepth)) * 0.5f;
		bottomLeft = transform.position - areaExtents;
		topRight = transform.position + areaExtents;

		topRight.y = bottomLeft.y = transform.position.y;

		targetPosition.Set(Random.Range(bottomLeft.x, topRight.x), bottomLeft.y, Random.Range(bottomLeft.z, topRight.z));
	}

	private void Update()
	{
		heightT += Time.deltaTime;

		// The bob reaches 0.5 above or below the start height, completing one cycle every 2π
		// seconds.
		float up = Mathf.Sin(heightT) * 0.5f;

		position.y = bottomLeft.y;

		Vector3 targetDiff = targetPosition - position;
		float distance = targetDiff.magnitude;
		targetDiff /= distance;

		float angularDot = Vector3.Dot(transform.forward, targetDiff);

		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(targetDiff), RotationDegreesPerSecond  * Time.deltaTime);
		// The blend moves toward the facing dot product at one unit per second, and Lerp clamps
		// it. A dot of zero or less gives the minimum speed of 0.4, and full alignment approaches
		// 5.
		if (speedBlend < angularDot)
		{
			speedBlend += Time.deltaTime;
		}
		if (speedBlend > angularDot)
		{
			speedBlend -= Time.deltaTime;
		}
		// speedBlend is kept separately from speed, so the next frame starts from the unblended factor.
		speed = Mathf.Lerp(speedMin, speedMax, speedBlend);

		position += transform.forward * speed * Time.deltaTime;

		position.y += up;

		newTargetTime -= Time.deltaTime;
		if (distance < 0.5f ||
			newTargetTime < 0f)
		{
			// The first target can last up to 3 seconds; later ones last up to 8.
			newTargetTime = 8f;
			targetPosition.Set(Random.Range(bottomLeft.x, topRight.x), bottomLeft.y, Random.Range(bottomLeft.z, topRight.z));
		}

		transform.position = position;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1f, 0f, 0f, 0.2f);
		Gizmos.DrawCube(transform.position, transform.TransformVector(new Vector3(swimAreaWidth, 1f, swimAreaDepth)));
	}
}
