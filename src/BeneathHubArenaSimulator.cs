/*
 * Runs a looping display in which a trainee on a turning platform strikes in random directions.
 * Between those strikes it stages events: a spike trap, a column trap, or a sim opponent with one
 * of four item sets trading a blow with the trainee. Update drives three countdowns: currentTime
 * ends each 4-5 second step, nextAttackTime schedules the next event 9-15 seconds after the last
 * one ends, and noMovementTime stops the turning. While the player stands near the arena, they are
 * pushed against the trainee's facing in proportion to its turning.
 */
using System.Collections;
using UnityEngine;
using Beebyte.Obfuscator;
using TNet;

public class BeneathHubArenaSimulator : MonoBehaviour
{
	private TNObject tnObject;

	public Transform trainee;

	public Animator traineeAnimator;

	public GameObject simGameObject;

	public Animator simAnimator;

	public Transform[] simPositions;

	public GameObject[] allItems;

	public GameObject[] items1;

	public GameObject[] items2;

	public GameObject[] items3;

	public GameObject[] items4;

	public GameObject trapSpikes;

	public Animator trapSpikesAnimator;

	public GameObject trapColumn;

	public Animator trapColumnAnimator;

	private bool simHasShield;

	private const float TimeBetweenMin = 9f;

	private const float TimeBetweenMax = 15f;

	private bool animatingAction = false;

	private float currentTime;

	private float nextAttackTime;

	private float noMovementTime;

	private float moveAmount;

	private int angleIndex;

	private float posX;

	private float posZ;

	public float treadmillRange = 2f;

	private float desiredAngle = 45f;

	private void Awake()
	{
		tnObject = GetComponent<TNObject>();

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// The roll happens only on the host or in single player, which removes the arena 30
			// percent of the time; clients destroy their copy when NetSync arrives.
			if (UnityEngine.Random.value < 0.3f)
			{
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_BeneathHubRandomSync, new object[0]);
				}

