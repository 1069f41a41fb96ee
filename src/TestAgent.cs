/*
 * Sets Velocity to 1.5 on the Animator if one exists, then sends the NavMeshAgent to a random
 * point within 10 units of the origin on x and z, every 2 to 6 seconds while enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestAgent : MonoBehaviour
{

    IEnumerator Start()
    {
        if (GetComponent<Animator>())
            GetComponent<Animator>().SetFloat("Velocity", 1.5f);

        do
        {
            GetComponent<UnityEngine.AI.NavMeshAgent>().SetDestination(new Vector3(Random.Range(-10f, 10f), 0, Random.Range(-10f, 10f)));
            yield return new WaitForSeconds(Random.Range(2f, 6f));
        } while (enabled);
    }
}
