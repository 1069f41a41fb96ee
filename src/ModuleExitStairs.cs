/*
 * Component holding transforms for a stair exit's zone and door points.
 */
using UnityEngine;

public class ModuleExitStairs : MonoBehaviour
{
    public Transform exitZonePoint;
    public Transform exitDoorPoint;
}
