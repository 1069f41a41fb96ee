/*
 * Shows one server row in the multiplayer list. Set fills in the texts and stores the server id
 * and the owning menu, and JoinButton passes that id through FinalMenuMultiplayer.JoinServerID and
 * asks the menu to join, but only if the row is connectable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuServerEntryUI : MonoBehaviour
{
    public bool connectable = true;

    public Text textName;
    public Text textError;
    public Text textLevelName;
    public Text textPlayers;
    public Text textPing;

    public object serverID;

    FinalMenuMultiplayer multiplayerMenu;

    public void Set(string serverName, string errorText, string levelName, int numPlayers, int maxPlayers, int ping, object serverID, FinalMenuMultiplayer multiplayerMenu, bool connectable)
    {
        textName.text = serverName;
        textError.text = errorText;
        textLevelName.text = levelName;
        textPlayers.text = numPlayers.ToString() + "/" + maxPlayers.ToString();

        // A negative ping such as -1 shows an empty field instead of a number.
        if (ping < 0)
        {
            textPing.text = "";
        }
        else
        {
            textPing.text = ping.ToString();
        }

        this.serverID = serverID;
        this.multiplayerMenu = multiplayerMenu;
        this.connectable = connectable;
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void JoinButton()
    {
        if (connectable == true)
        {
            // The id goes into the static field before ButtonJoinServer runs, so the menu can read
            // which server was chosen.
            FinalMenuMultiplayer.JoinServerID = serverID;
            multiplayerMenu.ButtonJoinServer();
        }
    }
}
