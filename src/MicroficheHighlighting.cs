/*
 * Lights one menu panel at a time. Each Highlight method first clears everything, puts its
 * highlighted material on the shared renderer, enables its overlay renderer and sets a pulsing
 * amber emission. The component owns copies of five materials created on enable and destroyed on
 * destroy. The static highlightedButton is shared with MMButtonOptions and cleared whenever all
 * highlights are cleared.
 */
using UnityEngine;

public class MicroficheHighlighting : MonoBehaviour
{
    public Renderer optionExitRenderer;
	private int optionExitMaterialIndex = 1; // Both Options and Exit are defined on the second place in the materials array of optionExitRenderer.
	public Material optionsHighlightedMaterial, exitHighlightedMaterial;
	public Renderer optionsHighlightRenderer, exitHighlightRenderer;
	public Renderer prevHighlightRenderer, nextHighlightRenderer, playHighlightRenderer;
	public Renderer prevNextPlayRenderer;
	public Material prevHighlightedMaterial, nextHighlightedMaterial, playHighlightedMaterial;

	/// <summary>
	/// highlightColour2 is half of highlightColour in each channel; the pulse blends between the
	/// two.
	/// </summary>
	private static Color highlightColour = new Color(1f, 0.682f, 0f, 1f);
	private static Color highlightColour2 = new Color(0.5f, 0.341f, 0f, 1f);
	private static Color blackColour = new Color(0 / 255f, 0 / 255f, 0 / 255f, 255 / 255f);
	/// <summary>
	/// Recomputed every Update, and applied only when a Highlight method runs, which buttons do
	/// from LateUpdate each frame while selected.
	/// </summary>
	private Color highlightColourLerped;

	public static MMButtonOptions highlightedButton;

	private bool createdMaterials;
	/// <summary>
	/// Set in OnEnable; DeHighlightAll depends on it, so it is assigned before that call.
	/// </summary>
	private static int EmissiveColourID;


	private void OnEnable()
	{
	    highlightedButton = null;
	
		// Each field is replaced by its own copy, so the SetColor calls change this instance
		// rather than the material asset.
		optionsHighlightedMaterial = new Material(optionsHighlightedMaterial);
		exitHighlightedMaterial = new Material(exitHighlightedMaterial);
		prevHighlightedMaterial= new Material(prevHighlightedMaterial);
		nextHighlightedMaterial = new Material(nextHighlightedMaterial);
		playHighlightedMaterial = new Material(playHighlightedMaterial);

		optionsHighlightedMaterial.EnableKeyword("_EMISSION");
		exitHighlightedMaterial.EnableKeyword("_EMISSION");
		prevHighlightedMaterial.EnableKeyword("_EMISSION");
		nextHighlightedMaterial.EnableKeyword("_EMISSION");
		playHighlightedMaterial.EnableKeyword("_EMISSION");

		createdMaterials = true;

		EmissiveColourID = Shader.PropertyToID("_EmissionColor");

		DeHighlightAll();
	}

	private void OnDestroy()
	{
		if (createdMaterials)
		{
			createdMaterials = false;
			DestroyImmediate(optionsHighlightedMaterial);
			DestroyImmediate(exitHighlightedMaterial);
			DestroyImmediate(prevHighlightedMaterial);
			DestroyImmediate(nextHighlightedMaterial);
			DestroyImmediate(playHighlightedMaterial);
		}
	}

	public void HighlightOptions()
	{
		DeHighlightAll();

		// The sharedMaterials getter returns a copy of the array, so the edited array must be
		// assigned back to take effect.
		var m = optionExitRenderer.sharedMaterials;
		m[optionExitMaterialIndex] = optionsHighlightedMaterial;
		optionExitRenderer.sharedMaterials = m;

		optionsHighlightRenderer.enabled = true;
		optionsHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
	}

	public void HighlightExit()
	{
		DeHighlightAll();

		var m = optionExitRenderer.sharedMaterials;
		m[optionExitMaterialIndex] = exitHighlightedMaterial;
		optionExitRenderer.sharedMaterials = m;

		exitHighlightRenderer.enabled = true;
		exitHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
	}

	public void HighlightPrev()
	{
		DeHighlightAll();

		// Prev, Next and Play share this single renderer, and only one of their materials is shown
		// at a time.
		prevNextPlayRenderer.sharedMaterial = prevHighlightedMaterial;

		prevHighlightRenderer.enabled = true;
		prevHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
	}

	public void HighlightNext()
	{
		DeHighlightAll();

		prevNextPlayRenderer.sharedMaterial = nextHighlightedMaterial;

		nextHighlightRenderer.enabled = true;
		nextHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
	}

	public void HighlightPlay()
	{
		DeHighlightAll();

		prevNextPlayRenderer.sharedMaterial = playHighlightedMaterial;

		playHighlightRenderer.enabled = true;
		playHighlightedMaterial.SetColor(EmissiveColourID, highlightColourLerped);
	}

	public void DeHighlightAll()
	{
	    highlightedButton = null;
	
		optionsHighlightRenderer.enabled = false;
		exitHighlightRenderer.enabled = false;

		prevHighlightRenderer.enabled = false;
		nextHighlightRenderer.enabled = false;
		playHighlightRenderer.enabled = false;

		// A black emission turns the glow off on every copy.
		optionsHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
		exitHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
		prevHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
		nextHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
		playHighlightedMaterial.SetColor(EmissiveColourID, blackColour);
	}

	private void Update()
	{
		// PingPong(0.4t, 1) rises from 0 to 1 in 2.5 s and falls back, giving a 5 s pulse; at t =
		// 1.25 it is 0.5, giving (0.75, 0.511, 0).
		highlightColourLerped = Color.Lerp(highlightColour, highlightColour2, Mathf.PingPong((Time.time * 0.4f), 1.0f));
	}

	public void ReEnableButton(MMButtonOptions button)
	{
		StartCoroutine(ReEnableButtonRoutine(button));
	}

	/// <summary>
	/// Waits one frame before re-enabling the button.
	/// </summary>
	private System.Collections.IEnumerator ReEnableButtonRoutine(MMButtonOptions button)
	{
		yield return null;

		button.enabled = true;
	}
}
