/*
 * Animates the attached Light's intensity along a curve whose time axis is stretched by
 * GraphTimeMultiplier, restarting on enable or Restart and either looping or stopping at the end.
 */
using UnityEngine;

public class RFX1_LightCurves : MonoBehaviour
{
    public AnimationCurve LightCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1, 1.0f);
    public float GraphTimeMultiplier = 1.0f;
    public float GraphIntensityMultiplier = 1.0f;
    public bool IsLoop = false;
    [HideInInspector]
    public bool canUpdate;

    private float startTime;
    private Light lightSource;
    // Use this for initialization
    void Awake () {
		lightSource = GetComponent<Light>();
        lightSource.intensity = LightCurve.Evaluate(0) * GraphIntensityMultiplier;
    }

    
    void OnEnable()
    {
        startTime = Time.time;
        canUpdate = true;
        if (lightSource != null)
        {
            lightSource.intensity = LightCurve.Evaluate(0) * GraphIntensityMultiplier;  
        }
    }

    // Update is called once per frame
    void Update()
    {
        float currentTime = Time.time - startTime;
        if (canUpdate)
        {
            // With GraphTimeMultiplier 2, one second after start samples the curve at 0.5, so the
            // curve's 0..1 range plays over two seconds.
            var eval = LightCurve.Evaluate(currentTime / GraphTimeMultiplier) * GraphIntensityMultiplier;
            lightSource.intensity = eval;
        }
        // This check runs after sampling, so the last frame may sample slightly past 1; without
        // looping, the intensity then stays at that value.
        if (currentTime >= GraphTimeMultiplier)
        {
            if (IsLoop)
            {
                startTime = Time.time;
            }
            else
            {
                canUpdate = false;
            }
        }

    }

    /// <summary>
    /// The intensity is not reset here; the next Update writes it from the restarted timeline.
    /// </summary>
    public void Restart()
    {
        startTime = Time.time;
        canUpdate = true;
    }
}
