/*
 * Empty internal class with no members or state.
 */
using UnityEngine;

internal class PS5User
{
}
