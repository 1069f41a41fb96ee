/*
 * Records the current frame on PTTRPlayer while a player's non-trigger collider stays inside.
 */
using UnityEngine;

public class Ladder : MonoBehaviour
{
    private void OnTriggerStay(Collider other)
    {
        if (!other.isTrigger && other.GetComponent<PTTRPlayer>())
        {
            PTTRPlayer.InLadderFrame = Time.frameCount;
        }
    }
}
