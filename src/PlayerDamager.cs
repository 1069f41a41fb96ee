using UnityEngine;

// Gives the player damage
public class PlayerDamager : MonoBehaviour
{
	public PlayerDamager parentDamager;
	public float damage = 0.2f;
	public float timeBetweenDamage = 1f;
	public bool isFire;
	public bool playHitSound;
    /// <summary>
    /// Sound that plays when damaging the player.
    /// </summary>
    public WeaponSoundData.WeaponType hitSound;
    /// <summary>
    /// Swing sound of the damaging object.
    /// </summary>
    public WeaponSoundData.SwingType hitSwingSound = WeaponSoundData.SwingType.Swing;

	/// <summary>
	/// A very old start time lets the first hit land at once.
	/// </summary>
	private float lastHitTime = -1000000f;
	private bool playerIsInside;
	private PTTRPlayer player;


	private void OnTriggerEnter(Collider other)
	{
		// Tracks one player at a time; a dead player does not count as entering.
		if (playerIsInside == false)
		{
			PTTRPlayer player = other.GetComponent<PTTRPlayer>();

			if (player &&
			    player.health > 0f)
			{
				this.player = player;

				playerIsInside = true;
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (playerIsInside &&
		    other.GetComponent<PTTRPlayer>())
		{
			playerIsInside = false;
		}
	}

	private void Update()
	{
		if (playerIsInside)
		{
			// Do our check in parent, if it has one.
			// This makes it so the check is only done one time per frame
			if (parentDamager)
			{
				parentDamager.DoDamage(player);
			}
			else
			{
				DoDamage(player);
			}
		}
	}

	public void DoDamage(PTTRPlayer player)
	{
		// Example: with 1 second between hits, a hit at 5.0 s blocks the next one until after 6.0
		// s.
		if (lastHitTime < Time.time - timeBetweenDamage)
		{
			lastHitTime = Time.time;

			player.SubtractHealth(damage);

			if (isFire)
			{
				player.FireDamage();
			}

            if (playHitSound)
                if (hitSound != WeaponSoundData.WeaponType.None)
                    JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponAttack, transform.position, null, true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(hitSound, hitSwingSound));
		}
	}
}
