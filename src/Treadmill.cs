using UnityEngine;

public class Treadmill : MonoBehaviour
{
	const int BeltMaterialIndex = 2;

	private Vector2 beltTextureOffset;

	private float offsetSpeed = -2f;

	// Separate material instance so we don't change the offset of the matrial on every belt now that it's the same material
	private Material beltMaterial;

	private void OnEnable()
	{
		var meshRenderer = GetComponent<MeshRenderer>();
		// Create an instance of the belt material
		var sharedMaterials = meshRenderer.sharedMaterials;
		// Instancing the material means this belt's scrolling offset never touches other renderers
		// sharing the asset.
		beltMaterial = new Material(sharedMaterials[BeltMaterialIndex]);
		sharedMaterials[BeltMaterialIndex] = beltMaterial;

		// Assign them to the mesh
		meshRenderer.sharedMaterials = sharedMaterials;
	}

	private void OnDestroy()
	{
		if (beltMaterial)
		{
			// The instance was made with new Material, so it must be destroyed here or it leaks.
			DestroyImmediate(beltMaterial);
			beltMaterial = null;
		}
	}

	private void Update()
	{
		// At -2 per second the offset grows without bound; texture wrapping keeps the look
		// continuous.
		beltTextureOffset.y += offsetSpeed * Time.deltaTime;
		beltMaterial.mainTextureOffset = beltTextureOffset;
	}
}
