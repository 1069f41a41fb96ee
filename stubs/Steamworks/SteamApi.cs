// Stand-in for Steamworks.NET (SteamAPI, SteamUser, SteamFriends, SteamUGC, SteamUserStats, SteamMatchmaking,
// SteamNetworking, SteamRemoteStorage, SteamApps, SteamUtils, SteamClient): written from the game's calls.
// Steam is not running: Init() and RestartAppIfNecessary() answer false and every call returns the invalid
// handle / failure value. Only a test's own call to SteamAPI.SignInForTests puts it into a signed-in state
// (identity, app id, stats and cloud files held in memory; Workshop, lobbies and P2P still answer nothing).
using System.Collections.Generic;

namespace Steamworks
{
    public static partial class SteamAPI
    {
        internal static bool SignedIn;
        internal static uint AppId;
        internal static ulong SteamId;
        internal static string PersonaName = "";
        internal static readonly Dictionary<string, object> Stats = new Dictionary<string, object>();
        internal static readonly HashSet<string> Achievements = new HashSet<string>();
        internal static readonly List<KeyValuePair<string, byte[]>> CloudFiles = new List<KeyValuePair<string, byte[]>>();

        // Test hook: only tests call this, to run the game's code behind the Steam checks.
        public static void SignInForTests(uint appId, ulong steamId, string personaName)
        {
            // Stats, achievements and cloud files from an earlier sign-in are kept, and only
            // SignOutForTests clears them.
            SignedIn = true; AppId = appId; SteamId = steamId; PersonaName = personaName ?? "";
        }

        public static void SignOutForTests()
        {
            SignedIn = false; AppId = 0; SteamId = 0; PersonaName = "";
            Stats.Clear(); Achievements.Clear(); CloudFiles.Clear();
        }

        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }
        public static bool Init() { return SignedIn; }
        /// <summary>
        /// This dispatches nothing, so no Callback or CallResult the game registers ever fires. In
        /// Steamworks.NET this call pumps Steam's pending callbacks.
        /// </summary>
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static partial class Packsize { public static bool Test() { return true; } }
    public static partial class DllCheck { public static bool Test() { return true; } }
    public static partial class SteamClient { public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { } }

    public static partial class SteamUtils
    {
        public static AppId_t GetAppID() { return SteamAPI.SignedIn ? new AppId_t(SteamAPI.AppId) : AppId_t.Invalid; }
    }

