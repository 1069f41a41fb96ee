/*
 * Shows the death screen in the Beneath modes. Once GameManager.AllDead turns true, LateUpdate
 * ends the run state, saves, and calls Display. Display picks one of two class scrollers, labels
 * it from unlocked upgrades, reveals the panel and starts DisplayRoutine. DisplayRoutine chooses a
 * random translated death line from the player's death method and last attacker, fills the energy
 * and shard summaries, starts KillFeed, and fades the parts in on staggered timers. KillFeed lays
 * out one icon per entry in Beneath.KillList and then the killer's icon. The button handlers end
 * the run, stop the game-over sound snapshot and load the next scene.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BeneathDeathUI : MonoBehaviour
{
	public TextMeshProUGUI header;
	public Text killedBy;
	public Text energyLost;
	public Text shardsGained;
	public CanvasGroup buttons;
	/// <summary>
	/// Hidden template that each kill-feed icon is cloned from. Clones go under the same parent, so
	/// the layout in KillFeed is relative to that parent.
	/// </summary>
	public Image killFeedImageTemplate;
	/// <summary>
	/// Template for the single larger icon that shows what killed the player. It is used for
	/// enemies, the Pursuer and the ceiling turret.
	/// </summary>
	public Image killerFeedImageTemplate;
	private const float desiredKillFeedOffset = 10f;
	/// <summary>
	/// Width cap for the kill feed in the parent's local units. Above it, KillFeed stops placing
	/// icons edge to edge and overlaps them at a fixed step instead.
	/// </summary>
	private const float maxKillFeedSize = 1300f;
	/// <summary>
	/// Searched by sprite name in KillFeed. Element 0 is the fallback when no name matches, so the
	/// array must not be empty whenever the player died to an enemy or the kill list has entries.
	/// </summary>
	public Sprite[] enemySprites;
	/// <summary>
	/// Optional per-name height scaling for kill-feed icons. A name that is not listed keeps a
	/// multiplier of 1, which gives a 100-unit tall icon.
	/// </summary>
	public SpriteSize[] enemySpriteSizes;
	public Sprite pursuerSprite;
	public Sprite ceilingTurretSprite;

	/// <summary>
	/// Five-entry class scroller. Display shows it only once Boss1 has been beaten at least once.
	/// </summary>
	public FinalMenuScrollerButton scrollerButton;
	/// <summary>
	/// Four-entry class scroller without the third class pair. Display shows it until Boss1 has
	/// been beaten, and only one of the two scrollers is active at a time.
	/// </summary>
	public FinalMenuScrollerButton scrollerButtonNoCorrupted;

	public GameObject restartRunButton;
	public GameObject returnToFacilityButton;

	/// <summary>
	/// Working copies of the text colours. Only their alpha is changed each frame before they are
	/// written back to the Text components.
	/// </summary>
	private Color headerColour;
	private Color killedByColour;
	private CanvasGroup energyCanvasGroup;
	private CanvasGroup shardsCanvasGroup;
	private CanvasGroup thisCanvasGroup;

	/// <summary>
	/// Objects the controller may keep selected while the screen is showing. Element 2 is the
	/// fallback selection in LateUpdate, so the array needs at least three entries.
	/// </summary>
	public GameObject[] allowedSelectedUIObjects;

    /// <summary>
    /// Set once the death routine has started. It stops LateUpdate from calling Display again on
    /// later frames.
    /// </summary>
    private bool showing;

    /// <summary>
    /// True once a handler has already stopped the game-over snapshot, so that OnDestroy does not
    /// stop it a second time.
    /// </summary>
    private bool stoppedSnapshot;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. Display is static and goes through this field, so it
	/// can only work while this component exists.
	/// </summary>
	public static BeneathDeathUI Instance;

	/// <summary>
	/// Each death-line array is sampled with Random.Range(0, Length), whose int upper bound is
	/// exclusive. A three-entry array therefore yields index 0, 1 or 2 with equal chance. Every
	/// array must keep at least one entry, because an empty one would make Random.Range return 0
	/// and the indexing throw.
	/// </summary>
	public static string[] GenericKill = new string[]
	{
		"You fell to the horrors beneath"
	};

	public static string[] PursuerKill = new string[]
	{
		"You were found and destroyed by a Pursuer",
		"You can't fight a Pursuer and win",
		"You tried to outrun a Pursuer and failed"
	};

	public static string[] IronMaidenKill = new string[]
	{
		"You went as far as you could... for now"
	};

	public static string[] TricksterWaterKill = new string[]
	{
		"Even in virtual reality you can't swim"
	};

	public static string[] BloodLavaKill = new string[]
	{
		"You burned up in the blood lava"
	};

	public static string[] SacrificialChestKill = new string[]
	{
		"That was not a good trade",
		"You should learn to haggle better",
		"Well that's embarrassing"
	};

	public static string[] HubKill = new string[]
	{
		"Wow, you didn't even make it beneath",
		"Maybe you can use this heart to your advantage"
	};

	/// <summary>
	/// Used only in the hub when the death method is CeilingTurretOtherPlayer and the language is
	/// English. Other languages fall back to HubKill.
	/// </summary>
	public static string[] HeartOtherPlayerKill = new string[]
	{
		"Your friend got themselves shot..."
	};

	public static string[] ISLFallKill = new string[]
	{
		"You were killed by gravity"
	};

	public static string[] TRIFallKill = new string[]
	{
		"Woah",
		"Virtual gravity kills the same as real gravity"
	};

	public static string[] EnemyFloatingHeadKill = new string[]
	{
		"You failed to avoid a giant screaming Floating Head",
		"The Floating Head... headbutted you to death"
	};

	public static string[] EnemyZombieKill = new string[]
	{
		"You were beaten to death by a slow, weak, unarmed, undead Zombie"
	};

	public static string[] EnemyZombieFastKill = new string[]
	{
		"You were beaten to death by a slow, weak, unarmed, undead Zombie"
	};

	public static string[] EnemyAcolyteKill = new string[]
	{
		"You were slain by a traitor to your species"
	};

	public static string[] EnemyTentacleZombieKill = new string[]
	{
		"You fell to the grotesque arm of the Tentacle Mutant"
	};

	public static string[] EnemyCrystalCrabKill = new string[]
	{
		"The Crystal Crab blasted a giant hole through you"
	};

	public static string[] EnemyChargerKill = new string[]
	{
		"You were fatally rammed by a Charger"
	};

	public static string[] EnemyGiantMageKill = new string[]
	{
		"You were destroyed by a Giant Mage",
		"Giant Mages are not to be underestimated"
	};

	public static string[] EnemyMinionKill = new string[]
	{
		"A frail Minion blasted you with a staff beam"
	};

	public static string[] EnemyCrystalEntityKill = new string[]
	{
		"A Crystal Entity ended you with its summoned energy"
	};

	public static string[] EnemyStatueKill = new string[]
	{
		"Giant Statues made of rock hit hard"
	};

	public static string[] EnemyBoreWormKill = new string[]
	{
		"Bore Worms move fast underground and hit hard above it"
	};

	public static string[] EnemyInterceptorKill = new string[]
	{
		"An Interceptor put an end to your trespassing"
	};

	public static string[] EnemyTeleporterKill = new string[]
	{
		"You were put down by a Teleporter"
	};

	public static string[] EnemyLeaperKill = new string[]
	{
		"There's nothing worse than being killed by a Leaper"
	};

	public static string[] EnemyHydraKill = new string[]
	{
		"A three-headed Hydra put an end to your journey Beneath"
	};

	public static string[] EnemyAberrationKill = new string[]
	{
		"The Aberration defended its dimension"
	};

	public static string[] EnemyNecromancerKill = new string[]
	{
		"The ancient Necromancer proved too powerful for you"
	};

	public static string[] EnemyTricksterKill = new string[]
	{
		"It seems the Trickster has imagined himself to be unbeatable"
	};

	public static string[] EnemyTheEndKill = new string[]
	{
		"That was The End for you"
	};

	public static string[] EnemyPursuerKill = new string[]
	{
		"Pursuers are weird in here"
	};

	public static string[] EnemyGoldenGlovesKill = new string[]
	{
		"And to think you paid for this Golden Gloves guy"
	};

	public static string[] EnemyShardLordCrystalCrabKill = new string[]
	{
		"The Crawler would not surrender its power to you"
	};

	public static string[] EnemyShardLordTeleporterKill = new string[]
	{
		"The Deceiver was too much for you to handle"
	};

	public static string[] EnemyShardLordMinionKill = new string[]
	{
		"You fell to the searing flame of The Pyro"
	};

	public static string[] EnemyShardLordGiantMageKill = new string[]
	{
		"The Beast doesn't need magic to crush its enemies"
	};

	public static string[] EnemyShardLordHumanKill = new string[]
	{
		"The Shard made The Centurion too strong for you"
	};

	public static string[] EnemyShardLordStatueKill = new string[]
	{
		"The Golem. Bigger, stronger, harder. Too much for you this time"
	};

	/// <summary>
	/// Fade times are on DisplayRoutine's clock t, which advances at half of real time. With the
	/// -1.8 shift, the header fades over t 1.2 to 2.0, which is 2.4 to 4.0 real seconds. The
	/// buttons finish at t 4.2, which is 8.4 real seconds.
	/// </summary>
	private const float globalOffset = -1.8f;

	private const float headerFadeStart = globalOffset + 3f;

	private const float headerFadeEnd = globalOffset + 3.8f;

	private const float killedByFadeStart = globalOffset + 3.6f;

	private const float killedByFadeEnd = globalOffset + 4.2f;

	private const float energyFadeStart = globalOffset + 4.2f;

	private const float energyFadeEnd = globalOffset + 5f;

	private const float shardsFadeStart = globalOffset + 4.8f;

	private const float shardsFadeEnd = globalOffset + 5.6f;

	private const float buttonsFadeStart = globalOffset + 5.2f;

	private const float buttonsFadeEnd = globalOffset + 6f;

	/// <summary>
	/// Starts the panel fully transparent and ignoring clicks, so it stays invisible until Display
	/// turns it on.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		thisCanvasGroup = base.GetComponent<CanvasGroup>();
		thisCanvasGroup.alpha = 0f;
		thisCanvasGroup.interactable = false;
		thisCanvasGroup.blocksRaycasts = false;
		// The energy and shard Text objects must each carry a CanvasGroup, because their fades are
		// driven through group alpha rather than text colour.
		energyCanvasGroup = energyLost.GetComponent<CanvasGroup>();
		shardsCanvasGroup = shardsGained.GetComponent<CanvasGroup>();
		// Clients that are not the host cannot restart the run or return to the facility. Those
		// buttons are hidden here, and the matching handlers also return early.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			restartRunButton.SetActive(false);
			returnToFacilityButton.SetActive(false);
		}
	}

	private void OnDestroy()
	{
        // IMPORTANT: This stop has to be here instead of at the end of the fadeout to properly execute with the VR fade
        if (!stoppedSnapshot) JALVIRIOSoundManager.StopGameOverSnapshot();
		Instance = null;
	}

	private void Start()
	{
		// Outside Beneath and its hub this screen has no role, so the object removes itself before
		// LateUpdate can ever trigger it.
		if (!GameManager.IsBeneath && !GameManager.IsBeneathHub)
		{
			Destroy(gameObject);
		}
		else
		{
			header.text = LocalisationManager.Translate("YOU HAVE DIED");
			// The colours are copied with alpha 0 here, but the Text components keep their visible
			// colour until DisplayRoutine's first frame writes these copies back. The panel's own
			// CanvasGroup is already at 0, so nothing shows in between.
			headerColour = header.color;
			headerColour.a = 0f;
			killedByColour = killedBy.color;
			killedByColour.a = 0f;
			energyCanvasGroup.alpha = 0f;
			shardsCanvasGroup.alpha = 0f;
			buttons.alpha = 0f;
		}
	}

	private void LateUpdate()
	{
		// This runs on the first frame after everyone is dead. It marks the run as no longer alive
		// and saves before showing the screen, so the death is recorded even if the game is closed
		// during the fade.
		if (!showing && GameManager.AllDead)
		{
			Debug.Log("Displaying death routine");
			Beneath.AliveInRun = false;
			Beneath.SaveIfChanged(false);
			showing = true;
			Display();
			// Asks the screen fader to move towards fully faded at speed 0.3 while the death panel
			// appears.
			FadeScreen.CrossFadeTarget = 1f;
			FadeScreen.CrossFadeSpeed = 0.3f;
            StatsManager.UnlockAchievement("Inevitable");
		}
		else if (showing && InputSystem.ControllerFocused)
		{
			GameObject selectedObject = InputSystem.SelectedUIObject();
			int allowedCount = allowedSelectedUIObjects.Length;
			bool isAllowed = false;
			for (int i = 0; i < allowedCount; i++)
			{
				if (allowedSelectedUIObjects[i] == selectedObject)
				{
					isAllowed = true;
					break;
				}
			}
			if (!isAllowed)
			{
				// When focus leaves the allowed objects, this selects whichever scroller is shown,
				// or the fallback object when neither is.
				if (scrollerButtonNoCorrupted.gameObject.activeSelf)
				{
					InputSystem.SelectUIObject(scrollerButtonNoCorrupted.gameObject);
				}
				else if (scrollerButton.gameObject.activeSelf)
				{
					InputSystem.SelectUIObject(scrollerButton.gameObject);
				}
				else
				{
					InputSystem.SelectUIObject(allowedSelectedUIObjects[2]);
				}
			}
		}
		// Non-host clients mirror the scroller choice into Beneath.CurrentClass whenever the
		// visible scroller's index changes. scrollerIndex starts at -1, so the first frame after
		// showing always applies the current index.
		if (showing && NetworkManager.IsMultiplayerAndNotHost && (scrollerButtonNoCorrupted.gameObject.activeSelf ? scrollerButtonNoCorrupted.Index : scrollerButton.Index) != scrollerIndex)
		{
			scrollerIndex = scrollerButtonNoCorrupted.gameObject.activeSelf ? scrollerButtonNoCorrupted.Index : scrollerButton.Index;
			// Same mapping as BeginNewRun. With the five-entry scroller the class is Index + 1.
			if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0)
			{
				Beneath.CurrentClass = (PTTRPlayer.PlayerClass)(scrollerButton.Index + 1);
				// Returning here also skips the rest of LateUpdate for this frame, which is
				// harmless because this is its last step.
				return;
			}
			// With the four-entry scroller, class value 3 is skipped. Index 0 gives 1, index 1
			// gives 2, index 2 gives 3 and then 4, and index 3 gives 4 and then 5. This matches
			// the five-entry list with its third pair left out.
			int classValue = scrollerButtonNoCorrupted.Index + 1;
			if (classValue > 2)
			{
				classValue++;
			}
			Beneath.CurrentClass = (PTTRPlayer.PlayerClass)classValue;
		}
	}

	/// <summary>
	/// Static entry point that reads and drives Instance. It must run after Awake and only once per
	/// death, because each call starts another DisplayRoutine.
	/// </summary>
	public static void Display()
	{
		// Beating Boss1 at least once unlocks the third class pair, so the five-entry scroller is
		// used. Otherwise the four-entry one is used.
		if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0)
		{
			Instance.scrollerButtonNoCorrupted.gameObject.SetActive(false);
			Instance.scrollerButton.gameObject.SetActive(true);
			InputSystem.SelectUIObject(Instance.scrollerButton.gameObject);
			// Each slot shows the upgraded class name once its upgrade is unlocked and the base
			// name otherwise. Both names in a pair share one scroller slot.
			Instance.scrollerButton.Labels = new string[]
			{
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassMauler) ? "Mauler" : "Brawler",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassSorceror) ? "Sorcerer" : "Warlock",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassNecromancer) ? "Necromancer" : "Corrupted",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassWraith) ? "Wraith" : "Spectre",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassGuardian) ? "Guardian" : "Vanguard"
			};
			// Both classes of a pair map to the same slot. A class that is not listed here leaves
			// the scroller at slot 0.
			int index = 0;
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Brawler)
			{
				index = 0;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Mauler)
			{
				index = 0;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Warlock)
			{
				index = 1;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Sorcerer)
			{
				index = 1;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Corrupted)
			{
				index = 2;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Necromancer)
			{
				index = 2;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Spectre)
			{
				index = 3;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Wraith)
			{
				index = 3;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Vanguard)
			{
				index = 4;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Guardian)
			{
				index = 4;
			}
			Instance.scrollerButton.Index = index;
		}
		else
		{
			Instance.scrollerButton.gameObject.SetActive(false);
			Instance.scrollerButtonNoCorrupted.gameObject.SetActive(true);
			InputSystem.SelectUIObject(Instance.scrollerButtonNoCorrupted.gameObject);
			Instance.scrollerButtonNoCorrupted.Labels = new string[]
			{
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassMauler) ? "Mauler" : "Brawler",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassSorceror) ? "Sorcerer" : "Warlock",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassWraith) ? "Wraith" : "Spectre",
				Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.ClassGuardian) ? "Guardian" : "Vanguard"
			};
			// Same as above, but Spectre/Wraith and Vanguard/Guardian move down one slot because
			// the third pair is absent. A current Corrupted or Necromancer class falls through to
			// slot 0.
			int index = 0;
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Brawler)
			{
				index = 0;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Mauler)
			{
				index = 0;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Warlock)
			{
				index = 1;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Sorcerer)
			{
				index = 1;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Spectre)
			{
				index = 2;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Wraith)
			{
				index = 2;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Vanguard)
			{
				index = 3;
			}
			if (Beneath.CurrentClass == PTTRPlayer.PlayerClass.Guardian)
			{
				index = 3;
			}
			Instance.scrollerButtonNoCorrupted.Index = index;
		}
		// The panel becomes visible and clickable at once, but every part inside it is still at
		// alpha 0. DisplayRoutine fades each part in.
		Instance.thisCanvasGroup.alpha = 1f;
		Instance.thisCanvasGroup.interactable = true;
		Instance.thisCanvasGroup.blocksRaycasts = true;
		Instance.StartCoroutine(Instance.DisplayRoutine());
        JALVIRIOSoundManager.StartGameOverSnapshot();
	}

	/// <summary>
	/// Fills the text fields once, then fades the parts in over roughly 8.4 real seconds. KillFeed
	/// runs alongside as a separate coroutine.
	/// </summary>
	public IEnumerator DisplayRoutine()
	{
		// In the hub the line comes from HubKill, except for an English player killed by the
		// turret through another player.
		if (GameManager.IsBeneathHub)
		{
			if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.CeilingTurretOtherPlayer)
			{
				if (LocalisationManager.IsEnglish())
				{
					killedBy.text = LocalisationManager.Translate(HeartOtherPlayerKill[Random.Range(0, HeartOtherPlayerKill.Length)]);
				}
				else {
					killedBy.text = LocalisationManager.Translate(HubKill[Random.Range(0, HubKill.Length)]);
				}
			}
            else
            {
				killedBy.text = LocalisationManager.Translate(HubKill[Random.Range(0, HubKill.Length)]);
			} 
		}
		else if (LocalisationManager.IsEnglish())
		{
			if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.Enemy)
			{
				// The generic line is set first, so an enemy type with no case below keeps it.
				killedBy.text = LocalisationManager.Translate(GenericKill[Random.Range(0, GenericKill.Length)]);
				switch (CharacterManager.player.lastEnemyHitBy)
				{
					// Both tentacle mutant variants share one set of lines, and the two crystal
					// crab types below also share one.
					case Enemy.Type.TentacleMutant:
					case Enemy.Type.TentacleMutantFlip:
						killedBy.text = LocalisationManager.Translate(EnemyTentacleZombieKill[Random.Range(0, EnemyTentacleZombieKill.Length)]);
						break;
					case Enemy.Type.CrystalCrab:
						killedBy.text = LocalisationManager.Translate(EnemyCrystalCrabKill[Random.Range(0, EnemyCrystalCrabKill.Length)]);
						break;
					case Enemy.Type.Leaper:
						killedBy.text = LocalisationManager.Translate(EnemyLeaperKill[Random.Range(0, EnemyLeaperKill.Length)]);
						break;
					case Enemy.Type.FloatingHead:
						killedBy.text = LocalisationManager.Translate(EnemyFloatingHeadKill[Random.Range(0, EnemyFloatingHeadKill.Length)]);
						break;
					case Enemy.Type.Zombie:
						killedBy.text = LocalisationManager.Translate(EnemyZombieKill[Random.Range(0, EnemyZombieKill.Length)]);
						break;
					case Enemy.Type.Statue:
						killedBy.text = LocalisationManager.Translate(EnemyStatueKill[Random.Range(0, EnemyStatueKill.Length)]);
						break;
					case Enemy.Type.Teleporter:
						killedBy.text = LocalisationManager.Translate(EnemyTeleporterKill[Random.Range(0, EnemyTeleporterKill.Length)]);
						break;
					case Enemy.Type.Interceptor:
						killedBy.text = LocalisationManager.Translate(EnemyInterceptorKill[Random.Range(0, EnemyInterceptorKill.Length)]);
						break;
					case Enemy.Type.BoreWorm:
						killedBy.text = LocalisationManager.Translate(EnemyBoreWormKill[Random.Range(0, EnemyBoreWormKill.Length)]);
						break;
					case Enemy.Type.CrystalEntity:
						killedBy.text = LocalisationManager.Translate(EnemyCrystalEntityKill[Random.Range(0, EnemyCrystalEntityKill.Length)]);
						break;
					case Enemy.Type.Charger:
						killedBy.text = LocalisationManager.Translate(EnemyChargerKill[Random.Range(0, EnemyChargerKill.Length)]);
						break;
					case Enemy.Type.GiantMage:
						killedBy.text = LocalisationManager.Translate(EnemyGiantMageKill[Random.Range(0, EnemyGiantMageKill.Length)]);
						break;
					case Enemy.Type.Minion:
						killedBy.text = LocalisationManager.Translate(EnemyMinionKill[Random.Range(0, EnemyMinionKill.Length)]);
						break;
					case Enemy.Type.ZombieFast:
						killedBy.text = LocalisationManager.Translate(EnemyZombieFastKill[Random.Range(0, EnemyZombieFastKill.Length)]);
						break;
					case Enemy.Type.CrystalCrabBlue:
						killedBy.text = LocalisationManager.Translate(EnemyCrystalCrabKill[Random.Range(0, EnemyCrystalCrabKill.Length)]);
						break;
					case Enemy.Type.ShardLordCrystalCrab:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordCrystalCrabKill[Random.Range(0, EnemyShardLordCrystalCrabKill.Length)]);
						break;
					case Enemy.Type.ShardLordTeleporter:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordTeleporterKill[Random.Range(0, EnemyShardLordTeleporterKill.Length)]);
						break;
					case Enemy.Type.ShardLordMinion:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordMinionKill[Random.Range(0, EnemyShardLordMinionKill.Length)]);
						break;
					case Enemy.Type.ShardLordGiantMage:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordGiantMageKill[Random.Range(0, EnemyShardLordGiantMageKill.Length)]);
						break;
					case Enemy.Type.ShardLordHuman:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordHumanKill[Random.Range(0, EnemyShardLordHumanKill.Length)]);
						break;
					case Enemy.Type.ShardLordStatue:
						killedBy.text = LocalisationManager.Translate(EnemyShardLordStatueKill[Random.Range(0, EnemyShardLordStatueKill.Length)]);
						break;
					case Enemy.Type.BossNecromancer:
						killedBy.text = LocalisationManager.Translate(EnemyNecromancerKill[Random.Range(0, EnemyNecromancerKill.Length)]);
						break;
					case Enemy.Type.TentacleMelee:
					case Enemy.Type.TentacleRanged:
						killedBy.text = LocalisationManager.Translate(EnemyAberrationKill[Random.Range(0, EnemyAberrationKill.Length)]);
						break;
					case Enemy.Type.GoldenGloves:
						killedBy.text = LocalisationManager.Translate(EnemyGoldenGlovesKill[Random.Range(0, EnemyGoldenGlovesKill.Length)]);
						break;
					case Enemy.Type.BossTrickster:
						killedBy.text = LocalisationManager.Translate(EnemyTricksterKill[Random.Range(0, EnemyTricksterKill.Length)]);
						break;
					case Enemy.Type.BossTheEnd:
						killedBy.text = LocalisationManager.Translate(EnemyTheEndKill[Random.Range(0, EnemyTheEndKill.Length)]);
						break;
					case Enemy.Type.KatanaPursuer:
						killedBy.text = LocalisationManager.Translate(EnemyPursuerKill[Random.Range(0, EnemyPursuerKill.Length)]);
						break;
					case Enemy.Type.Hydra:
						killedBy.text = LocalisationManager.Translate(EnemyHydraKill[Random.Range(0, EnemyHydraKill.Length)]);
						break;
					case Enemy.Type.BeneathHuman:
						killedBy.text = LocalisationManager.Translate(EnemyAcolyteKill[Random.Range(0, EnemyAcolyteKill.Length)]);
						break;
					case Enemy.Type.Gremlin:
						killedBy.text = LocalisationManager.Translate(GenericKill[Random.Range(0, GenericKill.Length)]);
						break;
				}
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.Pursuer)
			{
				killedBy.text = LocalisationManager.Translate(PursuerKill[Random.Range(0, PursuerKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.IronMaiden)
			{
				killedBy.text = LocalisationManager.Translate(IronMaidenKill[Random.Range(0, IronMaidenKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.SacrificialChest)
			{
				killedBy.text = LocalisationManager.Translate(SacrificialChestKill[Random.Range(0, SacrificialChestKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.TricksterWater)
			{
				killedBy.text = LocalisationManager.Translate(TricksterWaterKill[Random.Range(0, TricksterWaterKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.BloodLava)
			{
				killedBy.text = LocalisationManager.Translate(BloodLavaKill[Random.Range(0, BloodLavaKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.ISLFall)
			{
				killedBy.text = LocalisationManager.Translate(ISLFallKill[Random.Range(0, ISLFallKill.Length)]);
			}
			else if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.TRIFall)
			{
				killedBy.text = LocalisationManager.Translate(TRIFallKill[Random.Range(0, TRIFallKill.Length)]);
			}
			else
			{
				killedBy.text = LocalisationManager.Translate(GenericKill[Random.Range(0, GenericKill.Length)]);
			}
		}
		else
		{
			killedBy.text = LocalisationManager.Translate(GenericKill[Random.Range(0, GenericKill.Length)]);
		}
		// The translated template's named placeholders are turned into {0} and {1} so
		// string.Format can fill them. Each slot gets an amount wrapped in bold, coloured
		// rich-text markup followed by the translated word for energy. The spent amount goes first
		// and the current Beneath.Energy second.
		energyLost.text = string.Format(LocalisationManager.Translate(EnergyString).Replace("{REPLENERGYSPENT}", "{0}").Replace("{REPLENERGYTOTAL}", "{1}"), string.Format(EnergyStringAdd1, Beneath.EnergySpent.ToString(), LocalisationManager.Translate(String_Energy)), string.Format(EnergyStringAdd2, Beneath.Energy.ToString(), LocalisationManager.Translate(String_Energy)));
		// The number shown is the shards gained this run, that is Shards minus ShardsAtRunStart.
		// The singular or plural wording is chosen from the total Beneath.Shards being 1 or not.
		shardsGained.text = string.Format(LocalisationManager.Translate(ShardsString).Replace("{REPLSHARDS}", "{0}"), string.Format(LocalisationManager.Translate(ShardsStringAdd), (Beneath.Shards - Beneath.ShardsAtRunStart).ToString(), (Beneath.Shards != 1) ? LocalisationManager.Translate(String_ShardsOfAFallenGod) : LocalisationManager.Translate(String_ShardsOfAFallenGodSingular)));
		StartCoroutine(KillFeed());
		float t = 0f;
		// t advances at half real time and the loop ends when t passes buttonsFadeEnd. Each
		// InverseLerpClamped maps t into 0..1 inside its own window. For example, the header's
		// alpha reaches 0.5 at t = 1.6, which is 3.2 real seconds.
		while (t < buttonsFadeEnd)
		{
			t += Time.deltaTime * 0.5f;
			headerColour.a = PrideTor.InverseLerpClamped(headerFadeStart, headerFadeEnd, t);
			killedByColour.a = PrideTor.InverseLerpClamped(killedByFadeStart, killedByFadeEnd, t);
			energyCanvasGroup.alpha = PrideTor.InverseLerpClamped(energyFadeStart, energyFadeEnd, t);
			shardsCanvasGroup.alpha = PrideTor.InverseLerpClamped(shardsFadeStart, shardsFadeEnd, t);
			buttons.alpha = PrideTor.InverseLerpClamped(buttonsFadeStart, buttonsFadeEnd, t);
			// Text alpha is changed through a copy of the colour, which is then reassigned. The
			// header and killedBy texts have no CanvasGroup of their own.
			header.color = headerColour;
			killedBy.color = killedByColour;
			yield return null;
		}
	}

	/// <summary>
	/// Builds the kill feed. It fills a 64-slot cache of sprite, size and pivot for the killer and
	/// for each kill type, lays the kill icons across the feed at a steady pace, then shows one
	/// killer icon for enemy, Pursuer or ceiling-turret deaths.
	/// </summary>
	private IEnumerator KillFeed()
	{
		int enemySpritesCount = enemySprites.Length;
		int enemySpriteSizesCount = enemySpriteSizes.Length;
		// These arrays are indexed by the Enemy.Type value. Slot 63 is also used for the human
		// variant that KillListExtra marks with 1, or that is met in area 2. Kill-list types
		// outside 0..63 also land in slot 63.
		Sprite[] spriteTypes = new Sprite[64];
		float[] spriteWidths = new float[64];
		float[] spriteHeights = new float[64];
		Vector2[] spritePivot = new Vector2[64];
		if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.Enemy)
		{
			Enemy.Type killerType = CharacterManager.player.lastEnemyHitBy;
			int killerIndex = (int)killerType;
			// Sprites are found by name, starting from the enemy type's enum name. Some types are
			// remapped: the human types use one shared sprite, the flipped mutant uses the plain
			// mutant sprite, and both tentacle types use the aberration sprite.
			Sprite killerSprite = enemySprites[0];
			string killerSpriteName = Enemy.TypeEnumNames[(int)killerType];
			switch (killerType)
			{
				case Enemy.Type.Normal:
				case Enemy.Type.Muscles:
				case Enemy.Type.BigGuy:
				case Enemy.Type.PegLeg:
				case Enemy.Type.HookHand:
					killerSpriteName = String_HumanVR;
					// In area 2 the killer counts as the spawned human variant, so its icon is
					// cached in slot 63 like the kill-list entries marked 1.
					if (Beneath.CurrentArea == 2)
					{
						killerSpriteName = String_HumanSpawn;
						killerIndex = 63;
					}
					break;
				case Enemy.Type.TentacleMutantFlip:
					killerSpriteName = String_TentacleMutant;
					break;
				case Enemy.Type.TentacleMelee:
				case Enemy.Type.TentacleRanged:
					killerSpriteName = String_Aberration;
					break;
			}
			// No break is used, so if several sprites share a name the last one wins. If none
			// match, element 0 stays.
			for (int i = 0; i < enemySpritesCount; i++)
			{
				if (enemySprites[i].name == killerSpriteName)
				{
					killerSprite = enemySprites[i];
				}
			}
			float killerHeightMultiplier = 1f;
			for (int j = 0; j < enemySpriteSizesCount; j++)
			{
				if (enemySpriteSizes[j].name == killerSpriteName)
				{
					killerHeightMultiplier = enemySpriteSizes[j].heightMultiplier;
				}
			}
			Rect rect = killerSprite.rect;
			Vector3 pivot = killerSprite.pivot;
			if (killerIndex < 0 || killerIndex >= spriteTypes.Length)
			{
				killerIndex = 0;
			}
			spriteTypes[killerIndex] = killerSprite;
			// Height is 100 times the multiplier, and the width keeps the sprite's aspect ratio.
			// For example, a 200 by 400 pixel sprite with multiplier 1 becomes 50 wide and 100
			// tall. The pixel pivot is divided by the rect size to get the 0..1 pivot that
			// RectTransform expects.
			spriteHeights[killerIndex] = 100f * killerHeightMultiplier;
			spriteWidths[killerIndex] = rect.width * (100f * killerHeightMultiplier / rect.height);
			spritePivot[killerIndex] = new Vector2(pivot.x / rect.width, pivot.y / rect.height);
		}
		// The templates stay hidden. Only the clones made below are enabled.
		killFeedImageTemplate.enabled = false;
		killerFeedImageTemplate.enabled = false;
		int numKills = Beneath.KillList.Count;
		float waitTime;
		if (numKills > 0)
		{
			float totalWidth = 0f;
			float firstWidth = -1f;
			float lastWidth = 0f;
			// The first pass fills any missing cache slots and sums the widths. It also records
			// the first and last icon widths, which the layout needs.
			for (int k = 0; k < numKills; k++)
			{
				Enemy.Type eT = Beneath.KillList[k];
				int killIndex = (int)eT;
				switch (eT)
				{
					case Enemy.Type.Normal:
					case Enemy.Type.Muscles:
					case Enemy.Type.BigGuy:
					case Enemy.Type.PegLeg:
					case Enemy.Type.HookHand:
						// KillListExtra is a parallel list and may be shorter than KillList. A
						// missing entry is treated as the normal human.
						if (Beneath.KillListExtra.Count > k && Beneath.KillListExtra[k] == 1)
						{
							killIndex = 63;
						}
						break;
				}
				if (killIndex < 0 || killIndex >= spriteTypes.Length)
				{
					killIndex = 63;
				}
				// Each slot is filled once. Later kills of the same type reuse the cached sprite
				// and size.
				if (spriteTypes[killIndex] == null)
				{
					Sprite killSprite = enemySprites[0];
					string killSpriteName = Enemy.TypeEnumNames[(int)eT];
					switch (eT)
					{
						case Enemy.Type.Normal:
						case Enemy.Type.Muscles:
						case Enemy.Type.BigGuy:
						case Enemy.Type.PegLeg:
						case Enemy.Type.HookHand:
							killSpriteName = String_HumanVR;
							if (Beneath.KillListExtra.Count > k && Beneath.KillListExtra[k] == 1)
							{
								killSpriteName = String_HumanSpawn;
							}
							break;
						case Enemy.Type.TentacleMutantFlip:
							killSpriteName = String_TentacleMutant;
							break;
						case Enemy.Type.TentacleMelee:
						case Enemy.Type.TentacleRanged:
							killSpriteName = String_Aberration;
							break;
					}
					for (int l = 0; l < enemySpritesCount; l++)
					{
						if (enemySprites[l].name == killSpriteName)
						{
							killSprite = enemySprites[l];
						}
					}
					float killHeightMultiplier = 1f;
					for (int m = 0; m < enemySpriteSizesCount; m++)
					{
						if (enemySpriteSizes[m].name == killSpriteName)
						{
							killHeightMultiplier = enemySpriteSizes[m].heightMultiplier;
						}
					}
					Rect killRect = killSprite.rect;
					Vector3 killPivot = killSprite.pivot;
					spriteTypes[killIndex] = killSprite;
					spriteHeights[killIndex] = 100f * killHeightMultiplier;
					spriteWidths[killIndex] = killRect.width * (100f * killHeightMultiplier / killRect.height);
					spritePivot[killIndex] = new Vector2(killPivot.x / killRect.width, killPivot.y / killRect.height);
				}
				totalWidth += spriteWidths[killIndex];
				lastWidth = spriteWidths[killIndex];
				if (firstWidth < 0f)
				{
					firstWidth = lastWidth;
				}
			}
			float offset = 0f;
			float feedWidth;
			// Icons that fit under 1300 units sit edge to edge. Otherwise they are stepped evenly
			// so that the last icon ends at the cap. For example, 30 icons 50 wide total 1500, so
			// the step is (1300 - 50) / 29, about 43.1.
			if (totalWidth <= maxKillFeedSize)
			{
				feedWidth = totalWidth;
			}
			else
			{
				feedWidth = maxKillFeedSize;
				offset = (feedWidth - lastWidth) / (numKills - 1);
			}
			// Centres the row on the parent. For example, ten icons 50 wide give feedWidth 500, so
			// the first centre is at -225 and the last lands at +225.
			float startX = (0f - (feedWidth - firstWidth)) * 0.5f;
			// The whole feed takes about five seconds. For example, 10 kills give 0.5 s per icon,
			// while 1000 kills would give 0.005 s, which is raised to the 0.01 s floor.
			float timeBetweenImages = Mathf.Max(0.01f, 5f / numKills);
			waitTime = timeBetweenImages;
			float xPos = startX;
			float previousWidthHalf = 0f;
			// The second pass repeats the slot choice from the first pass, so each icon reads the
			// size and pivot that were cached for it.
			for (int iconNumber = 0; iconNumber < numKills; iconNumber++)
			{
				Enemy.Type iconType = Beneath.KillList[iconNumber];
				int typeI = (int)iconType;
				if (iconType == Enemy.Type.Normal || iconType == Enemy.Type.Muscles || iconType == Enemy.Type.BigGuy || iconType == Enemy.Type.PegLeg || iconType == Enemy.Type.HookHand)
				{
					if (Beneath.KillListExtra.Count > iconNumber && Beneath.KillListExtra[iconNumber] == 1)
					{
						typeI = 63;
					}
				}
				if (typeI < 0 || typeI >= spriteTypes.Length)
				{
					typeI = 63;
				}
				// The wait adds the interval to whatever time is left rather than resetting it.
				// Time overshot on a slow frame is carried into the next wait, which keeps the
				// average pace at timeBetweenImages.
				while (waitTime > 0f)
				{
					waitTime -= Time.deltaTime;
					yield return null;
				}
				waitTime += timeBetweenImages;
				GameObject icon = Instantiate(killFeedImageTemplate.gameObject, killFeedImageTemplate.transform.parent);
				Image iconImage = icon.GetComponent<Image>();
				iconImage.sprite = spriteTypes[typeI];
				iconImage.enabled = true;
				RectTransform iconTransform = icon.GetComponent<RectTransform>();
				Vector3 localPosition = iconTransform.localPosition;
				if (iconNumber > 0)
				{
					if (offset > 0f)
					{
						xPos += offset;
					}
					else
					{
						// When not overlapping, the step is half this icon's width plus half the
						// previous icon's width, so the edges touch.
						xPos += spriteWidths[typeI] * 0.5f + previousWidthHalf;
					}
				}
				localPosition.x = xPos;
				previousWidthHalf = spriteWidths[typeI] * 0.5f;
				iconTransform.sizeDelta = new Vector2(spriteWidths[typeI], spriteHeights[typeI]);
				iconTransform.pivot = spritePivot[typeI];
				iconTransform.localPosition = localPosition;
				icon.GetComponent<KillListIconAnimation>().Begin();
			}
		}
		// After the feed, the killer icon waits 0.75 s. With no kills it waits 5 s, about as long
		// as a full feed would take.
		waitTime = ((numKills != 0) ? 0.75f : 5f);
		if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.Enemy)
		{
			while (waitTime > 0f)
			{
				waitTime -= Time.deltaTime;
				yield return null;
			}
			// Repeats the killer's slot choice, including the area 2 human case, so it reads the
			// entry cached at the start of KillFeed.
			Enemy.Type lastType = CharacterManager.player.lastEnemyHitBy;
			int lastIndex = (int)lastType;
			if (lastType == Enemy.Type.Normal || lastType == Enemy.Type.Muscles || lastType == Enemy.Type.BigGuy || lastType == Enemy.Type.PegLeg || lastType == Enemy.Type.HookHand)
			{
				if (Beneath.CurrentArea == 2)
				{
					lastIndex = 63;
				}
			}
			if (lastIndex < 0 || lastIndex >= spriteTypes.Length)
			{
				lastIndex = 63;
			}
			GameObject killerIcon = Instantiate(killerFeedImageTemplate.gameObject, killerFeedImageTemplate.transform.parent);
			Image killerImage = killerIcon.GetComponent<Image>();
			killerImage.sprite = spriteTypes[lastIndex];
			killerImage.enabled = true;
			RectTransform killerTransform = killerIcon.GetComponent<RectTransform>();
			Vector3 killerPosition = killerTransform.localPosition;
			killerTransform.sizeDelta = new Vector2(spriteWidths[lastIndex], spriteHeights[lastIndex]);
			killerTransform.pivot = spritePivot[lastIndex];
			// Only the size and pivot change. The clone keeps the template's position.
			killerTransform.localPosition = killerPosition;
			killerIcon.GetComponent<KillListIconAnimation>().Begin();
		}
		if (CharacterManager.player.deathMethod == PTTRPlayer.DeathMethod.Pursuer)
		{
			while (waitTime > 0f)
			{
				waitTime -= Time.deltaTime;
				yield return null;
			}
			Rect pursuerRect = pursuerSprite.rect;
			Vector3 pursuerPivot = pursuerSprite.pivot;
			GameObject pursuerIcon = Instantiate(killerFeedImageTemplate.gameObject, killerFeedImageTemplate.transform.parent);
			Image pursuerImage = pursuerIcon.GetComponent<Image>();
			pursuerImage.sprite = pursuerSprite;
			pursuerImage.enabled = true;
			RectTransform pursuerTransform = pursuerIcon.GetComponent<RectTransform>();
			Vector3 pursuerPosition = pursuerTransform.localPosition;
			// The Pursuer and turret icons are a fixed 120 units tall, with the width scaled by
			// the sprite's aspect ratio. Their pivots are normalised in the same way as the cached
			// ones.
			pursuerTransform.sizeDelta = new Vector2(pursuerRect.width * (120.00001f / pursuerRect.height), 120.00001f);
			pursuerTransform.pivot = new Vector2(pursuerPivot.x / pursuerRect.width, pursuerPivot.y / pursuerRect.height);
			pursuerTransform.localPosition = pursuerPosition;
			pursuerIcon.GetComponent<KillListIconAnimation>().Begin();
		}
		// The enemy, Pursuer and turret branches depend on one death method each, so at most one
		// killer icon is created.
		if (CharacterManager.player.deathMethod != PTTRPlayer.DeathMethod.CeilingTurret && CharacterManager.player.deathMethod != PTTRPlayer.DeathMethod.CeilingTurretOtherPlayer)
		{
			yield break;
		}
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}
		Rect turretRect = ceilingTurretSprite.rect;
		Vector3 turretPivot = ceilingTurretSprite.pivot;
		GameObject turretIcon = Instantiate(killerFeedImageTemplate.gameObject, killerFeedImageTemplate.transform.parent);
		Image turretImage = turretIcon.GetComponent<Image>();
		turretImage.sprite = ceilingTurretSprite;
		turretImage.enabled = true;
		RectTransform turretTransform = turretIcon.GetComponent<RectTransform>();
		Vector3 turretPosition = turretTransform.localPosition;
		turretTransform.sizeDelta = new Vector2(turretRect.width * (120.00001f / turretRect.height), 120.00001f);
		turretTransform.pivot = new Vector2(turretPivot.x / turretRect.width, turretPivot.y / turretRect.height);
		turretTransform.localPosition = turretPosition;
		turretIcon.GetComponent<KillListIconAnimation>().Begin();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void BeginNewRun()
	{
		// Only the host may start a new run. Clients instead follow the host's choice through the
		// class mirroring in LateUpdate.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		Beneath.RunEnded(false);
		// The snapshot is stopped here, before the scene load, and stoppedSnapshot stops OnDestroy
		// from doing it again.
		JALVIRIOSoundManager.StopGameOverSnapshot();
        stoppedSnapshot = true;
		// Turns the visible scroller's index back into a class with the same rule LateUpdate uses
		// for clients, before the new run is set up with that class.
		if (Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0)
		{
			Beneath.CurrentClass = (PTTRPlayer.PlayerClass)(scrollerButton.Index + 1);
		}
		else
		{
			int classValue = scrollerButtonNoCorrupted.Index + 1;
			if (classValue > 2)
			{
				classValue++;
			}
			Beneath.CurrentClass = (PTTRPlayer.PlayerClass)classValue;
		}
		// The run is set up before the first area is loaded, so area 0 starts with the chosen
		// class.
		Beneath.SetupNewRun(false);
		Beneath.LoadArea(0, 0);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ReturnToFacility()
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		Beneath.RunEnded(false);
		JALVIRIOSoundManager.StopGameOverSnapshot();
		stoppedSnapshot = true;
		GameManager.LoadLevel("BeneathHub", false);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ReturnToMenu()
	{
		// Unlike the other two handlers, this one does not check for a non-host client, so any
		// player can leave to the menu.
		Beneath.RunEnded(false);
		JALVIRIOSoundManager.StopGameOverSnapshot();
		stoppedSnapshot = true;
		GameManager.LoadMenu(true, false);
	}

    /// <summary>
    /// Lets other code stop the game-over snapshot early and marks it as stopped so OnDestroy will
    /// not repeat the call.
    /// </summary>
    public void StopGameOverSnapshot()
    {
        JALVIRIOSoundManager.StopGameOverSnapshot();
        stoppedSnapshot = true;
    }

	/// <summary>
	/// The last scroller index applied on a non-host client. -1 means none has been applied yet.
	/// </summary>
	private int scrollerIndex = -1;

	/// <summary>
	/// One entry per sprite name. name is matched against the lookup name KillFeed builds, and
	/// heightMultiplier scales the 100-unit base icon height.
	/// </summary>
	[System.Serializable]
	public class SpriteSize
	{
		public string name;

		public float heightMultiplier;
	}

	/// <summary>
	/// Templates are passed through LocalisationManager.Translate before their named placeholders
	/// are replaced, so translations must keep the same placeholder tokens.
	/// </summary>
	public const string EnergyString = "You spent {REPLENERGYSPENT} towards permanent upgrades and lost {REPLENERGYTOTAL} on death";

	/// <summary>
	/// {0} is the number and {1} is the translated unit word. Both are wrapped in one bold,
	/// coloured rich-text span.
	/// </summary>
	public const string EnergyStringAdd1 = "<color=#C600FF><b>{0}</b> {1}</color>";

	public const string EnergyStringAdd2 = "<color=#C600FF><b>{0}</b> {1}</color>";

	public const string String_Energy = "Energy";

	public const string ShardsString = "You gained {REPLSHARDS}";

	public const string ShardsStringAdd = "<color=#00AEF6><b>{0}</b> {1}</color>";

	public const string String_ShardsOfAFallenGod = "Shards of a Fallen God";

	public const string String_ShardsOfAFallenGodSingular = "Shard of a Fallen God";

	/// <summary>
	/// Sprite names used by the lookup remaps in KillFeed in place of the enemy type's own enum
	/// name.
	/// </summary>
	private const string String_HumanVR = "HumanVR";

	private const string String_HumanSpawn = "BeneathHumanSpawn";

	private const string String_TentacleMutant = "TentacleMutant";

	private const string String_Aberration = "BossAberration";

	private const string String_CeilingTurret = "CeilingTurret";
}
