using UnityEngine;

/// <summary>
/// What an enemy can aim at and hit: other enemies, the local player and the remote players' models.
/// </summary>
public interface IEnemyTarget
{
	bool IsAPlayer();
	Vector3 GetTargetPosition();
	Enemy GetEnemy();
	ulong GetPlayerID();
	float GetTargetAttackDistance();
	bool IsInShop();
	Transform GetTransform();
	bool IsLocalPlayer();
	Vector3 GetTargetShootPosition();
	bool IsDead();
	IEnemyTarget GetTarget();
	bool IsActive();
	bool IsDown();
	Vector3 GetVelocity();
	int GetFaction();
	bool Exists();
	Vector3 GetTargetPoint();
	bool InCombat();
	bool IsFightingAPlayer();
	float GetTargetAttackDistanceSqr();
	uint GetNetworkID();
	Vector3 GetOffsetTargetPointToTargetPositionOffset();
	Vector3 GetTargetLookAtPosition();
	Transform GetTargetShootPointTransform();
	Vector3 GetLookDirection();
	bool HasSetup();
}
