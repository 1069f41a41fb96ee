using UnityEngine;

public class BarToiletZone : MonoBehaviour
{
    public Vector3 endScale;
    public Transform doorTransform;
    public float scaleSpeed = 0.2f;
    private bool doorOpened;
    private float t;

    private Vector3 startScale;
    /// <summary>
    /// Scaling starts from the size held when enabled, not from the prefab value.
    /// </summary>
    void OnEnable()
    {
        startScale = transform.localScale;
    }

    private void Update()
    {
        if (doorOpened)
        {
            // Growth uses t², easing in. With scaleSpeed 0.2 it takes 5 seconds, and at 2.5
            // seconds it is 25% of the way.
            t += Time.deltaTime * scaleSpeed;

            if (t < 1)
            {
                transform.localScale = Vector3.Lerp(startScale, endScale, t * t);
            }
            else
            {
                transform.localScale = endScale;
                Destroy(this);
            }
        }
        else
        {
            // The door counts as open once its local Y euler angle passes 50. eulerAngles are 0 to
            // 360, so the angle is mapped to −180..180 first; beyond 50 either way, such as 300 (−60°), triggers it.
            if (Mathf.Abs(Mathf.DeltaAngle(0f, doorTransform.localRotation.eulerAngles.y)) > 50f)
            {
                doorOpened = true;
            }
        }
    }
}
