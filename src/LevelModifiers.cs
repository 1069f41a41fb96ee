/*
 * Tracks which gameplay modifiers are switched on and decides whether each takes effect on the
 * current level. Active modifiers are kept in a list and in a parallel 64-bit mask with bit n set
 * for enum value n; AddModifier, RemoveModifier and ClearModifiers update both together.
 * IsModifierSet combines list membership with the level rules in AreModifiersAllowedOnLevel and,
 * on UGC levels, the allow list in CanUseModifierInUGCLevel.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;

public class LevelModifiers {
    [Beebyte.Obfuscator.SkipRename]
    public enum Modifier {
        None,
        RandomWeapons,
        NoWeapons,
        MacheteTime,
        OneHitKills,
        HardEnemies,
        UnlimitedPower,
        HiddenShotgun,
        NoSlowMo,
        HardHitter,
        ShockingTouch,
        RandomFriends,
        WeakEnemies,
        WeakPlayer,
        HiddenGun,
        Superhot,
        TopDown,
        Guns,
        LightsOut,
        LivingDead,
        SlowMoRun,
        ZeroG,
        SoftVoxels,
        BoomHands,
        Splatter,
        PunchingOnly,
        EveryoneHatesMe,
        Brawler,
        Vanguard,
        Warlock,
        Spectre,
        Corrupted,
    }

    public static bool ZeroG = false;

    /// <summary>
    /// One display name per enum member, in the same order, so ModifierNames[(int)m] labels m; Guns
    /// shows as Gun Show.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public static string[] ModifierNames = new string[] {
        "None",
        "Random Weapons",
        "No Weapons",
        "Machete Time",
        "One Hit Kills",
        "Hard Enemies",
        "Unlimited Power",
        "Hidden Shotgun",
        "No Slow Mo",
        "Hard Hitter",
        "Shocking Touch",
        "Random Friends",
        "Weak Enemies",
        "Weak Player",
        "Hidden Gun",
        "SUPERHOT",
        "Top Down",
        "Gun Show",
        "Lights Out",
        "Living Dead",
        "Slow Mo Run",
        "Zero G",
        "Soft Voxels",
        "Boom Hands",
        "Splatter",
        "Punching Only",
        "Everyone Hates Me",
        "Brawler",
        "Vanguard",
        "Warlock",
        "Spectre",
        "Corrupted"
    };

    /// <summary>
    /// Bit n mirrors whether value n is in ActiveModifiers; OneHitKills (4) alone gives 1 &lt;&lt;
    /// 4 = 16. Both fields are public, so writing either one directly breaks the pairing the
    /// methods below keep.
    /// </summary>
    public static ulong ModifiersBitmask = 0;
    public static List<Modifier> ActiveModifiers = new List<Modifier>();

    /// <summary>
    /// Duplicates are ignored, so the list holds each modifier at most once and RemoveModifier's
    /// single List.Remove clears it fully.
    /// </summary>
    public static void AddModifier(Modifier modifier) {        
        if (!ActiveModifiers.Contains(modifier)) {
            ActiveModifiers.Add(modifier);
            ModifiersBitmask |= (ulong)1 << (int)modifier;
        }
    }

    /// <summary>
    /// Clears one bit by ANDing with its complement: mask 48 with HardEnemies (bit value 32)
    /// removed becomes 16.
    /// </summary>
    public static void RemoveModifier(Modifier modifier) {
        if (ActiveModifiers.Contains(modifier)) {
            ActiveModifiers.Remove(modifier);
            ModifiersBitmask &= ~((ulong)1 << (int)modifier);
        }        
    }

    public static void ClearModifiers() {
        ModifiersBitmask = 0;
        ActiveModifiers.Clear();
    }

    public static void SetModifier(Modifier modifier, bool active) {
        if (active) {
            AddModifier(modifier);
        } else {
            RemoveModifier(modifier);
        }        
    }

    /// <summary>
    /// False in multiplayer, arena, endless arena, Beneath and the Sandbox level; otherwise true
    /// only in standard mode or on a UGC level.
    /// </summary>
    public static bool AreModifiersAllowedOnLevel() {
        return !NetworkManager.IsMultiplayer && 
            !GameManager.IsArena && !GameManager.IsEndlessArena &&
            !GameManager.IsBeneath && 
            GameManager.CurrentLevel != "Sandbox" &&
            (DifficultyManager.StandardMode || GameManager.IsUGC || 
            (GameManager.IsUGC && (LevelEditor.TestingLevel && LevelEditor.TestingWithCheats)));
    }

    /// <summary>
    /// skipCheck bypasses the level rules, but the modifier must still be in the list. On a UGC
    /// level it also needs the allow list unless the level is being tested with cheats, so an
    /// active OneHitKills there otherwise reads as not set.
    /// </summary>
    public static bool IsModifierSet(Modifier modifier, bool skipCheck=false) {        
        return (skipCheck || (AreModifiersAllowedOnLevel() && (!GameManager.IsUGC || ((LevelEditor.TestingLevel && LevelEditor.TestingWithCheats) || CanUseModifierInUGCLevel(modifier))))) && ActiveModifiers.Contains(modifier);
    }

    /// <summary>
    /// Returns true only for None, NoWeapons, NoSlowMo, WeakPlayer, Superhot, TopDown, SlowMoRun
    /// and EveryoneHatesMe; any member or value without a branch here is allowed.
    /// </summary>
    public static bool CanUseModifierInUGCLevel(Modifier modifier) {
        if (modifier == Modifier.RandomWeapons) {
            return false;
        } else if (modifier == Modifier.MacheteTime) {
            return false;
        } else if (modifier == Modifier.OneHitKills) {
            return false;
        } else if (modifier == Modifier.HardEnemies) {
            return false;
        } else if (modifier == Modifier.UnlimitedPower) {
            return false;
        } else if (modifier == Modifier.HiddenShotgun) {
            return false;
        } else if (modifier == Modifier.HardHitter) {
            return false;
        } else if (modifier == Modifier.ShockingTouch) {
            return false;
        } else if (modifier == Modifier.RandomFriends) {
            return false;
        } else if (modifier == Modifier.WeakEnemies) {
            return false;
        } else if (modifier == Modifier.HiddenGun) {
            return false;
        } else if (modifier == Modifier.Guns) {
            return false;
        } else if (modifier == Modifier.LightsOut) {
            return false;
        } else if (modifier == Modifier.LivingDead) {
            return false;
        } else if (modifier == Modifier.ZeroG) {
            return false;
        } else if (modifier == Modifier.SoftVoxels) {
            return false;
        } else if (modifier == Modifier.BoomHands) {
            return false;
        } else if (modifier == Modifier.Splatter) {
            return false;
        } else if (modifier == Modifier.PunchingOnly) {
            return false;
        } else if (modifier == Modifier.Brawler) {
            return false;
        } else if (modifier == Modifier.Vanguard) {
            return false;
        } else if (modifier == Modifier.Warlock) {
            return false;
        } else if (modifier == Modifier.Spectre) {
            return false;
        } else if (modifier == Modifier.Corrupted) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches the enum identifier, not the display name, ignoring case: hardenemies gives
    /// HardEnemies, but Hard Enemies gives None. A failed match also returns None. The index cast
    /// works because GetNames orders names by value and the values run 0 to 31 without gaps.
    /// </summary>
    public static Modifier FindModifierFromString(string modifierName) {
        string[] names = Enum.GetNames(typeof(Modifier));

        for (int i = 0, c = names.Length; i < c; ++i) {
            if (modifierName.ToLower() == names[i].ToLower()) {
                return (Modifier)i;
            }
        }

        return Modifier.None;
    }

    /// <summary>
    /// The array is sized for all active modifiers, so filtering for UGC leaves null slots at the
    /// end; read only the first numModifiersReturned. Active OneHitKills and TopDown, filtered,
    /// give [Top Down, null] and a count of 1.
    /// </summary>
    public static string[] GetActiveNames(bool isForUGCLevels, out int numModifiersReturned) {
        int count = ActiveModifiers.Count;

        string[] ret = new string[count];
        numModifiersReturned = 0;

        for (int i = 0; i < count; ++i) {
            if (!isForUGCLevels || CanUseModifierInUGCLevel(ActiveModifiers[i])) {
                ret[numModifiersReturned] = ModifierNames[(int)ActiveModifiers[i]];
                ++numModifiersReturned;
            }
        }

        return ret;
    }

    /// <summary>
    /// Counts the list directly, without the level checks IsModifierSet applies.
    /// </summary>
    public static bool AreAnyModifiersActive() {
        return ActiveModifiers.Count > 0;
    }
}
