/*
 * Counts frame time until it reaches afterTime, then activates every object in activeThese and
 * removes this component. The clock is paused only while GameManager.IsBeneath and
 * ModuleLevelGenerator.GeneratingLevel are both true.
 */
using System.Collections;

using UnityEngine;

public class ActivateObjectAfterTime : MonoBehaviour
{
    public float afterTime;
    public GameObject[] activeThese;

    float time = 0;

    IEnumerator Start()
    {
        while (enabled)
        {
            if (!GameManager.IsBeneath || !ModuleLevelGenerator.GeneratingLevel)
            {
                // The check runs before time is added, so an afterTime of zero or less activates
                // the objects on the first counted frame.
                if (afterTime <= time)
                {
                    ObjectUtils.ActivateGameobjects(activeThese);
                    Destroy(this);
                    yield break;
                }

                time += Time.deltaTime;
            }

            yield return null;
        }
    }
}
