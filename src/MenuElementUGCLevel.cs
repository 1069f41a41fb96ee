/*
 * One entry in a list of user-made levels. Setup fills the title, creator, unplayed marker and the
 * subscribe, vote and favourite controls from a UGCInstalled record. Update completes what may not
 * be ready during setup: the creator name once Steam returns it, and the preview image, with the
 * first load attempt limited to one entry per frame across all entries. Play either starts the
 * level or, in select-only mode, passes it to FinalMenuUGCLevels for the level picker. The button
 * handlers forward to JALVIRIOSteamUGC and update the local vote state.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuElementUGCLevel : FinalMenuElement, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private void OnEnable()
	{
		this.canvasGroup = base.GetComponent<CanvasGroup>();
		// Entries start half transparent; Update raises this to 1 while hovered or while the play
		// button is highlighted.
		this.canvasGroup.alpha = 0.5f;
	}

	private void OnDestroy()
	{
	}

	public void Setup(JALVIRIOSteamUGC.UGCInstalled level, bool selectOnly = false, bool showSubscribeImage = false)
	{
		this.selectOnly = selectOnly;
		// A null level stores only selectOnly and leaves every other field as it was.
		if (level == null)
		{
			return;
		}
		this.levelId = level.publishedFileId.m_PublishedFileId;
		this.level = level;
		this.levelTitle.text = level.title;
		// GetUsername may return null until Steam knows the owner; hasCreatorName then stays false
		// so Update can retry.
		string username = SteamManager.GetUsername(level.ownerId);
		if (username != null)
		{
			this.levelCreator.text = MenuElementUGCLevel.levelCreatorTranslation + username;
			this.hasCreatorName = true;
		}
		else
		{
			this.levelCreator.text = "";
			this.hasCreatorName = false;
		}
		bool hasPlayed = level.hasPlayed;
		this.unplayed.SetActive(!hasPlayed);
		// Select-only entries hide the play image and the subscribe, vote and workshop controls,
		// which leaves only picking the level.
		if (selectOnly)
		{
			if (this.playButton && this.playButton.GetComponent<MenuElementUGCThumbnail>() && this.playButton.GetComponent<MenuElementUGCThumbnail>().playButton)
			{
				this.playButton.GetComponent<MenuElementUGCThumbnail>().playButton.GetComponent<Image>().enabled = false;
			}
			if (this.unsubscribe)
			{
				this.unsubscribe.SetActive(false);
			}
			if (this.subscribe)
			{
				this.subscribe.SetActive(false);
			}
			if (this.thumbsDown)
			{
				this.thumbsDown.SetActive(false);
			}
			if (this.thumbsUp)
			{
				this.thumbsUp.SetActive(false);
			}
			if (this.workshop)
			{
				this.workshop.SetActive(false);
				return;
			}
		}
		else
		{
			this.playOrSubscribe.sprite = (showSubscribeImage ? this.subscribeImage : this.playImage);
			// Subscribe and unsubscribe are swapped only when the visible one is wrong; if neither
			// is active, nothing changes.
			if (level.isSubscribed && this.subscribe.activeSelf)
			{
				this.subscribe.SetActive(false);
				this.unsubscribe.SetActive(true);
			}
			else if (!level.isSubscribed && this.unsubscribe.activeSelf)
			{
				this.subscribe.SetActive(true);
				this.unsubscribe.SetActive(false);
			}
			if (level.isFavourited)
			{
				// The highlight colour is also stored as the hover off colour, so the highlight
				// survives the pointer leaving. Entries that are not favourited keep whatever
				// colour they had.
				this.favouriteImage.color = MenuElementUGCLevel.HighlightedColour;
				this.favourite.GetComponent<SetColourIfHovered>().offColour = MenuElementUGCLevel.HighlightedColour;
			}
			// Vote buttons appear only for levels the player has played, and the existing vote is
			// highlighted the same way as the favourite.
			if (hasPlayed)
			{
				if (!this.thumbsUp.activeSelf)
				{
					this.thumbsUp.SetActive(true);
				}
				if (!this.thumbsDown.activeSelf)
				{
					this.thumbsDown.SetActive(true);
				}
				if (level.voteInfo == JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteUp)
				{
					this.thumbsUpImage.color = MenuElementUGCLevel.HighlightedColour;
					this.thumbsUp.GetComponent<SetColourIfHovered>().offColour = MenuElementUGCLevel.HighlightedColour;
					return;
				}
				if (level.voteInfo == JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteDown)
				{
					this.thumbsDownImage.color = MenuElementUGCLevel.HighlightedColour;
					this.thumbsDown.GetComponent<SetColourIfHovered>().offColour = MenuElementUGCLevel.HighlightedColour;
					return;
				}
			}
			else
			{
				if (this.thumbsUp.activeSelf)
				{
					this.thumbsUp.SetActive(false);
				}
				if (this.thumbsDown.activeSelf)
				{
					this.thumbsDown.SetActive(false);
				}
			}
		}
	}

	private void LoadPreviewImage()
	{
	}

	public override float Place(float xPosition, float yPosition, float desiredWidth, out float width)
	{
		float result = 0f;
		width = 0f;
		return result;
	}

	private void Update()
	{
		string currentLanguageCached = LocalisationManager.CurrentLanguageCached;
		// The creator prefix is shared by every entry and translated again only when the current
		// language changes.
		if (MenuElementUGCLevel.lastUsedLanguage != currentLanguageCached)
		{
			MenuElementUGCLevel.lastUsedLanguage = currentLanguageCached;
			MenuElementUGCLevel.levelCreatorTranslation = LocalisationManager.Translate(MenuElementUGCLevel.LevelCreatorPrefix);
		}
		if (this.level != null)
		{
			if (!this.hasCreatorName && SteamManager.Initialized)
			{
				string username = SteamManager.GetUsername(this.level.ownerId);
				if (username != null)
				{
					this.levelCreator.text = MenuElementUGCLevel.levelCreatorTranslation + username;
					this.hasCreatorName = true;
				}
			}
			// The first attempt is gated by the static LastPreviewImageLoadFrame, so only one
			// entry per frame starts a load. If no image is there yet, the level is asked to load
			// it (passing redownloadPreview, which is then cleared), and later frames poll
			// previewImage until it appears.
			if (!this.hasPreviewImage)
			{
				if (!this.hasTriedGettingPreview)
				{
					if (MenuElementUGCLevel.LastPreviewImageLoadFrame != Time.frameCount)
					{
						this.hasTriedGettingPreview = true;
						MenuElementUGCLevel.LastPreviewImageLoadFrame = Time.frameCount;
						this.hasPreviewImage = (this.level.previewImage != null);
						if (this.hasPreviewImage)
						{
							this.thumbnail.texture = this.level.previewImage;
						}
						else
						{
							this.level.LoadPreviewImage(this.level.redownloadPreview);
							this.level.redownloadPreview = false;
						}
					}
				}
				else if (this.level.previewImage != null)
				{
					this.hasPreviewImage = true;
					this.thumbnail.texture = this.level.previewImage;
				}
			}
		}
		// Alpha is 1 when the mouse is over the entry without controller focus, or when the play
		// button is highlighted; otherwise it is 0.5. It is written only when it changes.
		float targetAlpha = (!InputSystem.ControllerFocused && this.pointerInside) || this.playButton.IsHighlighted() ? 1f : 0.5f;
		if (targetAlpha != this.canvasGroup.alpha)
		{
			this.canvasGroup.alpha = targetAlpha;
		}
	}

	public void Play()
	{
		if (this.level != null)
		{
			if (this.selectOnly)
			{
				FinalMenuUGCLevels.NewLevelSelected = true;
				FinalMenuUGCLevels.SelectedLevel = this.level;
				return;
			}
			GameManager.PlayUGCLevel(this.level);
		}
	}

	[SkipRename]
	public void ButtonFavourite()
	{
		// Sends the opposite of the current favourite flag, so each press toggles it.
		JALVIRIOSteamUGC.FavouriteItem(this.level.publishedFileId.m_PublishedFileId, !this.level.isFavourited);
	}

	[SkipRename]
	public void ButtonRateUp()
	{
		if (this.level != null)
		{
			JALVIRIOSteamUGC.VoteOnItem(this.level.publishedFileId.m_PublishedFileId, true);
			// The vote is recorded locally at once, and HaveSubscribedLevelsChanged is set for
			// JALVIRIOSteamUGC to act on.
			this.level.voteInfo = JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteUp;
			JALVIRIOSteamUGC.HaveSubscribedLevelsChanged = true;
		}
	}

	[SkipRename]
	public void ButtonRateDown()
	{
		if (this.level != null)
		{
			JALVIRIOSteamUGC.VoteOnItem(this.level.publishedFileId.m_PublishedFileId, false);
			this.level.voteInfo = JALVIRIOSteamUGC.UGCInstalled.VoteInfo.VoteDown;
			JALVIRIOSteamUGC.HaveSubscribedLevelsChanged = true;
		}
	}

	[SkipRename]
	public void ButtonSubscribe()
	{
		JALVIRIOSteamUGC.SubscribeToItem(this.level.publishedFileId.m_PublishedFileId);
	}

	[SkipRename]
	public void ButtonUnsubscribe()
	{
		JALVIRIOSteamUGC.UnsubscribeFromItem(this.level.publishedFileId.m_PublishedFileId);
	}

	[SkipRename]
	public void ButtonWorkshop()
	{
		// Does nothing when there is no level or the workshop URL is empty.
		if (this.level != null && !string.IsNullOrEmpty(this.level.WorkshopURL))
		{
			GameManager.OpenURL(this.level.WorkshopURL);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// pointerInside only feeds the alpha choice in Update.
		this.pointerInside = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.pointerInside = false;
	}

	private const string LevelCreatorPrefix = "Created by ";

	private const float PlayImageSize = 80f;

	private const float SubscribeImageSize = 60f;

	public ulong levelId;

	public Text levelTitle;

	public Text levelCreator;

	public RawImage thumbnail;

	public GameObject unplayed;

	public Image playOrSubscribe;

	public GameObject favourite;

	public GameObject subscribe;

	public GameObject unsubscribe;

	public GameObject thumbsUp;

	public GameObject thumbsDown;

	public GameObject workshop;

	public Image favouriteImage;

	public Image thumbsUpImage;

	public Image thumbsDownImage;

	public Sprite subscribeImage;

	public Sprite playImage;

	public JALVIRIOButton playButton;

	private bool hasCreatorName;

	private bool hasPreviewImage;

	private bool pointerInside;

	private bool selectOnly;

	private static Color ButtonNormalColour = Color.white;

	private static Color ButtonHighlightColour = Color.green;

	private static Color ButtonInvalidColour = new Color(0.5f, 0.5f, 0.5f, 1f);

	public static Color HighlightedColour = new Color(0f, 1f, 0f, 1f);

	public static Color UnhighlightedColour = new Color(1f, 1f, 1f, 1f);

	/// <summary>
	/// Static, so the one-load-per-frame limit applies across all entries.
	/// </summary>
	private static int LastPreviewImageLoadFrame = 0;

	private CanvasGroup canvasGroup;

	private bool hasTriedGettingPreview;

	/// <summary>
	/// Shared translated prefix, kept up to date by whichever entry's Update first sees a language
	/// change.
	/// </summary>
	public static string levelCreatorTranslation = "Created by ";

	private static string lastUsedLanguage = "";

	private JALVIRIOSteamUGC.UGCInstalled level;
}
