/*
 * A one-shot button for the TRI boss setup: the first press, whether local or relayed, reports
 * buttonNum to the setup, plays a sound, starts the pulse particles and hides the button.
 */
using UnityEngine;

public class WorldButtonTriBoss : WorldButtonAction
{
	public TRIBossSetup triBossSetup;

	public int buttonNum;

	public ParticleSystem pulse;

	private bool hasBeenPressed;

	public override bool DoPressAction()
	{
		DoButtonEvent();
		return true;
	}

	public override void DoUnpressAction()
	{
	}

	public void DoButtonEvent(bool fromOther = false)
	{
		if (!hasBeenPressed)
		{
			hasBeenPressed = true;
			// Relayed presses pass fromOther, so the message is not echoed back to the other
			// players.
			if (!fromOther && NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray((byte)buttonNum, PTTRNet.MessageTypeTricksterButtonPress), PTTRNet.MessageTypeTricksterButtonPress);
			}
			triBossSetup.PowerButtonPressed(buttonNum);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ConstructGlitchUse"), base.transform.position);
			ParticleSystem.EmissionModule emission = pulse.emission;
			emission.enabled = true;
			base.gameObject.SetActive(value: false);
		}
	}
}