				Destroy(gameObject);
			}
		}
	}

	private void Start()
	{
		animatingAction = false;

		HideAll();

		// The first event becomes due 9-15 seconds after start.
		nextAttackTime = UnityEngine.Random.Range(TimeBetweenMin, TimeBetweenMax);

		// Captures the centre for the player push once, so moving the object later does not change
		// it.
		posX = transform.position.x;
		posZ = transform.position.z;
	}
		
	[RFC(141), SkipRename]
	public void NetSync()
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		currentTime -= Time.deltaTime;
		nextAttackTime -= Time.deltaTime;
		noMovementTime -= Time.deltaTime;

		if (currentTime <= 0)
		{
			// nextAttackTime was already at or below zero when the event began, so an event ends
			// as soon as its own 4-5 second step runs out; props are hidden and the next event is
			// scheduled.
			if (animatingAction && nextAttackTime <= 0)
			{
				animatingAction = false;
				HideAll();
				nextAttackTime = UnityEngine.Random.Range(TimeBetweenMin, TimeBetweenMax);
			}

			if (!animatingAction)
			{
				if (nextAttackTime <= 0)
				{
					animatingAction = true;
					currentTime = UnityEngine.Random.Range(4f, 5f);
					NewRandom();

					// The trainee holds still for the whole event.
					noMovementTime = currentTime;
				}
				else
				{
					currentTime = UnityEngine.Random.Range(4f, 5f);
					// A normal step: a short pause, then a new attack and heading.
					noMovementTime = UnityEngine.Random.Range(0.2f, 0.5f);
					RandomTraineeAttack();
				}
			}
		}

		if (noMovementTime > 0)
		{
			// Ramps at 2 per second, so turning fades fully in or out over half a second.
			moveAmount -= Time.deltaTime * 2f;
			moveAmount = Mathf.Clamp01(moveAmount);
		}
		else
		{
			moveAmount += Time.deltaTime * 2f;
			moveAmount = Mathf.Clamp01(moveAmount);
		}

		traineeAnimator.SetFloat("Turning", moveAmount);

		// Turns at 50 degrees per second, so a 90-degree change between headings takes 1.8
		// seconds.
		trainee.localRotation = Quaternion.RotateTowards(trainee.localRotation, Quaternion.Euler(0f, desiredAngle, 0f), Time.deltaTime * 50f);

		Vector3 playerPos = EntityManager.MainPlayerTransform.position;
		float playerX = playerPos.x;
		float playerZ = playerPos.z;
		// A square check with half-width treadmillRange around the captured centre; the push falls
		// to zero while moveAmount is 0.
		if (Mathf.Abs(playerX - posX) < treadmillRange && Mathf.Abs(playerZ - posZ) < treadmillRange)
		{
			EntityManager.MainPlayer.ApplyImpactForce(-trainee.forward, moveAmount * 0.8f);
		}
	}

	/// <summary>
	/// Unity's integer Range excludes its maximum, so this picks one of three triggers and one of
	/// four diagonal headings. angleIndex is kept so NewRandom places the sim at
	/// simPositions[angleIndex], which needs at least four entries.
	/// </summary>
	private void RandomTraineeAttack()
	{
		int randomChoice = UnityEngine.Random.Range(0, 3);
		if (randomChoice == 0)
		{
			traineeAnimator.SetTrigger("Attack");
		}
		else if (randomChoice == 1)
		{
			traineeAnimator.SetTrigger("Lunge");
		}
		else if (randomChoice == 2)
		{
			traineeAnimator.SetTrigger("Thrust");
		}

		angleIndex = UnityEngine.Random.Range(0, 4);
		if (angleIndex == 0)
		{
			desiredAngle = 45f;
		}
		else if (angleIndex == 1)
		{
			desiredAngle = 135f;
		}
		else if (angleIndex == 2)
		{
			desiredAngle = 225f;
		}
		else if (angleIndex == 3)
		{
			desiredAngle = 315f;
		}
	}

	/// <summary>
	/// Parks both traps 10 units below their parent and hides every item and the sim; runs at start
	/// and after each event.
	/// </summary>
	private void HideAll()
	{
		ObjectUtils.DeactivateGameobjects(allItems);

		Vector3 localPos = trapSpikes.transform.localPosition;
		localPos.y = -10f;
		trapSpikes.transform.localPosition = localPos;

		localPos = trapColumn.transform.localPosition;
		localPos.y = -10f;
		trapColumn.transform.localPosition = localPos;

		simGameObject.SetActive(false);
	}

	private void NewRandom()
	{
		Vector3 trapPos;

		// Values 0 and 1 pick the spike or column trap and 2 to 4 pick the sim, so the sim appears
		// three times in five.
		int randomTrapChoice = UnityEngine.Random.Range(0, 5);		
		if (randomTrapChoice == 0)
		{
			simGameObject.SetActive(false);

			trapPos = trapSpikes.transform.localPosition;
			// Each trap lands at one of four corners, ±1.13 on x and z, and is raised back from
			// its parked height.
			trapPos.x = 1.13f * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
			trapPos.y = -0.01370955f;
			trapPos.z = 1.13f * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
			trapSpikes.transform.localPosition = trapPos;

			trapSpikesAnimator.SetTrigger("Trigger");

			return;
		}
		else if (randomTrapChoice == 1)
		{
			simGameObject.SetActive(false);

			trapPos = trapColumn.transform.localPosition;
			trapPos.x = 1.13f * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
			trapPos.y = -0.01370955f;
			trapPos.z = 1.13f * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
			trapColumn.transform.localPosition = trapPos;

			trapColumnAnimator.SetTrigger("Trigger");

			return;
		}
		else
		{
			int randomItemSet = UnityEngine.Random.Range(0, 4);
			if (randomItemSet == 0)
			{
				ObjectUtils.ActivateGameobjects(items1);

				// Item sets 0, 2 and 3 carry a shield; only set 1 does not.
				simHasShield = true;
			}
			else if (randomItemSet == 1)
			{
				ObjectUtils.ActivateGameobjects(items2);

				simHasShield = false;
			}
			else if (randomItemSet == 2)
			{
				ObjectUtils.ActivateGameobjects(items3);

				simHasShield = true;
			}
			else if (randomItemSet == 3)
			{
				ObjectUtils.ActivateGameobjects(items4);

				simHasShield = true;
			}

			simGameObject.SetActive(true);
			simGameObject.transform.localPosition = simPositions[angleIndex].localPosition;
			simGameObject.transform.localRotation = simPositions[angleIndex].localRotation;

			// Half the time the sim strikes and the trainee reacts, otherwise the reverse; without
			// a shield, a third choice of Thrust becomes Attack.
			bool simAttacks = UnityEngine.Random.Range(0, 2) == 0 ? true : false;
			
			int trapChoice = UnityEngine.Random.Range(0, 3);			
			if (simAttacks)
			{
				if (trapChoice == 0)
				{
					simAnimator.SetTrigger("Attack");
				}
				else if (trapChoice == 1)
				{
					simAnimator.SetTrigger("Lunge");
				}
				else if (trapChoice == 2 && simHasShield)
				{
					simAnimator.SetTrigger("Thrust");
				}
				else if (trapChoice == 2)
				{
					simAnimator.SetTrigger("Attack");
				}

				StartCoroutine(TraineeGetHit());
			}
			else
			{
				if (trapChoice == 0)
				{
					traineeAnimator.SetTrigger("Attack");
				}
				else if (trapChoice == 1)
				{
					traineeAnimator.SetTrigger("Lunge");
				}
				else if (trapChoice == 2)
				{
					traineeAnimator.SetTrigger("Thrust");
				}

				StartCoroutine(SimGetHit());
			}
		}
	}

	/// <summary>
	/// Waits at least 0.5 seconds of frame time before playing the reaction.
	/// </summary>
	private IEnumerator TraineeGetHit()
	{
		float t = 0f;
		while (t < 0.5f)
		{
			t += Time.deltaTime;
			yield return null;
		}

		traineeAnimator.SetTrigger("Impact");
	}

	/// <summary>
	/// Same 0.5 second delay; the reaction trigger depends on simHasShield from the chosen item
	/// set.
	/// </summary>
	private IEnumerator SimGetHit()
	{
		float t = 0f;
		while (t < 0.5f)
		{
			t += Time.deltaTime;
			yield return null;
		}

		if (simHasShield)
		{
			simAnimator.SetTrigger("Impact");
		}
		else
		{
			simAnimator.SetTrigger("ShieldImpact");
		}
	}
}
