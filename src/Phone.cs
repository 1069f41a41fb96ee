/*
 * Drives an on-screen phone. It toggles the phone's renderer, steps through a fixed array of
 * message objects, and shows timed sniper and win texts, each with a vibrate sound. A static
 * Instance is set on enable and cleared on destroy, so DoWonMessages only works while an enabled
 * Phone exists. Stepping and the timed texts run as coroutines on this component.
 */
using UnityEngine;
using System.Collections;

public class Phone : MonoBehaviour
{
    public AudioClip vibrateClip;
    public GameObject phoneRenderer;
    public GameObject[] messages;
    /// <summary>
    /// Cached from messages.Length in OnEnable, so later changes to the array are not seen here.
    /// </summary>
    private int numMessages;
    private int currentMessage;

    public GameObject sniperMessage;
    public GameObject wonMessage1, wonMessage2;
    /// <summary>
    /// Shared between ShowSniperTxt, HideSniperTxt and SniperTxtRoutine; the routine ends once it
    /// reaches 5.
    /// </summary>
    private float sniperTextTimer;

    public static Phone Instance;

    private void OnEnable()
    {
        Instance = this;
        numMessages = messages.Length;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    [ContextMenu("Show Phone")]
    public void ShowPhone()
    {
        phoneRenderer.SetActive(true);
    }

    [ContextMenu("Hide Phone")]
    public void HidePhone()
    {
        phoneRenderer.SetActive(false);
    }

    [ContextMenu("Next Message")]
    public void NextMessage()
    {

        // Bounds check before stepping: with 3 messages and currentMessage at 2, 3 <= 3 returns,
        // so the index never moves past the last element.
        if (numMessages <= currentMessage + 1)
            return;

        StartCoroutine(NextMessageRoutine());
    }

    private IEnumerator NextMessageRoutine()
    {

        Vibrate();

        yield return new WaitForSeconds(0.2f);

        messages[currentMessage].SetActive(false);
        currentMessage++;
        messages[currentMessage].SetActive(true);

    }

    public void ShowSniperTxt()
    {
        // Resetting to 0 restarts the 5-second countdown for any routine that is already running.
        sniperTextTimer = 0f;
        StartCoroutine(SniperTxtRoutine());
    }

    public void HideSniperTxt()
    {
        // Setting the timer to 5 makes a running SniperTxtRoutine leave its loop on its next
        // frame.
        sniperTextTimer = 5f;
        if(sniperMessage)
            sniperMessage.SetActive(false);
    }

    private IEnumerator SniperTxtRoutine()
    {
        sniperMessage.SetActive(true);
        Vibrate();

        while(sniperTextTimer < 5f)
        {
            sniperTextTimer += Time.deltaTime;
            yield return null;
        }

        sniperMessage.SetActive(false);
    }

    public void Vibrate()
    {
        JALVIRIOSoundManager.PlayOneShot(vibrateClip, transform.position, JALVIRIOSoundManager.SoundType.Effect);
    }

    public static void DoWonMessages()
    {
        Instance.StartCoroutine(Instance.WonMessagesRoutine());
    }

    private IEnumerator WonMessagesRoutine()
    {
        wonMessage1.SetActive(true);
        Vibrate();

        float t = 0f;

        while (t < 5f)
        {
            t += Time.deltaTime;

            yield return null;
        }

        wonMessage1.SetActive(false);

        // The second win message stays active, because nothing here hides it.
        wonMessage2.SetActive(true);
        Vibrate();

    }

}
