/*
 * Holds the weapon and projectile sound setup: event names, the SoundLibrary.Sound looked up for
 * each, the parameter names each event takes, and enums whose integer values are sent as those
 * parameters. InitGlobals must run before the Sound fields are used, as they stay null until it
 * resolves each event name through SoundLibrary.GetSound; it also builds a name string for each
 * enum member. Each Get...Values method writes its arguments as floats into one static array per
 * event, in the order of that event's ...Params names, and returns that array.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class WeaponSoundData {
    
    /// <summary>
    /// Eight general weapon events; the player set below mirrors them except bounce, which has no
    /// player variant.
    /// </summary>
    public const string EventWeaponAttack   = "weapon_attack";
    public const string EventWeaponThrow    = "weapon_throw";
    public const string EventWeaponSwoosh   = "weapon_swoosh";
    public const string EventWeaponBounce   = "weapon_bounce";
    public const string EventWeaponPickup   = "weapon_pickup";
    public const string EventWeaponBreak    = "weapon_break";
    public const string EventWeaponBlock    = "weapon_block";
    public const string EventWeaponReload   = "weapon_reload";

    public const string EventPlayerWeaponAttack   = "player_weapon_attack"; 
    public const string EventPlayerWeaponThrow    = "player_weapon_throw";
    public const string EventPlayerWeaponSwoosh   = "player_weapon_swoosh";
    public const string EventPlayerWeaponPickup   = "player_weapon_pickup";
    public const string EventPlayerWeaponBreak    = "player_weapon_break";
    public const string EventPlayerWeaponBlock    = "player_weapon_block";
    public const string EventPlayerWeaponReload   = "player_weapon_reload";

    public const string EventProjectileHit        = "projectile_hit";
    public const string EventProjectileInFlight   = "projectile_inflight";

    /// <summary>
    /// Null until InitGlobals assigns each from its matching Event name.
    /// </summary>
    public static SoundLibrary.Sound SoundWeaponAttack;
    public static SoundLibrary.Sound SoundWeaponThrow;
    public static SoundLibrary.Sound SoundWeaponSwoosh;
    public static SoundLibrary.Sound SoundWeaponBounce;
    public static SoundLibrary.Sound SoundWeaponPickup;
    public static SoundLibrary.Sound SoundWeaponBreak;
    public static SoundLibrary.Sound SoundWeaponBlock;
    public static SoundLibrary.Sound SoundWeaponReload;

    public static SoundLibrary.Sound SoundPlayerWeaponAttack;
    public static SoundLibrary.Sound SoundPlayerWeaponThrow;
    public static SoundLibrary.Sound SoundPlayerWeaponSwoosh;
    public static SoundLibrary.Sound SoundPlayerWeaponPickup;
    public static SoundLibrary.Sound SoundPlayerWeaponBreak;
    public static SoundLibrary.Sound SoundPlayerWeaponBlock;
    public static SoundLibrary.Sound SoundPlayerWeaponReload;

    public static SoundLibrary.Sound SoundProjectileHit;
    public static SoundLibrary.Sound SoundProjectileInFlight;

    /// <summary>
    /// Position matters: entry i names the value the matching Get...Values method writes at index
    /// i, so "flamingType" here pairs with index 2, which is filled from flamingAsFloat.
    /// </summary>
    public static string[] WeaponAttackParams = { "weaponType", "swingType", "flamingType", "headHit", "isPlayer" };
    public static string[] WeaponReloadParams = { "weaponType", "flamingType"};
    public static string[] WeaponThrowParams = { "throwType", "flamingType" };
    public static string[] WeaponSwooshParams = { "swooshType", "swingType", "flamingType", "isPlayer", "attackSpeed" };
    /// <summary>
    /// SurfaceType receives the integer value of a SoundSurface.SurfaceType, and velocity is passed
    /// through unscaled.
    /// </summary>
    public static string[] WeaponBounceParams = { "bounceType", "SurfaceType", "flamingType", "velocity", "isStuck" };
    public static string[] WeaponPickupParams = { "pickupType", "flamingType", "isPlayer" };
    public static string[] WeaponBreakParams = { "breakType", "flamingType", "isPlayer" };
    public static string[] WeaponBlockParams = { "blockType", "flamingType", "isPlayer" };

    /// <summary>
    /// playerHit and environmentHit are sent as 1 or 0.
    /// </summary>
    public static string[] ProjectileHitParams = { "projectileType", "playerHit", "SurfaceType", "environmentHit" }; 
    public static string[] ProjectileInFlightParams = { "projectileType" };

    /// <summary>
    /// Members are sent by position, so inserting or reordering them changes the number a sound
    /// receives; Sword is 3, and NUMVALUES is 30 and sizes WeaponTypeStrings, so it must stay last.
    /// </summary>
    [Skip]
    public enum WeaponType
    {
        None,
        Club,
        Dagger,
        Sword,
        Axe,
        AxeSmall,
        CrossbowFire,
        ClubGlass,
        DoubleShotgunFire,
        ElectricBaton,
        HarpoongunFire,
        LaserKatana,
        PiratePistolFire,
        RangedTaserFire,
        ShackleNunchuks,
        ShotgunFire,
        SpeargunFire,
        TripleCrossbowFire,
        Punch,
        Kick,
        Guitar,
        Fruit,
        Ball,
        RevolverFire,
        AK47Fire,
        M4Fire,
        Mic,
        MutantArm,
        GiantMageStaff,
        NailgunFire,
        NUMVALUES
    }

    /// <summary>
    /// Has no None member, so Stab is 0 and is also the default value.
    /// </summary>
    [Skip]
    public enum SwingType
    {
        Stab,
        Swing,
        Overhead,
        NUMVALUES
    }
    /// <summary>
    /// Its numbering matches ThrowSound's by position up to LaserKatana at 10, then diverges:
    /// ShackleNunchuks is 11 here and 12 in ThrowSound, so values of the two types are not
    /// interchangeable.
    /// </summary>
    [Skip]
    public enum SwooshSound
    {
        None,
        Thin,
        Medium,
        Large,
        SharpSmall,
        SharpMedium,
        SharpLarge,
        Flaming,
        BlackKatana,
        EletricBaton,
        LaserKatana,
        ShackleNunchuks,
        Small,
        NUMVALUES
    }

    [Skip]
    public enum ThrowSound
    {
        None,
        Thin,
        Medium,
        Large,
        SharpSmall,
        SharpMedium,
        SharpLarge,
        Flaming,
        BlackKatana,
        ElectricBaton,
        LaserKatana,
        Heart,
        ShackleNunchuks,
        NUMVALUES
    }

    /// <summary>
    /// BlockSound has the same members in the same order, so their values coincide; PickupSound
    /// matches the first nine positions.
    /// </summary>
    [Skip]
    public enum BounceSound
    {
        None,
        WoodSmall,
        WoodLarge,
        MetalSmall,
        MetalLarge,
        GlassSmall,
        GlassLarge,
        Flesh,
        ShackleNunchuks,
        Guitar,
        Fruit,
        Ball,
        NUMVALUES
    }

    /// <summary>
    /// Has no Flesh member, so from ShackleNunchuks on its values are one lower than BounceSound's:
    /// Guitar is 8 here and 9 there.
    /// </summary>
    [Skip]
    public enum BreakSound
    {
        None,
        WoodSimple,
        WoodComplex,
        MetalSimple,
        MetalComplex,
        GlassSimple,
        GlassComplex,
        ShackleNunchuks,
        Guitar,
        Fruit,
        Ball,
        NUMVALUES
    }

    [Skip]
    public enum PickupSound
    {
        None,
        WoodSmall,
        WoodLarge,
        MetalSmall,
        MetalLarge,
        GlassSmall,
        GlassLarge,
        Flesh,
        ShackleNunchuks,
        NUMVALUES
    }

    [Skip]
    public enum BlockSound
    {
        None,
        WoodSmall,
        WoodLarge,
        MetalSmall,
        MetalLarge,
        GlassSmall,
        GlassLarge,
        Flesh,
        ShackleNunchuks,
        Guitar,
        Fruit,
        Ball,
        NUMVALUES
    }

    /// <summary>
    /// Set at the start of InitGlobals, so later calls return immediately even if the first call
    /// stopped partway through.
    /// </summary>
    static bool Initialised = false;
    public static void InitGlobals() {
        if (!Initialised)
        {
            Initialised = true;

            SoundWeaponAttack       = SoundLibrary.GetSound(EventWeaponAttack);
            SoundWeaponThrow        = SoundLibrary.GetSound(EventWeaponThrow);
            SoundWeaponSwoosh       = SoundLibrary.GetSound(EventWeaponSwoosh);
            SoundWeaponBounce       = SoundLibrary.GetSound(EventWeaponBounce);
            SoundWeaponPickup       = SoundLibrary.GetSound(EventWeaponPickup);
            SoundWeaponBreak        = SoundLibrary.GetSound(EventWeaponBreak);
            SoundWeaponBlock        = SoundLibrary.GetSound(EventWeaponBlock);
            SoundWeaponReload       = SoundLibrary.GetSound(EventWeaponReload);

            SoundPlayerWeaponAttack = SoundLibrary.GetSound(EventPlayerWeaponAttack);
            SoundPlayerWeaponThrow  = SoundLibrary.GetSound(EventPlayerWeaponThrow);
            SoundPlayerWeaponSwoosh = SoundLibrary.GetSound(EventPlayerWeaponSwoosh);
            SoundPlayerWeaponPickup = SoundLibrary.GetSound(EventPlayerWeaponPickup);
            SoundPlayerWeaponBreak  = SoundLibrary.GetSound(EventPlayerWeaponBreak);
            SoundPlayerWeaponBlock  = SoundLibrary.GetSound(EventPlayerWeaponBlock);
            SoundPlayerWeaponReload = SoundLibrary.GetSound(EventPlayerWeaponReload);

            SoundProjectileHit      = SoundLibrary.GetSound(EventProjectileHit);
            SoundProjectileInFlight = SoundLibrary.GetSound(EventProjectileInFlight);

            // Each array is indexed by enum value and sized by NUMVALUES; WeaponTypeStrings holds
            // 30 names, and WeaponTypeStrings[3] is "Sword".
            WeaponTypeStrings = new string[(int)WeaponType.NUMVALUES];
            for(int i = 0; i<(int)WeaponType.NUMVALUES;++i)
            {
                WeaponTypeStrings[i] = ((WeaponType)i).ToString();
            }

            SwooshSoundStrings = new string[(int)SwooshSound.NUMVALUES];
            for(int i = 0; i<(int)SwooshSound.NUMVALUES;++i)
            {
                SwooshSoundStrings[i] = ((SwooshSound)i).ToString();
            }

            BounceSoundStrings = new string[(int)BounceSound.NUMVALUES];
            for(int i = 0; i<(int)BounceSound.NUMVALUES;++i)
            {
                BounceSoundStrings[i] = ((BounceSound)i).ToString();
            }

            ThrowSoundStrings = new string[(int)ThrowSound.NUMVALUES];
            for(int i = 0; i<(int)ThrowSound.NUMVALUES;++i)
            {
                ThrowSoundStrings[i] = ((ThrowSound)i).ToString();
            }

            BreakSoundStrings = new string[(int)BreakSound.NUMVALUES];
            for(int i = 0; i<(int)BreakSound.NUMVALUES;++i)
            {
                BreakSoundStrings[i] = ((BreakSound)i).ToString();
            }

            BlockSoundStrings = new string[(int)BlockSound.NUMVALUES];
            for(int i = 0; i<(int)BlockSound.NUMVALUES;++i)
            {
                BlockSoundStrings[i] = ((BlockSound)i).ToString();
            }

            PickupSoundStrings = new string[(int)PickupSound.NUMVALUES];
            for(int i = 0; i<(int)PickupSound.NUMVALUES;++i)
            {
                PickupSoundStrings[i] = ((PickupSound)i).ToString();
            }

            // SwingType has no None, so this array starts with "Stab".
            SwingTypeStrings = new string[(int)SwingType.NUMVALUES];
            for(int i = 0; i<(int)SwingType.NUMVALUES;++i)
            {
                SwingTypeStrings[i] = ((SwingType)i).ToString();
            }
        }
    }

    /// <summary>
    /// Returns the shared buffer, not a copy, so a later GetAttackValues call overwrites what an
    /// earlier caller holds. Sword, Overhead, flaming 0.5, head hit and not player give {3, 2, 0.5,
    /// 1, 0}.
    /// </summary>
    public static float[] GetAttackValues(WeaponType weaponType, SwingType swingType, float flamingAsFloat = 0f, bool headHit = false, bool isPlayer = false)
    {
        WeaponAttackParamValues[0] = (int)weaponType;
        WeaponAttackParamValues[1] = (int)swingType;
        WeaponAttackParamValues[2] = flamingAsFloat;
        WeaponAttackParamValues[3] = headHit ? 1.0f : 0.0f;
        WeaponAttackParamValues[4] = isPlayer ? 1.0f : 0.0f;

        return WeaponAttackParamValues;
    }

    /// <summary>
    /// The weapon's enum value goes first, followed by flamingAsFloat unchanged.
    /// </summary>
    public static float[] GetReloadValues(WeaponType weaponType, float flamingAsFloat)
    {
        WeaponReloadParamValues[0] = (int)weaponType;
        WeaponReloadParamValues[1] = flamingAsFloat;

        return WeaponReloadParamValues;
    }

    /// <summary>
    /// Takes a ThrowSound rather than a WeaponType, matching the throwType parameter name.
    /// </summary>
    public static float[] GetThrowValues(ThrowSound throwSound, float flamingAsFloat)
    {
        WeaponThrowParamValues[0] = (int)throwSound;
        WeaponThrowParamValues[1] = flamingAsFloat;

        return WeaponThrowParamValues;
    }

    /// <summary>
    /// isPlayer sits at index 3 here, before attackSpeed, whereas in the attack event it comes
    /// last.
    /// </summary>
    public static float[] GetSwooshValues(SwooshSound swooshType, SwingType swingType, float flamingAsFloat, bool isPlayer, float attackSpeed)
    {
        WeaponSwooshParamValues[0] = (int)swooshType;
        WeaponSwooshParamValues[1] = (int)swingType;
        WeaponSwooshParamValues[2] = flamingAsFloat;
        WeaponSwooshParamValues[3] = isPlayer ? 1.0f : 0.0f;
        WeaponSwooshParamValues[4] = attackSpeed;

        return WeaponSwooshParamValues;
    }

    /// <summary>
    /// The surface's enum value goes at index 1, between the bounce type and the flaming value.
    /// </summary>
    public static float[] GetBounceValues(BounceSound bounceType, SoundSurface.SurfaceType surfaceType, float flamingAsFloat, float velocity, bool isStuck)
    {
        WeaponBounceParamValues[0] = (int)bounceType;
        WeaponBounceParamValues[1] = (int)surfaceType;
        WeaponBounceParamValues[2] = flamingAsFloat;
        WeaponBounceParamValues[3] = velocity;
        WeaponBounceParamValues[4] = isStuck ? 1.0f : 0.0f;

        return WeaponBounceParamValues;
    }

    /// <summary>
    /// Break, block and pickup share one layout: type value, flaming value, then 1 or 0 for
    /// isPlayer.
    /// </summary>
    public static float[] GetBreakValues(BreakSound breakType, float flamingAsFloat, bool isPlayer)
    {
        WeaponBreakParamValues[0] = (int)breakType;
        WeaponBreakParamValues[1] = flamingAsFloat;
        WeaponBreakParamValues[2] = isPlayer ? 1.0f : 0.0f;

        return WeaponBreakParamValues;
    }

    public static float[] GetBlockValues(BlockSound blockType, float flamingAsFloat, bool isPlayer)
    {
        WeaponBlockParamValues[0] = (int)blockType;
        WeaponBlockParamValues[1] = flamingAsFloat;
        WeaponBlockParamValues[2] = isPlayer ? 1.0f : 0.0f;

        return WeaponBlockParamValues;
    }

    public static float[] GetPickupValues(PickupSound pickupType, float flamingAsFloat, bool isPlayer)
    {
        WeaponPickupParamValues[0] = (int)pickupType;
        WeaponPickupParamValues[1] = flamingAsFloat;
        WeaponPickupParamValues[2] = isPlayer ? 1.0f : 0.0f;

        return WeaponPickupParamValues;
    }

    /// <summary>
    /// Unlike the weapon events this takes a Bullet.SoundType; the 1 or 0 integers become floats on
    /// assignment.
    /// </summary>
    public static float[] GetProjectileHitValues(Bullet.SoundType projectileSoundType, bool hitPlayer, SoundSurface.SurfaceType surfaceType, bool environmentHit)
    {
        ProjectileHitParamValues[0] = (int)projectileSoundType;
        ProjectileHitParamValues[1] = hitPlayer ? 1 : 0;
        ProjectileHitParamValues[2] = (int)surfaceType;
        ProjectileHitParamValues[3] = environmentHit ? 1 : 0;

        return ProjectileHitParamValues;
    }

    /// <summary>
    /// Fills the single projectileType slot and returns the same array on each call.
    /// </summary>
    public static float[] GetProjectileInFlightValues(Bullet.SoundType projectileSoundType)
    {
        ProjectileInFlightParamValues[0] = (int)projectileSoundType;

        return ProjectileInFlightParamValues;
    }

    /// <summary>
    /// Filled by InitGlobals and null before it runs.
    /// </summary>
    private static string[] WeaponTypeStrings;
    private static string[] SwooshSoundStrings;
    private static string[] BounceSoundStrings;
    private static string[] ThrowSoundStrings;
    private static string[] BreakSoundStrings;
    private static string[] BlockSoundStrings;
    private static string[] PickupSoundStrings;
    private static string[] SwingTypeStrings;

    /// <summary>
    /// Lengths equal those of the matching Params arrays (5, 2, 2, 5, 5, 3, 3, 3, 4, 1). They are
    /// created with the class, so the Get...Values methods work even before InitGlobals runs.
    /// </summary>
    private static float[] WeaponAttackParamValues = new float[5];
    private static float[] WeaponReloadParamValues = new float[2];
    private static float[] WeaponThrowParamValues = new float[2];
    private static float[] WeaponSwooshParamValues = new float[5];
    private static float[] WeaponBounceParamValues = new float[5];
    private static float[] WeaponPickupParamValues = new float[3];
    private static float[] WeaponBreakParamValues = new float[3];
    private static float[] WeaponBlockParamValues = new float[3];
    private static float[] ProjectileHitParamValues = new float[4];
    private static float[] ProjectileInFlightParamValues = new float[1];
}
