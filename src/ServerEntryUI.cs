/*
 * One row in a server list. Set fills the row's texts and stores the server id, the menu and the
 * connectable flag; JoinButton passes that id through the static MultiplayerMenu.JoinServerID
 * before asking the menu to join.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerEntryUI : MonoBehaviour
{
    public bool connectable = true;

    public Text textName;
    public Text textLevelName;
    public Text textPlayers;
    public Text textPing;

    public object serverID;

    private MultiplayerMenu multiplayerMenu;

    public void Set(string serverName, string levelName, int numPlayers, int maxPlayers, int ping, object serverID, MultiplayerMenu multiplayerMenu, bool connectable)
    {
        textName.text = serverName;
        textLevelName.text = levelName;
        // Players are shown as count/max, for example "3/4".
        textPlayers.text = numPlayers.ToString() + "/" + maxPlayers.ToString();

        // A negative ping leaves the ping text empty instead of showing the number.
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
        // Rows marked not connectable ignore the button, and Set must have run first so the menu
        // reference exists.
        if (connectable)
        {
            MultiplayerMenu.JoinServerID = serverID;
            multiplayerMenu.ButtonJoinServer();
        }
    }
}
