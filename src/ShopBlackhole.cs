/*
 * Hides its EffectSettings effect one frame after spawning. Trigger shows it for 5 s, hides it,
 * and destroys the object 6 s later.
 */
using UnityEngine;

public class ShopBlackhole : MonoBehaviour
{
    private System.Collections.IEnumerator Start()
    {
        // The effect is hidden only after the first frame has passed.
        yield return null;
        this.GetComponent<EffectSettings>().IsVisible = false;
    }

    [ContextMenu("Trigger")]
    public void Trigger()
    {
        this.GetComponent<EffectSettings>().IsVisible = true;
        StartCoroutine(BlackholeProcess());
    }

    private System.Collections.IEnumerator BlackholeProcess()
    {
        var t = 5f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        this.GetComponent<EffectSettings>().IsVisible = false;

        t = 6f;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        // Destroys the whole GameObject 11 s after Trigger.
        Destroy(this.gameObject);
    }
}
