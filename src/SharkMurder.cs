/*
 * Forces the animator to pose immediately on spawn, then destroys the whole object after five
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class SharkMurder : MonoBehaviour {

	private IEnumerator Start ()
    {
		GetComponentInChildren<Animator>().Update(0f);

        yield return new WaitForSeconds(5f);

		Destroy(gameObject);
	}
}
