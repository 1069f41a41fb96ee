/*
 * The first press launches the main player upward with an impulse of 45; later presses do nothing
 * but still return true.
 */
using UnityEngine;

public class ShipShootyUpper : WorldButtonAction
{
	private bool pressed;

	private void OnEnable()
	{
	}

	public override bool DoPressAction()
	{
		// base pressed
		if (pressed == false)
		{
			pressed = true;

			EntityManager.MainPlayer.ApplyImpulseForce(new Vector3(0f, 45f, 0f));
		}

		return true;
	}

	public override void DoUnpressAction()
	{
	}
}
