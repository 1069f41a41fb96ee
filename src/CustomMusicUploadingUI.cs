/*
 * Hides the close button while an upload runs and waits up to 60 seconds of frame time. It stops
 * early if the shared status leaves Uploading; otherwise it reveals the close button if the panel
 * is still active.
 */
using System.Collections;
using Beebyte.Obfuscator;
using UnityEngine;

public class CustomMusicUploadingUI : MonoBehaviour
{
	public void Setup()
	{
		this.closeButton.SetActive(false);
		this.StartCoroutine(this.UploadWait());
	}

	private IEnumerator UploadWait()
	{
		float t = 60f;
		while (t > 0f)
		{
			// UploadMusicPack sets Uploading before starting. Any later status, set by the result
			// callback or a missing Steam connection, ends the wait.
			if (CustomMusicMenu.CurrentUploadStatus != CustomMusicMenu.UploadStatus.Uploading)
			{
				yield break;
			}
			t -= Time.deltaTime;
			yield return null;
		}
		if (base.gameObject.activeInHierarchy)
		{
			this.closeButton.SetActive(true);
		}
		yield break;
	}

	public GameObject closeButton;
}
