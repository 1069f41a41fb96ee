/*
 * Runs the altar sequence that fuses the island artifact. When a living player carrying the
 * artifact shield enters the trigger with a nonzero saved count of first-boss wins, OnTriggerEnter
 * drops the shield, notifies network peers, stops enemies targeting the player, takes control away
 * and calls BeginIslandArtifactSequence. Update then glides and turns the player onto
 * playerTarget. Meanwhile ArtifactRoutine and ArtifactRoutine2 move the altar's idle artifact and
 * the dropped one onto artifactPivot, fuse, lift and light them, fade the screen and, on the host,
 * win the level. Start must run first, because the sequence hands its material copies to the
 * player's artifact.
 */
using System.Collections;
using UnityEngine;

public class IslandAltar : MonoBehaviour
{
	private Vector3 playerStart;

	public Transform playerTarget;

	private Vector3 playerEnd;

	private bool playerIsInside;

	/// <summary>
	/// Progress of the player's glide from playerStart to playerEnd, from 0 to 1, advanced in
	/// Update at speed per second.
	/// </summary>
	private float t;

	private bool startedClosing;

	public Transform artifactPivot;

	public Transform artifactIdle;

	public Transform artifactPlayer;

	public Transform artifactSeparated1;

	public Transform artifactSeparated2;

	public Transform artifactCombined1;

	public Transform artifactCombined2;

	private Vector3 originalArtifact1Position;

	private Quaternion originalArtifact1Rotation;

	private Vector3 originalArtifact2Position;

	private Quaternion originalArtifact2Rotation;

	private Material mat1;

	private Material mat2;

	private Material[] mats;

	public ParticleSystem[] particles;

	[ColorUsage(false, true)]
	public Color emissionColourStart;

	[ColorUsage(false, true)]
	public Color emissionColourEnd;

	/// <summary>
	/// At 0.05 per second the player reaches playerEnd and regains control after 20 seconds.
	/// </summary>
	private float speed = 0.05f;

	private void Start()
	{
		Renderer artifactRenderer = artifactIdle.GetComponent<Renderer>();
		// Slots 1 and 2 get their own material copies so the emission changes in ArtifactRoutine
		// do not alter the shared assets; the renderer needs at least three material slots.
		mats = artifactRenderer.sharedMaterials;
		mat1 = new Material(mats[1]);
		mat2 = new Material(mats[2]);
		mats[1] = mat1;
		mats[2] = mat2;
		artifactRenderer.sharedMaterials = mats;
	}

	private void OnDestroy()
	{
		// Destroys the copies made in Start so they do not outlive the altar.
		if (mat1)
		{
			DestroyImmediate(mat1);
			mat1 = null;
		}
		if (mat2)
		{
			DestroyImmediate(mat2);
			mat2 = null;
		}
	}

