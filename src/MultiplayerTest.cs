/*
 * Drives a multiplayer test screen. Every frame, the server-name field decides whether the start
 * buttons can be pressed. The two start methods pass the trimmed name to
 * NetworkManager.Instance.StartServer with different visibility values. A refresh of the server
 * list is scheduled 1.5 seconds after Awake and removes every previously created list button.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class MultiplayerTest : MonoBehaviour
{

	public InputField inputFieldServerName;
	public Dropdown dropdownPlayerLimit;
	public CanvasGroup serverStartButtons;
	public Button buttonStartPrivateServer;
	public Button buttonStartPublicServer;
	public Button buttonQuickPlay;
	public Button buttonRefreshServerList;
	public RectTransform serverListContent;
	public Button serverListButtonTemplate;

	public GameObject testPlayer;

	public List<Button> serverListButtons = new List<Button>();

	void Awake()
	{
		// The template is hidden so that it never shows up as a list entry itself.
		serverListButtonTemplate.gameObject.SetActive(false);

		// Invoke finds the method by its name string, so renaming RefreshServerList silently
		// breaks this delayed call.
		Invoke("RefreshServerList", 1.5f);

		TNet.TNManager.onJoinChannel += OnNetworkJoinChannel;
	}

	void Update()
	{
		string serverName = inputFieldServerName.text.Trim();
		// A name made only of whitespace trims to length zero, so the buttons stay disabled until
		// real text is typed.
		serverStartButtons.interactable = serverName.Length > 0;
	}

	public void StartPrivateServer()
	{
		string serverName = inputFieldServerName.text.Trim();

		// Arguments are visibility 2, gameMode 2, map "MPTest", player limit 2 and no password;
		// the public variant differs only in passing visibility 0.
		NetworkManager.Instance.StartServer(2, serverName, 2, "MPTest", 2, null);
	}

	public void StartPublicServer()
	{
		string serverName = inputFieldServerName.text.Trim();

		NetworkManager.Instance.StartServer(0, serverName, 2, "MPTest", 2, null);
	}

	public void QuickPlay()
	{
		
	}

	[SkipRename]
	public void RefreshServerList()
	{
		DisplayServerList();
	}

	void DisplayServerList()
	{
		int numServerListButtons = serverListButtons.Count;
		// Destroy only takes effect at the end of the frame, and Clear then drops the stale
		// references so the next refresh starts from an empty list.
		for(int i = 0; i < numServerListButtons; i++)
		{
			Destroy(serverListButtons[i].gameObject);
		}
		serverListButtons.Clear();
	}

	public void OnNetworkJoinChannel(int channelID, bool success, string message)
	{
	}
}
