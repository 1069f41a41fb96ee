/*
 * Spawns particle and prop effects, switches combat state, builds highlight and outline meshes for
 * weapons and buttons, and maps enemy types to prefabs. Most effect creators can first broadcast a
 * reliable packet with tag 52 to the other peers, and then they instantiate the effect locally
 * whether or not they broadcast. Highlights and outlines are extra child GameObjects that reuse
 * the source mesh with a highlight material and have their lighting and shadows turned off. These
 * objects are kept in static lists and arrays, or on the weapon itself, so that a matching
 * unhighlight, uncharge or unenchant call can destroy them later. Enemy spawning runs only on the
 * host or in single player.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.AddressableAssets;

public partial class EntityManager : MonoBehaviour
{
	#region ParticleEffects


    /// <summary>
    /// When sync is true, the rotation is sent as its forward and up axes, which are rotation
    /// applied to the unit forward and up vectors, in a reliable tag 52 packet to the other peers.
    /// The effect is instantiated locally in every case, so sync decides only whether the network
    /// send happens. The same send-then-spawn pattern is repeated in the effect creators below.
    /// </summary>
    public static void CreateLightBlastEffect( Vector3 position, Quaternion rotation, bool sync = true )
	{
		if( sync == true )
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_LightBlastEffect);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		// The returned instance is not kept, so whatever cleans the effect up has to come from the
		// prefab itself.
		var item = Instantiate(Instance.lightBlastEffect, position, rotation);
	}

	/// <summary>
	/// Works the same as the small light blast but uses its own effect type in the packet and the
	/// big prefab.
	/// </summary>
	public static void CreateLightBlastEffectBig(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_LightBlastEffectBig);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.lightBlastEffectBig, position, rotation);
	}

	/// <summary>
	/// The packet holds only the position and the rotation axes. The dir argument is applied only
	/// to the local instance's particle systems.
	/// </summary>
	public static void CreateDeadPursuer(Vector3 position, Quaternion rotation, Vector3 dir, bool sync = true )
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_DeadPursuer);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.deadPursuer, position, rotation);
		// This finds every ParticleSystem in the spawned hierarchy, including ones on nested
		// children, and points each of them along dir.
		var particles = item.GetComponentsInChildren<ParticleSystem>();
		for( var i = 0; i < particles.Length; i++ )
		{
			// ParticleSystem module structs write through to their system, so changing this local
			// copy changes the live particles. For example, dir (0, 2, 0) gives a constant force
			// and a constant starting velocity of 2 along world +Y.
			var force = particles[i].forceOverLifetime;
			// World space makes dir a world direction, whatever the rotation the instance was
			// spawned with.
			force.space = ParticleSystemSimulationSpace.World;
			force.x = new ParticleSystem.MinMaxCurve( dir.x );
			force.y = new ParticleSystem.MinMaxCurve( dir.y );
			force.z = new ParticleSystem.MinMaxCurve( dir.z );

			var velocity = particles[i].velocityOverLifetime;
			velocity.space = ParticleSystemSimulationSpace.World;
			velocity.x = new ParticleSystem.MinMaxCurve( dir.x );
			velocity.y = new ParticleSystem.MinMaxCurve( dir.y );
			velocity.z = new ParticleSystem.MinMaxCurve( dir.z );
		}
	}

	/// <summary>
	/// Besides spawning the meteor, this plays a one-shot sound at the same position. The sound
	/// plays on every machine that runs this locally.
	/// </summary>
	public static void CreateMeteor(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_Meteor);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(EntityManager.Instance.meteor, position, rotation);

		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeteorShowerTarget"), position);
	}

	/// <summary>
	/// The rotation travels in the packet, but the local beam is spawned with the identity
	/// rotation, so the rotation does not affect the local instance.
	/// </summary>
	public static void CreateTheEndSwordBeamEffect(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_TheEndSwordBeamEffect);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(EntityManager.Instance.theEndSwordBeamEffect, position, PrideTor.QuaternionIdentity);
	}


	/// <summary>
	/// The rotation argument is not used as a rotation here. Only its x component is read, and it
	/// is treated as a plain scalar. It goes into the packet as forward (x, 0, 0) with a zero up,
	/// and a receiver has to read it back from forward.x.
	/// </summary>
	public static void CreateChunkBloodDrip(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			// Pack a rotation into a vector3, used for some tricky NPC effect logic

			var forward = new Vector3(rotation.x, 0.0f, 0.0f);
			var up = PrideTor.Vector3Zero;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ChunkBloodDrip);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		// The drip is always spawned upright. The only thing rotation contributes to the local
		// instance is the scalar x value.
		var item = Instantiate(Instance.chunkBloodDrip, position, PrideTor.QuaternionIdentity);
		// The added StopParticleEmission gets x, x and x + 3. For example, rotation.x = 2 gives
		// Set(2, 2, 5).
		item.AddComponent<StopParticleEmission>().Set(rotation.x, rotation.x, rotation.x + 3);
	}

	/// <summary>
	/// Same as the red drip: rotation.x is the scalar timing value, and only the effect type and
	/// the prefab differ.
	/// </summary>
	public static void CreateChunkBloodDripBlue(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			// Pack a rotation into a vector3, used for some tricky NPC effect logic

			var forward = new Vector3(rotation.x, 0.0f, 0.0f);
			var up = PrideTor.Vector3Zero;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ChunkBloodDripBlue);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.chunkBloodDripBlue, position, PrideTor.QuaternionIdentity);
		item.AddComponent<StopParticleEmission>().Set(rotation.x, rotation.x, rotation.x + 3);
	}

	/// <summary>
	/// Same scalar packing as the other drips, with the green effect type and prefab.
	/// </summary>
	public static void CreateChunkBloodDripGreen(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			// Pack a rotation into a vector3, used for some tricky NPC effect logic

			var forward = new Vector3(rotation.x, 0.0f, 0.0f);
			var up = PrideTor.Vector3Zero;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ChunkBloodDripGreen);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.chunkBloodDripGreen, position, PrideTor.QuaternionIdentity);
		item.AddComponent<StopParticleEmission>().Set(rotation.x, rotation.x, rotation.x + 3);
	}

	/// <summary>
	/// Same scalar packing as the other drips, with the orange effect type and prefab.
	/// </summary>
	public static void CreateChunkBloodDripOrange(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			// Pack a rotation into a vector3, used for some tricky NPC effect logic

			var forward = new Vector3(rotation.x, 0.0f, 0.0f);
			var up = PrideTor.Vector3Zero;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ChunkBloodDripOrange);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.chunkBloodDripOrange, position, PrideTor.QuaternionIdentity);
		item.AddComponent<StopParticleEmission>().Set(rotation.x, rotation.x, rotation.x + 3);
	}

	/// <summary>
	/// This follows the standard pattern: it broadcasts the forward and up axes when sync is true,
	/// then spawns the prefab with the full rotation.
	/// </summary>
	public static void CreateHealFromDeath(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_HealFromDeath);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		var item = Instantiate(Instance.healFromDeath, position, rotation);
	}

	/// <summary>
	/// This has no network step, so each peer that needs a gravestone must call it itself.
	/// </summary>
	public static void CreatePlayerGravestone(Vector3 position, Quaternion rotation, string playerName )
	{
		var gravestone = Instantiate(Instance.gravestone, position, rotation);
		var playerGravestone = gravestone.GetComponent<PlayerGravestone>();
		// The name is set before Setup runs. If the prefab has no PlayerGravestone, both calls are
		// skipped and the stone is left unnamed.
		if (playerGravestone)
		{
			playerGravestone.SetPlayerName(playerName);
			playerGravestone.Setup();
		}
	}

	/// <summary>
	/// Local only, with no sync parameter and no packet.
	/// </summary>
	public static void CreateIronMaidenDeathEffect(Vector3 position, Quaternion rotation )
	{
		var item = Instantiate(Instance.ironMaidenDeathEffect, position, rotation);
	}

	public static void CreateClassChangeEffect(Vector3 position, Quaternion rotation, bool sync = true)
	{
		if (sync == true)
		{
			var forward = rotation * Vector3.forward;
			var up = rotation * Vector3.up;

			var packet = PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ClassChangeEffect);

			NetworkManager.Instance.SendBasicMessage(
				reliable: true,
				target: NetworkManager.SendTarget.Others,
				targetPlayer: null,
				data: packet,
				tag: 52);
		}

		// Addressables instantiation is asynchronous, so the effect appears on a later frame. The
		// returned handle is discarded here.
		Addressables.InstantiateAsync(EntityManager.Instance.classChangeEffectRef, position, rotation);
	}

	#endregion

	#region Multiplayer
	/// <summary>
	/// Only the host or a single-player session can start combat. The EveryoneIsAngry flag makes a
	/// repeated call do nothing, and in the arena combat cannot restart once the arena has ended.
	/// </summary>
	public static void StartCombat()
	{
		if( NetworkManager.IsSinglePlayerOrHost == true && EveryoneIsAngry == false && (GameManager.IsArena == false || GameManager.ArenaEnd == false) )
		{
			// In case the Begin Combat trigger method is misused
			if( NetSceneManager.Instance && NetSceneManager.Instance.IsLoadedOrBeginningLevel() == true )
			{
				// Logging the frame number makes it possible to match the combat start against
				// other per-frame logs.
				Debug.Log(Time.frameCount + " Combat Started");

				// This turns collisions back on between both unused-weapon layers and voxel
				// objects for the fight. It is the reverse of what StopCombat sets.
				Physics.IgnoreLayerCollision(LayerManager.UnusedWeaponLayer, LayerManager.VoxelObjectLayer, false);
				Physics.IgnoreLayerCollision(LayerManager.UnusedWeaponCollidableLayer, LayerManager.VoxelObjectLayer, false);

				// In the Beneath mode the music type is left alone. Everywhere else it switches to
				// combat music.
				if (GameManager.IsBeneath == false)
					LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);

				EveryoneIsAngry = true;
			}
		}
	}

	/// <summary>
	/// Unlike StartCombat, this has no host or scene checks and runs on whichever peer calls it. It
	/// does not change the music.
	/// </summary>
	public static void StopCombat()
	{
		// Prevent DroppedWeapons from hitting enemies while exploring (we use a different layer for this rather than constantly changing the DroppedWeapon's layer)
		Physics.IgnoreLayerCollision( LayerManager.UnusedWeaponLayer, LayerManager.VoxelObjectLayer, true);
		Physics.IgnoreLayerCollision( LayerManager.UnusedWeaponCollidableLayer, LayerManager.VoxelObjectLayer, true);

		EveryoneIsAngry = false;
	}
	#endregion

	#region Highl. Using outliner shader now.
	/// <summary>
	/// A weapon gets a nearby highlight only if it is not already highlighted in any way. This
	/// includes being the single focused HighlightedWeapon, and the IndexOf check also guards
	/// against duplicate entries.
	/// </summary>
	public static void HighlightNearbyWeapon( Weapon weapon )
	{
		if( weapon.isHighlighted == false && weapon != HighlightedWeapon && HighlightedWeapons.IndexOf(weapon) < 0 )
		{
			weapon.isHighlighted = true;
			// HighlightedWeapons and HighlightedWeaponsObjects are parallel lists. A weapon and
			// its highlight objects must sit at the same index, because UnhighlightNearbyWeapon
			// removes both by that shared index.
			HighlightedWeapons.Add(weapon);

			// The array is sized to every renderer slot, but only non-null slots fill it, packed
			// from the front. For example, renderers [A, null, B] give [hA, hB, null].
			GameObject[] highlightObj = new GameObject[weapon.rendererObjects.Length];

			int len = weapon.rendererObjects.Length;
			int index = 0;

			for( int i = 0; i < len; i++ )
			{
				if( weapon.rendererObjects[i] != null )
				{
					MeshFilter f = weapon.rendererObjects[i].GetComponent<MeshFilter>();
					highlightObj[index] = new GameObject();
					highlightObj[index].transform.parent = weapon.rendererObjects[i].transform;
					highlightObj[index].transform.localPosition = Vector3.zero;
					highlightObj[index].transform.localRotation = Quaternion.identity;
					highlightObj[index].transform.localScale = new Vector3(1f, 1f, 1f);
					// A custom highlight mesh is looked up by the renderer index i, not by the
					// packed index, so highlightMeshes must line up with rendererObjects slot for
					// slot.
					highlightObj[index].AddComponent<MeshFilter>().sharedMesh = weapon.hasHighlightMesh == false ? f.sharedMesh : weapon.highlightMeshes[i];
					MeshRenderer m = highlightObj[index].AddComponent<MeshRenderer>();
					m.sharedMaterials = Instance.HightlightMaterialsNearby;
					m.lightProbeUsage = LightProbeUsage.Off;
					m.shadowCastingMode = ShadowCastingMode.Off;
					m.receiveShadows = false;

					index++;
				}
			}
			HighlightedWeaponsObjects.Add(highlightObj);
		}
	}

	public static void UnhighlightNearbyWeapon( Weapon weapon )
	{
		// The focused weapon is skipped, so a weapon that HighlightWeapon has taken over keeps its
		// highlight until UnHighlightWeaponorButton runs.
		if (weapon.isHighlighted == true && weapon != HighlightedWeapon)
		{
			weapon.isHighlighted = false;
			var index = HighlightedWeapons.IndexOf(weapon);
			if (index >= 0)
			{
				var objs = HighlightedWeaponsObjects[index];
				for (int i = 0, len = objs.Length; i < len; i++)
				{
					Destroy(objs[i]);
				}
				// Both parallel lists are removed at the same index to keep them aligned.
				HighlightedWeaponsObjects.RemoveAt(index);
				HighlightedWeapons.RemoveAt(index);
			}
		}
	}

	/// <summary>
	/// Only one weapon or button can hold the focused highlight, tracked by HighlightedWeapon or
	/// HighlightedButton and stored in HighlightObjects. Focusing a new weapon clears the previous
	/// one first. Passing null only clears the current highlight.
	/// </summary>
	public static void HighlightWeapon(Weapon weapon, bool shop = false, bool isItem = false)
	{
		if (weapon != HighlightedWeapon)
		{
			if (HighlightedWeapon != null || HighlightedButton != null)
				UnHighlightWeaponorButton();
			if (weapon != null)
			{
				// If the weapon already has a nearby highlight, that highlight is destroyed so the
				// focused highlight replaces it instead of stacking on top of it.
				if (weapon.isHighlighted == true)
				{
					UnhighlightNearbyWeapon(weapon);
				}
				else
				{
					weapon.isHighlighted = true;
				}
				HighlightedWeapon = weapon;
				HighlightObjects = new GameObject[weapon.rendererObjects.Length];
				var offset = 0;
				for (int i = 0; i < weapon.rendererObjects.Length; i++)
				{
					if (weapon.rendererObjects[i] != null)
					{
						MeshFilter f = weapon.rendererObjects[i].GetComponent<MeshFilter>();
						HighlightObjects[offset] = new GameObject("HighlightInner");

						// HighlightLayer is set on the focused highlight objects. Nearby
						// highlights and charge or enchant outlines stay on the default layer.
						HighlightObjects[offset].layer = HighlightLayer;
						HighlightObjects[offset].transform.parent = weapon.rendererObjects[i].transform;
						HighlightObjects[offset].transform.localPosition = Vector3.zero;
						HighlightObjects[offset].transform.localRotation = Quaternion.identity;
						HighlightObjects[offset].transform.localScale = new Vector3(1, 1, 1);
						HighlightObjects[offset].AddComponent<MeshFilter>().sharedMesh = weapon.hasHighlightMesh == false ? f.sharedMesh : weapon.highlightMeshes[i];
						MeshRenderer m2 = HighlightObjects[offset].AddComponent<MeshRenderer>();
						// Shop mode overrides everything else. Otherwise isItem chooses the item
						// materials, and the general highlight materials are the fallback.
						m2.sharedMaterials = shop == false ? isItem == true? Instance.HighlightMaterialsItem :  Instance.HightlightMaterials : Instance.HighlightMaterialsShop;
						m2.lightProbeUsage = LightProbeUsage.Off;
						m2.shadowCastingMode = ShadowCastingMode.Off;
						m2.receiveShadows = false;
						offset++;
					}
				}
			}
		}
	}
	// Item Charges and enchants
	public static void ChargeWeapon(Weapon weapon, bool fromNetwork = false)
	{
		// We dont want enchanted weapons to be electric or charged.
		if (weapon.enchantedWeapon == false)
		{
			// Charging happens only when no charge time is left, so a weapon that is already
			// charged is not outlined or added to ChargedWeapons a second time.
			if(weapon.chargeWeaponTime <= 0f)
			{
				ChargedWeapons.Add(weapon);
				OutlineWeapon(weapon, 0);

				// A locally started charge is sent to the other peers in multiplayer. A charge
				// that arrived from the network plays the charge sound instead. A local
				// single-player charge does neither.
				if (fromNetwork == false && NetworkManager.IsMultiplayer == true)
				{
					weapon.SyncCharge();
				}
				else if( fromNetwork == true )
				{
					JALVIRIOSoundManager.PlayOneShot("PowerChargeWeapon", weapon.transform.position, JALVIRIOSoundManager.SoundType.Effect);
				}

				// This restarts the charge timer at 30. The same timer is the charged-or-not test
				// that EnchantWeapon checks.
				weapon.chargeWeaponTime = 30f;
			}
		}
	}

	/// <summary>
	/// This clears the timer and destroys the outline objects stored on the weapon. The outline is
	/// removed even if it is the enchant outline, since both share outlineObjects.
	/// </summary>
	public static void UnchargeWeapon(WeaponBase weapon)
	{
		weapon.chargeWeaponTime = 0f;

		// Backup for the effect outline renderer not being hooked properly at some point, destroy it here.
		if (weapon.outlineObjects != null)
		{
			var len = weapon.outlineObjects.Length;
			for (var i = 0; i < len; i++)
			{
				if (weapon.outlineObjects[i])
					GameObject.Destroy(weapon.outlineObjects[i]);
			}
			weapon.outlineObjects = null;
		}
	}

	public static void EnchantWeapon(Weapon weapon, bool fromNetwork = false )
	{
		if( weapon.enchantedWeapon == false )
		{
			// Removing the charge first destroys the charge outline. If it stayed, OutlineWeapon
			// would overwrite outlineObjects, and those objects would be left in the scene with
			// nothing holding them.
			if (weapon.chargeWeaponTime > 0f)
			{
				UnchargeWeapon(weapon);
			}

			OutlineWeapon(weapon, 1);
			
			if ( fromNetwork == false && NetworkManager.IsMultiplayer == true)
			{
				weapon.SyncEnchant();
			}
			else if ( fromNetwork == true )
			{
				JALVIRIOSoundManager.PlayOneShot("PowerEnchantWeapon", weapon.transform.position, weapon.transform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect);
			}

			// The flag is set last, so it stops any further enchant and charge calls.
			weapon.enchantedWeapon = true;
		}
	}

	/// <summary>
	/// enchantedWeapon is cleared only when outline objects exist. If the outline array is already
	/// null, the weapon stays marked as enchanted.
	/// </summary>
	public static void UnenchantWeapon(Weapon weapon)
	{
		// Backup for the effect outline renderer not being hooked properly at some point, destroy it here.
		if (weapon.outlineObjects != null)
		{
			var len = weapon.outlineObjects.Length;
			for (var i = 0; i < len; i++)
			{
				if (weapon.outlineObjects[i])
					GameObject.Destroy(weapon.outlineObjects[i]);
			}
			weapon.outlineObjects = null;
			weapon.enchantedWeapon = false;
		}
	}

	/// <summary>
	/// A materials value of 0 selects the charged materials, and any other value selects the
	/// enchanted ones. Any array already in outlineObjects is replaced without being destroyed, so
	/// callers clear it first.
	/// </summary>
	public static void OutlineWeapon(Weapon weapon, int materials)
	{
		if (weapon != null)
		{
			weapon.outlineObjects = new GameObject[weapon.rendererObjects.Length];
			var offset = 0;
			for (int i = 0; i < weapon.rendererObjects.Length; i++)
			{

				if (weapon.rendererObjects[i] != null)
				{
					MeshFilter f = weapon.rendererObjects[i].GetComponent<MeshFilter>();
					weapon.outlineObjects[offset] = new GameObject("HighlightInner");

					weapon.outlineObjects[offset].transform.parent = weapon.rendererObjects[i].transform;
					weapon.outlineObjects[offset].transform.localPosition = Vector3.zero;
					weapon.outlineObjects[offset].transform.localRotation = Quaternion.identity;
					weapon.outlineObjects[offset].transform.localScale = new Vector3(1, 1, 1);
					// As with the other highlights, the custom mesh is taken by the renderer index
					// i, while the outline objects are packed by offset.
					weapon.outlineObjects[offset].AddComponent<MeshFilter>().sharedMesh = weapon.hasHighlightMesh == false ? f.sharedMesh : weapon.highlightMeshes[i];
					MeshRenderer m2 = weapon.outlineObjects[offset].AddComponent<MeshRenderer>();
					m2.sharedMaterials = materials == 0 ? Instance.ChargedWeaponMaterials : Instance.EnchantedWeaponMaterials;
					m2.lightProbeUsage = LightProbeUsage.Off;
					m2.shadowCastingMode = ShadowCastingMode.Off;
					m2.receiveShadows = false;
					offset++;
				}
			}
		}
	}
	/// <summary>
	/// hand indexes into the per-hand OutlinedWeapon and OutlineObjects arrays. The slot is cleared
	/// and its objects are destroyed, but the array itself stays in place.
	/// </summary>
	public static void RemoveWeaponOutline(int hand)
	{
		OutlinedWeapon[hand] = null;
		for (int i = 0; i < OutlineObjects[hand].Length; i++)
		{
			Destroy(OutlineObjects[hand][i]);
		}
	}
	public static void HighlightButton(WorldButton button )
	{
		int i;
		if (button)
		{
			// The interact prompt is refreshed on every call for a button with text, even when
			// that button is already highlighted. The mesh highlight below is rebuilt only when
			// the button changes.
			if (!string.IsNullOrEmpty(button.interactUIText))
			{
				button.CheckText();
				if (!string.IsNullOrEmpty(button.interactUIDescription))
				{
					if (GameManager.IsBeneath == false)
					{
						InteractUI.ShowInteract(button.interactUIText, false, button.interactUIDescription);
					}
					else
					{
						// The Beneath mode passes true as the extra final argument, both with and
						// without a description.
						InteractUI.ShowInteract(button.interactUIText, false, button.interactUIDescription, true);
					}
				}
				else
				{
					if (GameManager.IsBeneath == false)
					{
						InteractUI.ShowInteract(button.interactUIText);
					}
					else
					{
						InteractUI.ShowInteract(button.interactUIText, false, null, true);
					}
				}
			}
		}
		// Buttons share the single focused highlight slot with weapons, so highlighting a button
		// clears any focused weapon.
		if (button != HighlightedButton)
		{
			if (HighlightedWeapon != null || HighlightedButton != null)
				UnHighlightWeaponorButton();
			if (button != null)
			{
				HighlightedButton = button;
				HighlightObjects = new GameObject[button.renderersToHighlight.Length];
				int offset = 0;
				for (i = 0; i < button.renderersToHighlight.Length; i++)
				{
					if (button.renderersToHighlight[i] == null)
					{
					}
					else
					{
						MeshFilter f = (button.renderersToHighlight[i].GetComponent<MeshFilter>());

						MeshRenderer m = null;

						HighlightObjects[offset] = new GameObject();
						HighlightObjects[offset].layer = HighlightLayer;
						HighlightObjects[offset].transform.parent = button.renderersToHighlight[i].transform;
						HighlightObjects[offset].transform.localPosition = Vector3.zero;
						HighlightObjects[offset].transform.localRotation = Quaternion.identity;
						HighlightObjects[offset].transform.localScale = PrideTor.Vector3One;
						HighlightObjects[offset].AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
						m = HighlightObjects[offset].AddComponent<MeshRenderer>();

						// The simple scaled highlight is built from two layers. The outer object
						// is scaled by SimpleScale and uses the simple material. The inner object
						// is a child of the outer one, is scaled by SimpleScaleChild, and uses the
						// inner material.
						if (button.simpleScaledHighlight == true)
						{
							m.sharedMaterial = Instance.HighlightMaterialSimpleButton;
							m.lightProbeUsage = LightProbeUsage.Off;
							m.shadowCastingMode = ShadowCastingMode.Off;
							m.receiveShadows = false;

							// A temporary parent is placed at the highlight's world pose. Scaling
							// that parent scales the highlight in world space, and reparenting
							// with transform.parent keeps the world scale.
							var newInstance = new GameObject();
							newInstance.layer = HighlightLayer;
							newInstance.transform.position = HighlightObjects[offset].transform.position;
							newInstance.transform.rotation = HighlightObjects[offset].transform.rotation;
							HighlightObjects[offset].transform.parent = newInstance.transform;
							newInstance.transform.localScale = SimpleScale;

							// Moving the highlight back under the renderer keeps the SimpleScale
							// world scale it picked up from the temporary parent.
							HighlightObjects[offset].transform.parent = button.renderersToHighlight[i].transform;

							// The helper object takes its SimpleScaleChild scale while it sits
							// under the renderer, and then becomes a child of the scaled outer
							// highlight.
							newInstance.transform.parent = button.renderersToHighlight[i].transform;
							newInstance.transform.localScale = SimpleScaleChild;

							newInstance.transform.parent = HighlightObjects[offset].transform;

							newInstance.AddComponent<MeshFilter>().sharedMesh = f.sharedMesh;
							// m now refers to the inner renderer, so the shared lighting settings
							// after this branch apply to it. The outer renderer got its own
							// settings above.
							m = newInstance.AddComponent<MeshRenderer>();
							m.sharedMaterial = Instance.HighlightMaterialInner;
						}
						else
						{
							m.sharedMaterials = Instance.HightlightMaterialsButton;
						}
						m.lightProbeUsage = LightProbeUsage.Off;
						m.shadowCastingMode = ShadowCastingMode.Off;
						m.receiveShadows = false;
						offset++;
					}
				}
			}
		}
	}
	/// <summary>
	/// This clears both focused references and destroys the focused highlight objects. The
	/// HighlightObjects array itself is left in place, and nearby highlights are not touched.
	/// </summary>
	public static void UnHighlightWeaponorButton()
	{
		int i;
		if (HighlightedWeapon)
			HighlightedWeapon.isHighlighted = false;
		HighlightedWeapon = null;
		HighlightedButton = null;
		for (i = 0; i < HighlightObjects.Length; i++)
		{
			Destroy(HighlightObjects[i]);
		}
	}
	#endregion

	#region SpawnFX and loading

	/// <summary>
	/// Only the host or a single-player session spawns enemies. It turns the body type, settings
	/// and appearance into indices, packs the weapon and shield ids together, and passes everything
	/// to NetEnemySpawn. A client call only logs an error.
	/// </summary>
	public static void SpawnEnemy(Transform copyTransform, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
	{
		if( NetworkManager.IsSinglePlayerOrHost == true)
		{
			NetEnemySpawn(EnemyPrefabIndexForType(bodyType), copyTransform.position, copyTransform.rotation, Instance.EnemySettingsIndex(enemySettings), Instance.EnemyAppearanceIndex(enemyAppearance), PackWeaponAndShield(weapon, shield), additionalSpawnInfo, enemyIndex, randomSeed, originalIndex);
		}
		else
		{
			Debug.LogError("Attempted to spawn enemy from multiplayer client (A)");
		}	
	}
	#endregion

	/// <summary>
	/// Each enemy type maps to a resource name. TentacleMutantFlip shares the TentacleMutant
	/// resource, and any type not listed falls back to the Enemy1 resource.
	/// </summary>
	public static string EnemyPrefabResourceForType(Enemy.Type enemyType)
	{
		if (enemyType == Enemy.Type.Normal)
			return NetObjectEnemy1;
		if (enemyType == Enemy.Type.BigGuy)
			return NetObjectEnemy1BigGuy;
		if (enemyType == Enemy.Type.Muscles)
			return NetObjectEnemy1Muscles;
		if (enemyType == Enemy.Type.TentacleMutant)
			return NetObjectTentacleMutant;
		if (enemyType == Enemy.Type.TentacleMutantFlip)
			return NetObjectTentacleMutant;
		if (enemyType == Enemy.Type.CrystalCrab)
			return NetObjectCrystalCrab;
		if (enemyType == Enemy.Type.CrystalEntity)
			return NetObjectCrystalEntity;
		if (enemyType == Enemy.Type.Leaper)
			return NetObjectLeaper;
		if (enemyType == Enemy.Type.PegLeg)
			return NetObjectPegLeg;
		if (enemyType == Enemy.Type.HookHand)
			return NetObjectHookHand;
		if (enemyType == Enemy.Type.FloatingHead)
			return NetObjectFloatingHead;
		if (enemyType == Enemy.Type.Zombie)
			return NetObjectZombie;
		if (enemyType == Enemy.Type.ZombieFast)
			return NetObjectZombieFast;
		if (enemyType == Enemy.Type.Statue)
			return NetObjectStatue;
		if (enemyType == Enemy.Type.Teleporter)
			return NetObjectTeleporter;
		if (enemyType == Enemy.Type.Charger)
			return NetObjectCharger;
		if (enemyType == Enemy.Type.Interceptor)
			return NetObjectInterceptor;
		if (enemyType == Enemy.Type.GiantMage)
			return NetObjectGiantMage;
		if (enemyType == Enemy.Type.BoreWorm)
			return NetObjectBoreWorm;
		if (enemyType == Enemy.Type.Minion)
			return NetObjectMinion;
		if (enemyType == Enemy.Type.CrystalCrabBlue)
			return NetObjectCrystalCrabBlue;
		if (enemyType == Enemy.Type.BossNecromancer)
			return NetObjectBossNecromancer;
		if (enemyType == Enemy.Type.BossNecromancerNoHelmet)
			return NetObjectBossNecromancerNoHelmet;
		if (enemyType == Enemy.Type.BossTrickster)
			return NetObjectBossTrickster;
		if (enemyType == Enemy.Type.BossTheEnd)
			return NetObjectBossTheEnd;
		if (enemyType == Enemy.Type.ShardLordCrystalCrab)
			return NetObjectShardLordCrystalCrab;
		if (enemyType == Enemy.Type.TentacleMelee)
			return NetObjectTentacleBossMelee;
		if (enemyType == Enemy.Type.TentacleRanged)
			return NetObjectTentacleBossRanged;
		if (enemyType == Enemy.Type.ShardLordGiantMage)
			return NetObjectShardLordGiantMage;
		if (enemyType == Enemy.Type.ShardLordHuman)
			return NetObjectShardLordHuman;
		if (enemyType == Enemy.Type.ShardLordMinion)
			return NetObjectShardLordMinion;
		if (enemyType == Enemy.Type.ShardLordStatue)
			return NetObjectShardLordStatue;
		if (enemyType == Enemy.Type.ShardLordTeleporter)
			return NetObjectShardLordTeleporter;
		if (enemyType == Enemy.Type.ShardLordTeleporterFake)
			return NetObjectShardLordTeleporterFake;
		if (enemyType == Enemy.Type.GoldenGloves)
			return NetObjectGoldenGloves;
		if (enemyType == Enemy.Type.Hydra)
			return NetObjectHydra;
		if (enemyType == Enemy.Type.BeneathHuman)
			return NetObjectBeneathHuman;
		if (enemyType == Enemy.Type.Gremlin)
			return NetObjectGremlin;
		if (enemyType == Enemy.Type.Observer)
			return NetObjectObserver;
		if (enemyType == Enemy.Type.Skeleton)
			return NetObjectSkeleton;
		if (enemyType == Enemy.Type.SkeletonDark)
			return NetObjectSkeletonDark;

		return NetObjectEnemy1;
	}

	// We were changing assets on demand before, now just precache all.
	public static ushort EnemyPrefabIndexForType(Enemy.Type enemyType)
	{
		// The prefab index is the enum's numeric value, so the prefabs list must be ordered
		// exactly like Enemy.Type.
		return (ushort)enemyType;
	}
	public GameObject LoadPrefab(ushort prefabIndex)
	{
		// This is a direct lookup of an index produced by EnemyPrefabIndexForType.
		return prefabs[prefabIndex];
	}
	public static GameObject LoadPrefab(string prefabName)
	{
		// Named prefabs are trap prefabs taken from the arena. When there is no arena instance,
		// this returns null.
		if (!Arena.Instance)
			return null;
		return Arena.Instance.GetTrapPrefab(prefabName);
	}
}
