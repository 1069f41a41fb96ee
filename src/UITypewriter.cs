using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITypewriter : MonoBehaviour
{
    public Text text;
    public float charWait = 0.1f;
    public float timeBeforeStart = 0f;
    public bool playStartSound = false;
    public bool playEachCharacter = false;
    public string startSound;

    #if !PTTR_PAID_ONLY
    private IEnumerator Start()
    {
        int numChars = text.text.Length;
        string finalText = text.text;
        string newText = "";
        text.text = newText;
        
        yield return new WaitForSeconds(timeBeforeStart);

        if(playStartSound)
        {
            JALVIRIOSoundManager.PlayOneShotSimple(
                SoundLibrary.GetSound(startSound),
                CameraManager.GetCameraPosition());
        }

        for(int i = 0; i < numChars; ++ i)
        {
            yield return new WaitForSeconds(charWait);

            if(playEachCharacter)
            {
                JALVIRIOSoundManager.PlayOneShotSimple(
                    SoundLibrary.GetSound(startSound),
                    CameraManager.GetCameraPosition());
            }

            newText += finalText[i];
            text.text = newText;
        }

        text.text = finalText;
    }
    #endif
}
