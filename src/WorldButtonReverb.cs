/*
 * Sets the assigned zone's reverb room size on press; releasing leaves it as it is.
 */
using UnityEngine;

public class WorldButtonReverb : WorldButtonAction {
	public SoundOcclusionZone reverbZone;
	public SoundOcclusionZone.ReverbRoomSize reverbSize;

	public override bool DoPressAction() {
		reverbZone.reverbRoomSize = reverbSize;
		return true;
	}
	
	public override void DoUnpressAction() {
	}
}
