/*
 * Sets forcePositionReset on any enemy whose non-trigger collider enters this trigger.
 */
using UnityEngine;

public class EnemyResetZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger)
        {
            Enemy enemy = other.GetComponentInParent<Enemy>();
            if (enemy)
            {
                enemy.forcePositionReset = true;
            }
        }
    }
}
