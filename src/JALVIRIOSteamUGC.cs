/*
 * Wraps the Steam Workshop (SteamUGC) API for levels, texture packs and music packs: it queries,
 * subscribes, downloads, uploads, votes and favourites, and keeps static caches of what the user
 * has. Requests go out through SteamUGC, and replies come back through the CallResult and Callback
 * objects that the lazily created singleton registers in Init. Query replies are routed through
 * the ActiveQueries table to a per-query completion delegate. GetSubscribedLevels is the hub: it
 * rebuilds InstalledLevels from Steam's item states and folders, sends a details query whose reply
 * fills each entry, and then rebuilds the texture and music pack lists. Uploads share one static
 * UploadData that runs create, then submit, then the caller's callback, and listeners learn of
 * changes through SubscribedLevelsChangedCallback, either directly or through the flag that Update
 * polls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

/// <summary>
/// Holds the per-instance Steam CallResult and Callback objects, while most data and entry points
/// are static; the static methods reach those objects through Instance, so the singleton has to
/// exist before any reply can be delivered.
/// </summary>
public class JALVIRIOSteamUGC
{
    /// <summary>
    /// Lazily creates the single instance on first access and registers its Steam handlers; every
    /// static method that sets a CallResult goes through here, so the first such call is what
    /// brings the handlers up.
    /// </summary>
    public static JALVIRIOSteamUGC Instance
    {
        get
        {
            if (_Instance == null)
            {
                // _Instance is assigned before Init runs because Init's closing queries call
                // static methods that read Instance again; if the order were reversed, each of
                // those reads would see null and start creating instances without end.
                _Instance = new JALVIRIOSteamUGC();
                _Instance.Init();
            }

            return _Instance;
        }
    }

    /// <summary>
    /// Turns the HaveSubscribedLevelsChanged flag into one round of listener calls, so code that
    /// should not call listeners directly can set the flag and have them run on the next Update.
    /// </summary>
    public static void Update()
    {
        if (HaveSubscribedLevelsChanged)
        {
            // The flag is cleared before the listeners run, so a listener that sets it again is
            // served on the following Update instead of being lost.
            HaveSubscribedLevelsChanged = false;
            if(SubscribedLevelsChangedCallback != null)
            {
                SubscribedLevelsChangedCallback();
            }
        }
    }


    /// <summary>
    /// Registers the bookkeeping object for a query handle. OnSteamUGCQueryCompleted looks the
    /// handle up with the indexer and would throw if it were missing, so every sent query must be
    /// added here before Steam callbacks are run. Assigning by index replaces any entry with the
    /// same handle.
    /// </summary>
    public static void AddQuery(UGCQueryHandle_t queryHandle, UGCQueryResult queryResult)
    {
        ActiveQueries[queryHandle] = queryResult;
    }

    /// <summary>
    /// Returns a cached or disk-loaded preview for a level, or null while a download for it is in
    /// flight. A download started here finishes in PreviewImageDownloaded, which fills the cache,
    /// so callers get the image by calling again later.
    /// </summary>
    public static Texture2D GetPreviewTexture(ulong levelId, string url, bool forceRedownload = false)
    {
        Texture2D texture = null;

        // A cached entry that is null falls through and is loaded again. The entry can be null
        // because null was stored after a failed decode, or because UnloadPreviewImage destroyed
        // the texture, since Unity's == treats a destroyed texture as null.
        if(!LevelPreviewTextures.TryGetValue(levelId, out texture) || texture == null)
        {
            // Skips everything and returns null while the same level is already being fetched, so
            // repeated polling does not start duplicate downloads.
            if(!CurrentPreviewTextureDownloads.Contains(levelId))
            {
                string img_path = SaveManager.GetPreviewTextureFile(levelId);
                // An empty path from SaveManager means no stored preview, so the image must come
                // from the URL; forceRedownload takes the same path even when a file exists.
                if(forceRedownload || string.IsNullOrEmpty(img_path))
                {
                    CurrentPreviewTextureDownloads.Add(levelId);
                    // The level id is passed as the callback text so PreviewImageDownloaded can
                    // parse it back and find the level.
                    NetConnection.Instance.LoadTexture(url, new NetJob.ResultTextureHandler(PreviewImageDownloaded), levelId.ToString());
                }
                else
                {
                    // Starts with a 2x2 placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D tex = new Texture2D(2, 2);
                    byte[] levelData = File.ReadAllBytes(img_path);

                    if(tex.LoadImage(levelData) && tex.width > 0 && tex.height > 0)
                    {
                        levelData = null;
                        // Images larger than 356x200 are shrunk to exactly 356x200 and the smaller
                        // copy is written back, so the next load skips the scaling. For example,
                        // 712x400 becomes 356x200, and a 400x100 image is also set to 356x200
                        // because both axes are given.
                        if(tex.width > 356 || tex.height > 200)
                        {
                            TextureScale.BilinearNonThreaded(tex, 356, 200);
                            SaveManager.SavePreviewTextureFile(levelId, tex);
                        }
                        // Every installed entry with this id gets the same texture object, so
                        // unloading it through one entry affects them all.
                        LevelPreviewTextures[levelId] = tex;
                        int count = InstalledLevels.Count;
                        for(int i = 0; i < count; ++i)
                        {
                            if(InstalledLevels[i].publishedFileId.m_PublishedFileId == levelId)
                            {
                                InstalledLevels[i].previewImage = tex;
                            }
                        }
                        texture = tex;
                    }
                    else
                    {
                        levelData = null;
                        // A failed decode caches null; the lookup above treats that as missing, so
                        // the file is read and decoded again on each later call.
                        LevelPreviewTextures[levelId] = null;
                        texture = null;
                    }
                }
            }
        }

        return texture;
    }

    /// <summary>
    /// Completion handler for downloads started in GetPreviewTexture; callbackText carries the
    /// level id as decimal text.
    /// </summary>
    public static void PreviewImageDownloaded(bool success, Texture2D resultTexture, string callbackText)
    {
        ulong levelId;
        // Text that is not a valid ulong skips everything, including clearing the in-flight mark.
        if(ulong.TryParse(callbackText, out levelId))
        {
            int count = InstalledLevels.Count;
            for(int i = 0; i < count; ++i)
            {
                if(InstalledLevels[i].publishedFileId.m_PublishedFileId == levelId)
                {
                    // Only a successful download is scaled, saved and cached. The texture is
                    // stored only when an installed entry for the id exists; otherwise it is not
                    // cached at all.
                    if(success)
                    {
                        if(resultTexture.width > 356 || resultTexture.height > 200)
                        {
                            TextureScale.BilinearNonThreaded(resultTexture, 356, 200);
                        }
                        SaveManager.SavePreviewTextureFile(levelId, resultTexture);
                        InstalledLevels[i].previewImage = resultTexture;
                        LevelPreviewTextures[levelId] = resultTexture;
                    }
                }
            }
            // Clearing the in-flight mark after either success or failure lets the next
            // GetPreviewTexture call try again.
            CurrentPreviewTextureDownloads.Remove(levelId);
        }
    }

    /// <summary>
    /// Adds a listener to the multicast delegate that fires whenever subscribed item data changes;
    /// registering the same method twice makes it run twice per change.
    /// </summary>
    public static void RegisterSubscribedLevelChange(SubscribedLevelsChanged callback)
    {
        if(SubscribedLevelsChangedCallback == null)
        {
            SubscribedLevelsChangedCallback = callback;
        }
        else
        {
            SubscribedLevelsChangedCallback += callback;
        }
    }

    /// <summary>
    /// Removes one registration of the method; removing the last one leaves the delegate null, and
    /// every call site checks for that before invoking.
    /// </summary>
    public static void DeregisterSubscribedLevelChange(SubscribedLevelsChanged callback)
    {
        SubscribedLevelsChangedCallback -= callback;
    }

    public void Init()
    {
        m_GameID = new CGameID(SteamUtils.GetAppID());

        Debug.Log("JALVIRIOSteamUGC.Init");

        // These Callback objects receive global Steam events for every item; the handlers filter
        // by app id themselves.
        m_ItemInstalled = Callback<ItemInstalled_t>.Create(OnItemInstalled);
        m_DownloadItemResult = Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);

        // Each CallResult field tracks one outstanding call of its kind, and calling Set again
        // replaces the call it was waiting for. The five query fields share one handler because
        // ActiveQueries, keyed by handle, decides which completion delegate runs.
        OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnSteamUGCHashQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnSteamUGCFavouritesQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnSteamUGCCreatedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnSteamUGCDownloadedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnSteamUGCRequestUGCDetailsResultCallResult = CallResult<SteamUGCRequestUGCDetailsResult_t>.Create(OnSteamUGCRequestUGCDetailsResult);
        OnCreateItemResultCallResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
        OnSubmitItemUpdateResultCallResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
        OnUserFavoriteItemsListChangedCallResult = CallResult<UserFavoriteItemsListChanged_t>.Create(OnUserFavoriteItemsListChanged);
        OnSetUserItemVoteResultCallResult = CallResult<SetUserItemVoteResult_t>.Create(OnSetUserItemVoteResult);
        OnGetUserItemVoteResultCallResult = CallResult<GetUserItemVoteResult_t>.Create(OnGetUserItemVoteResult);
        OnRemoteStorageSubscribePublishedFileResultCallResult = CallResult<RemoteStorageSubscribePublishedFileResult_t>.Create(OnRemoteStorageSubscribePublishedFileResult);
        OnRemoteStorageUnsubscribePublishedFileResultCallResult = CallResult<RemoteStorageUnsubscribePublishedFileResult_t>.Create(OnRemoteStorageUnsubscribePublishedFileResult);
        OnRemoteStoragePublishedFileSubscribedCallResult = CallResult<RemoteStoragePublishedFileSubscribed_t>.Create(OnRemoteStoragePublishedFileSubscribed);
        OnRemoteStoragePublishedFileUnsubscribedCallResult = CallResult<RemoteStoragePublishedFileUnsubscribed_t>.Create(OnRemoteStoragePublishedFileUnsubscribed);

        // These fetches run after all handlers exist, so their replies have somewhere to land;
        // they read Instance, which is already set.
        GetFavouritedLevels();
        GetSubscribedLevels();
        GetCreatedLevels();
    }

    /// <summary>
    /// Shared completion for every UGC query: it copies the counts into the registered
    /// UGCQueryResult, calls its delegate, and then frees the handle. Success reflects only
    /// m_eResult; the IO-failure flag is not consulted.
    /// </summary>
    private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
    {
        UGCQueryHandle_t handle = pCallback.m_handle;
        UGCQueryResult qResult = ActiveQueries[handle];
        qResult.complete = true;
        qResult.numResultsReturned = pCallback.m_unNumResultsReturned;
        qResult.totalMatchingResults = pCallback.m_unTotalMatchingResults;
        // The delegate reads its results through the handle, so it must finish reading before this
        // method releases the handle below.
        if(qResult.callback != null)
        {
            qResult.callback(qResult, pCallback.m_eResult == EResult.k_EResultOK);
        }
        // After the release, the handle is invalid and the table entry is gone, so results cannot
        // be read through qResult.handle later.
        SteamUGC.ReleaseQueryUGCRequest(handle);
        ActiveQueries.Remove(handle);
    }

    /// <summary>
    /// Logs every field of a details reply; nothing else is done with it.
    /// </summary>
    private void OnSteamUGCRequestUGCDetailsResult(SteamUGCRequestUGCDetailsResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + SteamUGCRequestUGCDetailsResult_t.k_iCallback + " - SteamUGCRequestUGCDetailsResult_t] - " + pCallback.m_details.ToString() + " -- " + pCallback.m_bCachedData.ToString());
        Debug.Log(pCallback.m_details.m_nPublishedFileId.ToString() + " -- " + pCallback.m_details.m_eResult.ToString() + " -- " + pCallback.m_details.m_eFileType.ToString() + " -- "
            + pCallback.m_details.m_nCreatorAppID.ToString() + " -- " + pCallback.m_details.m_nConsumerAppID.ToString() + " -- " + pCallback.m_details.m_rgchTitle + " -- " + pCallback.m_details.m_rgchDescription + " -- " + pCallback.m_details.m_ulSteamIDOwner.ToString() + " -- "
            + pCallback.m_details.m_rtimeCreated.ToString() + " -- " + pCallback.m_details.m_rtimeUpdated.ToString() + " -- " + pCallback.m_details.m_rtimeAddedToUserList.ToString() + " -- " + pCallback.m_details.m_eVisibility.ToString() + " -- "
            + pCallback.m_details.m_bBanned.ToString() + " -- " + pCallback.m_details.m_bAcceptedForUse.ToString() + " -- " + pCallback.m_details.m_bTagsTruncated.ToString() + " -- "
            + pCallback.m_details.m_rgchTags + " -- " + pCallback.m_details.m_hFile.ToString() + " -- " + pCallback.m_details.m_hPreviewFile.ToString() + " -- " + pCallback.m_details.m_pchFileName + " -- "
            + pCallback.m_details.m_nFileSize.ToString() + " -- " + pCallback.m_details.m_nPreviewFileSize.ToString() + " -- " + pCallback.m_details.m_rgchURL + " -- " + pCallback.m_details.m_unVotesUp.ToString() + " -- "
            + pCallback.m_details.m_unVotesDown.ToString() + " -- " + pCallback.m_details.m_flScore.ToString() + " -- " + pCallback.m_details.m_unNumChildren.ToString());
    }

    /// <summary>
    /// First stage of an upload. It stores the new item id, opens the Workshop legal agreement page
    /// if Steam says the agreement is still needed, and on success moves straight to SubmitUpdate
    /// with the default change note.
    /// </summary>
    private void OnCreateItemResult(CreateItemResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + CreateItemResult_t.k_iCallback + " - CreateItemResult_t] - " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_nPublishedFileId.ToString() + " -- " + pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement.ToString());

        m_PublishedFileId = pCallback.m_nPublishedFileId;

        // The agreement check does not depend on the result, so the page can open even when
        // creation succeeded.
        if(pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            GameManager.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        if(pCallback.m_eResult == EResult.k_EResultOK)
        {
            Debug.Log("OnCreateItemResult ok. Attempting update submit. " + bIOFailure.ToString());
            SubmitUpdate(m_PublishedFileId, pCallback.m_eResult);
        }
        else
        {
            // On failure the upload is marked failed but complete stays false, and the caller is
            // told success is false.
            Debug.Log("OnCreateItemResult failed. " + bIOFailure.ToString());
            UploadData.failed = true;
            if(UploadData.callback != null)
            {
               UploadData.callback(UploadData, false); 
            }
        }
    }

    /// <summary>
    /// Final stage of an upload or update. On success it records the item id as created by the
    /// user, marks UploadData complete, reports success and refreshes subscriptions. On failure it
    /// reports the upload as both complete and failed.
    /// </summary>
    private void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + SubmitItemUpdateResult_t.k_iCallback + " - SubmitItemUpdateResult_t] - " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement.ToString());

        if(pCallback.m_eResult == EResult.k_EResultOK)
        {
            // Guards against duplicates when an existing item is updated rather than created.
            if(!CreatedLevels.Contains(UploadData.publishedFileId.m_PublishedFileId))
            {
                CreatedLevels.Add(UploadData.publishedFileId.m_PublishedFileId);
            }
            UploadData.complete = true;
            UploadData.failed = false;
            if(UploadData.callback != null)
            {
               UploadData.callback(UploadData, true);
            }
            GetSubscribedLevels();
        }
        else
        {
            UploadData.complete = true;
            UploadData.failed = true;
            if(UploadData.callback != null)
            {
               UploadData.callback(UploadData, false);
            }
        }
    }

    /// <summary>
    /// Installation of any item of this app triggers a full refresh of subscribed items; events for
    /// other apps are ignored.
    /// </summary>
    private void OnItemInstalled(ItemInstalled_t pCallback)
    {
        Debug.Log("[" + ItemInstalled_t.k_iCallback + " - ItemInstalled_t] - " + pCallback.m_unAppID + " -- " + pCallback.m_nPublishedFileId);
        if(pCallback.m_unAppID == SteamUtils.GetAppID())
        {
            GetSubscribedLevels();
        }
    }

    /// <summary>
    /// Download completion has two paths. The item a network session is waiting for is staged in
    /// DownloadedLevelStaging and its details are fetched. Any other download of this app triggers
    /// a normal refresh and a rebuild of the pack lists.
    /// </summary>
    private void OnDownloadItemResult(DownloadItemResult_t pCallback)
    {
        Debug.Log("[" + DownloadItemResult_t.k_iCallback + " - DownloadItemResult_t] - " + pCallback.m_unAppID + " -- " + pCallback.m_nPublishedFileId + " -- " + pCallback.m_eResult.ToString());

        if(pCallback.m_unAppID == SteamUtils.GetAppID())
        {
            if(NetSceneManager.WaitingForLevelDownload == pCallback.m_nPublishedFileId.m_PublishedFileId)
            {
                DownloadedLevelStaging = new UGCInstalled();
                DownloadedLevelStaging.publishedFileId = pCallback.m_nPublishedFileId;
                ulong StateTimestamp;
                string folder;
                uint FolderSize;
                // 1024 is the folder buffer size; info is false when Steam has no install data for
                // the item.
                bool info = SteamUGC.GetItemInstallInfo(DownloadedLevelStaging.publishedFileId, out StateTimestamp, out folder, 1024, out FolderSize);
                DownloadedLevelStaging.folder = folder;
                // The folder is searched for a level file first, then a texture pack file, then a
                // music manifest. The first match becomes levelFile, so this one field holds
                // whichever content type the item has.
                DownloadedLevelStaging.levelFile = GetLevelFileInFolder(folder);
                if(DownloadedLevelStaging.levelFile == null)
                {
                    DownloadedLevelStaging.levelFile = GetTexturePackFileInFolder(folder);
                }
                if(DownloadedLevelStaging.levelFile == null)
                {
                    DownloadedLevelStaging.levelFile = GetMusicManifestFileInFolder(folder);
                }

                // Either failure discards the staged entry, so DownloadedLevel is not set by this
                // download.
                if(!info || DownloadedLevelStaging.levelFile == null)
                {
                    DownloadedLevelStaging = null;
                    Debug.LogError("Downloaded level not found on disk");
                    return;
                }

                Debug.Log("Coop temp downloaded level: " + DownloadedLevelStaging.levelFile);
                // Sends a one-item details query whose reply goes to ReadDownloadedLevelData. That
                // method checks the id against the staged entry and then promotes the entry to
                // DownloadedLevel.
                UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { pCallback.m_nPublishedFileId }, 1);
                SteamUGC.SetMatchAnyTag(queryHandle, true);
                SteamAPICall_t fileDetails = SteamUGC.SendQueryUGCRequest(queryHandle);
                UGCQueryResult qResult = new UGCQueryResult(queryHandle, ReadDownloadedLevelData);
                AddQuery(queryHandle, qResult);
                Instance.OnSteamUGCDownloadedQueryCompletedCallResult.Set(fileDetails);

                return;
            }
            else
            {
                GetSubscribedLevels();

                BuildTexturePackList();
                BuildMusicPackList();
            }
        }
    }

    /// <summary>
    /// Keeps FavouritedLevels and the matching installed entry in line with a favourite add or
    /// remove. Listeners fire only when the entry's flag actually flips, and a failed result
    /// changes nothing.
    /// </summary>
    private void OnUserFavoriteItemsListChanged(UserFavoriteItemsListChanged_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + UserFavoriteItemsListChanged_t.k_iCallback + " - UserFavoriteItemsListChanged_t] - " + pCallback.m_nPublishedFileId.ToString() + " -- " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_bWasAddRequest.ToString());
        if(pCallback.m_eResult == EResult.k_EResultOK)
        {
            UGCInstalled level = GetUGCInstalled(pCallback.m_nPublishedFileId);
            if(pCallback.m_bWasAddRequest)
            {
                // The Contains checks keep FavouritedLevels free of duplicates, so adding an
                // already favourited item again is harmless.
                if(!FavouritedLevels.Contains(pCallback.m_nPublishedFileId))
                {
                    FavouritedLevels.Add(pCallback.m_nPublishedFileId);
                }
                if(level != null && !level.isFavourited)
                {
                    level.isFavourited = true;
                    if(SubscribedLevelsChangedCallback != null)
                    {
                        SubscribedLevelsChangedCallback();
                    }
                }
            }
            else
            {
                if(FavouritedLevels.Contains(pCallback.m_nPublishedFileId))
                {
                    FavouritedLevels.Remove(pCallback.m_nPublishedFileId);
                }
                if(level != null && level.isFavourited)
                {
                    level.isFavourited = false;
                    if(SubscribedLevelsChangedCallback != null)
                    {
                        SubscribedLevelsChangedCallback();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every result except file-not-found triggers a refresh, so other errors still cause a rescan;
    /// m_PublishedFileId just remembers the last item touched.
    /// </summary>
    private void OnRemoteStorageSubscribePublishedFileResult(RemoteStorageSubscribePublishedFileResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStorageSubscribePublishedFileResult] - " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_nPublishedFileId.ToString());
        if(pCallback.m_eResult != EResult.k_EResultFileNotFound)
        {
            m_PublishedFileId = pCallback.m_nPublishedFileId;
            GetSubscribedLevels();
        }
    }

    /// <summary>
    /// Unsubscribe results refresh whatever the result was; the refresh drops the entry once Steam
    /// no longer lists the id as subscribed.
    /// </summary>
    private void OnRemoteStorageUnsubscribePublishedFileResult(RemoteStorageUnsubscribePublishedFileResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + RemoteStorageUnsubscribePublishedFileResult_t.k_iCallback + " - RemoteStorageUnsubscribePublishedFileResult] - " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_nPublishedFileId.ToString());
        m_PublishedFileId = pCallback.m_nPublishedFileId;
        GetSubscribedLevels();
    }

    /// <summary>
    /// Unlike the two result handlers above, these filter on app id before refreshing.
    /// </summary>
    private void OnRemoteStoragePublishedFileSubscribed(RemoteStoragePublishedFileSubscribed_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStoragePublishedFileSubscribed] - " + pCallback.m_nAppID + " -- " + pCallback.m_nPublishedFileId);
        m_PublishedFileId = pCallback.m_nPublishedFileId;
        if(pCallback.m_nAppID == SteamUtils.GetAppID())
        {
            GetSubscribedLevels();
        }
    }

    private void OnRemoteStoragePublishedFileUnsubscribed(RemoteStoragePublishedFileUnsubscribed_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + RemoteStorageSubscribePublishedFileResult_t.k_iCallback + " - RemoteStoragePublishedFileUnsubscribed] - " + pCallback.m_nAppID + " -- " + pCallback.m_nPublishedFileId);
        m_PublishedFileId = pCallback.m_nPublishedFileId;
        if(pCallback.m_nAppID == SteamUtils.GetAppID())
        {
            GetSubscribedLevels();
        }
    }

    /// <summary>
    /// Only logs; the local voteInfo is not touched here and changes only when a vote query
    /// replies.
    /// </summary>
    private void OnSetUserItemVoteResult(SetUserItemVoteResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + SetUserItemVoteResult_t.k_iCallback + " - SetUserItemVoteResult] - " + pCallback.m_nPublishedFileId.ToString() + " -- " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_bVoteUp.ToString());
    }

    /// <summary>
    /// Applies the vote state Steam reports to the installed entry and fires listeners when the
    /// state changed; missing entries and failed results are ignored.
    /// </summary>
    private void OnGetUserItemVoteResult(GetUserItemVoteResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + GetUserItemVoteResult_t.k_iCallback + " - GetUserItemVoteResult] - " + pCallback.m_nPublishedFileId.ToString() + " -- " + pCallback.m_eResult.ToString() + " -- " + pCallback.m_bVotedUp.ToString() + " -- " + pCallback.m_bVotedDown.ToString() + " -- " + pCallback.m_bVoteSkipped.ToString());

        if(pCallback.m_eResult == EResult.k_EResultOK)
        {
            UGCInstalled level = GetUGCInstalled(pCallback.m_nPublishedFileId);
            
            if(level != null)
            {
                bool needUpdate = false;
                if(pCallback.m_bVotedUp && level.voteInfo != UGCInstalled.VoteInfo.VoteUp)
                {
                    level.voteInfo = UGCInstalled.VoteInfo.VoteUp;
                    needUpdate = true;
                }
                else if(pCallback.m_bVotedDown && level.voteInfo != UGCInstalled.VoteInfo.VoteDown)
                {
                    level.voteInfo = UGCInstalled.VoteInfo.VoteDown;
                    needUpdate = true;
                }
                else if(level.voteInfo != UGCInstalled.VoteInfo.NoVote)
                {
                    level.voteInfo = UGCInstalled.VoteInfo.NoVote;
                    needUpdate = true;
                }

                if(needUpdate)
                {
                    if(SubscribedLevelsChangedCallback != null)
                    {
                        SubscribedLevelsChangedCallback();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks Steam how many items of this app carry the given name in the Level_Name key-value tag.
    /// Only the total is requested, so the count arrives in totalMatchingResults on the returned
    /// object and in the callback. Null is returned when Steam is not initialised, and the callback
    /// then never runs.
    /// </summary>
    public static UGCQueryResult IsLevelNameAvailable(string levelName, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for level name uniqueness: " + levelName);

        // Uses AppId_t.Invalid as the creator app and this app as the consumer, asking for page 1;
        // the ranking order does not affect the result because only the total is returned.
        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_LevelName, levelName);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        // Set comes before AddQuery here, which works because call results are delivered only when
        // Steam callbacks are run, not inside this call.
        Instance.OnSteamUGCQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    /// <summary>
    /// Same count query as IsLevelNameAvailable, but against the texture pack name key.
    /// </summary>
    public static UGCQueryResult IsTexturePackNameAvailable(string texturePackName, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for texture pack name uniqueness: " + texturePackName);

        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_TexturePackName, texturePackName);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        Instance.OnSteamUGCQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    /// <summary>
    /// Same count query against the music pack name key.
    /// </summary>
    public static UGCQueryResult IsMusicPackNameAvailable(string musicPackName, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for music pack name uniqueness: " + musicPackName);

        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_MusicPackName, musicPackName);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        Instance.OnSteamUGCQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    /// <summary>
    /// Same count query against the Hash key, so a nonzero total means an item with identical
    /// content is already published. The three hash checks share one CallResult field, so only one
    /// of them can be awaited at a time.
    /// </summary>
    public static UGCQueryResult IsLevelHashUsed(string hash, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for level hash uniqueness");

        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_Hash, hash);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        Instance.OnSteamUGCHashQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    
    /// <summary>
    /// Texture pack version of the hash check, matching the TexHash key that SubmitUpdate writes
    /// for packs.
    /// </summary>
    public static UGCQueryResult IsTexturePackHashUsed(string hash, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for texture pack hash uniqueness " + hash);

        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_TexturePackHash, hash);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        Instance.OnSteamUGCHashQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    
    /// <summary>
    /// Music pack version of the hash check, matching the MusicHash key.
    /// </summary>
    public static UGCQueryResult IsMusicPackHashUsed(string hash, UGCQueryResult.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Checking for music pack hash uniqueness " + hash);

        UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
        SteamUGC.SetReturnTotalOnly(queryHandle, true);
        SteamUGC.AddRequiredKeyValueTag(queryHandle, Key_MusicPackHash, hash);
        SteamUGC.SetMatchAnyTag(queryHandle, true);
        SteamAPICall_t queryItems = SteamUGC.SendQueryUGCRequest(queryHandle);
        Instance.OnSteamUGCHashQueryCompletedCallResult.Set(queryItems);
        UGCQueryResult qResult = new UGCQueryResult(queryHandle, callback);
        AddQuery(queryHandle, qResult);

        return qResult;
    }

    /// <summary>
    /// Starts a new Workshop item. CreateItem's reply reaches OnCreateItemResult, which calls
    /// SubmitUpdate with the UploadData stored here, and OnSubmitItemUpdateResult then reports to
    /// the callback. Only one upload can be in progress, because every stage reads the single
    /// static UploadData.
    /// </summary>
    public static UGCUploadData UploadLevel(UGCLevel ugcLevel, string localDir, string previewImage, UGCUploadData.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Attempting to upload level " + ugcLevel.levelName);

        SteamAPICall_t create = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
        Instance.OnCreateItemResultCallResult.Set(create);
        
        // Only the level argument is non-null; SubmitUpdate chooses the title, tags and metadata
        // by which of the three content fields is set.
        UGCUploadData data = new UGCUploadData(ugcLevel, null, null, callback);
        data.localDir = localDir;
        data.previewImage = previewImage;
        UploadData = data;

        return data;
    }

    /// <summary>
    /// Updating skips item creation and submits straight to the existing id with the caller's
    /// change note; UploadData is set first because SubmitUpdate reads it.
    /// </summary>
    public static UGCUploadData UpdateLevel(UGCLevel ugcLevel, ulong fileId, string changeInfo, string localDir, string previewImage, UGCUploadData.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        UGCUploadData data = new UGCUploadData(ugcLevel, null, null, callback);
        data.localDir = localDir;
        data.previewImage = previewImage;
        UploadData = data;
        SubmitUpdate(new PublishedFileId_t(fileId), EResult.k_EResultOK, changeInfo);

        return data;
    }

    /// <summary>
    /// Same create-then-submit chain as UploadLevel, carrying a texture pack instead.
    /// </summary>
    public static UGCUploadData UploadTexturePack(UGCTexturePack texturePack, string localDir, string previewImage, UGCUploadData.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Attempting to upload texture pack");

        SteamAPICall_t create = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
        Instance.OnCreateItemResultCallResult.Set(create);
        
        UGCUploadData data = new UGCUploadData(null, texturePack, null, callback);
        data.localDir = localDir;
        data.previewImage = previewImage;
        UploadData = data;

        return data;
    }

    /// <summary>
    /// Same as UpdateLevel for a texture pack already on the Workshop.
    /// </summary>
    public static UGCUploadData UpdateTexturePack(UGCTexturePack texturePack, ulong fileId, string changeInfo, string localDir, string previewImage, UGCUploadData.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        UGCUploadData data = new UGCUploadData(null, texturePack, null, callback);
        data.localDir = localDir;
        data.previewImage = previewImage;
        UploadData = data;
        SubmitUpdate(new PublishedFileId_t(fileId), EResult.k_EResultOK, changeInfo);

        return data;
    }

    /// <summary>
    /// Same create-then-submit chain, carrying a music pack.
    /// </summary>
    public static UGCUploadData UploadMusicPack(UGCMusicPack musicPack, string localDir, string previewImage, UGCUploadData.CompleteCallback callback)
    {
        if(!SteamManager.Initialized)
        {
            return null;
        }

        Debug.Log("Attempting to upload music pack");

        SteamAPICall_t create = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
        Instance.OnCreateItemResultCallResult.Set(create);
        
        UGCUploadData data = new UGCUploadData(null, null, musicPack, callback);
        data.localDir = localDir;
        data.previewImage = previewImage;
        UploadData = data;

        return data;
    }

    /// <summary>
    /// Builds and sends one item update from UploadData. It sets the title, metadata, key-value
    /// tags and tags according to the content type, then the content folder and optional preview,
    /// and the reply arrives in OnSubmitItemUpdateResult. UploadData must be set before this is
    /// called; result is only stored on it.
    /// </summary>
    public static void SubmitUpdate(PublishedFileId_t fileId, EResult result, string changeInfo = "Initial Upload")
    {
        UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), fileId);

        UploadData.publishedFileId = fileId;
        UploadData.updateHandle = handle;
        UploadData.result = result;

        List<string> tags = new List<string>();

        if(UploadData.ugcLevel != null)
        {
            SteamUGC.SetItemTitle(handle, UploadData.ugcLevel.levelName);
            // The metadata is an eight-character type prefix followed by the content's MD5 hash,
            // for example "LEVEL___" plus the hash.
            SteamUGC.SetItemMetadata(handle, MetaData_Level_Prefix + UploadData.ugcLevel.md5Hash);

            // Old values are removed before new ones are added, so an update replaces the name,
            // hash, dependency and platform tags instead of piling up duplicates.
            SteamUGC.RemoveItemKeyValueTags(handle, Key_LevelName);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_Hash);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_TexPackDependencies);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_MusicPackDependencies);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_ApprovedPlatforms);
            SteamUGC.AddItemKeyValueTag(handle, Key_LevelName, UploadData.ugcLevel.levelName);
            // This Hash tag is what IsLevelHashUsed matches against.
            SteamUGC.AddItemKeyValueTag(handle, Key_Hash, UploadData.ugcLevel.md5Hash);
            // Reads four entries of customCharacterTextures, so the array must hold at least four.
            // Only nonzero head ids are written, one tag per id, as decimal text that
            // DownloadAssociatedTexturePacks parses back.
            for(int i = 0; i < 4; ++i)
            {
                ulong headSteamID = UploadData.ugcLevel.customCharacterTextures[i].headSteamID;
                if(headSteamID > 0)
                {
                    SteamUGC.AddItemKeyValueTag(handle, Key_TexPackDependencies, Convert.ToString(headSteamID));
                }
            }
            for(int i = 0; i < 4; ++i)
            {
                ulong bodySteamID = UploadData.ugcLevel.customCharacterTextures[i].bodySteamID;
                if(bodySteamID > 0)
                {
                    SteamUGC.AddItemKeyValueTag(handle, Key_MusicPackDependencies, Convert.ToString(bodySteamID));
                }
            }
            // Stored as the text "1" or "0".
            SteamUGC.AddItemKeyValueTag(handle, Key_ApprovedPlatforms, UploadData.ugcLevel.approvedForOtherPlatforms ? "1" : "0");

            // The Level tag is required by the favourite and created queries and drives type
            // detection in CompareAndUpdate; the version tag records the format, here
            // "Level_Version_8".
            tags.Add(Tag_Level);
            tags.Add("Level_Version_" + 8);
        }
        else if(UploadData.texturePack != null)
        {
            SteamUGC.SetItemTitle(handle, UploadData.texturePack.name);
            SteamUGC.SetItemMetadata(handle, MetaData_TexturePack_Prefix + UploadData.texturePack.md5Hash);

            SteamUGC.RemoveItemKeyValueTags(handle, Key_TexturePackName);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_TexturePackHash);
            SteamUGC.AddItemKeyValueTag(handle, Key_TexturePackName, UploadData.texturePack.name);
            SteamUGC.AddItemKeyValueTag(handle, Key_TexturePackHash, UploadData.texturePack.md5Hash);

            tags.Add(Tag_TexturePack);
            tags.Add("TexturePack_Version_" + 1);
        }
        else if(UploadData.musicPack != null)
        {
            SteamUGC.SetItemTitle(handle, UploadData.musicPack.name);
            SteamUGC.SetItemMetadata(handle, MetaData_MusicPack_Prefix + UploadData.musicPack.md5Hash);

            SteamUGC.RemoveItemKeyValueTags(handle, Key_MusicPackName);
            SteamUGC.RemoveItemKeyValueTags(handle, Key_MusicPackHash);
            SteamUGC.AddItemKeyValueTag(handle, Key_MusicPackName, UploadData.musicPack.name);
            SteamUGC.AddItemKeyValueTag(handle, Key_MusicPackHash, UploadData.musicPack.md5Hash);

            tags.Add(Tag_MusicPack);
            tags.Add("MusicPack_Version_" + 1);
        }
        else
        {
            Debug.Log("What? Oh");
        }

        // The tags are sent as one set, which replaces the item's whole tag list.
        SteamUGC.SetItemTags(handle, tags);
        // localDir is the folder whose contents are uploaded as the item; previewImage is a local
        // file path and is skipped when empty.
        SteamUGC.SetItemContent(handle, UploadData.localDir);

        if(!string.IsNullOrEmpty(UploadData.previewImage))
        {
            SteamUGC.SetItemPreview(handle, UploadData.previewImage);
        }

        Debug.Log("Submitting Steam item update");
        SteamAPICall_t submit = SteamUGC.SubmitItemUpdate(handle, changeInfo);
        Instance.OnSubmitItemUpdateResultCallResult.Set(submit);
    }

    /// <summary>
    /// Unlike BuildTexturePackList, this also forgets the ids already seen, so the next build
    /// treats every pack as new and reloads them into the editor.
    /// </summary>
    public static void ClearTexturePackList()
    {
        SubscribedTexturePacks.Clear();
        SubscribedTexturePackNames.Clear();
        SubscribedTexturePackIDs.Clear();
    }

    /// <summary>
    /// Rebuilds the texture pack list, and the name list at matching indexes, from InstalledLevels.
    /// SubscribedTexturePackIDs is kept across builds, so the reload below happens only when a pack
    /// appears that was not seen before. With packs A and B, the first build reloads and an
    /// identical second build does not.
    /// </summary>
    public static void BuildTexturePackList()
    {
        SubscribedTexturePacks.Clear();
        SubscribedTexturePackNames.Clear();
        // The lists are cleared even without Steam, which leaves them empty.
        if(SteamManager.Initialized)
        {
            int max = InstalledLevels.Count;
            bool newPacksFound = false;
            for(int i = 0; i < max; ++i)
            {
                if(InstalledLevels[i].IsTexturePack())
                {
                    SubscribedTexturePacks.Add(InstalledLevels[i]);
                    SubscribedTexturePackNames.Add(InstalledLevels[i].title);

                    if(!SubscribedTexturePackIDs.Contains(InstalledLevels[i].publishedFileId.m_PublishedFileId))
                    {
                        SubscribedTexturePackIDs.Add(InstalledLevels[i].publishedFileId.m_PublishedFileId);
                        newPacksFound = true;
                    }
                }
            }

            // New packs are pushed into a running UGC level and the character appearances, and the
            // editor UI lists are refreshed when that UI exists.
            if(newPacksFound)
            {
                if(GameManager.IsUGC)
                {
                    if(LevelEditorPlay.Instance)
                    {
                        LevelEditor.LoadTexturePacks(LevelEditorPlay.Instance.ugcLevel, false);
                    }
                    CharacterManager.ApplyCustomAppearances();
                }
                if(LevelEditorUI.Instance)
                {
                    LevelEditorUI.Instance.UpdateCustomTexturePackLists();
                }
            }
        }
    }

    /// <summary>
    /// Music version of BuildTexturePackList with the same seen-id rule; here the level reload
    /// needs both IsUGC and an active LevelEditorPlay.
    /// </summary>
    public static void BuildMusicPackList()
    {
        SubscribedMusicPacks.Clear();
        SubscribedMusicPackNames.Clear();
        if(SteamManager.Initialized)
        {
            int max = InstalledLevels.Count;
            bool newPacksFound = false;
            for(int i = 0; i < max; ++i)
            {
                if(InstalledLevels[i].IsMusicPack())
                {
                    SubscribedMusicPacks.Add(InstalledLevels[i]);
                    SubscribedMusicPackNames.Add(InstalledLevels[i].title);

                    if(!SubscribedMusicPackIDs.Contains(InstalledLevels[i].publishedFileId.m_PublishedFileId))
                    {
                        SubscribedMusicPackIDs.Add(InstalledLevels[i].publishedFileId.m_PublishedFileId);
                        newPacksFound = true;
                    }
                }
            }

            if(newPacksFound)
            {
                if(GameManager.IsUGC && LevelEditorPlay.Instance)
                {
                    LevelEditor.LoadMusicPacks(LevelEditorPlay.Instance.ugcLevel);
                }
                if(LevelEditorUI.Instance)
                {
                    LevelEditorUI.Instance.UpdateCustomMusicPackLists();
                }
            }
        }
    }

    /// <summary>
    /// Returns null past the end. Only the upper bound is checked, so a negative index throws from
    /// the list indexer.
    /// </summary>
    public static UGCInstalled GetSubscribedTexturePackFromIndex(int index)
    {
        if(SubscribedTexturePacks.Count > index)
        {
            return SubscribedTexturePacks[index];
        }
        return null;
    }

    /// <summary>
    /// Music version with the same bounds rule.
    /// </summary>
    public static UGCInstalled GetSubscribedMusicPackFromIndex(int index)
    {
        if(SubscribedMusicPacks.Count > index)
        {
            return SubscribedMusicPacks[index];
        }
        return null;
    }

    /// <summary>
    /// Matches by reference, not by id, and returns -1 when the pack is not in the current list.
    /// </summary>
    public static int GetSubscribedTexturePackIndexFromPack(UGCInstalled pack)
    {
        int index = -1;
        int max = SubscribedTexturePacks.Count;
        for(int i = 0; i < max; ++i)
        {
            if(SubscribedTexturePacks[i] == pack)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    /// <summary>
    /// Linear search by Workshop id that returns the first match, or null when the id is absent.
    /// </summary>
    public static UGCInstalled GetSubscribedTexturePack(ulong steamId)
    {
        UGCInstalled value = null;
        int count = SubscribedTexturePacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedTexturePacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                value = SubscribedTexturePacks[i];
                break;
            }
        }
        return value;
    }

    /// <summary>
    /// Same search that also reports the position; index is -1 when the id is absent.
    /// </summary>
    public static UGCInstalled GetSubscribedTexturePack(ulong steamId, out int index)
    {
        UGCInstalled value = null;
        index = -1;
        int count = SubscribedTexturePacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedTexturePacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                value = SubscribedTexturePacks[i];
                index = i;
                break;
            }
        }
        return value;
    }

    /// <summary>
    /// Music version of the id search.
    /// </summary>
    public static UGCInstalled GetSubscribedMusicPack(ulong steamId)
    {
        UGCInstalled value = null;
        int count = SubscribedMusicPacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedMusicPacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                value = SubscribedMusicPacks[i];
                break;
            }
        }
        return value;
    }

    public static UGCInstalled GetSubscribedMusicPack(ulong steamId, out int index)
    {
        UGCInstalled value = null;
        index = -1;
        int count = SubscribedMusicPacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedMusicPacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                value = SubscribedMusicPacks[i];
                index = i;
                break;
            }
        }
        return value;
    }

    /// <summary>
    /// Reports whether a texture pack can be used and optionally subscribes to it. A listed pack
    /// counts only when it is UpToDate or OutOfDate, and an id that is subscribed but not yet
    /// classified as a pack counts as usable. For example, a listed pack still Downloading returns
    /// false and, because it was found, no new subscription is started.
    /// </summary>
    public static bool IsSubscribedTexturePackUsable(ulong steamId, bool subscribeIfNot, out bool isSubscribing)
    {
        bool queryResult = false;
        bool packFound = false;
        isSubscribing = false;

        int count = SubscribedTexturePacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedTexturePacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                packFound = true;
                if(SubscribedTexturePacks[i].state == UGCInstalled.State.UpToDate || SubscribedTexturePacks[i].state == UGCInstalled.State.OutOfDate)
                {
                    queryResult = true;
                }
                break;
            }
        }

        // SubscribedLevels is Steam's raw subscribed id list from the last refresh, so it includes
        // items whose details have not arrived yet.
        if(!packFound)
        {
            int steamMax = SubscribedLevels.Length;
            for(int i = 0; i < steamMax; ++i)
            {
                if(SubscribedLevels[i].m_PublishedFileId == steamId)
                {
                    packFound = true;
                    queryResult = true;
                    break;
                }
            }
        }

        // Subscribes at most once per id in a session, because SubscriptionAttempts is private and
        // never cleared; a failed subscription is therefore not retried automatically.
        if(subscribeIfNot && !queryResult && !packFound && SteamManager.Initialized && !SubscriptionAttempts.Contains(steamId))
        {
            Debug.Log("Subscribing to Texture Pack: " + steamId.ToString() + " : " + Time.realtimeSinceStartup.ToString());
            SubscriptionAttempts.Add(steamId);
            isSubscribing = true;
            SubscribeToItem(steamId);
        }

        return queryResult;
    }

    /// <summary>
    /// Music version with the same lookup order and the same once-per-id subscription rule.
    /// </summary>
    public static bool IsSubscribedMusicPackUsable(ulong steamId, bool subscribeIfNot, out bool isSubscribing)
    {
        bool queryResult = false;
        bool packFound = false;
        isSubscribing = false;

        int count = SubscribedMusicPacks.Count;
        for(int i = 0; i < count; ++i)
        {
            if(SubscribedMusicPacks[i].publishedFileId.m_PublishedFileId == steamId)
            {
                packFound = true;
                if(SubscribedMusicPacks[i].state == UGCInstalled.State.UpToDate || SubscribedMusicPacks[i].state == UGCInstalled.State.OutOfDate)
                {
                    queryResult = true;
                }
                break;
            }
        }

        if(!packFound)
        {
            int steamMax = SubscribedLevels.Length;
            for(int i = 0; i < steamMax; ++i)
            {
                if(SubscribedLevels[i].m_PublishedFileId == steamId)
                {
                    packFound = true;
                    queryResult = true;
                    break;
                }
            }
        }

        if(subscribeIfNot && !queryResult && !packFound && SteamManager.Initialized && !SubscriptionAttempts.Contains(steamId))
        {
            Debug.Log("Subscribing to Music Pack: " + steamId.ToString());
            SubscriptionAttempts.Add(steamId);
            isSubscribing = true;
            SubscribeToItem(steamId);
        }

        return queryResult;
    }

    /// <summary>
    /// Fetches the first page of the user's favourited items of this app that carry the Level tag,
    /// most recently updated first; ReadFavouritedLevelData merges them into FavouritedLevels.
    /// </summary>
    public static void GetFavouritedLevels()
    {
        if(SteamManager.Initialized)
        {
            UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Favorited, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
            SteamUGC.AddRequiredTag(queryHandle, Tag_Level);
            SteamUGC.SetMatchAnyTag(queryHandle, true);
            SteamAPICall_t favourites = SteamUGC.SendQueryUGCRequest(queryHandle);
            UGCQueryResult qResult = new UGCQueryResult(queryHandle, ReadFavouritedLevelData);
            AddQuery(queryHandle, qResult);
            Instance.OnSteamUGCFavouritesQueryCompletedCallResult.Set(favourites);
        }
    }

    /// <summary>
    /// Same query for items the user published, feeding CreatedLevels and CreatedLevelNames.
    /// </summary>
    public static void GetCreatedLevels()
    {
        if(SteamManager.Initialized)
        {
            UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc, AppId_t.Invalid, SteamUtils.GetAppID(), 1);
            SteamUGC.AddRequiredTag(queryHandle, Tag_Level);
            SteamUGC.SetMatchAnyTag(queryHandle, true);
            SteamAPICall_t created = SteamUGC.SendQueryUGCRequest(queryHandle);
            UGCQueryResult qResult = new UGCQueryResult(queryHandle, ReadCreatedLevelData);
            AddQuery(queryHandle, qResult);
            Instance.OnSteamUGCCreatedQueryCompletedCallResult.Set(created);
        }
    }

    /// <summary>
    /// Rebuilds the local view of subscriptions from Steam's item state. It adds entries for new
    /// ids, sends one details query for all of them, classifies each item from its state flags and
    /// install folder, and drops entries that are no longer subscribed. It notifies listeners and
    /// rebuilds the pack lists when the id list or the state tallies changed. Details such as type
    /// and title are filled in later by ReadPublishedLevelData.
    /// </summary>
    public static void GetSubscribedLevels()
    {
        if(SteamManager.Initialized)
        {
            uint numSubItems = SteamUGC.GetNumSubscribedItems();
            PublishedFileId_t[] sItems = new PublishedFileId_t[numSubItems];
            // numItems is how many ids Steam actually wrote; the loops below use it, while the
            // details query uses the array length.
            uint numItems = SteamUGC.GetSubscribedItems(sItems, numSubItems);

            int checkIntegrity = 0;
            int broken = 0;
            int downloading = 0;

            int lastCheckIntegrity = InstalledLevels.Count;
            int lastBroken = InstalledLevels.Count;
            int lastDownloading = InstalledLevels.Count;

            // Tallies the states left by the previous refresh so they can be compared at the end.
            for(int i = 0; i < InstalledLevels.Count; ++i)
            {
                if(InstalledLevels[i].state == UGCInstalled.State.UpToDate || InstalledLevels[i].state == UGCInstalled.State.OutOfDate)
                {
                    lastCheckIntegrity++;
                }
                else if(InstalledLevels[i].state == UGCInstalled.State.MissingFiles)
                {
                    lastBroken++;
                }
                else if(InstalledLevels[i].state == UGCInstalled.State.Downloading)
                {
                    lastDownloading++;
                }
            }

            // Reset all subscribed levels
            for(int i = 0; i < InstalledLevels.Count; ++i)
            {
                // Entries become subscribed again below only if Steam reports the subscribed flag,
                // and the removal pass drops any that do not.
                InstalledLevels[i].isSubscribed = false;
            }

            bool haveChanged = false;
            // A different count already means a change, and it also keeps the per-index comparison
            // below from reading past the end of the old array.
            if(SubscribedLevels.Length != sItems.Length)
            {
                haveChanged = true;
            }

            // Recomputed from scratch on each refresh; any item that is downloading or pending
            // sets it below.
            IsDownloadingLevel = false;

            // Loop through the subbed items and check against the installed levels
            for(int i = 0; i < numItems; ++i)
            {
                UGCInstalled level = GetUGCInstalled(sItems[i]);

                // New ids get a bare entry whose type, title and other details stay at their
                // defaults until the details query returns.
                if(level == null)
                {
                    level = new UGCInstalled();
                    level.publishedFileId = sItems[i];
                    InstalledLevels.Add(level);
                }
            }

            // One query covers every subscribed id, and key-value tags are requested so
            // DownloadAssociatedTexturePacks can read the dependency tags.
            UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUGCDetailsRequest(sItems, (uint)sItems.Length);
            SteamUGC.SetMatchAnyTag(queryHandle, true);
            SteamUGC.SetReturnKeyValueTags(queryHandle, true);
            SteamAPICall_t fileDetails = SteamUGC.SendQueryUGCRequest(queryHandle);
            UGCQueryResult qResult = new UGCQueryResult(queryHandle, ReadPublishedLevelData);
            AddQuery(queryHandle, qResult);
            // Each details query gets its own call result, kept alive by its ActiveQueries entry.
            qResult.callResult = CallResult<SteamUGCQueryCompleted_t>.Create(Instance.OnSteamUGCQueryCompleted);
            qResult.callResult.Set(fileDetails);

            // Loop through the subbed items
            for(int i = 0; i < numItems; ++i)
            {
                // Never null here, since the loop above created an entry for every id among the
                // first numItems.
                UGCInstalled level = GetUGCInstalled(sItems[i]);

                // The vote is requested while voteInfo is Unknown; a successful reply moves it off
                // Unknown, and a failed one means it is asked again on the next refresh.
                if(level.voteInfo == UGCInstalled.VoteInfo.Unknown)
                {
                    level.GetVote();
                }

                // Played state comes from GameManager.PlayedUGCLevels, and a newly played item
                // counts as a change.
                if(!level.hasPlayed && GameManager.PlayedUGCLevels.Contains(sItems[i].m_PublishedFileId))
                {
                    haveChanged = true;
                    level.hasPlayed = true;
                }

                level.isFavourited = FavouritedLevels.Contains(sItems[i]);

                uint state = SteamUGC.GetItemState(sItems[i]);
                // The state is a bit field, and each test masks one flag. For example, a value
                // with Subscribed and Installed set but not NeedsUpdate gives isSubscribed true
                // and, below, UpToDate.
                level.isSubscribed = (state & (uint)EItemState.k_EItemStateSubscribed) == (uint)EItemState.k_EItemStateSubscribed;

                bool stateDownloading = (state & (uint)EItemState.k_EItemStateDownloading) == (uint)EItemState.k_EItemStateDownloading;
                bool stateDownloadPending = (state & (uint)EItemState.k_EItemStateDownloadPending) == (uint)EItemState.k_EItemStateDownloadPending;
                bool stateInstalled = (state & (uint)EItemState.k_EItemStateInstalled) == (uint)EItemState.k_EItemStateInstalled;
                bool stateNeedsUpdate = (state & (uint)EItemState.k_EItemStateNeedsUpdate) == (uint)EItemState.k_EItemStateNeedsUpdate;

                // Downloading or pending takes precedence over installed, and such items skip the
                // folder check below.
                if(stateDownloading || stateDownloadPending)
                {
                    level.state = UGCInstalled.State.Downloading;
                    IsDownloadingLevel = true;
                    downloading++;
                }
                else if(stateInstalled && stateNeedsUpdate)
                {
                    level.state = UGCInstalled.State.OutOfDate;

                    Debug.Log("Level is out of date. Trying to make Steam download it. " + level.title);

                    // The update is forced only when no network session is waiting on a download.
                    // Inside this branch the priority argument evaluates to true, and
                    // redownloadPreview makes the next details reply treat the preview URL as
                    // changed.
                    if(NetSceneManager.WaitingForLevelDownload == 0)
                    {
                        level.redownloadPreview = true;
                        DownloadLevel(level.publishedFileId, NetSceneManager.WaitingForLevelDownload == 0, false);
                    }
                }
                else if(stateInstalled)
                {
                    level.state = UGCInstalled.State.UpToDate;
                }

                // Items that are not downloading search their folder for a content file the same
                // way OnDownloadItemResult does. Without install info or a content file they
                // become MissingFiles, which overrides an UpToDate or OutOfDate state set above.
                if(level.state != UGCInstalled.State.Downloading)
                {
                    ulong StateTimestamp;
                    string folder;
                    uint FolderSize;
                    bool info = SteamUGC.GetItemInstallInfo(level.publishedFileId, out StateTimestamp, out folder, 1024, out FolderSize);
                    level.folder = folder;
                    level.levelFile = GetLevelFileInFolder(folder);
                    if(level.levelFile == null)
                    {
                        level.levelFile = GetTexturePackFileInFolder(folder);
                    }
                    if(level.levelFile == null)
                    {
                        level.levelFile = GetMusicManifestFileInFolder(folder);
                    }

                    if(!info || level.levelFile == null)
                    {
                        level.state = UGCInstalled.State.MissingFiles;
                        broken++;
                    }
                    else
                    {
                        checkIntegrity++;
                    }
                }

                // At equal length, a different id at any position also counts as a change. The
                // haveChanged test short-circuits first, so SubscribedLevels is indexed only when
                // the lengths matched.
                if(!haveChanged && SubscribedLevels[i].m_PublishedFileId != sItems[i].m_PublishedFileId)
                {
                    haveChanged = true;
                }
            }

            // Remove only the subscribed items we don't need
            for(int i = 0; i < InstalledLevels.Count; i++)
            {
                // Stepping i back after RemoveAt stops the element that slid into slot i from
                // being skipped. For example, removing index 2 of 5 moves the old index 3 to 2,
                // which is checked next.
                if(!InstalledLevels[i].isSubscribed)
                {
                    InstalledLevels.RemoveAt(i);
                    i--;
                }
            }

            // Stored after the comparisons so the next refresh compares against this snapshot.
            SubscribedLevels = sItems;

            if(haveChanged || checkIntegrity != lastCheckIntegrity || broken != lastBroken || downloading != lastDownloading)
            {
                if(SubscribedLevelsChangedCallback != null)
                {
                    SubscribedLevelsChangedCallback();
                }

                BuildTexturePackList();
                BuildMusicPackList();
            }
        }
    }

    /// <summary>
    /// Completion of the subscribed-items details query. For each OK result it reads the preview
    /// URL and the subscription, favourite and follower counts, subscribes to any pack the item
    /// depends on, and updates the matching entry. Listeners fire once at the end if anything
    /// changed, and the pack lists are rebuilt only for the pack types that changed. The success
    /// flag is not read.
    /// </summary>
    private static void ReadPublishedLevelData(UGCQueryResult query, bool success)
    {
        bool newDetails = false;
        bool newTexPack = false;
        bool newMusPack = false;
        
        for(uint i = 0; i < query.numResultsReturned; ++i)
        {
            SteamUGCDetails_t details;
            if(SteamUGC.GetQueryUGCResult(query.handle, i, out details) && details.m_eResult == EResult.k_EResultOK)
            {
                // Get thumbnail
                string thumbnail = null;
                // 1024 is the URL buffer size; when no URL comes back, thumbnail stays empty and
                // the preview is left alone.
                SteamUGC.GetQueryUGCPreviewURL(query.handle, i, out thumbnail, 1024u);
                // Get stats
                ulong numSubs = 0, numFav = 0, numFollow = 0;
                SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueSubscriptions, out numSubs);
                SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFavorites, out numFav);
                SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFollowers, out numFollow);

                // Runs for every returned item, not just levels, and before the entry is looked
                // up.
                DownloadAssociatedTexturePacks(query.handle, i);

                UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);

                if(level != null)
                {
                    // CompareAndUpdate also sets type from the tags, so a pack is recognised on
                    // its first details reply and triggers the list rebuild below.
                    if(level.CompareAndUpdate(details, numSubs, numFav, numFollow))
                    {
                        if(level.type == UGCInstalled.Type.TexturePack)
                        {
                            newTexPack = true;
                        }
                        if(level.type == UGCInstalled.Type.MusicPack)
                        {
                            newMusPack = true;
                        }
                        newDetails = true;
                    }

                    // Only levels track preview URLs; a changed URL or a requested redownload
                    // records the URL and counts as new detail for listeners.
                    if(level.type == UGCInstalled.Type.Level && !string.IsNullOrEmpty(thumbnail))
                    {
                        if(level.previewImageURL != thumbnail || level.redownloadPreview)
                        {
                            level.previewImageURL = thumbnail;
                            newDetails = true;
                        }
                    }
                }
            }
        }

        if(newDetails)
        {
            if(SubscribedLevelsChangedCallback != null)
            {
                SubscribedLevelsChangedCallback();
            }

            if(newTexPack)
            {
                BuildTexturePackList();
            }
            if(newMusPack)
            {
                BuildMusicPackList();
            }
        }
    }

    /// <summary>
    /// Merges the favourites query into FavouritedLevels and flags matching installed entries.
    /// Listeners fire once for each entry that flips, so a reply with several new favourites can
    /// notify several times.
    /// </summary>
    private static void ReadFavouritedLevelData(UGCQueryResult query, bool success)
    {
        for(uint i = 0; i < query.numResultsReturned; ++i)
        {
            SteamUGCDetails_t details;
            if(SteamUGC.GetQueryUGCResult(query.handle, i, out details) && details.m_eResult == EResult.k_EResultOK)
            {
                if(!FavouritedLevels.Contains(details.m_nPublishedFileId))
                {
                    FavouritedLevels.Add(details.m_nPublishedFileId);
                }
                UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);
                    
                if(level != null && !level.isFavourited)
                {
                    level.isFavourited = true;
                    if(SubscribedLevelsChangedCallback != null)
                    {
                        SubscribedLevelsChangedCallback();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds each new created id, with its title, to CreatedLevels and CreatedLevelNames, and marks
    /// a matching installed entry as created by the user; entries installed after this reply are
    /// not marked by it.
    /// </summary>
    private static void ReadCreatedLevelData(UGCQueryResult query, bool success)
    {
        for(uint i = 0; i < query.numResultsReturned; ++i)
        {
            SteamUGCDetails_t details;
            if(SteamUGC.GetQueryUGCResult(query.handle, i, out details) && details.m_eResult == EResult.k_EResultOK)
            {
                if(!CreatedLevels.Contains(details.m_nPublishedFileId.m_PublishedFileId))
                {
                    CreatedLevels.Add(details.m_nPublishedFileId.m_PublishedFileId);
                    CreatedLevelNames.Add(details.m_rgchTitle);
                }
                UGCInstalled level = GetUGCInstalled(details.m_nPublishedFileId);
                    
                if(level != null && !level.wasCreatedBy)
                {
                    level.wasCreatedBy = true;
                }
            }
        }
    }

    /// <summary>
    /// Completion of the one-item details query for a network session's download. A matching OK
    /// result fills the staged entry and promotes it to DownloadedLevel. An OK result for another
    /// id, or one that arrives with nothing staged, logs and disconnects, and a non-OK result does
    /// nothing.
    /// </summary>
    private static void ReadDownloadedLevelData(UGCQueryResult query, bool success)
    {
        Debug.Log("ReadDownloadedLevelData " + query.numResultsReturned);
        bool newTexPack = false;
        bool newMusPack = false;
        
        for(uint i = 0; i < query.numResultsReturned; ++i)
        {
            SteamUGCDetails_t details;
            if(SteamUGC.GetQueryUGCResult(query.handle, i, out details))
            {
                if(details.m_eResult == EResult.k_EResultOK)
                {
                    if(DownloadedLevelStaging != null && details.m_nPublishedFileId == DownloadedLevelStaging.publishedFileId)
                    {
                        Debug.Log("ReadDownloadedLevelData success. " + details.m_rgchTitle);
                        
                        // Get stats
                        ulong numSubs = 0, numFav = 0, numFollow = 0;
                        SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueSubscriptions, out numSubs);
                        SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFavorites, out numFav);
                        SteamUGC.GetQueryUGCStatistic(query.handle, i, EItemStatistic.k_EItemStatistic_NumUniqueFollowers, out numFollow);

                        DownloadAssociatedTexturePacks(query.handle, i);
                        
                        if(DownloadedLevelStaging.CompareAndUpdate(details, numSubs, numFav, numFollow))
                        {
                            if(DownloadedLevelStaging.type == UGCInstalled.Type.TexturePack)
                            {
                                newTexPack = true;
                            }
                            else if(DownloadedLevelStaging.type == UGCInstalled.Type.MusicPack)
                            {
                                newMusPack = true;
                            }
                        }
                        // DownloadedLevel is the finished result. Clearing staging means a second
                        // OK reply for the same id would reach the disconnect branch.
                        DownloadedLevel = DownloadedLevelStaging;
                        DownloadedLevelStaging = null;
                    }
                    else
                    {
                        Debug.LogError("ReadDownloadedLevelData Fail: " + (DownloadedLevelStaging == null).ToString());
                        NetworkManager.Instance.Disconnect();
                    }
                }
            }
            else
            {
                // A result that cannot be read at all also ends the network session.
                Debug.LogError("ReadDownloadedLevelData Fail: " + (DownloadedLevelStaging == null).ToString());
                NetworkManager.Instance.Disconnect();
            }
        }

        if(newTexPack)
        {
            BuildTexturePackList();
        }
        if(newMusPack)
        {
            BuildMusicPackList();
        }
    }
    
    /// <summary>
    /// Reads the key-value tags of the result at index and subscribes to every texture or music
    /// pack the item lists as a dependency that is not already usable. Values are decimal ids, and
    /// a non-numeric value makes Convert.ToUInt64 throw. Keys and values are read into
    /// 255-character buffers.
    /// </summary>
    public static void DownloadAssociatedTexturePacks(UGCQueryHandle_t handle, uint index)
    {
        uint numTags = SteamUGC.GetQueryUGCNumKeyValueTags(handle, index);
        for(int i = 0; i < numTags; ++i)
        {
            string key, value;
            SteamUGC.GetQueryUGCKeyValueTag(handle, index, (uint)i, out key, 255, out value, 255);

            if(key == Key_TexPackDependencies)
            {
                ulong steamId = Convert.ToUInt64(value);
                bool isSubscribing = false;
                // The log fires only when a subscription was actually started; packs that are
                // already usable and ids attempted before pass without a log.
                if(!IsSubscribedTexturePackUsable(steamId, true, out isSubscribing) && isSubscribing)
                {
                    Debug.Log("Level uses a texture pack we don't have so lets get it: " + value + "(" + value.Length + ") : " + Time.realtimeSinceStartup);
                }
            }
            else if(key == Key_MusicPackDependencies)
            {
                ulong steamId = Convert.ToUInt64(value);
                bool isSubscribing = false;
                if(!IsSubscribedMusicPackUsable(steamId, true, out isSubscribing) && isSubscribing)
                {
                    Debug.Log("Level uses a music pack we don't have so lets get it: " + value + "(" + value.Length + ") : " + Time.realtimeSinceStartup);
                }
            }
        }
    }

    /// <summary>
    /// Destroys every loaded preview texture. LevelPreviewTextures keeps its references, but those
    /// now compare equal to null, so GetPreviewTexture reloads them from disk when asked.
    /// </summary>
    public static void UnloadAllPreviewImages()
    {
        int count = InstalledLevels.Count;
        for(int i = 0; i < count; ++i)
        {
            if(InstalledLevels[i].previewImage != null)
            {
                InstalledLevels[i].UnloadPreviewImage();
            }
        }
    }
    
    /// <summary>
    /// Linear search with no early exit, so if two entries share an id the later one is returned;
    /// null when no entry matches.
    /// </summary>
    public static UGCInstalled GetUGCInstalled(PublishedFileId_t fileid)
    {
        UGCInstalled value = null;
        int count = InstalledLevels.Count;
        for(int i = 0; i < count; ++i)
        {
            if(InstalledLevels[i].publishedFileId == fileid)
            {
                value = InstalledLevels[i];
            }
        }
        return value;
    }

    /// <summary>
    /// Returns the first .lev file SaveManager finds in the folder, or null when there is none or
    /// the lookup itself returns null.
    /// </summary>
    public static string GetLevelFileInFolder(string folder)
    {
        string[] find = SaveManager.GetAllFilesOfType(folder, "*.lev", false);
        if(find != null && find.Length > 0)
        {
            return find[0];
        }
        return null;
    }

    /// <summary>
    /// Same lookup for a .tex texture pack file.
    /// </summary>
    public static string GetTexturePackFileInFolder(string folder)
    {
        string[] find = SaveManager.GetAllFilesOfType(folder, "*.tex", false);
        if(find != null && find.Length > 0)
        {
            return find[0];
        }
        return null;
    }

    /// <summary>
    /// Same lookup for a music manifest file named with the _manifest.dat suffix.
    /// </summary>
    public static string GetMusicManifestFileInFolder(string folder)
    {
        string[] find = SaveManager.GetAllFilesOfType(folder, "_manifest.dat", false);
        if(find != null && find.Length > 0)
        {
            return find[0];
        }
        return null;
    }
    
    /// <summary>
    /// Parses the '~'-separated played list from settings and skips entries that are not valid
    /// ulongs. For example, "12~34~x" gives {12, 34}, and an empty string gives an empty array.
    /// </summary>
    public static ulong[] GetPlayedLevelsArray()
    {
        ulong[] ids;
        if(SettingsManager.HasSetting(SettingsManager.SettingKeys.PlayedLevels))
        {
            string[] data = SettingsManager.GetString(SettingsManager.SettingKeys.PlayedLevels).Split(Setting_PlayedLevels_Delimiter);
            int count = data.Length;
            List<ulong> playedLevelIds = new List<ulong>(count);
            for(int i = 0; i < count; ++i)
            {
                ulong value = 0;
                if(ulong.TryParse(data[i], out value))
                {
                    playedLevelIds.Add(value);
                }
            }
            ids = playedLevelIds.ToArray();
        }
        else
        {
            ids = new ulong[0];
        }
        return ids;
    }

    /// <summary>
    /// Appends the id to the stored played list if it is absent, then marks the installed entry and
    /// notifies listeners. The rewrite keeps parseable ids in order and drops unparseable ones. For
    /// example, "12~34" plus 56 becomes "12~34~56", and with no setting yet the result is "56".
    /// </summary>
    public static void SetLevelAsPlayed(ulong levelFileId)
    {
        bool alreadyHasLevel = false;
        List<ulong> playedLevelIds = new List<ulong>();
        if(SettingsManager.HasSetting(SettingsManager.SettingKeys.PlayedLevels))
        {
            string[] data = SettingsManager.GetString(SettingsManager.SettingKeys.PlayedLevels).Split(Setting_PlayedLevels_Delimiter);
            int count = data.Length;
            for(int i = 0; i < count; ++i)
            {
                ulong value = 0;
                if(ulong.TryParse(data[i], out value))
                {
                    playedLevelIds.Add(value);

                    if(value == levelFileId)
                    {
                        alreadyHasLevel = true;
                    }
                }
            }
        }
        // An id already in the list leaves the stored setting unchanged.
        if(!alreadyHasLevel)
        {
            string newList = "";
            int max = playedLevelIds.Count;
            for(int i = 0; i < max; ++i)
            {
                newList += playedLevelIds[i].ToString() + Setting_PlayedLevels_Delimiter;
            }
            newList += levelFileId.ToString();
            SettingsManager.SaveSetting(SettingsManager.SettingKeys.PlayedLevels, newList);
        }

        UGCInstalled ugc = GetUGCInstalled(new PublishedFileId_t(levelFileId));
        if(ugc != null)
        {
            // Listeners fire only on the first marking, so playing a level again does not notify
            // them.
            if(!ugc.hasPlayed)
            {
                ugc.hasPlayed = true;
                
                if(SubscribedLevelsChangedCallback != null)
                {
                    SubscribedLevelsChangedCallback();
                }
            }
        }
    }

    /// <summary>
    /// Asks Steam to download or update an item and returns whether the request was accepted. For a
    /// network session's current load it first clears the previous result. If the awaited item
    /// already has install data, it stages the item at once and sends the details query, so
    /// DownloadedLevel can be filled without a download event.
    /// </summary>
    public static bool DownloadLevel(PublishedFileId_t fileId, bool priority = true, bool isForCurrentLoad = false)
    {
        bool result = false;

        if(isForCurrentLoad)
        {
            DownloadedLevel = null;
            DownloadedLevelStaging = null;
        }

        Debug.Log("Attempt download of level: " + fileId);
        if(SteamUGC.DownloadItem(fileId, priority))
        {
            result = true;
        }
        else
        {
            Debug.LogError("Failed to initiate download of: " + fileId);
        }

        ulong StateTimestamp;
        string folder;
        uint FolderSize;
        // Install info is queried only for the awaited item of a current load, because the earlier
        // conditions short-circuit.
        if(isForCurrentLoad && NetSceneManager.WaitingForLevelDownload == fileId.m_PublishedFileId && SteamUGC.GetItemInstallInfo(fileId, out StateTimestamp, out folder, 1024, out FolderSize))
        {
            // The result becomes true whenever install data exists for the awaited item, even if
            // DownloadItem refused the request.
            result = true;
            DownloadedLevelStaging = new UGCInstalled();
            DownloadedLevelStaging.publishedFileId = fileId;
            // Unlike OnDownloadItemResult, only a .lev file is accepted here.
            DownloadedLevelStaging.levelFile = GetLevelFileInFolder(folder);
            if(DownloadedLevelStaging.levelFile == null)
            {
                DownloadedLevelStaging = null;
                Debug.LogError("Downloaded level not found on disk");
            }
            else
            {
                Debug.Log("Coop temp downloaded level: " + DownloadedLevelStaging.levelFile);
                UGCQueryHandle_t queryHandle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { fileId }, 1);
                SteamUGC.SetMatchAnyTag(queryHandle, true);
                SteamAPICall_t fileDetails = SteamUGC.SendQueryUGCRequest( queryHandle );
                UGCQueryResult qResult = new UGCQueryResult(queryHandle, ReadDownloadedLevelData);
                AddQuery(queryHandle, qResult);
                Instance.OnSteamUGCDownloadedQueryCompletedCallResult.Set(fileDetails);
            }
        }

        return result;
    }

    /// <summary>
    /// Wraps the raw id for the overload below.
    /// </summary>
    public static float GetDownloadProgress(ulong fileId)
    {
        return GetDownloadProgress(new PublishedFileId_t(fileId));
    }

    /// <summary>
    /// Returns the fraction downloaded, from 0 to 1; for example, 50 of 200 bytes gives 0.25. It
    /// stays 0 when Steam has no download info or the total is still 0, which also avoids dividing
    /// by zero.
    /// </summary>
    public static float GetDownloadProgress(PublishedFileId_t fileId)
    {
        float progress = 0f;

        ulong BytesDownloaded;
        ulong BytesTotal;
        if(SteamUGC.GetItemDownloadInfo(fileId, out BytesDownloaded, out BytesTotal))
        {
            if(BytesTotal != 0)
            {
                progress = (float)BytesDownloaded / BytesTotal;
            }
        }
        else
        {
            Debug.Log("GetDownloadProgress: Not downloading: " + fileId.ToString());
        }

        return progress;
    }

    /// <summary>
    /// Checks only the Downloading flag, so an item that is pending but not started reports false,
    /// unlike the classification in GetSubscribedLevels.
    /// </summary>
    public static bool IsItemDownloading(ulong fileId)
    {
        bool result = false;

        uint state = SteamUGC.GetItemState(new PublishedFileId_t(fileId));
        if((state & (uint)EItemState.k_EItemStateDownloading) == (uint)EItemState.k_EItemStateDownloading)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// True when the Installed flag is set, whether or not an update is needed.
    /// </summary>
    public static bool IsItemInstalled(ulong fileId)
    {
        bool result = false;

        uint state = SteamUGC.GetItemState(new PublishedFileId_t(fileId));
        if((state & (uint)EItemState.k_EItemStateInstalled) == (uint)EItemState.k_EItemStateInstalled)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// The reply is only logged; voteInfo is refreshed through GetVoteOnItem or
    /// UGCInstalled.GetVote.
    /// </summary>
    public static void VoteOnItem(ulong fileid, bool voteUp)
    {
        SteamAPICall_t vote = SteamUGC.SetUserItemVote(new PublishedFileId_t(fileid), voteUp);
        Instance.OnSetUserItemVoteResultCallResult.Set(vote);
    }

    /// <summary>
    /// The reply lands in OnGetUserItemVoteResult, which updates the installed entry and notifies
    /// listeners on change.
    /// </summary>
    public static void GetVoteOnItem(ulong fileid)
    {
        SteamAPICall_t vote = SteamUGC.GetUserItemVote(new PublishedFileId_t(fileid));
        Instance.OnGetUserItemVoteResultCallResult.Set(vote);
    }

    /// <summary>
    /// Both add and remove replies go to OnUserFavoriteItemsListChanged, which uses the request
    /// kind that Steam reports back.
    /// </summary>
    public static void FavouriteItem(ulong fileid, bool add)
    {
        SteamAPICall_t fav;
        if(add)
        {
            fav = SteamUGC.AddItemToFavorites(SteamUtils.GetAppID(), new PublishedFileId_t(fileid));
        }
        else
        {
            fav = SteamUGC.RemoveItemFromFavorites(SteamUtils.GetAppID(), new PublishedFileId_t(fileid));
        }
        Instance.OnUserFavoriteItemsListChangedCallResult.Set(fav);
    }

    /// <summary>
    /// The reply goes to OnRemoteStorageSubscribePublishedFileResult, which refreshes
    /// subscriptions.
    /// </summary>
    public static void SubscribeToItem(ulong fileid)
    {
        SteamAPICall_t subscribe = SteamUGC.SubscribeItem(new PublishedFileId_t(fileid));
        Instance.OnRemoteStorageSubscribePublishedFileResultCallResult.Set(subscribe);
    }

    public static void UnsubscribeFromItem(ulong fileid)
    {
        SteamAPICall_t unsubcribe = SteamUGC.UnsubscribeItem(new PublishedFileId_t(fileid));
        Instance.OnRemoteStorageUnsubscribePublishedFileResultCallResult.Set(unsubcribe);
    }

    /// <summary>
    /// Steam's tracking calls take arrays, so these wrap one id with a count of 1.
    /// </summary>
    public static void StartPlaytimeTracking(PublishedFileId_t fileId)
    {
        SteamUGC.StartPlaytimeTracking(new PublishedFileId_t[] { fileId }, 1);
    }
    public static void StopPlaytimeTracking(PublishedFileId_t fileId)
    {
        SteamUGC.StopPlaytimeTracking(new PublishedFileId_t[] { fileId }, 1);
    }

    public static void StopAllPlaytimeTracking()
    {
        SteamUGC.StopPlaytimeTrackingForAllItems();
    }

    /// <summary>
    /// Opens the item's Workshop page through the Steam client URL scheme.
    /// </summary>
    public static void OpenWorkshopToLevel(ulong fileId)
    {
        GameManager.OpenURL("steam://url/CommunityFilePage/" + fileId.ToString());
    }




    /// <summary>
    /// Pending queries by handle; entries are added by AddQuery and removed in
    /// OnSteamUGCQueryCompleted.
    /// </summary>
    private static Dictionary<UGCQueryHandle_t, UGCQueryResult> ActiveQueries = new Dictionary<UGCQueryHandle_t, UGCQueryResult>(10);
    

    /// <summary>
    /// Ids that a subscription was attempted for in this session; the set only grows, which limits
    /// automatic subscription to once per id.
    /// </summary>
    private static List<ulong> SubscriptionAttempts = new List<ulong>();

    /// <summary>
    /// Snapshot of Steam's subscribed ids from the last GetSubscribedLevels, which the next refresh
    /// compares against to detect changes.
    /// </summary>
    public static PublishedFileId_t[] SubscribedLevels = new PublishedFileId_t[0];
    /// <summary>
    /// One entry per subscribed item, packs included; GetSubscribedLevels adds and removes entries,
    /// and the rest of the class looks items up here by id.
    /// </summary>
    public static List<UGCInstalled> InstalledLevels = new List<UGCInstalled>(5);
    /// <summary>
    /// Ids of favourited items, filled from the favourites query and kept in step by
    /// OnUserFavoriteItemsListChanged, without duplicates.
    /// </summary>
    public static List<PublishedFileId_t> FavouritedLevels = new List<PublishedFileId_t>();
    /// <summary>
    /// Ids the user published; CreatedLevelNames receives titles only from ReadCreatedLevelData.
    /// </summary>
    public static List<ulong> CreatedLevels = new List<ulong>();
    public static List<string> CreatedLevelNames = new List<string>();

    /// <summary>
    /// Preview cache by level id; a null value marks a failed decode and is retried on the next
    /// request.
    /// </summary>
    public static Dictionary<ulong, Texture2D> LevelPreviewTextures = new Dictionary<ulong, Texture2D>();
    public static Dictionary<ulong, Texture2D> TexturePackPreviewTextures = new Dictionary<ulong, Texture2D>();
    /// <summary>
    /// Ids with a preview download running, so GetPreviewTexture starts at most one at a time per
    /// id.
    /// </summary>
    public static List<ulong> CurrentPreviewTextureDownloads = new List<ulong>(100);
    /// <summary>
    /// Local record of one subscribed Workshop item of any content type: its identity, download
    /// state, file location, user flags and the last details Steam returned. type stays Unknown
    /// until CompareAndUpdate first runs.
    /// </summary>
    public class UGCInstalled : IDisposable
    {
        public PublishedFileId_t publishedFileId;
        public Type type = Type.Unknown;
        public State state = State.Unknown;
        public string levelFile = null;
        public string folder = null;
        public bool isSubscribed = false;
        public bool isFavourited = false;
        public bool wasCreatedBy = false;
        public VoteInfo voteInfo = VoteInfo.Unknown;
        public bool hasPlayed = false;
        public Texture2D previewImage = null;
        public string previewImageURL = null;
        public bool redownloadPreview = false;
        /// <summary>
        /// 255 marks a value not yet read, and the Version getter reads it from the level file on
        /// first access; if the read leaves 255, the file is read again on every access.
        /// </summary>
        private byte version = 255;
        public byte Version
        {
            get
            {
                if(version == 255)
                {
                    LevelEditor.GetLevelNameFromFile(levelFile, out version);
                }
                return version;
            }
        }
        
        public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        public bool acceptedForUse;
        public bool banned;
        public ulong ownerId;
        public uint timeAddedToUserList;
        public uint timeCreated;
        public uint votesUp;
        public uint votesDown;
        public float score;
        public UGCHandle_t previewFileHandle;
        public int fileSize;
        public int previewFileSize;
        public string tags;
        public string title;
        public string url;
        public uint numChildren;
        public bool tagsTruncated;
        public EWorkshopFileType workshopFileType;
        public ulong numSubscriptions;
        public ulong numFavourites;
        public ulong numFollowers;

        public enum State
        {
            Unknown,
            Downloading,
            OutOfDate,
            UpToDate,
            MissingFiles
        }

        public enum Type
        {
            Unknown,
            Level,
            TexturePack,
            MusicPack
        }

        public enum VoteInfo
        {
            Unknown,
            NoVote,
            VoteUp,
            VoteDown
        }

        private const string WorkshopURLPrefix = "steam://url/CommunityFilePage/";
        public string WorkshopURL
        {
            get
            {
                return WorkshopURLPrefix + publishedFileId.ToString();
            }
        }
        
        public bool IsAvailable()
        {
            // Usable only when the item is subscribed, not banned and not private; any visibility
            // other than private passes.
            return isSubscribed && !banned && visibility != ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        }

        public bool IsLevel()
        {
            return type == Type.Level;
        }

        public bool IsTexturePack()
        {
            return type == Type.TexturePack;
        }

        public bool IsMusicPack()
        {
            return type == Type.MusicPack;
        }

        /// <summary>
        /// Does nothing when there is no URL or an image is already loaded. GetPreviewTexture
        /// returns null while a download runs, and the download handler then sets previewImage on
        /// the entry directly.
        /// </summary>
        public void LoadPreviewImage(bool forceRedownload = false)
        {
            if(!string.IsNullOrEmpty(previewImageURL) && previewImage == null)
            {
                previewImage = GetPreviewTexture(publishedFileId.m_PublishedFileId, previewImageURL, forceRedownload);
            }
        }

        /// <summary>
        /// Destroys the texture at once; the shared cache and any other entry holding it then see
        /// it as null.
        /// </summary>
        public void UnloadPreviewImage()
        {
            if(previewImage != null)
            {
                UnityEngine.Object.DestroyImmediate(previewImage);
                previewImage = null;
            }
        }
        
        /// <summary>
        /// Copies the details and statistics into this entry when any compared field differs, and
        /// returns whether it did. The type comes from the tag string by substring match in the
        /// order Level, texture pack, music pack, with Level as the default. For example, tags
        /// "Level,Level_Version_8" give Level, and a tag string with none of the three also gives
        /// Level.
        /// </summary>
        public bool CompareAndUpdate(SteamUGCDetails_t details, ulong numSubscriptions, ulong numFavourites, ulong numFollowers)
        {
            bool hasChanged = false;

            // score is a float compared exactly, and a difference in any one field causes the full
            // copy.
            if(acceptedForUse != details.m_bAcceptedForUse ||
                banned != details.m_bBanned ||
                visibility != details.m_eVisibility ||
                ownerId != details.m_ulSteamIDOwner ||
                timeAddedToUserList != details.m_rtimeAddedToUserList ||
                timeCreated != details.m_rtimeCreated ||
                votesUp != details.m_unVotesUp ||
                votesDown != details.m_unVotesDown ||
                score != details.m_flScore ||
                previewFileHandle != details.m_hPreviewFile ||
                fileSize != details.m_nFileSize ||
                previewFileSize != details.m_nPreviewFileSize ||
                tags != details.m_rgchTags ||
                title != details.m_rgchTitle ||
                url != details.m_rgchURL ||
                numChildren != details.m_unNumChildren ||
                tagsTruncated != details.m_bTagsTruncated ||
                workshopFileType != details.m_eFileType ||
                this.numSubscriptions != numSubscriptions ||
                this.numFavourites != numFavourites ||
                this.numFollowers != numFollowers)
            {
                acceptedForUse = details.m_bAcceptedForUse;
                banned = details.m_bBanned;
                visibility = details.m_eVisibility;
                ownerId = details.m_ulSteamIDOwner;
                timeAddedToUserList = details.m_rtimeAddedToUserList;
                timeCreated = details.m_rtimeCreated;
                votesUp = details.m_unVotesUp;
                votesDown = details.m_unVotesDown;
                score = details.m_flScore;
                fileSize = details.m_nFileSize;
                previewFileSize = details.m_nPreviewFileSize;
                tags = details.m_rgchTags;
                title = details.m_rgchTitle;
                url = details.m_rgchURL;
                numChildren = details.m_unNumChildren;
                tagsTruncated = details.m_bTagsTruncated;
                workshopFileType = details.m_eFileType;
                this.numSubscriptions = numSubscriptions;
                this.numFavourites = numFavourites;
                this.numFollowers = numFollowers;

                // Contains is a substring test on the comma-joined tag string, so the Level check
                // wins whenever "Level" appears anywhere in it.
                if(tags.Contains(Tag_Level))
                {
                    type = Type.Level;
                }
                else if(tags.Contains(Tag_TexturePack))
                {
                    type = Type.TexturePack;
                }
                else if(tags.Contains(Tag_MusicPack))
                {
                    type = Type.MusicPack;
                }
                else
                {
                    type = Type.Level;
                }

                previewFileHandle = details.m_hPreviewFile;
                hasChanged = true;
            }

            return hasChanged;
        }

        /// <summary>
        /// Each entry has its own call result, so several entries can await their votes at the same
        /// time without replacing each other's request.
        /// </summary>
        private CallResult<GetUserItemVoteResult_t> OnGetUserItemVoteResultCallResult;

        /// <summary>
        /// Called by GetSubscribedLevels while voteInfo is Unknown; the reply updates only this
        /// entry's voteInfo.
        /// </summary>
        public void GetVote()
        {
            OnGetUserItemVoteResultCallResult = CallResult<GetUserItemVoteResult_t>.Create(OnGetUserItemVoteResult);
            SteamAPICall_t vote = SteamUGC.GetUserItemVote(publishedFileId);
            OnGetUserItemVoteResultCallResult.Set(vote);
        }

        private void OnGetUserItemVoteResult(GetUserItemVoteResult_t pCallback, bool bIOFailure)
        {
            if(pCallback.m_eResult == EResult.k_EResultOK)
            {
                bool needUpdate = false;
                if(pCallback.m_bVotedUp && voteInfo != UGCInstalled.VoteInfo.VoteUp)
                {
                    voteInfo = UGCInstalled.VoteInfo.VoteUp;
                    needUpdate = true;
                }
                else if(pCallback.m_bVotedDown && voteInfo != UGCInstalled.VoteInfo.VoteDown)
                {
                    voteInfo = UGCInstalled.VoteInfo.VoteDown;
                    needUpdate = true;
                }
                else if(voteInfo != UGCInstalled.VoteInfo.NoVote)
                {
                    voteInfo = UGCInstalled.VoteInfo.NoVote;
                    if(voteInfo != UGCInstalled.VoteInfo.Unknown)
                    {
                        needUpdate = true;
                    }
                }
            }
        }




        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Drops the preview reference without destroying the texture, which only
        /// UnloadPreviewImage does; disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                previewImage = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Result of a network session's awaited download; it is set by ReadDownloadedLevelData and
    /// cleared by DownloadLevel when a new current load starts.
    /// </summary>
    public static UGCInstalled DownloadedLevel = null;
    /// <summary>
    /// Entry being filled while its details query runs; it is null when nothing is staged or
    /// staging failed.
    /// </summary>
    public static UGCInstalled DownloadedLevelStaging = null;

    /// <summary>
    /// Bookkeeping for one query: the handle, the delegate to run on completion, and the counts
    /// copied from Steam's reply. complete turns true just before the delegate runs, so callers
    /// holding the object can poll it.
    /// </summary>
    public class UGCQueryResult
    {
        public bool complete;
        public uint numResultsReturned;
        public uint totalMatchingResults;
        public UGCQueryHandle_t handle;
        public CompleteCallback callback;
        public CallResult<SteamUGCQueryCompleted_t> callResult;
        public UGCQueryResult(UGCQueryHandle_t handle, CompleteCallback callback)
        {
            this.handle = handle;
            this.callback = callback;
        }
        public delegate void CompleteCallback(UGCQueryResult query, bool success);
    }

    /// <summary>
    /// State of the single upload in progress. The callback runs when a stage ends the upload, with
    /// success true only after a successful submit.
    /// </summary>
    public class UGCUploadData
    {
        public UGCLevel ugcLevel;
        public UGCTexturePack texturePack;
        public UGCMusicPack musicPack;
        public string localDir;
        public string previewImage;
        public bool complete;
        public bool failed;
        public PublishedFileId_t publishedFileId;
        public UGCUpdateHandle_t updateHandle;
        public EResult result;
        public CompleteCallback callback;
        public UGCUploadData(UGCLevel ugcLevel, UGCTexturePack texturePack, UGCMusicPack musicPack, CompleteCallback callback)
        {
            this.ugcLevel = ugcLevel;
            this.texturePack = texturePack;
            this.musicPack = musicPack;
            this.callback = callback;
        }
        public delegate void CompleteCallback(UGCUploadData data, bool success);
    }
    /// <summary>
    /// Texture pack view of InstalledLevels. Names holds titles at the same indexes as Packs, and
    /// IDs persists across rebuilds so new packs can be detected.
    /// </summary>
    public static List<UGCInstalled> SubscribedTexturePacks = new List<UGCInstalled>();
    public static List<string> SubscribedTexturePackNames = new List<string>();
    public static List<ulong> SubscribedTexturePackIDs = new List<ulong>();
    
    /// <summary>
    /// Music pack view of InstalledLevels, with the same index and persistence rules.
    /// </summary>
    public static List<UGCInstalled> SubscribedMusicPacks = new List<UGCInstalled>();
    public static List<string> SubscribedMusicPackNames = new List<string>();
    public static List<ulong> SubscribedMusicPackIDs = new List<ulong>();

    // Application ID
    private static CGameID m_GameID;

    // Transaction ID used for creation or updating
    UGCQueryHandle_t m_UGCQueryHandle;
    /// <summary>
    /// Last item id touched by the create and subscription handlers.
    /// </summary>
    PublishedFileId_t m_PublishedFileId;
    UGCUpdateHandle_t m_UGCUpdateHandle;

    /// <summary>
    /// Global event callbacks, kept as fields so they stay registered.
    /// </summary>
    protected Callback<ItemInstalled_t> m_ItemInstalled;
    protected Callback<DownloadItemResult_t> m_DownloadItemResult;

    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCHashQueryCompletedCallResult;
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCFavouritesQueryCompletedCallResult;
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCCreatedQueryCompletedCallResult;
    private CallResult<SteamUGCQueryCompleted_t> OnSteamUGCDownloadedQueryCompletedCallResult;
    private CallResult<SteamUGCRequestUGCDetailsResult_t> OnSteamUGCRequestUGCDetailsResultCallResult;
    private CallResult<CreateItemResult_t> OnCreateItemResultCallResult;
    private CallResult<SubmitItemUpdateResult_t> OnSubmitItemUpdateResultCallResult;
    private CallResult<UserFavoriteItemsListChanged_t> OnUserFavoriteItemsListChangedCallResult;
    private CallResult<SetUserItemVoteResult_t> OnSetUserItemVoteResultCallResult;
    private CallResult<GetUserItemVoteResult_t> OnGetUserItemVoteResultCallResult;
    private CallResult<RemoteStorageSubscribePublishedFileResult_t> OnRemoteStorageSubscribePublishedFileResultCallResult;
    private CallResult<RemoteStorageUnsubscribePublishedFileResult_t> OnRemoteStorageUnsubscribePublishedFileResultCallResult;
    private CallResult<RemoteStoragePublishedFileSubscribed_t> OnRemoteStoragePublishedFileSubscribedCallResult;
    private CallResult<RemoteStoragePublishedFileUnsubscribed_t> OnRemoteStoragePublishedFileUnsubscribedCallResult;

    /// <summary>
    /// Key-value tag names written by SubmitUpdate and matched by the availability queries and
    /// DownloadAssociatedTexturePacks; changing one separates new items from those already
    /// published.
    /// </summary>
    private const string Key_LevelName = "Level_Name";
    private const string Key_Hash = "Hash";
    private const string Key_TexPackDependencies = "TexPack_Dependencies";
    private const string Key_MusicPackDependencies = "MusicPack_Dependencies";

    private const string Key_TexturePackName = "TexPack_Name";
    private const string Key_MusicPackName = "MusicPack_Name";

    private const string Key_TexturePackHash = "TexHash";
    private const string Key_MusicPackHash = "MusicHash";

    private const string Key_ApprovedPlatforms = "ApprovedPlatforms";

    /// <summary>
    /// Tag strings that the queries require and that CompareAndUpdate searches for; an item whose
    /// tags contain none of the three is treated as a level.
    /// </summary>
    private const string Tag_Level = "Level";
    private const string Tag_TexturePack = "Character Textures";
    private const string Tag_MusicPack = "Music Packs";

    /// <summary>
    /// Each prefix is eight characters long, and the stored metadata is the prefix followed by the
    /// hash.
    /// </summary>
    private const string MetaData_Level_Prefix = "LEVEL___";
    private const string MetaData_TexturePack_Prefix = "TEXPACK_";
    private const string MetaData_MusicPack_Prefix = "MUSPACK_";
    
    private const string Setting_PlayedLevels = "PlayedLevels";
    /// <summary>
    /// Separator between ids in the played-level list stored in settings.
    /// </summary>
    private const char Setting_PlayedLevels_Delimiter = '~';

    /// <summary>
    /// Public flag consumed by Update, which clears it and notifies listeners.
    /// </summary>
    public static bool HaveSubscribedLevelsChanged = false;

    /// <summary>
    /// The single upload in progress; each Upload or Update call replaces it.
    /// </summary>
    private static UGCUploadData UploadData;

    /// <summary>
    /// True when the last GetSubscribedLevels found any item downloading or pending.
    /// </summary>
    public static bool IsDownloadingLevel = false;

    public delegate void SubscribedLevelsChanged();
    /// <summary>
    /// Multicast listener list; it is null when nobody is registered, which each call site checks.
    /// </summary>
    public static SubscribedLevelsChanged SubscribedLevelsChangedCallback = null;

    /// <summary>
    /// Backing field for Instance; it is set once, on first access.
    /// </summary>
    private static JALVIRIOSteamUGC _Instance = null;
}
