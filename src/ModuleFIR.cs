/*
 * Tracks a room that activates once when a player enters and completes when its registered enemies
 * are gone. PlayerEntered only sets flags; on the host or in single player, Update then reports
 * the entry to ModuleLevelGenerator. Once AddEnemy has registered enemies, Update checks each
 * frame whether all are dead or destroyed, and otherwise pulls strays back. Room membership is
 * judged by comparing the walkable indices of the nearest walkable points.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class ModuleFIR : MonoBehaviour
{
	public int roomIndex = -1;
	bool hasActivated = false;
	bool doActivate = false;
	public GameObject activateOnEnter;
	List<Enemy> enemies = new List<Enemy>();
	bool hasEnemies;
	float lastEnemyCheckTime;
	Module module;
	public ulong playerThatEnteredID;

	public bool HasActivated()
	{
		return hasActivated;
	}

    void Awake()
    {
		module = (Module)GetComponent(typeof(Module));
	}

    void Update()
    {
		if(NetworkManager.IsSinglePlayerOrHost)
        {
			if (doActivate)
			{
				ModuleLevelGenerator.EnteredNewFIRRoom(this);
				doActivate = false;
			}
			if (hasEnemies)
			{
                // A destroyed enemy counts as gone, so the room also completes if every enemy
                // object is removed.
                bool noEnemies = true;
                for (int i = 0; i < enemies.Count; i++)
                {
					Enemy enemy = enemies[i];
                    if (enemy != null && !enemy.IsDead())
                    {
						noEnemies = false;
						break;
                    }
                }
				
				if (noEnemies)
				{
					ModuleLevelGenerator.FIRRoomComplete(this);
					// Removes only this component, so completion is reported once and Update
					// stops.
					Destroy(this);
					return;
				}

				CheckEnemiesAreInCorrectArea();
			}
		}
	}

	public void PlayerEntered(ulong playerId)
    {
		if (!hasActivated)
		{
			playerThatEnteredID = playerId;
			hasActivated = true;
			doActivate = true;
		}
	}

	public void AddEnemy(Enemy enemy)
    {
		enemies.Add(enemy);
		hasEnemies = true;
    }

	public void CheckEnemiesAreInCorrectArea()
    {
		lastEnemyCheckTime = Time.time;
		uint walkableIndex;
		Vector3 position = ModuleLevelGenerator.GetNearestWalkablePoint(module.resetPosition.position, out walkableIndex);

		for (int i = 0, l = enemies.Count; i < l; i++)
        {
			Enemy enemy = enemies[i];
            if (enemy != null && !enemy.IsDead())
            {
				ModuleLevelGenerator.GetNearestWalkablePoint(enemy.transform.position, out uint enemyWalkableIndex);

				// A different walkable index means the enemy stands in another walkable region
				// than the room's reset point.
				if (enemyWalkableIndex != walkableIndex)
				{
					Debug.LogWarning("********* Enemy found outside fir room. Teleporting into room ********");
					enemy.Teleport(position);
				}
			}
		}
	}

	public bool CheckPositionIsInRoom(Vector3 position, out Vector3 correctedPosition)
	{
		Vector3 navmeshPosition = ModuleLevelGenerator.GetNearestWalkablePoint(module.resetPosition.position, out uint walkableIndex);
		ModuleLevelGenerator.GetNearestWalkablePoint(position, out uint positionWalkableIndex);

		if (positionWalkableIndex != walkableIndex)
		{
			correctedPosition = navmeshPosition;
			return false;
		}
		correctedPosition = position;
		return true;
	}
}
