/*
 * Trigger volume that calls StopAvoiding on the Enemy owning a collider that enters, and
 * StartAvoiding when that collider exits.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavAgentNonObstacleZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Enemy enemy = other.GetComponentInParent<Enemy>();
        if (enemy)
            enemy.StopAvoiding();
    }
    private void OnTriggerExit(Collider other)
    {
        Enemy enemy = other.GetComponentInParent<Enemy>();
        if (enemy)
            enemy.StartAvoiding();
    }
}
