/*
 * Zone with no class to choose. While a living player is inside, it shows the translated
 * Insufficient Power prompt each frame in the selected style and offers no input.
 */
using UnityEngine;

public class ClassSelectZoneNoClass : MonoBehaviour
{
    private bool playerIsInside;
    private string interactionText;

    private void Start()
    {
        interactionText = LocalisationManager.Translate("Insufficient Power");
    }

    private void Update()
    {
        if (playerIsInside)
        {
            if (!string.IsNullOrEmpty(interactionText))
            {
                InteractUI.ShowInteract(interactionText, true);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            // Entry and exit only toggle playerIsInside; the prompt itself is drawn from Update.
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
