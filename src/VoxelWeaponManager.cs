/*
 * Keeps static, scene-wide registries of voxel weapons and weapons, and drives their physics work
 * from one component. Voxel weapons queue hits into a fixed array, and LateUpdate hands each
 * queued hit to HandleHitObjects with the frame number and then empties the queue. A coroutine
 * resumes after each physics step and runs voxel-hit searches and PhysicsUpdate for registered
 * voxel weapons that qualify. It then runs the physics-update list and drops weapons whose
 * interpolation timeout has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class VoxelWeaponManager : MonoBehaviour
{
    /// <summary>
    /// The hit queue is a fixed array, and RegisterVoxelWeaponHit drops any hits beyond 100 in one
    /// frame.
    /// </summary>
    private const int VoxelWeaponHitsLength = 100;
    private static int VoxelWeaponHitsCount = 0;
    public static VoxelWeapon[] VoxelWeaponHits = new VoxelWeapon[VoxelWeaponHitsLength];

    /// <summary>
    /// Each Num counter moves with its list in the Add, Remove and reset methods here. The
    /// coroutine uses the voxel and interpolation counters as loop bounds, so they must match their
    /// list counts.
    /// </summary>
    public static List<VoxelWeapon> VoxelWeaponsInScene = new List<VoxelWeapon>();
    public static int NumVoxelWeaponsInScene = 0;

    public static List<Weapon> WeaponsForPhysicsUpdate = new List<Weapon>();
    public static int NumWeaponsForPhysicsUpdate = 0;
    public static List<Weapon> WeaponsForInterpolationCheck = new List<Weapon>();
    public static int NumWeaponsForInterpolationCheck = 0;


    private void OnEnable()
    {
        // Registries are emptied before the coroutine starts, so no entries carry over from an
        // earlier enable.
        Clear();

        StartCoroutine(AfterFixedUpdate());
    }

    /// <summary>
    /// Empties the hit queue and the voxel weapon list, and resets NumVoxelWeaponsInScene to match.
    /// </summary>
    public static void Clear()
    {
        for (int i = 0; i < VoxelWeaponHitsLength; i++)
        {
            VoxelWeaponHits[i] = null;
        }

        VoxelWeaponHitsCount = 0;
        VoxelWeaponsInScene.Clear();
        NumVoxelWeaponsInScene = 0;
    }
    /// <summary>
    /// Empties the physics-update and interpolation lists, which Clear leaves alone. With
    /// checkWeapons, it first calls RemovePhysicsUpdate on each non-null weapon in the list.
    /// </summary>
    public static void ResetValues(bool checkWeapons = false)
    {
        if (checkWeapons)
        {
            int length = WeaponsForPhysicsUpdate.Count;
            for (int i = 0; i < length; i++)
            {
                if (WeaponsForPhysicsUpdate[i])
                {
                    WeaponsForPhysicsUpdate[i].RemovePhysicsUpdate();
                }
            }
        }

        NumWeaponsForPhysicsUpdate = 0;
        NumWeaponsForInterpolationCheck = 0;

        WeaponsForPhysicsUpdate.Clear();
        WeaponsForInterpolationCheck.Clear();
    }

    public static void RegisterVoxelWeaponHit(VoxelWeapon voxelWeapon)
    {
        if (VoxelWeaponHitsCount < VoxelWeaponHitsLength)
        {
            VoxelWeaponHits[VoxelWeaponHitsCount] = voxelWeapon;
            VoxelWeaponHitsCount++;
        }
    }

    public static void AddVoxelWeapon(VoxelWeapon voxelWeapon)
    {
        VoxelWeaponsInScene.Add(voxelWeapon);
        NumVoxelWeaponsInScene++;
    }
    public static void RemoveVoxelWeapon(VoxelWeapon voxelWeapon)
    {
        VoxelWeaponsInScene.Remove(voxelWeapon);
        NumVoxelWeaponsInScene--;
    }

    public static void AddWeaponForPhysicsUpdate(Weapon weapon)
    {
        WeaponsForPhysicsUpdate.Add(weapon);
        NumWeaponsForPhysicsUpdate++;
    }
    public static void RemoveWeaponForPhysicsUpdate(Weapon weapon)
    {
        WeaponsForPhysicsUpdate.Remove(weapon);
        NumWeaponsForPhysicsUpdate--;
    }

    /// <summary>
    /// The timeout is absolute: at Time.time 30 with the default 10, the weapon is dropped on the
    /// first check after 40.
    /// </summary>
    public static void AddWeaponForInterpolationCheck(Weapon weapon, float timeout = 10f)
    {
        weapon.interpolationTimeout = Time.time + timeout;
        WeaponsForInterpolationCheck.Add(weapon);
        NumWeaponsForInterpolationCheck++;
    }

    private void LateUpdate()
    {
        // Each queued hit is handled once per frame with the frame number. Every slot is then
        // nulled, so no reference outlives the frame.
        if (VoxelWeaponHitsCount > 0)
        {
            int frameCount = Time.frameCount;

            for (int i = 0; i < VoxelWeaponHitsCount; i++)
            {
                if (VoxelWeaponHits[i])
                {
                    VoxelWeaponHits[i].HandleHitObjects(frameCount);
                }

                VoxelWeaponHits[i] = null;
            }

            VoxelWeaponHitsCount = 0;
        }
    }

    private IEnumerator AfterFixedUpdate()
    {
        WaitForFixedUpdate waitForFixed = new WaitForFixedUpdate();

        // The loop ends once the component is disabled, and each pass resumes after the physics
        // step.
        while (enabled)
        {
            yield return waitForFixed;


            for (int i = 0; i < NumVoxelWeaponsInScene; i++)
            {
                VoxelWeapon voxelWeapon = VoxelWeaponsInScene[i];

                // Weapons with a bullet always search for voxel hits. Others must be enabled and
                // either have no parent weapon with updateWithoutParentWeapon set, or have a
                // parent weapon that is held or thrown and has positive hit force or is held by a
                // player.
                if (voxelWeapon.hasBullet)
                {
                    VoxelColliderProxy.FindGlobalPossibleVoxelElementHits(voxelWeapon);
                }
                else if (voxelWeapon.enabled)
                {
                    bool hasParentWeapon = voxelWeapon.hasParentWeapon;
                    float currentHitForce = hasParentWeapon ? voxelWeapon.parentWeapon.currentHitForce : voxelWeapon.hitForce;

                    if ((!hasParentWeapon && voxelWeapon.updateWithoutParentWeapon) ||
                        (
                            hasParentWeapon && (currentHitForce > 0f || voxelWeapon.parentWeapon.heldByPlayer) && (voxelWeapon.parentWeapon.held || voxelWeapon.parentWeapon.thrown)
                        ))
                    {
                        voxelWeapon.PhysicsUpdate();
                        VoxelColliderProxy.FindGlobalPossibleVoxelElementHits(voxelWeapon);
                    }
                }
            }



            float time = Time.time;

            int weaponsForPhysicsCount = WeaponsForPhysicsUpdate.Count;
            for (int i = 0; i < weaponsForPhysicsCount; i++)
            {
                WeaponsForPhysicsUpdate[i].PhysicsUpdate(time);

                // PhysicsUpdate may remove the current weapon from the list. When the count
                // shrinks, the index steps back so the element that moved into this slot is not
                // skipped: with three weapons, if the first removes itself, i returns to 0 for the
                // former second.
                int currentWeaponsForPhysics = WeaponsForPhysicsUpdate.Count;
                if (currentWeaponsForPhysics < weaponsForPhysicsCount)
                {
                    i--;
                    weaponsForPhysicsCount = currentWeaponsForPhysics;
                }
            }


            for (int i = 0; i < NumWeaponsForInterpolationCheck; i++)
            {
                Weapon weapon = WeaponsForInterpolationCheck[i];
                // Expired or destroyed entries have interpolation turned off and are removed, and
                // the index steps back to revisit the element that shifted into the slot.
                if (weapon == null || weapon.interpolationTimeout < Time.time)
                {
                    if (weapon != null && weapon.thisRigidbody)
                    {
                        weapon.thisRigidbody.interpolation = RigidbodyInterpolation.None;
                    }

                    WeaponsForInterpolationCheck.RemoveAt(i);
                    NumWeaponsForInterpolationCheck--;
                    i--;
                }
            }
        }
    }
}
