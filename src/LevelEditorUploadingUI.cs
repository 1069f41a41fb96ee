using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelEditorUploadingUI : MonoBehaviour
{
    public GameObject closeButton;

    public void Setup()
    {
        closeButton.SetActive(false);
        StartCoroutine(UploadWait());
    }

    //Sometimes steam fails to upload, so allow them to exit the panel if it's failing
    IEnumerator UploadWait()
    {
        // Seconds to wait while the status stays Uploading before the close button is offered.
        // Leaving the Uploading state earlier ends the wait without showing it.
        float t = 60.0f;
        while (t > 0)
        {
            if (LevelEditor.CurrentUploadStatus != LevelEditor.UploadStatus.Uploading)
            {
                yield break;
            }
            t -= Time.deltaTime;
            yield return null;
        }
        // The button is shown only if the panel is still in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            closeButton.SetActive(true);
        }
    }
}
