/*
 * Lets a shark take enemies that enter this box, on the host or in single player. OnTriggerEnter
 * only records the enemy, found directly or through a body part. LateUpdate then runs SharkMurder
 * once and clears the record, so only the last enemy recorded in a frame is handled. Each kill
 * spawns a shark locally and sends the same position and rotation to the other players.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using TNet;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(TNObject))]
public class SharkKillZone : MonoBehaviour {

	private const string SharkBiteSound = "SharkBite";
    public GameObject shark;

	private float lastSharkTime;
	private const float TimeBetweenAttacks = 4f;
	private BoxCollider boxCollider;
	public Enemy murderEnemy;
	private TNObject tnObject;

	private void OnEnable()
	{
		tnObject = GetComponent<TNObject>();

		boxCollider = GetComponent<BoxCollider>();
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			// Disable collider on client
			boxCollider.enabled = false;
		}
	}
	private void OnTriggerEnter(Collider other)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			Enemy enemy = other.GetComponentInParent<Enemy>();

			if (enemy)
			{
				murderEnemy = enemy;
			}

			else
			{
				Bodypart bodypart = other.GetComponentInParent<Bodypart>();

				if (bodypart &&
					bodypart.enemy)
				{
					murderEnemy = bodypart.enemy;
				}
			}
		}
	}

	private void LateUpdate()
	{
		if (murderEnemy &&
			NetworkManager.IsSinglePlayerOrHost)
		{
			SharkMurder(murderEnemy);

			murderEnemy = null;
		}
	}

	private void SharkMurder(Enemy enemy)
	{
		// The cooldown is 4 seconds per zone, and lastSharkTime starts at 0, so no enemy is taken
		// in the first 4 seconds of game time.
		if (Time.time - lastSharkTime > TimeBetweenAttacks)
		{
			Vector3 enemyPosition = enemy.transform.position;

			if (enemy.hipsTransform)
			{
				enemyPosition = enemy.hipsTransform.position;
			}

			else if (enemy.headTransform)
			{
				enemyPosition = enemy.headTransform.position;
			}

			float originalYValue = enemyPosition.y;
			// Moving the point to the zone's height tests only its horizontal position against the
			// box bounds.
			enemyPosition.y = transform.position.y;

			// An enemy outside the box, or one that arrives during the cooldown, is dropped and is
			// only tried again if it re-enters.
			if (boxCollider.bounds.Contains(enemyPosition))
			{
				enemyPosition.y = originalYValue;
				EntityManager.BloodExplosionEffect(enemyPosition, true, EntityManager.BloodType.Normal);

                enemy.Kill(enemy.RecentlyDamagedByPlayer());
				lastSharkTime = Time.time;

				// The shark spawns between 0.3 and 0 units below the surface, at the kill's x and
				// z.
				enemyPosition.y = UnityEngine.Random.Range(-0.3f, 0f);

				// Tell all clients to spawn shark
				float rotationY = UnityEngine.Random.Range(0f, 360f);

				SharkSpawn(enemyPosition, rotationY);

				if (NetworkManager.IsMultiplayerAndHost)
				{
					NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SharkSpawn, new object[] {enemyPosition, rotationY});
				}
			}
		}
	}

	[RFC(113)]
	private void SharkSpawn(Vector3 position, float rotationY)
	{
		GameObject sharkObject = Instantiate(shark, position, Quaternion.Euler(0, rotationY, 0));
		// Superhot
		if (SuperhotMaterials.DoSuperhot)
		{
			SuperhotMaterials.ReplaceMaterials(sharkObject, EntityManager.Instance.superhotBody);
		}

		// Play noise
		JALVIRIOSoundManager.PlayOneShot(SharkBiteSound, position, null, 1f, 2.5f, 200f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
	}
}
