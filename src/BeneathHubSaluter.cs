/*
 * Makes the animator salute when the player's target position enters this object's collider
 * bounds. The bounds are captured once on enable, so later moves of the object are not tracked.
 */
using UnityEngine;

public class BeneathHubSaluter : MonoBehaviour
{
    public Animator animator;
    private Bounds bounds;
    public bool quickSalute;
    private bool playerInZone;

    private void OnEnable()
    {
        bounds = GetComponent<Collider>().bounds;
    }

    private void Update()
    {
        // playerInZone makes each entry fire only once: a quick salute is a one-shot trigger,
        // otherwise SaluteLoop stays on until the player leaves.
        if (bounds.Contains(CharacterManager.player.GetTargetPosition()))
        {
            if (!playerInZone)
            {
                if (quickSalute)
                {
                    animator.SetTrigger("Salute");
                }
                else
                {
                    animator.SetBool("SaluteLoop", true);
                }
            }
            playerInZone = true;
        }
        else
        {
            if (playerInZone && !quickSalute)
            {
                animator.SetBool("SaluteLoop", false);
            }
            playerInZone = false;
        }
    }
}
