/*
 * Component holding one assignable Transform reference, altarPosition, unset by default.
 */
using UnityEngine;

public class ModuleAltar : MonoBehaviour 
{
	public Transform altarPosition = null;
}
