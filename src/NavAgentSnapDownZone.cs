/*
 * Trigger volume that turns NavSnapDown on for the Enemy owning an entering collider, and off
 * again when that collider exits.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavAgentSnapDownZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Enemy enemy = other.GetComponentInParent<Enemy>();
        if (enemy)
            enemy.NavSnapDown(true);
    }
    private void OnTriggerExit(Collider other)
    {
        Enemy enemy = other.GetComponentInParent<Enemy>();
        if (enemy)
            enemy.NavSnapDown(false);
    }
}
