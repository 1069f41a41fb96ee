using UnityEngine;

public class LevelEditorDoors : MonoBehaviour
{
	public GameObject GetDoor(int index)
	{
		// Negative indices are not checked and will throw.
		if (index < this.all.Length)
		{
			return this.all[index];
		}
		return null;
	}

	/// <summary>
	/// Returns the entry from proxies at the index of the matching door in all.
	/// </summary>
	public GameObject GetProxyForDoor(GameObject door)
	{
		int numDoors = this.all.Length;
		for (int i = 0; i < numDoors; i++)
		{
			if (this.all[i] == door)
			{
				return this.proxies[i];
			}
		}
		return null;
	}

	public GameObject[] singleDoors;

	public GameObject[] doubleDoors;

	[Header("Auto-Filled")]
	public GameObject[] all;

	public Texture2D[] icons;

	public GameObject[] proxies;

	public int[] indicesAll;

	public int[] indicesSingleDoors;

	public int[] indicesDoubleDoors;
}
