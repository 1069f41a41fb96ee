/*
 * Waits startDelay seconds, sets the graphic to startColour, then blends it back toward endColour
 * over fadeTime seconds along an eased curve. It finishes by snapping to endColour and disabling
 * the graphic when that colour is fully transparent. Because Start is a coroutine, Unity runs the
 * whole sequence once, automatically, when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeUIImage : MonoBehaviour
{
    public float startDelay;
    public bool invertCurve;

    public Color startColour = new Color(0, 0, 0, 1);
    public Color endColour = new Color(0, 0, 0, 0);
    public float fadeTime = 2.5f;
    public Graphic fadeImage;

    System.Collections.IEnumerator Start()
    {
        float timeLeft = startDelay;

        while (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            yield return null;
        }

        if (fadeImage)
            fadeImage.color = startColour;

        timeLeft = fadeTime;
        // Multiplying by this reciprocal turns timeLeft into a 1-to-0 fraction; with fadeTime 0
        // the loop below is skipped and the colour jumps straight to endColour.
        float timeLeftRec = 1 / fadeTime;

        while (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;

            if (timeLeft <= 0)
                timeLeft = 0;

            float amount = timeLeft * timeLeftRec;

            // At fraction 0.5 the normal curve gives 0.25 and the inverted curve gives 1 - 0.5² =
            // 0.75.
            if (!invertCurve)
                amount *= amount;
            else
                amount = 1 - Mathf.Pow(1 - amount, 2);

            if (fadeImage)
                fadeImage.color = Color.Lerp(endColour, startColour, amount);
            yield return null;
        }

        if (fadeImage)
            fadeImage.color = endColour;

        if (fadeImage && endColour.a <= 0)
            fadeImage.enabled = false;
    }
}
