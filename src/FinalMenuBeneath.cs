/*
 * Runs the Beneath page of the final menu. The state scroller picks the save slot, and
 * SetTextForSlot makes it current, then fills the progress, rank and upgrade texts, the play
 * button label, the watch-intro toggle and the scroll emissives from that slot's progression.
 * SetTextForSlot runs again on enable, on slot change and on localization change. LateUpdate fades
 * the scroll along with the page and takes control of MenuBackgroundManager. Play either resumes a
 * saved run or goes to the hub.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Beebyte.Obfuscator;
using I2.Loc;

public class FinalMenuBeneath : MonoBehaviour
{
    public Selectable[] transitionOrder;
    public FinalMenuScrollerButton stateScroller;
    public FinalMenuScrollerButton watchIntroScroller;
    private CanvasGroup beneathMenuGroup;
    public GameObject progressArea;
    public Text progressText;
    public Text rankText;
    public Text energyText;
    public Text shardsText;

    public Image boss1Off;
    public Image boss1On;
    public Image boss2Off;
    public Image boss2On;
    public Image boss3Off;
    public Image boss3On;
    public Image boss4Off;
    public Image boss4On;

    public FinalMenuBeneathScroll scroll;
    public FinalMenuStandardButton playButton;

    private FinalMenuTransition transition;
    private bool wasShowing;

    private void OnEnable()
    {
        beneathMenuGroup = GetComponent<CanvasGroup>();
        transition = GetComponent<FinalMenuTransition>();
        stateScroller.indexChangedCallback = new FinalMenuScrollerButton.IndexChangedCallback(StateScrollerChanged);
        watchIntroScroller.indexChangedCallback = new FinalMenuScrollerButton.IndexChangedCallback(StateWatchIntroChanged);
        SetTextForSlot();

        // Removing the handler before adding it keeps a single subscription however often the
        // component is enabled. The two delegates compare equal because they wrap the same method
        // on the same instance.
        LocalizationManager.OnLocalizeEvent -= new LocalizationManager.OnLocalizeCallback(OnLocalize);
        LocalizationManager.OnLocalizeEvent += new LocalizationManager.OnLocalizeCallback(OnLocalize);
    }

    void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= new LocalizationManager.OnLocalizeCallback(OnLocalize);
    }

    public void OnLocalize()
    {
        SetTextForSlot();
    }
    
    void LateUpdate()
	{
		// In the frame the page hides, auto background change resumes and the scroll fades out. In
		// the frame it appears, the background is set to index 7 and the scroll fades in.
		if(wasShowing && !transition.Showing)
        {
            MenuBackgroundManager.CanAutoChange = true;
            scroll.FadeOut();
        } 
		else if(transition.Showing)
		{
			MenuBackgroundManager.CanAutoChange = false;
		}
		
		if(!wasShowing && transition.Showing)
		{
			MenuBackgroundManager.DesiredIndex = 7;
            scroll.FadeIn();
        }
		
		wasShowing = transition.Showing;
	}

    [SkipRename]
    public void Play()
    {
        DifficultyManager.SetMode(true);
        int cc = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.CurrentClass).GetInt();
        // A saved class below 0 or above NumClasses is reset to 0, and 0 becomes Shadow, so a slot
        // with no stored class plays as Shadow.
        if (cc < 0 || cc > (int)PTTRPlayer.PlayerClass.NumClasses)
        {
            cc = 0;
        }
        if (cc == 0)
        {
            cc = (int)PTTRPlayer.PlayerClass.Shadow;
        }
        Beneath.CurrentClass = (PTTRPlayer.PlayerClass)cc;
        // A positive in-progress level index marks a run to resume and is decoded into area and
        // level. If decoding fails, or the result is area 0, level 0, the hub loads instead of a
        // new run.
        if (SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] > 0)
        {
            int area;
            int level;
            if (!Beneath.GetAreaAndLevelFromLevelIndex(SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot], out area, out level))
            {
                Debug.LogError("Invalid level index: " + SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] + " : " + SaveManager.CurrentBeneathSlot);
                GameManager.LoadLevel("BeneathHub");
                return;
            }
            if (area == 0 && level == 0)
            {
                GameManager.LoadLevel("BeneathHub");
                return;
            }
            Beneath.SetupNewRun(true);
            Beneath.LoadArea(area, level);
        }
        else
        {
            GameManager.LoadLevel("BeneathHub");
        }
    }

    [SkipRename]
    public void SaveManagement()
    {
        BeneathSaveManagementPopup.Instance.Show();
    }

    [SkipRename]
    public void OpenStats()
    {
    }

    [SkipRename]
    public void CloseStats()
    {
    }

    [SkipRename]
    public void ChangeSaveState()
    {
    }

    [SkipRename]
    public void ClearSaveState()
    {
    }

    [SkipRename]
    public void StateScrollerChanged()
    {
        SetTextForSlot();
    }

    [SkipRename]
    public void StateWatchIntroChanged()
    {
        // Index 1 means watch the intro. The slot is written only when that choice differs from
        // the stored flag.
        if (SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.ChosenWatchIntro).GetBool()
            != (watchIntroScroller.Index == 1))
        {
            Beneath.SetSavedValue(Beneath.SavedValues.ChosenWatchIntro, watchIntroScroller.Index == 1, SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot]);
        }
    }

    public void SetTextForSlot()
    {
        // The slot comes from stateScroller and must be set first, because every read below and
        // scroll.SetScrollEmissives index through CurrentBeneathSlot.
        SaveManager.CurrentBeneathSlot = stateScroller.Index;
        Beneath.progression = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot];
        // The watch-intro toggle stays hidden until the slot has at least one run.
        bool allowWatchIntro = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.NumRuns).GetInt() > 0;
        watchIntroScroller.gameObject.SetActive(allowWatchIntro);
        if(allowWatchIntro)
        {
            watchIntroScroller.Index = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.ChosenWatchIntro).GetBool() ? 1 : 0;
        }
        if (SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] > 0)
        {
            progressArea.SetActive(true);
            int area;
            int level;
            if (!Beneath.GetAreaAndLevelFromLevelIndex(SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot], out area, out level))
            {
                Debug.LogError("Invalid level index: " + SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] + " : " + SaveManager.CurrentBeneathSlot);
            }
            // In area 5 the level name is left out while any of the first three bosses has never
            // been beaten.
            if( area == 5 &&
                (
                 Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss1) == 0 || 
                 Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss2) == 0 ||
                 Beneath.GetSavedValueInt(Beneath.SavedValues.TimesBeatenBoss3) == 0
                )
              )
            {
                progressText.text = LocalisationManager.Translate("Run in Progress");
            }
            else
            {
                progressText.text = LocalisationManager.Translate("Run in Progress") + ": " + Beneath.LevelName(area, level);
            }
            playButton.SetLabel(LocalisationManager.Translate("RESUME RUN"));
        }
        else
        {
            progressArea.SetActive(false);
            playButton.SetLabel(LocalisationManager.Translate("PLAY"));
        }

        rankText.text = LocalisationManager.Translate("RANK") + ": " + LocalisationManager.Translate(Beneath.GetRankName(SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].rank));
        // Upgrade counts are shown against fixed totals of 46 energy and 21 shard upgrades.
        energyText.text = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numEnergyUpgrades.ToString() + "/" + 46 + " " + LocalisationManager.Translate("Energy Upgrades");
        shardsText.text = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numShardUpgrades.ToString() + "/" + 21 + " " + LocalisationManager.Translate("Shard Upgrades");

        scroll.SetScrollEmissives();
    }

}
