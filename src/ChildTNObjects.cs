// The game's own component, absent from the first commit: written from its callers (NetObjectManager, VoxelObject, VoxelElement.Lifecycle).
using TNet;
using UnityEngine;

/// <summary>
/// On a networked prefab: the child TNObjects that get ids 1..n after the parent's id 0, the number of
/// extra net objects made at instantiation, and the ids stored in the scene for those extra objects.
/// </summary>
public class ChildTNObjects : MonoBehaviour
{
	public TNObject[] childTNObjects = new TNObject[0];

	public int additionalNumNetObjects;

	public uint[] sceneStoredAdditionalNetObjectIDs = new uint[0];

	public int numChildTNObjects
	{
		get
		{
			return childTNObjects.Length;
		}
	}
}
