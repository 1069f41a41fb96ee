/*
 * Keeps this object's rotation equal to the main camera's rotation each late update, in edit mode
 * as well as play mode, and removes the component while a LevelEditorPlay instance exists.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class LevelEditorMatchCamera : MonoBehaviour
{
	private void Awake()
	{
		if (LevelEditorPlay.Instance)
		{
			global::UnityEngine.Object.Destroy(this);
		}
	}

	private void Start()
	{
		if (LevelEditorPlay.Instance && Application.isPlaying)
		{
			global::UnityEngine.Object.Destroy(this);
			return;
		}
		this.editorCameraTransform = Camera.main.transform;
		base.transform.rotation = this.editorCameraTransform.rotation;
	}

	public void LateUpdate()
	{
		if (this.editorCameraTransform)
		{
			base.transform.rotation = this.editorCameraTransform.rotation;
		}
	}

	/// <summary>
	/// Reads Camera.main directly, so it works even when Start has not cached the camera transform.
	/// </summary>
	public void Force()
	{
		base.transform.rotation = Camera.main.transform.rotation;
	}

	private Transform editorCameraTransform;
}
