/*
 * Damages one player standing inside this trigger at a fixed interval. Entry latches onto the
 * first living player, and only that same player leaving releases it. Update calls DoDamage every
 * frame while latched, going through parentDamager when it is set so that its own timer and damage
 * apply.
 */
using UnityEngine;

public class TricksterSwordsPlayerDamager : MonoBehaviour {
    public PlayerDamager parentDamager;
    public float damage = 0.2f;
    public float timeBetweenDamage = 1f;

    public bool isFire;

    private bool playerIsInside = false;
    private PTTRPlayer player;
    /// <summary>
    /// Starts far in the past so the first contact hits at once.
    /// </summary>
    private float lastHitTime = -1000000f;

    private void OnTriggerEnter(Collider other) {
        if(!playerIsInside) {
            PTTRPlayer potentialPlayer = other.GetComponent<PTTRPlayer>();
            if(potentialPlayer && potentialPlayer.health > 0)
            {
                player = potentialPlayer;
                playerIsInside = true;
            }
        }
    }

    private void OnTriggerExit(Collider other) {
        // Only the tracked player leaving clears the flag.
        if(playerIsInside && other.GetComponent<PTTRPlayer>() == player) {
            playerIsInside = false;
        }
    }

    private void Update() {
        if( playerIsInside ) {
            if(parentDamager) {
                parentDamager.DoDamage(player);
            } else {
                DoDamage(player);
            }
        }
    }

    public void DoDamage(PTTRPlayer player) {
        // Rate limit: with timeBetweenDamage 1 and a hit at 5.0 s, a call at 5.9 s is skipped (5.0
        // < 4.9 is false) and a call at 6.1 s hits.
        if(lastHitTime < Time.time - timeBetweenDamage) {
            lastHitTime = Time.time;
            player.SubtractHealth(damage);
            if(isFire)
                player.FireDamage();
            // The sound plays at the midpoint between the player and this trigger.
            JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponAttack, Vector3.Lerp(player.transform.position, transform.position, 0.5f), null, true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(WeaponSoundData.WeaponType.Sword, WeaponSoundData.SwingType.Swing));
        }
    }
}
