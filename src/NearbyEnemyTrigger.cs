/*
 * Keeps player.nearbyEnemies filled with enemies within 10 units each frame, and tracks which
 * voxel elements are within the same range. Two lists take turns. Each frame, the elements found
 * are written into the idle list, marked as in range and stamped with the frame number. Elements
 * in last frame's list without that stamp either carry over, while in a forced physics state, or
 * are marked out of range. The lists then swap.
 */
using System.Collections.Generic;
using UnityEngine;

public class NearbyEnemyTrigger : MonoBehaviour
{
    public PTTRPlayer player;
    private LevelProgression levelProgression;

    private const float Radius = 10;//This should be the same as WarningRadiusPlayer
    private const float RadiusSqr = Radius * Radius;
    private const float RadiusPlayerRange = 10;

    /// <summary>
    /// Index 0 and 1 are the two buffers; voxelElementArrayIndex points at last frame's result.
    /// </summary>
    private List<VoxelWeaponHittable>[] inRangeVoxelElements = new List<VoxelWeaponHittable>[2];
    private int voxelElementArrayIndex = 0;

    void OnEnable()
    {
        player.nearbyEnemyTrigger = this;
        levelProgression = FindObjectOfType<LevelProgression>();
        this.inRangeVoxelElements[0] = new List<VoxelWeaponHittable>();
        this.inRangeVoxelElements[1] = new List<VoxelWeaponHittable>();
    }

    /// <summary>
    /// Adds an element from outside the query to the current list, so the next Update either keeps
    /// it or clears its in-range flag. Elements already flagged are not added again.
    /// </summary>
    public void AddVoxelElement(VoxelElement ve)
    {
        if (!ve.inPlayerRange)
        {
            this.inRangeVoxelElements[this.voxelElementArrayIndex].Add(ve);
        }
        ve.inPlayerRange = true;
    }

    void Update()
    {
        Vector3 position = transform.position;
        SpatialPartitioning.GetEnemies(position, RadiusPlayerRange, ref player.nearbyEnemies);

        float time = Time.time;
        int frame = Time.frameCount;

        int nextArrayIndex = this.voxelElementArrayIndex == 0 ? 1 : 0;
        // Fills the idle list from spatial partitioning; only the returned count is walked in the
        // loop below.
        int inRangeVECount = SpatialPartitioning.GetVoxelElementsBasic(position, RadiusPlayerRange, ref this.inRangeVoxelElements[nextArrayIndex]);

        for (int i = 0; i < inRangeVECount; i++)
        {
            VoxelWeaponHittable vwh = this.inRangeVoxelElements[nextArrayIndex][i];
            if (vwh.IsVoxelElement())
            {
                VoxelElement ve = vwh.GetVoxelElement();
                if (ve == null || ve.destroyed || ve.gameObject == null)
                {
                    // Only logs the problem; processing continues with the same element.
                    Debug.LogError("VE thats destroyed returned from SP " + position, ve);
                }
                if (!ve.inPlayerRange)
                {
                    ve.SetInPlayerRange(true, time);
                }
                // The frame stamp is what tells the loop below that the element is still in range.
                ve.inPlayerRangeSetFrame = frame;
            }
        }

        int voxelElementCount = this.inRangeVoxelElements[this.voxelElementArrayIndex].Count;
        for (int i = 0; i < voxelElementCount; i++)
        {
            VoxelWeaponHittable vwh = this.inRangeVoxelElements[this.voxelElementArrayIndex][i];
            if (vwh.IsVoxelElement())
            {
                VoxelElement ve = vwh.GetVoxelElement();
                if (ve.inPlayerRangeSetFrame != frame)
                {
                    // Elements pushed into a forced physics state stay flagged even after they
                    // leave the radius, until that state ends.
                    if (ve.InForcedPhysicsState(time))
                    {
                        this.inRangeVoxelElements[nextArrayIndex].Add(ve);
                        ve.inPlayerRangeSetFrame = frame;
                    }
                    else
                    {
                        ve.SetInPlayerRange(false, time);
                    }
                }
            }
        }

        // The freshly filled list becomes current, and the old one is overwritten on the next
        // frame.
        this.voxelElementArrayIndex = nextArrayIndex;
    }
}
