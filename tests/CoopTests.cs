using System;
using System.Linq;
using TNet;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Online co-op, hosted on this machine through the game's TNet network manager.
public class CoopTests
{
    [Fact]
    public void CoopHostsALocalTNetSessionFromTheCoopScreenWhereAPackedRfcReachesItsObjectAndAJoinWithNoServerFails()
    {
        Game.ToMainMenu();
        // The PC managers hold the Steam manager, and nothing in the game adds the TNet one (no define, setting or
        // menu choice picks it: it is the network layer's TNet build, which only its network test scripts use).
        // With Steam off the Steam manager can't host, so the TNet manager takes its place for this session.
        Object.DestroyImmediate(GameBoot.Managers.GetComponent<SteamNetworkManager>());
        var net = GameBoot.Managers.AddComponent<TNetNetworkManager>();
        int seed = NetworkManager.SessionRandomSeed;
        try
        {
            Assert.Same(net, NetworkManager.Instance);
            Assert.False(SteamNetworkManager.JoinLobby(new Steamworks.CSteamID(109775240917245952UL)));

            // Joining a server on this machine while none runs fails through OnNetworkConnect(false).
            int logStart = Game.Log.Count;
            Assert.True(NetworkManager.Instance.JoinServer(new ServerInfo { serverName = "Coop", serverIP = "localhost" }));
            Assert.False(NetworkManager.IsMultiplayer);
            Assert.Contains(Game.Log.Skip(logStart), l => l == "Warning: Failed to connect to server");

            // The main menu's Co-op button shows the co-op screen; Host names the game, Host Public starts it.
            var mainMenu = Object.FindObjectOfType<FinalMenuMainMenu>();
            mainMenu.ScenariosCoop();
            var coop = mainMenu.coopGroup.GetComponent<FinalMenuMultiplayer>();
            EngineLoop.RunFrames(2);
            coop.ButtonHost();
            coop.ButtonHostPublic();
            EngineLoop.RunFrames(2);
            Assert.True(NetworkManager.IsMultiplayerAndHost && NetworkManager.IsMultiplayer && TNManager.isInChannel);
            Assert.Equal(GameManager.GetUsername() + "'s Game", ServerListManager.thisServer.serverName);
            Assert.True(NetworkManager.Instance.IsVersionCompatible(ServerListManager.thisServer.version));

            // The managers' synced object: a session-info RFC packed by PrepareTNObjectPacket reaches SyncSessionInfo.
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.All, false, null, GameBoot.Managers.GetComponent<TNObject>(), 217, seed + 1, new ulong[] { 1UL }, "Disco", -1, 0UL);
            Assert.Equal(seed + 1, NetworkManager.SessionRandomSeed);
            Assert.Equal("Disco", NetworkManager.CurrentServerLevelName);

            // Play: the co-op screen's level picker (scenario mode, first scenario) runs the host's load.
            logStart = Game.Log.Count;
            coop.ButtonPlay();
            Assert.True(Game.RunUntil(() => Game.Scene == "BikerBar" && !NetSceneManager.Instance.IsLoading() && !NetSceneManager.BeginningLevel, 3000));
            Assert.Contains(Game.Log.Skip(logStart), l => l == "Log: Sent Level Load message to clients. BikerBar");
            Assert.True(NetworkManager.IsMultiplayerAndHost);
            Assert.NotNull(CharacterManager.player);
            Assert.Same(CharacterManager.player, EntityManager.MainPlayer);
            Assert.Contains(Game.Log.Skip(logStart), l => l == "Log: Level ready to begin");
            Assert.NotNull(Object.FindObjectOfType<WinLoseUI>().anyLevelSelect);

            // Chat: the level's chat box (added in multiplayer); a line typed in it, then what Return runs (keys
            // can't be pressed on the stand-in), and the box shows the line.
            var chat = Object.FindObjectOfType<ChatUI>();
            Assert.NotNull(chat);
            chat.chatInput.text = " gg ";
            NetChat.AddChatMessage(GameManager.GetUsername(), chat.chatInput.text.Trim());
            NetworkManager.SendChatMessage(chat.chatInput.text.Trim());
            EngineLoop.RunFrames(2);
            Assert.Contains("gg", chat.chatList.text);
            Assert.DoesNotContain(Game.Log.Skip(logStart), l => l.StartsWith("Exception") && (l.Contains("Chat") || l.Contains("Net")));

            NetworkManager.Instance.Disconnect();
            Assert.False(NetworkManager.IsMultiplayer || TNManager.isConnected);
        }
        finally
        {
            NetworkManager.SessionRandomSeed = seed;
            NetChat.ClearMessages();
            Object.DestroyImmediate(net);
            GameBoot.Managers.AddComponent<SteamNetworkManager>();
            Game.ToMainMenu();
        }
        Assert.False(PTTRPlayer.SlowBo);
    }

    // The co-op screen's two tabs: the left slot holds the first, the center slot the second. A press on the
    // center slot while the second tab shows keeps it.
    [Fact]
    public void CoopScreenCenterTabPressedOnTheSecondTabKeepsIt()
    {
        Game.ToMainMenu();
        var mainMenu = Object.FindObjectOfType<FinalMenuMainMenu>();
        mainMenu.ScenariosCoop();
        var coop = mainMenu.coopGroup.GetComponent<FinalMenuMultiplayer>();
        var tabs = coop.tabMenu;
        int saved = tabs.currentTabIndex;
        EngineLoop.RunFrames(2);
        try
        {
            tabs.LeftTabButtonPressed();
            Assert.Equal(0, tabs.currentTabIndex);
            tabs.CenterTabButtonPressed();
            Assert.Equal(1, tabs.currentTabIndex);
            tabs.CenterTabButtonPressed();
            Assert.Equal(1, tabs.currentTabIndex);
            Assert.True(tabs.tabObjects[1].activeSelf && !tabs.tabObjects[0].activeSelf);
        }
        finally
        {
            tabs.SetToTabIndex(saved);
            coop.ButtonBack();
            EngineLoop.RunFrames(2);
        }
    }
}

