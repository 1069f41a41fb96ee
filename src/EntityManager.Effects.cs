/*
 * Spawns effect prefabs held on the EntityManager singleton at world positions, and mirrors most
 * of them to the other network players. Nearly every method follows one pattern. When sync is
 * true, it splits the rotation into forward and up vectors and sends them, with the position and
 * an effect type code, as a packet built by PrepareEntityEffectPacket. It then instantiates the
 * prefab locally, and passing sync as false does only that local step. Some methods put extra data
 * in the packet, such as a network ID, item type, enum value or a position stored in an axis slot.
 * Prefabs load either at once through Instantiate or later through Addressables.InstantiateAsync,
 * and every method needs Instance to be assigned first.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public partial class EntityManager : MonoBehaviour
{

    /// <summary>
    /// Spawns the smite beam and, when an enemy is given, makes it track one of that enemy's
    /// transforms. Unity's implicit bool test on enemy treats a destroyed enemy the same as null.
    /// </summary>
    public static void CreateSmiteBeamEffect(Vector3 position, Quaternion rotation, Enemy enemy, bool sync = true)
    {
        GameObject newSmiteBeam;
        if(sync)
        {
            // A rotation is sent as two axes rather than as a quaternion. Forward and up together
            // fully fix an orientation, so the other side has enough to rebuild it.
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            // With no enemy the ID is sent as 0, so other machines create the beam without a
            // follow target.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(enemy ? enemy.GetNetworkID() : 0, position, forward, up, NetObjectManager.EntityEffectType_SmiteBeam), 52);
        }

        // The local beam is spawned after the packet is sent, and whether or not it was sent.
        newSmiteBeam = GameObject.Instantiate(Instance.smiteBeam, position, rotation);

        if (enemy)
        {
            // Chooses the first transform that exists, in this order: hipsTransform, then
            // headTransform, then the hips object's transform, and last the enemy's own root
            // transform.
            Transform followTransform;
            if (enemy.hipsTransform)
            {
                followTransform = enemy.hipsTransform;
            }
            else if (enemy.headTransform)
            {
                followTransform = enemy.headTransform;
            }
            else if (enemy.hips)
            {
                followTransform = enemy.hips.transform;
            }
            else
            {
                followTransform = enemy.transform;
            }

            Vector3 followPosition = followTransform.position;
            followPosition.y = Mathf.Min(followPosition.y, enemy.transform.position.y);
            // A FollowTransformXZ component is added at runtime, so the beam prefab does not need
            // to carry one. The beam gets its position from the chosen bone through this
            // component.
            var teleportTrail = newSmiteBeam.AddComponent<FollowTransformXZ>();
            teleportTrail.followTransform = followTransform;

        }
    }
    
    
    /// <summary>
    /// Spawns the resurrect effect through Addressables. The method returns before the instance
    /// exists, and the async handle is not kept.
    /// </summary>
    public static void CreateRessurectEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ResurrectEffect), 52);
        }
        // The async handle goes only into a local, so callers cannot wait on the instance or
        // release it through this method.
        var cookOffEffect = Addressables.InstantiateAsync(Instance.ressurectEffectRef, position, rotation);
    }
    /// <summary>
    /// Same as CreateRessurectEffect, but with the big resurrect prefab reference and its own
    /// effect type code.
    /// </summary>
    public static void CreateRessurectEffectBig(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ResurrectEffectBig), 52);
        }
        var cookOffEffect = Addressables.InstantiateAsync(Instance.ressurectEffectBigRef, position, rotation);
    }
    /// <summary>
    /// Same pattern for the resurrect spawn effect, which also loads asynchronously through
    /// Addressables.
    /// </summary>
    public static void CreateRessurectSpawnEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ResurrectSpawnEffect), 52);
        }
        var cookOffEffect = Addressables.InstantiateAsync(Instance.ressurectSpawnEffectRef, position, rotation);
    }
    /// <summary>
    /// Spawns the acid rain prefab right away with the given rotation, after the optional network
    /// send.
    /// </summary>
    public static void CreateAcidRain(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_AcidRain), 52);
        }
        var newAcidRain = GameObject.Instantiate(Instance.acidRain, position, rotation);
    }
    /// <summary>
    /// Big variant of CreateAcidRain that uses the acidRainBig prefab and the AcidRainBig type
    /// code.
    /// </summary>
    public static void CreateAcidRainBig(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_AcidRainBig), 52);
        }
        var newAcidRain = GameObject.Instantiate(Instance.acidRainBig, position, rotation);
    }
    /// <summary>
    /// Spawns the area entangle prefab. Before that, it sets the shared static flag
    /// Enemy.FirstEntangle to true.
    /// </summary>
    public static void CreateAOEEntangle(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_AOEEntangle), 52);
        }

        // The flag is set before Instantiate because Unity runs the new object's Awake and
        // OnEnable inside the Instantiate call. Code that reads the flag there already sees true.
        // Each call sets it again, whether the packet was sent or not.
        Enemy.FirstEntangle = true;

        var newSpawn = GameObject.Instantiate(Instance.aoeEntangle, position, rotation);
    }
    /// <summary>
    /// Big variant of CreateAOEEntangle. It also sets Enemy.FirstEntangle to true before spawning.
    /// </summary>
    public static void CreateAOEEntangleBig(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_AOEEntangleBig), 52);
        }

        Enemy.FirstEntangle = true;

        var newSpawn = GameObject.Instantiate(Instance.aoeEntangleBig, position, rotation);
    }
    /// <summary>
    /// Spawns the bore worm explosion prefab. The three methods after this one differ only in their
    /// prefab field and type code.
    /// </summary>
    public static void CreateBoreWormExplosion(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_BoreWormExplosion), 52);
        }
        var boreWormExplosion = GameObject.Instantiate(Instance.boreWormExplode, position, rotation);
    }
    /// <summary>
    /// Simple variant of the bore worm explosion, with its own prefab and type code.
    /// </summary>
    public static void CreateBoreWormExplosionSimple(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_BoreWormExplosionSimple), 52);
        }
        var boreWormExplosion = GameObject.Instantiate(Instance.boreWormExplodeSimple, position, rotation);
    }

    /// <summary>
    /// Dirt variant of the bore worm explosion, with its own prefab and type code.
    /// </summary>
    public static void CreateBoreWormExplosionDirt(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_BoreWormExplosionDirt), 52);
        }
        var boreWormExplosion = GameObject.Instantiate(Instance.boreWormExplodeDirt, position, rotation);
    }
    /// <summary>
    /// Combines the simple and dirt bore worm explosion variants. The sync path follows the same
    /// pattern as the other effects.
    /// </summary>
    public static void CreateBoreWormExplosionSimpleDirt(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_BoreWormExplosionSimpleDirt), 52);
        }
        var boreWormExplosion = GameObject.Instantiate(Instance.boreWormExplodeSimpleDirt, position, rotation);
    }

    /// <summary>
    /// Spawns the drain attack prefab with the given rotation.
    /// </summary>
    public static void CreateDrainAttack(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_Drain), 52);
        }
        var drainAttack = GameObject.Instantiate(Instance.drain, position, rotation);
    }

    /// <summary>
    /// Spawns the drain area prefab locally with no rotation. This method sends no packet, so other
    /// players do not see this call.
    /// </summary>
    public static void CreateDrainAOE(Vector3 position)
    {
        var drainAOE = GameObject.Instantiate(Instance.drainAOE, position, PrideTor.QuaternionIdentity);
    }



    /// <summary>
    /// Attaches a heal effect to a target. The packet carries only the target's network ID and no
    /// position, because the effect is placed relative to that target.
    /// </summary>
    public static void CreateHeal(IEnemyTarget parent, bool sync = true)
    {
        if (parent != null)
        {
            if (sync)
            {
                // This packet overload carries just the ID and type code. The receiving side has
                // to resolve the ID back to its own copy of the target.
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(parent.GetNetworkID(), NetObjectManager.EntityEffectType_Heal), 52);
            }
            // Spawning at the target position with the target's transform as parent makes the
            // effect move with the target, and it is destroyed along with it.
            var healEffect = GameObject.Instantiate(Instance.heal, parent.GetTargetPosition(), Quaternion.identity, parent.GetTransform());
        }
        else
        {
            // On a null parent, nothing is sent or spawned. The error is only logged and the
            // method returns normally.
            Debug.LogError("Null parent passed to CreateHeal");
        }
    }
    /// <summary>
    /// Spawns the healing zone prefab. The Plus and InTheZone methods below follow the same shape,
    /// each with its own prefab and type code.
    /// </summary>
    public static void CreateHealAOE(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_HealAOE), 52);
        }
        var healZoneEffect = GameObject.Instantiate(Instance.healAOE, position, rotation);
    }
    /// <summary>
    /// Stronger heal zone variant that uses the healAOEPlus prefab and the HealAOEPlus type code.
    /// </summary>
    public static void CreateHealAOEPlus(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_HealAOEPlus), 52);
        }
        var healZoneEffect = GameObject.Instantiate(Instance.healAOEPlus, position, rotation);
    }
    /// <summary>
    /// Spawns the "in the zone" area prefab. The local variable name is reused from the heal zone
    /// methods.
    /// </summary>
    public static void CreateInTheZone(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_InTheZone), 52);
        }
        var healZoneEffect = GameObject.Instantiate(Instance.inTheZoneAOE, position, rotation);
    }




    /// <summary>
    /// Draws a teleport trail from position to a target point. The target is not a real rotation:
    /// it is carried in the quaternion's x, y and z fields, and w is ignored. For example, new
    /// Quaternion(10, 0, 5, 0) means the target (10, 0, 5).
    /// </summary>
    public static void CreateDamageTeleport(Vector3 position, Quaternion rotation, bool sync = true)
    {
        Vector3 targetPosition = new Vector3(rotation.x, rotation.y, rotation.z);
        if (sync)
        {
            // The target point travels in the forward slot of the packet and the up slot is zero,
            // so the receiver gets the raw point instead of an axis.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, targetPosition, PrideTor.Vector3Zero, NetObjectManager.EntityEffectType_DamageTeleport), 52);
        }
        // The trail faces from position toward the target. If the two points are equal, the
        // direction is zero and Unity's LookRotation logs a message and returns identity.
        var newTeleportTrailObject = GameObject.Instantiate(Instance.damageTeleport, position, Quaternion.LookRotation((targetPosition - position).normalized));

        // The motion length matches the gap between the points. From (0, 0, 0) to (10, 0, 5), that
        // is the square root of 125, about 11.18 units.
        var distanceToEnemy = PrideTor.Distance(position, targetPosition);

        // This lookup assumes the prefab has an RFX4_TransformMotion somewhere under it. Without
        // one, the next line throws.
        var rfxMotion = newTeleportTrailObject.GetComponentInChildren<RFX4_TransformMotion>();
        rfxMotion.Distance = distanceToEnemy;
    }

    /// <summary>
    /// Wraith variant of CreateDamageTeleport. It encodes the target the same way, in the
    /// rotation's x, y and z fields.
    /// </summary>
    public static void CreateDamageTeleportWraith(Vector3 position, Quaternion rotation, bool sync = true)
    {
        Vector3 targetPosition = new Vector3(rotation.x, rotation.y, rotation.z);
        if (sync)
        {
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, targetPosition, PrideTor.Vector3Zero, NetObjectManager.EntityEffectType_DamageTeleportWraith), 52);
        }
        var newTeleportTrailObject = GameObject.Instantiate(Instance.damageTeleportWraith, position, Quaternion.LookRotation((targetPosition - position).normalized));

        var distanceToEnemy = PrideTor.Distance(position, targetPosition);

        var rfxMotion = newTeleportTrailObject.GetComponentInChildren<RFX4_TransformMotion>();
        // The wraith trail is stretched to 1.2 times the gap. For the 11.18 unit example, that
        // gives about 13.42 units of motion.
        rfxMotion.Distance = distanceToEnemy * 1.2f;
    }
    /// <summary>
    /// Spawns the explosion at the end of a teleport through Addressables. Here the rotation is a
    /// real rotation and is sent as forward and up axes.
    /// </summary>
    public static void CreateDamageTeleportExplosion(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_DamageTeleportExplosion), 52);
        }
        var tpExplodeEffect = Addressables.InstantiateAsync(Instance.damageTeleportExplosionRef, position, rotation);
    }



    /// <summary>
    /// Spawns the stun burst prefab at the given position and rotation.
    /// </summary>
    public static void CreateStun(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_Stun), 52);
        }

        var stunEffect = GameObject.Instantiate(Instance.stun, position, rotation);
    }
    /// <summary>
    /// Spawns a stunned marker and hands it the enemy it belongs to.
    /// </summary>
    public static void CreateStunnedEffect(Vector3 position, Quaternion rotation, Enemy enemy, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            // With sync true, the enemy must not be null, because its network ID is read here
            // without a check, unlike the smite beam and warp out methods.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(enemy.GetNetworkID(), position, forward, up, NetObjectManager.EntityEffectType_StunnedEffect), 52);
        }

        // The prefab must carry a StunnedEffect component at its root. GetComponent only searches
        // the root object.
        var stunnedEffect = GameObject.Instantiate(Instance.stunnedEffect, position, rotation).GetComponent<StunnedEffect>();
        stunnedEffect.enemy = enemy;
    }

    /// <summary>
    /// Spawns the teleporter exit effect through Addressables. The entry and ShardLord variants
    /// that follow differ only in their reference and type code.
    /// </summary>
    public static void CreateTeleporterExitEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TeleporterExitEffect), 52);
        }

        var teleporterExitEffect = Addressables.InstantiateAsync(Instance.teleporterExitEffectRef, position, rotation);
    }
    /// <summary>
    /// Spawns the teleporter entry effect asynchronously. The handle is kept only in a local
    /// variable.
    /// </summary>
    public static void CreateTeleporterEntryEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TeleporterEntryEffect), 52);
        }

        var teleporterEntryEffect = Addressables.InstantiateAsync(Instance.teleporterEntryEffectRef, position, rotation);
    }
    /// <summary>
    /// ShardLord variant of the teleporter exit effect, with its own Addressables reference.
    /// </summary>
    public static void CreateTeleporterExitShardLordEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TeleporterExitShardLordEffect), 52);
        }

        var teleporterExitEffect = Addressables.InstantiateAsync(Instance.teleporterExitShardLordEffectRef, position, rotation);
    }
    /// <summary>
    /// ShardLord variant of the teleporter entry effect, with its own Addressables reference.
    /// </summary>
    public static void CreateTeleporterEntryShardLordEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TeleporterEntryShardLordEffect), 52);
        }

        var teleporterEntryEffect = Addressables.InstantiateAsync(Instance.teleporterEntryShardLordEffectRef, position, rotation);
    }

    /// <summary>
    /// Builds a beam from position to endPoint. No rotation is involved: endPoint is sent in the
    /// forward slot and zero in the up slot.
    /// </summary>
    public static void CreateGiantMagePortalBeam(Vector3 position, Vector3 endPoint, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = endPoint;
            Vector3 up = PrideTor.Vector3Zero;
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GiantMageBeamEffect), 52);
        }
        // The beam spawns unrotated. Its shape comes entirely from Setup, which receives both
        // endpoints after Instantiate.
        var giantMagePortal = GameObject.Instantiate(Instance.giantMagePortalBeamEffect, position, PrideTor.QuaternionIdentity).GetComponent<GiantMagePortalBeam>();
        giantMagePortal.Setup(position, endPoint);
    }
    /// <summary>
    /// Spawns a sky portal and assigns it a faction locally. The packet carries only position, axes
    /// and type code, so faction is not part of what is sent.
    /// </summary>
    public static void CreateGiantMagePortalSky(Vector3 position, Quaternion rotation, Enemy creatingEnemy, int faction, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GiantMagePortalSky), 52);
        }
        // The prefab's root must hold a GiantMagePortal for the faction assignment to work.
        var giantMagePortal = GameObject.Instantiate(Instance.giantMagePortalSky, position, rotation).GetComponent<GiantMagePortal>();
        giantMagePortal.faction = faction;
    }
    /// <summary>
    /// Friendly sky portal that sets no faction and uses its own prefab and type code.
    /// </summary>
    public static void CreateGiantMagePortalSkyFriendly(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GiantMagePortalSkyFriendly), 52);
        }
        var giantMagePortal = GameObject.Instantiate(Instance.giantMagePortalSkyFriendly, position, rotation);
    }
    /// <summary>
    /// Ground version of CreateGiantMagePortalSky. Like the sky version, it sets faction only on
    /// the local instance.
    /// </summary>
    public static void CreateGiantMagePortalGround(Vector3 position, Quaternion rotation, Enemy creatingEnemy, int faction, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GiantMagePortalGround), 52);
        }
        var giantMagePortal = GameObject.Instantiate(Instance.giantMagePortalGround, position, rotation).GetComponent<GiantMagePortal>();
        giantMagePortal.faction = faction;
    }

    /// <summary>
    /// Slam effects take no rotation. Both axes go out as zero and the prefab spawns unrotated.
    /// </summary>
    public static void CreateGiantMageSlam(Vector3 position, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = PrideTor.Vector3Zero;
            Vector3 up = PrideTor.Vector3Zero;
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GiantMageSlamEffect), 52);
        }
        var newSlamEffect = GameObject.Instantiate(Instance.giantMageSlamEffect, position, PrideTor.QuaternionIdentity);
    }
    /// <summary>
    /// Same pattern as CreateGiantMageSlam, using the trickster slam prefab and type code.
    /// </summary>
    public static void CreateTricksterSlam(Vector3 position, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = PrideTor.Vector3Zero;
            Vector3 up = PrideTor.Vector3Zero;
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TricksterSlamEffect), 52);
        }
        var newSlamEffect = GameObject.Instantiate(Instance.tricksterSlamEffect, position, PrideTor.QuaternionIdentity);
    }

    /// <summary>
    /// Creates a display case and returns its GameObject. Unlike the other methods, sync defaults
    /// to false here, so callers must opt in to send.
    /// </summary>
    public static GameObject CreateVendingMachine(Vector3 position, Quaternion rotation, int itemType = -1, bool freebie = false, bool sync = false)
    {
        GameObject ret;
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            // The item type is sent shifted up by one and cast to uint, so the default of -1
            // becomes 0. For example, itemType 0 is sent as 1 and itemType 7 as 8.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket((uint)(itemType + 1), position, forward, up, NetObjectManager.EntityEffectType_VendingMachine), 52);
        }

        // A negative itemType means a random setup, 0 to 4 are cast directly to a PowerUpType, and
        // 5 and above pick an indexed entry under NumTypes.
        if (itemType >= 0)
        {
            if (itemType < 5)
            {
                // For power-up types, freebie only sets a flag on the normal vending prefab. It
                // does not switch the prefab.
                BeneathDisplayCase displayCase = GameObject.Instantiate(Instance.vendingMachine, position, rotation).GetComponent<BeneathDisplayCase>();
                displayCase.isFreebie = freebie;
                displayCase.SetType((Beneath.PowerUpType)itemType);
                ret = displayCase.gameObject;
            }
            else
            {
                // At 5 and above, freebie selects a different prefab, and the index starts from
                // zero. For example, itemType 7 becomes index 2.
                BeneathDisplayCase displayCase = GameObject.Instantiate(freebie ? Instance.vendingMachineFreebie : Instance.vendingMachine, position, rotation).GetComponent<BeneathDisplayCase>();
                displayCase.SetType(Beneath.PowerUpType.NumTypes, (itemType - 5));

                ret = displayCase.gameObject;
            }
        }
        else
        {
            // Random setup always uses the normal prefab and ignores freebie. The case resolves
            // its contents from randomSetup.
            BeneathDisplayCase displayCase = GameObject.Instantiate(Instance.vendingMachine, position, rotation).GetComponent<BeneathDisplayCase>();
            displayCase.randomSetup = true;

            ret = displayCase.gameObject;
        }

        return ret;
    }

    /// <summary>
    /// Spawns the impact prefab that GetImpactEffectForType returns for the given enum value.
    /// </summary>
    public static void CreateImpactEffect(Vector3 position, Quaternion rotation, ImpactEffect effectType, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            // The enum value is sent offset by one, so ImpactEffect value 3 goes out as 4.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket((uint)(int)effectType + 1u, position, forward, up, NetObjectManager.EntityEffectType_ImpactEffect), 52);
        }
        GameObject.Instantiate(Instance.GetImpactEffectForType(effectType), position, rotation);
    }

    /// <summary>
    /// Spawns a warp out effect and parents it to the enemy when there is one. With no enemy, the
    /// ID is sent as 0.
    /// </summary>
    public static void CreateWarpOut(Vector3 position, Quaternion rotation, Enemy enemy, bool sync = true)
    {
        GameObject ret;

        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(enemy ? enemy.GetNetworkID() : 0, position, forward, up, NetObjectManager.EntityEffectType_WarpOut), 52);
        }

        // The local instance always spawns unrotated. The given rotation is only used for the axes
        // in the packet.
        ret = GameObject.Instantiate(Instance.warpOut, position, PrideTor.QuaternionIdentity);

        if (enemy)
        {
            // Setting parent keeps the world position, so the effect stays where it spawned and
            // then moves with the enemy.
            ret.transform.parent = enemy.transform;
        }
    }

    /// <summary>
    /// Spawns the warp in prefab unrotated. It has no enemy link, so it stays where it was placed.
    /// </summary>
    public static void CreateWarpIn(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_WarpIn), 52);
        }
        GameObject.Instantiate(Instance.warpIn, position, PrideTor.QuaternionIdentity);
    }

    /// <summary>
    /// Spawns the chest destruction effect with the given rotation.
    /// </summary>
    public static void CreateDestroyChestEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_DestroyChestEffect), 52);
        }
        GameObject.Instantiate(Instance.destroyChestEffect, position, rotation);
    }

    /// <summary>
    /// The local explosion always spawns unrotated. The rotation only supplies the axes in the
    /// packet.
    /// </summary>
    public static void CreateExplosionEffect(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            // Other players' entity-effect handler matches this code and spawns the same explosion
            // effect there.
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ExplosionEffect), 52);
        }
        GameObject.Instantiate(Instance.explosionEffect, position, PrideTor.QuaternionIdentity);
    }

    /// <summary>
    /// Non-damaging explosion variant, spawned unrotated like CreateExplosionEffect.
    /// </summary>
    public static void CreateExplosionEffectNoDamage(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ExplosionEffectNoDamage), 52);
        }
        GameObject.Instantiate(Instance.explosionEffectNoDamage, position, PrideTor.QuaternionIdentity);
    }

    /// <summary>
    /// Red non-damaging explosion variant with its own prefab and type code.
    /// </summary>
    public static void CreateExplosionEffectNoDamageRed(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ExplosionEffectNoDamageRed), 52);
        }
        GameObject.Instantiate(Instance.explosionEffectNoDamageRed, position, PrideTor.QuaternionIdentity);
    }

    /// <summary>
    /// Spawns the final explosion. The rotation's w field acts as a flag: a unit quaternion never
    /// has w above 1, so only a value built on purpose, such as w = 25, passes the check against
    /// 20.
    /// </summary>
    public static void CreateTheEndExplosion(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            // The flag reaches the network through the forward slot: (1, 0, 0) when w is above 20,
            // and zero otherwise. The up axis is still computed from the rotation.
            Vector3 forward = rotation.w > 20 ? new Vector3(1, 0, 0) : Vector3.zero;
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TheEndExplosionEffect), 52);
        }

        GameObject impact = GameObject.Instantiate(Instance.theEndExplosionEffect, position, PrideTor.QuaternionIdentity);
        if (rotation.w > 20)
        {
            // When the flag is set, the AOEZone found under the explosion is switched off and
            // removed. The explosion then plays without it.
            var AOE = impact.GetComponentInChildren<AOEZone>();
            // Disabling first stops the zone from acting during this frame, because Destroy only
            // removes the component at the end of the frame.
            AOE.enabled = false;
            Destroy(AOE);
        }
    }

    /// <summary>
    /// Spawns the gremlin portal through Addressables. It loads asynchronously and the handle is
    /// not kept.
    /// </summary>
    public static void CreateGremlinPortal(Vector3 position, Quaternion rotation, bool sync = true)
    {
        if (sync)
        {
            Vector3 forward = (rotation * Vector3.forward);
            Vector3 up = (rotation * Vector3.up);
            NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_GremlinPortal), 52);
        }
        var cookOffEffect = Addressables.InstantiateAsync(Instance.gremlinPortalRef, position, rotation);
    }

    /// <summary>
    /// Places a spear behind the given point and returns it, without sending any packet. The sync
    /// parameter is not read.
    /// </summary>
    public static GameObject CreateEntangleSpear(Vector3 position, Quaternion rotation, bool sync = true)
    {
        const float widthOfEnemy = 5.7f;
        // Steps back along the rotation's forward axis by 5.7 plus or minus 0.15. With identity
        // rotation at the origin, the spear lands at z between -5.85 and -5.55.
        position += rotation * Vector3.forward * (-(widthOfEnemy + UnityEngine.Random.Range(-0.15f, 0.15f)));
        return GameObject.Instantiate(Instance.entangleSpear, position, rotation);
    }
}
