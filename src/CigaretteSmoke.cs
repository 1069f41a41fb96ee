/*
 * Drives an enemy's cigarette effects. At Start the smoke object detaches from its parent, and
 * from then on it follows that parent in LateUpdate. It plays a smoke puff half a second after
 * animator layer 3 returns to base_pose, and it raises or lowers the cigarette light according to
 * how long the animator has been away from that pose. Once the enemy is missing, dead or in
 * combat, the glow is cut and the object is destroyed after five seconds.
 */
using System.Collections;
using UnityEngine;

public class CigaretteSmoke : MonoBehaviour
{
	private ParticleSystem thisParticleSystem;

	private Animator thisAnimator;

	private Enemy thisEnemy;

	private Cigarette cigarette;

	private Matrix4x4 ltw;

	private Transform followTransform;

	private Vector3 positionOffset;

	private bool wasBasePose = true;

	private const string AnimationCigaretteLighting = "CigaretteLighting";

	private int AnimationCigaretteLightingHash;

	private int BasePoseHash;

	private float timeSinceBasePose;

	private float cigaretteGlow;

	private void OnEnable()
	{
		AnimationCigaretteLightingHash = Animator.StringToHash("CigaretteLighting");
		BasePoseHash = Animator.StringToHash("base_pose");
		thisParticleSystem = GetComponent<ParticleSystem>();
	}

	private void Start()
	{
		thisAnimator = GetComponentInParent<Animator>();
		thisEnemy = GetComponentInParent<Enemy>();
		cigarette = ((thisEnemy != null) ? thisEnemy.GetComponentInChildren<Cigarette>() : null);
		positionOffset = base.transform.localPosition;
		followTransform = base.transform.parent;
		if (followTransform)
		{
			ltw = followTransform.localToWorldMatrix;
		}
		else
		{
			Object.Destroy(this);
			base.enabled = false;
		}
		// Once unparented, the object stops inheriting the parent's transform, so LateUpdate
		// rebuilds its position from the saved local offset.
		base.transform.parent = null;
		if (cigarette)
		{
			cigarette.SetGlow(0f);
		}
	}

	private void Update()
	{
		bool isBasePose = false;
		if (thisAnimator != null && thisAnimator.layerCount >= 3)
		{
			isBasePose = thisAnimator.GetCurrentAnimatorStateInfo(3).shortNameHash == BasePoseHash;
		}
		// Only the frame that enters base_pose starts a puff, not every frame spent in it.
		if (!wasBasePose && isBasePose && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
		{
			StartCoroutine(BlowSmoke());
		}
		wasBasePose = isBasePose;
		if (!isBasePose)
		{
			timeSinceBasePose += Time.deltaTime;
		}
		else
		{
			timeSinceBasePose = 0f;
		}
		if (thisEnemy == null || thisEnemy.isDead || thisEnemy.inCombat)
		{
			if (cigarette)
			{
				cigarette.SetGlow(0f);
			}
			Object.Destroy(base.gameObject, 5f);
			base.enabled = false;
		}
		else if (cigarette && thisAnimator && timeSinceBasePose > 0.75f)
		{
			cigaretteGlow = Mathf.Clamp01(cigaretteGlow + Time.deltaTime * 2f);
			cigarette.SetGlow(cigaretteGlow);
		}
		// On returning to base pose the glow falls at 1 per second, so from full it is out after
		// one second.
		if (cigaretteGlow > 0f && (isBasePose || timeSinceBasePose > 1.8f))
		{
			cigaretteGlow = Mathf.Clamp01(cigaretteGlow - Time.deltaTime * 1f);
			cigarette.SetGlow(cigaretteGlow);
		}
	}

	private void LateUpdate()
	{
		ltw = followTransform.localToWorldMatrix;
		base.transform.position = ltw.MultiplyPoint3x4(positionOffset);
		// The smoke is aimed along the parent's negative up axis.
		base.transform.rotation = Quaternion.LookRotation(-followTransform.up);
	}

	private IEnumerator BlowSmoke()
	{
		float t = 0.5f;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		thisParticleSystem.Play();
	}
}
