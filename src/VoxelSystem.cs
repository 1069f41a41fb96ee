/*
 * Builds two static lookup tables of material presets: one of block types and one of block
 * effects. Each entry holds a name, specular, gloss and a colour range, and block types also carry
 * blunt, sharp and enemy damage multipliers and an effect blend. Init must run before BlockTypes
 * or BlockEffects is read, since both arrays stay null until then. The integer constants are
 * positions in those arrays, so a stored voxel or effect id indexes its table directly.
 */
using UnityEngine;

public class VoxelSystem
{
    /// <summary>
    /// Fills both tables; a second call replaces them with new arrays, so any edits made to the old
    /// entries are lost.
    /// </summary>
    public static void Init()
    {
        VoxelSystem.InitBlockTypes();
        VoxelSystem.InitBlockEffects();
    }

    private static void InitBlockTypes()
    {
        // Entry order must match the VoxelType_ constants; index 7 here is "PunchingBag", which
        // VoxelType_BoxingBag (7) selects.
        VoxelSystem.BlockTypes = new VoxelSystem.BlockType[]
        {
            new VoxelSystem.BlockType("None", 0f, 0f, 0f, 0f, 0f, 0.9f, Color.black, Color.black),
            new VoxelSystem.BlockType("Skin", 1f, 1f, 1f, 0.05f, 0.0001f, 0.9f, Color.white, Color.white),
            new VoxelSystem.BlockType("Flesh", 1f, 1f, 1f, 0.2f, 0.7f, 0.9f, new Color32(110, 16, 0, 0), new Color32(130, 16, 0, 0)),
            new VoxelSystem.BlockType("Bone", 1f, 1f, 1f, 0.2f, 0f, 0.9f, new Color32(byte.MaxValue, 251, 238, 0), new Color32(byte.MaxValue, 251, 238, 0)),
            new VoxelSystem.BlockType("Brain", 1f, 1f, 1f, 0.2f, 0.4f, 0.9f, new Color32(170, 52, 80, 0), new Color32(184, 61, 91, 0)),
            new VoxelSystem.BlockType("Hair", 0f, 1f, 0f, 0.05f, 0.1f, 0.2f, new Color32(3, 2, 2, 0), new Color32(8, 7, 7, 0)),
            new VoxelSystem.BlockType("BlackTest", 1f, 1f, 1f, 0f, 0f, 0.9f, Color.black, Color.black),
            new VoxelSystem.BlockType("PunchingBag", 1f, 1f, 1f, 0.01f, 0.01f, 0f, new Color32(214, 35, 33, 0), new Color32(214, 35, 33, 0))
        };
    }

    private static void InitBlockEffects()
    {
        // Entry order must match the VoxelEffect_ constants. Entry 0 uses the all-zero ColourNone,
        // which its static initializer sets before any static method of this class runs.
        VoxelSystem.BlockEffects = new VoxelSystem.BlockEffect[]
        {
            new VoxelSystem.BlockEffect("None", 0f, 0f, VoxelSystem.ColourNone, VoxelSystem.ColourNone),
            new VoxelSystem.BlockEffect("Blood", 0.2f, 0.87f, new Color(1f, 0f, 0f, 0f), new Color(1f, 0f, 0f, 0f)),
            new VoxelSystem.BlockEffect("Bruise", 0.15f, 0.05f, new Color(0.15f, 0f, 0.1f, 0f), new Color(0.5f, 0.1f, 0.4f, 0f)),
            new VoxelSystem.BlockEffect("BloodAndBruise", 0.19f, 0.8f, new Color(0.85f, 0f, 0.05f, 0f), new Color(1f, 0.1f, 0.3f, 0f))
        };
    }

    /// <summary>
    /// Indexes BlockTypes; 0 is the "None" entry.
    /// </summary>
    public const int VoxelType_Empty = 0;

    public const int VoxelType_Skin = 1;

    public const int VoxelType_Flesh = 2;

    public const int VoxelType_Bone = 3;

    public const int VoxelType_Brain = 4;

    public const int VoxelType_Hair = 5;

    public const int VoxelType_BlackTest = 6;

    public const int VoxelType_BoxingBag = 7;

    public static VoxelSystem.BlockType[] BlockTypes;

    /// <summary>
    /// Indexes BlockEffects, in the order InitBlockEffects builds it.
    /// </summary>
    public const int VoxelEffect_None = 0;

    public const int VoxelEffect_Blood = 1;

    public const int VoxelEffect_Bruise = 2;

    public const int VoxelEffect_BloodBruise = 3;

    public static VoxelSystem.BlockEffect[] BlockEffects;

    private static Color ColourNone = new Color(0f, 0f, 0f, 0f);

    public class BlockType
    {
        /// <summary>
        /// Arguments go blunt, sharp and enemy multipliers, then specular, gloss and effectBlend,
        /// then the colour range. This differs from the field declaration order, so positional
        /// calls must follow the parameter list.
        /// </summary>
        public BlockType(string name, float damageMultiplierFromBlunt, float damageMultiplierFromSharp, float enemyDamageMultiplier, float specular, float gloss, float effectBlend, Color voxelColourMin, Color voxelColourMax)
        {
            this.name = name;
            this.damageMultiplierFromBlunt = damageMultiplierFromBlunt;
            this.damageMultiplierFromSharp = damageMultiplierFromSharp;
            this.enemyDamageMultiplier = enemyDamageMultiplier;
            this.specular = specular;
            this.gloss = gloss;
            this.effectBlend = effectBlend;
            this.voxelColourMin = voxelColourMin;
            this.voxelColourMax = voxelColourMax;
        }

        public string name;

        public float specular;

        public float gloss;

        public float effectBlend;

        public Color voxelColourMin;

        public Color voxelColourMax;

        /// <summary>
        /// The constructor, which is the class's only one, always overwrites these 1f defaults.
        /// </summary>
        public float damageMultiplierFromBlunt = 1f;

        public float damageMultiplierFromSharp = 1f;

        public float enemyDamageMultiplier = 1f;
    }

    /// <summary>
    /// Same shape as BlockType, minus the damage multipliers and effectBlend.
    /// </summary>
    public class BlockEffect
    {
        public BlockEffect(string name, float specular, float gloss, Color voxelColourMin, Color voxelColourMax)
        {
            this.name = name;
            this.specular = specular;
            this.gloss = gloss;
            this.voxelColourMin = voxelColourMin;
            this.voxelColourMax = voxelColourMax;
        }

        public string name;

        public float specular;

        public float gloss;

        public Color voxelColourMin;

        public Color voxelColourMax;
    }
}
