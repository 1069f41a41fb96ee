/*
 * Shows one downloaded leaderboard as a scrolling list of rows, filtered by a chosen display type.
 * A caller picks the filter with SetDisplayType and then asks for a board by name or by level,
 * arena challenge or endless arena. ShowLeaderboardType swaps the download callback to the new
 * board and starts a download. ScoresDownloaded stores the returned entries, and PopulateList
 * clones a hidden template row for each entry. The content area's height is kept in step with the
 * row count so the scroll view fits the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuLeaderboardUI : MonoBehaviour
{
    public enum DisplayType
    {
        Global,
        Friends,
        Player
    }

    /// <summary>
    /// Converts by numeric value, so Global (0), Friends (1) and Player (2) become the
    /// Leaderboards.Type members with those same values.
    /// </summary>
    public static Leaderboards.Type DisplayTypeToLeaderboardType(FinalMenuLeaderboardUI.DisplayType dType)
    {
        return (Leaderboards.Type)dType;
    }

    private void OnEnable()
    {
        // The template is only a source to clone from, so it stays hidden; typeHeaders is indexed
        // by the display type's numeric value, and only the matching header is shown.
        this.entryTemplate.SetActive(false);
        for (int i = 0; i < this.typeHeaders.Length; i++)
        {
            this.typeHeaders[i].SetActive(i == (int)this.displayType);
        }
    }

    private void OnDestroy()
    {
        // Unregisters so the leaderboard does not call back into a destroyed component.
        if (this.currentLeaderboard != null)
        {
            this.currentLeaderboard.UnregisterCallback(new Leaderboards.Leaderboard.CompleteCallback(this.ScoresDownloaded));
        }
    }

    /// <summary>
    /// Updates the headers and returns true only when the type actually changed; it does not reload
    /// anything, so the caller must call ShowLeaderboardType again to fetch the new filter.
    /// </summary>
    public bool SetDisplayType(FinalMenuLeaderboardUI.DisplayType newDisplayType)
    {
        FinalMenuLeaderboardUI.DisplayType displayType = this.displayType;
        this.displayType = newDisplayType;
        for (int i = 0; i < this.typeHeaders.Length; i++)
        {
            this.typeHeaders[i].SetActive(i == (int)this.displayType);
        }
        return displayType != this.displayType;
    }

    public void ShowLeaderboardForLevel(int levelIndex)
    {
        this.ShowLeaderboardType(Stats.GetLeaderboardNameForLevel(levelIndex));
    }

    public void ShowLeaderboardForArenaChallenge(int challengeNumber)
    {
        this.ShowLeaderboardType(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber));
    }

    public void ShowLeaderboardForEndlessArena()
    {
        this.ShowLeaderboardType(Stats.GetLeaderboardNameForEndlessArena());
    }

    public void ShowLeaderboardType(string leaderboardName)
    {
        this.ClearList();
        // A null name only clears the list; loadingData and the current board are left as they
        // were.
        if (leaderboardName != null)
        {
            this.loadingData = true;
            this.currentLeaderboardName = leaderboardName;
            // The old board's callback is removed first so a late download from it cannot refill
            // the list.
            if (this.currentLeaderboard != null)
            {
                this.currentLeaderboard.UnregisterCallback(new Leaderboards.Leaderboard.CompleteCallback(this.ScoresDownloaded));
            }
            this.currentLeaderboard = Leaderboards.GetLeaderboard(leaderboardName, FinalMenuLeaderboardUI.DisplayTypeToLeaderboardType(this.displayType));
            // If no board is returned, nothing is downloaded and loadingData stays true.
            if (this.currentLeaderboard != null)
            {
                this.currentLeaderboard.RegisterCallback(new Leaderboards.Leaderboard.CompleteCallback(this.ScoresDownloaded));
                this.currentLeaderboard.DownloadScores();
            }
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    private void ScoresDownloaded(Leaderboards.Leaderboard leaderboard, bool success)
    {
        // Loading ends on failure as well as on success, so nothing waits forever on a failed
        // download.
        this.loadingData = false;
        if (!success)
        {
            UnityEngine.Debug.Log("Failed to download leaderboard scores");
        }
        else if (leaderboard.name == this.currentLeaderboardName)
        {
            this.currentEntries = leaderboard.entries;
            this.PopulateList();
        }
    }

    private void ClearList()
    {
        if (this.entryObjects != null)
        {
            for (int i = 0; i < this.entryObjects.Length; i++)
            {
                UnityEngine.Object.Destroy(this.entryObjects[i]);
            }
        }
        // Resets the content height to 20, the padding PopulateList adds below the rows.
        if (this.scrollContent)
        {
            RectTransform contentRect = this.scrollContent.GetComponent<RectTransform>();
            if (contentRect)
            {
                Vector2 sizeDelta = contentRect.sizeDelta;
                sizeDelta.y = 20f;
                contentRect.sizeDelta = sizeDelta;
            }
        }
        this.entryObjects = null;
    }

    private void PopulateList()
    {
        this.ClearList();
        if (this.currentEntries != null && this.entryTemplate)
        {
            int numEntries = this.currentEntries.Length;
            this.entryObjects = new GameObject[numEntries];
            // Each clone takes the template's parent, size, orientation and scale, and is placed
            // offsetY (-40) times its index below the template: row 0 at the template's y, row 3
            // at 120 lower.
            for (int i = 0; i < numEntries; i++)
            {
                RectTransform templateRect = this.entryTemplate.GetComponent<RectTransform>();
                this.entryObjects[i] = UnityEngine.Object.Instantiate<GameObject>(this.entryTemplate);
                RectTransform entryRect = this.entryObjects[i].GetComponent<RectTransform>();
                this.entryObjects[i].SetActive(true);
                entryRect.SetParent(templateRect.parent);
                Vector2 anchoredPosition = templateRect.anchoredPosition;
                anchoredPosition.y += offsetY * i;
                entryRect.anchoredPosition = anchoredPosition;
                entryRect.sizeDelta = templateRect.sizeDelta;
                entryRect.right = templateRect.right;
                entryRect.localScale = templateRect.localScale;
                LeaderboardEntryUI entryUI = this.entryObjects[i].GetComponent<LeaderboardEntryUI>();
                entryUI.Set(this.currentEntries[i].globalRank, this.currentEntries[i].username, this.currentEntries[i].score);
                // The entry's userID is compared as a string with the local user's ID, and a match
                // is tinted yellow.
                if (this.currentEntries[i].userID.ToString() == GameManager.GetUserID())
                {
                    entryUI.SetColour(Color.yellow);
                }
            }
            if (this.scrollContent)
            {
                RectTransform contentRect = this.scrollContent.GetComponent<RectTransform>();
                Vector2 sizeDelta = contentRect.sizeDelta;
                // Forty units per row plus 20 of padding: 10 entries give a height of 420.
                sizeDelta.y = numEntries * 40f + 20f;
                this.scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }
        }
    }

    private string currentLeaderboardName = "";

    public bool loadingData;

    public GameObject entryTemplate;

    private GameObject[] entryObjects;

    public GameObject[] typeHeaders;

    public Transform scrollContent;

    private Leaderboards.Leaderboard currentLeaderboard;

    private FinalMenuLeaderboardUI.DisplayType displayType;

    private StatsManager.LeaderboardEntry[] currentEntries;

    private const float offsetY = -40f;
}
