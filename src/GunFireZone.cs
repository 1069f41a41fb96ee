/*
 * Runs a timed turret trap around a carried heart. Each frame the host checks whether the heart is
 * inside the zone's box, or whether the jerk is splattered near its door waypoint. While either
 * holds, a warning shows and gunProgress counts up. After 7.5 seconds the jerk's gun fires. A
 * moment later KillJerk or KillPlayer runs. The host packs each frame's outcome into one flag byte
 * and sends it only when it changes. Other clients pass that byte to Sync, which repeats the
 * targeting, shooting and kills locally and supplies the in-zone values they don't compute
 * themselves.
 */
using UnityEngine;

// Token: 0x020002D2 RID: 722
public class GunFireZone : MonoBehaviour
{
	// Token: 0x06001124 RID: 4388 RVA: 0x00094448 File Offset: 0x00092648
	private void Update()
	{
		bool isSinglePlayerOrHost = NetworkManager.IsSinglePlayerOrHost;
		// Bit layout, also decoded by Sync: 1 heart in zone, 2 clear target, 4 shot at door, 8
		// shot elsewhere, 16 jerk in area, 32 jerk killed, 64 heart killed, 128 targeting jerk or
		// player killed with the heart.
		byte syncFlags = 0;
		bool heartInZone = false;
		Vector3 heartPosition = default(Vector3);
		if (this.heart && this.heart.gameObject.activeInHierarchy)
		{
			heartPosition = this.heart.transform.position;
			// Local space makes the zone's scale and rotation define the box, so inside means
			// every local axis lies strictly within -0.5 to 0.5; with an x scale of 4, a heart 1.5
			// units right of centre gives local x 0.375, which is inside.
			Vector3 localHeartPosition = base.transform.InverseTransformPoint(heartPosition);
			// Clients don't test the box themselves and take the host's last synced answer.
			heartInZone = (isSinglePlayerOrHost ? (localHeartPosition.x < 0.5f && localHeartPosition.x > -0.5f && localHeartPosition.y < 0.5f && localHeartPosition.y > -0.5f && localHeartPosition.z < 0.5f && localHeartPosition.z > -0.5f) : this.netHeartInZone);
		}
		// On the host this needs all three: the jerk heading for its door waypoint, already
		// splattered, and within 12 units of that waypoint.
		bool jerkInArea = isSinglePlayerOrHost ? (this.jerk.target == this.jerk.waypointDoor && this.jerk.jerkSplattered && Vector3.Distance(this.jerk.waypointDoor.position, this.jerk.jerk.transform.position) < 12f) : this.netJerkInArea;
		bool shotAtDoor = false;
		bool shotElsewhere = false;
		bool clearTarget = false;
		bool targetingJerk = false;
		// startedShooting keeps this branch running after the heart leaves, so a fired sequence
		// always plays out.
		if (heartInZone || jerkInArea || this.startedShooting)
		{
			if (!this.showingWarningText)
			{
				this.warningText.SetActive(true);
				PTTRMusicManager.SetWarning(true);
				this.showingWarningText = true;
			}
			// Only the host picks the target, and an active heart wins over a splattered jerk.
			if (isSinglePlayerOrHost)
			{
				if (this.heart && this.heart.gameObject.activeInHierarchy)
				{
					this.jerk.turretTarget = this.heart.transform;
				}
				else if (this.jerk.jerkSplattered)
				{
					this.jerk.turretTarget = this.jerk.jerk.transform;
					targetingJerk = true;
				}
			}
			// The timer ramps up here and decays in the else branch instead of resetting, so 5
			// seconds in and 2 out leaves 3, needing 4.5 more to fire.
			this.gunProgress += Time.deltaTime;
			// Fires once. A jerk heading for the door must first be within 2.5 units of it, and
			// any other case fires at once; shootingStartTime anchors the later delays.
			if (isSinglePlayerOrHost && this.gunProgress > 7.5f && !this.startedShooting)
			{
				if (this.jerk.target == this.jerk.waypointDoor)
				{
					if (Vector3.Distance(this.jerk.waypointDoor.position, this.jerk.jerk.transform.position) < 2.5f)
					{
						shotAtDoor = true;
						this.startedShooting = true;
						this.shootingStartTime = this.gunProgress;
						this.jerk.DoShoot();
					}
				}
				else
				{
					shotElsewhere = true;
					this.startedShooting = true;
					this.shootingStartTime = this.gunProgress;
					this.jerk.DoShoot();
				}
			}
			// 0.3 seconds after firing, exactly one victim is chosen. The jerk dies if it is
			// heading for the door, the heart isn't held, and either the jerk is splattered or the
			// heart sits within 2 units of it; otherwise the heart and possibly its holder die.
			if (isSinglePlayerOrHost && !this.killedJerk && !this.killedHeart && this.gunProgress - this.shootingStartTime > 0.3f && this.startedShooting)
			{
				if (this.jerk.target == this.jerk.waypointDoor && (!this.heart || !this.heart.heldByPlayer) && (this.jerk.jerkSplattered || (this.heart && this.heart.gameObject.activeInHierarchy && Vector3.Distance(this.heart.transform.position, this.jerk.jerk.transform.position) < 2f)))
				{
					if (!this.killedJerk)
					{
						this.KillJerk();
					}
				}
				else if (!this.killedHeart)
				{
					this.KillPlayer(false);
				}
			}
			// 3 seconds after the shot the host drops the target, and the clear bit tells clients
			// to do the same.
			if (isSinglePlayerOrHost && this.startedShooting && this.gunProgress - this.shootingStartTime > 3f)
			{
				this.jerk.turretTarget = null;
				clearTarget = true;
			}
		}
		else
		{
			// The timer decays at the same rate it grows and stops at zero.
			this.gunProgress -= Time.deltaTime;
			if (this.gunProgress < 0f)
			{
				this.gunProgress = 0f;
			}
			if (isSinglePlayerOrHost)
			{
				this.jerk.turretTarget = null;
			}
			clearTarget = true;
			if (this.showingWarningText)
			{
				this.warningText.SetActive(false);
				PTTRMusicManager.SetWarning(false);
				this.showingWarningText = false;
			}
		}
		if (heartInZone)
		{
			syncFlags |= 1;
		}
		if (clearTarget)
		{
			syncFlags |= 2;
		}
		if (shotAtDoor)
		{
			syncFlags |= 4;
		}
		if (shotElsewhere)
		{
			syncFlags |= 8;
		}
		if (jerkInArea)
		{
			syncFlags |= 16;
		}
		if (this.killedJerk)
		{
			syncFlags |= 32;
		}
		if (this.killedHeart)
		{
			syncFlags |= 64;
		}
		// Bit 128 carries two meanings; Sync tells them apart using bit 64.
		if (targetingJerk || (this.killedHeart && this.killingPlayerWithHeart))
		{
			syncFlags |= 128;
		}
		// sendData holds the last byte sent, so unchanged frames send nothing.
		if (this.sendData != syncFlags && NetworkManager.IsMultiplayerAndHost)
		{
			this.sendData = syncFlags;
			this.SendSyncData();
		}
	}

