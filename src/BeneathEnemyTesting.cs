/*
 * Builds a test scene for Beneath enemy encounters. Awake picks an area's module collection and
 * may restore settings saved in static fields. Start then runs a module step, pathfinding
 * generation, enemy spawning and weapon placement, waiting a frame between the first steps.
 * CreateEnemies turns numEnemies and difficulty into a seeded list of enemy types and spawns them.
 * SetupEnemy records each spawned enemy so the next call can destroy it. Update reads keys to
 * adjust count, difficulty, area and seeds, to respawn or save settings, and redraws the help text
 * every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.AI;

public class BeneathEnemyTesting : MonoBehaviour
{
	private const string EnemiesPrefabPath = "Assets/_PaintTheTownRed/Resources/NetObjects/Enemies/";

	/// <summary>
	/// Spawned enemy objects, filled by SetupEnemy and destroyed then cleared at the start of each
	/// CreateEnemies.
	/// </summary>
	private List<GameObject> enemies = new List<GameObject>();

	public int numEnemies = 10;

	public int difficulty = 1;

	/// <summary>
	/// These are static, so they outlive this component; ReloadScene writes them with a timestamp,
	/// and Awake reads them back only if that timestamp is under ten seconds old.
	/// </summary>
	public static long ReloadTicks = 0;
	public static int ReloadModuleSeed;
	public static int ReloadEnemySeed;
	public static int ReloadNumEnemies;
	public static int ReloadDifficulty;
	public static int ReloadAreaIndex;

	public ModuleCollection[] areaModuleCollections;
	private ModuleCollection useModuleCollection;
	public GameObject[] testModules;

	public int moduleSeed;
	public int enemySeed;

	private int usedModuleSeed;
	/// <summary>
	/// Seed actually applied by the last CreateEnemies: either enemySeed, or a clock-based value
	/// when enemySeed is 0. Backspace copies it back into enemySeed so the same roll can be
	/// repeated.
	/// </summary>
	private int usedEnemySeed;
	private int areaIndex;

	private GameObject currentModule;
	private Module module;
	
	private LevelRNG moduleRNG;
	private LevelRNG enemyRNG;

	public Light upLight;
	public Light downLight;

	public Text helpText;
	/// <summary>
	/// Node count per pathfinding area, filled by FindAreas and read by SetNonWalkableNodes.
	/// </summary>
	private Dictionary<uint, int> areaSizes = new Dictionary<uint, int>();

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; SetupEnemy writes through it rather than through
	/// this.
	/// </summary>
	public static BeneathEnemyTesting Instance;

	private void Awake()
	{
		Instance = this;

		GameManager.IsBeneath = true;

		moduleRNG = new LevelRNG();
		enemyRNG = new LevelRNG();

		// With the default ReloadTicks of 0 the stamp is year 1, so the gap is far over ten
		// seconds and the inspector values stay in use.
		if ((DateTime.Now - new DateTime(ReloadTicks)).TotalSeconds < 10)
		{
			moduleSeed = ReloadModuleSeed;
			enemySeed = ReloadEnemySeed;
			numEnemies = ReloadNumEnemies;
			difficulty = ReloadDifficulty;
			areaIndex = ReloadAreaIndex;
		}

		// The collection is chosen only here; changing areaIndex later in Update alters the HUD
		// name and what ReloadScene saves, not useModuleCollection.
		useModuleCollection = areaModuleCollections[areaIndex];
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Enemies and weapons are spawned only after the pathfinding coroutine has completed and one
	/// more frame has passed.
	/// </summary>
	IEnumerator Start()
	{
		CreateModule();

		yield return null;

		yield return StartCoroutine(GeneratePathfindingGraph());
		
		yield return null;
		
		CreateEnemies();

		PlaceWeapons();
	}

	void Update()
	{
		if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow))
		{
			numEnemies++;
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
		{
			numEnemies--;
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
		{
			difficulty++;
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
		{
			difficulty--;
		}

		if (UnityEngine.Input.GetKeyDown(KeyCode.Period))
		{
			areaIndex++;
			if (areaIndex >= areaModuleCollections.Length)
			{
				areaIndex = 0;
			}
		}
		if (UnityEngine.Input.GetKeyDown(KeyCode.Semicolon))
		{
			areaIndex--;
			if (areaIndex < 0)
			{
				areaIndex = areaModuleCollections.Length - 1;
			}
		}

		// Right Control clears enemySeed to 0 (and moduleSeed too with Right Shift), so the next
		// generation takes a clock-based seed; without Right Control the seeds are pinned to the
		// last used values.
		if (UnityEngine.Input.GetKeyDown(KeyCode.Backspace))
		{
			if (UnityEngine.Input.GetKey(KeyCode.RightControl))
			{
				if (UnityEngine.Input.GetKey(KeyCode.RightShift))
				{
					moduleSeed = 0;
				}
				enemySeed = 0;
			}
			else
			{
				if (UnityEngine.Input.GetKey(KeyCode.RightShift))
				{
					moduleSeed = usedModuleSeed;
				}
				enemySeed = usedEnemySeed;
			}
		}

		// Return respawns enemies in place; Right Shift plus Return instead stores the current
		// settings through ReloadScene.
		if (UnityEngine.Input.GetKeyDown(KeyCode.Return))
		{
			if (UnityEngine.Input.GetKey(KeyCode.RightShift))
			{
				StartCoroutine(ReloadScene());
			}
			else
			{
				CreateEnemies();
			}
		}

		// Health is shown scaled by the class multiplier, so a multiplier of 1.5 with health 0.5
		// reads 75/150.
		helpText.text = "Difficulty: " + difficulty + "\n" +
		                "Num Enemies: " + numEnemies + "\n" +
		                "Class: " + CharacterManager.player.playerClass + "\n" +
		                "Health: " + Mathf.RoundToInt(CharacterManager.player.health * CharacterManager.player.playerClassObj.healthMultiplier * 100) + "/" + Mathf.RoundToInt(100 * CharacterManager.player.playerClassObj.healthMultiplier) + "\n" +
		                "Power: " + CharacterManager.player.power + "/30\n" +
		                "Area: " + Beneath.AreaNames[areaIndex] + "\n" +
		                "To Do Powers: Enchant Weapon, Shield, Charge, Light Blast\n" +
		                "To Do Enemies: Leaper, Minion, Floating Head, Interceptor";
	}

	/// <summary>
	/// Only records the settings and the current time in the static fields, then ends.
	/// </summary>
	private IEnumerator ReloadScene()
	{
		ReloadTicks = DateTime.Now.Ticks;
		ReloadModuleSeed = moduleSeed;
		ReloadEnemySeed = enemySeed;
		ReloadDifficulty = difficulty;
		ReloadNumEnemies = numEnemies;
		ReloadAreaIndex = areaIndex;

		yield break;
	}

	private void CreateModule()
	{
	}

	/// <summary>
	/// Every roll below comes from enemyRNG in a fixed order after seeding, so inserting, removing
	/// or reordering Range calls changes which enemies and positions a given seed produces.
	/// </summary>
	private void CreateEnemies()
	{
		foreach (GameObject gameObject in enemies)
		{
			if (gameObject)
			{
				Destroy(gameObject);
			}
		}
		enemies.Clear();

		// A seed of 0 means a new seed from the clock's ticks, truncated to int.
		if (enemySeed == 0)
		{
			usedEnemySeed = (int)DateTime.Now.Ticks;
		}
		else
		{
			usedEnemySeed = enemySeed;
		}
		enemyRNG.SetSeed(usedEnemySeed);
		Debug.Log("Enemy Seed Used: " + usedEnemySeed);

		BeneathEnemyInfo[] chosenEnemies = new BeneathEnemyInfo[numEnemies];

		// Always draws from area3Enemies of the collection picked in Awake.
		BeneathEnemyInfo[] areaEnemies = useModuleCollection.area3Enemies;

		BeneathEnemyInfo[] lowestDifficultyEnemies = new BeneathEnemyInfo[areaEnemies.Length];
		int lowestAmount = 0;
		float lowestDifficulty = float.PositiveInfinity;

		// Collects every enemy tied at the minimum difficulty, and a lower value restarts the list
		// at index 0. Example: difficulties 2, 1, 3, 1 leave the two 1s in the list and
		// lowestAmount at 2.
		for (int i = 0; i < areaEnemies.Length; i++)
		{
			if (areaEnemies[i].difficulty < lowestDifficulty)
			{
				lowestDifficulty = areaEnemies[i].difficulty;
				lowestDifficultyEnemies[0] = areaEnemies[i];
				lowestAmount = 1;
			}
			else if (areaEnemies[i].difficulty == lowestDifficulty)
			{
				lowestDifficultyEnemies[lowestAmount] = areaEnemies[i];
				lowestAmount++;
			}
		}

		// This array holds only enemies strictly harder than the minimum. If every enemy shares
		// one difficulty it is empty, and the upgrade loop below stops without indexing it.
		BeneathEnemyInfo[] noLowestDifficultyEnemies = new BeneathEnemyInfo[areaEnemies.Length - lowestAmount];
		int amount = 0;
		for (int i = 0; i < areaEnemies.Length; i++)
		{
			if (areaEnemies[i].difficulty > lowestDifficulty)
			{
				noLowestDifficultyEnemies[amount] = areaEnemies[i];
				amount++;
			}
		}

		float totalDifficulty = 0f;
		// Every slot starts as a random easiest enemy, with a running total of difficulty.
		for (int i = 0; i < numEnemies; i++)
		{
			chosenEnemies[i] = lowestDifficultyEnemies[enemyRNG.Range(0, lowestAmount)];
			totalDifficulty += chosenEnemies[i].difficulty;
		}

		if (totalDifficulty >= difficulty)
		{
			// If the easy set already meets the target, a roll from Range(0, min(6, numEnemies +
			// 2)) minus 2 decides how many leading slots get any area enemy. Rolls of 0 to 2
			// change nothing, and the count is clamped to numEnemies.
			int numOfEnemiesClamp = Mathf.Clamp(enemyRNG.Range(0, Mathf.Min(6, numEnemies + 2)) - 2, 0, numEnemies);
			for (int i = 0; i < numOfEnemiesClamp; i++)
			{
				totalDifficulty -= chosenEnemies[i].difficulty;
				chosenEnemies[i] = areaEnemies[enemyRNG.Range(0, areaEnemies.Length)];
				totalDifficulty += chosenEnemies[i].difficulty;
			}
		}

		// Slots are upgraded front to back to harder enemies until the total reaches difficulty.
		// Example: five enemies of difficulty 1, a target of 8 and harder enemies of 3 give 7
		// after one swap, then 9 after the second, and the loop stops.
		for (int i = 0; i < numEnemies; i++)
		{
			if (totalDifficulty >= difficulty || amount == 0)
				break;

			totalDifficulty -= chosenEnemies[i].difficulty;
			chosenEnemies[i] = noLowestDifficultyEnemies[enemyRNG.Range(0, amount)];
			totalDifficulty += chosenEnemies[i].difficulty;
		}

		// If the total is still short after the upgrades, numEnemies itself grows by a random
		// extra count and the array is resized, so the HUD and later calls keep the larger count.
		if (totalDifficulty < difficulty)
		{
			int extraEnemies = enemyRNG.Range(1, 10);
			numEnemies += extraEnemies;
			Array.Resize(ref chosenEnemies, numEnemies);
			for (int i = numEnemies - extraEnemies - 1; i < numEnemies; i++)
			{
				chosenEnemies[i] = areaEnemies[enemyRNG.Range(0, areaEnemies.Length)];
			}
		}
		
		// Only the host or single player resets LevelProgression to the new count; a multiplayer
		// host then syncs match info.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			LevelProgression.Instance.Reset();
			LevelProgression.Instance.SetNumEnemies(numEnemies, 0);

			if (NetworkManager.IsMultiplayer)
			{
				NetSceneManager.Instance.MatchInfoSync();
			}
		}
		
		List<CrystalCrabSwap> crabSwaps = module.GetCrabSwapList();

		// Passed to SpawnEnemy for each enemy, starting at 1 and rising by one per spawn.
		int jMax = 1;

		Vector3 position = Vector3.zero;
		Quaternion zero = Quaternion.identity;
		BoxCollider bounds = module.GetComponent<BoxCollider>();
		// Zero when the module has no decoration data or that data lists no enemy areas; zero
		// selects placement inside the module's box collider instead.
		int decorationAreas = module.currentDecorationData ? module.currentDecorationData.enemyAreas.Length : 0;

		// The result is discarded; the call only advances enemyRNG, so every later roll for a seed
		// depends on it.
		enemyRNG.Range(1, 5);

		for (int i = 0; i < numEnemies; i++)
		{
			BeneathEnemyInfo chosenEnemy = chosenEnemies[i];

			Enemy.Type type = chosenEnemy.enemyType[enemyRNG.Range(0, chosenEnemy.enemyType.Length)];
			WeaponInfo weaponInfo = chosenEnemy.enemyWeaponI.Length > 0 ? chosenEnemy.enemyWeaponI[enemyRNG.Range(0, chosenEnemy.enemyWeaponI.Length)] : null;
			EnemySettings settings = chosenEnemy.enemySettings.Length > 0 ? chosenEnemy.enemySettings[enemyRNG.Range(0, chosenEnemy.enemySettings.Length)] : null;
			EnemyAppearance.EnumEnemyAppearance appearance = chosenEnemy.enemyAppearanceOptions.Length > 0 ? chosenEnemy.enemyAppearanceOptions[enemyRNG.Range(0, chosenEnemy.enemyAppearanceOptions.Length)] : EnemyAppearance.EnumEnemyAppearance.None;

			bool crystalCrab = false;

			// A crystal crab takes the position and rotation of a random swap marker, which is
			// destroyed and removed so no two crabs share one; with no markers left it falls back
			// to normal placement.
			if (type == Enemy.Type.CrystalCrab)
			{
				int count = crabSwaps.Count;
				if (count > 0)
				{
					int index = enemyRNG.Range(0, count);
					position = crabSwaps[index].transform.position;
					zero = crabSwaps[index].transform.rotation;
					Destroy(crabSwaps[index].gameObject);
					crabSwaps.RemoveAt(index);
					crystalCrab = true;
				}
			}

			if (!crystalCrab)
			{
				if (decorationAreas == 0)
				{
					// Box placement samples y from 10 up to the top of the collider before
					// snapping.
					position = new Vector3(enemyRNG.Range(bounds.bounds.min.x, bounds.bounds.max.x), enemyRNG.Range(10f, bounds.bounds.max.y), enemyRNG.Range(bounds.bounds.min.z, bounds.bounds.max.z));
				}
				else
				{
					position = module.currentDecorationData.enemyAreas[enemyRNG.Range(0, decorationAreas)].GetRandomPosition();
				}

				uint area;
				position = ModuleLevelGenerator.GetNearestWalkablePoint(position, out area);
				// Raised 1 unit above the snapped point, then given a random yaw.
				position.y = position.y + 1f;
				zero = Quaternion.Euler(0f, enemyRNG.Range(0f, 360f), 0f);
			}

			Enemy.AdditionalSpawnInfo spawnInfo = new Enemy.AdditionalSpawnInfo();
			spawnInfo.nonCombatAnimation = 32767;
			spawnInfo.faction = 1;

			// -1 is passed as the weapon type when the entry lists no weapons.
			EntityManager.SpawnEnemy(position, zero, settings, appearance, spawnInfo, weaponInfo != null ? weaponInfo.weaponTypeID : (short)-1, -1, type, jMax, enemyRNG.Range(1, 20000), -1);
			jMax++;
		}
	}

	public void SetupEnemy(int enemyIndex, Enemy enemy)
	{
		// Adds the enemy to the module's list and to enemies, so the next CreateEnemies destroys
		// it.
		Instance.module.enemies.Add(enemy);
		Instance.enemies.Add(enemy.gameObject);
	}

	/// <summary>
	/// Places a count of weapons drawn by moduleRNG.Range(3, 8), each a weighted pick among the
	/// unlocked entries of area1Weapons.
	/// </summary>
	private void PlaceWeapons()
	{
		List<BeneathWeaponInfo> chosenWeapons = new List<BeneathWeaponInfo>(50);
		float totalProb = 0f;
		BeneathWeaponInfo[] weapons = useModuleCollection.area1Weapons;
		for (int i = 0; i < weapons.Length; i++)
		{
			BeneathWeaponInfo info = weapons[i];
			if (info.unlockedUpgrade)
			{
				chosenWeapons.Add(info);
				totalProb += info.chance;
			}
		}
		int count = chosenWeapons.Count;

		BoxCollider bounds = module.GetComponent<BoxCollider>();
		int decorationAreas = module.currentDecorationData ? module.currentDecorationData.propAreas.Length : 0;

		int totalWeapons = moduleRNG.Range(3, 8);
		for (int i = 0; i < totalWeapons; i++)
		{
			Vector3 position;

			if (decorationAreas == 0)
			{
				position = new Vector3(moduleRNG.Range(bounds.bounds.min.x, bounds.bounds.max.x), moduleRNG.Range(bounds.bounds.min.y + 3f, bounds.bounds.max.y), moduleRNG.Range(bounds.bounds.min.z, bounds.bounds.max.z));
			}
			else
			{
				position = module.currentDecorationData.propAreas[moduleRNG.Range(0, decorationAreas)].GetRandomPosition();
			}

			position = ModuleLevelGenerator.GetNearestWalkablePoint(position);
			position.y = position.y + 1f;

			// Walks the weights until the roll is used up. Example: weights 2, 1, 1 and a roll of
			// 2.5 leave 0.5 after the first and -0.5 after the second, so the second weapon
			// spawns. With no unlocked weapons count is 0 and no weapon spawns.
			float chance = moduleRNG.Range(0f, totalProb);
			for (int j = 0; j < count; j++)
			{
				BeneathWeaponInfo weapon = chosenWeapons[j];
				chance -= weapon.chance;
				if (chance <= 0f)
				{
					EntityManager.CreateWeapon(weapon.weaponInfo.assetRef, position, Quaternion.Euler(0f, moduleRNG.Range(0f, 360f), 0f), PrideTor.Vector3Zero, 0UL, 0U, 0U);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Copies ambient colors, light intensity, color and shadows, skybox and fog from the
	/// collection chosen in Awake.
	/// </summary>
	private void SetupLighting()
	{
		RenderSettings.ambientSkyColor = useModuleCollection.skyColor;
		RenderSettings.ambientEquatorColor = useModuleCollection.equatorColor;
		RenderSettings.ambientGroundColor = useModuleCollection.groundColor;

		upLight.intensity = useModuleCollection.upLightIntensity;
		downLight.intensity = useModuleCollection.downLightIntensity;
		downLight.shadows = (useModuleCollection.downLightShadows ? LightShadows.Soft : LightShadows.None);
		upLight.color = useModuleCollection.upLightColour;
		downLight.color = useModuleCollection.downLightColour;

		RenderSettings.skybox = useModuleCollection.skyboxMaterial;

		RenderSettings.fogColor = useModuleCollection.fogColour;
		RenderSettings.fogDensity = useModuleCollection.fogDensity;
	}
		
	/// <summary>
	/// Uses one fixed 400 by 200 by 400 volume centered at the origin for the scene settings, the
	/// octree and the recast graph.
	/// </summary>
	private IEnumerator GeneratePathfindingGraph()
	{
		float scanWidth = 400f;
		float scanLength = 400f;

		float boundsX = 0f;
		float boundsZ = 0f;

		ScenePathfindingSettings sceneSettings = FindObjectOfType<ScenePathfindingSettings>();
		sceneSettings.center = new Vector3(boundsX, 0f, boundsZ);
		sceneSettings.size = new Vector3(scanWidth, 200f, scanLength);

		Octree tree = FindObjectOfType<Octree>();
		if (tree)
		{
			// The octree starts at the volume's minimum corner, and zones of 8 by 4 by 8 give 50
			// zones on each axis.
			tree.transform.position = sceneSettings.center - sceneSettings.size * 0.5f;
			tree.numZonesX = Mathf.CeilToInt(sceneSettings.size.x / 8f);
			tree.numZonesY = Mathf.CeilToInt(sceneSettings.size.y / 4f);
			tree.numZonesZ = Mathf.CeilToInt(sceneSettings.size.z / 8f);

			if (BloodDecalsManager.Instance)
			{
				BloodDecalsManager.Instance.Setup();
			}
			else
			{
				FindObjectOfType<BloodDecalsManager>().Setup();
			}
		}

		RecastGraph recastGraph = (RecastGraph)AstarPath.active.graphs[0];
		recastGraph.forcedBoundsCenter = new Vector3(boundsX, 0f, boundsZ);
		recastGraph.forcedBoundsSize = new Vector3(scanWidth, 200f, scanLength);
		AstarPath.active.Scan();

		TileHandlerHelper tileHandler = AstarPath.active.GetComponent<TileHandlerHelper>();
		// A negative interval stops automatic tile updates, so tile changes wait for the
		// ForceUpdate call after the next frame.
		tileHandler.updateInterval = -1f;
		tileHandler.enabled = true;

		yield return null;

		tileHandler.ForceUpdate();
		AstarPath.active.FlushWorkItems();

		// Two passes: the first counts nodes per area and the second reads those counts. The
		// second must run after the first finishes, or its lookups would find no entry.
		recastGraph.GetNodes(FindAreas);
		recastGraph.GetNodes(SetNonWalkableNodes);
		
		// A graph update over the whole forced bounds without physics checks; the flood fill then
		// recomputes areas after nodes were marked unwalkable.
		GraphUpdateObject graphUpdateObject = new GraphUpdateObject(recastGraph.forcedBounds);
		graphUpdateObject.updatePhysics = false;

		AstarPath.active.UpdateGraphs(graphUpdateObject);
		AstarPath.active.FlushGraphUpdates();
		AstarPath.active.FloodFill();
	}

	/// <summary>
	/// Returns true so GetNodes keeps iterating over every node.
	/// </summary>
	private bool FindAreas(GraphNode node)
	{
		if (!areaSizes.ContainsKey(node.Area))
		{
			areaSizes[node.Area] = 1;
		}
		else
		{
			areaSizes[node.Area]++;
		}

		return true;
	}

	/// <summary>
	/// Any area with fewer than 100 nodes is disabled: a 40-node island is made unwalkable and
	/// retagged, while a 150-node area is kept.
	/// </summary>
	private bool SetNonWalkableNodes(GraphNode node)
	{
		if (areaSizes[node.Area] < 100)
		{
			node.Walkable = false;
			node.Area = 0;
			node.Tag = 2;
		}

		return true;
	}
}
