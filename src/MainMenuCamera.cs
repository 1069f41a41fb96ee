/*
 * Keeps the menu camera's horizontal field of view constant across aspect ratios by recomputing
 * the vertical field of view whenever the screen size changes. It never lets the vertical value
 * fall below minVFOV. Start also builds a Bezier path through 20 points scattered around the
 * camera's starting position and stores it in randomCameraPositions.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
	private const int NumRandomCameraPositions = 20;
	private const int NumRandomCameraPositionsPlusOne = NumRandomCameraPositions + 1;
	private const int NumCameraCurvePointsPerPosition = 5;
	/// <summary>
	/// Works out to 21 × 5 = 105 entries.
	/// </summary>
	private const int NumFinalCameraPositionPoints = NumRandomCameraPositionsPlusOne * NumCameraCurvePointsPerPosition;
	private const float RandomCameraMoveAmount = 0.02f;

	public Camera mainMenuCamera;
	public float desiredHFOV = 22.73241f;
	public float minVFOV = 12.9f;


	private int previousScreenWidth;
	private int previousScreenHeight;
	private Vector3 defaultPosition;
	private Vector2[] randomCameraPositions;


	private void Start()
	{
		defaultPosition = mainMenuCamera.transform.position;
		var points = new Vector2[NumRandomCameraPositions];

		for (int i=0; i<NumRandomCameraPositions; ++i)
        {
            // Each point lies at most 0.02 units from the default x and y.
            Vector2 randomPosition = Random.insideUnitCircle * RandomCameraMoveAmount;
			points[i] = new Vector2(defaultPosition.x + randomPosition.x, defaultPosition.y + randomPosition.y);
        }

		randomCameraPositions = JALVIRIOCurves.BezierCurve.Bezier2D(points, 100);

		var start = randomCameraPositions[0];
		var end = randomCameraPositions[99];

		System.Array.Resize(ref randomCameraPositions, NumFinalCameraPositionPoints);

		for (int i=100; i<NumCameraCurvePointsPerPosition; ++i)
		{
			randomCameraPositions[i] = Vector2.Lerp(end, start, i / (float)NumCameraCurvePointsPerPosition);
		}
	}

	private void LateUpdate()
	{
		// The stored sizes start at 0, so the first LateUpdate always computes the field of view.
		if (previousScreenWidth != Screen.width || previousScreenHeight != Screen.height)
		{
			previousScreenWidth = Screen.width;
			previousScreenHeight = Screen.height;
			mainMenuCamera.fieldOfView = Mathf.Max(minVFOV, CalculateVerticalFOV(desiredHFOV, previousScreenWidth, previousScreenHeight));
		}
	}

	/// <summary>
	/// The inverse of CalculateVerticalFOV.
	/// </summary>
	private static float CalculateHorizontalFOV(float verticalFOV, float width, float height)
	{
		return 2 * Mathf.Atan(width / height * Mathf.Tan(verticalFOV * Mathf.Deg2Rad / 2)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Uses v = 2·atan(h/w · tan(hFOV/2)). For example, 22.73° at 1920×1080 gives tan 11.37° ≈
	/// 0.201, times 0.5625 ≈ 0.113, atan ≈ 6.45°, so about 12.9°. Wider screens come out lower and
	/// are clamped to minVFOV.
	/// </summary>
	private static float CalculateVerticalFOV(float horizontalFOV, float width, float height)
	{
		return 2 * Mathf.Atan(height / width * Mathf.Tan(horizontalFOV * Mathf.Deg2Rad / 2)) * Mathf.Rad2Deg;
	}
}
