/*
 * Lets other objects rebind or remove the referenced Animator component on demand.
 */
using UnityEngine;

public class CustomAnimatorRebinder : MonoBehaviour {
	public Animator thisAnimator;

	public void RebindAnimator() {
		thisAnimator.Rebind();
	}

	public void DestroyAnimator() {
		Destroy( thisAnimator );
	}
}
