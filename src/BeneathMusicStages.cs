/*
 * Asset holding an ordered list of music stages and one shared speed for proximity changes. Each
 * stage has detection and combat-intensity thresholds, optional forced values, minimum times in
 * the stage and the music state to play.
 */
using UnityEngine;

public class BeneathMusicStages : ScriptableObject
{
    [System.Serializable]
    public class MusicStage
    {
        public string name;

        public int detectedThreshold;

        public float combatIntensityThreshold = 1f;

        public float forceProximity = -1f;

        public float forceDetection = -1f;

        public float forceIntensity = -1f;

        /// <summary>
        /// The enter threshold defaults above the exit threshold, 0.5 against 0.3. Decreasing
        /// defaults to a 10 second minimum stay, while increasing defaults to none.
        /// </summary>
        public float enterThreshold = 0.5f;

        public float exitThreshold = 0.3f;

        public float minCombatIntensity = 0.2f;

        public float maxCombatIntensity = 1.2f;

        public AnimationCurve intensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public bool setProximity;

        public bool setDetection;

        public bool setIntensity;

        public float minTimeInStageBeforeDecreasing = 10f;

        public float minTimeInStageBeforeIncreasing;

        public bool requiresVolumeFade0ToDecrease;

        public PTTRMusicManager.State musicState = PTTRMusicManager.State.Combat1;
    }

    public MusicStage[] stages;

    public float proximityChangeSpeed = 1f;
}
