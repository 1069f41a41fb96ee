/*
 * Holds per-scene settings and exposes them through static members. Awake and OnEnable set
 * Instance, choose the camera clip distances, and log the level load. Static helpers use Instance
 * to pick random points inside levelBounds, pick points around a given center, and find the lowest
 * node height in the first navigation graph. That height is cached in static fields that this
 * class never clears, so later calls return the cached value unless forceRecalculate is passed.
 */
using System.Collections.Generic;
using System.Globalization;
using Pathfinding;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level : MonoBehaviour
{
    public static Level Instance;

    public Bounds levelBounds;

    public float cameraNearClip = 0.02f;

    public float cameraFarClip = 80f;

    public bool cullLights = true;

    public float enemiesProvokeInitialRandomTargetChance = 1f;

    public float enemiesProvokeInitialNonRandomTargetChance = 0.5f;

    public float enemiesPickRandomTargetsFirstChange;

    public Transform enemyResetPoint;

    public Enemy[] enemies;

    public static float CameraNearClip = 0.02f;

    public static float CameraFarClip = 80f;

    public static bool HasLowestPosition = false;

    public static float LowestNavigatableHeight = -500f;

    private void Awake()
    {
        Instance = this;
        // One Beneath area and level pair overrides the inspector values with a wider clip range;
        // every other level copies the inspector values into the statics.
        if (GameManager.IsBeneath && Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
        {
            CameraNearClip = 0.05f;
            CameraFarClip = 500f;
        }
        else
        {
            CameraNearClip = cameraNearClip;
            CameraFarClip = cameraFarClip;
        }
        Debug.Log("Level Loaded: " + SceneManager.GetActiveScene().name);
        Canvas.ForceUpdateCanvases();
    }

    private void OnEnable()
    {
        Instance = this;
        GameManager.InMenu = false;
        GameManager.LastGameLevel = SceneManager.GetActiveScene().name;
        JALVIRIOAnalytics.LogUnityEvent("LevelLoad", new Dictionary<string, object>
        {
            { "LevelName", GameManager.LastGameLevel },
            { "GameTime", Time.unscaledTime.ToString(CultureInfo.InvariantCulture) }
        });
        // This event sends the game time truncated to whole seconds. The previous event sends it
        // as an invariant-culture string, so its decimal separator does not depend on the locale.
        JALVIRIOAnalytics.LogGoogleEvent("LevelLoad", GameManager.LastGameLevel, (int)Time.unscaledTime);
        if (NetworkManager.IsMultiplayer)
        {
            GameManager.AddChatUI();
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void AddEnemiesToArray()
    {
        // Replaces any array set in the inspector with all active Enemy objects found at the time
        // of the call.
        enemies = Object.FindObjectsOfType<Enemy>();
    }

    public static Vector3 GetRandomPosition()
    {
        // Only the center is converted to world space. Extents are used as they are, so the box
        // stays axis-aligned and unscaled whatever this transform's rotation or scale. Instance
        // must be set.
        Vector3 boundsCenter = Instance.transform.TransformPoint(Instance.levelBounds.center);
        Vector3 extents = Instance.levelBounds.extents;
        return new Vector3(boundsCenter.x + Random.Range(-extents.x, extents.x), boundsCenter.y + Random.Range(-extents.y, extents.y), boundsCenter.z + Random.Range(-extents.z, extents.z));
    }

    public static Vector3 GetRandomPositionWithinRange(Vector3 center, float radius)
    {
        Vector2 insideUnitCircle = Random.insideUnitCircle;
        // Offsets only on x and z and keeps the center's height; radius 5 gives a point at most 5
        // units away horizontally.
        return center + new Vector3(insideUnitCircle.x * radius, 0f, insideUnitCircle.y * radius);
    }

    public static float GetLowestNavMeshHeight(bool forceRecalculate = false)
    {
        if (!HasLowestPosition || forceRecalculate)
        {
            if (AstarPath.active && AstarPath.active.graphs.Length >= 1)
            {
                // Starts above any expected node height so the first node replaces it. A graph
                // with no nodes leaves 100000 stored as the lowest height and marked as found.
                float lowestHeight = 100000f;
                NavGraph navGraph = AstarPath.active.graphs[0];
                if (navGraph != null)
                {
                    navGraph.GetNodes(delegate(GraphNode node)
                    {
                        Vector3 nodePosition = (Vector3)node.position;
                        if (nodePosition.y - lowestHeight < 0f)
                        {
                            lowestHeight = nodePosition.y;
                        }
                        // Returning true keeps the enumeration going, so every node is checked.
                        return true;
                    });
                }
                LowestNavigatableHeight = lowestHeight;
                HasLowestPosition = true;
            }
            // With no active graph, the fallback is -500 and HasLowestPosition stays false, so the
            // next call tries again.
            if (!HasLowestPosition)
            {
                LowestNavigatableHeight = -500f;
            }
        }
        return LowestNavigatableHeight;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawCube(base.transform.TransformPoint(levelBounds.center), levelBounds.size);
    }
}
