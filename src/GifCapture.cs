/*
 * Keeps a rolling ten-second replay of the camera image in a fixed ring of render textures,
 * sampled at CaptureRate from OnRenderImage while the game is not paused. GetFrameAtTime maps a
 * normalized 0..1 time to a slot counted from the oldest frame, and GetTextures copies a span of
 * slots into readable textures. Instance, bufferIndex and FramesCaptured are static state shared
 * with the replay panel. EnableGifCapture and DisableGifCapture allocate or free the ring and save
 * the setting, and LateUpdate advances any running GIF encode by one frame.
 */
using System;
using UnityEngine;

public class GifCapture : MonoBehaviour
{
	public const string SettingGIFCapture = "GIFCapture";
	public const int CaptureWidthDisplay = 480;
	public const int CaptureHeightDisplay = 270;
	public const float CaptureWidthDisplayRecip = 1f / CaptureWidthDisplay; //0.0020833334
    public const float CaptureHeightDisplayRecip = 1f / CaptureHeightDisplay; //0.0037037036
    /// <summary>
    /// Capture size is the render-texture size; the display sizes are the smaller preview size
    /// returned when TextureSizeForCurrentRatio is asked for a scaled result.
    /// </summary>
    public const int CaptureWidth = 576;
	public const int CaptureHeight = 324;
	public const int CaptureFPS = 20;
	public const int CaptureLengthSeconds = 10;
	public const int GifEncodeQuality = 5;
	public const int GifEncodeNumColours = 256;
	public const bool CaptureH264 = false;
	public const float CaptureWidthToDisplayScale = CaptureWidthDisplay / (float)CaptureWidth; //0.8333333f
    public const float CaptureHeightToDisplayScale = CaptureHeightDisplay / (float)CaptureHeight; //0.8333333f
    public const float CaptureRate = 0.05f;
	public const int CaptureFPSDelayMS = 30;
	/// <summary>
	/// Ring length: ten seconds divided by the capture rate.
	/// </summary>
	public const int TotalCaptureFrames = (int)(CaptureLengthSeconds / CaptureRate);
	public const float TotalCaptureFramesRecip = 1f / TotalCaptureFrames; //0.005f
    /// <summary>
    /// Multiplying the screen aspect by this gives 1 at 16:9, below 1 for narrower screens and
    /// above 1 for wider ones.
    /// </summary>
    private const float RatioRecip = 9f / 16f; //0.5625
    public Material gifCaptureMaterial;
	public Material gifCaptureUnpackMaterial;

    [NonSerialized]
    public static bool CaptureEnabled = true;
    private RenderTexture[] textureArray = new RenderTexture[TotalCaptureFrames];
	/// <summary>
	/// Next slot to write; once the ring is full, it is also the oldest frame.
	/// </summary>
	private static int bufferIndex = 0;
	/// <summary>
	/// Counts every capture since the last reset and keeps growing past the ring length; callers
	/// only check whether it has reached TotalCaptureFrames or is above zero.
	/// </summary>
	public static int FramesCaptured = 0;
    private static Material h264Material = null;
	public static GifCapture Instance = null;
	/// <summary>
	/// Cleared by the first OnRenderImage call and not set again in OnEnable.
	/// </summary>
	private bool skipFirstFrame = true;
	private bool cleanedUp = false;
	private float captureTimer;
	private static Vector2 textureSizeForCurrentRatioResult;

