/*
 * Fires the LecturnLookDown trigger every 8 to 16 random seconds; the first comes after about one
 * second, because randomT starts at 1.
 */
using UnityEngine;

public class BeneathHubLecturnTeacher : MonoBehaviour
{
    private float t;
    private float randomT = 1f;
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (t > randomT)
        {
            randomT = Random.Range(8f, 16f);
            t = 0f;
            animator.SetTrigger("LecturnLookDown");
        }
    }
}
