using UnityEngine;

/// <summary>
/// Camera overlay that lays texture over the screen while enabled.
/// </summary>
public class JALVIRIOScreenOverlay : MonoBehaviour
{
	public Texture texture;
}
