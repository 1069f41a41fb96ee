/*
 * Has no members, so attaching it adds nothing but its presence.
 */
using UnityEngine;

public class DontAddJoint : MonoBehaviour
{
}
