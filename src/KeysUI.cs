/*
 * Shows collected door key icons. Awake hides every icon. Update then acts only when the player's
 * keyUpdateCount changes, switching on the icon for each held red, blue or yellow key from the
 * style set named by doorKeyStyle. Update only turns icons on; none is turned off after Awake.
 */
using UnityEngine;

public class KeysUI : MonoBehaviour
{
    public GameObject[] keysStyle0;
    public GameObject[] keysStyle1;

    /// <summary>
    /// Starts at -1, so the first check against the player's count triggers an update unless that
    /// count is also -1.
    /// </summary>
    private int lastKeyUpdate = -1;

    private void Awake()
    {
        for (int i = 0; i < this.keysStyle0.Length; i++)
        {
            if(this.keysStyle0[i])
            {
                this.keysStyle0[i].SetActive(false);
            }
        }

        for(int i=0; i< this.keysStyle1.Length; i++)
        {
            if (this.keysStyle1[i])
            {
                this.keysStyle1[i].SetActive(false);
            }
        }
    }

    private void Update()
    {
        PTTRPlayer player = CharacterManager.player;

        if(player && this.lastKeyUpdate != player.keyUpdateCount)
        {
            this.lastKeyUpdate = player.keyUpdateCount;

            // Slot 0 of both icon arrays and of doorKeyStyle is red, 1 is blue and 2 is yellow;
            // style 0 picks keysStyle0 and any other value picks keysStyle1.
            if(player.HasDoorKey(LevelEditorDoor.KeyColour.Red))
            {
                if (player.doorKeyStyle[0] == 0)
                {
                    this.keysStyle0[0].SetActive(true);
                }
                else
                {
                    this.keysStyle1[0].SetActive(true);
                }
            }

            if (player.HasDoorKey(LevelEditorDoor.KeyColour.Blue))
            {
                if (player.doorKeyStyle[1] == 0)
                {
                    this.keysStyle0[1].SetActive(true);
                }
                else
                {
                    this.keysStyle1[1].SetActive(true);
                }
            }

            if (player.HasDoorKey(LevelEditorDoor.KeyColour.Yellow))
            {
                if (player.doorKeyStyle[2] == 0)
                {
                    this.keysStyle0[2].SetActive(true);
                }
                else
                {
                    this.keysStyle1[2].SetActive(true);
                }
            }
        }
    }
}
