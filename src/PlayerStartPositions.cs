/*
 * Holds the level's player spawn poses and moves a transform or the main player onto one of them
 * by index. Awake caches each spawn point's position, raised by 0.745, along with its rotation,
 * then destroys the marker objects, so later lookups read only the cached arrays. When a
 * level-editor session holds a user-made level, that level's spawns are used instead, checked with
 * a downward raycast against static geometry. If a spawn has nothing below it, the code falls back
 * to spawn 0 and then to the editor's safe position. The singleton is found lazily and cleared on
 * destroy.
 */
using UnityEngine;

public class PlayerStartPositions : MonoBehaviour
{
    public Transform[] playerSpawnPoints;
    public Vector3[] positions;
    public Quaternion[] rotations;

    /// <summary>
    /// The last index passed to the player overload, stored before any wrapping, so it can exceed
    /// the spawn count.
    /// </summary>
    public static int StartPositionIndex;

    private static PlayerStartPositions _Instance;
    public static PlayerStartPositions Instance
    {
        get
        {
            if (!_Instance)
            {
                // The lazy lookup covers calls made before this object's Awake, which then assigns
                // itself anyway.
                _Instance = FindObjectOfType<PlayerStartPositions>();
            }
            return _Instance;
        }
    }

    void Awake()
    {
        _Instance = this;

        positions = new Vector3[playerSpawnPoints.Length];
        rotations = new Quaternion[playerSpawnPoints.Length];
        for (int i = 0; i < playerSpawnPoints.Length; i++)
        {
            positions[i] = playerSpawnPoints[i].position; positions[i].y += 0.745f;
            rotations[i] = playerSpawnPoints[i].rotation;
            // Only the marker objects are destroyed. playerSpawnPoints keeps its length, and the
            // range checks below rely on that length.
            Destroy(playerSpawnPoints[i].gameObject);
        }
    }
    void OnDestroy()
    {
        _Instance = null;
    }

    public static void SetToPosition(Transform transform, int positionIndex)
    {
        if (LevelEditorPlay.Instance && LevelEditorPlay.Instance.ugcLevel != null)
        {
            // Indices past the end wrap to the first spawn; for example, index 3 with two spawns
            // uses spawn 0.
            if (positionIndex >= LevelEditorPlay.Instance.ugcLevel.playerSpawns.Length)
            {
                positionIndex = 0;
            }
            Vector3 pos = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].position;
            RaycastHit hit;
            // If there is ground below the spawn, the transform is placed 0.5 above the spawn's
            // stored height.
            if (Physics.Raycast(pos, Vector3.down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
            {
                pos.y += 0.5f;
                transform.position = pos;
                transform.rotation = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].rotation;
            }
            else
            {
                // With no ground below, the raycast is retried from height 1. If it still misses,
                // a nonzero index restarts at spawn 0, and spawn 0 itself falls back to the
                // editor's safe position, also at height 1. In every such case the final height is
                // 1.5.
                pos.y = 1; Debug.Log("Fix?" + pos);
                if (!Physics.Raycast(pos, Vector3.down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
                {
                    if (positionIndex > 0)
                    {
                        SetToPosition(transform, 0);
                        return;
                    }
                    else
                    {
                        pos = LevelEditorPlay.Instance.GetSafePosition();
                        pos.y = 1; Debug.Log("Get safe position!" + pos);
                    }
                }
                pos.y += 0.5f;
                transform.position = pos;
                // Rotation always comes from the chosen spawn, even when the position came from
                // the safe position.
                transform.rotation = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].rotation;
            }
        }
        else
        {
            PlayerStartPositions playerStartPositions = Instance;
            if (playerStartPositions)
            {
                // After wrapping to 0, the next check fails only when there are no spawn points,
                // in which case the transform stays where it is.
                if (positionIndex >= playerStartPositions.playerSpawnPoints.Length)
                    positionIndex = 0;
                if (positionIndex < playerStartPositions.playerSpawnPoints.Length)
                {
                    transform.position = playerStartPositions.positions[positionIndex];
                    transform.rotation = playerStartPositions.rotations[positionIndex];
                }
            }
        }
    }

    public static void SetToPosition(PTTRPlayer player, int positionIndex)
    {
        StartPositionIndex = positionIndex;
        Vector3 pos;
        if (LevelEditorPlay.Instance && LevelEditorPlay.Instance.ugcLevel != null)
        {
            if (positionIndex >= LevelEditorPlay.Instance.ugcLevel.playerSpawns.Length)
            {
                positionIndex = 0;
            }
            pos = LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].position;
            // The raycast starts 1.3 above the spawn, and that raised point is also where the
            // player is teleported.
            pos.y += 1.3f;

            RaycastHit hit;
            // Unlike the transform overload, there is no retry at a fixed height: a miss goes
            // straight to spawn 0, and then to the safe position raised by 1.3.
            if (!Physics.Raycast(pos, Vector3.down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
            {
                if (positionIndex > 0)
                {
                    SetToPosition(player, 0);
                    return;
                }
                else
                {
                    pos = LevelEditorPlay.Instance.GetSafePosition();
                    pos.y += 1.3f;
                }
            }

            // This moves EntityManager.MainPlayer, not the player argument, which is only passed
            // on in the recursive call.
            EntityManager.MainPlayer.CorrectiveTeleport(pos);
            EntityManager.MainPlayer.SetRotation(LevelEditorPlay.Instance.ugcLevel.playerSpawns[positionIndex].rotation);
            return;
        }

        PlayerStartPositions playerStartPositions = Instance;
        if (playerStartPositions)
        {
            if (positionIndex >= playerStartPositions.playerSpawnPoints.Length)
                positionIndex = 0;
            if (positionIndex < playerStartPositions.playerSpawnPoints.Length)
            {
                EntityManager.MainPlayer.CorrectiveTeleport(playerStartPositions.positions[positionIndex]);
                EntityManager.MainPlayer.SetRotation(playerStartPositions.rotations[positionIndex]);
            }
        }
    }
}
