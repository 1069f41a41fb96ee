/*
 * Holds anchor transforms for the starting weapon, shield, island artifact and three starting
 * items.
 */
using UnityEngine;

public class StartRoom : MonoBehaviour
{
    public Transform startWeaponPoint;
    public Transform startShieldPoint;
    public Transform islandArtifactPoint;
    public Transform startingItem1;
    public Transform startingItem2;
    public Transform startingItem3;
}
