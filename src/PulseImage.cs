/*
 * Pulses the alpha of this object's Image between minAlpha and maxAlpha, keeping the RGB read in
 * OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseImage : MonoBehaviour
{
    public float minAlpha = 0.1f;
    public float maxAlpha = 1;
    public float speed = 1;
    public bool square = true;

    private Image image;
    private Color imageColour;

    private void OnEnable()
    {
        image = GetComponent<Image>();
        imageColour = image.color;
    }

    void Update()
    {
        // Uses real time, so a zero time scale doesn't stop it; with speed 1 one cycle takes 2 s,
        // and squaring keeps alpha near minAlpha longer.
        float t = Mathf.PingPong(Time.realtimeSinceStartup * speed, 1);
        if (square)
        {
            t = t * t;
        }
        imageColour.a = Mathf.Lerp(minAlpha, maxAlpha, t);
        image.color = imageColour;
    }
}
