using UnityEngine;


/// <summary>
/// Holds only an OnEnable hook, which Unity runs each time the component is enabled.
/// </summary>
public class FPS_UseLight : MonoBehaviour
{
    // called when the game object the script is attached to is enabled.
    void OnEnable()
    {
    }
}
