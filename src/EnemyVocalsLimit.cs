using System;

/// <summary>
/// Caps how many voice lines of one kind enemies may play within range of each other (EnemyManager.CanVocalise).
/// </summary>
[Serializable]
public class EnemyVocalsLimit
{
	public bool active;
	public float range;
	public float vocalLifetime;
	public int maxVocalsInRange;
}
