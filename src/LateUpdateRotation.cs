/*
 * Forces a fixed local rotation after animation has run each frame.
 */
using UnityEngine;

public class LateUpdateRotation : MonoBehaviour {

	public Quaternion rotation;

	private void LateUpdate() {
		transform.localRotation = rotation;
	}

}
