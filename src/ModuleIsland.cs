/*
 * Offers spawn points from the transforms under a "Nodes" child and lets each be used once.
 * GetRandomNode picks an unused point facing a requested direction, and CreateNode instantiates a
 * prefab there.
 */
using UnityEngine;

public class ModuleIsland : MonoBehaviour
{
    public Transform[] nodeChildren;
	private Transform nodeParent;
	private bool[] nodesCreated;
	private int numNodeChildren;

	void Awake()
    {
		nodeParent = transform.Find("Nodes");
		if (nodeParent)
		{
			// The result includes nodeParent itself, which GetRandomNode skips.
			nodeChildren = nodeParent.GetComponentsInChildren<Transform>();
			numNodeChildren = nodeChildren.Length;
			nodesCreated = new bool[numNodeChildren];
		}
	}

	public GameObject CreateNode(int index, GameObject prefab)
	{
		GameObject node = null;

		if (!nodesCreated[index])
		{
			nodesCreated[index] = true;
			node = Instantiate(prefab, nodeChildren[index].position, nodeChildren[index].rotation);
		}
        else
        {
			Debug.LogError("Shouldnt be trying to create node that already exists! " + index, gameObject);
		}

		return node;
	}

	public int GetRandomNode(LevelRNG levelRNG, int direction, out Vector3 position)
    {
		int index = -1;
		position = new Vector3();
		int rng = levelRNG.Range(0, numNodeChildren);
		for (int i = 0; i < numNodeChildren; i++)
        {
			// Starts at a random offset and wraps: with 5 nodes, rng 3 scans 3, 4, 0, 1, 2.
			int j = (i + rng) % numNodeChildren;
			Transform child = nodeChildren[j];
			if (child == nodeParent || nodesCreated[j])
			{
				continue;
			}
				
			Vector3 forward = child.forward;
			// Directions 0 to 3 mean forward along +Z, +X, -Z and -X.
			if ((forward.z > 0.5f && direction == 0) ||
				(forward.x > 0.5f && direction == 1) ||
				(forward.z < -0.5f && direction == 2) ||
				(forward.x < -0.5f && direction == 3)
				)
			{
				index = j;
				position = child.position;
				break;
			}
		}
		// Returns -1 with a zero position when no unused node faces that way.
		return index;
	}
}
