/*
 * Moves a bullet object in a straight line from the start point to the end point given to Setup.
 * It then destroys the bullet child object and, two seconds later, the whole object.
 */
using UnityEngine;
using System.Collections;

public class SniperBullet : MonoBehaviour
{
    Vector3 startPosition;
    Vector3 endPosition;

    float timeS = 1f;

    public GameObject bulletSubobject;

    public void Setup(Vector3 startPos, Vector3 endPos)
    {
        startPosition = startPos;
        endPosition = endPos;

        // The rate becomes 5 per second, so t goes from 0 to 1 in 0.2 seconds. Before Setup it is
        // 1, which would take 1 second.
        timeS = 5f;

        transform.position = startPos;
        transform.LookAt(endPosition);
    }

    float t;

    private void Update()
    {
        t += Time.deltaTime * timeS;
        t = Mathf.Clamp01(t);

        transform.position = Vector3.Lerp(startPosition, endPosition, t);

        // Clamp01 makes t exactly 1 at the end, so this exact comparison is reached.
        if(t == 1f)
        {
            StartCoroutine(DoDestroy());
        }
    }

    private IEnumerator DoDestroy()
    {
        Destroy(bulletSubobject);

        yield return new WaitForSeconds(2f);

        Destroy(this.gameObject);
    }
}
