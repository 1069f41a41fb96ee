/*
 * Destroys this component in Awake, so it lives only until wake-up.
 */
using UnityEngine;

public class VoxelColliderProxySwapper : MonoBehaviour
{
    private const int BufferSize = 12;

    public float swapTime = 1f;

    private void Awake()
    {
        Object.Destroy(this);
    }
}
