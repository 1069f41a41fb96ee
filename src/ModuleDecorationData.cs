/*
 * Holds prop and enemy Area arrays; Module.CreateDecoration reads this from the spawned
 * decoration's root.
 */
using UnityEngine;

public class ModuleDecorationData : MonoBehaviour
{
	public Area[] propAreas;
	public Area[] enemyAreas;
}
