/*
 * Implements NetworkManager on top of TNet. Init subscribes to the TNManager events and registers
 * the RCC types. Hosting starts a local TNServerInstance and then connects to it, while joining
 * connects to a remote address or to a LAN entry found by name. The TNet callbacks convert a
 * Player into a NetPlayer and forward it to the base-class hooks. Outgoing messages travel as RFC
 * 212 on tnObject, and TNetReceiveMessage reads the trailing function id to dispatch them through
 * RunObjectFunction. CleanUp undoes the scene subscription and shuts the connection down.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Beebyte.Obfuscator;
using Steamworks;
using TNet;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TNetNetworkManager : NetworkManager
{
	protected const string ExternalIPGetURL = "http://ip-lookup.example/getip.php";

	/// <summary>
	/// Found among the children in Init and may be null, in which case the logged lobby port is 0.
	/// </summary>
	protected static TNUdpLobbyClient LanLobbyClient;

	public override IPAddress ExternalIP
	{
		get{ return Tools.externalAddress; }
	}

    /// <summary>
    /// Hosting alone is not enough here; the instance must also be connected.
    /// </summary>
    protected override bool InternalIsMultiplayerAndHost
    {
        get{ return TNManager.isConnected && TNManager.isHosting; }
    }
    protected override bool InternalIsMultiplayerAndNotHost
    {
        get{ return TNManager.isConnected && !TNManager.isHosting; }
    }
    protected override bool InternalIsHost
    {
        get{ return TNManager.isHosting; }
    }

    public override bool IsConnected
    {
    	get{ return TNManager.isConnected; }
    }

    public override bool IsTryingToConnect
    {
    	get{ return TNManager.isTryingToConnect; }
    }

    public override bool IsJoiningChannel
    {
    	get{ return TNManager.isJoiningChannel; }
    }

    public override bool IsInChannel
    {
    	get{ return TNManager.isInChannel; }
    }

	protected override void Init()
	{
		SceneManager.sceneLoaded += SceneLoaded;

		NetObjectManager.AddRCCs(typeof(NetObjectManager));
		NetObjectManager.AddRCCs(typeof(EntityManager));
		NetObjectManager.AddRCCs(typeof(NetworkManager));

        TNManager.onConnect += OnNetworkConnect;
        TNManager.onDisconnect += OnNetworkDisconnect;
        TNManager.onLeaveChannel += OnNetworkLeaveChannel;
        TNManager.onPlayerJoin += OnNetworkPlayerJoin;
        TNManager.onPlayerLeave += OnNetworkPlayerLeave;
        TNManager.onRenamePlayer += OnNetworkRenamePlayer;

        // The Steam persona name is used only when Steam is initialised and the user is logged on;
        // otherwise the name is "Unnamed".
        if(SteamManager.Initialized && Steamworks.SteamUser.BLoggedOn())
        {
        	SetLocalPlayerName(Steamworks.SteamFriends.GetPersonaName());
        }
        else
        {
        	SetLocalPlayerName("Unnamed");
        }

		LanLobbyClient = GetComponentInChildren<TNUdpLobbyClient>();
	}

	protected override void PreStartCheck()
	{
		if(TNManager.isConnected)
		{
			TNManager.Disconnect();
		}
		if(TNServerInstance.isActive)
		{
			TNServerInstance.Stop();
		}
		TNManager.StopUDP();

		// Tears down any existing client, server and UDP socket, then blocks the calling thread
		// for 100 ms.
		Thread.Sleep(100);
	}

    protected override void CleanUp()
    {
    	Debug.Log("NetworkManager CleanUp");
        SceneManager.sceneLoaded -= SceneLoaded;

        // An exception from any step skips the steps after it and is logged instead of
        // propagating.
        try
        {
	        // Goodbye
	        TNManager.Disconnect();
	        if(TNServerInstance.isActive)
	        {
	            TNServerInstance.Stop();
	        }
	        TNManager.StopUDP();
	    }
	    catch(Exception e)
	    {
	    	Debug.LogException(e);
	    }
    }

    public override void SetLocalPlayerName(string playerName)
    {
    	TNManager.playerName = playerName;
    }

    public override void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password = null, int levelInfo = 0, ulong ugcLevelInfo = 0)
    {
    	// Server pinging is switched off before hosting; JoinServer does the same before joining.
    	if(ServerListManager.IsPingingServers)
    	{
    		ServerListManager.PingingServers = false;
    	}

        // Hosting is refused while a connection is in progress or already open; the call returns
        // without starting anything.
        if(IsTryingToConnect)
        {
            Debug.LogWarning("Attempted to host a server while attempting a connection");
            return;
        }
        if(IsConnected)
        {
            Debug.LogWarning("Attempted to host a server while already connected");
            return;
        }

        Debug.Log("StartServer: " + serverName + " : " + gameMode + " : " + mapName + " : " + password + " : " + playerLimit);

        int lobbyPort = LanLobbyClient != null ? LanLobbyClient.remotePort : 0;
        Debug.Log("lobbyPort: " + lobbyPort);

        // The advertised server info is recorded before the server is started.
        ServerListManager.thisServer = new ServerInfo(serverName, serverVisibility, gameMode, mapName, playerLimit, 1, PaintTheTownRed.RuntimeVersion, -1, 0);

        TNServerInstance.serverName = serverName;

        // Visibility 0 starts the server with LobbyPort included. Any other value starts it with
        // only the TCP and UDP ports.
        if(serverVisibility == 0)
        {
        	TNServerInstance.Start(TCPPort, UDPPort, LobbyPort, "", true);
        }
        else
        {
        	TNServerInstance.Start(TCPPort, UDPPort, true);
        }

        // The host joins its own server as a client over LocalHost; OnNetworkConnect then starts
        // UDP and joins channel 0.
        TNManager.Connect(LocalHost, TCPPort);
    }

    /// <summary>
    /// Joins a server. Returns false if we are already locked in the process of connecting or if we are already connected
    /// </summary>
    public override bool JoinServer(ServerInfo serverInfo)
    {
    	if(ServerListManager.IsPingingServers)
    	{
    		ServerListManager.PingingServers = false;
    	}

        if (IsTryingToConnect)
        {
            Debug.LogWarning("Attempted to join a server while attempting a connection");
            return false;
        }
        if (IsConnected)
        {
            Debug.LogWarning("Attempted to join a server while already connected");
            return false;
        }

        if(serverInfo == null)
        {
            return false;
        }

        // A server address equal to this machine's external IP is treated as being on the LAN. The
        // first lobby entry with the same name is used. If no name matches, the code falls through
        // to a direct connect by IP on TCPPort.
        if(serverInfo.serverIP == ExternalIP.ToString())
        {
        	// Dealing with a lan server
        	Debug.Log("Attempting to join lan server");

        	TNet.List<ServerList.Entry> serverTNetLanList = GetLanServerList();
        	for(int i = 0; i < serverTNetLanList.size; i++)
        	{
        		ServerList.Entry entry = serverTNetLanList[i];
        		if(entry.name == serverInfo.serverName)
        		{
        			TNManager.Connect(entry.externalAddress, entry.internalAddress);
        			return true;
        		}
        	}
        }

        Debug.Log("JoinServer: " + serverInfo.serverIP);
        TNManager.Connect(serverInfo.serverIP, TCPPort);

        return true;
    }

    public override void Disconnect()
    {
        // The hosted server is stopped before the client side disconnects.
        if (TNManager.isHosting)
        {
            TNServerInstance.Stop();
        }

        if (TNManager.isConnected)
        {
            TNManager.Disconnect();
        }
    }

	/// <summary>
	/// Received when a new player joins the game.
	/// </summary>
	public override void NewPlayerJoined(NetPlayer player)
	{
		base.NewPlayerJoined(player);
	}

	/// <summary>
	/// Received when a player disconnects from the game.
	/// </summary>
	public override void PlayerDisconnected(NetPlayer player)
	{
		base.PlayerDisconnected(player);
	}

	public override void TNObjectSendMessage(bool reliable, SendTarget target, bool saved, object targetPlayer, TNObject tnObject, byte rfc, params object[] parameters)
	{
		// Prepare parameters
		PrepareTNObjectPacket(tnObject, rfc, parameters);

		// For a specific player, the parameters array itself is sent reliably or quickly. Every
		// other target sends a copy of the prepared packet bytes instead.
		if(target == SendTarget.Specific)
		{
            if(reliable)
            {
                this.tnObject.Send(212, (Player)targetPlayer, (byte)0, parameters);
            }
            else
            {
                this.tnObject.SendQuickly(212, (Player)targetPlayer, (byte)0, parameters);
            }
		}
		else
		{
			Target sendTarget;
			if(target == SendTarget.Host)
			{
				sendTarget = Target.Host;
			}
			else if(target == SendTarget.Others)
			{
				// saved only changes the target for Others and All; Host ignores it.
				sendTarget = saved ? Target.OthersSaved : Target.Others;
			}
			else
			{
                sendTarget = saved ? Target.AllSaved : Target.All;
            }

            // GetBuffer exposes the whole backing array, which may be larger than what was
            // written. Only Position bytes are copied, so a 256-byte buffer holding 40 written
            // bytes produces a 40-byte message.
            int packetSize = (int)memoryStream.Position;

            byte[] savedMessage = new byte[packetSize];
            Array.Copy(memoryStream.GetBuffer(), savedMessage, packetSize);

            if(reliable)
			{
				this.tnObject.Send(212, sendTarget, (byte)0, savedMessage);
			}
			else
			{
				this.tnObject.SendQuickly(212, sendTarget, (byte)0, savedMessage);
			}
		}
	}

	public override void SendMessage(bool reliable, SendTarget target, object targetPlayer, byte type, params object[] parameters)
	{
        // Unlike TNObjectSendMessage, every target here receives the parameters array directly,
        // saved targets are never used, and Specific sends are always reliable.
        PreparePacket(type, parameters);

        if(target == SendTarget.Specific)
        {
        	tnObject.Send(212, (Player)targetPlayer, (byte)0, parameters);
        }
        else
        {
        	Target sendTarget = Target.All;

        	if(target == SendTarget.Host)
        	{
        		sendTarget = Target.Host;
        	}
        	else if(target == SendTarget.Others)
        	{
        		sendTarget = Target.Others;
        	}

        	if(reliable)
        	{
        		tnObject.Send(212, sendTarget, (byte)0, parameters);
        	}
        	else
        	{
        		tnObject.SendQuickly(212, sendTarget, (byte)0, parameters);
        	}
        }
    }

    [RFC(212)]
	[Skip]
    protected void TNetReceiveMessage(byte temp, byte[] message)
    {
        // Messages shorter than 9 bytes are ignored. Only messages whose last byte is 1 are
        // dispatched.
        if(message == null || message.Length < 9)
        {
            return;
        }

        int packetLength = message.Length;
        if(message[packetLength - 1] == 1)
        {
            // Reset stream position
            memoryStream.Position = 0;
            memoryStream.SetLength(0);

            // Write packet to memory stream
            binaryWriter.Write(message);

            // The function id is the four bytes just before the final flag byte. In a 20-byte
            // message, the id is read from bytes 15 to 18 and the flag is byte 19. The message
            // must be written into the stream first so the reader can seek to that position.
            memoryStream.Position = packetLength - 5;
            uint rfcId = binaryReader.ReadUInt32();

            // Reset stream position
            memoryStream.Position = 0;

            // Rewinding lets ReadArray read the parameters from the start of the message.
            RunObjectFunction(rfcId, binaryReader.ReadArray());
        }
    }

    public TNet.List<ServerList.Entry> GetLanServerList()
    {
    	return TNLobbyClient.knownServers.list;
    }

    public NetPlayer TNetPlayerToPlayer(Player player)
    {
    	NetPlayer netPlayer = null;
    	// Linear search by id over the first numPlayers entries. Returns null when no match
    	// exists, and callers pass that null on unchanged.
    	for(int i = 0; i < numPlayers; i++)
    	{
    		if((long)connectedPlayers[i].playerID == player.id)
    		{
    			netPlayer = connectedPlayers[i];
    			break;
    		}
    	}

    	return netPlayer;
    }

    public NetPlayer CreatePlayerFromTNetPlayer(Player player)
    {
    	NetPlayer netPlayer = new NetPlayer();
    	netPlayer.playerName = player.name;
    	netPlayer.playerID = (ulong)player.id;
    	netPlayer.implementationObject = player;
    	netPlayer.lastPingTime = Time.realtimeSinceStartup;
    	// The player is marked as host by comparing its id with the host of the last channel
    	// joined.
    	netPlayer.host = (player.id == TNManager.GetHost(TNManager.lastChannelID).id);
    	return netPlayer;
    }
	
	
	[SkipRename]
    public void OnNetworkConnect(bool success, string message)
    {
        if(success)
        {
            // UDP is started only if it is not already usable, and channel 0 is joined only after
            // a successful connect.
            if(!TNManager.canUseUDP)
            {
                TNManager.StartUDP(UDPPort);
            }
            Debug.Log("Connected to server");
            NetConnected = true;

            TNManager.JoinChannel(0, "", false, 4);
        }
        else
        {
            Debug.LogWarning("Failed to connect to server");
        }
    }

    [SkipRename]
    public void OnNetworkDisconnect()
    {
        Debug.Log("Disconnected from server");
        NetConnected = false;

        // Any disconnect, whether hosted or joined, sends the game back to the menu.
        GameManager.LoadMenu(true);
    }

    [SkipRename]
    public void OnNetworkLeaveChannel(int channelID)
    {
    	Debug.Log("OnNetworkLeaveChannel");
    }

    [SkipRename]
    public void SceneLoaded(Scene scene, LoadSceneMode sceneMode)
    {
    	Debug.Log("SceneLoaded " + scene.name);
    }

    [SkipRename]
    public void OnNetworkPlayerJoin(int channelID, Player player)
    {
    	Debug.Log("OnNetworkPlayerJoin: " + player.name);
    	NetPlayer netPlayer = CreatePlayerFromTNetPlayer(player);
    	NewPlayerJoined(netPlayer);
    }

    [SkipRename]
    public void OnNetworkPlayerLeave(int channelID, Player player)
    {
    	Debug.Log("OnNetworkPlayerLeave: " + player.name);
    	PlayerDisconnected(TNetPlayerToPlayer(player));
    }

    [SkipRename]
    void OnNetworkRenamePlayer(Player player, string previous)
    {
    	Debug.Log("OnNetworkPlayerRenamed " + player.name + " : " + player.id + "(" + previous + ")");
    	PlayerRenamed(TNetPlayerToPlayer(player), previous, player.name);
    }
}
