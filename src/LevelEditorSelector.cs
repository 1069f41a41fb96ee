/*
 * Builds and runs the level editor's item picker: categories split into named subcategories, shown
 * either as an icon grid or as a text list. Setup installs the categories, and SetCategory
 * rebuilds the visible toggles by cloning a template; the Next and Previous methods cycle
 * categories and subcategories and re-enter SetCategory. Select maps an item index onto a toggle,
 * optionally switching view to find it, while SelectionChanged maps the user's toggle back to
 * currentIndex. Hide and Show fade the panel through its CanvasGroup and park or restore the
 * editor's selector setting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Beebyte.Obfuscator;

public class LevelEditorSelector : MonoBehaviour
{
	/// <summary>
	/// iconIndices holds indices into the category's icons or texts array; an index's position in
	/// that list is the position of its toggle in panelItems.
	/// </summary>
	[Serializable]
	public struct PanelSubCategory
	{
		public string name;
		public int[] iconIndices;

		public PanelSubCategory( string name, params int[] iconIndices )
		{
			this.name = name;
			this.iconIndices = iconIndices;
		}
	}

	[Serializable]
	public struct PanelCategory
	{
		public string name;
        public PanelSubCategory[] panelSubCategories;
        /// <summary>
        /// When true, the category is drawn as a one-column list of strings from texts instead of
        /// an icon grid.
        /// </summary>
        public bool textList;

        public PanelCategory( string name,  bool textList,  params PanelSubCategory[] subCategories ) 
		{
			this.name = name;
            this.panelSubCategories = subCategories;
            this.textList = textList;
        }
	}

	public Text headerText;
	public Text categoryText;

	[Serializable]
	public struct PanelItem
	{
		public GameObject gameObject;
		public RawImage image;
		public Toggle toggle;
	}

	public PanelItem panelItemTemplate;
	public PanelItem panelItemTemplateTextList;

	public int currentCategory;
	public int currentSubCategory;
    public int currentIndex;
    
    /// <summary>
    /// Clones created by the last SetCategory, in the same order as the current subcategory's
    /// iconIndices.
    /// </summary>
    private List<PanelItem> panelItems = new List<PanelItem>();

	public RectTransform scrollContent;
    public RectTransform scrollContentTextList;

    public GameObject[] iconListObjects;
    public GameObject[] textListObjects;

    public bool showing = false;

    [NonSerialized]
    public PanelCategory[] panelCategories;
    [NonSerialized]
	public Texture2D[][] icons;
    public string[][] texts;

	public ToggleGroup toggleGroup;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Saved by Hide so that Show can bring it back.
    /// </summary>
    private LevelEditorUI.SelectorWindowSetting previousSetting;

    public void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
		// Starts hidden whenever enabled, which also records the selector setting active at that
		// moment.
		Hide();
    }

    [SkipRename]
    public void Hide()
    {
        previousSetting = LevelEditorUI.CurrentSelectorSetting;
        LevelEditorUI.CurrentSelectorSetting = LevelEditorUI.SelectorWindowSetting.None;

        // Without a CanvasGroup, only the selector setting changes and the panel stays as it is.
        if ( canvasGroup )
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
			showing = false;
        }
    }

    [SkipRename]
    public void Show()
    {
        // Restores the saved setting only while the current one is still None, so a setting chosen
        // while the panel was hidden is kept.
        if ( LevelEditorUI.CurrentSelectorSetting == LevelEditorUI.SelectorWindowSetting.None )
        {
            LevelEditorUI.CurrentSelectorSetting = previousSetting;    
        }
        if ( canvasGroup )
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
			showing = true;
        }
    }

    [SkipRename]
	public void Setup( Texture2D[] icons, params PanelCategory[] categories )
	{
        // Both arrays are sized to the category count, and every entry except icons[0] starts
        // null.
        this.icons = new Texture2D[categories.Length][];
        this.texts = new string[categories.Length][];
		this.icons[0] = icons;
		this.panelCategories = categories;
		this.currentCategory = 0;
		this.currentSubCategory = 0;
		SetCategory( currentCategory, currentSubCategory );
        int totalicons = 0; 
        for ( int i = 0; i < this.icons.Length; i++)
        {
            if ( this.icons[i] != null )
            {
                totalicons += this.icons[i].Length;
            }
        }

        // Counts the items across the loaded icon arrays and resets an out-of-range currentIndex
        // to 0. For example, 12 icons with currentIndex 15 gives 0. Text-only categories add
        // nothing to the count.
        if ( currentIndex >= totalicons )
        {
            currentIndex = 0;
        }
	}

    //keeping track of frame that change has occurred on so we know not to act on inertial value updates in the toggle group
    private int CategoryChangedFrame = -2;

	[SkipRename]
	public void SelectionChanged()
	{
		// Ignores toggle events in the frame SetCategory ran and the one after, so rebuilding and
		// its programmatic Select cannot overwrite currentIndex. For example, a change on frame
		// 100 ignores frames 100 and 101.
		if ( CategoryChangedFrame == Time.frameCount || CategoryChangedFrame == Time.frameCount - 1 )
        {
            return;
        }
        for ( int i = 0; i < panelItems.Count; i++ )
		{
			if ( panelItems[i].toggle.isOn )
			{
				// Turns the toggle's position back into the item index through iconIndices.
				currentIndex = panelCategories[currentCategory].panelSubCategories[currentSubCategory].iconIndices[i];
				return;
			}
		}
	}

    [SkipRename]
    public void SetIconsForCagegory( int category, Texture2D[] icons)
    {
        this.icons[category] = icons;
    }

    [SkipRename]
    public void SetTextsForCategory( int category, string[] texts)
    {
        this.texts[category] = texts;
    }

    /// <summary>
    /// Sets the current category.
    /// </summary>
    /// <param name="category">Category.</param>
    [SkipRename]
	public void SetCategory( int category, int subCategory )
	{
		CategoryChangedFrame = Time.frameCount;
		// An out-of-range category or subcategory is clamped to the last one available.
		if ( category >= panelCategories.Length )
		{
			category = panelCategories.Length - 1;
		}
		PanelCategory panelCategory = panelCategories[category];
		if ( subCategory >= panelCategory.panelSubCategories.Length )
		{
            subCategory = panelCategory.panelSubCategories.Length - 1;
        }
		PanelSubCategory panelSubCategory = panelCategory.panelSubCategories[subCategory];

        int iconListPerRow = 4;
        float iconListHorizontalIncrement = 90;
		// Columns step 90 with four icons per row; rows step down 90 for icons and 50 for text
		// lines.
		float iconListVertIncrement = panelCategory.textList ? -50 : -90;

		currentCategory = category;
        currentSubCategory = subCategory;
		headerText.text = panelCategory.name;
		categoryText.text = panelSubCategory.name;

		int itemCount = panelSubCategory.iconIndices.Length;

        RectTransform content = panelCategory.textList ? scrollContentTextList : scrollContent;

		Vector2 size = content.sizeDelta;

        if ( panelCategory.textList )
        {
            ObjectUtils.DeactivateGameobjects( iconListObjects );
            ObjectUtils.ActivateGameobjects( textListObjects );
			// Each text line takes 50, plus 5 padding: 10 lines give 10*50+5 = 505.
			size.y = itemCount * -iconListVertIncrement + 5;
        }
        else
        {
            ObjectUtils.DeactivateGameobjects( textListObjects );
            ObjectUtils.ActivateGameobjects( iconListObjects );
            // Icon rows are rounded up: 10 icons give ceil(10/4) = 3 rows, so 3*90+5 = 275.
            size.y = Mathf.Ceil(itemCount / (float)iconListPerRow ) * -iconListVertIncrement + 5;
        }
		content.sizeDelta = size;
        // Scrolls the rebuilt list back to its start.
        content.anchoredPosition = new Vector2( 0, 0 );

        // Discards the clones from the previous category before building new ones.
        for ( int i = 0; i < panelItems.Count; i++ )
        {
            Destroy( panelItems[i].gameObject );
        }
		panelItems.Clear();

        PanelItem template = (panelCategory.textList) ? panelItemTemplateTextList : panelItemTemplate;
        // The template is active only while cloning so the copies start active; it is switched off
        // again after the loop so it never appears as an item.
        template.gameObject.SetActive( true );

        // In the paint category, swatches are tinted from the level's custom materials instead of
        // using icon textures.
        bool customColour = currentCategory == 1 && panelCategories[1].name == "CUSTOM PAINT";

		for ( int i = 0; i < itemCount; i++ )
		{
            int x, y;
            if ( panelCategory.textList )
            {
                x = 0;
				y = i;
            }
            else
            {
                // Grid cell for item i: item 6 lands in row 1, column 2.
                y = Mathf.FloorToInt( (float) i / iconListPerRow );
                x = i % iconListPerRow;
            }

			PanelItem item = new PanelItem();
			GameObject itemObject = Instantiate( template.gameObject );
			RectTransform trans = itemObject.GetComponent< RectTransform >();
			// Clones share the template's parent and are offset from its anchored position.
			trans.SetParent( template.gameObject.transform.parent );
			trans.localScale = Vector3.one;
            Vector2 pos = template.gameObject.GetComponent<RectTransform>().anchoredPosition;
            pos.x += iconListHorizontalIncrement * x;
            pos.y += iconListVertIncrement * y;  
            trans.anchoredPosition = pos;
			item.gameObject = itemObject;
			item.toggle = itemObject.GetComponent< Toggle >();
			item.toggle.group = toggleGroup;
			// Every toggle starts off; the highlight is applied after the loop.
			item.toggle.isOn = false;

			if ( panelCategory.textList == false )
			{
				item.image = (RawImage)item.toggle.targetGraphic;

                if ( customColour )
                {
                    item.image.color = new Color32( LevelEditor.Instance.ugcLevel.customMaterials[i].r,
                        LevelEditor.Instance.ugcLevel.customMaterials[i].g,
                        LevelEditor.Instance.ugcLevel.customMaterials[i].b,
                        255 );
                }
                else
                {
                    item.image.texture = icons[currentCategory][panelSubCategory.iconIndices[i]];
                }
			}
			else
			{
				itemObject.GetComponentInChildren< Text >().text = texts[currentCategory][panelSubCategory.iconIndices[i]];
			}
			panelItems.Add( item );
		}

        template.gameObject.SetActive( false );

		//preselect weapon/shield
		if ( LevelEditor.Instance.selectedCharacter )
		{ 
			//if we're currently on the weapon/shield category then highlight the appropriate weapon or shield
			if ( currentCategory == 0 )
			{
				// Values above 0 are treated as 1-based. A weapon maps straight to an item index;
				// otherwise the shield is converted to its item index.
				if ( LevelEditor.Instance.selectedCharacter.character.Weapon > 0 )
				{
					Select( LevelEditor.Instance.selectedCharacter.character.Weapon - 1 );
				}
				else
				{
					Select( LevelEditor.Instance.weapons.GetIndexFromShieldIndex( LevelEditor.Instance.selectedCharacter.character.Shield - 1 ) );
				}
			}
			//else if we're on the 'free' weapon category, just show the one that should be selected
			else
			{
				Select( LevelEditor.Instance.weapons.GetIndexFromShieldIndex( LevelEditor.Instance.selectedCharacter.character.Shield - 1 ) );
			}
		}
		else
		{
			// With no character selected, clears all toggles and re-highlights the remembered item
			// if this subcategory contains it.
			toggleGroup.SetAllTogglesOff( true );
			Select( currentIndex );
		}
	}

    [SkipRename]
    public void NextCategory()
    {
        // The subcategory position is kept only if the new category has a subcategory with the
        // same name at that position; otherwise it falls back to 0.
        string currentSubCategoryName = "";
        if (panelCategories.Length > 1)
        {
            currentSubCategoryName = panelCategories[currentCategory].panelSubCategories[currentSubCategory].name;
        }
        int newCategory = currentCategory + 1;
        // Wraps past the last category back to the first.
        if (newCategory >= panelCategories.Length)
        {
            newCategory = 0;
        }
        // With a single category there is nothing to rebuild.
        if (newCategory != currentCategory)
        {
            currentCategory = newCategory;
            PanelCategory panelCategory = panelCategories[currentCategory];
            if (panelCategory.panelSubCategories.Length <= currentSubCategory || panelCategory.panelSubCategories[currentSubCategory].name != currentSubCategoryName)
            {
                currentSubCategory = 0;
            }
            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [SkipRename]
    public void PreviousCategory()
	{
        string currentSubCategoryName = "";
        if ( panelCategories.Length > 1 )
        {
            currentSubCategoryName = panelCategories[currentCategory].panelSubCategories[currentSubCategory].name;
        }
        int newCategory = currentCategory - 1;
        if ( newCategory < 0 )
        {
            // Wraps before the first category to the last.
            newCategory = panelCategories.Length - 1;
        }
        if ( newCategory != currentCategory )
        {
            currentCategory = newCategory;
            PanelCategory panelCategory = panelCategories[currentCategory];
            if ( panelCategory.panelSubCategories.Length <= currentSubCategory || panelCategory.panelSubCategories[currentSubCategory].name != currentSubCategoryName )
            {
                currentSubCategory = 0;
            }
            SetCategory( currentCategory, currentSubCategory );
        }
	}

    [SkipRename]
    public void NextSubCategory()
    {
        // Wraps past the last subcategory to the first; a lone subcategory triggers no rebuild.
        int newCategory = currentSubCategory + 1;
        if (newCategory >= panelCategories[currentCategory].panelSubCategories.Length)
        {
            newCategory = 0;
        }
        if (newCategory != currentSubCategory)
        {
            currentSubCategory = newCategory;
            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [SkipRename]
    public void PreviousSubCategory()
    {
        int newCategory = currentSubCategory - 1;
        if (newCategory < 0)
        {
            newCategory = panelCategories[currentCategory].panelSubCategories.Length - 1;
        }
        if (newCategory != currentSubCategory)
        {
            currentSubCategory = newCategory;
            SetCategory(currentCategory, currentSubCategory);
        }
    }

    [SkipRename]
	public bool Select( int selectIndex, bool force = false )
	{
        // Stored even when no toggle matches, so a later SetCategory can still highlight it.
        this.currentIndex = selectIndex; 

        if ( panelCategories == null || panelCategories.Length == 0 )
        {
            return false;
        }

		// Passing true lets the group end with no toggle on when nothing matches.
		toggleGroup.SetAllTogglesOff( true );

        int index = selectIndex;
        
		PanelCategory panelCategory = panelCategories[currentCategory];
		PanelSubCategory panelSubCategory = panelCategory.panelSubCategories[currentSubCategory];
		int numToggs = panelSubCategory.iconIndices.Length;
        // Linear search of the current subcategory; the matching position is also the toggle's
        // index.
        for ( int i = 0; i < numToggs; i++ )
        {
            if ( panelSubCategory.iconIndices[i] == index )
            {
                panelItems[i].toggle.isOn = true;
                return true;
            }
        }

        // With force, searches this category's subcategories and then every category, switching
        // the view to the first match. SetCategory may highlight a different item, so currentIndex
        // and the toggle are set again after it.
        if ( force )
        {
            //try the remaining subcategories in the same category
            for ( int j = 0; j < panelCategory.panelSubCategories.Length; j++ )
            {
                panelSubCategory = panelCategory.panelSubCategories[j];
                numToggs = panelSubCategory.iconIndices.Length;
                for ( int i = 0; i < numToggs; i++ )
                {
                    if ( panelSubCategory.iconIndices[i] == index )
                    {
                        SetCategory( currentCategory, j );
                        this.currentIndex = selectIndex;
                        panelItems[i].toggle.isOn = true;
                        return true;
                    }
                }                
            }

            //finally, try all sub categories of all categories
            for ( int i = 0; i < panelCategories.Length; i++ )
            {
                for ( int j = 0; j < panelCategories[i].panelSubCategories.Length; j++ ) 
                {
                    panelSubCategory = panelCategories[i].panelSubCategories[j];
                    numToggs = panelSubCategory.iconIndices.Length;
                    for ( int k = 0; k < numToggs; k++ )
                    {
                        if ( panelSubCategory.iconIndices[k] == index )
                        {
                            SetCategory( i, j );
                            this.currentIndex = selectIndex;
                            panelItems[k].toggle.isOn = true;
                            return true;
                        }
                    }
                }
            }             
        }
        // False when no subcategory lists the index, or when force is off and the current one does
        // not.
        return false;
	}

	public int FirstItemInCurrentSubCategory()
	{
        PanelSubCategory panelSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory];
		// Returns -1 for a missing or empty index list.
		if ( panelSubCategory.iconIndices == null || panelSubCategory.iconIndices.Length == 0 )
		{
			return -1;
		}
		return panelSubCategory.iconIndices[0];
	}

    /// <summary>
    /// Re-tints the existing swatches in place without rebuilding them, and does nothing outside
    /// the paint category. Swatch i takes custom material i.
    /// </summary>
    public void UpdateIconColours()
    {
        PanelSubCategory panelSubCategory = panelCategories[currentCategory].panelSubCategories[currentSubCategory];
        if ( currentCategory == 1 && panelCategories[1].name == "CUSTOM PAINT")
        {
			for ( int i = 0; i < panelItems.Count; i++ )
			{
				panelItems[i].image.color = new Color32( LevelEditor.Instance.ugcLevel.customMaterials[i].r,
					LevelEditor.Instance.ugcLevel.customMaterials[i].g,
					LevelEditor.Instance.ugcLevel.customMaterials[i].b,
					255 );
			}
        }
    }
}
