/*
 * Drives the arena page of the final menu. Each late update it compares the mode, challenge and
 * leaderboard scroller indices with the values cached on the last frame, and on any difference it
 * toggles the challenge and best-time panels and asks leaderboardUI for the matching board. While
 * its FinalMenuTransition is showing, it also takes control of MenuBackgroundManager. Play reads
 * the same scrollers to choose which level to load.
 */
using UnityEngine;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class FinalMenuArena : MonoBehaviour
{
    public ChallengeOption challengeDetails;
    public FinalMenuScrollerButton modeScroller;
    public FinalMenuScrollerButton challengeScroller;
    public FinalMenuScrollerButton leaderboardScroller;
    public CanvasGroup[] challengeCanvasGroups;
    public FinalMenuLeaderboardUI leaderboardUI;

	private FinalMenuTransition transition;
	private bool wasShowing;

    public CanvasGroup bestTimeCanvasGroup;
    public Text bestTimeHeader;
    public Text bestTimeText;

    /// <summary>
    /// These start at -1, which no scroller index equals, so the first LateUpdate treats every
    /// scroller as changed and sets everything up.
    /// </summary>
    int previousModeIndex = -1;
    int previousChallengeIndex = -1;
    int previousLeaderboardIndex = -1;

    private void OnEnable()
    {
        transition = GetComponent<FinalMenuTransition>();
    }

    void Start()
    {
        if (bestTimeCanvasGroup) bestTimeCanvasGroup.alpha = modeScroller.index == 1 ? 1 : 0;
    }

	/// <summary>
	/// This compares against wasShowing to find state changes. Auto background change stays off the
	/// whole time the page shows and is turned back on in the frame it hides. The background is set
	/// to index 6 only in the frame the page appears.
	/// </summary>
	void LateUpdate()
	{
		if(wasShowing && !transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = true;
		} 
		else if(transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = false;
		}
		
		if(!wasShowing && transition.Showing)
		{
			MenuBackgroundManager.DesiredIndex = 6;
		}
		
		wasShowing = transition.Showing;

        bool modeChanged = false;
        if (previousModeIndex != modeScroller.index)
        {
            modeChanged = true;
            previousModeIndex = modeScroller.index;
            // Mode 0 shows and enables the challenge controls. Any other mode fades them out and
            // stops them taking clicks or raycasts.
            for(int i = 0; i < challengeCanvasGroups.Length; i++)
            {
                challengeCanvasGroups[i].alpha = previousModeIndex == 0 ? 1 : 0;
                challengeCanvasGroups[i].interactable = previousModeIndex == 0;
                challengeCanvasGroups[i].blocksRaycasts = previousModeIndex == 0;
            }
            if (bestTimeCanvasGroup) bestTimeCanvasGroup.alpha = previousModeIndex == 1 ? 1 : 0;
        }

        // Leaderboard and challenge-detail refreshes run only when SteamManager reports
        // initialized, so without it SetupChallengeDetails is not reached from here.
        if(SteamManager.Initialized)
        {
            if (modeChanged && previousModeIndex == 1)
            {
                //then show endless mode leaderboard
                leaderboardUI.ShowLeaderboardForEndlessArena();
            } 
            else if(previousModeIndex == 0)
            {
                //then show arena challenge leaderboard
                if (modeChanged || previousChallengeIndex != challengeScroller.index)
                {
                    previousChallengeIndex = challengeScroller.index;
                    SetupChallengeDetails(previousChallengeIndex);
                    // Challenge leaderboards are numbered from 1, so scroller index 0 requests
                    // board 1.
                    leaderboardUI.ShowLeaderboardForArenaChallenge(challengeScroller.index + 1);
                }
            }
            if(previousLeaderboardIndex != leaderboardScroller.index)
            {
                previousLeaderboardIndex = leaderboardScroller.index;
                // The leaderboard scroller index is cast straight to DisplayType. The board is
                // fetched again, for whichever mode is current, only when SetDisplayType returns
                // true.
                if(leaderboardUI.SetDisplayType((FinalMenuLeaderboardUI.DisplayType)previousLeaderboardIndex))
                {
                    if(previousModeIndex == 0)
                    {
                        leaderboardUI.ShowLeaderboardForArenaChallenge(challengeScroller.index + 1);
                    }
                    else
                    {
                        leaderboardUI.ShowLeaderboardForEndlessArena();
                    }
                }
            }
        }
    }

    private void SetupChallengeDetails(int challengeIndex)
    {
        challengeDetails.challengeIndex = challengeIndex;
        challengeDetails.Setup();
    }

    [SkipRename]
    public void Play()
    {
        // The fight index is reset to 0 before loading. A negative challenge index, such as -1, is
        // clamped to 0, so Arena loads the first challenge.
        DifficultyManager.SetMode(true);
        Arena.CurrentFightIndex = 0;
        if (modeScroller.index == 0)
        {
            int ci = challengeScroller.index;
            if (ci < 0)
            {
                ci = 0;
            }
            Arena.CurrentChallengeIndex = ci;
            GameManager.LoadLevel("Arena", false, ci);
        } 
        else
        {
            GameManager.LoadLevel("EndlessArena", false);
        }
    }
}
