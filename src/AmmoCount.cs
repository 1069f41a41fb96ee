/*
 * Shows the player's gun ammo as a faint row of bar characters, one per round, while the count is
 * 1 to 10. Counts above 10, the unlimited-ammo cheat and non-gun weapons hide it. The text is
 * rewritten only when the shown count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoCount : MonoBehaviour
{
    Text text;

    /// <summary>
    /// Indexed by ammo count: entry n holds n bars, so index 0 is empty.
    /// </summary>
    public static string[] ammoTexts = {"", "|", "||", "|||", "||||", "|||||", "||||||", "|||||||", "||||||||", "|||||||||", "||||||||||", "|||||||||||"};

    /// <summary>
    /// Last count shown. Hiding resets it to 0 so the next valid count is redrawn.
    /// </summary>
    int previousAmmo;

    void OnEnable()
    {
        text = GetComponent<Text>();
        // Starts hidden, and is drawn at 30% alpha once shown.
        text.enabled = false;
        Color c = text.color;
        c.a = 0.3f;
        text.color = c;
    }

    void LateUpdate()
    {
        // With no player the text keeps whatever state it last had.
        if (CharacterManager.player)
        {
            WeaponBase wb = CharacterManager.player.CurrentWeapon(); 
            if (wb is WeaponGun)
            {
                WeaponGun wg = (WeaponGun)wb;
                int c = wg.ammo;
                
                // If player has unlimited ammo hide the ammo counter
                if (c > 10 || CheatsManager.UnlimitedAmmo)
                {
                    text.enabled = false;
                    previousAmmo = 0;
                }
                else
                {
                    c = Mathf.Min(c, 10);
                    if (previousAmmo != c)
                    {
                        if (c > 0)
                        {
                            text.enabled = true;
                            text.text = ammoTexts[c];
                        }
                        else
                        {
                            text.enabled = false;
                        }
                        previousAmmo = c;
                    }
                }
            }
            else
            {
                text.enabled = false;
                previousAmmo = 0;
            }
        }
    }
}
