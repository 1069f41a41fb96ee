/*
 * Destroys its own game object on the first frame EntityManager.EveryoneIsAngry is true.
 */
using UnityEngine;

public class DeleteOnStartCombat : MonoBehaviour
{
	private void Update()
	{
		if (EntityManager.EveryoneIsAngry)
		{
			Object.Destroy(base.gameObject);
		}
	}
}
