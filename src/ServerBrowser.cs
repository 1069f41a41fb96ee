/*
 * Keeps one shared, sorted server list and drives quick join. Each Quick* method sets one mode
 * flag, restarts SearchQuickJoin on the live instance and refreshes the list when the last
 * successful fetch is over 15 s old. GotServerList, the ServerListManager callback, refills and
 * sorts the list, UpdateList polls every 2 s while pings arrive, and SearchQuickJoin joins the
 * open, passwordless server of the chosen mode with the lowest ping. Manual joins go through
 * JoinServerSB with a 3 s debounce and a pending slot for password-protected servers.
 */
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

public class ServerBrowser : MonoBehaviour
{
	public static List<ServerInfo> serverList = new List<ServerInfo>(50);

	public static byte ModeFilter = 0;

	/// <summary>
	/// Starts at -100 so the first quick join always counts as stale and refreshes.
	/// </summary>
	public static float LastServerRetrieveTime = -100f;

	public static bool DoQuickLaunchLevel = false;

	public static bool DoQuickLaunchArena = false;

	public static bool DoQuickLaunchRogueLike = false;

	private static ServerInfo PasswordProtectedServer = null;

	private static float LastJoinTime = 0f;

	/// <summary>
	/// Lets UpdateList run one more PopulateList after pinging stops, so final ping values get
	/// shown.
	/// </summary>
	private bool wasPinging;

	public static ServerBrowser Instance;

	private const float QuickLaunchServerRefreshMinSecs = 15f;

	private void Awake()
	{
		Instance = this;
		if (serverList != null)
		{
			serverList.Clear();
		}
		else
		{
			serverList = new List<ServerInfo>(50);
		}
	}

	private void OnEnable()
	{
		Instance = this;
		StartCoroutine(UpdateList());
	}

