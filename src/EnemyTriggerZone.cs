/*
 * A trigger volume that sends a group of listed enemies into combat when a player enters it,
 * leaves it, or when global combat begins. Awake turns the collider into a disabled trigger on the
 * EnemyCollide layer and links the listed enemies to each other. A coroutine then enables the
 * collider one frame later unless post-combat rules hold it off. Trigger applies the enabled check
 * and an optional line-of-sight raycast. DoTrigger then routes the event: the single player or
 * host runs PlayerEnteredTrigger directly, while other peers send a network message or an enemy
 * packet. Once fired, the zone is destroyed, or only disabled in UGC mode.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections;
using TNet;
using UnityEngine;

[RequireComponent(typeof(TNObject))]
public class EnemyTriggerZone : MonoBehaviour
{
	/// <summary>
	/// When true, SetupEnemiesArray adds every other listed enemy to each enemy's own
	/// enterCombatWithOthers array.
	/// </summary>
	public bool enterCombatWithOthers = true;
	public Enemy[] enemies;
	public bool onlyActivePostCombat;
	/// <summary>
	/// When set, Start calls Trigger on the single player or host as soon as
	/// EntityManager.EveryoneIsAngry turns true.
	/// </summary>
	public bool triggerWhenCombatStarts;
	public bool startGeneralCombat = true;
	public bool triggerWhenEnter = true;
	/// <summary>
	/// The sight test only applies when rayOrigin is also assigned; with no rayOrigin, Trigger
	/// fires without it.
	/// </summary>
	public bool requireRaycast;
	public Transform rayOrigin;
	public float raycastDistance = 40f;
	/// <summary>
	/// Set by OnTriggerEnter after a failed raycast and cleared by OnTriggerExit or a passing poll;
	/// PeriodicRaycastTest keeps running only while it is true.
	/// </summary>
	private bool periodicCheck;
	/// <summary>
	/// On a non-host peer, this picks the path: false sends the zone message and removes the zone,
	/// true sends a zone-trigger packet for a single enemy.
	/// </summary>
	public bool isEnemyCreated;
	/// <summary>
	/// Lets DoTrigger act at most once per zone.
	/// </summary>
	private bool triggered;
	public Vector3 scale = new Vector3(1f, 1f, 1f);
	public Transform scaleTransform;
	[NonSerialized]
	public Collider thisCollider;
	/// <summary>
	/// The places that enable the collider set enabled to !cullCollider, so a culled zone keeps its
	/// collider off even when it wants to be active.
	/// </summary>
	[NonSerialized]
	public bool cullCollider;
	[NonSerialized]
	public bool colliderWantsToBeActive;
	private TNObject tnObject;

	private void Awake()
	{
		this.tnObject = base.GetComponent<TNObject>();
		if (this.scaleTransform)
		{
			this.scaleTransform.localScale = this.scale;
		}
		this.thisCollider = base.GetComponent<Collider>();
		if (this.thisCollider == null)
		{
			this.thisCollider = base.gameObject.AddComponent<BoxCollider>();
		}
		this.thisCollider.isTrigger = true;
		// Layer is forced here, so a layer set in the editor is overwritten.
		this.thisCollider.gameObject.layer = LayerMask.NameToLayer("EnemyCollide");
		// Kept off until EnableTrigger runs a frame later, so no enter event fires during the
		// first frame.
		this.thisCollider.enabled = false;
		base.StartCoroutine(this.EnableTrigger());
		this.SetupEnemiesArray();
	}

	/// <summary>
	/// Cross-links the enemies with a duplicate check. Example: A, B and C with empty link arrays
	/// end as A:[B,C], B:[A,C], C:[A,B]. Running it again adds nothing. Each non-null enemy's
	/// enterCombatWithOthers must be non-null, since its Length is read.
	/// </summary>
	public void SetupEnemiesArray()
	{
		if (this.enemies != null)
		{
			int enemyCount = this.enemies.Length;
			for (int i = 0; i < enemyCount; i++)
			{
				if (this.enemies[i] != null)
				{
					this.enemies[i].waitForTrigger = true;
					if (this.enterCombatWithOthers)
					{
						for (int j = 0; j < enemyCount; j++)
						{
							if (i != j)
							{
								bool alreadyLinked = false;
								int linkCount = this.enemies[i].enterCombatWithOthers.Length;
								for (int k = 0; k < linkCount; k++)
								{
									if (this.enemies[i].enterCombatWithOthers[k] == this.enemies[j])
									{
										alreadyLinked = true;
										break;
									}
								}
								if (!alreadyLinked)
								{
									// The array grows by one per new link, so with n enemies each
									// array is resized up to n-1 times.
									Array.Resize<Enemy>(ref this.enemies[i].enterCombatWithOthers, linkCount + 1);
									this.enemies[i].enterCombatWithOthers[linkCount] = this.enemies[j];
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs as a coroutine only when the zone waits for global combat. It either reopens a
	/// post-combat-only collider, or fires the zone on the authority.
	/// </summary>
	private IEnumerator Start()
	{
		if (this.onlyActivePostCombat || this.triggerWhenCombatStarts)
		{
			if (this.onlyActivePostCombat)
			{
				this.colliderWantsToBeActive = false;
				this.thisCollider.enabled = false;
			}
			// Polls once per frame until combat has started.
			while (!EntityManager.EveryoneIsAngry)
			{
				yield return null;
			}
			if (this.onlyActivePostCombat)
			{
				this.colliderWantsToBeActive = true;
				this.thisCollider.enabled = !this.cullCollider;
			}
			// Only the single player or host fires, so one authority starts combat.
			if (NetworkManager.IsSinglePlayerOrHost && this.triggerWhenCombatStarts)
			{
				this.Trigger();
			}
		}
	}

	/// <summary>
	/// The one-frame delay keeps the collider off for the first frame. Post-combat-only zones give
	/// up here if combat hasn't begun and leave enabling to Start.
	/// </summary>
	private IEnumerator EnableTrigger()
	{
		yield return null;
		if (this.onlyActivePostCombat && !EntityManager.EveryoneIsAngry)
		{
			yield break;
		}
		this.colliderWantsToBeActive = true;
		this.thisCollider.enabled = !this.cullCollider;
	}

	private IEnumerator PeriodicRaycastTest()
	{
		// Uses realtime seconds, so the 0.1 s polling is not slowed or stopped by timeScale.
		WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.1f);
		while (this.periodicCheck)
		{
			yield return wait;
			if (this.RaycastTest())
			{
				this.periodicCheck = false;
				this.DoTrigger();
				break;
			}
		}
	}

	/// <summary>
	/// Returns true whenever DoTrigger was reached, even if the zone had already fired. It returns
	/// false if this component is disabled or the raycast is blocked.
	/// </summary>
	public bool Trigger()
	{
		bool result = false;
		if (base.enabled)
		{
			bool canTrigger = true;
			if (this.requireRaycast && this.rayOrigin)
			{
				canTrigger = this.RaycastTest();
			}
			if (canTrigger)
			{
				this.DoTrigger();
				result = true;
			}
		}
		return result;
	}

	private void DoTrigger()
	{
		if (!this.triggered)
		{
			// Returns without setting triggered, so a later entry can still fire once the level is
			// loaded.
			if (!NetSceneManager.Instance.IsLoadedOrBeginningLevel())
			{
				return;
			}
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				this.PlayerEnteredTrigger(NetworkManager.PlayerID);
			}
			else if (!this.isEnemyCreated)
			{
				// A non-host that owns no created enemy hands the event to the other peers through
				// the zone's TNObject, then removes or disables its own copy.
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_PlayerEnteredEnemyTriggerZone, new object[] { NetworkManager.PlayerID });
				if (!GameManager.IsUGC)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else
				{
					base.enabled = false;
				}
			}
			else if (this.enemies != null && this.enemies.Length == 1 && this.enemies[0] != null)
			{
				// Sends a zone-trigger packet only when exactly one non-null enemy is listed;
				// otherwise nothing is sent, but triggered is still set below.
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemies[0].enemyIndex, PTTRNet.RFCEP_RELIABLE_ZoneTrigger, CharacterManager.EmptyByteArray);
			}
			this.triggered = true;
		}
	}

	/// <summary>
	/// Called directly on the single player or host, or by network message from another peer. Only
	/// the single player or host starts combat and sets targets, but every peer marks the zone
	/// triggered and removes or disables it.
	/// </summary>
	[SkipRename, RFC(46)]
	public void PlayerEnteredTrigger(ulong playerID)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (this.startGeneralCombat)
			{
				EntityManager.StartCombat();
			}
			if (this.enemies != null)
			{
				int enemyCount = this.enemies.Length;
				for (int i = 0; i < enemyCount; i++)
				{
					Enemy enemy = this.enemies[i];
					if (enemy != null)
					{
						// Inactive enemies can't start combat now, so only their waitForTrigger
						// flag is cleared.
						if (enemy.isActiveAndEnabled)
						{
							enemy.StartCombat(0.3f);
						}
						else
						{
							enemy.waitForTrigger = false;
						}
						// In multiplayer, enemies flagged attackPlayerFirst or attackTriggerer
						// lock onto the player who fired the zone. attackTriggerer is cleared so
						// this retargeting happens once.
						if (NetworkManager.IsMultiplayer && (enemy.attackPlayerFirst || enemy.attackTriggerer))
						{
							enemy.attackTriggerer = false;
							// The local player resolves to MainPlayer; remote players are looked
							// up through their net player.
							if (playerID == NetworkManager.PlayerID)
							{
								enemy.specificPlayerToTarget = EntityManager.MainPlayer;
							}
							else
							{
								enemy.specificPlayerToTarget = NetworkManager.Instance.GetNetPlayer(playerID).GetEnemyTarget();
							}
							// Calls SetEnemyTarget only when the target actually changes.
							if (enemy.Target != enemy.specificPlayerToTarget)
							{
								CharacterManager.SetEnemyTarget(enemy, enemy.specificPlayerToTarget);
							}
						}
					}
				}
			}
		}
		this.triggered = true;
		if (!GameManager.IsUGC)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			base.enabled = false;
		}
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		// In Beneath mode, zones react only once EntityManager.EnemiesCanStartCombat is true.
		if (!GameManager.IsBeneath || EntityManager.EnemiesCanStartCombat)
		{
			// Short-circuit order matters. Trigger is only called for an enter-mode zone touched
			// by a player, and polling only starts when that call failed and a raycast is
			// configured.
			if (this.triggerWhenEnter && otherCollider.GetComponent<PTTRPlayer>() && !this.Trigger() && this.requireRaycast && this.rayOrigin)
			{
				this.periodicCheck = true;
				base.StartCoroutine(this.PeriodicRaycastTest());
			}
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if (!GameManager.IsBeneath || EntityManager.EnemiesCanStartCombat)
		{
			// Exit-mode zones fire when a player leaves the volume. Clearing periodicCheck also
			// ends any polling coroutine.
			if (!this.triggerWhenEnter && otherCollider.GetComponent<PTTRPlayer>())
			{
				this.Trigger();
				this.periodicCheck = false;
			}
		}
	}

	/// <summary>
	/// Casts from rayOrigin toward the main player's look-at point and passes if nothing is hit
	/// within raycastDistance or the hit is within 1 unit of that point. Example: with the player
	/// 10 units away, a hit at 9.5 passes (0.5 &lt; 1) and a hit at 6 fails. A player beyond
	/// raycastDistance with nothing in range also passes.
	/// </summary>
	private bool RaycastTest()
	{
		bool result = false;
		RaycastHit raycastHit;
		Vector3 position = this.rayOrigin.position;
		Vector3 a = EntityManager.MainPlayer.GetTargetLookAtPosition() - this.rayOrigin.position;
		float distance = a.magnitude;
		if (!Physics.Raycast(position, a / distance, out raycastHit, this.raycastDistance, LayerManager.StaticAndDynamicDefaultAndDoorMask) || distance - raycastHit.distance < 1f)
		{
			result = true;
		}
		return result;
	}
}
