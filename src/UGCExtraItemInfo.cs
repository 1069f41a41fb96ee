/*
 * Keeps a shared table of default editable parameters for weapons and props, and builds level
 * editor fields from it. Each entry has a version byte and lists of float, int and string
 * parameters. Entries are keyed by a single uint: a weapon index is used as it is, and a prop
 * index has 5000 added. SetupDefaults fills the table and must run before any lookup can succeed.
 * SetupCustomFields then finds the entry for the selected weapon or prop, gets that object's
 * stored values from the current level, and adds editor fields in the order ints, floats, strings.
 * ResolveVersionConflict lowers the expected int count when the music logic prop or a primitive
 * shape is read from data saved at version 1.
 */
using System.Collections.Generic;

/// <summary>
/// Has only static members, so every caller reads and writes the same Defaults table.
/// </summary>
public class UGCExtraItemInfo
{
    /// <summary>
    /// Keys come from GetDefaultValueId, not from raw object indices. The table is empty until
    /// SetupDefaults runs. It is public and mutable, so any caller can replace an entry.
    /// </summary>
    public static Dictionary<uint, UGCExtraObjectInfo> Defaults = new();

    /// <summary>
    /// This offset is added to every prop index. Weapon indices must stay below 5000 to keep the
    /// two key ranges apart: for example, weapon 5077 and prop 77 would both map to key 5077.
    /// </summary>
    private const uint MaxWeapons = 5000;

    /// <summary>
    /// Weapon and prop constants reuse the same numbers. For example, 77 is both the pirate pistol
    /// and the spotlight, and 108 is both the double shotgun and the spike pillar. They only become
    /// distinct keys when passed to GetDefaultValueId through the matching named argument.
    /// </summary>
    public const ushort Weapon_Shotgun = 58;
    public const ushort Weapon_PiratePistol = 77;
    public const ushort Weapon_Speargun = 129;
    public const ushort Weapon_HarpoonGun = 112;
    public const ushort Weapon_Crossbow = 98;
    public const ushort Weapon_TripleCrossbow = 131;
    public const ushort Weapon_RangedTaser = 122;
    public const ushort Weapon_DoubleShotgun = 108;
    public const ushort Weapon_Revolver = 154;
    public const ushort Weapon_AK47 = 191;
    public const ushort Weapon_M4 = 192;
    public const ushort Weapon_Nailgun = 193;

    /// <summary>
    /// Prop indices are declared as ushort and are widened to int when passed to GetDefaultValueId.
    /// The list is not sorted, so check the whole list for a reused number before adding a new
    /// prop.
    /// </summary>
    public const ushort Prop_LogicTimer = 103;
    public const ushort Prop_TrapBlades = 104;
    public const ushort Prop_TrapDirectionalFlameThrower = 105;
    public const ushort Prop_TrapFirePit = 106;
    public const ushort Prop_TrapGroundSpikes = 107;
    public const ushort Prop_TrapSpikePillar = 108;
    public const ushort Prop_LogicMusic = 134;
    public const ushort Prop_LogicEnemyTracker = 410;
    public const ushort Prop_LevelEditorText = 491;
    public const ushort Prop_PrimitiveCube = 392;
    public const ushort Prop_PrimitiveSphere = 393;
    public const ushort Prop_PrimitiveQuad = 394;
    public const ushort Prop_PrimitiveCapsule = 395;
    public const ushort Prop_PrimitiveCylinder = 396;
    public const ushort Prop_Bar_Light = 28;
    public const ushort Prop_BasementLight = 29;
    public const ushort Prop_KitchenLight = 30;
    public const ushort Prop_WallLight = 31;
    public const ushort Prop_ClubBeatdownSign = 39;
    public const ushort Prop_FluroLight = 76;
    public const ushort Prop_Spotlight = 77;
    public const ushort Prop_LanternWall = 79;
    public const ushort Prop_LanternPost = 80;
    public const ushort Prop_Disco_Toilet_Light_Blue = 125;
    public const ushort Prop_Disco_Toilet_Light_Red = 126;
    public const ushort Prop_WorklightSmall = 355;
    public const ushort Prop_FrostyWorklightSmall = 356;
    public const ushort Prop_RuinsLantern = 357;
    public const ushort Prop_Worklight = 388;
    public const ushort Prop_FrostyWorklight = 389;
    public const ushort Prop_WallTorch = 390;
    public const ushort Prop_RuinsWallLight = 391;
    public const ushort Prop_GenericPointLight = 403;
    public const ushort Prop_Cannon = 407;


