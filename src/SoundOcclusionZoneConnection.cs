/*
 * A saved route to one other zone: whether it is direct, its distance, and the portals on the way
 * with a distance for each.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SoundOcclusionZoneConnection
{
    public SoundOcclusionZone connectedZone;

    public bool directConnection;
    public float distance;

    public List<float> connectingPortalDistances = new List<float>(16);
    public List<SoundOcclusionPortal> connectingPortals = new List<SoundOcclusionPortal>(16);

    public SoundOcclusionPortal startPortal;
    public SoundOcclusionPortal endPortal;
}
