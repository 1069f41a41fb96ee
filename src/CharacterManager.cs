/*
 * Keeps the static roster of enemies and decides whom they fight. NewLevel and AddEnemy fill the
 * enemies list and the short-keyed enemiesMap, RemoveEnemy trims them, and EndLevel or NewLevel
 * wipe them. On the single-player game or the host, targeting runs through SetEnemyTarget,
 * FindTargetForEnemy, TargetRandomPlayer and ChangeToTargetPlayerIfLowCount, which keep the
 * per-player attacker lists and NumEnemiesAfterAllPlayers in step with each enemy's Target. Update
 * ages faction relations and chaos time each frame and, in scenarios, pushes idle enemies onto
 * players. The rest frames and parses enemy network messages, including batched movement packets
 * with per-group acks, and records dead enemies for resurrection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterManager
{
    /// <summary>
    /// Reads as true when either the stored flag or the cheat flag is on. The setter only writes
    /// the stored flag, so assigning false leaves the property true while the cheat is active. The
    /// targeting methods below test this before sending an enemy at a player.
    /// </summary>
    public static bool EnemiesIgnorePlayer
    {
        get
        {
            return _EnemiesIgnorePlayer || CheatsManager.EnemiesIgnorePlayer;
        }
        set
        {
            _EnemiesIgnorePlayer = value;
        }
    }

    /// <summary>
    /// Plain wrapper over the stored flag with no cheat override. When true, FindNearbyEnemyTarget
    /// and RandomEnemyTarget stop filtering candidates by faction, so an enemy may pick a target of
    /// its own faction.
    /// </summary>
    public static bool EnemiesIgnoreFaction
    {
        get
        {
            return CharacterManager._EnemiesIgnoreFaction;
        }
        set
        {
            CharacterManager._EnemiesIgnoreFaction = value;
        }
    }

    /// <summary>
    /// Same shape as EnemiesIgnorePlayer: the cheat flag is ORed in on read. NewLevel assigns it
    /// from the game mode, so it starts true in arena, endless arena, sandbox and in Beneath
    /// outside area 4.
    /// </summary>
    public static bool EnemiesKillEachother
    {
        get
        {
            return _EnemiesKillEachother || CheatsManager.EnemiesKillEachother;
        }
        set
        {
            _EnemiesKillEachother = value;
        }
    }

    /// <summary>
    /// Falls back to 0 when no LevelProgression instance exists. The test uses Unity's object
    /// truthiness, so a destroyed instance also yields 0.
    /// </summary>
    public static int EnemiesRemaining
    {
        get
        {
            if (LevelProgression.Instance)
                return LevelProgression.EnemiesRemaining;
            else
                return 0;
        }
    }
    /// <summary>
    /// The count lives in a SecureInt rather than a plain int; NewLevel resets it through this
    /// setter.
    /// </summary>
    public static int EnemiesKilled
    {
        get
        {
            return SEnemiesKilled.GetValue();

        }
        set
        {
            SEnemiesKilled.SetValue(value);
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers add and remove in place. The local player's
    /// ID, and every ID in single player, maps to enemiesAfterPlayer. Any other ID gets a list of
    /// capacity 10, created on first request and stored in NetEnemiesAfterPlayer, so later calls
    /// with the same ID return that same instance.
    /// </summary>
    public static List<Enemy> GetEnemiesAfterPlayer(ulong playerID)
    {
        if (NetworkManager.IsSinglePlayer || playerID == NetworkManager.PlayerID)
        {
            return enemiesAfterPlayer;
        }
        else
        {
            List<Enemy> l = null;
            if (!NetEnemiesAfterPlayer.TryGetValue(playerID, out l))
            {
                l = new List<Enemy>(10);
                NetEnemiesAfterPlayer[playerID] = l;
            }
            return l;
        }
    }

    /// <summary>
    /// Single player defers to GameManager.IsDead. In multiplayer the local entry asks the main
    /// player and a remote entry asks its model. An ID with no NetPlayer counts as dead, so
    /// targeting code treats unknown or departed players as unavailable.
    /// </summary>
    public static bool IsPlayerDead(ulong playerID)
    {
        if (NetworkManager.IsSinglePlayer)
        {
            return GameManager.IsDead;
        }

        NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.GetNetPlayer(playerID);
        if (netPlayer != null)
        {
            if (netPlayer.self)
            {
                return EntityManager.MainPlayer.IsDead();
            }
            else
            {
                return netPlayer.netPlayerModel.IsDead();
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Single player returns the player field, which EndLevel and NewLevel set to null. In
    /// multiplayer a random living player's target is used, or null when nobody is alive.
    /// </summary>
    public static IEnemyTarget GetRandomPlayerTarget()
    {
        if (NetworkManager.IsSinglePlayer)
        {
            return player;
        }
        else
        {
            NetworkManager.NetPlayer p = NetworkManager.Instance.GetRandomLivingPlayer();
            if (p != null)
            {
                return p.GetEnemyTarget();
            }
        }
        return null;
    }

    /// <summary>
    /// Same pattern as GetRandomPlayerTarget, but the multiplayer choice is the living player
    /// nearest the given point. Single player ignores position entirely.
    /// </summary>
    public static IEnemyTarget GetClosestPlayer(Vector3 position)
    {
        if (NetworkManager.IsSinglePlayer)
        {
            return player;
        }
        else
        {
            NetworkManager.NetPlayer p = NetworkManager.Instance.GetLivingPlayerClosestToPoint(position);
            if (p != null)
            {
                return p.GetEnemyTarget();
            }
        }
        return null;
    }

    /// <summary>
    /// As GetClosestPlayer, but the multiplayer choice skips players the network manager reports as
    /// in a shop. Single player still returns the local player regardless.
    /// </summary>
    public static IEnemyTarget GetClosestPlayerNotInShop(Vector3 position)
    {
        if (NetworkManager.IsSinglePlayer)
        {
            return player;
        }
        else
        {
            NetworkManager.NetPlayer p = NetworkManager.Instance.GetLivingNonShopPlayerClosestToPoint(position);
            if (p != null)
            {
                return p.GetEnemyTarget();
            }
        }
        return null;
    }

    /// <summary>
    /// Clearing an enemy's Target is treated as taking it out of enemiesAfterPlayer. After each
    /// clear, the index and the cached count both step back, so the entry that slides into slot i
    /// is visited next. Entries that fail Unity's truthiness test are stepped over and stay in the
    /// list.
    /// </summary>
    public static void StopEnemiesTargetingPlayer()
    {
        if (enemiesAfterPlayer != null)
        {
            int afterPlayerCount = enemiesAfterPlayer.Count;
            int i = 0;
            while (i < afterPlayerCount)
            {
                if (enemiesAfterPlayer[i])
                {
                    enemiesAfterPlayer[i].Target = null;
                    i--;
                    afterPlayerCount--;
                }
                i++;
            }
        }
    }

    /// <summary>
    /// radiusSqr must already be squared, and the test is strict. For a radius of 3 pass 9; an
    /// enemy exactly 3 units away is then out of range.
    /// </summary>
    public static bool IsEnemyInRange(Enemy enemy, Vector3 position, float radiusSqr)
    {
        return PrideTor.DistanceSqr(enemy.GetTargetPosition(), position) < radiusSqr;
    }

    /// <summary>
    /// Drops every per-level collection and the player reference. Counters, faction relations,
    /// chaos time and the per-player lists in NetEnemiesAfterPlayer are left as they are; NewLevel
    /// does the full reset.
    /// </summary>
    public static void EndLevel()
    {
        enemies.Clear();
        voxelColliderProxies.Clear();
        VoxelColliderProxiesCount = 0;

        enemiesAfterPlayer.Clear();
        enemiesMap.Clear();

        player = null;
        enemiesOnFire.Clear();
        enemiesStunned.Clear();
        enemiesPoisoned.Clear();
        giantMages.Clear();
        DeadEnemies.Clear();
    }
    /// <summary>
    /// Clears the registries and resets kill count, relations, chaos and the move-packet counters.
    /// It then registers the Level object's enemies with indices 0, 1, 2 and so on. AddEnemy
    /// continues numbering from totalEnemiesAdded, so this must run before anything spawns into the
    /// level.
    /// </summary>
    public static void NewLevel()
    {
        enemies.Clear();

        voxelColliderProxies.Clear();
        VoxelColliderProxiesCount = 0;

        enemiesAfterPlayer.Clear();
        enemiesMap.Clear();

        player = null;
        enemiesOnFire.Clear();
        enemiesStunned.Clear();
        enemiesPoisoned.Clear();
        giantMages.Clear();
        DeadEnemies.Clear();

        // Friendliness is re-enabled each level. FindTargetForEnemy and
        // CheckIfAllEnemiesAreFriendly may switch it off again, after which Update makes every
        // friendly faction angry.
        EnemiesKilled = 0;
        AllowFriendly = true;
        ChaosTimeRemaining = 0f;
        EnemiesIgnorePlayer = false;
        EnemiesIgnoreFaction = false;
        // Evaluated once here, so the mode-based value holds for the whole level unless something
        // assigns the property later.
        EnemiesKillEachother = GameManager.IsArena || GameManager.IsEndlessArena || (GameManager.IsBeneath && Beneath.CurrentArea != 4) || GameManager.IsSandbox;
        EnemyManager.RequiresRelationIconUpdate = true;
        VoxelElement.VoxelElementsDissolving.Clear();
        // The host's send counter starts at 1 while the client's last received index starts at 0,
        // so the first packet passes the >= check in EnemyMoveNetworkPacket. The loop bound 8
        // equals MaxEnemyMoveUpdateGroups, the length of EnemyUpdatePacketIndexClientsAllHave.
        CharacterManager.EnemyUpdatePacketIndex = 1U;
        CharacterManager.EnemyUpdatePacketGroupCurrent = 0;
        CharacterManager.LastReceivedEnemyMovePacketIndex = 0U;
        for (int i = 0; i < 8; i++)
        {
            CharacterManager.EnemyUpdatePacketIndexClientsAllHave[i] = 0U;
        }
        // Only the host tracks what each remote player has acknowledged. The local entry is
        // skipped, matching ClientAckEnemyMovePacket, which ignores self when taking the minimum.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            for (int j = 0; j < NetworkManager.Instance.numPlayers; j++)
            {
                NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[j];
                if (!netPlayer.self)
                {
                    netPlayer.lastReceivedEnemyMovePacket = 0U;
                }
            }
        }


        // Music population is set back to 1 only when the sound manager reports its setup is done.
        if (JALVIRIOSoundManager.HasSetupFMOD())
        {
            PTTRMusicManager.SetPopulation(1f);
        }

        DeadEnemies.Clear();

        CharacterManager.ResetPlayerRelations();

        // The == null test uses Unity's overloaded comparison, so destroyed enemies are removed as
        // well as true nulls. Stepping k back after RemoveAt revisits the slot the next entry
        // shifted into.
        for (int k = 0; k < enemies.Count; k++)
        {
            if (enemies[k] == null)
            {
                enemies.RemoveAt(k);
                k--;
            }
        }
        for (int l = 0; l < enemiesAfterPlayer.Count; l++)
        {
            if (enemiesAfterPlayer[l] == null)
            {
                enemiesAfterPlayer.RemoveAt(l);
                l--;
            }
        }

        // NetEnemiesAfterPlayer is never cleared here, so each remote player's list keeps its live
        // entries into the new level and only loses destroyed ones.
        foreach (var keyAndValue in NetEnemiesAfterPlayer)
        {
            List<Enemy> value = keyAndValue.Value;
            if (value != null)
            {
                for (int m = 0; m < value.Count; m++)
                {
                    if (value[m] == null)
                    {
                        value.RemoveAt(m);
                        m--;
                    }
                }
            }
        }
        // The running total is zeroed even though entries may survive in NetEnemiesAfterPlayer.
        // From here on it only reflects additions and removals made after this point.
        CharacterManager.NumEnemiesAfterAllPlayers = 0;
        for (int n = 0; n < enemiesOnFire.Count; n++)
        {
            if (enemiesOnFire[n] == null)
            {
                enemiesOnFire.RemoveAt(n);
                n--;
            }
        }
        for (int poisonedIndex = 0; poisonedIndex < enemiesPoisoned.Count; poisonedIndex++)
        {
            if (enemiesPoisoned[poisonedIndex] == null)
            {
                enemiesPoisoned.RemoveAt(poisonedIndex);
                poisonedIndex--;
            }
        }
        for (int stunnedIndex = 0; stunnedIndex < enemiesStunned.Count; stunnedIndex++)
        {
            if (enemiesStunned[stunnedIndex] == null)
            {
                enemiesStunned.RemoveAt(stunnedIndex);
                stunnedIndex--;
            }
        }
        giantMages.Clear();

        // Indices restart at 0 for each level. Each valid enemy from the Level takes the next
        // value, so three entries get 0, 1 and 2 and totalEnemiesAdded ends at 3.
        totalEnemiesAdded = 0;

        // FindObjectOfType returns an active Level in the scene, or null if there is none; in that
        // case no enemies are pre-registered.
        var level = UnityEngine.Object.FindObjectOfType<Level>();
        if (level != null
            && level.enemies != null
            && level.enemies.Length > 0
            )
        {
            int levelEnemyCount = level.enemies.Length;
            int i = 0;
            while (i < levelEnemyCount)
            {
                if (level.enemies[i])
                {
                    enemies.Add(level.enemies[i]);

                    short index = CharacterManager.totalEnemiesAdded++;
                    level.enemies[i].enemyIndex = index;
                    enemiesMap[index] = level.enemies[i];
                }
                else
                {
                    // A missing entry is logged and skipped without consuming an index, so the
                    // indices of later enemies stay consecutive.
                    Debug.LogError("Null Enemy in the Level's enemy list at index " + i);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// All 27 factions start Angry with no pending uneasy state, then the reserved faction 26 is
    /// made Friendly. The host pushes the result to clients; on single player and clients only the
    /// local arrays change.
    /// </summary>
    public static void ResetPlayerRelations()
    {
        for (int i = 0; i < MaxFactions; i++)
        {
            FactionRelations[i] = Enemy.PlayerRelation.Angry;
            FactionUneasyTime[i] = 0f;
            FactionUneasyHits[i] = 0;
        }
        FactionRelations[SpecialFriendlyFaction] = Enemy.PlayerRelation.Friendly;
        if (NetworkManager.IsMultiplayerAndHost)
        {
            NetObjectManager.Instance.SyncFactionRelations();
        }
    }

    /// <summary>
    /// Host or single player only. On the first hit, the faction becomes FriendlyUnsure, the 8
    /// second timer starts and hits becomes 1. A second hit before Update runs the timer out turns
    /// it Angry and clears both timer and hits. If the timer runs out first, Update returns the
    /// faction to Friendly with hits at 0.
    /// </summary>
    public static void HitFriendly(int faction)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            FactionUneasyTime[faction] = FriendlyUneasyTime;
            FactionRelations[faction] = Enemy.PlayerRelation.FriendlyUnsure;
            FactionUneasyHits[faction]++;
            // Compares against the literal 2, the same value as FriendlyHitsBeforeAngry.
            if (FactionUneasyHits[faction] >= 2f)
            {
                FactionUneasyTime[faction] = 0f;
                FactionRelations[faction] = Enemy.PlayerRelation.Angry;
                FactionUneasyHits[faction] = 0;
            }
            NetObjectManager.Instance.SyncFactionRelations();
            EnemyManager.RequiresRelationIconUpdate = true;
        }
    }

    /// <summary>
    /// Picks the closest living giant mage of the same faction that can take a shield, measured on
    /// the ground plane. 900 is 30 squared, so candidates beyond 30 units horizontally are ignored,
    /// as are those more than 5 units above or below. Example: a mage offset 20 on X and 20 on Z
    /// gives 800 and qualifies. The strict comparison keeps the earlier mage on a tie, and the
    /// result is null when none fits.
    /// </summary>
    public static MinionShieldable GetNearbyGiantMageToShield(Vector3 position, int faction)
    {
        MinionShieldable result = null;
        float closestDistanceSqr = 900f;
        int i = 0;
        int count = giantMages.Count;
        while (i < count)
        {
            MinionShieldable minionShieldable = CharacterManager.giantMages[i];
            if (
                minionShieldable != null
                && minionShieldable.GetEnemyObject().faction == faction
                && !minionShieldable.IsDead()
                && minionShieldable.CanBeShielded()
                )
            {
                Vector3 targetPosition = minionShieldable.GetTargetPosition();
                if (
                    Mathf.Abs(targetPosition.y - position.y) < 5f
                    )
                {
                    float distanceSqr = PrideTor.DistanceXZSqr(targetPosition, position);
                    if (distanceSqr < closestDistanceSqr)
                    {
                        closestDistanceSqr = distanceSqr;
                        result = minionShieldable;
                    }
                }
            }
            i++;
        }
        return result;
    }

    /// <summary>
    /// Same search as GetNearbyGiantMageToShield, but instead of accepting a shield a candidate
    /// must expose an interceptor target set with fewer than 16 occupiers. InterceptorTargets is
    /// called twice: once for the existence test and once for the count.
    /// </summary>
    public static MinionShieldable GetNearbyGiantMageForInterceptor(Vector3 position, int faction)
    {
        MinionShieldable result = null;
        float closestDistanceSqr = 900f;
        int i = 0;
        int count = giantMages.Count;
        while (i < count)
        {
            MinionShieldable minionShieldable = CharacterManager.giantMages[i];
            if (
                minionShieldable != null
                && minionShieldable.GetEnemyObject().faction == faction
                && !minionShieldable.IsDead()
                && minionShieldable.InterceptorTargets()
                && minionShieldable.InterceptorTargets().numOccupiers < 16
                )
            {
                Vector3 targetPosition = minionShieldable.GetTargetPosition();
                if (
                    Mathf.Abs(targetPosition.y - position.y) < 5f
                    )
                {
                    float distanceSqr = PrideTor.DistanceXZSqr(targetPosition, position);
                    if (distanceSqr < closestDistanceSqr)
                    {
                        closestDistanceSqr = distanceSqr;
                        result = minionShieldable;
                    }
                }
            }
            i++;
        }
        return result;
    }

    /// <summary>
    /// Every death is recorded so ResurrectEnemies can respawn it later. In Beneath, on the host or
    /// single player, when any player holds the Recruitment item, a death has a 5 percent chance to
    /// bring the enemy back one second later in the special friendly faction with a random facing.
    /// Bosses, tentacles, shard lords, gremlins and golden gloves are excluded. The record stays in
    /// DeadEnemies even when recruited.
    /// </summary>
    public static void AddDeadEnemy(int enemyIndex, Vector3 position, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance appearance, Enemy.Type type, int randomSeed)
    {
        DeadEnemies.Add(new EnemyData(enemyIndex, position, enemySettings, appearance, type, randomSeed));

        if (
            (GameManager.IsBeneath && NetworkManager.IsSinglePlayerOrHost && DoesAnyPlayerHaveItem(Beneath.Item.Recruitment))
            && UnityEngine.Random.value < 0.05f
            && type != Enemy.Type.BossNecromancer
            && type != Enemy.Type.BossNecromancerNoHelmet
            && type != Enemy.Type.TentacleMelee
            && type != Enemy.Type.TentacleRanged
            && type != Enemy.Type.BossTrickster
            && type != Enemy.Type.BossTheEnd
            && type != Enemy.Type.ShardLordCrystalCrab
            && type != Enemy.Type.ShardLordGiantMage
            && type != Enemy.Type.ShardLordHuman
            && type != Enemy.Type.ShardLordMinion
            && type != Enemy.Type.ShardLordStatue
            && type != Enemy.Type.ShardLordTeleporter
            && type != Enemy.Type.ShardLordTeleporterFake
            && type != Enemy.Type.Gremlin
            && type != Enemy.Type.GoldenGloves
            )
        {

            EntityManager.SpawnEnemyDelayed(
                    1f,
                    true,
                    position,
                    Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                    enemySettings,
                    appearance,
                    new Enemy.AdditionalSpawnInfo(SpecialFriendlyFaction),
                    -1,
                    -1,
                    type,
                    -1,
                    randomSeed
                    );
        }
    }


    /// <summary>
    /// Host or single player only. Walks DeadEnemies from the end so that RemoveAt(i) never shifts
    /// an entry not yet visited. Records closer than range are resurrected, skipping shard lord
    /// types and gremlins, until maxEnemies have been taken. The scratch arrays hold 32 entries, so
    /// maxEnemies must be 32 or less. With a necromancerBoss, any shortfall is topped up with fresh
    /// random spawns.
    /// </summary>
    public static void ResurrectEnemies(float delaySpawn, Vector3 position, float range, int maxEnemies, short faction = SpecialFriendlyFaction, NecromancerBossSetup necromancerBoss = null)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            bool isNecromancerBoss = (necromancerBoss != null);
            // Comparing squared distances avoids a square root: a range of 10 accepts records
            // under 100 squared units away.
            float rangeSqr = range * range;
            int numResurrected = 0;
            for (int i = DeadEnemies.Count - 1; i >= 0; i--)
            {
                if (
                    PrideTor.DistanceSqr(DeadEnemies[i].position, position) < rangeSqr
                    )
                {
                    var enemyData = DeadEnemies[i];
                    if (
                        enemyData.type != Enemy.Type.ShardLordCrystalCrab
                        && enemyData.type != Enemy.Type.ShardLordGiantMage
                        && enemyData.type != Enemy.Type.ShardLordHuman
                        && enemyData.type != Enemy.Type.ShardLordMinion
                        && enemyData.type != Enemy.Type.ShardLordStatue
                        && enemyData.type != Enemy.Type.ShardLordTeleporter
                        && enemyData.type != Enemy.Type.ShardLordTeleporterFake
                        && enemyData.type != Enemy.Type.ShardLordTentacleMutant
                        && enemyData.type != Enemy.Type.Gremlin
                        )
                    {
                        resurrectedEnemyDatas[numResurrected] = i;
                        resurrectedEnemyIndices[numResurrected] = enemyData.enemyIndex;
                        if (!isNecromancerBoss)
                        {
                            // Without a boss, the original enemyIndex is passed back, which lets
                            // AddEnemy reuse it when no live enemy holds it. The boss branches
                            // omit it, so those spawns get new indices.
                            EntityManager.SpawnEnemyDelayed(
                                delaySpawn,
                                true,
                                enemyData.position,
                                Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                                enemyData.enemySettings,
                                enemyData.enemyAppearance,
                                new Enemy.AdditionalSpawnInfo(faction),
                                -1,
                                -1,
                                enemyData.type,
                                -1,
                                enemyData.randomSeed,
                                (short)enemyData.enemyIndex
                                );
                        }
                        else if (enemyData.type == Enemy.Type.BeneathHuman)
                        {

                            // Under a boss, revived BeneathHuman records are armed with a random
                            // weapon from the boss's list. Other types keep the default -1 weapon
                            // argument.
                            short weaponTypeID = necromancerBoss.weaponsForSpawns[UnityEngine.Random.Range(0, necromancerBoss.weaponsForSpawns.Length)].weaponInfo.weaponTypeID;
                            EntityManager.SpawnEnemyDelayed(
                                delaySpawn,
                                true,
                                enemyData.position,
                                Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                                enemyData.enemySettings,
                                enemyData.enemyAppearance,
                                new Enemy.AdditionalSpawnInfo(faction),
                                weaponTypeID,
                                -1,
                                enemyData.type,
                                -1,
                                enemyData.randomSeed
                                );
                        }
                        else
                        {
                            EntityManager.SpawnEnemyDelayed(
                                delaySpawn,
                                true,
                                enemyData.position,
                                Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                                enemyData.enemySettings,
                                enemyData.enemyAppearance,
                                new Enemy.AdditionalSpawnInfo(faction),
                                -1,
                                -1,
                                enemyData.type,
                                -1,
                                enemyData.randomSeed
                                );
                        }


                        DeadEnemies.RemoveAt(i);
                        numResurrected++;
                        if (numResurrected >= maxEnemies)
                        {
                            break;
                        }
                    }
                }
            }

            // Only the first numResurrected entries of the indices array belong to this call;
            // values beyond that are left over from earlier calls.
            EntityManager.DestroyVoxelElementsWithEnemyIndex(resurrectedEnemyIndices, numResurrected);

            if (isNecromancerBoss)
            {
                // Example: maxEnemies 6 with 4 corpses in range spawns 2 extra enemies at random
                // points within range of position on X and Z, keeping position.y.
                if (numResurrected < maxEnemies)
                {
                    for (int j = numResurrected; j < maxEnemies; j++)
                    {
                        Vector3 randomPos = position;
                        Vector2 randomInsideUnitCircle = UnityEngine.Random.insideUnitCircle * range;
                        randomPos.x += randomInsideUnitCircle.x;
                        randomPos.z += randomInsideUnitCircle.y;

                        // Even odds between a human and a monster entry. An entry with no settings
                        // spawns with null settings, one with no appearance options uses None, and
                        // the first listed type of the entry is used.
                        if (
                            UnityEngine.Random.value < 0.5f
                            )
                        {
                            //Human
                            BeneathEnemyInfo enemyInfo = necromancerBoss.spawnableHumans[UnityEngine.Random.Range(0, necromancerBoss.spawnableHumans.Length)];
                            EnemySettings es = enemyInfo.enemySettings.Length == 0 ? null : enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)];
                            EnemyAppearance.EnumEnemyAppearance app = enemyInfo.enemyAppearanceOptions.Length == 0 ? EnemyAppearance.EnumEnemyAppearance.None: enemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfo.enemyAppearanceOptions.Length)];

                            short weaponTypeID = necromancerBoss.weaponsForSpawns[UnityEngine.Random.Range(0, necromancerBoss.weaponsForSpawns.Length)].weaponInfo.weaponTypeID;
                            EntityManager.SpawnEnemyDelayed(
                                delaySpawn,
                                true,
                                randomPos,
                                Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                                es,
                                app,
                                new Enemy.AdditionalSpawnInfo(faction),
                                weaponTypeID,
                                -1,
                                enemyInfo.enemyType[0],
                                -1
                                );
                        }
                        else
                        {
                            //Monster
                            BeneathEnemyInfo enemyInfo = necromancerBoss.spawnableMonsters[UnityEngine.Random.Range(0, necromancerBoss.spawnableMonsters.Length)];
                            EnemySettings es = enemyInfo.enemySettings.Length == 0 ? null : enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)];
                            EnemyAppearance.EnumEnemyAppearance app = enemyInfo.enemyAppearanceOptions.Length == 0 ? EnemyAppearance.EnumEnemyAppearance.None : enemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfo.enemyAppearanceOptions.Length)];

                            EntityManager.SpawnEnemyDelayed(
                                delaySpawn,
                                true,
                                randomPos,
                                Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f),
                                es,
                                app,
                                new Enemy.AdditionalSpawnInfo(faction),
                                -1,
                                -1,
                                enemyInfo.enemyType[0],
                                -1
                                );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs each frame. While AllowFriendly is false, any Friendly or FriendlyUnsure faction
    /// becomes Angry. Otherwise a FriendlyUnsure faction counts down its uneasy time and reverts to
    /// Friendly, with hits cleared, once the time drops below zero. Relations are synced and icons
    /// flagged at most once per frame, and only if something changed.
    /// </summary>
    public static void Update()
    {
        bool relationsChanged = false;
        float deltaTime = UnityEngine.Time.deltaTime;
        for (int i = 0; i < CharacterManager.MaxFactions; i++)
        {
            if (!CharacterManager.AllowFriendly)
            {
                if (CharacterManager.FactionRelations[i] == Enemy.PlayerRelation.Friendly || CharacterManager.FactionRelations[i] == Enemy.PlayerRelation.FriendlyUnsure)
                {
                    CharacterManager.FactionUneasyTime[i] = 0f;
                    CharacterManager.FactionRelations[i] = Enemy.PlayerRelation.Angry;
                    CharacterManager.FactionUneasyHits[i] = 0;
                    relationsChanged = true;
                }
            }
            else if (CharacterManager.FactionUneasyTime[i] > 0f && CharacterManager.FactionRelations[i] == Enemy.PlayerRelation.FriendlyUnsure)
            {
                CharacterManager.FactionUneasyTime[i] -= deltaTime;
                if (CharacterManager.FactionUneasyTime[i] < 0f)
                {
                    CharacterManager.FactionUneasyHits[i] = 0;
                    CharacterManager.FactionRelations[i] = Enemy.PlayerRelation.Friendly;
                    relationsChanged = true;
                }
            }
        }
        if (relationsChanged)
        {
            NetObjectManager.Instance.SyncFactionRelations();
            EnemyManager.RequiresRelationIconUpdate = true;
        }

        // Chaos counts down here and ends at zero. The scenario pressure below runs only in frames
        // with no chaos active.
        if (CharacterManager.ChaosTimeRemaining > 0f)
        {
            CharacterManager.ChaosTimeRemaining -= UnityEngine.Time.deltaTime;
            if (CharacterManager.ChaosTimeRemaining <= 0f)
            {
                EndChaos();
            }
        }
        else if (
            GameManager.IsScenario
            && !GameManager.LoadingNewLevel
            )
        {
            // In scenarios, at least 2 enemies per player should be after a player, so 3 players
            // give a minimum of 6. When there are fewer than 11 enemies, or fewer attackers than
            // that minimum, enemies without a player target are offered one in list order.
            int enemyCount = enemies.Count;
            int minNum = 2;
            if (NetworkManager.IsMultiplayer)
            {
                minNum = minNum * NetworkManager.Instance.numPlayers;
            }
            if (
                enemyCount < CharacterManager.EnemyCountToStartForcingPlayerAttackers || NumEnemiesAfterAllPlayers < minNum
                )
            {
                for (int k = 0; k < enemyCount; k++)
                {
                    IEnemyTarget enemyTarget = enemies[k].GetTarget();
                    if (enemyTarget == null || !enemyTarget.IsAPlayer())
                    {
                        ChangeToTargetPlayerIfLowCount(enemies[k]);
                        // The early exit needs both the minimum and at least 11 enemies. With
                        // fewer than 11 enemies, every enemy not on a player is tried.
                        if (NumEnemiesAfterAllPlayers >= minNum && enemyCount >= CharacterManager.EnemyCountToStartForcingPlayerAttackers)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Client counterpart of Update that only ages chaos time. Relation timers and target pressure
    /// do not run here.
    /// </summary>
    public static void UpdateClient()
    {
        if (CharacterManager.ChaosTimeRemaining > 0f)
        {
            CharacterManager.ChaosTimeRemaining -= UnityEngine.Time.deltaTime;
            if (CharacterManager.ChaosTimeRemaining <= 0f)
            {
                EndChaos();
            }
        }
    }

    /// <summary>
    /// Kill may take the enemy out of the list, so the count is re-read after each call. When it
    /// changed, i steps back so that the entry now in the same slot is killed next. Example: with 5
    /// enemies, killing slot 0 drops the count to 4 and slot 0 is processed again.
    /// </summary>
    public static void KillEverything()
    {
        int enemyCount = enemies.Count;
        int i = 0;
        while (i < enemyCount)
        {
            if (enemies[i] != null)
            {
                enemies[i].Kill(false);
                int count = enemies.Count;
                if (enemyCount != count)
                {
                    enemyCount = count;
                    i--;
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Unity's Object.Destroy takes effect at the end of the frame, so the list does not change
    /// during this loop and the cached count stays valid. This method does not take the entries out
    /// of the list itself.
    /// </summary>
    public static void DestroyAllEnemies()
    {
        int enemyCount = enemies.Count;
        int i = 0;
        while (i < enemyCount)
        {
            if (enemies[i] != null)
            {
                UnityEngine.Object.Destroy(enemies[i].gameObject);
            }
            i++;
        }
    }

    /// <summary>
    /// Only enemies flagged with a custom appearance are refreshed; destroyed entries fail the
    /// truthiness test and are skipped.
    /// </summary>
    public static void ApplyCustomAppearances()
    {
        if (enemies != null)
        {
            int enemyCount = enemies.Count;
            int i = 0;
            while (i < enemyCount)
            {
                if (enemies[i] && enemies[i].HasCustomAppearance())
                {
                    enemies[i].ApplyAppearance();
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the cap is 2, 3 or 4. Example:
    /// with 2 attackers already on the player, this passes only on a roll of 3 or 4, two times in
    /// three. With 4 or more attackers it always fails, and with fewer than 2 the cap test always
    /// passes.
    /// </summary>
    public static bool RandomShouldEnemyGoAfterPlayer(Enemy enemy, ulong playerID)
    {
        return (!CharacterManager.EnemiesIgnorePlayer && !enemy.forcedIgnorePlayer) && !enemy.HasChaos() && !IsPlayerDead(playerID) && GetEnemiesAfterPlayer(playerID).Count < UnityEngine.Random.Range(2, 5);
    }

    /// <summary>
    /// The chaos area object on the local player is shown here and hidden by EndChaos. Update or
    /// UpdateClient call EndChaos when the timer reaches zero.
    /// </summary>
    public static void StartChaos(float chaosTime)
    {
        if (player && player.chaosAOEZone)
        {
            player.chaosAOEZone.gameObject.SetActive(true);
        }
        CharacterManager.ChaosTimeRemaining = chaosTime;
    }

    public static void EndChaos()
    {
        if (player && player.chaosAOEZone)
        {
            player.chaosAOEZone.gameObject.SetActive(false);
        }
        CharacterManager.ChaosTimeRemaining = 0f;
    }

    /// <summary>
    /// Returns the index the enemy is known by over the network. A requested index is honoured only
    /// if the map holds no live enemy there; otherwise the call logs and retries without a request.
    /// Without a request the index is totalEnemiesAdded plus 2000, except in Beneath area 5 level
    /// 1, where the raw counter is used. Example: after NewLevel registers 3 enemies, the next
    /// spawn gets 2003. Both paths advance totalEnemiesAdded.
    /// </summary>
    public static short AddEnemy(Enemy enemy, short requestedIndex = -1)
    {
        short newIndex;
        if (requestedIndex >= 0)
        {
            Enemy checkEnemy = null;
            // checkEnemy == null uses Unity's comparison, so a slot held by a destroyed enemy can
            // be reused.
            if (
                (!CharacterManager.enemiesMap.TryGetValue(requestedIndex, out checkEnemy) || checkEnemy == null)
                )
            {
                newIndex = requestedIndex;
                enemies.Add(enemy);
                CharacterManager.enemiesMap[newIndex] = enemy;
                CharacterManager.totalEnemiesAdded++;
            }
            else
            {
                // The log names the enemy at that list position only when the list is long enough.
                // List position and network index are separate, so that name can belong to a
                // different enemy.
                Debug.LogError("AddEnemy with requested index failed " + enemy + ", " + requestedIndex + ", " + enemies.Count + ", " + (enemies.Count > requestedIndex ? enemies[requestedIndex].name : "null"), enemy);
                return AddEnemy(enemy);
            }
        }
        else
        {
            enemies.Add(enemy);
            if (GameManager.IsBeneath && Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
            {
                newIndex = CharacterManager.totalEnemiesAdded;
            }
            else
            {
                // The sum is cast back to short, so the offset index wraps once totalEnemiesAdded
                // passes 30767.
                newIndex = (short)(CharacterManager.totalEnemiesAdded + 2000);
            }
            CharacterManager.totalEnemiesAdded++;
            CharacterManager.enemiesMap[newIndex] = enemy;
        }
        return newIndex;
    }

    /// <summary>
    /// On the host or single player, the enemy is also detached from attacker bookkeeping and
    /// cleared from other enemies' targets, so nothing chases a removed enemy. On every machine it
    /// then leaves the list and its spatial partition zone, with -1 as the not-in-a-zone marker.
    /// The enemiesMap entry is left in place, so GetEnemyByID can still return it.
    /// </summary>
    public static void RemoveEnemy(Enemy enemy)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if (enemiesAfterPlayer.Contains(enemy))
            {
                enemiesAfterPlayer.Remove(enemy);
                NumEnemiesAfterAllPlayers--;
            }
            int enemyCount = enemies.Count;
            for (int i = 0; i < enemyCount; i++)
            {
                if (enemies[i].Target == enemy)
                {
                    enemies[i].Target = null;
                }
            }

            if (NetworkManager.IsMultiplayer)
            {
                foreach (var kvp in NetEnemiesAfterPlayer)
                {
                    List<Enemy> playerList = kvp.Value;
                    if (playerList != null)
                    {
                        if (playerList.Contains(enemy))
                        {
                            playerList.Remove(enemy);
                            NumEnemiesAfterAllPlayers--;
                        }
                    }
                }
            }
        }
        enemies.Remove(enemy);
        if (enemy.spZone != -1)
        {
            SpatialPartitioning.RemoveEnemy(enemy.spZone, enemy);
            enemy.spZone = -1;
        }
    }

    /// <summary>
    /// Shows a shard lord's localised title once per enemy when it first enters combat, outside
    /// sandbox and the arena modes; hasShownTitle keeps repeat calls silent.
    /// </summary>
    public static void EnemyStartedCombat(Enemy enemy)
    {
        string shardLordName;
        if (
            !GameManager.IsSandbox
            && !GameManager.IsArena
            && !GameManager.IsEndlessArena
            && !enemy.hasShownTitle
            && CharacterManager.IsShardLord(enemy.thisEnemyType, out shardLordName)
            )
        {
            enemy.hasShownTitle = true;
            BeneathShardLordUI.ShowShardLordName(shardLordName);
        }
    }

    /// <summary>
    /// Six types count as bosses here, including both tentacle types.
    /// </summary>
    public static bool IsBoss(Enemy.Type type)
    {
        if (
            type == Enemy.Type.BossNecromancer
            || type == Enemy.Type.BossNecromancerNoHelmet
            || type == Enemy.Type.BossTheEnd
            || type == Enemy.Type.BossTrickster
            || type == Enemy.Type.TentacleMelee
            || type == Enemy.Type.TentacleRanged
            )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Seven types count; ShardLordTeleporterFake is not among them, matching the overload below.
    /// </summary>
    public static bool IsShardLord(Enemy.Type type)
    {
        if (
            type == Enemy.Type.ShardLordCrystalCrab
            || type == Enemy.Type.ShardLordMinion
            || type == Enemy.Type.ShardLordGiantMage
            || type == Enemy.Type.ShardLordHuman
            || type == Enemy.Type.ShardLordStatue
            || type == Enemy.Type.ShardLordTeleporter
            || type == Enemy.Type.ShardLordTentacleMutant
            )
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// The same seven types as IsShardLord, each paired with its localised title; any other type
    /// yields false and a null name.
    /// </summary>
    public static bool IsShardLord(Enemy.Type type, out string shardLordName)
    {
        if (type == Enemy.Type.ShardLordCrystalCrab)
        {
            shardLordName = LocalisationManager.Translate("THE CRAWLER");
            return true;
        }
        if (type == Enemy.Type.ShardLordMinion)
        {
            shardLordName = LocalisationManager.Translate("THE PYRO");
            return true;
        }
        if (type == Enemy.Type.ShardLordGiantMage)
        {
            shardLordName = LocalisationManager.Translate("THE BEAST");
            return true;
        }
        if (type == Enemy.Type.ShardLordHuman)
        {
            shardLordName = LocalisationManager.Translate("THE CENTURION");
            return true;
        }
        if (type == Enemy.Type.ShardLordStatue)
        {
            shardLordName = LocalisationManager.Translate("THE GOLEM");
            return true;
        }
        if (type == Enemy.Type.ShardLordTeleporter)
        {
            shardLordName = LocalisationManager.Translate("THE DECEIVER");
            return true;
        }
        if (type == Enemy.Type.ShardLordTentacleMutant)
        {
            shardLordName = LocalisationManager.Translate("THE BUG");
            return true;
        }

        shardLordName = null;



        return false;
    }

    /// <summary>
    /// Host or single player only, and enemy.Target must be non-null. A player ID of 0 is treated
    /// as not a player. The enemy stays in its player's attacker list when newTarget belongs to the
    /// same player, so retargeting that player does not change the count.
    /// </summary>
    public static void RemoveAsTargetingPlayer(Enemy enemy, IEnemyTarget newTarget)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            ulong targetingPlayerID = enemy.Target.GetPlayerID();
            if (targetingPlayerID != 0)
            {
                if (newTarget == null || targetingPlayerID != newTarget.GetPlayerID())
                {
                    List<Enemy> playerList = GetEnemiesAfterPlayer(targetingPlayerID);
                    if (playerList.Contains(enemy))
                    {
                        playerList.Remove(enemy);
                        NumEnemiesAfterAllPlayers--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// On the host or single player, the enemy leaves the old target's attacker list and takes the
    /// new target. If that is a player, it joins that player's list unless it ignores players, has
    /// chaos, likes the host or is forced to ignore players. In those cases it is retargeted among
    /// enemies, or left with no target when it is the only enemy. A client only forwards a request
    /// to the host, and only when the target is its own main player; other targets are dropped.
    /// </summary>
    public static void SetEnemyTarget(Enemy enemy, IEnemyTarget target)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // Target is an interface, so != null does not see Unity's destroyed-object state.
            // Equals(null) is the Unity-aware check and catches a destroyed target.
            if (enemy.Target != null && !enemy.Target.Equals(null))
            {
                ulong targetingPlayerID = enemy.Target.GetPlayerID();
                if (targetingPlayerID != 0)
                {
                    List<Enemy> playerList = GetEnemiesAfterPlayer(targetingPlayerID);
                    if (playerList.Contains(enemy))
                    {
                        playerList.Remove(enemy);
                        NumEnemiesAfterAllPlayers--;
                    }
                }
            }

            enemy.Target = target;


            if (
                enemy.Target != null
                && !enemy.Target.Equals(null)
                && enemy.Target.IsAPlayer()
                )
            {
                if (
                    (!EnemiesIgnorePlayer && !enemy.HasChaos() && !enemy.LikesPlayerHost() && !enemy.forcedIgnorePlayer)
                    )
                {
                    List<Enemy> enemiesAfterPlayer = GetEnemiesAfterPlayer(enemy.Target.GetPlayerID());
                    if (!enemiesAfterPlayer.Contains(enemy))
                    {
                        enemiesAfterPlayer.Add(enemy);
                        NumEnemiesAfterAllPlayers++;
                    }
                }
                else
                {
                    if (enemies.Count > 1)
                    {
                        FindTargetForEnemy(enemy);
                    }
                    else
                    {
                        enemy.Target = null;
                    }
                }
            }
        }
        else
        {
            if (target == EntityManager.MainPlayer)
            {
                // The payload is the 8 bytes of the local player's ulong ID; SendEnemyPacket
                // appends the rfc, the enemy index and the message type.
                SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemy.enemyIndex, (byte)NetObjectManager.EnemyRFCs.RFC_EnemyNewTargetPlayer, BitConverter.GetBytes(NetworkManager.PlayerID));
            }
        }
    }

    public static float DistanceXZSqrBetweenTargets(IEnemyTarget target1, IEnemyTarget target2)
    {
        return PrideTor.DistanceXZSqr(target1.GetTargetPosition(), target2.GetTargetPosition());
    }

    /// <summary>
    /// Single player joins the player's attackers only under a random cap of 2 to 4, or else the
    /// target becomes null. Multiplayer scans players in rotation from a random start, rolling a
    /// fresh cap for each; with 3 players and start 2 the order is 2, 0, 1. A limitDistanceSqr of 0
    /// or less means no distance limit. Whatever is found, possibly null, becomes the target.
    /// </summary>
    public static void TargetRandomPlayer(Enemy enemy, float limitDistanceSqr = -1)
    {
        IEnemyTarget playerTarget = null;
        if (NetworkManager.IsSinglePlayer)
        {
            List<Enemy> attackers = enemiesAfterPlayer;
            if (attackers.Count < UnityEngine.Random.Range(2, 5))
            {
                playerTarget = player;
                if (!attackers.Contains(enemy))
                {
                    attackers.Add(enemy);
                    NumEnemiesAfterAllPlayers++;
                }
            }
        }
        else
        {
            int playerCount = NetworkManager.Instance.numPlayers;
            int startNum = UnityEngine.Random.Range(0, playerCount);
            int i = 0;
            while (i < playerCount)
            {
                int k = (i + startNum) % playerCount;
                NetworkManager.NetPlayer p = NetworkManager.Instance.connectedPlayers[k];
                if (p != null && p.GetEnemyTarget() != null && !p.IsDead())
                {
                    if (
                        limitDistanceSqr <= 0f || DistanceXZSqrBetweenTargets(enemy, p.GetEnemyTarget()) < limitDistanceSqr)
                    {
                        List<Enemy> attackers = GetEnemiesAfterPlayer(p.playerID);
                        if (attackers.Count < UnityEngine.Random.Range(2, 5))
                        {
                            playerTarget = p.GetEnemyTarget();
                            if (attackers.Contains(enemy))
                            {
                                break;
                            }
                            attackers.Add(enemy);
                            NumEnemiesAfterAllPlayers++;
                            break;
                        }
                    }
                }
                i++;
            }
        }
        enemy.Target = playerTarget;
    }

    /// <summary>
    /// Tries a player first when allowed. If no player is chosen, the enemy leaves the old player's
    /// attacker list and looks for another enemy: the nearest by default, or a random one when
    /// pickAtRandom is set. When no enemy is found and the enemy is hostile to players,
    /// TargetRandomPlayer decides and this method returns early. A friendly enemy that finds
    /// nothing can switch AllowFriendly off for the level.
    /// </summary>
    public static void FindTargetForEnemy(Enemy enemy, bool pickAtRandom = false, bool targetAttack = false, bool attackPlayerIfFewEnemies = true, float limitDistanceSqr = -1)
    {
        IEnemyTarget newTarget = null;
        bool targetingPlayer = false;

        // Player targeting is skipped when all players are dead, when the caller passes
        // attackPlayerIfFewEnemies false, when the enemy likes the host, ignores players or has
        // chaos, or when a user-made level is already won.
        if (
            (!GameManager.AllDead && attackPlayerIfFewEnemies && !enemy.LikesPlayerHost() && !CharacterManager.EnemiesIgnorePlayer && !enemy.forcedIgnorePlayer && !enemy.HasChaos() && (!GameManager.IsUGC || !GameManager.HasWon)))
        {
            if (NetworkManager.IsSinglePlayer)
            {
                // In single player the player is forced when the EveryoneHatesMe modifier is on or
                // this is the last enemy. Otherwise a cap of 2 to 4 applies, raised by 6 while the
                // materials flag checked here is on.
                if (
                    LevelModifiers.IsModifierSet(LevelModifiers.Modifier.EveryoneHatesMe, false)
                    || enemies.Count < 2
                    || enemiesAfterPlayer.Count < UnityEngine.Random.Range(2, 5) + (SuperhotMaterials.DoSuperhot ? 6 : 0)
                    )
                {
                    newTarget = player;
                    if (!enemiesAfterPlayer.Contains(enemy))
                    {
                        enemiesAfterPlayer.Add(enemy);
                        NumEnemiesAfterAllPlayers++;
                    }
                    targetingPlayer = true;
                }
            }
            else
            {
                // With fewer than 11 enemies, a random living player is forced as the target with
                // no cap on attackers.
                if (enemies.Count < CharacterManager.EnemyCountToStartForcingPlayerAttackers)
                {
                    //If there's not too many enemies, force a random player to be attacked
                    NetworkManager.NetPlayer p = NetworkManager.Instance.GetRandomLivingPlayer();
                    newTarget = p.GetEnemyTarget();
                    List<Enemy> attackers = GetEnemiesAfterPlayer(p.playerID);
                    if (!attackers.Contains(enemy))
                    {
                        attackers.Add(enemy);
                        NumEnemiesAfterAllPlayers++;
                    }
                    targetingPlayer = true;
                }
                else
                {
                    // Otherwise the rotating scan used by TargetRandomPlayer applies, without a
                    // distance limit, and the first player under a freshly rolled cap of 2 to 4 is
                    // taken.
                    int playerCount = NetworkManager.Instance.numPlayers;
                    int startNum = UnityEngine.Random.Range(0, playerCount);
                    int i = 0;
                    while (i < playerCount)
                    {
                        int k = (i + startNum) % playerCount;
                        NetworkManager.NetPlayer p = NetworkManager.Instance.connectedPlayers[k];
                        if (
                            p != null
                            && !p.IsDead()
                            && p.GetEnemyTarget() != null
                            && !p.GetEnemyTarget().Equals(null)
                            )
                        {
                            List<Enemy> attackers = GetEnemiesAfterPlayer(p.playerID);
                            if (attackers.Count < UnityEngine.Random.Range(2, 5))
                            {
                                newTarget = p.GetEnemyTarget();
                                if (!attackers.Contains(enemy))
                                {
                                    attackers.Add(enemy);
                                    NumEnemiesAfterAllPlayers++;
                                }
                                targetingPlayer = true;
                                break;
                            }
                        }
                        i++;
                    }
                }
            }
        }

        if (!targetingPlayer)
        {
            // Before trying to target a different enemy, make sure we get removed as targeting this player.
            if (
                   enemy.Target != null
                   && !enemy.Target.Equals(null)
                   && enemy.Target.IsAPlayer()
                   )
            {
                List<Enemy> enemiesAfterPlayer = GetEnemiesAfterPlayer(enemy.Target.GetPlayerID());
                if (enemiesAfterPlayer.Contains(enemy))
                {
                    enemiesAfterPlayer.Remove(enemy);
                    NumEnemiesAfterAllPlayers--;
                }
            }

            // A lone enemy has nothing else to fight, so newTarget stays null and the friendly
            // check below treats it as having no enemy target.
            if (enemies.Count > 1)
            {
                if (!pickAtRandom)
                {
                    newTarget = FindNearbyEnemyTarget(enemy, targetAttack, limitDistanceSqr);
                }
                else
                {
                    // RandomEnemyTarget rejects every candidate while the enemy's current Target
                    // is a player. The block above only left the attacker list and did not clear
                    // Target, so an enemy coming off a player falls through to that method's
                    // fallback.
                    newTarget = RandomEnemyTarget(enemy, targetAttack, limitDistanceSqr);
                }

                // TargetRandomPlayer sets enemy.Target itself, hence the return; it may leave the
                // target null when every player is capped.
                if (
                    (newTarget == null || newTarget.Equals(null))
                    && (!enemy.LikesPlayerHost() && !enemy.forcedIgnorePlayer)
                    )
                {
                    TargetRandomPlayer(enemy, limitDistanceSqr);
                    return;
                }
            }
            else
            {
                newTarget = null;   // Keep this, we use it later for checking if a friendly enemy should not be a player's friend!
            }

            // If a friendly enemy finds no enemy to fight and every enemy likes the host,
            // friendliness is switched off outside arena, endless arena, Beneath and sandbox. In a
            // user-made level this also needs the level's friends-turn mode, unless no editor play
            // instance exists. Update then makes the friendly factions Angry.
            if (enemy.LikesPlayerHost())
            {
                if (newTarget == null || newTarget.Equals(null) || newTarget.IsAPlayer())
                {
                    bool allFriendly = true;
                    int enemyCount = enemies.Count;
                    int enemyListIndex = 0;
                    while (enemyListIndex < enemyCount)
                    {
                        if (!enemies[enemyListIndex].LikesPlayerHost())
                        {
                            allFriendly = false;
                            break;
                        }
                        enemyListIndex++;
                    }
                    if (
                        allFriendly
                        && !GameManager.IsArena
                        && !GameManager.IsEndlessArena
                        && !GameManager.IsBeneath
                        && !GameManager.IsSandbox
                        )
                    {
                        if (!GameManager.IsUGC || LevelEditorPlay.Instance == null || LevelEditorPlay.Instance.ugcLevel.GameModeFriendsTurn)
                        {
                            AllowFriendly = false;
                            EnemyManager.RequiresRelationIconUpdate = true;
                        }
                    }
                }
            }
        }
        enemy.Target = newTarget;
    }

    /// <summary>
    /// Update calls this for enemies with no target or a non-player target. It uses
    /// FindTargetForEnemy's player choice without the EveryoneHatesMe modifier or the materials
    /// bonus. Target changes only when a player was picked; otherwise the enemy keeps what it had.
    /// </summary>
    public static void ChangeToTargetPlayerIfLowCount(Enemy enemy)
    {
        IEnemyTarget newTarget = null;
        bool targetingPlayer = false;

        if ((!GameManager.AllDead && !enemy.LikesPlayerHost() && !CharacterManager.EnemiesIgnorePlayer && !enemy.forcedIgnorePlayer && !enemy.HasChaos() && (!GameManager.IsUGC || !GameManager.HasWon)))
        {
            if (NetworkManager.IsSinglePlayer)
            {
                // Single-player cap: the last enemy always goes for the player; otherwise only
                // while fewer than a random 2 to 4 are already after it.
                if (enemies.Count < 2 || enemiesAfterPlayer.Count < UnityEngine.Random.Range(2, 5))
                {
                    newTarget = player;
                    if (!enemiesAfterPlayer.Contains(enemy))
                    {
                        enemiesAfterPlayer.Add(enemy);
                        NumEnemiesAfterAllPlayers++;
                    }
                    targetingPlayer = true;
                }
            }
            else
            {
                if (enemies.Count < CharacterManager.EnemyCountToStartForcingPlayerAttackers)
                {
                    //force target a random player if too few enemies
                    NetworkManager.NetPlayer p = NetworkManager.Instance.GetRandomLivingPlayer();
                    newTarget = p.GetEnemyTarget();
                    List<Enemy> attackers = GetEnemiesAfterPlayer(p.playerID);
                    if (!attackers.Contains(enemy))
                    {
                        attackers.Add(enemy);
                        NumEnemiesAfterAllPlayers++;
                    }
                    targetingPlayer = true;
                }
                else
                {
                    int playerCount = NetworkManager.Instance.numPlayers;
                    int startNum = UnityEngine.Random.Range(0, playerCount);
                    int i = 0;
                    while (i < playerCount)
                    {
                        int k = (i + startNum) % playerCount;
                        NetworkManager.NetPlayer p = NetworkManager.Instance.connectedPlayers[k];
                        if (
                            p != null
                            && p.GetEnemyTarget() != null
                            //Don't restrict by distance
                            && !p.IsDead()
                            )
                        {
                            List<Enemy> attackers = GetEnemiesAfterPlayer(p.playerID);
                            if (attackers.Count < UnityEngine.Random.Range(2, 5))
                            {
                                newTarget = p.GetEnemyTarget();
                                if (!attackers.Contains(enemy))
                                {
                                    attackers.Add(enemy);
                                    NumEnemiesAfterAllPlayers++;
                                }
                                targetingPlayer = true;
                                break;
                            }
                        }
                        i++;
                    }
                }
            }
        }

        // Because this function is only called if the enemy currently has a null target or is targeting a player.
        if (targetingPlayer)
        {
            enemy.Target = newTarget;
        }
    }

    /// <summary>
    /// Chooses the nearest acceptable enemy by a Y-weighted distance. A candidate must be another
    /// targetable enemy that is not dying and has fewer than 2 attackers. It must be in combat
    /// unless in the arena, of another faction when factions apply, and not a second host-liker
    /// when this enemy likes the host. When limitDistanceSqr is positive it must lie within it on
    /// XZ, an exact match counting as inside. With no match, the result is the player or a random
    /// living player when hostility allows, else null.
    /// </summary>
    private static IEnemyTarget FindNearbyEnemyTarget(Enemy enemy, bool targetAttack = false, float limitDistanceSqr = -1)
    {
        Enemy newTarget = null;
        float closestDistance = float.PositiveInfinity;
        int count = enemies.Count;
        Vector3 position = enemy.transform.position;
        // Chaos or the global ignore-faction flag sets faction to -1, which disables the faction
        // test and lets same-faction enemies be chosen.
        bool includeFactions = (!CharacterManager.EnemiesIgnoreFaction) && !enemy.HasChaos();
        int faction = includeFactions ? enemy.GetFaction() : -1;
        for (int i = 0; i < count; i++)
        {
            Enemy enemyI = enemies[i];
            if (
                enemy != enemyI
                && enemyI.canTarget
                && (GameManager.IsArena || enemyI.InCombat())
                && (!enemyI.IsDeadOrWillDie())
                && (faction < 0 || enemyI.GetFaction() != faction)
                && (!enemy.LikesPlayerHost() || !enemyI.LikesPlayerHost())
                && (enemyI.numAttackers < 2)
                && (!(limitDistanceSqr > 0f) || !(DistanceXZSqrBetweenTargets(enemy, enemyI) > limitDistanceSqr))
                )
            {
                float distance = PrideTor.Vector3MagnitudeWeightedY(enemies[i].transform.position - position);
                if (closestDistance > distance)
                {
                    closestDistance = distance;
                    newTarget = enemyI;
                }
            }
        }

        if (newTarget == null)
        {
            if (NetworkManager.IsSinglePlayer)
            {
                if (
                    (!enemy.LikesPlayerHost() && !CharacterManager.EnemiesIgnorePlayer && !enemy.forcedIgnorePlayer && !enemy.HasChaos())
                    )
                {
                    return player;
                }
                return null;
            }

            if (enemy.LikesPlayerHost() || CharacterManager.EnemiesIgnorePlayer || enemy.forcedIgnorePlayer || enemy.HasChaos() || GameManager.AllDead)
            {
                return null;
            }

            // Despite the variable name, this is a random living player, not the nearest.
            NetworkManager.NetPlayer nearestPlayer = NetworkManager.Instance.GetRandomLivingPlayer();
            if (nearestPlayer != null && nearestPlayer.GetEnemyTarget() != null)
            {
                return nearestPlayer.GetEnemyTarget();
            }

            return null;
        }
        else
        {
            // With targetAttack, an idle victim that has no target and no pending first-attack
            // choice is told to answer this enemy first.
            if (
                targetAttack
                && newTarget.Target == null
                && !newTarget.attackPlayerFirst
                && newTarget.attackEnemyFirst == null
                )
            {
                newTarget.attackEnemyFirst = enemy;
            }

            return newTarget;
        }
    }

    /// <summary>
    /// Draws candidates at random without repeats. Each draw takes a random slot from the remaining
    /// indices, and a rejected candidate's slot is removed, so each enemy is tested at most once.
    /// Example: with 4 enemies the pool starts 0 to 3; drawing slot 2 and rejecting enemy 2 leaves
    /// 0, 1 and 3. Filters match FindNearbyEnemyTarget, except that InCombat is required even in
    /// the arena and a current player target rejects all candidates.
    /// </summary>
    private static IEnemyTarget RandomEnemyTarget(Enemy enemy, bool targetAttack = false, float limitDistanceSqr = -1)
    {
        Enemy newTarget = null;
        int count = enemies.Count;
        bool includeFactions = (!CharacterManager.EnemiesIgnoreFaction) && !enemy.HasChaos();
        int faction = includeFactions ? enemy.GetFaction() : -1;
        int index = count;
        // A new index list, sized to the enemy count, is allocated on every call.
        List<int> enemyIndices = new List<int>(index);
        for (int i = 0; i < index; i++)
        {
            enemyIndices.Add(i);
        }
        while (index > 0)
        {
            int randomSlot = UnityEngine.Random.Range(0, index);
            Enemy enemyNum = enemies[enemyIndices[randomSlot]];
            if (enemy == enemyNum
                || (!enemyNum.canTarget)
                || (!enemyNum.InCombat())
                || (enemyNum.IsDeadOrWillDie())
                || (faction >= 0 && enemyNum.GetFaction() == faction)
                || (enemy.LikesPlayerHost() && enemyNum.LikesPlayerHost())
                || (enemy.Target != null && !enemy.Target.Equals(null) && enemy.Target.IsAPlayer())
                || (enemyNum.numAttackers >= 2)
                || (limitDistanceSqr > 0 && DistanceXZSqrBetweenTargets(enemy, enemyNum) > limitDistanceSqr)
                )
            {
                index--;
                enemyIndices.RemoveAt(randomSlot);
            }
            else
            {
                newTarget = enemyNum;
                break;
            }
        }
        // Unity truthiness: a null newTarget means no candidate survived, and the fallback below
        // mirrors FindNearbyEnemyTarget's, taking a random living player in multiplayer.
        if (!newTarget)
        {
            if (NetworkManager.IsSinglePlayer)
            {
                if (
                    (!enemy.LikesPlayerHost() && !CharacterManager.EnemiesIgnorePlayer && !enemy.forcedIgnorePlayer && !enemy.HasChaos())
                    )
                {
                    return player;
                }
                return null;
            }
            if (enemy.LikesPlayerHost() || CharacterManager.EnemiesIgnorePlayer || enemy.forcedIgnorePlayer || enemy.HasChaos() || GameManager.AllDead)
            {
                return null;
            }

            return NetworkManager.Instance.GetRandomLivingPlayer().GetEnemyTarget();
        }
        if (
            targetAttack
            && newTarget.Target == null
            && !newTarget.attackPlayerFirst
            && newTarget.attackEnemyFirst == null
            )
        {
            newTarget.attackEnemyFirst = enemy;
        }
        return newTarget;
    }

    /// <summary>
    /// An empty enemy list counts as all friendly. Unlike FindTargetForEnemy, this check does not
    /// exclude Beneath or sandbox. In the user-made-level condition &amp;&amp; binds tighter than
    /// ||, so with an editor play instance present it needs both friends-turn mode and
    /// StartedPlaying.
    /// </summary>
    public static void CheckIfAllEnemiesAreFriendly()
    {
        bool allFriendly = true;
        int enemyCount = CharacterManager.enemies.Count;
        int i = 0;
        while (i < enemyCount)
        {
            if (!CharacterManager.enemies[i].LikesPlayerHost())
            {
                allFriendly = false;
                break;
            }
            i++;
        }
        if (
            allFriendly
            && !GameManager.IsArena
            && !GameManager.IsEndlessArena
            )
        {
            if (!GameManager.IsUGC || LevelEditorPlay.Instance == null || LevelEditorPlay.Instance.ugcLevel.GameModeFriendsTurn && LevelEditorPlay.StartedPlaying)
            {
                AllowFriendly = false;
                EnemyManager.RequiresRelationIconUpdate = true;
            }
        }
    }

    /// <summary>
    /// Returns true for any index present in enemiesMap. RemoveEnemy does not delete map entries,
    /// so the enemy returned can already be destroyed.
    /// </summary>
    public static bool GetEnemyByID(short enemyIndex, out Enemy enemy)
    {
        bool result = false;
        enemy = null;
        if (CharacterManager.enemiesMap.TryGetValue(enemyIndex, out enemy))
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Dispatches an enemy message, by rfc, to the enemy at the given index. Negative indices,
    /// unknown indices and destroyed enemies are logged and dropped; an rfc with no branch here is
    /// ignored silently. Several branches cast to a specific enemy subtype, so the index must
    /// belong to an enemy of that kind.
    /// </summary>
    public static void EnemyNetworkPacket(byte rfcId, short enemyIndex, byte[] data)
    {
        if (enemyIndex >= 0)
        {
            Enemy enemy = null;
            if (CharacterManager.enemiesMap.TryGetValue(enemyIndex, out enemy))
            {
                if (enemy)
                {
                    // Matches the four trailing bytes SendEnemyPacket adds (rfc, two-byte index,
                    // message type), so enemyDataLength is the payload size. Example: an 8-byte
                    // payload arrives as 12 bytes and gives 8.
                    int enemyDataLength = data.Length - 4; // Removed leading rfc byte and also removed enemy index bytes.
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyKill)
                    {
                        enemy.SyncKill(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemySetAnimatorController)
                    {
                        enemy.SyncChangeAnimatorController(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyKnockdown)
                    {
                        enemy.DoKnockdownSync(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemySetState)
                    {
                        enemy.ClientReceiveEnemyState(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyOnSetAnimationTrigger)
                    {
                        enemy.ClientSetAnimationTrigger(data);
                        return;
                    }
                    // One rfc with two handlers chosen by role: a non-host client calls
                    // EnemyAttackPlayerSync, while the host calls EnemyHitClientPlayer with the
                    // payload length.
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyAttackOverNet)
                    {
                        if (NetworkManager.IsMultiplayerAndNotHost)
                        {
                            enemy.EnemyAttackPlayerSync(data);
                        }
                        else
                        {
                            enemy.EnemyHitClientPlayer(data, enemyDataLength);
                        }
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyTarget)
                    {
                        enemy.SyncEnemyTarget(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyHealthHack)
                    {
                        enemy.SyncHealthFromHost(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyStartedCombat)
                    {
                        enemy.SyncStartCombat(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPlayShieldStaggerReaction)
                    {
                        enemy.DoShieldStaggerReaction();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPlayerRelation)
                    {
                        enemy.ClientReceiveEnemyPlayerRelation(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_CrystalUpdatePower)
                    {
                        ((EnemyCrystalEntity)enemy).ClientSetPowerState(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_CrystalUpdatePowerPos)
                    {
                        ((EnemyCrystalEntity)enemy).ClientSetPowerPos(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemySetSubState)
                    {
                        enemy.ClientSyncSubState(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyFakeClientDamage)
                    {
                        enemy.HostDamageFromClient(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyStopRagdoll)
                    {
                        enemy.DoDisableRagdoll();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyForce)
                    {
                        enemy.NetDoApplyForce(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_PlayerPickup)
                    {
                        enemy.ClientPlayerPickupAnimation(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPickupWeapon)
                    {
                        enemy.ClientPickUpWeapon(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyShock)
                    {
                        enemy.SyncShock(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPlaySound)
                    {
                        enemy.SyncPlaySound(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyAnimationTrigger)
                    {
                        enemy.ClientPlayAnimation(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyTeleport)
                    {
                        ((EnemyTeleporter)enemy).ClientDoTeleportMaterialEffect();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyScionTeleport)
                    {
                        ((EnemyTeleporterShardLord)enemy).ClientDoTeleportMaterialEffect();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyBeneathMeleeAttack)
                    {
                        EnemyBeneathMelee beneathMelee = enemy as EnemyBeneathMelee;
                        beneathMelee.SyncAttackAnimation(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyAttack)
                    {
                        enemy.ClientDoAttack(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_GiantMageCreatePortalRoutineA)
                    {
                        EnemyGiantMage giantMage = enemy as EnemyGiantMage;
                        giantMage.ClientCreatePortalRoutineA();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_GiantMageCreatePortalRoutineB)
                    {
                        ((EnemyGiantMage)enemy).ClientCreatePortalRoutineB(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyFloatingHeadChargePrepare)
                    {
                        EnemyFloatingHead floatingHead = enemy as EnemyFloatingHead;
                        floatingHead.ClientDoChargePrepare(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_GiantMageInterruptPortal)
                    {
                        ((EnemyGiantMage)enemy).ClientInterruptPortal();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_MinionShieldingState)
                    {
                        ((EnemyMinion)enemy).SyncMinionShielding(data, enemyDataLength);
                        return;
                    }

                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyDoStateBreach)
                    {
                        ((EnemyBoreWorm)enemy).ClientDoStateBreach();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyDoStateDesceant)
                    {
                        ((EnemyBoreWorm)enemy).ClientDoStateDescend();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyDoStateMove)
                    {
                        ((EnemyBoreWorm)enemy).ClientDoStateMoving();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyAnimationInt)
                    {
                        enemy.ClientSetAnimationInt(data);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyBeneathData)
                    {
                        enemy.ClientReceiveEnemyBeneathData(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_SyncPoison)
                    {
                        enemy.SetPoisoned();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_SyncExplosive)
                    {
                        enemy.SetToExplode();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_SyncAreaExplosive)
                    {
                        enemy.ExplodeFromItem(false);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_SyncFlammable)
                    {
                        enemy.SetOnFire();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_SyncEntangle)
                    {
                        enemy.SyncEntangle(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemySyncZoneTrigger)
                    {
                        // The zone trigger is credited to the player who sent this packet, not to
                        // any ID in the payload.
                        enemy.ZoneTrigger(NetworkManager.Instance.CurrentPacketSender.playerID);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_ObserverSyncTentacleAttackpoints)
                    {
                        ((EnemyObserver)enemy).SyncTentacleAttackPoint(data, enemyDataLength);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_NecromancerCreatePortal)
                    {
                        EnemyNecromancer necromancer = enemy as EnemyNecromancer;
                        necromancer.ClientCreatePortalRoutine();
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_NecromancerInterruptPortal)
                    {
                        EnemyNecromancer necromancer = enemy as EnemyNecromancer;
                        necromancer.ClientInterruptPortal();
                        return;
                    }

                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyClientPlaySound)
                    {
                        enemy.ClientPlaySound(data, enemyDataLength);
                        return;
                    }
                    // An empty payload stops the voice; otherwise the first payload byte is passed
                    // to PlayChargeAttackVoice.
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPlayChargeAttackVoice)
                    {
                        EnemyCrystalEntity crystalEntity = enemy as EnemyCrystalEntity;
                        if (enemyDataLength > 0)
                        {
                            crystalEntity.PlayChargeAttackVoice(data[0]);
                        }
                        else
                        {
                            crystalEntity.StopChargeAttackVoice();
                        }
                        return;
                    }

                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyPlayDetectionSound)
                    {
                        enemy.ClientPlayDetectionSound(data, enemyDataLength);
                        return;
                    }
                    // Needs at least 6 payload bytes holding a compressed Vector3; shorter
                    // payloads are ignored.
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemyHit)
                    {
                        if (enemyDataLength >= 6)
                        {
                            enemy.Knockback(JALVIRIOCompression.DecompressVector3From6Bytes(data, 0));
                        }
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_EnemySetChaos)
                    {
                        // Chaos received over the network always lasts 3 seconds; the payload is
                        // not read.
                        enemy.SetChaosTime(3f);
                        return;
                    }
                    if (rfcId == (byte)NetObjectManager.EnemyRFCs.RFC_GuardPlayer)
                    {
                        enemy.SyncGuardPlayer(data);
                        return;
                    }
                    if (rfcId == (int)NetObjectManager.EnemyRFCs.RFC_OnAttack)
                    {
                        enemy.lastAttackTime = Time.time;
                        return;
                    }
                }
                else
                {
                    Debug.LogError(string.Format("enemy is null at enemy index {0} in EnemyNetworkPacket. rfcid {1}", enemyIndex, rfcId));
                }
            }
            else
            {
                Debug.LogError(string.Format("could not find enemy with id {0} in EnemyNetworkPacket. rfcif {1}", enemyIndex, rfcId));
            }
        }
        else
        {
            Debug.LogError(string.Format("enemyIndex < 0 ({0}) in EnemyNetworkPacket. rfcid {1}", enemyIndex, rfcId));
        }
    }

    /// <summary>
    /// Multiplayer only. Frames the payload as payload, rfc, two-byte enemy index, then the
    /// message-type byte. Example: 5 payload bytes become 9, with the rfc at 5, the index at 6 and
    /// 7 and the message type at 8. EnemyNetworkPacket subtracts 4 to recover the 5.
    /// </summary>
    public static void SendEnemyPacket(bool reliable, NetworkManager.SendTarget target, object targetPlayer, short enemyIndex, byte rfc, byte[] data)
    {
        if (NetworkManager.IsMultiplayer)
        {
            int newLength = data.Length + 4;
            byte[] endData = new byte[newLength];
            System.Array.Copy(data, endData, data.Length);

            endData[newLength - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeEnemySync);
            endData[newLength - 4] = rfc;
            System.Array.Copy(BitConverter.GetBytes(enemyIndex), 0, endData, newLength - 3, 2);
            NetworkManager.Instance.SendBasicMessage(reliable, target, targetPlayer, endData, rfc);
        }
    }

    /// <summary>
    /// Starts a move batch: clears the shared byte buffer and record counter and stamps the start
    /// time. AddEnemyMoveData then appends each enemy's record, and SendEnemyMovePacket closes and
    /// sends the batch.
    /// </summary>
    public static void BeginEnemyMovePacket()
    {
        EnemyMovePacketBytes.Clear();
        NumEnemiesAddedToMovePacket = 0;
        LastEnemyMovePacketTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Each record must begin with a byte whose low 7 bits give the record's length and whose top
    /// bit selects the fast KO path, followed by a two-byte enemy index. EnemyMoveNetworkPacket
    /// steps from record to record by that length.
    /// </summary>
    public static void AddEnemyMoveData(byte[] data)
    {
        EnemyMovePacketBytes.AddRange(data);
        NumEnemiesAddedToMovePacket++;
    }

    /// <summary>
    /// Appends a 13-byte trailer: record count (2), numGroups (1), current group (1), first and
    /// last enemy index (2 each), packet index (4) and message type (1). The batch is sent
    /// unreliably to the others, then the group counter advances; EnemyUpdatePacketIndex is not
    /// advanced here.
    /// </summary>
    public static void SendEnemyMovePacket(byte numGroups, short firstEnemyIndex, short lastEnemyIndex)
    {
        EnemyMovePacketBytes.AddRange(BitConverter.GetBytes((short)CharacterManager.NumEnemiesAddedToMovePacket));
        EnemyMovePacketBytes.Add(numGroups);
        EnemyMovePacketBytes.Add(CharacterManager.EnemyUpdatePacketGroupCurrent);
        EnemyMovePacketBytes.AddRange(BitConverter.GetBytes(firstEnemyIndex));
        EnemyMovePacketBytes.AddRange(BitConverter.GetBytes(lastEnemyIndex));
        EnemyMovePacketBytes.AddRange(BitConverter.GetBytes(CharacterManager.EnemyUpdatePacketIndex));
        EnemyMovePacketBytes.Add(NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeEnemyMove));
        byte[] dataB = EnemyMovePacketBytes.ToArray();
        NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, dataB, PTTRNet.MessageTypeEnemyMove);
        EnemyUpdatePacketGroupCurrent++;
    }

    /// <summary>
    /// Client side. Field offsets count back from dataLength, which ends before the message-type
    /// byte: record count at -12, numGroups byte at -10, group at -9, first and last index at -8
    /// and -6, packet index at -4. Packets older than the last one accepted are dropped, while an
    /// equal index is processed again.
    /// </summary>
    public static void EnemyMoveNetworkPacket(byte[] data, int dataLength)
    {
        if (data == null || dataLength < 12 || dataLength > data.Length)
        {
            return;
        }
        uint moveDataPacketIndex = BitConverter.ToUInt32(data, dataLength - 4);
        byte enemyMoveUpdateGroup = data[dataLength - 9];
        if (moveDataPacketIndex >= CharacterManager.LastReceivedEnemyMovePacketIndex)
        {
            // The ack goes out before the body is applied: packet index, then group, then message
            // type, reusing moveAckData for every ack.
            byte[] movePacketIndexBytes = BitConverter.GetBytes(moveDataPacketIndex);
            System.Array.Copy(movePacketIndexBytes, 0, moveAckData, 0, 4);
            moveAckData[4] = enemyMoveUpdateGroup;
            moveAckData[5] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeEnemyMoveAck);
            NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Host, null, moveAckData, PTTRNet.MessageTypeEnemyMoveAck);

            // The byte the sender writes as numGroups is read here and divided by 10, so a value
            // of 1 gives 0.1.
            CharacterManager.EnemyMovePacketFrequency = data[dataLength - 10] / 10f;

            short firstEnemyIndex = BitConverter.ToInt16(data, dataLength - 8);
            short lastEnemyIndex = BitConverter.ToInt16(data, dataLength - 6);

            // Min and max make the range test work whichever order the two indices arrive in.
            short firstEnemyIndexMin = (short)Mathf.Min(firstEnemyIndex, lastEnemyIndex);
            short firstEnemyIndexMax = (short)Mathf.Max(firstEnemyIndex, lastEnemyIndex);

            short numEnemiesInMove = BitConverter.ToInt16(data, dataLength - 12);

            CharacterManager.LastReceivedEnemyMovePacketIndex = moveDataPacketIndex;

            float realTimeSinceStartup = Time.realtimeSinceStartup;

            // Records sit back to back from offset 0, each as a header byte, a two-byte enemy
            // index, then movement data from offset 3.
            int moveDataStart = 0;
            byte moveEnemyDataByte = data[moveDataStart];
            byte moveOffsetByte = (byte)(moveEnemyDataByte & 127);
            byte teleportingFlags = (byte)(moveEnemyDataByte & 128);
            short firstEnemyIndexInData = BitConverter.ToInt16(data, (moveDataStart + 1));

            int numEnemies = CharacterManager.enemies.Count;
            int numOffsetsProcessed = 0;
            // Local enemies are walked in list order and matched to records in sequence, so
            // records must come in the same order as the client's list. Example: range 5 to 9 with
            // records for 5 and 8 applies those two, and 6, 7 and 9 get the no-change update.
            for (short i = 0; i < numEnemies; i++)
            {
                Enemy enemy = CharacterManager.enemies[i];
                if (enemy)
                {
                    int clientEnemyIndex = enemy.enemyIndex;
                    if (clientEnemyIndex >= firstEnemyIndexMin && clientEnemyIndex <= firstEnemyIndexMax)
                    {
                        if (clientEnemyIndex != firstEnemyIndexInData)
                        {
                            enemy.ClientSyncEnemyMovementNoChange(realTimeSinceStartup);
                        }
                        else
                        {
                            if (teleportingFlags == 0)
                            {
                                enemy.ClientSyncEnemyMovement(data, (moveDataStart + 3), moveOffsetByte, realTimeSinceStartup);
                            }
                            else
                            {
                                enemy.ClientSyncEnemyMovementKOedFast(data, (moveDataStart + 3), moveOffsetByte, realTimeSinceStartup);
                            }

                            numOffsetsProcessed++;
                            if (numOffsetsProcessed < numEnemiesInMove)
                            {
                                moveDataStart += moveOffsetByte;
                                // Stops if the next record's index bytes would run into the
                                // 12-byte trailer.
                                if (moveDataStart + 3 > dataLength - 12)
                                {
                                    break;
                                }
                                moveEnemyDataByte = data[moveDataStart];
                                moveOffsetByte = (byte)(moveEnemyDataByte & 127);
                                teleportingFlags = (byte)(moveEnemyDataByte & 128);
                                firstEnemyIndexInData = BitConverter.ToInt16(data, (moveDataStart + 1));
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Runs on the host despite the name. It records the sender's acked packet, takes the lowest
    /// acked index over all remote players, and raises that group's all-have value, never lowering
    /// it. Example: remote players at 40 and 37, with a new ack of 42 from the first, give 37.
    /// Groups at or past 8 are ignored, and payloads under 5 bytes are dropped.
    /// </summary>
    public static void ClientAckEnemyMovePacket(byte[] data, int dataLength)
    {
        if (dataLength > 4)
        {
            uint packetIndex = BitConverter.ToUInt32(data, 0);
            byte moveUpdateGroup = data[4];
            NetworkManager.Instance.CurrentPacketSender.lastReceivedEnemyMovePacket = packetIndex;
            uint minPacketReceived = packetIndex;
            for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
            {
                NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
                if (!player.self)
                {
                    if (player.lastReceivedEnemyMovePacket < minPacketReceived)
                    {
                        minPacketReceived = player.lastReceivedEnemyMovePacket;
                    }
                }
            }

            if (moveUpdateGroup < CharacterManager.EnemyUpdatePacketIndexClientsAllHave.Length
                && CharacterManager.EnemyUpdatePacketIndexClientsAllHave[moveUpdateGroup] < minPacketReceived)
            {
                CharacterManager.EnemyUpdatePacketIndexClientsAllHave[moveUpdateGroup] = minPacketReceived;
            }
        }
    }

    /// <summary>
    /// Clears any enemy whose Target is exactly this model; attacker lists and
    /// NumEnemiesAfterAllPlayers are not touched.
    /// </summary>
    public static void RemovePlayerTarget(NetPlayerModel netPlayerModel)
    {
        if (netPlayerModel != null)
        {
            if (enemies != null)
            {
                int enemyCount = enemies.Count;
                int i = 0;
                while (i < enemyCount)
                {
                    if (enemies[i] != null && enemies[i].Target == netPlayerModel)
                    {
                        enemies[i].Target = null;
                    }
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// The local player is checked first and must be set; in multiplayer each remote player is then
    /// asked. In single player the result is false when the local player lacks the item.
    /// </summary>
    public static bool DoesAnyPlayerHaveItem(Beneath.Item item)
    {
        if (player.HasItem(item))
        {
            return true;
        }

        if (NetworkManager.IsMultiplayer)
        {
            for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
            {
                NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
                if (!player.self)
                {
                    if (player.HasItem(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        return false;
    }
    /// <summary>
    /// A player counts as inside when any of its position, shoot position or look-at position is
    /// within bounds. Remote players that are dead or have no model are skipped. The local player
    /// is checked on its own entry, and only while alive. With no connected players the result is
    /// true.
    /// </summary>
    public static bool AreAllLivingPlayersInsideBounds(Bounds bounds)
    {
        bool inside = true;
        for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
        {
            NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
            if (!player.self)
            {
                NetPlayerModel netPlayer = player.netPlayerModel;
                if (
                    !netPlayer
                    || player.IsDead()
                    || bounds.Contains(netPlayer.GetTargetPosition())
                    || bounds.Contains(netPlayer.GetTargetShootPosition())
                    || bounds.Contains(netPlayer.GetTargetLookAtPosition())
                    )
                {
                    continue;
                }
                inside = false;
                break;
            }

            if (
                !GameManager.IsDead
                && (
                    !bounds.Contains(CharacterManager.player.GetTargetPosition())
                    && !bounds.Contains(CharacterManager.player.GetTargetShootPosition())
                    && !bounds.Contains(CharacterManager.player.GetTargetLookAtPosition())
                    )
                )
            {
                inside = false;
                break;
            }
        }

        return inside;
    }
    /// <summary>
    /// True unless some living player has any of its three points inside. Remote players without a
    /// model are ignored, and the local player only counts while alive.
    /// </summary>
    public static bool AreAllLivingPlayersOutsideBounds(Bounds bounds)
    {
        bool outside = true;
        for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
        {
            NetworkManager.NetPlayer player = NetworkManager.Instance.connectedPlayers[i];
            if (!player.self)
            {
                NetPlayerModel netPlayer = player.netPlayerModel;
                if (
                    netPlayer
                    && !player.IsDead()
                    && (bounds.Contains(netPlayer.GetTargetPosition())
                    || bounds.Contains(netPlayer.GetTargetShootPosition())
                    || bounds.Contains(netPlayer.GetTargetLookAtPosition()))
                    )
                {
                    outside = false;
                    break;
                }
            }
            else if (!GameManager.IsDead)
            {
                if (
                    bounds.Contains(CharacterManager.player.GetTargetPosition())
                    || bounds.Contains(CharacterManager.player.GetTargetShootPosition())
                    || bounds.Contains(CharacterManager.player.GetTargetLookAtPosition())
                    )
                {
                    outside = false;
                    break;
                }
            }
        }

        return outside;
    }

    /// <summary>
    /// Seconds a faction stays FriendlyUnsure after a hit before Update turns it back to Friendly.
    /// </summary>
    private const float FriendlyUneasyTime = 8f;

    private const float FriendlyHitsBeforeAngry = 2f;

    /// <summary>
    /// Shared small payloads, where ByteArray0 holds a single zero. They are passed around as-is,
    /// so their contents must not be written.
    /// </summary>
    public static byte[] EmptyByteArray = new byte[0];
    public static byte[] ByteArray0 = new byte[1];
    public static byte[] ByteArray1 = { 1 };
    public static byte[] ByteArray2 = { 2 };
    public static byte[] ByteArray3 = { 3 };
    public static byte[] ByteArray4 = { 4 };
    public static byte[] ByteArray5 = { 5 };

    public static bool ForcedCombat = false;

    private static bool _EnemiesIgnorePlayer = false;

    private static bool _EnemiesIgnoreFaction = false;

    private static bool _EnemiesKillEachother = false;

    public const float StunTime = 10f;

    public static int LastFrameAPlayerWasDamaged = 0;

    public static int LastFrameAPlayerJumped = 0;

    public static int LastFrameAPlayerSprinted = 0;

    /// <summary>
    /// The host's move-packet sequence number, set to 1 by NewLevel. Receivers drop anything lower
    /// than the last packet they accepted.
    /// </summary>
    public static uint EnemyUpdatePacketIndex = 0U;

    /// <summary>
    /// Move group currently being sent. SendEnemyMovePacket writes it into the trailer, then
    /// increments it; NewLevel resets it.
    /// </summary>
    public static byte EnemyUpdatePacketGroupCurrent = 0;

    public const int EnemiesPerUpdateGroup = 65;

    public const int MaxEnemyMoveUpdateGroups = 8;

    /// <summary>
    /// For each move group, the highest packet index every remote player has acknowledged, raised
    /// by ClientAckEnemyMovePacket.
    /// </summary>
    public static uint[] EnemyUpdatePacketIndexClientsAllHave = new uint[MaxEnemyMoveUpdateGroups];

    public static uint LastReceivedEnemyMovePacketIndex = 0U;

    public static float LastEnemyMovePacketTime = 0f;

    public const float EnemyMovePacketsPerSecond = 10f;

    /// <summary>
    /// Defaults to 0.1 seconds between move packets; EnemyMoveNetworkPacket overwrites it from each
    /// packet it accepts.
    /// </summary>
    public static float EnemyMovePacketFrequency = 1f / EnemyMovePacketsPerSecond; //10packets per second

    /// <summary>
    /// The live enemy roster. List position is not the network index, which lives on the enemy and
    /// in enemiesMap.
    /// </summary>
    public static List<Enemy> enemies = new List<Enemy>();

    public static List<VoxelColliderProxy> voxelColliderProxies = new List<VoxelColliderProxy>();

    public static int VoxelColliderProxiesCount = 0;

    /// <summary>
    /// Maps network index to enemy. Level enemies use 0 upward, and spawned ones use 2000 upward
    /// except in Beneath area 5 level 1. RemoveEnemy never deletes entries.
    /// </summary>
    public static Dictionary<short, Enemy> enemiesMap = new Dictionary<short, Enemy>();

    /// <summary>
    /// Counts registrations this level, not live enemies, and feeds the next automatic index.
    /// </summary>
    public static short totalEnemiesAdded = 0;

    private static SecureInt SEnemiesKilled = new SecureInt(0);

    /// <summary>
    /// Running total of entries across all attacker lists, adjusted alongside list adds and removes
    /// in this class. Update compares it with 2 per player.
    /// </summary>
    private static int NumEnemiesAfterAllPlayers = 0;

    //Enemies after player
    public static List<Enemy> enemiesAfterPlayer = new List<Enemy>(10);

    //Enemies after player
    public static Dictionary<ulong, List<Enemy>> NetEnemiesAfterPlayer = new Dictionary<ulong, List<Enemy>>(4);

    /// <summary>
    /// Match the 2 and 5 passed to Random.Range in the cap rolls, which give caps of 2 to 4.
    /// </summary>
    private const int MinEnemiesAfterPlayer = 2;

    private const int MaxEnemiesAfterPlayer = 5;

    public static List<Enemy> enemiesOnFire = new List<Enemy>();

    public static List<Enemy> enemiesStunned = new List<Enemy>();

    public static List<Enemy> enemiesPoisoned = new List<Enemy>();

    public static List<MinionShieldable> giantMages = new List<MinionShieldable>();

    public static float ChaosTimeRemaining = 0f;

    public static List<EnemyData> DeadEnemies = new List<EnemyData>();

    private const int MaxAttackersPerEnemy = 2;

    /// <summary>
    /// Below this many enemies, multiplayer targeting forces a random living player, and Update
    /// keeps pushing idle enemies onto players.
    /// </summary>
    private const int EnemyCountToStartForcingPlayerAttackers = 11;

    /// <summary>
    /// Snapshot of a dead enemy with enough data to spawn it again at the recorded position with
    /// the same settings, appearance, type and random seed.
    /// </summary>
    public struct EnemyData
    {
        public EnemyData(int enemyIndex, Vector3 position, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance enemyAppearance, Enemy.Type type, int randomSeed)
        {
            this.enemyIndex = enemyIndex;
            this.position = position;
            this.enemySettings = enemySettings;
            this.enemyAppearance = enemyAppearance;
            this.type = type;
            this.randomSeed = randomSeed;
        }

        public int enemyIndex;

        public Vector3 position;

        public EnemySettings enemySettings;

        public EnemyAppearance.EnumEnemyAppearance enemyAppearance;

        public Enemy.Type type;

        public int randomSeed;
    }

    public static PTTRPlayer player;

    /// <summary>
    /// Faction IDs run 0 to 26. The last one is the faction ResetPlayerRelations makes Friendly,
    /// used for recruits and default resurrections.
    /// </summary>
    public const int MaxFactions = 27;

    public const int SpecialFriendlyFaction = 26;

    public static Enemy.PlayerRelation[] FactionRelations = new Enemy.PlayerRelation[MaxFactions];

    public static float[] FactionUneasyTime = new float[MaxFactions];

    public static int[] FactionUneasyHits = new int[MaxFactions];

    /// <summary>
    /// Once false, Update turns every friendly faction Angry each frame until NewLevel sets it back
    /// to true.
    /// </summary>
    public static bool AllowFriendly = true;

    /// <summary>
    /// Scratch arrays for ResurrectEnemies, reused across calls; 32 is the most resurrections one
    /// call can record.
    /// </summary>
    private static int[] resurrectedEnemyDatas = new int[32];

    private static int[] resurrectedEnemyIndices = new int[32];

    //this is used locally to hold the data from each individual enemy to SendEnemyMovePacket
    private static List<byte> EnemyMovePacketBytes = new List<byte>();

    //this is used locally to track how many enemies have been added to a move packet before calling its send
    private static int NumEnemiesAddedToMovePacket = 0;

    /// <summary>
    /// Reused ack buffer, filled by EnemyMoveNetworkPacket for each ack it sends.
    /// </summary>
    private static byte[] moveAckData = new byte[6]; //4 for uint, 1 for group, 1 for rpc
}
