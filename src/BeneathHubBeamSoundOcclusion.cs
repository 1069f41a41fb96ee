/*
 * Sets the beam sound's added distance to the boardroom offset plus 50 when the blast doors are
 * shut, falling to 0 when open, and sets light intensity to the open amount.
 */
using UnityEngine;

public class BeneathHubBeamSoundOcclusion : MonoBehaviour
{
	public JALVIRIOSoundSource beamSound;
	public SlidingDoors blastDoors;
	public BeneathHubBoardRoomTrigger boardRoomTrigger;
	public Light light;

	private void Awake()
	{
		beamSound.SetAdditionalDistance(49f);
		light.intensity = 0f;
	}

	private void LateUpdate()
	{
		float openAmt = blastDoors.GetOpenAmount();

		beamSound.SetAdditionalDistance(boardRoomTrigger.add + Mathf.Lerp(50f, 0f, openAmt));

		light.intensity = openAmt;
	}
}
