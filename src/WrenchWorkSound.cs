/*
 * Plays a wrench sound each time the animator's layer-0 state loops, detected when its normalized
 * time modulo 1 decreases, but only within 30 units of the main player.
 */
using UnityEngine;

public class WrenchWorkSound : MonoBehaviour
{
	public Animator animator;

	private float lastNormalizedTime;
	private const string String_WrenchWork = "WrenchWork";

	private void Update()
	{
		var normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
		
		if (lastNormalizedTime > normalizedTime && EntityManager.WithinSqrDistanceFromMainPlayer(transform.position, 30f * 30f))
		{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(String_WrenchWork), transform.position);	
		}

		lastNormalizedTime = normalizedTime;
	}
}
