/*
 * Puts two animators, one flagged Mirrored, into their DeathMerchant state and raises DeathGesture
 * on both while a living player stands in the trigger. If Beneath.CanAccessFir() is true, the
 * component removes itself after setting those flags, so no gestures play.
 */
using UnityEngine;

public class IronMaidenInviters : MonoBehaviour
{
	public Animator animator;
	public Animator animatorMirror;
	private bool playerIsInside;

	private void Start()
	{
		animatorMirror.SetBool("Mirrored", true);
		animator.SetBool("DeathMerchant", true);
		animatorMirror.SetBool("DeathMerchant", true);
		if (Beneath.CanAccessFir())
		{
			enabled = false;
			Destroy(this);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player != null && !playerIsInside && player.health > 0f)
		{
			playerIsInside = true;
			animator.SetBool("DeathGesture", true);
			animatorMirror.SetBool("DeathGesture", true);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player != null && playerIsInside && player.health > 0f)
		{
			playerIsInside = false;
			animator.SetBool("DeathGesture", false);
			animatorMirror.SetBool("DeathGesture", false);
		}
	}
}
