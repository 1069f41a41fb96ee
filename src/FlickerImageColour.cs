/*
 * Flickers the grey level of an Image and/or RawImage on this object, picking a random brightness
 * from 0.92 to 1 every 0.01 to 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FlickerImageColour : MonoBehaviour 
{
	private Image image = null;
	private RawImage rawImage;

	IEnumerator Start()
	{
		image = GetComponent<Image>();
		rawImage = GetComponent<RawImage>();

		// The loop ends once the component is disabled and does not restart on re-enable.
		while(enabled)
		{
			float brightness = Random.Range(0.92f, 1.0f);
			
			if(image)
			{
				image.color = new Color(brightness, brightness, brightness, 1);
			}

            if (rawImage)
            {
                rawImage.color = new Color(brightness, brightness, brightness, 1);
            }

			yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
		}
	}
}
