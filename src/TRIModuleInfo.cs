/*
 * Holds an enemy count and a pursuer position for a module.
 */
using UnityEngine;

public class TRIModuleInfo : MonoBehaviour
{
    public int numEnemies;
    public Transform pursuerPosition;
}
