/*
 * Seals an area until up to three tethered enemies are gone. Setup enables the navmesh cut, asks
 * the level generator for a navmesh update and starts a looping sound. After that, each LateUpdate
 * redraws a line from each line renderer to its enemy's head, or to its root when there is no head
 * transform. When an enemy is missing, dead or about to die, its line shrinks over about five
 * seconds toward the last position recorded for it. Once no line is live or shrinking, Open stops
 * the loop, plays the open sound, turns the cut off, requests another navmesh update and destroys
 * the gate.
 */
using UnityEngine;
using Pathfinding;

public class BeneathMagicGate : MonoBehaviour
{
    public Transform point1;

    public Transform point2;

    public Transform point3;

    public LineRenderer line1;

    public LineRenderer line2;

    public LineRenderer line3;

    public Enemy enemy1;

    public Enemy enemy2;

    public Enemy enemy3;

    /// <summary>
    /// Last seen target for each tether, kept so that a shrinking line still ends where its enemy
    /// was.
    /// </summary>
    private Vector3 pos1;

    private Vector3 pos2;

    private Vector3 pos3;

    public NavmeshCut navmeshCut;

    private const int NumPoints = 9;

    private Vector3[] positions = new Vector3[NumPoints];

    private JALVIRIOSoundSource loopSound;

    private bool hasLoopSound;

    private bool exitShown;

    public bool hasSetup;

    /// <summary>
    /// Removal progress for each tether, from 1 for a full line down to 0 when it is hidden. It
    /// only ever decreases, so a tether never comes back.
    /// </summary>
    private float line1RemoveT = 1f;

    private float line2RemoveT = 1f;

    private float line3RemoveT = 1f;

    private void OnDestroy()
    {
        StopLoopSound();
    }

