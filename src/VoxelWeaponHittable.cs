using UnityEngine;

/// <summary>
/// Anything a voxel weapon's swing can hit: voxel elements and the hard and shield hit colliders.
/// </summary>
public interface VoxelWeaponHittable
{
	bool WeaponHit(VoxelWeapon voxelWeapon);
	bool IsVoxelElement();
	VoxelElement GetVoxelElement();
	bool IsHittable();
	float GetRadius();
	Vector3 GetWorldCenter();
}
