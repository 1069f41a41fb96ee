/*
 * Gives one object its own copy of its mesh with scaled UVs, leaving the previously shared mesh
 * untouched. Each Set call swaps in a fresh copy and destroys the previous one, and OnDestroy
 * frees the last copy.
 */
using System;
using UnityEngine;

public class LevelEditorChangeUVs : MonoBehaviour
{
	public void Set(float uvX, float uvY)
	{
		Mesh previousMesh = this.customMesh;
		this.customMesh = new Mesh();
		Mesh sharedMesh = this.meshFilter.sharedMesh;
		this.customMesh.vertices = sharedMesh.vertices;
		int uvCount = sharedMesh.uv.Length;
		// The scale is relative to the last call because the source is the previous copy. Set(2,1)
		// doubles the original UVs, and a later Set(3,1) scales them by 1.5, giving three times
		// the original.
		float scaleX = uvX / this.lastUVX;
		float scaleY = uvY / this.lastUVY;
		Vector2[] scaledUVs = new Vector2[uvCount];
		for (int i = 0; i < uvCount; i++)
		{
			Vector2 uv = sharedMesh.uv[i];
			uv.x *= scaleX;
			uv.y *= scaleY;
			scaledUVs[i] = uv;
		}
		this.customMesh.uv = scaledUVs;
		this.customMesh.normals = sharedMesh.normals;
		this.customMesh.tangents = sharedMesh.tangents;
		this.customMesh.triangles = sharedMesh.triangles;
		this.customMesh.bounds = sharedMesh.bounds;
		this.meshFilter.sharedMesh = this.customMesh;
		if (previousMesh != null)
		{
			UnityEngine.Object.DestroyImmediate(previousMesh);
		}
		this.lastUVX = uvX;
		this.lastUVY = uvY;
	}

	private void OnDestroy()
	{
		if (this.customMesh != null)
		{
			UnityEngine.Object.DestroyImmediate(this.customMesh);
			this.customMesh = null;
		}
	}

	public MeshFilter meshFilter;

	private Mesh customMesh;

	private float lastUVX = 1f;

	private float lastUVY = 1f;
}
