using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChallengeOption : MonoBehaviour
{
    // what to show in the header
    private const string HeaderText = "CHALLENGE";

    // what to show as the "best time" prefix
    private const string BestTimePrefix = "Best Time";

    // what is placed between the time's prefix and content
    private const string BestTimeDelimiter = ": ";

    // what is shown in the header
    public Text headerText;

    // what is shown as the "best time"
    public Text bestTimeText;

    // reference to the image that shows the # waves
    public GameObject waveImage;

    // reference to the image that shows the link between UI objects
    public GameObject linkImage;

    // the size of each wave icon
    public float iconWidth = 80f;

    // the size of the spacing between wave icons
    public float iconSpacing = 10f;

    // challenge to display
    public int challengeIndex = -1;

    // the sprites used to show an empty wave image
    public Sprite[] blankSprites;

    // the sprites used to show a completed wave image
    public Sprite[] filledSprites;

    // true if we should hide the arena progress, even if there is arena progress
    public bool dontShowArenaProgress = false;

    // keep track of each wave image generated
    private List<GameObject> newObjects = new List<GameObject>();

    void OnEnable()
    {
        // This assumes the wave image always has a child named "Link"; Setup hides that child
        // on the last icon.
        linkImage = waveImage.transform.Find("Link").gameObject;
    }

    [ContextMenu("Setup")]
    public void Setup()
    {
        if (challengeIndex >= 0)
        {
            // remove the objects generated the last time this function was called...
            for (int i = 0; i < newObjects.Count; i++)
            {
                Destroy(newObjects[i]);
            }

            // clear the list so that the objects aren't referenced any longer
            newObjects.Clear();

            if (headerText)
            {
                // set the challenge header
                headerText.text = LocalisationManager.Translate(HeaderText) + " " + Formatting.ToRomanNumeral(challengeIndex + 1);
            }

            // set the best time text
            float bestTime = Stats.GetTimeStatForChallenge(challengeIndex + 1);
            // Stored best times are hidden in multiplayer, and a time of zero or less is treated
            // as no record.
            if (bestTime > 0 && !NetworkManager.IsMultiplayer)
            {
                // Format the text so that it reads "Best Time: BEST_TIME" where the prefix, delimiter, and time are all translatable
                bestTimeText.text = LocalisationManager.Translate(BestTimePrefix) + BestTimeDelimiter + Formatting.FormatSecondsToDuration(bestTime, Formatting.DurationFormat.Compact, false, true, true);
                bestTimeText.enabled = true;
            }
            else
            {
                bestTimeText.enabled = false;
            }

            // generate a row of wave icons from the base wave icon
            GameObject currentIcon = waveImage;
            waveImage.transform.Find("Link").gameObject.SetActive(true);

            // create a vector to track the position of each new icon
            Vector3 currentPosition = new Vector3();
            Vector3 actualScale = new Vector3(1f, 1f, 1f);

            // The wave count comes from the arena table, and filledSprites and blankSprites must
            // each hold at least that many entries, since each icon index selects its own sprite.
            int numberOfWaves = Arena.NumFightsInChallenge[challengeIndex];

            // Multiplayer or dontShowArenaProgress forces every icon blank; otherwise the first N
            // icons show as completed, where N is the stored progress.
            int numberOfCompletedWaves = (dontShowArenaProgress || NetworkManager.IsMultiplayer) ? 0 : Stats.GetProgressStatForChallenge(challengeIndex + 1);

            for (int i = 0; i < numberOfWaves; i++)
            {
                // The base waveImage is reused as the first icon, so only numberOfWaves - 1 copies
                // are created and tracked for destruction.
                currentPosition.x = GetIconXPosition(i, numberOfWaves);
                currentIcon.transform.localPosition = currentPosition;

                currentIcon.GetComponent<Image>().sprite = ((i < numberOfCompletedWaves) ? filledSprites[i] : blankSprites[i]);

                if (i < (numberOfWaves - 1))
                {
                    Transform parentTransform = currentIcon.transform.parent;

                    // Instantiating from waveImage rather than from the previous icon means each
                    // copy still has its Link child, which is removed only from the final icon.
                    currentIcon = GameObject.Instantiate<GameObject>(waveImage);

                    // add either this icon or the icon & linker to the list so that they can
                    // be deleted the next time this function is called
                    newObjects.Add(currentIcon);

                    // The copy takes the base icon's parent, and its scale is reset to one after
                    // parenting so the row stays uniform.
                    currentIcon.transform.SetParent(parentTransform);
                    currentIcon.transform.localScale = actualScale;
                }
            }

            // remove the linker object from the last of the wave icons
            currentIcon.transform.Find("Link").gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Null Challenge");
        }
    }

    /// <summary>
    /// Returns the local x of an icon so that the whole row is centred on zero, with one step being
    /// iconWidth + iconSpacing.
    /// </summary>
    private float GetIconXPosition(int index, int max)
    {
        float xPos = 0f;

        if (max == 0)
        {
            // don't modify position
            xPos = 0f;
        }
        else if ((max % 2) == 0)
        {
            // either 2 or 4 icons - so just add spacing till 0      
            int halfWay = max / 2;
            // With an even count the row is centred between the two middle icons. For example,
            // with width 80 and spacing 10 and four icons, the positions are -135, -45, 45 and
            // 135.
            xPos = -((iconSpacing + iconWidth) * 0.5f) + ((iconSpacing + iconWidth) * -(halfWay - (index + 1)));
        }
        else
        {
            // only 1 or 3 icons left... so space from point given on the right
            int halfWay = Mathf.CeilToInt(max / 2.0f);
            // With an odd count the middle icon sits at zero. For example, with three icons the
            // positions are -90, 0 and 90.
            xPos = ((iconSpacing + iconWidth) * -(halfWay - (index + 1)));
        }

        return xPos;
    }
}
