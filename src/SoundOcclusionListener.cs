/*
 * Tracks which occlusion zone holds the listener, blends FMOD reverb snapshots from that zone's
 * room size and its nearest portal, and refreshes registered occlusion sources in batches of up to
 * 50 per frame. Zones and portals live in SoundOcclusionManager's static arrays. A zone's
 * touchingZoneIDs index the portal array, and a portal's touchingZoneIDs index the zone array.
 * Those links are built either in the editor (Calculate, then CreateZoneConnectionsScene) or at
 * runtime for generated levels (BeneathPrepareZones). GetPointDistanceFromListener then uses the
 * precomputed zone connections to estimate how far a sound travels through portals. Snapshot
 * handles are static and created only by the first listener's Awake, which must run before
 * OnEnable writes their parameters.
 */
using System;
using System.Collections.Generic;

using Rewired;
using JALVIRIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SoundOcclusionListener : MonoBehaviour
{
    /// <summary>
    /// One entry per reverb room size. It holds a started snapshot instance, the id of its
    /// Reverb_Intensity parameter and the blend weight last computed for it, from 0 to 1.
    /// </summary>
    private class FModReverbZoneInfo
    {
        public FMOD.Studio.EventInstance fmodEventInstance;
        public FMOD.Studio.PARAMETER_ID fmodParameterId = new FMOD.Studio.PARAMETER_ID();
        public float value;
    };

    /// <summary>
    /// Every loop over this array starts at 1, so slot 0 stays null and room size 0 means no
    /// snapshot and no reverb.
    /// </summary>
    private static FModReverbZoneInfo[] reverbZoneData = new FModReverbZoneInfo[SoundOcclusionZone.NumReverbRoomSizeTypes];

    public SoundOcclusionZone currentSoundOcclusionZone = null;
    /// <summary>
    /// Set to true together with every assignment of currentSoundOcclusionZone.
    /// RemoveDefaultSoundOcclusionZone reads it to decide whether the listener must search for a
    /// new zone.
    /// </summary>
    public bool hasCurrentSoundOcclusionZone = false;
    public SoundOcclusionPortal closestPortal;

    /// <summary>
    /// These statics outlive a listener, so OnDestroy puts them back to their starting values for
    /// the next level.
    /// </summary>
    public static string DebugReverbZone = "";
    public static SoundOcclusionZone.ReverbRoomSize levelDefaultRoomSize = SoundOcclusionZone.ReverbRoomSize.Huge;
    /// <summary>
    /// Scales the 10 unit radius within which a nearby portal starts blending in the neighbouring
    /// zone's reverb.
    /// </summary>
    public static float blendDistanceMod = 1.0f;

    /// <summary>
    /// OnDestroy does not clear this flag, so snapshots started by the first listener are reused by
    /// every later one.
    /// </summary>
    static bool InitialisedGlobals = false;
    public static bool HasInstance = false;

    private List<SoundOcclusionSource> soundOcclusionSources = new List<SoundOcclusionSource>();
    private int updatingOcclusionSourcesCount = 0;
    private int currentUpdatingOcclusionSourcesCount = 0;

    /// <summary>
    /// Round-robin cursor into soundOcclusionSources, carried across frames so each frame continues
    /// where the last one stopped.
    /// </summary>
    private int occlusionSourceUpdateIndex = 0;
    private const int SoundOcclusionSourcesToUpdatePerFrame = 50;

    [NonSerialized]
    public Vector3 currentPosition = Vector3.zero;

    /// <summary>
    /// Falls back to a scene search when the static is empty, for example when called before any
    /// listener's Awake.
    /// </summary>
    public static SoundOcclusionListener GetInstance()
    {
        if (Instance == null)
        {
            Instance = GameObject.FindObjectOfType<SoundOcclusionListener>();
        }
        return Instance;
    }
    private Vector3 previousUpdatePosition = new Vector3();

    private const float MinMovementForUpdateSqr = 0.25f;

    [NonSerialized]
    public Transform thisTransform;

    private SoundOcclusionZone defaultSoundOcclusionZone;

    private const float MinDistanceForContribution = 10.0f;
    
    public static SoundOcclusionListener Instance;

    public SoundOcclusionZone CurrentSoundOcclusionZone { get { return currentSoundOcclusionZone; } }

    /// <summary>
    /// Registers this listener as the shared instance and with JALVIRIOSoundManager. On first use
    /// it creates and starts one snapshot per room size from 1 upward and looks up each snapshot's
    /// Reverb_Intensity parameter id.
    /// </summary>
    private void Awake()
    {
        thisTransform = transform;

        Instance = this;
        HasInstance = true;

        JALVIRIOSoundManager.SoundOcclusionListener = this;

        if (!InitialisedGlobals)
        {
            InitialisedGlobals = true;
            for (int r = 1; r < SoundOcclusionZone.NumReverbRoomSizeTypes; r++)
            {
                reverbZoneData[r] = new FModReverbZoneInfo();
                reverbZoneData[r].fmodEventInstance = FMODUnity.RuntimeManager.CreateInstance("snapshot:/Reverb Snapshots/" + SoundOcclusionZone.ReverbRoomSizeFmodNames[r]);
                FMOD.Studio.EventDescription ed;
                reverbZoneData[r].fmodEventInstance.getDescription(out ed);
                FMOD.Studio.PARAMETER_DESCRIPTION pd;
                // A failed lookup is only logged and the loop continues, so the remaining room
                // sizes still get their snapshots.
                FMOD.RESULT result = ed.getParameterDescriptionByName("Reverb_Intensity", out pd);
                reverbZoneData[r].fmodParameterId = pd.id;
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError(string.Format("Failed to get FMOD Snapshot parameter (Reverb_Intensity): {0}", result));
                }

                result = reverbZoneData[r].fmodEventInstance.start();
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError(string.Format("Failed to start FMOD Snapshot ({0}): {1}", SoundOcclusionZone.ReverbRoomSizeFmodNames[r], result));
                }
            }
        }
    }

    /// <summary>
    /// Silences every snapshot so no reverb weight lingers from an earlier listener, then picks the
    /// zone at the current position. It depends on reverbZoneData having been filled by Awake.
    /// </summary>
    private void OnEnable()
    {
        thisTransform = transform;
        Instance = this;
        HasInstance = true;

        for (int r = 1; r < SoundOcclusionZone.NumReverbRoomSizeTypes; r++)
        {
            reverbZoneData[r].value = 0.0f;
            reverbZoneData[r].fmodEventInstance.setParameterByID(reverbZoneData[r].fmodParameterId, reverbZoneData[r].value);
        }

        currentPosition = thisTransform.position;
        UpdateContainingZone();
    }

    /// <summary>
    /// Sets each snapshot's intensity to zero but leaves the instances running for reuse, then
    /// restores the static tuning values to their defaults.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        HasInstance = false;

        for (int r = 1; r < SoundOcclusionZone.NumReverbRoomSizeTypes; r++)
        {
            reverbZoneData[r].value = 0.0f;
            reverbZoneData[r].fmodEventInstance.setParameterByID(reverbZoneData[r].fmodParameterId, reverbZoneData[r].value);
        }

        SoundOcclusionListener.DebugReverbZone = "";

        SoundOcclusionListener.levelDefaultRoomSize = SoundOcclusionZone.ReverbRoomSize.Huge;

        SoundOcclusionListener.blendDistanceMod = 1.0f;
    }

    void Start()
    {
        // With no registered zones the listener would have no zone at all, so outside Beneath
        // levels it builds the catch-all default zone.
        if (SoundOcclusionManager.zonesLength == 0 && !GameManager.IsBeneath)
        {
            SetupDefaultZone();
        }
    }

    /// <summary>
    /// Requires a live Instance. It nulls every slot that holds the default zone without changing
    /// zonesLength, so later loops skip the hole. It then destroys the zone's GameObject and
    /// re-searches for a zone if the listener was standing in it.
    /// </summary>
    public static void RemoveDefaultSoundOcclusionZone()
    {
        if (Instance.defaultSoundOcclusionZone)
        {
            for (int i = 0; i < SoundOcclusionManager.zonesLength; i++)
            {
                if (SoundOcclusionManager.zones[i] == Instance.defaultSoundOcclusionZone)
                {
                    SoundOcclusionManager.zones[i] = null;
                }
            }
            // Captured before the field is cleared below, because the comparison would no longer
            // match afterwards.
            var wasDefault = Instance.hasCurrentSoundOcclusionZone && Instance.currentSoundOcclusionZone == Instance.defaultSoundOcclusionZone;
            Destroy(Instance.defaultSoundOcclusionZone.gameObject);
            Instance.defaultSoundOcclusionZone = null;

            if (wasDefault)
            {
                Instance.UpdateContainingZone();
            }
        }
    }

    /// <summary>
    /// Builds a 10000 unit box at the origin as the open-air fallback. It writes that box to slot 0
    /// and sets zonesLength to 1. UpdateContainingZone scans from the highest index, so any zone
    /// registered after it takes priority over it.
    /// </summary>
    void SetupDefaultZone()
    {
        // We need a default zone as the basic open air reverb
        if (!defaultSoundOcclusionZone)
        {
            defaultSoundOcclusionZone = new GameObject("DefaultSoundOcclusionZone", typeof(SoundOcclusionZone)).GetComponent<SoundOcclusionZone>();
            defaultSoundOcclusionZone.UpdateBounds(Vector3.zero, new Vector3(10000.0f, 10000.0f, 10000.0f));
            defaultSoundOcclusionZone.reverbRoomSize = levelDefaultRoomSize;
            currentSoundOcclusionZone = defaultSoundOcclusionZone;
            hasCurrentSoundOcclusionZone = true;
            SoundOcclusionManager.zones[0] = defaultSoundOcclusionZone;
            SoundOcclusionManager.zonesLength = 1;
        }
    }

    /// <summary>
    /// Stores the size for later default zones and applies it to an existing default. Otherwise it
    /// creates a "-Forced" default that becomes current but is not written into
    /// SoundOcclusionManager.zones, so UpdateContainingZone cannot select it again. Requires a live
    /// Instance.
    /// </summary>
    public static void SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize reverbSize, bool force = false)
    {
        levelDefaultRoomSize = reverbSize;


        if (Instance.defaultSoundOcclusionZone)
        {
            Instance.defaultSoundOcclusionZone.reverbRoomSize = reverbSize;
        }
        else
        {
            Instance.defaultSoundOcclusionZone = new GameObject("DefaultSoundOcclusionZone-Forced", typeof(SoundOcclusionZone)).GetComponent<SoundOcclusionZone>();
            Instance.defaultSoundOcclusionZone.UpdateBounds(Vector3.zero, new Vector3(10000.0f, 10000.0f, 10000.0f));
            Instance.defaultSoundOcclusionZone.reverbRoomSize = levelDefaultRoomSize;
            Instance.currentSoundOcclusionZone = Instance.defaultSoundOcclusionZone;
            Instance.hasCurrentSoundOcclusionZone = true;
        }
    }

    /// <summary>
    /// Does nothing before a listener exists, and ignores a source that is already registered; the
    /// Contains check is a linear scan.
    /// </summary>
    public static void AddOcclusionSound(SoundOcclusionSource occlusionSource)
    {
        // Add the occlusion source to the list of ones to calculate occlusion for. Order doesn't matter
        if (Instance && !Instance.soundOcclusionSources.Contains(occlusionSource))
        {
            Instance.soundOcclusionSources.Add(occlusionSource);
        }                     
    }

    /// <summary>
    /// Removing an entry before the cursor shifts later entries down by one, so the cursor is
    /// decremented to stay on the same next source. Example: cursor 5, remove index 2, and the
    /// source that was at 5 is now at 4, so the cursor becomes 4.
    /// </summary>
    public static void RemoveOcclusionSound(SoundOcclusionSource occlusionSource)
    {
        // Remove the occlusion source to the list of ones to calculate occlusion for. Order doesn't matter
        if (Instance)
        {
            var index = Instance.soundOcclusionSources.IndexOf(occlusionSource);
            if (index >= 0)
            {
                Instance.soundOcclusionSources.RemoveAt(index);
                if (index < Instance.occlusionSourceUpdateIndex)
                {
                    Instance.occlusionSourceUpdateIndex--;
                }
            }
        }

    }


    /// <summary>
    /// Each frame it first refreshes position and zone, then reverb, then advances through a batch
    /// of occlusion sources. It skips all of this while a Beneath level is generating or a scene is
    /// loading.
    /// </summary>
    private void LateUpdate()
    {
        if (GameManager.IsBeneath && ModuleLevelGenerator.GeneratingLevel)
            return;

        // Don't update if loading, player is in another scene
        if (NetSceneManager.Instance.IsLoading())
        {
            return;
        }

        currentPosition = thisTransform.position;

        UpdateContainingZone();

        CalculateCurrentReverb();

        int occlusionQueryCount = soundOcclusionSources.Count;

        // Resets a cursor left out of range, for example after the list shrank or emptied.
        if ((occlusionSourceUpdateIndex < 0) || (occlusionSourceUpdateIndex >= occlusionQueryCount))
        {
            occlusionSourceUpdateIndex = 0;
        }
        // Example with 120 sources: successive frames update 0–49, 50–99, then 100–119 followed by
        // 0–29 after wrapping. With 50 or fewer sources, each one is updated once per frame.
        int soundsToUpdate = Mathf.Min(occlusionQueryCount, SoundOcclusionSourcesToUpdatePerFrame);

        for (int i = 0; i < soundsToUpdate; i++)
        {
            // Sources that fail Exists are skipped, but the cursor still advances past them.
            if (soundOcclusionSources[occlusionSourceUpdateIndex].Exists())
            {
                soundOcclusionSources[occlusionSourceUpdateIndex].UpdateVolume(false);
            }
            occlusionSourceUpdateIndex++;
            if (occlusionSourceUpdateIndex >= occlusionQueryCount)
            {
                occlusionSourceUpdateIndex = 0;
            }
        }
    }

    /// <summary>
    /// Requires currentSoundOcclusionZone to be set. It finds the nearest portal of the current
    /// zone within 10 × blendDistanceMod units. If the zone across that portal has a different room
    /// size, up to half the weight moves to that zone's snapshot, falling linearly with distance.
    /// </summary>
    void CalculateCurrentReverb()
    {
        float maxDistance = 10.0f * blendDistanceMod;
        float maxDistanceSqr = maxDistance * maxDistance;

        int primaryRoomSize = (int)currentSoundOcclusionZone.reverbRoomSize;
        int secondaryRoomSize = -1;

        // A zone with no computed portal links gets 0 here and always uses full primary reverb.
        int numTouchedZones = currentSoundOcclusionZone.touchingZoneIDs == null ? 0 : currentSoundOcclusionZone.touchingZoneIDs.Length;

        // Work out the distance to the closest portal. Artificially playing with this distance will cause the listeners reverb to be blended, like 2 reverb zones fading in.

        Vector3 listenerPos = transform.position;
        int closestIndex = -1;
        float closestDistSqr = float.PositiveInfinity;

        for (int i = 0; i < numTouchedZones; i++)
        {
            // Squared distances from each portal's trigger centre avoid a square root per portal.
            var distSqr = PrideTor.DistanceSqr(SoundOcclusionManager.portals[currentSoundOcclusionZone.touchingZoneIDs[i]].triggerBounds.center, listenerPos);

            if (distSqr < closestDistSqr)
            {
                closestDistSqr = distSqr;
                closestIndex = i;
            }
        }

        float primaryBlend = 1.0f;
        float secondaryBlend = 0;

        if (closestIndex >= 0 && closestDistSqr < maxDistanceSqr)
        {
            SoundOcclusionPortal closePortal = SoundOcclusionManager.portals[currentSoundOcclusionZone.touchingZoneIDs[closestIndex]];
            // The portal's touchingZoneIDs index the zone array. The last zone other than the
            // current one sets the secondary size; -1 means none was found.
            int numPortalsZones = closePortal.touchingZoneIDs.Length;
            for (int i = 0; i < numPortalsZones; i++)
            {
                var touchedZone = SoundOcclusionManager.zones[closePortal.touchingZoneIDs[i]];
                if (touchedZone != currentSoundOcclusionZone)
                {
                	secondaryRoomSize = (int)touchedZone.reverbRoomSize;
                }
            }
            
            if (secondaryRoomSize != primaryRoomSize)
            {
                float dist = Mathf.Sqrt(closestDistSqr);

                // Example with maxDistance 10 and dist 4: secondaryBlend = 0.5 × (1 − 0.4) = 0.3
                // and primaryBlend = 0.7. At the portal centre both are 0.5; at 10 or more units
                // the secondary weight is 0.
                secondaryBlend = 0.5f * (1.0f - Mathf.Clamp01(dist / maxDistance));

                primaryBlend = 1.0f - secondaryBlend;
            }
        }

        // Cleared first so only the one or two sizes chosen this frame carry weight.
        for (int r = 1; r < SoundOcclusionZone.NumReverbRoomSizeTypes; r++)
        {
            reverbZoneData[r].value = 0.0f;
        }

        // Room size 0 has no snapshot, so a zone of that size leaves the primary weights at zero.
        if (primaryRoomSize != 0) // Default value
        {
            reverbZoneData[primaryRoomSize].value = primaryBlend;
        }

        if (secondaryBlend > 0.0f && secondaryRoomSize > 0)
        {
            reverbZoneData[secondaryRoomSize].value = secondaryBlend;
        }
        
        for (int r = 1; r < SoundOcclusionZone.NumReverbRoomSizeTypes; r++)
        {
            // Every snapshot is written each frame with its 0–1 weight multiplied by 100.
            reverbZoneData[r].fmodEventInstance.setParameterByID(reverbZoneData[r].fmodParameterId, reverbZoneData[r].value * 100.0f);
        }
    }

    /// <summary>
    /// Scans from the highest index, and the first zone whose bounds contain the position wins. If
    /// no zone matches, the previous zone is kept. Null slots from removed or merged zones are
    /// skipped.
    /// </summary>
    public void UpdateContainingZone()
    {
        for (int i = SoundOcclusionManager.zonesLength - 1; i >= 0; i--)
        {
            if (SoundOcclusionManager.zones[i])
            {
                if (SoundOcclusionManager.zones[i].ZoneBounds.Contains(currentPosition))
                {
                    currentSoundOcclusionZone = SoundOcclusionManager.zones[i];
                    hasCurrentSoundOcclusionZone = true;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Tries exact containment first, then any zone touching a 1 unit cube around the point, which
    /// is 0.5 units each side. Failing both, it returns the listener's own zone, creating the
    /// default zone if there is none.
    /// </summary>
    public SoundOcclusionZone GetContainingZone(Vector3 position)
    {
        int numZones = SoundOcclusionManager.zonesLength;
        for (int i = numZones - 1; i >= 0; i--)
        {
            if (SoundOcclusionManager.zones[i])
            {
                if (SoundOcclusionManager.zones[i].ZoneBounds.Contains(position))
                {
                    return SoundOcclusionManager.zones[i];
                }
            }
        }

        // Catches points lying just outside a zone, such as on a wall surface between two zones.
        Bounds positionBounds = new Bounds(position, Vector3.one);

        for (int i = numZones - 1; i >= 0; i--)
        {
            if (SoundOcclusionManager.zones[i])
            {
                if (SoundOcclusionManager.zones[i].ZoneBounds.Intersects(positionBounds))
                {
                    return SoundOcclusionManager.zones[i];
                }
            }
        }

        if (currentSoundOcclusionZone == null)
        {
            SetupDefaultZone();
        }

        return currentSoundOcclusionZone;
    }

    /// <summary>
    /// camMod reaches 1 once the camera is 10 units from the portal, because 10² × 0.01 = 1.
    /// </summary>
    private const float CamDistRatio = 0.01f;
    private const float ExtraFalloffDistance = 10.0f;
    private const float ExtraFalloffAmountPerMetre = 1.0f;
    private const float ExtraFalloffAmountTotal = 10.0f;
    private const float ExtraFalloffAmountTotalInv = 1.0f / ExtraFalloffAmountTotal;

    /// <summary>
    /// Scales the source-to-portal distance by how close the camera is to the portal, then applies
    /// the falloff curve. Example: camera 5 units away gives camMod 25 × 0.01 = 0.25, so a source 8
    /// units from the portal gives dist 2. Then 1 − 0.2 = 0.8, and 2 + (1 − 0.64) × 10 = 5.6.
    /// </summary>
    public static float CalculateSoundFalloffForDistance(Vector3 sourcePosition, Vector3 cameraPosition, Vector3 portalPosition)
    {
        var camMod = Mathf.Clamp01((cameraPosition - portalPosition).sqrMagnitude * CamDistRatio);
        var dist = Vector3.Distance(sourcePosition, portalPosition) * camMod;
        if (dist >= ExtraFalloffDistance)
        {
            // The expression equals 2 × dist. It meets the curve below at dist 10, where 10 + (1 −
            // 0²) × 10 = 20, so the result is continuous.
            return dist + (dist - ExtraFalloffDistance + ExtraFalloffDistance);
        }

        var extraFalloff = 1.0f - dist * ExtraFalloffAmountTotalInv;
        return dist + (1.0f - (extraFalloff * extraFalloff)) * ExtraFalloffDistance;
    }

    /// <summary>
    /// The same curve without camera scaling. Below 10 units it adds a quadratic ease-in of up to
    /// 10 extra units; from 10 upward it doubles the distance. CreateZoneConnectionsScene uses it
    /// for each path hop.
    /// </summary>
    public static float CalculateSoundFalloffForDistance(float distance)
    {
        if (distance >= ExtraFalloffDistance)
        {
            return distance + (distance - ExtraFalloffDistance + ExtraFalloffDistance);
        }

        var extraFalloff = 1.0f - distance * ExtraFalloffAmountTotalInv;
        return distance + (1.0f - (extraFalloff * extraFalloff)) * ExtraFalloffDistance;
    }

    /// <summary>
    /// Editor rebuild of the manager's level arrays from every SoundOcclusionZone in the scene; it
    /// requires a SoundOcclusionManager in the scene. Ids follow discovery order, with zones and
    /// portals numbered separately. It then links zones and portals whose trigger bounds intersect,
    /// and finally computes zone-to-zone connections.
    /// </summary>
    [ContextMenu("Calculate")]
    public void Calculate()
    {
        var zones = GameObject.FindObjectsOfType<SoundOcclusionZone>();
        int numZones = zones.Length;
        SoundOcclusionManager soundOcclusionManager = GameObject.FindObjectOfType<SoundOcclusionManager>();

        soundOcclusionManager.PreCalculate();

        for (int i = 0; i < numZones; i++)
        {
            zones[i].UpdateBoundsReenableIfReqiured();
            // Portals are a kind of zone, so this check sends each object to the right array and
            // id sequence.
            if (zones[i] is SoundOcclusionPortal)
            {
                soundOcclusionManager.AddLevelPortal(zones[i] as SoundOcclusionPortal);
            }
            else
            {
                soundOcclusionManager.AddLevelZone(zones[i]);
            }
        }

        soundOcclusionManager.PostCalculate();

        Vector3 portalMargin = Vector3.one;

        // Portal bounds are updated with a one unit margin before the intersection tests below, so
        // the adjacency found depends on that margin.
        for (int i = 0; i < soundOcclusionManager.levelPortals.Length; i++)
        {
            soundOcclusionManager.levelPortals[i].UpdateBoundsSize(portalMargin);
        }

        List<int> touchingZoneIDs = new List<int>();

        int numLevelZones = soundOcclusionManager.levelZones.Length;
        int numLevelPortals = soundOcclusionManager.levelPortals.Length;

        // Each zone gets the uniqueIds of the enabled portals its trigger bounds intersect, which
        // are indices into levelPortals. The shared list is cleared per zone, and ToArray gives
        // each zone its own copy.
        for (int i = 0; i < numLevelZones; i++)
        {
            var zone = soundOcclusionManager.levelZones[i];
            touchingZoneIDs.Clear();

            for (int j = 0; j < numLevelPortals; j++)
            {
                var portal = soundOcclusionManager.levelPortals[j];

                if (portal == null || !portal.enabled)
                {
                    continue;
                }

                if (zone.triggerBounds.Intersects(portal.triggerBounds))
                {
                    touchingZoneIDs.Add(portal.uniqueId);
                }
            }
            zone.touchingZoneIDs = touchingZoneIDs.ToArray();
        }

        // The reverse direction: each enabled portal gets the uniqueIds of intersecting zones,
        // which are indices into levelZones. Disabled portals keep whatever array they already
        // had.
        for (int j = 0; j < numLevelPortals; j++)
        {
            var portal = soundOcclusionManager.levelPortals[j];

            if (portal == null || !portal.enabled)
            {
                continue;
            }

            touchingZoneIDs.Clear();
            for (int i = 0; i < numLevelZones; i++)
            {
                var zone = soundOcclusionManager.levelZones[i];
                
                if (zone.triggerBounds.Intersects(portal.triggerBounds))
                {
                    touchingZoneIDs.Add(zone.uniqueId);
                }
            }
            portal.touchingZoneIDs = touchingZoneIDs.ToArray();
        }

        // Passes the level arrays, whose positions equal the uniqueIds assigned above, so the
        // connections' zone indices and ids agree.
        CreateZoneConnectionsScene(ref soundOcclusionManager.levelZones, ref soundOcclusionManager.levelPortals);
    }

    /// <summary>
    /// Runtime link building for generated levels, working on the static manager arrays. Links come
    /// from each zone's containedPortals rather than bounds tests. Portals of two zones that sit at
    /// the same opening are collapsed into one. When both zones belong to straight modules, the
    /// second zone is merged into the first.
    /// </summary>
    public void BeneathPrepareZones()
    {
        for (int i = 0; i < SoundOcclusionManager.zonesLength; i++)
        {
            SoundOcclusionManager.zones[i].UpdateBoundsReenableIfReqiured();
        }
        for (int i = 0; i < SoundOcclusionManager.portalsLength; i++)
        {
            //Every opening between zones should default to 50-ish% occluded volume level (airlock sound)
            SoundOcclusionManager.portals[i].occlusionMultiplier = 0.5f;
            SoundOcclusionManager.portals[i].UpdateBoundsReenableIfReqiured();
        }

        for (int i = 0; i < SoundOcclusionManager.zonesLength; i++)
        {
            SoundOcclusionZone a = SoundOcclusionManager.zones[i];
            
            if (a == null || !a.enabled || a == defaultSoundOcclusionZone)
            {
                continue;
            }

            // Assumes every zone has a Module parent.
            bool from_isStraight = a.GetComponentInParent<Module>().straight;

            SoundOcclusionPortal[] a_ContainedPortals = a.containedPortals;
            int a_ContainedPortalsLength = a_ContainedPortals.Length;
            // Seeds this zone's touchingZones with its enabled portals; zones are appended to the
            // portals' own lists later.
            for (int p = 0; p < a_ContainedPortalsLength; p++)
            {
                if (a_ContainedPortals[p] != null && a_ContainedPortals[p].enabled)
                {
                    a.touchingZones.Add(a_ContainedPortals[p]);
                }
            }

            // Pairs are visited once, with j > i, and the default zone is excluded from merging.
            for (int j = i + 1; j < SoundOcclusionManager.zonesLength; j++)
            {
                SoundOcclusionZone b = SoundOcclusionManager.zones[j];

                if (b == null || !b.enabled || b == defaultSoundOcclusionZone)
                {
                    continue;
                }

                SoundOcclusionPortal[] b_ContainedPortals = b.containedPortals;
                int b_ContainedPortalsLength = b_ContainedPortals.Length;
                bool gotConnections = false;
                for (int p1 = 0; p1 < a_ContainedPortalsLength; p1++)
                {
                    SoundOcclusionPortal a_Portal = a_ContainedPortals[p1];
                    
                    if (a_Portal == null || !a_Portal.enabled)
                    {
                        continue;
                    }

                    for (int p2 = 0; p2 < b_ContainedPortalsLength; p2++)
                    {
                        SoundOcclusionPortal b_Portal = b_ContainedPortals[p2];
                        
                        if (b_Portal == null || !b_Portal.enabled)
                        {
                            continue;
                        }

                        // Portal centres within 1 unit horizontally and 5 units vertically count
                        // as the same opening.
                        float distanceXZ = PrideTor.DistanceXZ(a_Portal.triggerBounds.center, b_Portal.triggerBounds.center);
                        float distanceY = Mathf.Abs(a_Portal.triggerBounds.center.y - b_Portal.triggerBounds.center.y);

                        if (distanceXZ < 1.0f && distanceY < 5.0f)
                        {
                            // Two open ended zones touching, if they're all straight hallways then combine them
                            if (from_isStraight && b.GetComponentInParent<Module>().straight)
                            {
                                // Both colliders are briefly enabled because a disabled Collider
                                // reports empty bounds. Their combined world box becomes a's
                                // collider, converted into a's local space, and a's trigger
                                // bounds.
                                BoxCollider from_c = a.GetComponent<BoxCollider>();
                                BoxCollider to_c = b.GetComponent<BoxCollider>();

                                bool from_enabled = from_c.enabled;
                                from_c.enabled = true;
                                to_c.enabled = true;

                                var localBounds = from_c.bounds;
                                var otherBounds = to_c.bounds;

                                localBounds.SetMinMax(new Vector3(
                                    Mathf.Min(localBounds.min.x, otherBounds.min.x),
                                    Mathf.Min(localBounds.min.y, otherBounds.min.y),
                                    Mathf.Min(localBounds.min.z, otherBounds.min.z)),
                                    new Vector3(
                                        Mathf.Max(localBounds.max.x, otherBounds.max.x),
                                        Mathf.Max(localBounds.max.y, otherBounds.max.y),
                                        Mathf.Max(localBounds.max.z, otherBounds.max.z)));


                                Bounds bounds = new Bounds();
                                bounds.SetMinMax(a.transform.InverseTransformPoint(localBounds.min), a.transform.InverseTransformPoint(localBounds.max));


                                // Takes b's other contained portal (p2 = 1 gives 0, otherwise 1),
                                // so a's slot p1 now refers to b's far portal. This assumes b has
                                // two portals.
                                int index = p2 == 1 ? 0 : 1;
                                int portalIndex = p1;
                                a.touchingZones[portalIndex] = b.containedPortals[index];

                                a_Portal.enabled = false;
                                b_Portal.enabled = false;

                                Destroy(a_Portal.gameObject);
                                a_ContainedPortals[p1] = b.containedPortals[index];
                                Destroy(b_Portal.gameObject);

                                from_c.center = bounds.center;
                                from_c.size = bounds.size;
                                a.triggerBounds = localBounds;

                                b.enabled = false;
                                from_c.enabled = from_enabled;

                                // The slot is nulled but zonesLength is unchanged, so every later
                                // loop must skip nulls.
                                SoundOcclusionManager.zones[j] = null;

                                Destroy(b);
                                Destroy(to_c);

                                // Need to restart! This zone is eliminated.
                                j = i;

                                // Because j was reset to i, the loop's increment restarts at i + 1
                                // and rechecks every zone against the enlarged a and its new
                                // portal.
                                gotConnections = true;

                                break; // we don't need to search any more portal pairs, we're done here.
                            }

                            // They intersect in a cube
                            {
                                // Outside straight runs the zones stay separate but share a's
                                // portal, and b's duplicate is destroyed.
                                b.containedPortals[p2] = a_Portal;

                                b_Portal.enabled = false;

                                Destroy(b_Portal.gameObject);
                                gotConnections = true;
                                break; // we don't need to search any more portal pairs, we're done here.
                            }
                        }
                    }

                    // Only one shared opening is handled per zone pair.
                    if (gotConnections)
                    {
                        break;
                    }
                }
            }
        }

        // Turns the object lists into id arrays. Each zone records its portals' uniqueIds and adds
        // itself to each portal's touchingZones, which is why portals are processed afterwards.
        // The lists are then released.
        for (int i = 0; i < SoundOcclusionManager.zonesLength; i++)
        {
            var zone = SoundOcclusionManager.zones[i];

            if (!zone)
            {
                continue;
            }
            
            int numTouching = zone.touchingZones.Count;
            zone.touchingZoneIDs = new int[numTouching];
            for (int j = 0; j < numTouching; j++)
            {
                zone.touchingZoneIDs[j] = zone.touchingZones[j].uniqueId;
                zone.touchingZones[j].touchingZones.Add(zone);      // Now put the zone into any of these touching zones as a node.
            }

            zone.containedPortals = null; 
            zone.touchingZones = null;      // Now let this fall out of scope.
        }

        // Portals now hold the zones added in the previous loop, and their ids index
        // SoundOcclusionManager.zones.
        for (int i = 0; i < SoundOcclusionManager.portalsLength; i++)
        {
            var portal = SoundOcclusionManager.portals[i];

            if (!portal)
            {
                continue;
            }

            int numTouching = portal.touchingZones.Count;
            portal.touchingZoneIDs = new int[numTouching];

            for (int j = 0; j < numTouching; j++)
            {
                portal.touchingZoneIDs[j] = portal.touchingZones[j].uniqueId;
            }

            portal.touchingZones = null; // Now let this fall out of scope.
        }
    }

    /// <summary>
    /// For every ordered pair of distinct non-default zones, and every pairing of their portals, it
    /// asks the pathfinder for a route. Each route found becomes a connection holding the weighted
    /// path length, the start portal and the last portal reached. connectedZoneID is the array
    /// position j. Cost grows with zones² × portals², one FindPath call per combination.
    /// </summary>
    public void CreateZoneConnectionsScene(ref SoundOcclusionZone[] zones, ref SoundOcclusionPortal[] portals)
    {
        List<SoundOcclusionZoneConnectionNew> soc = new List<SoundOcclusionZoneConnectionNew>();

        int numCandidateZones = zones.Length;

        for (int i = 0; i < numCandidateZones; i++)
        {
            var zone = zones[i];

            if (zone == null || zone == defaultSoundOcclusionZone)
            {
                continue;
            }

            soc.Clear();

            int numCandidatePortals = zone.touchingZoneIDs.Length;

            for (int j = 0; j < numCandidateZones; j++)
            {
                var otherZone = zones[j];

                if (otherZone == null || zone == otherZone || otherZone == defaultSoundOcclusionZone)
                {
                    continue;
                }

                int numTarCandidatePortals = otherZone.touchingZoneIDs.Length;

                for (int l = 0; l < numCandidatePortals; l++)
                {
                    SoundOcclusionPortal candidateFromPortal = portals[zone.touchingZoneIDs[l]];

                    for (int m = 0; m < numTarCandidatePortals; m++)
                    {
                        SoundOcclusionPortal candidateToPortal = portals[otherZone.touchingZoneIDs[m]];

                        if (SoundOcclusionPathfinder.FindPath(candidateFromPortal, candidateToPortal, ref zones, ref portals))
                        {
                            // The first hop is measured from the start portal's centre.
                            Vector3 lastPosition = candidateFromPortal.triggerBounds.center;
                     
                            SoundOcclusionZoneConnectionNew newConnection = new SoundOcclusionZoneConnectionNew()
                            {
                                connectedZoneID = j,
                            };

                            // The path is read from static fields on SoundOcclusionPathfinder
                            // right after the FindPath call.
                            int pathCount = SoundOcclusionPathfinder.SoundOcclusionPathCalculationLength;
                            for (int n = 0; n < pathCount; n++)
                            {
                                SoundOcclusionPathNode node = SoundOcclusionPathfinder.SoundOcclusionPathCalculation[n];
                                Vector3 nodePosition = node.portal.triggerBounds.center;
                                // Each hop is eased through the falloff curve and then scaled by
                                // the node's occlusion and the portal's multiplier.
                                float hopDistance = SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(lastPosition, nodePosition)) * node.occlusionAmount * node.portal.occlusionMultiplier;
                                // Example: a 6 unit hop gives 6 + (1 − 0.16) × 10 = 14.4; with
                                // occlusionAmount 1 and a portal multiplier of 0.5 this adds 7.2.
                                newConnection.distance += hopDistance;
                                lastPosition = nodePosition;

                                // Overwritten on each node, so the final node's portal ends up as
                                // the connection's end.
                                newConnection.endPortalID = node.portal.uniqueId;
                                newConnection.endPortalCenterPosition = node.portal.CenterPosition;
                                newConnection.endPortalOcclusionModifier = node.portal.occlusionMultiplier;
                            }

                            newConnection.startPortalID = candidateFromPortal.uniqueId;
                            newConnection.startPortalCenterPosition = candidateFromPortal.CenterPosition;

                            // Pathfinder counted only one touching zone. use the original other zone.
                            if (pathCount == 0)
                            {
                                // An empty path means both ends are the start portal and the added
                                // distance is zero.
                                newConnection.endPortalID = newConnection.startPortalID;
                                newConnection.endPortalCenterPosition = newConnection.startPortalCenterPosition;
                                newConnection.endPortalOcclusionModifier = candidateFromPortal.occlusionMultiplier;
                                newConnection.distance = 0.0f;
                            }

                            soc.Add(newConnection);
                        }
                    }
                }
            }
            // soc is cleared and reused per zone, so each zone receives its own copy.
            zone.connectedZonesNew = soc.ToArray();
        }
    }

    // Standalone function for updating zone and portal counts.
    public void UpdateAllCounts()
    {
        // Null slots left by merged or removed zones and portals are skipped.
        for (int i = 0; i < SoundOcclusionManager.zonesLength; i++)
        {
            if (SoundOcclusionManager.zones[i])
            {
                SoundOcclusionManager.zones[i].UpdateCounts();
            }
        }

        for (int i = 0; i < SoundOcclusionManager.portalsLength; i++)
        {
            if (SoundOcclusionManager.portals[i])
            {
                SoundOcclusionManager.portals[i].UpdateCounts();
            }
        }
    }

    /// <summary>
    /// Inside the listener's zone this is the straight-line distance. Otherwise it picks the
    /// cheapest connection from the point's zone to the listener's zone: path length, plus listener
    /// to end portal, plus point to start portal. Example: 7.2 + 3 + 4 = 14.2. With no matching
    /// connection it returns 100000.
    /// </summary>
    public float GetPointDistanceFromListener(Vector3 point)
    {
        Vector3 listenerPosition = thisTransform.position;
        float result = 0.0f;
        if (!currentSoundOcclusionZone.ZoneBounds.Contains(point))
        {
            SoundOcclusionZone point_zone = GetContainingZone(point);
            float shortestDist = 100000;

            int pointZoneConnections = point_zone.numConnectedZones;
            for (int c = 0; c < pointZoneConnections; c++)
            {
                SoundOcclusionZoneConnectionNew c_connection = point_zone.connectedZonesNew[c];
                // Matches the stored array position against uniqueId; Calculate numbers zones by
                // array position, so the two agree there.
                if (c_connection.connectedZoneID == currentSoundOcclusionZone.uniqueId)
                {
                    // The distances added next are never negative, so a connection already at or
                    // above the best total cannot win.
                    if (c_connection.distance < shortestDist)
                    {
                        float dist = c_connection.distance;
                        dist += Vector3.Distance(listenerPosition, c_connection.endPortalCenterPosition);
                        dist += Vector3.Distance(point, c_connection.startPortalCenterPosition);
                        if (dist < shortestDist)
                        {
                            shortestDist = dist;
                        }
                    }
                }
            }
            result = shortestDist;
        }
        else
        {
            result = Vector3.Distance(point, listenerPosition);
        }
        return result;
    }
}
