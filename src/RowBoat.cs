/*
 * Floats a boat on the ocean by sampling the water height under four corner markers each frame. In
 * LateUpdate, the samples set the boat's height and tilt. OnDrawGizmosSelected draws the same
 * markers and result in the editor.
 */
using UnityEngine;

public class RowBoat : MonoBehaviour
{
	void LateUpdate()
	{
		float t = Time.time;

		// Calculate water position for the boat markers
		//
		Vector3 frontLeftPosition = frontLeft.position;
		Vector3 frontRightPosition = frontRight.position;
		Vector3 backLeftPosition = backLeft.position;
		Vector3 backRightPosition = backRight.position;

		float frontLeftWater = OceanWaterManager.YOffset(frontLeftPosition.x, frontLeftPosition.z, t);
		float frontRightWater = OceanWaterManager.YOffset(frontRightPosition.x, frontRightPosition.z, t);
		float backLeftWater = OceanWaterManager.YOffset(backLeftPosition.x, backLeftPosition.z, t);
		float backRightWater = OceanWaterManager.YOffset(backRightPosition.x, backRightPosition.z, t);

		// The markers keep their x and z; only their height is replaced with the water surface at
		// that point.
		frontLeftPosition.y = frontLeftWater;
		frontRightPosition.y = frontRightWater;
		backLeftPosition.y = backLeftWater;
		backRightPosition.y = backRightWater;

		// Update position and rotation of the boat
		//
		Vector3 forward = ((frontLeftPosition + (frontRightPosition - frontLeftPosition) * 0.5f) - (backLeftPosition + (backRightPosition - backLeftPosition) * 0.5f)).normalized;
		Vector3 leftToRight = frontRightPosition - frontLeftPosition;
		Vector3 backLeftToBackRight = backRightPosition - backLeftPosition;
		// Despite its name, up is the averaged left-to-right side axis, not the boat's up.
		Vector3 up = (leftToRight * 0.5f + backLeftToBackRight * 0.5f).normalized;

		float averageWater = (frontLeftWater + frontRightWater + backLeftWater + backRightWater) * 0.25f;
		Vector3 pos = transform.position;
		// For example, samples of 0.2, 0.4, 0.0 and 0.2 average to 0.2, so the boat sits at 0.2
		// plus yOffset, while x and z come from this object rather than the boat.
		pos.y = averageWater + yOffset;

		boat.transform.position = pos;
		// LookRotation puts local Y along the side axis, and the 90-degree roll about Z then turns
		// local X onto that side axis and local Y onto the normal of forward and side.
		boat.transform.rotation = Quaternion.LookRotation(forward, up) * Quaternion.Euler(0f, 0f, 90f);
	}

	private void OnDrawGizmosSelected()
	{
		Vector3 frontLeftPosition = frontLeft.position;
		Vector3 frontRightPosition = frontRight.position;
		Vector3 backLeftPosition = backLeft.position;
		Vector3 backRightPosition = backRight.position;

		// Outside play mode, the markers keep their scene heights in the calculations below.
		if (Application.isPlaying)
		{
			float t = Time.time;

			frontLeftPosition.y = OceanWaterManager.YOffset(frontLeftPosition.x, frontLeftPosition.z, t);
			frontRightPosition.y = OceanWaterManager.YOffset(frontRightPosition.x, frontRightPosition.z, t);
			backLeftPosition.y = OceanWaterManager.YOffset(backLeftPosition.x, backLeftPosition.z, t);
			backRightPosition.y = OceanWaterManager.YOffset(backRightPosition.x, backRightPosition.z, t);

			Gizmos.color = Color.yellow;
			Gizmos.DrawCube(frontLeftPosition, Vector3.one * 0.12f);
			Gizmos.DrawCube(frontRightPosition, Vector3.one * 0.12f);
			Gizmos.DrawCube(backLeftPosition, Vector3.one * 0.12f);
			Gizmos.DrawCube(backRightPosition, Vector3.one * 0.12f);
		}

		// Just line draws
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(frontLeft.position, frontRight.position);
		Gizmos.DrawLine(backLeft.position, backRight.position);

		// Calculate water position for the boat markers
		//
		Vector3 leftToRight = frontRightPosition - frontLeftPosition;
		Vector3 backLeftToBackRight = backRightPosition - backLeftPosition;
		Vector3 up = (leftToRight * 0.5f + backLeftToBackRight * 0.5f).normalized;

		float averageWater = (frontLeftPosition.y + frontRightPosition.y + backLeftPosition.y + backRightPosition.y) * 0.25f;
		Vector3 pos = transform.position;
		pos.y = averageWater + yOffset;

		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(pos, 0.1f);

		Gizmos.color = Color.yellow;
		// This line shows the side axis, because up here is built the same way as in LateUpdate.
		Gizmos.DrawLine(pos, pos + up);
	}

	public Transform frontLeft;
	public Transform frontRight;
	public Transform backLeft;
	public Transform backRight;
	public Transform boat;
	public float yOffset = 0f;
}
