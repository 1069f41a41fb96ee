/*
 * Finds which meshes lie inside each of the six cube faces around a point light, so those faces
 * can be marked for shadow redraw. For each face flagged in checkFaces, a child object carries a
 * convex trigger collider shaped as a square-based frustum reaching to the light's range and
 * turned toward that face. Trigger enter and exit events fill a MeshFilter list per face and set
 * that face's requiresRender flag and the renderer's Modified flag. PostShadowRender then keeps a
 * flag set only while its list is non-empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(AdvancedLight))]
public class AdvancedLightDynamicRenderer : MonoBehaviour
{
	/// <summary>
	/// Scaling a normalised (±1, ±1, 1) corner by d times this value gives (±d, ±d, d), so the near
	/// and far planes sit at exactly z = d.
	/// </summary>
	private const float AngleSinCornerInv = 1.732050807568877f;
	public int triggerLayer = 0;
	
	private static Vector3 Vec3Zero = new Vector3();

	private static Vector3 TopLeft = new Vector3(-1, 1, 1).normalized;
	private static Vector3 TopRight = new Vector3(1, 1, 1).normalized;
	private static Vector3 BottomLeft = new Vector3(-1, -1, 1).normalized;
	private static Vector3 BottomRight = new Vector3(1, -1, 1).normalized;

	[System.NonSerialized]
	public List<MeshFilter>[] renderersInDirections;
	[System.NonSerialized]
	public bool[] requiresRender;
		
	/// <summary>
	/// Each rotation turns the frustum mesh, built along local +Z, toward one cube face, in the
	/// order +X, -X, +Y, -Y, +Z, -Z.
	/// </summary>
	static Quaternion[] FaceRotations = new Quaternion[]
	{
		Quaternion.LookRotation(Vector3.right, Vector3.up), 		//px ok
		Quaternion.LookRotation(Vector3.left, Vector3.up), 			//nx ok
		Quaternion.LookRotation(Vector3.up, Vector3.back), 			//py ok (pz)
		Quaternion.LookRotation(Vector3.down, Vector3.forward), 	//ny ok (nz)
		Quaternion.LookRotation(Vector3.forward, Vector3.up), 		//pz ok (py)
		Quaternion.LookRotation(Vector3.back, Vector3.up), 			//nz ok (ny)
	};

	private AdvancedLight parentLight;
	private Mesh frustumMesh;
	private AdvancedLightDynamicTrigger[] childTriggers;

	[BitMask(typeof(AdvancedLight.ShadowCubemapFace))]
	public AdvancedLight.ShadowCubemapFace checkFaces = AdvancedLight.ShadowCubemapFace.PositiveX | AdvancedLight.ShadowCubemapFace.NegativeX | AdvancedLight.ShadowCubemapFace.PositiveY | AdvancedLight.ShadowCubemapFace.NegativeY | AdvancedLight.ShadowCubemapFace.PositiveZ | AdvancedLight.ShadowCubemapFace.NegativeZ;
	public bool drawRendersInNeighbouringFaces = true;
	public bool overrideLightsDynamicFaceList = true;
	public bool checkRenderersShadowCastSetting = true;

	void OnEnable()
	{
		// With the quality setting off, the component disables itself and allocates none of the
		// per-face data, so the other methods must not be called.
		if (AdvancedLight.QualityAllowDynamicRenderersShadows)
		{
			parentLight = GetComponent<AdvancedLight>();
			parentLight.dynamicShadowRenderer = this;

			childTriggers = new AdvancedLightDynamicTrigger[6];
			renderersInDirections = new List<MeshFilter>[6];
            requiresRender = new bool[6];
			for (int i = 0; i < 6; ++i)
			{
				renderersInDirections[i] = new List<MeshFilter>();
			}

			CreateFrustumMesh();
		}
		else
		{
			enabled = false;
		}
	}

	void OnDisable()
	{
		if (frustumMesh != null)
		{
			DestroyImmediate(frustumMesh);
		}
	}

	public void CreateFrustumMesh()
	{
		// With range 10, the far corners land at (±10, ±10, 10) and the near corners at (±0.01,
		// ±0.01, 0.01): a 90 degree pyramid slice covering one cube face.
		const float near = 0.01f * AngleSinCornerInv;
        float far = parentLight.m_Range * AngleSinCornerInv;

        Vector3[] vertices = new Vector3[8];
        int[] triangles = new int[36];

		vertices[0] = TopLeft * near;
		vertices[1] = TopRight * near;
		vertices[2] = BottomRight * near;
		vertices[3] = BottomLeft * near;

		vertices[4] = TopLeft * far;
		vertices[5] = TopRight * far;
		vertices[6] = BottomRight * far;
		vertices[7] = BottomLeft * far;

		#region triangles
		// Triangles 0 to 11 close the near and far caps with opposite winding, and 12 to 35 form
		// the four sides, so the eight vertices make one closed convex solid for the collider.
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;

		triangles[3] = 0;
		triangles[4] = 2;
		triangles[5] = 3;

		triangles[6] = 4;
		triangles[7] = 6;
		triangles[8] = 5;

		triangles[9] = 4;
		triangles[10] = 7;
		triangles[11] = 6;

		triangles[12] = 4;
		triangles[13] = 0;
		triangles[14] = 3;

		triangles[15] = 4;
		triangles[16] = 3;
		triangles[17] = 7;

		triangles[18] = 1;
		triangles[19] = 5;
		triangles[20] = 6;

		triangles[21] = 1;
		triangles[22] = 6;
		triangles[23] = 2;

		triangles[24] = 0;
		triangles[25] = 4;
		triangles[26] = 5;

		triangles[27] = 0;
		triangles[28] = 5;
		triangles[29] = 1;

		triangles[30] = 2;
		triangles[31] = 6;
		triangles[32] = 7;

		triangles[33] = 2;
		triangles[34] = 7;
		triangles[35] = 3;
		#endregion

		if (frustumMesh == null)
		{
			frustumMesh = new Mesh();
		} else
		{
			// Reusing the mesh object keeps the reference that existing triggers already hold; the
			// old data is cleared before the new arrays are set.
			frustumMesh.Clear();
		}

		frustumMesh.vertices = vertices;
		frustumMesh.triangles = triangles;

		vertices = null;
		triangles = null;

		// Re-applied after every rebuild so each collider takes up the new shape, for example
		// after the light's range changes.
		AssignTriggers();
	}

	public void AssignTriggers()
	{
		for (int i = 0; i < 6; ++i)
		{
			// Example: i = 2 tests bit 4, and a set bit uses slot 2 of the trigger, rotation and
			// renderer arrays; faces with a clear bit get no trigger and their lists stay empty.
			int bitValue = 1 << i;
			if ((checkFaces & (AdvancedLight.ShadowCubemapFace)bitValue) == (AdvancedLight.ShadowCubemapFace)bitValue)
			{
				if (childTriggers[i] == null)
				{
					childTriggers[i] = CreateTriggerChild(i, FaceRotations[i]);
				}

				childTriggers[i].AssignMesh(frustumMesh);
			}
		}
	}

	public void ObjectEnteredFrustum(int triggerIndex, Collider colliderOfObject)
	{
		// Every MeshFilter under the collider's object is taken, so one collider can add many
		// meshes.
		MeshFilter[] renderers = colliderOfObject.GetComponentsInChildren<MeshFilter>();

		List<MeshFilter> renderersList = renderersInDirections[triggerIndex];

		int rendererCount = renderers.Length;
		for (int i = 0; i < rendererCount; ++ i)
		{
			MeshFilter meshFilter = renderers[i];

            //if renderer does not cast shadows, exclude it
			if (checkRenderersShadowCastSetting)
			{
                MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
                // A MeshRenderer that is missing, disabled or set to cast no shadows leaves its
                // mesh off the list.
                if (meshRenderer == null ||meshRenderer.enabled == false || meshRenderer.shadowCastingMode == ShadowCastingMode.Off)
                {
                    continue;
                }
			}

            // The check keeps a mesh listed once even when several colliders of the same object
            // enter the same face.
            if (!renderersList.Contains(meshFilter))
			{
				renderersList.Add(meshFilter);
			}
		}
		requiresRender[triggerIndex] = true;
        AdvancedLightRenderer.Modified = true;
	}

	public void ObjectExitedFrustum(int triggerIndex, Collider colliderOfObject)
	{
		MeshFilter[] renderers = colliderOfObject.GetComponentsInChildren<MeshFilter>();
        List<MeshFilter> renderersList = renderersInDirections[triggerIndex];

        int rendererCount = renderers.Length;
		for (int i = 0; i < rendererCount; ++i)
		{
            if (renderersList.Contains(renderers[i]))
			{
				renderersList.Remove(renderers[i]);
			}
		}
		// The face is flagged even when its list becomes empty, so it is redrawn once without the
		// object before PostShadowRender clears the flag.
		requiresRender[triggerIndex] = true;
        AdvancedLightRenderer.Modified = true;
	}

	private AdvancedLightDynamicTrigger CreateTriggerChild(int triggerIndex, Quaternion rotation, bool forceRotation = true)
	{ 
		GameObject child = new GameObject();
		Transform childTransform = child.transform;
		childTransform.parent = transform;
		childTransform.localPosition = Vec3Zero;
		// World rotation is set here; the trigger's LateUpdate keeps re-applying it while
		// forceRotation is true.
		childTransform.rotation = rotation;

		AdvancedLightDynamicTrigger trigger = child.AddComponent<AdvancedLightDynamicTrigger>();
		trigger.parentRenderer = this;
		trigger.triggerIndex = triggerIndex;
		trigger.forceRotation = forceRotation;
		trigger.forcedRotation = rotation;
		// The layer decides, through the physics layer settings, which colliders can raise trigger
		// events on this face.
		trigger.gameObject.layer = triggerLayer;
		trigger.enabled = forceRotation;

		return trigger;
	}

	public void PostShadowRender()
	{
		for (int i = 0; i < 6; ++i)
		{
			// Faces that still hold meshes stay flagged, so they are redrawn after every shadow
			// pass; emptied faces drop out.
			requiresRender[i] = renderersInDirections[i].Count > 0;
		}
	}

	public bool RequiresRender()
	{
		for (int i = 0; i < 6; ++i)
		{
			if (requiresRender[i]) return true;
		}
		return false;
	}

	public bool FaceRequiresRender(int faceIndex)
	{
		// With the option on, a face also needs drawing when any of its four neighbours listed in
		// AdvancedLight.NeighbouringFaces is flagged.
		if (drawRendersInNeighbouringFaces)
		{
			if (requiresRender[faceIndex]) return true;
			for (int i = 0; i < 4; ++i)
			{
				if (requiresRender[AdvancedLight.NeighbouringFaces[faceIndex][i]]) return true;
				
			}
			return false;
		}
		return requiresRender[faceIndex];
	}

    public bool HasRenderers
    {
        // Unlike RequiresRender, this looks at the list contents rather than the dirty flags.
        get
        {
            for (int i = 0; i < 6; ++i)
            {
                if (renderersInDirections[i].Count > 0) return true;
            }
            return false;
        }
    }

	private static bool IsNull(Renderer r)
	{
		return r == null;
	}
}
