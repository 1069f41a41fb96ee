using UnityEngine;

/// <summary>
/// A data asset holding one arena challenge's definition.
/// </summary>
public class ArenaChallenge : ScriptableObject
{
	public Arena.Challenge challenge;
}
