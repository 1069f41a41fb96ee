/*
 * Runs a one-time station that summons the pursuer. While a player stands in its trigger and faces
 * it, Update shows a prompt that depends on the pursuer state. A button press then sets the
 * pursuer progress to its arrival time, tells the other clients in multiplayer and marks the
 * station used. Until it is used, the heart bobs, drips on a timer and the light brightens toward
 * its high intensity; using it starts a coroutine that swaps the level objects and spawns
 * splashes. The prompt strings are rebuilt each time the localisation event fires, which is
 * subscribed between OnEnable and OnDisable.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;

public class BeneathPursuerSummonStation : MonoBehaviour
{
	public Light light;

	private bool playerIsInside;

	private bool used;

	/// <summary>
	/// Light blend factor, kept between 0 and 1: it rises while the player is inside and the
	/// station is unused, and falls while no player is inside.
	/// </summary>
	private float t;

	/// <summary>
	/// Seconds into the current drip cycle; reset to 0 when the splash spawns and advanced only
	/// while the player is inside.
	/// </summary>
	private float dripT;

	public Transform heartRoot;

	public float dripTimeMultiplier = 0.3f;

	public float baseDropTOffset = 0.35f;

	private float lightIntensityLow;

	private float lightIntensityHigh;

	public GameObject heart;

	public GameObject splash;

	public GameObject splashLow;

	public ParticleSystem dripParticles;

	public GameObject usedParticles;

	public GameObject level1;

	public GameObject level2;

	public GameObject loopSound;

	private string interactionText;

	private string interactionTextAlready;

	private string interactionTextSummoned;

	private const string Shader_EmissionColor = "_EmissionColor";

	private void Awake()
	{
	}

	private void OnDestroy()
	{
	}

	private void Start()
	{
		// The intensity range is fixed once from the starting value, e.g. 2 gives 1.5 to 2.5, and
		// t blends between the two.
		this.lightIntensityLow = this.light.intensity * 0.75f;
		this.lightIntensityHigh = this.light.intensity * 1.25f;
		this.SetupText();
	}

	private void OnEnable()
	{
		// Unsubscribing first means the handler can never be registered twice.
		LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
		LocalizationManager.OnLocalizeEvent += this.OnLocalize;
	}

	private void OnDisable()
	{
		LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
	}

	public void OnLocalize()
	{
		this.SetupText();
	}

	private void SetupText()
	{
		this.interactionText = LocalisationManager.Translate("Summon the Pursuer");
		this.interactionTextAlready = LocalisationManager.Translate("A Pursuer has already arrived");
		this.interactionTextSummoned = LocalisationManager.Translate("A Pursuer has been summoned");
	}

	public void TriggerPursuerSummonStation()
	{
		// The used flag makes the particles and the coroutine start at most once.
		if (!this.used)
		{
			this.used = true;
			this.usedParticles.SetActive(true);
			base.StartCoroutine(this.CreateBunchOfSplashes());
		}
	}

	private void Update()
	{
		if (this.playerIsInside && CharacterManager.player)
		{
			Transform playerTransform = CharacterManager.player.transform;
			Vector3 toStation = (base.transform.position - playerTransform.position).normalized;
			// A dot product above 0.2 means the player's forward lies within about 78 degrees of
			// the direction to the station.
			if (Vector3.Dot(playerTransform.forward, toStation) > 0.2f)
			{
				// Prompt priority: an active pursuer comes first, then progress already at the
				// arrival time; only the last case accepts input.
				if (Beneath.PursuerActive)
				{
					InteractUI.ShowInteract(this.interactionTextAlready, true, null, true);
				}
				else if (Beneath.PursuerProgress >= Beneath.GetPursuerArriveTime())
				{
					InteractUI.ShowInteract(this.interactionTextSummoned, true, null, true);
				}
				else
				{
					InteractUI.ShowInteract(this.interactionText, false, null, true);
					if (InputSystem.GetButtonDown(3))
					{
						// Setting progress to the arrival time is the summon, so on later frames
						// the summoned prompt branch above is shown instead.
						Beneath.PursuerProgress = Beneath.GetPursuerArriveTime();
						if (this.loopSound)
						{
							UnityEngine.Object.Destroy(this.loopSound);
						}
						JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PursuerBuy"), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform, false, null, null, false, false, null);
						// Broadcasts a one-byte Beneath sync message to the other clients.
						if (NetworkManager.IsMultiplayer)
						{
							NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_BoughtPursuerSummon, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
						}
						this.TriggerPursuerSummonStation();
					}
				}
			}
		}
		if (!this.used)
		{
			// Bobs the heart by up to 0.1 around local height 1.768, one full cycle about every
			// 6.28 seconds.
			this.heartRoot.localPosition = new Vector3(0f, 1.768f + Mathf.Sin(Time.time) * 0.1f, 0f);
		}
		if (this.playerIsInside && !this.used)
		{
			float previousDripT = this.dripT;
			this.dripT += Time.deltaTime;
			// Comparing against previousDripT fires each event only on the frame its time is
			// crossed: a drip at 1 second, then a splash later.
			if (this.dripT > 1f && previousDripT <= 1f)
			{
				this.dripParticles.Emit(1);
			}
			float heartOffset = this.heartRoot.localPosition.y - 1.768f;
			// The splash time follows the bob: with the defaults it is 1 + 0.35 + 0.1 * 0.3 = 1.38
			// s at the top and 1.32 s at the bottom.
			float splashTime = 1f + this.baseDropTOffset + heartOffset * this.dripTimeMultiplier;
			if (this.dripT > splashTime && previousDripT <= splashTime)
			{
				Vector2 jitter = UnityEngine.Random.insideUnitCircle;
				GameObject splashInstance = UnityEngine.Object.Instantiate<GameObject>(this.splashLow, this.splashLow.transform.position + new Vector3(jitter.x * 0.01f, 0f, jitter.y * 0.01f), this.splashLow.transform.rotation);
				splashInstance.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f, 360f), Space.Self);
				splashInstance.SetActive(true);
				// The cycle restarts only after the splash, so a player who leaves mid-cycle
				// resumes it on return.
				this.dripT = 0f;
			}
		}
		if (this.t < 1f && !this.used && this.playerIsInside)
		{
			this.t += Time.deltaTime;
			if (this.t > 1f)
			{
				this.t = 1f;
			}
			this.light.intensity = PrideTor.Lerp(this.lightIntensityLow, this.lightIntensityHigh, this.t);
			return;
		}
		// This branch does not check used, so after use the light fades back to low once the
		// player leaves.
		if (this.t > 0f && !this.playerIsInside)
		{
			this.t -= Time.deltaTime;
			if (this.t < 0f)
			{
				this.t = 0f;
			}
			this.light.intensity = PrideTor.Lerp(this.lightIntensityLow, this.lightIntensityHigh, this.t);
		}
	}

	private IEnumerator CreateBunchOfSplashes()
	{
		this.heart.SetActive(false);
		this.level1.SetActive(false);
		this.level2.SetActive(true);
		Vector3 level2Position = this.level2.transform.position;
		Vector3 level1Position = this.level1.transform.position;
		// tt reaches 1 after about half a second; level2 sits at level1's position until tt passes
		// 0.9 and then moves there, e.g. tt 0.95 gives a blend of 0.5.
		float tt = 0f;
		while (tt < 1f)
		{
			tt += Time.deltaTime * 2f;
			this.level2.transform.position = Vector3.Lerp(level1Position, level2Position, Mathf.Clamp01((tt - 0.9f) * 10f));
			yield return null;
		}
		// Ten copies of the splash are spread within 0.11 units of the template, each with a
		// random roll, once level2 is in place.
		for (int i = 0; i < 10; i++)
		{
			Vector2 jitter = UnityEngine.Random.insideUnitCircle;
			GameObject splashInstance = UnityEngine.Object.Instantiate<GameObject>(this.splash, this.splash.transform.position + new Vector3(jitter.x * 0.11f, 0f, jitter.y * 0.11f), this.splash.transform.rotation);
			splashInstance.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f, 360f), Space.Self);
			splashInstance.SetActive(true);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		// Only living players change the inside flag, on both enter and exit.
		if (player && player.health > 0f)
		{
			this.playerIsInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && player.health > 0f)
		{
			this.playerIsInside = false;
		}
	}
}
