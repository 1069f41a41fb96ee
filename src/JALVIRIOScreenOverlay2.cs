using UnityEngine;

/// <summary>
/// Camera overlay that cross-fades two textures over the screen; intensity (0 to 1) is the blend
/// between them.
/// </summary>
public class JALVIRIOScreenOverlay2 : MonoBehaviour
{
	public Texture texture;
	public Texture texture2;
	public float intensity;
}
