/*
 * Builds the workshop level browser by filtering installed levels into a subscribed grid and, when
 * a favourites panel is assigned, a favourites grid. OnEnable registers both rebuild methods as
 * change callbacks and builds once; OnDisable removes the same callbacks, so the two must stay
 * paired. Update rebuilds the subscribed grid whenever the sort scroller's index changes.
 * ListUGCLevels does the layout for both grids and reuses thumbnails by level id. OpenModifiers
 * and CloseModifiers swap input and visibility between the level list and a modifiers overlay.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class FinalMenuUGCLevels : MonoBehaviour
{
	public static bool NewLevelSelected;

	public static JALVIRIOSteamUGC.UGCInstalled SelectedLevel;

	public RectTransform panelFavourites;
	public RectTransform panelSubscribed;
	public FinalMenuScrollerButton	scrollerSort;

	public CanvasGroup ugcLevelsGroup;

	public CanvasGroup modifiersGroup;
	public GameObject modifiersButtonObject;

	public GameObject levelThumbPrefab;

	/// <summary>
	/// Grid layout in panel units: the first thumbnail sits at (25, -10), each column adds 325 and
	/// each row adds yOffset, which is negative so rows go downward.
	/// </summary>
	float			xOffsetLeft		= 25.0f;
	float			yOffsetTop		= -10.0f;

	float			xOffset			= 325.0f;
	public float	yOffset			= -250.0f;

	List<GameObject>	favouritesThumbObjects	= new List<GameObject>();
	List<GameObject>	subscribedThumbObjects	= new List<GameObject>();
	List<GameObject>	getMoreThumbObjects		= new List<GameObject>();

	bool	panelFavouritesShowing = false;
	/// <summary>
	/// Starts at -1, so the first Update rebuilds the subscribed list unless the scroller index is
	/// also -1.
	/// </summary>
	int	scrollerSortIndex = -1;


	private void OnEnable()
	{
		if (SteamManager.Initialized)
		{
			JALVIRIOSteamUGC.RegisterSubscribedLevelChange(SetupSubscribedList);
			SetupSubscribedList();

			if (panelFavourites)
			{
				JALVIRIOSteamUGC.RegisterSubscribedLevelChange(SetupFavouritesList);
				SetupFavouritesList();
			}
		}
		else
		{
			// Without Steam, sixteen null entries are laid out so the panel still shows a grid of
			// sixteen thumbnails, each set up with a null level.
			List<JALVIRIOSteamUGC.UGCInstalled>	levels = new List<JALVIRIOSteamUGC.UGCInstalled>();
			for (int i = 0; i < 16; i++)
			{
				levels.Add(null);
			}

			ListUGCLevels(panelSubscribed, levels, ref subscribedThumbObjects);
		}

		// Start the modifiers overlay invisible and ignoring input, the same state CloseModifiers
		// leaves it in.
		if (modifiersGroup)
		{
			modifiersGroup.interactable		= false;
			modifiersGroup.blocksRaycasts	= false;
			modifiersGroup.ignoreParentGroups = false;
			modifiersGroup.alpha = 0.0f;
		}
	}	

	private void OnDisable()
	{
		JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(SetupSubscribedList);

		if (panelFavourites)
		{
			JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(SetupFavouritesList);
		}
	}


	void Update()
	{
		if (scrollerSort.index != scrollerSortIndex)
		{
			scrollerSortIndex = scrollerSort.index;
			SetupSubscribedList();
		}

		if (panelFavourites != null && panelFavourites.gameObject.activeInHierarchy)
		{
			panelFavouritesShowing = true;

			// While the favourites panel is visible, its first element is pointed at the first
			// favourite thumbnail every frame so it follows rebuilds; with no favourites it keeps
			// its previous value.
			if (favouritesThumbObjects != null && favouritesThumbObjects.Count > 0)
			{
				panelFavourites.GetComponent<FinalMenuSelectElement>().firstElement = favouritesThumbObjects[0];
			}
		}
		else
		{
			panelFavouritesShowing = false;
		}
	}



	void SetupFavouritesList()
	{
		// Keeps levels that are available, are levels, have usable files (UpToDate or OutOfDate)
		// and are favourited; the result stays in installed order and is not sorted.
		List<JALVIRIOSteamUGC.UGCInstalled>	favourites = new List<JALVIRIOSteamUGC.UGCInstalled>();

		for (int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
		{
			if (JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable() == true &&
				JALVIRIOSteamUGC.InstalledLevels[i].IsLevel() == true)
			{
				if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate ||
					JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate	)
				{
					if (JALVIRIOSteamUGC.InstalledLevels[i].isFavourited == true)
					{
						favourites.Add(JALVIRIOSteamUGC.InstalledLevels[i]);
					}
				}
				else if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
				{
					// This could be because it's partly under a download.
				}
				else
				{
					// Nothing we can do to display this.
				}
			}
		}

		ListUGCLevels(panelFavourites, favourites, ref favouritesThumbObjects);		
	}

	void SetupSubscribedList()
	{
		// Same filter as the favourites list without the favourite check; the list is then ordered
		// by the scroller index, and an index other than 0 to 3 keeps installed order.
		List<JALVIRIOSteamUGC.UGCInstalled>	subscribedLevels = new List<JALVIRIOSteamUGC.UGCInstalled>();

		for (int i = 0; i < JALVIRIOSteamUGC.InstalledLevels.Count; i++)
		{
			if (JALVIRIOSteamUGC.InstalledLevels[i].IsAvailable() == true &&
				JALVIRIOSteamUGC.InstalledLevels[i].IsLevel() == true)
			{
				if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.UpToDate ||
					JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.OutOfDate)
				{
					subscribedLevels.Add(JALVIRIOSteamUGC.InstalledLevels[i]);
				}
				else if (JALVIRIOSteamUGC.InstalledLevels[i].state == JALVIRIOSteamUGC.UGCInstalled.State.MissingFiles)
				{
					// This could be because it's partly under a download.
				}
				else
				{
					// Nothing we can do to display this.
				}
			}
		}

		// Sort.
		if (scrollerSort.index == 0)
		{
			// Newest first
			subscribedLevels.Reverse();
		}
		else if (scrollerSort.index == 1)	// Highest Rated
		{
			LevelRatingComparer comparer = new LevelRatingComparer();
			subscribedLevels.Sort(comparer);
		}
		else if (scrollerSort.index == 2)	// Unplayed
		{
			LevelUnplayedComparer comparer = new LevelUnplayedComparer();
			subscribedLevels.Sort(comparer);
		}
		else if (scrollerSort.index == 3)	// Upload date
		{
			LevelTimeCreatedComparer comparer = new LevelTimeCreatedComparer();
			subscribedLevels.Sort(comparer);
		}

		ListUGCLevels(panelSubscribed, subscribedLevels, ref subscribedThumbObjects);
	}

	/// <summary>
	/// Orders by score, highest first, with null entries first; scores 4, 9, 7 sort to 9, 7, 4.
	/// </summary>
	public class LevelRatingComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			if (x.score > y.score)
			{
				return -1;
			}
			else if (x.score < y.score)
			{
				return 1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Puts levels whose hasPlayed is false before played ones, nulls first; List.Sort is unstable,
	/// so order within each group is not kept.
	/// </summary>
	public class LevelUnplayedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			if (x.hasPlayed == y.hasPlayed)
			{
				return 0;
			}
			else if (x.hasPlayed == false)
			{
				return -1;
			}

			return 1;
		}
	}

	public class LevelTimeAddedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			if (x.timeAddedToUserList == y.timeAddedToUserList)
			{
				return 0;
			}
			else if (x.timeAddedToUserList < y.timeAddedToUserList)
			{
				return 1;
			}

			return -1;
		}
	}

	/// <summary>
	/// Orders by timeCreated, largest value first, nulls first.
	/// </summary>
	public class LevelTimeCreatedComparer : IComparer<JALVIRIOSteamUGC.UGCInstalled>
	{
		public int Compare(JALVIRIOSteamUGC.UGCInstalled x, JALVIRIOSteamUGC.UGCInstalled y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			if (x.timeCreated == y.timeCreated)
			{
				return 0;
			}
			else if (x.timeCreated < y.timeCreated)
			{
				return 1;
			}

			return -1;
		}
	}

	/// <summary>
	/// Thumbnails whose levelId matches a level's publishedFileId are moved into place, new ones
	/// are instantiated and set up, and leftovers are destroyed; panelObjects ends in display
	/// order.
	/// </summary>
	void ListUGCLevels(RectTransform parent, List<JALVIRIOSteamUGC.UGCInstalled> ugcInstalled, ref List<GameObject> panelObjects)
	{
		int	originalObjectCount = panelObjects.Count;
		List<MenuElementUGCLevel> origionalObjects = new List<MenuElementUGCLevel>(originalObjectCount);
		for (int i = 0; i < originalObjectCount; i++)
		{
			origionalObjects.Add(panelObjects[i].GetComponent<MenuElementUGCLevel>());
		}

		panelObjects.Clear();

		int	ugclevelscount = ugcInstalled.Count;

		int	top = 0;
		int	across = 0;
		for (int i = 0; i < ugclevelscount; i++)
		{
			GameObject	go = null;

			bool	foundExisting = false;
			for (int j = 0; j < origionalObjects.Count; j++)
			{
				if (origionalObjects[j].levelId == (ulong)ugcInstalled[i].publishedFileId)
				{
					foundExisting = true;
					go = origionalObjects[j].gameObject;

					// Removing the match lets each existing thumbnail serve one level at most; a
					// repeated id gets a new thumbnail.
					origionalObjects.Remove(origionalObjects[j]);
					break;
				}
			}

			if (foundExisting == false)
			{
				go = Instantiate(levelThumbPrefab, parent);
				// Only new thumbnails get Setup; reused ones keep whatever they were set up with.
				go.GetComponent<MenuElementUGCLevel>().Setup(ugcInstalled[i], panelFavourites == null, false);
			}

			panelObjects.Add(go);

			RectTransform	rt = go.GetComponent<RectTransform>();
			rt.localScale = Vector3.one;

			// Example: i = 4 gives across 1 and top 1, so the position is (25 + 325, -10 - 250) =
			// (350, -260).
			rt.anchoredPosition = new Vector2(xOffsetLeft + (across * xOffset), yOffsetTop + (top * yOffset));

			// Column and row only advance when another item follows, so top ends as the index of
			// the last row, not one past it.
			if (i + 1 < ugclevelscount)
			{
				across++;
				if (across >= 3)
				{
					across = 0;
					top++;
				}
			}
		}

		for (int i = 0; i < origionalObjects.Count; i++)
		{
			// RemoveAt followed by i-- keeps the loop on the element that slid into slot i.
			if (origionalObjects[i])
			{
				Destroy(origionalObjects[i].gameObject);
				origionalObjects.RemoveAt(i);
				i--;
			}
		}
		origionalObjects.Clear();


		// Adjust the size of the container so scrolling is right.
		Vector2	sizeDelta = parent.sizeDelta;
		// Height covers top + 1 rows: 7 levels leave top at 2, giving |-10 + 3 × -250| + 10 = 770;
		// with no levels it is one row, 270.
		sizeDelta.y = Mathf.Abs(yOffsetTop + ((top + 1) * yOffset)) + 10.0f;
		parent.sizeDelta = sizeDelta;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonOpenWorkshop()
	{
		GameManager.OpenURL("http://steamcommunity.com/app/337320/workshop/");
	}

	[Beebyte.Obfuscator.SkipRename]
	public void OpenModifiers()
	{
		ModifierToggle[]	modifierToggles = Object.FindObjectsOfType<ModifierToggle>();
		for (int i = 0; i < modifierToggles.Length; i++)
		{
			modifierToggles[i].SetToggleToModifierSetting();
		}

		ugcLevelsGroup.interactable		= false;
		ugcLevelsGroup.blocksRaycasts	= false;

		modifiersGroup.interactable			= true;
		modifiersGroup.blocksRaycasts		= true;
		// With ignoreParentGroups set, alpha and interactivity of parent canvas groups no longer
		// apply to the overlay.
		modifiersGroup.ignoreParentGroups	= true;
		modifiersGroup.alpha = 1.0f;

		modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOn();

		InputSystem.SelectUIObject(null);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void CloseModifiers()
	{
		ugcLevelsGroup.interactable		= true;
		ugcLevelsGroup.blocksRaycasts	= true;

		modifiersGroup.interactable = false;
		modifiersGroup.blocksRaycasts = false;
		modifiersGroup.ignoreParentGroups = false;
		modifiersGroup.alpha = 0.0f;

		modifiersGroup.GetComponent<FinalMenuTransition>().TransitionOff();

		InputSystem.SelectUIObject(modifiersButtonObject);
	}
}
