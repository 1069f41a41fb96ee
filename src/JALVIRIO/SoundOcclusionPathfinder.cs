/*
 * Finds the cheapest chain of sound occlusion portals between two portals, searching in Dijkstra
 * order: from a portal it steps into each zone that portal touches, then to each portal listed in
 * that zone's touchingZoneIDs. A hop costs the distance falloff between the two portal centres,
 * times the zone's occlusion multiplier, times the next portal's multiplier. The scratch arrays
 * are indexed by portal uniqueId, grow to the portal count, and are stamped with a search counter
 * so they need no clearing. On success the hops are written to the static
 * SoundOcclusionPathCalculation buffer with its length, and each call overwrites them, so a caller
 * reads them before calling FindPath again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIRIO
{
    public static class SoundOcclusionPathfinder
    {
        /// <summary>
        /// Only the first SoundOcclusionPathCalculationLength entries belong to the last search;
        /// entries past that are left over from earlier ones.
        /// </summary>
        public static SoundOcclusionPathNode[] SoundOcclusionPathCalculation = new SoundOcclusionPathNode[16];
        public static int SoundOcclusionPathCalculationLength;

        private static float[] cost;
        private static int[] parent;
        private static float[] zoneOcclusion;
        private static int[] reachedSearch;
        private static int[] closedSearch;
        private static int search;
        private static List<int> open = new List<int>(64);

        public static bool FindPath(SoundOcclusionPortal from, SoundOcclusionPortal to, ref SoundOcclusionZone[] zones, ref SoundOcclusionPortal[] portals)
        {
            // Reset first, so a false result or identical endpoints leave a path of zero hops.
            SoundOcclusionPathCalculationLength = 0;
            if (from == null || to == null)
            {
                return false;
            }
            if (from == to)
            {
                return true;
            }

            int numPortals = portals.Length;
            // The arrays only grow. Each portal's uniqueId must be below portals.Length, because
            // it indexes them directly.
            if (cost == null || cost.Length < numPortals)
            {
                cost = new float[numPortals];
                parent = new int[numPortals];
                zoneOcclusion = new float[numPortals];
                reachedSearch = new int[numPortals];
                closedSearch = new int[numPortals];
            }
            search++;
            open.Clear();
            // The start costs 0 and has parent -1, which ends the walk in StorePath. Its occlusion
            // value is never stored in the path.
            Reach(from.uniqueId, -1, 0f, 1f);

            while (open.Count > 0)
            {
                // A linear scan picks the cheapest open portal, and a swap with the last entry
                // removes it in constant time. Duplicate entries left by later relaxations are
                // skipped by the closed check.
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                {
                    if (cost[open[i]] < cost[open[best]])
                    {
                        best = i;
                    }
                }
                int p = open[best];
                open[best] = open[open.Count - 1];
                open.RemoveAt(open.Count - 1);
                if (closedSearch[p] == search)
                {
                    continue;
                }
                closedSearch[p] = search;

                if (p == to.uniqueId)
                {
                    StorePath(p, ref portals);
                    return true;
                }

                SoundOcclusionPortal portal = portals[p];
                int[] portalZones = portal.touchingZoneIDs;
                if (portalZones == null)
                {
                    continue;
                }
                Vector3 position = portal.triggerBounds.center;
                for (int z = 0; z < portalZones.Length; z++)
                {
                    int zoneId = portalZones[z];
                    SoundOcclusionZone zone = zoneId >= 0 && zoneId < zones.Length ? zones[zoneId] : null;
                    if (zone == null || zone.touchingZoneIDs == null)
                    {
                        continue;
                    }
                    int[] zonePortals = zone.touchingZoneIDs;
                    for (int n = 0; n < zonePortals.Length; n++)
                    {
                        int q = zonePortals[n];
                        // Skips ids out of range, portals already closed and empty slots.
                        if (q < 0 || q >= numPortals || closedSearch[q] == search || portals[q] == null)
                        {
                            continue;
                        }
                        SoundOcclusionPortal next = portals[q];
                        // Example: if the falloff for the distance is 0.5, the zone multiplier is
                        // 2 and the next portal's is 1, the hop costs 1.
                        float step = SoundOcclusionListener.CalculateSoundFalloffForDistance(Vector3.Distance(position, next.triggerBounds.center)) * zone.occlusionMultiplier * next.occlusionMultiplier;
                        if (reachedSearch[q] != search || cost[p] + step < cost[q])
                        {
                            // Records the crossed zone's multiplier, which becomes that hop's
                            // occlusionAmount.
                            Reach(q, p, cost[p] + step, zone.occlusionMultiplier);
                        }
                    }
                }
            }
            return false;
        }

        private static void Reach(int portal, int from, float pathCost, float occlusion)
        {
            reachedSearch[portal] = search;
            cost[portal] = pathCost;
            parent[portal] = from;
            zoneOcclusion[portal] = occlusion;
            open.Add(portal);
        }

        private static void StorePath(int end, ref SoundOcclusionPortal[] portals)
        {
            int length = 0;
            // Counts hops, not portals, so the start is left out. Example: A to B to C gives
            // length 2 and the entries [B, C].
            for (int p = end; parent[p] >= 0; p = parent[p])
            {
                length++;
            }
            if (SoundOcclusionPathCalculation.Length < length)
            {
                // The buffer is grown to twice the needed length, so slightly longer paths later
                // do not reallocate.
                SoundOcclusionPathCalculation = new SoundOcclusionPathNode[length * 2];
            }
            SoundOcclusionPathCalculationLength = length;
            for (int p = end, i = length - 1; i >= 0; p = parent[p], i--)
            {
                SoundOcclusionPathCalculation[i].portal = portals[p];
                SoundOcclusionPathCalculation[i].occlusionAmount = zoneOcclusion[p];
            }
        }

        public static void ClearGlobals()
        {
            // Releases the scratch arrays, which the next FindPath allocates again.
            cost = null;
            parent = null;
            zoneOcclusion = null;
            reachedSearch = null;
            closedSearch = null;
            open.Clear();
            SoundOcclusionPathCalculation = new SoundOcclusionPathNode[16];
            SoundOcclusionPathCalculationLength = 0;
        }
    }
}
