/*
 * Calls SubtractHealth(.1f) on the main player on each trigger entry, whatever collider entered.
 */
using UnityEngine;

public class EnemyPunch : MonoBehaviour {

    private void OnTriggerEnter()
    {
        EntityManager.MainPlayer.SubtractHealth(.1f);
    }
}
