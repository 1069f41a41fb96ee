using UnityEngine;
using UnityEngine.UI;

/*
 * this is the shield
 */
public class Shield : Weapon
{
	/// <summary>
	/// Two material flags for the inspector; this class adds no behaviour.
	/// </summary>
	public bool shieldIsWood;
	public bool shieldIsISLArtifact;
}