	private void OnDisable()
	{
		StopCoroutine("UpdateList");
		StopCoroutine("SearchQuickJoin");
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public void RefreshServers()
	{
		if (!ServerListManager.IsDownloadingList)
		{
			ServerListManager.GetServerList(GotServerList);
		}
	}

	[SkipRename]
	public void GotServerList(bool success, ServerInfo[] servers)
	{
		if (!success)
		{
			Debug.LogWarning("Failed to retrieve server list");
		}
		else
		{
			LastServerRetrieveTime = Time.time;
		}
		// Cleared and refilled even on failure; only success updates the refresh timestamp.
		serverList.Clear();
		serverList.AddRange(servers);
		serverList.Sort();
		PopulateList();
		wasPinging = true;
	}

	private IEnumerator UpdateList()
	{
		while (base.enabled)
		{
			yield return new WaitForSeconds(2f);
			if (ServerListManager.IsPingingServers || wasPinging)
			{
				wasPinging = ServerListManager.IsPingingServers;
				PopulateList();
			}
		}
	}

	private IEnumerator SearchQuickJoin()
	{
		// Waits 2 s, plus 3 more while pings are still coming in, so ping values are available for
		// the choice below.
		yield return new WaitForSeconds(2f);
		if (ServerListManager.IsPingingServers)
		{
			yield return new WaitForSeconds(3f);
		}
		// Checked again after each wait, because the flags may be cleared meanwhile.
		if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
		{
			yield break;
		}
		ServerInfo serverInfo = null;
		int bestPing = int.MaxValue;
		for (int i = 0; i < serverList.Count; i++)
		{
			// Each flag demands one gameMode: 1, 2 or 3 respectively.
			if (DoQuickLaunchLevel && serverList[i].gameMode != 1)
			{
				continue;
			}
			if (DoQuickLaunchArena && serverList[i].gameMode != 2)
			{
				continue;
			}
			if (DoQuickLaunchRogueLike && serverList[i].gameMode != 3)
			{
				continue;
			}
			if (serverList[i].numPlayers >= serverList[i].maxPlayers || serverList[i].hasPassword)
			{
				continue;
			}
			// A server with unknown ping is kept only until one with a measured ping turns up;
			// among unknowns the last one wins.
			if (serverList[i].ping < 0)
			{
				if (bestPing == int.MaxValue)
				{
					serverInfo = serverList[i];
				}
			}
			else if (serverList[i].ping < bestPing)
			{
				bestPing = serverList[i].ping;
				serverInfo = serverList[i];
			}
		}
		if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
		{
			yield break;
		}
		bool joined = false;
		if (serverInfo != null && !string.IsNullOrEmpty(serverInfo.serverIP))
		{
			joined = NetworkManager.Instance.JoinServer(serverInfo);
		}
		// After a failed or skipped join it waits 1 s; unless cancelled meanwhile, the flags are
		// then cleared, so there is no retry.
		if (!joined)
		{
			yield return new WaitForSeconds(1f);
			if (!DoQuickLaunchLevel && !DoQuickLaunchArena && !DoQuickLaunchRogueLike)
			{
				yield break;
			}
		}
		DoQuickLaunchLevel = false;
		DoQuickLaunchArena = false;
		DoQuickLaunchRogueLike = false;
	}

	public void PopulateList()
	{
	}

	public void UpdateTable()
	{
	}

	/// <summary>
	/// Left-pads with zeros to five characters, e.g. "42" becomes "00042"; longer strings are
	/// returned unchanged.
	/// </summary>
	private string PadString(string str)
	{
		while (str.Length < 5)
		{
			str = "0" + str;
		}
		return str;
	}

	public void JoinServerSB(string serverIndex)
	{
		if (NetworkManager.Instance.IsTryingToConnect)
		{
			Debug.LogWarning("JoinServerSB called when trying to connect");
			return;
		}
		if (NetworkManager.Instance.IsConnected)
		{
			Debug.LogWarning("JoinServerSB called while already connected");
			return;
		}
		// The timestamp is set before the index is checked, so even an out-of-range index starts
		// the 3 s wait.
		if (LastJoinTime > Time.time - 3f)
		{
			return;
		}
		LastJoinTime = Time.time;
		PasswordProtectedServer = null;
		int index = int.Parse(serverIndex);
		if (serverList.Count <= index)
		{
			return;
		}
		if (!NetworkManager.Instance.IsVersionCompatible(serverList[index].version))
		{
			Debug.Log("Version mismatch (Server = " + serverList[index].version + ")");
		}
		else if (!serverList[index].hasPassword)
		{
			NetworkManager.Instance.JoinServer(serverList[index]);
		}
		else
		{
			// Parked until JoinServerSBPassword is called; nothing joins here.
			PasswordProtectedServer = serverList[index];
		}
	}

	public void JoinServerSBPassword()
	{
		// Inside the 3 s window this does nothing but keeps the pending server for a later call.
		if (PasswordProtectedServer != null && !(LastJoinTime > Time.time - 3f))
		{
			LastJoinTime = Time.time;
			ServerInfo serverInfo = PasswordProtectedServer;
			PasswordProtectedServer = null;
			NetworkManager.Instance.JoinServer(serverInfo);
		}
	}

	/// <summary>
	/// Stops any running search before starting a new one, and refreshes only when the list is
	/// stale and an instance exists.
	/// </summary>
	public static void QuickJoinDeathMatch()
	{
		DoQuickLaunchLevel = true;
		DoQuickLaunchArena = false;
		DoQuickLaunchRogueLike = false;
		if (Instance)
		{
			Instance.StopCoroutine("SearchQuickJoin");
		}
		if (Instance)
		{
			Instance.StartCoroutine(Instance.SearchQuickJoin());
		}
		if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance)
		{
			Instance.RefreshServers();
		}
	}

	/// <summary>
	/// Same flow as QuickJoinDeathMatch, selecting gameMode 2.
	/// </summary>
	public static void QuickJoinHorde()
	{
		DoQuickLaunchLevel = false;
		DoQuickLaunchArena = true;
		DoQuickLaunchRogueLike = false;
		if (Instance)
		{
			Instance.StopCoroutine("SearchQuickJoin");
		}
		if (Instance)
		{
			Instance.StartCoroutine(Instance.SearchQuickJoin());
		}
		if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance)
		{
			Instance.RefreshServers();
		}
	}

	/// <summary>
	/// Same flow, selecting gameMode 3.
	/// </summary>
	public static void QuickJoinZoccer()
	{
		DoQuickLaunchLevel = false;
		DoQuickLaunchArena = false;
		DoQuickLaunchRogueLike = true;
		if (Instance)
		{
			Instance.StopCoroutine("SearchQuickJoin");
		}
		if (Instance)
		{
			Instance.StartCoroutine(Instance.SearchQuickJoin());
		}
		if (LastServerRetrieveTime < Time.time - QuickLaunchServerRefreshMinSecs && Instance)
		{
			Instance.RefreshServers();
		}
	}

	public static void CancelQuickJoin()
	{
		DoQuickLaunchLevel = false;
		DoQuickLaunchArena = false;
		DoQuickLaunchRogueLike = false;
		if (Instance)
		{
			Instance.StopCoroutine("SearchQuickJoin");
		}
	}
}
