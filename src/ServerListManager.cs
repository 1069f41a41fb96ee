/*
 * Coordinates the server lobby. Static request flags set by GetServerList, AddServerToDatabase and
 * UpdateServerOnDatabase are acted on in Update, which starts the web coroutines. Downloaded lines
 * become ServerInfo entries keyed by serverID, stale entries are dropped and the callback receives
 * an array copy. Pings are measured two ways: the PingServers coroutine uses Unity Ping over the
 * servers dictionary, and Update sends TNet UDP ping packets to ServerBrowser.serverList entries,
 * at most ten outstanding. UDP replies reach Update from PingReceived through a locked dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ServerListManager : MonoBehaviour
{
	/// <summary>
	/// One outstanding UDP ping: an index into ServerBrowser.serverList, the target endpoint and
	/// the send time in milliseconds.
	/// </summary>
	public class PingAction
	{
		public int serverId;
		public IPEndPoint ip;
		public long pingStart;
	}
	public delegate void ServerListCallback(bool success, ServerInfo[] servers);
	public const string BaseURL = "http://lobby.example/servers/";
	public const string AddServerPage = "addserver.php";
	public const string UpdateServerPage = "updateserver.php";
	public const string RemoveServerPage = "removeserver.php";
	public const string GetServerListPage = "getserverlist.php";
	/// <summary>
	/// RemoveOutOfDateServers uses the literal 10 with the same meaning.
	/// </summary>
	private const int ServerOutOfDateSeconds = 10;
	/// <summary>
	/// How long PingServers waits on one Unity Ping before recording -1.
	/// </summary>
	private const float PingTimeoutSeconds = 1.75f;
	public static float LastServerUpdateTime = 0f;
	public const float TimeBetweenServerUpdates = 3.1f;
	/// <summary>
	/// Persists across downloads: entries are overwritten by ID and removed only when stale, so a
	/// callback array can include servers from earlier downloads that are still inside the window.
	/// </summary>
	public Dictionary<uint, ServerInfo> servers = new Dictionary<uint, ServerInfo>();
	public static bool DoPING = false;
	public static ServerInfo thisServer = null;
	private static ServerListCallback CurrentCallback = null;
	private static bool DownloadList = false;
	private static bool DownloadingList = false;
	private static bool AddServer = false;
	private static bool UpdateServer = false;
	public static bool PingingServers = false;
	public Dictionary<uint, ServerInfo>.Enumerator serversEnumerator;
	public static long PingSendTime = 0L;
	public static long PingReceivedTime = 0L;
	/// <summary>
	/// Index of the next serverList entry for the UDP path; it advances once per entry visited.
	/// </summary>
	public static int PingingServerID = 0;
	/// <summary>
	/// Milliseconds after which an unanswered UDP ping is dropped without touching that server's
	/// ping.
	/// </summary>
	private const int PingTimeut = 3000;
	/// <summary>
	/// Keyed by endpoint, so two list entries resolving to the same endpoint overwrite each other
	/// and only the later one is measured.
	/// </summary>
	public static Dictionary<IPEndPoint, PingAction> CurrentPings = new Dictionary<IPEndPoint, PingAction>(10);
	/// <summary>
	/// Both PingReceived and Update touch this, always under a lock on the dictionary itself.
	/// </summary>
	public static Dictionary<IPEndPoint, long> UnprocessedPings = new Dictionary<IPEndPoint, long>(10);
	public static bool IsDownloadingList
	{
		get
		{
			if (!DownloadingList)
			{
				return DownloadList;
			}
			return true;
		}
	}
	public static bool IsPingingServers => PingingServers;
	/// <summary>
	/// Calls made while a download runs are ignored. A second call before Update starts the
	/// download replaces the callback, so only the last one is called.
	/// </summary>
	public static void GetServerList(ServerListCallback callback)
	{
		if (!DownloadingList)
		{
			DownloadList = true;
			CurrentCallback = callback;
		}
	}
	public void Update()
	{
		// Clearing DownloadList and setting DownloadingList before starting keeps the next frame
		// from starting a second download.
		if (DownloadList && !DownloadingList)
		{
			DownloadList = false;
			DownloadingList = true;
			PingingServers = false;
			StopCoroutine("PingServers");
			StartCoroutine(DownloadServerList(CurrentCallback));
		}
		if (AddServer)
		{
			AddServer = false;
			StartCoroutine(AddServerCoroutine());
		}
		if (UpdateServer)
		{
			UpdateServer = false;
			if (thisServer != null)
			{
				// Refreshed just before the request so the update URL carries the current count.
				thisServer.numPlayers = (ushort)(TNManager.players.size + 1);
				StartCoroutine(UpdateServerCoroutine());
			}
		}
		if (!DoPING || !PingingServers)
		{
			return;
		}
		// Each reply matching a pending ping sets that entry's ping to reply time minus send time;
		// a send at 5000 ms and a reply at 5042 ms gives 42. Replies with nothing pending are
		// discarded by Clear, and the index check covers a list that shrank.
		lock (UnprocessedPings)
		{
			using Dictionary<IPEndPoint, long>.Enumerator enumerator = UnprocessedPings.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (CurrentPings.TryGetValue(enumerator.Current.Key, out var value))
				{
					if (value.serverId < ServerBrowser.serverList.Count)
					{
						ServerBrowser.serverList[value.serverId].ping = (int)(enumerator.Current.Value - value.pingStart);
					}
					CurrentPings.Remove(enumerator.Current.Key);
				}
			}
			UnprocessedPings.Clear();
		}
		// Ticks are 100 ns, so dividing by 10000 gives milliseconds, the unit of pingStart and
		// PingTimeut.
		long now = DateTime.Now.Ticks / 10000;
		// Expired keys are collected first because removing from a Dictionary during its foreach
		// throws.
		System.Collections.Generic.List<IPEndPoint> expired = new System.Collections.Generic.List<IPEndPoint>();
		foreach (KeyValuePair<IPEndPoint, PingAction> pending in CurrentPings)
		{
			if (now - pending.Value.pingStart > PingTimeut)
			{
				expired.Add(pending.Key);
			}
		}
		for (int j = 0; j < expired.Count; j++)
		{
			CurrentPings.Remove(expired[j]);
		}
		if (CurrentPings.Count >= 10)
		{
			return;
		}
		if (CurrentPings.Count == 0 && PingingServerID == ServerBrowser.serverList.Count)
		{
			PingingServers = false;
			return;
		}
		// With 7 pings pending, the next batch is 3.
		int numBatch = 10 - CurrentPings.Count;
		PingNextBatch(numBatch);
	}
	private void PingNextBatch(int numBatch)
	{
		// The index advances even when UDP is unusable, so those entries are skipped rather than
		// retried.
		int end = PingingServerID + numBatch;
		for (int i = PingingServerID; i < end; i++)
		{
			if (ServerBrowser.serverList == null || i >= ServerBrowser.serverList.Count)
			{
				break;
			}
			if (TNManager.canUseUDP)
			{
				PingAction pingAction = new PingAction();
				pingAction.serverId = i;
				pingAction.pingStart = DateTime.Now.Ticks / 10000;
				IPEndPoint endPoint = Tools.ResolveEndPoint(ServerBrowser.serverList[i].serverIP, NetworkManager.UDPPort);
				pingAction.ip = endPoint;
				CurrentPings[endPoint] = pingAction;
				TNManager.client.BeginSend(Packet.RequestPing);
				TNManager.client.EndSend(endPoint);
			}
			PingingServerID++;
		}
	}
	/// <summary>
	/// Keeps only the latest reply per endpoint; Update processes it on its next frame.
	/// </summary>
	public static void PingReceived(IPEndPoint ip, long pingTime)
	{
		if (!PingingServers)
		{
			return;
		}
		lock (UnprocessedPings)
		{
			UnprocessedPings[ip] = pingTime;
		}
	}
	public IEnumerator DownloadServerList(ServerListCallback callback)
	{
		WWW listDownload = new WWW("http://lobby.example/servers/getserverlist.php");
		yield return listDownload;
		// On an error or a disabled component the callback reports failure and DownloadingList
		// is cleared, so later downloads can run.
		if (!base.enabled || !string.IsNullOrEmpty(listDownload.error))
		{
			DownloadingList = false;
			callback(false, null);
			yield break;
		}
		// The first line is the server's time as an integer, and each later line is one record for
		// SetData. Empty lines and records SetData rejects are skipped.
		string[] lines = Regex.Split(listDownload.text, "<br>");
		bool failed = false;
		if (listDownload.error != null)
		{
			failed = true;
			Debug.LogError("Failed to download server list");
		}
		if (lines.Length == 0)
		{
			failed = true;
			Debug.LogError("No data retrieved from server when getting server list");
		}
		if (!int.TryParse(lines[0].Trim(), out var serverTime))
		{
			failed = true;
			Debug.LogError("Incorrect server list data from server. " + lines[0]);
		}
		ServerInfo[] serverArray = null;
		if (!failed)
		{
			for (int i = 1; i < lines.Length; i++)
			{
				if (!string.IsNullOrEmpty(lines[i]))
				{
					ServerInfo serverInfo = new ServerInfo();
					if (serverInfo.SetData(lines[i]))
					{
						servers[serverInfo.serverID] = serverInfo;
					}
				}
			}
			// Staleness uses the time from the list page, not the local clock.
			RemoveOutOfDateServers(serverTime);
			serverArray = new ServerInfo[servers.Count];
			servers.Values.CopyTo(serverArray, 0);
		}
		callback(!failed, serverArray);
		DownloadingList = false;
		StartCoroutine(PingServers());
		if (!DoPING || !(SceneManager.GetActiveScene().name == "Menu"))
		{
			yield break;
		}
		if (TNManager.isConnected)
		{
			Debug.LogWarning("Attempted to Ping server list while connected to server");
			PingingServers = false;
			yield break;
		}
		PingingServers = true;
		TNManager.StartUDP(NetworkManager.UDPPort);
		// Waits up to 10 seconds for UDP, checking once per frame, before giving up on the UDP
		// path.
		float timeout = Time.time + 10f;
		while (timeout > Time.time && !TNManager.canUseUDP)
		{
			yield return null;
		}
		if (!TNManager.canUseUDP)
		{
			TNManager.StopUDP();
			PingingServers = false;
		}
	}
	[SkipRename]
	public IEnumerator PingServers()
	{
		PingingServers = true;
		Dictionary<uint, ServerInfo>.Enumerator enumerator = servers.GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Stops as soon as a download is requested, since changing servers invalidates this
			// enumerator.
			if (DownloadList || DownloadingList)
			{
				break;
			}
			float startTime = Time.time;
			ServerInfo server = enumerator.Current.Value;
			if (server == null)
			{
				continue;
			}
			// Servers are pinged one at a time, each polled once per frame until done or timed
			// out.
			Ping serverPing = new Ping(server.serverIP);
			while (true)
			{
				try
				{
					if (serverPing.isDone)
					{
						if (server != null)
						{
							server.ping = serverPing.time;
						}
						serverPing.DestroyPing();
						break;
					}
					if (Time.time > startTime + PingTimeoutSeconds)
					{
						if (server != null)
						{
							server.ping = -1;
						}
						break;
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("Ping Failed: " + ex.Message);
					if (server != null)
					{
						server.ping = -1;
					}
					// The rethrow ends the coroutine.
					throw;
				}
				yield return 0;
			}
		}
		PingingServers = false;
	}
	public void RemoveOutOfDateServers(int currentTime)
	{
		serversEnumerator = servers.GetEnumerator();
		System.Collections.Generic.List<uint> staleServerIds = new System.Collections.Generic.List<uint>();
		while (serversEnumerator.MoveNext())
		{
			// With serverTime 1000, timeUpdated 989 is removed and 990 is kept.
			if (serversEnumerator.Current.Value.timeUpdated < currentTime - 10)
			{
				staleServerIds.Add(serversEnumerator.Current.Key);
			}
		}
		for (int i = 0; i < staleServerIds.Count; i++)
		{
			servers.Remove(staleServerIds[i]);
		}
	}
	public static void AddServerToDatabase()
	{
		AddServer = true;
	}
	public static void UpdateServerOnDatabase()
	{
		// Records the real time of the request.
		LastServerUpdateTime = Time.realtimeSinceStartup;
		UpdateServer = true;
	}
	private IEnumerator AddServerCoroutine()
	{
		// A successful response is an integer start time stored in timeStarted. An empty response,
		// one starting with "Error" or a non-numeric one only logs a warning.
		WWW addServerWWW = new WWW("http://lobby.example/servers/addserver.php" + thisServer.URLStringForAdd);
		yield return addServerWWW;
		string response = addServerWWW.text;
		if (string.IsNullOrEmpty(response) || thisServer == null || response.StartsWith("Error"))
		{
			Debug.LogWarning("Failed to add server to database");
			yield break;
		}
		int startTime = 0;
		if (!int.TryParse(response, out startTime))
		{
			Debug.LogWarning("Failed to add server to database");
		}
		else
		{
			thisServer.timeStarted = startTime;
		}
	}
	private IEnumerator UpdateServerCoroutine()
	{
		// With no local server nothing is sent; the response to the update is not read.
		if (thisServer == null)
		{
			yield break;
		}
		WWW updateServerWWW = new WWW("http://lobby.example/servers/updateserver.php" + thisServer.URLStringForUpdate);
		yield return updateServerWWW;
	}
}
