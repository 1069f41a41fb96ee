/*
 * One frame after start, clears the katana's enemy-pickup requirement under MacheteTime, then
 * removes this component.
 */
using System.Collections;
using UnityEngine;

public class KatanaWall : MonoBehaviour
{
	public Weapon katana;

	private IEnumerator Start()
	{
		yield return null;
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.MacheteTime))
		{
			katana.mustBePickedUpByEnemyFirst = false;
		}
		Object.Destroy(this);
	}
}