public class CoopRulesTests
{
    [Fact]
    public void OnlyTheSixLevelFreeMessageTypesAreNotSceneSpecific()
    {
        foreach (byte type in new byte[] { 1, 8, 9, 13, 46, 50 })
            Assert.False(PTTRNet.IsPacketSceneSpecific(type));
        foreach (byte type in new byte[] { 0, 2, 7, 12, 45, 47, 49, 51, 127 })
            Assert.True(PTTRNet.IsPacketSceneSpecific(type));
    }

    [Fact]
    public void PacketIdsCarryTheLevelBitAndOnlyRfcsBelow200AreTiedToIt()
    {
        uint saved = NetworkManager.CurrentLevelPacketID;
        try
        {
            NetworkManager.CurrentLevelPacketID = 256;
            Assert.Equal(8 | 128, NetworkManager.InsertLevelPacketIDIntoUpperBit(8));
            Assert.Equal(new byte[] { 5, 3 | 128 }, PTTRNet.OneByteArray(5, 3));
            NetworkManager.SwapCurrentLevelPacketID();
            Assert.Equal(0u, NetworkManager.CurrentLevelPacketID);
            Assert.Equal(8, NetworkManager.InsertLevelPacketIDIntoUpperBit(8 | 128));

            NetworkManager.DecodeUID((77u << 9) + 256 + 213, out uint obj, out uint level, out byte rfc);
            Assert.Equal((77u, 256u, (byte)213), (obj, level, rfc));
            Assert.True(PTTRNet.PacketAllowedThisSceneID(213, 256));
            Assert.False(PTTRNet.PacketAllowedThisSceneID(111, 256));
            Assert.True(PTTRNet.PacketAllowedThisSceneID(111, 0));
        }
        finally
        {
            NetworkManager.CurrentLevelPacketID = saved;
        }
    }

    [Fact]
    public void CompressionKeepsDirectionsSignsAndHalfPrecisionPositions()
    {
        foreach (Vector3 v in new[] { new Vector3(1f, 0f, 0f), new Vector3(-0.6f, 0.8f, 0f), new Vector3(0.2f, -0.3f, -0.93f) })
        {
            Vector3 back = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(JALVIRIOCompression.CompressDirectionVectorToUInt16(v.normalized));
            Assert.True(Vector3.Angle(v, back) < 2f, v + " came back as " + back);
        }
        Vector3 position = new Vector3(12.5f, -3.25f, 1000f);
        Assert.Equal(position, JALVIRIOCompression.DecompressVector3From6Bytes(JALVIRIOCompression.CompressVector3To6Bytes(position), 0));
        Assert.Equal(128, JALVIRIOCompression.Float01ToByte(0.5f));
        Assert.Equal(255, JALVIRIOCompression.Float01ToByte(1f));
    }

    [Fact]
    public void OnlyTheSameVersionIsCompatible()
    {
        Game.Boot();
        var saved = NetworkManager.CompatibleVersions.ToList();
        try
        {
            Assert.True(NetworkManager.Instance.IsVersionCompatible(PaintTheTownRed.RuntimeVersion));
            Assert.False(NetworkManager.Instance.IsVersionCompatible(PaintTheTownRed.RuntimeVersion + ".1"));
            NetworkManager.CompatibleVersions.Clear();
            Assert.True(NetworkManager.Instance.IsVersionCompatible(PaintTheTownRed.RuntimeVersion));
            Assert.False(NetworkManager.Instance.IsVersionCompatible(""));
            Assert.False(PaintTheTownRed.CompatibleMultiplayerVersion("1.0.3", "1.0.30"));
        }
        finally
        {
            NetworkManager.CompatibleVersions.Clear();
            NetworkManager.CompatibleVersions.AddRange(saved);
        }
    }

    [Fact]
    public void LevelDropdownIndicesMapToLevelNamesAndBackWithTheArenaId()
    {
        for (int index = 0; index < 6; index++)
            Assert.Equal(index, MultiplayerMenu.LevelDropdownIndexFromLevelName(MultiplayerMenu.GetLevelNameFromDropdownIndex(index, out int arenaId), arenaId));
    }
}
