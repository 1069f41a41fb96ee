/*
 * Animates a two-image loading indicator. Once per second of unscaled time it swaps which image is
 * enabled, and each time load2 becomes enabled it turns both a quarter turn. Stop hides both
 * images and halts updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicLoadSpin : MonoBehaviour
{
    private const float Frequency = 1;

    public Image load1;
   	public Image load2;
 

    private float t = Frequency;

    private void Awake()
    {
        load2.enabled = false;
    }

    public void Stop()
    {
        load1.enabled = false;
        load2.enabled = false;
        this.enabled = false;
    }

   	void Update ()
   	{
   		t -= Time.unscaledDeltaTime;
   		if (t <= 0f)
   		{
   			while (t <= 0f)
   			{
   				t += 1f;
   			}
   			load1.enabled = load2.enabled;
   			load2.enabled = !load1.enabled;
   		
   			if (load2.enabled)
   			{
   				load1.transform.Rotate(new Vector3(0,0,-360f/4f));
   				load2.transform.Rotate(new Vector3(0,0,-360f/4f));
    		}
   		}
 	}
}
