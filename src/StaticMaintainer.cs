/*
 * Stores static-object flags and a target layer for a level hierarchy, and RunMaintenance does
 * nothing. DesiredLayer and DesiredFlags take the nearest StaticMaintainer on the given object or
 * its parents, and fall back to this one when none is found.
 */
using UnityEngine;

public class StaticMaintainer : LevelMaintainer
{
    /// <summary>
    /// The seven bit values sum to AllStaticFlags, 127, which the default staticFlags value
    /// selects.
    /// </summary>
    [System.FlagsAttribute]
    public enum StaticEditorFlags
    {
        LightmapStatic = 1,
        OccluderStatic = 2,
        BatchingStatic = 4,
        NavigationStatic = 8,
        OccludeeStatic = 16,
        OffMeshLinkGeneration = 32,
        ReflectionProbeStatic = 64,
    }

    public const int AllStaticFlags = 127;
    public const int StaticDefaultLayer = 30;

    public StaticEditorFlags staticFlags = StaticEditorFlags.LightmapStatic | StaticEditorFlags.OccluderStatic | StaticEditorFlags.BatchingStatic | StaticEditorFlags.NavigationStatic | StaticEditorFlags.OccludeeStatic | StaticEditorFlags.OffMeshLinkGeneration | StaticEditorFlags.ReflectionProbeStatic;
    public LayerMask desiredLayer = StaticDefaultLayer;

    public override void RunMaintenance()
    {

    }

    public int DesiredLayer(GameObject go)
    {
        StaticMaintainer sm = go.GetComponentInParent<StaticMaintainer>();
        if (!sm) sm = this;
        // The LayerMask is returned as its raw int, so the default of 30 comes back as 30.
        return sm.desiredLayer;
    }

    public int DesiredFlags(GameObject go)
    {
        StaticMaintainer sm = go.GetComponentInParent<StaticMaintainer>();
        if (!sm) sm = this;
        return (int)sm.staticFlags;
    }
}