	////////////////////////////////////////////////////////
	void OnEnable()
	{
		Instance = this;
		FramesCaptured = 0;
		bufferIndex = 0;
		cleanedUp = false;
		if (textureArray == null)
			textureArray = new RenderTexture[TotalCaptureFrames];
		// Capture defaults to on only when the GPU reports at least 900 MB of video memory.
		const int MinimumVramSizeMb = 900;
		bool lowEnd = SystemInfo.graphicsMemorySize < MinimumVramSizeMb;
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.GIFCapture, !lowEnd);
		CaptureEnabled = SettingsManager.GetBool(SettingsManager.SettingKeys.GIFCapture);
		// The ring is allocated before the setting is checked; when capture is off,
		// DisableGifCapture frees it again and saves the off setting.
		for (int i = 0; i < TotalCaptureFrames; i++)
		{
			textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
			textureArray[i].autoGenerateMips = false;
		}
		if (!CaptureEnabled)
		{
			DisableGifCapture();
			return;
		}
		// ARGB32 uses 4 bytes per pixel, so the logged size is width × height × frames × 4 in MB.
		Debug.Log("Gif Replay Capture Initialised. Total Memory Usage: " + ((float)(((CaptureWidth * CaptureHeight * TotalCaptureFrames * 4)) / 1048576f)).ToString("#.##") + "MB");
	}

	////////////////////////////////////////////////////////
	void OnDestroy()
	{
		CleanUp();
	}

	////////////////////////////////////////////////////////
	void OnDisable()
	{
		CleanUp();
	}

	////////////////////////////////////////////////////////
	private void CleanUp()
	{
		// OnDisable and OnDestroy both call this; the flag frees resources only once per
		// enable, and OnEnable clears it again.
		if (!cleanedUp)//additional safety
		{
			cleanedUp = true;
			Instance = null;
			if (textureArray != null)
			{
				for (int i = 0; i < TotalCaptureFrames; i++)
				{
					DestroyImmediate(textureArray[i]);
					textureArray[i] = null;
				}
				textureArray = null;
			}
			if (h264Material != null)
			{
				DestroyImmediate(h264Material);
				h264Material = null;
			}
			GifEncode.ClosePreviousFileStream();
		}
	}

	////////////////////////////////////////////////////////
	void LateUpdate()
	{
		// Encoding one frame per LateUpdate spreads a GIF build over many frames.
		if (GifEncode.CreatingGif)
		{
			GifEncode.EncodeNextFrame(1);
		}
	}

	////////////////////////////////////////////////////////
	void OnRenderImage(RenderTexture source, RenderTexture dest)
	{
		// No frames are captured while paused, so the ring holds the seconds just before the
		// pause.
		if (!GameManager.Paused && CaptureEnabled)
		{
			if (!skipFirstFrame)
			{
				captureTimer -= Time.unscaledDeltaTime;
				if (captureTimer < 0)
				{
					// After a long frame, the timer is topped up in whole CaptureRate steps and
					// only one frame is captured. For example, -0.12 becomes 0.03 after three
					// steps.
					while (captureTimer < 0)
						captureTimer += CaptureRate;
					CaptureFrame(source);
				}
			}
			else
			{
				skipFirstFrame = false;
			}
		}
		// The image is always passed through to the destination, whether or not a frame was
		// captured.
		Graphics.Blit(source, dest);
	}

    ////////////////////////////////////////////////////////
    public static Vector2 TextureSizeForCurrentRatio(bool scaled = false)
    {
        // At 4:3 the factor is 0.75, giving 432×324; at 21:9 it is 1.3125, giving 576×about 247.
        // Either way, the capture is cropped to the screen's aspect.
        float currentRatio = Screen.width / ((float)Screen.height);
        float relationRecip = RatioRecip * currentRatio;
        if (relationRecip < 1)
        {
            textureSizeForCurrentRatioResult.x = GifCapture.CaptureWidth * relationRecip;
            textureSizeForCurrentRatioResult.y = GifCapture.CaptureHeight;
        }
        else if (relationRecip > 1)
        {
            textureSizeForCurrentRatioResult.x = GifCapture.CaptureWidth;
            textureSizeForCurrentRatioResult.y = GifCapture.CaptureHeight / relationRecip;
        }
        else
        {
            textureSizeForCurrentRatioResult.x = GifCapture.CaptureWidth;
            textureSizeForCurrentRatioResult.y = GifCapture.CaptureHeight;
        }

        // Scaling by display/capture turns the capture size into the preview size.
        if(scaled)
        {
            textureSizeForCurrentRatioResult.x *= CaptureWidthToDisplayScale;
            textureSizeForCurrentRatioResult.y *= CaptureHeightToDisplayScale;
        }

        return textureSizeForCurrentRatioResult;
    }

    ////////////////////////////////////////////////////////
    public static int GetFrameAtTime(float time)
    {
        // Slots are counted from the oldest frame. With start s, a time of 0.5 gives s plus half
        // the ring, wrapped around the ring length.
        int start = GetFirstIndexOfReplay();
        if (time <= 0.0f)
            return start;
        if (time > 1.0f)
            time = 1.0f;
        int frame = (start + Mathf.CeilToInt(time * TotalCaptureFrames)) % TotalCaptureFrames;
        // A time of 1.0 adds a full ring and lands back on start, so the slot before start, the
        // newest frame, is returned instead.
        if (frame == start)
            frame = (start + TotalCaptureFrames - 1) % TotalCaptureFrames;

        return frame;
    }

    public static void EnableGifCapture()
    {
        CaptureEnabled = true;
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.GIFCapture, true);
        // Resetting the counters makes the fresh ring count as empty until new frames arrive.
        FramesCaptured = 0;
        bufferIndex = 0;
        if (Instance)
        {
            if (Instance.textureArray == null)
                Instance.textureArray = new RenderTexture[TotalCaptureFrames];
            for (int i = 0; i < TotalCaptureFrames; i++)
                Instance.textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32);
        }
    }

    public static void DisableGifCapture()
    {
        CaptureEnabled = false;
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.GIFCapture, false);

        // Leaving textureArray null makes CaptureFrame skip writes and GetRenderTexture return
        // null.
        if (Instance)
        {
            if (Instance.textureArray != null)
            {
                for (int i = 0; i < TotalCaptureFrames; i++)
                {
                    DestroyImmediate(Instance.textureArray[i]);
                    Instance.textureArray[i] = null;
                }
                Instance.textureArray = null;
            }
        }
    }

    public RenderTexture GetRenderTexture(int index)
    {
        if (textureArray != null && index >= 0 && index < textureArray.Length)
            return textureArray[index];

        return null;
    }

    ////////////////////////////////////////////////////////
    public static void CaptureFrame(RenderTexture source)
    {
        if (Instance && Instance.textureArray != null)
        {
            // Overwrites the oldest slot once the ring is full, then moves bufferIndex on with
            // wraparound.
            Graphics.Blit(source, Instance.textureArray[bufferIndex]);
            bufferIndex = (bufferIndex + 1) % TotalCaptureFrames;
            FramesCaptured++;
        }
    }

    ////////////////////////////////////////////////////////
    public static int GetFirstIndexOfReplay()
    {
        // Before the ring fills, slot 0 holds the oldest frame.
        if (FramesCaptured >= TotalCaptureFrames)
            return bufferIndex;
        else
            return 0;
    }

    ////////////////////////////////////////////////////////
    public static Texture2D[] GetTextures(int firstFrame, int lastFrame)
    {
        int totalFrames;
        // The count includes both ends; a wrapped span such as first near the end and last 5 gives
        // ring length minus (first - 5) plus 1.
        if (lastFrame >= firstFrame)
            totalFrames = lastFrame - firstFrame + 1;
        else
            totalFrames = TotalCaptureFrames - (firstFrame - lastFrame) + 1;
        // ReadPixels reads from RenderTexture.active, so the active target is switched per frame
        // and the caller's target is restored afterwards.
        RenderTexture prevActiveRT = RenderTexture.active;

        Rect captureArea = new Rect(0f, 0f, CaptureWidth, CaptureHeight);
        Texture2D[] textures = new Texture2D[totalFrames];
        var croppedSize = TextureSizeForCurrentRatio();
        int frame = firstFrame;
        for (int i = 0; i < totalFrames; i++)
        {
            textures[i] = new Texture2D(CaptureWidth, CaptureHeight, TextureFormat.RGB24, false);
            RenderTexture.active = Instance.textureArray[frame];
            textures[i].ReadPixels(captureArea, 0, 0);
            textures[i].Apply();

            // When the screen is not 16:9, each copied frame is passed to TextureScale.Bilinear
            // with the size from TextureSizeForCurrentRatio.
            if (croppedSize.x != CaptureWidth || croppedSize.y != CaptureHeight)
            {
                TextureScale.Bilinear(textures[i], Mathf.RoundToInt(croppedSize.x), Mathf.RoundToInt(croppedSize.y));
            }
            frame = (frame + 1) % TotalCaptureFrames;
        }

        RenderTexture.active = prevActiveRT;
        return textures;
    }

    public static void PipeWrite(byte[] frameData)
    {
    }

    public static void OpenPipe()
    {
    }

    public static void OpenPipe(string file)
    {
    }

    public static void ClosePipe()
    {
    }
}
