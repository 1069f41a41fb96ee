/*
 * Stores one enemy's tunable settings as a ScriptableObject asset, and provides a static helper
 * that copies those settings from one Enemy.EnemyInstanceSettings to another. Copy assigns each
 * listed field of the destination from the source and assigns nothing else, so a destination field
 * left out of the list keeps whatever value it already had.
 */
using FMODUnity;
using Pathfinding;
using Rewired;
using UnityEngine;

public class EnemySettings : ScriptableObject
{
	/// <summary>
	/// Both arguments are passed by ref, so if EnemyInstanceSettings is a value type the
	/// assignments reach the caller's variable rather than a local copy. A field added to
	/// EnemyInstanceSettings is copied only once a matching line is added here.
	/// </summary>
	public static void Copy(ref Enemy.EnemyInstanceSettings copyFrom, ref Enemy.EnemyInstanceSettings copyTo)
	{
		copyTo.nonCombatAnimaton = copyFrom.nonCombatAnimaton;
		copyTo.eAppearance = copyFrom.eAppearance;
		copyTo.health = copyFrom.health;
		copyTo.overrideSpeed = copyFrom.overrideSpeed;
		copyTo.attackDamageMultiplier = copyFrom.attackDamageMultiplier;
		copyTo.attackSpeedMultiplier = copyFrom.attackSpeedMultiplier;
		copyTo.thrownDamageMultiplier = copyFrom.thrownDamageMultiplier;
		copyTo.enemyReceivedDamageMultiplier = copyFrom.enemyReceivedDamageMultiplier;
		copyTo.extraAttackRange = copyFrom.extraAttackRange;
		copyTo.fireDamageReceivedMultiplier = copyFrom.fireDamageReceivedMultiplier;
		copyTo.poisonDamageReceivedMultiplier = copyFrom.poisonDamageReceivedMultiplier;
		copyTo.extraAttackRange = copyFrom.extraAttackRange;
		copyTo.canBeKnockedDown = copyFrom.canBeKnockedDown;
		copyTo.knockbackMultiplier = copyFrom.knockbackMultiplier;
		copyTo.dropsWeaponOnKnockDown = copyFrom.dropsWeaponOnKnockDown;
		copyTo.bonesCantBreakWhileAlive = copyFrom.bonesCantBreakWhileAlive;
		copyTo.survivesBrainDamage = copyFrom.survivesBrainDamage;
		copyTo.attackPlayerFirst = copyFrom.attackPlayerFirst;
		copyTo.canPickUpWeapons = copyFrom.canPickUpWeapons;
		copyTo.emotionalState = copyFrom.emotionalState;
		copyTo.addPowerOnDeath = copyFrom.addPowerOnDeath;
		copyTo.ragdolledAtStart = copyFrom.ragdolledAtStart;
		copyTo.targetsTargetThis = copyFrom.targetsTargetThis;
		copyTo.swingEverySeconds = copyFrom.swingEverySeconds;
		copyTo.stopChasingPlayerAfterTime = copyFrom.stopChasingPlayerAfterTime;
		copyTo.boxer = copyFrom.boxer;
		copyTo.boxerGloves = copyFrom.boxerGloves;
		copyTo.explodeOnHits = copyFrom.explodeOnHits;
		copyTo.explodeChance = copyFrom.explodeChance;
		// The min/max pairs (gold, energy, KO time, custom scale) are copied as pairs, and nothing
		// here checks that a min is not above its max.
		copyTo.goldDropMin = copyFrom.goldDropMin;
		copyTo.goldDropMax = copyFrom.goldDropMax;
		copyTo.energyDropChance = copyFrom.energyDropChance;
		copyTo.energyDropMin = copyFrom.energyDropMin;
		copyTo.energyDropMax = copyFrom.energyDropMax;
		copyTo.koTimeMin = copyFrom.koTimeMin;
		copyTo.koTimeMax = copyFrom.koTimeMax;
		copyTo.powerToAddOnDeath = copyFrom.powerToAddOnDeath;
		copyTo.useVisionCone = copyFrom.useVisionCone;
		copyTo.visionConeRange = copyFrom.visionConeRange;
		copyTo.visionConeActiveBeforeCombat = copyFrom.visionConeActiveBeforeCombat;
		copyTo.useProximitySphere = copyFrom.useProximitySphere;
		copyTo.proximitySphereRange = copyFrom.proximitySphereRange;
		copyTo.proximitySphereActiveBeforeCombat = copyFrom.proximitySphereActiveBeforeCombat;
		copyTo.canFaceHold = copyFrom.canFaceHold;
		copyTo.canArmCutReact = copyFrom.canArmCutReact;
		copyTo.quickPrepareAttackOutsideRange = copyFrom.quickPrepareAttackOutsideRange;
		copyTo.slowWhenNotFacingTarget = copyFrom.slowWhenNotFacingTarget;
		copyTo.rotationSpeed = copyFrom.rotationSpeed;
		copyTo.randomlyMoveBeforeCombat = copyFrom.randomlyMoveBeforeCombat;
		copyTo.baseImpactForce = copyFrom.baseImpactForce;
		copyTo.weakToPowerAttacks = copyFrom.weakToPowerAttacks;
		// The beneath intensity value and its tier are copied together so the two stay consistent
		// in the destination.
		copyTo.beneathIntensity = copyFrom.beneathIntensity;
		copyTo.beneathIntensityTier = copyFrom.beneathIntensityTier;
		copyTo.canPlantBombExplode = copyFrom.canPlantBombExplode;
		copyTo.canKnockdownFromImpacter = copyFrom.canKnockdownFromImpacter;
		copyTo.useCustomScale = copyFrom.useCustomScale;
		copyTo.customScaleMin = copyFrom.customScaleMin;
		copyTo.customScaleMax = copyFrom.customScaleMax;
		// Each override flag is copied next to the value it governs, so the destination's
		// soundType and subSoundType apply exactly when the source's did.
		copyTo.overrideSoundType = copyFrom.overrideSoundType;
		copyTo.soundType = copyFrom.soundType;
		copyTo.overrideSubSoundType = copyFrom.overrideSubSoundType;
		copyTo.subSoundType = copyFrom.subSoundType;
		copyTo.isPursuerTrickster = copyFrom.isPursuerTrickster;
		copyTo.extraObjects = copyFrom.extraObjects;
		copyTo.faction = copyFrom.faction;
	}

	/// <summary>
	/// The one settings value this asset holds; it is a natural copyFrom argument for Copy.
	/// </summary>
	public Enemy.EnemyInstanceSettings enemyInstanceSettings;
}
