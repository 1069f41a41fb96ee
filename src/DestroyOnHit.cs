/*
 * On the first collision, or a direct call to DoDestroy, it activates the listed objects and plays
 * a sound. It then either destroys the object or detaches it as a loose physics body, and finally
 * removes itself; hasDone makes all of this happen once.
 */
using UnityEngine;

public class DestroyOnHit : MonoBehaviour
{
	public bool destroyOnHit = true;

	public bool rigidbodyOnHit;

	public string soundNameToPlay = "MetalTapCollision";

	public GameObject[] activateOnHit;

	private SyncDoDestroyParent syncParent;

	private bool hasDone;

	private void OnEnable()
	{
	}

	private void OnCollisionEnter()
	{
		DoDestroy(trySync: true);
	}

	public void SetSyncParent(SyncDoDestroyParent newSyncParent)
	{
		syncParent = newSyncParent;
	}

	public void DoDestroy(bool trySync)
	{
		if (hasDone)
		{
			return;
		}
		hasDone = true;
		// A NaN position skips every effect and destroys the object.
		if (base.transform == null || float.IsNaN(base.transform.position.x))
		{
			if (base.gameObject)
			{
				Object.Destroy(base.gameObject);
			}
			return;
		}
		// trySync false lets a caller run the effects without notifying the sync parent.
		if (trySync && syncParent)
		{
			syncParent.ChildDestroyed(this);
		}
		for (int i = 0; i < activateOnHit.Length; i++)
		{
			activateOnHit[i].SetActive(value: true);
		}
		if (!string.IsNullOrEmpty(soundNameToPlay))
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(soundNameToPlay), base.transform.position);
		}
		if (destroyOnHit)
		{
			Object.Destroy(base.gameObject);
		}
		else if (rigidbodyOnHit)
		{
			Rigidbody rigidbody = GetComponent<Rigidbody>();
			if (!rigidbody)
			{
				rigidbody = base.gameObject.AddComponent<Rigidbody>();
			}
			else
			{
				rigidbody.isKinematic = false;
			}
			// The vertical range of -10 to 100 mostly throws the piece upward.
			rigidbody.AddForce(new Vector3(Random.Range(-100f, 100f), Random.Range(-10f, 100f), Random.Range(-100f, 100f)));
			rigidbody.AddTorque(new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)));
			base.gameObject.layer = LayerMask.NameToLayer("Default");
			base.transform.parent = null;
			ImpactEffects impactEffects = GetComponent<ImpactEffects>();
			if (impactEffects)
			{
				impactEffects.enabled = true;
			}
		}
		// Removing the component stops later collisions from doing anything.
		Object.Destroy(this);
	}
}
