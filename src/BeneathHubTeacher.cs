/*
 * Every 5 to 12 random seconds, fires one of two animator triggers: TeacherPoint with a 30% chance
 * and TeacherGesture otherwise. The first fires after about a second.
 */
using UnityEngine;

public class BeneathHubTeacher : MonoBehaviour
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
            randomT = Random.Range(5f, 12f);
            t = 0f;
            animator.SetTrigger(UnityEngine.Random.value < 0.3f ? "TeacherPoint": "TeacherGesture");
        }
    }
}
