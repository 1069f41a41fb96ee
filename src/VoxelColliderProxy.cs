/*
 * Finds voxel elements that a weapon may be touching and hands each candidate to the weapon's hit
 * routine with its squared distance. One path checks a given enemy's own elements. The global path
 * asks spatial partitioning for candidates, either along the segment a bullet swept or inside the
 * weapon's bounding sphere. Candidates pass the weapon's own checks first, then a sphere or
 * swept-sphere overlap test here. The static found list is reused between calls and emptied by
 * CleanupData.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoxelColliderProxy : MonoBehaviour
{
    public Enemy enemy;

    public SphereCollider sphereCollider;

    /// <summary>
    /// A scratch list shared by every caller and refilled by each query; only the first entries up
    /// to the returned count are read.
    /// </summary>
    private static List<VoxelWeaponHittable> foundVoxelElements = new List<VoxelWeaponHittable>();

    /// <summary>
    /// Skips missing, severed and indestructible elements; the weapon's checks run before the
    /// overlap test, and the distance passed on comes from IsPossibleCollision.
    /// </summary>
    public void FindPossibleVoxelElementHits(VoxelWeapon voxelWeapon)
    {
        VoxelElement[] voxelElements = enemy.GetVoxelElements();
        int elementCount = voxelElements.Length;
        for (int i = 0; i < elementCount; i++)
        {
            VoxelElement voxelElement = voxelElements[i];
            float distanceSqr;
            if (voxelElement && !voxelElement.severed && !voxelElement.indestructible && voxelWeapon.HitVoxelElementChecks(voxelElement, Time.frameCount) && IsPossibleCollision(voxelElement, voxelWeapon, out distanceSqr))
            {
                voxelWeapon.HitVoxelElementSkipChecks(voxelElement, distanceSqr);
            }
        }
    }

    public static void CleanupData()
    {
        foundVoxelElements.Clear();
    }

    public static void FindGlobalPossibleVoxelElementHits(VoxelWeapon voxelWeapon)
    {
        // Called before the sphere extent fields are read here and in IsPossibleCollision.
        voxelWeapon.GetSphereExtent();
        Vector3 sphereExtentCenter = voxelWeapon.sphereExtentCenter;
        float sphereExtentRadius = voxelWeapon.sphereExtentRadius;
        int frameCount = Time.frameCount;
        if (voxelWeapon.hasBullet)
        {
            float damageRadius = voxelWeapon.damageRadius;
            Vector3 previousPosition = voxelWeapon.PreviousPosition;
            // The swept segment runs from the previous position to the current position pushed
            // along the current up by damageHeight.
            Vector3 bulletEnd = voxelWeapon.CurrentPosition + voxelWeapon.CurrentUp * voxelWeapon.damageHeight;
            Vector3 moveDirection = bulletEnd - previousPosition;
            float moveDistance = moveDirection.magnitude;
            moveDirection /= moveDistance;
            // One sample per bullet diameter: moveDistance 1 and damageRadius 0.05 give 10
            // samples, and the partition query uses a fifth of that, at least 1, here 2.
            int sampleCount = Mathf.FloorToInt(moveDistance / (damageRadius * 2f));
            int foundCount = SpatialPartitioning.GetVoxelElementsBasic(previousPosition, bulletEnd, moveDirection, moveDistance, Mathf.Max(1, sampleCount / 5), damageRadius, ref foundVoxelElements);
            for (int i = 0; i < foundCount; i++)
            {
                VoxelWeaponHittable voxelWeaponHittable = foundVoxelElements[i];
                // Equals(null) also catches destroyed Unity objects, whose Equals reports equality
                // with null.
                if (voxelWeaponHittable == null || voxelWeaponHittable.Equals(null) || (voxelWeaponHittable.IsVoxelElement() && voxelWeaponHittable.GetVoxelElement().indestructible))
                {
                    continue;
                }
                float distanceSqr;
                if (voxelWeapon.HitVoxelElementChecks(voxelWeaponHittable, frameCount) && IsPossibleCollisionBullet(voxelWeaponHittable, voxelWeapon, previousPosition, bulletEnd, moveDirection, moveDistance, sampleCount, damageRadius, out distanceSqr))
                {
                    voxelWeapon.HitVoxelElementSkipChecks(voxelWeaponHittable, distanceSqr);
                }
            }
            return;
        }
        // Non-bullet weapons query only the sphere extent.
        int sphereFoundCount = SpatialPartitioning.GetVoxelElementsBasic(sphereExtentCenter, sphereExtentRadius, ref foundVoxelElements);
        for (int j = 0; j < sphereFoundCount; j++)
        {
            VoxelWeaponHittable voxelWeaponHittable = foundVoxelElements[j];
            if (voxelWeaponHittable == null || voxelWeaponHittable.Equals(null) || (voxelWeaponHittable.IsVoxelElement() && voxelWeaponHittable.GetVoxelElement().indestructible))
            {
                continue;
            }
            float distanceSqr;
            if (voxelWeapon.HitVoxelElementChecks(voxelWeaponHittable, frameCount) && IsPossibleCollision(voxelWeaponHittable, voxelWeapon, out distanceSqr))
            {
                voxelWeapon.HitVoxelElementSkipChecks(voxelWeaponHittable, distanceSqr);
            }
        }
    }

    /// <summary>
    /// Sphere–sphere overlap on squared distances: element radius 0.5 and weapon radius 0.3 hit
    /// when distanceSqr &lt; 0.64. distanceSqr stays positive infinity when the element isn't
    /// hittable.
    /// </summary>
    public static bool IsPossibleCollision(VoxelWeaponHittable voxelElement, VoxelWeapon voxelWeapon, out float distanceSqr)
    {
        distanceSqr = float.PositiveInfinity;
        if (voxelElement.IsHittable())
        {
            float radius = voxelElement.GetRadius();
            Vector3 worldCenter = voxelElement.GetWorldCenter();
            Vector3 sphereExtentCenter = voxelWeapon.sphereExtentCenter;
            float sphereExtentRadius = voxelWeapon.sphereExtentRadius;
            distanceSqr = PrideTor.DistanceSqr(worldCenter, sphereExtentCenter);
            if (PrideTor.DistanceSqr(worldCenter, sphereExtentCenter) < (sphereExtentRadius + radius) * (sphereExtentRadius + radius))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tests the start point, then points stepping back from endPos by one bullet diameter,
    /// numChecks times and at least once. With numChecks 3 and bulletRadius 0.05 it tests endPos
    /// and points 0.1 and 0.2 back along direction. For a hittable element, the distanceSqr
    /// returned is measured from startPos, whichever point hit.
    /// </summary>
    public static bool IsPossibleCollisionBullet(VoxelWeaponHittable voxelElement, VoxelWeapon voxelWeapon, Vector3 startPos, Vector3 endPos, Vector3 direction, float distance, int numChecks, float bulletRadius, out float distanceSqr)
    {
        distanceSqr = float.PositiveInfinity;
        if (voxelElement.IsHittable())
        {
            float radius = voxelElement.GetRadius();
            Vector3 worldCenter = voxelElement.GetWorldCenter();
            float stepLength = bulletRadius * 2f;
            float hitDistanceSqr = (radius + bulletRadius) * (radius + bulletRadius);
            distanceSqr = PrideTor.DistanceSqr(startPos, worldCenter);
            if (distanceSqr < hitDistanceSqr)
            {
                return true;
            }
            for (int i = 0; i < Mathf.Max(1, numChecks); i++)
            {
                float stepOffset = i * stepLength;
                float x = endPos.x - direction.x * stepOffset;
                float y = endPos.y - direction.y * stepOffset;
                float z = endPos.z - direction.z * stepOffset;
                if (PrideTor.DistanceSqr(worldCenter, x, y, z) < hitDistanceSqr)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
