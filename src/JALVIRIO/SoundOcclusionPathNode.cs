namespace JALVIRIO
{
    /// <summary>
    /// One hop of a sound occlusion path: the portal reached, and the occlusion multiplier of the
    /// zone crossed to reach it.
    /// </summary>
    public struct SoundOcclusionPathNode
    {
        public SoundOcclusionPortal portal;
        public float occlusionAmount;
    }
}
