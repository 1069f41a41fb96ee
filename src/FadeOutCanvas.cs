/*
 * Hides two images when enabled. The Start coroutine then checks each frame until
 * EntityManager.EveryoneIsAngry is true, shows both images, waits waitTime seconds, and fades both
 * images' alpha from 1 to 0 together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeOutCanvas : MonoBehaviour
{
    public float waitTime = 10f;

    public float fadeSpeed = 0.3f;

    public RawImage image1;

    public RawImage image2;

    private Color colour = new Color(1f, 1f, 1f, 1f);

    private void OnEnable()
    {
        image1.gameObject.SetActive(false);
        image2.gameObject.SetActive(false);
    }

    private IEnumerator Start()
    {
        while (!EntityManager.EveryoneIsAngry)
        {
            yield return null;
        }
        image1.gameObject.SetActive(true);
        image2.gameObject.SetActive(true);
        yield return new WaitForSeconds(waitTime);
        float t = 1f;
        while (t > 0f)
        {
            // Uses unscaled time, so the fade still runs when timeScale is zero; at fadeSpeed 0.3
            // it lasts about 3.3 seconds.
            t = Mathf.Clamp01(t - Time.unscaledDeltaTime * fadeSpeed);
            colour.a = t;
            image1.color = colour;
            image2.color = colour;
            yield return null;
        }
    }
}
