/*
 * Fills a stand section with randomly seated crowd members. For each member it picks a random row
 * from a fixed local seat table and a random point along that row. A point is rejected if it lies
 * within 2 units of an earlier member, and after two failed tries the member is skipped. Each
 * placed member gets a type, matching head and body materials, and registration with whichever
 * arena script was passed. Gizmos show the facing direction and each row's usable length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CrowdSection : MonoBehaviour
{
    /// <summary>
    /// Row centres in local space, each a step lower and further back than the one before.
    /// </summary>
    public static Vector3[] Positions =
    {
        new Vector3(0f, 0, 1.1f),
        new Vector3(0f, -0.53f, 2.28f),
        new Vector3(0f, -1.06f, 3.5f),
        new Vector3(0f, -1.59f, 4.80f),
        new Vector3(0f, -2.12f, 6f),
    };
    private const float MinDistanceBetweenPeople = 2;
    /// <summary>
    /// Must stay the square of MinDistanceBetweenPeople, because only this squared value is
    /// compared.
    /// </summary>
    private const float MinDistanceBetweenPeopleSqr = 4;
    /// <summary>
    /// Only two tries per member, so a crowded section can end up with fewer members than
    /// requested.
    /// </summary>
    private const int MaxPlacementAttempts = 2;

    public float[] SeatLengths = new float[]
    {
        9.3f,
        8.8f,
        8.4f,
        7.9f,
        7.5f,
    };

    public int NumSeats = 5;
    public float subtractFromSeatLength = 1f;
    public float characterYOffset = -1.0f;
    public float characterZOffset = 0.75f;

    public bool ignoreMiddle;
    public float xOffset;

    public void CreateCrowd(int numCrowdMembers, Arena.ChallengeEnemy.Type primaryType, float primaryTypePercentage, Arena arena, EndlessArena endlessArena, ArenaCrowdMaterials arenaCrowdMaterials, GameObject crowdPrefab)
    {
        var previousPositions = new Vector3[numCrowdMembers];

        // Overwritten so the random row index stays within Positions; SeatLengths needs at least
        // as many entries.
        NumSeats = Positions.Length;

        var quat = transform.rotation;
        var right = transform.right;

        // Moves each character down and forward in the section's own frame, onto the seat.
        var vecRaisedRot = transform.up * characterYOffset + transform.forward * characterZOffset;

        Vector3 pos;
        pos = new Vector3();

        for (int i = 0; i < numCrowdMembers; i++)
        {
            var foundPos = false;

            for (int j = 0; !foundPos && j < MaxPlacementAttempts; j++)
            {
                var n = UnityEngine.Random.Range(0, NumSeats);

                var initialPosition = Positions[n];

                pos = transform.TransformPoint(initialPosition) + right * xOffset;

                // Half the usable row length: for row 0, (9.3 - 1) * 0.5 = 4.15, so the member
                // lands within ±4.15 of the row centre.
                var len = (SeatLengths[n] - subtractFromSeatLength) * 0.5f;

                pos += (right * UnityEngine.Random.Range(-len, len)) + vecRaisedRot;

                var isValid = true;

                for (int p = 0; p < i; p++)
                {
                    if (Vector3.SqrMagnitude(previousPositions[p] - pos) < MinDistanceBetweenPeopleSqr)
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    previousPositions[i] = pos;

                    var crowdMemberObject = GameObject.Instantiate(crowdPrefab, pos, quat);
                    crowdMemberObject.transform.parent = this.transform;

                    // Random.Range with int bounds excludes the upper bound, so non-primary types
                    // are 1 to 18. With a percentage of 0.7, about 70% of members get the primary
                    // type.
                    var type = (UnityEngine.Random.value > primaryTypePercentage) ? (Arena.ChallengeEnemy.Type)UnityEngine.Random.Range(1, 19) : primaryType;

                    arenaCrowdMaterials.GetAppearanceForEnemyType(
                        type
                        , out Material[] heads
                        , out Material[] bodies
                        );

                    StartCoroutine(SetupCrowdMemberAppearance(crowdMemberObject.GetComponent<CrowdMember>(), heads, bodies));

                    if (arena)
                    {
                        // The arena receives the member's faction as well as its Animator; the
                        // endless arena receives only the Animator.
                        arena.AddCrowdMember(crowdMemberObject.GetComponent<Animator>(), Arena.GetFactionOfType(type));
                    }
                    else if (endlessArena)
                    {
                        endlessArena.AddCrowdMember(crowdMemberObject.GetComponent<Animator>());
                    }

                    foundPos = true;
                }
            }
        }
    }

    private IEnumerator SetupCrowdMemberAppearance(
        CrowdMember crowdMember
        , Material[] heads
        , Material[] bodies
        )
    {
        // One shared index pairs a head material with the body material at the same position.
        var index = UnityEngine.Random.Range(0, Mathf.Max(heads.Length, bodies.Length));
        var headMat = heads[index];
        var bodyMat = bodies[index];

        if (crowdMember)
        {
            crowdMember.Setup(bodyMat, headMat);
        }

        // Nothing is awaited, so the whole body runs during the StartCoroutine call.
        yield break;
    }

    /// <summary>
    /// Waits for the appearance's body override, if it has a valid reference. If a body was loaded,
    /// only the face is loaded from a random head group; otherwise both face and body come from
    /// that group.
    /// </summary>
    private IEnumerator SetupCrowdMemberAppearance(CrowdMember crowdMember, EnemyAppearance appearance)
    {
        Material face = null;
        Material body = null;


        while (appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid() && body == null)
        {
            if (appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())
            {
                PTTRResourceManager.GetMaterial(appearance.overrideBodyMaterialNonVoxelRef, out body);
            }

            yield return null;
        }

        var headGroup = new Enemy.HeadMaterialGroupInstance();

        var group = appearance.overrideHeadMaterial[UnityEngine.Random.Range(0, appearance.overrideHeadMaterial.Length)];

        if (body == null)
        {
            yield return StartCoroutine(headGroup.LoadMaterialsPlusBody(group, UnityEngine.Random.Range(0, group.randomBodyMaterials.Length)));
            face = headGroup.face;
            body = headGroup.bodyNonVoxel;
        }
        else
        {
            yield return StartCoroutine(headGroup.LoadMaterials(group));
            face = headGroup.face;
        }

        // The check skips a member destroyed while materials were loading.
        if (crowdMember)
        {
            crowdMember.Setup(body, face);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Yellow arrow along the section's forward direction.
        Gizmos.DrawLine(transform.position, transform.position + transform.forward);

        Gizmos.DrawLine(transform.position + transform.forward, transform.position + transform.forward * 0.8f + transform.right * .2f);
        Gizmos.DrawLine(transform.position + transform.forward, transform.position + transform.forward * 0.8f - transform.right * .2f);

        Gizmos.color = Color.green;

        var lenSeats = (Positions.Length);

        for (int i = 0; i < lenSeats; i++)
        {
            var initialPosition = Positions[i];

            var pos = transform.TransformPoint(initialPosition) + transform.right * xOffset;
            // One green line per row, spanning the same range CreateCrowd samples from.
            Gizmos.DrawLine(pos - transform.right * (SeatLengths[i] - subtractFromSeatLength) * 0.5f, pos + transform.right * (SeatLengths[i] - subtractFromSeatLength) * 0.5f);
            if (ignoreMiddle)
            {
                Gizmos.color = Color.red;
                // With ignoreMiddle set, the middle half of each row, ±0.25 of its usable length,
                // is drawn in red over the green line.
                Gizmos.DrawLine(pos - transform.right * (SeatLengths[i] - subtractFromSeatLength) * 0.25f, pos + transform.right * (SeatLengths[i] - subtractFromSeatLength) * 0.25f);
                Gizmos.color = Color.green;

            }
        }
    }
}