    /// <summary>
    /// Entries are written through the indexer rather than Add, so a second call overwrites each
    /// key instead of throwing on a duplicate. Within each entry, the position of every float, int
    /// and string parameter matters, because SetupCustomFields pairs it with the object's stored
    /// value at the same index.
    /// </summary>
    public static void SetupDefaults()
    {
        // Every weapon entry has the same shape: version 1, no floats, an ammo int bounded 0 to
        // 10000, and a second int with zero bounds. Between weapons only the ammo constructor's
        // last argument changes, here 5.
        Defaults[GetDefaultValueId(weaponId: Weapon_Shotgun)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 5),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});

        Defaults[GetDefaultValueId(weaponId: Weapon_PiratePistol)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});

        Defaults[GetDefaultValueId(weaponId: Weapon_Speargun)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 10),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});

        Defaults[GetDefaultValueId(weaponId: Weapon_HarpoonGun)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 10),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});

        Defaults[GetDefaultValueId(weaponId: Weapon_Crossbow)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 10),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});

        Defaults[GetDefaultValueId(weaponId: Weapon_TripleCrossbow)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 10),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        // Same layout as the other weapons, with 5 as the ammo constructor's last argument, the
        // same as the shotgun and the double shotgun.
        Defaults[GetDefaultValueId(weaponId: Weapon_RangedTaser)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 5),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        Defaults[GetDefaultValueId(weaponId: Weapon_DoubleShotgun)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 5),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        Defaults[GetDefaultValueId(weaponId: Weapon_Revolver)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 6),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        Defaults[GetDefaultValueId(weaponId: Weapon_AK47)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 30),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        Defaults[GetDefaultValueId(weaponId: Weapon_M4)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 30),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});
        // The nailgun's last ammo argument is 200, the largest among the weapons, and still inside
        // the 0 to 10000 bounds given on the same constructor.
        Defaults[GetDefaultValueId(weaponId: Weapon_Nailgun)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 200),
            new UGCExtraObjectInfo.IntValue(
                "Unlimited Ammo", false, false, 0, 0, false, true, false, false, 0)});


        // The first float's lower bound is 0.1 rather than 0, unlike the delay float. The single
        // int uses 10000000 both as its upper bound and as its last argument.
        Defaults[GetDefaultValueId(propId: Prop_LogicTimer)] = SetupDefaultValues(1, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Frequency (sec)", true, true, 0.1f, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Delay First (sec)", true, true, 0, 5000, false, 5)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Times to Run", true, true, 0, 10000000, false, false, false, false, 10000000)});

        // This entry is version 2. ResolveVersionConflict recognises this prop's key (5000 + 134 =
        // 5134) together with version 1 and lowers the expected int count by one. Sound Layer is
        // the fifth of the five ints and is bounded 0 to 7.
        Defaults[GetDefaultValueId(propId: Prop_LogicMusic)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Volume", true, true, 0.1f, 1, false, 1)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Music", true, true, 0, byte.MaxValue, false, false, true, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Loops", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Restart Self", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Sound Layer", true, true, 0, 7, false, false, false, false, 0)});


        // Version 1, with no floats and two ints that both have zero bounds.
        Defaults[GetDefaultValueId(propId: Prop_LogicEnemyTracker)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Starts Active", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "All Must Die", false, false, 0, 0, false, true, false, false, 1)});


        // The five trap props all share this version 2 layout of three floats and two ints. They
        // differ only in the first float's last argument: 11.5 here, then 12, 5, 2 and 10. The
        // progress float is bounded 0 to 1.
        Defaults[GetDefaultValueId(propId: Prop_TrapBlades)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Active Time (sec)", true, true, 1, 5000, false, 11.5f),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Progress (0 to 1)", true, true, 0, 1, false, 0)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Timer Based", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Play Sounds", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_TrapDirectionalFlameThrower)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Active Time (sec)", true, true, 1, 5000, false, 12),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Progress (0 to 1)", true, true, 0, 1, false, 0)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Timer Based", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Play Sounds", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_TrapFirePit)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Active Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Progress (0 to 1)", true, true, 0, 1, false, 0)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Timer Based", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Play Sounds", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_TrapGroundSpikes)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Active Time (sec)", true, true, 1, 5000, false, 2),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Progress (0 to 1)", true, true, 0, 1, false, 0)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Timer Based", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Play Sounds", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_TrapSpikePillar)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Active Time (sec)", true, true, 1, 5000, false, 10),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Time (sec)", true, true, 1, 5000, false, 5),
            new UGCExtraObjectInfo.FloatValue(
                "Inactive Progress (0 to 1)", true, true, 0, 1, false, 0)}, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Timer Based", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Play Sounds", false, false, 0, 0, false, true, false, false, 1)});

        // The five primitive shapes share one version 2 layout of seven floats and five ints.
        // Scale floats accept negative values down to -5000, path speed runs from -50 to 50, and
        // path start point runs from 0 to 1. ResolveVersionConflict treats data saved at version 1
        // for any of these keys as having one int fewer.
        Defaults[GetDefaultValueId(propId: Prop_PrimitiveCube)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Scale X", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Y", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Z", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Speed", true, true, -50, 50, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Start Point", true, true, 0, 1, false, 0),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale X", true, true, -1000, 1000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale Y", true, true, -1000, 1000, false, 1)
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Material", false, false, 0, 0, false, false, false, true, 15),
                new UGCExtraObjectInfo.IntValue(
                    "Match Path Rotation", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Collision", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Start Moving on Path", false, false, 0, 0, false, true, false, false, 0),
                new UGCExtraObjectInfo.IntValue(
                    "Loop Path", false, false, 0, 0, false, true, false, false, 1),
            });

        // Same layout and values as the cube entry; only the key differs (5000 + 393 = 5393).
        Defaults[GetDefaultValueId(propId: Prop_PrimitiveSphere)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Scale X", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Y", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Z", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Speed", true, true, -50, 50, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Start Point", true, true, 0, 1, false, 0),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale X", true, true, -1000, 1000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale Y", true, true, -1000, 1000, false, 1)
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Material", false, false, 0, 0, false, false, false, true, 15),
                new UGCExtraObjectInfo.IntValue(
                    "Match Path Rotation", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Collision", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Start Moving on Path", false, false, 0, 0, false, true, false, false, 0),
                new UGCExtraObjectInfo.IntValue(
                    "Loop Path", false, false, 0, 0, false, true, false, false, 1),
            });

        Defaults[GetDefaultValueId(propId: Prop_PrimitiveQuad)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Scale X", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Y", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Z", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Speed", true, true, -50, 50, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Start Point", true, true, 0, 1, false, 0),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale X", true, true, -1000, 1000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale Y", true, true, -1000, 1000, false, 1)
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Material", false, false, 0, 0, false, false, false, true, 15),
                new UGCExtraObjectInfo.IntValue(
                    "Match Path Rotation", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Collision", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Start Moving on Path", false, false, 0, 0, false, true, false, false, 0),
                new UGCExtraObjectInfo.IntValue(
                    "Loop Path", false, false, 0, 0, false, true, false, false, 1),
            });

        Defaults[GetDefaultValueId(propId: Prop_PrimitiveCapsule)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Scale X", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Y", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Z", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Speed", true, true, -50, 50, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Start Point", true, true, 0, 1, false, 0),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale X", true, true, -1000, 1000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale Y", true, true, -1000, 1000, false, 1)
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Material", false, false, 0, 0, false, false, false, true, 15),
                new UGCExtraObjectInfo.IntValue(
                    "Match Path Rotation", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Collision", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Start Moving on Path", false, false, 0, 0, false, true, false, false, 0),
                new UGCExtraObjectInfo.IntValue(
                    "Loop Path", false, false, 0, 0, false, true, false, false, 1),
            });

        Defaults[GetDefaultValueId(propId: Prop_PrimitiveCylinder)] = SetupDefaultValues(2, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Scale X", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Y", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Scale Z", true, true, -5000, 5000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Speed", true, true, -50, 50, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Path Start Point", true, true, 0, 1, false, 0),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale X", true, true, -1000, 1000, false, 1),
            new UGCExtraObjectInfo.FloatValue(
                "Texture Scale Y", true, true, -1000, 1000, false, 1)
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Material", false, false, 0, 0, false, false, false, true, 15),
                new UGCExtraObjectInfo.IntValue(
                    "Match Path Rotation", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Collision", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Start Moving on Path", false, false, 0, 0, false, true, false, false, 0),
                new UGCExtraObjectInfo.IntValue(
                    "Loop Path", false, false, 0, 0, false, true, false, false, 1),
            });

        // Light props use version 1, no floats, and two zero-bound ints. The club sign, the
        // spotlight and the two disco lights keep only the first of these ints.
        Defaults[GetDefaultValueId(propId: Prop_Bar_Light)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_BasementLight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_KitchenLight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_WallLight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        // A single-int entry, so SetupCustomFields adds at most one field for this prop.
        Defaults[GetDefaultValueId(propId: Prop_ClubBeatdownSign)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_FluroLight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_Spotlight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_LanternWall)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_LanternPost)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_Disco_Toilet_Light_Blue)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_Disco_Toilet_Light_Red)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_WorklightSmall)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_FrostyWorklightSmall)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_RuinsLantern)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_Worklight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_FrostyWorklight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_WallTorch)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        Defaults[GetDefaultValueId(propId: Prop_RuinsWallLight)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Turned On", false, false, 0, 0, false, true, false, false, 1),
            new UGCExtraObjectInfo.IntValue(
                "Cast Shadows", false, false, 0, 0, false, true, false, false, 1)});

        // The only light entry with floats: range is bounded 0.1 to 100 and intensity 0 to 10. The
        // three colour ints are bounded 0 to byte.MaxValue (255), and 255 is also their last
        // argument.
        Defaults[GetDefaultValueId(propId: Prop_GenericPointLight)] = SetupDefaultValues(1, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Range", true, true, 0.1f, 100, false, 10),
            new UGCExtraObjectInfo.FloatValue(
                "Intensity", true, true, 0, 10, false, 1),
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Turned On", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Cast Shadows", false, false, 0, 0, false, true, false, false, 1),
                new UGCExtraObjectInfo.IntValue(
                    "Red", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Green", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Blue", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue)
            });

        // Uses the same 0 to 10000 ammo bounds as the weapons but sits in the prop key range, so
        // 407 maps to 5407 and cannot clash with a weapon key.
        Defaults[GetDefaultValueId(propId: Prop_Cannon)] = SetupDefaultValues(1, null, new UGCExtraObjectInfo.IntValue[] {
            new UGCExtraObjectInfo.IntValue(
                "Ammo", true, true, 0, 10000, false, false, false, false, 1)});

        // The only entry that passes the fourth, string argument. Every other entry gets an empty
        // string array from SetupDefaultValues. It holds three floats, six colour ints bounded 0
        // to 255, and one string parameter.
        Defaults[GetDefaultValueId(propId: Prop_LevelEditorText)] = SetupDefaultValues(1, new UGCExtraObjectInfo.FloatValue[] {
            new UGCExtraObjectInfo.FloatValue(
                "Width", true, true, 0.1f, 1000, false, 10),
            new UGCExtraObjectInfo.FloatValue(
                "Font Size", true, true, 0.1f, 100, false, 6),
            new UGCExtraObjectInfo.FloatValue(
                "Outline Width", true, true, 0, 1, false, 0.1f),
        },
            new UGCExtraObjectInfo.IntValue[] {
                new UGCExtraObjectInfo.IntValue(
                    "Red", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Green", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Blue", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Outline R", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Outline G", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue),
                new UGCExtraObjectInfo.IntValue(
                    "Outline B", true, true, 0, byte.MaxValue, false, false, false, false, byte.MaxValue)
            },
            new UGCExtraObjectInfo.StringValue[] {
                new UGCExtraObjectInfo.StringValue(
                    "Text", 500, "Your text here"),
            });
    }

    /// <summary>
    /// A weapon index takes priority: if weaponId is zero or more, propId is ignored. Examples:
    /// weaponId 58 gives 58, and propId 407 gives 5407. With both left at -1, the prop branch
    /// converts -1 to uint.MaxValue, and in the default unchecked context the sum wraps to 4999.
    /// SetupDefaults registers no entry under 4999.
    /// </summary>
    public static uint GetDefaultValueId(int weaponId = -1, int propId = -1)
    {
        // Index 0 is a valid weapon, which is why the test is >= 0 and not > 0.
        if (weaponId >= 0)
        {
            return (uint)weaponId;
        }
        else
        {
            // A prop index of 0 or more lands at 5000 or above, for example 392 becomes 5392.
            // Negative values are converted to uint before the addition and wrap around, as in the
            // -1 case above.
            return MaxWeapons + (uint)propId;
        }
    }

    /// <summary>
    /// Packs one defaults entry. Every array argument may be null, and stringValues may be omitted.
    /// </summary>
    private static UGCExtraObjectInfo SetupDefaultValues(byte version, UGCExtraObjectInfo.FloatValue[] floatValues,
        UGCExtraObjectInfo.IntValue[] intValues, UGCExtraObjectInfo.StringValue[] stringValues = null)
    {
        // Null arrays are replaced by empty ones, so the Length loops in SetupCustomFields need no
        // null checks. For example, each weapon entry passes null floats and ends up with zero
        // float values.
        return new UGCExtraObjectInfo()
        {
            version = version,
            floatValues = floatValues ?? new UGCExtraObjectInfo.FloatValue[0],
            intValues = intValues ?? new UGCExtraObjectInfo.IntValue[0],
            stringValues = stringValues ?? new UGCExtraObjectInfo.StringValue[0]
        };
    }

    /// <summary>
    /// Rebuilds the editor's custom fields for one selected object, expecting a weapon or a prop.
    /// When weapon is non-null, its objectIndex picks the key and its id is used for the stored
    /// values, so prop is not consulted. With both null, the key is 4999. Because SetupDefaults
    /// registers nothing there, the lookup fails before prop.id would be read, and the editor is
    /// left cleared.
    /// </summary>
    public static void SetupCustomFields(LevelEditorWeapon weapon, LevelEditorProp prop)
    {
		// Clearing first means an object with no defaults entry ends up with no custom fields,
		// rather than keeping the previously selected object's fields.
		LevelEditorUI.Instance.ClearCustomFields();
		// Counts the fields actually added across all three loops, so after the first skipped int
		// entry it no longer matches i, j or k.
		int fieldSlot = 0;
		// Uses the same null-to-minus-one mapping as the stored-value call below, so both resolve
		// the same weapon-or-prop choice.
		if (Defaults.TryGetValue(GetDefaultValueId(weapon?.objectIndex ?? (-1), prop?.objectIndex ?? (-1)), out var value))
		{
            // The stored values are read at the same index as each default parameter. Their int,
            // float and string arrays must therefore be at least as long as the defaults entry's
            // arrays, or the indexing below throws.
            var extraInfo = LevelEditor.Instance.ugcLevel.GetExtraObjectInfoForProp((weapon != null) ? weapon.id : prop.id, weapon?.objectIndex ?? (-1), prop?.objectIndex ?? (-1), true, true);
			// Int parameters come first and take the lowest slots. Each int entry yields at most
			// one field.
			for (int i = 0; i < value.intValues.Length; i++)
			{
				// The bool flag is checked before the music list and material flags, so an entry
				// with more than one flag set becomes a toggle.
				if (value.intValues[i].isBool)
				{
					// A missing weapon (LevelEditorObject is a plain class, so a null check) counts
					// as absent and the prop path is taken.
					if (weapon != null)
					{
						// Hands over the default parameter and the object's stored value at the
						// same index, using the weapon variant of the call.
						LevelEditorUI.Instance.AddCustomToggleWeapon(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					else
					{
						// The same pairing as the weapon branch, through the prop variant of the
						// call.
						LevelEditorUI.Instance.AddCustomToggleProp(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					// The slot advances only when a field was added.
					fieldSlot++;
				}
				else if (value.intValues[i].isMusicList)
				{
					// Reached only for int entries not flagged as bool that are flagged as music
					// lists.
					if (weapon != null)
					{
						LevelEditorUI.Instance.AddCustomMusicListWeapon(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					else
					{
						LevelEditorUI.Instance.AddCustomMusicListProp(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					// Keeps slots contiguous after a music list field.
					fieldSlot++;
				}
				else if (!value.intValues[i].isMaterial)
				{
					// Reached only for int entries flagged as neither bool, music list nor
					// material; these get a plain int field.
					if (weapon != null)
					{
						LevelEditorUI.Instance.AddCustomIntWeapon(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					else
					{
						LevelEditorUI.Instance.AddCustomIntProp(fieldSlot, value.intValues[i], extraInfo.intValues[i]);
					}
					// An int entry flagged as material matches no branch, so it gets no field and
					// no slot, and the next field takes its place. For example, with three int
					// entries where the first is material-flagged, the other two use slots 0 and
					// 1.
					fieldSlot++;
				}
			}
			// Float parameters follow the ints, with slots continuing from where the ints stopped.
			// For example, two non-material ints followed by three floats use slots 0 and 1, then
			// 2 to 4.
			for (int j = 0; j < value.floatValues.Length; j++)
			{
				// Unlike the int loop, every float entry adds a field and has no flags to branch
				// on.
				if (weapon != null)
				{
					LevelEditorUI.Instance.AddCustomFloatWeapon(fieldSlot, value.floatValues[j], extraInfo.floatValues[j]);
				}
				else
				{
					LevelEditorUI.Instance.AddCustomFloatProp(fieldSlot, value.floatValues[j], extraInfo.floatValues[j]);
				}
				// Advances once per float entry, since none is skipped.
				fieldSlot++;
			}
			// String parameters come last. Among the entries SetupDefaults registers, only the
			// level editor text prop has any.
			for (int k = 0; k < value.stringValues.Length; k++)
			{
				// Only props receive string fields.
				if (weapon == null)
				{
					// Pairs each default string parameter with the stored string at the same
					// index, as the other loops do.
					LevelEditorUI.Instance.AddCustomStringProp(fieldSlot, value.stringValues[k], extraInfo.stringValues[k]);
				}
				// fieldSlot still advances for a weapon even though no string field is added, keeping
				// slot numbers aligned with the prop layout.
				fieldSlot++;
			}
		}
	}

    /// <summary>
    /// Adjusts the expected parameter counts when reading an object's data saved under an older
    /// entry version. objectType is expected to be a key from GetDefaultValueId, not a raw object
    /// index. Only the three ref counts are changed here, and each matching rule lowers the int
    /// count by one.
    /// </summary>
    public static void ResolveVersionConflict(byte oldVersion, uint objectType, ref byte[] bytes, int start, ref int numFloatValues, ref int numIntValues, ref int numStringValues)
    {
	    // Matches only key 5134 saved at version 1. Version 2 data for the same prop, and any
	    // other key, pass through unchanged.
	    if (objectType == GetDefaultValueId(-1,Prop_LogicMusic) && oldVersion == 1)
	    {
		    numIntValues--; // Added Sound Layer param
	    }

        if (objectType == GetDefaultValueId(-1,Prop_TrapBlades) || objectType == GetDefaultValueId(-1,Prop_TrapDirectionalFlameThrower) || objectType == GetDefaultValueId(-1,Prop_TrapFirePit) || objectType == GetDefaultValueId(-1,Prop_TrapGroundSpikes) || objectType == GetDefaultValueId(-1,Prop_TrapSpikePillar))
	    {
	    }

	    // Matches the five primitive keys, 5392 to 5396.
	    if (objectType == GetDefaultValueId(-1, Prop_PrimitiveCapsule) || objectType == GetDefaultValueId(-1, Prop_PrimitiveCube) || objectType == GetDefaultValueId(-1, Prop_PrimitiveCylinder) || objectType == GetDefaultValueId(-1, Prop_PrimitiveQuad) || objectType == GetDefaultValueId(-1, Prop_PrimitiveSphere))
	    {
		    // Version 2 is the current version of these entries, so only version 1 data needs the
		    // lower count.
		    if (oldVersion == 1)
		    {
                // For example, an expected int count of 5 becomes 4, so one fewer int value is
                // read for such an object.
                numIntValues--; // Added Material param
            }
        }
    }


}
