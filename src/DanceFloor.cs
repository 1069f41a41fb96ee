/*
 * Animates an emissive dance floor by playing sequences of floor textures frame by frame and
 * switching to another random sequence after a random span. Each frame goes to a private copy of
 * the floor material, to a global shader texture and to an optional DanceFloorLights. OnEnable
 * makes the material copy and caches shader property IDs, the Start coroutine runs the animation,
 * and LateUpdate publishes the floor's scale, position and world-to-local matrix as global shader
 * values every frame. In play mode with the LightsOut or Superhot modifier, the global floor
 * texture is set to the black texture and the component removes itself.
 */
using System;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class DanceFloor : MonoBehaviour
{
	private void OnEnable()
	{
		// The modifier check applies only in play mode, so the floor still sets up in the editor.
		if (Application.isPlaying && (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot, false)))
		{
			Shader.SetGlobalTexture(DanceFloor.Param_DanceFloorTexture, this.blackTexture);
			UnityEngine.Object.Destroy(this);
			return;
		}
		DanceFloor.EmissiveTextureID = Shader.PropertyToID("_EmissionMap");
		DanceFloor.ShaderProp_DanceFloorTexture = Shader.PropertyToID("_DanceFloorTexture");
		DanceFloor.ShaderProp_DanceFloorScale = Shader.PropertyToID("_DanceFloorScale");
		DanceFloor.ShaderProp_DanceFloorPosition = Shader.PropertyToID("_DanceFloorPosition");
		DanceFloor.ShaderProp_WorldToDanceFloor = Shader.PropertyToID("_WorldToDanceFloor");
		if (this.danceFloorSequences != null && this.danceFloorSequences.Length != 0)
		{
			this.numSequences = this.danceFloorSequences.Length;
		}
		// No sequences or no renderer disables the component, which also pauses the Start loop.
		if (this.numSequences == 0)
		{
			base.enabled = false;
			return;
		}
		if (this.danceFloorRenderer)
		{
			this.danceFloorRendererTransform = this.danceFloorRenderer.transform;
			// With a single material, that material is copied and replaced; otherwise slot 1 is
			// the one copied and replaced, and slot 0 keeps its original.
			if (this.danceFloorRenderer.sharedMaterials.Length == 1)
			{
				if (!this.danceFloorMaterial)
				{
					this.danceFloorMaterial = new Material(this.danceFloorRenderer.sharedMaterial);
				}
				this.danceFloorMaterial.EnableKeyword("_EMISSION");
				this.danceFloorRenderer.sharedMaterial = this.danceFloorMaterial;
				return;
			}
			// sharedMaterials returns a copy of the array, so a new array has to be built and
			// assigned for the change to reach the renderer.
			Material[] sharedMaterials = new Material[this.danceFloorRenderer.sharedMaterials.Length];
			sharedMaterials[0] = this.danceFloorRenderer.sharedMaterials[0];
			if (!this.danceFloorMaterial)
			{
				this.danceFloorMaterial = new Material(this.danceFloorRenderer.sharedMaterials[1]);
			}
			this.danceFloorMaterial.EnableKeyword("_EMISSION");
			sharedMaterials[1] = this.danceFloorMaterial;
			this.danceFloorRenderer.sharedMaterials = sharedMaterials;
			return;
		}
		base.enabled = false;
	}

	private void OnDestroy()
	{
		if (this.danceFloorMaterial)
		{
			UnityEngine.Object.DestroyImmediate(this.danceFloorMaterial);
		}
	}

	private IEnumerator Start()
	{
		float sequenceChangeTime = -1f;
		// numTextures starts at 0, so after the first frame the index wraps at once, and a
		// sequence is picked and its length read before the loop continues.
		int numTextures = 0;
		bool sequenceToChange = true;
		while (true)
		{
			if (!base.enabled)
			{
				yield return null;
				continue;
			}
			// Once the scheduled time passes, the switch is only marked here; it happens when the
			// current pass ends, so a running sequence plays through to its last texture.
			if (Time.time > sequenceChangeTime)
			{
				sequenceToChange = true;
			}
			this.currentFloorTexture = this.danceFloorSequences[this.currentSequence].floorTextures[this.textureIndex];
			this.danceFloorMaterial.SetTexture(DanceFloor.EmissiveTextureID, this.currentFloorTexture);
			Shader.SetGlobalTexture(DanceFloor.ShaderProp_DanceFloorTexture, this.currentFloorTexture);
			if (this.danceFloorLights != null)
			{
				this.danceFloorLights.SetLightColours(this.currentFloorTexture);
			}
			// Each frame is held for changeTextureFrequency seconds of scaled time, e.g. 1 second
			// per frame makes a 4-texture sequence take 4 seconds per pass.
			yield return new WaitForSeconds(this.changeTextureFrequency);
			this.textureIndex++;
			if (this.textureIndex >= numTextures)
			{
				this.textureIndex = 0;
				if (sequenceToChange)
				{
					sequenceToChange = false;
					sequenceChangeTime = Time.time + UnityEngine.Random.Range(this.danceFloorSequenceMinTime, this.danceFloorSequenceMaxTime);
					if (this.numSequences > 0)
					{
						int nextSequence = UnityEngine.Random.Range(0, this.numSequences);
						// With more than one sequence, the draw repeats until it differs from the
						// current one; with exactly one, that one is kept.
						while (nextSequence == this.currentSequence && this.numSequences > 1)
						{
							nextSequence = UnityEngine.Random.Range(0, this.numSequences);
						}
						this.currentSequence = nextSequence;
					}
					numTextures = this.danceFloorSequences[this.currentSequence].floorTextures.Length;
				}
			}
		}
	}

	private void LateUpdate()
	{
		// These are set every frame so shaders follow the floor if it moves or is rescaled.
		Shader.SetGlobalVector(DanceFloor.ShaderProp_DanceFloorScale, this.danceFloorRendererTransform.localScale);
		Shader.SetGlobalVector(DanceFloor.ShaderProp_DanceFloorPosition, base.transform.position);
		Shader.SetGlobalMatrix(DanceFloor.ShaderProp_WorldToDanceFloor, base.transform.worldToLocalMatrix);
	}

	public float changeTextureFrequency = 1f;

	public float danceFloorSequenceMinTime = 5f;

	public float danceFloorSequenceMaxTime = 15f;

	public Vector3 danceFloorSize = new Vector3(10f, 10f, 10f);

	private const string Param_DanceFloorTexture = "_DanceFloorTexture";

	private const string Param_DanceFloorScale = "_DanceFloorScale";

	private const string Param_DanceFloorPosition = "_DanceFloorPosition";

	private const string Param_WorldToDanceFloor = "_WorldToDanceFloor";

	private const string Param_EMISSION = "_EMISSION";

	private static int EmissiveTextureID;

	private static int ShaderProp_DanceFloorTexture;

	private static int ShaderProp_DanceFloorScale;

	private static int ShaderProp_DanceFloorPosition;

	private static int ShaderProp_WorldToDanceFloor;

	private int currentSequence;

	private int numSequences;

	public DanceFloor.DanceFloorSequence[] danceFloorSequences;

	private int textureIndex;

	private Texture2D currentFloorTexture;

	public Texture blackTexture;

	public Renderer danceFloorRenderer;

	private Transform danceFloorRendererTransform;

	public DanceFloorLights danceFloorLights;

	private Material danceFloorMaterial;

	[Serializable]
	public struct DanceFloorSequence
	{
		public Texture2D[] floorTextures;
	}
}
