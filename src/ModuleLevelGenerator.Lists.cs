/*
 * Holds the state shared across the partial class: lists of modules, enemies, corridors and level
 * objects, a level RNG, a string-keyed cache of loaded modules, and three public integers
 * defaulting to -1.
 */
using System.Collections.Generic;
using UnityEngine;
public partial class ModuleLevelGenerator : MonoBehaviour
{
	private List<Module> corridorModules = new List<Module>();

	/// <summary>
	/// NonSerialized keeps Unity from saving or showing this public list, so its contents exist
	/// only at runtime.
	/// </summary>
	[System.NonSerialized]
	public List<Module> sceneModulesProgressOrder = new List<Module>();

	private List<Module> specialModules = new List<Module>();

	private List<List<CrystalCrabSwap>> moduleCrabSwaps = new List<List<CrystalCrabSwap>>();

	private List<BeneathDisplayCaseProxy> vendingMachines = new List<BeneathDisplayCaseProxy>();

	/// <summary>
	/// The 10 here and the 30 below only preallocate capacity; both lists still grow past them.
	/// </summary>
	private List<BeneathNoEnemyArea> noEnemyAreas = new List<BeneathNoEnemyArea>(10);

	private List<GameObject> ISLPathObjects = new List<GameObject>();

	private List<ChallengeRoom> challengeRooms = new List<ChallengeRoom>();

	public int forceArea = -1;

	public int forceLevel = -1;

	public int forceMasterSeed = -1;

	private LevelRNG levelRNG = new LevelRNG();

	private List<Enemy> originalEnemies = new List<Enemy>();

	private List<Enemy> spawnedEnemies = new List<Enemy>();

	private List<CorridorInfo> longCorridorsCreated = new List<CorridorInfo>(30);

	private Dictionary<string, AddressableModule> LoadedModules = new Dictionary<string, AddressableModule>();

	/// <summary>
	/// Fixed at five entries, each Vector2.zero until assigned.
	/// </summary>
	private Vector2[] offsetDirs = new Vector2[5];

	private Dictionary<uint, int> areaSizes = new Dictionary<uint, int>();

	private List<Bounds> validISLPathBounds = new List<Bounds>();
}
