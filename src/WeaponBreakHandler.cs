/*
 * Swaps this object's renderer to the given shared material, with no per-instance copy.
 */
using UnityEngine;

public class WeaponBreakHandler : MonoBehaviour {
	public void SetMaterial(Material material) {
		GetComponent<Renderer>().sharedMaterial = material;
	}
}
