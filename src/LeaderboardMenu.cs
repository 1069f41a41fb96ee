using UnityEngine;
using UnityEngine.UI;
using System;

public class LeaderboardMenu : MonoBehaviour
{
    private const float offsetY = -40.0f;

    public bool loadingData = false;

    public enum DisplayType
    {
        Global = 0,
        Friends,
        Player
    }

    public static Leaderboards.Type DisplayTypeToLeaderboardType(DisplayType dType)
    {
        // This relies on DisplayType sharing its numeric values with Leaderboards.Type, so the two
        // enum orders must stay in step.
        return (Leaderboards.Type)dType;
    }

    string currentLeaderboardName = "";

    /// <summary>
    /// An object that shows a single leaderboard score
    /// </summary>
    public GameObject entryTemplate;

    /// <summary>
    /// All the entry objects that make up the leaderboard
    /// </summary>
    private GameObject[] entryObjects;

    /// <summary>
    /// The content object of the scroll view - so that we can fit all the entries in one Scroll View
    /// This could get out of hand for very large leaderboards (thousands of entries), but for now it's fine
    /// </summary>
    public Transform scrollContent;

    Leaderboards.Leaderboard currentLeaderboard = null;

    DisplayType displayType = DisplayType.Global;

    StatsManager.LeaderboardEntry[] currentEntries;

    /// <summary>
    /// Unregistering on destroy stops a finished download from calling back into a destroyed menu.
    /// </summary>
    void OnDestroy()
    {
        if (currentLeaderboard != null)
        {
            currentLeaderboard.UnregisterCallback(ScoresDownloaded);
        }
    }

    public bool SetDisplayType(DisplayType newDisplayType)
    {
        DisplayType oldDisplayType = displayType;
        displayType = newDisplayType;
        // Returns true only if the type changed; the caller must call ShowLeaderboardType again
        // for the change to take effect.
        return oldDisplayType != displayType;
    }

    public void ShowLeaderboardForLevel(int levelIndex)
    {
        ShowLeaderboardType(Stats.GetLeaderboardNameForLevel(levelIndex));
    }

    public void ShowLeaderboardForArenaChallenge(int challengeNumber)
    {
        ShowLeaderboardType(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber));
    }

    public void ShowLeaderboardType(string leaderboardName)
    {
        // destroy the current entries...
        ClearList();

        // A null name clears the list but leaves the previous leaderboard and its callback
        // registered.
        if (leaderboardName != null)
        {
            loadingData = true;
            currentLeaderboardName = leaderboardName;

            // The callback on the previous leaderboard is removed first, so a late download from
            // it cannot fill this list.
            if (currentLeaderboard != null)
            {
                // tell the leaderboard that we don't want any more callbacks!
                currentLeaderboard.UnregisterCallback(ScoresDownloaded);
            }

            // A null result leaves loadingData true, because no callback will ever arrive to clear
            // it.
            currentLeaderboard = Leaderboards.GetLeaderboard(leaderboardName, DisplayTypeToLeaderboardType(displayType));

            if (currentLeaderboard != null)
            {
                // register our callback
                currentLeaderboard.RegisterCallback(ScoresDownloaded);

                // download the scores for the leaderboard
                currentLeaderboard.DownloadScores();
            } 
        }
    }

    /// <summary>
    /// The leaderboard object has completed download of all the scores - so we can show them
    /// </summary>
    [Beebyte.Obfuscator.SkipRenameAttribute]
    void ScoresDownloaded(Leaderboards.Leaderboard leaderboard, bool success)
    {
        // no longer loading data!
        loadingData = false;

        if (success)
        {
            // check the leaderboard name as well!
            if (leaderboard.name == currentLeaderboardName)
            {
                currentEntries = leaderboard.entries;
                
                // fill the leaderboard list with the new entries...
                PopulateList();
            }
        }
        else
        {
            Debug.Log("Failed to download leaderboard scores");
        }
    }

    /// <summary>
    /// Destroy all the leaderboard objects
    /// </summary>
    void ClearList()
    {
        // destroy all the previous leaderboard entries
        if (entryObjects != null)
        {
            for (int i = 0; i < entryObjects.Length; i++)
            {
                Destroy(entryObjects[i]);
            }
        }

        // reset the height of the scroll rect
        if (scrollContent)
        {
            RectTransform scrollTransform = scrollContent.GetComponent<RectTransform>();
            if (scrollTransform)
            {
                // forget how large it once was! lol
                Vector2 oldDelta = scrollTransform.sizeDelta;
                // 20 is the empty-list height, matching the padding added in PopulateList.
                oldDelta.y = 20.0f;
                scrollTransform.sizeDelta = oldDelta;
            }
        }

        // no entries left to worry about
        entryObjects = null;
    }

    void PopulateList()
    {
        // first of all, remove all previous entries!
        ClearList();

        if (currentEntries != null && entryTemplate)
        {
            // figure out how many entries we need...
            int numEntries = currentEntries.Length;
            entryObjects = new GameObject[numEntries];

            for (int i = 0; i < numEntries; i++)
            {
                // Entries are cloned from the template and placed under the template's parent, so
                // the template must sit inside the scroll content and stay unused itself.
                var scrollRect = entryTemplate.GetComponent<RectTransform>();

                entryObjects[i] = Instantiate(entryTemplate);
                var entryRect = entryObjects[i].GetComponent<RectTransform>();
                entryObjects[i].SetActive(true);

                // set the entry to be a child of the list content - so it will line up nicely...
                entryRect.SetParent(scrollRect.parent);

                // position and size the new entry to be the same as the entry template!
                var anchored = scrollRect.anchoredPosition;
                // Each row sits 40 units below the previous one, starting at the template
                // position. For example, row 3 is at template y - 120.
                anchored.y += offsetY * i;
                entryRect.anchoredPosition = anchored;
                entryRect.sizeDelta = scrollRect.sizeDelta;

                // copy rotation over too
                entryRect.right = scrollRect.right;

                // copy size over too!
                entryRect.localScale = scrollRect.localScale;

                // set the entry's details
                var entryComponent = entryObjects[i].GetComponent<LeaderboardEntryUI>();

                entryComponent.Set(currentEntries[i].globalRank, currentEntries[i].username, currentEntries[i].score);
            }

            // set the size of the scroll content
            if (scrollContent)
            {
                Vector2 sizeDelta = scrollContent.GetComponent<RectTransform>().sizeDelta;
                // The content height matches the row step plus the padding. For example, 10
                // entries gives 10 * 40 + 20 = 420.
                sizeDelta.y = (numEntries * 40.0f) + 20.0f;
                scrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
            }
        }
    }
}
