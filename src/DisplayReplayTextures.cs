/*
 * Runs the paused-game replay panel. It previews frames from the GifCapture ring buffer at a
 * looping playback position, and two sliders pick a normalized span that CreateGif encodes to a
 * GIF file through GifEncode. The last encoded file can then be uploaded to gfycat. Start runs a
 * coroutine that swaps the preview texture whenever the frame under playbackTime changes. Update
 * advances playbackTime, tracks encoding and upload progress, and moves the playback marker. The
 * button handlers act only while paused, except ToggleGifCapture. The waitingForGifCreation,
 * uploadingGIF, uploadingToGFYCAT and transcodingGIF flags decide which status text Update writes.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class DisplayReplayTextures : MonoBehaviour
{
    public const string Numbers = "0123456789";
    public const string AlphabetCapital = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    public const string Alphabet = "abcdefghijklmnopqrstuvwxyz";
    public const string Alphanumeric = Numbers + AlphabetCapital + Alphabet;
    /// <summary>
    /// Panel heights are normal before any GIF, extra while the first GIF is being made, and extra2
    /// once an encoded file exists and the upload button is shown.
    /// </summary>
    public float gifMakerNormalHeight = 410f;
    public float gifMakerExtraHeight = 450f;
    public float gifMakerExtraHeight2 = 490f;

    public RawImage gifFrameImage;
    public Slider startSlider;
    public Slider endSlider;
    public RectTransform gifFrameTransform;
    public RectTransform gifImageTransform;
    public RectTransform playbackPoint;
    public RectTransform gifMakerPanel;
    public Text gifProgressText;
    public GameObject buttonUploadGif;
    public GameObject buttonOpenURL;
    public CanvasGroup gifCaptureButtonGroup;
    public FinalMenuStandardButton gifCaptureEnabledText;

    /// <summary>
    /// Raw slider values in 0..1 across the full capture length; Update keeps end at least 0.01
    /// above start.
    /// </summary>
    [NonSerialized]
    public float startTime = 0.0f;
    [NonSerialized]
    public float endTime = 1.0f;
    /// <summary>
    /// The slider values scaled by the filled fraction of the ring buffer, so they only reach
    /// frames that were actually captured.
    /// </summary>
    [NonSerialized]
    public float actualStartTime = 1.0f;
    [NonSerialized]
    public float actualEndTime = 1.0f;
    /// <summary>
    /// Lowercased gfycat page URL of the last successful upload; while it is empty, OpenGifURL does
    /// nothing.
    /// </summary>
    [NonSerialized]
    public string lastGifURL = "";
    /// <summary>
    /// Frame index shown in the preview; Start compares it with
    /// GifCapture.GetFrameAtTime(playbackTime) to decide when to swap textures.
    /// </summary>
    private int displayIndex = 0;

    private bool wasPaused = false;
    /// <summary>
    /// Normalized playback position, in the same 0..1 space as actualStartTime and actualEndTime.
    /// </summary>
    private float playbackTime = 0.0f;

    public Texture2D blankTexture;
    /// <summary>
    /// Frames copied out by CreateGif and handed to GifEncode; they stay alive while encoding runs,
    /// and Update destroys them once GifEncode.CreatingGif turns false.
    /// </summary>
    private Texture2D[] textures = null;
    private bool waitingForGifCreation = false;
    private bool hasMadeGif = false;
    /// <summary>
    /// Static, so Start resets it explicitly when the panel starts.
    /// </summary>
    public static bool uploadingGIF = false;
    private bool transcodingGIF = false;
    private bool uploadingToGFYCAT = false;
    private const string GIFUplinkURL = "http://replays.example/paintthetownred/gifs/GetGFYCatUplink.php";
    private const string GIFUploadURL = "https://filedrop.gfycat.com";
    const string FloatStringFormatTwoDecimal = "#.##";
    const string CreatingGIFText = "Creating GIF... {0}%";
    const string TranscodingGIFText = "gfycat Transcoding... (Timeout: {0})";
    private const int MaxImgurUploadBytesLength = 10485760;
    private UnityWebRequest gifUpload;
    private const float TranscodeTimout = 120f;
    private float currentRatio = 0;

    private const string EnableGifCaptureButton_Enabled = "Disable GIF Replay Capture";
    private const string EnableGifCaptureButton_Disabled = "Enable GIF Replay Capture";

    ////////////////////////////////////////////////////////
    // Use this for initialization
    IEnumerator Start()
	{
        // Starts at -1 so it differs from displayIndex (0) and the first pass skips the wait loop.
        // displayIndex then becomes -1, for which GetRenderTexture returns null. From then on, the
        // inner loop yields each frame until the playback position lands on a new frame index.
        int gifDisplayFrame = -1;

        uploadingGIF = false;
        gifCaptureEnabledText.SetLabel(GifCapture.CaptureEnabled ? EnableGifCaptureButton_Enabled : EnableGifCaptureButton_Disabled);
        gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerNormalHeight);
        gifProgressText.enabled = false;
        buttonUploadGif.SetActive(false);
        buttonOpenURL.SetActive(false);
        // enabled is rechecked only after the displayed frame changes, because the inner loop
        // keeps yielding until then.
        while (enabled)
        {
            while (gifDisplayFrame == displayIndex)
            {
                yield return null;
                gifDisplayFrame = GifCapture.GetFrameAtTime(playbackTime);
            }
            displayIndex = gifDisplayFrame;

            // The preview texture is only replaced while paused or after death or victory; during
            // play, the index still follows playbackTime.
            if (GameManager.Paused || GameManager.DeadOrWon)
            {
                if (GifCapture.CaptureEnabled)
                {
                    //has captures and not uploading to imgur, we could set the displayed image with the correct one
                    gifFrameImage.texture = GifCapture.Instance.GetRenderTexture(displayIndex);
                }
                else
                {
                    gifFrameImage.texture = blankTexture;
                }
            }
        }
    }

    ////////////////////////////////////////////////////////
    private IEnumerator UploadToGFYCat()
    {
        // These two flags make Update show upload progress and dim the capture button group until
        // the end of this coroutine.
        uploadingGIF = true; 
        uploadingToGFYCAT = true;
        buttonUploadGif.SetActive(false);

        byte[] bytes = GifEncode.PreviousFileStream.ToArray();

        //Generate GfyCat link
        bool success = false;
        string gifName = "";
        // The uplink endpoint returns the name used as the upload key. An empty name or one
        // containing a space is rejected, so no upload is attempted and success stays false.
        using (var getGFYName = new WWW(GIFUplinkURL))
        {
            yield return getGFYName;
            if (!string.IsNullOrEmpty(getGFYName.error))
                Debug.LogError("Error getting GFYName");
            else
            {
                gifName = getGFYName.text;
                if (string.IsNullOrEmpty(gifName) || gifName.IndexOf(' ') >= 0)
                    Debug.LogError("Received invalid GFY name: " + gifName);
                else
                {
                    Debug.Log("Attempting to upload Gif to gfyCat. URL: http://gfycat.com/" + gifName);

                    var gfyForm = new WWWForm();
                    gfyForm.AddField("key", gifName);
                    gfyForm.AddField("success_action_status", 200);
                    // The form sends the name as the key, asks for status 200 on success, and
                    // attaches the GIF bytes under that name.
                    gfyForm.AddBinaryData("file", bytes, gifName, "image/gif");

                    gifUpload = UnityWebRequest.Post(GIFUploadURL, gfyForm);
                    // With chunked transfer off, the body is sent in one piece with a known
                    // length.
                    gifUpload.chunkedTransfer = false;
                    yield return gifUpload.SendWebRequest();

                    // Any non-empty error string counts as failure, and the response body is
                    // logged alongside it.
                    if (!string.IsNullOrEmpty(gifUpload.error))
                        Debug.LogWarning("gfycat Upload failed (1): " + gifUpload.error + " | " + gifUpload.downloadHandler.text);
                    else
                    {
                        success = true;
                        Debug.Log("gfycat Upload complete");
                    }
                }
            }
        }

        // The 15 second wall-clock wait runs whether or not the upload succeeded; transcodingGIF
        // keeps Update from overwriting the status text meanwhile.
        transcodingGIF = true;
        gifProgressText.text = "gfycat Transcoding";
        //let's wait a bit to prevent over pinging the API
        var timeNow = DateTime.Now;
        while ((DateTime.Now - timeNow).TotalSeconds < 15)
        {
            yield return null;
        }

        if (success)
        {
            transcodingGIF = false;
            if (gifUpload != null)
            {
                gifUpload.Dispose();
                gifUpload = null;
            }

            // The page URL is the received name lowercased. It is stored in lastGifURL and
            // appended to the local uploaded-GIFs list. It is also sent, URL-encoded with
            // username, version, level and GIF size, to a registration request whose result is not
            // awaited.
            Debug.Log("gfycat upload complete http://gfycat.com/" + gifName.ToLower());
            gifProgressText.text = "gfycat Upload Complete";
            lastGifURL = "http://gfycat.com/" + gifName.ToLower();
            SaveManager.AppendURLToUploadedGifsFile(lastGifURL);
            new WWW(string.Format("http://replays.example/paintthetownred/gifs/addgif.php?gfyurl={0}&username={1}&version={2}&level={3}&width={4}&height={5}",
                NetUtils.URLEncode(lastGifURL), NetUtils.URLEncode(GameManager.GetUsername()), NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion), NetUtils.URLEncode(GameManager.CurrentLevel), GifEncode.LastGifWidth, GifEncode.LastGifHeight));
        }

        // On failure, neither button is reactivated here; the upload button was hidden at the
        // start of this coroutine.
        if (success)
        {
            buttonUploadGif.SetActive(false);
            buttonOpenURL.SetActive(true);

			JALVIRIOAnalytics.LogUnityEvent("GifUploadSuccess", new Dictionary<string, object>
			{
				{
					"GifUrl",
					lastGifURL
				}
			});
			JALVIRIOAnalytics.LogGoogleEvent("GifUploadSuccess", lastGifURL, 1);
		}
		else
		{
			// Failure is reported as stage 1 whether the name request, the name check or the
			// upload itself failed.
			JALVIRIOAnalytics.LogUnityEvent("GifUploadFail", new Dictionary<string, object>
			{
				{
					"GifFailStage",
					1
				}
			});
			JALVIRIOAnalytics.LogGoogleEvent("GifUploadFail", "1", 1);
		}

        // The flags are cleared last, so Update stops writing upload text and restores the button
        // group's alpha.
        transcodingGIF = false;
        uploadingToGFYCAT = false;
        uploadingGIF = false;

        yield break;
    }

    ////////////////////////////////////////////////////////
    private IEnumerator UploadToImgur()
    {
        // Sets uploadingGIF but not uploadingToGFYCAT, so Update shows no upload percentage for
        // this path.
        uploadingGIF = true;

        byte[] bytes = GifEncode.PreviousFileStream.ToArray();

        Debug.Log("Attempting to upload Gif to Imgur");
        WWWForm form = new WWWForm();
        form.AddField("title", "Paint the Town Red");
        form.AddField("client_id", "YOUR_IMGUR_CLIENT_ID");
        form.AddField("type", "base64");
        form.AddBinaryData("image", bytes, "imgurRandomName.gif", "image/gif");
        gifUpload = UnityWebRequest.Post("https://api.imgur.com/3/image", form);
        gifUpload.chunkedTransfer = false;
        yield return gifUpload;
        if (!string.IsNullOrEmpty(gifUpload.error))
        {
            Debug.LogWarning("Imgur Upload failed (1): " + gifUpload.error);
            gifProgressText.text = "Imgur Upload Failed";
        }
        else
        {
            Debug.Log("Imgur Upload Complete. " + gifUpload.downloadHandler.text);
            gifProgressText.text = "Imgur Upload Complete";
        }

        uploadingGIF = false;
        yield break;
    }

    ////////////////////////////////////////////////////////
    [Beebyte.Obfuscator.SkipRename]
    public void UploadLastGIF()
    {
        // Requires a paused game, capture enabled and a kept encoded stream; the open-link button
        // stays hidden until the new upload succeeds.
        if (GameManager.Paused && GifCapture.CaptureEnabled && GifEncode.PreviousFileStream != null)
        {
            buttonOpenURL.SetActive(false);
            StartCoroutine(UploadToGFYCat());
        }
    }

    ////////////////////////////////////////////////////////
    [Beebyte.Obfuscator.SkipRename]
    public void OpenGifURL()
    {
        if (GameManager.Paused && !string.IsNullOrEmpty(lastGifURL))
        {
			// Uses the Steam overlay when the Steam API is initialized; otherwise the link goes to
			// Application.OpenURL.
			if (SteamManager.Initialized)
			{
				SteamFriends.ActivateGameOverlayToWebPage(lastGifURL, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
			}
			else
			{
				Application.OpenURL(lastGifURL);
			}
		}
    }

	////////////////////////////////////////////////////////
	[Beebyte.Obfuscator.SkipRename]
	public void OpenLocalGifFolder()
	{
		if(GameManager.Paused)
		{
			Application.OpenURL("file://" + SaveManager.LocalGifDirectory());
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ToggleGifCapture()
	{
		// Both branches reset the cached slider times, the shown frame and the playback position,
		// and move the marker to x 0, because enabling resets the capture counters and disabling
		// frees the ring.
		if (GifCapture.CaptureEnabled)
		{
			GifCapture.DisableGifCapture();
			gifCaptureEnabledText.SetLabel(EnableGifCaptureButton_Disabled);
			startTime = 0f;
			endTime = actualStartTime = actualEndTime = 1f;
            displayIndex = 0;
            playbackTime = 0f;
            var playbackPanelPos = playbackPoint.anchoredPosition;
            playbackPanelPos.x = 0f;
            playbackPoint.anchoredPosition = playbackPanelPos;
		}
		else
		{
			GifCapture.EnableGifCapture();
			gifCaptureEnabledText.SetLabel(EnableGifCaptureButton_Enabled);
			startTime = 0f;
			endTime = actualStartTime = actualEndTime = 1f;
            displayIndex = 0;
            playbackTime = 0f;
            var playbackPanelPos = playbackPoint.anchoredPosition;
            playbackPanelPos.x = 0f;
            playbackPoint.anchoredPosition = playbackPanelPos;
        }
	}

    ////////////////////////////////////////////////////////
    void Update()
    {
        // Runs every frame, paused or not, so the preview size follows changes in window aspect.
        HandleRatio();
        if (waitingForGifCreation)
        {
            // While encoding, the marker follows encoder progress. For example, progress 0.5 over
            // an actual span of 0.2..0.6 puts playbackTime at 0.4.
            if (GifEncode.CreatingGif)
            {
                gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100f).ToString());
                playbackTime = Mathf.Lerp(actualStartTime, actualEndTime, GifEncode.GifProgress);
            }
            else
            {
                waitingForGifCreation = false;
                gifProgressText.text = "GIF Created";
                // A non-null PreviousFileStream means the encode left an uploadable file, so the
                // upload button appears and the panel grows to the third height.
                if (GifEncode.PreviousFileStream != null)
                {
                    hasMadeGif = true;
                    if (!buttonUploadGif.activeInHierarchy)
                        buttonUploadGif.SetActive(true);
                    buttonOpenURL.SetActive(false);
                    gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight2);
                }
                // Source frames are released only now, because encoding advances one frame per
                // GifCapture.LateUpdate and needs them until it finishes.
                for (int i = 0; i < textures.Length; ++i)
                {
                    if (textures[i])
                        DestroyImmediate(textures[i]);
                    textures[i] = null;
                }
                textures = null;
            }
        }
        else if (uploadingGIF && uploadingToGFYCAT && !transcodingGIF)
        {
            gifProgressText.text = "Uploading to gfycat...";

            if (gifUpload != null && !gifUpload.isDone)
            {
                gifProgressText.text = gifProgressText.text + " " + Mathf.RoundToInt(gifUpload.uploadProgress * 100f).ToString() + "%";
            }
        }

        if (GifEncode.CreatingGif || uploadingGIF || transcodingGIF)
        {
            gifCaptureButtonGroup.alpha = 0.3f;
        }
        else
        {
            gifCaptureButtonGroup.alpha = 1f;
        }

        // captureMultiplier is the filled fraction of the ring. With half the frames captured it
        // is 0.5, so slider end 1.0 maps to actualEndTime 0.5.
        if (GifCapture.FramesCaptured > 0 && GifCapture.CaptureEnabled)
        {
            float captureMultiplier = 1f;
            if (GifCapture.FramesCaptured < GifCapture.TotalCaptureFrames)
                captureMultiplier = (GifCapture.FramesCaptured / (float)GifCapture.TotalCaptureFrames);
            // Sliders are not read while encoding or uploading, so the selection in use cannot
            // shift under a running job.
            if (!GifEncode.CreatingGif && !uploadingGIF)
            {
                // These checks keep start at least 0.01 below end; if the start slider's minimum
                // stops it from moving down, the second check raises end instead.
                if (startSlider.value >= endSlider.value)
                {
                    startSlider.value = endSlider.value - 0.01f;
                }
                if (endSlider.value <= startSlider.value)
                {
                    endSlider.value = startSlider.value + 0.01f;
                }
                startTime = startSlider.value;
                endTime = endSlider.value;
                actualStartTime = startTime * captureMultiplier;
                actualEndTime = endTime * captureMultiplier;
                if (playbackTime < actualStartTime)
                    playbackTime = actualStartTime;
                float totalPlayableDuration = actualEndTime - actualStartTime;
                // A span of about two slider steps or less holds playback on the first frame
                // instead of looping.
                if (totalPlayableDuration <= 0.0201f)
                {
                    playbackTime = actualStartTime;
                }
                else
                {
                    // Uses unscaled time, so playback keeps moving while the game's time scale is
                    // stopped during pause, and one full 0..1 pass takes ten real seconds.
                    playbackTime += Time.unscaledDeltaTime / 10f; //gif is only 10 seconds long
                    // Wraps back by the span; for example, with 0.2..0.5, a position of 0.52
                    // becomes 0.22.
                    while (playbackTime > actualEndTime)
                        playbackTime -= totalPlayableDuration;
                    if (playbackTime < actualStartTime)
                        playbackTime = actualStartTime;
                }

                // On the frame the game becomes paused, playback restarts from startTime.
                if (!wasPaused && GameManager.Paused)
                {
                    playbackTime = startTime;
                }
                wasPaused = GameManager.Paused;
            }
            var pos = playbackPoint.anchoredPosition;
            // Dividing by captureMultiplier maps playback back into slider space. For example,
            // multiplier 0.5, playback 0.25 and a 480-wide bar put the marker at x 240.
            pos.x = (playbackTime * gifFrameTransform.sizeDelta.x) / captureMultiplier;
            playbackPoint.anchoredPosition = pos;
        }
    }

    ////////////////////////////////////////////////////////
    private void HandleRatio()
    {
        // The preview is resized only when the aspect ratio changes; currentRatio starts at 0, so
        // the first call always sets it.
        float ratio = Screen.width / ((float)Screen.height);
        if (ratio != currentRatio)
        {
            currentRatio = ratio;
            gifImageTransform.sizeDelta = GifCapture.TextureSizeForCurrentRatio(true);
        }
    }

    ////////////////////////////////////////////////////////
    [Beebyte.Obfuscator.SkipRename]
    public void CreateGif()
    {
        if (GameManager.Paused && GifCapture.CaptureEnabled && GifCapture.FramesCaptured > 0)
        {
            // Equal first and last indices mean there is no span to encode.
            int firstFrame = GifCapture.GetFrameAtTime(actualStartTime);
            int lastFrame = GifCapture.GetFrameAtTime(actualEndTime);
            if (lastFrame != firstFrame)
            {
                textures = GifCapture.GetTextures(firstFrame, lastFrame);
                if (textures.Length > 0)
                {
                    // The file goes to the local GIF directory with a time-stamped name, using the
                    // first texture's size, a frame delay of 1/CaptureFPS seconds, and the capture
                    // quality and colour count. Encoding then advances in GifCapture.LateUpdate.
                    GifEncode.EncodeGIFStaged(Path.Combine(SaveManager.LocalGifDirectory(), "PTTRGif_" + TimeScaleManager.GetTimeString(true) + ".gif"), textures, textures[0].width, textures[0].height, 1f / GifCapture.CaptureFPS, 0, GifCapture.GifEncodeQuality, GifCapture.GifEncodeNumColours);
                    waitingForGifCreation = true;
                    // The panel grows to the middle height only before the first GIF; after that
                    // it stays at the third height.
                    if (!hasMadeGif)
                        gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight);
                    gifProgressText.enabled = true;
                    gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100f).ToString());
                }
            }
        }
    }

    ////////////////////////////////////////////////////////
    public static void DebugCreateH264(float startTime, float endTime, string path)
    {
        if (GifCapture.FramesCaptured > 0)
        {
            int firstFrame = GifCapture.GetFrameAtTime(startTime);
            int lastFrame = GifCapture.GetFrameAtTime(endTime);
            if (lastFrame != firstFrame)
            {
                Texture2D[] textures = GifCapture.GetTextures(firstFrame, lastFrame);
                if (textures.Length > 0)
                {
                    for (int i = 0; i < textures.Length; ++i)
                    {
                        if (textures[i])
                            DestroyImmediate(textures[i]);
                        textures[i] = null;
                    }
                    textures = null;
                }
            }
        }
    }

    ////////////////////////////////////////////////////////
    private static string RandomString()
    {
        return GetRandomAlphanumeric(10);
    }

    ////////////////////////////////////////////////////////
    public static char GetRandomChar(string chars)
    {
        // Random.Range with int bounds excludes the upper bound, so the index always falls inside
        // chars.
        return chars[UnityEngine.Random.Range(0, chars.Length)];
    }

    ////////////////////////////////////////////////////////
    public static string GetRandomString(string chars, int length)
    {
        var sb = new StringBuilder();
        // Appends one character per count, so a zero or negative length gives an empty string.
        while(length-- > 0)
        {
            sb.Append(GetRandomChar(chars));
        }

        return sb.ToString();
    }

    ////////////////////////////////////////////////////////
    public static string GetRandomNumber(int length)
    {
        return GetRandomString(Numbers, length);
    }

    ////////////////////////////////////////////////////////
    public static string GetRandomAlphanumeric(int length)
    {
        // Reseeds the shared UnityEngine.Random state from the clock tick count plus machine and
        // user name lengths, so later Random calls anywhere continue from this seed.
        UnityEngine.Random.InitState((int)DateTime.Now.Ticks + Environment.ProcessorCount * Environment.MachineName.Length + Environment.UserDomainName.Length * Environment.UserName.Length);
        return GetRandomString(Alphanumeric, length);
    }
}
