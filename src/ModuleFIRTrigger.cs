/*
 * Forwards a live player crossing the room trigger to its ModuleFIR. A non-host client only
 * messages the host with the room index. The host or single player marks the room entered with its
 * own player ID, or 0 offline, when ModuleLevelGenerator allows it, then removes this trigger.
 */
using UnityEngine;
using FMODUnity;

public class ModuleFIRTrigger : MonoBehaviour
{
    public ModuleFIR module;
    void OnTriggerEnter(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0)
        {
            // Clients never remove this component, so each crossing sends another message.
            if(NetworkManager.IsMultiplayerAndNotHost)
            {
                byte roomIndexByte = (byte)module.roomIndex;
                // The unchecked cast would turn -1 into 255, so it is sent as 250 instead; indices
                // above 255 wrap.
                if(module.roomIndex == -1)
                {
                    roomIndexByte = 250;
                }
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray(Beneath.BeneathSyncID_FirRoomEntered, roomIndexByte, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
            }
            else if (ModuleLevelGenerator.CanEnterFirRoom())
            {
                module.PlayerEntered(NetworkManager.IsMultiplayer? NetworkManager.PlayerID:0);
                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Leaving the volume follows the same steps as entering, so exiting also activates the room.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0)
        {
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                byte roomIndexByte = (byte)module.roomIndex;
                if (module.roomIndex == -1)
                {
                    roomIndexByte = 250;
                }
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray(Beneath.BeneathSyncID_FirRoomEntered, roomIndexByte, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
            }
            else if (ModuleLevelGenerator.CanEnterFirRoom())
            {
                module.PlayerEntered(NetworkManager.IsMultiplayer ? NetworkManager.PlayerID : 0);
                Destroy(this);
            }
        }
    }
}
