using System.Collections.Generic;
using UnityEngine;

public class TestOcclusionSphereThing : MonoBehaviour
{
    public GameObject testObject;
    public GameObject lpfParent;
    public GameObject nonLPFParent;
    List<JALVIRIOSoundSource> things = new List<JALVIRIOSoundSource>();

    void Update()
    {
        // make a thing
        if (Input.GetKeyDown(KeyCode.M))
        {
            // Spawns at the main camera's position, so the new source starts at the listener's
            // viewpoint.
            GameObject spawned = Instantiate(testObject, Camera.main.transform.position, Quaternion.identity);
            JALVIRIOSoundSource sss = spawned.GetComponent<JALVIRIOSoundSource>();

            // The list only grows, and it gets null when the prefab lacks JALVIRIOSoundSource.
            things.Add(sss);
        }

        // switch between the lpf and non-lpf parents
        if (Input.GetKeyDown(KeyCode.N) && lpfParent && nonLPFParent)
        {
            // When both parents are inactive, this takes the else branch and turns on the LPF
            // parent.
            if (lpfParent.activeSelf)
            {
                lpfParent.SetActive(false);
                nonLPFParent.SetActive(true);
            }
            else
            {
                nonLPFParent.SetActive(false);
                lpfParent.SetActive(true);
            }
        }
    }
}
