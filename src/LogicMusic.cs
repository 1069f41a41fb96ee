/*
 * Plays a chosen music track when its logic state changes. OnEnable reads the track index,
 * looping, restart and sound-layer settings plus volume from the prop's extra info, and hides the
 * editor renderers in play mode. ApplyState runs through Set on any change, on or off. It plays
 * the track on the host and sends PlayMusic to the others, who use their own copies of these
 * settings.
 */
using TNet;
using UnityEngine;

public class LogicMusic : LogicTrigger
{
    public byte musicIndex;

    public bool loops;

    public bool restartSelf;

    public int soundLayer;

    public Renderer[] renderers;

    public float volume = 1f;

    private TNObject tnObject;

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
        if (GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraObjectInfoForProp = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, -1, LevelEditorPlay.LastCreatedItemIndex, false, true);
            if (extraObjectInfoForProp != null)
            {
                if (extraObjectInfoForProp.intValues != null && extraObjectInfoForProp.intValues.Length > 2)
                {
                    // The index is cast to byte, so it wraps modulo 256; for example 258 gives 2.
                    musicIndex = (byte)extraObjectInfoForProp.intValues[0].value;
                    loops = extraObjectInfoForProp.intValues[1].boolValue;
                    restartSelf = extraObjectInfoForProp.intValues[2].boolValue;
                    if (extraObjectInfoForProp.intValues.Length > 3)
                    {
                        // The sound layer is clamped to 0–7.
                        soundLayer = extraObjectInfoForProp.intValues[3].value;
                        if (soundLayer < 0)
                        {
                            soundLayer = 0;
                        }
                        if (soundLayer > 7)
                        {
                            soundLayer = 7;
                        }
                    }
                }
                if (extraObjectInfoForProp.floatValues != null && extraObjectInfoForProp.floatValues.Length > 0)
                {
                    volume = extraObjectInfoForProp.floatValues[0].value;
                }
            }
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
        // Clients do nothing here; the host's message reaches them through PlayMusic.
        if (NetworkManager.IsSinglePlayerOrHost && GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            PlayMusic(musicIndex);
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayMusic, musicIndex);
            }
        }
    }

    [RFC(116)]
    public void PlayMusic(byte pMusicIndex)
    {
        LevelEditorPlay.Instance.PlayMusic(pMusicIndex, volume, loops, restartSelf, soundLayer);
    }
}
