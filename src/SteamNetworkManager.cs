/*
 * Connects players through Steam lobbies and Steam peer-to-peer packets. Hosting and joining go
 * through Steam matchmaking. When a lobby is entered, SuccessfulLobbyEnter fills the player list,
 * sends the handshake and starts a background thread. That thread reads P2P packets, splits
 * batched payloads and queues them under a lock, and Update drains the queue on the main thread
 * through ProcessPackets, where ProcessPacket dispatches on the message type in each payload's
 * last byte. Outgoing messages are routed by SendTarget, small ones are batched per player into
 * length-prefixed buffers that the force-send methods flush, and Disconnect resets the static
 * connection state shared by all the callbacks.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class SteamNetworkManager : NetworkManager
{
    /// <summary>
    /// Session request, session failure and socket status handlers, all created in Init; only the
    /// session request handler changes any state, the other two just log what Steam reports.
    /// </summary>
    protected Callback<P2PSessionRequest_t> m_P2PSessionRequest;
    protected Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFail;
    protected Callback<SocketStatusCallback_t> m_SocketStatusCallback_t;
    /// <summary>
    /// Lobby callbacks are static, so each call to Init replaces the references held here with
    /// handlers bound to the newest instance's methods.
    /// </summary>
    protected static Callback<LobbyInvite_t> m_LobbyInvite;
    protected static Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
    protected static Callback<LobbyEnter_t> m_LobbyEnter;
    protected static Callback<LobbyDataUpdate_t> m_LobbyDataUpdate;
    protected static Callback<LobbyChatUpdate_t> m_LobbyChatUpdate;
    protected static Callback<LobbyChatMsg_t> m_LobbyChatMsg;
    protected static Callback<LobbyGameCreated_t> m_LobbyGameCreated;
    protected static Callback<LobbyKicked_t> m_LobbyKicked;

    /// <summary>
    /// Call results tie one specific SteamAPICall_t to a handler: JoinLobby sets
    /// OnLobbyEnterCallResult and RequestLobbyList sets OnLobbyMatchListCallResult, so those
    /// handlers get the outcome of that exact request together with an I/O failure flag.
    /// </summary>
    private static CallResult<LobbyEnter_t> OnLobbyEnterCallResult;
    private static CallResult<LobbyMatchList_t> OnLobbyMatchListCallResult;
    private static CallResult<LobbyCreated_t> OnLobbyCreatedCallResult;

    /// <summary>
    /// Lobby metadata keys, written by the host in SuccessfulLobbyEnter and SetServerData and read
    /// back in OnLobbyDataUpdate to fill server list entries; the joinable key also doubles as the
    /// search filter in FindLobbies and FindAndJoinClosestLobby and is checked by JoinLobby.
    /// </summary>
    public const string ServerDataKeyServerName = "serverName";
    private const string ServerDataKeyLevelName = "levelName";
    public const string ServerDataKeyLevelInfo = "levelInfo";
    private const string ServerDataKeyUGCLevelInfo = "ugcLevelInfo";
    private const string ServerDataKeyVersion = "version";
    private const string ServerDataKeyJoinable = "joinable";
    private const string PTTRAppID = "YOUR_STEAM_APP_ID";

    /// <summary>
    /// Message type answered in ProcessPacket by calling HandshakeRequest; it is compared against
    /// the packet ID with its top bit masked off, so it has to stay below 128 to ever match.
    /// </summary>
    private const int HandshakeRequestID = 50;
    /// <summary>
    /// Size of the shared byteBigPacket scratch buffer; an unbatched payload of up to 8191 bytes
    /// fits in it together with the one-byte 255 marker, while larger payloads get a freshly
    /// allocated array in SendSteamPacket.
    /// </summary>
    private const int ByteBigPacketLength = 8192;

    private float realtimeSinceStartup;
    /// <summary>
    /// Background reader started by SuccessfulLobbyEnter; Disconnect aborts it and clears this
    /// reference.
    /// </summary>
    private Thread packetReceiveThread;

    public static CSteamID NullID = CSteamID.Nil;
    /// <summary>
    /// Lobby ID parsed from a +connect_lobby command line argument in Init; it stays Nil when the
    /// game was not launched with that argument.
    /// </summary>
    public static CSteamID CommandLineLobbyId = CSteamID.Nil;
    /// <summary>
    /// Set in PostSteamConnectionInit once Steam is logged on; invite game IDs, friends' game info
    /// and lobby entry are compared against it, so before that point those comparisons use its
    /// default value.
    /// </summary>
    private CGameID m_GameID;

    /// <summary>
    /// Connection state shared by every instance and by the receive thread: SteamGameConnected is
    /// set in SuccessfulLobbyEnter, cleared by Disconnect, CleanUp or a failed lobby entry, and
    /// polled by the receive thread to know when to stop.
    /// </summary>
    private static bool SteamGameConnected = false;
    private static bool SteamGameJoining = false;
    /// <summary>
    /// When true, OnLobbyMatchList joins the first suitable lobby instead of building a server
    /// list; every match list result resets it to false at the end.
    /// </summary>
    private static bool SteamGameJoinClosest = false;
    private static bool SteamIsHost = false;
    /// <summary>
    /// Set by HostGame so that SuccessfulLobbyEnter treats the entered lobby as our own and
    /// publishes the server data; cleared after any successful lobby entry and by Disconnect.
    /// </summary>
    private static bool CreatingServer = false;
    /// <summary>
    /// Keeps a second match list result from starting another ProcessServerListForCallback wait
    /// while one is already running.
    /// </summary>
    private static bool ProcessingServerList = false;

    /// <summary>
    /// Server list entries built by OnLobbyMatchList, filled in by OnLobbyDataUpdate as each
    /// lobby's data arrives, and polled by ProcessServerListForCallback until names appear.
    /// </summary>
    private static ServerInfo[] CurrentServerInfos = new ServerInfo[0];

    private static CSteamID CurrentLobbyID = CSteamID.Nil;
    /// <summary>
    /// Steam ID that host-bound messages are sent to; set when the lobby owner's player record is
    /// created or when we host ourselves, and reset to Nil by Disconnect.
    /// </summary>
    public static CSteamID GameHostSteamID = CSteamID.Nil;

    /// <summary>
    /// Connection generation counter: the receive thread captures it when it starts and exits once
    /// it changes, so incrementing it in Disconnect and SuccessfulLobbyEnter ends any reader left
    /// over from an earlier game.
    /// </summary>
    private static int numGamesConnectedTo = 0;

    /// <summary>
    /// Ticks at the start of the receive thread's latest loop, written from the background thread.
    /// </summary>
    private static long PacketReceiveThreadLastLoopTick = 0;

    /// <summary>
    /// Every lobby ID reported by either lobby enter handler is added here, so LeaveLobby can also
    /// leave lobbies that were entered but never became the current one.
    /// </summary>
    private static List<ulong> LobbiesConnectedTo = new List<ulong>(10);

    private static int LobbyEnterCheckOffset = 33;
    private static int LobbyEnterCheckTotal = 70;



    /// <summary>
    /// True whenever a current lobby ID is set, which is already the case before the handshake with
    /// other players completes.
    /// </summary>
    public static bool IsInLobby
    {
        get { return CurrentLobbyID != NullID; }
    }
    protected override bool InternalIsMultiplayerAndHost
    {
        get { return SteamGameConnected && SteamIsHost; }
    }
    protected override bool InternalIsMultiplayerAndNotHost
    {
        get { return SteamGameConnected && !SteamIsHost; }
    }

    protected override bool InternalIsHost
    {
        get { return SteamIsHost; }
    }
    public override bool IsConnected
    {
        get { return SteamGameConnected; }
    }
    /// <summary>
    /// True between a host or join request and the lobby entry completing; both flags are static,
    /// so the answer is the same for every instance.
    /// </summary>
    public override bool IsTryingToConnect
    {
        get { return !SteamGameConnected && SteamGameJoining; }
    }
    public override bool IsJoiningChannel
    {
        get { return SteamGameJoining; }
    }
    public override bool IsInChannel
    {
        get { return IsConnected; }
    }

    /// <summary>
    /// Returns the current lobby's metadata value for key, or null when Steam isn't initialised or
    /// no game is connected.
    /// </summary>
    protected override string GetServerDataInternal(string key)
    {
        string data = null;

        if (SteamManager.Initialized && IsConnected)
        {
            data = GetLobbyData(key);
        }

        return data;
    }

    /// <summary>
    /// Registers the remotely callable types, binds every Steam callback and call result to this
    /// instance's handlers, reads a lobby ID from the command line and then starts a coroutine that
    /// waits for Steam logon before reading the app ID.
    /// </summary>
    protected override void Init()
    {
        NetObjectManager.AddRCCs(typeof(NetObjectManager));
        NetObjectManager.AddRCCs(typeof(EntityManager));
        NetObjectManager.AddRCCs(typeof(NetworkManager));

        m_P2PSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
        m_P2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);
        m_SocketStatusCallback_t = Callback<SocketStatusCallback_t>.Create(OnSocketStatusCallback);

        m_LobbyInvite = Callback<LobbyInvite_t>.Create(OnLobbyInvite);
        m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        m_LobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        m_LobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
        m_LobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        m_LobbyChatMsg = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMsg);
        m_LobbyGameCreated = Callback<LobbyGameCreated_t>.Create(OnLobbyGameCreated);
        m_LobbyKicked = Callback<LobbyKicked_t>.Create(OnLobbyKicked);

        // Call results pass an extra I/O failure flag, which is why OnLobbyEnter has a second
        // overload taking bIOFailure alongside the plain callback form.
        OnLobbyEnterCallResult = CallResult<LobbyEnter_t>.Create(OnLobbyEnter);
        OnLobbyMatchListCallResult = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
        OnLobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);

        // Commandline join lobby.
        string connectValue = null;
        // Scans for +connect_lobby followed by a value; the i + 1 bound stops a trailing flag from
        // reading past the array. Example: arguments {exe, +connect_lobby, 123} give connectValue
        // "123" and the loop stops there.
        var args = Environment.GetCommandLineArgs();
        int numArgs = args.Length;
        for (int i = 0; i < numArgs; i++)
        {
            if (args[i] == "+connect_lobby" && i + 1 < numArgs)
            {
                connectValue = args[i + 1];
                break;
            }
        }

        if (!string.IsNullOrEmpty(connectValue))
        {
            // Convert.ToUInt64 throws FormatException on a non-numeric value and OverflowException
            // on one beyond the ulong range, and either exception ends Init here before the
            // coroutine is started.
            CommandLineLobbyId = new CSteamID(Convert.ToUInt64(connectValue));
            Debug.Log("Launched from Steam Invite. Will attempt to auto join game or party.");
        }

        StartCoroutine(PostSteamConnectionInit());
    }

    /// <summary>
    /// Polls once per frame until Steam is initialised and the user is logged on, then reads the
    /// app ID into m_GameID; for one particular app ID it sets a player flag and destroys this
    /// component instead of storing it.
    /// </summary>
    private IEnumerator PostSteamConnectionInit() 
    {
        while (!SteamManager.Initialized || !SteamUser.BLoggedOn()) 
        {
            yield return null;
        }

        AppId_t appid = SteamUtils.GetAppID();
        Debug.Log("AppID: " + appid);

        if (appid.m_AppId == 480)
        {
            PTTRPlayer.SlowBo = true;
            Destroy(this);
            yield break;
        }

        m_GameID = new CGameID(appid);
    }
    protected override void PreStartCheck()
    {
    }
    /// <summary>
    /// Leaves the current lobby, disconnecting first if a game is running, then forces the
    /// connection flags off and disposes the shared stream, reader and writer that RFC packets are
    /// built and parsed with.
    /// </summary>
    protected override void CleanUp()
    {
        Debug.Log("SteamNetworkManager.CleanUp Start");

        if (CurrentLobbyID != NullID)
        {
            if (SteamGameConnected)
            {
                Disconnect();
            }
            LeaveLobby();
        }

        SteamGameConnected = false;
        NetworkManager.NetConnected = false;

        if (memoryStream != null)
        {
            memoryStream.Dispose();
        }
        if (binaryReader != null)
        {
            binaryReader.Dispose();
        }
        if (binaryWriter != null)
        {
            binaryWriter.Dispose();
        }

        Debug.Log("SteamNetworkManager.CleanUp End");
    }

    public override void SetLocalPlayerName(string playerName)
    {
    }
    /// <summary>
    /// Runs on the main thread each frame: sends pings once the ping interval has elapsed, then
    /// drains the packets queued by the receive thread, so every packet handler in ProcessPacket
    /// runs on the main thread.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        realtimeSinceStartup = Time.realtimeSinceStartup;

        if (CurrentMS - LastPingMS > PingFrequencyMS)
        {
            SendPings();
        }

        ProcessPackets();
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    /// <summary>
    /// Accepts a Steam P2P session only from a member of the current lobby or from an already valid
    /// player ID, creating and announcing a connected player the first time that peer is seen; any
    /// other request is logged and left unaccepted.
    /// </summary>
    private void OnP2PSessionRequest(P2PSessionRequest_t pCallback)
    {
        Debug.Log("[" + 1202 + " - P2PSessionRequest] - " + pCallback.m_steamIDRemote);

        CSteamID SteamIDRemote = pCallback.m_steamIDRemote;

        if (IsInLobbyWith(SteamIDRemote) || IsPlayerIDValid(SteamIDRemote.m_SteamID))
        {

            string senderName = SteamManager.GetUsername(SteamIDRemote);
            Debug.Log("OnP2PSessionRequest from: " + senderName);

            NetPlayer sender = SteamPlayerToPlayer(SteamIDRemote);
            if (sender == null)
            {
                sender = CreatePlayerFromSteamPlayer(SteamIDRemote);
                sender.state = NetPlayer.State.Connected;
                NewPlayerJoined(sender);
            }

            bool sessionAccepted = SteamNetworking.AcceptP2PSessionWithUser(SteamIDRemote);
            print("SteamNetworking.AcceptP2PSessionWithUser(" + SteamIDRemote + ") - " + sessionAccepted);
        }
        else
        {
            Debug.LogWarning("Unexpected session request from " + SteamIDRemote);
        }
    }

    private void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
    {
        Debug.Log("[" + 1203 + " - P2PSessionConnectFail] - " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eP2PSessionError);
    }

    private void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
    {
        Debug.Log("["
            + 1201 + " - SocketStatusCallback] - " + pCallback.m_hSocket + " -- " + pCallback.m_hListenSocket + " -- " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eSNetSocketState);
    }

    private Queue<SteamP2PPacket> packetQueue = new Queue<SteamP2PPacket>();
    private UnityEngine.Object packetDisectLock = new UnityEngine.Object();
    private Queue<SteamP2PPacket> packetQueueTemp = new Queue<SteamP2PPacket>();
    private byte[] byteBigPacket = new byte[ByteBigPacketLength];
    /// <summary>
    /// Handles every queued packet once per frame. Packets that ProcessPacket reports as not
    /// processed are kept when DelayLevelSpecificRFCs was set at the start and put back ahead of
    /// anything that arrived meanwhile, so arrival order survives a level change; when delaying is
    /// off they are dropped.
    /// </summary>
    protected void ProcessPackets()
    {
        // Swap queue for processing so new packets don't get added to queue while being processed.
        SteamP2PPacket[] packetQueueArray = null;
        // Copies and clears under the lock, so the receive thread can keep enqueuing while the
        // handlers run without holding the lock.
        lock (packetQueue)
        {
            packetQueueArray = new SteamP2PPacket[packetQueue.Count];
            packetQueue.CopyTo(packetQueueArray, 0);
            packetQueue.Clear();
        }

        int count = packetQueueArray.Length;

        // Lazy initialisation.
        SteamP2PPacket[] packetsToDelay = null;
        // The delay buffer is sized to the whole batch so it can hold every packet in the worst
        // case; it stays null, and failed packets are discarded, when delaying is off.
        if (DelayLevelSpecificRFCs)
        {
            packetsToDelay = new SteamP2PPacket[count];
        }

        int numToDelay = 0;
        for (int i = 0; i < count; i++)
        {
            SteamP2PPacket packet = packetQueueArray[i];
            if (!ProcessPacket(packet.temp, packet.data, packet.sender))
            {
                // Packet was not processed successfully, it needs to be added back to the end of the queue to delay processing until the change level has occured.
                if (packetsToDelay != null)
                {
                    packetsToDelay[numToDelay] = packet;
                    numToDelay++;
                }
            }
        }

        // Example: delayed packets A and B, with C arriving during processing; the queue is
        // rebuilt as A, B, C so the held-back packets are retried first next frame.
        if (numToDelay > 0)
        {
            // Any packets that are in packetQueue have been added while we were processing the queue and they should all come after all the delayed packets.
            lock (packetQueue)
            {
                packetQueueArray = new SteamP2PPacket[packetQueue.Count];
                packetQueue.CopyTo(packetQueueArray, 0);
                packetQueue.Clear();

                for (int i = 0; i < numToDelay; i++)
                {
                    packetQueue.Enqueue(packetsToDelay[i]);
                }
                count = packetQueueArray.Length;
                for (int i = 0; i < count; i++)
                {
                    packetQueue.Enqueue(packetQueueArray[i]);
                }
            }
        }
    }

    /// <summary>
    /// Receive loop for the background thread: waits 500 ms, then polls channel 0 for P2P packets,
    /// reads each into an exactly sized array and hands it to AddPacketForProcessing, sleeping 1 ms
    /// between polls. It exits once the game disconnects or numGamesConnectedTo moves past the
    /// value captured at start.
    /// </summary>
    private void ReceivePacketsThread()
    {
        int lastGameConnectedTo = numGamesConnectedTo;
        PacketReceiveThreadLastLoopTick = DateTime.Now.Ticks;

        Thread.Sleep(500);
        while (SteamGameConnected && lastGameConnectedTo == numGamesConnectedTo)
        {
            PacketReceiveThreadLastLoopTick = DateTime.Now.Ticks;
            uint messageSize;
            uint pcubMsgSize;
            CSteamID senderId;
            while (SteamGameConnected && SteamNetworking.IsP2PPacketAvailable(out messageSize, 0))
            {
                byte[] messageBytes = new byte[messageSize];
                // A failed read drops that buffer; only packets read successfully are split and
                // queued, each tagged with the sender Steam reported.
                if (SteamNetworking.ReadP2PPacket(messageBytes, messageSize, out pcubMsgSize, out senderId, 0))
                {
                    AddPacketForProcessing(0, messageBytes, senderId);
                }
            }
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Blocks the calling thread for 75 ms and then queues packetInfoObject unchanged, without
    /// splitting; the argument must be a SteamP2PPacket or the cast throws InvalidCastException.
    /// </summary>
    private void AddPacketForProcessingLagged(System.Object packetInfoObject)
    {
        Thread.Sleep(75);

        SteamP2PPacket packet = (SteamP2PPacket)packetInfoObject;
        lock (packetQueue)
        {
            packetQueue.Enqueue(packet);
        }
    }

    /// <summary>
    /// Splits one received Steam message into game payloads. A leading 255 marks a single unbatched
    /// payload, which is queued without the marker; otherwise the message is a run of
    /// length-prefixed payloads as built by SendSteamPacket, each length between 1 and 254. An
    /// empty message is ignored.
    /// </summary>
    private void AddPacketForProcessing(byte temp, byte[] message, CSteamID senderID)
    {
        // Split packets
        lock (packetDisectLock)
        {
            int messageLength = message.Length;
            if (messageLength == 0)
            {
                return;
            }
            if (message[0] == 255)
            {
                int newLength = messageLength - 1;
                byte[] newMessage = new byte[newLength];
                Array.Copy(message, 1, newMessage, 0, newLength);
                SteamP2PPacket p = new SteamP2PPacket(temp, newMessage, senderID);
                lock (packetQueue)
                {
                    packetQueue.Enqueue(p);
                }
                return;
            }

            // Example: bytes 2,a,b,1,c yield payloads {a,b} and {c} with i ending at 5; a zero
            // length byte is skipped one byte at a time, and a length that runs past the end stops
            // the split, dropping the remaining bytes.
            int i = 0;
            packetQueueTemp.Clear();
            while (i < messageLength)
            {
                int lenPacket = message[i];
                if (lenPacket > 0)
                {
                    if (i + 1 + lenPacket > messageLength)
                    {
                        break;
                    }
                    byte[] newPacket = new byte[lenPacket];
                    Array.Copy(message, i + 1, newPacket, 0, lenPacket);
                    SteamP2PPacket p = new SteamP2PPacket(temp, newPacket, senderID);
                    packetQueueTemp.Enqueue(p);
                }
                i += lenPacket + 1;
            }

            // All pieces of one message are appended under one lock, so ProcessPackets never takes
            // a snapshot holding only part of a batch.
            lock (packetQueue)
            {
                while (packetQueueTemp.Count > 0)
                {
                    packetQueue.Enqueue(packetQueueTemp.Dequeue());
                }
            }
        }
    }

    /// <summary>
    /// Stores the requested settings as this machine's server info with one player and the running
    /// version, then starts hosting; the lobby is created asynchronously and hosting is finished
    /// later in SuccessfulLobbyEnter.
    /// </summary>
    public override void StartServer(byte serverVisibility, string serverName, int gameMode, string mapName, ushort playerLimit, string password = null, int levelInfo = 0, ulong ugcLevelInfo = 0)
    {
        ServerListManager.thisServer = new ServerInfo(serverName, serverVisibility, gameMode, mapName, playerLimit, 1, PaintTheTownRed.RuntimeVersion, levelInfo, ugcLevelInfo);
        HostGame();
    }

    /// <summary>
    /// serverInfo.data must hold a CSteamID lobby ID, as set by OnLobbyMatchList and
    /// SuccessfulLobbyEnter; entry finishes in the lobby enter handlers, and true is returned
    /// whatever JoinLobby decides.
    /// </summary>
    public override bool JoinServer(ServerInfo serverInfo)
    {
        Debug.Log("JoinServer: " + ((CSteamID)serverInfo.data).m_SteamID.ToString());
        JoinLobby((CSteamID)serverInfo.data);
        return true;
    }

    /// <summary>
    /// Tells peers we are leaving, then resets all connection state: flags, generation counter,
    /// lobby, host ID, player lists and slots, chat and the receive thread.
    /// </summary>
    public override void Disconnect()
    {
        Debug.Log("SteamNetworkManager.Disconnect");

        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            Debug.Log("Sending Disconnect");

            // Two-byte message: a zero payload byte followed by the ID byte from
            // InsertLevelPacketIDIntoUpperBit, since ProcessPacket reads the message type from the
            // last byte.
            byte[] message = new byte[2];
            message[0] = 0;
            message[1] = InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeDisconnect);

            // Sent on both the unreliable and reliable paths and then both per-player buffers are
            // flushed; the two-byte message is small enough to be batched by SendSteamPacket, so
            // without the flush it would still be sitting in a buffer when the player slots are
            // cleared below.
            SendBasicMessage(false, SendTarget.Others, null, message, PTTRNet.MessageTypeDisconnect);
            SendBasicMessage(true, SendTarget.Others, null, message, PTTRNet.MessageTypeDisconnect);
            Instance.ForceSendReliablePackets();
            Instance.ForceSendUnreliablePackets();
        }

        NetSceneManager.WaitingForLevelDownload = 0;

        
        // Changing the generation makes the receive thread's loop condition fail on its next
        // check.
        numGamesConnectedTo++;

        PlayerID = 0;
        SteamGameConnected = false;
        NetworkManager.NetConnected = false;
        SteamGameJoining = false;
        SteamGameJoinClosest = false;
        SteamIsHost = false;
        CreatingServer = false;

        // Should be in Lobby already
        LeaveLobby();

        GameHostSteamID = CSteamID.Nil;
        CurrentLobbyID = NullID;

        connectedPlayers.Clear();
        numPlayers = 0;
        PlayerID = 0;
        // Fresh arrays sized MaxPlayers empty every player slot that SendSteamPacket uses to find
        // a peer's batching buffers.
        ConstantPlayerIDs = new ulong[MaxPlayers];
        ConstantPlayerPositions = new Vector3[MaxPlayers];
        OurPlayerListIndex = 0;

        NetChat.ClearMessages();
        
        if (packetReceiveThread != null)
        {
            packetReceiveThread.Abort();
            packetReceiveThread = null;
        }
    }
    public override void PlayerDisconnected(NetPlayer player)
    {
        base.PlayerDisconnected(player);
    }
    /// <summary>
    /// Republishes the level fields of this server's info to the current lobby; SetLobbyData does
    /// nothing when no lobby is current.
    /// </summary>
    public override void SetServerData()
    {
        SetLobbyData(ServerDataKeyLevelName, ServerListManager.thisServer.levelName);
        SetLobbyData(ServerDataKeyLevelInfo, ServerListManager.thisServer.levelInfo.ToString());
        SetLobbyData(ServerDataKeyUGCLevelInfo, ServerListManager.thisServer.ugcLevelInfo.ToString());
    }

    /// <summary>
    /// Serialises an RFC into the shared memoryStream through PrepareTNObjectPacket and routes a
    /// copy of its bytes. Specific sends to the Steam ID in targetPlayer; All becomes Others plus a
    /// local ProcessPacket; Host is handled locally when we host and otherwise sent to
    /// GameHostSteamID; Others goes to each connected player not marked self.
    /// </summary>
    public override void TNObjectSendMessage(bool reliable, SendTarget target, bool bufferTCP, System.Object targetPlayer, TNet.TNObject tnObject, byte rfc, params System.Object[] parameters)
    {
        PrepareTNObjectPacket(tnObject, rfc, parameters, false);
        
        if (target == SendTarget.Specific)
        {
            // GetBuffer returns the stream's whole backing array, which can be longer than the
            // data, so Position bounds the copy to the bytes actually written.
            int length = (int)(memoryStream.Position);
            byte[] sendBytes = new byte[length];
            Array.Copy(memoryStream.GetBuffer(), sendBytes, length);
            if (reliable)
            {
                SendSteamPacket((CSteamID)targetPlayer, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, rfc);
            }
            else
            {
                SendSteamPacket((CSteamID)targetPlayer, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, rfc);
            }
        }
        else // GAME
        {
            int length = (int)(memoryStream.Position);
            byte[] sendBytes = new byte[length];
            Array.Copy(memoryStream.GetBuffer(), sendBytes, length);

            // The local copy is processed after the network sends, through ProcessPacket with our
            // own Steam ID, so it is only handled when our own player is in connectedPlayers.
            bool processLocal = false;
            if (target == SendTarget.All)
            {
                target = SendTarget.Others;
                processLocal = true;
            }
            if (target == SendTarget.Host)
            {
                if (IsHost)
                {
                    ProcessPacket(0, sendBytes, SteamUser.GetSteamID());
                }
                else
                {
                    if (reliable)
                    {
                        SendSteamPacket(GameHostSteamID, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, rfc);
                    }
                    else
                    {
                        SendSteamPacket(GameHostSteamID, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, rfc);
                    }
                }
            }
            else if (target == SendTarget.Others)
            {
                // Send to every other player
                for (int i = 0; i < numPlayers; i++)
                {
                    if (!connectedPlayers[i].self)
                    {
                        if (reliable)
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, rfc);
                        }
                        else
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, rfc);
                        }
                    }
                }
            }
            if (processLocal)
            {
                ProcessPacket(0, sendBytes, SteamUser.GetSteamID());
            }
        }
    }


    /// <summary>
    /// Same routing as TNObjectSendMessage for a prebuilt byte array, with tag passed on as the log
    /// tag. Unreliable messages longer than 1150 bytes are switched to reliable before routing.
    /// </summary>
    public override void SendBasicMessage(bool reliable, SendTarget target, System.Object targetPlayer, byte[] sendBytes, byte tag = 0)
    {
        int length = sendBytes.Length;
        if (!reliable && length > 1150)
        {
            reliable = true;
        }

        if (target == SendTarget.Specific)
        {
            if (reliable)
            {
                SendSteamPacket((CSteamID)targetPlayer, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, tag);
            }
            else
            {
                SendSteamPacket((CSteamID)targetPlayer, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, tag);
            }
        }
        else // GAME
        {
            bool processLocal = false;
            if (target == SendTarget.All)
            {
                target = SendTarget.Others;
                processLocal = true;
            }
            if (target == SendTarget.Host)
            {
                if (IsHost)
                {
                    ProcessPacket(0, sendBytes, SteamUser.GetSteamID());
                }
                else
                {
                    if (reliable)
                    {
                        SendSteamPacket(GameHostSteamID, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, tag);
                    }
                    else
                    {
                        SendSteamPacket(GameHostSteamID, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, tag);
                    }
                }
            }
            else if (target == SendTarget.Others)
            {
                // Send to every other player
                for (int i = 0; i < numPlayers; i++)
                {
                    if (!connectedPlayers[i].self)
                    {
                        if (reliable)
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, sendBytes, (uint)length, EP2PSend.k_EP2PSendReliable, tag);
                        }
                        else
                        {
                            SendSteamPacket((CSteamID)connectedPlayers[i].implementationObject, sendBytes, (uint)length, EP2PSend.k_EP2PSendUnreliable, tag);
                        }
                    }
                }
            }
            if (processLocal)
            {
                ProcessPacket(0, sendBytes, SteamUser.GetSteamID());
            }
        }
    }
    public override void SendBlankPacket(bool reliable, SendTarget target, System.Object targetPlayer = null)
    {
    }

    /// <summary>
    /// Sends or batches one payload for one peer. Payloads over 254 bytes go out alone behind a 255
    /// marker; when reliable, the peer's pending reliable batch is flushed first so earlier
    /// reliable messages are not overtaken. Smaller payloads are appended to the peer's reliable or
    /// unreliable buffer behind a one-byte length.
    /// </summary>
    protected void SendSteamPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, byte logTag, int nChannel = 0)
    {
        // 254 is the largest length the one-byte prefix may carry, because 255 is reserved as the
        // unbatched marker that AddPacketForProcessing checks for.
        if (cubData > 254)
        {
            if (eP2PSendType == EP2PSend.k_EP2PSendReliable)
            {
                for (int i = 0; i < MaxPlayers; i++)
                {
                    if (ConstantPlayerIDs[i] == (ulong)steamIDRemote && PacketsToSendReliableLengths[i] > 0)
                    {
                        FinalSendSteamPacket(steamIDRemote, PacketsToSendReliable[i], (uint)PacketsToSendReliableLengths[i], EP2PSend.k_EP2PSendReliable, 0);
                        PacketsToSendReliableLengths[i] = 0;
                        break;
                    }
                }
            }
            // byteBigPacket holds 8192 bytes, so only payloads of up to 8191 bytes can share it
            // with the marker; anything larger gets its own array of cubData + 1 bytes.
            if (cubData >= ByteBigPacketLength)
            {
                byte[] message = new byte[cubData + 1];
                message[0] = 255;
                Array.Copy(pubData, 0, message, 1, cubData);
                FinalSendSteamPacket(steamIDRemote, message, cubData + 1, eP2PSendType, logTag, nChannel);
            }
            else
            {
                // byteBigPacket is one shared buffer that every unbatched send of this size
                // overwrites.
                byteBigPacket[0] = 255;
                Array.Copy(pubData, 0, byteBigPacket, 1, cubData);
                FinalSendSteamPacket(steamIDRemote, byteBigPacket, cubData + 1, eP2PSendType, logTag, nChannel);
            }
        }
        else
        {
            bool sent = false;
            for (int i = 0; i < MaxPlayers; i++)
            {
                if (ConstantPlayerIDs[i] == (ulong)steamIDRemote)
                {
                    if (eP2PSendType == EP2PSend.k_EP2PSendReliable)
                    {
                        // Example: a buffer already holding 10 bytes plus a 5-byte payload gives
                        // 10 + 5 + 1 = 16; if that reaches MaxPacketSize the 10 bytes are sent
                        // first and the payload starts a new buffer whose length becomes 6.
                        int newLength = PacketsToSendReliableLengths[i] + (int)cubData + 1;
                        if (newLength >= MaxPacketSize)
                        {
                            // Send buffer is too full, send current buffer.
                            FinalSendSteamPacket(steamIDRemote, PacketsToSendReliable[i], (uint)PacketsToSendReliableLengths[i], EP2PSend.k_EP2PSendReliable, 0);
                            PacketsToSendReliableLengths[i] = 0;
                            newLength = (int)cubData + 1;
                        }
                        // Writes the length byte at the buffer's current end and the payload right
                        // after it, matching the layout that AddPacketForProcessing splits apart.
                        PacketsToSendReliable[i][PacketsToSendReliableLengths[i]] = (byte)cubData;
                        Array.Copy(pubData, 0, PacketsToSendReliable[i], PacketsToSendReliableLengths[i] + 1, cubData);
                        PacketsToSendReliableLengths[i] = newLength;
                        sent = true;
                        break;
                    }
                    else if (eP2PSendType == EP2PSend.k_EP2PSendUnreliable || eP2PSendType == EP2PSend.k_EP2PSendUnreliableNoDelay)
                    {
                        int newLength = PacketsToSendUnreliableLengths[i] + (int)cubData + 1;
                        if (newLength >= MaxPacketSize)
                        {
                            // Send buffer is too full, send current buffer.
                            FinalSendSteamPacket(steamIDRemote, PacketsToSendUnreliable[i], (uint)PacketsToSendUnreliableLengths[i], EP2PSend.k_EP2PSendReliable, 0);

                            PacketsToSendUnreliableLengths[i] = 0;
                            newLength = (int)cubData + 1;
                        }
                        PacketsToSendUnreliable[i][PacketsToSendUnreliableLengths[i]] = (byte)cubData;
                        Array.Copy(pubData, 0, PacketsToSendUnreliable[i], PacketsToSendUnreliableLengths[i] + 1, cubData);
                        PacketsToSendUnreliableLengths[i] = newLength;
                        sent = true;
                        break;
                    }
                }
            }
            // Reached when the peer has no slot in ConstantPlayerIDs, or when the send type is
            // neither reliable nor one of the two unreliable kinds; the payload then goes out at
            // once behind the 255 marker.
            if (!sent)
            {
                byteBigPacket[0] = 255;
                Array.Copy(pubData, 0, byteBigPacket, 1, cubData);
                FinalSendSteamPacket(steamIDRemote, byteBigPacket, cubData + 1, eP2PSendType, logTag, nChannel);
            }
        }
    }

    /// <summary>
    /// Flushes each remote player's pending reliable batch and resets its length;
    /// player.constantIDListIndex has to be the slot SendSteamPacket found for that player in
    /// ConstantPlayerIDs, or the buffered bytes are never sent here.
    /// </summary>
    public override void ForceSendReliablePackets()
    {
        for (int i = 0; i < numPlayers; i++)
        {
            NetPlayer player = connectedPlayers[i];
            if (player != null && !player.self)
            {
                int index = player.constantIDListIndex;
                if (PacketsToSendReliableLengths[index] > 0 && PacketsToSendReliable[index] != null)
                {
                    FinalSendSteamPacket((CSteamID)player.implementationObject, PacketsToSendReliable[index], (uint)PacketsToSendReliableLengths[index], EP2PSend.k_EP2PSendReliable, 0);
                    PacketsToSendReliableLengths[index] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Unreliable counterpart of ForceSendReliablePackets, flushing each remote player's pending
    /// unreliable batch with the unreliable send type.
    /// </summary>
    public override void ForceSendUnreliablePackets()
    {
        NetPlayer player;
        int index;
        for (int i = 0; i < numPlayers; i++)
        {
            player = connectedPlayers[i];
            if (!player.self)
            {
                index = player.constantIDListIndex;
                if (PacketsToSendUnreliableLengths[index] > 0)
                {
                    FinalSendSteamPacket((CSteamID)player.implementationObject, PacketsToSendUnreliable[index], (uint)PacketsToSendUnreliableLengths[index], EP2PSend.k_EP2PSendUnreliable, 0);
                    PacketsToSendUnreliableLengths[index] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Every outgoing byte in this class reaches SteamNetworking.SendP2PPacket through this method,
    /// on the given channel.
    /// </summary>
    protected void FinalSendSteamPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, byte logTag, int nChannel = 0)
    {
        SteamNetworking.SendP2PPacket(steamIDRemote, pubData, cubData, eP2PSendType, nChannel);
    }

    /// <summary>
    /// Handles one payload on the main thread. The last byte carries the message type in its low
    /// seven bits and a level bit on top. Returns false to ask ProcessPackets to keep the packet
    /// for later, or RunObjectFunction's result for an RFC; every other outcome, ignored packets
    /// included, returns true.
    /// </summary>
    protected bool ProcessPacket(byte temp, byte[] message, CSteamID senderID)
    {
        CurrentPacketSender = SteamPlayerToPlayer(senderID);
        if (CurrentPacketSender != null)
        {
            // A packet from a timed-out player triggers that player's disconnect and is otherwise
            // discarded.
            if (CurrentPacketSender.timedOut)
            {
                PlayerDisconnected(CurrentPacketSender);
                return true;
            }

            int length = message.Length;
            if (length > 0)
            {
                // Example: ID byte 0x85 gives masked type 5 and sceneIndex 256; ID byte 0x05 gives
                // type 5 and sceneIndex 0.
                byte packetID = message[length - 1];

                byte masked = (byte)(packetID & 127);
                uint sceneIndex = (uint)((packetID & 128) << 1);

                // Scene-specific packets are held back while DelayLevelSpecificRFCs is set, and
                // dropped when their level bit does not match CurrentLevelPacketID.
                if (PTTRNet.IsPacketSceneSpecific(masked))
                {
                    if (DelayLevelSpecificRFCs)
                    {
                        return false;
                    }
                    if (sceneIndex != CurrentLevelPacketID)
                    {
                        UnityEngine.Debug.Log("Ignoring packet from previous level " + masked);
                        return true;
                    }
                }
                switch (masked)
                {
                    case PTTRNet.MessageTypeTNObjectRFC:
                        {
                            // Copies the message into the cleared shared stream so binaryReader
                            // can parse it: the four bytes before the type byte hold the function
                            // index, and the RFC arguments are then read as an array from the
                            // start. Example: a 20-byte message has its index in bytes 15 to 18.
                            memoryStream.Position = 0;
                            memoryStream.SetLength(0);

                            binaryWriter.Write(message);

                            memoryStream.Position = length - 5;
                            uint funcIndex = binaryReader.ReadUInt32();

                            memoryStream.Position = 0;

                            return RunObjectFunction(funcIndex, TNet.BinaryExtensions.ReadArray(binaryReader));
                        }
                    case HandshakeRequestID: // Send time for Syncing time and Send Player List or Set self Player ID
                        {
                            HandshakeRequest(0);
                            break;
                        }
                    case PTTRNet.MessageTypeEnemySync:
                        {
                            // Layout counted from the end: a byte at length - 4, a 16-bit value at
                            // length - 3 and the type byte last; the whole message is passed on as
                            // well.
                            CharacterManager.EnemyNetworkPacket(message[length - 4], BitConverter.ToInt16(message, length - 3), message);
                            break;
                        }
                    case PTTRNet.MessageTypeSetPlayerTransform:
                        {
                            NetPlayerManager.Instance.DoPlayerSetTransform(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeSyncEntityEffect:
                        {
                            NetObjectManager.Instance.SyncEntityEffect(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeLevelComplete:
                        {
                            // message[0] holds four flags in bits 0 to 3 and message[1] a value
                            // passed on only when at most 200, else -1. Example: 5 and 250 give
                            // true, false, true, false and -1. A zero flags byte with a value
                            // above 200 while Beneath.CurrentTricksterRoom is negative passes -2
                            // instead.
                            if (message[0] == 0 && Beneath.CurrentTricksterRoom < 0 && message[1] > 200)
                            {
                                NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
                            }
                            else
                            {
                                NetSceneManager.Instance.LevelWon((message[0] & 1) == 1, (message[0] & 2) == 2, (message[0] & 4) == 4, (message[0] & 8) == 8, message[1] <= 200 ? message[1] : -1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeLevelLoad:
                        {
                            NetSceneManager.LevelLoadNetMessage(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeDisconnect:
                        {
                            PlayerDisconnected(CurrentPacketSender);
                            break;
                        }
                    case PTTRNet.MessageTypeEnemyMove:
                        {
                            CharacterManager.EnemyMoveNetworkPacket(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeEnemyMoveAck:
                        {
                            CharacterManager.ClientAckEnemyMovePacket(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeUGCStateChange:
                        {
                            if (LevelEditorPlay.Instance)
                            {
                                LevelEditorPlay.Instance.HandleStateChangePacket(message);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathLoad:
                        {
                            ModuleLevelGenerator.BeneathStateSync(message);
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathItems:
                        {
                            NetPlayerManager.Instance.DoPlayerSetItems(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathRemoveCrystal:
                        {
                            if (ModuleLevelGenerator.Instance != null)
                            {
                                ModuleLevelGenerator.Instance.RemoveCrystal(message, length - 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathSync:
                        {
                            Beneath.BeneathSync(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathRunStartRequest:
                        {
                            // Only the host starts a run, and only in the hub while no new level
                            // is loading; clients ignore this request.
                            if (NetworkManager.IsMultiplayerAndHost && GameManager.IsBeneathHub && !GameManager.LoadingNewLevel)
                            {
                                Beneath.SetupNewRun(resumingRun: false);
                                Beneath.LoadArea(0, 0);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathCreateChest:
                        {
                            if (ModuleLevelGenerator.Instance != null)
                            {
                                ModuleLevelGenerator.Instance.CreateSacrificialChest(message, length - 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathCreatePursuerPortal:
                        {
                            if (ModuleLevelGenerator.Instance != null)
                            {
                                ModuleLevelGenerator.Instance.CreatePursuerPortal(message, length - 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeGeneralExplosionFromClient:
                        {
                            EntityManager.GeneralExplosionFromClient(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeSpawnBodyguard:
                        {
                            Beneath.NetSpawnBodyguard1(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeSpawnBodyguard2:
                        {
                            Beneath.NetSpawnBodyguard2(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeJerkUpdate:
                        {
                            Jerk.NetJerkUpdate(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeDestroyEnemies:
                        {
                            EnemyManager.DestroyEnemiesFromHost(message, length - 1);
                            break;
                        }
                    case PTTRNet.MessageTypeBossHealth:
                        {
                            // A float in the first four bytes; the length check also requires the
                            // type byte after it.
                            if (length > 4 && BossHealthHUD.Instance)
                            {
                                BossHealthHUD.Instance.netHealth = BitConverter.ToSingle(message, 0);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeCharacterShoot:
                        {
                            NetPlayerModel netPlayerModel = NetworkManager.Instance.CurrentPacketSender != null ? NetworkManager.Instance.CurrentPacketSender.netPlayerModel : null;
                            // Layout: gun index, a six-byte compressed position from byte 1 and a
                            // 32-bit value from byte 7, so 11 bytes are required; the gun index is
                            // range checked against the sender's guns first.
                            if (netPlayerModel != null && length >= 11 && IsGunIndexInRange(netPlayerModel.playerGuns, message[0]))
                            {
                                netPlayerModel.playerGuns[message[0]].ShootVisualOnly(true, JALVIRIOCompression.DecompressVector3From6Bytes(message, 1), BitConverter.ToInt32(message, 7));
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeCharacterShootSeeker:
                        {
                            NetPlayerModel netPlayerModel = NetworkManager.Instance.CurrentPacketSender != null ? NetworkManager.Instance.CurrentPacketSender.netPlayerModel : null;
                            // Layout: gun index, a 16-bit value at byte 1 and five 16-bit values
                            // from byte 3, read into the array below.
                            if (netPlayerModel != null && length >= 13 && IsGunIndexInRange(netPlayerModel.playerGuns, message[0]))
                            {
                                short[] array = new short[5];
                                for (int j = 0; j < 5; j++)
                                {
                                    array[j] = BitConverter.ToInt16(message, 3 + j * 2);
                                }
                                netPlayerModel.playerGuns[message[0]].ShootVisualOnlySeekerPlayer(array, BitConverter.ToInt16(message, 1), netPlayerModel);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeCharacterShootArc:
                        {
                            NetPlayerModel netPlayerModel = NetworkManager.Instance.CurrentPacketSender != null ? NetworkManager.Instance.CurrentPacketSender.netPlayerModel : null;
                            if (netPlayerModel != null && length >= 7 && IsGunIndexInRange(netPlayerModel.playerGuns, message[0]))
                            {
                                netPlayerModel.playerGuns[message[0]].ShootVisualOnlyArc(true, JALVIRIOCompression.DecompressVector3From6Bytes(message, 1));
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeSeekerBulletDestroy:
                        {
                            NetPlayerModel netPlayerModel = NetworkManager.Instance.CurrentPacketSender != null ? NetworkManager.Instance.CurrentPacketSender.netPlayerModel : null;
                            // A 16-bit seeker index from the first two bytes; the dictionary entry
                            // is removed even when its bullet is already gone, and an unknown
                            // index is ignored.
                            if (netPlayerModel != null)
                            {
                                short unitIndex = BitConverter.ToInt16(message, 0);
                                Bullet activeSeeker;
                                if (netPlayerModel.activeSeekers.TryGetValue(unitIndex, out activeSeeker))
                                {
                                    if (activeSeeker != null)
                                    {
                                        activeSeeker.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(activeSeeker.soundType, false, SoundSurface.SurfaceType.None, false));
                                        activeSeeker.DestroyNextFrame();
                                    }
                                    netPlayerModel.activeSeekers.Remove(unitIndex);
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeClientResurrect:
                        {
                            if (CharacterManager.player)
                            {
                                CharacterManager.player.ClientRaiseDead(message, length - 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeChallengeAirlockTrigger:
                        {
                            // Airlock index in message[0] and an on or off flag in message[1],
                            // applied only inside Beneath with a level generator present.
                            if (GameManager.IsBeneath && ModuleLevelGenerator.Instance && length > 2)
                            {
                                ModuleLevelGenerator.Instance.CheckChallengeRoomAirlocks(message[0], message[1] == 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBossRoomEntranceTrigger:
                        {
                            if (GameManager.IsBeneath && ModuleLevelGenerator.Instance && length > 1)
                            {
                                ModuleLevelGenerator.Instance.CheckBossRoomAirlock(message[0] == 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeCaptiveAirlockTrigger:
                        {
                            if (GameManager.IsBeneath && ModuleLevelGenerator.Instance && length > 1)
                            {
                                ModuleLevelGenerator.Instance.CheckCaptiveRoomAirlocks(message[0] == 1);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeIslandAltarTrigger:
                        {
                            if (GameManager.IsBeneath && ModuleLevelGenerator.Instance)
                            {
                                ModuleLevelGenerator.Instance.OtherPlayerTriggeredIslandAltarSequence();
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeSlidingDoorTrigger:
                        {
                            if (length > 2)
                            {
                                // message[0] of 1 adds a player to the door indexed by message[1];
                                // any other value removes one.
                                if (message[0] == 1)
                                {
                                    SlidingDoors.AddPlayerToDoor(message[1]);
                                }
                                else
                                {
                                    SlidingDoors.RemovePlayerFromDoor(message[1]);
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeHubGunSync:
                        {
                            UnityEngine.Object.FindObjectOfType<GunFireZone>().Sync(message);
                            break;
                        }
                    case PTTRNet.MessageTypeTricksterButtonPress:
                        {
                            if (ModuleLevelGenerator.Instance)
                            {
                                ModuleLevelGenerator.Instance.OtherPlayerTriggeredTricksterGlitchButton(message[0]);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeTricksterCreateButton:
                        {
                            if (ModuleLevelGenerator.Instance)
                            {
                                ModuleLevelGenerator.Instance.CreateTricksterGlitchButton(message[0]);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeChangeExitVisibility:
                        {
                            BeneathLevelExit levelExit = UnityEngine.Object.FindObjectOfType<BeneathLevelExit>();
                            if (levelExit)
                            {
                                // 1 shows the exit, 0 hides it, and any other value leaves it as
                                // it is.
                                if (message[0] == 1)
                                {
                                    levelExit.Show();
                                }
                                if (message[0] == 0)
                                {
                                    levelExit.Hide();
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeLaserKatanaRoutine:
                        {
                            if (ModuleLevelGenerator.Instance)
                            {
                                uint tnetID = BitConverter.ToUInt32(message, 0);
                                GameObject go = EntityManager.GetGameObjectFromTNetID(tnetID);
                                if (go != null)
                                {
                                    Weapon wpn = go.GetComponent<Weapon>();
                                    if (wpn != null)
                                    {
                                        // When the host receives this, it relays the same TNet ID
                                        // to every other player before running the routine
                                        // locally; clients only run it.
                                        if (NetworkManager.IsHost)
                                        {
                                            // Inform everyone else.
                                            NetworkManager.Instance.SendBasicMessage(true, SendTarget.Others, null, PTTRNet.UIntByteArray(tnetID, PTTRNet.MessageTypeLaserKatanaRoutine), PTTRNet.MessageTypeLaserKatanaRoutine);
                                        }
                                        ModuleLevelGenerator.Instance.LaserKatanaRoutine(wpn);
                                    }
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeEndBossFlash:
                        {
                            if (ModuleLevelGenerator.Instance && length >= 4)
                            {
                                ModuleLevelGenerator.Instance.EndBossFlash(BitConverter.ToSingle(message, 0));
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeEndBossPillar:
                        {
                            if (ModuleLevelGenerator.Instance && length >= 1)
                            {
                                ModuleLevelGenerator.Instance.EndBossPillar(message[0]);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeEndBossThrone:
                        {
                            if (ModuleLevelGenerator.Instance && length >= 1)
                            {
                                ModuleLevelGenerator.Instance.EndBossThrone(message[0]);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeReadyAtTRIVR:
                    {
                            // Only indices 0 to 3 mark a machine as occupied, but the ready count
                            // rises for every such packet whatever its index.
                            if (length >= 1 && message[0] >= 0 && message[0] < 4)
                            {
                                TRIVRMachine.OccupiedMachines[message[0]] = true;
                            }
                            TRIVRMachine.NumReadyAtMachines++;
                        break;
                    }
                    case PTTRNet.MessageTypePlayerWasHurt:
                        {
                            CharacterManager.LastFrameAPlayerWasDamaged = Time.frameCount;
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathNewRun:
                        {
                            // Only clients react; a host receiving this message does nothing.
                            if (NetworkManager.IsMultiplayerAndNotHost)
                            {
                                // No Sacrificialing without shared trick counter.
                                if (message[0] == 0)
                                {
                                    Beneath.SetupNewRun(resumingRun: false);
                                }
                                else
                                {
                                    if (BeneathDeathUI.Instance) BeneathDeathUI.Instance.StopGameOverSnapshot();
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBeneathShopItemBought:
                        {
                            BeneathShop beneathShop = UnityEngine.Object.FindObjectOfType<BeneathShop>();
                            if (beneathShop)
                            {
                                beneathShop.DestroyItem();
                            }
                            break;
                        }
                    case PTTRNet.MessageTypePlaySound:
                        {
                            if (message[0] == 1 && length > 6)
                            {
                                JALVIRIOSoundManager.PlayOneShot("PowerSmiteExplode", JALVIRIOCompression.DecompressVector3From6Bytes(message, 1), JALVIRIOSoundManager.SoundType.Effect);
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeBounceSound:
                        {
                            // message[0] selects the source: 0 plays a generic bounce, 1 plays the
                            // bounce of the weapon found by the TNet ID in bytes 1 to 4; other
                            // values are ignored.
                            if (message[0] == 0)
                            {
                                ImpactEffects.PlayGenericNetBounceSound(message);
                            }
                            else if (message[0] == 1)
                            {
                                GameObject go = EntityManager.GetGameObjectFromTNetID(BitConverter.ToUInt32(message, 1));
                                if (go)
                                {
                                    Weapon wpn = go.GetComponent<Weapon>();
                                    if (wpn)
                                    {
                                        wpn.PlayNetBounceSound(message);
                                    }
                                }
                            }
                            break;
                        }
                    case PTTRNet.MessageTypePlayCustomHitSound:
                        {
                            WeaponBase.RecNetSendCustomHitSound(message, length);
                            break;
                        }
                    case PTTRNet.MessageTypeWorkshopLevelFinaliseWeapons:
                        {
                            if (LevelEditorPlay.Instance)
                            {
                                LevelEditorPlay.Instance.CheckFinaliseWeapons(BitConverter.ToUInt32(message, 0));
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeUGCClientLoaded:
                        {
                            LevelEditorPlay.ClientLoadStateSync();
                            break;
                        }

                        case PTTRNet.MessageTypeForceVictoryCondition:
                        {
                            if (LevelEditorPlay.Instance)
                            {
                                LevelEditorPlay.Instance.forceVictoryCondition = true;
                            }
                            break;
                        }
                    case PTTRNet.MessageTypePlayerArmsBlock:
                        {
                            NetPlayerModel netPlayerModel = NetworkManager.Instance.CurrentPacketSender != null ? NetworkManager.Instance.CurrentPacketSender.netPlayerModel : null;
                            if (netPlayerModel != null)
                            {
                                netPlayerModel.PlayArmsBlockSound();
                            }
                            break;
                        }
                    case PTTRNet.MessageTypeKOKickHit:
                        {
                            if (length >= 6)
                                JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("KickHitKnockdown"), JALVIRIOCompression.DecompressVector3From6Bytes(message, 0), null);
                            break;
                        }
                    case PTTRNet.MessageTypeBerserkHit:
                        {
                            if (length >= 6)
                                JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("PowerBerserkHit"), JALVIRIOCompression.DecompressVector3From6Bytes(message, 0), null);
                            break;
                        }
                    case PTTRNet.MessageTypeProjectileHitPlayer:
                        {
                            if (length >= 7) JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundProjectileHit, JALVIRIOCompression.DecompressVector3From6Bytes(message, 1), null, true, WeaponSoundData.ProjectileHitParams, WeaponSoundData.GetProjectileHitValues((Bullet.SoundType)message[0], true, SoundSurface.SurfaceType.Flesh, false));
                            break;
                        }
                    // Unknown message types fall through here and are reported as handled, so they
                    // are never requeued.
                    default:
                        break;
                }
                return true;
            }
        }
        else
        {
            // Packets from Steam IDs not in connectedPlayers are dropped but still reported as
            // processed, so ProcessPackets never delays them.
            UnityEngine.Debug.Log("Ignoring packet from player that isn't in match");
        }
        return true;
    }


    /// <summary>
    /// Accepts any index when guns is not an ICollection, null included; otherwise requires 0 &lt;=
    /// index &lt; Count.
    /// </summary>
    private static bool IsGunIndexInRange(object guns, int index)
    {
        ICollection collection = guns as ICollection;
        return collection == null || (index >= 0 && index < collection.Count);
    }

    /// <summary>
    /// Marks this request as hosting and creates a lobby of the type and size stored in
    /// ServerListManager.thisServer, which must already be set; the rest happens when the lobby is
    /// entered. A new session seed from 1 to 9999 is chosen first, and nothing is created while
    /// already in a lobby.
    /// </summary>
    public static void HostGame()
    {
        Debug.Log("Host Game");

        CreatingServer = true;
        SteamGameJoining = true;
        SteamGameJoinClosest = false;
        if (CurrentLobbyID == NullID)
        {
            NetworkManager.SessionRandomSeed = UnityEngine.Random.Range(1, 10000);
            CreateLobby(SteamLobbyTypeFromVisibility(ServerListManager.thisServer.serverVisibility), ServerListManager.thisServer.maxPlayers);
        }
        else
        {
            Debug.Log("Already in a lobby...");
        }
    }

    /// <summary>
    /// Maps visibility 2 to private, 1 to friends only and every other value to public.
    /// </summary>
    public static ELobbyType SteamLobbyTypeFromVisibility(byte serverVisibility)
    {
        ELobbyType lobbyType = ELobbyType.k_ELobbyTypePublic;

        if (serverVisibility == 2)
        {
            lobbyType = ELobbyType.k_ELobbyTypePrivate;
        }
        else if (serverVisibility == 1)
        {
            lobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;
        }

        return lobbyType;
    }

    /// <summary>
    /// Opens the Steam overlay invite dialog for the current lobby; does nothing when not in one.
    /// </summary>
    public static void ShowInviteDialog()
    {
        if (CurrentLobbyID != NullID)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(CurrentLobbyID);
        }
    }
    /// <summary>
    /// Searches for lobbies whose joinable data is "1" to build a server list; the filter applies
    /// to the following RequestLobbyList call and the results arrive in OnLobbyMatchList.
    /// </summary>
    public static void FindLobbies()
    {
        SteamGameJoinClosest = false;
        AddRequestLobbyListStringFilter(ServerDataKeyJoinable, "1", ELobbyComparison.k_ELobbyComparisonEqual);
        RequestLobbyList();
    }
    /// <summary>
    /// The same search in join mode: OnLobbyMatchList then joins a suitable lobby instead of
    /// returning a list, and sets FailedToFindMatchOnLastAttempt when nothing matched.
    /// </summary>
    public static void FindAndJoinClosestLobby()
    {
        FailedToFindMatchOnLastAttempt = false;
        CreatingServer = false;
        SteamGameJoining = true;
        SteamGameJoinClosest = true;
        AddRequestLobbyListStringFilter(ServerDataKeyJoinable, "1", ELobbyComparison.k_ELobbyComparisonEqual);
        RequestLobbyList();
    }

    /// <summary>
    /// False when not in a lobby; otherwise true when Steam lists steamID among the current lobby's
    /// members.
    /// </summary>
    public static bool IsInLobbyWith(CSteamID steamID)
    {
        bool inLobbyWith = false;
        if (IsInLobby)
        {
            inLobbyWith = GetPlayerIndexInLobby(steamID) >= 0;
        }
        return inLobbyWith;
    }

    /// <summary>
    /// Linear search of the first numPlayers connected players for the one whose
    /// implementationObject equals this Steam ID; null when none matches.
    /// </summary>
    public NetPlayer SteamPlayerToPlayer(CSteamID player)
    {
        NetPlayer p = null;

        for (int i = 0; i < numPlayers; i++)
        {
            if (((CSteamID)connectedPlayers[i].implementationObject) == player)
            {
                p = connectedPlayers[i];
                break;
            }
        }

        return p;
    }

    /// <summary>
    /// Builds a player record for a Steam ID without adding it to any list. The lobby owner is
    /// flagged as host and becomes GameHostSteamID; our own ID is flagged self, sets PlayerID and
    /// SelfPlayer and starts Connected, while other players keep the default state for the caller
    /// to set.
    /// </summary>
    public NetPlayer CreatePlayerFromSteamPlayer(CSteamID player)
    {
        NetPlayer p = new NetPlayer();

        p.playerName = SteamManager.GetUsername(player);
        p.playerID = player.m_SteamID;
        p.implementationObject = player;
        p.lastPingTime = Time.realtimeSinceStartup;
        p.lastHandshake = GetCurrentTicksAsMS();

        p.host = SteamMatchmaking.GetLobbyOwner(CurrentLobbyID) == player;
        if (p.host)
        {
            GameHostSteamID = new CSteamID(player.m_SteamID);
        }
        p.self = player == SteamUser.GetSteamID();
        if (p.self)
        {
            PlayerID = p.playerID;
            SelfPlayer = p;
            p.state = NetPlayer.State.Connected;
        }

        return p;
    }

    /// <summary>
    /// Index of player among the current lobby's members, or -1 when absent; with no lobby the
    /// member count is -1, so the loop never runs and -1 is returned.
    /// </summary>
    public static int GetPlayerIndexInLobby(CSteamID player)
    {
        int index = -1;
        int numPlayersInLobby = GetNumLobbyMembers();
        for (int i = 0; i < numPlayersInLobby; i++)
        {
            if (SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i) == player)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Host only: sets joinable to "0", which the search filter excludes and JoinLobby refuses, and
    /// makes the lobby private.
    /// </summary>
    public override void SetGameToBeUnjoinable()
    {
        if (IsMultiplayerAndHost)
        {
            if (CurrentLobbyID != NullID)
            {
                SetLobbyData(ServerDataKeyJoinable, "0");
                SetLobbyType(ELobbyType.k_ELobbyTypePrivate);
            }
        }
        else
        {
            Debug.Log("Client should not be in SetGameToBeUnjoinable()");
        }
    }

    /// <summary>
    /// Requests a new lobby when Steam is initialised and logged on; nothing here waits for the
    /// result, and SuccessfulLobbyEnter finishes hosting once the lobby is entered.
    /// </summary>
    public static void CreateLobby(ELobbyType lobbyType, int maxMembers)
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (SteamUtils.GetAppID().m_AppId < 1000)
            {
                return;
            }
            Debug.Log("CreateLobby " + lobbyType + " : " + maxMembers);
            SteamMatchmaking.CreateLobby(lobbyType, maxMembers);
        }
    }
    /// <summary>
    /// Requests entry to a lobby and binds the call to OnLobbyEnterCallResult. When already in a
    /// lobby, a request for the same one or for one whose joinable data is "0" is refused; any
    /// other request leaves the current lobby first.
    /// </summary>
    public static bool JoinLobby(CSteamID lobbyID)
    {
        bool success = false;
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (SteamUtils.GetAppID().m_AppId < 1000)
            {
                return false;
            }
            bool tryJoin = true;
            if (CurrentLobbyID != CSteamID.Nil)
            {
                if (CurrentLobbyID == lobbyID)
                {
                    Debug.LogWarning("Attempting to join lobby that you are already in.");
                    tryJoin = false;
                }
                else if (GetLobbyData(lobbyID, ServerDataKeyJoinable) == "0")
                {
                    Debug.LogWarning("Lobby is set to unjoinable. The game must already have started.");
                    tryJoin = false;
                }
                else
                {
                    Debug.LogWarning("Attempting to join lobby while already in one. Leaving current lobby first.");
                    LeaveLobby();
                }
            }

            if (tryJoin)
            {
                SteamAPICall_t call = SteamMatchmaking.JoinLobby(lobbyID);
                OnLobbyEnterCallResult.Set(call);
                Debug.Log("SteamMatchmaking.JoinLobby(" + lobbyID + ") : " + call);
            }
        }
        return success;
    }
    /// <summary>
    /// Leaves the current lobby and records it as a recent connection, then leaves every other
    /// lobby still listed in LobbiesConnectedTo. CurrentLobbyID ends up Nil even when Steam is not
    /// available.
    /// </summary>
    public static void LeaveLobby()
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (CurrentLobbyID != NullID)
            {
                SteamMatchmaking.LeaveLobby(CurrentLobbyID);
                LobbiesConnectedTo.Remove(CurrentLobbyID.m_SteamID);

                NetworkManager.AddRecentServerConnection(CurrentLobbyID.m_SteamID, DateTime.Now.Ticks);

                Debug.Log("SteamMatchmaking.LeaveLobby(" + CurrentLobbyID + ")");
                CurrentLobbyID = NullID;
            }

            // Leave lobbies that have been entered and were never confirmed that connection was made.
            for (int i = LobbiesConnectedTo.Count - 1; i >= 0; i--)
            {
                SteamMatchmaking.LeaveLobby(new CSteamID(LobbiesConnectedTo[i]));
                LobbiesConnectedTo.RemoveAt(i);
            }
        }
        CurrentLobbyID = NullID;
    }
    public static void SetLobbyType(ELobbyType lobbyType)
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (CurrentLobbyID != NullID)
            {
                SteamMatchmaking.SetLobbyType(CurrentLobbyID, lobbyType);
                Debug.Log("SteamMatchmaking.SetLobbyType(" + CurrentLobbyID + ": " + lobbyType + ")");
            }
        }
    }
    /// <summary>
    /// Starts an asynchronous lobby search using whatever filters were added since the last search;
    /// OnLobbyMatchList receives the outcome.
    /// </summary>
    public static void RequestLobbyList()
    {
        if (SteamManager.Initialized && SteamUser.BLoggedOn())
        {
            if (SteamUtils.GetAppID().m_AppId < 1002)
            {
                return;
            }
            SteamAPICall_t call = SteamMatchmaking.RequestLobbyList();
            OnLobbyMatchListCallResult.Set(call);
        }
    }
    public static void AddRequestLobbyListStringFilter(string key, string value, ELobbyComparison comparison)
    {
        SteamMatchmaking.AddRequestLobbyListStringFilter(key, value, comparison);
    }
    /// <summary>
    /// Despite sharing the name of the overload above, the int version adds a numerical filter
    /// rather than a string one.
    /// </summary>
    public static void AddRequestLobbyListStringFilter(string key, int value, ELobbyComparison comparison)
    {
        SteamMatchmaking.AddRequestLobbyListNumericalFilter(key, value, comparison);
    }
    public static void AddRequestLobbyListNearValueFilter(string key, int value)
    {
        SteamMatchmaking.AddRequestLobbyListNearValueFilter(key, value);
    }
    public static void AddRequestLobbyListFilterSlotsAvailable(int value)
    {
        SteamMatchmaking.AddRequestLobbyListFilterSlotsAvailable(value);
    }
    public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter distanceFilter)
    {
        SteamMatchmaking.AddRequestLobbyListDistanceFilter(distanceFilter);
    }
    public static void AddRequestLobbyListResultCountFilter(int value)
    {
        SteamMatchmaking.AddRequestLobbyListResultCountFilter(value);
    }
    public static void AddRequestLobbyListCompatibleMembersFilter(CSteamID steamID)
    {
        SteamMatchmaking.AddRequestLobbyListCompatibleMembersFilter(steamID);
    }
    /// <summary>
    /// These lobby queries return -1 when no lobby is current, so callers using the value as a
    /// count must check for it first.
    /// </summary>
    public static int GetNumLobbyMembers()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetNumLobbyMembers(CurrentLobbyID);
        }
        return -1;
    }
    public static int GetLobbyMemberLimit()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyMemberLimit(CurrentLobbyID);
        }
        return -1;
    }
    public static void SetLobbyMemberLimit(int limit)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.SetLobbyMemberLimit(CurrentLobbyID, limit);
        }
    }

    public static void RequestLobbyData(CSteamID lobbyID)
    {
        SteamMatchmaking.RequestLobbyData(lobbyID);
    }
    public static int GetLobbyDataCount()
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyDataCount(CurrentLobbyID);
        }
        return -1;
    }
    /// <summary>
    /// Null when no lobby is current; OnLobbyDataUpdate and JoinLobby use the overload below to
    /// read lobbies by ID instead.
    /// </summary>
    public static string GetLobbyData(string key)
    {
        if (CurrentLobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyData(CurrentLobbyID, key);
        }
        return null;
    }
    public static string GetLobbyData(CSteamID lobbyID, string key)
    {
        if (lobbyID != NullID)
        {
            return SteamMatchmaking.GetLobbyData(lobbyID, key);
        }
        return null;
    }

    /// <summary>
    /// A false result from Steam is logged as an error and nothing is retried; with no current
    /// lobby the call does nothing.
    /// </summary>
    public static void SetLobbyData(string key, string value)
    {
        if (CurrentLobbyID != NullID)
        {
            if (!SteamMatchmaking.SetLobbyData(CurrentLobbyID, key, value))
            {
                Debug.LogError("SetLobbyData: Failed to set data. " + key + " = " + value);
            }
        }
    }
    /// <summary>
    /// Encodes the text as UTF-8 and sends the bytes as a lobby chat message; nothing is sent
    /// outside a lobby.
    /// </summary>
    public static void SendLobbyChatMessage(string message)
    {
        if (CurrentLobbyID != NullID)
        {
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(message);
            SendLobbyChatMessage(messageBytes, messageBytes.Length);
        }
    }
    public static void SendLobbyChatMessage(byte[] messageBytes, int messageLength)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.SendLobbyChatMsg(CurrentLobbyID, messageBytes, messageLength);
        }
    }
    public static void InviteUserToLobby(CSteamID user)
    {
        if (CurrentLobbyID != NullID)
        {
            SteamMatchmaking.InviteUserToLobby(CurrentLobbyID, user);
        }
    }

    #region Callbacks
    /// <summary>
    /// Only logs the invite, noting when its game ID differs from m_GameID.
    /// </summary>
    private void OnLobbyInvite(LobbyInvite_t pCallback)
    {
        Debug.Log("[" + 503 + " - LobbyInvite] - " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulGameID);
        if (pCallback.m_ulGameID != m_GameID.m_GameID)
        {
            Debug.Log("OnLobbyInvite. Received lobby invite for another game");
        }
    }

    /// <summary>
    /// Joins a lobby chosen through the Steam friends interface unless a game is already connected
    /// or being joined.
    /// </summary>
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        Debug.Log("[" + 333 + " - GameLobbyJoinRequested] - " + pCallback.m_steamIDFriend + " -- " + pCallback.m_steamIDLobby);
        if (IsConnected || IsTryingToConnect)
        {
            Debug.Log("OnGameLobbyJoinRequested. Already connected to a game");
            return;
        }

        Debug.Log("OnGameLobbyJoinRequested. Joining.");
        JoinLobby(pCallback.m_steamIDLobby);
    }

    /// <summary>
    /// Handles the LobbyEnter_t callback: records the lobby in LobbiesConnectedTo, disconnects from
    /// the current game when the condition below holds, and completes entry through
    /// SuccessfulLobbyEnter when no lobby is current afterwards.
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t pCallback)
    {
        int msgID = 32;
        Debug.Log("[" + 504 + " - LobbyEnter A] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);

        LobbiesConnectedTo.Add(pCallback.m_ulSteamIDLobby);

        if (m_GameID.AppID() == SteamUtils.GetAppID())
        {
            msgID += 5;
        }

        if (msgID + LobbyEnterCheckOffset != LobbyEnterCheckTotal || (CurrentLobbyID != NullID && CurrentLobbyID != (CSteamID)pCallback.m_ulSteamIDLobby || SteamUtils.GetAppID().m_AppId - 337800 + 480 != NullID.m_SteamID))
        {
            Debug.Log("Attempting to enter another lobby when already in one. Trying disconnect from current and connect to new.");
            Disconnect();
            Thread.Sleep(5);
        }

        if (CurrentLobbyID == NullID && msgID + LobbyEnterCheckOffset == LobbyEnterCheckTotal)
        {
            SuccessfulLobbyEnter((CSteamID)pCallback.m_ulSteamIDLobby);
        }
        else
        {
            Debug.Log("Already in this lobby");
        }
    }

    /// <summary>
    /// Handles the result of JoinLobby's call. An I/O failure or any response other than success
    /// clears the joining and connected state; success in a lobby other than the current one
    /// disconnects first, and entry completes only when no lobby is current afterwards.
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + 504 + " - LobbyEnter B] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);

        // The lobby is recorded before the failure check, so LeaveLobby later leaves it even when
        // this entry fails.
        LobbiesConnectedTo.Add(pCallback.m_ulSteamIDLobby);
        if (bIOFailure || pCallback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Debug.Log("LobbyEnter failed");
            CurrentLobbyID = NullID;
            SteamGameJoining = false;
            SteamGameConnected = false;
            NetConnected = false;
            PlayerID = 0;
            return;
        }

        if (CurrentLobbyID != NullID && CurrentLobbyID != (CSteamID)pCallback.m_ulSteamIDLobby)
        {
            Debug.Log("Attempting to enter another lobby when already in one. Trying disconnect from current and connect to new.");
            Disconnect();
            Thread.Sleep(5);
        }

        // A second report for the lobby that is already current only logs, so entry is not
        // completed twice.
        if (CurrentLobbyID == NullID)
        {
            SuccessfulLobbyEnter((CSteamID)pCallback.m_ulSteamIDLobby);
        }
        else
        {
            Debug.Log("Already in this lobby");
        }
    }

    /// <summary>
    /// Completes entering a lobby: makes it current, marks the game connected, adds every lobby
    /// member as a player, sends the handshake and starts the receive thread. When hosting, it also
    /// takes the host role and publishes the server data keys with joinable set to "1".
    /// </summary>
    private void SuccessfulLobbyEnter(CSteamID lobbyID)
    {
        if (SteamUtils.GetAppID().m_AppId < 1001)
        {
            return;
        }

        CurrentLobbyID = lobbyID;
        SteamGameJoining = false;
        SteamGameConnected = true;
        NetworkManager.NetConnected = true;
        GameManager.EnteredLobby();

        if (ServerListManager.thisServer != null)
        {
            ServerListManager.thisServer.data = CurrentLobbyID;
        }

        NetworkManager.AddRecentServerConnection(lobbyID.m_SteamID, DateTime.Now.Ticks);

        if (CreatingServer)
        {
            SteamIsHost = true;
            if (SteamMatchmaking.GetLobbyOwner(CurrentLobbyID) != SteamUser.GetSteamID())
            {
                Debug.LogError("OnLobbyCreated and we are not the lobby owner!");
            }

            GameHostSteamID = SteamUser.GetSteamID();

            // Server Data
            SetLobbyData(ServerDataKeyServerName, ServerListManager.thisServer.serverName);
            SetLobbyData(ServerDataKeyLevelName, ServerListManager.thisServer.levelName);
            SetLobbyData(ServerDataKeyLevelInfo, ServerListManager.thisServer.levelInfo.ToString());
            SetLobbyData(ServerDataKeyUGCLevelInfo, ServerListManager.thisServer.ugcLevelInfo.ToString());
            SetLobbyData(ServerDataKeyVersion, ServerListManager.thisServer.version);
            SetLobbyData(ServerDataKeyJoinable, "1");
        }
        CreatingServer = false;

        NetworkManager.CurrentServerMaxPlayers = GetLobbyMemberLimit();

        // Add players to list
        int numPlayersInLobby = GetNumLobbyMembers();
        // Members already known are kept as they are; new remote members start in the Connecting
        // state, while our own record is already Connected.
        for (int i = 0; i < numPlayersInLobby; i++)
        {
            CSteamID player = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
            if (player != NullID)
            {
                NetPlayer p = SteamPlayerToPlayer(player);
                if (p == null)
                {
                    p = CreatePlayerFromSteamPlayer(player);

                    if (!p.self)
                    {
                        p.state = NetPlayer.State.Connecting;
                    }

                    NewPlayerJoined(p);
                }
            }
        }

        // The counter is raised before the new thread starts, so that thread captures the current
        // generation while any older reader sees the change and exits.
        Handshake();

        numGamesConnectedTo++;

        packetReceiveThread = new System.Threading.Thread(ReceivePacketsThread);
        packetReceiveThread.Name = "Steam Packets";
        packetReceiveThread.Start();
    }

    /// <summary>
    /// Handles data updates for whole lobbies, where the member ID equals the lobby ID, filling the
    /// matching server list entry with counts, level, name and version. If the update is for our
    /// current lobby and its version differs from ours, we disconnect; a lobby missing from the
    /// list keeps our own version and never triggers that.
    /// </summary>
    private void OnLobbyDataUpdate(LobbyDataUpdate_t pCallback)
    {
        if (pCallback.m_bSuccess == 1 && pCallback.m_ulSteamIDLobby == pCallback.m_ulSteamIDMember)
        {
            string version = PaintTheTownRed.RuntimeVersion;
            CSteamID lobbyID = new CSteamID(pCallback.m_ulSteamIDLobby);

            for (int i = 0; i < CurrentServerInfos.Length; i++)
            {
                if (lobbyID == (CSteamID)CurrentServerInfos[i].data)
                {
                    CurrentServerInfos[i].maxPlayers = (ushort)SteamMatchmaking.GetLobbyMemberLimit(lobbyID);
                    CurrentServerInfos[i].numPlayers = (ushort)SteamMatchmaking.GetNumLobbyMembers(lobbyID);
                    CurrentServerInfos[i].levelName = GetLobbyData(lobbyID, ServerDataKeyLevelName);
                    string levelInfoString = GetLobbyData(lobbyID, ServerDataKeyLevelInfo);
                    CurrentServerInfos[i].levelInfo = -1;
                    int.TryParse(levelInfoString, out CurrentServerInfos[i].levelInfo);
                    string ugcLevelInfoString = GetLobbyData(lobbyID, ServerDataKeyUGCLevelInfo);
                    CurrentServerInfos[i].ugcLevelInfo = 0;
                    ulong.TryParse(ugcLevelInfoString, out CurrentServerInfos[i].ugcLevelInfo);
                    CurrentServerInfos[i].serverName = GetLobbyData(lobbyID, ServerDataKeyServerName);
                    version = GetLobbyData(lobbyID, ServerDataKeyVersion);
                    // A lobby reporting the version string "1944" is listed and compared as
                    // "0.6.1".
                    if (version == "1944")
                    {
                        version = "0.6.1";
                    }
                    CurrentServerInfos[i].version = version;
                    break;
                }
            }
            if (lobbyID == CurrentLobbyID && version != PaintTheTownRed.RuntimeVersion)
            {
                Debug.Log("Forced disconnect from game hosted from a different version of the game. Theirs: " + version + ", Yours: " + PaintTheTownRed.RuntimeVersion);
                Disconnect();
            }
        }
    }

    /// <summary>
    /// Only while in the menu and not loading, reconciles connectedPlayers with Steam's member
    /// list: new members are added, players who left are disconnected, and the whole game
    /// disconnects if our own ID is gone.
    /// </summary>
    private void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
    {
        if (GameManager.InMenu && !NetSceneManager.Instance.IsLoading() && !LoadingScreen.Instance)
        {

            string members = "Lobby Members: ";

            int numPlayersInLobby = GetNumLobbyMembers();
            for (int i = 0; i < numPlayersInLobby; i++)
            {
                CSteamID player = SteamMatchmaking.GetLobbyMemberByIndex(CurrentLobbyID, i);
                if (player != NullID)
                {
                    NetPlayer p = SteamPlayerToPlayer(player);
                    if (p == null)
                    {
                        p = CreatePlayerFromSteamPlayer(player);

                        if (!p.self)
                        {
                            p.state = NetPlayer.State.Connecting;
                        }

                        NewPlayerJoined(p);
                    }
                    members += SteamManager.GetUsername(player) + ", ";
                }
            }

            Debug.Log(members);

            for (int i = 0; i < numPlayers; i++)
            {
                CSteamID player = (CSteamID)connectedPlayers[i].implementationObject;
                int index = GetPlayerIndexInLobby(player);

                if (index < 0)
                {
                    if (player == SteamUser.GetSteamID())
                    {
                        Debug.Log("We're not in the lobby?");
                        Disconnect();
                        return;
                    }

                    PlayerDisconnected(connectedPlayers[i]);

                    // Decrements i so the same index is checked again after PlayerDisconnected.
                    i--;
                }
            }
        }

    }

    /// <summary>
    /// Reads the chat entry into a 4096-byte buffer and logs it; nothing else acts on lobby chat
    /// here.
    /// </summary>
    private void OnLobbyChatMsg(LobbyChatMsg_t pCallback)
    {
        Debug.Log("[" + 507 + " - LobbyChatMsg] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_eChatEntryType + " -- " + pCallback.m_iChatID);

        CSteamID steamIDUser;
        byte[] data = new byte[4096];
        EChatEntryType chatEntryType;
        int bufferLength = SteamMatchmaking.GetLobbyChatEntry((CSteamID)pCallback.m_ulSteamIDLobby, (int)pCallback.m_iChatID, out steamIDUser, data, data.Length, out chatEntryType);
        Debug.Log("SteamMatchmaking.GetLobbyChatEntry(" + (CSteamID)pCallback.m_ulSteamIDLobby + ", " + (int)pCallback.m_iChatID + ", out SteamIDUser, Data, Data.Length, out ChatEntryType) : " + bufferLength + " -- " + steamIDUser + " -- " + System.Text.Encoding.UTF8.GetString(data) + " -- " + chatEntryType);
    }
    private void OnLobbyGameCreated(LobbyGameCreated_t pCallback)
    {
        Debug.Log("[" + 509 + " - LobbyGameCreated] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDGameServer + " -- " + pCallback.m_unIP + " -- " + pCallback.m_usPort);
    }

    /// <summary>
    /// Handles a lobby search. Lobbies of immediate friends playing this game come first, then
    /// Steam's results, skipping lobbies already added from friends. In join mode the first lobby
    /// not connected to within RecentConnectionsTicksLength is joined, and failing that the oldest
    /// recent connection still listed is rejoined; otherwise the collected entries go to
    /// ProcessServerListForCallback.
    /// </summary>
    private void OnLobbyMatchList(LobbyMatchList_t pCallback, bool bIOFailure)
    {
        bool receiveData = false;

        List<ServerInfo> currentServerInfos = new List<ServerInfo>((int)pCallback.m_nLobbiesMatching);
        List<ulong> addedServerIds = new List<ulong>((int)pCallback.m_nLobbiesMatching);

        int numFriends = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        for (int i = 0; i < numFriends; i++)
        {
            FriendGameInfo_t friendGameInfo;
            if (SteamFriends.GetFriendGamePlayed(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate), out friendGameInfo)
                && friendGameInfo.m_steamIDLobby.IsValid() && friendGameInfo.m_gameID == m_GameID)
            {
                CSteamID lobbyID = friendGameInfo.m_steamIDLobby;
                if (SteamGameJoining && SteamGameJoinClosest && !NetworkManager.IsRecentServerConnection(lobbyID.m_SteamID, NetworkManager.RecentConnectionsTicksLength))
                {
                    JoinLobby(lobbyID);
                    receiveData = true;
                    break;
                }
                // Placeholder with a null server name; RequestLobbyData asks Steam for the lobby's
                // data, OnLobbyDataUpdate fills the entry in when it arrives, and
                // ProcessServerListForCallback waits for that name.
                ServerInfo info = new ServerInfo(null, 0, 0, "", 2, 1, "", -1, 0);
                info.data = new CSteamID(lobbyID.m_SteamID);
                RequestLobbyData((CSteamID)info.data);
                currentServerInfos.Add(info);
                addedServerIds.Add(lobbyID.m_SteamID);
            }
        }

        if (!receiveData)
        {
            for (int i = 0; i < pCallback.m_nLobbiesMatching; i++)
            {
                CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
                if (lobbyID != NullID)
                {
                    if (SteamGameJoining && SteamGameJoinClosest && !NetworkManager.IsRecentServerConnection(lobbyID.m_SteamID, NetworkManager.RecentConnectionsTicksLength))
                    {
                        JoinLobby(lobbyID);
                        receiveData = true;
                        break;
                    }
                    if (!addedServerIds.Contains(lobbyID.m_SteamID))
                    {
                        ServerInfo info = new ServerInfo(null, 0, 0, "", 2, 1, "", -1, 0);
                        info.data = new CSteamID(lobbyID.m_SteamID);
                        RequestLobbyData((CSteamID)info.data);
                        currentServerInfos.Add(info);
                    }
                }
            }
        }

        // Prunes recent connections older than the window, then rejoins the oldest remaining one
        // if it appears among the results.
        if (SteamGameJoinClosest && !receiveData)
        {
            NetworkManager.RemoveRecentServerConnections(DateTime.Now.Ticks - RecentConnectionsTicksLength);

            int numServers = currentServerInfos.Count;

            NetworkManager.ServerConnection rs = NetworkManager.GetOldestRecentServerConnection();
            if (rs != null)
            {
                for (int i = 0; i < numServers; i++)
                {
                    if (rs.serverId == currentServerInfos[i].serverID)
                    {
                        JoinLobby((CSteamID)currentServerInfos[i].data);
                        receiveData = true;
                        break;
                    }
                }
            }
        }

        // Only one list wait runs at a time; a result that arrives while one is running is not
        // published and CurrentServerInfos keeps the earlier entries.
        if (!SteamGameJoinClosest && NetworkManager.ServerListCompleteCallback != null && !ProcessingServerList)
        {
            CurrentServerInfos = currentServerInfos.ToArray();
            StartCoroutine(ProcessServerListForCallback());
        }

        SteamGameJoinClosest = false;

        // In join mode, zero matches end the attempt and set FailedToFindMatchOnLastAttempt; any
        // matches clear that flag.
        if (SteamGameJoining)
        {
            if (pCallback.m_nLobbiesMatching <= 0)
            {
                FailedToFindMatchOnLastAttempt = true;
                SteamGameJoining = false;
            }
            else
            {
                FailedToFindMatchOnLastAttempt = false;
            }
        }
    }

    /// <summary>
    /// Being kicked from the lobby, for any reason Steam reports, ends the game connection.
    /// </summary>
    private void OnLobbyKicked(LobbyKicked_t pCallback)
    {
        Debug.Log("[" + 512 + " - LobbyKicked] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDAdmin + " -- " + pCallback.m_bKickedDueToDisconnect);
        Disconnect();
    }

    /// <summary>
    /// Only logs the creation result; the new lobby is entered through the lobby enter handlers.
    /// </summary>
    private void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + 513 + " - LobbyCreated] - " + pCallback.m_eResult + " -- " + pCallback.m_ulSteamIDLobby);
    }
    #endregion

    /// <summary>
    /// Waits one frame at a time, for at most 7 seconds, until every server entry with a lobby ID
    /// has a server name, then reports the named entries through ServerListCompleteCallback with
    /// success true. Entries still unnamed at the timeout are left out, and an empty list is
    /// reported at once.
    /// </summary>
    private IEnumerator ProcessServerListForCallback()
    {
        ProcessingServerList = true;

        float timeoutTime = Time.realtimeSinceStartup + 7;

        int numServers = CurrentServerInfos.Length;

        List<ServerInfo> validServers = new List<ServerInfo>(numServers);
        bool allFound = numServers <= 0;
        while (!allFound)
        {
            allFound = true;
            for (int i = 0; i < numServers; i++)
            {
                var info = CurrentServerInfos[i];
                // validServers.Contains keeps an entry from being added twice across passes.
                if (info != null && !validServers.Contains(info) && info.data != null)
                {
                    if (info.serverName == null)
                    {
                        allFound = false;
                    }
                    else
                    {
                        validServers.Add(info);
                    }
                }
            }

            if (Time.realtimeSinceStartup > timeoutTime)
            {
                break;
            }

            yield return null;
        }

        if (NetworkManager.ServerListCompleteCallback != null)
        {
            NetworkManager.ServerListCompleteCallback(true, validServers.ToArray());
        }

        ProcessingServerList = false;
    }

    /// <summary>
    /// Holds one split payload and its sender while it waits in packetQueue; every caller in this
    /// class passes 0 for temp.
    /// </summary>
    private class SteamP2PPacket
    {
        public byte temp;
        public byte[] data;
        public CSteamID sender;

        public SteamP2PPacket(byte temp, byte[] data, CSteamID sender)
        {
            this.temp = temp;
            this.data = data;
            this.sender = sender;
        }
    }
}
