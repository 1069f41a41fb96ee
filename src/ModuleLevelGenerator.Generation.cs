/*
 * Builds and runs a generated level: setting the run's seeds, generating rooms and corridors per
 * area, syncing load progress with network clients, baking pathfinding and fading the loading
 * screen away. GenerateNewSeeds sets the master seed, and SetupRunRandomInfoFromMasterSeed derives
 * every area and level seed from it, which GenerateLevel later reads through
 * Beneath.CurrentLevelSeed. GenerateLevel is one long coroutine: it seeds levelRNG, runs the
 * area-specific generators, has the host wait for clients, then builds the navmesh, post-navmesh
 * objects, compass and visibility state. Update handles per-frame work once a level exists: it
 * finishes addressable module loads, tears down enemies and areas, times pursuers and sends client
 * sync. Any generation failure goes through GenerateFailedTryAgain, which records the seed and
 * reloads the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Coroutine that reveals a finished level: it forces the screen fully faded, waits three
    /// frames, fades out the loading canvas (skipped during transitions) and then clears the screen
    /// fade. It finishes about one second of scaled game time after the fade target is cleared.
    /// </summary>
    public IEnumerator FadeIntoLevel()
    {
        // Snapping to fully faded first hides any frames in which the level is still settling.
        FadeScreen.SnapToValue(1f);
        yield return null;
        yield return null;
        yield return null;

        // The first level of area 5 drops the screen fade at once instead of waiting for the
        // cross-fade below.
        if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
        {
            FadeScreen.CrossFadeTarget = 0;
            FadeScreen.SnapToValue(0);
        }

        if (!Beneath.InTransition)
        {
            // The fade starts from the background's current alpha and falls by unscaled, unpaused
            // time. From an alpha of 1 it takes about one second, and squaring gives an ease-out
            // curve: at 0.5 the canvas alpha is 0.25.
            float alpha = loadingBackground1.color.a;
            while (alpha > 0)
            {
                alpha -= TimeScaleManager.UnscaledUnPausedDeltaTime;
                // The last pass can take alpha slightly below zero, but squaring keeps the value
                // non-negative, and the canvas is deactivated right after the loop.
                loadingCanvasGroup.alpha = alpha * alpha;
                yield return null;
            }
            // The background asset is released once the canvas has faded, and the flag is cleared
            // so the handle is not released a second time.
            if (loadedBackground || (backgroundAssetHandle.IsValid()))
            {
                UnityEngine.AddressableAssets.Addressables.Release(backgroundAssetHandle);
                loadedBackground = false;
            }
        }
        loadingCanvas.gameObject.SetActive(false);
        FadeScreen.CrossFadeTarget = 0;

        // Uses Time.deltaTime, so this wait does not advance while the time scale is zero.
        float t = 1;
        while (t > 0)
        {
            t -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Yields each frame until the module is marked loaded or this component is disabled. A null
    /// module ends the wait at once. The loaded flag is set in Update, and only while
    /// loadingModules is true.
    /// </summary>
    IEnumerator WaitForModuleToLoad(AddressableModule module)
    {
        while ((module != null) && (!module.loaded && this.enabled))
        {
            yield return null;
        }
    }

    /// <summary>
    /// In-place quicksort using Hoare-style partitioning over the inclusive range left..right. It
    /// sorts the enemies ascending by their squared distances and swaps both collections in step,
    /// so index k in each still refers to the same enemy. Both must have at least right + 1
    /// entries.
    /// </summary>
    public static void QuicksortStoredEnemies(ref List<CacheManager.StoredEnemy> enemiesToSort, ref float[] sqrMagnitudes, int left, int right)
    {
        int i = left, j = right;
        // The midpoint is taken as left plus half the span, which avoids overflow in left + right.
        // For example, left 0 and right 5 gives pivot index 2.
        int pivotIndex = left + ((right - left) >> 1);
        float pivot = sqrMagnitudes[pivotIndex];

        while (i <= j)
        {
            // These scans stop on values equal to the pivot, and the pivot value stays in range,
            // so neither index can run past the partition.
            while (sqrMagnitudes[i] < pivot)
            {
                i++;
            }

            while (sqrMagnitudes[j] > pivot)
            {
                j--;
            }

            // After a swap both indices move inward. When the loop ends j < i, so left..j holds
            // values no larger than the pivot and i..right holds values no smaller.
            if (i <= j)
            {
                CacheManager.StoredEnemy temp = enemiesToSort[i];
                enemiesToSort[i] = enemiesToSort[j];
                enemiesToSort[j] = temp;

                float tempDist = sqrMagnitudes[i];
                sqrMagnitudes[i] = sqrMagnitudes[j];
                sqrMagnitudes[j] = tempDist;

                i++;
                j--;
            }
        }

        // Each side is recursed into only if it has two or more elements. A single-element range
        // ends after one self-swap with no recursion.
        if (left < j)
        {
            QuicksortStoredEnemies(ref enemiesToSort, ref sqrMagnitudes, left, j);
        }

        if (i < right)
        {
            QuicksortStoredEnemies(ref enemiesToSort, ref sqrMagnitudes, i, right);
        }
    }

    void Update()
    {
        // Polls every pending addressable handle and stores its result once it is done.
        // WaitForModuleToLoad relies on the loaded flag set here.
        if (loadingModules)
        {
            foreach (var kvp in LoadedModules)
            {
                var module = kvp.Value;
                if (module != null && !module.loaded && module.handle.IsDone)
                {
                    module.module = module.handle.Result;
                    module.loaded = true;
                }
            }
        }

        // Only the single-player game or the host runs navmesh updates, enemy teardown, area
        // teardown and pursuer timing. Clients skip all of this block.
        if (NetworkManager.IsSinglePlayerOrHost)
        {              
            if (!GeneratingLevel && RequiresNavmeshUpdate)
            {
                UpdatePathTileCut();
            }
            // Removes at most one non-null original enemy per frame and hands it to EnemyManager
            // for destruction, so large groups are spread over several frames. The flag is not
            // cleared here, so this keeps running each frame, and null entries are left in the
            // list.
            if (DestroyAllOriginalEnemies)
            {
                int numOriginalEnemies = Instance.originalEnemies.Count;
                for (int i = 0; i < numOriginalEnemies; i++)
                {
                    if (Instance.originalEnemies[i] != null)
                    {
                        EnemyManager.EnemiesToDestroy.Add(Instance.originalEnemies[i]);
                        Instance.originalEnemies.RemoveAt(i);

                        break;
                    }
                }

                stopProcessingEnemySpawns = true;
            }
            // Unlike the originals, all spawned enemies are queued in a single frame, the list is
            // emptied, and the flag is reset.
            if (DestroyAllSpawnedEnemies)
            {
                int numSpawnedEnemies = Instance.spawnedEnemies.Count;
                for (int i = 0; i < numSpawnedEnemies; i++)
                {
                    if (Instance.spawnedEnemies[i] != null)
                    {
                        EnemyManager.EnemiesToDestroy.Add(Instance.spawnedEnemies[i]);
                    }
                }
                Instance.spawnedEnemies.Clear();

                DestroyAllSpawnedEnemies = false;
            }
            if (!GeneratingLevel)
            {
                // Pickup setup is retried each frame until SetupPickupInstances reports
                // completion, and never during a transition.
                if (StartedFadingIntoLevel)
                {
                    if (!completedSpawningPickupInstances && !Beneath.InTransition)
                    {
                        completedSpawningPickupInstances = EntityManager.SetupPickupInstances();
                    }
                    if (hasLoadedSavedPlayerData)
                    {
                        Beneath.UpdateSavedHealthAndPowerIfLower();
                    }
                }
            }

            // In area 3, once triggered, the path objects and non-boss modules sink at 5 units per
            // second. After more than 10 seconds, about 50 units down, they are destroyed and the
            // flag stops further runs.
            if (Beneath.CurrentArea == 3 && lowerAndDestroyISLStuff)
            {
                lowerAndDestroyISLStuffTime += Time.deltaTime;
                if (lowerAndDestroyISLStuffTime > 10)
                {
                    lowerAndDestroyISLStuff = false;

                    for (int i = 0; i < ISLPathObjects.Count; i++)
                    {
                        Destroy(ISLPathObjects[i]);
                    }
                    for (int i = 0; i < sceneModulesProgressOrder.Count; i++)
                    {
                        if (!sceneModulesProgressOrder[i].isBossRoom)
                        {
                            Destroy(sceneModulesProgressOrder[i].gameObject);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < ISLPathObjects.Count; i++)
                    {
                        ISLPathObjects[i].transform.Translate(0, -5 * Time.deltaTime, 0);
                    }

                    for (int i = 0; i < sceneModulesProgressOrder.Count; i++)
                    {
                        if (!sceneModulesProgressOrder[i].isBossRoom)
                        {
                            sceneModulesProgressOrder[i].transform.Translate(0, -5 * Time.deltaTime, 0);
                        }
                    }
                }
            }

            // One-off teardown of the area 2 layout, run only after enemy spawn processing has
            // stopped. The flag is cleared first so it cannot repeat.
            if (Beneath.CurrentArea == 2 && destroyRUIStuff && stopProcessingEnemySpawns)
            {
                destroyRUIStuff = false;

                int numCorridors = corridorModules.Count;
                for (int i = 0; i < numCorridors; i++)
                {
                    if (corridorModules[i])
                    {
                        PortalCullingRoom room = corridorModules[i].GetComponent<PortalCullingRoom>();
                        // 1600 is 40 squared, so a corridor survives only if it has a room with a
                        // box collider within 40 units of the player. The survivors are forced
                        // visible.
                        if (!room || !room.boxCollider || (room.boxCollider.bounds.SqrDistance(EntityManager.MainPlayerTransformPosition) > 1600.0f))
                        {
                            Destroy(corridorModules[i].gameObject);
                        }
                        else
                        {
                            room.Show();
                        }
                    }
                }

                int sceneModulesProgressOrderCount = sceneModulesProgressOrder.Count;
                for (int i = 0; i < sceneModulesProgressOrderCount; i++)
                {
                    if (!sceneModulesProgressOrder[i].isBossRoom)
                    {
                        Destroy(sceneModulesProgressOrder[i].gameObject);
                    }
                }

                // Only the first row of sceneModules is checked. Boss rooms are kept, like in the
                // progress-order list above.
                int numRooms = sceneModules[0].Length;
                for (int i = 0; i < numRooms; i++)
                {
                    if (sceneModules[0][i] && !sceneModules[0][i].isBossRoom)
                    {
                        Destroy(sceneModules[0][i].gameObject);
                    }
                }

                ChallengeRoomAirlock[] tries = FindObjectsOfType<ChallengeRoomAirlock>();
                for (int i = 0; i < tries.Length; i++)
                {
                    if (tries[i])
                    {
                        Destroy(tries[i].gameObject);
                    }
                }
                BeneathDisplayCase[] cases = FindObjectsOfType<BeneathDisplayCase>();
                for (int i = 0; i < cases.Length; i++)
                {
                    if (cases[i])
                    {
                        Destroy(cases[i].gameObject);
                    }
                }
                Weapon[] weaponsInRoom = FindObjectsOfType<Weapon>();

                for (int i = 0; i < weaponsInRoom.Length; i++)
                {
                    // Only unheld weapons flagged as shop stock are removed, so weapons the player
                    // carries survive.
                    if (weaponsInRoom[i] && !weaponsInRoom[i].held && weaponsInRoom[i].isInShop)
                    {
                        Destroy(weaponsInRoom[i].gameObject);
                    }
                }

                if (sacrificialChestInstance)
                {
                    Destroy(sacrificialChestInstance);
                }
            }

            if (Beneath.CurrentArea == 5)
            {
                // In area 5, the next pursuer is sent in once its timer exceeds 90 seconds. A null
                // entry is skipped without resetting the timer, so the following pursuer can be
                // sent on the very next frame.
                if (firPursuerIndex < firPursuers.Length)
                {
                    firPursuerTimer += Time.deltaTime;
                    if (firPursuerTimer > 90)
                    {
                        if (firPursuers[firPursuerIndex] != null)
                        {
                            firPursuerTimer = 0;
                            firPursuers[firPursuerIndex].GetComponent<EnemyGhost>().GoAndKill();
                            firPursuerIndex++;
                        }
                        else
                        {
                            firPursuerIndex++;
                        }
                    }
                }
            }
        }

        if (!GeneratingLevel)
        {
            // Clients count play time only after the host's begin-playing signal. Enemies may
            // start combat after more than 3 seconds.
            if (HasBeginPlayingFromHost || NetworkManager.IsSinglePlayerOrHost)
            {
                timePlayingLevel += Time.deltaTime;
                if (!EntityManager.EnemiesCanStartCombat && timePlayingLevel > 3)
                {
                    EntityManager.EnemiesCanStartCombat = true;
                }
            }
        }

        // Non-host clients send their class, appearance and health every frame.
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            NetPlayerManager.Instance.SendPlayerBeneathSync((ushort)CharacterManager.player.playerClass, (byte)CharacterManager.player.gender, (byte)CharacterManager.player.skinColour, CharacterManager.player.randomAppearanceIndex, CharacterManager.player.health);
        }

        if (guidingLight)
        {
            // The guiding light appears only outside boss intros, fights and kills, never in area
            // 5, and only when forced or purchased.
            guidingLight.show = !Beneath.BossKilledThisLevel && !Beneath.InBossFightIntro && !Beneath.InBossFight && Beneath.CurrentArea != 5 && (Beneath.ForceGuidingLight || Beneath.HasPurchasedGuidingLight);
        }

        if (Beneath.CurrentArea == 4 && triSkyboxInstance)
        {
            // The hue advances 0.16 per second and wraps at 1, so the skybox colour makes a full
            // cycle about every 6.25 seconds.
            triSkyboxInstance.SetColor(triSkyboxColourParam, Color.HSVToRGB((Time.time * 0.16f) % 1.0f, 1f, 0.4f));
        }
    }

    public static void GenerateNewSeeds()
    {
        // The ignore flag is set before the forced-seed check.
        ModuleLevelGenerator.IgnoreForceMasterSeed = true;

        if (Instance && !ModuleLevelGenerator.IgnoreForceMasterSeed && Instance.forceMasterSeed != 0 && Instance.forceMasterSeed != -1)
        {
            Beneath.CurrentMasterSeed = Instance.forceMasterSeed;
        }
        else
        {
            // DateTime ticks are truncated to an int for the seed. Zero and -1 are replaced with
            // 1, matching the values the forced-seed check treats as unset.
            Beneath.CurrentMasterSeed = (int)DateTime.Now.Ticks;
            if (Beneath.CurrentMasterSeed == -1 || Beneath.CurrentMasterSeed == 0)
            {
                Beneath.CurrentMasterSeed = 1;
            }
        }

        // Each new master seed must be followed by this call, so that the per-area seeds and the
        // golden-gloves placement follow the new seed.
        ModuleLevelGenerator.SetupRunRandomInfoFromMasterSeed();
    }

    /// <summary>
    /// Records the failing level seed, hides the loading screen and reloads the level. The caller
    /// must stop generating after this call, as every caller here does with yield break.
    /// </summary>
    static void GenerateFailedTryAgain(string reason)
    {
        int seed = Beneath.CurrentLevelSeed();
        FailedSeeds.Add(seed);
        Debug.Log("Level Gen Failed: " + reason + " : " + seed.ToString() + " (MASTER: " + Beneath.CurrentMasterSeed.ToString() + "), Area : Level = (" + Beneath.CurrentArea.ToString() + " : " + Beneath.CurrentLevel.ToString() + "). Attempting new seed");

        LoadingScreen.Hide();

        // Set so the reload does not reuse a forced master seed.
        IgnoreForceMasterSeed = true;
        Beneath.ReloadLevel();
    }

    static void SetupRunRandomInfoFromMasterSeed()
    {
        // The seeds are drawn in a fixed order: six areas with three levels each. The same master
        // seed therefore always gives the same 18 level seeds, and changing the loop bounds or
        // order changes every one of them.
        System.Random IslandRandom = new System.Random(Beneath.CurrentMasterSeed);
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                Beneath.CurrentAreasSeeds[i][j] = IslandRandom.Next();
            }
        }

        // Area and level come from different digits of the absolute master seed. For seed 12346,
        // 1234.6 rounds to 1235 and 1235 % 3 gives area 2, while 123.46 rounds to 123 and 123 % 3
        // gives level 0.
        ModuleLevelGenerator.GoldenGlovesArea = Mathf.RoundToInt(Mathf.Abs(Beneath.CurrentMasterSeed) / 10.0f) % 3;
        ModuleLevelGenerator.GoldenGlovesLevel = Mathf.RoundToInt(Mathf.Abs(Beneath.CurrentMasterSeed) / 100.0f) % 3;
    }

    void SendBeneathLoadForHost()
    {
        // Two-byte message: subtype 2 followed by the message type with the level packet id
        // inserted in its upper bit. It goes to the host only.
        byte[] s = new byte[2];
        s[0] = 2;
        s[1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathLoad);
        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, s, PTTRNet.MessageTypeBeneathLoad);

        Debug.Log("Sending beneath finished load from client");
    }

    /// <summary>
    /// Marks every connected remote player slot as still generating, then sends subtype 1 with the
    /// master seed to all others. The host later polls these flags through
    /// CheckIfLoadingPlayersAreStillConnected.
    /// </summary>
    void SendBeneathLoadForClients()
    {
        HaveClientsGeneratedLevel = false;
        for (int i = 0; i < NetworkManager.MaxPlayers; i++)
        {
            if (NetworkManager.Instance.connectedPlayers.Count > i)
            {
                NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
                if (player != null && !player.self && player.state == NetworkManager.NetPlayer.State.Connected)
                {
                    WaitingOnPlayersToGenerateLevel[i] = true;
                }
                else
                {
                    WaitingOnPlayersToGenerateLevel[i] = false;
                }
            }
            else
            {
                WaitingOnPlayersToGenerateLevel[i] = false;
            }
        }

        byte[] s = new byte[6];
        s[0] = 1;
        // Bytes 1 to 4 carry the master seed in the machine's BitConverter byte order, and byte 5
        // carries the tagged message type.
        Array.Copy(BitConverter.GetBytes(Beneath.CurrentMasterSeed), 0, s, 1, 4);
        s[5] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathLoad);
        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, s, PTTRNet.MessageTypeBeneathLoad);

        Debug.Log("Sending beneath load for clients");

        if (NetworkManager.IsMultiplayerAndHost)
        {
            Beneath.DoShardSync();
        }
    }

    void SendBeginPlayingToClients()
    {
        // Same two-byte layout as the client's finished message, but with subtype 3 and sent to
        // all others.
        byte[] s = new byte[2];
        s[0] = 3;
        s[1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathLoad);
        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, s, PTTRNet.MessageTypeBeneathLoad);

        Debug.Log("Sending beneath finished load from host");
    }

    /// <summary>
    /// Counts slots still flagged as generating and drops any whose player has gone, is local, or
    /// is no longer connected. HaveClientsGeneratedLevel becomes true once no flagged slot remains.
    /// Slots at or beyond connectedPlayers.Count are not counted.
    /// </summary>
    void CheckIfLoadingPlayersAreStillConnected()
    {
        int numWaiting = 0;
        for (int i = 0; i < NetworkManager.MaxPlayers; i++)
        {
            if (NetworkManager.Instance.connectedPlayers.Count > i)
            {
                if (WaitingOnPlayersToGenerateLevel[i])
                {
                    numWaiting++;

                    NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
                    if (player == null || player.self || player.state != NetworkManager.NetPlayer.State.Connected)
                    {
                        WaitingOnPlayersToGenerateLevel[i] = false;
                        numWaiting--;
                    }
                }
            }
        }
        if (numWaiting == 0)
        {
            HaveClientsGeneratedLevel = true;
        }
    }

    /// <summary>
    /// Main generation coroutine. Every random choice comes from levelRNG seeded with the level
    /// seed, so calls must keep their order: adding or moving any levelRNG draw changes every later
    /// result for the same seed.
    /// </summary>
    IEnumerator GenerateLevel()
    {
        if (!level)
        {
            yield break;
        }

        int seed = Beneath.CurrentLevelSeed();
        UnityEngine.Debug.Log("Beneath Level Seed: " + seed.ToString() + " (MASTER: " + Beneath.CurrentMasterSeed.ToString() + "), Area : Level = (" + Beneath.CurrentArea.ToString() + " : " + Beneath.CurrentLevel.ToString() + ")");
        levelRNG.SetSeed(seed);

        enemyIndex = 0;
        // The first level of area 5 starts its enemy indexing at 1 instead of 0.
        if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
        {
            enemyIndex = 1;
        }

        // Objects stay visible and portal culling is off while generating. Both are restored at
        // the end of this coroutine, including when it finishes through the transition path.
        ObjectVisibility.HideOnInit = false;
        PortalCullingManager.SkipCulling = true;

        longCorridorsCreated.Clear();

        if (Beneath.InTransition)
        {
            yield return StartCoroutine(GenerateTransition());

            if (NetworkManager.IsMultiplayerAndHost)
            {
                SendBeneathLoadForClients();

                // The host waits up to 65 seconds for clients to finish. It stops early when every
                // flagged client has finished or disconnected, and carries on regardless after the
                // timeout.
                float timeout = Time.time + 65;
                while (!HaveClientsGeneratedLevel && Time.time < timeout)
                {
                    CheckIfLoadingPlayersAreStillConnected();
                    yield return null;
                }
            }
            level.SetVolumetricFogForIsland(new Color(0,0,0,1), new Color(0, 0, 0, 1), new Color(0, 0, 0, 1));
        }
        else
        {
            if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
            {
                // The load message is sent before the boss room is built, so clients generate
                // alongside the host. The wait for them comes afterwards.
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    SendBeneathLoadForClients();
                }
                yield return StartCoroutine(GenerateFIRBossRoom());
                level.SetVolumetricFogForIsland(new Color(0.7f, 0, 0, 1), new Color(0.1f, 0, 0, 1), new Color(0.5f, 0, 0, 1));

                if (NetworkManager.IsMultiplayerAndHost)
                {
                    float timeout = Time.time + 65;
                    while (!HaveClientsGeneratedLevel && Time.time < timeout)
                    {
                        CheckIfLoadingPlayersAreStillConnected();
                        yield return null;
                    }
                }
            }
            else if (Beneath.CurrentArea == 0 || Beneath.CurrentArea == 1 || Beneath.CurrentArea == 2 || Beneath.CurrentArea == 5)
            {
                if (Beneath.CurrentArea == 2)
                {
                    if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() >= 3)
                    {
                        // This runs only once the saved progress value reaches 3 and TRI has not
                        // been visited this run. The absolute master seed's parity picks the
                        // level: for example, master -7 gives 1, so level 1 becomes the blood
                        // tendril level.
                        Beneath.LevelIsBloodTendril = (!Beneath.HasBeenToTRIThisRun && (Mathf.Abs(Beneath.CurrentMasterSeed) % 2) == Beneath.CurrentLevel);
                    }
                }

                // Areas 2 and 5, and the first level of area 0, use one room-generation cycle. All
                // other levels use two.
                int calculateCycles = ((Beneath.CurrentArea == 2 || Beneath.CurrentArea == 5) || (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0)) ? 1 : 2;
                // GenerateRooms reports failure through routineFailed, so it must be reset before
                // each call.
                routineFailed = false;
                yield return StartCoroutine(GenerateRooms(seed, calculateCycles));
                if (routineFailed)
                {
                    GenerateFailedTryAgain("Failed Generating Rooms for level Seed");
                    GenerationFailed = true;
                    yield break;
                }

                if (Beneath.CurrentArea == 5)
                {
                    var portals = FindObjectsOfType<PortalCullingPortal>();
                    firPlatformSoundPoints = new Vector3[portals.Length];
                    for (int i = 0; i < portals.Length; i++)
                    {
                        firPlatformSoundPoints[i] = portals[i].transform.position;
                        firPlatformSoundPoints[i].y = 0;
                    }
                    level.SetVolumetricFogForIsland(new Color(0.7f, 0, 0, 1), new Color(0.1f, 0, 0, 1), new Color(0.5f, 0, 0, 1));
                }
                else
                {
                    // A random hue with fixed saturation 0.63 and brightness 0.3. The alpha byte
                    // is drawn from a range starting at 51, which is about 20 percent opacity.
                    float fogHue = levelRNG.Range(0, 1f);                    
                    float fogSaturation = 0.63f;
                    float fogBrightness = 0.3f;
                    Color32 fogColour = Color.HSVToRGB(fogHue, fogSaturation, fogBrightness);
                    fogColour.a = (byte)levelRNG.Range(51, 178);
                    level.CreateVolumetricFogTexture(levelRNG, fogColour);
                }

                if (!GenerateCorridors())
                {
                    GenerateFailedTryAgain("Failed to generate corridors for level Seed");
                    yield break;
                }

                // When a necromancer boss setup exists, its exit point overrides the level exit.
                if (necromancerBossSetup)
                {
                    level.exitPosition = necromancerBossSetup.exitPosition.position;
                }

                ResolveCorridorIssues();

                // PlaceCorriderModules also signals failure through routineFailed.
                yield return StartCoroutine(PlaceCorriderModules());
                if (routineFailed)
                {
                    GenerateFailedTryAgain("Failed placing corridors modules for level Seed");
                    yield break;
                }

                // Here the host sends the load message only after rooms and corridors are placed,
                // and waits before placing challenge gates and scenery.
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    SendBeneathLoadForClients();

                    float timeout = Time.time + 65;
                    while (!HaveClientsGeneratedLevel && Time.time < timeout)
                    {
                        CheckIfLoadingPlayersAreStillConnected();
                        yield return null;
                    }
                }

                if (Beneath.CurrentArea == 0 || Beneath.CurrentArea == 1 || Beneath.CurrentArea == 2)
                {
                    yield return StartCoroutine(PlaceChallengeGates());
                }
                
                if (Beneath.CurrentArea == 5)
                {
                    yield return StartCoroutine(PlaceScenery());
                }

                if (Beneath.CurrentLevel == 0 && Beneath.CurrentArea == 1)
                {
                    PlaceAltar();
                }

                if (Beneath.CurrentArea == 2)
                {
                    // Copies the standard rooms and shuffles them with Fisher-Yates using
                    // levelRNG, so the same seed picks the same rooms.
                    Module[] modules = new Module[numStandardRooms[0]];
                    Array.Copy(sceneModules[0], modules, numStandardRooms[0]);

                    int Length = modules.Length;
                    for (int i = Length - 1; i > 0; i--)
                    {
                        int j = levelRNG.Range(0, i + 1);
                        var temp = modules[i];
                        modules[i] = modules[j];
                        modules[j] = temp;
                    }

                    int numSpawned = 0;
                    // In multiplayer no rooms are set up. Otherwise the quota is drawn between
                    // min(2, count) and min(5, count).
                    int maxToSpawn = NetworkManager.IsMultiplayer ? 0 : levelRNG.Range(Mathf.Min(2, Length), Mathf.Min(5, Length));
                    for (int i = 0; i < Length; i++)
                    {
                        if (!modules[i].isChallengeRoom)
                        {
                            var room = modules[i].GetComponent<ModuleRUIRoom>();
                            if (room)
                            {
                                if (numSpawned < maxToSpawn)
                                {
                                    room.Setup(ModuleRUIRoom.MaxMagicEnemies);
                                    numSpawned++;
                                }
                                else
                                {
                                    // Only the ModuleRUIRoom component is destroyed here, not the
                                    // room object. This happens for rooms over the quota and for
                                    // challenge rooms.
                                    Destroy(room);
                                }
                            }
                        }
                        else
                        {
                            var room = modules[i].GetComponent<ModuleRUIRoom>();
                            if (room)
                            {
                                Destroy(room);
                            }
                        }
                    }
                }
            }
            else if (Beneath.CurrentArea == 3)
            {
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    SendBeneathLoadForClients();
                }
                yield return StartCoroutine(GenerateISLRooms());

                if (islBossSetup)
                {
                    level.exitPosition = islBossSetup.exitPosition.position;
                }

                level.SetVolumetricFogForIsland(new Color(0.7830188f, 0, 0.6116621f), new Color(0.342f, 0.1604769f, 0.2025692f), new Color(0.608f, 0.310909f, 0.3834546f));
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    float timeout = Time.time + 65;
                    while (!HaveClientsGeneratedLevel && Time.time < timeout)
                    {
                        CheckIfLoadingPlayersAreStillConnected();
                        yield return null;
                    }
                }
            }
            else if (Beneath.CurrentArea == 4)
            {
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    SendBeneathLoadForClients();
                }
                yield return StartCoroutine(GenerateTRIRooms());

                if (tricksterBossSetup)
                {
                    level.exitPosition = tricksterBossSetup.exitPosition.position;
                }
                level.SetNoVolumetricFog();
                level.EnableMatrixEffect();

                if (NetworkManager.IsMultiplayerAndHost)
                {
                    float timeout = Time.time + 65;
                    while (!HaveClientsGeneratedLevel && Time.time < timeout)
                    {
                        CheckIfLoadingPlayersAreStillConnected();
                        yield return null;
                    }
                }
            }

            if (Beneath.CurrentArea != 5)
            {
                // The first level of area 2 has a pursuer if death has not yet been captured. Area
                // 4 and blood tendril levels always have one. Any other level, outside area 5, has
                // about a one-in-three chance from levelRNG.
                Beneath.LevelHasPursuer = ((Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 0) && !Beneath.progression.GetValue(Beneath.SavedValues.DeathCaptured).GetBool())
                    || Beneath.CurrentArea == 4
                    || Beneath.LevelIsBloodTendril
                    || levelRNG.Value < 0.333334f;
            }
        }

        int numCorridorModules = corridorModules.Count;
        // Waits until no corridor module is still creating decoration.
        while (true)
        {
            bool shouldBreak = true;
            for (int i = 0; i < numCorridorModules; i++)
            {
                if (corridorModules[i].creatingDecoration)
                {
                    shouldBreak = false;
                    break;
                }
            }
            if (shouldBreak)
            {
                break;
            }
            yield return null;
        }
        // Pushes pending transform changes to the physics scene, so vending machine placement sees
        // colliders where the generated modules now are.
        Physics.SyncTransforms();
        ResolveVendingMachines();
        yield return null;

        SetupPathfindingValues();

        if (Beneath.CurrentArea == 2)
        {
            if (Beneath.LevelIsBloodTendril)
            {
                BeneathIvy[] ivy = FindObjectsOfType<BeneathIvy>();
                for (int i = 0; i < ivy.Length; i++)
                {
                    if (ivy[i])
                    {
                        ivy[i].GetComponent<Renderer>().sharedMaterials = tendrilMaterials;
                    }
                }
            }
            else
            {
                var onlyInBloodTendril = FindObjectsOfType<OnlyInBloodTendrilLevel>();
                for (int i = 0; i < onlyInBloodTendril.Length; i++)
                {
                    onlyInBloodTendril[i].gameObject.SetActive(false);
                }
            }

            Pathfinding.RecastGraph recastGraph = (Pathfinding.RecastGraph)AstarPath.active.graphs[0];
            Vector3 origin = recastGraph.forcedBounds.min;
            // Rooms marked for forced navmesh inclusion are recorded with their size scaled into
            // recast cell units, while the centre is left in world units. For example, size (20,
            // 6, 20) with cell size 0.5 and cell height 0.2 becomes (40, 30, 40).
            float invCs = 1.0f / recastGraph.cellSize;
            float invCh = 1.0f / recastGraph.cellHeight;
            Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(invCs, invCh, invCs));
            int sceneModulesProgressOrderCount = sceneModulesProgressOrder.Count;
            for (int i = 0; i < sceneModulesProgressOrderCount; i++)
            {
                if (sceneModulesProgressOrder[i].forceNavmeshInclude)
                {
                    Bounds roomBounds = sceneModulesProgressOrder[i].GetComponent<BoxCollider>().bounds;
                    Vector3 roomCenter = roomBounds.center;
                    roomBounds = new Bounds(roomCenter, matrix.MultiplyPoint3x4(roomBounds.size));
                    NavmeshInclusiveBounds.Add(roomBounds);
                }
            }
        }

        ModuleNavmeshData[] moduleNavmeshDatas = FindObjectsOfType<ModuleNavmeshData>();
        int moduleNavmeshDatasLength = moduleNavmeshDatas.Length;
        for (int i = 0; i < moduleNavmeshDatasLength; i++)
        {
            // Navmesh source objects are put on the default layer while the graph is generated,
            // then moved to the static default layer afterwards.
            LayerManager.SetLayerRecursively(moduleNavmeshDatas[i].transform, LayerManager.DefaultLayer);
        }


        // Transitions skip building the pathfinding graph.
        if (!Beneath.InTransition)
        {
            yield return StartCoroutine(GeneratePathfindingGraph());
        }

        for (int i = 0; i < moduleNavmeshDatasLength; i++)
        {
            LayerManager.SetLayerRecursively(moduleNavmeshDatas[i].transform, LayerManager.StaticDefaultLayer);
        }


        {
            int sceneModulesProgressOrderCount = sceneModulesProgressOrder.Count;
            for (int i = 0; i < sceneModulesProgressOrderCount; i++)
            {
                // All post-navmesh object coroutines start together. The two loops below then poll
                // until rooms, and after them corridors, report they are finished.
                StartCoroutine(sceneModulesProgressOrder[i].CreatePostNavmeshObject());
            }
            for (int i = 0; i < numCorridorModules; i++)
            {
                StartCoroutine(corridorModules[i].CreatePostNavmeshObject());
            }

            while (true)
            {
                bool shouldBreak = true;
                for (int i = 0; i < sceneModulesProgressOrderCount; i++)
                {
                    if (sceneModulesProgressOrder[i].creatingPostNavmeshObject)
                    {
                        shouldBreak = false;
                        break;
                    }
                }
                if (shouldBreak)
                {
                    break;
                }
                yield return null;
            }

            while (true)
            {
                bool shouldBreak = true;
                for (int i = 0; i < numCorridorModules; i++)
                {
                    if (corridorModules[i].creatingPostNavmeshObject)
                    {
                        shouldBreak = false;
                        break;
                    }
                }
                if (shouldBreak)
                {
                    break;
                }
                yield return null;
            }
        }

        if (Beneath.CurrentArea == 5 && !Beneath.InTransition && Beneath.CurrentLevel == 0)
        {
            // In the first level of area 5 the start position is moved onto the nearest walkable
            // point of the new navmesh.
            level.startPosition = GetNearestWalkablePoint(level.startPosition);
        }

        RenderReflectionProbes();
        RenderShadowMaps();

        // The test exit is placed on every level except the first level of area 4.
        if (Beneath.CurrentArea != 4 || Beneath.CurrentLevel > 0)
        {
            yield return StartCoroutine(PlaceTestExit());
        }

        PortalCullingManager.SkipCulling = false;

        if (compass)
        {
            compass.levelExit = level.exitPosition;
            compass.levelShop = level.shopPosition;

            int numSpecial = specialModules.Count;
            compass.numChallenges = 0;
            // At most four challenge rooms are recorded for the compass. A captive room supplies
            // the apostate position through its minion, which must exist.
            for (int i = 0; i < numSpecial; i++)
            {
                if (specialModules[i].isChallengeRoom && compass.numChallenges < 4)
                {
                    compass.challenges[compass.numChallenges] = specialModules[i].transform.position + Vector3.up;
                    compass.challengeRooms[compass.numChallenges] = specialModules[i].GetComponent<ChallengeRoom>();
                    compass.numChallenges++;
                }
                else if (specialModules[i].isCaptiveRoom)
                {
                    compass.hasApostate = true;
                    CaptiveRoom room = specialModules[i].GetComponent<CaptiveRoom>();
                    compass.apostatePosition = room.minion.transform.position;
                    compass.captiveRoom = room;
                }
            }
            compass.pursuerTransform = pursuer.transform;
            compass.playerCamera = CharacterManager.player.mainCamera.transform;
            compass.fpCamera = CharacterManager.player.mainCamera;
            compass.SetupIconElements();
        }

        // Areas 0, 1 and 2 outside transitions show every visibility-controlled object. Areas 3, 4
        // and 5 and transitions instead disable both visibility and portal-room components.
        if (Beneath.CurrentArea != 3 && Beneath.CurrentArea != 5 && Beneath.CurrentArea != 4 && !Beneath.InTransition)
        {
            var visiblitylocks = FindObjectsOfType<ObjectVisibility>();
            for (int i = 0; i < visiblitylocks.Length; i++)
            {
                visiblitylocks[i].Show(false);
            }
        }
        else
        {
            var visibilities = FindObjectsOfType<ObjectVisibility>();
            for (int i = 0; i < visibilities.Length; i++)
            {
                visibilities[i].enabled = false;
            }
            var portalRooms = FindObjectsOfType<PortalCullingRoom>();
            for (int i = 0; i < portalRooms.Length; i++)
            {
                portalRooms[i].enabled = false;
            }
        }

        ObjectVisibility.HideOnInit = true;
    }
}
