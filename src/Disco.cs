/*
 * On start, sets the shared sound occlusion blend distance modifier to 0.35.
 */
using UnityEngine;

public class Disco : MonoBehaviour
{
    private void Start()
    {
        SoundOcclusionListener.blendDistanceMod = 0.35f;
    }
}
