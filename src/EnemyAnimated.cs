/*
 * Adds no members; all behaviour comes from the Enemy base class.
 */
using UnityEngine;

public class EnemyAnimated : Enemy
{
}
