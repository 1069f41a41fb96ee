/*
 * In Start, hides the portal of each cleared trickster room: index 0 is biker bar 1, 1 is disco, 2
 * is prison and 3 is pirate cove 1. It also hides the boss portal until all four rooms are
 * cleared. The host and single player check the cleared count, and a non-host client checks the
 * four flags directly.
 */
using UnityEngine;

public class ModuleTRIHubRoom : MonoBehaviour
{
    public GameObject portalBikerBar1;
    public GameObject portalBikerBar2;
    public GameObject portalPirateCove1;
    public GameObject portalPirateCove2;
    public GameObject portalDisco;
    public GameObject portalPrison;
    public GameObject portalBoss;

    void Start()
    {
        if (Beneath.TricksterRoomsCleared[0])
        {
            portalBikerBar1.SetActive(false);
        }
        if (Beneath.TricksterRoomsCleared[1])
        {
            portalDisco.SetActive(false);
        }
        if (Beneath.TricksterRoomsCleared[2])
        {
            portalPrison.SetActive(false);
        }
        if (Beneath.TricksterRoomsCleared[3])
        {
            portalPirateCove1.SetActive(false);
        }

        // For a host, a cleared count below 4 hides the boss portal. For example, 3 of 4 cleared
        // keeps it hidden.
        if (NetworkManager.IsSinglePlayerOrHost && Beneath.NumTricksterRoomsCleared < 4)
        {
            portalBoss.SetActive(false);
        }
        else if (NetworkManager.IsMultiplayerAndNotHost)
        {
            if (!Beneath.TricksterRoomsCleared[0] || !Beneath.TricksterRoomsCleared[1] || !Beneath.TricksterRoomsCleared[2] || !Beneath.TricksterRoomsCleared[3])
            {
                portalBoss.SetActive(false);
            }
        }
    }
}
