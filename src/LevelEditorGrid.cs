/*
 * Provides static grid snapping over a fixed list of spacings chosen by a shared index. It copies
 * the chosen spacing into the translation gizmo's snap step whenever the index changes. While
 * ShowGrid is set, each late update draws a patch of grid lines on the floor around the cursor.
 * Snapping floors each axis to a multiple of the current spacing, and 3D positions snap only x and
 * z.
 */
using UnityEngine;

public class LevelEditorGrid : MonoBehaviour
{
	public static Vector3 SnapToGrid(Vector3 position)
	{
		// Floor, not Round, moves a value down to the start of its cell: at spacing 1, x = 2.7
		// gives 2 and x = -0.3 gives -1; y is left untouched.
		position.x = Mathf.Floor(position.x / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		position.z = Mathf.Floor(position.z / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		return position;
	}

	public static Vector2 SnapToGrid(Vector2 position)
	{
		position.x = Mathf.Floor(position.x / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		position.y = Mathf.Floor(position.y / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		return position;
	}

	public static UGCLevel.UGCVector2 SnapToGrid(UGCLevel.UGCVector2 position)
	{
		position.x = Mathf.Floor(position.x / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		position.y = Mathf.Floor(position.y / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		return position;
	}

	public static void IncreaseGridSize()
	{
		// The index is clamped to the array bounds, so repeated increases stop at 10 and repeated
		// decreases stop at 0.1.
		LevelEditorGrid.GridSpacingIndex++;
		if (LevelEditorGrid.GridSpacingIndex >= LevelEditorGrid.GridSpacings.Length)
		{
			LevelEditorGrid.GridSpacingIndex = LevelEditorGrid.GridSpacings.Length - 1;
		}
		// The gizmo step is copied on every change; without this, gizmo drags would keep snapping
		// to the old spacing.
		if (LevelEditor.Instance && LevelEditor.Instance.translationGizmo)
		{
			LevelEditor.Instance.translationGizmo.SnapSettings.StepValueInWorldUnits = LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		}
	}

	public static void DecreaseGridSize()
	{
		LevelEditorGrid.GridSpacingIndex--;
		if (LevelEditorGrid.GridSpacingIndex < 0)
		{
			LevelEditorGrid.GridSpacingIndex = 0;
		}
		if (LevelEditor.Instance && LevelEditor.Instance.translationGizmo)
		{
			LevelEditor.Instance.translationGizmo.SnapSettings.StepValueInWorldUnits = LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		}
	}

	public static float GetGridSize()
	{
		return LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
	}

	private void OnEnable()
	{
		// OnEnable sets Instance but only OnDestroy clears it, so a disabled grid remains the
		// Instance.
		LevelEditorGrid.Instance = this;
	}

	private void OnDestroy()
	{
		LevelEditorGrid.Instance = null;
	}

	private void Start()
	{
		// The spacing index is static and can change before this object exists, so Start applies
		// the current spacing once.
		if (LevelEditor.Instance && LevelEditor.Instance.translationGizmo)
		{
			LevelEditor.Instance.translationGizmo.SnapSettings.StepValueInWorldUnits = LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		}
	}

	private void LateUpdate()
	{
		if (!LevelEditorGrid.ShowGrid)
		{
			return;
		}
		Vector3 mousePosition = InputSystem.GetMousePosition();
		Vector3 floorPositionAtScreenPoint = IsoCamera.Current.GetFloorPositionAtScreenPoint(mousePosition.x, mousePosition.y);
		// cellCount covers a 10-unit span plus one extra cell: at spacing 2.5, ceil(10 / 2.5) + 1
		// = 5 cells, so d = 12.5 units.
		int cellCount = Mathf.CeilToInt(10f / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) + 1;
		float d = cellCount * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		// The origin sits 5 units below the cursor point on x and z and is floored onto the grid,
		// so the lines match snapped positions.
		float originX = floorPositionAtScreenPoint.x - 5f;
		originX = Mathf.Floor(originX / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		float originZ = floorPositionAtScreenPoint.z - 5f;
		originZ = Mathf.Floor(originZ / LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex]) * LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		Vector3 lineStart = new Vector3(originX, 0f, originZ);
		Vector3 lineEnd = new Vector3(originX, 0f, originZ + d);
		// cellCount + 1 lines close cellCount cells; the first pass draws lines along z, the second along x.
		for (int i = 0; i < cellCount + 1; i++)
		{
			GLRendering.DrawLine(lineStart, lineEnd, this.linesColour);
			lineStart.x += LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
			lineEnd.x += LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		}
		lineStart.Set(originX, 0f, originZ);
		lineEnd.Set(originX + d, 0f, originZ);
		for (int j = 0; j < cellCount + 1; j++)
		{
			GLRendering.DrawLine(lineStart, lineEnd, this.linesColour);
			lineStart.z += LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
			lineEnd.z += LevelEditorGrid.GridSpacings[LevelEditorGrid.GridSpacingIndex];
		}
	}

	private const float GridRangeFromCursor = 5f;

	public static LevelEditorGrid Instance;

	/// <summary>
	/// Starts at 3, which selects a spacing of 1 unit.
	/// </summary>
	public static int GridSpacingIndex = 3;

	public static float[] GridSpacings = new float[]
	{
		0.1f,
		0.25f,
		0.5f,
		1f,
		2.5f,
		5f,
		10f
	};

	/// <summary>
	/// Off by default; LateUpdate draws nothing until this is set.
	/// </summary>
	public static bool ShowGrid = false;

	public Color linesColour = new Color(1f, 1f, 1f, 0.2f);
}
