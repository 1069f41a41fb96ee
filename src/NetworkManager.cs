/*
 * Provides the base Unity component for multiplayer sessions. It holds static session state
 * (connection flags, valid and constant player ID lists, traffic counters, recent servers) and the
 * list of connected NetPlayer records, and declares virtual hooks that a transport subclass
 * overrides; most base versions only log "Not Implemented" and return defaults. Each frame, Update
 * rolls traffic statistics, sends a handshake once a second, drains packets queued by
 * ReceiveMessage through the netFunctions table, and then checks handshake timeouts. LateUpdate
 * clears the per-frame connection-change flag and flushes the outgoing batches at goal rates.
 * Object RFCs pack the object id, a level bit and the RFC id into one uint (PrepareTNObjectPacket
 * and DecodeUID).
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using UnityEngine;
using TNet;


/// <summary>
/// Awake fetches this TNObject, and the session, chat and ping RFCs are sent through it.
/// </summary>
[RequireComponent(typeof(TNObject))]
public class NetworkManager : MonoBehaviour 
{
	public const int MaxPlayers = 4;
	/// <summary>
	/// 200,000,000 ticks of 100 ns each is 20 seconds; this is the default threshold for
	/// IsRecentServerConnection.
	/// </summary>
	public const long RecentConnectionsTicksLength = 200000000L;

	protected const string JALVIRIOServerAddress = "www.lobby-server.example";
	protected const string JALVIRIOServerAddressFallback = "203.0.113.10";

	protected string multiplayerHostIP = LocalHost;

	// our own things
	public System.Collections.Generic.List<NetPlayer> connectedPlayers = new System.Collections.Generic.List<NetPlayer>(MaxPlayers);
	/// <summary>
	/// Pairs a server id with a tick timestamp, as an entry in RecentServerConnections.
	/// </summary>
	public class ServerConnection
	{
		public ulong serverId;
		/// <summary>
		/// The constructor always overwrites this initial value.
		/// </summary>
		public long connectedTime = -1000000;

		public ServerConnection(ulong serverId, long connectedTime)
		{
			this.serverId = serverId;
			this.connectedTime = connectedTime;
		}
	}
	/// <summary>
	/// Static, so it is shared by every instance and outlives scene changes; 10 is only the
	/// starting capacity.
	/// </summary>
	public static System.Collections.Generic.List<ServerConnection> RecentServerConnections = new System.Collections.Generic.List<ServerConnection>(10);

	public const string PrimaryJALVIRIOServerName = "SEGPTTRServer123Primary";
	public static string JALVIRIOServerIPAddress = JALVIRIOServerAddressFallback;
	public static bool DelayLevelSpecificRFCs = false;
	public static int TCPPort = 5127;
	public static int UDPPort = 5128;
	public static int LobbyPort = 5129;
	public static bool Host = false;
	public static bool FailedToFindMatchOnLastAttempt = false;
	public static ServerListCallback ServerListCompleteCallback = null;
	public ServerInfo PrimaryJALVIRIOServer = null;
	/// <summary>
	/// A player whose last handshake is older than this many milliseconds times out; while a
	/// loading screen exists the next constant is added, giving 45,000 ms.
	/// </summary>
	protected const int MaxHandshakeDelayMS = 15000;
	protected const int AdditionalLoadingScreenHandshakeDelayMS = 30000;

	/// <summary>
	/// Seconds of unscaled time between the handshakes that Update sends.
	/// </summary>
	protected const float HandshakeFrequency = 1.0f;
	protected float timeUntilNextHandshake = 0.0f;

	public static NetPlayer SelfPlayer = null;

	/// <summary>
	/// Handler table indexed by the message type byte, which is read from the last byte of each
	/// received packet; entries are filled by AddNetFunction.
	/// </summary>
	protected NetFunction[] netFunctions = new NetFunction[255];
	/// <summary>
	/// ReceiveMessage fills this queue and HandleStoredPackets drains it; both touch it only under
	/// a lock on the queue itself.
	/// </summary>
	protected Queue<ReceivedPacket> receivedPackets = new Queue<ReceivedPacket>(100);
	/// <summary>
	/// One queued incoming packet; messageLength counts the payload only, not the trailing type
	/// byte still held in message.
	/// </summary>
	public class ReceivedPacket
	{
		public byte type;
		public byte[] message;
		public int messageLength;
		public string fromIP;

		public ReceivedPacket(byte type, byte[] message, int messageLength, string fromIP)
		{
			this.type = type;
			this.message = message;
			this.messageLength = messageLength;
			this.fromIP = fromIP;
		}	
	}

	/// <summary>
	/// Awake sets this to 1–9999, since the integer Random.Range excludes its upper bound;
	/// SyncSessionInfo replaces it with the host's value.
	/// </summary>
	public static int SessionRandomSeed = -1;
	/// <summary>
	/// Removed players are zeroed in place rather than cut out, so the length is unchanged and zero
	/// means an empty slot.
	/// </summary>
	public static ulong[] ValidServerPlayerIDs = new ulong[0];
	/// <summary>
	/// Filled by SetupConstantPlayerIDArray; slot i belongs to the player whose constantIDListIndex
	/// is i, or holds 0 if unused.
	/// </summary>
	public static ulong[] ConstantPlayerIDs = new ulong[MaxPlayers];
	public static Vector3[] ConstantPlayerPositions = new Vector3[MaxPlayers];
	public static int OurPlayerListIndex = 0;
	public static byte[] ByteArrayForBlankPacket = new byte[1];

	/// <summary>
	/// Set to true during a frame by disconnects and handshakes and cleared in LateUpdate, so
	/// readers see it for the rest of that frame only.
	/// </summary>
	public static bool PlayerConnectionStateChange = false;
	public static bool AllPlayersConnected = false;
	/// <summary>
	/// Kept equal to connectedPlayers.Count by NewPlayerJoined and PlayerDisconnected; the lookup
	/// loops below stop at this count.
	/// </summary>
	public int numPlayers;

	private static ulong PlayerIDVal = 0;
	/// <summary>
	/// Reads as 1 whenever not connected, whatever value was stored.
	/// </summary>
	public static ulong PlayerID
	{
		get
		{
			if (IsSinglePlayer)
				return 1;
			else
				return PlayerIDVal;
		}
		set
		{
			PlayerIDVal = value;
		}
	}

	public static int PingFrequencyMS = 5000;
	/// <summary>
	/// Milliseconds since the DateTime epoch (UtcNow ticks divided by 10,000), refreshed in Update
	/// and around pings.
	/// </summary>
	protected static long CurrentMS = 0;
	protected static long LastPingMS = 0;
	public static int PingToHost = 0;

	protected static bool HasGotCompatList = false;
	public static System.Collections.Generic.List<string> CompatibleVersions = new System.Collections.Generic.List<string>(MaxPlayers);


	/// <summary>
	/// Toggles between 256 and 0; 256 is bit 8 of an RFC uid, which marks the level that a packet
	/// was sent for.
	/// </summary>
	public static uint CurrentLevelPacketID = 256;
	/// <summary>
	/// The RFC handlers below do nothing while this is null, so they rely on it being set to the
	/// sender before they run.
	/// </summary>
	public NetPlayer CurrentPacketSender;

	protected BinaryWriter binaryWriter;
	protected BinaryReader binaryReader;
	/// <summary>
	/// A single buffer shared by binaryWriter and binaryReader; PreparePacket,
	/// PrepareTNObjectPacket and HandleMessage each reset it, so its contents last only until the
	/// next of those calls.
	/// </summary>
	protected MemoryStream memoryStream = new MemoryStream(1024);
	protected TNObject tnObject;

	/// <summary>
	/// The base version logs an error and returns the address 0.0.0.0.
	/// </summary>
	public virtual System.Net.IPAddress ExternalIP
	{
		get
		{
			Debug.LogError("Not Implemented");
			return new System.Net.IPAddress(0);
		}
	}

	public static bool IsSinglePlayer
	{
		get
		{
			return !NetConnected;
		}
	}
	public static bool IsMultiplayer
	{
		get
		{
			return NetConnected;
		}
	}
	/// <summary>
	/// When not connected, this returns true without touching _Instance; when connected, it asks
	/// the instance.
	/// </summary>
	public static bool IsSinglePlayerOrHost
	{
		get
		{
			return (!NetConnected || _Instance.InternalIsMultiplayerAndHost);
		}
	}
	/// <summary>
	/// The Unity bool check on _Instance makes this false when no instance exists or it has been
	/// destroyed.
	/// </summary>
	public static bool IsMultiplayerAndHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsMultiplayerAndHost);
		}
	}
	public static bool IsMultiplayerAndNotHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsMultiplayerAndNotHost);
		}
	}
	public static bool IsHost
	{
		get
		{
			return (_Instance && _Instance.InternalIsHost);
		}
	}

	protected virtual bool InternalIsMultiplayerAndHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	protected virtual bool InternalIsMultiplayerAndNotHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	protected virtual bool InternalIsHost
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	public virtual bool IsConnected
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	public virtual bool IsTryingToConnect
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	public virtual bool IsJoiningChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}
	public virtual bool IsInChannel
	{
		get
		{
			Debug.LogError("Not Implemented");
			return false;
		}
	}

	public static bool NetConnected = false;

	protected static NetworkManager _Instance = null;
	/// <summary>
	/// Awake sets _Instance and OnDestroy clears it; if it is null, this falls back to a scene
	/// search.
	/// </summary>
	public static NetworkManager Instance
	{
		get
		{
			if (_Instance == null)
				_Instance = FindObjectOfType<NetworkManager>();

			return _Instance;
		}
	}

	/// <summary>
	/// Uses _Instance directly, so an instance must already have run Awake.
	/// </summary>
	public static string GetServerData(string key)
	{
		return _Instance.GetServerDataInternal(key);
	}
	protected virtual string GetServerDataInternal(string key)
	{
		Debug.LogError("Not Implemented");
		return null;
	}

	/// <summary>
	/// The order matters: the instance and TNObject are set, and the writer and reader are built
	/// over the shared stream, before Init runs, so subclass Init code can use them.
	/// </summary>
	protected virtual void Awake()
	{
		_Instance = this;
		tnObject = GetComponent<TNObject>();
		binaryWriter = new BinaryWriter(memoryStream);
		binaryReader = new BinaryReader(memoryStream);
		SessionRandomSeed = UnityEngine.Random.Range(1, 10000);
		// Makes the list non-empty, so IsVersionCompatible checks against this list rather than
		// the single-player fallback.
		CompatibleVersions.Add(PaintTheTownRed.RuntimeVersion);
		Init();
	}
	/// <summary>
	/// CleanUp runs while _Instance still refers to this object.
	/// </summary>
	protected void OnDestroy()
	{
		CleanUp();
		_Instance = null;
	}

    /// <summary>
    /// The current-second counters are added to by the sending and receiving code; Update moves
    /// them into the last-second and total fields.
    /// </summary>
    public static uint TrafficLogTotalSeconds = 0;
	public static ulong TrafficLogSentTotalBytes = 0;
	public static ulong TrafficLogReceiveTotalBytes = 0;
	public static float TrafficLogCurrentSecond = 0.0f;
	public static uint TrafficLogCurrentSecondBytesSent = 0;
	public static uint TrafficLogCurrentSecondBytesReceived = 0;
	public static uint TrafficLogLastSecondBytesSent = 0;
	public static uint TrafficLogLastSecondBytesReceived = 0;
	public static int CurrentServerMaxPlayers = 0;
	public static string CurrentServerLevelName = "";
	public static int CurrentServerLevelInfo = -1;
	public static ulong CurrentServerUGCLevelInfo = 0;

	// server has slightly more time to send reliable messages as it has more connections and therefore has a longer to longest time per player
	public static float GoalHostReliablePacketFrequency = 1.0f / 12.0f; // in seconds
	// server has slightly less time to send unreliable messages as they are not reliable and therefore they have a shorter timer
	public static float GoalHostUnreliablePacketFrequency = 1.0f / 20.0f; // in seconds
	// clients have more time to send reliable messages as they only have a single connection, netbalancer will adjust as needed
	public static float GoalClientReliablePacketFrequency = 1.0f / 15.0f; // in seconds
	// clients have lots of time to send unreliable messages as they only have a single connection, netbalancer will adjust as needed (they send most of their data reliably)
	public static float GoalClientUnreliablePacketFrequency = 1.0f / 30.0f; // in seconds

	/// <summary>
	/// Unscaled time of the last batch flush, compared with the goal frequencies in LateUpdate.
	/// </summary>
	public static float LastReliablePacketSendTime = 0.0f;
	public static float LastUnreliablePacketSendTime = 0.0f;

	/// <summary>
	/// Outgoing per-player buffers are allocated at this size plus 10 bytes, that is 1,010 bytes.
	/// </summary>
	public static int MaxPacketSize = 1000;
	/// <summary>
	/// Indexed by constantIDListIndex; a slot stays null until SetupConstantPlayerIDArray fills it
	/// for a present player.
	/// </summary>
	public static byte[][] PacketsToSendReliable = new byte[MaxPlayers][];
	public static byte[][] PacketsToSendUnreliable = new byte[MaxPlayers][];
	public static int[] PacketsToSendReliableLengths = new int[MaxPlayers];
	public static int[] PacketsToSendUnreliableLengths = new int[MaxPlayers];

	protected virtual void Update()
	{	
		// track incoming and outgoing traffic
		TrafficLogCurrentSecond += Time.unscaledDeltaTime;
		// The counter is reset to 0 rather than reduced by 1, so a rollover at 1.02 s drops the
		// extra 0.02 s; each rollover adds exactly one to TrafficLogTotalSeconds.
		if( TrafficLogCurrentSecond > 1.0f )
		{
			TrafficLogCurrentSecond = 0.0f;
			TrafficLogLastSecondBytesSent = TrafficLogCurrentSecondBytesSent;
			TrafficLogLastSecondBytesReceived = TrafficLogCurrentSecondBytesReceived;
			TrafficLogSentTotalBytes += TrafficLogCurrentSecondBytesSent;
			TrafficLogReceiveTotalBytes += TrafficLogCurrentSecondBytesReceived;
			TrafficLogCurrentSecondBytesSent = 0;
			TrafficLogCurrentSecondBytesReceived = 0;
			TrafficLogTotalSeconds++;
		}

		CurrentMS = DateTime.UtcNow.Ticks / 10000;

		// Handshake logic (keep sending mini packets back and forth to keep connection alive)
		timeUntilNextHandshake -= Time.unscaledDeltaTime;
		// Counts down in unscaled time, so handshakes keep their one-second rate even when
		// Time.timeScale is 0.
		if(timeUntilNextHandshake <= 0.0f )
		{
			timeUntilNextHandshake = HandshakeFrequency;
			Handshake();
		}

		// Packets are handled before the timeout check, so any handshake handled in this batch
		// refreshes lastHandshake before it is tested.
		HandleStoredPackets();

		CheckForHandshakeTimeouts();
	}
	
	protected virtual void LateUpdate() 
	{
		// Cleared after every Update has run, which ends the one-frame signal.
		PlayerConnectionStateChange = false;

		if (IsMultiplayer)
		{
			// Example: the host's reliable goal is 1/12 ≈ 0.083 s, so a gap of 0.09 s since the
			// last flush triggers ForceSendReliablePackets; a client waits only 1/15 ≈ 0.067 s.
			float sendGoal = IsHost ? GoalHostReliablePacketFrequency : GoalClientReliablePacketFrequency;
			if (Time.unscaledTime - LastReliablePacketSendTime > sendGoal)
			{
				LastReliablePacketSendTime = Time.unscaledTime;
				ForceSendReliablePackets();
			}

			sendGoal = IsHost ? GoalHostUnreliablePacketFrequency : GoalClientUnreliablePacketFrequency;
			if (Time.unscaledTime - LastUnreliablePacketSendTime > sendGoal)
			{
				LastUnreliablePacketSendTime = Time.unscaledTime;
				ForceSendUnreliablePackets();
			}
		}
	}

	protected static bool InitialisedNetFunctionsArray = false;
	/// <summary>
	/// The static flag makes the clearing loop run once per process, not once per instance; later
	/// calls only store the handler, replacing any earlier one for the same type.
	/// </summary>
	protected virtual void AddNetFunction(byte type, NetFunction function)
	{
		if (!InitialisedNetFunctionsArray)
		{
			InitialisedNetFunctionsArray = true;
			for (int i = 0; i < 255; i++)
			{
				netFunctions[i] = null;
			}
		}
		netFunctions[type] = function;
	}

	/// <summary>
	/// Only the host acts: it copies this server's level data into the current-server fields, sends
	/// seed, valid IDs and level data to the others as SyncSessionInfo, then calls SetServerData.
	/// </summary>
	public static void SendSessionInfo()
	{
		if( IsMultiplayerAndHost )
		{
			CurrentServerLevelName = ServerListManager.thisServer.levelName;
			CurrentServerLevelInfo = ServerListManager.thisServer.levelInfo;
			CurrentServerUGCLevelInfo = ServerListManager.thisServer.ugcLevelInfo;

			Instance.TNObjectSendMessage(	true, SendTarget.Others, false, null, Instance.tnObject, 
											PTTRNet.RFC_SyncSessionInfo, SessionRandomSeed, ValidServerPlayerIDs, 
											ServerListManager.thisServer.levelName, ServerListManager.thisServer.levelInfo, ServerListManager.thisServer.ugcLevelInfo);

			Instance.SetServerData();
		}
	}

	// implementations of these are expected to set UDP and TCP port before starting if they change from the default
	protected virtual void Init()
	{
		Debug.LogError("Not Implemented");
	}
	protected virtual void PreStartCheck()
	{
		Debug.LogError("Not Implemented");
	}
	protected virtual void CleanUp()
	{
		Debug.LogError("Not Implemented");
	}

	public virtual void SetLocalPlayerName(string playerName)
	{
		Debug.LogError("Not Implemented");
	}
	/// <summary>
	/// In the base class every one of these lifecycle hooks logs an error; serverVisibility takes
	/// one of the ServerVisibility constants below.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password = null, int levelInfo = 0, ulong ugcLevelInfo = 0)
	{
		Debug.LogError("Not Implemented");
	}
	/// <summary>
	/// The base version returns false, which means no join was started.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual bool JoinServer(ServerInfo serverInfo)
	{
		Debug.LogError("Not Implemented");
		return false;
	}
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual void Disconnect()
	{
		Debug.LogError("Not Implemented");
	}

	public virtual void SetGameToBeUnjoinable()
	{
		Debug.LogError("Not Implemented");
	}

	/// <summary>
	/// SendSessionInfo does something only on the host; there it sends the seed and valid IDs to
	/// the newly joined player along with the others.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual void NewPlayerJoined(NetPlayer player)
	{
		Debug.Log("NewPlayerJoined " + player.DebugInfoString);
		connectedPlayers.Add(player);
		numPlayers++;
		SendSessionInfo();
	}
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual void PlayerRenamed(NetPlayer player, string oldName, string newName)
	{
		player.playerName = newName;
	}
	/// <summary>
	/// It clears the player from targeting and from the scene's waiting list, and marks it
	/// Disconnected; numPlayers is decreased only when the player was actually in the list, which
	/// keeps it equal to the list's Count.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public virtual void PlayerDisconnected(NetPlayer player)
	{
		Debug.Log("PlayerDisconnected " + player.DebugInfoString);
		if( player != null )
		{
			PlayerConnectionStateChange = true;
			CharacterManager.RemovePlayerTarget(player.netPlayerModel);
			NetSceneManager.Instance.RemoveWaitingPlayer(player);
			player.state = NetPlayer.State.Disconnected;
			if (connectedPlayers.Contains(player))
			{
				connectedPlayers.Remove(player);
				numPlayers--;
			}

			if (player.netPlayerModel)
			{
				player.netPlayerModel.disconnected = true;
				// Unity's Destroy takes effect at the end of the frame, so the model still tests
				// as alive on the next line; the second call destroys the component itself.
				Destroy(player.netPlayerModel.gameObject);
				if (player.netPlayerModel)
					Destroy(player.netPlayerModel);
			}
			// Losing the host ends the session on this machine: it disconnects and loads the menu.
			if( player.host )
			{
				// our host just left so we'll need to disconnect
				Debug.Log("Host disconnected. Disconnecting and exiting to menu");
				Disconnect();
				GameManager.LoadMenu(true, false);
			}
		}
	}
	/// <summary>
	/// Empty by default; SendSessionInfo calls it after every session sync.
	/// </summary>
	public virtual void SetServerData()
	{

	}
	public virtual ServerInfo[] GetServerList()
	{
		Debug.LogError("Not Implemented");
		return null;
	}

	/// <summary>
	/// Receives the parameter array that binaryReader.ReadArray decoded from the packet payload.
	/// </summary>
	public delegate void NetFunction(object[] parameters);
	public enum MessageIDs : byte { DestroyKey, UnlockDoor } // first byte of the UGC state-change message (12), LevelEditorPlay
	/// <summary>
	/// Specific is used together with a targetPlayer argument; PingRequest passes the sender's
	/// implementationObject as that target.
	/// </summary>
	public enum SendTarget
	{
		Host,
		All,
		Others,
		Specific
	}

	public delegate void ServerListCallback(bool success, ServerInfo[] servers);

	/// <summary>
	/// Bit 7 of the byte mirrors the level bit: 0x05 becomes 0x85 while CurrentLevelPacketID is
	/// 256, and 0x85 becomes 0x05 while it is 0.
	/// </summary>
	public static byte InsertLevelPacketIDIntoUpperBit(byte data)
	{
		if (CurrentLevelPacketID == 0)
			data &= 127;
		else
			data |= 128;
		return data;
	}

	/// <summary>
	/// After a swap, packets stamped for the previous level carry the other bit, which
	/// PacketAllowedThisSceneID can then reject.
	/// </summary>
	public static void SwapCurrentLevelPacketID()
	{
		CurrentLevelPacketID = (uint)(CurrentLevelPacketID == 0 ? 256 : 0);
	}

	// Use this to prepare a message.
	// After this, you should call SendMessagePrepared(), EventManager.SendPlayerEventMessagePrepared(), or EventManager.SendWorldEventMessagePrepared()
	protected virtual void PreparePacket(byte type, object[] parameters)
	{
		// The stream is emptied first; the packet is then the parameters followed by one type
		// byte, which is the last byte that ReceiveMessage reads back.
		memoryStream.Seek(0, SeekOrigin.Begin);
		memoryStream.SetLength(0);
		binaryWriter.WriteArray(parameters);
		binaryWriter.Write(type);
	}
	protected virtual void PrepareTNObjectPacket(TNObject tnObject, byte rfc, object[] parameters, bool compress = false)
	{
		// Layout: the parameters, then a 4-byte uid, then a flag byte of 1, or 2 when compress is
		// set.
		memoryStream.Position = 0;
		memoryStream.SetLength(0);
		binaryWriter.WriteArray(parameters);
		// The fields do not overlap, so the additions act like OR. Example: uid 3, level 256 and
		// RFC 217 give 1536 + 256 + 217 = 2009. Only 23 bits of the object id survive the shift by
		// 9.
		uint uid = (tnObject.uid << 9) + CurrentLevelPacketID + rfc;
		binaryWriter.Write(uid);
		binaryWriter.Write( compress ? (byte)2 : (byte)1 );
	}

	/// <summary>
	/// Reverses the packing of PrepareTNObjectPacket: 2009 decodes to RFC 217, level 256 and object
	/// 3. levelID is 0 or 256, not 0 or 1.
	/// </summary>
	public static void DecodeUID(uint uid, out uint objID, out uint levelID, out byte rfcID)
	{
		rfcID = (byte)(uid & 255);
		levelID = uid & 256;
		objID = uid >> 9;
	}

	// All this stuff is empty and just programmed in so we can override it again in our programmed single player version of this function (PTTRNetServerOnly)
	public virtual void TNObjectSendMessage(bool reliable, SendTarget target, bool bufferTCP, object targetPlayer, TNObject tnObject, byte rfc, params object[] parameters)
	{
		
	}
	public virtual void SendMessage(bool reliable, SendTarget target, object targetPlayer, byte type, params object[] parameters)
	{
		
	}
	public virtual void SendBasicMessage(bool reliable, SendTarget target, object targetPlayer, byte type, byte[] data, byte tag = 0)
	{
		
	}
	public virtual void SendBasicMessage(bool reliable, SendTarget target, object targetPlayer, byte[] data, byte tag = 0)
	{
		
	}
	public virtual void SendBlankPacket(bool reliable, SendTarget target, object targetPlayer = null)
	{

	}
	/// <summary>
	/// Flush hooks that LateUpdate calls at the goal rates and SetupConstantPlayerIDArray calls
	/// before it replaces the buffers.
	/// </summary>
	public virtual void ForceSendReliablePackets() { }
	public virtual void ForceSendUnreliablePackets() { }

	/// <summary>
	/// The message must hold at least the type byte, because the last byte is read as the type; the
	/// array is queued whole, with its length reduced by one.
	/// </summary>
	public virtual void ReceiveMessage(byte[] message, string fromIP)
	{
		int messageLength = message.Length;
		byte type = message[messageLength - 1];
		lock (receivedPackets)
		{
			receivedPackets.Enqueue( new ReceivedPacket(type, message, messageLength - 1, fromIP) );
		}
	}

	/// <summary>
	/// Takes a snapshot under the lock and runs the handlers without holding it; it then dequeues
	/// exactly the snapshot count. Example: 3 queued and 2 arriving during handling means 3 are
	/// dequeued and 2 wait for next frame.
	/// </summary>
	protected virtual void HandleStoredPackets()
	{
		int numPackets = 0;
		ReceivedPacket[] localPackets;
		lock( receivedPackets )
		{
			numPackets = receivedPackets.Count;
			if (numPackets <= 0)
				return;
			localPackets = new ReceivedPacket[numPackets];
			localPackets = receivedPackets.ToArray();
		}

		for( int i = 0; i < numPackets; ++i )
		{
			HandleMessage(localPackets[i].type, localPackets[i].message, localPackets[i].messageLength, localPackets[i].fromIP);
		}

		lock (receivedPackets)
		{
			for (int i = 0; i < numPackets; ++i)
			{
				receivedPackets.Dequeue();
			}
		}
	}

	/// <summary>
	/// Types with no registered function are dropped silently. Otherwise the payload, without its
	/// type byte, is copied into the shared stream, rewound, and decoded by ReadArray before the
	/// call.
	/// </summary>
	protected virtual void HandleMessage(byte type, byte[] message, int messageLength, string fromIP)
	{
		if (netFunctions[type] != null)
		{
			memoryStream.Seek(0, SeekOrigin.Begin);
			memoryStream.SetLength(0);
			binaryWriter.Write(message, 0, messageLength);
			memoryStream.Seek(0, SeekOrigin.Begin);
			netFunctions[type](binaryReader.ReadArray());
		}
	}

	/// <summary>
	/// Returns false only when the RFC was held back by DelayLevelSpecificRFCs; a zero RFC id and
	/// packets from another level are rejected but still return true. RFC ids of 200 and above,
	/// such as ping 200, chat 202 and 203 and session 217, run even during the delay.
	/// </summary>
	public virtual bool RunObjectFunction(uint uid, params object[] parameters) 
	{
		bool shouldLog = true;
		uint objID, levelID; byte funcID;
		DecodeUID( uid , out objID, out levelID, out funcID );
		if( funcID == 0 ) 
		{
			Debug.LogError("RunObjectFunction -> funcID == 0");
			return shouldLog;
		}

		if( !PTTRNet.PacketAllowedThisSceneID(funcID, levelID ) )
		{
			Debug.Log("Ignoring RFC packet from previous level");
			return shouldLog;
		}

		if (DelayLevelSpecificRFCs && funcID < 200)
		{
			shouldLog = false; // this way, we can still delay 2d level packets.
		}
		else // dont do rfcs for rfcs if we dont want to execute this packet yet
		{
			TNObject.FindAndExecute(1, objID, funcID, parameters);
		}
		return shouldLog; 
	}
	/// <summary>
	/// Versions must match exactly; an empty or null list falls back to comparing with the running
	/// version.
	/// </summary>
	public virtual bool IsVersionCompatible(string version)
	{
		if( CompatibleVersions == null || CompatibleVersions.Count == 0 )
		{
			// for single player games, we never get the compatible versions list, they should just match
			// our version
			return version == PaintTheTownRed.RuntimeVersion;
		}
		for( int i = 0; i < CompatibleVersions.Count; ++i )
		{
			if( CompatibleVersions[i] == version )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Instantiate an object and creates if for anyone that connects in the future.
	/// </summary>

	[Beebyte.Obfuscator.SkipRenameAttribute]
	static public void CreateObject(string prefabName, Vector3 pos, Quaternion rot, bool persistent = false)
	{
		// Goes through NetObjectManager with the RCC id, so NetCreateObject runs on every client;
		// persistent is passed on as given.
		NetObjectManager.Instantiate(PTTRNet.RCC_NetCreateObject, prefabName, persistent, pos, rot);
	}

	/// <summary>
	/// This function will be triggered by all clients when a CreateObject call happens on the network.
	/// NOTE: Do not attempt to call TNManager.Create from within this function. The engine does this automatically.
	/// </summary>

	[TNet.RCC(42)]
	[Beebyte.Obfuscator.SkipAttribute]
	static protected GameObject NetCreateObject (GameObject prefab, Vector3 pos, Quaternion rot)
	{
		// Instantiate appends "(Clone)" to the name, so the prefab name is put back to keep names
		// the same across clients.
		GameObject go = Instantiate(prefab);
		go.name = prefab.name;

		var objectTransform = go.transform;
		objectTransform.position = pos;
		objectTransform.rotation = rot;

		return go;
	}

	/// <summary>
	/// Linear search over the first numPlayers entries; the first match wins and null means not
	/// found.
	/// </summary>
	public NetPlayer GetNetPlayer(ulong playerID)
	{
		NetPlayer p = null;
		for (int i = 0; i < numPlayers; ++i)
		{
			if (connectedPlayers[i].playerID == playerID)
			{
				p = connectedPlayers[i];
				break;
			}
		}
		return p;
	}
	/// <summary>
	/// index is -1 when no player matches.
	/// </summary>
	public NetPlayer GetNetPlayer(ulong playerID, out int index)
	{
		NetPlayer p = null;
		index = -1;
		for (int i = 0; i < numPlayers; ++i)
		{
			if (connectedPlayers[i].playerID == playerID)
			{
				p = connectedPlayers[i];
				index = i;
				break;
			}
		}
		return p;
	}
	/// <summary>
	/// The integer Random.Range excludes its upper bound, giving 0 to numPlayers-1, so at least one
	/// player must exist; in single player it only logs, then still indexes the list.
	/// </summary>
	public NetPlayer GetRandomPlayer()
	{
		if (IsSinglePlayer)
		{
			Debug.LogError("GetRandomPlayer shouldnt be called in single player!");
		}
		return connectedPlayers[UnityEngine.Random.Range(0, numPlayers)];
	}
	/// <summary>
	/// In single player the result is 1 or 0, depending on whether the local player is alive;
	/// otherwise it counts non-self players that are not dead.
	/// </summary>
	public int GetNumOtherLivingPlayers()
	{
		if (IsSinglePlayer)
		{
			Debug.LogError("GetRandomPlayer shouldnt be called in single player!");
			return GameManager.IsDead ? 0 : 1;
		}
		int numPlayers = 0;
		int startIndex = UnityEngine.Random.Range(0, this.numPlayers);
		for(int i = 0; i < this.numPlayers; ++i)
		{
			NetPlayer p = connectedPlayers[(i + startIndex) % this.numPlayers];
			if (p.self || p.IsDead())
				continue;
			numPlayers++;
		}
		return numPlayers;
	}
	/// <summary>
	/// Starts at a random slot and wraps around, so a start of 2 with 3 players visits 2, 0, 1. A
	/// remote player with no model counts as living. Returns null when nobody qualifies or the list
	/// is empty.
	/// </summary>
	public NetPlayer GetRandomLivingPlayer()
	{
		if (IsSinglePlayer)
		{
			Debug.LogError("GetRandomPlayer shouldnt be called in single player!");
		}
		int startIndex = UnityEngine.Random.Range(0, numPlayers);
		for (int i = 0; i < numPlayers; ++i)
		{
			NetPlayer p = connectedPlayers[(i + startIndex) % numPlayers];
			if (p.self)
			{
				if (!EntityManager.MainPlayer.IsDead())
					return p;
			}
			else if(p.netPlayerModel == null || !p.netPlayerModel.IsDead())
				return p;
		}
		return null;
	}
	/// <summary>
	/// Squared distances avoid square roots; the strict comparison keeps the earlier player on a
	/// tie. Remote players count only with an active model, and the local player is measured
	/// through EntityManager.MainPlayer.
	/// </summary>
	public NetPlayer GetLivingPlayerClosestToPoint(Vector3 position)
	{
		float closestSqrDistance = Mathf.Infinity;
		NetPlayer closestPlayer = null;
		for (int i = 0; i < numPlayers; ++i)
		{
			NetPlayer p = connectedPlayers[i]; 
			if (p == null)
				continue;
			if (p.self)
			{
				if (EntityManager.MainPlayer == null || EntityManager.MainPlayer.IsDead())
					continue;

				float distSqr = PrideTor.DistanceSqr(position, EntityManager.MainPlayer.GetTargetPosition());
				if( closestSqrDistance > distSqr )
				{
					closestPlayer = p;
					closestSqrDistance = distSqr;
				}
			}
			else if( p.netPlayerModel != null && p.netPlayerModel.IsActive() )
			{
				float distSqr = PrideTor.DistanceSqr(position, p.netPlayerModel.GetTargetPosition());
				if( closestSqrDistance > distSqr )
				{
					closestPlayer = p;
					closestSqrDistance = distSqr;
				}
			}
		}
		return closestPlayer;
	}
	/// <summary>
	/// Like GetLivingPlayerClosestToPoint, but it also skips dead players and players in a shop,
	/// both local and remote.
	/// </summary>
	public NetPlayer GetLivingNonShopPlayerClosestToPoint(Vector3 position)
	{
		float closestSqrDistance = Mathf.Infinity;
		NetPlayer closestPlayer = null;
		for (int i = 0; i < numPlayers; ++i)
		{
			NetPlayer p = connectedPlayers[i]; 
			if (p == null)
				continue;
			if (p.self)
			{
				if (EntityManager.MainPlayer.IsDead() || EntityManager.MainPlayer.IsInShop())
					continue;

				float distSqr = PrideTor.DistanceSqr(position, EntityManager.MainPlayer.GetTargetPosition());
				if( closestSqrDistance > distSqr )
				{
					closestPlayer = p;
					closestSqrDistance = distSqr;
				}
			}
			else if( p.netPlayerModel != null && p.netPlayerModel.IsActive() && !p.netPlayerModel.IsDead() && !p.netPlayerModel.IsInShop() )
			{
				float distSqr = PrideTor.DistanceSqr(position, p.netPlayerModel.GetTargetPosition());
				if( closestSqrDistance > distSqr )
				{
					closestPlayer = p;
					closestSqrDistance = distSqr;
				}
			}
		}
		return closestPlayer;
	}

	/// <summary>
	/// Decrementing i after RemoveAt re-checks the element that moved into slot i, so no entry is
	/// skipped.
	/// </summary>
	public static void RemoveRecentServerConnections(long minTicks)
	{
		for (int i = 0; i < RecentServerConnections.Count; ++i)
		{
			if (RecentServerConnections[i].connectedTime < minTicks)
			{
				RecentServerConnections.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Returns null for an empty list; with equal times the first entry is kept.
	/// </summary>
	public static ServerConnection GetOldestRecentServerConnection()
	{
		ServerConnection oldest = null;
		long oldestTime = long.MaxValue;
		for (int i = 0; i < RecentServerConnections.Count; ++i)
		{
			if (RecentServerConnections[i].connectedTime < oldestTime)
			{
				oldestTime = RecentServerConnections[i].connectedTime;
				oldest = RecentServerConnections[i];
			}
		}
		return oldest;
	}

	/// <summary>
	/// An existing id only has its time updated; a new id is appended, and the list has no size
	/// limit.
	/// </summary>
	public static void AddRecentServerConnection(ulong serverId, long ticks)
	{
		bool found = false;
		for (int i = 0; i < RecentServerConnections.Count; ++i)
		{
			if (RecentServerConnections[i].serverId == serverId)
			{
				RecentServerConnections[i].connectedTime = ticks;
				found = true;
			}
		}
		if (!found)
		{
			RecentServerConnections.Add(new ServerConnection(serverId, ticks));
		}
	}

	/// <summary>
	/// True when an entry for serverId has a connectedTime of at least withinTicks.
	/// </summary>
	public static bool IsRecentServerConnection(ulong serverId, long withinTicks = RecentConnectionsTicksLength)
	{
		bool isRecent = false;
		for (int i = 0; i < RecentServerConnections.Count; ++i)
		{
			if (RecentServerConnections[i].serverId == serverId && RecentServerConnections[i].connectedTime >= withinTicks)
			{
				isRecent = true;
				break;
			}
		}
		return isRecent;
	}

	/// <summary>
	/// Per-connection record built by the transport subclass and stored in connectedPlayers.
	/// </summary>
	public class NetPlayer
	{
		public ulong playerID;
		public NetPlayer.State state;
		public float lastPingTime;
		public string ipAddress;
		public bool host;
		public string playerName = "";
		/// <summary>
		/// The transport's own handle for this player, passed as targetPlayer for Specific sends.
		/// </summary>
		public object implementationObject;
		public NetPlayerModel netPlayerModel;
		public bool self;
		public int ping;
		/// <summary>
		/// Milliseconds from GetCurrentTicksAsMS, refreshed by HandshakeRequest and
		/// MakeAllHandshakesCurrent.
		/// </summary>
		public long lastHandshake;
		public bool timedOut;
		public float health = 1.0f;
		/// <summary>
		/// Set by SetupConstantPlayerIDArray; it indexes ConstantPlayerIDs and the per-player
		/// packet buffers.
		/// </summary>
		public int constantIDListIndex;
		public uint lastReceivedEnemyMovePacket;
		public ulong beneathItems;
		public PTTRPlayer.PlayerClass playerClass;

		/// <summary>
		/// Compares with the static PlayerID, which reads as 1 in single player.
		/// </summary>
		public IEnemyTarget GetEnemyTarget()
		{
			if (playerID == NetworkManager.PlayerID)
			{
				return CharacterManager.player;
			}
			return netPlayerModel;
		}

		public string DebugInfoString
		{
			get
			{
				return string.Format("{0}-{1}-{2}", playerName, playerID, ipAddress);
			}
		}

		/// <summary>
		/// For remote players this relies on netPlayerModel being non-null.
		/// </summary>
		public bool IsDead()
		{
			if (self)
				return EntityManager.MainPlayer.IsDead();
			return netPlayerModel.IsDead();
		}

		/// <summary>
		/// Bit test on a 64-bit mask: item 3 with mask 0b1000 gives (8 &gt;&gt; 3) &amp; 1 = 1,
		/// which is true. C# masks ulong shift counts to 0–63.
		/// </summary>
		public bool HasItem( Beneath.Item item )
		{
			int itemIndex = (int)item;
			return ( (beneathItems >> itemIndex) & 0x01 ) == 1;
		}

		public enum State
		{
			Unknown,
			Connecting,
			Connected,
			Disconnected,
			Disconnecting
		}
	}
	public const byte ServerVisibilityPublic = 0;
	public const byte ServerVisibilityFriends = 1;
	public const byte ServerVisibilityPrivate = 2;

	protected const string LocalHost = "127.0.0.1";

	protected bool connectToMultiplayerServer;

	/// <summary>
	/// Receives what SendSessionInfo sends, with the same parameter order, and overwrites the
	/// static session fields.
	/// </summary>
	[TNet.RFC(217)]
	[Beebyte.Obfuscator.SkipAttribute]
	protected void SyncSessionInfo(int seed, ulong[] validPlayers, string serverLevel, int serverLevelInfo, ulong serverUGCLevelInfo )
	{
		SessionRandomSeed = seed;
		ValidServerPlayerIDs = validPlayers;
		CurrentServerLevelName = serverLevel;
		CurrentServerLevelInfo = serverLevelInfo;
		CurrentServerUGCLevelInfo = serverUGCLevelInfo;
	}

	/// <summary>
	/// Zero is never valid, because zero marks a removed slot in ValidServerPlayerIDs.
	/// </summary>
	public static bool IsPlayerIDValid(ulong playerID)
	{
		bool foundID = false;
		if (playerID != 0)
		{
			int validIDArrayLength = ValidServerPlayerIDs.Length;
			for( int i = 0; i < validIDArrayLength; ++i )
			{
				if( ValidServerPlayerIDs[i] == playerID )
				{
					foundID = true;
					break;
				}
			}
		}
		return foundID;
	}

	/// <summary>
	/// Zeroes only the first matching slot and leaves the array length unchanged.
	/// </summary>
	public static void RemoveValidPlayer(ulong playerID)
	{
		int validIDArrayLength = ValidServerPlayerIDs.Length;
		for (int i = 0; i < validIDArrayLength; ++i)
		{
			if (ValidServerPlayerIDs[i] == playerID)
			{
				ValidServerPlayerIDs[i] = 0;
				return;
			}
		}
	}

	public static void SetupConstantPlayerIDArray()
	{
		// Flushes first, so data in the current buffers is sent before those slots get new arrays.
		Instance.ForceSendReliablePackets();
		// All MaxPlayers slots are written, with 0 for a missing or null player; slots without a
		// player keep their previous buffer arrays.
		for (int i = 0; i < MaxPlayers; ++i)
		{
			if( i < Instance.connectedPlayers.Count )
			{
				NetPlayer player = Instance.connectedPlayers[i];
				if( player != null )
				{
					ConstantPlayerIDs[i] = player.playerID;
					player.constantIDListIndex = i;
					PacketsToSendReliable[i] = new byte[MaxPacketSize + 10];
					PacketsToSendUnreliable[i] = new byte[MaxPacketSize + 10];
				}
				else
				{
					ConstantPlayerIDs[i] = 0;
				}
			}
			else
			{
				ConstantPlayerIDs[i] = 0;
			}
		}
	}

	/// <summary>
	/// Sent reliably to the others as an RFC on this object; the sender does not receive its own
	/// message.
	/// </summary>
	public static void SendChatMessage(string message)
	{
		Instance.TNObjectSendMessage(true, SendTarget.Others, false, null, Instance.tnObject, PTTRNet.RFC_Chat, message);
	}
	public static void SendChatNotification(string message, Color32 colour)
	{
		Instance.TNObjectSendMessage(true, SendTarget.Others, false, null, Instance.tnObject, PTTRNet.RFC_ChatNotification, message, colour.r, colour.g, colour.b);
	}

	/// <summary>
	/// Chat is shown under the sender's name, so it is dropped when the sender is unknown.
	/// </summary>
	[TNet.RFC(202)]
	protected void ChatReceived(string message)
	{
		if (CurrentPacketSender != null)
		{
			NetChat.AddChatMessage(CurrentPacketSender.playerName, message);
		}
	}
	/// <summary>
	/// The colour arrives as separate bytes and is rebuilt fully opaque.
	/// </summary>
	[TNet.RFC(203)]
	protected void ChatReceived(string message, byte R, byte G, byte B)
	{
		if (CurrentPacketSender != null)
		{
			NetChat.AddChatNotification(message, new Color32(R,G,B,255));
		}
	}

	// PINGS
	public static void SendPings()
	{
		// One shared LastPingMS is kept, so every reply is measured from the most recent SendPings
		// call.
		CurrentMS = DateTime.UtcNow.Ticks / 10000;
		LastPingMS = CurrentMS;
		Instance.TNObjectSendMessage(false, SendTarget.Others, false, null, Instance.tnObject, PTTRNet.RFC_Ping, (byte)0);
	}

	/// <summary>
	/// Request 0 is a ping, answered with 1 to its sender only; any other value is a reply.
	/// Example: LastPingMS 1000 and a reply at 1045 give a ping of 45 ms, which is also stored as
	/// PingToHost when the sender is the host.
	/// </summary>
	[TNet.RFC(200)]
	[Beebyte.Obfuscator.SkipAttribute]
	protected void PingRequest(byte request)
	{
		if (CurrentPacketSender != null && Instance != null)
		{
			if( request == 0 )
			{
				if(CurrentPacketSender.implementationObject != null)
					Instance.TNObjectSendMessage(false, SendTarget.Specific, false, CurrentPacketSender.implementationObject, Instance.tnObject, PTTRNet.RFC_Ping, (byte)1);
			}
			else
			{
				CurrentMS = DateTime.UtcNow.Ticks / 10000;
				CurrentPacketSender.ping = (int)(CurrentMS - LastPingMS);
				if( CurrentPacketSender.host )
				{
					PingToHost = CurrentPacketSender.ping;
				}
			}
		}
	}

	// HANDSHAKES
	public static void Handshake()
	{
		// Sent unreliably to the others; Update calls this once per HandshakeFrequency.
		Instance.SendBasicMessage(false, SendTarget.Others, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeHandshake), PTTRNet.MessageTypeHandshake);
	}

	/// <summary>
	/// The first handshake from a player not yet Connected promotes it, flags the change and
	/// recomputes AllPlayersConnected; every handshake refreshes the timestamp.
	/// </summary>
	public void HandshakeRequest(byte request)
	{
		if (CurrentPacketSender != null)
		{
			if( CurrentPacketSender.state != NetPlayer.State.Connected )
			{
				CurrentPacketSender.state = NetPlayer.State.Connected;
				PlayerConnectionStateChange = true;
				CheckForAllPlayersConnected();
			}

			CurrentPacketSender.lastHandshake = GetCurrentTicksAsMS();
		}
	}

	/// <summary>
	/// Stamps every player with the current time, so timeouts are measured from this call onward.
	/// </summary>
	public static void MakeAllHandshakesCurrent()
	{
		for (int i = 0; i < Instance.numPlayers; ++i)
		{
			NetPlayer p = Instance.connectedPlayers[i];
			if (p == null)
				continue;
			p.lastHandshake = GetCurrentTicksAsMS();
		}
	}

	protected void CheckForHandshakeTimeouts()
	{
		// Example: at now = 100,000 ms the cutoff is 85,000, so a player last heard at 84,000
		// times out; with a loading screen the cutoff drops to 55,000 and that player is kept.
		long handShakeTimeMilliseconds = GetCurrentTicksAsMS() - MaxHandshakeDelayMS;
		if (LoadingScreen.Instance)
		{
			handShakeTimeMilliseconds -= AdditionalLoadingScreenHandshakeDelayMS;
		}

		for (int i = 0; i < numPlayers; ++i)
		{
			NetPlayer p = connectedPlayers[i];
			if (!p.self && p.lastHandshake < handShakeTimeMilliseconds)
			{
                Debug.Log(p.playerName + " timed out");
				// The host removes the player's ID and disconnects it, then updates its own
				// session fields through SyncSessionInfo. A client marks the player timedOut; when
				// that player is the host, PlayerDisconnected also returns to the menu.
				if( IsMultiplayerAndHost )
				{
					RemoveValidPlayer(p.playerID);
					PlayerDisconnected(p);
					// send an update lobby message if we're the host
					SyncSessionInfo(SessionRandomSeed, ValidServerPlayerIDs, ServerListManager.thisServer.levelName, ServerListManager.thisServer.levelInfo, ServerListManager.thisServer.ugcLevelInfo);
				}
				else
				{
					p.timedOut = true;
					if (p.host)
					{
						// our host disappeared so we'll need to disconnect
						PlayerDisconnected(p);
					}
					else
					{
						PlayerDisconnected(p);
					}
				}
			}
		}
	}

	/// <summary>
	/// True when every non-self player is Connected, which includes the case of no players at all.
	/// </summary>
	public static void CheckForAllPlayersConnected()
	{
		AllPlayersConnected = true;
		for (int i = 0; i < Instance.numPlayers; ++i)
		{
			NetPlayer p = Instance.connectedPlayers[i];
			if (!p.self && p.state != NetPlayer.State.Connected)
			{ 
				AllPlayersConnected = false;
				break;
			}
		}
	}

	/// <summary>
	/// Milliseconds since the DateTime epoch, the unit used by lastHandshake and the handshake
	/// delays.
	/// </summary>
	public static long GetCurrentTicksAsMS()
	{
		return DateTime.UtcNow.Ticks / 10000;
	}

	/// <summary>
	/// Leaves OurPlayerListIndex unchanged if no self player is found.
	/// </summary>
	public static void SetOurPlayerListIndex()
	{
		for (int i = 0; i < Instance.numPlayers; ++i)
		{
			NetPlayer p = Instance.connectedPlayers[i];
			if (p != null && p.self)
			{
				OurPlayerListIndex = i;
				break;
			}
		}
	}
}
