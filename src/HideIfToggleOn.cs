/*
 * Each frame, mirrors a Toggle on this object: when on, it can make its own Image transparent,
 * applies scaleIfOn, shows one optional image and hides another; when off, it reverses those.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideIfToggleOn : MonoBehaviour
{
    public Vector3 scaleIfOn = new Vector3(1, 1, 1);

    public bool doImageHide = true;

    Color normalColour;
    Color alphaColour;
    Toggle toggle;
    Image image;
    public Image showImageIfOn;
    public Image hideImageIfOn;

	void OnEnable ()
    {
        toggle = GetComponent<Toggle>();
        image = GetComponent<Image>();

        if (image)
        {
            normalColour = image.color;

            alphaColour = image.color;
            // The hidden colour keeps the original RGB and only zeroes alpha.
            alphaColour.a = 0;
        }
	}
    private void LateUpdate()
    {
        if (toggle.isOn)
        {
            if (doImageHide)
            {
                image.color = alphaColour;
            }

            // Scale is set only while on, so turning the toggle off leaves scaleIfOn in place.
            transform.localScale = scaleIfOn;

            if (showImageIfOn)
            {
                showImageIfOn.enabled = true;
            }

            if (hideImageIfOn)
            {
                hideImageIfOn.enabled = false;
            }
        }
        else
        {
            if (doImageHide)
            {
                image.color = normalColour;
            }

            if (showImageIfOn)
            {
                showImageIfOn.enabled = false;
            }

            if (hideImageIfOn)
            {
                hideImageIfOn.enabled = true;
            }
        }
    }
}
