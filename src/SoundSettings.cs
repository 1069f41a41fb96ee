/*
 * Holds sound tuning values edited on an asset and mirrors each of them into a static field, so
 * other code can read them without a reference to the asset. Setup copies the asset values over
 * the statics and also fills the squared-distance statics; until it runs, the statics keep their
 * initializers, which match the asset defaults. The statics are shared, so the last SoundSettings
 * to run Setup decides the values.
 */
using UnityEngine;

public class SoundSettings : ScriptableObject
{
    /// <summary>
    /// Each lower-case field has an upper-case static twin that Setup overwrites; a new setting
    /// needs both plus a line in Setup.
    /// </summary>
    public float bloodSplatMinSoundFrequency = 0.05f;
    public float bloodSpurtMinSoundFrequency = 0.05f;
    public float footstepMinSoundFrequency = 0.05f;
    public float projectileHitMinSoundFrequency = 0.05f;
    public float arcBombIncomingSoundOffset = 1.5f;
    public static float BloodSplatMinSoundFrequency = 0.05f;
    public static float BloodSpurtMinSoundFrequency = 0.05f;
    public static float FootstepMinSoundFrequency = 0.05f;
    public static float ProjectileHitMinSoundFrequency = 0.05f;
    public static float ArcBombIncomingSoundOffset = 1.5f;

    /// <summary>
    /// Static-only defaults; Setup replaces them from the bools further down.
    /// </summary>
    public static bool PlayKillSound = false;
    public static bool UseNewMusic = false;

    [Header("Ambient Sound")]
    public float ambientSoundDistanceFromCamera = 20.0f;
    public static float AmbientSoundDistanceFromCamera = 20.0f;

    [Header("Beneath Music")]
    public float minIntensityBeforeCanHoldHighValue = 0.6f;
    /// <summary>
    /// Setup also derives DistanceFromIntenseCombatBeforeDropSqr from this.
    /// </summary>
    public float distanceFromIntenseCombatBeforeDrop = 60f;
    public float enemyRatioBeforeCanDropCombatIntensity = 0.2f;
    public float timeAtLowRatioBeforeCombatIntensityCanDrop = 20f;
    public float enemyRatioBeforeWillDropCombatIntensity = 0.001f;
    public static float MinIntensityBeforeCanHoldHighValue = 0.6f;
    public static float DistanceFromIntenseCombatBeforeDrop = 60.0f;
    /// <summary>
    /// Kept equal to the square of the distance above, 60 × 60 = 3600 by default; Setup recomputes
    /// it.
    /// </summary>
    public static float DistanceFromIntenseCombatBeforeDropSqr = 60.0f * 60.0f;
    public static float EnemyRatioBeforeCanDropCombatIntensity = 0.2f;
    public static float TimeAtLowRatioBeforeCombatIntensityCanDrop = 20.0f;
    public static float EnemyRatioBeforeWillDropCombatIntensity = 0.001f;

    [Header("Beneath Music (old values still used)")]
    public float minTimeInDetectedBeforeDecreasing = 30.0f;
    public float minTimeInCombatBeforeDecreasing = 10.0f;
    /// <summary>
    /// The defaults keep each exit threshold below its enter threshold: 0.15 against 0.16 and
    /// against 0.24.
    /// </summary>
    public float enterThresholdForDetected = 0.16f;
    public float exitThresholdForDetected = 0.15f;
    public float enterThresholdForCombat = 0.24f;
    public float exitThresholdForCombat = 0.15f;
    public static float MinTimeInDetectedBeforeDecreasing = 30.0f;
    public static float MinTimeInCombatBeforeDecreasing = 10.0f;
    public static float EnterThresholdForDetected = 0.16f;
    public static float ExitThresholdForDetected = 0.15f;
    public static float EnterThresholdForCombat = 0.24f;
    public static float ExitThresholdForCombat = 0.15f;

