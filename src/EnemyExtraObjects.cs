/*
 * Asset-stored list of Enemy.ExtraObject entries.
 */
using UnityEngine;

public class EnemyExtraObjects : ScriptableObject
{
    public Enemy.ExtraObject[] extraObjects;
}
