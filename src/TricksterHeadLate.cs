/*
 * Adds rotationAmount degrees about local Z after animation, every frame.
 */
using UnityEngine;

public class TricksterHeadLate : MonoBehaviour {
	public float rotationAmount;

	private void LateUpdate() {
		transform.Rotate( 0.0f, 0.0f, rotationAmount, Space.Self );
	}
}
