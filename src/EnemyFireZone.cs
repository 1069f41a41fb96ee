/*
 * In single player or on the host, sets on fire any enemy whose unsevered body part enters this
 * trigger.
 */
using UnityEngine;

public class EnemyFireZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            var bp = other.GetComponentInParent<Bodypart>();
            if (bp && bp.enemy && !bp.severed)
            {
                bp.enemy.SetOnFire();
            }
        }
    }
}
