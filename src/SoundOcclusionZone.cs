/*
 * A box-shaped region for sound occlusion that stores its world bounds, the zones it merges with,
 * its connections and connection modifiers, and the IDs of touching portals. OnEnable caches the
 * collider bounds and then disables the collider, so later bounds reads go through the Update
 * methods, which switch the collider back on where needed. UpdateCounts turns the connection
 * arrays into counts and a flag that readers can check without null tests.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SoundOcclusionZone : MonoBehaviour
{
    public List<SoundOcclusionZone> touchingZones = new List<SoundOcclusionZone>(16);

    public const int NumReverbRoomSizeTypes = 14;
    public float occlusionMultiplier = 1f;
    public enum ReverbRoomSize
    {
        None = 0,
        Small,
        Medium,
        Large,
        Huge,
        Corridor,
        Fire_and_Blood,
        Islands,
        Construct_Hub,
        Construct_Disco,
        Arena,
        Transition,
        Outdoors,
        Shower
    }
    public ReverbRoomSize reverbRoomSize = ReverbRoomSize.Corridor;
    /// <summary>
    /// Indexed by ReverbRoomSize, so its 14 entries follow the enum order and must change together
    /// with it and with NumReverbRoomSizeTypes.
    /// </summary>
    public static string[] ReverbRoomSizeFmodNames = { "", "Room_Small", "Room_Medium", "Room_Large", "Room_Huge", "Corridor", "Fire_Blood", "Islands", "Construct_Hub", "Construct_Disco", "Arena", "Transition", "Outdoors", "Shower" };

    public Bounds ZoneBounds => triggerBounds;
    public Bounds triggerBounds;

    /// <summary>
    /// IsMergedWith compares this ID against the other zone's mergedZoneIDs.
    /// </summary>
    public int uniqueId = -1;

    protected SoundOcclusionListener soundOcclusionListener;

    private int mergedZonesCount;

    protected virtual void OnEnable()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        // The bounds are read before the collider is disabled, because a disabled collider reports
        // empty bounds.
        collider.isTrigger = true;
        triggerBounds = collider.bounds;
        collider.enabled = false; // had to bring this back to fix a real-time bug with island 1c, room 12 having connections that included rooms accessible far away which wasn't right...

        if (mergedZoneIDs != null)
        {
            // IsMergedWith scans only this many IDs, so a later swap of mergedZoneIDs needs the
            // zone re-enabled for the count to follow.
            mergedZonesCount = mergedZoneIDs.Length;
        }
        else
        {
            mergedZonesCount = 0;
        }

        // When IsBeneath is true, the counts keep their current values until UpdateCounts is
        // called.
        if (GameManager.IsBeneath == false)
        {
            //Initializing here seems to avoid extra gcalloc (even if empty). I don't know how unity works internally...
            UpdateCounts();
        }
    }

    public void UpdateCounts()
    {
        // Null arrays count as zero; e.g. three mods give numZoneMods 3 and hasZoneMods true.
        numConnectedZones = connectedZonesNew != null ? connectedZonesNew.Length : 0;
        numZoneMods = connectedZoneModsNew != null ? connectedZoneModsNew.Length : 0;

        hasZoneMods = numZoneMods > 0;
    }

    public bool IsMergedWith(SoundOcclusionZone zone)
    {
        for (int i = 0; i < mergedZonesCount; ++i)
        {
            // Compares uniqueId values, not references.
            if (zone.uniqueId == mergedZoneIDs[i])
            {
                return true;
            }
        }
        return false;
    }

    //Make sure to call before using
    public virtual void UpdateBounds()
    {
        BoxCollider boxCol = GetComponent<BoxCollider>();
        triggerBounds = boxCol.bounds;
    }

    //Not the best performing operation ;)
    public virtual void UpdateBoundsReenableIfReqiured()
    {
        BoxCollider boxCol = GetComponent<BoxCollider>();
        bool isEnabled = boxCol.enabled;

        // A disabled collider reports empty bounds, so it is switched on only for the read and
        // then put back.
        if (!isEnabled)
        {
            boxCol.enabled = true;
        }

        triggerBounds = boxCol.bounds;

        if (!isEnabled)
        {
            boxCol.enabled = false;
        }
    }

    public virtual void UpdateBounds(Vector3 center, Vector3 size)
    {
        BoxCollider boxCol = GetComponent<BoxCollider>();
        boxCol.center = center;
        boxCol.size = size;

        // Unlike the other overloads, these bounds take the passed center and size as given,
        // without the object's transform, while the collider stores them in local space.
        triggerBounds = new Bounds(center, size);
    }

    public virtual void UpdateBoundsSize(Vector3 size)
    {
        BoxCollider boxCol = GetComponent<BoxCollider>();
        bool isEnabled = boxCol.enabled;
        if (!isEnabled)
        {
            boxCol.enabled = true;
        }

        // The size is set while enabled so the bounds read just after reflect it.
        boxCol.size = size;

        triggerBounds = boxCol.bounds;

        if (!isEnabled)
        {
            boxCol.enabled = false;
        }
    }

    private void OnDrawGizmosSelected()
    {
        BoxCollider col = (BoxCollider)GetComponent<Collider>();
        Gizmos.color = new Color(1.0f, 0.6f, 0.0f, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(col.center, col.size);
        Gizmos.DrawCube(col.center, -col.size);

        Gizmos.matrix = Matrix4x4.identity;

        SoundOcclusionManager som = null;
        if (!Application.isPlaying)
        {
            som = FindObjectOfType<SoundOcclusionManager>();
        }

        // Here touchingZoneIDs index portals; null entries are skipped.
        for (int i = 0; i < touchingZoneIDs.Length; i++)
        {
            SoundOcclusionPortal portal;

            if (Application.isPlaying)
            {
                portal = SoundOcclusionManager.portals[touchingZoneIDs[i]];
            }
            else
            {
                portal = som.levelPortals[touchingZoneIDs[i]];
            }

            if (portal == null) continue;

            col = portal.GetComponent<BoxCollider>();
            Gizmos.color = new Color(0.1f, 2.0f, 1.0f, 0.3f);
            Gizmos.matrix = portal.transform.localToWorldMatrix;
            Gizmos.DrawCube(col.center, col.size);
            Gizmos.DrawCube(col.center, -col.size);
            Gizmos.matrix = Matrix4x4.identity;
        }
    }

    public List<SoundOcclusionZone> mergedZones; // Still used by SOM to create mergedZoneIDs at runtime
    public List<SoundOcclusionZoneConnection> connectedZones;    // Still used by SOM to create connectedZonesNew at runtime
    public List<SoundOcclusionZoneConnectionMod> connectedZoneMods; // Had to change it to this to handle widths at the portals
    /// <summary>
    /// These fields are derived by UpdateCounts and are not saved with the scene.
    /// </summary>
    [System.NonSerialized]
    public bool hasZoneMods;

    [System.NonSerialized]
    public int numConnectedZones;
    [System.NonSerialized]
    public int numZoneMods;

    [System.NonSerialized]
    public bool hasSetup = false;

    public SoundOcclusionPortal[] containedPortals; // Used to create soundOcclusionPortalGroup at runtime - will only contain data if this zone contains them - may be nonsense

    public int[] mergedZoneIDs;
    public SoundOcclusionZoneConnectionNew[] connectedZonesNew;
    public SoundOcclusionZoneConnectionModNew[] connectedZoneModsNew;

    public int[] touchingZoneIDs; // SHOULD ONLY EVER CONTAIN PORTALS
    public int debugDrawIndex;
}
