/*
 * Keeps two zone and portal registries. The static runtime arrays are filled from the baked level
 * arrays in Awake or by AddZone and AddPortal at runtime, and they grow by 50 when full. The
 * per-instance level arrays are built during editor calculation by calling PreCalculate, the
 * AddLevel methods and PostCalculate in that order. In both registries each object's uniqueId is
 * set to its array index.
 */
using System;

using UnityEngine;

public class SoundOcclusionManager : MonoBehaviour
{
    /// <summary>
    /// Static, so registrations persist across scenes until NewLevel clears them.
    /// </summary>
    public static SoundOcclusionZone[] zones = new SoundOcclusionZone[500];
    private static int zonesCapacity = 500;
    public static int zonesLength = 0;

    public static SoundOcclusionPortal[] portals = new SoundOcclusionPortal[500];
    private static int portalsCapacity = 500;
    public static int portalsLength = 0;

    public int numLevelZones;
    public int numLevelPortals;

    public SoundOcclusionZone[] levelZones;
    public SoundOcclusionPortal[] levelPortals;

    /// <summary>
    /// Copies the baked level arrays into the static registries and then drops the instance
    /// references.
    /// </summary>
    public void Awake()
    {
        if (this.levelZones != null)
        {
            zonesLength = this.levelZones.Length;
            for (int i = 0; i < zonesLength; i++)
            {
                zones[i] = this.levelZones[i];
            }
        }

        if (this.levelPortals != null)
        {
            portalsLength = this.levelPortals.Length;
            for (int i = 0; i < portalsLength; i++)
            {
                portals[i] = this.levelPortals[i];
            }
        }

        this.levelZones = null;
        this.levelPortals = null;
    }

    /// <summary>
    /// Must run before AddLevelZone and AddLevelPortal; the fixed 500 slots are trimmed by
    /// PostCalculate.
    /// </summary>
    public void PreCalculate()
    {
        // Eventually we want to move to a dynamic list but for now we just set it to huge
        this.levelZones = new SoundOcclusionZone[500];
        this.levelPortals = new SoundOcclusionPortal[500];
        this.numLevelZones = 0;
        this.numLevelPortals = 0;
    }

    public void AddLevelZone(SoundOcclusionZone zone)
    {
        this.levelZones[this.numLevelZones] = zone;

        // Ids are array positions, which is what the touchingZoneIDs arrays index.
        zone.uniqueId = this.numLevelZones;
        this.numLevelZones++;
    }

    public void AddLevelPortal(SoundOcclusionPortal portal)
    {
        this.levelPortals[this.numLevelPortals] = portal;
        portal.uniqueId = this.numLevelPortals;
        this.numLevelPortals++;
    }

    /// <summary>
    /// After trimming, Length equals the number added, which Calculate's loops rely on.
    /// </summary>
    public void PostCalculate()
    {
        // We should trim off the unused spaces in the array to keep memory usage as low as possible
        Array.Resize(ref this.levelZones, this.numLevelZones);
        Array.Resize(ref this.levelPortals, this.numLevelPortals);
    }

    /// <summary>
    /// Clears only the used slots and resets the counts; capacity is kept.
    /// </summary>
    public static void NewLevel()
    {
        for (int i =0; i < zonesLength; i++)
        {
            zones[i] = null;
        }
        for (int i = 0; i < portalsLength; i++)
        {
            portals[i] = null;
        }

        zonesLength = 0;
        portalsLength = 0;
    }

    public static void AddZone(SoundOcclusionZone zone)
    {
        zones[zonesLength] = zone;
        zone.uniqueId = zonesLength;
        zonesLength++;
        // Grows right after the add that fills the array, so the next add always has a free slot.
        // Example: the 500th add makes the length 500, so capacity becomes 550.
        if (zonesLength >= zonesCapacity)
        {
            zonesCapacity += 50;
            Array.Resize(ref zones, zonesCapacity);
        }
    }

    public static void AddPortal(SoundOcclusionPortal portal)
    {
        portals[portalsLength] = portal;
        portal.uniqueId = portalsLength;
        portalsLength++;
        if (portalsLength >= portalsCapacity)
        {
            portalsCapacity += 50;
            Array.Resize(ref portals, portalsCapacity);
        }
    }

    /// <summary>
    /// Scans the full capacity, including empty slots, and returns -1 when the zone is absent.
    /// </summary>
    public static int ZoneIndex(SoundOcclusionZone zone)
    {
        int zoneCapacity = zones.Length;
        for (int i = 0; i < zoneCapacity; i++)
        {
            if (zones[i] == zone)
            {
                return i;
            }
        }
        return -1;
    }

    public static int PortalIndex(SoundOcclusionPortal portal)
    {
        int portalCapacity = portals.Length;
        for (int i = 0; i < portalCapacity; i++)
        {
            if (portals[i] == portal)
            {
                return i;
            }
        }
        return -1;
    }
}
