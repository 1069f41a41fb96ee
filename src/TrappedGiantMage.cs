/*
 * Plays the death of a trapped mage: the tendrils dissolve, the staff falls free and the body
 * becomes a ragdoll. Kill is the entry point. On a multiplayer host it first broadcasts a sync
 * message, then runs KillRoutine locally, which creates its own material copy for the fade and
 * removes this component when done.
 */
using System;
using System.Collections;
using UnityEngine;

public class TrappedGiantMage : MonoBehaviour
{
	private void OnDestroy()
	{
		if (this.tendrilMat)
		{
			UnityEngine.Object.DestroyImmediate(this.tendrilMat);
			this.tendrilMat = null;
		}
	}

	[ContextMenu("Kill")]
	public void Kill()
	{
		// Only the host sends the sync message, so any other caller plays the death locally only.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_SyncTrappedMageDeath, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
		}
		base.StartCoroutine(this.KillRoutine());
	}

	private IEnumerator KillRoutine()
	{
		// Puts one copy of the first renderer's shared material into the first slot of every
		// tendril renderer, so a single _FadeAmount drives them all without editing the shared
		// asset. At least one tendril renderer is required.
		Material tendrilMat = new Material(this.tendrilRenderers[0].sharedMaterial);
		for (int i = 0; i < this.tendrilRenderers.Length; i++)
		{
			Material[] materials = this.tendrilRenderers[i].sharedMaterials;
			if (materials.Length == 1)
			{
				this.tendrilRenderers[i].sharedMaterial = tendrilMat;
			}
			else
			{
				materials[0] = tendrilMat;
				this.tendrilRenderers[i].sharedMaterials = materials;
			}
		}
		VoxelElement[] componentsInChildren = base.GetComponentsInChildren<VoxelElement>();
		int j = 0;
		int elementCount = componentsInChildren.Length;
		while (j < elementCount)
		{
			componentsInChildren[j].RemoveAllNonBone();
			j++;
		}
		bool droppedStaff = false;
		float t = 0f;
		while (t < 1f)
		{
			// t rises at 0.5 per second, so the fade lasts two seconds, and the staff is released
			// at t 0.4, about 0.8 seconds in.
			t += Time.deltaTime * 0.5f;
			if (t > 1f)
			{
				t = 1f;
			}
			if (!droppedStaff && t > 0.4f)
			{
				droppedStaff = true;
				this.staffWeapon.SetStatic(false);
				this.staffWeapon.mustBePickedUpByEnemyFirst = false;
				for (int k = 0; k < this.staffEnds.Length; k++)
				{
					this.staffEnds[k].isKinematic = false;
					// Unparented with the world pose kept, so the ends fall from where they are.
					this.staffEnds[k].transform.SetParent(null, true);
				}
			}
			tendrilMat.SetFloat("_FadeAmount", t);
			yield return null;
		}
		for (int k = 0; k < this.tendrilRenderers.Length; k++)
		{
			this.tendrilRenderers[k].enabled = false;
			UnityEngine.Object.Destroy(this.tendrilRenderers[k].gameObject);
		}
		// The material copy is destroyed only after every renderer using it has been disabled and
		// destroyed.
		if (tendrilMat)
		{
			UnityEngine.Object.DestroyImmediate(tendrilMat);
		}
		// Requires a Ragdoll on this object; this component is then removed, which also runs
		// OnDestroy.
		base.GetComponent<Ragdoll>().ForceRagdoll();
		UnityEngine.Object.Destroy(this);
		yield break;
	}

	public Renderer[] tendrilRenderers;

	private Material tendrilMat;

	public Rigidbody[] staffEnds;

	public Weapon staffWeapon;
}
