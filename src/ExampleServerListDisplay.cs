/*
 * Draws a minimal immediate-mode menu that starts a server, asks ServerListManager for the server
 * list and shows each returned server as a join button. Start launches a coroutine that cycles the
 * dot suffix shown while the list downloads, and GotServerList, the callback handed to
 * GetServerList, replaces the array that OnGUI draws.
 */
using System.Collections;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;

public class ExampleServerListDisplay : MonoBehaviour
{
	/// <summary>
	/// Grows by one dot per second and wraps after three, giving ".", "..", "...", "." again.
	/// </summary>
	private string updatingDots = ".";

	/// <summary>
	/// Starts as an empty array, but GotServerList stores whatever array the callback passes, which
	/// is why OnGUI still checks for null.
	/// </summary>
	public ServerInfo[] serverList = new ServerInfo[0];

	private void Start()
	{
		StartCoroutine(ProgressUpdatingDots());
	}

	public void StartPrivateServer()
	{
		NetworkManager.Instance.StartServer(2, "ArenaMPTestServer", 2, "ArenaMP", 2);
	}

	public void StartPublicServer()
	{
		NetworkManager.Instance.StartServer(0, "ArenaMPTestServer", 2, "ArenaMP", 2);
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(Screen.width / 2 - 200, 0f, 400f, 400f));
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Start Server"))
		{
			StartPublicServer();
		}
		if (!ServerListManager.IsDownloadingList)
		{
			if (GUILayout.Button("Refresh Server List"))
			{
				ServerListManager.GetServerList(GotServerList);
			}
		}
		else
		{
			GUILayout.Label("Refreshing list" + updatingDots);
		}
		GUILayout.EndHorizontal();
		GUILayout.Space(8f);
		if (serverList != null)
		{
			for (int i = 0; i < serverList.Length; i++)
			{
				string pingLabel = " " + serverList[i].ping + "ms";
				// A negative ping counts as unknown and drops the suffix, so a button reads "Name
				// (1/2)" instead of "Name (1/2) -1ms".
				if (serverList[i].ping < 0)
				{
					pingLabel = "";
				}
				if (GUILayout.Button(serverList[i].serverName + " (" + serverList[i].numPlayers + "/" + serverList[i].maxPlayers + ")" + pingLabel))
				{
					NetworkManager.Instance.JoinServer(serverList[i]);
				}
			}
		}
		GUILayout.EndArea();
	}

	private IEnumerator ProgressUpdatingDots()
	{
		while (Application.isPlaying)
		{
			yield return new WaitForSeconds(1f);
			updatingDots += ".";
			if (updatingDots.Length > 3)
			{
				updatingDots = ".";
			}
		}
	}

	[SkipRename]
	public void GotServerList(bool success, ServerInfo[] servers)
	{
		// Assigned even when success is false, so a failed fetch shows whatever array came with
		// it.
		serverList = servers;
	}
}
