/*
 * Hides a RawImage until EntityManager.EveryoneIsAngry becomes true, then shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideBeforeStart : MonoBehaviour
{
	public RawImage			behaviour;

	void OnEnable()
	{
		behaviour.enabled	= false;
	}

	void Update()
	{
		if ( EntityManager.EveryoneIsAngry )
		{
			behaviour.enabled	= true;
			// Removing this component stops further per-frame checks.
			Destroy(this);
		}
	}
}
