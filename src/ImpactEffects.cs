using System;
using UnityEngine;

/// <summary>
/// Bounce sound of a physics prop or weapon. While enabled, a collision faster than minVelocity
/// plays the weapon bounce event with this object's bounce type, the surface that was hit, the
/// flaming state and the speed, at most once every minTimeBetweenSounds. In multiplayer the bounce
/// is sent to the others as message 49: byte 0 is 1 for a networked weapon (its TNet id in bytes
/// 1-4, surface in 5, speed in 6), else 0 (position in 1-6, bounce type 7, surface 8, flaming 9,
/// speed 10). The speed travels in tenths of a unit per second.
/// </summary>
public class ImpactEffects : MonoBehaviour
{
	public bool dontReplaceWithWeaponSound;
	public WeaponSoundData.BounceSound bounceSound = WeaponSoundData.BounceSound.WoodSmall;
	public float flamingAsFloat;
	public float minVelocity = 1f;
	public float minTimeBetweenSounds = 0.1f;

	private WeaponBase weapon;
	private float nextSoundTime;

	public void SetSound(WeaponBase weapon, WeaponSoundData.BounceSound sound, float flaming)
	{
		this.weapon = weapon;
		bounceSound = sound;
		flamingAsFloat = flaming;
	}

	public void Copy(ImpactEffects target)
	{
		target.bounceSound = bounceSound;
		target.flamingAsFloat = flamingAsFloat;
		target.minVelocity = minVelocity;
		target.minTimeBetweenSounds = minTimeBetweenSounds;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Collision messages also reach disabled components; disabled means silent (e.g. held).
		if (!enabled || bounceSound == WeaponSoundData.BounceSound.None || Time.time < nextSoundTime)
		{
			return;
		}
		float velocity = collision.relativeVelocity.magnitude;
		if (velocity < minVelocity)
		{
			return;
		}
		nextSoundTime = Time.time + minTimeBetweenSounds;

		Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
		SoundSurface.SurfaceType surfaceType = LevelSetup.DefaultSurfaceType;
		SoundSurface surface = collision.collider ? collision.collider.GetComponent<SoundSurface>() : null;
		if (surface)
		{
			surfaceType = surface.surfaceType;
		}
		PlayBounceSound(point, bounceSound, surfaceType, flamingAsFloat, velocity);

		if (NetworkManager.IsMultiplayer)
		{
			byte[] data = PTTRNet.GetCachedByteArray(12, true);
			byte speed = (byte)Mathf.Clamp(velocity * 10f, 0f, 255f);
			if (weapon && weapon.tnObject)
			{
				data[0] = 1;
				byte[] id = BitConverter.GetBytes(weapon.tnObject.uid);
				Array.Copy(id, 0, data, 1, 4);
				data[5] = (byte)surfaceType;
				data[6] = speed;
			}
			else
			{
				data[0] = 0;
				JALVIRIOCompression.CompressVector3To6Bytes(point, ref data, 1);
				data[7] = (byte)bounceSound;
				data[8] = (byte)surfaceType;
				data[9] = (byte)(flamingAsFloat > 0f ? 1 : 0);
				data[10] = speed;
			}
			data[11] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBounceSound);
			NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, data, PTTRNet.MessageTypeBounceSound);
		}
	}

	public void PlayNetBounceSound(byte[] data)
	{
		PlayBounceSound(transform.position, bounceSound, (SoundSurface.SurfaceType)data[5], flamingAsFloat, data[6] * 0.1f);
	}

	public static void PlayGenericNetBounceSound(byte[] message)
	{
		PlayBounceSound(JALVIRIOCompression.DecompressVector3From6Bytes(message, 1), (WeaponSoundData.BounceSound)message[7], (SoundSurface.SurfaceType)message[8], message[9], message[10] * 0.1f);
	}

	private static void PlayBounceSound(Vector3 position, WeaponSoundData.BounceSound sound, SoundSurface.SurfaceType surfaceType, float flaming, float velocity)
	{
		JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponBounce, position, null, true, WeaponSoundData.WeaponBounceParams, WeaponSoundData.GetBounceValues(sound, surfaceType, flaming, velocity, false));
	}
}
