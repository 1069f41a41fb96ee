using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;

public class UIFade : MonoBehaviour
{
    public UnityEngine.UI.Graphic uiGraphic;
    public Color startColour = new Color(1f, 1f, 1f, 1f);
    public Color endColour = new Color(1f, 1f, 1f, 0f);
    public float fadeTimeMin = 3f;
    public float fadeTimeMax = 3f;
    public float fadePowScale = 1f;
    public float startAfterSeconds = 0f;
    public bool invertFadeScale = false;
    public bool useScaledTime = true;
    public bool setToStartColourImmediately = false;
    public bool destroyGameObjectAfter = false;

    #if !PTTR_PAID_ONLY
    private IEnumerator Start()
    {
        if(setToStartColourImmediately)
        {
            uiGraphic.color = startColour;
        }

        float t = 0f;
        while(startAfterSeconds > t)
        {
            yield return null;
            
            if(useScaledTime)
            {
                t += Time.deltaTime;
            }
            else
            {
                t += Time.unscaledDeltaTime;
            }
        }

        t = 0f;
        float time = Random.Range(fadeTimeMin, fadeTimeMax);
        float tSpeed = 1f / time;
        while(t < 1f)
        {
            if(useScaledTime)
            {
                t += Time.deltaTime * tSpeed;
            }
            else
            {
                t += Time.unscaledDeltaTime * tSpeed;
            }

            if(t > 1f)
            {
                t = 1f;
            }

            float fadeVal = t;
            if(invertFadeScale)
            {
                fadeVal = 1f - Mathf.Pow((1f - t), fadePowScale);
            }
            else
            {
                fadeVal = Mathf.Pow(t, fadePowScale);
            }

            uiGraphic.color = Color.Lerp(startColour, endColour, fadeVal);

            yield return null;
        }

        if(destroyGameObjectAfter)
        {
            Destroy(gameObject);
        }
    }
    #endif
}
