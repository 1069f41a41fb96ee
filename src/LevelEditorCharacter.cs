/*
 * Dresses a character preview in the level editor. Setup picks the appearance from the character's
 * stored index. ApplyAppearance then scales the body, swaps the spine mesh and mounts weapon and
 * shield proxies on the hand points. A coroutine loads body and face materials over several frames
 * before painting the child renderers. Loaded materials are held through resource references that
 * are released when done, and the cloned head material is destroyed with the character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelEditorCharacter : MonoBehaviour
{
	/// <summary>
	/// The head material is a clone made in LoadAndSetTextures, so it is destroyed here rather than
	/// released.
	/// </summary>
	private void OnDestroy()
	{
		if (this.customHeadMat)
		{
			UnityEngine.Object.DestroyImmediate(this.customHeadMat);
		}
		if (this.bodyResource != null)
		{
			PTTRResourceManager.ReleaseMaterialReference(this.bodyResource);
		}
		if (this.headResource != null)
		{
			PTTRResourceManager.ReleaseMaterialReference(this.headResource);
		}
	}

	public void Setup()
	{
		this.bodyType = (Enemy.Type)this.character.bodyType;
		// Body types of 7 and above skip this block, so Setup applies no appearance, materials or
		// weapons to them.
		if (this.character.bodyType < 7)
		{
			// Values of 500 and above index the custom list from 0, so 502 reads
			// customAppearances[2]. Values from 1 to 499 are shifted down by one to an editor
			// index, and 0 clears the appearance.
			if (this.character.appearance > 0)
			{
				if (this.character.appearance >= 500)
				{
					this.appearance = EntityManager.customAppearances[this.character.appearance - 500];
				}
				else
				{
					this.appearance = PTTRResourceManager.GetEnemyAppearance(EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)(this.character.appearance - 1)));
				}
			}
			else
			{
				this.appearance = null;
			}
			this.ApplyAppearance(EntityManager.Instance, (this.character.appearance > 0) ? EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)(this.character.appearance - 1)) : EnemyAppearance.EnumEnemyAppearance.None);
		}
	}

	public void ApplyAppearance(EntityManager entityManager, EnemyAppearance.EnumEnemyAppearance eAppearance)
	{
		if (this.scaleTransform)
		{
			// BigGuy bodies are drawn at 1.3 times size. Every other type is reset to 1, so the
			// component keeps no old scale when the type changes.
			if (this.bodyType == Enemy.Type.BigGuy)
			{
				this.scaleTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
			}
			else
			{
				this.scaleTransform.localScale = Vector3.one;
			}
		}
		if (this.spineMeshFilter)
		{
			this.spineMeshFilter.sharedMesh = ((this.bodyType == Enemy.Type.BigGuy || this.bodyType == Enemy.Type.Muscles) ? this.muscleSpine : this.normalSpine);
		}
		EnemyAppearance enemyAppearance = this.appearance;
		// With no appearance set, body types 5 and above get no materials. Lower types fall back
		// to their enemy type entry, whose enum also replaces the one handed to the coroutine.
		if (enemyAppearance == null)
		{
			if (this.character.bodyType >= 5)
			{
				enemyAppearance = null;
			}
			else
			{
				eAppearance = LevelEditor.Instance.characters.enemyTypes[this.character.enemyType].eAppearance;
				enemyAppearance = PTTRResourceManager.GetEnemyAppearance(eAppearance);
			}
		}
		if (enemyAppearance)
		{
			base.StartCoroutine(this.LoadAndSetTextures(eAppearance, enemyAppearance));
		}
		// Weapon and Shield are stored one above the proxy index, so 0 means none and 3 fetches
		// proxy 2.
		if (this.character.Weapon > 0)
		{
			GameObject weaponObject = UnityEngine.Object.Instantiate<GameObject>(LevelEditor.Instance.weapons.GetProxyForWeapon(this.character.Weapon - 1), default(Vector3), Quaternion.identity);
			LevelEditorProxy weaponProxy = weaponObject.GetComponent<LevelEditorProxy>();
			Vector3 handForward = this.rightHandWeaponPoint.forward;
			Vector3 handUp = this.rightHandWeaponPoint.up;
			// The proxy is turned to the hand's facing times the inverse of its grip rotation. It
			// is then moved back along its own axes by the grip offset, so the grip point rather
			// than the pivot lands on the hand point. The offset is read before the proxy
			// component is removed.
			weaponObject.transform.rotation = Quaternion.LookRotation(handForward, handUp) * weaponProxy.handHoldLocalRotationInverse;
			Vector3 handHoldLocalPosition = weaponProxy.handHoldLocalPosition;
			if (weaponProxy)
			{
				UnityEngine.Object.Destroy(weaponProxy);
			}
			weaponObject.transform.position = this.rightHandWeaponPoint.position;
			weaponObject.transform.position -= weaponObject.transform.right * handHoldLocalPosition.x;
			weaponObject.transform.position -= weaponObject.transform.up * handHoldLocalPosition.y;
			weaponObject.transform.position -= weaponObject.transform.forward * handHoldLocalPosition.z;
			// Parenting after placement keeps the world pose, so the weapon then follows the hand.
			weaponObject.transform.parent = this.rightHandWeaponPoint;
		}
		if (this.character.Shield > 0)
		{
			// The shield repeats the weapon steps on the left hand point.
			GameObject shieldObject = UnityEngine.Object.Instantiate<GameObject>(LevelEditor.Instance.weapons.GetProxyForShield(this.character.Shield - 1), default(Vector3), Quaternion.identity);
			LevelEditorProxy shieldProxy = shieldObject.GetComponent<LevelEditorProxy>();
			Vector3 shieldHandForward = this.leftHandWeaponPoint.forward;
			Vector3 shieldHandUp = this.leftHandWeaponPoint.up;
			shieldObject.transform.rotation = Quaternion.LookRotation(shieldHandForward, shieldHandUp) * shieldProxy.handHoldLocalRotationInverse;
			Vector3 handHoldLocalPosition2 = shieldProxy.handHoldLocalPosition;
			if (shieldProxy)
			{
				UnityEngine.Object.Destroy(shieldProxy);
			}
			shieldObject.transform.position = this.leftHandWeaponPoint.position;
			shieldObject.transform.position -= shieldObject.transform.right * handHoldLocalPosition2.x;
			shieldObject.transform.position -= shieldObject.transform.up * handHoldLocalPosition2.y;
			shieldObject.transform.position -= shieldObject.transform.forward * handHoldLocalPosition2.z;
			shieldObject.transform.parent = this.leftHandWeaponPoint;
		}
	}

	private IEnumerator LoadAndSetTextures(EnemyAppearance.EnumEnemyAppearance eAppearance, EnemyAppearance useAppearance)
	{
		Material headMat = null;
		bool firstRequest = false;
		// Loading the body material by reference can take several frames. The loop polls once per
		// frame until bodyMat is filled or the reference has no valid key.
		while (this.bodyMat == null && useAppearance.overrideBodyMaterialNonVoxelRef != null && useAppearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())
		{
			if (this.bodyMat == null && useAppearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())
			{
				PTTRResourceManager.GetMaterial(useAppearance.overrideBodyMaterialNonVoxelRef, out this.bodyMat, out this.bodyResource, firstRequest, false);
				firstRequest = false;
			}
			yield return null;
		}
		if (this.bodyMat)
		{
			this.usingAddressableForBodyMat = true;
		}
		// A directly linked material is a fallback only for looks other than None, and it is not
		// reference counted.
		if (eAppearance >= EnemyAppearance.EnumEnemyAppearance.ArenaGuard && this.bodyMat == null && useAppearance.overrideBodyMaterialNonVoxel)
		{
			this.bodyMat = useAppearance.overrideBodyMaterialNonVoxel;
			this.usingAddressableForBodyMat = false;
		}
		// Only the first head material group is used, and its first random body material, if any,
		// replaces the body material found above.
		Enemy.HeadMaterialGroup[] overrideHeadMaterial = useAppearance.overrideHeadMaterial;
		if (overrideHeadMaterial != null && overrideHeadMaterial.Length != 0)
		{
			Enemy.HeadMaterialGroup headMaterialGroupBase = overrideHeadMaterial[0];
			Enemy.HeadMaterialGroupInstance headMaterialGroupInstance = new Enemy.HeadMaterialGroupInstance();
			bool hasRandomBodyMaterials = headMaterialGroupBase.randomBodyMaterials != null && headMaterialGroupBase.randomBodyMaterials.Length != 0;
			if (hasRandomBodyMaterials)
			{
				this.bodyMat = headMaterialGroupBase.randomBodyMaterials[0].nonVoxelMaterial;
			}
			if (headMaterialGroupBase.face != null)
			{
				headMaterialGroupInstance.face = headMaterialGroupBase.face;
				headMat = headMaterialGroupInstance.face;
			}
			// When that body material has no direct link, face and body are loaded by reference
			// together, polling once per frame. The results are and-ed, so a single pending load
			// keeps the loop going.
			if (this.bodyMat == null && hasRandomBodyMaterials)
			{
				if (headMaterialGroupBase.faceRef != null)
				{
					bool firstAttempt = true;
					this.headResource = null;
					this.bodyResource = null;
					for (;;)
					{
						bool allLoaded = true;
						if (headMaterialGroupInstance.face == null)
						{
							allLoaded &= PTTRResourceManager.GetMaterial(headMaterialGroupBase.faceRef, out headMaterialGroupInstance.face, out this.headResource, firstAttempt, false);
						}
						if (headMaterialGroupInstance.bodyNonVoxel == null)
						{
							allLoaded &= PTTRResourceManager.GetMaterial(headMaterialGroupBase.randomBodyMaterials[0].nonVoxelMaterialRef, out headMaterialGroupInstance.bodyNonVoxel, out this.bodyResource, firstAttempt, false);
						}
						firstAttempt = false;
						if (allLoaded)
						{
							break;
						}
						yield return null;
					}
				}
				// A face that was linked directly wins over the one loaded by reference.
				if (!headMat)
				{
					headMat = headMaterialGroupInstance.face;
				}
				this.bodyMat = headMaterialGroupInstance.bodyNonVoxel;
				if (this.bodyMat)
				{
					this.usingAddressableForBodyMat = true;
				}
			}
			else if (!headMat)
			{
				// With no direct face, only the face is loaded by reference, again polling once
				// per frame until it is ready.
				bool firstAttempt = true;
				this.headResource = null;
				for (;;)
				{
					bool faceLoaded = true;
					if (headMaterialGroupInstance.face == null)
					{
						faceLoaded &= PTTRResourceManager.GetMaterial(headMaterialGroupBase.faceRef, out headMaterialGroupInstance.face, out this.headResource, firstAttempt, false);
					}
					firstAttempt = false;
					if (faceLoaded)
					{
						break;
					}
					yield return null;
				}
				headMat = headMaterialGroupInstance.face;
			}
		}
		// Renderers under either hand point belong to the weapon or shield and are skipped, as are
		// a few named parts. The renderer named Head gets a fresh copy of the face material with
		// the editor shader. Every other renderer gets the body material, which may be null.
		Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
		int i = 0;
		int rendererCount = renderers.Length;
		while (i < rendererCount)
		{
			if (!this.rightHandWeaponPoint || !renderers[i].transform.IsChildOf(this.rightHandWeaponPoint))
			{
				if (!this.leftHandWeaponPoint || !renderers[i].transform.IsChildOf(this.leftHandWeaponPoint))
				{
					if (renderers[i].name != "PirateWoodLeg" && renderers[i].name != "PirateHook" && renderers[i].name != "PirateHook02" && renderers[i].name != "Cylinder" && renderers[i].name != "New 3D Text")
					{
						if (renderers[i].name == "Head")
						{
							if (this.customHeadMat)
							{
								UnityEngine.Object.DestroyImmediate(this.customHeadMat);
							}
							if (headMat)
							{
								// The copy leaves the shared face material unchanged when the
								// shader is swapped.
								this.customHeadMat = new Material(headMat);
								this.customHeadMat.shader = EntityManager.Instance.levelEditorCharacterShader;
								renderers[i].sharedMaterial = this.customHeadMat;
							}
						}
						else
						{
							renderers[i].sharedMaterial = this.bodyMat;
						}
					}
				}
			}
			i++;
		}
		// The head reference is dropped once the face has been copied, so only the body reference
		// stays held until OnDestroy.
		if (this.headResource != null)
		{
			PTTRResourceManager.ReleaseMaterialReference(this.headResource);
			this.headResource = null;
		}
		yield break;
	}

	public byte characterId;

	public UGCLevel.Character character;

	public Enemy.Type bodyType;

	public EnemyAppearance appearance;

	public Weapon weapon;

	public Shield shield;

	/// <summary>
	/// Not serialized, so Unity stores no saved value for it.
	/// </summary>
	[NonSerialized]
	public int enemyTypeIndex;

	public Transform scaleTransform;

	public Mesh normalSpine;

	public Mesh muscleSpine;

	public MeshFilter spineMeshFilter;

	public Transform leftHandWeaponPoint;

	public Transform rightHandWeaponPoint;

	private Material customHeadMat;

	private bool usingAddressableForBodyMat;

	private Material bodyMat;

	private PTTRResourceManager.MaterialResource bodyResource;

	private PTTRResourceManager.MaterialResource headResource;
}
