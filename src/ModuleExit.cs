/*
 * Serializable module exit: position, facing direction defaulting to +X, integer offset.
 */
using UnityEngine;

[System.Serializable]
public class ModuleExit
{
	public Vector3 position;
	public Vector3 direction = new Vector3(1, 0, 0);
	public int offset;
}
