// Stand-in for Steamworks.NET (ids, handles, enums, callback structs, Callback<T>/CallResult<T>): plain types written from the game's calls.
// Steam never runs here, so no callback or call result is ever delivered.
using System;

namespace Steamworks
{
    public partial struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public static readonly CSteamID Nil = new CSteamID(0);
        public CSteamID(ulong id) { m_SteamID = id; }
        /// <summary>
        /// Any nonzero id counts as valid in this stub. Steamworks.NET's IsValid also checks the
        /// account type and universe bits, and rejects an individual account whose account ID is
        /// zero, so some ids it refuses pass here.
        /// </summary>
        public bool IsValid() { return m_SteamID != 0; }
        public AccountID_t GetAccountID() { return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFul)); }
        public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
        public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID o && Equals(o); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public partial struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
        public override string ToString() { return m_AccountID.ToString(); }
    }

    public partial struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public static readonly AppId_t Invalid = new AppId_t(0);
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
        public static explicit operator uint(AppId_t id) { return id.m_AppId; }
        public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
        public static bool operator !=(AppId_t a, AppId_t b) { return a.m_AppId != b.m_AppId; }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public override bool Equals(object obj) { return obj is AppId_t o && Equals(o); }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public partial struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public AppId_t AppID() { return new AppId_t((uint)(m_GameID & 0xFFFFFFul)); }
        public static explicit operator ulong(CGameID id) { return id.m_GameID; }
        public static bool operator ==(CGameID a, CGameID b) { return a.m_GameID == b.m_GameID; }
        public static bool operator !=(CGameID a, CGameID b) { return a.m_GameID != b.m_GameID; }
        public bool Equals(CGameID other) { return m_GameID == other.m_GameID; }
        public override bool Equals(object obj) { return obj is CGameID o && Equals(o); }
        public override int GetHashCode() { return m_GameID.GetHashCode(); }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public partial struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public ulong m_PublishedFileId;
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0);
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public static explicit operator PublishedFileId_t(ulong value) { return new PublishedFileId_t(value); }
        public static explicit operator ulong(PublishedFileId_t id) { return id.m_PublishedFileId; }
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) { return a.m_PublishedFileId == b.m_PublishedFileId; }
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) { return a.m_PublishedFileId != b.m_PublishedFileId; }
        public bool Equals(PublishedFileId_t other) { return m_PublishedFileId == other.m_PublishedFileId; }
        public override bool Equals(object obj) { return obj is PublishedFileId_t o && Equals(o); }
        public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public partial struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public ulong m_SteamAPICall;
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(Constants.k_uAPICallInvalid);
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall == b.m_SteamAPICall; }
        public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall != b.m_SteamAPICall; }
        public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
        public override bool Equals(object obj) { return obj is SteamAPICall_t o && Equals(o); }
        public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public partial struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
    {
        public ulong m_UGCQueryHandle;
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(Constants.k_UGCQueryHandleInvalid);
        public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }
        public static bool operator ==(UGCQueryHandle_t a, UGCQueryHandle_t b) { return a.m_UGCQueryHandle == b.m_UGCQueryHandle; }
        public static bool operator !=(UGCQueryHandle_t a, UGCQueryHandle_t b) { return a.m_UGCQueryHandle != b.m_UGCQueryHandle; }
        public bool Equals(UGCQueryHandle_t other) { return m_UGCQueryHandle == other.m_UGCQueryHandle; }
        public override bool Equals(object obj) { return obj is UGCQueryHandle_t o && Equals(o); }
        public override int GetHashCode() { return m_UGCQueryHandle.GetHashCode(); }
        public override string ToString() { return m_UGCQueryHandle.ToString(); }
    }

    public partial struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        public ulong m_UGCUpdateHandle;
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(Constants.k_UGCUpdateHandleInvalid);
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
        public static bool operator ==(UGCUpdateHandle_t a, UGCUpdateHandle_t b) { return a.m_UGCUpdateHandle == b.m_UGCUpdateHandle; }
        public static bool operator !=(UGCUpdateHandle_t a, UGCUpdateHandle_t b) { return a.m_UGCUpdateHandle != b.m_UGCUpdateHandle; }
        public bool Equals(UGCUpdateHandle_t other) { return m_UGCUpdateHandle == other.m_UGCUpdateHandle; }
        public override bool Equals(object obj) { return obj is UGCUpdateHandle_t o && Equals(o); }
        public override int GetHashCode() { return m_UGCUpdateHandle.GetHashCode(); }
        public override string ToString() { return m_UGCUpdateHandle.ToString(); }
    }

    public partial struct UGCHandle_t : IEquatable<UGCHandle_t>
    {
        public ulong m_UGCHandle;
        public static readonly UGCHandle_t Invalid = new UGCHandle_t(ulong.MaxValue);
        public UGCHandle_t(ulong value) { m_UGCHandle = value; }
        public static bool operator ==(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle == b.m_UGCHandle; }
        public static bool operator !=(UGCHandle_t a, UGCHandle_t b) { return a.m_UGCHandle != b.m_UGCHandle; }
        public bool Equals(UGCHandle_t other) { return m_UGCHandle == other.m_UGCHandle; }
        public override bool Equals(object obj) { return obj is UGCHandle_t o && Equals(o); }
        public override int GetHashCode() { return m_UGCHandle.GetHashCode(); }
        public override string ToString() { return m_UGCHandle.ToString(); }
    }

    public partial struct HAuthTicket
    {
        public uint m_HAuthTicket;
        public static readonly HAuthTicket Invalid = new HAuthTicket(Constants.k_HAuthTicketInvalid);
        public HAuthTicket(uint value) { m_HAuthTicket = value; }
        public override string ToString() { return m_HAuthTicket.ToString(); }
    }

    public partial struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public override string ToString() { return m_SteamLeaderboard.ToString(); }
    }

    public partial struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
    }

    public static partial class Constants
    {
        public const ulong k_uAPICallInvalid = 0x0;
        public const ulong k_UGCQueryHandleInvalid = 0xffffffffffffffff;
        public const ulong k_UGCUpdateHandleInvalid = 0xffffffffffffffff;
        public const uint k_HAuthTicketInvalid = 0;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    // Enums: the values the game names; the flag values are bits because the game masks them.
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8, k_EResultFileNotFound = 9 }
    public enum EP2PSend { k_EP2PSendUnreliable = 0, k_EP2PSendUnreliableNoDelay = 1, k_EP2PSendReliable = 2 }
    [Flags] public enum EItemState { k_EItemStateSubscribed = 1, k_EItemStateInstalled = 4, k_EItemStateNeedsUpdate = 8, k_EItemStateDownloading = 16, k_EItemStateDownloadPending = 32 }
    public enum EUGCMatchingUGCType { k_EUGCMatchingUGCType_Items = 0 }
    public enum EItemStatistic { k_EItemStatistic_NumUniqueSubscriptions = 3, k_EItemStatistic_NumUniqueFavorites = 4, k_EItemStatistic_NumUniqueFollowers = 5 }
    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2 }
    public enum EUGCQuery { k_EUGCQuery_RankedByPublicationDate = 1 }
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }
    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1, k_ELeaderboardDataRequestFriends = 2 }
    public enum ELobbyComparison { k_ELobbyComparisonEqual = 0 }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1 }
    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPrivate = 2 }
    [Flags] public enum EFriendFlags { k_EFriendFlagImmediate = 4 }
    public enum EUserUGCList { k_EUserUGCList_Published = 0, k_EUserUGCList_Favorited = 3 }
    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_LastUpdatedDesc = 3 }
    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default = 0 }
    /// <summary>
    /// No members are named in this stub, while Steamworks.NET's EChatEntryType names the kinds of
    /// chat entry, such as k_EChatEntryTypeChatMsg; values can still be cast from integers.
    /// </summary>
    public enum EChatEntryType { }
    /// <summary>
    /// Also empty here, where Steamworks.NET names the distance filters from
    /// k_ELobbyDistanceFilterClose to k_ELobbyDistanceFilterWorldwide.
    /// </summary>
    public enum ELobbyDistanceFilter { }

    // Callback<T>: holds the handler; Steam never runs here, so it is never called.
    public sealed partial class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        DispatchDelegate m_Func;
        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
        /// <summary>
        /// The handler is only stored, and a null one is accepted. The Steamworks.NET constructor
        /// throws on a null handler and registers the callback with its dispatcher, so there it
        /// would be run from SteamAPI.RunCallbacks.
        /// </summary>
        public Callback(DispatchDelegate func) { m_Func = func; }
    }

    // CallResult<T>: holds the handler and the call it waits for; an invalid call never completes.
    public sealed partial class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate m_Func;
        SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;
        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }
        public CallResult(APIDispatchDelegate func = null) { m_Func = func; }
        /// <summary>
        /// Only the handler and the handle are stored, and a call that ends with no handler at all
        /// goes unnoticed. Steamworks.NET's Set throws when neither this call nor the constructor
        /// supplied one, unregisters any earlier pending call, and registers the new handle with
        /// its dispatcher.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            m_hAPICall = hAPICall;
        }
    }

    // Callback structs: the fields the game reads.
    public partial struct GameOverlayActivated_t { public byte m_bActive; }
    public partial struct PersonaStateChange_t { public ulong m_ulSteamID; }
    public partial struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }
    public partial struct P2PSessionConnectFail_t { public CSteamID m_steamIDRemote; public byte m_eP2PSessionError; }
    public partial struct SocketStatusCallback_t { public uint m_hSocket; public uint m_hListenSocket; public CSteamID m_steamIDRemote; public int m_eSNetSocketState; }
    public partial struct LobbyInvite_t { public ulong m_ulSteamIDUser; public ulong m_ulSteamIDLobby; public ulong m_ulGameID; }
    public partial struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
    public partial struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
    public partial struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }
    public partial struct LobbyChatUpdate_t { }
    public partial struct LobbyChatMsg_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDUser; public byte m_eChatEntryType; public uint m_iChatID; }
    public partial struct LobbyGameCreated_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDGameServer; public uint m_unIP; public ushort m_usPort; }
    public partial struct LobbyKicked_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDAdmin; public byte m_bKickedDueToDisconnect; }
    public partial struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public partial struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public partial struct FriendGameInfo_t { public CGameID m_gameID; public CSteamID m_steamIDLobby; }

    public partial struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
    public partial struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
    public partial struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; public uint m_nCurProgress; public uint m_nMaxProgress; }
    public partial struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
    public partial struct LeaderboardScoreUploaded_t { public byte m_bSuccess; public SteamLeaderboard_t m_hSteamLeaderboard; public int m_nScore; public byte m_bScoreChanged; public int m_nGlobalRankNew; public int m_nGlobalRankPrevious; }
    public partial struct LeaderboardScoresDownloaded_t { public SteamLeaderboard_t m_hSteamLeaderboard; public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
    public partial struct LeaderboardEntry_t { public CSteamID m_steamIDUser; public int m_nGlobalRank; public int m_nScore; }
    public partial struct ValidateAuthTicketResponse_t { public CSteamID m_SteamID; public int m_eAuthSessionResponse; public CSteamID m_OwnerSteamID; }
    public partial struct MicroTxnAuthorizationResponse_t { public uint m_unAppID; public ulong m_ulOrderID; public byte m_bAuthorized; }
    public partial struct EncryptedAppTicketResponse_t { public EResult m_eResult; }
    public partial struct GetAuthSessionTicketResponse_t { public HAuthTicket m_hAuthTicket; public EResult m_eResult; }
    public partial struct StoreAuthURLResponse_t { public string m_szURL; }

    public partial struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public EWorkshopFileType m_eFileType;
        public AppId_t m_nCreatorAppID;
        public AppId_t m_nConsumerAppID;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public ulong m_ulSteamIDOwner;
        public uint m_rtimeCreated;
        public uint m_rtimeUpdated;
        public uint m_rtimeAddedToUserList;
        public ERemoteStoragePublishedFileVisibility m_eVisibility;
        public bool m_bBanned;
        public bool m_bAcceptedForUse;
        public bool m_bTagsTruncated;
        public string m_rgchTags;
        public UGCHandle_t m_hFile;
        public UGCHandle_t m_hPreviewFile;
        public string m_pchFileName;
        public int m_nFileSize;
        public int m_nPreviewFileSize;
        public string m_rgchURL;
        public uint m_unVotesUp;
        public uint m_unVotesDown;
        public float m_flScore;
        public uint m_unNumChildren;
    }

    public partial struct SteamUGCQueryCompleted_t { public const int k_iCallback = 3401; public UGCQueryHandle_t m_handle; public EResult m_eResult; public uint m_unNumResultsReturned; public uint m_unTotalMatchingResults; public bool m_bCachedData; }
    public partial struct SteamUGCRequestUGCDetailsResult_t { public const int k_iCallback = 3402; public SteamUGCDetails_t m_details; public bool m_bCachedData; }
    public partial struct CreateItemResult_t { public const int k_iCallback = 3403; public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; public bool m_bUserNeedsToAcceptWorkshopLegalAgreement; }
    public partial struct SubmitItemUpdateResult_t { public const int k_iCallback = 3404; public EResult m_eResult; public bool m_bUserNeedsToAcceptWorkshopLegalAgreement; }
    public partial struct ItemInstalled_t { public const int k_iCallback = 3405; public AppId_t m_unAppID; public PublishedFileId_t m_nPublishedFileId; }
    public partial struct DownloadItemResult_t { public const int k_iCallback = 3406; public AppId_t m_unAppID; public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; }
    public partial struct UserFavoriteItemsListChanged_t { public const int k_iCallback = 3407; public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; public bool m_bWasAddRequest; }
    public partial struct SetUserItemVoteResult_t { public const int k_iCallback = 3408; public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; public bool m_bVoteUp; }
    public partial struct GetUserItemVoteResult_t { public const int k_iCallback = 3409; public PublishedFileId_t m_nPublishedFileId; public EResult m_eResult; public bool m_bVotedUp; public bool m_bVotedDown; public bool m_bVoteSkipped; }
    public partial struct RemoteStorageSubscribePublishedFileResult_t { public const int k_iCallback = 1313; public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; }
    public partial struct RemoteStorageUnsubscribePublishedFileResult_t { public const int k_iCallback = 1315; public EResult m_eResult; public PublishedFileId_t m_nPublishedFileId; }
    public partial struct RemoteStoragePublishedFileSubscribed_t { public const int k_iCallback = 1321; public PublishedFileId_t m_nPublishedFileId; public AppId_t m_nAppID; }
    public partial struct RemoteStoragePublishedFileUnsubscribed_t { public const int k_iCallback = 1322; public PublishedFileId_t m_nPublishedFileId; public AppId_t m_nAppID; }
}
