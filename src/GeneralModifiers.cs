/*
 * Turns on CheatsManager.UnlimitedPower at Start when the UnlimitedPower level modifier is set.
 */
using UnityEngine;

public class GeneralModifiers : MonoBehaviour
{
    void Start()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.UnlimitedPower))
        {
            CheatsManager.UnlimitedPower = true;
        }
    }
}
