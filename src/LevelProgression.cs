/*
 * Tracks a level's enemy totals, kills and combat time, and fires each configured progress stage
 * once its time, kill-fraction or after-another-stage condition is met. Start adds the rollout's
 * enemies and the wave enemies of every stage into the total. On single player or the host, Update
 * turns kills into fractions that drive stage triggers and the music's population value. A
 * triggered stage fires its zones, starts combat for its placed enemies and spawns its waves one
 * enemy per frame. Non-host clients read the counts pushed through SetClientEnemiesRemaining, and
 * EndCameraRoutine cycles the camera through the level-complete positions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Beebyte.Obfuscator;

public class LevelProgression : MonoBehaviour
{
    /// <summary>
    /// One group of enemies that a stage spawns. SpawnWaveRoutine reads spawnPoints, numEnemies,
    /// enemySettingsAsset, eEnemyAppearanceAsset, weaponI and bodyType.
    /// </summary>
    [System.Serializable]
    public class Wave
    {
        /// <summary>
        /// Spawn points are used in turn through a modulo of this length, so the array must be
        /// non-empty when numEnemies is positive.
        /// </summary>
        public Transform[] spawnPoints;
        public int numEnemies;
        public Enemy.EnemyInstanceSettings enemySettings;
        public EnemySettings enemySettingsAsset;
        public EnemyAppearance.EnumEnemyAppearance eEnemyAppearanceAsset;
        public Weapon weapon;
        public WeaponInfo weaponI;
        public Enemy.BodyType bodyType;
    }

    /// <summary>
    /// A stage fires once, as soon as any one of its conditions passes. A numeric condition is off
    /// at 0 or below, and an after-stage condition is off while its name is empty.
    /// </summary>
    [System.Serializable]
    public class ProgressStage
    {
        public string stageName = "";
        /// <summary>
        /// Seconds of combat time after which the stage fires.
        /// </summary>
        public float time = -1;
        /// <summary>
        /// Fraction of all enemies killed, compared with killsP. For example, 0.5 fires the stage
        /// once half of the total are dead.
        /// </summary>
        public float kills = -1;
        /// <summary>
        /// Compared with all kills divided by the non-wave total, so this fraction can pass 1 once
        /// wave enemies die.
        /// </summary>
        public float nonWaveKills = -1f;
        public EnemyTriggerZone[] zones;
        /// <summary>
        /// Name of another stage. Together with timeAfterStage, this stage fires that many seconds
        /// after the named one triggered. The name must be another stage's non-empty stageName,
        /// because the StageTimes lookup throws for a missing key.
        /// </summary>
        public string triggerAfterStage = "";
        public float timeAfterStage = -1;
        public Enemy[] enemies;

        /// <summary>
        /// Set by TriggerStage so the stage never fires twice. Reset leaves this flag alone.
        /// </summary>
        public bool hasTriggered;

        public Wave[] waves;
    }
    public ProgressStage[] stages;

    public Transform[] levelCompleteCameraPositions;
    /// <summary>
    /// Shared by the automatic end-camera cycle and the manual next/previous methods, so both
    /// continue from the same position.
    /// </summary>
    int cameraIndex = 0;

    public LevelEnemyRollout levelEnemyRollout;


    /// <summary>
    /// Latch so the death music and the game-over snapshot start only once.
    /// </summary>
    bool areAllDead;
    /// <summary>
    /// The counters live in SecureFloat and SecureInt wrappers behind plain properties. Awake
    /// creates the wrappers, so the properties cannot be used before Awake runs.
    /// </summary>
    SecureFloat STime;
    public float time 
    {
        get 
        {
            return STime.GetValue();
        }
        set 
        {
            STime.SetValue(value);
        }
    }

    SecureFloat SKillsP;
    /// <summary>
    /// Fraction of the total enemies killed, recomputed each Update on single player or the host.
    /// AreAllEnemiesDead treats 1 as cleared.
    /// </summary>
    public float killsP 
    {
        get 
        {
            return SKillsP.GetValue();
        }
        set 
        {
            SKillsP.SetValue(value);
        }
    }

    SecureFloat SKillsNonWaveP;
    public float killsNonWaveP 
    {
        get 
        {
            return SKillsNonWaveP.GetValue();
        }
        set 
        {
            SKillsNonWaveP.SetValue(value);
        }
    }

    SecureInt STotalEnemies;
    public int totalEnemies 
    {
        get 
        {
            return STotalEnemies.GetValue();
        }
        set 
        {
            STotalEnemies.SetValue(value);
        }
    }

    SecureInt STotalEnemiesNonWave; // number of enemies spawned NOT from waves
    public int totalEnemiesNonWave 
    {
        get 
        {
            return STotalEnemiesNonWave.GetValue();
        }
        set 
        {
            STotalEnemiesNonWave.SetValue(value);
        }
    }
    SecureInt SEnemiesKilled;
    public int enemiesKilled 
    {
        get 
        {
            return SEnemiesKilled.GetValue();
        }
        set 
        {
            SEnemiesKilled.SetValue(value);
            // Every change, including Reset's change to 0, pushes match info from a multiplayer
            // host.
            if (NetworkManager.IsMultiplayerAndHost) 
            {
                NetSceneManager.Instance.MatchInfoSync();
            }
        }
    }

    [NonSerialized]
    public bool exitShowing;

    /// <summary>
    /// Maps each stage name to the combat time at which it triggered. Start seeds every name with
    /// positive infinity, so time minus that value is negative infinity and an after-stage
    /// condition cannot pass before its stage fires.
    /// </summary>
    public Dictionary<string, float> StageTimes = new Dictionary<string, float>(10);

    /// <summary>
    /// Cached reciprocals of the totals, so Update multiplies instead of dividing. They stay 1.0
    /// until Start or SetNumEnemies sets them.
    /// </summary>
    float totalEnemiesRecip = 1.0f;
    float totalEnemiesNonWaveRecip = 1.0f;

    /// <summary>
    /// Start overwrites this only while it is still 500 or more, so a count already received from
    /// the host is kept.
    /// </summary>
    int clientEnemiesRemaining = 500;
    /// <summary>
    /// Stores the host-supplied counts, and does nothing when no instance exists.
    /// </summary>
    public static void SetClientEnemiesRemaining(int remaining, int total)
    {
        if (Instance) 
        {
            Instance.clientEnemiesRemaining = remaining;
            Instance.clientTotalEnemies = total;
        }
    }

    int clientTotalEnemies;

    /// <summary>
    /// Non-host clients get the host-supplied count. Otherwise the result is total minus kills, so
    /// 20 total with 7 killed gives 13. A zero total gives -1, or 0 when GameManager.IsUGC, and a
    /// missing instance also gives -1.
    /// </summary>
    public static int EnemiesRemaining 
    {
        get 
        {
            if (Instance) 
            {
                if (NetworkManager.IsMultiplayerAndNotHost) 
                {
                    return Instance.clientEnemiesRemaining;
                }
                else 
                {
                    if (Instance.totalEnemies == 0) 
                    {
                        if (!GameManager.IsUGC) 
                            return -1;
                        else 
                            return 0;
                    }
                    return Instance.totalEnemies - Instance.enemiesKilled;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Host-supplied total on non-host clients, the local total otherwise, and 0 without an
    /// instance.
    /// </summary>
    public static int TotalEnemies
    {
        get 
        {
            if (Instance) 
            {
                if (NetworkManager.IsMultiplayerAndNotHost) 
                {
                    return Instance.clientTotalEnemies;
                }
                else 
                {
                    return Instance.totalEnemies;
                }
            }
            return 0;
        }
    }

    void Awake() 
    {
        // The wrappers are built before the instance is registered. OnEnable registers it again
        // and OnDestroy clears it.
        STime = new SecureFloat(0);
        SKillsP = new SecureFloat(0);
        SKillsNonWaveP = new SecureFloat(0);
        STotalEnemies = new SecureInt(0);
        STotalEnemiesNonWave = new SecureInt(0);
        SEnemiesKilled = new SecureInt(0);

        Instance = this;
    }


    void OnEnable()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public static LevelProgression Instance;

    void Start()
    {
        // Under LivingDead, counting is skipped here, because LivingDeadModifier sets the counts
        // through Reset and SetNumEnemies.
        if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead))
        {
            totalEnemies = 0;
            if (levelEnemyRollout)
            {
                totalEnemies = levelEnemyRollout.TotalEnemyCount;
            }
            // The non-wave total is the rollout count alone, and wave enemies are added to
            // totalEnemies below. A rollout of 30 plus waves of 5 and 10 gives 45 total and 30
            // non-wave.
            totalEnemiesNonWave = totalEnemies;

           if (clientEnemiesRemaining >= 500) 
           {
                // 500 means not set, so set it to total enemies.
                clientEnemiesRemaining = totalEnemies;
           }
        }

        int numStages = stages.Length;
        for (int i = 0; i < numStages; i++)
        {
            ProgressStage stage = stages[i];

            // Named stages start at infinity until TriggerStage records a real time.
            if (!String.IsNullOrEmpty(stage.stageName)) StageTimes[stage.stageName] = Single.PositiveInfinity;
            if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead))
            {
                if (stage.waves != null) 
                {
                    int numWaves = stage.waves.Length;
                    for (int j = 0; j < numWaves; j++)
                    {
                        totalEnemies += stage.waves[j].numEnemies;
                    }
                }
            }
        }

        if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead))
        {
            // Float reciprocals used by Update to turn kill counts into fractions.
            totalEnemiesRecip = 1 / (float)totalEnemies;

            totalEnemiesNonWaveRecip = 1 / (float)totalEnemiesNonWave;

            if (NetworkManager.IsMultiplayerAndHost) 
            {
                NetSceneManager.Instance.MatchInfoSync();
            }
        }
    }

    /// <summary>
    /// Clears combat time, kill fractions and kill counts. Stage flags and StageTimes are left as
    /// they are.
    /// </summary>
    public void Reset()
    {
        time = 0;
        killsNonWaveP = 0;
        killsP = 0;
        enemiesKilled = 0;
        areAllDead = false;

        CharacterManager.EnemiesKilled = 0;
    }

    void Update() 
    {
        if (NetworkManager.IsSinglePlayerOrHost) 
        {
            // A zero reciprocal, which SetNumEnemies stores for an empty level, counts as
            // everything killed, so killsP becomes 1.
            killsP = totalEnemiesRecip == 0 ? 1 : enemiesKilled * totalEnemiesRecip;
            killsNonWaveP = enemiesKilled * totalEnemiesNonWaveRecip;

            // The population goes to the music only after FMOD setup. previousKillsP changes only
            // then, so a change made before setup is sent on the first frame after it.
            if ( killsP != previousKillsP)
            {
                if (JALVIRIOSoundManager.HasSetupFMOD()) {
                    previousKillsP = killsP;
                    PTTRMusicManager.SetPopulation(1f - killsP);
                }
            }

            // Combat time and stage checks advance only while EntityManager.EveryoneIsAngry is
            // true, so time before combat does not count.
            if (EntityManager.EveryoneIsAngry)
            {
                time += Time.deltaTime;

                int count = stages.Length;
                for (int i = 0; i < count; i++)
                {
                    ProgressStage stage = stages[i];

                    if (stage.hasTriggered) continue;

                    // Conditions are tested in this order: time, kills, non-wave kills,
                    // after-stage. The first one that passes fires the stage.
                    if (stage.time > 0 && stage.time <= time) 
                    {
                        TriggerStage(stage);
                    }
                    else if (stage.kills > 0 && stage.kills <= killsP) 
                    {
                        TriggerStage(stage);
                    }
                    else if (stage.nonWaveKills > 0 && stage.nonWaveKills <= killsNonWaveP) 
                    {
                        TriggerStage(stage);
                    }
                    else if (!String.IsNullOrEmpty(stage.triggerAfterStage) && stage.timeAfterStage > 0 && stage.timeAfterStage <= (time - StageTimes[stage.triggerAfterStage])) 
                    {
                        // For example, stage B with triggerAfterStage "A" and timeAfterStage 10
                        // fires once time is at least 10 seconds past A's recorded time.
                        TriggerStage(stage); 
                    }
                }
            }
        }

        // Runs on every peer, not only the host. Reset clears the latch so the death handling can
        // run again.
        if (!areAllDead && GameManager.IsScenario && GameManager.AllDead) 
        {
            areAllDead = true;
            PTTRMusicManager.SetState(PTTRMusicManager.State.Death);
            JALVIRIOSoundManager.StartGameOverSnapshot();
        }
    }

    /// <summary>
    /// Marks the stage and records its time under its name. It then fires its non-null zones,
    /// starts combat for its enemies and, unless LivingDead is set, starts one spawn coroutine per
    /// wave.
    /// </summary>
    private void TriggerStage(ProgressStage stage)
    {
        if (!stage.hasTriggered)
        {
            Debug.Log(GameManager.CurrentLevel + " TriggerState " + stage.stageName);

            stage.hasTriggered = true;

            if (!String.IsNullOrEmpty(stage.stageName)) 
            {
                // Stages that wait on this one measure their delay from this moment.
                StageTimes[stage.stageName] = time;
            }

            int numZones = stage.zones != null ? stage.zones.Length : 0;
            for (int i = 0; i < numZones; i++)
            {
                if (stage.zones[i] != null)
                {
                    stage.zones[i].Trigger();
                }
            }

            int numEnemies = stage.enemies != null ? stage.enemies.Length : 0;
            for (int i = 0; i < numEnemies; i++)
            {
                stage.enemies[i].StartCombat(0.3f, true, 15);
            }

            if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead))
            {
                if (stage.waves != null)
                {
                    int numWaves = stage.waves.Length;
                    for (int i = 0; i < numWaves; i++)
                    {
                        SpawnWave(stage.waves[i]);
                    }
                }
            }
        }
    }

    void SpawnWave(Wave wave)
    {
        StartCoroutine(SpawnWaveRoutine(wave));
    }

    /// <summary>
    /// Spawns one enemy per frame and cycles through the spawn points. For example, 5 enemies over
    /// 2 points use indices 0, 1, 0, 1, 0.
    /// </summary>
    IEnumerator SpawnWaveRoutine(Wave wave)
    {        
        int numEnemies = wave.numEnemies;
        int spawnIndex = 0;
        int numSpawnPoints = wave.spawnPoints.Length;
        for (int i = 0; i < numEnemies; i++)
        {
            // The weapon type comes from weaponI, and bodyType is cast straight to Enemy.Type.
            EntityManager.SpawnEnemy(wave.spawnPoints[spawnIndex], wave.enemySettingsAsset, wave.eEnemyAppearanceAsset, null, wave.weaponI.weaponTypeID, -1, (Enemy.Type)wave.bodyType);
            spawnIndex = (spawnIndex + 1) % numSpawnPoints;
            yield return null;
        }
    }

    /// <summary>
    /// Replaces the totals that Start counted and caches the reciprocals, using 0 for an empty
    /// count. For example, 12 placed and 8 wave enemies give totals of 20 and 12, with reciprocals
    /// 0.05 and about 0.083.
    /// </summary>
    public void SetNumEnemies(int numEnemies, int numWaveEnemies = 0)
    {
        Debug.Log("SetNumEnemies: " + numEnemies + ", Num Wave Enemies: " + numWaveEnemies);
        totalEnemies = numEnemies + numWaveEnemies;
        totalEnemiesNonWave = numEnemies;

        if (totalEnemies > 0) 
        {
            totalEnemiesRecip = 1 / (float)totalEnemies;
        }
        else 
        {
            totalEnemiesRecip = 0;
        }

        if (totalEnemiesNonWave > 0) 
        {
            totalEnemiesNonWaveRecip = 1 / (float)totalEnemiesNonWave;
        }
        else 
        {
            totalEnemiesNonWaveRecip = 0;
        }

        if (totalEnemies == 0) 
        {
            // With no enemies the level counts as cleared at once, and Update keeps killsP at 1
            // through the zero reciprocal.
            killsP = 1;
        }

        if (NetworkManager.IsMultiplayerAndHost) 
        {
            NetSceneManager.Instance.MatchInfoSync();
        }
    }

    /// <summary>
    /// Goes through the enemiesKilled setter, so a multiplayer host syncs match info on every kill.
    /// </summary>
    public void EnemyKilled()
    {
        enemiesKilled++;
    }

    /// <summary>
    /// Non-host clients check the host-supplied remaining count. Other peers check whether the kill
    /// fraction has reached 1.
    /// </summary>
    public bool AreAllEnemiesDead() 
    {
        if (NetworkManager.IsMultiplayerAndNotHost) 
        {
            return clientEnemiesRemaining <= 0;
        }

        return killsP >= 1;
    }

    /// <summary>
    /// Starts the same coroutine as StartEndCameraRoutine.
    /// </summary>
    public void StartWinRoutine()
    {
        StartCoroutine("EndCameraRoutine");
    }

    public void StartEndCameraRoutine()
    {
        StartCoroutine("EndCameraRoutine");
    }

    /// <summary>
    /// Stops by name, which matches the coroutines started by the name string above; SkipRename
    /// keeps the method name intact.
    /// </summary>
    public void StopEndCameraRoutine()
    {
        StopCoroutine("EndCameraRoutine");
    }

    /// <summary>
    /// Detaches the camera, restores a time scale of 1 and shows the current level-complete
    /// position. It then moves to the next position every 5 seconds while the component is enabled,
    /// but only in single player or once everyone is dead.
    /// </summary>
    [SkipRename]
    IEnumerator EndCameraRoutine()
    {
        
        CameraManager.SeparateCameraFromPlayer();
        TimeScaleManager.SetTimeScale(1f);
        float cameraTime = 5f;

        int numCameraPositions = levelCompleteCameraPositions.Length;
        // Wraps an index that points past the end back to the first position.
        if (cameraIndex >= numCameraPositions) cameraIndex = 0;
        if (numCameraPositions == 0)
        {
            // With no positions there is nothing to show, and the index has already been reset to
            // 0.
            yield break;
        }
        CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);

        // In multiplayer, while anyone is alive, the camera stays on the chosen position without
        // cycling.
        if (!NetworkManager.IsSinglePlayer && !GameManager.AllDead) yield break;

        while (enabled)
        {
            // Counts down using Time.deltaTime, so the 5-second hold follows the time scale set
            // above.
            float t = cameraTime;
            while (t > 0)
            {
                t-= Time.deltaTime;
                yield return null;
            }
            cameraIndex++;
            if (cameraIndex >= numCameraPositions) cameraIndex = 0;
            CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
        }

    }

    /// <summary>
    /// Steps forward and wraps from the last position to the first. It shares cameraIndex with the
    /// automatic cycle.
    /// </summary>
    public void NextSpectatorCameraPosition()
    {
        cameraIndex++;
        if (cameraIndex >= levelCompleteCameraPositions.Length) cameraIndex = 0;
        CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
    }

    /// <summary>
    /// Steps back and wraps from the first position to the last.
    /// </summary>
    public void PreviousSpectatorCameraPosition()
    {
        cameraIndex--;
        if (cameraIndex < 0) cameraIndex = levelCompleteCameraPositions.Length - 1;
        CameraManager.SetCameraPosition(levelCompleteCameraPositions[cameraIndex]);
    }

    /// <summary>
    /// The last population sent to the music. Starting at -1 forces a send on the first Update once
    /// FMOD is ready.
    /// </summary>
    [NonSerialized]
    float previousKillsP = -1;
}
