using UnityEngine;

/// <summary>
/// Holder for a VoxelElement's settings so they can be copied off a component and pasted back, for
/// example after that component is replaced.
/// </summary>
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
    /// Snapshots every listed setting from the VoxelElement on this object; does nothing if there
    /// is none. Array fields are taken by reference, so later edits to those arrays show through
    /// both components.
    /// </summary>
    public void Copy()
    {
        VoxelElement component = GetComponent<VoxelElement>();
        if ((bool)component)
        {
            connections = component.connections;
            baseBlocks = component.baseBlocks;
            baseBlocksConnections = component.baseBlocksConnections;
            rigbodyMass = component.rigbodyMass;
            commonVoxelType = component.commonVoxelType;
            characterBase = component.characterBase;
            enemy = component.enemy;
            bodypart = component.bodyPart;
            storeOriginalBlocks = component.storeOriginalBlocks;
            canRegenerate = component.canRegenerate;
            parentRegenOb = component.parentRegenOb;
            regenerateFrequency = component.regenerateFrequency;
            regenerateWidth = component.regenerateWidth;
            explodeSizeMod = component.explodeSizeMod;
            attacksCanDamageBone = component.attacksCanDamageBone;
            canSeverWhileAlive = component.canSeverWhileAlive;
            indestructible = component.indestructible;
            indestructibleBones = component.indestructibleBones;
            indestructibleBaseBlocks = component.indestructibleBaseBlocks;
            forceSuperficialDamage = component.forceSuperficialDamage;
            hasParent = component.hasParent;
            numChildren = component.numChildren;
            isAfro = component.isAfro;
            isBeard = component.isBeard;
            fixRotationPreCollisionMesh = component.fixRotationPreCollisionMesh;
            onlyBones = component.onlyBones;
            noSkinBones = component.noSkinBones;
            canDoExplosionBlood = component.canDoExplosionBlood;
        }
    }

    /// <summary>
    /// Writes the snapshot back onto the VoxelElement on this object, the mirror of Copy; keep both
    /// field lists in step or a setting will be lost on a round trip.
    /// </summary>
    public void Paste()
    {
        VoxelElement component = GetComponent<VoxelElement>();
        if ((bool)component)
        {
            component.connections = connections;
            component.baseBlocks = baseBlocks;
            component.baseBlocksConnections = baseBlocksConnections;
            component.rigbodyMass = rigbodyMass;
            component.commonVoxelType = commonVoxelType;
            component.characterBase = characterBase;
            component.enemy = enemy;
            component.bodyPart = bodypart;
            component.storeOriginalBlocks = storeOriginalBlocks;
            component.canRegenerate = canRegenerate;
            component.parentRegenOb = parentRegenOb;
            component.regenerateFrequency = regenerateFrequency;
            component.regenerateWidth = regenerateWidth;
            component.explodeSizeMod = explodeSizeMod;
            component.attacksCanDamageBone = attacksCanDamageBone;
            component.canSeverWhileAlive = canSeverWhileAlive;
            component.indestructible = indestructible;
            component.indestructibleBones = indestructibleBones;
            component.indestructibleBaseBlocks = indestructibleBaseBlocks;
            component.forceSuperficialDamage = forceSuperficialDamage;
            component.hasParent = hasParent;
            component.numChildren = numChildren;
            component.isAfro = isAfro;
            component.isBeard = isBeard;
            component.fixRotationPreCollisionMesh = fixRotationPreCollisionMesh;
            component.onlyBones = onlyBones;
            component.noSkinBones = noSkinBones;
            component.canDoExplosionBlood = canDoExplosionBlood;
        }
    }
}
