/*
 * ArmsWeapon is a weapon that enemies and the player swing with bare arms or a kick, and it
 * resolves each hit into damage, shock, knockback or knockdown, explosion on death, blood and
 * sound. OnEnable puts the weapon in a held but idle state and starts a loop that prunes old
 * entries from enemyHits. StartAttacking, StartAttackingEnemy and StopAttacking turn the child
 * VoxelWeapons and child collision on or off, and they set currentHitForce, which gates collision.
 * HitSimple handles an enemy as a whole, and Hit handles a single Bodypart that may be severed;
 * both follow the same steps in the same order. WeaponChild only keeps a reference back to its
 * parent Weapon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponChild : MonoBehaviour
{
    /// <summary>
    /// Stays null until Setup is called, since nothing else in this class assigns it.
    /// </summary>
    public Weapon parentWeapon;

    public void Setup(Weapon parentWeapon)
    {
        this.parentWeapon = parentWeapon;
    }
}

public class ArmsWeapon : WeaponBase
{
    /// <summary>
    /// Chance that a hit not made by the player spawns the minor blood effect; the player's own
    /// hits always spawn the full effect.
    /// </summary>
    private const float NonPlayerBloodChance = 0.5f;

    //Keeps enemies from changing hit force direction while attacking.  Also used for kick.
    public bool forcePlayerForwardForKnockback;

    /// <summary>
    /// Marked NonSerialized, so it is never saved with the prefab or scene and starts false;
    /// callers set it before a hit goes through. When true, knockdown is limited by the player's
    /// kickCooldown, and a knockdown resets that cooldown.
    /// </summary>
    [NonSerialized]
    public bool isKick;

    /// <summary>
    /// Every child VoxelWeapon is bound to this weapon but left disabled, and its collider is
    /// turned off, so nothing deals damage until StartAttacking or StartAttackingEnemy runs.
    /// StopAttacking also runs here, which clears currentHitForce and child collision.
    /// </summary>
    void OnEnable()
    {
        this.held = true;
        StopAttacking();
        foreach (VoxelWeapon voxelWeapon in this.voxelWeapons)
        {
            voxelWeapon.parentWeapon = this;
            voxelWeapon.hasParentWeapon = true;
            voxelWeapon.enabled = false;
            Collider collider = voxelWeapon.GetComponent<Collider>();
            if (collider)
            {
                collider.enabled = false;
            }
        }
        impactEffects = GetComponent<ImpactEffects>();
        // Runs a new coroutine on each enable; Unity stops coroutines when the component is
        // disabled, so only one runs at a time.
        StartCoroutine(CheckEnemyHitTimings());
    }

    /// <summary>
    /// Every 1 to 2 seconds, removes enemyHits entries older than 0.1 s. After a removal the index
    /// steps back and the count is read again, so the entry that shifts into the freed slot is
    /// still checked.
    /// </summary>
    private IEnumerator CheckEnemyHitTimings()
    {
        // The offset is picked once per enable, so each weapon keeps its own fixed period, for
        // example 1.37 s.
        float randomAdd = UnityEngine.Random.Range(0f, 1f); //Semi random to try and keep this mostly off the same frame as other arms weapons, etc
        WaitForSeconds wfs = new WaitForSeconds(1 + randomAdd);

        while (enabled)
        {
            yield return wfs;
            int count = enemyHits.Count;
            for (int i = 0; i < count; i++)
            {
                if (Time.time - enemyHits[i].hitTime > 0.1f)
                {
                    enemyHits.RemoveAt(i);
                    i--;
                    count = enemyHits.Count;
                }
            }
        }
    }

    /// <summary>
    /// Used for the player's attacks. It sets isAttacking, which StartAttackingEnemy does not.
    /// Child collision is enabled only when hitForce is above zero, so a weapon with a hitForce of
    /// 0 turns on its voxel weapons but not collision.
    /// </summary>
    public override void StartAttacking()
    {
        isAttacking = true;
        if (playHitSoundOnAttack)
        {
            PlayHitSound(transform.position);
        }

        //Enable voxel weapons.  This includes the pole's sides and top.
        if (voxelWeapons != null)
        {
            int vwc = voxelWeapons.Length;
            for (int i = 0; i < vwc; i++)
            {
                if (voxelWeapons[i])
                {
                    voxelWeapons[i].enabled = true;
                }
            }
        }

        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Reverses StartAttacking and StartAttackingEnemy, and also stops the woosh sound. With
    /// currentHitForce at 0, child collision stays off until the next start call.
    /// </summary>
    public override void StopAttacking()
    {
        isAttacking = false;
        StopWooshSound();

        //Disable voxel weapons.  This includes the pole's sides and top.
        int vwc = voxelWeapons.Length;
        for (int i = 0; i < vwc; i++)
        {
            if (voxelWeapons[i])
            {
                voxelWeapons[i].enabled = false;
            }
        }

        currentHitForce = 0;
        SetChildCollision(false);
    }

    /// <summary>
    /// The enemy-side start. It does the same work as StartAttacking but leaves isAttacking
    /// unchanged.
    /// </summary>
    public override void StartAttackingEnemy()
    {
        if (playHitSoundOnAttack)
        {
            PlayHitSound(transform.position);
        }

        //Enable voxel weapons.  This includes the pole's sides and top.
        int vwc = voxelWeapons.Length;
        for (int i = 0; i < vwc; i++)
        {
            if (voxelWeapons[i])
            {
                voxelWeapons[i].enabled = true;
            }
        }

        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Arms take no wear: each call returns false and changes no state.
    /// </summary>
    public override bool DamageWeapon(float amount, bool wasBlocking = false)
    {
        return false;
    }

    /// <summary>
    /// Returns false only for a player hit when this player was not the last to hold the weapon. In
    /// every other case it returns true and stops the woosh sound, even when HitEnemy rejects the
    /// enemy and nothing else happens.
    /// </summary>
    public override bool HitSimple(Enemy enemy, float damageModifier, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
    {
        if (playerHitting && !wasLastHeldByThisPlayer)
        {
            return false;
        }

        if (HitEnemy(enemy))
        {
            //For kick
            Enemy ene = characterHolding == null ? null : characterHolding.GetEnemy();

            // Set when an enemy holds the weapon. Shocking Touch, Hard Hitter and the downed-enemy
            // multiplier all apply only when it is false.
            bool noWeaponHolding = ene != null;
            bool enemyWillDie = !noWeaponHolding || enemy.isDead;
            bool ShockingAttack = !noWeaponHolding && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.ShockingTouch);
            bool hardHitter = !noWeaponHolding && (CharacterManager.player.HasItem(Beneath.Item.HardHitter) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter));
            // The multiplier is 1.5 in superhot mode; otherwise it comes from
            // SuperHotHardHitterForceMultiplier.
            float hardHitterForceMultiplier = SuperhotMaterials.DoSuperhot ? 1.5f : SuperHotHardHitterForceMultiplier;

            Vector3 force;
            if (forcePlayerForwardForKnockback)
            {
                // Aims the push 70% along the main player's facing and 30% along the inverted
                // surface normal.
                force = Vector3.Lerp(EntityManager.MainPlayerTransform.forward, -normal, 0.3f);
            }
            else
            {
                force = -normal;
            }

            float damageAmount;
            if (noWeaponHolding)
            {
                damageAmount = UnityEngine.Random.Range(minDamage, maxDamage);
            }
            else
            {
                if (EntityManager.MainPlayer.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands))
                {
                    // Berserk or Boom Hands scales damage to the enemy's original health. For
                    // example, 200 health gives 50 damage, or 220 if the enemy is weak to power
                    // attacks, so such enemies die in one hit. The result is never below 1.
                    damageAmount = enemy.originalHealth * (enemy.weakToPowerAttacks ? 1.1f : 0.25f);
                    if (damageAmount < 1)
                    {
                        damageAmount = 1;
                    }
                }
                else
                {
                    damageAmount = UnityEngine.Random.Range(minDamage, maxDamage);
                }
            }

            //Do a lot more damage if it's already downed
            if (!noWeaponHolding && enemy.IsKnockedDown)
            {
                damageAmount = damageAmount * damageMultiplierForDownedEnemies;
            }

            if (playerHitting)
            {
                damageAmount *= CharacterManager.player.playerClassObj.damageMultiplier;
                damageAmount *= CharacterManager.player.DamageUpgradeMultiplier;
                damageAmount *= CharacterManager.player.ZoneDamageBoostMultiplier;
            }
            // The multipliers stack. For example, base 10 × class 1.2 × upgrade 1.5 × zone 1 ×
            // modifier 2 gives 36.
            damageAmount *= damageModifier;

            if (playerHitting && !enemy.isDead)
            {
                CharacterManager.player.PlayerHitItemEvaluation(enemy);
            }

            if (shock || ShockingAttack)
            {
                enemy.Shock(2.3f);
            }

            float actualKnockbackForce = knockbackForce;
            if (hardHitter)
            {
                // Knockback below 200 is raised by 200 before the multiplier is applied. For
                // example, 150 becomes 350, then 525 with a ×1.5 multiplier; 300 stays 300, then
                // becomes 450.
                actualKnockbackForce = (knockbackForce < 200f ? knockbackForce + 200f : knockbackForce) * hardHitterForceMultiplier;
                if (isKick)
                {
                    force.y += 0.3f;
                }
            }

            //For certain weapons, any hit results in knockdown.
            float actualKnockdownChance = hardHitter || ShockingAttack ? 1f : knockdownChance;

            // Enemy-on-enemy hits are scaled by the attacking enemy's attackDamageMultiplier,
            // which is applied after every other multiplier.
            if (noWeaponHolding)
            {
                damageAmount *= ene.attackDamageMultiplier;
            }

            //Allies don't deal damage to eachother (can result in too easy of an early game), except if they are hurting/killing each-other
            if (wasLastHeldByPlayer || IsGun() || CharacterManager.EnemiesKillEachother || enemy.LikesPlayer() ||
                characterHolding != null && characterHolding.GetEnemy().LikesPlayer())
            {
                enemy.Damage(damageAmount, point, -normal, -normal * actualKnockbackForce, characterHolding == null ? CharacterManager.player : characterHolding, true, false);
            }

            //Hard Hitter/Lethal Force always causes KD
            bool shouldDoKnockdown = (UnityEngine.Random.value - actualKnockdownChance) <= 0;

            //Only do a KD on kick 100% of the time during KO enabled, otherwise it's too flakey.  But also available during Berserk.
            if (isKick && !ShockingAttack && CharacterManager.player.kickCooldown < 1)
            {
                shouldDoKnockdown = false;
            }

            bool knockedDown = shouldDoKnockdown && enemy.Knockdown(force * actualKnockbackForce, point);
            if (!knockedDown && knockbackIfCantKO)
            {
                // Uses the field this.actualKnockbackForce, not the local computed above, and
                // multiplies it again for Hard Hitter.
                float knockback = hardHitter ? this.actualKnockbackForce * hardHitterForceMultiplier : this.actualKnockbackForce;
                enemy.Knockback(force * knockback);
            }

            if (enemy.IsDeadOrWillDie())
            {
                // One roll is shared by both checks below, so the enemy explodes when the roll is
                // at or below either chance. For example, with chances of 0.3 and 0.5, a roll of
                // 0.4 explodes.
                float rand = UnityEngine.Random.value;
                if (enemy.alwaysExplodeOnDeath)
                {
                    // Enemies that always explode use at least 300 and 400 for the minimum and
                    // maximum voxel force.
                    enemy.Explode(Mathf.Max(explodeVoxelForceMin, 300f),
                        Mathf.Max(explodeVoxelForceMax, 400f), hitFromPoint, keepSkeleton:
                        false);
                }
                else
                {
                    if (noWeaponHolding)
                    {
                        // Deaths from enemy-held arms do not add power.
                        enemy.addPowerOnDeath = false;
                        if (ene.explodeOnHits || rand - enemy.explodeChance <= 0)
                        {
                            enemy.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, sizeModifier: explodeVoxelSize);
                        }
                    }
                    else
                    {
                        float chance = explodeVoxelChance;
                        if (ShockingAttack)
                        {
                            // Shocking Touch overrides the weapon's explode chance with 0.8, and
                            // superhot mode overrides it with 0.75; Shocking Touch takes
                            // precedence when both are active.
                            chance = 0.8f;
                        }
                        else if (SuperhotMaterials.DoSuperhot)
                        {
                            chance = 0.75f;
                        }

                        if (rand - chance <= 0 || rand - enemy.explodeChance <= 0)
                        {
                            enemy.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, sizeModifier: explodeVoxelSize);
                        }
                    }
                }
            }

            //Restart kick cooldown if they got KD'd
            if (knockedDown && isKick && !CheatsManager.AlwaysKOKick)
            {
                CharacterManager.player.kickCooldown = 0;
            }

            if (knockedDown && isKick)
            {
                JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("KickHitKnockdown"), point, null, hitVolume);
            }
            else
            {
                //Player named different sounds for hit, for the Berserk and Boom Hands perks
                if (playerHitting && (CharacterManager.player.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands)))
                {
                    // This path plays locally and tells other clients to play it too.
                    JALVIRIOSoundManager.PlayOneShot("PowerBerserkHit", point, JALVIRIOSoundManager.SoundType.Effect);

                    if (NetworkManager.IsMultiplayer)
                    {
                        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
                        PTTRNet.PosByteArray(point, PTTRNet.MessageTypeBerserkHit),
                        PTTRNet.MessageTypeBerserkHit);
                    }
                }
                else
                {
                    // Weapons that already played their sound when the attack started play no
                    // second sound on impact.
                    if (!playHitSoundOnAttack)
                    {
                        // In multiplayer, hits not made by the player play no sound here. With a
                        // network object, the sound plays locally and is sent separately; without
                        // one, PlayHitSound is asked to sync it.
                        if (NetworkManager.IsMultiplayer)
                        {
                            if (playerHitting)
                            {
                                if (tnObject)
                                {
                                    PlayHitSound(point);
                                    NetSendHitSound(point);
                                }
                                else
                                {
                                    PlayHitSound(point, canSync: true);
                                }
                            }
                        }
                        else
                        {
                            PlayHitSound(point);
                        }

                        //Arena Sting for bigger hits
                        if (!enemyWillDie && playerHitting && GameManager.IsArena)
                        {
                            Arena.ArenaSting(enemy.HealthPercentage);
                        }
                    }
                }
            }
        }

        StopWooshSound();
        return true;
    }

    /// <summary>
    /// Does the same as HitSimple for a single Bodypart, and adds the effects a body part supports:
    /// severed-part handling, blood, an impact effect and hit animation. outKOForce is cleared
    /// first so it holds a value on every return path, and it stays zero unless the body part is
    /// accepted. The return rule is the same as in HitSimple.
    /// </summary>
    public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint,
        bool playerHitting, VoxelWeapon voxelWeapon, bool hasBlood, float damageMultiplier, out Vector3 outKOForce)
    {
        outKOForce = new Vector3();
        if (playerHitting && !wasLastHeldByThisPlayer)
        {
            return false;
        }

        if (bodyPart && HitEnemy(bodyPart.enemy, voxelWeapon))
        {
            //For kick and for enemy vs enemy
            Enemy ene = characterHolding == null ? null : characterHolding.GetEnemy();

            Enemy enemy = bodyPart.enemy;
            bool isSevered = bodyPart.severed;
            bool noWeaponHolding = ene != null;
            bool enemyWillDie = !noWeaponHolding || enemy.isDead;
            // This local shadows the shock field; the checks below use both to combine the
            // weapon's own shock with Shocking Touch.
            bool shock = !noWeaponHolding && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.ShockingTouch);
            bool hardHitter = !noWeaponHolding && (CharacterManager.player.HasItem(Beneath.Item.HardHitter) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter));
            float hardHitterForceMultiplier = SuperhotMaterials.DoSuperhot ? 1.5f : SuperHotHardHitterForceMultiplier;

            Vector3 force;
            if (forcePlayerForwardForKnockback)
            {
                force = Vector3.Lerp(EntityManager.MainPlayerTransform.forward, -normal, 0.3f);
            }
            else
            {
                force = -normal;
            }

            float damageAmount;
            if (noWeaponHolding)
            {
                damageAmount = UnityEngine.Random.Range(minDamage, maxDamage);
            }
            else
            {
                if (EntityManager.MainPlayer.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands))
                {
                    damageAmount = enemy.originalHealth * (enemy.weakToPowerAttacks ? 1.1f : 0.25f);
                    if (damageAmount < 1)
                    {
                        damageAmount = 1;
                    }
                }
                else
                {
                    damageAmount = UnityEngine.Random.Range(minDamage, maxDamage);
                }
            }

            //Do a lot more damage if it's already downed
            if (!noWeaponHolding && enemy.IsKnockedDown)
            {
                damageAmount = damageAmount * damageMultiplierForDownedEnemies;
            }

            if (playerHitting)
            {
                damageAmount *= CharacterManager.player.playerClassObj.damageMultiplier;
                damageAmount *= CharacterManager.player.DamageUpgradeMultiplier;
                damageAmount *= CharacterManager.player.ZoneDamageBoostMultiplier;
            }
            damageAmount *= damageMultiplier;

            // Hits on an intact part feed item evaluation and shock the whole enemy. Hits on a
            // severed part only shock that part's VoxelElement, if it has one.
            if (!bodyPart.severed)
            {
                if (playerHitting && !enemy.isDead)
                {
                    CharacterManager.player.PlayerHitItemEvaluation(enemy);
                }

                if (this.shock || shock)
                {
                    enemy.Shock(2.3f);
                }
            }
            else
            {
                if (this.shock || shock)
                {
                    if (VoxelElement.GetVoxelElementFromGameObject(bodyPart.gameObject, out VoxelElement ve))
                    {
                        ve.Shock(2.3f, true);
                    }
                }
            }

            float actualKnockbackForce = knockbackForce;
            if (hardHitter)
            {
                actualKnockbackForce = (knockbackForce < 200f ? knockbackForce + 200f : knockbackForce) * hardHitterForceMultiplier;
                if (isKick)
                {
                    force.y += 0.3f;
                }
            }

            //For certain weapons, any hit results in knockdown.
            float actualKnockdownChance = hardHitter || shock ? 1f : knockdownChance;

            //Allies do not do full damage to allies
            if (noWeaponHolding)
            {
                damageAmount *= ene.attackDamageMultiplier;
            }
            // Reports the knockback vector to the caller, whether or not a knockdown follows.
            outKOForce = actualKnockbackForce * force;
            // Scales the hit animation by a random factor between 0.5 and 1. For example, an
            // impactAnimationAmount of 10 gives 10 + (r × 0.5 − 0.5) × 10, which is 5 when r = 0
            // and 7.5 when r = 1.
            bodyPart.Hit(damageAmount, hitFromPoint, point, force, actualKnockbackForce, impactAnimationAmount + (UnityEngine.Random.value * 0.5f - 0.5f) * impactAnimationAmount, this);

            if (hasBlood && bodyPart.blood)
            {
                //Player blood all the time, enemies half the time
                //Don't spam particles if we have a ton of enemies
                if (playerHitting)
                {
                    EntityManager.BluntWoundEffect(bodyPart.transform, point, normal, bodyPart.ShouldSprayBlood(), bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
                }
                else if (UnityEngine.Random.value < NonPlayerBloodChance)
                {
                    EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal, bodyPart.ShouldSprayBlood(), bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
                }
            }

            // Melee hits use the part's normal impact effect, and gun hits use its bullet effect;
            // each is gated by its own flag.
            if (bodyPart.doImpactEffect && !IsGun())
            {
                EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), bodyPart.impactEffect, NetworkManager.IsMultiplayerAndHost);
            }
            else if (bodyPart.doImpactEffectFromBullets && IsGun())
            {
                EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), bodyPart.impactEffectFromBullets, NetworkManager.IsMultiplayerAndHost);
            }

            //Hard Hitter and Lethal Force always causes KD
            bool shouldDoKnockdown = (UnityEngine.Random.value - actualKnockdownChance) <= 0;

            //Only do a KD on kick 100% of the time during KO enabled, otherwise it's too flakey.  But also available during Berserk.
            if (isKick && !shock && CharacterManager.player.kickCooldown < 1)
            {
                shouldDoKnockdown = false;
            }

            // Severed parts never knock down the enemy, but they can still take the knockback
            // below.
            bool knockedDown = shouldDoKnockdown && !isSevered && enemy.Knockdown(force * actualKnockbackForce, point);
            if (!knockedDown && knockbackIfCantKO)
            {
                float knockback = hardHitter ? this.actualKnockbackForce * hardHitterForceMultiplier : this.actualKnockbackForce;
                enemy.Knockback(force * knockback);
            }

            if (enemy.IsDeadOrWillDie())
            {
                float rand = UnityEngine.Random.value;
                if (enemy.alwaysExplodeOnDeath)
                {
                    bodyPart.Explode(Mathf.Max(explodeVoxelForceMin, 300f), Mathf.Max(
                        explodeVoxelForceMax,
                        400f), hitFromPoint, keepSkeleton: false);
                }
                else
                {
                    if (noWeaponHolding)
                    {
                        enemy.addPowerOnDeath = false;
                        if (ene.explodeOnHits || rand - enemy.explodeChance <= 0)
                        {
                            bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, sizeModifier: explodeVoxelSize);
                        }
                    }
                    else
                    {
                        float chance = explodeVoxelChance;
                        if (shock)
                        {
                            chance = 0.8f;
                        }
                        else if (SuperhotMaterials.DoSuperhot)
                        {
                            chance = 0.75f;
                        }

                        if (rand - chance <= 0 || rand - enemy.explodeChance <= 0)
                        {
                            bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, sizeModifier: explodeVoxelSize);
                        }
                    }
                }
            }

            //Restart kick cooldown if they got KD'd
            if (knockedDown && isKick && !CheatsManager.AlwaysKOKick)
            {
                CharacterManager.player.kickCooldown = 0;
            }

            //This will count towards Back Breaker
            if (noWeaponHolding)
            {
                ene.ArmsWeaponHitAVoxelElement();
            }

            if (knockedDown && isKick)
            {
                JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("KickHitKnockdown"), point, null, hitVolume);

                // Unlike HitSimple, a knockdown kick here also tells other clients to play the
                // sound.
                if (NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
                    PTTRNet.PosByteArray(point, PTTRNet.MessageTypeKOKickHit),
                    PTTRNet.MessageTypeKOKickHit);
                }
            }
            else
            {
                //Player named different sounds for hit, for the Berserk and Boom Hands perks
                if (playerHitting && (CharacterManager.player.raging || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands)))
                {
                    JALVIRIOSoundManager.PlayOneShot("PowerBerserkHit", point, JALVIRIOSoundManager.SoundType.Effect);

                    if (NetworkManager.IsMultiplayer)
                    {
                        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null,
                        PTTRNet.PosByteArray(point, PTTRNet.MessageTypeBerserkHit),
                        PTTRNet.MessageTypeBerserkHit);
                    }
                }
                else
                {
                    if (!playHitSoundOnAttack)
                    {
                        if (NetworkManager.IsMultiplayer)
                        {
                            if (playerHitting)
                            {
                                if (tnObject)
                                {
                                    PlayHitSound(point, bodyPart.isHead);
                                    NetSendHitSound(point);
                                }
                                else
                                {
                                    PlayHitSound(point, bodyPart.isHead, canSync: true);
                                }
                            }
                        }
                        else
                        {
                            PlayHitSound(point, bodyPart.isHead);
                        }

                        //Arena Sting for bigger hits
                        if (!enemyWillDie && playerHitting && GameManager.IsArena)
                        {
                            Arena.ArenaSting(enemy.HealthPercentage);
                        }
                    }
                }
            }
        }

        StopWooshSound();
        return true;
    }
}
