/*
 * Holds a spawn chance value, which defaults to 1.
 */
using UnityEngine;

public class BeneathDecorationFeature : MonoBehaviour
{
    public float spawnChance = 1;
}
