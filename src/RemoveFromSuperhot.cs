/*
 * Under the Superhot modifier, destroys its GameObject at start, or only deactivates it if destroy
 * is cleared in the inspector.
 */
using UnityEngine;

public class RemoveFromSuperhot : MonoBehaviour
{
    public bool destroy = true;

    void Start()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot))
        {
            if (destroy)
            {
                Destroy(gameObject);
                return;
            }
            gameObject.SetActive(false);
        }
    }
}
