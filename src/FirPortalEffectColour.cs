/*
 * Brightens a particle system's start colour from black toward white as the main player comes
 * within 150 units, strongly weighted toward the near end.
 */
using System;
using UnityEngine;

public class FirPortalEffectColour : MonoBehaviour
{
	private void Awake()
	{
		if (this.particleS == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this.pM = this.particleS.main;
		this.pM.startColor = FirPortalEffectColour.ColorBlack;
	}

	private void Update()
	{
		float distanceSqr = PrideTor.DistanceSqr(EntityManager.MainPlayerTransformPosition, base.transform.position);
		if (distanceSqr > MaxDistSqr)
		{
			this.pM.startColor = FirPortalEffectColour.ColorBlack;
			return;
		}
		float distance = Mathf.Sqrt(distanceSqr);
		float closeness = 1f - PrideTor.InverseLerpClamped(MinDist, MaxDist, distance);
		// Closeness is raised to the tenth power, so a closeness of 0.5 gives about 0.001, and the
		// colour stays near black until the player is much closer.
		this.pM.startColor = Color.LerpUnclamped(FirPortalEffectColour.ColorBlack, FirPortalEffectColour.ColorWhite, Mathf.Pow(closeness, 10f));
	}

	private const float MinDist = 25f;

	private const float MaxDist = 150f;

	private const float MaxDistSqr = 22500f;

	private static Color ColorWhite = Color.white;

	private static Color ColorBlack = Color.black;

	public ParticleSystem particleS;

	public ParticleSystem.MainModule pM;
}
