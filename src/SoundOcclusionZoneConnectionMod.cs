/*
 * Per-neighbour occlusion tweak: added occlusion plus a multiplier defaulting to 1.
 */
using UnityEngine;

[System.Serializable]
public class SoundOcclusionZoneConnectionMod
{
	public SoundOcclusionZone connectedZone;
	public float additionalOcclusion;
	public float occlusionMultiplier = 1f;
}
