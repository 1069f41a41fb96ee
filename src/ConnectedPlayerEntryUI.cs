using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI element that displays the username of a connected player, with a loading effect while connecting.
/// </summary>
public class ConnectedPlayerEntryUI : MonoBehaviour
{
	// reference to the text component that displays the player's username
	public Text textName;
	public Text textStatus;
	public Color connectingTextColour = new Color(1, 1, 1, 0.6f);
	public Color connectedTextColour = new Color(1, 1, 1, 1);

	// references to the UI elements that loop to provide a "loading" effect
	public Image connectingImage1;
	public Image connectingImage2;
	private RectTransform connectingImage1Rect;
	private RectTransform connectingImage2Rect;

	private bool connecting;
	private IEnumerator connectingUpdate;
	private WaitForSeconds waitForSeconds = new WaitForSeconds(0.5f);
	
	void OnEnable()
	{
		connectingImage1Rect = connectingImage1.GetComponent<RectTransform>();
		connectingImage2Rect = connectingImage2.GetComponent<RectTransform>();
		connectingImage1.enabled = false;
		connectingImage2.enabled = false;
	}

	/// <summary>
	/// Set the name displayed for this connected player
	/// </summary>
	public void Set(string name, bool connecting)
	{
		textName.text = name;

		// The animation is started only on a change from not connecting to connecting, so calling
		// this again with the same state never starts a second coroutine.
		if (connecting && !this.connecting)
		{
			this.connecting = connecting;
			// start the loading icon animation
			connectingUpdate = ConnectingUpdate();
			StartCoroutine(connectingUpdate);
		}
		else if (!connecting && this.connecting)
		{
			this.connecting = connecting;
			// stop the loading icon animation
			if (connectingUpdate != null)
			{
				StopCoroutine(connectingUpdate);
			}
			connectingUpdate = null;
			connectingImage1.enabled = false;
			connectingImage2.enabled = false;
		}

		// The colour is set on every call, even when the connecting state has not changed.
		textName.color = connecting ? connectingTextColour : connectedTextColour;
	}

	IEnumerator ConnectingUpdate()
	{
		// Each new animation starts from no rotation, so a restarted spinner always begins in the
		// same pose.
		connectingImage1Rect.localRotation = Quaternion.identity;
		connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;

		// The two images alternate every half second, and after each full cycle both turn a
		// quarter turn, keeping their rotations equal.
		while (connecting)
		{
			connectingImage1.enabled = true;
			connectingImage2.enabled = false;
			yield return waitForSeconds;

			connectingImage2.enabled = true;
			connectingImage1.enabled = false;
			yield return waitForSeconds;

			connectingImage1Rect.Rotate(0, 0, -90.0f, Space.World);
			connectingImage2Rect.localRotation = connectingImage1Rect.localRotation;
		}
	}
}
