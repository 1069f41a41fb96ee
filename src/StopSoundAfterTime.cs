/*
 * Adds up frame time and, once it reaches time seconds, calls Stop on the sound on every frame
 * after.
 */
using UnityEngine;

public class StopSoundAfterTime : MonoBehaviour
{
    public JALVIRIOSoundSource sound;
    public float time = 10.0f;
    private float counter;

    private void Update()
    {
        counter += Time.deltaTime;
        if (counter >= time)
        {
            sound.Stop(true, false);
        }
    }
}
