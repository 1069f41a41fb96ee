/*
 * Sets the sound occlusion blend distance modifier to 0.35 when the scene starts.
 */
using UnityEngine;

public class Prison : MonoBehaviour
{
    void Start()
    {
        SoundOcclusionListener.blendDistanceMod = 0.35f;
    }
}
