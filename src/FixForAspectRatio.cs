using UnityEngine;
using UnityEngine.UI;

public class FixForAspectRatio : MonoBehaviour {

    //the smallest aspect ratio we want to show stuff like the ad banner + UI situated at the top of the screen.

    public static float DesiredAspect = 1920f / 1080f;

    public float desiredAspect = 16f / 9f;

    private CanvasScaler canvasScaler;

    void OnEnable()
    {
        canvasScaler = GetComponent<CanvasScaler>();
    }

	// Update is called once per frame
	void Update () {
        //judge against aspect - used to swap between 16:9 and 16:11
        if ((Screen.width / (float)Screen.height) < desiredAspect)
        {
            //limit to 16:11
            if (canvasScaler.matchWidthOrHeight != 0f)
            {
                canvasScaler.matchWidthOrHeight = 0f;
            }
        }
        else {
            //free to go 16:9
            if (canvasScaler.matchWidthOrHeight != 1f)
            {
                canvasScaler.matchWidthOrHeight = 1f;
            }
        }
    }
}
