/*
 * Defines a trigger zone where a living player pays to open the exit. Each frame the player is
 * inside, Update rebuilds the prompt so it always shows the current cost from
 * Beneath.GetExitOpenCost. It then displays the prompt and calls Beneath.BuyExitOpen when button 3
 * is pressed. The zone also rebuilds the prompt on localization events, using the same subscribe
 * pattern as the stations.
 */
using UnityEngine;

public class BeneathExitDoorBuyZone : MonoBehaviour
{
    private void Awake()
    {
        this.interactionText = "";
    }

    private void OnEnable()
    {
        // The handler is removed before it is added, so it is never registered twice.
        I2.Loc.LocalizationManager.OnLocalizeEvent -= new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
        I2.Loc.LocalizationManager.OnLocalizeEvent += new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize);
    }

    public void OnLocalize()
    {
        this.SetupText();
    }

    private void SetupText()
    {
        // For right-to-left languages, the coloured cost comes before the phrase. The return skips
        // the left-to-right version.
        if (LocalisationManager.IsCurrentLanguageRightToLeft())
        {
            this.interactionText = string.Concat(new string[]
            {
                "<color=#",
                Beneath.GoldColourHex,
                ">",
                Beneath.GetExitOpenCost().ToString(),
                " ",
                LocalisationManager.Translate("Gold"),
                "</color> ",
                LocalisationManager.Translate("open door with")
            });
            return;
        }
        this.interactionText = string.Concat(new string[]
        {
            LocalisationManager.Translate("open door with"),
            " <color=#",
            Beneath.GoldColourHex,
            ">",
            Beneath.GetExitOpenCost().ToString(),
            " ",
            LocalisationManager.Translate("Gold"),
            "</color>"
        });
    }

    private void Update()
    {
        if (this.playerIsInside)
        {
            // The prompt is rebuilt every frame so a change in cost shows up at once.
            this.SetupText();
            InteractUI.ShowInteract(this.interactionText, false, null, true);
            if (InputSystem.GetButtonDown(3))
            {
                Beneath.BuyExitOpen();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        // Entry and exit both count only colliders that have a PTTRPlayer with health above zero.
        if (player && player.health > 0f)
        {
            this.playerIsInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            this.playerIsInside = false;
        }
    }

    private bool playerIsInside;

    private string interactionText;
}