	// Token: 0x06001125 RID: 4389 RVA: 0x00094834 File Offset: 0x00092A34
	private void KillJerk()
	{
		// Set first so the guards in Update and Sync block a repeat; an active heart is destroyed
		// along with the jerk.
		this.killedJerk = true;
		if (this.heart && this.heart.gameObject.activeInHierarchy)
		{
			this.heart.gameObject.SetActive(false);
			EntityManager.BloodExplosionEffect(this.heart.transform.position, false, EntityManager.BloodType.Normal);
		}
		this.jerk.jerk.gameObject.SetActive(false);
		ObjectUtils.ActivateGameobjects(this.jerk.bloodExplosions);
		this.jerk.bloodToShow.SetActive(true);
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("JerkExplode"), this.jerk.bloodToShow.transform.position, null, false, null, null, false, false, null);
		Beneath.SetSavedValue(Beneath.SavedValues.AssholeKilled, true, null);
		StatsManager.UnlockAchievement("Exorcism");
		this.warningText.SetActive(false);
		PTTRMusicManager.SetWarning(false);
	}

	// Token: 0x06001126 RID: 4390 RVA: 0x00094918 File Offset: 0x00092B18
	public void KillPlayer(bool forceKillPlayer = false)
	{
		// Latched even when the heart is already inactive, which stops further kill attempts.
		this.killedHeart = true;
		if (this.heart && this.heart.gameObject.activeInHierarchy)
		{
			if (this.heart.heldByPlayer || forceKillPlayer)
			{
				this.killingPlayerWithHeart = true;
				// BEN_HEART is used in single player or when this player last held the heart, and
				// BEN_HEART_NET otherwise.
				CharacterManager.player.deathMethod = ((NetworkManager.IsSinglePlayer || this.heart.wasLastHeldByPlayer) ? PTTRPlayer.DeathMethod.BEN_HEART : PTTRPlayer.DeathMethod.BEN_HEART_NET);
				CharacterManager.player.SetHealth(0f, true);
				PTTRMusicManager.SetState(PTTRMusicManager.State.Death);
			}
			this.heart.gameObject.SetActive(false);
			EntityManager.BloodExplosionEffect(this.heart.transform.position, false, EntityManager.BloodType.Normal);
			this.warningText.SetActive(false);
			PTTRMusicManager.SetWarning(false);
		}
	}

	// Token: 0x06001127 RID: 4391 RVA: 0x000949CE File Offset: 0x00092BCE
	public void SendSyncData()
	{
		// Sends the single flag byte tagged with the hub gun message type to the other peers.
		NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(this.sendData, PTTRNet.MessageTypeHubGunSync), PTTRNet.MessageTypeHubGunSync);
	}

	// Token: 0x06001128 RID: 4392 RVA: 0x000949E4 File Offset: 0x00092BE4
	public void Sync(byte[] data)
	{
		// Expects at least one byte and reads only the first.
		byte flags = data[0];
		this.netHeartInZone = ((flags & 1) == 1);
		bool clearTarget = (flags & 2) == 2;
		bool shotAtDoor = (flags & 4) == 4;
		bool shotElsewhere = (flags & 8) == 8;
		this.netJerkInArea = ((flags & 16) == 16);
		bool jerkKilled = (flags & 32) == 32;
		bool heartKilled = (flags & 64) == 64;
		// Bit 128 means force kill only with bit 64 set and the heart not yet killed here: flags
		// 192 with killedHeart false give forceKill true and targetJerk false.
		bool forceKill = !this.killedHeart && heartKilled && (flags & 128) == 128;
		bool targetJerk = !forceKill && (flags & 128) == 128;
		if (clearTarget)
		{
			this.jerk.turretTarget = null;
		}
		else if (targetJerk)
		{
			this.jerk.turretTarget = this.jerk.jerk.transform;
		}
		else if (this.heart && this.heart.gameObject.activeInHierarchy)
		{
			this.jerk.turretTarget = this.heart.transform;
		}
		if (shotAtDoor)
		{
			this.startedShooting = true;
			this.shootingStartTime = this.gunProgress;
			this.jerk.DoShoot();
		}
		else if (shotElsewhere)
		{
			this.startedShooting = true;
			this.shootingStartTime = this.gunProgress;
			this.jerk.DoShoot();
		}
		// Returning here means a byte carrying both kill bits only kills the jerk.
		if (jerkKilled && !this.killedJerk)
		{
			this.KillJerk();
			return;
		}
		if (heartKilled && !this.killedHeart)
		{
			this.KillPlayer(forceKill);
		}
	}

	// Token: 0x04001B90 RID: 7056
	public bool playerInZone;

	// Token: 0x04001B91 RID: 7057
	public Weapon heart;

	// Token: 0x04001B92 RID: 7058
	public float gunProgress;

	// Token: 0x04001B93 RID: 7059
	private bool startedShooting;

	// Token: 0x04001B94 RID: 7060
	private float shootingStartTime;

	// Token: 0x04001B95 RID: 7061
	private bool killedJerk;

	// Token: 0x04001B96 RID: 7062
	private bool killedHeart;

	// Token: 0x04001B97 RID: 7063
	public GameObject warningText;

	// Token: 0x04001B98 RID: 7064
	private bool showingWarningText;

	// Token: 0x04001B99 RID: 7065
	public Jerk jerk;

	// Token: 0x04001B9A RID: 7066
	private bool netHeartInZone;

	// Token: 0x04001B9B RID: 7067
	private bool netJerkInArea;

	// Token: 0x04001B9C RID: 7068
	private bool killingPlayerWithHeart;

	// Token: 0x04001B9D RID: 7069
	private byte sendData;
}
