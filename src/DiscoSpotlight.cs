/*
 * Drives a two-axis disco spotlight: a base transform swings side to side about its local Z axis
 * and a child transform tilts about its local X axis, each relative to the rest pose captured on
 * enable, while the light and an emissive bulb fade between random colours. Each of the three
 * motions runs its own 0-to-1 timer at a randomly chosen speed and picks a new target when the
 * timer finishes. The bulb glows through a private copy of its material, which OnDisable swaps
 * back out. An attached LogicLight, if present, can darken the bulb and hide the lens flare.
 */
using UnityEngine;

public class DiscoSpotlight : MonoBehaviour
{
	[Header("Movement")]
	public float horizontalRotationMin = -45f;

	public float horizontalRotationMax = 45f;

	public float verticalRotationMin = -30f;

	public float verticalRotationMax = 45f;

	/// <summary>
	/// Each speed pair is lerped with a random factor when a move ends. With the defaults the
	/// result lies between 0.1 and 1 timer units per second, so a move lasts 1 to 10 seconds.
	/// </summary>
	public float minHorizontalChangeSpeed = 1f;

	public float maxHorizontalChangeSpeed = 0.1f;

	public float minVerticalChangeSpeed = 1f;

	public float maxVerticalChangeSpeed = 0.1f;

	public float bulbIntensity = 20f;

	public float minLightChangeSpeed = 1f;

	public float maxLightChangeSpeed = 0.16f;

	private const string EmissionColourString = "_EmissionColor";

	public Transform baseTransform;

	public Transform childTransform;

	/// <summary>
	/// Timers start at 1, so the first Update treats every motion as finished and picks the first
	/// targets straight away.
	/// </summary>
	private float horizontalChangeT = 1f;

	private float horizontalChangeSpeed = 1f;

	private float verticalChangeT = 1f;

	private float verticalChangeSpeed = 1f;

	private float lightChangeT = 1f;

	private float lightChangeSpeed = 1f;

	[Header("Lighting")]
	public UnityEngine.Light spotlight;

	public Renderer bulbRenderer;

	private Quaternion baseDefaultLocalRotatation;

	private Quaternion childDefaultLocalRotatation;

	private Quaternion previousHorizontalRotation;

	private Quaternion newHorizontalRotation;

	private Quaternion previousVerticalRotation;

	private Quaternion newVerticalRotation;

	private Color previousLightColour;

	private Color newLightColour;

	private Material bulbMaterial;

	private Material originalBulbMaterial;

	private LogicLight logicLight;

	private Color blackColour;

	private LensFlare lensFlare;

	private static Vector3 vector3Cache;

	private static Color colorCache;

