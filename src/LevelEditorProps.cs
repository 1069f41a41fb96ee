/*
 * Holds the level editor's prop prefabs in per-category arrays. The auto-filled arrays index the
 * props as a whole: proxies lines up with all, so GetProxyForProp finds a prop's position in all
 * by a linear search and returns the proxy at that position. GetProp returns null for an index
 * past the end of all. The FindIssues context menu logs each prop that carries a LogicLight but is
 * missing from the lights category.
 */
using UnityEngine;

public class LevelEditorProps : MonoBehaviour
{
	public GameObject[] bikerBar;

	public GameObject[] disco;

	public GameObject[] prison;

	public GameObject[] pirateCove;

	public GameObject[] saloon;

	public GameObject[] arena;

	public GameObject[] beneath;

	public GameObject[] lights;

	public GameObject[] misc;

	public GameObject[] other;

	[Header("Auto-Filled")]
	public GameObject[] all;

	public Texture2D[] icons;

	public GameObject[] proxies;

	public Vector3[] autoRotation;

	public int[] indicesAll;

	public int[] indicesBikerBar;

	public int[] indicesDisco;

	public int[] indicesPrison;

	public int[] indicesPirateCove;

	public int[] indicesSaloon;

	public int[] indicesArena;

	public int[] indicesBeneath;

	public int[] indicesLights;

	public int[] indicesMisc;

	public int[] indicesOther;

	public GameObject GetProp(int index)
	{
		if (index < all.Length)
		{
			return all[index];
		}
		return null;
	}

	public GameObject GetProxyForProp(GameObject prop)
	{
		for (int i = all.Length, j = 0; j < i; ++j)
		{
			if (all[j] == prop)
			{
				return proxies[j];
			}
		}

		return null;
	}

	[ContextMenu("Find Issues")]
	public void FindIssues()
	{
		for (int i = 0; i < all.Length; ++i)
		{
			if (all[i].GetComponent<LogicLight>())
			{
				bool inLights = false;
				for (int j = 0; j < lights.Length; ++j)
				{
					if (lights[j] == all[i])
					{
						inLights = true;
						break;
					}
				}
				if (!inLights)
				{
					Debug.Log("LogicLight " + i.ToString() + ": " + all[i] + " not in Lights category", all[i]);
				}
			}
		}
	}
}
