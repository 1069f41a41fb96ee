/*
 * Grows an explosion ball from a start scale to an end scale over 1/speed seconds while fading its
 * tint and rim colours, working on its own material copy. While the ball grows, an optional
 * AOEZone radius is kept matched to it; at the end the collider and the zone are turned off.
 */
using System;
using UnityEngine;

public class ExplosionBallScaleFade : MonoBehaviour
{
	private void Awake()
	{
		Renderer targetRenderer = base.GetComponent<Renderer>();
		this.mat = new Material(targetRenderer.sharedMaterial);
		targetRenderer.sharedMaterial = this.mat;
	}

	private void OnDestroy()
	{
		if (this.mat != null)
		{
			UnityEngine.Object.DestroyImmediate(this.mat);
		}
	}

	private void Update()
	{
		if (this.t >= 1f)
		{
			return;
		}
		this.t += Time.deltaTime * this.speed;
		// t is clamped so the last step lands exactly on 1, which the check below needs and which
		// stops all later updates.
		if (this.t > 1f)
		{
			this.t = 1f;
		}
		Vector3 scale = Vector3.Lerp(this.scaleStart, this.scaleEnd, this.t);
		base.transform.localScale = scale;
		Color color = Color.Lerp(this.startColour, this.endColour, this.colourCurve.Evaluate(this.t));
		this.mat.SetColor("_TintColor", color);
		this.mat.SetColor("_RimColor", color);
		if (this.t == 1f)
		{
			if (this.sphereCollider)
			{
				this.sphereCollider.enabled = false;
			}
			if (this.aoeZone)
			{
				this.aoeZone.enabled = false;
				return;
			}
		}
		else if (this.aoeZone)
		{
			// The zone radius is half the x scale, e.g. a scale of 5 gives a radius of 2.5.
			this.aoeZone.radius = scale.x * 0.5f;
		}
	}

	public Vector3 scaleStart = new Vector3(1f, 1f, 1f);

	public Vector3 scaleEnd = new Vector3(5f, 5f, 5f);

	public AnimationCurve colourCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public Color startColour = Color.white;

	public Color endColour = Color.black;

	public float speed = 1f;

	public SphereCollider sphereCollider;

	public AOEZone aoeZone;

	private float t;

	private Material mat;
}