	private void OnEnable()
	{
		// Destroy is deferred to the end of the frame, so the return is what skips the setup
		// below.
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut, false))
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		baseDefaultLocalRotatation = baseTransform.localRotation;
		childDefaultLocalRotatation = childTransform.localRotation;
		previousHorizontalRotation = baseTransform.localRotation;
		newHorizontalRotation = baseTransform.localRotation;
		previousVerticalRotation = childTransform.localRotation;
		newVerticalRotation = childTransform.localRotation;
		previousLightColour = RandomLightColour();
		newLightColour = previousLightColour;
		spotlight.color = previousLightColour;
		// A private material copy lets each bulb glow its own colour without changing the shared
		// asset; OnDisable puts the original back and destroys the copy.
		originalBulbMaterial = bulbRenderer.sharedMaterial;
		bulbMaterial = new Material(originalBulbMaterial);
		bulbRenderer.sharedMaterial = bulbMaterial;
		bulbMaterial.EnableKeyword("_EMISSION");
		logicLight = GetComponent<LogicLight>();
		blackColour = Color.black;
		lensFlare = spotlight.GetComponent<LensFlare>();
	}

	private void OnDisable()
	{
		// bulbMaterial is null when OnEnable returned early for the LightsOut modifier, so nothing
		// is restored in that case.
		if (bulbMaterial)
		{
			if (bulbRenderer)
			{
				bulbRenderer.sharedMaterial = originalBulbMaterial;
			}
			UnityEngine.Object.DestroyImmediate(bulbMaterial);
		}
	}

	private void Update()
	{
		horizontalChangeT += Time.deltaTime * horizontalChangeSpeed;
		if (horizontalChangeT > 1f)
		{
			horizontalChangeT = 1f;
		}
		verticalChangeT += Time.deltaTime * verticalChangeSpeed;
		if (verticalChangeT > 1f)
		{
			verticalChangeT = 1f;
		}
		lightChangeT += Time.deltaTime * lightChangeSpeed;
		if (lightChangeT > 1f)
		{
			lightChangeT = 1f;
		}
		baseTransform.localRotation = Quaternion.Slerp(previousHorizontalRotation, newHorizontalRotation, horizontalChangeT);
		childTransform.localRotation = Quaternion.Slerp(previousVerticalRotation, newVerticalRotation, verticalChangeT);
		Color color = Color.LerpUnclamped(previousLightColour, newLightColour, lightChangeT);
		// The light takes the colour even when the LogicLight darkens the bulb.
		spotlight.color = color;
		if (logicLight != null && !logicLight.isOn)
		{
			bulbMaterial.SetColor("_EmissionColor", blackColour);
			lensFlare.enabled = false;
		}
		else
		{
			bulbMaterial.SetColor("_EmissionColor", color * bulbIntensity);
			// The flare is only toggled when it is off, so it is not re-enabled every frame.
			if (!lensFlare.enabled)
			{
				lensFlare.enabled = true;
			}
		}
		if (horizontalChangeT == 1f)
		{
			horizontalChangeSpeed = Mathf.Lerp(minHorizontalChangeSpeed, maxHorizontalChangeSpeed, UnityEngine.Random.value);
			horizontalChangeT = 0f;
			previousHorizontalRotation = newHorizontalRotation;
			// Targets are built from the default rotation, not the current one, so the swing stays
			// within horizontalRotationMin..Max of the rest pose. For example, a random value of
			// 0.25 with the defaults gives -22.5 degrees.
			newHorizontalRotation = baseDefaultLocalRotatation * Quaternion.Euler(0f, 0f, Mathf.Lerp(horizontalRotationMin, horizontalRotationMax, UnityEngine.Random.value));
		}
		if (verticalChangeT == 1f)
		{
			verticalChangeSpeed = Mathf.Lerp(minVerticalChangeSpeed, maxVerticalChangeSpeed, UnityEngine.Random.value);
			verticalChangeT = 0f;
			previousVerticalRotation = newVerticalRotation;
			newVerticalRotation = childDefaultLocalRotatation * Quaternion.Euler(Mathf.Lerp(verticalRotationMin, verticalRotationMax, UnityEngine.Random.value), 0f, 0f);
		}
		if (lightChangeT == 1f)
		{
			lightChangeSpeed = Mathf.Lerp(minLightChangeSpeed, maxLightChangeSpeed, UnityEngine.Random.value);
			lightChangeT = 0f;
			previousLightColour = newLightColour;
			newLightColour = RandomLightColour();
		}
	}

	private static Color RandomLightColour()
	{
		vector3Cache.x = UnityEngine.Random.value;
		vector3Cache.y = UnityEngine.Random.value;
		vector3Cache.z = UnityEngine.Random.value;
		float sqrMagnitude = vector3Cache.sqrMagnitude;
		// Random points inside the unit sphere are pushed out to length 1 so colours are not too
		// dark, while points already outside it are kept. For example, (0.3, 0.4, 0) has squared
		// length 0.25, is divided by 0.5 and becomes (0.6, 0.8, 0).
		if (sqrMagnitude < 1f)
		{
			vector3Cache /= Mathf.Sqrt(sqrMagnitude);
		}
		colorCache.r = vector3Cache.x;
		colorCache.g = vector3Cache.y;
		colorCache.b = vector3Cache.z;
		return colorCache;
	}
}
