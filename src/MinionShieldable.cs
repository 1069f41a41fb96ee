using UnityEngine;

/// <summary>
/// A caster that minions shield and interceptors orbit.
/// </summary>
public interface MinionShieldable
{
	Enemy GetEnemyObject();
	bool IsDead();
	Vector3 GetTargetPosition();
	bool CanBeShielded();
	bool IsShielded();
	Vector3 ShieldCenter();
	void AddMinion(EnemyMinion minion);
	void RemoveMinion(EnemyMinion minion);
	InterceptorTargets InterceptorTargets();
}
