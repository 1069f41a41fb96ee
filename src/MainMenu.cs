/*
 * Runs the main menu's level picker: newspapers is an ordered list of level pages shown by a
 * microfiche scroller, and levelIndex points at the current page. Start jumps straight to the page
 * of the last played level. Previous and Next scroll one page, with a bounds check and an error
 * sound at the ends, and PlayLevel loads the page's level. The options panel is instantiated on
 * demand, and Update notices when it has been destroyed and gives input back to the main canvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    const string BigButtonSound = "MenuBigButton";
    const string ErrorSound = "MenuError";

    const string LevelBikerBar = "BikerBar";
    const string LevelDisco = "Disco";
    const string LevelPrison = "Prison";
    const string LevelPirateCove = "PirateCove";
    const string LevelSandbox = "Sandbox";
    public const int PirateCove_LevelIndex = 3;

    /// <summary>
    /// One level page: its image, the scene name PlayLevel loads, and the scroll durations used
    /// when arriving from the page before or after.
    /// </summary>
    [Serializable]
    public class LevelNewspaper
    {
        public Texture levelImage;
        public string levelName = LevelBikerBar;
        public float timeToScrollFromPrevious = 2;
        public float timeToScrollFromNext = 2;
    }

    public CanvasGroup mainCanvasGroup;
    public GameObject settingsUI;
    public Transform settingsUIParent;
    private GameObject settingsUIInstance;
    public RawImage panelObscure;
    public MicroficheScroller scroller;
    public Text testSteamName;
    public Text buildIDText;
    public Renderer playButtonHighlight;

    public AudioSource audioBackground;
    public AudioSource audioMicroficheLoop;
    public AudioSource audioMicroficheStartup;
    
    public LevelNewspaper[] newspapers;
    /// <summary>
    /// Index into newspapers; only indices below 5 are playable, and PlayLevel, the highlight and
    /// Start's mapping all rely on that order.
    /// </summary>
    public int levelIndex = 0;
    
    private MicroficheScroller microficheScroller;
    private bool settingsWasShowing = false;
    
    void OnEnable()
    {
        GameManager.InMenu = true;
        // Update reads isScrolling from this found scroller, not from the scroller field.
        microficheScroller = GameObject.FindObjectOfType<MicroficheScroller>();
    }
    
	IEnumerator Start()
    {
        PaintTheTownRed.ReadBuildInfo();
        
        // Page order is hard-coded: Disco 1, Prison 2, PirateCove 3, Sandbox 4; any other last
        // level keeps levelIndex as set. The Sandbox case needs at least five newspapers.
        if (GameManager.LastGameLevel == LevelDisco)
        {
            levelIndex = 1;
            scroller.SetToImage(newspapers[levelIndex].levelImage);
        }
        else if (GameManager.LastGameLevel == LevelPrison)
        {
            levelIndex = 2;
            scroller.SetToImage(newspapers[levelIndex].levelImage);
        }
        else if (GameManager.LastGameLevel == LevelPirateCove)
        {
            levelIndex = 3;
            scroller.SetToImage(newspapers[levelIndex].levelImage);
        }
        else if (GameManager.LastGameLevel == LevelSandbox)
        {
            levelIndex = 4;
            scroller.SetToImage(newspapers[levelIndex].levelImage);
        }

        TimeScaleManager.SetTimeScale(1, 0);

        // WaitForSeconds counts scaled time, so the loop audio starts two seconds of game time
        // after Start.
        yield return new WaitForSeconds(2f);

        audioMicroficheLoop.Play();
    }
	
	void Update ()
    {
        // The play highlight shows only when the scroller is at rest on a playable page.
        playButtonHighlight.enabled = microficheScroller.isScrolling == false && levelIndex < 5;
        panelObscure.enabled = settingsUIInstance != null;
        
        // The null check is also true once Unity has destroyed the settings panel, so a panel
        // destroyed elsewhere is seen here; settingsWasShowing limits the restore to the first
        // frame after.
        if (settingsUIInstance == null)
        {
            if (settingsWasShowing)
            {
                mainCanvasGroup.interactable = true;
                InputSystem.SelectFirstUIObject();
            }
        }

        settingsWasShowing = settingsUIInstance != null;
    }

    public void PlayLevel()
    {
        // Pages from index 5 on can be browsed but not played; they give the error sound.
        if (levelIndex < 5)
        {
            GameManager.LoadLevel(newspapers[levelIndex].levelName, false, -1, 0ul);
            JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
            scroller.audioScrollLoop.enabled = false;
        }
        else
        {
            JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    public void PreviousLevel()
    {
        if (levelIndex > 0)
        {
            levelIndex--;
            // Going back uses the target page's timeToScrollFromNext, since it is reached from the
            // page after it; NextLevel uses timeToScrollFromPrevious.
            scroller.ScrollToImage(newspapers[levelIndex].levelImage, newspapers[levelIndex].timeToScrollFromNext, false);
            JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        }
        else
        {
            JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    public void NextLevel()
    {
        if(levelIndex < newspapers.Length - 1)
        {
            levelIndex++;
            scroller.ScrollToImage(newspapers[levelIndex].levelImage, newspapers[levelIndex].timeToScrollFromPrevious, true);
            JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        }
        else
        {
            JALVIRIOSoundManager.PlayOneShot2D(ErrorSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    public void ShowOptions()
    {
        // The main canvas stays non-interactive until Update sees the panel gone.
        mainCanvasGroup.interactable = false;
        panelObscure.enabled = true;
        settingsUIInstance = Instantiate(settingsUI);
        Transform instTransform = settingsUIInstance.transform;
        instTransform.SetParent(settingsUIParent);
        instTransform.localPosition = Vector3.zero;
        instTransform.localScale = new Vector3(1, 1, 1);
        // Moves UI focus to the panel's first item.
        InputSystem.SelectUIObject(settingsUIInstance.GetComponent<SettingsUI>().firstSelectedItem);
        JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
    }
    
    public void Quit()
    {
        JALVIRIOSoundManager.PlayOneShot2D(BigButtonSound, PrideTor.Vector3Zero, JALVIRIOSoundManager.SoundType.Effect);
        GameManager.Quit();
    }
}
