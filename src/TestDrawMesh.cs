/*
 * Each LateUpdate renders the meshes of drawRenderers into all six faces of a 512-pixel float cube
 * render texture, seen from this object's position through a 90-degree square projection. A
 * temporary material holding that position and the inverse far-clip distance is set as the active
 * pass and destroyed after drawing. The render target and GL matrices that were active before are
 * then restored.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class TestDrawMesh : MonoBehaviour
{
	public Renderer[] drawRenderers;

	public RenderTexture dynamicShadowRT;

	/// <summary>
	/// LateUpdate indexes this array through a cast to CubemapFace, so the order must stay +X, -X,
	/// +Y, -Y, +Z, -Z.
	/// </summary>
	private static Quaternion[] FaceRotations = new Quaternion[6]
	{
		Quaternion.LookRotation(Vector3.right, Vector3.up),
		Quaternion.LookRotation(Vector3.left, Vector3.down),
		Quaternion.LookRotation(Vector3.up, Vector3.back),
		Quaternion.LookRotation(Vector3.down, Vector3.forward),
		Quaternion.LookRotation(Vector3.forward, Vector3.up),
		Quaternion.LookRotation(Vector3.back, Vector3.down)
	};

	private void LateUpdate()
	{
		// Any texture that is not 512 wide gets replaced.
		if (dynamicShadowRT == null || dynamicShadowRT.width != 512)
		{
			dynamicShadowRT = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGBFloat);
			dynamicShadowRT.dimension = TextureDimension.Cube;
			dynamicShadowRT.isPowerOfTwo = true;
			dynamicShadowRT.filterMode = FilterMode.Bilinear;
			dynamicShadowRT.useMipMap = false;
			dynamicShadowRT.autoGenerateMips = false;
			dynamicShadowRT.hideFlags = HideFlags.HideAndDontSave;
			dynamicShadowRT.wrapMode = TextureWrapMode.Clamp;
			dynamicShadowRT.Create();
		}
		Material material = new Material(Shader.Find("Hidden/AdvancedPointLightDepthCombine"));
		material.SetVector("_CustomLightPositionRange", new Vector4(base.transform.position.x, base.transform.position.y, base.transform.position.z, 1f / base.GetComponent<Camera>().farClipPlane));
		material.SetPass(0);
		RenderTexture active = RenderTexture.active;
		GL.PushMatrix();
		GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(Matrix4x4.Perspective(90f, 1f, 0.01f, 100f), renderIntoTexture: true));
		for (int i = 0; i < 6; i++)
		{
			Graphics.SetRenderTarget(dynamicShadowRT, 0, (CubemapFace)i);
			GL.Clear(clearDepth: true, clearColor: true, Color.black);
			Matrix4x4 matrix4x = Matrix4x4.TRS(base.transform.position, FaceRotations[i], Vector3.one).inverse;
			// The negative Z scale turns the face's look direction into the -Z forward that the
			// projection matrix expects.
			GL.modelview = Matrix4x4.TRS(default(Vector3), Quaternion.identity, new Vector3(1f, 1f, -1f)) * matrix4x;
			for (int j = 0; j < drawRenderers.Length; j++)
			{
				Graphics.DrawMeshNow(drawRenderers[j].GetComponent<MeshFilter>().sharedMesh, drawRenderers[j].transform.localToWorldMatrix);
			}
		}
		if (material)
		{
			Object.DestroyImmediate(material);
		}
		RenderTexture.active = active;
		GL.PopMatrix();
	}
}
