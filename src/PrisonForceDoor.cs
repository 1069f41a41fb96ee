/*
 * On the host or in single player, watches a guarded enemy and blasts this door off once he joins
 * combat or level combat time passes 200 seconds. If the solitary doors are open or the enemy is
 * dead, it instead removes the door logic and the linked destroy object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class PrisonForceDoor : MonoBehaviour
{
	public Enemy enemy;
	public GameObject destroy;
    
	private bool boom;

	private void OnEnable()
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Destroy(this);
		}
	}

	private void Update()
	{
		if (SolitaryDoors.DoorsOpen ||
            enemy.isDead)
		{
			Destroy(destroy);
			Destroy(this);
		}

		else if (boom == false)
		{
			if (GameManager.LevelTimeInCombat > 200f ||
				enemy.inCombat)
			{
				// A knocked-down enemy delays the blast, and boom stops the blast from starting
				// twice.
				if (enemy.IsKnockedDown == false)
				{
					enemy.StartCombat(0.3f, true, 15f);

					boom = true;
					StartCoroutine(BoomGoesTheDoor());
				}
			}
		}
	}

	/// <summary>
	/// If Update destroys this component during the one-second wait, the coroutine stops with it
	/// and the door stays in place.
	/// </summary>
	private IEnumerator BoomGoesTheDoor()
	{
		yield return new WaitForSeconds(1f);

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PrisonBigGuyDoorRemoved"), transform.position);

		if (SolitaryDoors.DoorsOpen == false)
		{
			transform.parent = null;

			// Set some physic settings to make the door blow off
			Rigidbody rigidbody = GetComponent<Rigidbody>();
			rigidbody.useGravity = true;
			rigidbody.isKinematic = false;
			// Add some real force away from the enemy
			rigidbody.AddForce(Vector3.right * Random.Range(50f, 150f), ForceMode.Impulse);

			GetComponent<ImpactEffects>().enabled = true;
			Destroy(GetComponentInChildren<NavMeshObstacle>());
		}

		Destroy(destroy);
		Destroy(this);
	}
}
