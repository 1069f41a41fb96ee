/*
 * Removes this component as soon as it wakes, leaving its GameObject in place.
 */
using UnityEngine;

public class XboxManagement : MonoBehaviour
{
	void Awake()
	{
		// Always destroy
		Destroy(this);
	}
}
