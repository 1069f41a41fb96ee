/*
 * Holds a copy of a sibling VoxelElement's setup fields so they can be saved and written back.
 * Copy reads from the VoxelElement on the same GameObject into these fields, and Paste writes them
 * back. Both do nothing when no VoxelElement is present. Arrays move by reference, so copied
 * arrays stay shared with the element rather than being cloned.
 */
using UnityEngine;

public class VoxelElementTemp : MonoBehaviour
{
    public float rigbodyMass = 1f;

    public VoxelElement.Connection[] connections;

    public int[] baseBlocks;

    public int[] baseBlocksConnections;

    public int commonVoxelType = -1;

    public bool characterBase;

    public Enemy enemy;

    public Bodypart bodypart;

    public bool storeOriginalBlocks;

    public bool canRegenerate;

    public GameObject parentRegenOb;

    public float regenerateFrequency = 2f;

    public bool regenerateWidth = true;

    public float explodeSizeMod = 1f;

    public bool attacksCanDamageBone = true;

    public bool canSeverWhileAlive = true;

    public bool indestructible;

    public bool indestructibleBones;

    public bool indestructibleBaseBlocks;

    public bool forceSuperficialDamage;

    public bool hasParent;

    public bool onlyBones;

    public bool noSkinBones;

    public bool isAfro;

    public bool isBeard;

    public bool fixRotationPreCollisionMesh;

    public bool canDoExplosionBlood = true;

    public int numChildren;

    /// <summary>
    /// Field names match the element's except bodypart, which reads bodyPart; running Paste
    /// afterwards restores exactly these values.
    /// </summary>
    public void Copy()
    {
        VoxelElement element = GetComponent<VoxelElement>();
        if (element)
        {
            connections = element.connections;
            baseBlocks = element.baseBlocks;
            baseBlocksConnections = element.baseBlocksConnections;
            rigbodyMass = element.rigbodyMass;
            commonVoxelType = element.commonVoxelType;
            characterBase = element.characterBase;
            enemy = element.enemy;
            bodypart = element.bodyPart;
            storeOriginalBlocks = element.storeOriginalBlocks;
            canRegenerate = element.canRegenerate;
            parentRegenOb = element.parentRegenOb;
            regenerateFrequency = element.regenerateFrequency;
            regenerateWidth = element.regenerateWidth;
            explodeSizeMod = element.explodeSizeMod;
            attacksCanDamageBone = element.attacksCanDamageBone;
            canSeverWhileAlive = element.canSeverWhileAlive;
            indestructible = element.indestructible;
            indestructibleBones = element.indestructibleBones;
            indestructibleBaseBlocks = element.indestructibleBaseBlocks;
            forceSuperficialDamage = element.forceSuperficialDamage;
            hasParent = element.hasParent;
            numChildren = element.numChildren;
            isAfro = element.isAfro;
            isBeard = element.isBeard;
            fixRotationPreCollisionMesh = element.fixRotationPreCollisionMesh;
            onlyBones = element.onlyBones;
            noSkinBones = element.noSkinBones;
            canDoExplosionBlood = element.canDoExplosionBlood;
        }
    }

    /// <summary>
    /// Overwrites the element's fields with whatever was last copied or set in the inspector; the
    /// arrays are assigned as the same instances, so later edits to them show up on both sides.
    /// </summary>
    public void Paste()
    {
        VoxelElement element = GetComponent<VoxelElement>();
        if (element)
        {
            element.connections = connections;
            element.baseBlocks = baseBlocks;
            element.baseBlocksConnections = baseBlocksConnections;
            element.rigbodyMass = rigbodyMass;
            element.commonVoxelType = commonVoxelType;
            element.characterBase = characterBase;
            element.enemy = enemy;
            element.bodyPart = bodypart;
            element.storeOriginalBlocks = storeOriginalBlocks;
            element.canRegenerate = canRegenerate;
            element.parentRegenOb = parentRegenOb;
            element.regenerateFrequency = regenerateFrequency;
            element.regenerateWidth = regenerateWidth;
            element.explodeSizeMod = explodeSizeMod;
            element.attacksCanDamageBone = attacksCanDamageBone;
            element.canSeverWhileAlive = canSeverWhileAlive;
            element.indestructible = indestructible;
            element.indestructibleBones = indestructibleBones;
            element.indestructibleBaseBlocks = indestructibleBaseBlocks;
            element.forceSuperficialDamage = forceSuperficialDamage;
            element.hasParent = hasParent;
            element.numChildren = numChildren;
            element.isAfro = isAfro;
            element.isBeard = isBeard;
            element.fixRotationPreCollisionMesh = fixRotationPreCollisionMesh;
            element.onlyBones = onlyBones;
            element.noSkinBones = noSkinBones;
            element.canDoExplosionBlood = canDoExplosionBlood;
        }
    }
}