    /// <summary>
    /// Setup derives the squared range from the first field below.
    /// </summary>
    [Header("Vocals Limit Options")]
    [Tooltip("Inside this distance from the player the Vocal Limits stuff will be used and outside this range the below min rates will be used")]
    public float rangeFromPlayerForVocalsLimitsToFunction = 20.0f;
    public float minAttackVocalRateOutsidePlayerRange = 1.0f;
    public float minDetectVocalRateOutsidePlayerRange = 1.0f;
    public float minHurtVocalRateOutsidePlayerRange = 1.0f;
    public float minDieVocalRateOutsidePlayerRange = 1.0f;
    public static float RangeFromPlayerForVocalsLimitsToFunction = 20.0f;
    /// <summary>
    /// Square of the range, 20 × 20 = 400 by default.
    /// </summary>
    public static float RangeFromPlayerForVocalsLimitsToFunctionSqr = 20.0f * 20.0f;
    public static float MinAttackVocalRateOutsidePlayerRange = 1.0f;
    public static float MinDetectVocalRateOutsidePlayerRange = 1.0f;
    public static float MinHurtVocalRateOutsidePlayerRange = 1.0f;
    public static float MinDieVocalRateOutsidePlayerRange = 1.0f;

    [Header("")]
    public float globalBodypartImpactMinRetriggerSoundFrequency = 0.2f; 
    public float globalBodypartImpactLimitOvercomeByGreaterSize = 30f; //All sounds are limited by the same time delay, expect impact sounds that are over this size. This will counter the previous sounds limit and give this one an immediate chance to play
    public static float GlobalBodypartImpactMinRetriggerSoundFrequency = 0.2f;
    public static float GlobalBodypartImpactLimitOvercomeByGreaterSize = 30f;

    public float bodypartImpactMinRetriggerSoundFrequency = 0.2f;
    public static float BodypartImpactMinRetriggerSoundFrequency = 0.2f;

    public float attachedBodypartImpactMinRetriggerSoundFrequency = 0.5f;
    public static float AttachedBodypartImpactMinRetriggerSoundFrequency = 0.5f;

    public float weaponHitSoundMinFrequency = 0.2f;
    public static float WeaponHitSoundMinFrequency = 0.2f;
    /// <summary>
    /// No asset field feeds this one, so Setup leaves it at 0.2.
    /// </summary>
    public static float WeaponBlockSoundMinFrequency = 0.2f; //Hardcoded

    public static bool StopAttackVoiceOnHitImpact = false;

    [Header("Zero Based. Values will be 0 to one less than set here")]
    public int numHumanSoundVariants = 10;
    public int numHumanFemaleSoundVariants = 10;
    public int numZombieSoundVariants = 10;
    public int numZombieFemaleSoundVariants = 10;
    public int numTentacleMutantSoundVariants = 5;
    public int numTentacleMutantFemaleSoundVariants = 5;
    public int numGremlinSoundVariants = 2;
    public static int NumHumanSoundVariants = 10;
    public static int NumHumanFemaleSoundVariants = 10;
    public static int NumZombieSoundVariants = 10;
    public static int NumZombieFemaleSoundVariants = 10;
    public static int NumTentacleMutantSoundVariants = 5;
    public static int NumTentacleMutantFemaleSoundVariants = 5;
    public static int GremlinSoundVariants = 2;

    /// <summary>
    /// These three bools feed PlayKillSound, UseNewMusic and StopAttackVoiceOnHitImpact in Setup.
    /// </summary>
    public bool playKillSound = false;
    public bool useNewMusic = false;
    public bool stopAttackVoiceOnHitImpact = false;

