/*
 * Keeps this object only in the matching difficulty mode. Awake destroys it when
 * DifficultyManager.GetMode() differs from the enum value (Standard 0, Challenge 1); otherwise it
 * activates every listed object.
 */
using UnityEngine;

public class DifficultyModeDependent : MonoBehaviour
{
    [System.Serializable]
    public enum Mode
    {
        Standard,
        Challenge
    }

    public Mode difficultyMode = Mode.Challenge;

    public GameObject[] activateObjects;

    private void Awake()
    {
        if (DifficultyManager.GetMode() != (int)difficultyMode)
        {
            Object.Destroy(base.gameObject);
            return;
        }
        int count = activateObjects.Length;
        for (int i = 0; i < count; i++)
        {
            activateObjects[i].SetActive(value: true);
        }
    }
}
