using System;
using UnityEngine;

/// <summary>
/// The baked path from a zone to another zone through portals, held by ids so that sound sources
/// can walk a zone's connections by pointer. It replaces SoundOcclusionZoneConnection at runtime.
/// </summary>
[Serializable]
public struct SoundOcclusionZoneConnectionNew
{
    public int connectedZoneID;
    public float distance;

    public int startPortalID;
    public int endPortalID;

    public Vector3 startPortalCenterPosition;
    public Vector3 endPortalCenterPosition;
    public float endPortalOcclusionModifier;
}
