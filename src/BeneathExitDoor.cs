/*
 * Opens the exit door once the shared open progress reaches 1. Until then, a radial image shows
 * how much progress remains. On opening, it destroys the linked object, plays the door animation
 * and a sound, and starts a five-second light-shaft fade. The opened flag makes Update stop after
 * the first opening.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BeneathExitDoor : MonoBehaviour
{
    private void Start()
    {
        this.lightshaftVolume.enabled = false;
    }

    private void Update()
    {
        if (this.opened)
        {
            return;
        }
        // The && binds tighter than ||. On a single player game or the host, the door opens when
        // progress is full. On any peer, ExitOpenedFromHost alone opens it.
        if (Beneath.ExitOpenProgress >= 1f && NetworkManager.IsSinglePlayerOrHost || Beneath.ExitOpenedFromHost)
        {
            // Only a multiplayer host sends the exit-open message to the other players.
            if (NetworkManager.IsMultiplayerAndHost)
            {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_ExitOpen, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
            }
            this.opened = true;
            UnityEngine.Object.Destroy(this.destroyStuff);
            this.doorAnimation.Play();
            JALVIRIOSoundManager.PlayOneShot("BeneathExitDoorOpen", base.transform.position + Vector3.up, JALVIRIOSoundManager.SoundType.Effect);
            base.StartCoroutine(this.LightShaftRoutine());
            return;
        }
        // The fill shows the progress still needed, so a progress of 0.25 gives a fill of 0.75.
        this.progressCircle.fillAmount = 1f - Beneath.ExitOpenProgress;
    }

    private IEnumerator LightShaftRoutine()
    {
        this.lightshaftVolume.volumeColor = this.lightShaftOff;
        this.lightshaftVolume.enabled = true;
        float t = 0f;
        while (t < 1f)
        {
            // Advancing by 0.2 per second takes the fade five seconds. Disabling the component
            // afterwards also stops Update.
            t += Time.deltaTime * 0.2f;
            if (t > 1f)
            {
                t = 1f;
            }
            this.lightshaftVolume.volumeColor = Color.LerpUnclamped(this.lightShaftOff, this.lightShaftOn, t);
            yield return null;
        }
        base.enabled = false;
        yield break;
    }

    public Image progressCircle;

    public Animation doorAnimation;

    public GameObject destroyStuff;

    public BoxVolume lightshaftVolume;

    public Color lightShaftOff;

    public Color lightShaftOn;

    private bool opened;
}
