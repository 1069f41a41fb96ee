/*
 * Keeps a five-level grid of cubic zones over a fixed world box so that enemies and
 * weapon-hittable elements can be found near a point without testing every object. Only level-1
 * cells, 2.5 units wide, hold objects; each coarser level doubles the edge up to 40, and every
 * zone links to the zone containing it one level up. Zones are made lazily through CreateL1Zone,
 * which builds missing ancestors upward, and each level has a dictionary keyed by a flattened
 * y-x-z cell index. Update and Remove methods move objects between level-1 lists and raise a
 * shared flag; ClearUnusedZonesAndCache later unlinks empty zones level by level, and the ReInit
 * methods relink them when they fill again. Queries start at the level-5 zones and descend only
 * through linked children whose bounding sphere can reach the query sphere.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System;

public class SpatialPartitioning
{
    /// <summary>
    /// One cube at any level. A zone counts as linked when occupied is true and it sits in its
    /// parent's childZones. Below level 5 the queries reach zones only through those links, so an
    /// unlinked zone stays in its dictionary but is skipped.
    /// </summary>
    public class SPZone
    {
        /// <summary>
        /// Linked children one level down. Every Add or Remove here is paired with a change to
        /// childZonesCount, and the queries loop to that count instead of Count, so the two must
        /// move together.
        /// </summary>
        public List<SPZone> childZones = new List<SPZone>(10);

        /// <summary>
        /// True while the zone is linked into its parent; set by the Create and ReInit methods,
        /// cleared by ClearUnusedZonesAndCache when it also removes the zone from the parent list.
        /// </summary>
        public bool occupied;
        /// <summary>
        /// Stamped with MostRecentTime whenever the zone becomes occupied; nothing in this class
        /// reads it.
        /// </summary>
        public float lastOccupiedTime;
        public SPZone parentZone;
        public int childZonesCount;

        /// <summary>
        /// Center of the cube in world space, snapped by the Create methods from any point inside
        /// it; all query distances are measured to this point.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// Allocated only for level-1 zones, so it is null at levels 2 to 5. A large element can be
        /// listed in several level-1 zones at once.
        /// </summary>
        public List<VoxelWeaponHittable> voxelElements;
        public int voxelElementsCount;

        /// <summary>
        /// Also allocated only for level-1 zones. enemiesCount is kept by hand, while GetEnemies
        /// loops on enemies.Count.
        /// </summary>
        public List<Enemy> enemies;
        public int enemiesCount;
    }

    /// <summary>
    /// Holds the same three values that UpdateVoxelElement and DoUpdateVoxelElement take; Set
    /// overwrites all three in one call.
    /// </summary>
    public struct VoxelElementUpdateData
    {
        public VoxelElement voxelElement;
        public Vector3 vePosition;
        public Quaternion veRotation;

        public void Set(VoxelElement voxelElement, Vector3 vePosition, Quaternion veRotation)
        {
            this.voxelElement = voxelElement;
            this.vePosition = vePosition;
            this.veRotation = veRotation;
        }
    }

    /// <summary>
    /// The indexed world is a box centered on the origin: x and z run from -4000 to 4000, y from
    /// -500 to 500. The half sizes shift a coordinate so the box's minimum corner becomes zero
    /// before it is cut into cells.
    /// </summary>
    private const float WorldSizeXZ = 8000;
    private const float WorldSizeY = 1000;
    private const float WorldHalfSizeXZ = 4000;
    private const float WorldHalfSizeY = 500;
    private const float MinWorldXZ = -4000;
    private const float MinWorldY = -500;

    /// <summary>
    /// Cube edge lengths per level; each is twice the one below, so a zone holds 2 x 2 x 2 = 8
    /// zones of the level below and the grid lines of all levels coincide.
    /// </summary>
    public const float ZoneSizeL1 = 2.5f;
    private const float ZoneSizeL2 = 5f;
    private const float ZoneSizeL3 = 10f;
    private const float ZoneSizeL4 = 20f;
    private const float ZoneSizeL5 = 40f;

    /// <summary>
    /// Half edges, added to a cell's minimum corner to get its center in the Create methods.
    /// </summary>
    public const float ZoneSizeL1Half = 1.25f;
    public const float ZoneSizeL2Half = 2.5f;
    public const float ZoneSizeL3Half = 5f;
    public const float ZoneSizeL4Half = 10f;
    public const float ZoneSizeL5Half = 20f;

    /// <summary>
    /// Reciprocals so index math multiplies instead of dividing; with 1/2.5 = 0.4, x = 3 gives (3 +
    /// 4000) * 0.4 = 1601.2, which truncates to cell 1601.
    /// </summary>
    private const float ZoneSizeL1Recip = 1f / 2.5f;
    private const float ZoneSizeL2Recip = 1f / 5f;
    private const float ZoneSizeL3Recip = 1f / 10f;
    private const float ZoneSizeL4Recip = 1f / 20f;
    private const float ZoneSizeL5Recip = 1f / 40f;

    /// <summary>
    /// Half of each cube's space diagonal, edge * sqrt(3) / 2, for example 2.5 * 0.866 = 2.165. A
    /// sphere of this radius around a zone center encloses the whole cube, which lets the queries
    /// prune conservatively.
    /// </summary>
    private const float ZoneRadiusL1 = 2.1650634f;
    private const float ZoneRadiusL2 = 4.330127f;
    private const float ZoneRadiusL3 = 8.660254f;
    private const float ZoneRadiusL4 = 17.320507f;
    private const float ZoneRadiusL5 = 34.641014f;
    
    // How many of each zone size there are per axis
    public const int NumZonesL1XZ = (int)(WorldSizeXZ / ZoneSizeL1);
    /// <summary>
    /// 8000 / 2.5 gives 3200 level-1 cells along x and z and 1000 / 2.5 gives 400 along y; the
    /// higher levels give 1600/200, 800/100, 400/50 and 200/25. All divide exactly, so the integer
    /// division used for levels 2 to 5 loses nothing.
    /// </summary>
    public const int NumZonesL1Y = (int)(WorldSizeY / ZoneSizeL1);

    public const int NumZonesL2XZ = ((int)WorldSizeXZ) / (int)ZoneSizeL2;
    public const int NumZonesL2Y = ((int)WorldSizeY) / (int)ZoneSizeL2;

    public const int NumZonesL3XZ = ((int)WorldSizeXZ) / (int)ZoneSizeL3;
    public const int NumZonesL3Y = ((int)WorldSizeY) / (int)ZoneSizeL3;

    public const int NumZonesL4XZ = ((int)WorldSizeXZ) / (int)ZoneSizeL4;
    public const int NumZonesL4Y = ((int)WorldSizeY) / (int)ZoneSizeL4;

    public const int NumZonesL5XZ = ((int)WorldSizeXZ) / (int)ZoneSizeL5;
    public const int NumZonesL5Y = ((int)WorldSizeY) / (int)ZoneSizeL5;

    // pre calcs
    public const int NumZonesL1XZSq = NumZonesL1XZ * NumZonesL1XZ;
    /// <summary>
    /// Each square is the stride of one y layer in the flattened index, since a layer holds N * N
    /// cells in x and z.
    /// </summary>
    public const int NumZonesL2XZSq = NumZonesL2XZ * NumZonesL2XZ;
    public const int NumZonesL3XZSq = NumZonesL3XZ * NumZonesL3XZ;
    public const int NumZonesL4XZSq = NumZonesL4XZ * NumZonesL4XZ;
    public const int NumZonesL5XZSq = NumZonesL5XZ * NumZonesL5XZ;

    /// <summary>
    /// One table per level from flattened cell index to zone. Entries are added but never removed
    /// here; an empty zone stays in its table, unoccupied, until Reset swaps in new tables.
    /// </summary>
    static Dictionary<int, SPZone> zonesL1 = new Dictionary<int, SPZone>();
    static Dictionary<int, SPZone> zonesL2 = new Dictionary<int, SPZone>();
    static Dictionary<int, SPZone> zonesL3 = new Dictionary<int, SPZone>();
    static Dictionary<int, SPZone> zonesL4 = new Dictionary<int, SPZone>();
    static Dictionary<int, SPZone> zonesL5 = new Dictionary<int, SPZone>();

    /// <summary>
    /// Set whenever an object leaves a level-1 list and cleared by ClearUnusedZonesAndCache, so the
    /// cleanup passes run only after something was removed.
    /// </summary>
    static bool itemRemovedFromZone1 = false;

    /// <summary>
    /// Drops every zone by replacing the five tables. It leaves itemRemovedFromZone1 and the zone
    /// indices stored on enemies, elements and colliders untouched.
    /// </summary>
    public static void Reset()
    {
        zonesL1 = new Dictionary<int, SPZone>();
        zonesL2 = new Dictionary<int, SPZone>();
        zonesL3 = new Dictionary<int, SPZone>();
        zonesL4 = new Dictionary<int, SPZone>();
        zonesL5 = new Dictionary<int, SPZone>();
    }

    /// <summary>
    /// Flattens a position to yi * N^2 + xi * N + zi, each axis index being the shifted coordinate
    /// times the reciprocal, truncated by the int cast. Inside the world box each axis lands in 0
    /// to N - 1; the cast truncates toward zero, so a point slightly below the minimum, such as x =
    /// -4001, still maps to cell 0.
    /// </summary>
    private static int GetZoneL1(Vector3 position)
    {
        int xi = (int)((position.x + WorldHalfSizeXZ) * ZoneSizeL1Recip);
        int zi = (int)((position.z + WorldHalfSizeXZ) * ZoneSizeL1Recip);
        int yi = (int)((position.y + WorldHalfSizeY) * ZoneSizeL1Recip);

        return yi * NumZonesL1XZSq + xi * NumZonesL1XZ + zi;
    }

    private static int GetZoneL2(Vector3 position)
    {
        int xi = (int)((position.x + WorldHalfSizeXZ) * ZoneSizeL2Recip);
        int zi = (int)((position.z + WorldHalfSizeXZ) * ZoneSizeL2Recip);
        int yi = (int)((position.y + WorldHalfSizeY) * ZoneSizeL2Recip);

        return yi * NumZonesL2XZSq + xi * NumZonesL2XZ + zi;
    }

    private static int GetZoneL3(Vector3 position)
    {
        int xi = (int)((position.x + WorldHalfSizeXZ) * ZoneSizeL3Recip);
        int zi = (int)((position.z + WorldHalfSizeXZ) * ZoneSizeL3Recip);
        int yi = (int)((position.y + WorldHalfSizeY) * ZoneSizeL3Recip);

        return yi * NumZonesL3XZSq + xi * NumZonesL3XZ + zi;
    }

    private static int GetZoneL4(Vector3 position)
    {
        int xi = (int)((position.x + WorldHalfSizeXZ) * ZoneSizeL4Recip);
        int zi = (int)((position.z + WorldHalfSizeXZ) * ZoneSizeL4Recip);
        int yi = (int)((position.y + WorldHalfSizeY) * ZoneSizeL4Recip);

        return yi * NumZonesL4XZSq + xi * NumZonesL4XZ + zi;
    }

    /// <summary>
    /// Same scheme with 40-unit cells. For the origin: xi = zi = 4000 * 0.025 = 100 and yi = 500 *
    /// 0.025 = 12.5, truncated to 12, so the index is 12 * 40000 + 100 * 200 + 100 = 500100.
    /// </summary>
    private static int GetZoneL5(Vector3 position)
    {
        int xi = (int)((position.x + WorldHalfSizeXZ) * ZoneSizeL5Recip);
        int zi = (int)((position.z + WorldHalfSizeXZ) * ZoneSizeL5Recip);
        int yi = (int)((position.y + WorldHalfSizeY) * ZoneSizeL5Recip);

        return yi * NumZonesL5XZSq + xi * NumZonesL5XZ + zi;
    }

    #region L1

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException when no level-1 zone exists for the
    /// index.
    /// </summary>
    public static SPZone GetL1Zone(int zoneIndex)
    {
        return zonesL1[zoneIndex];
    }

    /// <summary>
    /// Unlinks empty zones bottom-up: first level-1 zones with no enemies and no elements, then at
    /// each higher level the zones whose child count has reached zero. The bottom-up order matters
    /// because each pass lowers the parent counts the next pass tests; run top-down, a zone emptied
    /// in this call would stay linked until the next call. Zones are only unlinked and marked
    /// unoccupied, never deleted from their tables.
    /// </summary>
    public static void ClearUnusedZonesAndCache()
    {
        // first only call this when something has been removed from the lists
        if(itemRemovedFromZone1 == false)
        {
            return;
        }
        itemRemovedFromZone1 = false;
        
        // Enumerators are disposed by hand after each loop. The loops change only zone fields and
        // parent lists, never the dictionary being enumerated, which would invalidate the
        // enumerator.
        var enumerator = zonesL1.GetEnumerator();

        while(enumerator.MoveNext())
        {
            SPZone checkZone = enumerator.Current.Value;

            // The occupied check keeps an already unlinked zone from being removed from its parent
            // a second time and decrementing the count again.
            if (checkZone.occupied && checkZone.enemiesCount <= 0 && checkZone.voxelElementsCount <= 0)
            {
                checkZone.parentZone.childZones.Remove(checkZone);
                checkZone.parentZone.childZonesCount--;

                // unoccupy this zone
                checkZone.occupied = false;
            }
        }
        enumerator.Dispose();
        
        // The level-2 to level-4 passes test only childZonesCount, which the pass just below has
        // already lowered.
        var enumeratorL2 = zonesL2.GetEnumerator();
        while(enumeratorL2.MoveNext())
        {
            SPZone checkZone = enumeratorL2.Current.Value;

            if (checkZone.occupied && checkZone.childZonesCount <= 0)
            {
                checkZone.parentZone.childZones.Remove(checkZone);
                checkZone.parentZone.childZonesCount--;

                // unoccupy this zone
                checkZone.occupied = false;
            }
        }
        enumeratorL2.Dispose();

        var enumeratorL3 = zonesL3.GetEnumerator();
        while(enumeratorL3.MoveNext())
        {
            SPZone checkZone = enumeratorL3.Current.Value;
            
            if (checkZone.occupied && checkZone.childZonesCount <= 0)
            {
                checkZone.parentZone.childZones.Remove(checkZone);
                checkZone.parentZone.childZonesCount--;

                // unoccupy this zone
                checkZone.occupied = false;
            }
        }
        enumeratorL3.Dispose();
        
        var enumeratorL4 = zonesL4.GetEnumerator();
        while(enumeratorL4.MoveNext())
        {
            SPZone checkZone = enumeratorL4.Current.Value;
            if (checkZone.occupied && checkZone.childZonesCount <= 0)
            {
                checkZone.parentZone.childZones.Remove(checkZone);
                checkZone.parentZone.childZonesCount--;

                // unoccupy this zone
                checkZone.occupied = false;
            }
        }
        enumeratorL4.Dispose();
        
        // Level-5 zones have no parent to unlink from, so only the flag is cleared; the queries
        // skip them by that flag.
        var enumeratorL5 = zonesL5.GetEnumerator();
        while(enumeratorL5.MoveNext())
        {
            SPZone checkZone = enumeratorL5.Current.Value;
            if (checkZone.occupied && checkZone.childZonesCount <= 0)
            {
                // unoccupy this zone
                checkZone.occupied = false;
            }
        }
        enumeratorL5.Dispose();
    }

    // Enemy AI
    private static readonly float[] EnemyVoxelElementUpdateFramerate = new float[] 
    { 1f / 60f, 2f / 60f, 6f / 60f, 20f / 60f, 1f, 2f, 4f, 4f, 4f };
    /// <summary>
    /// Moves an enemy between level-1 lists when its target position has changed enough, then, on a
    /// per-LOD timer, asks the enemy to refresh its own voxel elements. enemy.spZone holds the
    /// current level-1 index, or -1 when the enemy is not registered.
    /// </summary>
    public static void UpdateEnemy(Enemy enemy, float currentTime)
    {
        // Enemy will always need to update its spatial partitioning
        Vector3 enemyPosition = enemy.GetTargetPosition();
        // DistanceSqr is compared with squared radii throughout, so 0.0005 is a move of about
        // 0.022 units; smaller jitter skips the zone work but not the timed update below.
        if (PrideTor.DistanceSqr(enemy.previousSPUpdatePosition, enemyPosition) > 0.0005f)
        {
            // Updated only when the threshold is passed, so slow drift keeps accumulating against
            // the last accepted position until it crosses 0.0005.
            enemy.previousSPUpdatePosition = enemyPosition;

            // Only a change of level-1 cell moves the enemy; movement within a cell stops here.
            int newZoneIndex = GetZoneL1(enemyPosition);
            int prevZoneIndex = enemy.spZone;

            // If this has moved lod tiers for spatial partitioning then need to remove it from the old
            if (prevZoneIndex != newZoneIndex)
            {
                // If the zone is not -1 then it's registered on the grid and it needs to be removed
                if (prevZoneIndex != -1)
                {
                    // Uses the indexer, so the previous zone must still be in zonesL1 or this
                    // throws.
                    zonesL1[prevZoneIndex].enemies.Remove(enemy);
                    zonesL1[prevZoneIndex].enemiesCount--;

                    // Item was removed, so clear the unused voxel grids next time this enemy asks
                    itemRemovedFromZone1 = true;
                }

                SPZone zone;
                // A new zone comes back from CreateL1Zone already occupied and linked up to level
                // 5, so the ReInit branch below runs only for a zone that cleanup had unlinked.
                if (!zonesL1.TryGetValue(newZoneIndex, out zone))
                {
                    zone = CreateL1Zone(newZoneIndex, enemyPosition);
                    zonesL1[newZoneIndex] = zone;
                }

                zone.enemies.Add(enemy);
                zone.enemiesCount++;

                // if we added an enemy to a zone, make sure that it has been registered with all of its parents up the chain
                if(!zone.occupied)
                {
                    ReInitL1Zone(zone, enemyPosition);
                }
                
                // Written last, after the enemy is in the new list, so spZone names the list that
                // now holds it.
                enemy.spZone = newZoneIndex;
            }
        }

        // now update the Voxel Elements in the Zone
        
        // check if they should call a voxel element update

        // what lod distance is this enemy in
        int lodIndex = enemy.lodDistance;
        // Distance based check frequency
        // The visible way, other enemies shouldn't be updating as often as visible enemies
        if (enemy.lastVoxelUpdateTime + EnemyVoxelElementUpdateFramerate[lodIndex] < currentTime)
        {
            // EnemyVoxelElementUpdateFramerate gives the minimum seconds between these calls per
            // LOD: 1/60, 2/60, 6/60, 20/60, 1, 2, then 4. For lodDistance 2 and a last update at
            // 10.0, the call fires once currentTime passes 10.1. lodDistance must be 0 to 8 or the
            // array index throws.
            enemy.lastVoxelUpdateTime = currentTime;
            enemy.UpdateSpatialPartitioningForVoxelElements();
        }
    }

    /// <summary>
    /// Removes only when the zone exists, so an index with no zone, such as -1, is ignored; the
    /// enemy's spZone field is not changed here.
    /// </summary>
    public static void RemoveEnemy(int zoneIndex, Enemy enemy)
    {
        if (zonesL1.ContainsKey(zoneIndex))
        {
            zonesL1[zoneIndex].enemies.Remove(enemy);
            zonesL1[zoneIndex].enemiesCount--;

            // Item was removed, so clear the unused voxel grids next time this enemy asks
            itemRemovedFromZone1 = true;
        }
    }

    // overlaps
    public static int GetEnemies(Vector3 worldPosition, float radius, ref List<Enemy> outEnemies)
    {
        // Each level's prune distance is the query radius plus that level's bounding radius,
        // squared to compare with DistanceSqr. For radius 3, level 1 keeps zones whose center is
        // under 3 + 2.165 = 5.165 units away, a squared distance below about 26.68.
        float allowance = radius + ZoneRadiusL5;
        float radiusL5 = allowance * allowance;
        allowance = radius + ZoneRadiusL4;
        float radiusL4 = allowance * allowance;
        allowance = radius + ZoneRadiusL3;
        float radiusL3 = allowance * allowance;
        allowance = radius + ZoneRadiusL2;
        float radiusL2 = allowance * allowance;
        allowance = radius + ZoneRadiusL1;
        float radiusL1 = allowance * allowance;

        int numEnemiesInRange = 0;

        // Cleared on entry, so the list holds only this call's results and the return value equals
        // the number added.
        outEnemies.Clear();

        // The walk starts from every level-5 table entry and descends only through children that
        // are occupied and in range, so cost grows with the level-5 count plus the branches near
        // the point.
        var enumeratorL5 = zonesL5.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            SPZone checkZoneL5 = enumeratorL5.Current.Value;

            if (!checkZoneL5.occupied)
                continue;

            if (PrideTor.DistanceSqr(checkZoneL5.position, worldPosition) >= radiusL5)
                continue;

            // Loops to childZonesCount rather than childZones.Count; the two stay equal because
            // every Add and Remove is paired with the counter.
            int childCountL5 = checkZoneL5.childZonesCount;
            for (int zi4 = 0; zi4 < childCountL5; zi4++)
            {
                SPZone checkZoneL4 = checkZoneL5.childZones[zi4];
                if (!checkZoneL4.occupied)
                    continue;

                if (PrideTor.DistanceSqr(checkZoneL4.position, worldPosition) >= radiusL4)
                    continue;

                int childCountL4 = checkZoneL4.childZonesCount;
                for (int zi3 = 0; zi3 < childCountL4; zi3++)
                {
                    SPZone checkZoneL3 = checkZoneL4.childZones[zi3];
                    if (!checkZoneL3.occupied)
                        continue;

                    if (PrideTor.DistanceSqr(checkZoneL3.position, worldPosition) >= radiusL3)
                        continue;

                    int childCountL3 = checkZoneL3.childZonesCount;
                    for (int zi2 = 0; zi2 < childCountL3; zi2++)
                    {
                        SPZone checkZoneL2 = checkZoneL3.childZones[zi2];
                        if (!checkZoneL2.occupied)
                            continue;

                        if (PrideTor.DistanceSqr(checkZoneL2.position, worldPosition) >= radiusL2)
                            continue;

                        int childCountL2 = checkZoneL2.childZonesCount;
                        for (int zi1 = 0; zi1 < childCountL2; zi1++)
                        {
                            SPZone checkZoneL1 = checkZoneL2.childZones[zi1];
                            if (!checkZoneL1.occupied)
                                continue;

                            if (PrideTor.DistanceSqr(checkZoneL1.position, worldPosition) >= radiusL1)
                                continue;

                            // Find the actual distance required
                            float actualRadiusL1 = radius * radius;

                            int enemyCount = checkZoneL1.enemies.Count;
                            for (int voxelElementIndex = 0; voxelElementIndex < enemyCount; voxelElementIndex++)
                            {
                                Enemy checkEnemy = checkZoneL1.enemies[voxelElementIndex];
                                // Dead enemies and enemies whose spZone is -1 are skipped even
                                // when listed.
                                if (checkEnemy.isDead || checkEnemy.spZone == -1)
                                    continue;

                                // Unlike the zone tests, this is the exact test against the
                                // enemy's target position, strictly inside radius: an enemy
                                // exactly radius away is excluded.
                                if (PrideTor.DistanceSqr(checkEnemy.GetTargetPosition(), worldPosition) < actualRadiusL1)
                                {
                                    outEnemies.Add(checkEnemy);
                                    numEnemiesInRange++;
                                }
                            }
                        }
                    }
                }
            }
        }
        enumeratorL5.Dispose();

        return numEnemiesInRange;
    }

    #endregion

    #region Update Thread
    
    public static bool HasStartedThread = false;
    static Thread UpdateThread;

    public static void StartThread()
    {
    }

    public static void StopThread()
    {
    }
    #endregion

    #region Voxel Elements (weapons hit)

    #region Update
    public const float LargeVoxelElement = 0.5f;
    /// <summary>
    /// Time stamp copied into zones' lastOccupiedTime and elements' lastSPCheckTime; this class
    /// only reads it.
    /// </summary>
    public static float MostRecentTime = 0;

    #region Params

    #endregion

    // Zones the element was registered in before the current update
    static int[] ZoneCache = new int[7];
    /// <summary>
    /// Scratch arrays shared by every call to DoUpdateVoxelElement: ZoneCache holds the element's
    /// level-1 indices from before the update, ZoneFoundCache marks which of them are still in use.
    /// Seven slots match the most zones a large element can get, its center plus six face points.
    /// Being static, calls must not overlap.
    /// </summary>
    static bool[] ZoneFoundCache = new bool[7];

    /// <summary>
    /// Re-registers the element only when it is stale or has moved, and returns whether it did.
    /// Stale means lastSPCheckTime is below outOfDateCheckTime; with the default -10000 only a
    /// stamp below -10000 passes, so otherwise movement alone decides. Moved means a squared
    /// distance above 0.001, about 0.032 units, from the last accepted position.
    /// </summary>
    public static bool UpdateVoxelElement(VoxelElement voxelElement, Vector3 vePosition, Quaternion veRotation, float outOfDateCheckTime = -10000f)
    {
        if (voxelElement.lastSPCheckTime < outOfDateCheckTime || PrideTor.DistanceSqr(voxelElement.previousSPUpdatePosition, vePosition) > 0.001f)
        {
            // Both stamps are set before the update so the next call measures from this point.
            voxelElement.lastSPCheckTime = MostRecentTime;
            voxelElement.previousSPUpdatePosition = vePosition;

            DoUpdateVoxelElement(voxelElement, vePosition, veRotation);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Recomputes which level-1 cells an element touches, adds it to cells it newly reaches and
    /// removes it from cells it left, leaving cells it stays in alone. It reads
    /// voxelElement.spZones and numSPZones as the old set and overwrites them with the new one.
    /// </summary>
    public static void DoUpdateVoxelElement(VoxelElement voxelElement, Vector3 vePosition, Quaternion veRotation)
    {
        // transforming the local space local calc to world space with current rotation
        Vector3 forward = veRotation * PrideTor.Vector3Forward;
        Vector3 up = veRotation * PrideTor.Vector3Up;
        Vector3 right = veRotation * PrideTor.Vector3Right;

        // cache rotated offset
        voxelElement.worldSpaceCenterOffset =
                right * voxelElement.localSpaceCenter.x + forward * voxelElement.localSpaceCenter.z + up * voxelElement.localSpaceCenter.y;

        // Two centers come from the same rotated axes: worldSpaceCenterOffset, from
        // localSpaceCenter, is stored on the element, while the point used for zone lookup comes
        // from the separate xSPZoneHelper, ySPZoneHelper and zSPZoneHelper values. In both, x runs
        // along right, y along up and z along forward.
        Vector3 worldSpaceCenter = vePosition + right * voxelElement.xSPZoneHelper + forward * voxelElement.zSPZoneHelper + up * voxelElement.ySPZoneHelper;

        // Sizes which should help with zone checks
        int numCachedZones = voxelElement.numSPZones;
        // The old set must be copied out first because both branches below overwrite spZones from
        // slot 0.
        for (int i = 0; i < numCachedZones; i++)
        {
            ZoneCache[i] = voxelElement.spZones[i];
            ZoneFoundCache[i] = false;
        }

        // Find the new zone index, if it has changed do sp updates
        if(voxelElement.isLargeForSPZones)
        {
            // A large element is sampled at seven points: its center and the centers of the six
            // faces of a box with half extents hwidth, hheight and hdepth along the rotated axes.
            // Only these points are looked up, so the element is listed in at most seven cells.
            float hwidth = voxelElement.hwidth;
            float hheight = voxelElement.hheight;
            float hdepth = voxelElement.hdepth;

            Vector3 vElementUp = up * hheight;
            Vector3 vElementUpForward = worldSpaceCenter + vElementUp;
            Vector3 vElementUpBackward = worldSpaceCenter - vElementUp;
            Vector3 vElementRight = right * hwidth;
            Vector3 vElementRightForward = worldSpaceCenter + vElementRight;
            Vector3 vElementRightBackward = worldSpaceCenter - vElementRight;
            Vector3 vElementForward = forward * hdepth;
            Vector3 vElementForwardForward = worldSpaceCenter + vElementForward;
            Vector3 vElementForwardBackward = worldSpaceCenter - vElementForward;

            // The center cell always takes slot 0, and each zone is created on demand so the
            // linking loop below can use the indexer.
            int centerZoneIndex = GetZoneL1(worldSpaceCenter);
            voxelElement.spZones[0] = centerZoneIndex;
            voxelElement.numSPZones = 1;
            if (!zonesL1.ContainsKey(centerZoneIndex))
                zonesL1[centerZoneIndex] = CreateL1Zone(centerZoneIndex, worldSpaceCenter);

            // Each sample is compared with every earlier sample's index, kept or not; a skipped
            // index equals an earlier kept one, so all duplicates are dropped. For a box inside
            // one cell all seven indices match and numSPZones stays 1.
            int upForwardZoneIndex = GetZoneL1(vElementUpForward);
            if (upForwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = upForwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(upForwardZoneIndex))
                    zonesL1[upForwardZoneIndex] = CreateL1Zone(upForwardZoneIndex, vElementUpForward);
            }

            int upBackwardZoneIndex = GetZoneL1(vElementUpBackward);
            if (upBackwardZoneIndex != upForwardZoneIndex && upBackwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = upBackwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(upBackwardZoneIndex))
                    zonesL1[upBackwardZoneIndex] = CreateL1Zone(upBackwardZoneIndex, vElementUpBackward);
            }

            int rightForwardZoneIndex = GetZoneL1(vElementRightForward);
            if (rightForwardZoneIndex != upBackwardZoneIndex && rightForwardZoneIndex != upForwardZoneIndex && rightForwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = rightForwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(rightForwardZoneIndex))
                    zonesL1[rightForwardZoneIndex] = CreateL1Zone(rightForwardZoneIndex, vElementRightForward);
            }

            int rightBackwardZoneIndex = GetZoneL1(vElementRightBackward);
            if (rightBackwardZoneIndex != rightForwardZoneIndex && rightBackwardZoneIndex != upBackwardZoneIndex && rightBackwardZoneIndex != upForwardZoneIndex && rightBackwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = rightBackwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(rightBackwardZoneIndex))
                    zonesL1[rightBackwardZoneIndex] = CreateL1Zone(rightBackwardZoneIndex, vElementRightBackward);
            }

            int forwardForwardZoneIndex = GetZoneL1(vElementForwardForward);
            if (forwardForwardZoneIndex != rightBackwardZoneIndex && forwardForwardZoneIndex != rightForwardZoneIndex && forwardForwardZoneIndex != upBackwardZoneIndex && forwardForwardZoneIndex != upForwardZoneIndex && forwardForwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = forwardForwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(forwardForwardZoneIndex))
                    zonesL1[forwardForwardZoneIndex] = CreateL1Zone(forwardForwardZoneIndex, vElementForwardForward);
            }

            int forwardBackwardZoneIndex = GetZoneL1(vElementForwardBackward);
            if (forwardBackwardZoneIndex != forwardForwardZoneIndex && forwardBackwardZoneIndex != rightBackwardZoneIndex && forwardBackwardZoneIndex != rightForwardZoneIndex && forwardBackwardZoneIndex != upBackwardZoneIndex && forwardBackwardZoneIndex != upForwardZoneIndex && forwardBackwardZoneIndex != centerZoneIndex)
            {
                voxelElement.spZones[voxelElement.numSPZones] = forwardBackwardZoneIndex;
                ++voxelElement.numSPZones;
                if (!zonesL1.ContainsKey(forwardBackwardZoneIndex))
                    zonesL1[forwardBackwardZoneIndex] = CreateL1Zone(forwardBackwardZoneIndex, vElementForwardBackward);
            }

            // Now update the lists
            for (int i = 0; i < voxelElement.numSPZones; i++)
            {
                // Each new index is searched in the old set; a match marks the old slot as still
                // used and leaves that zone's list alone, so the element is not added twice to a
                // zone it stays in.
                int currentZone = voxelElement.spZones[i];

                bool foundMatch = false;
                for (int j = 0; j < numCachedZones; j++)
                {
                    if (ZoneCache[j] == currentZone)
                    {
                        // Don't need to change this one
                        ZoneFoundCache[j] = true;
                        foundMatch = true;
                        break;
                    }
                }

                // Only a newly reached cell gets the element, and it is relinked if cleanup had
                // unlinked it. zone.position works for the relink because any point in the cell
                // resolves to the same ancestors.
                if (!foundMatch)
                {
                    SPZone zone = zonesL1[currentZone];
                    zone.voxelElements.Add(voxelElement);
                    zone.voxelElementsCount++;

                    // if we changed to this zone index make sure the chain is occupied
                    if (!zone.occupied)
                    {
                        ReInitL1Zone(zone, zone.position);
                    }
                }
            }
        }
        else
        {
            // Only use the center node
            int newZoneIndex = GetZoneL1(worldSpaceCenter);
            // A small element uses only its center cell, so it changes lists only when that cell
            // changes.
            voxelElement.spZones[0] = newZoneIndex;
            voxelElement.numSPZones = 1;

            SPZone zone;
            if (!zonesL1.TryGetValue(newZoneIndex, out zone))
            {
                zonesL1[newZoneIndex] = zone = CreateL1Zone(newZoneIndex, worldSpaceCenter);
            }

            // Same old-set search as the large branch, with a single index.
            bool foundMatch = false;
            for (int j = 0; j < numCachedZones; j++)
            {
                if (ZoneCache[j] == newZoneIndex)
                {
                    ZoneFoundCache[j] = true;
                    foundMatch = true;
                    break;
                }
            }

            if (!foundMatch)
            {
                zone.voxelElements.Add(voxelElement);
                zone.voxelElementsCount++;

                // if we changed to this zone index make sure the chain is occupied
                if (!zone.occupied)
                {
                    ReInitL1Zone(zone, zone.position);
                }
            }
        }

        // Remove from zone cache that was not used
        for (int i = 0; i < numCachedZones; i++)
        {
            // Old cells missing from the new set lose the element; additions run before removals,
            // and the flag lets the next cleanup unlink cells that became empty.
            if (!ZoneFoundCache[i])
            {
                int currentZone = ZoneCache[i];
                SPZone zone = zonesL1[currentZone];
                zone.voxelElements.Remove(voxelElement);
                zone.voxelElementsCount--;
                itemRemovedFromZone1 = true;
            }
        }
    }
    
    /// <summary>
    /// Removes the element from the first numZones cells listed in zoneIndices. Each index must be
    /// a key in zonesL1 or the indexer throws; the element's own zone fields are not changed.
    /// </summary>
    public static void RemoveVoxelElement(int numZones, int[] zoneIndices, VoxelElement voxelElement)
    {
        for(int i = 0; i < numZones; ++i)
        {
            int zoneIndex = zoneIndices[i];

            zonesL1[zoneIndex].voxelElements.Remove(voxelElement);
            zonesL1[zoneIndex].voxelElementsCount--;
            itemRemovedFromZone1 = true;
        }
    }

    /// <summary>
    /// Debug aid that logs, for every level-1 zone, each slot below voxelElementsCount whose entry
    /// is null or compares equal to null through Equals. The header line is logged even when
    /// nothing is found.
    /// </summary>
    public static void FindBadThings()
    {
        // Debug testing
        string badThings = "Bad Things:\n";

        var enumerator = zonesL1.GetEnumerator();

        while(enumerator.MoveNext())
        {
            int count = enumerator.Current.Value.voxelElementsCount;
            for(int i = 0; i < count; i++)
            {
                // Both tests run: the first catches a real null reference, the second whatever the
                // element type's Equals reports as equal to null.
                if(enumerator.Current.Value.voxelElements[i] != null && enumerator.Current.Value.voxelElements[i].Equals(null) == false)
                {
                    continue;
                }
                badThings += enumerator.Current.Key.ToString() + " : " 
                    + enumerator.Current.Value.position.ToString() + " : "
                    + enumerator.Current.Value.voxelElementsCount.ToString() + " : " + i.ToString() + " is null\n";
            }
        }

        enumerator.Dispose();

        Debug.Log(badThings);
    }

    #endregion

    #region HardElementHitCollider
    /// <summary>
    /// Registers a single-cell collider by its transform position; spZone holds its level-1 index,
    /// -1 meaning not yet registered. Zone work runs only after a move above 0.0005 squared, as
    /// with enemies.
    /// </summary>
    public static void UpdateHardElementHitCollider(HardElementHitCollider hardElementHitCollider)
    {
        Transform colliderTransform = hardElementHitCollider.transform;

        // check the sp zone
        Vector3 vePosition = colliderTransform.position;
        if (PrideTor.DistanceSqr(hardElementHitCollider.previousSPUpdatePosition, vePosition) > 0.0005f)
        {
            hardElementHitCollider.previousSPUpdatePosition = vePosition;

            Vector3 worldSpaceCenter = vePosition;

            // Add to voxel / L1 zone
            int prevZoneIndex = hardElementHitCollider.spZone;
            int newZoneIndex = GetZoneL1(worldSpaceCenter);
            hardElementHitCollider.spZone = newZoneIndex;

            // The target zone is created before the indices are compared, so it exists whether or
            // not the cell changed.
            if (!zonesL1.ContainsKey(newZoneIndex))
                zonesL1[newZoneIndex] = CreateL1Zone(newZoneIndex, worldSpaceCenter);

            // On a change the collider joins the new list before leaving the old one; spZone was
            // already set to the new index above.
            if (prevZoneIndex != newZoneIndex)
            {
                SPZone zone = zonesL1[newZoneIndex];
                zone.voxelElements.Add(hardElementHitCollider);
                zone.voxelElementsCount++;

                // if we changed to this zone index make sure the chain is occupied
                if (!zone.occupied)
                {
                    ReInitL1Zone(zone, zone.position);
                }

                // -1 means there is no previous list to leave.
                if (prevZoneIndex != -1)
                {
                    SPZone prevZone = zonesL1[prevZoneIndex];
                    prevZone.voxelElements.Remove(hardElementHitCollider);
                    prevZone.voxelElementsCount--;
                    itemRemovedFromZone1 = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Unconditional: zoneIndex must be a key in zonesL1, and the collider's spZone is left as it
    /// is.
    /// </summary>
    public static void RemoveHardElementHitCollider(int zoneIndex, HardElementHitCollider hardElementHitCollider)
    {
        SPZone zone = zonesL1[zoneIndex];
        zone.voxelElements.Remove(hardElementHitCollider);
        zone.voxelElementsCount--;
        itemRemovedFromZone1 = true;
    }
    #endregion

    #region ShieldHitCollider
    /// <summary>
    /// Same steps as UpdateHardElementHitCollider for shield colliders: one level-1 cell from the
    /// transform position, rechecked only after a move above 0.0005 squared, joining the new list
    /// before leaving the old.
    /// </summary>
    public static void UpdateShieldHitCollider(ShieldHitCollider shieldHitCollider)
    {
        Transform colliderTransform = shieldHitCollider.transform;

        // check the sp zone
        Vector3 vePosition = colliderTransform.position;
        if (PrideTor.DistanceSqr(shieldHitCollider.previousSPUpdatePosition, vePosition) > 0.0005f)
        {
            shieldHitCollider.previousSPUpdatePosition = vePosition;

            Vector3 worldSpaceCenter = vePosition;

            // Add to voxel / L1 zone
            int prevZoneIndex = shieldHitCollider.spZone;
            int newZoneIndex = GetZoneL1(worldSpaceCenter);
            shieldHitCollider.spZone = newZoneIndex;
            
            if (!zonesL1.ContainsKey(newZoneIndex))
                zonesL1[newZoneIndex] = CreateL1Zone(newZoneIndex, worldSpaceCenter);

            if (prevZoneIndex != newZoneIndex)
            {
                SPZone zone = zonesL1[newZoneIndex];
                zone.voxelElements.Add(shieldHitCollider);
                zone.voxelElementsCount++;

                // if we changed to this zone index make sure the chain is occupied
                if (!zone.occupied)
                {
                    ReInitL1Zone(zone, zone.position);
                }

                if (prevZoneIndex != -1)
                {
                    SPZone prevZone = zonesL1[prevZoneIndex];
                    prevZone.voxelElements.Remove(shieldHitCollider);
                    prevZone.voxelElementsCount--;
                    itemRemovedFromZone1 = true;
                }
            }
        }
    }

    /// <summary>
    /// Same precondition as RemoveHardElementHitCollider: the index must exist in zonesL1.
    /// </summary>
    public static void RemoveShieldHitCollider(int zoneIndex, ShieldHitCollider shieldHitCollider)
    {
        SPZone zone = zonesL1[zoneIndex];
        zone.voxelElements.Remove(shieldHitCollider);
        zone.voxelElementsCount--;
        itemRemovedFromZone1 = true;
    }

    #endregion

    #region General functions for getting Voxels/HitColliders

    /// <summary>
    /// Covers a segment with a row of sphere queries appended to one list. Nothing is deduplicated,
    /// so an element reached from several sample points or listed in several cells appears, and is
    /// counted, once per hit.
    /// </summary>
    public static int GetVoxelElementsBasic(Vector3 worldPositionStart, Vector3 worldPositionEnd, Vector3 direction, float distance, int numChecks, float radius, ref List<VoxelWeaponHittable> outVoxelElements, bool clearList = true)
    {
        int numVoxelElementsInRange = 0;

        if(clearList)
            outVoxelElements.Clear();

        // oneDivNumChecks holds the step length distance / numChecks. For distance 10 and
        // numChecks 4 the samples sit 0, 2.5, 5 and 7.5 along direction from the start, and the
        // end point is queried separately; direction is scaled as given, so a length of 2 doubles
        // the spacing. With numChecks 0 the loop is skipped and only the end is queried.
        float oneDivNumChecks = distance / numChecks;
        for(int i = 0; i < numChecks; i++)
        {
            numVoxelElementsInRange += GetVoxelElementsBasic(worldPositionStart + direction * (oneDivNumChecks * i), radius, ref outVoxelElements, false);
        }

        // check the extremes
        numVoxelElementsInRange += GetVoxelElementsBasic(worldPositionEnd, radius, ref outVoxelElements, false);

        return numVoxelElementsInRange;
    }

    /// <summary>
    /// Returns the contents of every occupied level-1 cell whose bounding sphere reaches the query
    /// sphere, appending when clearList is false. There is no per-element distance test, so the
    /// results are candidates rather than exact hits.
    /// </summary>
    public static int GetVoxelElementsBasic(Vector3 worldPosition, float radius, ref List<VoxelWeaponHittable> outVoxelElements, bool clearList = true)
    {
        // Prune distances as in GetEnemies, (radius + bounding radius) squared per level. For
        // radius 0, level 5 keeps zones whose center is under 34.64 units away, 1200 squared.
        float allowance = radius + ZoneRadiusL5;
        float radiusL5 = allowance * allowance;
        allowance = radius + ZoneRadiusL4;
        float radiusL4 = allowance * allowance;
        allowance = radius + ZoneRadiusL3;
        float radiusL3 = allowance * allowance;
        allowance = radius + ZoneRadiusL2;
        float radiusL2 = allowance * allowance;
        allowance = radius + ZoneRadiusL1;
        float radiusL1 = allowance * allowance;

        int numVoxelElementsInRange = 0;

        if(clearList)
            outVoxelElements.Clear();

        var enumeratorL5 = zonesL5.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            SPZone checkZoneL5 = enumeratorL5.Current.Value;
            
            if (!checkZoneL5.occupied)
                continue;

            if (PrideTor.DistanceSqr(checkZoneL5.position, worldPosition) >= radiusL5)
                continue;

            int childCountL5 = checkZoneL5.childZonesCount;
            for (int zi4 = 0; zi4 < childCountL5; zi4++)
            {
                SPZone checkZoneL4 = checkZoneL5.childZones[zi4];
                if (!checkZoneL4.occupied)
                    continue;

                if (PrideTor.DistanceSqr(checkZoneL4.position, worldPosition) >= radiusL4)
                    continue;

                int childCountL4 = checkZoneL4.childZonesCount;
                for (int zi3 = 0; zi3 < childCountL4; zi3++)
                {
                    SPZone checkZoneL3 = checkZoneL4.childZones[zi3];
                    if (!checkZoneL3.occupied)
                        continue;

                    if (PrideTor.DistanceSqr(checkZoneL3.position, worldPosition) >= radiusL3)
                        continue;

                    int childCountL3 = checkZoneL3.childZonesCount;
                    for (int zi2 = 0; zi2 < childCountL3; zi2++)
                    {
                        SPZone checkZoneL2 = checkZoneL3.childZones[zi2];
                        if (!checkZoneL2.occupied)
                            continue;

                        if (PrideTor.DistanceSqr(checkZoneL2.position, worldPosition) >= radiusL2)
                            continue;

                        int childCountL2 = checkZoneL2.childZonesCount;
                        for (int zi1 = 0; zi1 < childCountL2; zi1++)
                        {
                            SPZone checkZoneL1 = checkZoneL2.childZones[zi1];
                            if (!checkZoneL1.occupied)
                                continue;

                            if (PrideTor.DistanceSqr(checkZoneL1.position, worldPosition) >= radiusL1)
                                continue;

                            // Takes the list's Count rather than voxelElementsCount, so the
                            // returned number matches what AddRange appends.
                            int voxelElementCount = checkZoneL1.voxelElements.Count;
                            
                            outVoxelElements.AddRange(checkZoneL1.voxelElements);
                            numVoxelElementsInRange += voxelElementCount;
                        }
                    }
                }
            }
        }

        enumeratorL5.Dispose();

        return numVoxelElementsInRange;
    }

    #endregion

    #endregion

    #region Init Zone stuff

    /// <summary>
    /// Relinks a level-1 zone that cleanup had unlinked: it rejoins its parent's children and, if
    /// the parent is unoccupied too, the parent is relinked, continuing up to an occupied ancestor
    /// or level 5. Callers here invoke it only on an unoccupied zone, since a linked one would be
    /// listed twice.
    /// </summary>
    public static void ReInitL1Zone(SPZone zone, Vector3 worldPosition)
    {
        SPZone parentZone = zone.parentZone;
        // The parent is normally set by CreateL1Zone; the lookup by position uses the indexer, so
        // that level-2 zone must already exist.
        if(parentZone == null)
        {
            int parentZoneIndex = GetZoneL2(worldPosition);
            parentZone = zonesL2[parentZoneIndex];
        }
        // The child is added before the parent's own check, and occupied is set last, once the
        // chain above is linked.
        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL2Zone(parentZone, worldPosition);
        }

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;
    }

    /// <summary>
    /// Same relinking one level up: a level-2 zone rejoins its level-3 parent, recursing while
    /// ancestors are unoccupied.
    /// </summary>
    public static void ReInitL2Zone(SPZone zone, Vector3 worldPosition)
    {
        SPZone parentZone = zone.parentZone;
        if(parentZone == null)
        {
            int parentZoneIndex = GetZoneL3(worldPosition);
            parentZone = zonesL3[parentZoneIndex];
        }
        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL3Zone(parentZone, worldPosition);
        }
        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;
    }

    /// <summary>
    /// A level-3 zone rejoins its level-4 parent, recursing while that parent is unoccupied.
    /// </summary>
    public static void ReInitL3Zone(SPZone zone, Vector3 worldPosition)
    {
        SPZone parentZone = zone.parentZone;
        if(parentZone == null)
        {
            int parentZoneIndex = GetZoneL4(worldPosition);
            parentZone = zonesL4[parentZoneIndex];
        }
        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL4Zone(parentZone, worldPosition);
        }
        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;
    }

    /// <summary>
    /// Top of the relink chain: a level-4 zone rejoins its level-5 parent, which has no parent of
    /// its own, so it is simply marked occupied.
    /// </summary>
    public static void ReInitL4Zone(SPZone zone, Vector3 worldPosition)
    {
        SPZone parentZone = zone.parentZone;
        if(parentZone == null)
        {
            int parentZoneIndex = GetZoneL5(worldPosition);
            parentZone = zonesL5[parentZoneIndex];
        }
        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            parentZone.occupied = true;
            parentZone.lastOccupiedTime = MostRecentTime;
        }
        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;
    }

    #endregion

    #region Create

    /// <summary>
    /// Builds the level-1 zone for the cell containing worldPosition, creating missing ancestors
    /// first, and returns it already linked and occupied. The caller stores the result in zonesL1;
    /// this method fills only the tables of the levels above.
    /// </summary>
    public static SPZone CreateL1Zone(int zoneIndex, Vector3 worldPosition)
    {
        int l2Index = GetZoneL2(worldPosition);

        SPZone parentZone;
        // A missing parent is created, which recursively creates its own missing ancestors; an
        // existing but unlinked parent is relinked below instead.
        if (!zonesL2.TryGetValue(l2Index, out parentZone))
        {
            parentZone = CreateL2Zone(l2Index, worldPosition);
            zonesL2[l2Index] = parentZone;
        }

        // Only level-1 zones get enemy and element lists, each with room for 10 before growing.
        SPZone zone = new SPZone();
        zone.enemies = new List<Enemy>(10);
        zone.voxelElements = new List<VoxelWeaponHittable>(10);
        zone.parentZone = parentZone;

        // Calculate the world space position of the zone
        // The middle point of each
        float x = ((int)((worldPosition.x + WorldHalfSizeXZ) * ZoneSizeL1Recip)) * ZoneSizeL1 + ZoneSizeL1Half - WorldHalfSizeXZ;
        float z = ((int)((worldPosition.z + WorldHalfSizeXZ) * ZoneSizeL1Recip)) * ZoneSizeL1 + ZoneSizeL1Half - WorldHalfSizeXZ;
        float y = ((int)((worldPosition.y + WorldHalfSizeY) * ZoneSizeL1Recip)) * ZoneSizeL1 + ZoneSizeL1Half - WorldHalfSizeY;
        // Example: worldPosition (3, 1, -1) gives cells 1601, 200 and 1599, so x = 1601 * 2.5 +
        // 1.25 - 4000 = 3.75, y = 1.25 and z = -1.25; any point in the cell yields the same
        // center.
        zone.position = new Vector3(x, y, z);

        // Linking happens here, so callers' ReInit checks are skipped for a fresh zone, whose
        // occupied flag is already true.
        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL2Zone(parentZone, worldPosition);
        }

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;

        return zone;
    }

    /// <summary>
    /// Same as CreateL1Zone one level up, but the zone gets no object lists; its caller stores it
    /// in zonesL2.
    /// </summary>
    public static SPZone CreateL2Zone(int zoneIndex, Vector3 worldPosition)
    {
        int l3Index = GetZoneL3(worldPosition);

        SPZone parentZone;
        if (!zonesL3.TryGetValue(l3Index, out parentZone))
        {
            parentZone = CreateL3Zone(l3Index, worldPosition);
            zonesL3[l3Index] = parentZone;
        }

        SPZone zone = new SPZone();
        zone.parentZone = parentZone;

        // Calculate the world space position of the zone
        // The middle point of each
        float x = ((int)((worldPosition.x + WorldHalfSizeXZ) * ZoneSizeL2Recip)) * ZoneSizeL2 + ZoneSizeL2Half - WorldHalfSizeXZ;
        float z = ((int)((worldPosition.z + WorldHalfSizeXZ) * ZoneSizeL2Recip)) * ZoneSizeL2 + ZoneSizeL2Half - WorldHalfSizeXZ;
        float y = ((int)((worldPosition.y + WorldHalfSizeY) * ZoneSizeL2Recip)) * ZoneSizeL2 + ZoneSizeL2Half - WorldHalfSizeY;
        zone.position = new Vector3(x, y, z);

        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL3Zone(parentZone, worldPosition);
        }

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;

        return zone;
    }

    /// <summary>
    /// Level-3 version: creates or relinks the level-4 parent, snaps to a 10-unit cell center and
    /// links the new zone.
    /// </summary>
    public static SPZone CreateL3Zone(int zoneIndex, Vector3 worldPosition)
    {
        int l4Index = GetZoneL4(worldPosition);

        SPZone parentZone;
        if (!zonesL4.TryGetValue(l4Index, out parentZone))
        {
            parentZone = CreateL4Zone(l4Index, worldPosition);
            zonesL4[l4Index] = parentZone;
        }

        SPZone zone = new SPZone();
        zone.parentZone = parentZone;

        // Calculate the world space position of the zone
        // The middle point of each
        float x = ((int)((worldPosition.x + WorldHalfSizeXZ) * ZoneSizeL3Recip)) * ZoneSizeL3 + ZoneSizeL3Half - WorldHalfSizeXZ;
        float z = ((int)((worldPosition.z + WorldHalfSizeXZ) * ZoneSizeL3Recip)) * ZoneSizeL3 + ZoneSizeL3Half - WorldHalfSizeXZ;
        float y = ((int)((worldPosition.y + WorldHalfSizeY) * ZoneSizeL3Recip)) * ZoneSizeL3 + ZoneSizeL3Half - WorldHalfSizeY;
        zone.position = new Vector3(x, y, z);

        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            ReInitL4Zone(parentZone, worldPosition);
        }

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;

        return zone;
    }

    /// <summary>
    /// Level-4 version; the level-5 parent has nothing above it, so an unoccupied parent is marked
    /// occupied directly rather than through a ReInit call.
    /// </summary>
    public static SPZone CreateL4Zone(int zoneIndex, Vector3 worldPosition)
    {
        int l5Index = GetZoneL5(worldPosition);

        SPZone parentZone;
        if (!zonesL5.TryGetValue(l5Index, out parentZone))
        {
            parentZone = CreateL5Zone(l5Index, worldPosition);
            zonesL5[l5Index] = parentZone;
        }

        SPZone zone = new SPZone();
        zone.parentZone = parentZone;

        // Calculate the world space position of the zone
        // The middle point of each
        float x = ((int)((worldPosition.x + WorldHalfSizeXZ) * ZoneSizeL4Recip)) * ZoneSizeL4 + ZoneSizeL4Half - WorldHalfSizeXZ;
        float z = ((int)((worldPosition.z + WorldHalfSizeXZ) * ZoneSizeL4Recip)) * ZoneSizeL4 + ZoneSizeL4Half - WorldHalfSizeXZ;
        float y = ((int)((worldPosition.y + WorldHalfSizeY) * ZoneSizeL4Recip)) * ZoneSizeL4 + ZoneSizeL4Half - WorldHalfSizeY;
        zone.position = new Vector3(x, y, z);

        parentZone.childZones.Add(zone);
        parentZone.childZonesCount++;
        if(!parentZone.occupied)
        {
            parentZone.occupied = true;
            parentZone.lastOccupiedTime = MostRecentTime;
        }

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;

        return zone;
    }

    /// <summary>
    /// Top level: no parent to find or link, so the zone is centered and marked occupied; its
    /// childZones fills as level-4 zones are created or relinked beneath it.
    /// </summary>
    public static SPZone CreateL5Zone(int zoneIndex, Vector3 worldPosition)
    {
        SPZone zone = new SPZone();

        // Calculate the world space position of the zone
        // The middle point of each
        float x = ((int)((worldPosition.x + WorldHalfSizeXZ) * ZoneSizeL5Recip)) * ZoneSizeL5 + ZoneSizeL5Half - WorldHalfSizeXZ;
        float z = ((int)((worldPosition.z + WorldHalfSizeXZ) * ZoneSizeL5Recip)) * ZoneSizeL5 + ZoneSizeL5Half - WorldHalfSizeXZ;
        float y = ((int)((worldPosition.y + WorldHalfSizeY) * ZoneSizeL5Recip)) * ZoneSizeL5 + ZoneSizeL5Half - WorldHalfSizeY;
        zone.position = new Vector3(x, y, z);

        zone.occupied = true;
        zone.lastOccupiedTime = MostRecentTime;

        return zone;
    }
    #endregion


    #region Debug Draw

    /// <summary>
    /// Draws each occupied zone as a translucent cube, level 5 first down to level 1, one color per
    /// level. Gizmos calls draw only from Unity's gizmo callbacks such as OnDrawGizmos.
    /// </summary>
    public static void DebugDraw()
    {
        Gizmos.color = new Color(0, 1, 0, 0.3f);

        var enumeratorL5 = zonesL5.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            if (enumeratorL5.Current.Value.occupied)
                Gizmos.DrawCube(enumeratorL5.Current.Value.position, Vector3.one * ZoneSizeL5);
        }
        enumeratorL5.Dispose();

        Gizmos.color = new Color(0, 0.5f, 0.5f, 0.3f);

        // The same enumerator variable is reused for each level's table; each one is disposed
        // before the next is taken.
        enumeratorL5 = zonesL4.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            if (enumeratorL5.Current.Value.occupied)
                Gizmos.DrawCube(enumeratorL5.Current.Value.position, Vector3.one * ZoneSizeL4);
        }
        enumeratorL5.Dispose();

        Gizmos.color = new Color(0, 0, 1, 0.3f);

        enumeratorL5 = zonesL3.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            if (enumeratorL5.Current.Value.occupied)
                Gizmos.DrawCube(enumeratorL5.Current.Value.position, Vector3.one * ZoneSizeL3);
        }
        enumeratorL5.Dispose();

        Gizmos.color = new Color(0.5f, 0, 0.5f, 0.3f);

        enumeratorL5 = zonesL2.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            if (enumeratorL5.Current.Value.occupied)
                Gizmos.DrawCube(enumeratorL5.Current.Value.position, Vector3.one * ZoneSizeL2);
        }
        enumeratorL5.Dispose();

        Gizmos.color = new Color(1, 0, 0, 0.3f);

        enumeratorL5 = zonesL1.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            if (enumeratorL5.Current.Value.occupied)
                Gizmos.DrawCube(enumeratorL5.Current.Value.position, Vector3.one * ZoneSizeL1);
        }
        enumeratorL5.Dispose();
    }

    /// <summary>
    /// Logs every level-1 table entry, occupied or not: key, center, enemy count and parent center.
    /// </summary>
    public static void DebugLog()
    {
        string poop = "L1Zones:\n";
        var enumeratorL5 = zonesL1.GetEnumerator();
        while (enumeratorL5.MoveNext())
        {
            // Every level-1 zone in the table comes from CreateL1Zone, which sets parentZone, so
            // reading its position here does not hit null.
            poop += enumeratorL5.Current.Key + " : " + enumeratorL5.Current.Value.position + " : " + enumeratorL5.Current.Value.enemies.Count + " : " + enumeratorL5.Current.Value.parentZone.position + "\n";
        }
        enumeratorL5.Dispose();

        Debug.Log(poop);
    }
    #endregion
}
