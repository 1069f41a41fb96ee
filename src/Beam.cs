/*
 * Plays a timed smite beam effect. OnEnable gives each of three renderers its own material copy
 * and scales timings by animationSpeed. Start picks when the beam sound fires from the headroom
 * above the spot. Each LateUpdate copies the animator's opacity floats into the material alphas,
 * scrolls the bolt texture and keeps the object level. It also fires the sounds once each at
 * speed-scaled times, detaches the follow component, and destroys the object when its lifetime
 * runs out.
 */
using UnityEngine;

public class Beam : MonoBehaviour
{
	public float destroyAfterSeconds = 5f;

	public float animationSpeed = 2f;

	public float boltTextureScrollSpeedX = 5f;

	public float boltTextureScrollSpeedY;

	public float beamOpacityMultiplier = 1f;

	public Renderer beamRenderer;

	public Renderer ringRenderer;

	public Renderer boltRenderer;

	private Animator thisAnimator;

	private Material beamMaterial;

	private Material ringMaterial;

	private Material boltMaterial;

	private const string StrBeamOpacity = "BeamOpacity";

	private const string StrRingOpacity = "RingOpacity";

	private const string StrBoltOpacity = "BoltOpacity";

	private int BeamOpacity;

	private int RingOpacity;

	private int BoltOpacity;

	private float t;

	/// <summary>
	/// These statics are shared, so the most recently enabled beam sets them for all others.
	/// </summary>
	public static float SmiteSpeed = 1f;

	public static float SmiteSpeedRecip = 1f;

	private Color beamColour;

	private Color ringColour;

	private Color boltColour;

	private bool hasDisconnected;

	private float beamSoundTiming = 0.36f;

	public JALVIRIOSoundSource beamSound;

	private bool playedPreExplode;

	private bool playedLand;

	private bool playedBeam;

	private void OnEnable()
	{
		thisAnimator = GetComponent<Animator>();
		SmiteSpeed = animationSpeed;
		SmiteSpeedRecip = 1f / animationSpeed;
		thisAnimator.speed = animationSpeed;
		// At the default speed of 2 the reciprocal is 0.5, so a lifetime of 5 becomes 2.5 seconds.
		destroyAfterSeconds *= SmiteSpeedRecip;
		BeamOpacity = Animator.StringToHash("BeamOpacity");
		RingOpacity = Animator.StringToHash("RingOpacity");
		BoltOpacity = Animator.StringToHash("BoltOpacity");
		beamMaterial = new Material(beamRenderer.sharedMaterial);
		ringMaterial = new Material(ringRenderer.sharedMaterial);
		boltMaterial = new Material(boltRenderer.sharedMaterial);
		beamRenderer.sharedMaterial = beamMaterial;
		ringRenderer.sharedMaterial = ringMaterial;
		boltRenderer.sharedMaterial = boltMaterial;
		beamMaterial.EnableKeyword("_EMISSION");
		ringMaterial.EnableKeyword("_EMISSION");
		boltMaterial.EnableKeyword("_EMISSION");
		beamColour = beamMaterial.color;
		ringColour = ringMaterial.color;
		boltColour = boltMaterial.color;
	}

	/// <summary>
	/// Destroys the per-instance material copies made in OnEnable, which Unity does not free
	/// together with the object.
	/// </summary>
	private void OnDestroy()
	{
		if (beamMaterial)
		{
			Object.DestroyImmediate(beamMaterial);
		}
		if (ringMaterial)
		{
			Object.DestroyImmediate(ringMaterial);
		}
		if (boltMaterial)
		{
			Object.DestroyImmediate(boltMaterial);
		}
	}

	private void Start()
	{
		// Casts upward for up to 17 units from 3 units above the beam. A hit within 3 units keeps
		// the default timing of 0.36. Farther hits are raised to at least 6 before being passed,
		// with the endpoints 6, 17, 0.42 and 0.3, to PrideTor to set the timing.
		if (Physics.Raycast(base.transform.position + Vector3.up * 3f, Vector3.up, out var hitInfo, 17f, LayerManager.StaticAndDynamicDefaultMask))
		{
			float distance = hitInfo.distance;
			if (distance > 3f)
			{
				if (distance < 6f)
				{
					distance = 6f;
				}
				beamSoundTiming = PrideTor.Lerp(0.42f, 0.3f, PrideTor.InverseLerpClamped(6f, 17f, distance));
			}
		}
	}

	private void LateUpdate()
	{
		// The check runs before t advances, so the object lives one frame past the moment t first
		// exceeds the lifetime.
		if (t > destroyAfterSeconds)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		t += Time.deltaTime;
		beamColour.a = thisAnimator.GetFloat(BeamOpacity) * beamOpacityMultiplier;
		ringColour.a = thisAnimator.GetFloat(RingOpacity);
		boltColour.a = thisAnimator.GetFloat(BoltOpacity);
		beamMaterial.color = beamColour;
		ringMaterial.color = ringColour;
		boltMaterial.color = boltColour;
		Vector2 mainTextureOffset = boltMaterial.mainTextureOffset;
		mainTextureOffset.x += boltTextureScrollSpeedX * Time.deltaTime;
		mainTextureOffset.y += boltTextureScrollSpeedY * Time.deltaTime;
		boltMaterial.mainTextureOffset = mainTextureOffset;
		// When tilted, rebuilds the rotation from the forward direction flattened onto the ground
		// plane, keeping the heading but standing the beam upright.
		if (base.transform.up.y < 1f)
		{
			Vector3 forward = base.transform.forward;
			forward.y = 0f;
			forward.Normalize();
			base.transform.rotation = Quaternion.LookRotation(forward);
		}
		if (!playedBeam && t > beamSoundTiming)
		{
			beamSound.Play();
			playedBeam = true;
		}
		// At speed 2 the landing happens at 22.5/25*0.5 = 0.45 s and the pre-explode sound at
		// 21.25/25*0.5 = 0.425 s; each flag makes its sound play once.
		if (!playedLand && t > 22.5f * SmiteSpeedRecip / 25f)
		{
			beamSound.Stop(true, false);
			JALVIRIOSoundManager.PlayOneShot("PowerSmiteBeamLand", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			playedLand = true;
		}
		if (!playedPreExplode && t > 21.25f * SmiteSpeedRecip / 25f)
		{
			JALVIRIOSoundManager.PlayOneShot("PowerSmitePreExplode", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			playedPreExplode = true;
		}
		// From the landing time on, removes FollowTransformXZ so the beam stays where it landed;
		// hasDisconnected makes this happen only once.
		if (t > 22.5f * SmiteSpeedRecip / 25f && !hasDisconnected)
		{
			hasDisconnected = true;
			Object.Destroy(GetComponent<FollowTransformXZ>());
		}
	}
}
