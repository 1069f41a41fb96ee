/*
 * Builds a grid of star markers under childRoot, one per saved run capped at 2749, replacing any
 * previous children. A run whose index matches a saved boss-beat run index gets that boss's
 * template instead of a plain star. Rows alternate between columns and columns-1 stars, with the
 * short rows shifted half a spacing right, giving a staggered layout.
 */
using UnityEngine;

public class BeneathWallOfHeroes : MonoBehaviour
{
    public GameObject starTemplate;
    public GameObject boss1Template;
    public GameObject boss2Template;
    public GameObject boss3Template;
    public GameObject boss4Template;
    public float xSpacing = 0.3f;
    public float ySpacing = 0.3f;
    public int columns = 100;
    public int numStars;
    public Transform childRoot;

    private void Start()
    {
        numStars = Mathf.Min(Beneath.progression.GetValue(Beneath.SavedValues.NumRuns).GetInt(), 2749);
        Setup();
    }

    /// <summary>
    /// Also runnable from the component's context menu; it rebuilds using the current numStars.
    /// </summary>
    [ContextMenu("Setup")]
    public void Setup()
    {
        starTemplate.SetActive(false);

        int i;
        // Children are destroyed from last to first. Destroy is deferred, so the new stars added
        // below coexist with the old ones until the frame ends.
        for (i = childRoot.childCount; i > 0; --i)
        {
            GameObject.Destroy(childRoot.GetChild(i - 1).gameObject);
        }

        int boss1Index = Beneath.GetSavedValueInt(Beneath.SavedValues.RunBeatBossRUI);
        int boss2Index = Beneath.GetSavedValueInt(Beneath.SavedValues.RunBeatBossISL);
        int boss3Index = Beneath.GetSavedValueInt(Beneath.SavedValues.RunBeatBossTRI);
        int boss4Index = Beneath.GetSavedValueInt(Beneath.SavedValues.RunBeatBossFIR);

        int row = 0;
        int column = 0;
        int currentColumns = columns;

        float offset = 0f;

        for (i = 0; i < numStars; i++)
        {
            GameObject star;
            // If several boss indices equal the same run, boss4 wins, then 3, 2 and 1. An index
            // outside 0 to numStars-1 places no boss marker.
            if (i == boss4Index)
            {
                star = GameObject.Instantiate(boss4Template, childRoot);
            }
            else if (i == boss3Index)
            {
                star = GameObject.Instantiate(boss3Template, childRoot);
            }
            else if (i == boss2Index)
            {
                star = GameObject.Instantiate(boss2Template, childRoot);
            }
            else if (i == boss1Index)
            {
                star = GameObject.Instantiate(boss1Template, childRoot);
            }
            else
            {
                star = GameObject.Instantiate(starTemplate, childRoot);
            }
            star.SetActive(true);
            star.transform.localPosition = new Vector3(offset + column * xSpacing, row * -ySpacing, 0f);
            star.transform.localRotation = Quaternion.identity;

            column++;
            if (column >= currentColumns)
            {
                row++;

                // Example with columns 100: row 0 holds 100 stars at offset 0, row 1 holds 99
                // starting half a spacing in, and row 2 is back to 100.
                if ((row & 1) == 1)
                {
                    currentColumns = columns - 1;
                    offset = xSpacing * 0.5f;
                }
                else
                {
                    currentColumns = columns;
                    offset = 0f;
                }

                column = 0;
            }
        }
    }
}
