/*
 * Uploads one GIF from disk to gfycat in two requests, run as a coroutine. The first request
 * fetches a name from a server; only if it returns without error and the name is non-empty and
 * contains no space does the second request post the file under that name. The results are logged,
 * not returned.
 */
using System.Collections;
using UnityEngine;

public class TestNewGFYCatAPI : MonoBehaviour
{
    const string GIFUplinkURL = "http://cyverix.example/paintthetownred/gifs/GetGFYCatUplink.php";
    const string GIFUploadURL = "https://filedrop.gfycat.com";

    WWW gifUpload;


    IEnumerator Start()
    {
        // STEP 1: Request an upload link from the PHP server. It will be associated with a GIF name.
        WWW getGFYName = new WWW(GIFUplinkURL);

        yield return getGFYName;

        if (!string.IsNullOrEmpty(getGFYName.error))
        {
            Debug.LogError("Error getting GFYName");
        }
        else
        {
            string gfyName = getGFYName.text;

            // The name becomes the form key and the file name, so an empty name or one containing
            // a space is rejected before uploading.
            if (string.IsNullOrEmpty(gfyName) || gfyName.IndexOf(' ') >= 0)
            {
                Debug.LogError("Received invalid GFY name: " + gfyName);
            }
            else
            {
                Debug.Log("Attempting to upload Gif with GFYName " + gfyName + " to gfyCat");

                // STEP 2: Upload the file to gfyCat
                byte[] gifBytes = System.IO.File.ReadAllBytes("C:\\Users\\Developer\\AppData\\LocalLow\\Example Studio\\Paint The Town Red\\Gifs\\PTTRGif_2016-07-29_17-07-11_0037.gif");

                // The form sends the key, a requested success status of 200, and the GIF bytes as
                // an image/gif file field.
                WWWForm props = new WWWForm();
                props.AddField("key", gfyName);
                props.AddField("success_action_status", "200");
                props.AddBinaryData("file", gifBytes, gfyName, "image/gif");

                gifUpload = new WWW(GIFUploadURL, props);

                yield return gifUpload;

                // On failure, both the error and the response body are logged to help show why the
                // upload was refused.
                if (!string.IsNullOrEmpty(gifUpload.error))
                {
                    Debug.LogWarning("gfycat Upload failed (1): " + gifUpload.error + " | " + gifUpload.text);
                }
                else
                {
                    Debug.Log("gfycat Upload complete");
                }

                yield break;
            }
        }

        yield break;
    }
}
