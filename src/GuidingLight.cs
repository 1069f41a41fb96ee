/*
 * While shown, moves a light and trail along a Seeker path from the local player, or the shop's
 * start point, to the level end. Update requests paths, and OnPathComplete stores each result and
 * resets pathTimer. SetToPosition then places the object pathTimer × speed along the polyline.
 * Trail alpha and light intensity rise with the square of pathTimer. A loop sound plays while the
 * light is shown, still moving and under 4.25 s into its path. Hiding the light fades it out.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class GuidingLight : MonoBehaviour
{
	public Seeker seeker;

	public float speed = 20f;

	private List<Vector3> vectorPath;

	/// <summary>
	/// True from StartPath until OnPathComplete, so only one request is outstanding at a time.
	/// </summary>
	private bool waitingForPathCalc;

	private bool hasPath;

	private float repathTimer;

	private float pathTimer;

	private float lastPathTime;

	private const float RepathTime = 5f;

	public bool show;

	private bool reachedEndOfPath;

	private bool pathWasFromShop;

	private bool lastCompletePathWasFromShop;

	/// <summary>
	/// Only the first path requested while the player is in the shop starts from the shop's point;
	/// later paths start at the player.
	/// </summary>
	private bool isFirstFromShop = true;

	public TrailRenderer lineRenderer;

	public Light light;

	/// <summary>
	/// Per-instance copy of the trail material, so tint changes leave the shared asset alone;
	/// destroyed in OnDestroy.
	/// </summary>
	private Material mat;

	private Color matColour;

	private const float StopSoundAfterTime = 4.25f;

	private JALVIRIOSoundSource loopingSound;

	private bool loopingSoundPlaying;

	private void OnDestroy()
	{
		if(this.mat)
		{
			UnityEngine.Object.DestroyImmediate(this.mat);
			this.mat = null;
		}
		// Skipped while the game is quitting.
		if(this.loopingSound && !GameManager.IsQuitting)
		{
			this.loopingSound.Stop(true, true);
			this.loopingSound = null;
		}
	}

	private void Start()
	{
		this.seeker.pathCallback += new OnPathDelegate(this.OnPathComplete);
		if(this.mat == null)
		{
			Material[] materials = new Material[]
			{
				new Material(this.lineRenderer.sharedMaterial)
			};
			this.mat = materials[0];
			this.lineRenderer.sharedMaterials = materials;
			this.matColour = this.mat.GetColor("_TintColor");
		}
		this.light.intensity = 0f;
		GameObject loopSoundObject = new GameObject("LoopSound", new Type[]
		{
			typeof(JALVIRIOSoundSource)
		});
		loopSoundObject.transform.SetParent(base.transform);
		loopSoundObject.transform.localPosition = default(Vector3);
		this.loopingSound = loopSoundObject.GetComponent<JALVIRIOSoundSource>();
		this.loopingSound.updateOcclusion = true;
		this.loopingSound.usingSoundOcclusion = true;
		this.loopingSound.isStatic = false;
	}

	private void Update()
	{
		PTTRPlayer player = CharacterManager.player;
		if(player && this.show)
		{
			// Forces an immediate request when there is no path or the last one completed more
			// than 5 s ago.
			if(!this.hasPath || Time.time - this.lastPathTime > 5f)
			{
				this.repathTimer = 0f;
			}
			this.repathTimer -= Time.deltaTime;
			if(!this.waitingForPathCalc && this.repathTimer <= 0f)
			{
				this.pathWasFromShop = false;
				this.repathTimer = 5f;
				this.waitingForPathCalc = true;
				if(ModuleLevelGenerator.Instance)
				{
					if(player.IsInShop() && this.isFirstFromShop)
					{
						BeneathShop beneathShop = UnityEngine.Object.FindObjectOfType<BeneathShop>();
						if(beneathShop)
						{
							this.pathWasFromShop = true;
							this.isFirstFromShop = false;
							this.seeker.StartPath(beneathShop.guidingLightStart.position, ModuleLevelGenerator.Instance.EndPosition());
						}
						else
						{
							this.seeker.StartPath(player.GetTargetPosition(), ModuleLevelGenerator.Instance.EndPosition());
						}
					}
					else
					{
						this.seeker.StartPath(player.GetTargetPosition(), ModuleLevelGenerator.Instance.EndPosition());
					}
				}
				else
				{
					// Without a level generator, the path ends at the world origin.
					this.seeker.StartPath(player.GetTargetPosition(), default(Vector3));
				}
			}
		}
		if(this.hasPath)
		{
			if(this.show)
			{
				// Read before the increment, so it is true only on the first frame after a new
				// path or a reshow; the trail is cleared after the light jumps to the path start.
				bool startingPath = this.pathTimer <= 0f;
				this.pathTimer += Time.deltaTime;
				this.SetToPosition();
				if(this.reachedEndOfPath)
				{
					this.matColour.a = 0f;
					this.mat.SetColor("_TintColor", this.matColour);
					this.light.intensity = 0f;
				}
				else
				{
					// Alpha is the clamped square of pathTimer, halved: at 0.5 s alpha is 0.125
					// and intensity 0.25, and both are full after 1 s.
					this.matColour.a = (this.show ? (Mathf.Clamp01(this.pathTimer * this.pathTimer) * 0.5f) : 0f);
					this.mat.SetColor("_TintColor", this.matColour);
					this.light.intensity = (this.show ? Mathf.Clamp01(this.pathTimer * this.pathTimer) : 0f);
				}
				if(startingPath)
				{
					this.lineRenderer.Clear();
				}
			}
			else
			{
				// Resetting both timers makes the next show request a fresh path and replay it
				// from the start.
				this.pathTimer = 0f;
				this.repathTimer = 0f;
				if(this.light.intensity > 0f)
				{
					// Fades the light at 1 intensity unit per second, stopping at 0.
					this.light.intensity = Mathf.Clamp(this.light.intensity - Time.deltaTime, 0f, this.light.intensity);
				}
			}
		}
		else if(!this.show && this.light.intensity > 0f)
		{
			this.light.intensity = Mathf.Clamp(this.light.intensity - Time.deltaTime, 0f, this.light.intensity);
		}
		if(this.loopingSoundPlaying)
		{
			this.loopingSound.UpdateVolume(true);
		}
		if(this.show && !this.reachedEndOfPath && this.pathTimer < GuidingLight.StopSoundAfterTime && !this.loopingSoundPlaying)
		{
			this.loopingSoundPlaying = true;
			this.loopingSound.Play(SoundLibrary.GetSound("GuidingLightLoop"), base.transform, 1f, false, null, null, true, true, false, null);
		}
		else if(!this.show || this.reachedEndOfPath || this.pathTimer >= GuidingLight.StopSoundAfterTime)
		{
			if(this.loopingSoundPlaying)
			{
				this.loopingSoundPlaying = false;
				this.loopingSound.Stop(true, false);
			}
		}
	}

	private void SetToPosition()
	{
		// Distance travelled so far. With speed 20 and pathTimer 0.5 it is 10; with segments of 6
		// and 8, the first is used up (10 − 6 = 4) and the light sits 4 units along the second.
		float distanceLeft = this.pathTimer * this.speed;
		int count = this.vectorPath.Count;
		bool placedOnPath = false;
		int i = 0;
		while(i < count - 1)
		{
			Vector3 segment = this.vectorPath[i + 1] - this.vectorPath[i];
			float magnitude = segment.magnitude;
			if(magnitude >= distanceLeft)
			{
				// The result is written as localPosition, raised 1.1 above the path.
				base.transform.localPosition = this.vectorPath[i] + segment / magnitude * distanceLeft + new Vector3(0f, 1.1f, 0f);
				placedOnPath = true;
				break;
			}
			distanceLeft -= magnitude;
			i++;
		}
		// Once the distance passes the last point, a path with points is marked finished. An empty
		// path parks the object 100 units below.
		if(!placedOnPath)
		{
			if(count > 1)
			{
				this.reachedEndOfPath = true;
				return;
			}
			if(count == 1)
			{
				this.reachedEndOfPath = true;
				return;
			}
			base.transform.localPosition = new Vector3(0f, -100f, 0f);
		}
	}

	private void OnPathComplete(Path p)
	{
		// The path is claimed while it is read and released on both the error and success
		// branches.
		p.Claim(this);
		if(p.error)
		{
			p.Release(this, false);
			this.waitingForPathCalc = false;
			return;
		}
		this.vectorPath = this.seeker.GetCurrentPath().vectorPath;
		if(this.pathWasFromShop)
		{
			BeneathShop beneathShop = UnityEngine.Object.FindObjectOfType<BeneathShop>();
			if(beneathShop)
			{
				// Shop paths get the shop's next point inserted as the second waypoint, and the
				// first point is raised by 0.7.
				this.vectorPath.Insert(1, beneathShop.guidingLightNext.position);
				this.vectorPath[0] = new Vector3(this.vectorPath[0].x, this.vectorPath[0].y + 0.7f, this.vectorPath[0].z);
			}
		}
		this.lastCompletePathWasFromShop = this.pathWasFromShop;
		// Resetting these makes the light restart at the path's beginning.
		this.reachedEndOfPath = false;
		this.pathTimer = 0f;
		this.hasPath = true;
		this.lastPathTime = Time.time;
		p.Release(this, false);
		this.waitingForPathCalc = false;
	}
}
