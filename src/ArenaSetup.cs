/*
 * Spawns a fight's traps and weapons under a container object found by name, and rebuilds that
 * container empty so the next fight starts clean. Clear destroys the container and creates a fresh
 * one with the same name under its parent, so Setup's name lookup keeps finding it. A static table
 * of start positions serves the lookup helpers, which pick the nearest slot by squared distance.
 * When several enemies are placed at once, slots are marked as taken so each walking enemy gets
 * its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ArenaSetup : MonoBehaviour
{
    /// <summary>
    /// Name of the parent that holds the container; Clear looks it up to re-create the container
    /// beneath it.
    /// </summary>
    private const string BaseObjectBase = "ChallengeObjectsBase";
    /// <summary>
    /// Name of the container that Setup fills and Clear replaces; a missing container makes Find
    /// return null and Setup's parenting throw.
    /// </summary>
    private const string BaseObject = "ChallengeObjects";

    public GameObject managers;
    public GameObject enemySetup;

    /// <summary>
    /// 76 fixed world positions, mirrored across the arena: 22 at positive z, 22 at negative z,
    /// then four diagonal rows of 8 on the left and right sides. Index order matters, because the
    /// occupied flags used below are matched to these entries by index.
    /// </summary>
    public static Vector3[] StartPositions =
    {
        new Vector3(-2, 0, 32),
        new Vector3(0, 0, 32),
        new Vector3(2, 0, 32),
        new Vector3(-2, 0, 34),
        new Vector3(0, 0, 34),
        new Vector3(2, 0, 34),
        new Vector3(-2, 0, 36),
        new Vector3(0, 0, 36),
        new Vector3(2, 0, 36),
        new Vector3(-2, 0, 38),
        new Vector3(0, 0, 38),
        new Vector3(2, 0, 38),
        new Vector3(-4, 0, 40),
        new Vector3(-2, 0, 40),
        new Vector3(0, 0, 40),
        new Vector3(2, 0, 40),
        new Vector3(4, 0, 40),
        new Vector3(-4, 0, 42),
        new Vector3(-2, 0, 42),
        new Vector3(0, 0, 42),
        new Vector3(2, 0, 42),
        new Vector3(4, 0, 42),
        new Vector3(-2, 0, -32),
        new Vector3(0, 0, -32),
        new Vector3(2, 0, -32),
        new Vector3(-2, 0, -34),
        new Vector3(0, 0, -34),
        new Vector3(2, 0, -34),
        new Vector3(-2, 0, -36),
        new Vector3(0, 0, -36),
        new Vector3(2, 0, -36),
        new Vector3(-2, 0, -38),
        new Vector3(0, 0, -38),
        new Vector3(2, 0, -38),
        new Vector3(-4, 0, -40),
        new Vector3(-2, 0, -40),
        new Vector3(0, 0, -40),
        new Vector3(2, 0, -40),
        new Vector3(4, 0, -40),
        new Vector3(-4, 0, -42),
        new Vector3(-2, 0, -42),
        new Vector3(0, 0, -42),
        new Vector3(2, 0, -42),
        new Vector3(4, 0, -42),
        new Vector3(21, 0, 7.5f),
        new Vector3(22, 0, 7.75f),
        new Vector3(23, 0, 8),
        new Vector3(24, 0, 8.25f),
        new Vector3(25, 0, 8.5f),
        new Vector3(26, 0, 8.75f),
        new Vector3(27, 0, 9),
        new Vector3(28, 0, 9.25f),
        new Vector3(-21, 0, 7.5f),
        new Vector3(-22, 0, 7.75f),
        new Vector3(-23, 0, 8),
        new Vector3(-24, 0, 8.25f),
        new Vector3(-25, 0, 8.5f),
        new Vector3(-26, 0, 8.75f),
        new Vector3(-27, 0, 9),
        new Vector3(-28, 0, 9.25f),
        new Vector3(21, 0, -7.5f),
        new Vector3(22, 0, -7.75f),
        new Vector3(23, 0, -8),
        new Vector3(24, 0, -8.25f),
        new Vector3(25, 0, -8.5f),
        new Vector3(26, 0, -8.75f),
        new Vector3(27, 0, -9),
        new Vector3(28, 0, -9.25f),
        new Vector3(-21, 0, -7.5f),
        new Vector3(-22, 0, -7.75f),
        new Vector3(-23, 0, -8),
        new Vector3(-24, 0, -8.25f),
        new Vector3(-25, 0, -8.5f),
        new Vector3(-26, 0, -8.75f),
        new Vector3(-27, 0, -9),
        new Vector3(-28, 0, -9.25f),
    };

    public GameObject tileGroundSpikes;
    public GameObject tileSpikePillar;
    public GameObject tileBlades;
    public GameObject tileFirePit;
    public GameObject tileDirectionalFlameThrower;

    public void Setup(Arena.Challenge.Fight fight)
    {
        var baseObject = GameObject.Find(BaseObject);
        var eM = managers.GetComponent<EntityManager>();

        var numTrap = fight.traps.Count;

        for (int i = 0; i < numTrap; i++)
        {
            // Traps are placed by grid cell, converted to world space by FloorGrid, and turned
            // about the Y axis by the trap's rotation in degrees.
            var trap = GameObject.Instantiate(GetTrapObjectFromType(fight.traps[i].type), FloorGrid.GetTilePosition(fight.traps[i].positionX, fight.traps[i].positionZ), Quaternion.Euler(0, fight.traps[i].rotation, 0));
            // Parenting under the container means the next Clear removes the trap along with
            // everything else.
            trap.transform.parent = baseObject.transform;
        }

        var numWeapons = fight.weapons.Count;

        for (int i = 0; i < numWeapons; i++)
        {
            var weapon = fight.weapons[i];
            // Unlike traps, weapons use their stored world position and rotation directly, not
            // grid cells.
            var weaponObject = (GameObject)GameObject.Instantiate(weapon.weaponInfo.assetRef.Asset, weapon.position, weapon.rotation);
            weaponObject.transform.parent = baseObject.transform;
        }

        var numEnemies = fight.enemies.Count;

        for (int i = 0; i < numEnemies; i++)
        {
            var eD = fight.enemies[i];
        }
    }

    public void Clear()
    {
        // DestroyImmediate removes the old container at once; a deferred Destroy would leave it in
        // place until the end of the frame, so a Find in the same frame could return the old
        // object instead of the new one.
        DestroyImmediate(GameObject.Find(BaseObject));
        var baseObjectBase = GameObject.Find(BaseObjectBase);
        var newBaseObject = new GameObject(BaseObject);
        newBaseObject.transform.parent = baseObjectBase.transform;
    }

    public void AddEnemy()
    {
    }

    /// <summary>
    /// Maps a trap type to its prefab field; an unknown type falls back to the ground spikes
    /// prefab, so a prefab is always returned if that field is set.
    /// </summary>
    public GameObject GetTrapObjectFromType(Arena.ChallengeTrap.Type trapType)
    {
        GameObject toReturn = null;
        switch (trapType)
        {
            case Arena.ChallengeTrap.Type.GroundSpikes:
                toReturn = tileGroundSpikes;
                break;
            case Arena.ChallengeTrap.Type.SpikePillar:
                toReturn = tileSpikePillar;
                break;
            case Arena.ChallengeTrap.Type.Blades:
                toReturn = tileBlades;
                break;
            case Arena.ChallengeTrap.Type.FirePit:
                toReturn = tileFirePit;
                break;
            case Arena.ChallengeTrap.Type.DirectionFlameThrower:
                toReturn = tileDirectionalFlameThrower;
                break;
            default:
                toReturn = tileGroundSpikes;
                break;
        }
        return toReturn;
    }

    /// <summary>
    /// Compares squared distances, which keeps the same order without square roots. Ties go to the
    /// earlier entry because of the strict comparison: for (0,0,33), (0,0,32) and (0,0,34) are both
    /// 1 away, and (0,0,32) wins. If nothing lies within 1000 units, index 0 is returned.
    /// </summary>
    public static Vector3 FindClosestStartPosition(Vector3 pos)
    {
        var numPositions = StartPositions.Length;
        var closestIndex = 0;
        var closestDist = 1000000f;

        for (int i = 0; i < numPositions; i++)
        {
            var dist = Vector3.SqrMagnitude(StartPositions[i] - pos);

            if (dist < closestDist)
            {
                closestDist = dist;
                closestIndex = i;
            }
        }

        return StartPositions[closestIndex];
    }

    /// <summary>
    /// Same search but skips occupied slots and marks the winner as taken. occupied must have at
    /// least one entry per start position. If every slot is taken, index 0 is returned again.
    /// </summary>
    public static Vector3 FindClosestStartPosition(Vector3 pos, ref bool[] occupied)
    {
        var numPositions = StartPositions.Length;
        var closestIndex = 0;
        var closestDist = 1000000f;

        for (int i = 0; i < numPositions; i++)
        {
            if (!occupied[i])
            {
                var dist = Vector3.SqrMagnitude(StartPositions[i] - pos);

                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestIndex = i;
                }
            }
        }

        occupied[closestIndex] = true;

        return StartPositions[closestIndex];
    }

    /// <summary>
    /// noWalkout enemies keep their own position and use no slot. The others take the nearest free
    /// slot in list order, so earlier enemies get first pick. The error is only logged, and the
    /// loop still runs.
    /// </summary>
    public static Vector3[] FindStartPositionsForEnemies(List<Arena.ChallengeEnemy> enemies)
    {
        var numEnemies = enemies.Count;
        var enemyStartPositions = new Vector3[numEnemies];
        var occupied = new bool[StartPositions.Length];

        if (numEnemies >= StartPositions.Length)
        {
            Debug.LogError("Not enough Start Positions for number of enemies");
        }

        for (int i = 0; i < numEnemies; i++)
        {
            if (enemies[i].noWalkout)
            {
                enemyStartPositions[i] = enemies[i].position;
            }
            else
            {
                enemyStartPositions[i] = FindClosestStartPosition(enemies[i].position, ref occupied);
            }
        }

        return enemyStartPositions;
    }

    void OnDrawGizmos()
    {
        if (StartPositions != null && StartPositions.Length > 0)
        {
            Gizmos.color = Color.red;

            int len = StartPositions.Length;

            for (int i = 0; i < len; i++)
            {
                // Draws each start position as a red sphere of radius 0.5 in the editor.
                Gizmos.DrawSphere(StartPositions[i], 0.5f);
            }
        }
    }
}
