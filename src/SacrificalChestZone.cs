/*
 * Trigger zone for a SacrificialChest. While a living player is inside, it shows a localised
 * prompt for the chest's current side, gold or blood, and calls chest.Use when the pick-up button
 * is pressed. Once the chest is used, the zone destroys itself. The prompt strings are built in
 * Start and rebuilt on every localisation change.
 */
using I2.Loc;
using UnityEngine;

public class SacrificalChestZone : MonoBehaviour
{
    public SacrificialChest chest;

    private bool playerIsInside;

    private string interactionTextGold;
    private string interactionTextBlood;

    private void OnEnable()
    {
        // Removing before adding keeps repeated enables from subscribing twice.
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
        LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    private void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    public void OnLocalize()
    {
        SetupText();
    }

    private void Start()
    {
        SetupText();
    }

    private void SetupText()
    {
        // Right-to-left languages put the cost first and the action phrase last. The gold text
        // shows 300, the same amount SacrificialChest checks and spends.
        if (LocalisationManager.IsCurrentLanguageRightToLeft())
        {
            interactionTextGold = "<color=#" + Beneath.GoldColourHex + ">" + 300.ToString() + " " +
                                  LocalisationManager.Translate("Gold") + "</color> " +
                                  LocalisationManager.Translate("buy Item with");
            interactionTextBlood = "<color=red>" + LocalisationManager.Translate("Blood") + "</color> " +
                                   LocalisationManager.Translate("buy Item with");
        }
        else
        {
            interactionTextGold = LocalisationManager.Translate("buy Item with") + " <color=#" +
                                  Beneath.GoldColourHex + ">" + 300.ToString() + " " +
                                  LocalisationManager.Translate("Gold") + "</color>";
            interactionTextBlood = LocalisationManager.Translate("buy Item with") + " <color=red>" +
                                   LocalisationManager.Translate("Blood") + "</color>";
        }
    }

    private void Update()
    {
        if (chest.hasUsed)
        {
            Destroy(gameObject);
        }
        else
        {
            if (playerIsInside)
            {
                // The chest updates isGold every LateUpdate from the side the player stands on, so
                // the prompt switches as the player walks around.
                InteractUI.ShowInteract(chest.isGold ? interactionTextGold : interactionTextBlood, false, null,
                    true);
                if (InputSystem.GetButtonDown(InputSystem.ActionPickUp))
                {
                    // Use may do nothing if the gold side can't be paid for; in that case hasUsed
                    // stays false and the zone remains.
                    chest.Use();
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponent<PTTRPlayer>();
        // ReSharper disable once Unity.NoNullPropagation
        if (player && player.health > 0f)
        {
            playerIsInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var player = other.GetComponent<PTTRPlayer>();
        // ReSharper disable once Unity.NoNullPropagation
        if (player && player.health > 0f)
        {
            playerIsInside = false;
        }
    }
}