	private void Update()
	{
		if (playerIsInside)
		{
			// Once t reaches 1 it is clamped and control returns, but the player is still
			// teleported and turned every frame while playerIsInside stays set.
			t += Time.deltaTime * speed;
			if (t >= 1f)
			{
				t = 1f;
				PTTRPlayer.CanControl = true;
			}
			if (!startedClosing)
			{
				Vector3 position = Vector3.Lerp(playerStart, playerEnd, PrideTor.SmoothStep(0f, 1f, t));
                CharacterManager.player.CorrectiveTeleport(position);
			}
			else
			{
                CharacterManager.player.CorrectiveTeleport(playerEnd);
			}
            // Turns the player toward playerTarget's rotation by at most 50 degrees per second.
            CharacterManager.player.SetRotation(Quaternion.RotateTowards(CharacterManager.player.transform.rotation, playerTarget.rotation, Time.deltaTime * 50f));
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player != null && !playerIsInside && player.health > 0f && Beneath.progression.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt() > 0 && player.CurrentShield() != null && player.CurrentShield().shieldIsISLArtifact)
		{
			player.DropShield(true);
			// In multiplayer the action is announced, and the trigger is relayed: a client sends
			// it to the host, and the host sends it to everyone else.
			if (NetworkManager.IsMultiplayer)
			{
				NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_IslandArtifactSequence, false);
			}
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Host, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeIslandAltarTrigger), PTTRNet.MessageTypeIslandAltarTrigger);
			}
			else if (NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeIslandAltarTrigger), PTTRNet.MessageTypeIslandAltarTrigger);
			}
			BeginIslandArtifactSequence();
			if (BeneathIntensity.Instance)
			{
				BeneathIntensity.Instance.zeroIntensity = true;
			}
			// Besides ignoring the player, enemies both original and spawned are flagged for
			// removal by the level generator.
			CharacterManager.StopEnemiesTargetingPlayer();
			ModuleLevelGenerator.DestroyAllOriginalEnemies = true;
			ModuleLevelGenerator.DestroyAllSpawnedEnemies = true;
			playerIsInside = true;
			// The glide starts from wherever the player stood on entry.
			playerStart = player.transform.position;
			playerEnd = playerTarget.position;
			PTTRPlayer.CanControl = false;
			t = 0f;
		}
	}

	public void BeginIslandArtifactSequence()
	{
		// Uses the first Shield in the scene flagged as the island artifact; if there is none,
		// nothing is animated.
		Shield shield = null;
		Shield[] shields = FindObjectsOfType<Shield>();
		for (int i = 0; i < shields.Length; i++)
		{
			if (shields[i] && shields[i].shieldIsISLArtifact)
			{
				shield = shields[i];
				break;
			}
		}
		if (shield)
		{
			shield.isStaticNonWeapon = true;
			// The shield's first renderer object becomes artifactPlayer and is unparented with its
			// world pose kept, so it can move on its own.
			artifactPlayer = shield.rendererObjects[0].transform;
			artifactPlayer.SetParent(null, worldPositionStays: true);
			originalArtifact1Position = artifactIdle.position;
			originalArtifact1Rotation = artifactIdle.rotation;
			originalArtifact2Position = artifactPlayer.position;
			originalArtifact2Rotation = artifactPlayer.rotation;
			// Sharing mats makes the emission colour later set on mat1 and mat2 show on both
			// artifacts.
			artifactPlayer.GetComponent<Renderer>().sharedMaterials = mats;
            CharacterManager.player.cantBeHurt = true;
            CharacterManager.player.hideArms = true;
			StartCoroutine(ArtifactRoutine());
			StartCoroutine(ArtifactRoutine2());
		}
	}

	/// <summary>
	/// Each phase lasts 1 divided by its rate: 2 s separating the idle artifact, 1.67 s pause, 3.33
	/// s spinning the pivot up to 45 degrees per second, 3.33 s fusing, 3.33 s lifting and
	/// brightening, then a fade and the win 3 s later. The local t hides the field t, so the
	/// player's glide is untouched.
	/// </summary>
	private IEnumerator ArtifactRoutine()
	{
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IslandAltarSequence"), artifactCombined1.position);
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.5f;
			if (t > 1f)
			{
				t = 1f;
			}
			artifactIdle.position = Vector3.Lerp(originalArtifact1Position, artifactSeparated1.position, PrideTor.SmoothStep(0f, 1f, t));
			artifactIdle.rotation = Quaternion.Slerp(originalArtifact1Rotation, artifactSeparated1.rotation, PrideTor.SmoothStep(0f, 1f, t));
			yield return null;
		}
		// After reparenting, the artifact snaps to artifactSeparated1's local pose so the pivot's
		// spin carries it.
		artifactIdle.SetParent(artifactPivot, worldPositionStays: true);
		artifactIdle.localPosition = artifactSeparated1.localPosition;
		artifactIdle.localRotation = artifactSeparated1.localRotation;
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.6f;
			if (t > 1f)
			{
				t = 1f;
			}
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.3f;
			if (t > 1f)
			{
				t = 1f;
			}
			artifactPivot.Rotate(0f, Time.deltaTime * PrideTor.Acceleration(0f, 1f, t) * 45f, 0f);
			yield return null;
		}
		t = 0f;
		// About 7 s in, ArtifactRoutine2 finished at about 3 s, so artifactPlayer is already a
		// pivot child and both local lerps work in pivot space.
		while (t < 1f)
		{
			t += Time.deltaTime * 0.3f;
			if (t > 1f)
			{
				t = 1f;
			}
			artifactPivot.Rotate(0f, Time.deltaTime * 45f, 0f);
			artifactIdle.localPosition = Vector3.Lerp(artifactSeparated1.localPosition, artifactCombined1.localPosition, PrideTor.Acceleration(0f, 1f, t));
			artifactIdle.localRotation = Quaternion.Slerp(artifactSeparated1.localRotation, artifactCombined1.localRotation, PrideTor.Acceleration(0f, 1f, t));
			artifactPlayer.localPosition = Vector3.Lerp(artifactSeparated2.localPosition, artifactCombined2.localPosition, PrideTor.Acceleration(0f, 1f, t));
			artifactPlayer.localRotation = Quaternion.Slerp(artifactSeparated2.localRotation, artifactCombined2.localRotation, PrideTor.Acceleration(0f, 1f, t));
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.3f;
			if (t > 1f)
			{
				t = 1f;
			}
			artifactPivot.Rotate(0f, Time.deltaTime * (45f + PrideTor.Acceleration(0f, 1f, t) * 40f), 0f);
			artifactPivot.Translate(0f, 0.3f * Time.deltaTime * PrideTor.Acceleration(0f, 1f, t), 0f);
			Color value = Color.Lerp(emissionColourStart, emissionColourEnd, Mathf.Max(1f, PrideTor.SmoothStep(0f, 1f, t) * 7f));
			mat1.SetColor("_EmissionColor", value);
			mat2.SetColor("_EmissionColor", value);
			for (int i = 0; i < particles.Length; i++)
			{
				ParticleSystem.EmissionModule emission = default(ParticleSystem.EmissionModule);
				emission = particles[i].emission;
				// As t goes from 0 to 1, emission rises from 35 to 175 per second and start speed
				// from 1 to 5 times.
				emission.rateOverTime = 35f * (1f + PrideTor.Lerp(0f, 4f, t));
				ParticleSystem.MainModule main = default(ParticleSystem.MainModule);
				main = particles[i].main;
				main.startSpeedMultiplier = 1f + PrideTor.Lerp(0f, 4f, t);
			}
			yield return null;
		}
		FadeScreen.CrossFadeTarget = 1f;
		FadeScreen.CrossFadeSpeed = 0.34f;
		t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			artifactPivot.Rotate(0f, Time.deltaTime * 85f, 0f);
			artifactPivot.Translate(0f, 0.3f * Time.deltaTime, 0f);
			// After 3 s, unless the game is already won, enemy behaviour is restored. Clients stop
			// there. The host, or a single player, ends the level through the island portal,
			// sending the win packet first in multiplayer. If HasWon is already set, the pivot
			// keeps spinning and rising.
			if (t > 3f && !GameManager.HasWon)
			{
				if (BeneathIntensity.Instance)
				{
					BeneathIntensity.Instance.zeroIntensity = false;
				}
				CharacterManager.EnemiesIgnorePlayer = false;
				if (!NetworkManager.IsSinglePlayerOrHost)
				{
					break;
				}
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(beneathBloodPortal: false, beneathIslandPortal: true);
				}
				NetSceneManager.Instance.LevelWon(beneathBloodPortal: false, beneathIslandPortal: true);
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Waits 1 s, then over 2 s moves the dropped artifact to artifactSeparated2 and parents it to
	/// the pivot.
	/// </summary>
	private IEnumerator ArtifactRoutine2()
	{
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 1f;
			if (t > 1f)
			{
				t = 1f;
			}
			yield return null;
		}
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.5f;
			if (t > 1f)
			{
				t = 1f;
			}
			float x = PrideTor.Lerp(originalArtifact2Position.x, artifactSeparated2.position.x, PrideTor.SmoothStep(0f, 1f, t));
			// Height uses t * 2 clamped, so it settles in the first second while x and z take the
			// full 2 s.
			float y = PrideTor.Lerp(originalArtifact2Position.y, artifactSeparated2.position.y, PrideTor.SmoothStep(0f, 1f, Mathf.Clamp01(t * 2f)));
			float z = PrideTor.Lerp(originalArtifact2Position.z, artifactSeparated2.position.z, PrideTor.SmoothStep(0f, 1f, t));
			Vector3 position = new Vector3(x, y, z);
			artifactPlayer.position = position;
			artifactPlayer.rotation = Quaternion.Slerp(originalArtifact2Rotation, artifactSeparated2.rotation, PrideTor.SmoothStep(0f, 1f, t));
			yield return null;
		}
		artifactPlayer.SetParent(artifactPivot, worldPositionStays: true);
		artifactPlayer.localPosition = artifactSeparated2.localPosition;
		artifactPlayer.localRotation = artifactSeparated2.localRotation;
	}
}
