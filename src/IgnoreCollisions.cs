/*
 * Makes every pair of listed colliders that are non-null and enabled ignore each other, either in
 * Awake when doImmediately is set or one frame after Start otherwise. Each pair is visited twice,
 * once in each order.
 */
using System.Collections;
using UnityEngine;

public class IgnoreCollisions : MonoBehaviour
{
	public Collider[] ignoreColliders;

	public bool doImmediately;

	private void Awake()
	{
		if (!doImmediately)
		{
			return;
		}
		int numColliders = ignoreColliders.Length;
		for (int i = 0; i < numColliders; i++)
		{
			Collider collider = ignoreColliders[i];
			if (collider != null && collider.enabled)
			{
				for (int j = 0; j < numColliders; j++)
				{
					Collider collider2 = ignoreColliders[j];
					if (i != j && collider2 != null && collider2.enabled)
					{
						Physics.IgnoreCollision(collider, collider2);
					}
				}
			}
		}
	}

	private IEnumerator Start()
	{
		if (doImmediately)
		{
			yield break;
		}
		// Colliders are checked for enabled only after this one-frame wait, so ones enabled by
		// then are included.
		yield return null;
		int numColliders = ignoreColliders.Length;
		for (int i = 0; i < numColliders; i++)
		{
			Collider collider = ignoreColliders[i];
			if (collider != null && collider.enabled)
			{
				for (int j = 0; j < numColliders; j++)
				{
					Collider collider2 = ignoreColliders[j];
					if (i != j && collider2 != null && collider2.enabled)
					{
						Physics.IgnoreCollision(collider, collider2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Editor context-menu action that fills the list with every active collider on this object and
	/// its children.
	/// </summary>
	[ContextMenu("Add Child Colliders")]
	private void AddChildColliders()
	{
		ignoreColliders = GetComponentsInChildren<Collider>();
	}
}
