/*
 * Drives one fade shared through statics. Each LateUpdate moves FadeValue toward CrossFadeTarget
 * at CrossFadeSpeed per second, and SnapToValue sets both at once to skip the transition. The
 * component also has a helper that builds a material from a shader, and it frees that material
 * when it is disabled or destroyed.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class FadeScreen : MonoBehaviour
{
	private void CreateMaterials()
	{
	}

	private void OnDisable()
	{
		if (this.fadeScreenMaterial != null)
		{
			UnityEngine.Object.DestroyImmediate(this.fadeScreenMaterial);
			this.fadeScreenMaterial = null;
		}
	}

	private void OnDestroy()
	{
		if (this.fadeScreenMaterial != null)
		{
			UnityEngine.Object.DestroyImmediate(this.fadeScreenMaterial);
			this.fadeScreenMaterial = null;
		}
	}

	/// <summary>
	/// Returns the given material if the shader is supported and already in use. If the shader is
	/// missing or unsupported, it returns null and disables the component; otherwise it builds a
	/// new material that is not saved with the scene.
	/// </summary>
	private Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
	{
		if (!s)
		{
			Debug.Log("Missing shader in " + this.ToString());
			base.enabled = false;
			return null;
		}
		if (s.isSupported && m2Create && m2Create.shader == s)
		{
			return m2Create;
		}
		if (!s.isSupported)
		{
			this.NotSupported();
			Debug.Log(string.Concat(new string[]
			{
				"The shader ",
				s.ToString(),
				" on effect ",
				this.ToString(),
				" is not supported on this platform!"
			}));
			return null;
		}
		m2Create = new Material(s);
		m2Create.hideFlags = HideFlags.DontSave;
		if (m2Create)
		{
			return m2Create;
		}
		return null;
	}

	private void NotSupported()
	{
		base.enabled = false;
		this.isSupported = false;
	}

	public static void SnapToValue(float value)
	{
		FadeScreen.CrossFadeTarget = value;
		FadeScreen.FadeValue = value;
	}

	public void Start()
	{
		this.CreateMaterials();
	}

	private void LateUpdate()
	{
		// When SuperhotMaterials.DoSuperhot is set, unscaled time is used, so the fade ignores
		// Time.timeScale.
		float deltaTime = SuperhotMaterials.DoSuperhot ? Time.unscaledDeltaTime : Time.deltaTime;
		if (FadeScreen.CrossFadeTarget > FadeScreen.FadeValue)
		{
			// E.g. moving from 0 toward 1 at speed 1, a half-second frame brings the value to 0.5;
			// any overshoot is clamped to the target.
			FadeScreen.FadeValue += deltaTime * FadeScreen.CrossFadeSpeed;
			if (FadeScreen.FadeValue > FadeScreen.CrossFadeTarget)
			{
				FadeScreen.FadeValue = FadeScreen.CrossFadeTarget;
				return;
			}
		}
		else
		{
			FadeScreen.FadeValue -= deltaTime * FadeScreen.CrossFadeSpeed;
			if (FadeScreen.FadeValue < FadeScreen.CrossFadeTarget)
			{
				FadeScreen.FadeValue = FadeScreen.CrossFadeTarget;
			}
		}
	}

	private bool isSupported = true;

	public Shader fadeScreenShader;

	private Material fadeScreenMaterial;

	public static float FadeValue = 0f;

	public static float CrossFadeSpeed = 1f;

	public static float CrossFadeTarget = 0f;

	public float fadeValue = -1f;
}
