/*
 * Switches the music to the shop state when a PTTRPlayer collider enters and back to the
 * transition state when it leaves. Start disables the component outside a Beneath transition.
 */
using UnityEngine;

public class BeneathTransitionShopTrigger : MonoBehaviour
{
    private void Start()
    {
        if (!GameManager.IsBeneath || !Beneath.InTransition)
        {
            base.enabled = false;
        }
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        // Unlike the stations, this trigger does not check health, so any collider with a
        // PTTRPlayer counts.
        if (otherCollider.GetComponent<PTTRPlayer>())
        {
            PTTRMusicManager.SetState(PTTRMusicManager.State.Shop);
        }
    }

    private void OnTriggerExit(Collider otherCollider)
    {
        if (otherCollider.GetComponent<PTTRPlayer>())
        {
            PTTRMusicManager.SetState(PTTRMusicManager.State.Transition);
        }
    }
}
