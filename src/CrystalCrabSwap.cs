/*
 * At start, gives the object a random uniform scale between 1.3 and 1.5.
 */
using System;
using UnityEngine;

public class CrystalCrabSwap : MonoBehaviour
{
	public void Start()
	{
		float scale = UnityEngine.Random.Range(1.3f, 1.5f);
		base.transform.localScale = new Vector3(scale, scale, scale);
	}
}
