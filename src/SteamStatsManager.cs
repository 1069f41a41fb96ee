/*
 * Connects an abstract stats manager to Steamworks for stats, achievements, leaderboard queries
 * and score submission. Setup registers Steam callbacks, and their handlers only set flags
 * (statsValid, hasLeaderboard, findingLeaderboard, jobWaitingForCallback, jobIsFindingNames,
 * AuthTicketStep). InstanceUpdate reads those flags on later frames. Leaderboard jobs are taken
 * off a queue one at a time. Each job first resolves its leaderboard by name; then it either
 * downloads entries and polls until every username is known, or gets an auth session ticket and
 * sends the score with a hash-derived check string over HTTP. AuthTicketStep is 0 with no usable
 * ticket, 1 once one is ready, and 2 while a cancel is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Steamworks;

public class SteamStatsManager : StatsManager
{
	/// <summary>
	/// Set in Setup from the running app ID; the stats callbacks compare against it and ignore
	/// results for other games.
	/// </summary>
	private CGameID m_GameID;

	protected Callback<UserStatsReceived_t> m_UserStatsReceived;
	protected Callback<UserStatsStored_t> m_UserStatsStored;
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;
	protected CallResult<LeaderboardFindResult_t> m_LeaderboardResultsFound;
	protected CallResult<LeaderboardScoreUploaded_t> m_LeaderboardScoresUploaded;
	protected CallResult<LeaderboardScoresDownloaded_t> m_LeaderboardScoresDownloaded;
	protected Callback<ValidateAuthTicketResponse_t> m_ValidateAuthTicketResponse;
	protected Callback<MicroTxnAuthorizationResponse_t> m_MicroTxnAuthorizationResponse;
	protected Callback<GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;
	private CallResult<EncryptedAppTicketResponse_t> OnEncryptedAppTicketResponseCallResult;
	private CallResult<StoreAuthURLResponse_t> OnStoreAuthURLResponseCallResult;

	/// <summary>
	/// Buffer that GetAuthSessionTicket fills; OnGetAuthSessionTicketResponse hex-encodes it again
	/// once Steam reports the ticket ready.
	/// </summary>
	private byte[] m_Ticket;
	/// <summary>
	/// Byte count written into m_Ticket; only that many bytes are hex-encoded.
	/// </summary>
	private uint m_pcbTicket;
	private HAuthTicket m_HAuthTicket;

	private int AuthTicketStep;
	/// <summary>
	/// Time of the last ticket request, cancel or scheduled cancel; it throttles retries to one
	/// every 5 seconds (AuthTicketStepAttemptTime / 3) and times the deferred cancel.
	/// </summary>
	private float LastAuthTicketStepTime;
	private const float AuthTicketStepAttemptTime = 15f;
	private const float AuthTicketCancelTime = 15f;

	public const int blahB = 480;

	public override void Start ()
	{
	}

	#region Setup

	/// <summary>
	/// Registers handlers only when Steam is initialized and the user is logged on; otherwise every
	/// handle stays null.
	/// </summary>
	protected override void Setup ()
	{
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			m_GameID = new CGameID (SteamUtils.GetAppID ());
			
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create (OnUserStatsReceived);
			m_UserStatsStored = Callback<UserStatsStored_t>.Create (OnUserStatsStored);
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create (OnAchievementStored);

			// The find and download results are where the leaderboard job pipeline resumes after
			// an asynchronous Steam call.
			m_LeaderboardResultsFound = CallResult<LeaderboardFindResult_t>.Create (OnLeaderboardFindResult);
			m_LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create (OnLeaderboardScoresDownloaded);

			m_ValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create (OnValidateAuthTicketResponse);
			m_MicroTxnAuthorizationResponse = Callback<MicroTxnAuthorizationResponse_t>.Create (OnMicroTxnAuthorizationResponse);

			m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create (OnGetAuthSessionTicketResponse);
			OnEncryptedAppTicketResponseCallResult = CallResult<EncryptedAppTicketResponse_t>.Create (OnEncryptedAppTicketResponse);
		}
	}

	/// <summary>
	/// Set to null after a failed find, so the next job never matches the cached handle and
	/// triggers a fresh find.
	/// </summary>
	private string currentLeaderboardName = "";

	/// <summary>
	/// Runs only at step 0 and does not advance the step; OnGetAuthSessionTicketResponse moves it
	/// to 1. Until then ProcessLeaderboardJob can call again after 5 seconds, and each call counts
	/// as one attempt.
	/// </summary>
	private void GetAuthTicket ()
	{
		if (SteamManager.Initialized && AuthTicketStep == 0) {
			LastAuthTicketStepTime = Time.realtimeSinceStartup;
			Debug.Log (Time.realtimeSinceStartup.ToString () + ": Getting Auth Ticket");
			m_Ticket = new byte[1024];
			m_HAuthTicket = SteamUser.GetAuthSessionTicket (m_Ticket, 1024, out m_pcbTicket);
			if (m_pcbTicket > 0) {
				// Encodes the ticket straight away so currentTicket is filled before the response
				// callback arrives.
				currentTicket = ByteArrayToHexString (m_Ticket, 0, (int)m_pcbTicket);
			}
		}
	}
	
	private void CancelAuthTicket ()
	{
		if (SteamManager.Initialized) {
			Debug.Log (Time.realtimeSinceStartup.ToString () + ": Cancelling Auth Ticket Received");
			SteamUser.CancelAuthTicket (m_HAuthTicket);
		}
		// Resets the step and the timestamp even when Steam is down, so the next ticket request
		// waits 5 seconds from now.
		AuthTicketStep = 0;
		LastAuthTicketStepTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Defers the cancel rather than cancelling at once; InstanceUpdate cancels 15 seconds after
	/// this call.
	/// </summary>
	private void PrepareCancelAuthTicket ()
	{
		LastAuthTicketStepTime = Time.realtimeSinceStartup;
		AuthTicketStep = 2;
	}

	#endregion

	#region Stats Setting

	/// <summary>
	/// Returns true only if Steam accepted the request; InstanceUpdate keeps calling this every
	/// frame until it does.
	/// </summary>
	protected override bool DownloadStats ()
	{
		bool returnVal = false;
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			returnVal = SteamUserStats.RequestCurrentStats ();
		}
		return returnVal;
	}

	protected override bool UploadStats ()
	{
		bool returnVal = false;
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			returnVal = SteamUserStats.StoreStats ();
		}
		return returnVal;
	}

	/// <summary>
	/// SetStat only changes Steam's local copy; nothing reaches the server until StoreStats runs.
	/// </summary>
	protected override void DoSetStat (string statName, int statInt)
	{
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			SteamUserStats.SetStat (statName, statInt);
		}
	}

	protected override void DoSetStat (string statName, float statFloat)
	{
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			SteamUserStats.SetStat (statName, statFloat);
		}
	}

	/// <summary>
	/// Returns 0 when Steam is unavailable, so that result looks the same as a stored 0.
	/// </summary>
	protected override int DoGetStatInt (string statName)
	{
		int returnVal = 0;
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			SteamUserStats.GetStat (statName, out returnVal);
		}
		return returnVal;
	}

	protected override float DoGetStatFloat (string statName)
	{
		float returnVal = 0.0f;
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			SteamUserStats.GetStat (statName, out returnVal);
		}
		return returnVal;
	}

	#endregion

	#region Leaderboard Jobs

	protected override void InstanceUpdate ()
	{
		// Example: a score sent at t=100 has its ticket cancelled on the first frame after t=115.
		// This runs even when Steam is not initialized.
		if (AuthTicketStep == 2 && LastAuthTicketStepTime < Time.realtimeSinceStartup - AuthTicketStepAttemptTime) {
			CancelAuthTicket ();
		}


		if (SteamManager.Initialized) {
			ProcessLeaderboardJobs ();

			if (!requestedStats) {
				requestedStats = DownloadStats ();
			}

			if (statsValid) {
				// Check if we need to save
				if (storeStats || (statsRequireUpload && LastStatUploadTime < Time.realtimeSinceStartup - 20f)) {
					DoStoreStats ();
				} 
			}
		}
	}
	
	/// <summary>
	/// Only one job runs at a time; IsProcessingLeaderboadJob is cleared only by the paths that
	/// finish or abandon a job.
	/// </summary>
	protected override void ProcessLeaderboardJobs ()
	{
		// Check if we need to start a new job
		if (!IsProcessingLeaderboadJob) {
			if (LeaderboardJobs.Count > 0) {
				CurrentLeaderboardJob = LeaderboardJobs.Dequeue ();
				
				// Clears per-job flags left over from the previous job before work on the new one
				// starts.
				jobIsFindingNames = false;
				jobWaitingForCallback = false;
				
				IsProcessingLeaderboadJob = true;
			} else {
				// No leaderboard jobs. Nothing to do yet.
				CurrentLeaderboardJob = null;
			}
		}
		
		// Called every frame even with a null job; the null branch keeps the processing flag
		// cleared.
		ProcessLeaderboardJob (CurrentLeaderboardJob);
	}
	
	private bool hasLeaderboard = false;
	private bool findingLeaderboard = false;
	
	private SteamLeaderboard_t currentLeaderboard;
	
	/// <summary>
	/// Capped at 100 by OnLeaderboardScoresDownloaded.
	/// </summary>
	private int numLeaderboardEntries;
	private SteamLeaderboardEntries_t currentLeaderboardEntries;
	private LeaderboardEntry_t[] leaderboardEntryArray;
	
	/// <summary>
	/// True while some usernames are still unknown; each frame then polls FindNamesForCurrentJob
	/// instead of downloading again.
	/// </summary>
	private bool jobIsFindingNames = false;
	/// <summary>
	/// Prevents a download from being issued again every frame; it is reset only when the next job
	/// starts.
	/// </summary>
	private bool jobWaitingForCallback = false;
	
	private string currentTicket = "";
	
	/// <summary>
	/// A job without a leaderboard name is dropped at once. Otherwise nothing happens while a find
	/// is in flight, and a cached handle is reused only when the name matches.
	/// </summary>
	private void ProcessLeaderboardJob (LeaderboardJob leaderboardJob)
	{
		if (leaderboardJob != null && !string.IsNullOrEmpty (leaderboardJob.leaderboardName)) {
			if (!findingLeaderboard) {
				if (hasLeaderboard && currentLeaderboardName == leaderboardJob.leaderboardName) {
					
					if (CurrentLeaderboardJob.uploadScore) {
						if (AuthTicketStep == 1) {
							UploadLeaderboardScore (CurrentLeaderboardJob.score);
						} else if (AuthTicketStep == 0 && Time.realtimeSinceStartup - LastAuthTicketStepTime > AuthTicketStepAttemptTime / 3) {
							CurrentLeaderboardJob.internalJobData ++;
							// internalJobData counts attempts: the job ends once the count passes
							// 5.
							if (CurrentLeaderboardJob.internalJobData > 5) {
								Debug.LogError ("Failed to upload leaderboard score after 5 attempts to get auth ticket.");
								IsProcessingLeaderboadJob = false;
							} else {
								GetAuthTicket ();
							}
						} else if (AuthTicketStep == 2) {
							// A ticket still waiting for its deferred cancel is cancelled now, so
							// a new ticket is fetched for this upload.
							CancelAuthTicket ();
						}
					} else {
						if (jobIsFindingNames) {
							FindNamesForCurrentJob ();
						} else if (!jobWaitingForCallback) {
							
							// Only the first set flag is used, in this order: global range,
							// friends, around the player.
							if (CurrentLeaderboardJob.downloadScores) {
								DownloadLeaderboardScores (CurrentLeaderboardJob.findMin, CurrentLeaderboardJob.findMax);
							} else if (CurrentLeaderboardJob.downloadScoresFriends) {
								DownloadLeaderboardScoresFriends ();
							} else if (CurrentLeaderboardJob.downloadScoresAroundPlayer) {
								DownloadLeaderboardScoresAroundPlayer (CurrentLeaderboardJob.findMin, CurrentLeaderboardJob.findMax);
							}
						}
					}
				} else {
					// Find our leaderboard
					FindLeaderboard (CurrentLeaderboardJob.leaderboardName);
				}
			} else {
				// Currently finding leaderboard. Nothing to do yet.
			}
		} else {
			CurrentLeaderboardJob = null;
			IsProcessingLeaderboadJob = false;
		}
	}
	
	/// <summary>
	/// Clears hasLeaderboard and sets findingLeaderboard so ProcessLeaderboardJob waits;
	/// OnLeaderboardFindResult completes the lookup.
	/// </summary>
	protected override void FindLeaderboard (string leaderboardName)
	{
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			hasLeaderboard = false;
			findingLeaderboard = true;
			
			currentLeaderboardName = leaderboardName;
			
			SteamAPICall_t handle = SteamUserStats.FindLeaderboard (leaderboardName);
			if (m_LeaderboardResultsFound != null)
				m_LeaderboardResultsFound.Set (handle, null);
		} else {
			// When Steam is unavailable nothing is pending, so the next frame simply tries again.
			findingLeaderboard = false;
		}
	}
	
	/// <summary>
	/// Sends the score with an HTTP request built here, not with Steam's leaderboard upload, and
	/// returns true only when the request was sent.
	/// </summary>
	protected override bool UploadLeaderboardScore (int score)
	{
		bool result = false;
		
		if (SteamManager.Initialized && SteamUser.BLoggedOn ()) {
			Debug.Log ("UploadLeaderboardScore " + score);
			if (hasLeaderboard) {
				result = true;
				
				Texture2D lightmapMapBuffer = EntityManager.Instance.lightmapVectorMaps [0];
				Texture2D lightmapMapBuffer2 = EntityManager.Instance.lightmapVectorMaps [1];
				Color32[] colsBuff = lightmapMapBuffer.GetPixels32 ();
				Color32[] colsBuff2 = lightmapMapBuffer2.GetPixels32 ();
				
				string saltValues = "";
				
				// Load params
				int offset = colsBuff [0].b;
				// The first pixel of the first texture supplies the start offset (blue) and the
				// check-string length (alpha).
				int saltLength = colsBuff [0].a;
				
				for (int i = offset; i < colsBuff.Length; i++) {
					saltValues += ((char)colsBuff [i].a).ToString ();
				}
				
				ulong userid = SteamUser.GetSteamID ().m_SteamID;
				string scoreStr = score.ToString ();
				// Hashes user ID, leaderboard name and score together, so the check string depends
				// on all three.
				string shard = NetUtils.Md5Sum (userid.ToString () + currentLeaderboardName + scoreStr);
				int shardLength = shard.Length;
				
				// Each hex digit d from 1 to f adds 2d-1, and '0' adds nothing; for example "1a0f"
				// gives 1+19+0+29 = 49.
				int user_index_offset = 0;
				for (int i = 0; i < shardLength; i++) {
					char chr = shard [i];
					if (chr == '1') {
						user_index_offset += 1;
					} else if (chr == '2') {
						user_index_offset += 3;
					} else if (chr == '3') {
						user_index_offset += 5;
					} else if (chr == '4') {
						user_index_offset += 7;
					} else if (chr == '5') {
						user_index_offset += 9;
					} else if (chr == '6') {
						user_index_offset += 11;
					} else if (chr == '7') {
						user_index_offset += 13;
					} else if (chr == '8') {
						user_index_offset += 15;
					} else if (chr == '9') {
						user_index_offset += 17;
					} else if (chr == 'a') {
						user_index_offset += 19;
					} else if (chr == 'b') {
						user_index_offset += 21;
					} else if (chr == 'c') {
						user_index_offset += 23;
					} else if (chr == 'd') {
						user_index_offset += 25;
					} else if (chr == 'e') {
						user_index_offset += 27;
					} else if (chr == 'f') {
						user_index_offset += 29;
					}
					
				}
				
				string saltStr = "";
				const int BUFFER_LENGTH = 1024;
				for (int i = 0; i < saltLength; i++) {
					// Wraps within the 1024-entry range; for example offset 1020 with i=5 gives
					// index 1.
					int buffIndex = (user_index_offset + i) % BUFFER_LENGTH;
					saltStr += GetSaltValueFromIndex (buffIndex, ref colsBuff, ref colsBuff2, offset).ToString ();
				}
				
				
				string url = "http://scores.example/paintthetownred/userstats/lbup.php?sid=";
				// The query string carries user ID, URL-encoded leaderboard name, score,
				// URL-encoded check string, ticket hex and build ID.
				string www = url + userid.ToString () + "&ln=" + NetUtils.URLEncode (currentLeaderboardName) + "&sc=" + scoreStr + "&h=" + NetUtils.URLEncode (saltStr) + "&t=" + currentTicket + "&v=" + PaintTheTownRed.RuntimeBuildID;
				Debug.Log (Time.realtimeSinceStartup.ToString () + ": Attempting leaderboard score submit");
				// The request is sent without waiting, and its response is never read; the job
				// ends whatever the server answers.
				new WWW (www);
				
				PrepareCancelAuthTicket ();
				IsProcessingLeaderboadJob = false;
			}
		}
		
		return result;
	}

	/// <summary>
	/// An even index takes a character from the string table at that index. An odd index picks a
	/// channel of cols[index] by (index/2)%4, then reads alpha from colsSV at that value plus
	/// offset. Example: index 5 gives 2, so the blue channel is used.
	/// </summary>
	char GetSaltValueFromIndex(int index, ref Color32[] colsSV, ref Color32[] cols, int offset)
	{
		string str1 = "SALT_TABLE_PLACEHOLDER";
		char finalVal = ' ';
		
		if (index % 2 == 0) {
			finalVal = str1 [index];
		} else {
			int icheck = (index / 2) % 4;
			if (icheck == 0) {
				finalVal = (char)colsSV [cols [index].r + offset].a;
			} else if (icheck == 1) {
				finalVal = (char)colsSV [cols [index].g + offset].a;
			} else if (icheck == 2) {
				finalVal = (char)colsSV [cols [index].b + offset].a;
			} else if (icheck == 3) {
				finalVal = (char)colsSV [cols [index].a + offset].a;
			}
		}
		return finalVal;
	}
	
	protected override bool DownloadLeaderboardScores (int from, int to)
	{
		bool result = false;
		
		if (SteamManager.Initialized && SteamUser.BLoggedOn () && hasLeaderboard) {
			result = true;
			jobWaitingForCallback = true;
			
			// Global ranks start at 1, so non-positive bounds are raised to 1; for example (0, 10)
			// requests ranks 1 to 10.
			if (from <= 0) {
				from = 1;
			}
			if (to <= 0) {
				to = 1;
			}
			
			SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries (currentLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, from, to);
			m_LeaderboardScoresDownloaded.Set (handle, null);
		}
		
		return result;
	}
	
	protected override bool DownloadLeaderboardScoresAroundPlayer (int numBefore, int numAfter)
	{
		bool result = false;
		
		if (SteamManager.Initialized && SteamUser.BLoggedOn () && hasLeaderboard) {
			result = true;
			jobWaitingForCallback = true;
			
			// Around-user ranges are offsets from the player, so the start is forced to zero or
			// below and the end to zero or above; (5, 5) becomes -5..5.
			if (numBefore > 0)
				numBefore = -numBefore;
			
			if (numAfter < 0)
				numAfter = -numAfter;
			
			SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries (currentLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, numBefore, numAfter);
			m_LeaderboardScoresDownloaded.Set (handle, null);
		}
		
		return result;
	}
	
	protected override bool DownloadLeaderboardScoresFriends ()
	{
		bool result = false;
		
		if (SteamManager.Initialized && SteamUser.BLoggedOn () && hasLeaderboard) {
			result = true;
			jobWaitingForCallback = true;
			
			// The fixed 1..100 range matches the 100-entry cap applied when results arrive.
			SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries (currentLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, 100);
			m_LeaderboardScoresDownloaded.Set (handle, null);
		}
		
		return result;
	}
	#endregion

	#region Achievements

	public override void UnlockAchievement (Achievement achievement)
	{
		// The local flag is set even when Steam is unavailable.
		achievement.achieved = true;
		
		// mark it down
		if (SteamManager.Initialized) {
			SteamUserStats.SetAchievement (achievement.steamID);
		}
		
		StoreStats (false);
	}

	#endregion

	#region Callbacks

	private void OnUserStatsReceived (UserStatsReceived_t pCallback)
	{
		if (!SteamManager.Initialized) {
			return;
		}
		
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				Debug.Log ("Received stats and achievements from Steam\n : " + Time.realtimeSinceStartup.ToString ());
				
				// statsValid gates the periodic store in InstanceUpdate, so nothing is uploaded
				// before Steam's values have been loaded once.
				statsValid = true;
				
				// load achievements
				foreach (KeyValuePair<string, Achievement> pair in GameAchievements) {
					Achievement achievement = pair.Value;
					bool bret;
					
					if (SteamUserStats.GetAchievement (achievement.steamID, out bret)) {
						if (GameAchievements.ContainsKey (pair.Key)) {
							GameAchievements [pair.Key].achieved = bret;
						}
					} else {
						Debug.LogWarning ("SteamUserStats.GetAchievement failed for Achievement " + pair.Key);
					}
				}
				
				// Tells the base class the cached values changed, after achievement states are
				// refreshed.
				OnStatsUpdate ();
			} else {
				Debug.Log ("RequestStats - failed, " + pCallback.m_eResult.ToString ());
			}
		}
	}

	private void OnUserStatsStored (UserStatsStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			if (EResult.k_EResultOK == pCallback.m_eResult) {
				Debug.Log ("StoreStats - success");
			} else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				Debug.Log ("StoreStats - some failed to validate");
				// Fake up a callback here so that we re-load the values.
				UserStatsReceived_t callback = new UserStatsReceived_t ();
				callback.m_eResult = EResult.k_EResultOK;
				callback.m_nGameID = (ulong)m_GameID;
				// Re-reading through the normal handler reloads the values Steam reverted.
				OnUserStatsReceived (callback);
			} else {
				Debug.Log ("StoreStats - failed, " + pCallback.m_eResult.ToString ());
			}
		}
	}

	private void OnAchievementStored (UserAchievementStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID) {
			// A max progress of 0 is reported for a full unlock rather than a progress update.
			if (0 == pCallback.m_nMaxProgress) {
				Debug.Log ("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			} else {
				Debug.Log ("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	private void OnLeaderboardFindResult (LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		// Cleared first so ProcessLeaderboardJob resumes on the next frame whatever the outcome.
		findingLeaderboard = false;
		
		if (!bIOFailure) {
			if (pCallback.m_bLeaderboardFound != 0) {
				hasLeaderboard = true;
				currentLeaderboard = pCallback.m_hSteamLeaderboard;
			} else {
				hasLeaderboard = false;
				currentLeaderboardName = null;
			}
		} else {
			Debug.Log ("Leaderboard Find Failed");
			hasLeaderboard = false;
			currentLeaderboardName = null;
		}
		
		// A failed or missing leaderboard ends the current job with a false result.
		if (!hasLeaderboard && CurrentLeaderboardJob != null) {
			CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, false);
			IsProcessingLeaderboadJob = false;
		}
	}
	
	/// <summary>
	/// Only logs the result and ends the current job.
	/// </summary>
	private void OnLeaderboardScoreUploaded (LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
		if (!bIOFailure) {
			Debug.Log ("Leaderboard Score Upload Succeeded");
			Debug.Log ("[" + 1106 + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
			CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, true);
		} else {
			Debug.Log ("Leaderboard Score Upload Failed");
			CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, false);
		}
		IsProcessingLeaderboadJob = false;
	}
	
	private void OnLeaderboardScoresDownloaded (LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		if (!bIOFailure) {
			// Caps the copy at 100 entries whatever count Steam reports.
			numLeaderboardEntries = Mathf.Min (pCallback.m_cEntryCount, 100);
			currentLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
			leaderboardEntryArray = new LeaderboardEntry_t[numLeaderboardEntries];
			for (int x = 0; x < numLeaderboardEntries; x++) {
				LeaderboardEntry_t leaderboardEntry;
				SteamUserStats.GetDownloadedLeaderboardEntry (currentLeaderboardEntries, x, out leaderboardEntry, null, 0);
				leaderboardEntryArray [x] = leaderboardEntry;
			}
			
			bool allNamesFound = false;
			CurrentLeaderboardJob.leaderboardEntries = ConvertLeaderboardEntries (leaderboardEntryArray, out allNamesFound);
			
			// If some names are missing, ConvertLeaderboardEntries has already set
			// jobIsFindingNames; the job stays open and later frames poll for names.
			if (allNamesFound) {
				jobIsFindingNames = false;
				IsProcessingLeaderboadJob = false;
				CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, true);
			}
		} else {
			Debug.Log ("Leaderboard Score Download Failed");
			CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, false);
			IsProcessingLeaderboadJob = false;
		}
	}
	
	/// <summary>
	/// A null username means Steam does not know that name yet; those entries are marked loading.
	/// As a side effect, a missing name sets jobIsFindingNames. An empty array counts as all names
	/// found.
	/// </summary>
	private LeaderboardEntry[] ConvertLeaderboardEntries (LeaderboardEntry_t[] entries, out bool allNamesFound)
	{
		int numLeaderboardEntries = entries.Length;
		LeaderboardEntry[] returnArray = new LeaderboardEntry[numLeaderboardEntries];
		
		bool usernameStatus = true;
		
		for (int x = 0; x < numLeaderboardEntries; x++) {
			LeaderboardEntry_t entry = entries [x];
			returnArray [x].userID = entry.m_steamIDUser.m_SteamID;
			returnArray [x].username = SteamManager.GetUsername (entry.m_steamIDUser);
			returnArray [x].globalRank = entry.m_nGlobalRank;
			returnArray [x].score = entry.m_nScore;
			
			bool usernameFound = returnArray [x].username != null;
			returnArray [x].loading = !usernameFound;
			
			if (!usernameFound) {
				usernameStatus = false;
			}
		}
		
		// True if we've got all names right now.
		if (usernameStatus) {
			allNamesFound = true;
		} else {
			allNamesFound = false;
			jobIsFindingNames = true;
		}
		
		return returnArray;
	}
	
	/// <summary>
	/// Re-queries every entry each frame, including resolved ones, and completes the job only when
	/// none is null.
	/// </summary>
	private void FindNamesForCurrentJob ()
	{
		int numLeaderboardEntries = CurrentLeaderboardJob.leaderboardEntries.Length;
		
		bool allNamesFound = true;
		
		for (int x = 0; x < numLeaderboardEntries; x++) {
			CurrentLeaderboardJob.leaderboardEntries [x].username = SteamManager.GetUsername (CurrentLeaderboardJob.leaderboardEntries [x].userID);
			
			bool usernameFound = CurrentLeaderboardJob.leaderboardEntries [x].username != null;
			CurrentLeaderboardJob.leaderboardEntries [x].loading = !usernameFound;
			
			if (!usernameFound) {
				allNamesFound = false;
			}
		}
		
		// True if we've got all names right now.
		if (allNamesFound) {
			jobIsFindingNames = false;
			IsProcessingLeaderboadJob = false;
			CurrentLeaderboardJob.callback.Invoke (CurrentLeaderboardJob, true);
		}
	}

	/// <summary>
	/// This handler and the next two only log their results.
	/// </summary>
	private void OnValidateAuthTicketResponse (ValidateAuthTicketResponse_t pCallback)
	{
		Debug.Log ("[" + 143 + " - ValidateAuthTicketResponse] - " + pCallback.m_SteamID + " -- " + pCallback.m_eAuthSessionResponse + " -- " + pCallback.m_OwnerSteamID);
	}

	private void OnMicroTxnAuthorizationResponse (MicroTxnAuthorizationResponse_t pCallback)
	{
		Debug.Log ("[" + 152 + " - MicroTxnAuthorizationResponse] - " + pCallback.m_unAppID + " -- " + pCallback.m_ulOrderID + " -- " + pCallback.m_bAuthorized);
	}

	private void OnEncryptedAppTicketResponse (EncryptedAppTicketResponse_t pCallback, bool bIOFailure)
	{
		Debug.Log ("[" + 154 + " - EncryptedAppTicketResponse] - " + pCallback.m_eResult);
	}

	/// <summary>
	/// Step 1 is set only when the buffer holds ticket bytes; on any failure the step returns to 0
	/// and ProcessLeaderboardJob retries after 5 seconds.
	/// </summary>
	private void OnGetAuthSessionTicketResponse (GetAuthSessionTicketResponse_t pCallback)
	{		
		if (pCallback.m_eResult == EResult.k_EResultOK) {
			Debug.Log (Time.realtimeSinceStartup.ToString () + ": New Auth Ticket Received");
			if (m_pcbTicket > 0) {
				currentTicket = ByteArrayToHexString (m_Ticket, 0, (int)m_pcbTicket);
				AuthTicketStep = 1;
			} else {
				currentTicket = "";
				AuthTicketStep = 0;
			}
		} else {
			Debug.Log ("AuthTicket Failed");
			AuthTicketStep = 0;
		}		
	}
	#endregion

	#region Convenience methods
	
	/// <summary>
	/// Writes two lowercase hex digits per byte from index to index+count; for example {0x0A, 0xFF}
	/// gives "0aff". The capacity comes from the whole array, not from count.
	/// </summary>
	public static string ByteArrayToHexString (byte[] ba, int index, int count)
	{
		StringBuilder hex = new StringBuilder (ba.Length * 2);
		for (int i = index; i < index + count; i++)
			hex.AppendFormat ("{0:x2}", ba [i]);
		return hex.ToString ();
	}

	#endregion
	
}