    /// <summary>
    /// Must run before other code reads the statics if the asset values differ from the defaults;
    /// each call overwrites the mirrored statics.
    /// </summary>
    public void Setup()
	{
        BloodSplatMinSoundFrequency = bloodSplatMinSoundFrequency;
        BloodSpurtMinSoundFrequency = bloodSpurtMinSoundFrequency;
        FootstepMinSoundFrequency = footstepMinSoundFrequency;
        ProjectileHitMinSoundFrequency = projectileHitMinSoundFrequency;
        ArcBombIncomingSoundOffset = arcBombIncomingSoundOffset;
        PlayKillSound = playKillSound;
        // UseNewMusic ends up true whatever useNewMusic holds, since the lines below overwrite it.
        UseNewMusic = useNewMusic;
        UseNewMusic = true; //Force enable for now as new system has unresolve issues
        UseNewMusic = true; //Force enable for now as new system has unresolve issues
        AmbientSoundDistanceFromCamera = ambientSoundDistanceFromCamera;

        //Beneath Music
        MinIntensityBeforeCanHoldHighValue = minIntensityBeforeCanHoldHighValue;
        DistanceFromIntenseCombatBeforeDrop = distanceFromIntenseCombatBeforeDrop;
        // Squared from the asset field, e.g. 50 gives 2500.
        DistanceFromIntenseCombatBeforeDropSqr = distanceFromIntenseCombatBeforeDrop * distanceFromIntenseCombatBeforeDrop;
        EnemyRatioBeforeCanDropCombatIntensity = enemyRatioBeforeCanDropCombatIntensity;
        TimeAtLowRatioBeforeCombatIntensityCanDrop = timeAtLowRatioBeforeCombatIntensityCanDrop;
        EnemyRatioBeforeWillDropCombatIntensity = enemyRatioBeforeWillDropCombatIntensity;

        //Old Beneath Music
        MinTimeInDetectedBeforeDecreasing = minTimeInDetectedBeforeDecreasing;
        MinTimeInCombatBeforeDecreasing = minTimeInCombatBeforeDecreasing;
        EnterThresholdForDetected = enterThresholdForDetected;
        EnterThresholdForCombat = enterThresholdForCombat;
        ExitThresholdForDetected = exitThresholdForDetected;
        ExitThresholdForCombat = exitThresholdForCombat;

        //Vocals
        RangeFromPlayerForVocalsLimitsToFunction = rangeFromPlayerForVocalsLimitsToFunction;
        // Reads the static set on the line above, so these two lines must stay in this order.
        RangeFromPlayerForVocalsLimitsToFunctionSqr = RangeFromPlayerForVocalsLimitsToFunction * RangeFromPlayerForVocalsLimitsToFunction;
        MinAttackVocalRateOutsidePlayerRange = minAttackVocalRateOutsidePlayerRange;
        MinDetectVocalRateOutsidePlayerRange = minDetectVocalRateOutsidePlayerRange;
        MinHurtVocalRateOutsidePlayerRange = minHurtVocalRateOutsidePlayerRange;
        MinDieVocalRateOutsidePlayerRange = minDieVocalRateOutsidePlayerRange;

        GlobalBodypartImpactMinRetriggerSoundFrequency = globalBodypartImpactMinRetriggerSoundFrequency;
        GlobalBodypartImpactLimitOvercomeByGreaterSize = globalBodypartImpactLimitOvercomeByGreaterSize;

        BodypartImpactMinRetriggerSoundFrequency = bodypartImpactMinRetriggerSoundFrequency;
        AttachedBodypartImpactMinRetriggerSoundFrequency = attachedBodypartImpactMinRetriggerSoundFrequency;

        WeaponHitSoundMinFrequency = weaponHitSoundMinFrequency;

        StopAttackVoiceOnHitImpact = stopAttackVoiceOnHitImpact;

        NumHumanSoundVariants = numHumanSoundVariants;
        NumZombieSoundVariants = numZombieSoundVariants;
        NumTentacleMutantSoundVariants = numTentacleMutantSoundVariants;

        NumHumanFemaleSoundVariants = numHumanFemaleSoundVariants;
        NumZombieFemaleSoundVariants = numZombieFemaleSoundVariants;
        NumTentacleMutantFemaleSoundVariants = numTentacleMutantFemaleSoundVariants;

        GremlinSoundVariants = numGremlinSoundVariants;
    }
}
