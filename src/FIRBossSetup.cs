/*
 * Runs the final boss arena. It places the boss and runs three pillar waves, in each of which the
 * boss walks back to a throne behind shield beams while two spawned shard lords fight. It also
 * animates the arena (sinking path, lightning flashes, blood rain, floor crack) and plays the
 * fly-away ending and save once the boss dies. Start prepares the scene objects after level
 * generation, and Update then handles path sinking, flashes, rain and the pillar state every
 * frame. The host or single player owns the timers, spawns and death checks and messages the other
 * peers, while clients mirror what they see through ClientFlash, ClientThroneSit and the
 * clientShardLordFighting flag. Spawned enemies report back through SetupEnemy, which fills the
 * two wave slots that Update polls to end a wave.
 */
using Pathfinding;
using Pathfinding.RVO;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class FIRBossSetup : MonoBehaviour
{
    /// <summary>
    /// Names of the three clip states on crackGlowAnim. Start sets them up and CrackStep turns on
    /// one per finished pillar wave.
    /// </summary>
    private const string CrackGlowAnim1 = "drop1";
    private const string CrackGlowAnim2 = "drop2";
    private const string CrackGlowAnim3 = "drop3";

    /// <summary>
    /// Set in Start and cleared in OnDestroy, so the static BossExposed query only sees a live
    /// arena.
    /// </summary>
    private static FIRBossSetup Instance;

    public Transform bossSpawn;
    public BeneathEnemyInfo bossEnemyInfo;
    public EnemyTriggerZone enemyTriggerZone;
    [System.NonSerialized]
    public Module module;
    public EnemyTheEnd bossEnemy;
    public ParticleSystem bloodRain;

    /// <summary>
    /// Seconds the host waits with the boss fighting before it raises the next pillar wave. Pillars
    /// resets the countdown to this value.
    /// </summary>
    private const float TimeBetweenPillars = 80.0f;
    private float timeUntilPillar = TimeBetweenPillars;
    /// <summary>
    /// Pillar progress from 0 to 3. It is the number of waves finished, so it picks the next wave's
    /// arrays, and a value of 3 means the boss is exposed.
    /// </summary>
    private int pillarsIndex;
    /// <summary>
    /// Next free slot in currentPillarEnemies. Update clears it to 0 at wave start and SetupEnemy
    /// advances it per shard lord.
    /// </summary>
    private int currentPillarEnemiesIndex;
    /// <summary>
    /// Holds the two shard lords of the current wave, matching the two spawns that Pillars makes. A
    /// null slot counts as dead when Update checks whether the wave is over.
    /// </summary>
    private Enemy[] currentPillarEnemies = new Enemy[2];

    public Animator[] pillars1Anim;
    public Animator[] pillars2Anim;
    public Animator[] pillars3Anim;
    public Animation crackGlowAnim;
    public Transform[] shieldBeams1;
    public Transform[] shieldBeams2;
    public Transform[] shieldBeams3;
    private JALVIRIOSoundSource beamLoop1;
    private JALVIRIOSoundSource beamLoop2;
    private bool playingBeamLoopSound;
    public RVOSquareObstacleDirectional[] rvoObstacles1;
    public RVOSquareObstacleDirectional[] rvoObstacles2;
    public RVOSquareObstacleDirectional[] rvoObstacles3;
    /// <summary>
    /// Beam extension from 0 (hidden) to 1 (fully reaching the boss shield). It grows by one per
    /// second while lords fight and shrinks by one per second after.
    /// </summary>
    private float timeShielding;
    private float shieldBeamLength1;
    private float shieldBeamLength2;
    public BeneathEnemyInfo[] enemies1;
    public BeneathEnemyInfo[] enemies2;
    public BeneathEnemyInfo[] enemies3;
    public Transform[] enemies1Spawns;
    public Transform[] enemies2Spawns;
    public Transform[] enemies3Spawns;
    public GameObject[] extraStuffToTurnOff;

    public Transform sitPoint;

    /// <summary>
    /// Inclusive enemy index bounds read by IsEnemyFromBossRoom.
    /// </summary>
    private int enemyMinIndex;
    private int enemyMaxIndex;
    private int enemiesAddedToZone = 0;

    public BeneathWeaponInfo[] weaponsForSpawns;
    public BeneathWeaponInfo[] shieldsForSpawns;
    public BeneathEnemyInfo[] spawnableHumans;
    public BeneathEnemyInfo[] spawnableMonsters;

    public Transform exitGate;
    public ArenaGate exitGateScript;
    public Transform openExitGatePosition;
    public Transform closedExitGatePosition;
    public Collider exitGateClosedCollision;

    public Transform bossPos;
    public Transform bossPosFirst;
    public GameObject blockingBox;

    public GameObject bossThroneParticlesFirst;
    public GameObject bossThroneFirst;
    public GameObject bossThroneParticles;
    public GameObject bossThrone;
    public ParticleSystem bossThroneParticles2;

    public Transform[] pathObjects;
    /// <summary>
    /// Count of pathObjects already sunk. Update and StartFight both sink them in order from this
    /// index.
    /// </summary>
    private int pathProgress;

    private const string SoundTheEndShield = "TheEndShield";
    private const string SoundTheEndPillarBeam = "TheEndPillarBeam";
    private const string SoundTheEndPillarBeamActivate = "TheEndPillarBeamActivate";
    private const string SoundTheEndPillarBeamEnd = "TheEndPillarBeamEnd";
    private const string SoundTheEndPillarUp = "TheEndPillarUp";
    private const string SoundTheEndPillarDown = "TheEndPillarDown";
    private const string SoundTowerCollapse = "TowerCollapse";
    private const string SoundPlatformCollapse = "PlatformCollapse";

    public Transform crackParent;
    public Renderer crackRenderer;
    /// <summary>
    /// Per-arena copy of the crack material, so the alpha fade in StartFight changes only this
    /// renderer.
    /// </summary>
    private Material crackMaterial;
    private Color crackMaterialColour;

    public GameObject laserKatana;
    /// <summary>
    /// Resting pose of the scene katana, read in Start before it is hidden. LaserKatanaRoutine2
    /// flies the katana to this pose.
    /// </summary>
    private Vector3 laserKatanaEndPos;
    private Quaternion laserKatanaEndRot;

    public BossMoveRange bossMoveRange;

    /// <summary>
    /// Seconds until the next lightning flash, on the host only. flashTime is how long the running
    /// flash still lasts, and 0 means no flash is running.
    /// </summary>
    private float timeUntilFlash = 30f;
    private float flashTime;

    public Transform exitPosition;
    public Area weaponSpawnArea;

    private BossHealthHUD bossHealthHud;

    /// <summary>
    /// Set at the end of StartFight and cleared by EndRoutine. It gates the pillar logic and stops
    /// the blood-rain updates.
    /// </summary>
    private bool fightHappening;
    public bool fightingLords;

    private bool bossDead;

    /// <summary>
    /// Count of Update calls that got past the generation check. It fires the one-time enable on
    /// frame 0 and delays path sinking until it passes 60.
    /// </summary>
    private int numFrames;

    /// <summary>
    /// True once three pillar waves are counted as done, for example after SkipPillars1And2 sets 2
    /// and PillarsComplete raises it to 3. Returns false when no arena exists.
    /// </summary>
    public static bool BossExposed()
    {
        return Instance != null && Instance.pillarsIndex > 2;
    }

    private AnimationState aStateDrop1;
    private AnimationState aStateDrop2;
    private AnimationState aStateDrop3;

    public Transform[] zombieClimbPoints;

    public Transform flyAwayPoint;

    private bool hasSpawnedShardLords;

    /// <summary>
    /// Last blood-rain value sent to the music manager, so it is only updated when the value
    /// changes.
    /// </summary>
    private float previousRainT;

    /// <summary>
    /// Makes the katana sequence run once per arena, however many peers or calls ask for it.
    /// </summary>
    private bool hasRunLaserKatanaRoutine;

    /// <summary>
    /// Clears the static reference, so BossExposed reports false after the arena is gone.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Runs as a coroutine: the first part runs at once, and the rest waits until level generation
    /// has finished.
    /// </summary>
    private IEnumerator Start()
    {
        Instance = this;
        bossThrone.SetActive(false);

        bossHealthHud = BossHealthHUD.Instance;
        // new Material copies the shared material. The copy is put back on the renderer, so the
        // project asset is never edited.
        crackMaterial = new Material(crackRenderer.sharedMaterial);
        crackMaterialColour = crackMaterial.color;
        crackMaterialColour.a = 0;
        crackRenderer.sharedMaterial = crackMaterial;
        // The crack starts 2.5 units under the floor. StartFight raises it to 0 as it fades the
        // crack in.
        crackParent.position = Vector3.up * -2.5f;

        // The boss, the animation states and the scene objects below are only used after the
        // generator stops, so setup waits here one frame at a time.
        while (ModuleLevelGenerator.GeneratingLevel)
        {
            yield return null;
        }

        timeUntilFlash = UnityEngine.Random.Range(45.0f, 60.0f);

        // When no boss was assigned in the scene, it is looked up by type. SetupEnemy can also
        // replace it when the boss enemy spawns.
        if (!bossEnemy)
        {
            bossEnemy = FindObjectOfType<EnemyTheEnd>();
        }

        BossHealthHUD.Instance.boss = bossEnemy;

        // Links the boss back to this arena unless it already has a link.
        if (!bossEnemy.firBossSetup)
        {
            bossEnemy.firBossSetup = this;
        }

        ObjectUtils.DeactivateGameobjects(extraStuffToTurnOff);
        // The teleport is repeated on three frames in a row, so the boss ends up at the first
        // throne even if something moves it during those first frames.
        bossEnemy.Teleport(bossPosFirst.position);
        yield return null;
        bossEnemy.Teleport(bossPosFirst.position);
        yield return null;
        bossEnemy.Teleport(bossPosFirst.position);

        // All three crack clips start disabled at zero weight and ping-pong at a fifth of normal
        // speed. Drops 2 and 3 are additive, so as CrackStep turns each one on it layers over the
        // earlier ones.
        aStateDrop1 = crackGlowAnim[CrackGlowAnim1];
        aStateDrop1.weight = 0.0f;
        aStateDrop1.speed = 0.2f;
        aStateDrop1.enabled = false;
        aStateDrop1.wrapMode = WrapMode.PingPong;

        aStateDrop2 = crackGlowAnim[CrackGlowAnim2];
        aStateDrop2.weight = 0.0f;
        aStateDrop2.speed = 0.2f;
        aStateDrop2.blendMode = AnimationBlendMode.Additive;
        aStateDrop2.enabled = false;
        aStateDrop2.wrapMode = WrapMode.PingPong;

        aStateDrop3 = crackGlowAnim[CrackGlowAnim3];
        aStateDrop3.weight = 0.0f;
        aStateDrop3.speed = 0.2f;
        aStateDrop3.blendMode = AnimationBlendMode.Additive;
        aStateDrop3.enabled = false;
        aStateDrop3.wrapMode = WrapMode.PingPong;

        // Each pillar set has exactly two beams, indexes 0 and 1, and all six start hidden until a
        // wave extends them.
        shieldBeams1[0].gameObject.SetActive(false);
        shieldBeams1[1].gameObject.SetActive(false);
        shieldBeams2[0].gameObject.SetActive(false);
        shieldBeams2[1].gameObject.SetActive(false);
        shieldBeams3[0].gameObject.SetActive(false);
        shieldBeams3[1].gameObject.SetActive(false);

        // The katana's placed pose is recorded before hiding it. It is the landing target for
        // LaserKatanaRoutine2.
        laserKatanaEndPos = laserKatana.transform.position;
        laserKatanaEndRot = laserKatana.transform.rotation;
        laserKatana.SetActive(false);

        // Control is returned here; AllPlayersInEntrance later removes it again for the intro.
        PTTRPlayer.CanControl = true;
    }

    private void Update()
    {
        // Nothing in the arena runs until generation is over and the fade into the level has
        // begun.
        if (ModuleLevelGenerator.GeneratingLevel || !ModuleLevelGenerator.StartedFadingIntoLevel)
        {
            return;
        }

        // During the intro the player is turned toward the first throne on the horizontal plane
        // only, at no more than 45 degrees per second.
        if (Beneath.InBossFightIntro)
        {
            var toCenter = bossThroneFirst.transform.position - CharacterManager.player.transform.position;
            var normal = toCenter.normalized;
            // y is zeroed after normalising, so the vector is not unit length. LookRotation only
            // needs its direction, which stays horizontal.
            normal.y = 0.0f;
            CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, Quaternion.LookRotation(normal), Time.deltaTime * 45));
        }

        // For the host, the entrance check is retried at most once a second while the entrance
        // trigger exists and is enabled.
        if (NetworkManager.IsMultiplayerAndHost && lastAirlockCheckTime < Time.time - 1.0f && bossRoomEntranceTrigger && bossRoomEntranceTrigger.enabled)
        {
            // This amounts to "anyone counted inside by CheckAirlock, or the trigger already
            // fired".
            if (numNetInside > 0 || (numNetInside <= 0 && bossRoomEntranceTrigger.hasTriggered))
            {
                lastAirlockCheckTime = Time.time;
                bossRoomEntranceTrigger.CheckEntrance(true);
            }
        }

        // The path starts sinking only after 60 active frames and stops when every path object has
        // sunk.
        if (numFrames > 60 && pathProgress < pathObjects.Length)
        {
            // v.z becomes the largest z among the living players. A dead local player counts as
            // negative infinity, so only living remote players can hold the path up.
            Vector3 v = CharacterManager.player.transform.position;
            if (GameManager.IsDead)
            {
                v.z = float.NegativeInfinity;
            }
            if (NetworkManager.IsMultiplayer)
            {
                int numPlayers = NetworkManager.Instance.numPlayers;
                for (int i = 0; i < numPlayers; i++)
                {
                    if (!NetworkManager.Instance.connectedPlayers[i].self && !NetworkManager.Instance.connectedPlayers[i].IsDead())
                    {
                        Vector3 position = NetworkManager.Instance.connectedPlayers[i].netPlayerModel.GetTransform().position;
                        if (position.z > v.z)
                        {
                            v.z = position.z;
                        }
                    }
                }
            }
            // The next path piece sinks once the leading living player is more than 20 units on
            // its negative-z side. For example, a piece at z 100 sinks when the leader is at z 79
            // (79 - 100 = -21), but not at z 81. At most one piece sinks per frame.
            if (v.z - pathObjects[pathProgress].position.z < -20f)
            {
                // Adding BeneathFIRSink starts the sinking; the first piece gets the tower
                // collapse sound and later pieces the platform sound.
                pathObjects[pathProgress].gameObject.AddComponent<BeneathFIRSink>();
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(pathProgress == 0 ? SoundTowerCollapse : SoundPlatformCollapse), pathObjects[pathProgress].position, null, false);
                pathProgress++;
            }
        }

        // Runs once, on the first active frame, before numFrames goes up.
        if (numFrames == 0)
        {
            GetComponent<ActivateObjectAfterTime>().enabled = true;
        }
        numFrames++;

        // While a flash runs it counts down to 0, and the fog flash strength is five times the
        // time left. A 0.2 s flash starts at strength 1.0.
        if (flashTime > 0.0f)
        {
            flashTime -= Time.deltaTime;
            if (flashTime <= 0.0f)
            {
                flashTime = 0.0f;
            }
            ModuleLevelGenerator.Instance.level.SetVolumetricFogEndFlash(flashTime * 5);
        }
        else if (NetworkManager.IsSinglePlayerOrHost)
        {
            // Only the host or single player times flashes, and clients get them through
            // ClientFlash. Each finished wave makes flashes more frequent and longer: 45 to 60 s
            // and 0.2 s at first, then 20 to 35 s and 0.6 s, then 10 to 20 s and 1 s.
            timeUntilFlash -= Time.deltaTime;
            if (timeUntilFlash <= 0.0f)
            {
                if (pillarsIndex == 0)
                {
                    timeUntilFlash = UnityEngine.Random.Range(45.0f, 60.0f);
                    flashTime = 0.2f;
                }
                else if (pillarsIndex == 1)
                {
                    timeUntilFlash = UnityEngine.Random.Range(20.0f, 35.0f);
                    flashTime = 0.6f;
                }
                else if (pillarsIndex == 2)
                {
                    timeUntilFlash = UnityEngine.Random.Range(10.0f, 20.0f);
                    flashTime = 1.0f;
                }
                else
                {
                    // After the third wave the flash is set to 100000 seconds, which in effect
                    // keeps it on for the rest of the fight.
                    timeUntilFlash = 0f;
                    flashTime = 100000.0f;
                }
                // The boss gets the same duration as the fog, and multiplayer clients receive it
                // in a float message.
                bossEnemy.ShowSmallGuy(flashTime);
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossLightning"), CameraManager.GetCameraPosition());
                if (NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.FloatByteArray(flashTime, PTTRNet.MessageTypeEndBossFlash), PTTRNet.MessageTypeEndBossFlash);
                }
            }
        }

        // Before the fight starts, the rain grows with the camera's distance from the world
        // origin.
        if (!fightHappening)
        {
            Transform camTrans = CameraManager.MainCameraTransform();
            if (camTrans)
            {
                ParticleSystem.EmissionModule em = bloodRain.emission;
                // t maps that distance over 100..350, and the emission rate is Mathf.Lerp(0, 400,
                // t). At distance 225, t is 0.5 and the rate is 200 particles per second.
                float mag = camTrans.position.magnitude;
                float t = PrideTor.InverseLerpClamped(100.0f, 350.0f, mag);
                if (t != previousRainT)
                {
                    previousRainT = t;
                    PTTRMusicManager.SetBloodRain(t);
                }
                em.rateOverTime = Mathf.Lerp(0.0f, 400.0f, t);
            }
        }

        // Host or single player: it owns the wave timer and the shard lord death checks.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if (fightHappening)
            {
                if (!fightingLords)
                {
                    // Only three waves exist. After pillarsIndex reaches 3 the timer stops and the
                    // boss just fights.
                    if (pillarsIndex < 3)
                    {
                        timeUntilPillar -= Time.deltaTime;
                        // The wave waits until the boss is alive and not mid-attack. Until then
                        // the timer stays at or below zero and the check runs again each frame.
                        if (timeUntilPillar <= 0.0f && !bossEnemy.IsDead() && !bossEnemy.IsAttacking())
                        {
                            fightingLords = true;
                            // The slots are cleared before the spawns, so SetupEnemy fills slots 0
                            // and 1 with this wave's lords.
                            currentPillarEnemiesIndex = 0;
                            currentPillarEnemies[0] = null;
                            currentPillarEnemies[1] = null;
                            if (pillarsIndex == 0)
                            {
                                Pillars1();
                            }
                            else if (pillarsIndex == 1)
                            {
                                Pillars2();
                            }
                            else if (pillarsIndex == 2)
                            {
                                Pillars3();
                            }
                        }
                    }
                    // Retracting after a wave. PillarsComplete has already raised pillarsIndex, so
                    // index 1 maps to the first beam pair, 2 to the second, and anything else (3)
                    // to the third.
                    if (timeShielding > 0.0f)
                    {
                        Vector3 sourcePos = bossEnemy.mageShield.transform.position;
                        sourcePos.y += 2.0f;

                        Transform[] shieldBeams = pillarsIndex == 1 ? shieldBeams1 : (pillarsIndex == 2 ? shieldBeams2 : shieldBeams3);
                        shieldBeams[0].LookAt(sourcePos);
                        shieldBeams[1].LookAt(sourcePos);

                        float timeScale = Time.deltaTime;
                        // Shrinks from 1 to 0 over one second, clamped.
                        timeShielding = Mathf.Clamp01(timeShielding - timeScale);

                        // The beam's length is its distance to a point 2 units above the shield,
                        // minus 2, and its z scale is that length times timeShielding. With a
                        // distance of 12 and timeShielding 0.5 the scale is 5.
                        shieldBeamLength1 = PrideTor.Distance(sourcePos, shieldBeams[0].position) - 2.0f;
                        shieldBeams[0].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength1);

                        shieldBeamLength2 = PrideTor.Distance(sourcePos, shieldBeams[1].position) - 2.0f;
                        shieldBeams[1].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength2);

                        // When retraction ends, the beams are hidden and the loop sounds stopped.
                        // playingBeamLoopSound makes the end sound play only once.
                        if (timeShielding == 0.0f)
                        {
                            shieldBeams[0].gameObject.SetActive(false);
                            shieldBeams[1].gameObject.SetActive(false);

                            if (playingBeamLoopSound)
                            {
                                shieldBeamLength1 = 0.0f;
                                shieldBeamLength2 = 0.0f;
                                if (beamLoop1)
                                {
                                    beamLoop1.Stop(true, true);
                                }
                                if (beamLoop2)
                                {
                                    beamLoop2.Stop(true, true);
                                }
                                playingBeamLoopSound = false;
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamEnd, shieldBeams[0].position);
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamEnd, shieldBeams[1].position);
                            }
                        }
                    }
                }
                else
                {
                    // The wave is over only when every filled slot holds a dead enemy. Empty slots
                    // count as dead.
                    bool allPillarsDead = true;
                    // Until SetupEnemy has recorded at least one shard lord, the two slots cleared
                    // at wave start would look all dead, so the wave is held open.
                    if (hasSpawnedShardLords)
                    {
                        for (int i = 0; i < currentPillarEnemies.Length; i++)
                        {
                            if (currentPillarEnemies[i] != null && !currentPillarEnemies[i].IsDead())
                            {
                                allPillarsDead = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        allPillarsDead = false;
                    }
                    if (allPillarsDead)
                    {
                        PillarsComplete();
                    }
                    else
                    {
                        // Lords still alive: the beams of the current wave extend toward the boss
                        // shield. During a wave pillarsIndex still names this wave, so it maps 0,
                        // 1, 2 straight to the beam pairs.
                        Vector3 sourcePos = bossEnemy.mageShield.transform.position;
                        sourcePos.y += 2.0f;

                        Transform[] shieldBeams = pillarsIndex == 0 ? shieldBeams1 : (pillarsIndex == 1 ? shieldBeams2 : shieldBeams3);
                        // On the first extending frame the beams are shown and the two loop sounds
                        // start with the activate sound. The flag keeps them from restarting.
                        if (timeShielding == 0.0f)
                        {
                            shieldBeams[0].gameObject.SetActive(true);
                            shieldBeams[1].gameObject.SetActive(true);

                            if (!playingBeamLoopSound)
                            {
                                shieldBeamLength1 = 0.0f;
                                shieldBeamLength2 = 0.0f;
                                beamLoop1 = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundTheEndPillarBeam), shieldBeams[0].position, null, 1.0f, 1.0f, 200.0f, 1.0f, true, JALVIRIOSoundManager.SoundType.Effect, true);
                                beamLoop2 = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundTheEndPillarBeam), shieldBeams[1].position, null, 1.0f, 1.0f, 200.0f, 1.0f, true, JALVIRIOSoundManager.SoundType.Effect, true);
                                playingBeamLoopSound = true;
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamActivate, shieldBeams[0].position);
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamActivate, shieldBeams[1].position);
                            }
                        }

                        shieldBeams[0].LookAt(sourcePos);
                        shieldBeams[1].LookAt(sourcePos);

                        // Grows from 0 to 1 over one second, clamped. The scale uses the same
                        // distance minus 2 rule as the retract branch.
                        timeShielding = Mathf.Clamp01(timeShielding + Time.deltaTime);

                        shieldBeamLength1 = PrideTor.Distance(sourcePos, shieldBeams[0].position) - 2.0f;
                        shieldBeams[0].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength1);

                        shieldBeamLength2 = PrideTor.Distance(sourcePos, shieldBeams[1].position) - 2.0f;
                        shieldBeams[1].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength2);
                    }
                }
            }
        }
        else
        {
            // Client side: no timers and no death checks. clientShardLordFighting, which Pillars
            // sets and PillarsComplete clears, decides whether the beams extend or retract.
            if (fightHappening)
            {
                if (!clientShardLordFighting)
                {
                    // Same retract steps as on the host, using the already raised pillarsIndex
                    // mapping.
                    if (timeShielding > 0.0f)
                    {
                        Vector3 sourcePos = bossEnemy.mageShield.transform.position;
                        sourcePos.y += 2.0f;

                        Transform[] shieldBeams = pillarsIndex == 1 ? shieldBeams1 : (pillarsIndex == 2 ? shieldBeams2 : shieldBeams3);
                        shieldBeams[0].LookAt(sourcePos);
                        shieldBeams[1].LookAt(sourcePos);

                        float timeScale = Time.deltaTime;
                        timeShielding = Mathf.Clamp01(timeShielding - timeScale);

                        shieldBeamLength1 = PrideTor.Distance(sourcePos, shieldBeams[0].position) - 2.0f;
                        shieldBeams[0].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength1);

                        shieldBeamLength2 = PrideTor.Distance(sourcePos, shieldBeams[1].position) - 2.0f;
                        shieldBeams[1].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength2);

                        if (timeShielding == 0.0f)
                        {
                            shieldBeams[0].gameObject.SetActive(false);
                            shieldBeams[1].gameObject.SetActive(false);

                            if (playingBeamLoopSound)
                            {
                                shieldBeamLength1 = 0.0f;
                                shieldBeamLength2 = 0.0f;
                                if (beamLoop1)
                                {
                                    beamLoop1.Stop(true, true);
                                }
                                if (beamLoop2)
                                {
                                    beamLoop2.Stop(true, true);
                                }
                                playingBeamLoopSound = false;
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamEnd, shieldBeams[0].position);
                                JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamEnd, shieldBeams[1].position);
                            }
                        }
                    }
                }
                else
                {
                    Vector3 sourcePos = bossEnemy.mageShield.transform.position;
                    sourcePos.y += 2.0f;

                    // Same extend steps as on the host, using the current wave's beam pair.
                    Transform[] shieldBeams = pillarsIndex == 0 ? shieldBeams1 : (pillarsIndex == 1 ? shieldBeams2 : shieldBeams3);
                    if (timeShielding == 0.0f)
                    {
                        shieldBeams[0].gameObject.SetActive(true);
                        shieldBeams[1].gameObject.SetActive(true);

                        if (!playingBeamLoopSound)
                        {
                            shieldBeamLength1 = 0.0f;
                            shieldBeamLength2 = 0.0f;
                            beamLoop1 = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundTheEndPillarBeam), shieldBeams[0].position, null, 1.0f, 1.0f, 200.0f, 1.0f, true, JALVIRIOSoundManager.SoundType.Effect, true);
                            beamLoop2 = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundTheEndPillarBeam), shieldBeams[1].position, null, 1.0f, 1.0f, 200.0f, 1.0f, true, JALVIRIOSoundManager.SoundType.Effect, true);
                            playingBeamLoopSound = true;
                            JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamActivate, shieldBeams[0].position);
                            JALVIRIOSoundManager.PlayOneShot(SoundTheEndPillarBeamActivate, shieldBeams[1].position);
                        }
                    }

                    shieldBeams[0].LookAt(sourcePos);
                    shieldBeams[1].LookAt(sourcePos);

                    timeShielding = Mathf.Clamp01(timeShielding + Time.deltaTime);

                    shieldBeamLength1 = PrideTor.Distance(sourcePos, shieldBeams[0].position) - 2.0f;
                    shieldBeams[0].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength1);

                    shieldBeamLength2 = PrideTor.Distance(sourcePos, shieldBeams[1].position) - 2.0f;
                    shieldBeams[1].localScale = new Vector3(1.0f, 1.0f, timeShielding * shieldBeamLength2);
                }
            }
        }

        // While the loops play and the beams have length, each loop sound moves to the point on
        // its beam that is closest to the camera, so the sound follows the beam rather than its
        // base.
        if (playingBeamLoopSound && timeShielding > 0.0f)
        {
            Transform[] shieldBeams = pillarsIndex == 1 ? shieldBeams1 : (pillarsIndex == 2 ? shieldBeams2 : shieldBeams3);
            Transform theCameraTransform = CameraManager.MainCameraTransform();
            if (theCameraTransform)
            {
                beamLoop1.transform.position = PrideTor.ClosestPointOnLineSegment(shieldBeams[0].position, shieldBeams[0].position + shieldBeams[0].forward * shieldBeamLength1, theCameraTransform.position);
                beamLoop2.transform.position = PrideTor.ClosestPointOnLineSegment(shieldBeams[1].position, shieldBeams[1].position + shieldBeams[1].forward * shieldBeamLength2, theCameraTransform.position);
            }
        }
    }

    /// <summary>
    /// Counts players inside the entrance. Update reads the count when it decides whether to re-run
    /// the entrance check on the host.
    /// </summary>
    public void CheckAirlock(bool entered)
    {
        if (entered)
        {
            numNetInside++;
        }
        else
        {
            numNetInside--;
        }
    }

    /// <summary>
    /// Client copy of the host's flash: it starts the fog countdown in Update, shows the boss
    /// figure for the same time and plays the thunder.
    /// </summary>
    public void ClientFlash(float time)
    {
        flashTime = time;
        bossEnemy.ShowSmallGuy(flashTime);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossLightning"), CameraManager.GetCameraPosition());
    }

	[ContextMenu("Spawn Enemies")]
    public void SpawnEnemies(LevelRNG levelRNG)
    {
    }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    public bool IsEnemyFromBossRoom(int enemyIndex)
    {
        return enemyIndex >= enemyMinIndex && enemyIndex <= enemyMaxIndex;
    }

    public void SetupSettingsForEnemy(int enemyIndex)
    {
    }

	/// <summary>
	/// All enemies spawned here are set to faction 1, the hostile faction SetupSettingsForEnemy uses here. They
	/// give no gold or energy.
	/// </summary>
	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
        // The module's enemy list is only added to when a module is set.
        if (module)
        {
            module.enemies.Add(enemy);
        }
        // Every enemy passed in gets faction 1, whatever its type, and below it loses its gold and
        // energy drops.
        enemy.faction = 1;
        // The boss enemy takes over as bossEnemy and drives the health bar. Proximity and vision
        // checks are off, and combat starts at once.
        if (enemy.thisEnemyType == Enemy.Type.BossTheEnd)
        {
            bossEnemy = (EnemyTheEnd)enemy;
            BossHealthHUD.Instance.boss = bossEnemy;
            bossEnemy.firBossSetup = this;
            bossEnemy.useProximitySphere = false;
            bossEnemy.useVisionCone = false;
            enemy.StartCombat(0f, true, 15f);
        }
        else if (enemy.thisEnemyType == Enemy.Type.SkeletonDark)
        {
            // This type is cast to EnemyZombie, so any enemy of this type must be an EnemyZombie.
            // It starts combat, has its renderer culled, starts climbing, and gets double speed.
            enemy.StartCombat(0f, true, 15f);
            EnemyZombie zombie = (EnemyZombie)enemy;
            zombie.CullRenderer(true);
            zombie.ZombieClimbRoutine();
            zombie.speedMod = 2.0f;
        }
        else if (enemy.shardLord)
        {
            // Shard lords go into the next wave slot. There are only two slots, so a wave may add
            // at most two. The flag set here lets Update end the wave.
            currentPillarEnemies[currentPillarEnemiesIndex] = enemy;
            currentPillarEnemiesIndex++;
            hasSpawnedShardLords = true;
            enemy.StartCombat(0f, true, 15f);
        }
        // Runs for every enemy passed in, after the type-specific setup.
        enemy.attackPlayerFirst = false;
		enemy.goldDropAmount = 0;
		enemy.energyDropAmount = 0;
		enemy.UpdateLOD();
        enemy.AnimatorCull(false);
        enemy.WasSpawnedIn();
    }

    /// <summary>
    /// Shows the boss shield on every peer. Only the host or single player moves the boss, because
    /// clients learn the throne states through ClientThroneSit.
    /// </summary>
    private void TheEndLeave()
    {
        bossEnemy.mageShield.SetActive(true);

        // Combat stops and the old path is cleared before the new destination is set, then
        // SitOnThrone walks the boss to the throne.
        if(NetworkManager.IsSinglePlayerOrHost)
        {
            bossEnemy.StopCombat(0.3f);
            bossEnemy.ClearPath();
            bossEnemy.SetDestination(bossPos.position);
            StartCoroutine(SitOnThrone());
        }
    }

    /// <summary>
    /// Walks the boss to the throne while a wave lasts. If the wave ends first, the loop exits and
    /// the boss never sits.
    /// </summary>
    private IEnumerator SitOnThrone()
    {
        while (fightingLords)
        {
            // Arrival means a squared horizontal distance under 1, so closer than 1 unit.
            if (PrideTor.DistanceXZSqr(bossEnemy.transform.position, bossPos.position) < 1.0f)
            {

                // Message 0 tells clients to start their throne rise as well.
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeEndBossThrone), PTTRNet.MessageTypeEndBossThrone);
                }
                // The boss is stopped and snapped exactly onto the throne point before throneSit
                // is set.
                bossEnemy.StopMoving(true);
                bossEnemy.Teleport(bossPos.position);
                bossEnemy.throneSit = true;
                StartCoroutine(ThroneReturn());


                // After a two-second wait it sits only if throneSit is still set, because
                // TheEndReturn clears it when the wave ends during the wait. Message 1 makes
                // clients sit too.
                float t = 2.0f;
                while (t > 0f)
                {
                    t -= Time.deltaTime;
                    yield return null;
                }
                if (bossEnemy.throneSit)
                {
                    bossEnemy.Sit();
                    if (NetworkManager.IsMultiplayerAndHost)
                    {
                        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeEndBossThrone), PTTRNet.MessageTypeEndBossThrone);
                    }
                }
                yield break;
            }

            // A lost path is reissued and a stopped boss is restarted at its own speed modifier,
            // so the walk keeps going each frame.
            if (!bossEnemy.HasPath())
            {
                bossEnemy.SetDestination(bossPos.position);
            }

            if (bossEnemy.stopped)
            {
                bossEnemy.StartMoving();
                bossEnemy.SetSpeed(bossEnemy.speedMod);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Ends the throne phase: the shield drops, a seated boss stands, and the boss resumes combat
    /// and attacks the player first.
    /// </summary>
    private void TheEndReturn()
    {
        bossEnemy.mageShield.SetActive(false);
        if(bossEnemy.throneSit)
        {
            bossEnemy.StandFast();
        }
        bossEnemy.throneSit = false;
        bossEnemy.StartMoving();
        bossEnemy.attackPlayerFirst = true;
        bossEnemy.StartCombat(0f, true, 15f);
        // ThroneLeave dissolves the throne after the boss has left it.
        StartCoroutine(ThroneLeave());
    }

    /// <summary>
    /// The burst particles are cleared and restarted from time 0, then the throne is hidden one
    /// frame later, behind the burst.
    /// </summary>
    private IEnumerator ThroneLeave()
    {
        bossThroneParticles.SetActive(true);
        bossThroneParticles.GetComponent<ParticleSystem>().Clear();
        bossThroneParticles.GetComponent<ParticleSystem>().Simulate(0.0f, true, true);
        bossThroneParticles.GetComponent<ParticleSystem>().Play();
        yield return null;
        bossThrone.SetActive(false);
    }

    /// <summary>
    /// Same as ThroneLeave, but for the intro throne. StartFight calls it once.
    /// </summary>
    private IEnumerator ThroneLeaveFirst()
    {
        bossThroneParticlesFirst.SetActive(true);
        bossThroneParticlesFirst.GetComponent<ParticleSystem>().Clear();
        bossThroneParticlesFirst.GetComponent<ParticleSystem>().Simulate(0.0f, true, true);
        bossThroneParticlesFirst.GetComponent<ParticleSystem>().Play();
        yield return null;
        bossThroneFirst.SetActive(false);
    }

    /// <summary>
    /// Throne type 0 mirrors the host's arrival and type 1 its sit. The sit is skipped if the wave
    /// has already ended and cleared throneSit.
    /// </summary>
    public void ClientThroneSit(byte throneType)
    {
        if(throneType == 0)
        {
            bossEnemy.throneSit = true;
            StartCoroutine(ThroneReturn());
        }
        else if(throneType == 1 && bossEnemy.throneSit)
        {
            bossEnemy.Sit();
        }
    }

    /// <summary>
    /// Plays the particle system backwards to form the throne, then swaps in the solid throne.
    /// </summary>
    private IEnumerator ThroneReturn()
    {
        bossThroneParticles2.gameObject.SetActive(true);
        // Paused so that only the manual Simulate calls below move it.
        bossThroneParticles2.Pause(true);

        var main = bossThroneParticles2.main;

        // t runs from 1 to 0 at twice real time, so about half a second. Each frame it simulates
        // to t times the duration from a restart; with a 2 s duration, t 0.75 shows the state at
        // 1.5 s.
        float t = 1.0f;
        while(t > 0f)
        {
            t -= Time.deltaTime * 2f;
            if(t < 0f)
            {
                t = 0f;
            }

            bossThroneParticles2.Simulate(t * main.duration, true, true);
            yield return null;
        }

        bossThroneParticles2.gameObject.SetActive(false);
        bossThrone.SetActive(true);
    }

    /// <summary>
    /// Ends the current wave. pillarsIndex must still name this wave while the pillars, obstacles
    /// and crack clip are picked, so it goes up only at the end.
    /// </summary>
    [ContextMenu("PillarsComplete")]
    public void PillarsComplete()
    {
        // Message 3 tells clients the wave is over.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(3, PTTRNet.MessageTypeEndBossPillar), PTTRNet.MessageTypeEndBossPillar);
        }
        Animator[] pillarAnimators = pillarsIndex == 0 ? pillars1Anim : (pillarsIndex == 1 ? pillars2Anim : pillars3Anim);
        RVOSquareObstacleDirectional[] obstacles = pillarsIndex == 0 ? rvoObstacles1 : (pillarsIndex == 1 ? rvoObstacles2 : rvoObstacles3);
        // Both pillars of this wave drop and their RVO obstacles are turned off.
        pillarAnimators[0].SetTrigger("Drop");
        pillarAnimators[1].SetTrigger("Drop");
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillarAnimators[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillarAnimators[1].transform.position);
        obstacles[0].enabled = false;
        obstacles[1].enabled = false;
        // Lights the crack clip that belongs to this wave.
        CrackStep(pillarsIndex);
        // Clearing both flags ends the beam extension on host and client, so Update starts
        // retracting next frame.
        fightingLords = false;
        clientShardLordFighting = false;
        // The next time the flash countdown runs, a flash fires at once.
        timeUntilFlash = 0.0f;
        TheEndReturn();
        // After the third wave this reaches 3, and BossExposed turns true.
        pillarsIndex++;
    }

    /// <summary>
    /// Drops the first two pillar sets with the Drop2 trigger, turns off their obstacles and lights
    /// crack clips 0 and 1. It sends no network message itself.
    /// </summary>
    public void SkipPillars1And2()
    {
        pillars1Anim[0].SetTrigger("Drop2");
        pillars1Anim[1].SetTrigger("Drop2");
        pillars2Anim[0].SetTrigger("Drop2");
        pillars2Anim[1].SetTrigger("Drop2");

        rvoObstacles1[0].enabled = false;
        rvoObstacles1[1].enabled = false;
        rvoObstacles2[0].enabled = false;
        rvoObstacles2[1].enabled = false;

        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillars1Anim[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillars1Anim[1].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillars2Anim[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarDown), pillars2Anim[1].transform.position);

        CrackStep(0);
        CrackStep(1);

        // The next wave the timer starts is Pillars3.
        pillarsIndex = 2;
    }

    /// <summary>
    /// Sends wave number 0 to clients, then raises wave 1 with its enemy list and spawn points.
    /// Pillars2 and Pillars3 do the same with 1 and 2.
    /// </summary>
    public void Pillars1()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeEndBossPillar), PTTRNet.MessageTypeEndBossPillar);
        }
        Pillars(pillars1Anim, enemies1, enemies1Spawns);
    }

    public void Pillars2()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeEndBossPillar), PTTRNet.MessageTypeEndBossPillar);
        }
        Pillars(pillars2Anim, enemies2, enemies2Spawns);
    }

    public void Pillars3()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(2, PTTRNet.MessageTypeEndBossPillar), PTTRNet.MessageTypeEndBossPillar);
        }
        Pillars(pillars3Anim, enemies3, enemies3Spawns);
    }

    private bool clientShardLordFighting;

    /// <summary>
    /// Starts a wave on any peer: pillars rise, and the client flag is set. Only the host or single
    /// player spawns.
    /// </summary>
    public void Pillars(Animator[] pillarAnimators, BeneathEnemyInfo[] enemies, Transform[] spawns)
    {
        // On the host this flag is not read by Update; it is cleared again by PillarsComplete.
        clientShardLordFighting = true;
        pillarAnimators[0].SetTrigger("Active");
        pillarAnimators[1].SetTrigger("Active");
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillarAnimators[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillarAnimators[1].transform.position);

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
            additionalSpawnInfo.nonCombatAnimation = 32767;
            additionalSpawnInfo.faction = 1;
            // Cleared before spawning, so the wave cannot end until SetupEnemy records a new lord.
            hasSpawnedShardLords = false;
            // Spawns exactly two enemies, entry i at spawn point i, so both arrays need at least
            // two entries.
            for (int i = 0; i < 2; i++)
            {
                BeneathEnemyInfo enemyInfo = enemies[i];
                
                int enemyIndex = ModuleLevelGenerator.GetNextEnemyIndex();
                // The enemy type is always drawn from enemyType, which must be non-empty. Weapon,
                // settings and appearance each fall back to none (null, -1 or 0) when their list
                // is empty.
                Enemy.Type enemyType = enemyInfo.enemyType[UnityEngine.Random.Range(0, enemyInfo.enemyType.Length)];
                WeaponInfo weaponInfo = enemyInfo.enemyWeaponI.Length != 0 ? enemyInfo.enemyWeaponI[UnityEngine.Random.Range(0, enemyInfo.enemyWeaponI.Length)] : null;
                EnemySettings enemySettings = enemyInfo.enemySettings.Length != 0 ? enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)] : null;
                EnemyAppearance.EnumEnemyAppearance appearance = enemyInfo.enemyAppearanceOptions.Length != 0 ? enemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : 0;
                // Each spawn takes a fresh enemy index from the level generator.
                EntityManager.SpawnEnemy(spawns[i], enemySettings, appearance, additionalSpawnInfo, weaponInfo == null ? (short)-1 : weaponInfo.weaponTypeID, -1, enemyType, enemyIndex);
            }
        }
        // The countdown is reset here, although Update only reads it again after the wave ends.
        timeUntilPillar = TimeBetweenPillars;
        TheEndLeave();
    }

    /// <summary>
    /// Turns on one crack clip at full weight. Indexes other than 0, 1 and 2 do nothing.
    /// </summary>
    public void CrackStep(int index)
    {
        if (index == 0)
        {
            aStateDrop1.enabled = true;
            aStateDrop1.weight = 1f;
        }
        else if (index == 1)
        {
            aStateDrop2.enabled = true;
            aStateDrop2.weight = 1f;
        }
        else if (index == 2)
        {
            aStateDrop3.enabled = true;
            aStateDrop3.weight = 1f;
        }

    }

    /// <summary>
    /// Starts the intro once all players are in the entrance. The host sends the sync message to
    /// the others first.
    /// </summary>
    public void AllPlayersInEntrance()
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_BeginBossFight4, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
        }
        // This flag makes Update turn the player toward the throne while control is off.
        Beneath.InBossFightIntro = true;
        BeneathBossUI.ShowBossName(LocalisationManager.Translate("THE END"), 3);
        PTTRPlayer.CanControl = false;

        // The blocking box is turned off.
        blockingBox.SetActive(false);

        // The katana check and the fight intro run side by side as coroutines.
        StartCoroutine(LaserKatanaRoutine());
        StartCoroutine(StartFight());
    }

    /// <summary>
    /// Only the first call runs, whichever peer or path it comes from.
    /// </summary>
    public void RunLaserKatanaRoutine2(Weapon weapon)
    {
        if(hasRunLaserKatanaRoutine)
        {
            return;
        }

        hasRunLaserKatanaRoutine = true;
        StartCoroutine(LaserKatanaRoutine2(weapon));
    }

    /// <summary>
    /// Sinks the katana by 0.075 units per second for 20 seconds, so 1.5 units in all, then
    /// destroys it. Each step checks that it still exists.
    /// </summary>
    public IEnumerator LowerAndDestroyKatana()
    {
        float t = 0f;
        float timeToMove = 20f;
        while(t < timeToMove)
        {
            t += Time.deltaTime;
            if(laserKatana)
            {
                laserKatana.transform.Translate(new Vector3(0, -0.075f * Time.deltaTime, 0), Space.World);
            }
            yield return null;
        }

        if(laserKatana)
        {
            Destroy(laserKatana);
        }
    }

    /// <summary>
    /// Swaps a dropped katana weapon for the scene katana and flies it into place.
    /// </summary>
    public IEnumerator LaserKatanaRoutine2(Weapon weapon)
    {
        // Waits one frame before it changes the weapon.
        yield return null;
        // The weapon is flagged before it is destroyed.
        weapon.isStaticNonWeapon = true;

        // The scene katana appears exactly where the weapon was, with the same rotation.
        laserKatana.SetActive(true);

        var origPos = weapon.transform.position;
        var origRot = weapon.transform.rotation;

        //move the weapon somewhere far away before destroying it
        weapon.transform.position = new Vector3(-500, -10, -500);
        weapon.DestroyWeapon(false);
        laserKatana.transform.position = origPos;
        laserKatana.transform.rotation = origRot;
        

        // The first target is above the resting spot, at height 2.
        Vector3 endPos = laserKatanaEndPos;
        endPos.y = 2f;

        // First flight: 4 seconds (rate 0.25) from the weapon pose to the raised point, turning to
        // the resting rotation on the way.
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.25f;
            if(t > 1f)
            {
                t = 1f;
            }
            laserKatana.transform.position = Vector3.LerpUnclamped(origPos, endPos, t);
            laserKatana.transform.rotation = Quaternion.SlerpUnclamped(origRot, laserKatanaEndRot, t);
            yield return null;
        }

        // Second move: about 3.3 seconds (rate 0.3) straight down from height 2 to the resting
        // position.
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.3f;
            if (t > 1f)
            {
                t = 1f;
            }
            laserKatana.transform.position = Vector3.LerpUnclamped(endPos, laserKatanaEndPos, t);
            yield return null;
        }

        // Five explosions one unit above the resting spot, one per second, so about five seconds
        // in all.
        for (int i = 0; i < 5; i++)
        {
            t = 0f;
            while (t < 1)
            {
                t += Time.deltaTime;
                yield return null;
            }
            EntityManager.CreateTheEndExplosion(laserKatanaEndPos + Vector3.up, new Quaternion(100, 100, 100, 100));
        }

        // The katana starts sinking and the first two pillar waves are skipped.
        StartCoroutine(LowerAndDestroyKatana());

        SkipPillars1And2();
        
    }

    /// <summary>
    /// Nine seconds into the intro, a laser katana carried by the local player is taken and starts
    /// the katana sequence.
    /// </summary>
    private IEnumerator LaserKatanaRoutine()
    {
        float t = 0f;
        float timeToMove = 9f;
        while (t < timeToMove)
        {
            t += Time.deltaTime;
            yield return null;
        }

        // A player with no weapon, held or stored, is left alone.
        if (!CharacterManager.player.HasStoredWeapon() && !CharacterManager.player.HasWeapon())
        {
            yield break;
        }

        // A stored katana is swapped into the hand, then one frame passes so the held-weapon
        // checks below see it.
        if (CharacterManager.player.HasStoredWeapon())
        {
            Weapon storedWeapon = CharacterManager.player.StoredWeapon();
            if(storedWeapon.isLaserKatana)
            {
                CharacterManager.player.weaponAttack.SwapStoreWeapon();
                yield return null;
            }
        }

        if (CharacterManager.player.HasWeapon())
        {

            Weapon playerWeapon = CharacterManager.player.CurrentWeapon();
            // Only a held laser katana is dropped. Any other weapon stays.
            if (playerWeapon.isLaserKatana)
            {
                CharacterManager.player.DropWeapon(true);

                // The local check stops a second start when a message has already started the
                // sequence on this peer.
                if(!hasRunLaserKatanaRoutine)
                {
                    // The katana's network uid is sent: a host sends it to the others, a client
                    // sends it to the host.
                    if (NetworkManager.IsMultiplayer)
                    {
                        uint katanaUid = playerWeapon.tnObject.uid;
                        if (NetworkManager.IsHost)
                        {
                            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.UIntByteArray(katanaUid, PTTRNet.MessageTypeLaserKatanaRoutine), PTTRNet.MessageTypeLaserKatanaRoutine);
                        }
                        else
                        {
                            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.UIntByteArray(katanaUid, PTTRNet.MessageTypeLaserKatanaRoutine), PTTRNet.MessageTypeLaserKatanaRoutine);
                        }
                    }

                    RunLaserKatanaRoutine2(playerWeapon);
                }
                
            }
        }
    }

    public void AllPlayersThroughEntrance()
    {
    }

    /// <summary>
    /// The intro path into the fight. The pursuer is destroyed and every path piece not yet sunk
    /// sinks at once, which also ends the path sinking in Update.
    /// </summary>
    public IEnumerator StartFight()
    {
        ModuleLevelGenerator.DestroyPursuer();
        bool hasStood = false;
        while (pathProgress < pathObjects.Length)
        {
            pathObjects[pathProgress].gameObject.AddComponent<BeneathFIRSink>();
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(pathProgress == 0 ? SoundTowerCollapse : SoundPlatformCollapse), pathObjects[pathProgress].position, null, false);
            pathProgress++;
        }
        // The intro timer runs at 0.075 per second, about 13.3 seconds. The boss stands when t
        // passes 0.8, about 10.7 seconds in, and only once.
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.075f;
            if (t > 1f)
            {
                t = 1f;
            }
            if (!hasStood)
            {
                if (t > 0.8f)
                {
                    hasStood = true;
                    bossEnemy.Stand();
                }
            }
            yield return null;
        }

        // After the intro the first throne dissolves, the boss fights, the player regains control
        // and the fight flags and saved counter are updated.
        StartCoroutine(ThroneLeaveFirst());
        bossEnemy.StartCombat(0.3f, true, 15f);
        PTTRPlayer.CanControl = true;

        Beneath.InBossFight = true;
        Beneath.IncrementSavedValue(Beneath.SavedValues.TimesFoughtBoss4);
        Beneath.InBossFightIntro = false;

        // All six pillars get their Start trigger and rise sound together.
        pillars1Anim[0].SetTrigger("Start");
        pillars1Anim[1].SetTrigger("Start");

        pillars2Anim[0].SetTrigger("Start");
        pillars2Anim[1].SetTrigger("Start");

        pillars3Anim[0].SetTrigger("Start");
        pillars3Anim[1].SetTrigger("Start");

        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars1Anim[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars1Anim[1].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars2Anim[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars2Anim[1].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars3Anim[0].transform.position);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTheEndPillarUp), pillars3Anim[1].transform.position);

        // Over about 6.7 seconds (rate 0.15) the crack fades in to alpha 0.25 and rises from 2.5
        // units under the floor to 0. At t 0.5 the alpha is 0.125 and the height is -1.25.
        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.15f;
            if (t > 1f)
            {
                t = 1f;
            }
            crackMaterialColour.a = t * 0.25f;
            crackMaterial.color = crackMaterialColour;
            crackParent.position = Vector3.up * -2.5f * (1f - t);
            yield return null;
        }
        // The final values are set again once the loop ends.
        crackMaterialColour.a = 0.25f;
        crackMaterial.color = crackMaterialColour;

        // From here Update starts the wave timer and stops changing the blood rain. The rain's
        // emission is also turned off outright.
        fightHappening = true;

        var em = bloodRain.emission;
        em.enabled = false;

        // Clients stop here. Only the host or single player runs the enemy spawner and so ends the
        // fight.
        if(!NetworkManager.IsSinglePlayerOrHost)
        {
            yield break;
        }
        StartCoroutine(SpawnEnemiesRoutine());
    }

    /// <summary>
    /// Spawns an enemy at a random climb point every 2 to 7 seconds until the boss dies, then
    /// starts the ending.
    /// </summary>
    private IEnumerator SpawnEnemiesRoutine()
    {
        while (!bossEnemy.IsDead())
        {
            var point = zombieClimbPoints[UnityEngine.Random.Range(0, zombieClimbPoints.Length)];
            Enemy.AdditionalSpawnInfo additionalSpawnInfo = new Enemy.AdditionalSpawnInfo();
            additionalSpawnInfo.nonCombatAnimation = 32767;
            additionalSpawnInfo.faction = 1;

            var enemyIndex = ModuleLevelGenerator.GetNextEnemyIndex();
            // Always the first entry of spawnableHumans, with a random type from it.
            var enemyInfo = spawnableHumans[0];
            Enemy.Type enemyType = enemyInfo.enemyType[UnityEngine.Random.Range(0, enemyInfo.enemyType.Length)];
            short weaponIndex = -1;
            // Half the spawns carry a random weapon from weaponsForSpawns, and the rest carry -1,
            // no weapon.
            if (UnityEngine.Random.value > 0.5f)
            {
                weaponIndex = weaponsForSpawns[UnityEngine.Random.Range(0, weaponsForSpawns.Length)].weaponInfo.weaponTypeID;
            }
            // Settings and appearance fall back to null and 0 when their lists are empty.
            EnemySettings enemySettings = enemyInfo.enemySettings.Length != 0 ? enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)] : null;
            EnemyAppearance.EnumEnemyAppearance appearance = enemyInfo.enemyAppearanceOptions.Length != 0 ? enemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfo.enemyAppearanceOptions.Length)] : 0;
            EntityManager.SpawnEnemy(point, enemySettings, appearance, additionalSpawnInfo, weaponIndex, -1, enemyType, enemyIndex);

            float t = UnityEngine.Random.Range(2f, 7f);

            while (t > 0f)
            {
                t -= Time.deltaTime;
                // The wait ends early if the boss dies, so the ending follows within a frame.
                if (bossEnemy.IsDead())
                {
                    break;
                }
                yield return null;
            }
        }
        // Reached only after the boss is dead.
        GameOverInAGoodWay();
    }

    /// <summary>
    /// Stops the local player's powers, ends the fight for everyone and starts the fly-away.
    /// </summary>
    public void GameOverInAGoodWay()
    {
        // Without a main player the power sound snapshots are stopped directly.
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.StopAllPowerSounds();
            EntityManager.MainPlayer.StopPowers();
        }
        else
        {
            JALVIRIOSoundManager.StopPowerChaosSnapshot();
            JALVIRIOSoundManager.StopPowerSpeedSnapshot();
            JALVIRIOSoundManager.StopPowerBerserkSnapshot();
            JALVIRIOSoundManager.StopPowerSmiteSnapshot();
            JALVIRIOSoundManager.StopPowerShockwaveSnapshot();
        }
        bossDead = true;
        // Only the host or single player kills the remaining characters and tells the other peers
        // the fight is over.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            CharacterManager.KillEverything();
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_EndBossFight4, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
            }
        }
        // A short camera shake plays, then the fly-away starts.
        CameraEffects.Shake(0.1f, 0.1f, 60f);
        StartCoroutine(FlyAway());
    }

    /// <summary>
    /// Detaches the camera and flies it away over 20 seconds while the screen fades, then saves and
    /// wins the level.
    /// </summary>
    private IEnumerator FlyAway()
    {
        CameraManager.SeparateCameraFromPlayer();
        TimeScaleManager.SetTimeScale(1.0f);

        if (NetworkManager.IsMultiplayer)
        {
            NetPlayerManager.Instance.HideAllOtherPlayers();
        }

        // The start pose comes from the camera. The fly point is moved onto it, and the camera is
        // parented at zero offset, so it moves with the fly point from where it was.
        Vector3 startPos = CameraManager.MainCameraTransform().position;
        Quaternion startRot = CameraManager.MainCameraTransform().rotation;
        Vector3 endPos = flyAwayPoint.position;
        Quaternion endRot = flyAwayPoint.rotation;
        flyAwayPoint.position = startPos;
        flyAwayPoint.rotation = startRot;
        PTTRPlayer.CanControl = false;
        PTTRPlayer.UseGravity = false;
        float startTime = Time.time;
        CameraManager.MainCameraTransform().SetParent(flyAwayPoint);
        CameraManager.MainCameraTransform().localPosition = default(Vector3);
        CameraManager.MainCameraTransform().localRotation = Quaternion.identity;
        bool startedFade = false;
        bool startedBlack = false;
        float pT = 0f;
        float rT = 0f;
        float t = 0f;
        // Position eases over the first 5 seconds (pT) and rotation over 15 (rT), and the whole
        // flight lasts 20 seconds.
        while (t < 20f)
        {
            t += Time.deltaTime;
            pT += Time.deltaTime / 5f;
            if (pT > 1f)
            {
                pT = 1f;
            }
            rT += Time.deltaTime / 15f;
            if (rT > 1f)
            {
                rT = 1f;
            }

            // The fade to white starts after 5 seconds.
            if (!startedFade
                && t > 5f)
            {
                startedFade = true;
                FadeScreenUI.DoWhite = true;
                FadeScreen.CrossFadeTarget = 1.0f;
                FadeScreen.CrossFadeSpeed = 0.08f;
            }

            // After 18 seconds the screen turns back to black and the boss music stops.
            if (!startedBlack
                && t > 18f)
            {
                startedBlack = true;
                FadeScreenUI.ReturnToBlack = true;
                Beneath.BossStopMusic = true;
            }

            // The target keeps rising by one unit for each second since the start. Once pT reaches
            // 1 the camera follows it, so at 10 seconds it sits 10 units above the end point.
            flyAwayPoint.position = Vector3.Lerp(startPos, endPos + Vector3.up * (Time.time - startTime), PrideTor.SmoothStep(0f, 1f, pT));
            flyAwayPoint.rotation = Quaternion.Slerp(startRot, endRot, PrideTor.SmoothStep(0f, 1f, rT));
            yield return null;
        }
        // Control and gravity come back only after the flight, and then the screen snaps to black.
        PTTRPlayer.CanControl = true;
        PTTRPlayer.UseGravity = true;

        FadeScreenUI.ChangeToBlack();
        FadeScreen.SnapToValue(1.0f);
        FadeScreen.CrossFadeSpeed = 1.0f;

        // The host or single player saves the run. Gold and energy are kept, shards move to the
        // stored total, and the run's shards are set to 0.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Beneath.AliveInRun = false;
            Beneath.SetSavedValue(Beneath.SavedValues.CurrentGold, Beneath.Gold);
            Beneath.SetSavedValue(Beneath.SavedValues.StoredShards, Beneath.Shards);
            Beneath.SetSavedValue(Beneath.SavedValues.CurrentShards, 0);
            Beneath.SetSavedValue(Beneath.SavedValues.CurrentEnergy, Beneath.Energy);

            // With a local player, its boosts are cleared, health, power and held items are reset,
            // and the saved boosts are cleared too.
            if (CharacterManager.player)
            {
                CharacterManager.player.healthBoost = 0;
                CharacterManager.player.staminaBoost = 0;
                CharacterManager.player.speedBoost = 0;
                CharacterManager.player.assimilationHealthBoost = 0;
                CharacterManager.player.health = 1.0f;
                CharacterManager.player.power = 1.0f;
                CharacterManager.player.HeldItems0 = 0;

                Beneath.SavedHealthBoost = 0;
                Beneath.SavedStaminaBoost = 0;
                Beneath.SavedSpeedBoost = 0;
            }

            // Saved before the won packet and LevelWon.
            SaveManager.SaveGame();

            if (NetworkManager.IsMultiplayer)
            {
                NetSceneManager.SendLevelWonPacket(false, false, false, false);
            }
            NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
        }
    }

    /// <summary>
    /// Gate timer at 0.08 per second, about 12.5 seconds in all. The flag lets StartFight be called
    /// only once, when t passes 0.8 about 10 seconds in, and the normal time scale comes back at
    /// the end.
    /// </summary>
    private IEnumerator OpenMainGate()
    {
        bool startedFight = false;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 0.08f;
            if (t > 1f)
            {
                t = 1f;
            }
            if (!startedFight && t > 0.8f)
            {
                StartFight();
                startedFight = true;
            }
            yield return null;
        }
        TimeScaleManager.SetNormalTimeScale(1.0f);
    }

    /// <summary>
    /// Runs EndRoutine as a coroutine.
    /// </summary>
    public void End()
    {
        StartCoroutine(EndRoutine());
    }

    /// <summary>
    /// Stops the fight, waits 3 seconds, fades the screen for 8 seconds, then wins the level unless
    /// the game is already won.
    /// </summary>
    private IEnumerator EndRoutine()
    {
        fightHappening = false;
        float t = 0f;
        while (t < 3f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        // The fade target is set here, and the wait below gives it 8 seconds to run.
        FadeScreen.CrossFadeTarget = 1f;
        FadeScreen.CrossFadeSpeed = 0.075f;
        t = 0f;
        while (t < 8f)
        {
            t += Time.deltaTime;
            yield return null;
        }
        // Skipped when the game is already won. Otherwise the cleared-room count is set to 5 and
        // the level is won.
        if (!GameManager.HasWon)
        {
            FadeScreen.CrossFadeSpeed = 1f;
            Beneath.NumTricksterRoomsCleared = 5;
            if (NetworkManager.IsMultiplayer)
            {
                NetSceneManager.SendLevelWonPacket(false, false, false, false);
            }
            NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
        }
    }

    /// <summary>
    /// While the fight runs, it creates one random weapon at a random point in the spawn area every
    /// 10 to 25 seconds.
    /// </summary>
    private IEnumerator SpawnWeaponsRoutine()
    {
        while (fightHappening)
        {
            // The check on fightHappening runs only after each full wait, so a wait that has
            // started still finishes and places its weapon.
            float t = UnityEngine.Random.Range(10.0f, 25.0f);
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            ModuleLevelGenerator.CreateRandomWeapon(weaponSpawnArea.GetRandomPosition(), true);
            yield return null;
        }
    }

    /// <summary>
    /// Not serialized; Update uses it for the host's entrance check and only when it is set and
    /// enabled.
    /// </summary>
    [System.NonSerialized]
    public BossRoomEntranceTrigger bossRoomEntranceTrigger;


    /// <summary>
    /// Raised and lowered by CheckAirlock. Update treats any value above 0 as someone inside.
    /// </summary>
    private int numNetInside;
    /// <summary>
    /// Time of the last host entrance check, so checks run at most once per second.
    /// </summary>
    private float lastAirlockCheckTime;
}
