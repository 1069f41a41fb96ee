/*
 * Drives the arena challenge HUD: a centred row of wave icons, big wave banners with complete or
 * failed text, and two black bars that slide across the screen. Setup clones one icon per fight,
 * and every wave routine reads waveIcons afterwards, so Setup has to run first. WaveTransition
 * chains the end-of-wave fade, the icon that flies from the banner into the row, and the next-wave
 * intro, each waiting for the one before. These stages share bigWaveImage, the two colour fields
 * and skipEndWaveRoutine, which when set runs the end-of-wave animations to completion in one
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class ArenaChallengeIcons : MonoBehaviour
{ 
    const float CanvasWidth = 1920.0f;
    public Arena.Challenge challenge;
    public GameObject waveImage;

    /// <summary>
    /// Icon pitch is iconWidth + iconSpacing, 90 with these defaults; GetIconXPosition lays the row
    /// out on it.
    /// </summary>
    public float iconWidth = 80;
    public float iconSpacing = 10;

    /// <summary>
    /// Both sprite arrays are indexed by wave and need at least one entry per fight.
    /// </summary>
    public Sprite[] blankSprites;
    public Sprite[] filledSprites;

    /// <summary>
    /// Rebuilt by Setup with one Image per fight, in left-to-right order.
    /// </summary>
    public Image[] waveIcons;

    private CanvasGroup canvasGroup;

    public GameObject waveCompleteTextObject; 

    public GameObject bigWaveImage;
    private RectTransform bigWaveImageTransform;
    public GameObject challengeCompleteTextObject; 
    public GameObject challengeFailedTextObject; 
    public Sprite[] bigWaveSprites;

    public Image blackBarTop;
    public Image blackBarBottom;
    private RectTransform blackBarTopTransform;
    private RectTransform blackBarBottomTransform;

    /// <summary>
    /// Reused by the banner coroutines, which only overwrite the alpha before assigning them.
    /// </summary>
    private Color waveCompleteTextColour = Color.white;
    private Color bigWaveImageColour = Color.white;
     
    /// <summary>
    /// When true, WaveCompleteIconThing and EndOldWaveTransition jump to their end states without
    /// yielding. EndWaveAnimationRoutine clears it when done.
    /// </summary>
    public bool skipEndWaveRoutine;
    void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        blackBarBottom.enabled = true;
        blackBarTop.enabled = true;

        blackBarTopTransform = blackBarTop.GetComponent<RectTransform>();
        blackBarBottomTransform = blackBarBottom.GetComponent<RectTransform>();
        // Stretches both bars to the canvas width, keeping their heights.
        float sw = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(sw, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(sw, blackBarTopTransform.sizeDelta.y);

        bigWaveImageTransform = bigWaveImage.GetComponent<RectTransform>();
    }

    IEnumerator Start()
    {
        // Waits one frame, then repeats the bar sizing with the canvas width as it stands at that
        // point.
        yield return null;

        // Set correct scale for black bars
        float sw = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;
        blackBarBottomTransform.sizeDelta = new Vector2(sw, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(sw, blackBarTopTransform.sizeDelta.y);
    }

    void LateUpdate()
    {
        // Applies the HUD opacity setting every frame, so changes take effect at once.
        canvasGroup.alpha = SettingsManager.GetFloat(SettingsManager.SettingKeys.HUDOpacity);
    }

    [ContextMenu("Setup")]
    public void Setup()
    {
        if (challenge != null)
        {
            // The existing waveImage becomes the first icon and is cloned for each further fight.
            waveImage.SetActive(true);

            // Link is looked up on the first icon before any cloning and destroyed once the row is
            // built.
            GameObject link = waveImage.transform.Find("Link").gameObject;

            Vector3 targetPosition = new Vector3();
            Vector3 iconScale = new Vector3(1.0f, 1.0f, 1.0f);

            int numWaves = challenge.fights.Count;

            waveIcons = new Image[numWaves];

            // Zero, so every icon starts with its blank sprite.
            int currentwave = 0;

            for (int i = 0; i < numWaves; i++)
            {
                targetPosition.x = GetIconXPosition(i, numWaves);
                waveImage.transform.localPosition = targetPosition;

                waveIcons[i] = waveImage.GetComponent<Image>();
                waveIcons[i].sprite = i < currentwave ? filledSprites[i] : blankSprites[i];
                
                // No clone is made after the last icon, so waveImage ends up pointing at the last
                // icon. Later code only uses its parent.
                if (i < numWaves - 1)
                {
                    Transform parent = waveImage.transform.parent;
                    // The clone is positioned and registered on the next pass of the loop.
                    waveImage = GameObject.Instantiate(waveImage);
                    waveImage.transform.SetParent(parent);
                    // SetParent keeps world scale by default, so the local scale is reset to one.
                    waveImage.transform.localScale= iconScale;
                }
            }

            Destroy(link);
        }
        else
        {
            Debug.LogError("Null Challenge");
        }
    }

    /// <summary>
    /// Centres the row on x = 0 in steps of p = iconSpacing + iconWidth. Even count 4, p = 90: h =
    /// 2, giving -135, -45, 45, 135. Odd count 3: h = 2, giving -90, 0, 90. A count of zero returns
    /// 0.
    /// </summary>
    private float GetIconXPosition(int index, int max)
    {
        float x = 0;
        if (max == 0)
        {
            x = 0;
        }
        else if (max % 2 == 0)
        {
            int h = max / 2;
            x = -((iconSpacing + iconWidth) * 0.5f) + ((iconSpacing + iconWidth) * -(h - (index + 1)));
        }
        else
        {
            int h = Mathf.CeilToInt(max / 2.0f);
            x = (iconSpacing + iconWidth) * -(h - (index + 1));
        }
        return x;
    }

    public void SetBigWaveImage(int waveIndex)
    {
        // bigWaveSprites is indexed by wave. The instance stays active until a routine hides it.
        bigWaveImage.GetComponent<Image>().sprite = bigWaveSprites[waveIndex];
        bigWaveImage.SetActive(true);
    }

    [ContextMenu("Fill Random Icon")]
    void FillRandomIcon()
    {
        // Editor test that animates a random icon filling.
        StartCoroutine(WaveCompleteIconThing(Random.Range(0, waveIcons.Length)));
    }

    public void WaveTransition(int toWaveIndex)
    {
        StartCoroutine(WaveTransitionRoutine(toWaveIndex));
    }

    IEnumerator WaveTransitionRoutine(int toWaveIndex)
    {
        // A negative from index means the first wave is starting, so only the intro plays and this
        // routine does not wait for it.
        int fromWaveIndex = toWaveIndex - 1;

        // Check if we're starting the first wave
        if (fromWaveIndex < 0)
        {
            StartCoroutine(StartNewWaveTransition(toWaveIndex));
            yield break;
        }

        // Each stage runs to completion before the next: banner, then the icon fly-in, then the
        // new wave intro.
        yield return StartCoroutine(EndOldWaveTransition(fromWaveIndex));

        yield return StartCoroutine(WaveCompleteIconThing(fromWaveIndex));

        StartCoroutine(StartNewWaveTransition(toWaveIndex));
    }

    public void EndWaveAnimation(int toWaveIndex)
    {
        StartCoroutine(EndWaveAnimationRoutine(toWaveIndex));
    }

    IEnumerator EndWaveAnimationRoutine(int toWaveIndex)
    {
        int fromWaveIndex = toWaveIndex - 1;

        yield return StartCoroutine(EndOldWaveTransition(fromWaveIndex));

        // When every player is dead, the failed banner has already hidden bigWaveImage and the
        // icon stays blank.
        if (!GameManager.AllDead)
        {
            yield return StartCoroutine(WaveCompleteIconThing(fromWaveIndex));
        }

        // Clears the skip flag so the next wave's animations run at normal speed.
        skipEndWaveRoutine = false;
    }

    public void FillIconAnimation(int fromWaveIndex)
    {
        StartCoroutine(WaveCompleteIconThing(fromWaveIndex));
    }

    public void StartWaveAnimation(int toWaveIndex)
    {
        StartCoroutine(StartNewWaveTransition(toWaveIndex));
    }

    IEnumerator WaveCompleteIconThing(int fromWaveIndex)
    {
        // Set the current icon to the empty image
        waveIcons[fromWaveIndex].sprite = blankSprites[fromWaveIndex];

        // Disable all outlines
        for (int i = 0; i < waveIcons.Length; i++)
        {
            waveIcons[i].GetComponent<Outline>().enabled = false;
        }

        // Create animating icon at the wave number in the center of the screen
        RectTransform iconTransform = GameObject.Instantiate(bigWaveImage).GetComponent<RectTransform>();
        // The flying copy is cloned from bigWaveImage, which EndOldWaveTransition leaves showing
        // this wave's sprite. The original is then hidden so only the copy moves.
        iconTransform.gameObject.SetActive(true);
        iconTransform.SetParent(waveImage.transform.parent);
        iconTransform.localScale = Vector3.one;
        bigWaveImage.SetActive(false);
        waveCompleteTextObject.SetActive(false);

        // The start point combines the icon parent's y and bigWaveImage's y. The end point and
        // size come from the target icon.
        Vector2 startPos = new Vector2(0.0f, -(540.0f + iconTransform.parent.localPosition.y) + bigWaveImage.transform.localPosition.y);
        Vector2 endPos = waveIcons[fromWaveIndex].rectTransform.anchoredPosition;
        Vector2 startSize = iconTransform.sizeDelta;
        Vector2 endSize = waveIcons[fromWaveIndex].rectTransform.sizeDelta;
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ArenaWaveMove"), CameraManager.GetCameraPosition());
        float t = 0.0f;
        while (t < 1.0f)
        {
            // Runs for about one second. The t*t easing starts slow: at t = 0.5 the copy has
            // covered 25% of the way.
            t += Time.deltaTime;
            if (t > 1.0f || skipEndWaveRoutine)
            {
                t = 1.0f;
            }

            iconTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, t * t);
            iconTransform.sizeDelta = Vector2.Lerp(startSize, endSize, t * t);
            // With the skip flag set, t is already 1 and no frame is yielded, so the copy lands at
            // once.
            if (!skipEndWaveRoutine)
            {
                yield return null;
            }
        }
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ArenaWaveStop"), CameraManager.GetCameraPosition());
        GameObject.Destroy(iconTransform.gameObject);
        // Set the current fill icon
        waveIcons[fromWaveIndex].GetComponent<Outline>().enabled = false;
        // The icon's filled sprite appears only after the copy is destroyed on it.
        waveIcons[fromWaveIndex].sprite = filledSprites[fromWaveIndex];
    }

    IEnumerator EndOldWaveTransition(int fromWaveIndex)
    {
        // A negative index, the first wave, plays no banner.
        if (fromWaveIndex >= 0)
        {
            bool challengeFailed = GameManager.AllDead;
            // Failure wins over the final wave. The final wave is any index at or past the last
            // fight.
            bool finalWave = (!challengeFailed && fromWaveIndex >= challenge.fights.Count - 1);
             
            if (challengeFailed)
            {
                challengeFailedTextObject.SetActive(true);
            }
            else if (finalWave)
            {
                challengeCompleteTextObject.SetActive(true);
            }
            else
            {
                waveCompleteTextObject.SetActive(true);
            }
            
            if (!challengeFailed)
            {
                // On success the banner shows the finished wave's sprite. On failure it is hidden
                // and only the failed text fades.
                SetBigWaveImage(fromWaveIndex);
            }
            else
            {
                bigWaveImage.SetActive(false);
            }

            // Picks the same text object that was activated above.
            Text waveCompleteText = (challengeFailed ? challengeFailedTextObject.GetComponent<Text>() : (finalWave ? challengeCompleteTextObject.GetComponent<Text>() : waveCompleteTextObject.GetComponent<Text>()));
            Image bigWaveImageImage = bigWaveImage.GetComponent<Image>();
            // Both alphas start at zero so the fade-in begins invisible.
            bigWaveImageColour.a = 0.0f;
            waveCompleteTextColour.a = 0.0f;
            if (!challengeFailed)
            {
                bigWaveImageImage.color = bigWaveImageColour;
            }
            waveCompleteText.color = waveCompleteTextColour;
            
            float t = 0.0f;
            while (t < 1.0f)
            {
                if (skipEndWaveRoutine)
                {
                    t = 1.0f;
                }
                // Fade-in takes about 0.4 s for the host or single player (rate 2.5) and about
                // 0.29 s for clients (rate 3.5).
                t += Time.deltaTime * (NetworkManager.IsSinglePlayerOrHost ? 2.5f : 3.5f);
                if (t > 1.0f)
                {
                    t = 1.0f;
                }

                // fadein                       
                 
                bigWaveImageColour.a = t * t;
                waveCompleteTextColour.a = t;

                if (!challengeFailed)
                {
                    bigWaveImageImage.color = bigWaveImageColour;
                    // The banner shrinks from 1000 to 500 square as it fades in, eased by t*t.
                    bigWaveImageTransform.sizeDelta = Vector2.Lerp(new Vector2(1000, 1000), new Vector2(500, 500), t * t);
                }

                waveCompleteText.color = waveCompleteTextColour;
                 
                if (!skipEndWaveRoutine)
                {
                    yield return null;
                }
            }

            // Hold images on screens for a short amount of time
            t = 0;
            while (t < 1.0f)
            {
                if (skipEndWaveRoutine)
                {
                    break;
                }
                // The hold lasts about 3.3 s for the host or single player (rate 0.3) and 1.25 s
                // for clients (rate 0.8).
                t += Time.deltaTime * (NetworkManager.IsSinglePlayerOrHost ? 0.3f : 0.8f);
                if (t > 1.0f)
                {
                    t = 1.0f;
                }

                yield return null;
            }

            // fadeout
            while (t > 0.0f)
            {
                // Only the text alpha is faded here, over about a second; the banner is left as it
                // is.
                t -= Time.deltaTime;
                if (skipEndWaveRoutine)
                {
                    t = 0;
                }
                if (t < 0.0f)
                {
                    t = 0;
                }

                waveCompleteTextColour.a = t;

                waveCompleteText.color = waveCompleteTextColour;

                if (!skipEndWaveRoutine)
                {
                    yield return null;
                }
            }
            
            // All three texts are deactivated, whichever one was used.
            challengeFailedTextObject.SetActive(false);
            challengeCompleteTextObject.SetActive(false);
            waveCompleteTextObject.SetActive(false);
            
            yield break;
        }
    }

    IEnumerator StartNewWaveTransition(int toWaveIndex)
    {
        // An index past the last icon only waits a frame, and no intro plays.
        if (toWaveIndex <= waveIcons.Length - 1)
        {
            
            // Enable outline on new icon
            waveIcons[toWaveIndex].GetComponent<Outline>().enabled = true;

            if (toWaveIndex >= 0)
            {
                SetBigWaveImage(toWaveIndex);

                Text waveCompleteText = waveCompleteTextObject.GetComponent<Text>();
                Image bigWaveImageImage = bigWaveImage.GetComponent<Image>();
                bigWaveImageColour.a = 0.0f;
                // Text alpha goes straight to full while the banner starts invisible at zero size.
                waveCompleteTextColour.a = 1.0f;
                bigWaveImageImage.color = bigWaveImageColour;
                waveCompleteText.color = waveCompleteTextColour;
                bigWaveImageTransform.sizeDelta = Vector2.zero;

                PTTRMusicManager.SetState(PTTRMusicManager.State.Arrival);

                // Arrivals message
                float t = 0.0f;
                // Waits about 1.4 s (rate 0.7) before the banner appears. None of this routine's
                // loops checks skipEndWaveRoutine.
                while (t < 1.0f)
                {
                    t += Time.deltaTime * 0.7f;
                    if (t > 1.0f)
                    {
                        t = 1.0f;
                    }

                    yield return null;
                }

                // fade image in
                t = 0.0f;
                while (t < 1.0f)
                {
                    t += Time.deltaTime * 2.5f;
                    if (t > 1.0f)
                    {
                        t = 1.0f;
                    }
                    bigWaveImageColour.a = t * t;
                    bigWaveImageImage.color = bigWaveImageColour;
                    // The banner fades in and grows to 500 square over about 0.4 s, eased by t*t.
                    bigWaveImageTransform.sizeDelta = Vector2.Lerp(new Vector2(0.01f, 0.01f), new Vector2(500, 500), t * t);
                    yield return null;
                }

                // Hold images on screens for a short amount of time
                t = 0;
                while (t < 1.0f)
                {
                    // Holds for about 2.5 s (rate 0.4).
                    t += Time.deltaTime * 0.4f;
                    if (t > 1.0f)
                    {
                        t = 1.0f;
                    }
                    yield return null;
                }

                // Fade screens out
                while (t > 0.0f)
                {
                    // Banner and text fade together over about a second before both are
                    // deactivated.
                    t -= Time.deltaTime;
                    if (t < 0.0f)
                    {
                        t = 0;
                    }

                    bigWaveImageColour.a = t;
                    waveCompleteTextColour.a = t;

                    bigWaveImageImage.color = bigWaveImageColour;
                    waveCompleteText.color = waveCompleteTextColour;
                    yield return null;
                }
                
                waveCompleteTextObject.SetActive(false);
                bigWaveImage.SetActive(false);
            }
        }
        else
        {
            yield return null;
        }
    }

    public void BlackBarsIn()
    {
        StartCoroutine(BlackBarsInRoutine());
    }

    IEnumerator BlackBarsInRoutine()
    {
        blackBarBottom.enabled = true;
        blackBarTop.enabled = true;

        float sw = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;

        blackBarBottomTransform.sizeDelta = new Vector2(sw, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(sw, blackBarTopTransform.sizeDelta.y);

        // One extra unit past the canvas width keeps each bar fully off-screen at its start point.
        sw = sw + 1;

        // The bottom bar comes in from the left, the top from the right.
        Vector2 startBottom = new Vector2(-sw, blackBarBottomTransform.anchoredPosition.y);
        Vector2 endBottom = new Vector2(0.0f, blackBarBottomTransform.anchoredPosition.y);

        Vector2 startTop = new Vector2(sw, blackBarTopTransform.anchoredPosition.y);
        Vector2 endTop = new Vector2(0.0f, blackBarTopTransform.anchoredPosition.y);

        float t1 = 0.0f;
        // The top bar's clock starts at -0.54, so Clamp01 holds it still for 0.18 s at rate 3. The
        // bottom bar lands after about 0.33 s and the top after about 0.51 s, and the loop ends
        // when both are at 1.
        float t2 = -0.54f;

        while (t1 < 1.0f || t2 < 1.0f)
        {
            t1 += Time.deltaTime * 3.0f;
            t2 += Time.deltaTime * 3.0f;

            float l1 = Mathf.Clamp01(t1);
            float l2 = Mathf.Clamp01(t2);
            
            blackBarBottomTransform.anchoredPosition = Vector2.Lerp(startBottom, endBottom, l1 * l1);
            blackBarTopTransform.anchoredPosition = Vector2.Lerp(startTop, endTop, l2 * l2);

            yield return null;
        }
    }

    public void BlackBarsOut()
    {
        StartCoroutine(BlackBarsOutRoutine());
    }

    IEnumerator BlackBarsOutRoutine()
    {
        // Uses the same timing as BlackBarsInRoutine in reverse: the bars leave toward the sides
        // they came from, with the bottom bar lagging instead of the top.
        float sw = blackBarTop.canvas.GetComponent<RectTransform>().sizeDelta.x;

        blackBarBottomTransform.sizeDelta = new Vector2(sw, blackBarBottomTransform.sizeDelta.y);
        blackBarTopTransform.sizeDelta = new Vector2(sw, blackBarTopTransform.sizeDelta.y);

        sw = sw + 1;

        Vector2 startBottom = new Vector2(0.0f, blackBarBottomTransform.anchoredPosition.y);
        Vector2 endBottom = new Vector2(-sw, blackBarBottomTransform.anchoredPosition.y);
         
        Vector2 startTop = new Vector2(0.0f, blackBarTopTransform.anchoredPosition.y);
        Vector2 endTop = new Vector2(sw, blackBarTopTransform.anchoredPosition.y);

        float t1 = -0.54f;
        float t2 = 0.0f;

        while (t1 < 1.0f || t2 < 1.0f)
        {
            t1 += Time.deltaTime * 3.0f;
            t2 += Time.deltaTime * 3.0f;

            float l1 = Mathf.Clamp01(t1);
            float l2 = Mathf.Clamp01(t2);

            blackBarBottomTransform.anchoredPosition = Vector2.Lerp(startBottom, endBottom, l1 * l1);
            blackBarTopTransform.anchoredPosition = Vector2.Lerp(startTop, endTop, l2 * l2);

            yield return null;
        }

        // Bars are disabled only after both are off-screen, and BlackBarsInRoutine re-enables
        // them.
        blackBarBottom.enabled = false;
        blackBarTop.enabled = false;
    }
}
