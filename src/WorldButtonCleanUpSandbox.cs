/*
 * Removes sandbox debris and then recounts the live enemies into
 * WorldButtonSpawner.SpawnedEnemyCount, so the spawn cap frees up. It destroys dead or disabled
 * enemies, orphaned or dead bodyparts and voxel elements, every DontAddJoint object and a few
 * named loose props. Living enemies stay.
 */
using UnityEngine;

public class WorldButtonCleanUpSandbox : WorldButtonAction {
	public override void Init(WorldButton worldButton) {}
	
	public override bool DoPressAction() {
		//instead of destroying all enemies, only destroys ones that have either died or are unactive (ie. been softclipped)

		Enemy[] enemies = FindObjectsOfType<Enemy>();
		for(int i = 0; i < enemies.Length; ++i) {
			if(enemies[i] != null && (!enemies[i].enabled || enemies[i].IsDead())) {
				Destroy(enemies[i].gameObject);
			}
		}

		Bodypart[] bodyparts = FindObjectsOfType<Bodypart>();
		for(int i = 0; i < bodyparts.Length; ++i) {
			if(bodyparts[i] != null && (!bodyparts[i].enemy || bodyparts[i].enemy.IsDead())) {
				Destroy(bodyparts[i].gameObject);
			}
		}
		
		VoxelElement[] voxelElements = FindObjectsOfType<VoxelElement>();
		for(int i = 0; i < voxelElements.Length; ++i)
		{
			// Severed voxel elements are removed even when their enemy still lives.
			if(voxelElements[i] != null && (!voxelElements[i].enemy || voxelElements[i].severed || voxelElements[i].enemy.IsDead()))
			{
				Destroy(voxelElements[i].gameObject);
			}
		}
		
		DontAddJoint[] physicsJoints = FindObjectsOfType<DontAddJoint>();
		for(int i = 0; i < physicsJoints.Length; ++i) {
			if(physicsJoints[i] != null) {
				Destroy(physicsJoints[i].gameObject);
			}
		}

		Collider[] colls = FindObjectsOfType<Collider>();
		for(int i = 0; i < colls.Length; ++i) {
			// Colliders under an Enemy are skipped; a CrabCore is removed only when it has no
			// parent.
			if(colls[i] != null && !colls[i].GetComponentInParent<Enemy>()) {
				if(colls[i].name == "CrabCore" && colls[i].transform.parent == null) {
					Destroy(colls[i].gameObject);
				} else if(colls[i].name.Contains("CrabCrystals") || colls[i].name.StartsWith("GiantMageStaff") || colls[i].name.StartsWith("MinionStaff") || colls[i].name.StartsWith("TowerShield_Broken")) {
					Destroy(colls[i].gameObject);
				}
			}
		}

        //Reset number of spawned enemies
        enemies = FindObjectsOfType<Enemy>();
		// Destroy is deferred to the end of the frame, so the search can still return enemies
		// marked above, but those were disabled or dead and fail this test. For example, 5 found
		// with 2 dead gives a count of 3.
		int numEnemies = 0;
		for(int i = 0; i < enemies.Length; ++i) {
            if(enemies[i] != null && enemies[i].enabled && !enemies[i].IsDead()) {
                numEnemies++;
            }
		}
		WorldButtonSpawner.SpawnedEnemyCount = numEnemies;
		return true;
	}
	
	public override void DoUnpressAction() {
	}
}
