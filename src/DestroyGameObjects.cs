/*
 * On Awake, if enabled, destroys each listed game object, then disables and removes this
 * component.
 */
using UnityEngine;

public class DestroyGameObjects : MonoBehaviour
{
	public GameObject[] gameObjects;

	private void Awake()
	{
		if (base.enabled)
		{
			for (int i = 0; i < gameObjects.Length; i++)
			{
				Object.Destroy(gameObjects[i]);
			}
		}
		base.enabled = false;
		Object.Destroy(this);
	}

	private void Start()
	{
	}
}
