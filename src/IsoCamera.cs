/*
 * Runs the level editor's camera. OnEnable publishes this component and its camera through static
 * fields that other editor code reads, and outside code calls DoUpdate once per frame with the
 * current camera mode. In Iso mode, mouse motion becomes world-space pan deltas. The scroll wheel
 * changes the orthographic size, right mouse orbits around the floor point at screen centre (with
 * WASD panning while held), and middle mouse drags the view. In other modes the mouse world
 * position and delta come straight from ScreenToWorldPoint. LateUpdate stores the mouse position,
 * so each delta in DoUpdate is the movement since the previous frame. Floor points come from
 * raycasts against the zeroPlane collider.
 */
using System;
using UnityEngine;

public class IsoCamera : MonoBehaviour
{
	private void OnEnable()
	{
		IsoCamera.Current = this;
		IsoCamera.CurrentCamera = this.isoCamera;
	}

	private void OnDestroy()
	{
		IsoCamera.CurrentCamera = null;
		IsoCamera.Current = null;
	}

	private void Start()
	{
		this.previousMousePosition = InputSystem.GetMousePosition();
		this.CalculateScreenToWorld();
	}

	public void DoUpdate(LevelEditor.CamMode camMode)
	{
		GameManager.InMenu = true;

		if (!LevelEditorUI.MenuOverlayActive)
		{
			Vector2 mousePosition = InputSystem.GetMousePosition();

			if (camMode == LevelEditor.CamMode.Iso)
			{
				this.mousePositionDelta = mousePosition - this.previousMousePosition;
				// screenToWorld is world units per pixel. With size 10 on a 1080-pixel-high screen
				// it is 20/1080 ≈ 0.0185, so a 100-pixel move gives about 1.85 units. Horizontal
				// motion maps onto the camera's right axis and vertical motion onto its forward
				// axis.
				this.mousePositionDeltaWorldSpace = base.transform.right * this.mousePositionDelta.x * this.screenToWorld;
				this.mousePositionDeltaWorldSpace += base.transform.forward * this.mousePositionDelta.y * this.screenToWorld;

				// Viewport coordinates run from 0 to 1, so the pixel position is divided by the
				// screen size before the floor raycast.
				this.mousePositionWorldSpace = this.GetFloorPositionAtViewport(mousePosition.x / Screen.width, mousePosition.y / Screen.height);

				if (!LevelEditorUI.MouseObscured)
				{
					float scroll = InputSystem.GetMouseScrollWheel();
					if (scroll != 0f)
					{
						// The scroll value is subtracted, so a positive scroll zooms in, and the
						// result is clamped to 2..50. For example, size 2.3 with scroll 1 becomes
						// 1.3, which clamps to 2. screenToWorld depends on the size, so it must be
						// recomputed here or later pan deltas would use the old scale.
						this.isoCamera.orthographicSize = Mathf.Clamp(this.isoCamera.orthographicSize - scroll, IsoCamera.MinOrthoSize, IsoCamera.MaxOrthoSize);
						this.CalculateScreenToWorld();
					}

					if (Input.GetMouseButton(1))
					{
						// The pivot is the floor point under the screen centre and the axis is
						// world up. Each pixel of horizontal movement turns the view 0.25 degrees,
						// so 40 pixels turn it 10 degrees.
						base.transform.RotateAround(this.GetFloorPositionAtViewport(0.5f, 0.5f), PrideTor.Vector3Up, IsoCamera.RotationSpeed * this.mousePositionDelta.x);

						if (!LevelEditorUI.Instance.IsUIFocused())
						{
							// Speeds are in units per second and are scaled by deltaTime. Opposite
							// keys cancel each other, and the movement follows the camera's own
							// right and forward axes.
							float keySpeed = ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? IsoCamera.KeyPanFastSpeed : IsoCamera.KeyPanSpeed);
							Vector3 translate = base.transform.right * (Input.GetKey(KeyCode.D) ? keySpeed : 0f) * Time.deltaTime;
							translate += base.transform.right * (Input.GetKey(KeyCode.A) ? -keySpeed : 0f) * Time.deltaTime;
							translate += base.transform.forward * (Input.GetKey(KeyCode.W) ? keySpeed : 0f) * Time.deltaTime;
							translate += base.transform.forward * (Input.GetKey(KeyCode.S) ? -keySpeed : 0f) * Time.deltaTime;
							base.transform.position += translate;
						}
					}
					if (Input.GetMouseButton(2))
					{
						// Subtracting the delta moves the camera against the mouse motion, so the
						// scene appears to follow the cursor.
						base.transform.position -= this.mousePositionDeltaWorldSpace;
					}
				}
			}
			else
			{
				this.mousePositionDelta = mousePosition - this.previousMousePosition;
				this.mousePositionWorldSpace = IsoCamera.CurrentCamera.ScreenToWorldPoint(mousePosition);
				// The delta is the difference of two unprojected points, the current mouse
				// position and the one stored last frame.
				this.mousePositionDeltaWorldSpace = this.mousePositionWorldSpace - IsoCamera.CurrentCamera.ScreenToWorldPoint(this.previousMousePosition);
			}

			// Toggle grid on/off
			if (!LevelEditorUI.Instance.IsUIFocused())
			{
				if (Input.GetKeyDown(KeyCode.G))
				{
					LevelEditorGrid.ShowGrid = !LevelEditorGrid.ShowGrid;
				}
				if (LevelEditorGrid.ShowGrid)
				{
					if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
					{
						LevelEditorGrid.DecreaseGridSize();
					}
					if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
					{
						LevelEditorGrid.IncreaseGridSize();
					}
				}
			}
		}
	}

	private void LateUpdate()
	{
		this.previousMousePosition = InputSystem.GetMousePosition();
	}

	private void CalculateScreenToWorld()
	{
		// Orthographic size is half the visible height in world units, so doubling it and dividing
		// by the pixel height gives units per pixel.
		this.screenToWorld = this.isoCamera.orthographicSize / Screen.height * 2f;
	}

	public Vector3 WorldMouse(Vector3 point)
	{
		// The point's screen-space z is used as the depth, so the result lies at the same camera
		// depth as the given point.
		float dist = IsoCamera.CurrentCamera.WorldToScreenPoint(point).z;
		Vector2 mouse = InputSystem.GetMousePosition();
		Vector3 v = new Vector3(mouse.x, mouse.y, dist);
		return IsoCamera.CurrentCamera.ScreenToWorldPoint(v);
	}

	public Vector3 WorldMouseDelta(Vector3 point)
	{
		// Unlike WorldMouse, the depth here is the straight-line distance from the camera to the
		// point, not its screen-space z.
		float dist = Vector3.Distance(point, IsoCamera.CurrentCamera.transform.position);
		Vector2 mouse = InputSystem.GetMousePosition();
		Vector3 v = new Vector3(mouse.x, mouse.y, dist);
		Vector3 p = new Vector3(this.previousMousePosition.x, this.previousMousePosition.y, dist);
		return IsoCamera.CurrentCamera.ScreenToWorldPoint(v) - IsoCamera.CurrentCamera.ScreenToWorldPoint(p);
	}

	public Vector3 GetFloorPositionAtViewport(float x, float y)
	{
		RaycastHit raycastHit;
		if (this.zeroPlane.Raycast(this.isoCamera.ViewportPointToRay(new Vector3(x, y, 0f)), out raycastHit, float.PositiveInfinity))
		{
			return raycastHit.point;
		}
		// When the ray misses the zeroPlane collider, a point 10 units in front of the camera is
		// returned instead.
		return this.isoCamera.transform.position + this.isoCamera.transform.forward * 10f;
	}

	public Vector3 GetFloorPositionAtScreenPoint(float x, float y)
	{
		RaycastHit raycastHit;
		if (this.zeroPlane.Raycast(this.isoCamera.ScreenPointToRay(new Vector3(x, y, 0f)), out raycastHit, float.PositiveInfinity))
		{
			return raycastHit.point;
		}
		return this.isoCamera.transform.position + this.isoCamera.transform.forward * 10f;
	}

	public bool RaycastCursorToRoom(LevelEditorRoom room, out float distanceFromCenter)
	{
		bool rayHit = false;
		// The ray comes from Input.mousePosition, not InputSystem.GetMousePosition as used
		// elsewhere in this class.
		Ray ray = this.isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit raycastHit;
		// The walls collider is tested only when the floor collider misses. The distance from the
		// bounds centre lets a caller pick the closest of several rooms, and a miss reports
		// infinity so it never wins that comparison.
		if (room.floorCollider.Raycast(ray, out raycastHit, float.PositiveInfinity))
		{
			distanceFromCenter = Vector3.Distance(room.bounds.center, raycastHit.point);
			rayHit = true;
		}
		else if (room.wallsCollider.Raycast(ray, out raycastHit, float.PositiveInfinity))
		{
			distanceFromCenter = Vector3.Distance(room.bounds.center, raycastHit.point);
			rayHit = true;
		}
		else
		{
			distanceFromCenter = float.PositiveInfinity;
		}
		return rayHit;
	}

	public bool RaycastCursorToPlatform(LevelEditorPlatform platform, out float distanceFromCenter)
	{
		bool rayHit = false;
		Ray ray = this.isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit raycastHit;
		// Same order as the room test, with the ceiling collider tried before the walls.
		if (platform.ceilingCollider.Raycast(ray, out raycastHit, float.PositiveInfinity))
		{
			distanceFromCenter = Vector3.Distance(platform.bounds.center, raycastHit.point);
			rayHit = true;
		}
		else if (platform.wallsCollider.Raycast(ray, out raycastHit, float.PositiveInfinity))
		{
			distanceFromCenter = Vector3.Distance(platform.bounds.center, raycastHit.point);
			rayHit = true;
		}
		else
		{
			distanceFromCenter = float.PositiveInfinity;
		}
		return rayHit;
	}

	public bool RaycastCursorToStairs(LevelEditorStairs stairs)
	{
		bool rayHit = false;
		Ray ray = this.isoCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit result;
		// Only a hit or miss is reported; no distance is produced for stairs.
		if (stairs.meshCollider.Raycast(ray, out result, float.PositiveInfinity))
		{
			rayHit = true;
		}
		return rayHit;
	}

	private const float MinOrthoSize = 2f;

	private const float MaxOrthoSize = 50f;

	private const float RotationSpeed = 0.25f;

	private const float KeyPanSpeed = 8f;

	private const float KeyPanFastSpeed = 13f;

	public Camera isoCamera;

	public Collider zeroPlane;

	private Vector2 previousMousePosition;

	public Vector2 mousePositionDelta;

	public Vector3 mousePositionDeltaWorldSpace;

	public Vector3 mousePositionWorldSpace;

	/// <summary>
	/// Holds 1 until Start computes the real scale.
	/// </summary>
	private float screenToWorld = 1f;

	/// <summary>
	/// The most recently enabled instance wins, and OnDestroy sets both static fields to null.
	/// </summary>
	public static IsoCamera Current;

	public static Camera CurrentCamera;
}
