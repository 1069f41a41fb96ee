/*
 * Declares a MonoBehaviour that has no members of its own.
 */
using UnityEngine;
using UnityEngine.AI;
using Unity.Mathematics;
using Unity.Collections;

public class ModuleNavmeshData : MonoBehaviour
{


}
