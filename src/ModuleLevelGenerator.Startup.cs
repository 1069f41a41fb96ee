/*
 * Builds and enters a level as a coroutine. It loads and merges the area's module collections,
 * resets per-level run state, and, on a multiplayer client, waits for the host's master seed. It
 * then generates the level, restores the saved player and records the current area, level and
 * class. After that it sets up sound occlusion, gravity and lighting. The host or single player
 * places props, weapons, starting gear and enemies, while a client rebuilds shop stock and
 * starting items from the shared levelRNG. Finally it warps the player, waits for resources and
 * the host, and fades in while LoadBackgroundImage fades the loading background alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class ModuleLevelGenerator : MonoBehaviour {

/// <summary>
/// Unity runs this coroutine on start; each yield hands control back for a frame, so later steps
/// rely on the flags set earlier to tell other code that generation is still in progress.
/// </summary>
IEnumerator Start () {

// Load the module collections

AsyncOperationHandle<ModuleCollection> backupMCLoaded = Addressables.LoadAssetAsync<ModuleCollection>(backupModuleCollectionRef);
// Both loads are started before the wait below so they run at the same time; the main collection
// is picked by indexing the per-area references with CurrentArea.
AsyncOperationHandle<ModuleCollection> mainMCLoaded = Addressables.LoadAssetAsync<ModuleCollection>(areaModuleCollectionsRefs[Beneath.CurrentArea]);
while (!backupMCLoaded.IsDone || !mainMCLoaded.IsDone)
    yield return null;

// The backup asset is cloned so that ReplaceIfNotEmpty changes the copy and leaves the loaded
// asset untouched; its handle is released only after the clone exists.
useModuleCollection = Instantiate(backupMCLoaded.Result);
Addressables.Release(backupMCLoaded);
useModuleCollection.ReplaceIfNotEmpty(mainMCLoaded.Result);
// The main collection is released only after ReplaceIfNotEmpty has used its Result; releasing it
// earlier would pass in an asset whose handle is already gone.
Addressables.Release(mainMCLoaded);

DifficultyManager.SetMode(true);

// These flags are cleared before the host wait so that values left from a previous level cannot
// end the wait early or leave enemies marked for destruction.
DestroyAllOriginalEnemies = false;
DestroyAllSpawnedEnemies = false;
GeneratingLevel = true;
StartedFadingIntoLevel = false;
LoadingIndicator.Loading = true;

Beneath.ExitOpenProgress = 0.0f;
Beneath.ExitOpenedFromHost = false;

HasMasterSeedFromHost = false;
HasBeginPlayingFromHost = false;

// Wait for the master seed to come from the host

float timeout = Time.time + 90f;
// Only a multiplayer client loops here; host and single player fail the first test and go straight
// on. The client stops waiting after 90 seconds of scaled time even if no seed arrived, and the
// seed setup below runs either way.
while (NetworkManager.IsMultiplayerAndNotHost && (ClientLoadWaiting || !HasMasterSeedFromHost) && Time.time < timeout)
    yield return null;

// Set the network seed as the global start RNG seed

if (NetworkManager.IsMultiplayerAndNotHost) SetupRunRandomInfoFromMasterSeed();

// Load the background image

if (!Beneath.InTransition)
{
    // Area and level pick the background; area 4 uses one image for every level, and any pair not
    // listed falls back to the caves image. The coroutine is started, not awaited, so it fades in
    // while generation runs.
    if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0) StartCoroutine(LoadBackgroundImage(cavesBackgroundAssetRef));
    else if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 1) StartCoroutine(LoadBackgroundImage(caves2BackgroundAssetRef));
    else if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 2) StartCoroutine(LoadBackgroundImage(caves3BackgroundAssetRef));
    else if (Beneath.CurrentArea == 1 && Beneath.CurrentLevel == 0) StartCoroutine(LoadBackgroundImage(crystalCavernsBackgroundAssetRef));
    else if (Beneath.CurrentArea == 1 && Beneath.CurrentLevel == 1) StartCoroutine(LoadBackgroundImage(crystalCaverns2BackgroundAssetRef));
    else if (Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 0) StartCoroutine(LoadBackgroundImage(ruinsBackgroundAssetRef));
    else if (Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 1) StartCoroutine(LoadBackgroundImage(ruins2BackgroundAssetRef));
    else if (Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 2) StartCoroutine(LoadBackgroundImage(ruins3BackgroundAssetRef));
    else if (Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 0) StartCoroutine(LoadBackgroundImage(islandsBackgroundAssetRef));
    else if (Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 1) StartCoroutine(LoadBackgroundImage(islands2BackgroundAssetRef));
    else if (Beneath.CurrentArea == 4) StartCoroutine(LoadBackgroundImage(constructBackgroundAssetRef));
    else if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0) StartCoroutine(LoadBackgroundImage(fireAndBloodBackgroundAssetRef));
    else if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1) StartCoroutine(LoadBackgroundImage(fireAndBlood2BackgroundAssetRef));
    else StartCoroutine(LoadBackgroundImage(cavesBackgroundAssetRef)); // Panic
}

// Set the lighting up

SetupLighting();

// Pre Load the items

Beneath.PreLoadItems(EntityManager.MainPlayer);

// Generate the level

GenerationFailed = false;
// Generation is awaited in full; GenerationFailed is cleared just above so a failure from an
// earlier attempt cannot trigger the early exit.
yield return StartCoroutine(GenerateLevel());

// If the generation failed then it's hard reseting back to the menu

if (GenerationFailed) yield break;

// Load our current info into our player <<< This needs to be done AFTER the level gen because it will override items etc.

Beneath.LoadSavedWeapons      (EntityManager.MainPlayer);
Beneath.LoadSavedWeapons2     (EntityManager.MainPlayer);
Beneath.LoadItems             (EntityManager.MainPlayer);
Beneath.LoadSavedPlayerBoosts (EntityManager.MainPlayer);
Beneath.LoadSavedPlayerHealthAndPower(EntityManager.MainPlayer);

// Let the game know we ARE in a run now

Beneath.AliveInRun = true;
// The area, level and class are saved only after the player data has been loaded, and
// SaveIfChanged(true) is asked to write them at once.
hasLoadedSavedPlayerData = true;
Beneath.SetSavedValue(Beneath.SavedValues.CurrentArea, Beneath.CurrentArea);
Beneath.SetSavedValue(Beneath.SavedValues.CurrentLevel, Beneath.CurrentLevel);
Beneath.SetSavedValue(Beneath.SavedValues.CurrentClass, (int)Beneath.CurrentClass);
Beneath.SaveIfChanged(true);

// Close the exit door for all scenarios

Beneath.ExitOpenProgress = Beneath.InTransition ? 1.0f : 0.0f;

// Pursuer reset

Beneath.PursuerActive = false;
Beneath.PursuerProgress = 0.0f;

// Challenge room reset

Beneath.InChallenge = false;
Beneath.ChallengeTimeProgress = 0.0f;
Beneath.EndChallengeTimeProgress = 0.0f;
Beneath.ChallengeCompleteTime = 0.0f;

// Captive room reset

Beneath.InCaptiveRoom = false;

// Boss fight reset

Beneath.InBossFightIntro = false;
Beneath.InBossFight      = false;
Beneath.BossStopMusic    = false;
Beneath.BossKilledThisLevel = false;

// Shop reset

Beneath.InShop = false;
Beneath.HasPurchasedGuidingLight = false;
Beneath.ForceGuidingLight = false;

// Debugging reset

EnemyGhost.SecondRatePursuerDistance = -1.0f;

// The level counts as a non-combat zone exactly when it is a transition level.
GameManager.InNonCombatZone = Beneath.InTransition;

// Combat is blocked both before and after the one-frame wait, so the second write also overrides
// anything that enabled it during that frame.
EntityManager.EnemiesCanStartCombat = false;

// Wait a frame

int numFrames = Time.frameCount;
// The loop yields until the frame counter has moved on by at least one frame.
while (Time.frameCount - numFrames < 1)
    yield return null;

EntityManager.EnemiesCanStartCombat = false;

// Sort out the sound zones

if (Beneath.CurrentArea != 3 && Beneath.CurrentArea != 5 && !Beneath.InTransition)
{
    // Portal connections are searched for in every area except 3 and 5 and outside transitions, so
    // area 4 gets them even though it skips the zone graph below.
    FindPortalConnections();
}

// The full zone graph is prepared, connected, counted, then the default zone is removed and the
// pathfinder globals cleared, in that order. Every other case only sets a level-wide default
// reverb size.
if (Beneath.CurrentArea != 3 && Beneath.CurrentArea != 5 && Beneath.CurrentArea != 4 && !Beneath.InTransition)
{
    SoundOcclusionListener soundOcclusionListener = UnityEngine.Object.FindObjectOfType<SoundOcclusionListener>();
    soundOcclusionListener.BeneathPrepareZones();
    soundOcclusionListener.CreateZoneConnectionsScene(ref SoundOcclusionManager.zones, ref SoundOcclusionManager.portals);
    soundOcclusionListener.UpdateAllCounts();
    SoundOcclusionListener.RemoveDefaultSoundOcclusionZone();
    JALVIRIO.SoundOcclusionPathfinder.ClearGlobals();
}
else if (Beneath.InTransition) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Transition);
else if (Beneath.CurrentArea == 3) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Islands);
else if (Beneath.CurrentArea == 4)
{
    // Yucky!
    if (Beneath.CurrentTricksterRoom == 1) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Construct_Disco);
    else if (Beneath.CurrentTricksterRoom == 0) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Huge); // Boss
    else if (Beneath.CurrentTricksterRoom == 2) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Huge); // Gun
    else if (Beneath.CurrentTricksterRoom == 3) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Large); // Parkour
    else if (Beneath.CurrentTricksterRoom == 4) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Arena); // Combat
    else SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Construct_Hub);
}
else if (Beneath.CurrentArea == 5)
{
    // F&B
    if (Beneath.CurrentLevel == 1) SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.Fire_and_Blood);
    else
    {
        // First we need to make a set of coordinate bounds but for this we will do it via a spawned in zone
        
        SoundOcclusionListener soundOcclusionListener = UnityEngine.Object.FindObjectOfType<SoundOcclusionListener>();
        // For level 0 of area 5 (any level other than 1), one large zone is spawned with an extent
        // of 10000 units. It is made the listener's current zone directly, since the zone graph
        // setup above is skipped for this area.
        GameObject gobj = new GameObject("FireBloodLargeSoundOcclusionZone", typeof(SoundOcclusionZone));
        SoundOcclusionZone zone = gobj.GetComponent<SoundOcclusionZone>();
        
        zone.reverbRoomSize = SoundOcclusionZone.ReverbRoomSize.Fire_and_Blood;
        
        zone.UpdateBounds(PrideTor.Vector3Zero, new Vector3(10000.0f, 10000.0f, 10000.0f));
        
        soundOcclusionListener.currentSoundOcclusionZone = zone;
        soundOcclusionListener.hasCurrentSoundOcclusionZone = true;
        
        // Now we need to loop through all modules and find the shop

        for (int i = 0, iLen = specialModules.Count; i < iLen; ++i)
        {
            // Only the first shop found is linked because of the break; if there is no shop, the
            // large zone keeps no connections.
            Module specialModule = specialModules[i];
            if (specialModule.isShop)
            {
                SoundOcclusionZone shopZone = specialModule.GetComponentInChildren<SoundOcclusionZone>();
                shopZone.UpdateBoundsReenableIfReqiured();
                SoundOcclusionPortal shopPortal = specialModule.GetComponentInChildren<SoundOcclusionPortal>();

                // Then we have the dynamic reverb zone connected to the shop zone and vice versa

                SoundOcclusionZoneConnectionNew connection;

                // Each link uses the shop portal as both its start and end, with distance 0. The
                // shop zone points to the large zone and the large zone points back. Both arrays
                // are replaced, not appended to, so any earlier connections on these zones are
                // dropped.
                connection = new SoundOcclusionZoneConnectionNew();
                connection.distance = 0.0f;
                connection.startPortalID = shopPortal.uniqueId;
                connection.endPortalID = shopPortal.uniqueId;
                connection.connectedZoneID = zone.uniqueId;
                shopZone.connectedZonesNew = new SoundOcclusionZoneConnectionNew[] { connection };

                connection = new SoundOcclusionZoneConnectionNew();
                connection.distance = 0.0f;
                connection.startPortalID = shopPortal.uniqueId;
                connection.endPortalID = shopPortal.uniqueId;
                connection.connectedZoneID = shopZone.uniqueId;
                zone.connectedZonesNew = new SoundOcclusionZoneConnectionNew[] { connection };
                
                // Counts are refreshed only after both connection arrays are assigned.
                shopZone.UpdateCounts();
                zone.UpdateCounts();
                
                break;
            }
        }
    }
}

// Set the gravity
if (Beneath.CurrentArea == 3)
    Physics.gravity = new Vector3(0, -5.5f, 0);
else Physics.gravity = new Vector3(0, -9.81f, 0);

// Another stupid exception

if (Beneath.CurrentArea == 2)
{
    // In area 2 a fresh light is parented to the main camera at its origin, so it follows the view
    // with intensity 0.4 and range 40.
    Light light = (new GameObject()).AddComponent<Light>();
    light.transform.SetParent(Camera.main.transform);
    light.transform.localPosition = Vector3.zero;
    light.intensity = 0.4f;
    light.range = 40.0f;
}

// Only the host or single player places content; clients rebuild only what must match from the
// shared RNG.
if (NetworkManager.IsSinglePlayerOrHost)
{
    // Keep enemies away from the spawn point

    GameObject gobj = new GameObject("No Enemies At SPAWN!", typeof(BeneathNoEnemyArea));
    // With no parent, localPosition is the world position, so the no-enemy volume sits on the
    // start point at a scale of 20 by 10 by 20.
    gobj.transform.localPosition = level.startPosition;
    gobj.transform.localScale = new Vector3(20, 10, 20);
    noEnemyAreas.Add(gobj.GetComponent<BeneathNoEnemyArea>());

    // It's rough but we need to discount it during F&B Second Level because it's a bit of a spawner hellhole
    bool fireBloodSecond = Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1;

    // Transition doesn't need any enemies and we can skip a bunch of difficulty scaling etc.
    if (!Beneath.InTransition)
    {
        DestroyAllOriginalEnemies = false;
        DestroyAllSpawnedEnemies = false;
        // Generate a deterministic random number just for weapons

        int eggSalad = Beneath.CurrentMasterSeed * (Beneath.CurrentArea * Beneath.CurrentLevel);
        // Example: seed 7, area 2, level 1 gives 14 and a remainder of 4. Area 0 or level 0 always
        // gives 0, and a negative product gives a remainder down to -4, since C# keeps the sign.
        // The client computes the same value for its shop stock.
        int grapeSalad = eggSalad % 5;

        // Enviromental stuff

        PlaceProps();

        // Don't have them in arena and center
        if (Beneath.CurrentArea != 4 && !fireBloodSecond) PlaceWeapons(grapeSalad);
        else CreateAvailableWeaponsArray();

        // Sort out starting weapons/shields if were at the starting location
        if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0 && startRoom)
        {
            // Increment for analytics
            Beneath.IncrementSavedValue(Beneath.SavedValues.NumRuns);

            // Weapon tiers are checked from strongest to weakest, so at most one starting weapon
            // spawns. A levelRNG draw is used only when a tier is unlocked.
            if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.StartingWeapon3))
            {
                // Strong
                BeneathWeaponInfo weapon = startWeaponsStrong[levelRNG.Range(0, startWeaponsStrong.Length)];
                // The weapon's shop offset is moved into the start point's space, and its rotation
                // is composed with the point's rotation.
                EntityManager.CreateWeapon(weapon.weaponInfo.assetRef, startRoom.startWeaponPoint.TransformPoint(weapon.shopOffsetPosition), startRoom.startWeaponPoint.rotation * weapon.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)weapon.goldCost, false, true, true, false, false, false, false, true, true);
            }
            else if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.StartingWeapon2))
            {
                // Medium
                BeneathWeaponInfo weapon = startWeaponsMedium[levelRNG.Range(0, startWeaponsMedium.Length)];
                EntityManager.CreateWeapon(weapon.weaponInfo.assetRef, startRoom.startWeaponPoint.TransformPoint(weapon.shopOffsetPosition), startRoom.startWeaponPoint.rotation * weapon.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)weapon.goldCost, false, true, true, false, false, false, false, true, true);
            }
            else if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.StartingWeapon1))
            {
                // Weak
                BeneathWeaponInfo weapon = startWeaponsWeak[levelRNG.Range(0, startWeaponsWeak.Length)];
                EntityManager.CreateWeapon(weapon.weaponInfo.assetRef, startRoom.startWeaponPoint.TransformPoint(weapon.shopOffsetPosition), startRoom.startWeaponPoint.rotation * weapon.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)weapon.goldCost, false, true, true, false, false, false, false, true, true);
            }
            // The shield check is independent of the weapon check, so one weapon and one shield
            // can both spawn.
            if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.StartingShield2))
            {
                // Strong
                BeneathWeaponInfo shield = startShieldsStrong[levelRNG.Range(0, startShieldsStrong.Length)];
                EntityManager.CreateWeapon(shield.weaponInfo.assetRef, startRoom.startShieldPoint.TransformPoint(shield.shopOffsetPosition), startRoom.startShieldPoint.rotation * shield.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)shield.goldCost, false, true, true, false, false, false, false, true, true);
            }
            else if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.StartingShield1))
            {
                // Weak
                BeneathWeaponInfo shield = startShieldsWeak[levelRNG.Range(0, startShieldsWeak.Length)];
                EntityManager.CreateWeapon(shield.weaponInfo.assetRef, startRoom.startShieldPoint.TransformPoint(shield.shopOffsetPosition), startRoom.startShieldPoint.rotation * shield.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)shield.goldCost, false, true, true, false, false, false, false, true, true);
            }

            // Island artifact
            if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0)
            {
                // The artifact appears only after the first boss has been beaten at least once
                // according to saved progression.
                BeneathWeaponInfo artifact = islandArtifact;
                EntityManager.CreateWeapon(artifact.weaponInfo.assetRef, startRoom.islandArtifactPoint.TransformPoint(artifact.shopOffsetPosition), startRoom.islandArtifactPoint.rotation * artifact.shopOffsetRotation, PrideTor.Vector3Zero, 0, 0, 0, (ushort)artifact.goldCost, false, true, true, false, true, false, false, true, false);
            }

            // Sort the starting item
            int availableItemNum = 50;
            // Candidates are drawn until CanSpawnItem accepts one; it receives the attempt count
            // and may swap in a different item through its out parameter, so the final item can
            // differ from the drawn one.
            int attempts = 0;

            Beneath.Item startingItem;
            do
            {
                startingItem = (Beneath.Item)levelRNG.Range(0, availableItemNum);
                ++attempts;
            }
            while (!Beneath.CanSpawnItem(startingItem, attempts, out startingItem));

            // The vending machine receives the item index offset by 5.
            EntityManager.CreateVendingMachine(startRoom.startingItem1.position, startRoom.startingItem1.rotation, (int)startingItem + 5, true);

            // Each extra free item reruns the same loop, so unlocking it uses more levelRNG draws
            // before anything placed later.
            if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.FreeItem1))
            {
                availableItemNum = 50;
                attempts = 0;

                Beneath.Item startingItem2;
                do
                {
                    startingItem2 = (Beneath.Item)levelRNG.Range(0, availableItemNum);
                    ++attempts;
                }
                while (!Beneath.CanSpawnItem(startingItem2, attempts, out startingItem2));

                EntityManager.CreateVendingMachine(startRoom.startingItem2.position, startRoom.startingItem2.rotation, (int)startingItem2 + 5, true);
            }

            if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.FreeItem2))
            {
                availableItemNum = 50;
                attempts = 0;

                Beneath.Item startingItem3;
                do
                {
                    startingItem3 = (Beneath.Item)levelRNG.Range(0, availableItemNum);
                    ++attempts;
                }
                while (!Beneath.CanSpawnItem(startingItem3, attempts, out startingItem3));

                EntityManager.CreateVendingMachine(startRoom.startingItem3.position, startRoom.startingItem3.rotation, (int)startingItem3 + 5, true);
            }
        }

        // Weapon spawn props

        BeneathWeaponSpawnProp[] weaponSpawnProps = UnityEngine.Object.FindObjectsOfType<BeneathWeaponSpawnProp>();
        for (int i = 0, iLen = weaponSpawnProps.Length; i < iLen; ++i)
        {
            weaponSpawnProps[i].InstantiateThePrefab();
        }

        // Not needed for tutorial

        if (!noEnemies)
        {
            // Area 2 places enemies with 1.0 and most other areas with 0.21. Area 4 only sets up
            // the progression enemy count, and the second Fire and Blood level places none here.
            if (Beneath.CurrentArea == 2) PlaceEnemies(1.0f);
            else if (Beneath.CurrentArea == 4)
            {
                // When the module info is missing, the enemy count falls back to 1; in multiplayer
                // the match info is synced after the count is set.
                if (Beneath.CurrentTricksterRoom >= 0 && NetworkManager.IsSinglePlayerOrHost)
                {
                    LevelProgression.Instance.Reset();
                    var triInfo = UnityEngine.Object.FindObjectOfType<TRIModuleInfo>();
                    if (triInfo)
                    {
                        LevelProgression.Instance.SetNumEnemies(triInfo.numEnemies);
                        triPursuerPos = triInfo.pursuerPosition.position;
                    } else LevelProgression.Instance.SetNumEnemies(1);
                    if (NetworkManager.IsMultiplayer) NetSceneManager.Instance.MatchInfoSync();
                }
            }
            else if (!fireBloodSecond) PlaceEnemies(0.21f);

            // Do your thing special boss >:)
            if (necromancerBossSetup != null)
            {
                // Each boss setup that exists spawns its enemies from levelRNG, so their order of
                // calls affects the draws that follow.
                necromancerBossSetup.SpawnEnemies(levelRNG);
                necromancerBossSetup.PostEnemySpawnSetup();
            }
            if (islBossSetup != null)
            {
                islBossSetup.SpawnEnemies(levelRNG);
                islBossSetup.PostEnemySpawnSetup();
            }
            if (tricksterBossSetup != null)
            {
                tricksterBossSetup.SpawnEnemies(levelRNG);
            }
            if (firBossSetup)
            {
                firBossSetup.SpawnEnemies(levelRNG);
            }
        }

        // Other special modules

        for (int i = 0; i < specialModules.Count; ++i)
        {
            // Captive and challenge rooms resolve their enemies after normal placement, so they
            // run after the enemy spawns above.
            if (specialModules[i].isCaptiveRoom)
            {
                specialModules[i].GetComponent<CaptiveRoom>().ResolveEnemies();
            }
            else if (specialModules[i].isChallengeRoom)
            {
                specialModules[i].GetComponent<ChallengeRoom>().ResolveEnemies();
            }
        }

        // Fir
        
        if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0) PlacePursuersInFir();
    }

    // For testing or a boss skip, the start is moved 5 units behind the challenge gate, opposite
    // its forward direction, so the player starts outside the arena.
    if (TestingNecromancer || Beneath.SkipToBossNecromancer)
    {
        // Load where the boss is but *outside* of the arena so the player can test the other items
        if (necromancerBossSetup != null && Beneath.CurrentArea == 2 && Beneath.CurrentLevel == 2)
            level.startPosition = necromancerBossSetup.challengeGate.transform.position + necromancerBossSetup.challengeGate.transform.forward * -5.0f;
    }

    // The Aberration skip moves the start the same way, 5 units behind the inner gate collision.
    if (Beneath.SkipToBossAberration && islBossSetup != null && Beneath.CurrentArea == 3 && Beneath.CurrentLevel == 1)
        level.startPosition = islBossSetup.innerGateClosedCollision.transform.position + islBossSetup.innerGateClosedCollision.transform.forward * -5.0f;
}
else // We are a client
{
    if (!Beneath.InTransition)
    {
        // The client clears the same flags and derives grapeSalad exactly as the host does, so
        // shop stock built from levelRNG can match.
        DestroyAllOriginalEnemies = false;
        DestroyAllSpawnedEnemies = false;
        
        int eggSalad = Beneath.CurrentMasterSeed * (Beneath.CurrentArea * Beneath.CurrentLevel);
        int grapeSalad = eggSalad % 5;
        
        // Shops generate enough item stock for all players in the lobby so we need to sync our stocks
        
        for (int i = 0, iLen = specialModules.Count; i < iLen; ++i)
        {
            Module specialModule = specialModules[i];
            if (specialModule.isShop)
            {
                BeneathShop shop = specialModule.GetComponentInChildren<BeneathShop>();
                // Each shop rebuilds its stock from the shared levelRNG and grapeSalad instead of
                // receiving it.
                shop.ClientGenerateStock(levelRNG, grapeSalad);
            }
        }
    }
    
    // Advance the level RNG depending on our place in the player list
    
    int loopNum = levelRNG.Range(1, 5) * NetworkManager.OurPlayerListIndex;
    // The RNG is advanced by a count that scales with player index. Example: index 2 with a first
    // draw of 3 gives 6 discarded draws, while index 0 discards none.
    for (int l = 0; l < loopNum; ++l)
    {
        int temp = levelRNG.Range(1, 5);
    }
    
    // Sort out starting items

    if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0 && startRoom != null)
    {
        // Ten draws are discarded before the starting item roll, so the client's roll starts from
        // a later point in the sequence.
        for (int i = 0; i < 10; ++i) levelRNG.Range(0, 1);

        // Sort the starting item
        int availableItemNum = 50;
        int attempts = 0;

        Beneath.Item startingItem;
        do
        {
            startingItem = (Beneath.Item)levelRNG.Range(0, availableItemNum);
            ++attempts;
        }
        while (!Beneath.CanSpawnItem(startingItem, attempts, out startingItem));

        // The client creates its own starting vending machines locally, using the same
        // draw-until-accepted loop as the host.
        EntityManager.CreateVendingMachine(startRoom.startingItem1.position, startRoom.startingItem1.rotation, (int)startingItem + 5, true);

        if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.FreeItem1))
        {
            availableItemNum = 50;
            attempts = 0;

            Beneath.Item startingItem2;
            do
            {
                startingItem2 = (Beneath.Item)levelRNG.Range(0, availableItemNum);
                ++attempts;
            }
            while (!Beneath.CanSpawnItem(startingItem2, attempts, out startingItem2));

            EntityManager.CreateVendingMachine(startRoom.startingItem2.position, startRoom.startingItem2.rotation, (int)startingItem2 + 5, true);
        }

        if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.FreeItem2))
        {
            availableItemNum = 50;
            attempts = 0;

            Beneath.Item startingItem3;
            do
            {
                startingItem3 = (Beneath.Item)levelRNG.Range(0, availableItemNum);
                ++attempts;
            }
            while (!Beneath.CanSpawnItem(startingItem3, attempts, out startingItem3));

            EntityManager.CreateVendingMachine(startRoom.startingItem3.position, startRoom.startingItem3.rotation, (int)startingItem3 + 5, true);
        }
    }

    // Fir too
    
    if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 0) PlacePursuersInFir();
}

// Boss setups
if (necromancerBossSetup != null)
{
    // Post-spawn boss setup runs here for every peer, including clients and hosts that skipped the
    // enemy block above.
    necromancerBossSetup.PostEnemySpawnSetup();
}
if (islBossSetup != null)
{
    islBossSetup.PostEnemySpawnSetup();
}

// Reset the boss skips
Beneath.SkipToBossNecromancer = false;
// Boss skip flags are cleared after use, so they affect only this one load.
Beneath.SkipToBossAberration = false;
Beneath.SkipToBossTrickster = false;
Beneath.SkipToBossTheEnd = false;

// Offset the player so they don't overlap

if (NetworkManager.IsMultiplayer)
{
    // Players with list index 0 to 3 are offset to separate corners around the start; for example,
    // index 3 is moved 0.5 along x and 0.5 along z. Higher indexes get no offset.
    if (NetworkManager.OurPlayerListIndex == 0) level.startPosition += new Vector3(-0.5f,  0.0f, -0.2f);
    if (NetworkManager.OurPlayerListIndex == 1) level.startPosition += new Vector3( 0.5f,  0.0f, -0.2f);
    if (NetworkManager.OurPlayerListIndex == 2) level.startPosition += new Vector3(-0.5f,  0.0f,  0.5f);
    if (NetworkManager.OurPlayerListIndex == 3) level.startPosition += new Vector3( 0.5f,  0.0f,  0.5f);
}

// WARP

EntityManager.MainPlayerTransform.SetPositionAndRotation(level.startPosition + Vector3.up * 1.9f, level.startRotation);
EntityManager.MainPlayer.SetRotation(level.startRotation);
EntityManager.MainPlayer.CorrectiveTeleport(level.startPosition + Vector3.up * 1.9f);

// Optimisation

if (!Beneath.InTransition)
{
    if (Beneath.CurrentArea == 0) ObjectUtils.ActivateGameobjects(cavAreaObjects);
    else if (Beneath.CurrentArea == 1) ObjectUtils.ActivateGameobjects(cryAreaObjects);
    else if (Beneath.CurrentArea == 2) ObjectUtils.ActivateGameobjects(ruiAreaObjects);
    else if (Beneath.CurrentArea == 3)
    {
        // All 32 layers are culled just inside the far clip plane, measured spherically; for
        // example, a far plane of 1000 gives 999.9.
        float farClipPlane = CharacterManager.player.mainCamera.farClipPlane;
        float[] cullingMask = new float[32];
        for (int i = 0; i < 32; ++i)
        {
            cullingMask[i] = farClipPlane - 0.1f;
        }
        CharacterManager.player.mainCamera.layerCullDistances = cullingMask;
        CharacterManager.player.mainCamera.layerCullSpherical = true;
        ObjectUtils.ActivateGameobjects(islAreaObjects);
    }
    else if (Beneath.CurrentArea == 4) ObjectUtils.ActivateGameobjects(triAreaObjects);
    else if (Beneath.CurrentArea == 5)
    {
        float farClipPlane = CharacterManager.player.mainCamera.farClipPlane;
        float[] cullingMask = new float[32];
        for (int i = 0; i < 32; ++i)
        {
            cullingMask[i] = farClipPlane - 0.1f;
        }
        CharacterManager.player.mainCamera.layerCullDistances = cullingMask;
        CharacterManager.player.mainCamera.layerCullSpherical = true;

        // Level 1 of area 5 activates the boss area objects, and other levels activate the normal
        // set.
        if (Beneath.CurrentLevel == 1) ObjectUtils.ActivateGameobjects(firBossAreaObjects);
        else ObjectUtils.ActivateGameobjects(firAreaObjects);
    }
}

// Stop opening the level and begin the play!

if (NetworkManager.IsMultiplayerAndNotHost) SendBeneathLoadForHost();
else if (NetworkManager.IsMultiplayerAndHost) SendBeginPlayingToClients();

// One frame passes after the network messages before the resource wait starts.
yield return null;

// Wait for the enemies to be updated

float resourceLoadTimeout = Time.realtimeSinceStartup + 10.0f;
// The wait uses real time, so it is not affected by timeScale, and it gives up after 10 seconds
// even if appearances or materials are still loading.
while ((Time.realtimeSinceStartup < resourceLoadTimeout) && (PTTRResourceManager.NumLoadingEnemyAppearances > 0 || PTTRResourceManager.NumLoadingMaterialResources > 0))
{
    yield return null;
}

// Clearing these flags ends the loading state before the player is given control.
GeneratingLevel = false;
LoadingIndicator.Loading = false;
TNet.UnityTools.ClearPrefabCache();

// Let the player go!

PTTRPlayer.UseGravity = true;
PTTRPlayer.CanControl = true;

// Wait for everyone to have loaded

timeout = Time.time + 65f;
// Only a client waits for the host's begin-playing message, for up to 65 seconds of scaled time.
while (NetworkManager.IsMultiplayerAndNotHost && !HasBeginPlayingFromHost && Time.time < timeout)
    yield return null;

// Pop off this set for now

JALVIRIOSoundManager.StopLoadingSnapshot();

// Only begin fading into the level after the loading snapshot has been popped
StartedFadingIntoLevel = true;
// Setting StartedFadingIntoLevel also changes the loop condition in LoadBackgroundImage.
ResumingRun = false;
StartCoroutine(FadeIntoLevel());

// Area 5 starts combat at once on the host or in single player.
if (Beneath.CurrentArea == 5 && NetworkManager.IsSinglePlayerOrHost) EntityManager.StartCombat();

// Achievements

if (Beneath.CurrentArea == 1) StatsManager.UnlockAchievement("Progress");
else if (Beneath.CurrentArea == 2) StatsManager.UnlockAchievement("Archaeologist");
else if (Beneath.CurrentArea == 3) StatsManager.UnlockAchievement("Into Another Dimension");
else if (Beneath.CurrentArea == 4) StatsManager.UnlockAchievement("Virtual Reality");
else if (Beneath.CurrentArea == 5 && !Beneath.InTransition) StatsManager.UnlockAchievement("Ancient Battlefield");

}

/// <summary>
/// Shows the loading canvas and fades both background images in from fully transparent once their
/// sprite has loaded.
/// </summary>
IEnumerator LoadBackgroundImage(AssetReference assetRef) {
    // The canvas is made fully opaque, and both images start white with alpha 0, so nothing shows
    // until the sprite arrives.
    this.loadingCanvas.gameObject.SetActive(true);
    this.loadingCanvasGroup.alpha = 1f;
    Color colour = Color.white;
    colour.a = 0.0f;
    this.loadingBackground1.color = colour;
    this.loadingBackground2.color = colour;
    // The handle is kept in a field and is not released in this method.
    this.backgroundAssetHandle = Addressables.LoadAssetAsync<Sprite>(assetRef);
    
    this.backgroundAssetHandle.Completed += 
        h =>
            {
                // On failure the key and whether it is valid are logged, and loadedBackground is
                // left as it was.
                if (h.Status == AsyncOperationStatus.Failed)
                {
                    Debug.LogError("Failed to load background image " + assetRef + " : " + assetRef.RuntimeKeyIsValid());
                }
                else
                {
                    // Both images share the one sprite, and loadedBackground lets the fade below
                    // begin advancing.
                    this.loadingBackground1.sprite = h.Result;
                    this.loadingBackground2.sprite = h.Result;
                    this.loadedBackground = true;
                }
            };

    // t rises by 0.3 per unscaled second only after loading, so a full fade takes about 3.3
    // seconds. Alpha is t squared, so at t 0.5 it is 0.25. The loop keeps running while
    // StartedFadingIntoLevel is set, even after t reaches 1.
    float t = 0.0f;
    while (t < 1.0f || StartedFadingIntoLevel)
    {
        if (this.loadedBackground) { t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 0.3f); }
        colour.a = t * t;
        this.loadingBackground1.color = colour;
        this.loadingBackground2.color = colour;
        yield return null;
    }
    
    yield break;

}

}
