/*
 * Forces the level's victory condition when its logic state changes. Its renderers are hidden in
 * play mode. On the host, ApplyState sets the flag on LevelEditorPlay and, in multiplayer, sends a
 * matching message to the others.
 */
using TNet;
using UnityEngine;

public class LogicVictory : LogicTrigger
{
    public Renderer[] renderers;

    private TNObject tnObject;

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
        else if (GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            for (int j = 0; j < renderers.Length; j++)
            {
                renderers[j].enabled = false;
            }
        }
    }

    public override void ApplyState()
    {
        // Runs on any change of isOn, whether to on or to off.
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            LevelEditorPlay.Instance.forceVictoryCondition = true;
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeForceVictoryCondition), PTTRNet.MessageTypeForceVictoryCondition);
            }
        }
    }
}
