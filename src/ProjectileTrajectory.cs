/*
 * Previews a flat-launched projectile arc along this transform's forward direction and spawns
 * TrajectoryIndicator objects that travel along it. Positions come from GetDisplacementAtTime,
 * which uses a fixed horizontal speed of 20 and free fall. Each indicator keeps its own time
 * parameter and calls GetPositionAtTime every frame. Every indicatorSpacing seconds a new
 * indicator is inserted at time 0 at the front of the list. Each LateUpdate drops destroyed
 * indicators and fills in the far end of the line.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileTrajectory : MonoBehaviour
{
    public GameObject trajectoryIndicatorGraphics;
    public float showLineForSecs = 10;
    public int lineSegments = 100;
    public float indicatorSpeed = 0.1f;
    public float indicatorSpacing = 0.4f;

    private List<TrajectoryIndicator> trajectoryIndicators = new List<TrajectoryIndicator>();
    private float timeSinceIndicatorSpawned;

    private bool rebuildLineThisFrame;

    void Start()
    {
        // Start already fills the whole line, so the first time-0 spawn waits one full interval.
        timeSinceIndicatorSpawned = indicatorSpacing;

        
        CreateFullIndicatorLine();
    }

    void Update()
    {
        // This is set every frame, so LateUpdate rebuilds every frame; the flag only limits it to
        // one rebuild per frame.
        rebuildLineThisFrame = true;

        timeSinceIndicatorSpawned -= Time.deltaTime;
        if(timeSinceIndicatorSpawned <= 0f)
        {
            timeSinceIndicatorSpawned = indicatorSpacing;
            CreateIndicatorGraphic(0f);
        }
    }

    void LateUpdate()
    {
        if(rebuildLineThisFrame)
        {
            rebuildLineThisFrame = false;

            for (int i = trajectoryIndicators.Count - 1; i >= 0; i--)
            {
                // Unity's equality treats destroyed indicators as null, so they are removed before
                // CreateFullIndicatorLine reads the last entry.
                if (trajectoryIndicators[i] == null)
                {
                    trajectoryIndicators.RemoveAt(i);
                }
            }

            CreateFullIndicatorLine();
        }
    }

    private void CreateIndicatorGraphic(float tPos)
    {
        GameObject graphics = Object.Instantiate(trajectoryIndicatorGraphics, transform.position, Quaternion.identity);
        TrajectoryIndicator newIndicator = graphics.GetComponent<TrajectoryIndicator>();

        newIndicator.SetTrajectory(this, tPos);
        newIndicator.SetSpeed(indicatorSpeed);

        // Putting time-0 indicators at the front keeps the list ordered by tPosition, so the last
        // element is always the furthest one.
        if(tPos == 0f)
        {
            trajectoryIndicators.Insert(0, newIndicator);
        }
        else
        {
            trajectoryIndicators.Add(newIndicator);
        }

      
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        // The step length comes from the shown duration split into segments, with the divisor
        // capped at 1000; 10 seconds over 100 segments gives 0.1-second steps.
        float timeInterval = showLineForSecs / Mathf.Min(lineSegments, 1000);

        Vector3 oldPos = GetPositionAtTime(0);

        for (int i = 0; i < lineSegments; i++)
        {
            Vector3 newPos = GetPositionAtTime((i + 1) * timeInterval);
            Gizmos.DrawLine(oldPos, newPos);
            oldPos = newPos;
        }
    }

    public Vector2 GetDisplacementAtTime(float time)
    {
        float xSpeed = 20;
        float ySpeed = 0;

        // ySpeed is used as an angle in radians, and at 0 Cos gives 1 and Sin gives 0, so the
        // velocity is 20 horizontally and 0 vertically.
        float xNormalized = xSpeed * Mathf.Cos(ySpeed);
        float yNormalized = xSpeed * Mathf.Sin(ySpeed);
        
        float x = xNormalized * time;
        // With gravity -9.81 at time 1, x is 20 and y is 20*0*1 - 4.905*1, about -4.905.
        float y = yNormalized * time - (0.5f * Mathf.Abs(Physics.gravity.y)) * (time * time);

        return new Vector2(x, y);
    }

    public Vector3 GetPositionAtTime(float time)
    {
        Vector2 displacement = GetDisplacementAtTime(time);
        // The horizontal distance follows this object's forward axis, and the vertical distance
        // follows world up.
        return transform.position + (transform.forward * displacement.x) + (Vector3.up * displacement.y);
    }

    public float GetTimeToReachGround()
    {
        float xSpeed = 20;
        float ySpeed = 0;

        float yNormalized = xSpeed * Mathf.Sin(ySpeed);

        // With zero vertical speed this always returns 0.
        return 2 * yNormalized / Mathf.Abs(Physics.gravity.y);
    }

    public void CreateFullIndicatorLine()
    {
        float currentTime = 0;

        if(trajectoryIndicators.Count > 0)
        {
            currentTime = trajectoryIndicators[trajectoryIndicators.Count - 1].tPosition;
            // The step is spacing times speed, so 0.4 * 0.1 = 0.04. That is how far an indicator's
            // tPosition moves during one spawn interval.
            currentTime += indicatorSpacing * indicatorSpeed;
        }

        // Needs a positive step to finish, and stops once the time reaches showLineForSecs.
        while(currentTime < showLineForSecs)
        {
            CreateIndicatorGraphic(currentTime);
            currentTime += indicatorSpacing * indicatorSpeed;
        }
    }
}
