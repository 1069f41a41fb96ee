/*
 * Serialized lookup data for placing characters in the editor: enemy types with their settings and
 * looks, beneath options, rename choices, proxy objects and auto-filled tables of objects, icons
 * and index lists. Each EnemyType counts as human unless set otherwise.
 */
using System;
using UnityEngine;

public class LevelEditorCharacters : MonoBehaviour
{
	public LevelEditorCharacters.EnemyType[] enemyTypes;

	public BeneathEnemyInfo[] beneathOptions;

	public string[] renameOptions;

	public GameObject humanProxy;

	public GameObject[] beneathProxies;

	[Header("Auto-Filled")]
	public GameObject[] all;

	public Texture2D[] icons;

	public GameObject[] proxies;

	public int[] indicesAll;

	public int[] indicesHumans;

	public int[] indicesBeneath;

	[Serializable]
	public class EnemyType
	{
		public string name;

		public EnemySettings settings;

		public EnemyAppearance.EnumEnemyAppearance eAppearance;

		public GameObject enemyObject;

		public bool human = true;
	}
}
