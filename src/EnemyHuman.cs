/*
 * Declares an EnemyAnimated subtype that adds no members of its own.
 */
using UnityEngine;

public class EnemyHuman : EnemyAnimated
{

}
