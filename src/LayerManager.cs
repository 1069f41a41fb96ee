/*
 * Holds the project's layer data as statics set once when the class is first used: single-layer
 * bitmasks, layer name constants, layer indices looked up from those names, and combined masks for
 * queries and bullet hits. Other code compares a GameObject's layer index with the index fields or
 * passes the masks to physics queries. The helpers classify an index or assign one layer to a
 * whole transform hierarchy. A name missing from the project's layer settings gives an index of
 * -1, which matches no real layer.
 */
using UnityEngine;

public class LayerManager
{
	/// <summary>
	/// Each mask field is a bit set with one bit per layer: a layer at index 8 contributes 1
	/// &lt;&lt; 8 = 256, the form physics queries take as their layer mask.
	/// </summary>
	public static int DefaultMask = LayerMask.GetMask("Default");
	public static int TransparentFXMask = LayerMask.GetMask("TransparentFX");
	public static int WaterMask = LayerMask.GetMask("Water");
	public static int IgnoreRaycastMask = LayerMask.GetMask("Ignore Raycast");
	/// <summary>
	/// The bitwise complement selects every layer except Ignore Raycast; with that layer at index 2
	/// the mask is ~4, all bits set but bit 2.
	/// </summary>
	public static int InvertedIgnoreRaycastMask = ~LayerMask.GetMask("Ignore Raycast");
	public static int UnusedWeaponsMask = LayerMask.GetMask("UnusedWeapon");
	public static int StaticDefaultMask = LayerMask.GetMask("StaticDefault");
	public static int StaticDefaultNoParticlesMask = LayerMask.GetMask("StaticDefaultNoParticles");
    public static int CharactersMask = LayerMask.GetMask("Characters");
	public static int EnemyCollideMask = LayerMask.GetMask("EnemyCollide");
	public static int VoxelObjectAnimatingMask = LayerMask.GetMask("VoxelObjectAnimating");
	public static int SoundSurfaceMask = LayerMask.GetMask("SoundSurface");
    public static int VoxelWeaponOnlyMask = LayerMask.GetMask("VoxelWeaponOnly");

    /// <summary>
    /// A tag value, unlike the layer names below; it is not passed to any LayerMask call here.
    /// </summary>
    public const string Tag_WeaponBroken = "TWB";

    /// <summary>
    /// The index and combined-mask fields below are built from these names, so each spelling must
    /// match the project's layer settings exactly, including the space in Ignore Raycast.
    /// </summary>
    public const string Default = "Default";
	public const string TransparentFX = "TransparentFX";
	public const string IgnoreRaycast = "Ignore Raycast";
	public const string Water = "Water";
	public const string UnusedWeapon = "UnusedWeapon";
	public const string UnusedWeaponNoCollide = "UnusedWeaponNoCollide";
	public const string StaticDefault = "StaticDefault";
	public const string StaticDefaultNoParticles = "StaticDefaultNoParticles";
	public const string Characters = "Characters";
	public const string EnemyCollide = "EnemyCollide";
	public const string PlayerWeapon = "PlayerWeapon";
	public const string HeldWeapon = "HeldWeapon";
	public const string EnemyWeapon = "EnemyWeapon";
	public const string EnvironmentOnly = "EnvironmentOnly";
	public const string VoxelWeapon = "VoxelWeapon";
	public const string VoxelObject = "VoxelObject";
	public const string VoxelObjectAnimating = "VoxelObjectAnimating";
	public const string VoxelOnly = "VoxelOnly";
	public const string VoxelWeaponOnly = "VoxelWeaponOnly";
	public const string VoxelObjectIgnoreOthers = "VoxelObjectIgnoreOthers";
	public const string WeaponHighlight = "WeaponHighlight";
	public const string Door = "Door";
	public const string PlayerCollision = "PlayerCollision";
	public const string SoundSurface = "SoundSurface";
	public const string PlayCollisionOnly = "PlayCollisionOnly";
	public const string UnusedWeaponCollidable = "UnusedWeaponCollidable";
	public const string UI = "UI";

	
	/// <summary>
	/// GameObject.layer stores an index from 0 to 31, not a mask, so compare it against these
	/// fields and use 1 &lt;&lt; index when a mask is needed.
	/// </summary>
	public static int DefaultLayer = LayerMask.NameToLayer(Default);
	public static int TransparentFXLayer = LayerMask.NameToLayer(TransparentFX);
	public static int IgnoreRaycastLayer = LayerMask.NameToLayer(IgnoreRaycast);
	public static int WaterLayer = LayerMask.NameToLayer(Water);
	public static int StaticDefaultLayer = LayerMask.NameToLayer(StaticDefault);
	public static int StaticDefaultNoParticlesLayer = LayerMask.NameToLayer(StaticDefaultNoParticles);
	public static int UnusedWeaponLayer = LayerMask.NameToLayer(UnusedWeapon);
	public static int UnusedWeaponNoCollideLayer = LayerMask.NameToLayer(UnusedWeaponNoCollide);
	public static int UnusedWeaponCollidableLayer = LayerMask.NameToLayer(UnusedWeaponCollidable);
	public static int CharactersLayer = LayerMask.NameToLayer(Characters);
	public static int PlayerWeaponLayer = LayerMask.NameToLayer(PlayerWeapon);
	public static int HeldWeaponLayer = LayerMask.NameToLayer(HeldWeapon);
	public static int EnemyWeaponLayer = LayerMask.NameToLayer(EnemyWeapon);
	public static int EnvironmentOnlyLayer = LayerMask.NameToLayer(EnvironmentOnly);
	public static int VoxelWeaponLayer = LayerMask.NameToLayer(VoxelWeapon);
	public static int VoxelObjectLayer = LayerMask.NameToLayer(VoxelObject);
	public static int VoxelObjectAnimatingLayer = LayerMask.NameToLayer(VoxelObjectAnimating);
	public static int VoxelOnlyLayer = LayerMask.NameToLayer(VoxelOnly);
	public static int VoxelWeaponOnlyLayer = LayerMask.NameToLayer(VoxelWeaponOnly);
	public static int VoxelObjectIgnoreOthersLayer = LayerMask.NameToLayer(VoxelObjectIgnoreOthers);
	public static int WeaponHighlightLayer = LayerMask.NameToLayer(WeaponHighlight);
	public static int DoorLayer = LayerMask.NameToLayer(Door);
	public static int PlayerCollisionLayer = LayerMask.NameToLayer(PlayerCollision);
	public static int PlayCollisionOnlyLayer = LayerMask.NameToLayer(PlayCollisionOnly);
	public static int UILayer = LayerMask.NameToLayer(UI);

