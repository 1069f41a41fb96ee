/*
 * Keeps a static reference to the live component so AddUI can spawn the UI prefab and RemoveUI can
 * destroy that spawned copy; both need an Instance to exist.
 */
using UnityEngine;

public class GameplayUIFix : MonoBehaviour
{
    public GameObject uiPrefab;
    public GameObject uiInstance;

    public static GameplayUIFix Instance;

    private void Awake()
    {
        GameplayUIFix.Instance = this;
    }

    private void OnDestroy()
    {
        // Clears the reference only if no newer component has replaced it.
        if (GameplayUIFix.Instance == this)
        {
            GameplayUIFix.Instance = null;
        }
    }

    public static void RemoveUI()
    {
        if(Instance.uiInstance)
        {
            GameObject.Destroy(Instance.uiInstance);
        }
    }

    public static void AddUI()
    {
        Instance.uiInstance = GameObject.Instantiate(Instance.uiPrefab);
    }
}
