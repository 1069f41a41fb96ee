/*
 * Drives the on-screen text for Beneath levels: an area title, a timed chain of info lines shown
 * on entry, and a shared challenge panel that other code fills through static calls. Awake
 * publishes the single live instance in a static field, and every static entry point goes through
 * it, so those calls need a scene instance that has woken and not yet been destroyed. Start runs
 * as a coroutine. It waits for ModuleLevelGenerator to begin fading into the level, then reveals
 * messages in a fixed order and moves the find-exit prompt's animation window so the prompt lands
 * after them. Challenge, apostate and pursuer-captured messages all reuse the challengeInfo label
 * and its CanvasGroup, and each fades it with a squared alpha.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BeneathAreaUI : MonoBehaviour
{
	/// <summary>
	/// Registers this object as the target of the static methods and caches the CanvasGroup they
	/// fade, so challengeInfo must carry one.
	/// </summary>
	private void Awake()
	{
		BeneathAreaUI.Instance = this;
		this.challengeInfoCanvasGroup = this.challengeInfo.GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Clears the static reference so it never points at a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		BeneathAreaUI.Instance = null;
	}

	/// <summary>
	/// Outside Beneath only the initial visibility toggles run, since every later step sits under
	/// IsBeneath.
	/// </summary>
	private IEnumerator Start()
	{
		if (GameManager.IsBeneath)
		{
			this.loadingIndicator.SetActive(true);
		}
		ObjectUtils.SetGameobjectsActive(this.uiObjects, GameManager.IsBeneath);
		this.areaInfo2.gameObject.SetActive(false);
		// The find-exit prompt stays active only on level 0 of area 0, so the later shifts of its
		// timing matter only there.
		if (Beneath.CurrentArea != 0 || Beneath.CurrentLevel != 0)
		{
			this.findExit.gameObject.SetActive(false);
		}
		// Set when a shortcut message has been written into areaInfo, so that label stays visible
		// later even if the level has nothing else to report.
		bool forceAreaInfo = false;
		if (GameManager.IsBeneath)
		{
			// During a transition the title is hidden, and the only candidate message is shortcut
			// progress, shown only when the level was not entered through a portal.
			if (Beneath.InTransition)
			{
				this.areaText.gameObject.SetActive(false);
				while (!ModuleLevelGenerator.StartedFadingIntoLevel)
				{
					yield return null;
				}
				if (!Beneath.EnteredFromPortal)
				{
					if (Beneath.CurrentArea == 1)
					{
						// Counts toward a target of 5 in area 1. A count of 3 gives the progress
						// string with 3 and 5 filled in, and only that formatted string is passed
						// to Translate. A count of exactly 5 gives the completion text, and counts
						// above 5 give nothing.
						int value = Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedCRY).GetInt();
						if (value < 5)
						{
							// Sets the start sound on every UIAnimation of the label, so the
							// construction and completion texts each play their own sound.
							UIAnimation[] components = this.areaInfo.GetComponents<UIAnimation>();
							for (int i = 0; i < components.Length; i++)
							{
								components[i].startSound = "TextShortcutConstruction";
							}
							Text infoLabel = this.areaInfo;
							string format = BeneathAreaUI.infoShortcutProgress;
							string arg = value.ToString();
							int shortcutTarget = 5;
							infoLabel.text = LocalisationManager.Translate(string.Format(format, arg, shortcutTarget.ToString()));
							forceAreaInfo = true;
						}
						else if (value == 5)
						{
							UIAnimation[] components = this.areaInfo.GetComponents<UIAnimation>();
							for (int i = 0; i < components.Length; i++)
							{
								components[i].startSound = "TextShortcutComplete";
							}
							this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoShortcut);
							forceAreaInfo = true;
						}
					}
					else if (Beneath.CurrentArea == 2)
					{
						// Same scheme as area 1, with a target of 8.
						int value2 = Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedRUI).GetInt();
						if (value2 < 8)
						{
							UIAnimation[] components = this.areaInfo.GetComponents<UIAnimation>();
							for (int i = 0; i < components.Length; i++)
							{
								components[i].startSound = "TextShortcutConstruction";
							}
							Text infoLabel = this.areaInfo;
							string format2 = BeneathAreaUI.infoShortcutProgress;
							string arg2 = value2.ToString();
							int shortcutTarget = 8;
							infoLabel.text = LocalisationManager.Translate(string.Format(format2, arg2, shortcutTarget.ToString()));
							forceAreaInfo = true;
						}
						else if (value2 == 8)
						{
							UIAnimation[] components = this.areaInfo.GetComponents<UIAnimation>();
							for (int i = 0; i < components.Length; i++)
							{
								components[i].startSound = "TextShortcutComplete";
							}
							this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoShortcut);
							forceAreaInfo = true;
						}
					}
				}
			}
			else if (Beneath.CurrentArea != 4)
			{
				// Outside a transition the title comes from the current area and level, and areas
				// 4 and 5 follow their own rules.
				if (Beneath.CurrentArea != 5)
				{
					this.areaText.text = Beneath.LevelName(Beneath.CurrentArea, Beneath.CurrentLevel);
				}
				else if (Beneath.CurrentLevel == 0)
				{
					this.areaText.text = Beneath.LevelName(Beneath.CurrentArea);
				}
				else
				{
					this.areaText.text = "";
				}
			}
			else if (Beneath.CurrentTricksterRoom < 0)
			{
				this.areaText.text = Beneath.AreaNames[Beneath.CurrentArea];
			}
			else if (Beneath.CurrentTricksterRoom < 4)
			{
				this.areaText.text = Beneath.LevelName(Beneath.CurrentArea);
				if (Beneath.CurrentTricksterRoom == 0)
				{
					Text areaLabel = this.areaText;
					areaLabel.text = areaLabel.text + "\n" + LocalisationManager.Translate("BIKER BAR");
				}
				else if (Beneath.CurrentTricksterRoom == 1)
				{
					Text areaLabel = this.areaText;
					areaLabel.text = areaLabel.text + "\n" + LocalisationManager.Translate("DISCO");
				}
				else if (Beneath.CurrentTricksterRoom == 2)
				{
					Text areaLabel = this.areaText;
					areaLabel.text = areaLabel.text + "\n" + LocalisationManager.Translate("PRISON");
				}
				else if (Beneath.CurrentTricksterRoom == 3)
				{
					Text areaLabel = this.areaText;
					areaLabel.text = areaLabel.text + "\n" + LocalisationManager.Translate("PIRATE COVE");
				}
			}
			else
			{
				this.areaText.text = "";
			}
			// In the transition branch this condition already holds, so the loop ends at once;
			// otherwise it holds the messages until the fade begins.
			while (!ModuleLevelGenerator.StartedFadingIntoLevel)
			{
				yield return null;
			}
			yield return new WaitForSeconds(3f);
			bool showedAreaInfo = true;
			// Area 4 has its own pursuer text in ShowPursuerText, so the watch message at the end
			// is skipped there.
			bool pursuerMessage = Beneath.LevelHasPursuer && Beneath.CurrentArea != 4;
			// Picks one message by priority: captured beats shard lord, and each takes the
			// challenge variant when a challenge is present. Any of these replaces a shortcut
			// message set above.
			if (Beneath.LevelHasCaptured && Beneath.LevelHasChallenge)
			{
				this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoCapturedAndChallenge);
			}
			else if (Beneath.LevelHasCaptured)
			{
				this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoCaptured);
			}
			else if (Beneath.LevelHasShardLord && Beneath.LevelHasChallenge)
			{
				this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoShardLordAndChallenge);
			}
			else if (Beneath.LevelHasShardLord)
			{
				this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoShardLord);
			}
			else if (Beneath.LevelHasChallenge)
			{
				this.areaInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoChallenge);
			}
			else if (!forceAreaInfo)
			{
				showedAreaInfo = false;
				this.areaInfo.gameObject.SetActive(false);
				UIAnimation[] components = this.findExit.GetComponents<UIAnimation>();
				for (int i = 0; i < components.Length; i++)
				{
					components[i].startTime -= 10f;
					components[i].endTime -= 10f;
				}
			}
			bool bloodyMassMessage = false;
			// Repeats the condition tested after the wait below, so the find-exit prompt is pushed
			// back before that message is actually shown.
			if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0 && Beneath.progression.GetValue(Beneath.SavedValues.AssholeKilled).GetBool() && Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() < 4)
			{
				bloodyMassMessage = true;
			}
			bool altarMessage = Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0 && !Beneath.progression.GetValue(Beneath.SavedValues.CRYArtifactHasBeenSeen).GetBool();
			// Each pending extra message delays the find-exit prompt by 11 seconds, and the delays
			// add up. With all three and no area info, its window moves by 33 minus 10, or 23
			// seconds.
			UIAnimation[] components2 = this.findExit.GetComponents<UIAnimation>();
			for (int i = 0; i < components2.Length; i++)
			{
				if (pursuerMessage)
				{
					components2[i].startTime += 11f;
					components2[i].endTime += 11f;
				}
				if (bloodyMassMessage)
				{
					components2[i].startTime += 11f;
					components2[i].endTime += 11f;
				}
				if (altarMessage)
				{
					components2[i].startTime += 11f;
					components2[i].endTime += 11f;
				}
			}
			bool showedInfo2 = false;
			// Wait before the second message: 14 seconds after shown area info, 5 without. It
			// counts down by scaled deltaTime each frame.
			float delay = showedAreaInfo ? 14f : 5f;
			while (delay > 0f)
			{
				delay -= Time.deltaTime;
				yield return null;
			}
			if (Beneath.CurrentArea == 0 && Beneath.CurrentLevel == 0)
			{
				// The saved mass progress advances by one per visit and stops at 4. A value of 0
				// shows the first text, 1 and 2 both show the grown text, and 3 shows the birth
				// text. The new value is saved at once.
				if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeKilled).GetBool() && Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() < 4)
				{
					if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() == 3)
					{
						this.areaInfo2.text = LocalisationManager.Translate(BeneathAreaUI.infoBloodyMass3);
						this.areaInfo2.gameObject.SetActive(true);
						Beneath.SetSavedValue(Beneath.SavedValues.AssholeMassProgress, 4, null);
					}
					else if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() == 2)
					{
						this.areaInfo2.text = LocalisationManager.Translate(BeneathAreaUI.infoBloodyMass2);
						this.areaInfo2.gameObject.SetActive(true);
						Beneath.SetSavedValue(Beneath.SavedValues.AssholeMassProgress, 3, null);
					}
					else if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() == 1)
					{
						this.areaInfo2.text = LocalisationManager.Translate(BeneathAreaUI.infoBloodyMass2);
						this.areaInfo2.gameObject.SetActive(true);
						Beneath.SetSavedValue(Beneath.SavedValues.AssholeMassProgress, 2, null);
					}
					else if (Beneath.progression.GetValue(Beneath.SavedValues.AssholeMassProgress).GetInt() == 0)
					{
						this.areaInfo2.text = LocalisationManager.Translate(BeneathAreaUI.infoBloodyMass1);
						this.areaInfo2.gameObject.SetActive(true);
						Beneath.SetSavedValue(Beneath.SavedValues.AssholeMassProgress, 1, null);
					}
					showedInfo2 = true;
					this.areaInfo2.gameObject.SetActive(true);
					delay = 12f;
					while (delay > 0f)
					{
						delay -= Time.deltaTime;
						yield return null;
					}
				}
				// Marks the artifact as seen before showing the text, so the altar message appears
				// on one visit only.
				if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0 && !Beneath.progression.GetValue(Beneath.SavedValues.CRYArtifactHasBeenSeen).GetBool())
				{
					Beneath.SetSavedValue(Beneath.SavedValues.CRYArtifactHasBeenSeen, true, null);
					this.areaInfo2.text = LocalisationManager.Translate(BeneathAreaUI.infoAltar);
					this.areaInfo2.gameObject.SetActive(true);
					// If a mass message already played on this label, its first two animations are
					// restarted with the altar sound, so areaInfo2 needs at least two UIAnimation
					// components.
					if (showedInfo2)
					{
						UIAnimation[] components3 = this.areaInfo2.GetComponents<UIAnimation>();
						components3[0].startSound = "TextAltar";
						components3[1].startSound = "TextAltar";
						components3[0].ResetAndRun();
						components3[1].ResetAndRun();
					}
					showedInfo2 = true;
					// The extra 12-second hold happens only when a pursuer line follows.
					if (pursuerMessage)
					{
						delay = 12f;
						while (delay > 0f)
						{
							delay -= Time.deltaTime;
							yield return null;
						}
					}
				}
			}
			if (pursuerMessage)
			{
				this.areaInfo3.text = LocalisationManager.Translate(BeneathAreaUI.infoPursuerWatch);
				this.areaInfo3.gameObject.SetActive(true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Opens the shared panel at full opacity, with a translated CHALLENGE heading above the
	/// translated text.
	/// </summary>
	public static void ShowChallengeText(string text)
	{
		BeneathAreaUI.Instance.challengeInfo.text = LocalisationManager.Translate("CHALLENGE") + "\n" + LocalisationManager.Translate(text);
		BeneathAreaUI.ChallengeInfoAlpha = 1f;
		BeneathAreaUI.Instance.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
		BeneathAreaUI.Instance.challengeInfo.gameObject.SetActive(true);
	}

	/// <summary>
	/// Replaces the text without resetting alpha or activating the label, so it expects a panel
	/// already opened by ShowChallengeText, then hides it after 5 seconds.
	/// </summary>
	public static void ChallengeCompleteText(bool won)
	{
		BeneathAreaUI.Instance.challengeInfo.text = (won ? LocalisationManager.Translate("CHALLENGE WON") : LocalisationManager.Translate("CHALLENGE LOST"));
		BeneathAreaUI.Instance.StartCoroutine(BeneathAreaUI.Instance.HideChallengeText(5f));
	}

	/// <summary>
	/// Waits delay seconds, then fades over about one second. The linear value is squared, so
	/// halfway through the panel sits at 0.25 opacity; the label is deactivated at the end.
	/// </summary>
	public IEnumerator HideChallengeText(float delay)
	{
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		float alpha = 1f;
		while (alpha > 0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime);
			BeneathAreaUI.ChallengeInfoAlpha = alpha * alpha;
			BeneathAreaUI.Instance.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
			yield return null;
		}
		this.challengeInfo.gameObject.SetActive(false);
		yield break;
	}

	public static void ShowApostateRescuedText()
	{
		BeneathAreaUI.Instance.StartCoroutine(BeneathAreaUI.Instance.ApostateFreedTextRoutine());
	}

	/// <summary>
	/// Two-stage message on the challenge panel: 7.5 seconds of the freed text, a half-second fade
	/// out, then a switch to the enraged text with its own sound. That is followed by a half-second
	/// fade in, a 7-second hold and a final half-second fade out, about 16 seconds in all.
	/// </summary>
	public IEnumerator ApostateFreedTextRoutine()
	{
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TextApostateFreed"), CameraManager.GetCameraPosition(), null, false, null, null, false, false, null);
		this.challengeInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoApostateFreed);
		this.challengeInfo.gameObject.SetActive(true);
		BeneathAreaUI.ChallengeInfoAlpha = 1f;
		this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
		float delay = 7.5f;
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		float alpha = 1f;
		while (alpha > 0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime * 2f);
			BeneathAreaUI.ChallengeInfoAlpha = alpha * alpha;
			this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
			yield return null;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TextShardLordsEnraged"), CameraManager.GetCameraPosition(), null, false, null, null, false, false, null);
		// The text is swapped only after alpha has reached zero, so the change is never seen.
		this.challengeInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoApostateFreed2);
		alpha = 0f;
		while (alpha < 1f)
		{
			alpha = Mathf.Clamp01(alpha + Time.deltaTime * 2f);
			BeneathAreaUI.ChallengeInfoAlpha = alpha * alpha;
			this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
			yield return null;
		}
		delay = 7f;
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		alpha = 1f;
		while (alpha > 0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime * 2f);
			BeneathAreaUI.ChallengeInfoAlpha = alpha * alpha;
			this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
			yield return null;
		}
		this.challengeInfo.gameObject.SetActive(false);
		yield break;
	}

	public static void ShowPursuerCapturedText()
	{
		BeneathAreaUI.Instance.StartCoroutine(BeneathAreaUI.Instance.PursuerCapturedTextRoutine());
	}

	/// <summary>
	/// Same pattern as the first stage of the apostate routine: 7.5 seconds visible, a half-second
	/// squared fade, then hidden.
	/// </summary>
	public IEnumerator PursuerCapturedTextRoutine()
	{
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TextPursuerCaptured"), CameraManager.GetCameraPosition(), null, false, null, null, false, false, null);
		this.challengeInfo.text = LocalisationManager.Translate(BeneathAreaUI.infoPursuerCaptured);
		this.challengeInfo.gameObject.SetActive(true);
		BeneathAreaUI.ChallengeInfoAlpha = 1f;
		this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
		float delay = 7.5f;
		while (delay > 0f)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		float alpha = 1f;
		while (alpha > 0f)
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime * 2f);
			BeneathAreaUI.ChallengeInfoAlpha = alpha * alpha;
			this.challengeInfoCanvasGroup.alpha = BeneathAreaUI.ChallengeInfoAlpha;
			yield return null;
		}
		this.challengeInfo.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Plays the arrival sound, then fills the pursuer labels. The {0} placeholder in each
	/// translated term becomes the translated word wrapped in a red rich-text color tag.
	/// </summary>
	public static void ShowPursuerText()
	{
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TextPursuerArrived"), CameraManager.GetCameraPosition(), null, false, null, null, false, false, null);
		// Area 4 uses one label with its own term and returns before the two standard labels are
		// touched.
		if (Beneath.CurrentArea == 4)
		{
			BeneathAreaUI.Instance.tricksterPursuerInfo.text = LocalisationManager.Translate("PursuerArriveTrickster").Replace("{0}", "<color=red>" + LocalisationManager.Translate("Pursuer") + "</color>");
			BeneathAreaUI.Instance.tricksterPursuerInfo.gameObject.SetActive(true);
			return;
		}
		BeneathAreaUI.Instance.pursuerInfo.text = LocalisationManager.Translate("PursuerArrive1").Replace("{0}", "<color=red>" + LocalisationManager.Translate("Pursuer") + "</color>");
		BeneathAreaUI.Instance.pursuerInfo2.text = LocalisationManager.Translate("PursuerArrive2");
		BeneathAreaUI.Instance.pursuerInfo.gameObject.SetActive(true);
		BeneathAreaUI.Instance.pursuerInfo2.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shown or hidden together according to GameManager.IsBeneath at the start of each scene.
	/// </summary>
	public GameObject[] uiObjects;

	public Text areaText;

	public Text areaInfo;

	public Text challengeInfo;

	private CanvasGroup challengeInfoCanvasGroup;

	public Text pursuerInfo;

	public Text pursuerInfo2;

	public Text tricksterPursuerInfo;

	public Text shardAcquiredInfo;

	public Text areaInfo2;

	public Text areaInfo3;

	public Text findExit;

	public GameObject loadingIndicator;

	/// <summary>
	/// Last alpha applied to the challenge panel, written by every routine that fades it.
	/// </summary>
	private static float ChallengeInfoAlpha = 1f;

	private const string infoCaptured = "Something here needs help...";

	private const string infoShardLord = "A great power reigns here";

	private const string infoChallenge = "A challenge awaits";

	private const string infoShardLordAndChallenge = "A great power reigns here and a challenge awaits";

	private const string infoCapturedAndChallenge = "Something here needs help... and a challenge awaits";

	private const string infoBloodyMass1 = "A bloody mass has begun to form";

	private const string infoBloodyMass2 = "The bloody mass has grown";

	private const string infoBloodyMass3 = "Something has been born from the bloody mass";

	private const string infoAltar = "A strange altar has emerged";

	private const string infoPursuerWatch = "A Pursuer watches over this area";

	private const string infoApostateFreed = "The Apostate has been freed and teleported above";

	private const string infoApostateFreed2 = "The Shard Lords are enraged";

	private const string infoPursuerCaptured = "A Pursuer has been teleported to the Facility above";

	private const string infoPursuer = "The {0} has arrived";

	private const string infoPursuerTrickster = "The {0} has arrived?";

	private const string infoPursuer2 = "Time to leave...";

	/// <summary>
	/// Filled with the current count and the area's target before being translated.
	/// </summary>
	private const string infoShortcutProgress = "A shortcut is being constructed... {0}/{1}";

	private const string infoShortcut = "A shortcut has been created";

	private static BeneathAreaUI Instance;

	private const string SoundTextBeneathAreaInfo = "TextBeneathAreaInfo";

	private const string SoundTextBloodyMass = "TextBloodyMass";

	private const string SoundTextAltar = "TextAltar";

	private const string SoundTextPursuerArea = "TextPursuerArea";

	private const string SoundTextFindTheExit = "TextFindTheExit";

	private const string SoundTextApostateFreed = "TextApostateFreed";

	private const string SoundTextShardLordsEnraged = "TextShardLordsEnraged";

	private const string SoundTextPursuerCaptured = "TextPursuerCaptured";

	private const string SoundTextShortcutConstruction = "TextShortcutConstruction";

	private const string SoundTextShortcutComplete = "TextShortcutComplete";

	private const string SoundTextPursuerArrived = "TextPursuerArrived";

	private const string PursuerTerm = "Pursuer";

	private const string TricksterPursuerTerm = "PursuerArriveTrickster";

	private const string PursuerTerm1 = "PursuerArrive1";

	private const string PursuerTerm2 = "PursuerArrive2";
}
