/// <summary>
/// Holds the game's cheat flags as static state shared by the whole process. The Invincibility,
/// AlwaysKOKick, EnemiesKillEachother, WeakEnemies and WeakPlayer getters read false while
/// DifficultyManager.ChallengeMode is set. Their setters still store the value, so it shows again
/// once challenge mode is off. ResetToDefaults rebuilds the flags from LevelModifiers. When a level
/// is tested with cheats, it first rewrites the modifier set so the later reads pick up the cheat
/// modifiers. EnemiesIgnorePlayer and OneHitKills are plain public fields with no challenge-mode
/// gating.
/// </summary>
[Beebyte.Obfuscator.Skip]
public class CheatsManager
{
	static bool InvincibilityVal = false;
	static bool UnlimitedPowerVal = false;
	static bool UnbreakableWeaponsVal = false;
	static bool UnlimitedAmmoVal = false;
	static bool AlwaysKOKickVal = false;
	public static bool EnemiesIgnorePlayer = false;
	static bool EnemiesKillEachotherVal = false;
	public static bool OneHitKills = false;
	static bool WeakEnemiesVal = false;
	static bool WeakPlayerVal = false;
	
	public static bool Invincibility
	{
		// Challenge mode hides the stored value without clearing it. For example, set true, enter
		// challenge mode and this reads false; leave challenge mode and it reads true again.
		get { return (DifficultyManager.ChallengeMode) ? false : InvincibilityVal; }
		set { InvincibilityVal = value; }
	}
	public static bool UnlimitedPower
	{
		get { return UnlimitedPowerVal; }
		set { UnlimitedPowerVal = value; }
	}
	public static bool UnbreakableWeapons
	{
		get { return UnbreakableWeaponsVal; }
		set { UnbreakableWeaponsVal = value; }
	}
	public static bool UnlimitedAmmo
	{
		get { return UnlimitedAmmoVal; }
		set { UnlimitedAmmoVal = value; }
	}
	public static bool AlwaysKOKick
	{
		get { return (DifficultyManager.ChallengeMode) ? false : AlwaysKOKickVal; }
		set { AlwaysKOKickVal = value; }
	}
	public static bool EnemiesKillEachother
	{
		get { return (DifficultyManager.ChallengeMode) ? false : EnemiesKillEachotherVal; }
		set { EnemiesKillEachotherVal = value; }
	}
	public static bool WeakEnemies
	{
		get { return (DifficultyManager.ChallengeMode) ? false : WeakEnemiesVal; }
		set { WeakEnemiesVal = value; }
	}
	public static bool WeakPlayer
	{
		get { return (DifficultyManager.ChallengeMode) ? false : WeakPlayerVal; }
		set { WeakPlayerVal = value; }
	}

	public static void ResetToDefaults()
	{
		// Invincibility is cleared outside user levels and when testing without cheats; in a user level not under test it
		// keeps its previous value.
		if (!GameManager.IsUGC)
		{
			Invincibility = false;
		}
		else
		{
			if (LevelEditor.TestingLevel)
			{
				if (LevelEditor.TestingWithCheats)
				{
					// ClearModifiers runs before the two AddModifier calls, so the IsModifierSet
					// reads below see WeakEnemies and UnlimitedPower as set, and Guns and
					// WeakPlayer only if the clear left them.
					Invincibility = true;
					LevelModifiers.ClearModifiers();
					LevelModifiers.AddModifier(LevelModifiers.Modifier.WeakEnemies);
					LevelModifiers.AddModifier(LevelModifiers.Modifier.UnlimitedPower);
				}
				else
				{
					Invincibility = false;
					LevelModifiers.ClearModifiers();
				}
			}
		}

		// These reads come after any modifier edits above. In a test without cheats, the modifiers
		// were just cleared, so these reads come back false if ClearModifiers empties the set.
		UnlimitedPower = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower);
		UnbreakableWeapons = false;
		UnlimitedAmmo = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Guns);
		AlwaysKOKick = false;
		EnemiesIgnorePlayer = false;
		EnemiesKillEachother = false;
		OneHitKills = false;
		WeakEnemies = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.WeakEnemies);
		WeakPlayer = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.WeakPlayer);
	}
}
