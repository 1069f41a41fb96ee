/*
 * Calls GameManager's level-unload reset whenever this component's object is destroyed.
 */
using UnityEngine;

public class LevelHelperScript : MonoBehaviour {
    void OnDestroy() {
        GameManager.ResetValuesDuringLevelUnload();
    }
}
