/*
 * Destroys its GameObject once destroyAfterTime seconds of frame time have built up. If the object
 * came from Addressables, it releases the instance through Addressables instead.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.AddressableAssets;

public class DestroyThis : MonoBehaviour
{
    public float destroyAfterTime = 1.0f;
    public bool detachChildren = false;
    public bool addressable = false;

    float time = 0;

    IEnumerator Start()
    {
        while (enabled)
        {
            // The comparison runs before time is increased, so a value of zero or less removes the
            // object on the first frame.
            if (destroyAfterTime <= time)
            {
                if (addressable)
                {
                    Addressables.ReleaseInstance(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }

            time += Time.deltaTime;
            yield return null;
        }
    }
}
