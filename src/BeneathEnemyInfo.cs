/*
 * Asset storing enemy type, settings, weapon and appearance arrays with a difficulty value.
 */
using System;
using UnityEngine;

public class BeneathEnemyInfo : ScriptableObject {

	public Enemy.Type[] enemyType;
	public EnemySettings[] enemySettings;
	public WeaponInfo[] enemyWeaponI;
	public EnemyAppearance.EnumEnemyAppearance[] enemyAppearanceOptions;
	public float difficulty = 1;
}