    private void StopLoopSound()
    {
        if (hasLoopSound)
        {
            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound = null;
            }
            hasLoopSound = false;
        }
    }

    private void LateUpdate()
    {
        if (!hasSetup) return;

        // Counts tethers that are live or still shrinking; if it is zero at the end, the gate
        // opens.
        int count = 0;

        if (enemy1 && !enemy1.IsDeadOrWillDie())
        {
            pos1 = enemy1.headTransform != null ? enemy1.headTransform.position : enemy1.transform.position;
            count += SetupLine(line1, pos1);
        }
        else if (line1RemoveT > 0f)
        {
            // Falls by 0.2 per second, so a full removal takes five seconds; at 60 frames per
            // second each frame takes off about 0.0033.
            line1RemoveT = Mathf.Clamp01(line1RemoveT - Time.deltaTime * 0.2f);
            SetupLine(line1, pos1, line1RemoveT);
            // A shrinking line still counts, which keeps the gate shut until every line has fully
            // gone.
            count++;
        }
        else
        {
            line1.enabled = false;
        }

        if (enemy2 && !enemy2.IsDeadOrWillDie())
        {
            pos2 = enemy2.headTransform != null ? enemy2.headTransform.position : enemy2.transform.position;
            count += SetupLine(line2, pos2);
        }
        else if (line2RemoveT > 0f)
        {
            line2RemoveT = Mathf.Clamp01(line2RemoveT - Time.deltaTime * 0.2f);
            SetupLine(line2, pos2, line2RemoveT);
            count++;
        }
        else
        {
            line2.enabled = false;
        }

        if (enemy3 && !enemy3.IsDeadOrWillDie())
        {
            pos3 = enemy3.headTransform != null ? enemy3.headTransform.position : enemy3.transform.position;
            count += SetupLine(line3, pos3);
        }
        else if (line3RemoveT > 0f)
        {
            line3RemoveT = Mathf.Clamp01(line3RemoveT - Time.deltaTime * 0.2f);
            SetupLine(line3, pos3, line3RemoveT);
            count++;
        }
        else
        {
            line3.enabled = false;
        }

        if (hasSetup && count == 0)
        {
            // Open destroys the gate, so this fires at most once.
            Open();
        }
    }

    /// <summary>
    /// LateUpdate does nothing until this has run, because it sets hasSetup.
    /// </summary>
    public void Setup()
    {
        navmeshCut.enabled = true;
        ModuleLevelGenerator.RequiresNavmeshUpdate = true;
        hasSetup = true;
        loopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("RuinsSealDoorLoop"), transform.position);
        hasLoopSound = true;
    }

    public void Open()
    {
        StopLoopSound();
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("RuinsSealDoorOpen"), transform.position);
        if (navmeshCut)
        {
            navmeshCut.enabled = false;
        }
        ModuleLevelGenerator.RequiresNavmeshUpdate = true;
        Destroy(gameObject);
    }

    /// <summary>
    /// Writes nine points in the line's local space: the origin, a point on the flat path toward
    /// the target at dist - p, and seven more where point i sits at dist - p + step * i. Their
    /// height is eased by PrideTor.Acceleration, from a seventh of the way up to the target's full
    /// local height. With dist 20, p is 8 and step is about 1.14, so point 1 lies 12 units out.
    /// </summary>
    private int SetupLine(LineRenderer line, Vector3 to)
    {
        // transform the position to local space
        positions[0] = Vector3.zero;
        Vector3 toLocal = line.transform.InverseTransformPoint(to);
        float height = toLocal.y;
        toLocal.y = 0f;
        // get the direction of the point
        Vector3 dir = toLocal;
        float dist = dir.magnitude;
        dir /= dist;
        float p = Mathf.Min(dist, 8f); // point range
        float step = p / (NumPoints - 2);

        positions[1] = dir * (dist - p);

        for(int i = 2; i < NumPoints; i++)
        {
            positions[i] = dir * (dist - (p - step * i));
            positions[i].y = height * PrideTor.Acceleration(0f, 1f, (i - 1) / (NumPoints - 2f));
        }

        line.SetPositions(positions);
        // Always 1, so the caller can add it straight into count.
        return 1;
    }

    // remove the tether over time
    private void SetupLine(LineRenderer line, Vector3 to, float drawDistance)
    {
        // transform the position to local space
        positions[0] = Vector3.zero;
        Vector3 toLocal = line.transform.InverseTransformPoint(to);
        float height = toLocal.y;
        toLocal.y = 0f;
        // get the direction of the point
        Vector3 dir = toLocal;
        float dist = dir.magnitude;
        dir /= dist;
        float p = Mathf.Min(dist, 8f); // point range

        // percent is the share of the flat distance that lies before the curved section. With dist
        // 20 and p 8 it is 0.4, and it is 0 whenever dist is 8 or less.
        float percent = 1f - p / dist;
        float pd = percent > 0f ? drawDistance / percent : 0f;

        float step = p / (NumPoints - 2);

        positions[1] = dir * (dist - p) * pd;
        // While drawDistance is below percent, point 1 is pulled toward the origin by drawDistance
        // / percent and every later point collapses onto it, leaving only a shrinking straight
        // line. With percent 0.4 and drawDistance 0.2, the line ends 6 units out.
        if (drawDistance < percent)
        {
            for (int i = 2; i < NumPoints; i++)
            {
                positions[i] = positions[1];
            }
        }
        else
        {
            // Remaps drawDistance from the range percent..1 to the range 1..0; with percent 0.4, a
            // value of 0.7 becomes 0.5.
            drawDistance = 1f - (drawDistance - percent) / (1f - percent);
            for (int i = 2; i < NumPoints; i++)
            {
                positions[i] = dir * (dist - (p - step * i) * drawDistance);
                positions[i].y = height * PrideTor.Acceleration(0f, 1f, ((i - 1) / (NumPoints - 2f)) * (1f - drawDistance));
            }
        }

        line.SetPositions(positions);
    }
}
