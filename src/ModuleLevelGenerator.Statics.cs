// The game's own ModuleLevelGenerator statics and tables whose declarations were lost from src, written anew from their callers.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    public static bool GeneratingLevel = false;
    public static bool StartedFadingIntoLevel = false;
    public static bool RequiresNavmeshUpdate = false;
    public static bool DestroyAllOriginalEnemies = false;
    public static bool DestroyAllSpawnedEnemies = false;
    public static bool GenerationFailed = false;
    public static bool ResumingRun = false;
    public static bool IgnoreForceMasterSeed = false;
    public static bool TestingNecromancer = false;
    public static int ForceArea = -1;
    public static int GoldenGlovesArea = -1;
    public static int GoldenGlovesLevel = -1;
    public static List<int> FailedSeeds = new List<int>();

    // Multiplayer load handshake (see BeneathStateSync): one waiting flag per connected player slot.
    public static bool ClientLoadWaiting = false;
    public static bool HasMasterSeedFromHost = false;
    public static bool HasBeginPlayingFromHost = false;
    public static bool HaveClientsGeneratedLevel = false;
    public static bool[] WaitingOnPlayersToGenerateLevel = new bool[NetworkManager.MaxPlayers];

    public static RecastGraph CurrentGraph = null;
    static NNConstraint nnConstraint = NNConstraint.Default;
    public static List<Bounds> NavmeshInclusiveBounds = new List<Bounds>();

    // Keyed by enemy index; AreasForEnemies[enemyIndex] is the navmesh area the enemy was placed in.
    static Dictionary<int, Module> ModulesForEnemies = new Dictionary<int, Module>();
    static List<uint> AreasForEnemies = new List<uint>();

    // Room enemy budget by number of players, 1 to 4.
    static readonly float[] MultiplierRoomDifficultyModifier = { 1f, 1.25f, 1.5f, 1.75f };

    // Island node directions as ModuleIsland.GetRandomNode numbers them: 0 +Z, 1 +X, 2 -Z, 3 -X.
    static readonly Vector3[] IslandNodeDirections = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
    static readonly int[] InverseISLNodeDirection = { 2, 3, 0, 1 };

    // ResolveCorridorIssues' find/replace tables (cells x-major, 1 corridor or door, 0 not): a solid block of
    // corridor is hollowed to its outline, which keeps every tile on its edge, and so every way in and out.
    static readonly byte[][] FindAndReplaceCorridorSections5x5 = { CorridorBlock(5, 5, false), CorridorBlock(5, 5, true) };
    static readonly byte[][] FindAndReplaceCorridorSections4x5_5x4 = { CorridorBlock(4, 5, false), CorridorBlock(4, 5, true), CorridorBlock(5, 4, false), CorridorBlock(5, 4, true) };
    static readonly byte[][] FindAndReplaceCorridorSections4x4 = { CorridorBlock(4, 4, false), CorridorBlock(4, 4, true) };
    static readonly byte[][] FindAndReplaceCorridorSections3x4_4x3 = { CorridorBlock(3, 4, false), CorridorBlock(3, 4, true), CorridorBlock(4, 3, false), CorridorBlock(4, 3, true) };
    static readonly byte[][] FindAndReplaceCorridorSections3x3 = { CorridorBlock(3, 3, false), CorridorBlock(3, 3, true) };

    static byte[] CorridorBlock(int numX, int numZ, bool hollow)
    {
        byte[] cells = new byte[numX * numZ];
        for (int i = 0; i < numX; i++)
        {
            for (int j = 0; j < numZ; j++)
            {
                bool inside = i > 0 && j > 0 && i < numX - 1 && j < numZ - 1;
                cells[i * numZ + j] = (byte)(hollow && inside ? 0 : 1);
            }
        }
        return cells;
    }
}
