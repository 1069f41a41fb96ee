/*
 * Destroys this component as soon as it is enabled, leaving the GameObject in place.
 */
using UnityEngine;

public class PTTRDecalSystemRenderer : MonoBehaviour
{
	public PTTRDecalSystem decalSystem;

	private void OnEnable()
	{
		Object.Destroy(this);
	}
}
