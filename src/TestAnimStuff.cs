/*
 * Drives an Animator by hand at a reduced rate. OnEnable turns off the Animator's automatic
 * update. The Start coroutine then adds up Time.deltaTime sampled over eight single frames and a
 * half-second wait, and advances the animator once by that sum.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestAnimStuff : MonoBehaviour
{
    Renderer[] renderers;
    Transform[] parents;
    Transform[] children;

    Animator anim;

    void OnEnable()
    {
        anim = GetComponent<Animator>();
        anim.enabled = false;
    }

    System.Collections.IEnumerator Start()
    {
        var wfs = new WaitForSeconds(0.5f);
        float deltaTime;
        while (enabled)
        {
            deltaTime = Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return null;

            deltaTime += Time.deltaTime;

            yield return wfs;

            deltaTime += Time.deltaTime;

            // With the component disabled, this manual call is what moves the animation forward,
            // by the summed samples.
            anim.Update(deltaTime);

            yield return null;
        }
    }

    void LateUpdate()
    {

    }
}
