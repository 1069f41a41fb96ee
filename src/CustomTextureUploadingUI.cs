/*
 * Waits up to 60 seconds of scaled game time for an upload, then shows a close button on the
 * uploading panel if the upload is still running.
 */
using System.Collections;
using UnityEngine;

public class CustomTextureUploadingUI : MonoBehaviour
{
	public GameObject closeButton;

	public void Setup()
	{
		closeButton.SetActive(value: false);
		StartCoroutine(UploadWait());
	}

	private IEnumerator UploadWait()
	{
		float t = 60f;
		while (t > 0f)
		{
			// Once the status leaves Uploading, the wait ends and the button stays hidden.
			if (CustomTextureMenu.CurrentUploadStatus != CustomTextureMenu.UploadStatus.Uploading)
			{
				yield break;
			}
			t -= Time.deltaTime;
			yield return null;
		}
		if (base.gameObject.activeInHierarchy)
		{
			closeButton.SetActive(value: true);
		}
	}
}
