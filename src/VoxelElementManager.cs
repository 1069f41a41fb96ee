/*
 * Keeps one shared, lazily created manager object plus a set of static voxel settings and caches
 * that live for the whole application, not one scene. Nearly all state is static, so callers use
 * the type directly; the Instance property is only needed when a component on a GameObject is
 * wanted. A fixed 256-entry default colour table is converted to linear space once, when the type
 * is first initialised. Level changes go through SetupForNewLevel or the fuller ClearReferences:
 * both restart palette numbering and empty the palette table before calling into VoxelElement.
 * GetNextPaletteIndex then hands out palette numbers, starting again at 1 after either reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The class derives from MonoBehaviour so that Instance can attach it to a GameObject, but no
/// Unity message methods are declared here, so an attached instance does nothing by itself. All the
/// fields and methods below are static and work whether or not an instance exists, so callers can
/// reset or read them without first calling Instance.
/// </summary>
public class VoxelElementManager : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance. It stays null until Instance is first read. Because it is
	/// compared with Unity's overloaded equality, a component that Unity has already destroyed also
	/// counts as null, so the getter looks again instead of returning the dead reference.
	/// </summary>
	private static VoxelElementManager _Instance;
	/// <summary>
	/// Lazy accessor that always returns a usable component. It first reuses the cached field, then
	/// any loaded instance it can find, and only as a last resort builds a new hidden GameObject to
	/// hold one. Repeated reads after the first therefore cost a single null check, unless the
	/// cached object has been destroyed in the meantime.
	/// </summary>
	public static VoxelElementManager Instance
	{
		// The lookup and creation below run only when the cached reference is missing or
		// destroyed. Nothing here locks, so the getter is meant to be read from Unity's main
		// thread, where FindObjectOfType and new GameObject are allowed.
		get {
			// Unity's overloaded == treats a destroyed object as null. For example, if the holder
			// object was destroyed when a scene unloaded, this branch runs again and a replacement
			// is found or made, rather than the stale reference being handed back to the caller.
			if (_Instance == null) {
				// Prefers an existing component already present in the loaded scenes, such as one
				// placed by hand. FindObjectOfType only returns active objects, so an instance
				// sitting on a disabled GameObject will not be found here, and a second instance
				// will be created below.
				_Instance = FindObjectOfType<VoxelElementManager>();
				
				// Reached only when no active component exists anywhere. Creating one here means
				// callers never have to check Instance for null or set the manager up in a scene
				// by hand.
				if (_Instance == null) {
					// The GameObject name is only a label that makes the object easy to spot in
					// the hierarchy. No code here searches for it by name, so renaming it does not
					// affect the lookup above, which matches on the component type instead.
					GameObject go = new GameObject("_VoxelElementManager_");
					// DontSave keeps the generated object from being written into a saved scene or
					// build, so it cannot pile up as scene data across editor sessions.
					// NotEditable stops it from being changed in the Inspector. Both flags apply
					// only to this generated object, not to an instance found by the search above.
					go.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
					// The newly added component is cached straight away, so the next read of
					// Instance takes the fast path and does not search the scenes or build a
					// second holder object.
					_Instance = go.AddComponent<VoxelElementManager>();
				}
			}

			// At this point the field holds either the previously cached, found or newly created
			// component, never null, as long as Unity allowed the object creation above.
			return _Instance;
		}
	}

	/// <summary>
	/// Shared two-component value kept as a static so every reader sees the same numbers without
	/// needing Instance. It is public and mutable, so an assignment anywhere changes it for every
	/// later reader, and neither reset method restores the starting values.
	/// </summary>
	public static Vector2 DefaultSpecGloss = new Vector2( 0.05f, 0.0001f );
	/// <summary>
	/// Counter behind GetNextPaletteIndex. It starts at 1 here, written in binary form, so the
	/// first call before any reset returns 2; after ClearReferences or SetupForNewLevel set it to
	/// 0, the first call returns 1. Writing to it directly changes the next number handed out.
	/// </summary>
	public static int PaletteIndex = 0b01;

	/// <summary>
	/// Static table of loaded voxel data keyed by int. It is filled elsewhere, and neither
	/// ClearReferences nor SetupForNewLevel empties it, so entries outlive level changes and stay
	/// until the process ends or some other code removes them.
	/// </summary>
	public static Dictionary<int,VoxFile.VoxData> LoadedVoxDatas = new Dictionary<int, VoxFile.VoxData>();
	/// <summary>
	/// Static table of colour arrays keyed by int. Both reset methods clear it together with
	/// resetting PaletteIndex, so any arrays stored before a reset are dropped when palette
	/// numbering starts over. The stored arrays are referenced, not copied, by the dictionary.
	/// </summary>
	public static Dictionary<int,Color32[]> ColourPalettes = new Dictionary<int, Color32[]>();
	/// <summary>
	/// Fixed 256-entry table. The first 215 entries step each of red, green and blue through 1.0,
	/// 0.8, 0.6, 0.4, 0.2 and 0.0, with red changing slowest; then follow ten-step ramps of pure
	/// red, green, blue and grey, and a final black entry. Every channel is passed through
	/// GammaToLinearSpace once, at type initialisation, and then converted to Color32, which scales
	/// to 0-255 and rounds. For example 0.8 becomes about 0.604 in linear space and then the byte
	/// 154. Alpha is 0 on every entry except the last, which uses the three-argument constructor
	/// and so gets alpha 255.
	/// </summary>
	public static Color32[] DefaultPalette = new Color32[]{
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(1.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.800000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.600000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.400000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.200000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.933333f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.866667f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.733333f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.666667f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.533333f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.466667f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.333333f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.266667f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.133333f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.066667f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.933333f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.866667f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.733333f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.666667f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.533333f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.466667f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.333333f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.266667f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.133333f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.066667f), Mathf.GammaToLinearSpace(0.000000f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.933333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.866667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.733333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.666667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.533333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.466667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.333333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.266667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.133333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.066667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.933333f), Mathf.GammaToLinearSpace(0.933333f), Mathf.GammaToLinearSpace(0.933333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.866667f), Mathf.GammaToLinearSpace(0.866667f), Mathf.GammaToLinearSpace(0.866667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.733333f), Mathf.GammaToLinearSpace(0.733333f), Mathf.GammaToLinearSpace(0.733333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.666667f), Mathf.GammaToLinearSpace(0.666667f), Mathf.GammaToLinearSpace(0.666667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.533333f), Mathf.GammaToLinearSpace(0.533333f), Mathf.GammaToLinearSpace(0.533333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.466667f), Mathf.GammaToLinearSpace(0.466667f), Mathf.GammaToLinearSpace(0.466667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.333333f), Mathf.GammaToLinearSpace(0.333333f), Mathf.GammaToLinearSpace(0.333333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.266667f), Mathf.GammaToLinearSpace(0.266667f), Mathf.GammaToLinearSpace(0.266667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.133333f), Mathf.GammaToLinearSpace(0.133333f), Mathf.GammaToLinearSpace(0.133333f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.066667f), Mathf.GammaToLinearSpace(0.066667f), Mathf.GammaToLinearSpace(0.066667f), 0.000000f),
		new Color(Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f), Mathf.GammaToLinearSpace(0.000000f)),
	};

	/// <summary>
	/// Full teardown of the shared voxel state, going further than SetupForNewLevel. Besides
	/// restarting palette numbering and emptying the palette table, it also destroys cached voxel
	/// elements and cleans up collider proxy data. The VoxelElement calls run in a fixed order, and
	/// the collider cleanup comes last. LoadedVoxDatas and DefaultSpecGloss are left as they were.
	/// </summary>
	public static void ClearReferences()
	{
		// Resetting to 0 means the next GetNextPaletteIndex call returns 1, so palette numbers
		// start over from the same value after every full clear.
		PaletteIndex = 0;
		// The palette table is emptied in the same step as the counter, so stale arrays cannot
		// remain stored under numbers that will be handed out again after this reset.
		ColourPalettes.Clear();

		// First of the VoxelElement resets; it runs before cached elements are destroyed in the
		// next call.
		VoxelElement.ResetBlocksBuffer();
		// This destroy step appears only here; SetupForNewLevel keeps cached elements and only
		// resets the cache.
		VoxelElement.DestroyCachedVoxelElements();
		// Called after the destroy step in this method. SetupForNewLevel calls it too, so it is
		// the part both reset paths share.
		VoxelElement.ResetCacheForNewLevel();
		// Only the full clear touches collider proxy data. SetupForNewLevel leaves it alone.
		VoxelColliderProxy.CleanupData();
	}

	/// <summary>
	/// Lighter reset used between levels. It repeats the counter, palette and VoxelElement buffer
	/// and cache resets of ClearReferences in the same order, but it does not destroy cached voxel
	/// elements and does not clean up collider proxy data. LoadedVoxDatas is kept here as well.
	/// </summary>
	public static void SetupForNewLevel()
	{
		// Same restart as in ClearReferences: the next GetNextPaletteIndex call after a new level
		// begins returns 1.
		PaletteIndex = 0;
		// Cleared together with the counter so that the numbers handed out for the new level
		// cannot collide with arrays stored during the previous one.
		ColourPalettes.Clear();

		// Same first step as in ClearReferences, done before the cache reset.
		VoxelElement.ResetBlocksBuffer();
		// Resets the element cache without the destroy step that ClearReferences runs before it.
		VoxelElement.ResetCacheForNewLevel();
	}

	/// <summary>
	/// Returns the next palette number by incrementing the shared counter and returning it. 0 is
	/// skipped, so this method never returns 0; for example, after a reset the calls return 1, 2, 3
	/// in turn. Nothing is stored in ColourPalettes here, and no check is made that a returned
	/// number is unused.
	/// </summary>
	public static int GetNextPaletteIndex()
	{
		// Pre-increment means the returned value is the new one: from the starting value of 1 the
		// first call returns 2, and after a reset to 0 the first call returns 1.
		PaletteIndex++;
		// In C#'s default unchecked arithmetic, incrementing int.MaxValue wraps to int.MinValue
		// rather than to 0, so this branch fires only when the counter had reached -1. For example
		// -1 becomes 0, then 1, and 1 is returned.
		if (PaletteIndex == 0)
			PaletteIndex++;

		// The same value is left in PaletteIndex, so the next call continues from it.
		return PaletteIndex;
	}
}
