/*
 * Bundles three pathfinder tuning values: an integer height, a cost multiplier and a distance
 * threshold.
 */
namespace JALVIRIO
{
    public struct LevelGenPathfinderSettings
    {
        public int height;
        public float maxHCostDistanceMultiplier;
        public float minDistanceBeforeFail;

        public LevelGenPathfinderSettings(int height, float maxHCostDistanceMultiplier, float minDistanceBeforeFail)
        {
            this.height = height;
            this.maxHCostDistanceMultiplier = maxHCostDistanceMultiplier;
            this.minDistanceBeforeFail = minDistanceBeforeFail;
        }

        /// <summary>
        /// Each read builds a fresh struct with height 2, multiplier 1000 and distance 20, so edits
        /// to one copy never change this preset.
        /// </summary>
        public static LevelGenPathfinderSettings Standard => new LevelGenPathfinderSettings(2, 1000, 20);
    }
}
