/*
 * Switches its GameObject off on each enable unless the active scene is named sceneName, FinalMenu
 * by default.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeactivateObjectIfNotScene : MonoBehaviour
{
    public string sceneName = "FinalMenu";

    private void OnEnable()
    {
        if (SceneManager.GetActiveScene().name != sceneName)
        {
            base.gameObject.SetActive(false);
        }
    }
}
