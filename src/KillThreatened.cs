/*
 * When running as the multiplayer host, it waits until everyone is angry plus three more seconds.
 * It then kills each threatened enemy without granting power, but only if that enemy's threatener
 * is still alive. The threateners can't be knocked down until then, and elsewhere the coroutine
 * ends at once.
 */
using System.Collections;
using UnityEngine;

public class KillThreatened : MonoBehaviour
{
	public Enemy threatener1;
	public Enemy threatened1;
	public Enemy threatener2;
	public Enemy threatened2;

	private IEnumerator Start()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			threatener1.canBeKnockedDown = false;
			threatener2.canBeKnockedDown = false;

			while (EntityManager.EveryoneIsAngry == false)
			{
				yield return null;
			}

			yield return new WaitForSeconds(3f);

			if (threatener1.IsDeadOrWillDie() == false)
			{
				threatened1.addPowerOnDeath = false;

				threatened1.Kill(false);
			}

			if (threatener2.IsDeadOrWillDie() == false)
			{
				threatened2.addPowerOnDeath = false;

				threatened2.Kill(false);
			}

			threatener1.canBeKnockedDown = true;
			threatener2.canBeKnockedDown = true;

			Destroy(this);
		}
	}
}
