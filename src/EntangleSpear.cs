/*
 * Animates a child spear sliding in along its local Z when enabled, then, once remove is set,
 * sliding further out and destroying the object.
 */
using System;
using UnityEngine;

public class EntangleSpear : MonoBehaviour
{
    public Transform spear;
    float t = 0;
    public bool remove = false;
    float randomSpeedMod = 1f;

    void OnEnable()
    {
        spear.localPosition = new Vector3(0, 0, -1.5f);
        // A random factor between 0.8 and 1.2 varies each spear's speed.
        randomSpeedMod = UnityEngine.Random.Range(0.8f, 1.2f);
    }
    
    public void Update()
    {
        if (t < 1 && remove == false)
        {
            // At factor 1, entry takes about two seconds.
            t += (Time.deltaTime * 0.5f) * randomSpeedMod;
            if (t > 1f)
            {
                t = 1;
            }
            
            // Ease-out from z -1.5 to 0; at t 0.5 the spear sits at -0.375.
            spear.localPosition = new Vector3(0, 0, -1.5f * ((1-t) * (1-t)));
        }
        else if (t > 0 && remove == true)
        {
            // At factor 1, exit takes about 3.3 seconds.
            t -= (Time.deltaTime * 0.3f) * randomSpeedMod;
            if (t <= 0)
            {
                t = 0;
                UnityEngine.Object.Destroy(gameObject);
            }
            
            // Moves from z 0 at t 1 to z -6 at t 0.
            spear.localPosition = new Vector3(0, 0, -6f * (1 - (t * t)));
        }
    }
}
