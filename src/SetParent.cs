/*
 * Assigns parent as this object's transform parent, either in OnEnable or in Start, and then
 * destroys the component.
 */
using UnityEngine;

public class SetParent : MonoBehaviour
{
    public Transform parent;
    public bool waitUntilStart = false;

    private void OnEnable()
    {
        if (!waitUntilStart)
        {
            transform.parent = parent;
        }
    }

    private void Start()
    {
        if (waitUntilStart)
        {
            transform.parent = parent;
        }

        // Removing the component after Start means the parenting happens only once, even if the
        // object is later disabled and re-enabled.
        Destroy(this);
    }
}
