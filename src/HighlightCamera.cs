/*
 * Renders this camera into a render texture three quarters the size of the screen and hands that
 * texture to the screen overlay. LateUpdate turns the camera and overlay on only while
 * IsRequiredThisFrame reports a need, and rebuilds the texture when the screen size changes.
 * OnEnable registers an antialiasing quality handler, which OnDisable removes.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityStandardAssets.CinematicEffects;

public class HighlightCamera : MonoBehaviour
{
	public JALVIRIOScreenOverlay screenOverlay;

	private RenderTexture tempRT;

	private Camera thisCamera;

	private AntiAliasing antiAliasing;

	private void OnEnable()
	{
		thisCamera = GetComponent<Camera>();
		thisCamera.enabled = true;
		antiAliasing = GetComponent<AntiAliasing>();
		GraphicsManager.AddQualityChangeHandler(GraphicsManager.GraphicsOption.Antialiasing, AntialiasingSettingChanged);
		tempRT = new RenderTexture((int)(Screen.width * 0.75f), (int)(Screen.height * 0.75f), 0, RenderTextureFormat.ARGB32);
		thisCamera.targetTexture = tempRT;
		screenOverlay.texture = tempRT;
		screenOverlay.enabled = true;
	}

	public bool IsRequiredThisFrame()
	{
		// When there is no main player, the highlight pass stays on.
		if (EntityManager.MainPlayer == null)
		{
			return true;
		}
		if (EntityManager.HighlightedWeapon || EntityManager.HighlightedButton || EntityManager.MainPlayer.raging || EntityManager.MainPlayer.stoneSkin || (NetworkManager.IsMultiplayer && NetPlayerManager.Instance.IsANetPlayerBerserk()))
		{
			return true;
		}
		return false;
	}

	private void LateUpdate()
	{
		bool isRequired = IsRequiredThisFrame();
		if (thisCamera.enabled && !isRequired)
		{
			thisCamera.enabled = false;
			screenOverlay.enabled = false;
		}
		else if (!thisCamera.enabled && isRequired)
		{
			thisCamera.enabled = true;
			screenOverlay.enabled = true;
		}
		// Because && binds tighter than ||, a height mismatch alone rebuilds the texture even
		// while the camera is off; at 1920x1080 the target size is 1440x810.
		if (thisCamera.enabled && tempRT.width != (int)(Screen.width * 0.75f) || tempRT.height != (int)(Screen.height * 0.75f))
		{
			// The camera is detached before the texture is destroyed, so it is not left targeting
			// the destroyed texture.
			thisCamera.targetTexture = null;
			Object.DestroyImmediate(tempRT);
			tempRT = null;
			tempRT = new RenderTexture((int)(Screen.width * 0.75f), (int)(Screen.height * 0.75f), 0, RenderTextureFormat.ARGB32);
			thisCamera.targetTexture = tempRT;
			screenOverlay.texture = tempRT;
		}
	}

	private void OnDisable()
	{
		if (thisCamera)
		{
			thisCamera.targetTexture = null;
		}
		Object.DestroyImmediate(tempRT);
		GraphicsManager.RemoveQualityChangeHandler(GraphicsManager.GraphicsOption.Antialiasing, AntialiasingSettingChanged);
	}

	[SkipRename]
	private void AntialiasingSettingChanged(GraphicsManager.GraphicsOption graphicsOption, int newQuality)
	{
		// Quality 2 or above selects SMAA, 1 selects FXAA, and any lower value turns antialiasing
		// off.
		if (newQuality >= 2)
		{
			antiAliasing.method = AntiAliasing.Method.Smaa;
			antiAliasing.enabled = true;
		}
		else if (newQuality == 1)
		{
			antiAliasing.method = AntiAliasing.Method.Fxaa;
			antiAliasing.enabled = true;
		}
		else
		{
			antiAliasing.enabled = false;
		}
	}
}
