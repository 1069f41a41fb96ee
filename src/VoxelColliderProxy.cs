using System.Collections.Generic;
using UnityEngine;

public class VoxelColliderProxy : MonoBehaviour
{
    public Enemy enemy;

    public SphereCollider sphereCollider;

    /// <summary>
    /// A shared scratch list reused by every query, so the results are valid only until the next
    /// call.
    /// </summary>
    private static List<VoxelWeaponHittable> foundVoxelElements = new List<VoxelWeaponHittable>();

    /// <summary>
    /// Tests each live, non-severed, destructible element of this enemy against the weapon's sphere
    /// and reports the ones that may hit.
    /// </summary>
    public void FindPossibleVoxelElementHits(VoxelWeapon voxelWeapon)
    {
        VoxelElement[] voxelElements = enemy.GetVoxelElements();
        int num = voxelElements.Length;
        for (int i = 0; i < num; i++)
        {
            VoxelElement voxelElement = voxelElements[i];
            float distanceSqr;
            if ((bool)voxelElement && !voxelElement.severed && !voxelElement.indestructible && voxelWeapon.HitVoxelElementChecks(voxelElement, Time.frameCount) && IsPossibleCollision(voxelElement, voxelWeapon, out distanceSqr))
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
        voxelWeapon.GetSphereExtent();
        Vector3 sphereExtentCenter = voxelWeapon.sphereExtentCenter;
        float sphereExtentRadius = voxelWeapon.sphereExtentRadius;
        int frameCount = Time.frameCount;
        if (voxelWeapon.hasBullet)
        {
            float damageRadius = voxelWeapon.damageRadius;
            Vector3 previousPosition = voxelWeapon.PreviousPosition;
            Vector3 vector = voxelWeapon.CurrentPosition + voxelWeapon.CurrentUp * voxelWeapon.damageHeight;
            Vector3 vector2 = vector - previousPosition;
            float num = vector2.magnitude;
            // A zero-length move divides by zero here; the direction is used for the stepped
            // checks below.
            vector2 /= num;
            // Gives the number of samples spaced one bullet diameter apart along the path; for
            // example, a length of 1 with a radius of 0.1 gives 5.
            int num2 = Mathf.FloorToInt(num / (damageRadius * 2f));
            // The spatial query gets a fifth of the samples, with at least one; the precise test
            // below uses all of them.
            int num3 = SpatialPartitioning.GetVoxelElementsBasic(previousPosition, vector, vector2, num, Mathf.Max(1, num2 / 5), damageRadius, ref foundVoxelElements);
            for (int i = 0; i < num3; i++)
            {
                VoxelWeaponHittable voxelWeaponHittable = foundVoxelElements[i];
                // The Equals(null) check catches destroyed Unity objects that a plain null test
                // misses.
                if (voxelWeaponHittable == null || voxelWeaponHittable.Equals(null) || (voxelWeaponHittable.IsVoxelElement() && voxelWeaponHittable.GetVoxelElement().indestructible))
                {
                    continue;
                }
                float distanceSqr;
                if (voxelWeapon.HitVoxelElementChecks(voxelWeaponHittable, frameCount) && IsPossibleCollisionBullet(voxelWeaponHittable, voxelWeapon, previousPosition, vector, vector2, num, num2, damageRadius, out distanceSqr))
                {
                    voxelWeapon.HitVoxelElementSkipChecks(voxelWeaponHittable, distanceSqr);
                }
            }
            return;
        }
        int num4 = SpatialPartitioning.GetVoxelElementsBasic(sphereExtentCenter, sphereExtentRadius, ref foundVoxelElements);
        for (int j = 0; j < num4; j++)
        {
            VoxelWeaponHittable voxelWeaponHittable2 = foundVoxelElements[j];
            if (voxelWeaponHittable2 == null || voxelWeaponHittable2.Equals(null) || (voxelWeaponHittable2.IsVoxelElement() && voxelWeaponHittable2.GetVoxelElement().indestructible))
            {
                continue;
            }
            float distanceSqr2;
            if (voxelWeapon.HitVoxelElementChecks(voxelWeaponHittable2, frameCount) && IsPossibleCollision(voxelWeaponHittable2, voxelWeapon, out distanceSqr2))
            {
                voxelWeapon.HitVoxelElementSkipChecks(voxelWeaponHittable2, distanceSqr2);
            }
        }
    }

    /// <summary>
    /// A bounding-sphere overlap test. distanceSqr is set even when the test fails, unless the
    /// target is not hittable, in which case it stays infinite.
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
    /// Checks the start point, then steps back from the end point toward the start, one bullet
    /// diameter at a time, testing the spheres for overlap at each step.
    /// </summary>
    public static bool IsPossibleCollisionBullet(VoxelWeaponHittable voxelElement, VoxelWeapon voxelWeapon, Vector3 startPos, Vector3 endPos, Vector3 direction, float distance, int numChecks, float bulletRadius, out float distanceSqr)
    {
        distanceSqr = float.PositiveInfinity;
        if (voxelElement.IsHittable())
        {
            float radius = voxelElement.GetRadius();
            Vector3 worldCenter = voxelElement.GetWorldCenter();
            float num = bulletRadius * 2f;
            float num2 = (radius + bulletRadius) * (radius + bulletRadius);
            distanceSqr = PrideTor.DistanceSqr(startPos, worldCenter);
            if (distanceSqr < num2)
            {
                return true;
            }
            for (int i = 0; i < Mathf.Max(1, numChecks); i++)
            {
                float num3 = (float)i * num;
                float x = endPos.x - direction.x * num3;
                float y = endPos.y - direction.y * num3;
                float z = endPos.z - direction.z * num3;
                if (PrideTor.DistanceSqr(worldCenter, x, y, z) < num2)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
