/*
 * Holds a list of transforms for other code to read; it has no behaviour of its own.
 */
using UnityEngine;

public class IgnoreCollisionsForVoxelObject : MonoBehaviour
{
	public Transform[] ignoreColliders;
}
