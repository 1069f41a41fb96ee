/*
 * Runs a tab bar with three label slots over a list of tab objects. currentTabIndex picks the one
 * active tab object. The three Get*TabIndex methods place a window of three consecutive tabs in
 * the left, center and right slots around it, clamped to the ends of the list. SetToTabIndex is
 * the path every change goes through: it relabels the slots, sets the arrows and gamepad hints,
 * and activates the tab object. LateUpdate polls tab input and restyles the slots, and OnLocalize
 * retranslates the names. With exactly two tabs the right slot is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabMenu : MonoBehaviour
{
    public bool forceUppercase = true;

    /// <summary>
    /// Overwritten with translated text by OnLocalize; originalTabNames keeps the source strings.
    /// </summary>
    public string[] tabNames;
    /// <summary>
    /// Source strings copied in Awake, so each localization translates from these rather than from
    /// an earlier translation.
    /// </summary>
    private string[] originalTabNames;

    public GameObject[] tabObjects;

    [Header("Prefab Stuff")]
    public GameObject leftArrow;
    public GameObject rightArrow;
    public GameObject leftGamepadButton;
    public GameObject rightGamepadButton;

    public JALVIRIOButton leftTabButton;
    public Text leftTextSmall;
    public Text leftTextLarge;

    public JALVIRIOButton centerTabButton;
    public Text centerTextSmall;
    public Text centerTextLarge;

    public JALVIRIOButton rightTabButton;
    public Text rightTextSmall;
    public Text rightTextLarge;

    public Color highlightedTextColour = Color.white;
    public Color selectedTextColour = Color.white;
    public Color unselectedTextColour = Color.white;

    /// <summary>
    /// Optional; while it is set and its alpha is below 1, LateUpdate ignores input and leaves the
    /// slot styling alone.
    /// </summary>
    public CanvasGroup requireCanvasGroupAlpha;

    public int currentTabIndex = 1;

    private void Awake()
    {
        // An index beyond the tab count is logged and reset to 0.
        if(this.currentTabIndex > this.tabObjects.Length)
        {
            Debug.LogError("Fix this dummy");
            this.currentTabIndex = 0;
        }

        this.originalTabNames = new string[this.tabNames.Length];
        for(int i=0; i<this.originalTabNames.Length; i++)
        {
            this.originalTabNames[i] = this.tabNames[i];
        }

        // All six labels start hidden; LateUpdate enables one label of each small and large pair
        // once its guard passes.
        this.leftTextSmall.enabled = false;
        this.leftTextLarge.enabled = false;
        this.centerTextSmall.enabled = false;
        this.centerTextLarge.enabled = false;
        this.rightTextSmall.enabled = false;
        this.rightTextLarge.enabled = false;

        this.SetToTabIndex(this.currentTabIndex);
    }

    private void OnEnable()
    {
        // Called with the unchanged index, so the UI selection is not cleared.
        this.SetToTabIndex(this.currentTabIndex);

        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Remove(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));
        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Combine(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));

        this.OnLocalize();
    }

    private void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent = (I2.Loc.LocalizationManager.OnLocalizeCallback)System.Delegate.Remove(I2.Loc.LocalizationManager.OnLocalizeEvent, new I2.Loc.LocalizationManager.OnLocalizeCallback(this.OnLocalize));
    }

    public void OnLocalize()
    {
        int i;
        string oldTabName;
        for(i=0; i<this.originalTabNames.Length; i++)
        {
            oldTabName = LocalisationManager.Translate(this.originalTabNames[i]);
            if(this.forceUppercase)
            {
                this.tabNames[i] = oldTabName.ToUpper();
            }
            else
            {
                this.tabNames[i] = oldTabName;
            }
        }

        // Two tabs use fixed labels in the left and center slots, matching SetToTabIndex.
        if(this.tabObjects.Length == 2)
        {
            this.leftTextSmall.text = tabNames[0];
            this.leftTextLarge.text = tabNames[0];
            this.centerTextSmall.text = tabNames[1];
            this.centerTextLarge.text = tabNames[1];
            return;
        }

        int leftIndex = this.GetLeftTabIndex();
        int centerIndex = this.GetCenterTabIndex();
        int rightIndex = this.GetRightTabIndex();

        if (this.leftTextLarge && leftIndex >= 0)
        {
            this.leftTextSmall.text = tabNames[leftIndex];
            this.leftTextLarge.text = tabNames[leftIndex];
        }

        if (this.centerTextLarge)
        {
            this.centerTextSmall.text = tabNames[centerIndex];
            this.centerTextLarge.text = tabNames[centerIndex];
        }

        if (this.rightTextLarge && leftIndex < this.tabNames.Length)
        {
            this.rightTextSmall.text = tabNames[rightIndex];
            this.rightTextLarge.text = tabNames[rightIndex];
        }
    }

    private void LateUpdate()
    {
        // Skips everything while the bar's parent is inactive or the required canvas group has not
        // fully faded in.
        if (!leftTabButton.transform.parent.gameObject.activeSelf
            || this.requireCanvasGroupAlpha != null && this.requireCanvasGroupAlpha.alpha < 1f)
        {
            return;
        }

        // Both moves are bounded and do not wrap; pressing both in one frame from a middle tab
        // ends on the same tab.
        if (InputSystem.GetButtonDown(InputSystem.ActionUITabLeft))
        {
            this.MoveLeftOneTab();
        }

        if (InputSystem.GetButtonDown(InputSystem.ActionUITabRight))
        {
            this.MoveRightOneTab();
        }

        int leftIndex = this.GetLeftTabIndex();
        int centerIndex = this.GetCenterTabIndex();
        int rightIndex = this.GetRightTabIndex();

        // A slot counts as highlighted while it is highlighted or held down.
        bool leftButtonHighlighted = this.leftTabButton.IsHighlighted() || this.leftTabButton.IsBeingPressed();
        bool centerButtonHIghlighted = this.centerTabButton.IsHighlighted() || this.centerTabButton.IsBeingPressed();
        bool rightButtonHighlighted = this.rightTabButton.IsHighlighted() || this.rightTabButton.IsBeingPressed();

        bool isLeftSelected = this.currentTabIndex == leftIndex;
        bool isCenterSelected = this.currentTabIndex == centerIndex;
        bool isRightSelected = this.currentTabIndex == rightIndex;

        // A slot's background image shows while it is highlighted or holds the current tab.
        this.leftTabButton.GetComponent<Image>().enabled = leftButtonHighlighted || isLeftSelected;
        this.centerTabButton.GetComponent<Image>().enabled = centerButtonHIghlighted || isCenterSelected;
        this.rightTabButton.GetComponent<Image>().enabled = rightButtonHighlighted || isRightSelected;

        // The slot holding the current tab shows its large label; the others show the small label
        // in the highlight or unselected colour.
        if(isLeftSelected == false)
        {
            this.leftTextSmall.enabled = true;
            this.leftTextLarge.enabled = false;
            this.leftTextSmall.color = leftButtonHighlighted ? this.highlightedTextColour : this.unselectedTextColour;
        }
        else
        {
            this.leftTextSmall.enabled = false;
            this.leftTextLarge.enabled = true;
        }

        if(isCenterSelected == false)
        {
            this.centerTextSmall.enabled = true;
            this.centerTextLarge.enabled = false;
            this.centerTextSmall.color = centerButtonHIghlighted ? this.highlightedTextColour : this.unselectedTextColour;
        }
        else
        {
            this.centerTextSmall.enabled = false;
            this.centerTextLarge.enabled = true;
        }

        if (isRightSelected == false)
        {
            this.rightTextSmall.enabled = true;
            this.rightTextLarge.enabled = false;
            this.rightTextSmall.color = rightButtonHighlighted ? this.highlightedTextColour : this.unselectedTextColour;
        }
        else
        {
            this.rightTextSmall.enabled = false;
            this.rightTextLarge.enabled = true;
        }
    }

    public void SetToTabIndex(int tabIndex)
    {
        // Clears the UI selection only on an actual change, since the selected element may sit in
        // the tab being hidden.
        if (this.currentTabIndex != tabIndex)
        {
            InputSystem.SelectUIObject(null);
        }

        this.currentTabIndex = tabIndex;

        int tabCount = this.tabObjects.Length;
        if(tabCount == 2)
        {
            this.leftTextSmall.text = tabNames[0];
            this.leftTextLarge.text = tabNames[0];
            this.centerTextSmall.text = tabNames[1];
            this.centerTextLarge.text = tabNames[1];
            // Two tabs: the right slot is hidden, the left hint shows on tab 1 and the right hint
            // on tab 0, and the arrows stay off.
            this.rightTabButton.gameObject.SetActive(false);

            this.leftGamepadButton.SetActive(currentTabIndex > 0);
            this.rightGamepadButton.SetActive(currentTabIndex < 1);

            this.leftArrow.SetActive(false);
            this.rightArrow.SetActive(false);
        }
        else
        {
            int leftIndex = this.GetLeftTabIndex();
            int centerIndex = this.GetCenterTabIndex();
            int rightIndex = this.GetRightTabIndex();

            if (this.leftTextLarge && leftIndex >= 0)
            {
                this.leftTextSmall.text = tabNames[leftIndex];
                this.leftTextLarge.text = tabNames[leftIndex];
            }

            if (this.centerTextLarge)
            {
                this.centerTextSmall.text = tabNames[centerIndex];
                this.centerTextLarge.text = tabNames[centerIndex];
            }

            if (this.rightTextLarge && leftIndex < this.tabNames.Length)
            {
                this.rightTextSmall.text = tabNames[rightIndex];
                this.rightTextLarge.text = tabNames[rightIndex];
            }

            // Arrows appear only with more than three tabs, the only case where the window can
            // scroll; gamepad hints show whenever there is a tab on that side.
            this.leftArrow.SetActive(currentTabIndex > 0 && tabCount > 3);
            this.rightArrow.SetActive(currentTabIndex < tabCount-1 && tabCount > 3);
            this.leftGamepadButton.SetActive(currentTabIndex > 0);
            this.rightGamepadButton.SetActive(currentTabIndex < tabCount-1);
        }

        // Exactly one tab object is active; an index outside the list leaves all of them inactive.
        for(int i = 0; i < tabCount; i++)
        {
            this.tabObjects[i].SetActive(i == this.currentTabIndex);
        }
    }


    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void MoveLeftOneTab()
    {
        int newTabIndex = this.currentTabIndex - 1;

        if(newTabIndex >= 0)
        {
            this.SetToTabIndex(newTabIndex);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void MoveRightOneTab()
    {
        int newTabIndex = this.currentTabIndex + 1;
        int tabCount = this.tabObjects.Length;
        if (newTabIndex < tabCount)
        {
            this.SetToTabIndex(newTabIndex);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void LeftTabButtonPressed()
    {
        // Goes to the tab shown in the left slot. With three or fewer tabs that slot always holds
        // tab 0. With more tabs it is usually one before the current tab, but on the last tab the
        // window stops at the end, so with 6 tabs, tab 5 jumps to 3.
        int newTabIndex = this.currentTabIndex - 1;

        int tabCount = this.tabObjects.Length;

        if(tabCount <= 3)
        {
            newTabIndex = 0;
        }
        else if(this.currentTabIndex == tabCount - 1)
        {
            newTabIndex --;
        }

        if (newTabIndex != this.currentTabIndex && newTabIndex >= 0)
        {
            this.SetToTabIndex(newTabIndex);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void CenterTabButtonPressed()
    {
        // Goes to the tab in the center slot. Only tab 0 can be current while sitting in the left
        // slot, so that case moves right by one. If the current tab is in the right slot it moves
        // left by one, except with two tabs, where the right and center indexes are both 1.
        int leftIndex = this.GetLeftTabIndex();
        int rightIndex = this.GetRightTabIndex();

        if(leftIndex == this.currentTabIndex)
        {
            this.SetToTabIndex(this.currentTabIndex + 1);
        }
        else if(rightIndex == this.currentTabIndex && rightIndex != this.GetCenterTabIndex())
        {
            this.SetToTabIndex(this.currentTabIndex - 1);
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void RightTabButtonPressed()
    {
        // Goes to the tab in the right slot. From tab 0 the window is 0, 1, 2, so it jumps two,
        // from 0 to 2; otherwise it moves one. With two tabs this gives 2 and is rejected.
        int newTabIndex = this.currentTabIndex + 1;

        int tabCount = this.tabObjects.Length;
        if(this.currentTabIndex == 0)
        {
            newTabIndex ++;
        }

        if (newTabIndex != this.currentTabIndex && newTabIndex < tabCount)
        {
            this.SetToTabIndex(newTabIndex);
        }
    }

    /// <summary>
    /// Left slot of the window. With six tabs, current 0 or 1 gives 0, 2 gives 1, 3 gives 2, and 4
    /// or 5 gives 3.
    /// </summary>
    private int GetLeftTabIndex()
    {
        int tabCount = this.tabObjects.Length;

        if (tabCount <= 3)
        {
            return 0;
        }
        else
        {
            if (this.currentTabIndex <= 1)
            {
                return 0;
            }
            else
            {
                if (this.currentTabIndex >= tabCount - 2)
                {
                    return tabCount - 3;
                }
                else
                {
                    return this.currentTabIndex - 1;
                }
            }
        }
    }

    /// <summary>
    /// Center slot. With six tabs, current 0 or 1 gives 1, 2 and 3 give themselves, and 4 or 5
    /// gives 4. With three or fewer tabs it is always 1.
    /// </summary>
    private int GetCenterTabIndex()
    {
        int tabCount = this.tabObjects.Length;
        
        if(tabCount <= 3)
        {
            return 1;
        }
        else
        {
            if (this.currentTabIndex <= 1)
            {
                return 1;
            }
            else
            {
                if (this.currentTabIndex >= tabCount - 2)
                {
                    return tabCount - 2;
                }
                else
                {
                    return this.currentTabIndex;
                }
            }
        }
    }

    /// <summary>
    /// Always one past the center slot. Example: 6 tabs, current 0 or 1 gives 2, current 3 gives 4.
    /// </summary>
    private int GetRightTabIndex()
    {
        int tabCount = this.tabObjects.Length;

        if (tabCount <= 3)
        {
            // With three or fewer tabs the right slot is the last tab, so with two tabs it equals
            // the center index 1.
            return tabCount - 1;
        }
        else
        {
            if (this.currentTabIndex <= 1)
            {
                return 2;
            }
            else
            {
                if (this.currentTabIndex >= tabCount - 2)
                {
                    return tabCount - 1;
                }
                else
                {
                    return this.currentTabIndex + 1;
                }
            }
        }
    }
}
