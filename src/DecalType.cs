/*
 * Serializable per-kind decal settings: name, lifetime, size, material.
 */
using System;
using UnityEngine;

[Serializable]
public class DecalType
{
	public string name = "";

	public float lifeTime = 15f;

	public Vector3 size = Vector3.one;

	public Material decalMaterial;
}
