/*
 * Holds the spawn settings for one arena enemy placed in a scene. In play mode it dresses the
 * enemy's child renderers from an EnemyAppearance, and in the editor it draws a marker coloured by
 * faction. ApplyAppearance uses eAppearance when it is set and otherwise looks the appearance up
 * from the challenge type, so eAppearance takes precedence over the type.
 */
using System;
using UnityEngine;
using Rewired;
using Pathfinding;

public class ArenaEnemySetup : MonoBehaviour
{
	public Arena.ChallengeEnemy.Type type = Arena.ChallengeEnemy.Type.Biker;
	public Enemy.Type enemyType;
	public Enemy.BodyType bodyType;
	public EnemyAppearance.EnumEnemyAppearance eAppearance;
	public EnemySettings settings;
	public Enemy.EnemyInstanceSettings settingsInstance;
	public WeaponInfo weaponInfo;
	public WeaponInfo shieldInfo;
	public bool dontAttackPlayerFirst = true;
	public int faction;
	public bool noWalkout;
	/// <summary>
	/// Gizmo colours indexed by faction 0 to 5; any other faction falls through to the other
	/// branches in OnDrawGizmos.
	/// </summary>
	public static Color[] FactionColours = new Color[]
	{
		Color.red,
		Color.blue,
		Color.magenta,
		Color.yellow,
		Color.cyan,
		new Color(0.2f, 0.2f, 0.2f, 1f)
	};

	public void ApplyAppearance(EntityManager entityManager)
	{
		Material overrideHead = null;
		Material overrideBody = null;
		EnemyAppearance enemyAppearance = null;
		// Outside play mode no appearance is loaded, so the renderers keep the materials they
		// already have.
		if (Application.isPlaying)
		{
			if (eAppearance == EnemyAppearance.EnumEnemyAppearance.None)
			{
				enemyAppearance = PTTRResourceManager.GetEnemyAppearance(entityManager.GetAppearanceForEnemyType(this.type));
			}
			else
			{
				enemyAppearance = PTTRResourceManager.GetEnemyAppearance(this.eAppearance);
			}
		}
		if (enemyAppearance)
		{
			if (enemyAppearance.overrideHeadMaterial.Length > 0 && enemyAppearance.overrideHeadMaterial[0].face)
			{
				overrideHead = enemyAppearance.overrideHeadMaterial[0].face;
			}
			// The body material comes from the first random body entry of the first head override
			// when that entry has a non-voxel material, and otherwise from the appearance's own
			// non-voxel body material.
			if (enemyAppearance.overrideHeadMaterial.Length > 0 && enemyAppearance.overrideHeadMaterial[0].randomBodyMaterials.Length > 0 && enemyAppearance.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial)
			{
				overrideBody = enemyAppearance.overrideHeadMaterial[0].randomBodyMaterials[0].nonVoxelMaterial;
			}
			else
			{
				overrideBody = enemyAppearance.overrideBodyMaterialNonVoxel;
			}
			Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				// Only renderers named exactly Head get the head material; every other child
				// renderer, at any depth, gets the body material.
				if (componentsInChildren[i].name == "Head")
				{
					componentsInChildren[i].sharedMaterial = overrideHead;
				}
				else
				{
					componentsInChildren[i].sharedMaterial = overrideBody;
				}
			}
		}
	}

	private void OnDrawGizmos()
	{
		if (faction == 26)
		{
			Gizmos.color = Color.green;
		}
		else if (faction >= 0 && faction < FactionColours.Length)
		{
			Gizmos.color = FactionColours[faction];
		}
		else
		{
			Gizmos.color = Color.white;
		}
		// The matrix squashes y to a tenth, so the position's y is first multiplied by 10 to
		// cancel it: a marker at y 2 becomes 20 and is drawn back at 2, as a flat disc 0.1 units
		// thick.
		Gizmos.matrix = Matrix4x4.TRS(default(Vector3), Quaternion.identity, new Vector3(1f, 0.1f, 1f));
		Vector3 center = base.transform.position;
		center.Scale(new Vector3(1f, 10f, 1f));
		Gizmos.DrawSphere(center, 0.5f);
	}
}