	/// <summary>
	/// Combined masks OR together the bit of each listed layer; for layers at 0 and 8 the result is
	/// 1 + 256 = 257.
	/// </summary>
	public static int StaticAndDynamicDefaultMask = LayerMask.GetMask(Default, StaticDefault);
	public static int StaticAndDynamicDefaultAndDoorMask = LayerMask.GetMask(Default, StaticDefault, StaticDefaultNoParticles, Door);
	public static int StaticDefaultAndNoParticlesMask = LayerMask.GetMask(StaticDefault, StaticDefaultNoParticles);
	public static int StaticAndDynamicDefaultANdNoParticlesMask = LayerMask.GetMask(Default, StaticDefault, StaticDefaultNoParticles);
	public static int UnusedWeaponsAndUnusedWeaponsCollidableMask = LayerMask.GetMask(UnusedWeapon, UnusedWeaponCollidable);
	/// <summary>
	/// Both bullet masks share the environment, enemy-collide and weapon layers; the second also
	/// includes the three voxel object layers, so a query using the first ignores voxel objects.
	/// </summary>
	public static int BulletEnviroCollisionMask = LayerMask.GetMask(Default, StaticDefault, StaticDefaultNoParticles, EnemyCollide, UnusedWeapon, VoxelWeapon);
	public static int BulletCollisionMask = LayerMask.GetMask(Default, StaticDefault, StaticDefaultNoParticles, EnemyCollide, UnusedWeapon, VoxelWeapon, VoxelObject, VoxelObjectAnimating, VoxelObjectIgnoreOthers);

	/// <summary>
	/// True only for the two static default layers; Default itself counts as non-static.
	/// </summary>
	public static bool IsStaticLayer(int layer) {
		return layer == StaticDefaultLayer || layer == StaticDefaultNoParticlesLayer;
	}

    /// <summary>
    /// Returns false only for VoxelObject, VoxelOnly and VoxelObjectIgnoreOthers, and true for
    /// every other index, including non-voxel layers such as Default.
    /// </summary>
    public static bool IsLayerNonPhysicsVoxel(int layer) {
        return layer != VoxelObjectLayer && layer != VoxelOnlyLayer && layer != VoxelObjectIgnoreOthersLayer;
    }

	/// <summary>
	/// Depth-first: sets this object's layer, then recurses into each child in index order, so the
	/// whole subtree ends up on one layer; recursion depth equals hierarchy depth.
	/// </summary>
	public static void SetLayerRecursively(Transform xform, int layer) {
		xform.gameObject.layer = layer;
		int numChildren = xform.childCount;
		for (int i = 0; i<numChildren; i++)
			SetLayerRecursively (xform.GetChild (i), layer);
	}
}
