/*
 * Shows interactionText on the interaction UI every frame while a living player is inside this
 * trigger. Entering and leaving only count while the player's health is above zero, and empty text
 * shows nothing.
 */
using UnityEngine;

public class InteractionZone : MonoBehaviour
{
    public string interactionText = "";

    private bool playerIsInside;

    private void Update()
    {
        if (playerIsInside && !string.IsNullOrEmpty(interactionText))
        {
            InteractUI.ShowInteract(interactionText);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            playerIsInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            playerIsInside = false;
        }
    }
}
