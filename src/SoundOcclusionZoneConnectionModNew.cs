using System;

/// <summary>
/// The id-based SoundOcclusionZoneConnectionMod: toward the connected zone the occlusion distance
/// is first multiplied by occlusionMultiplier, then additionalOcclusion is added.
/// </summary>
[Serializable]
public struct SoundOcclusionZoneConnectionModNew
{
    public int connectedZoneID;
    public float occlusionMultiplier;
    public float additionalOcclusion;
}
