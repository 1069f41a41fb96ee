/*
 * Travels along a ProjectileTrajectory by moving its own time parameter forward at speed units per
 * second. Each frame it sets its position to that time and faces the point lookAheadTime further
 * on. It destroys itself once past showLineForSecs. SetTrajectory has to run before the first
 * Update, because Update reads the trajectory without checking it.
 */
using UnityEngine;

public class TrajectoryIndicator : MonoBehaviour
{
    public float speed;
    public float tPosition;
    public float lookAheadTime = 0.5f;

    private ProjectileTrajectory projectileTrajectory;
    private Transform thisTransform;
    private bool showing = true;
    private Renderer[] renderers = new Renderer[0];

    private void Awake()
    {
        thisTransform = transform;
        renderers = GetComponentsInChildren<Renderer>();
    }

    private void Update()
    {
        tPosition += Time.deltaTime * speed;

        if (tPosition > projectileTrajectory.showLineForSecs)
        {
            Destroy(gameObject);
            return;
        }

        thisTransform.position = projectileTrajectory.GetPositionAtTime(tPosition);
        thisTransform.LookAt(projectileTrajectory.GetPositionAtTime(tPosition + lookAheadTime));
        
        // The showing flag flips every frame, so the renderers are visible only on alternate
        // frames. The flag starts true, so the first Update hides them.
        if(!showing)
        {
            showing = true;

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }
        }
        else if(showing)
        {
            showing = false;

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
    }

    public void SetTrajectory(ProjectileTrajectory projTraj, float tPos)
    {
        projectileTrajectory = projTraj;
        tPosition = tPos;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetWeapon(Weapon weapon)
    {

    }
}
