/*
 * Links a set of DestroyOnHit children to this networked object, so a child destroyed locally is
 * destroyed for other players too. ChildDestroyed sends the child's array index, and the
 * SyncDestroy remote call destroys the child at that index with trySync false so the message is
 * not sent back.
 */
using TNet;
using UnityEngine;

public class SyncDoDestroyParent : MonoBehaviour
{
	public DestroyOnHit[] destroyOnHits;

	private TNObject tnObject;

	private void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
		int i = 0;
		for (int numDestroyOnHits = destroyOnHits.Length; i < numDestroyOnHits; i++)
		{
			if (destroyOnHits[i])
			{
				destroyOnHits[i].SetSyncParent(this);
			}
		}
	}

	public void ChildDestroyed(DestroyOnHit destroyThis)
	{
		int destroyedIndex = -1;
		int i = 0;
		for (int numDestroyOnHits = destroyOnHits.Length; i < numDestroyOnHits; i++)
		{
			if (destroyOnHits[i] == destroyThis)
			{
				destroyedIndex = i;
				break;
			}
		}
		// A child that is not in the array leaves the index at -1, and nothing is sent.
		if (destroyedIndex >= 0)
		{
			NetworkManager.Instance.TNObjectSendMessage(reliable: true, NetworkManager.SendTarget.Others, bufferTCP: false, null, tnObject, PTTRNet.RFC_SyncDestroyOnHit, new object[1] { destroyedIndex });
		}
	}

	[RFC(111)]
	private void SyncDestroy(int index)
	{
		if (index >= 0 && index < destroyOnHits.Length)
		{
			DestroyOnHit destroyOnHit = destroyOnHits[index];
			if (destroyOnHit)
			{
				destroyOnHit.DoDestroy(trySync: false);
			}
		}
	}
}
