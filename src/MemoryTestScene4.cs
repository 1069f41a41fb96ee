/*
 * Drives the Unmanaged allocator from the keyboard: A allocates a buffer through it, L frees that
 * buffer and clears the pointer, and B logs Unmanaged's current, lifetime-allocated and
 * lifetime-freed byte totals in megabytes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using Unity.Collections.LowLevel.Unsafe;

public class MemoryTestScene4 : MonoBehaviour {
    unsafe int* intBuffer1 = null;
    unsafe int *intBuffer2 = null;

    const int IntBuffer1Length = 10000;

    void Start () {
    }

    void OnDestroy()
    {
    }

    unsafe void Update () {
        if (Input.GetKeyDown(KeyCode.A))
        {
            intBuffer1 = (int*)Unmanaged.NewAndInit(IntBuffer1Length, 4, 4);
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            if (intBuffer1 != null)
            {
                // 40000 is IntBuffer1Length times 4 bytes per int, so it must change with that
                // constant.
                Unmanaged.Free(intBuffer1, 40000);
            }
            intBuffer1 = null;
        }
        if (Input.GetKeyDown(KeyCode.B))
        {
            // Multiplying by 1/1048576 turns bytes into megabytes, so one 40000-byte buffer shows
            // as 0.04MB.
            Debug.Log("Allocated: " + (Unmanaged.UnmanagedBytesAllocated * (1.0f / 1048576.0f)).ToString("0.00MB") + 
                              ", Allocated Lifetime: " + (Unmanaged.UnmanagedBytesAllocatedLifetime * (1.0f / 1048576.0f)).ToString("0.00MB") +
                              ", Deallocated Lifetime: " + (Unmanaged.UnmanagedBytesDeallocatedLifetime * (1.0f / 1048576.0f)).ToString("0.00MB")
                              );
        }
    }
}