    public static partial class SteamApps
    {
        public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize) { pchName = ""; return false; }
        /// <summary>
        /// This gives a fixed "english" once signed in. Steam gives the language the user chose for
        /// the game.
        /// </summary>
        public static string GetCurrentGameLanguage() { return SteamAPI.SignedIn ? "english" : ""; }
    }

    public static partial class SteamUser
    {
        public static bool BLoggedOn() { return SteamAPI.SignedIn; }
        public static CSteamID GetSteamID() { return SteamAPI.SignedIn ? new CSteamID(SteamAPI.SteamId) : CSteamID.Nil; }
        /// <summary>
        /// The handle stays invalid, with no ticket bytes, even after a test sign-in. Steam returns
        /// a ticket handle and writes the ticket into pTicket.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket) { pcbTicket = 0; return HAuthTicket.Invalid; }
        public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
    }

    public static partial class SteamFriends
    {
        public static string GetPersonaName() { return SteamAPI.PersonaName; }
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            // Only the signed-in user's own id gets a name, and any other id gives an empty
            // string. Steam names known friends.
            return SteamAPI.SignedIn && steamIDFriend.m_SteamID == SteamAPI.SteamId ? SteamAPI.PersonaName : "";
        }
        /// <summary>
        /// This answers false for every user. In Steam, false means the details are already at
        /// hand, so a caller reads the name at once and gets the empty string above.
        /// </summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }
        public static bool SetRichPresence(string pchKey, string pchValue) { return false; }
        public static void ClearRichPresence() { }
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { }
        public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo) { pFriendGameInfo = default; return false; }
    }

    public static partial class SteamNetworking
    {
        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) { return false; }
        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0) { pcubMsgSize = 0; return false; }
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            pcubMsgSize = 0; psteamIDRemote = CSteamID.Nil; return false;
        }
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0) { return false; }
    }

    public static partial class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) { return SteamAPICall_t.Invalid; }
        public static void LeaveLobby(CSteamID steamIDLobby) { }
        public static SteamAPICall_t RequestLobbyList() { return SteamAPICall_t.Invalid; }
        public static CSteamID GetLobbyByIndex(int iLobby) { return CSteamID.Nil; }
        public static bool RequestLobbyData(CSteamID steamIDLobby) { return false; }
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) { return ""; }
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) { return false; }
        public static int GetLobbyDataCount(CSteamID steamIDLobby) { return 0; }
        public static int GetNumLobbyMembers(CSteamID steamIDLobby) { return 0; }
        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) { return CSteamID.Nil; }
        public static int GetLobbyMemberLimit(CSteamID steamIDLobby) { return 0; }
        public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers) { return false; }
        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) { return CSteamID.Nil; }
        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType) { return false; }
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee) { return false; }
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) { return false; }
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = CSteamID.Nil; peChatEntryType = default; return 0;
        }
        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) { }
        public static void AddRequestLobbyListNumericalFilter(string pchKeyToMatch, int nValueToMatch, ELobbyComparison eComparisonType) { }
        public static void AddRequestLobbyListNearValueFilter(string pchKeyToMatch, int nValueToBeCloseTo) { }
        public static void AddRequestLobbyListFilterSlotsAvailable(int nSlotsAvailable) { }
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter) { }
        public static void AddRequestLobbyListResultCountFilter(int cMaxResults) { }
        public static void AddRequestLobbyListCompatibleMembersFilter(CSteamID steamIDLobby) { }
    }

    public static partial class SteamRemoteStorage
    {
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            // A copy of the first cubData bytes is kept, replacing a file of the same name in
            // place so its index stays. Unlike Steam Cloud, no quota is checked.
            if (!SteamAPI.SignedIn || pchFile == null || pvData == null || cubData < 0 || cubData > pvData.Length) return false;
            var data = new byte[cubData];
            System.Array.Copy(pvData, data, cubData);
            int i = SteamAPI.CloudFiles.FindIndex(f => f.Key == pchFile);
            var entry = new KeyValuePair<string, byte[]>(pchFile, data);
            if (i >= 0) SteamAPI.CloudFiles[i] = entry; else SteamAPI.CloudFiles.Add(entry);
            return true;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!SteamAPI.SignedIn || pvData == null) return 0;
            int i = SteamAPI.CloudFiles.FindIndex(f => f.Key == pchFile);
            if (i < 0) return 0;
            byte[] data = SteamAPI.CloudFiles[i].Value;
            // This copies the smallest of the request, the stored size and the buffer length. A
            // 10-byte file read with cubDataToRead 16 into an 8-byte buffer copies 8.
            int n = System.Math.Min(System.Math.Min(cubDataToRead, data.Length), pvData.Length);
            System.Array.Copy(data, pvData, n);
            return n;
        }

        public static int GetFileCount() { return SteamAPI.SignedIn ? SteamAPI.CloudFiles.Count : 0; }

        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
        {
            pnFileSizeInBytes = 0;
            if (!SteamAPI.SignedIn || iFile < 0 || iFile >= SteamAPI.CloudFiles.Count) return "";
            pnFileSizeInBytes = SteamAPI.CloudFiles[iFile].Value.Length;
            return SteamAPI.CloudFiles[iFile].Key;
        }
    }

    public static partial class SteamUserStats
    {
        /// <summary>
        /// This returns true once signed in, but no UserStatsReceived_t callback follows. In Steam
        /// the game waits for that callback before reading stats.
        /// </summary>
        public static bool RequestCurrentStats() { return SteamAPI.SignedIn; }
        public static bool StoreStats() { return SteamAPI.SignedIn; }
        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!SteamAPI.SignedIn || pchName == null || !SteamAPI.Stats.TryGetValue(pchName, out object v) || !(v is int i)) return false;
            pData = i; return true;
        }
        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            if (!SteamAPI.SignedIn || pchName == null || !SteamAPI.Stats.TryGetValue(pchName, out object v) || !(v is float f)) return false;
            pData = f; return true;
        }
        /// <summary>
        /// Any name is accepted and created, and the int and float overloads overwrite each other,
        /// so after SetStat(name, 3) the float GetStat fails. Steam only accepts stats defined for
        /// the app.
        /// </summary>
        public static bool SetStat(string pchName, int nData) { if (!SteamAPI.SignedIn || pchName == null) return false; SteamAPI.Stats[pchName] = nData; return true; }
        public static bool SetStat(string pchName, float fData) { if (!SteamAPI.SignedIn || pchName == null) return false; SteamAPI.Stats[pchName] = fData; return true; }
        /// <summary>
        /// This reports success for any name while signed in, and achieved only if SetAchievement
        /// stored the name. Steam fails for names not defined for the app.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = SteamAPI.SignedIn && pchName != null && SteamAPI.Achievements.Contains(pchName);
            return SteamAPI.SignedIn && pchName != null;
        }
        public static bool SetAchievement(string pchName) { if (!SteamAPI.SignedIn || pchName == null) return false; SteamAPI.Achievements.Add(pchName); return true; }
        /// <summary>
        /// Leaderboards answer nothing even after a test sign-in: the call handle is invalid, so no
        /// result arrives.
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd) { return SteamAPICall_t.Invalid; }
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default; return false;
        }
    }

    public static partial class SteamUGC
    {
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) { return UGCQueryHandle_t.Invalid; }
        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage) { return UGCQueryHandle_t.Invalid; }
        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return UGCQueryHandle_t.Invalid; }
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return SteamAPICall_t.Invalid; }
        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { return false; }
        public static bool SetMatchAnyTag(UGCQueryHandle_t handle, bool bMatchAnyTag) { return false; }
        public static bool SetReturnTotalOnly(UGCQueryHandle_t handle, bool bReturnTotalOnly) { return false; }
        public static bool SetReturnKeyValueTags(UGCQueryHandle_t handle, bool bReturnKeyValueTags) { return false; }
        public static bool AddRequiredTag(UGCQueryHandle_t handle, string pTagName) { return false; }
        public static bool AddRequiredKeyValueTag(UGCQueryHandle_t handle, string pKey, string pValue) { return false; }
        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails) { pDetails = default; return false; }
        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize) { pchURL = ""; return false; }
        public static bool GetQueryUGCStatistic(UGCQueryHandle_t handle, uint index, EItemStatistic eStatType, out ulong pStatValue) { pStatValue = 0; return false; }
        public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t handle, uint index) { return 0; }
        public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t handle, uint index, uint keyValueTagIndex, out string pchKey, uint cchKeySize, out string pchValue, uint cchValueSize)
        {
            pchKey = ""; pchValue = ""; return false;
        }
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPICall_t.Invalid; }
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) { return false; }
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }
        public static bool RemoveItemKeyValueTags(UGCUpdateHandle_t handle, string pchKey) { return false; }
        public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue) { return false; }
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t AddItemToFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t RemoveItemFromFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static uint GetNumSubscribedItems() { return 0; }
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }
        public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return 0; }
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0; pchFolder = ""; punTimeStamp = 0; return false;
        }
        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            punBytesDownloaded = 0; punBytesTotal = 0; return false;
        }
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }
        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t StopPlaytimeTrackingForAllItems() { return SteamAPICall_t.Invalid; }
    }
}
