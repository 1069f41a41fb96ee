/*
 * Runs a timed boss introduction and the fades of the boss health HUD. ShowBossName goes through
 * the single registered instance, which picks the title, name, underline and icon elements for the
 * boss index, zeroes their alphas and restarts the timer. Update then moves each element along
 * fixed time windows: it fades each one in, holds it, then fades it out, and it widens the
 * underlines. It also starts fading the health HUD in at 11 s and hides the intro elements after
 * 12.6 s. Hide switches Update to a branch that fades the HUD out over 3 s and then disables the
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the boss title sequences as well as the health bar and its fade.
/// </summary>
public class BeneathBossUI : MonoBehaviour{
	
	#region Serialized properties

	/// <summary>
	/// The Common title pair is used for boss indices other than 3, and the End pair only for index
	/// 3.
	/// </summary>
	[SerializeField] public Text titleTextCommon;
	[SerializeField] public Image titleUnderlineCommon; 
	[SerializeField] public Text titleTextEnd; 
	[SerializeField] public Image titleUnderlineEnd; 
	/// <summary>
	/// One name text, underline and icon set per boss. SetAndRun maps bossIndex 1, 2 and 3 to the
	/// Aberration, Trickster and End sets, and any other value falls back to the Necromancer set.
	/// </summary>
	[SerializeField] public Text nameTextNecromancer;
	[SerializeField] public Image nameUnderlineNecromancer;
	[SerializeField] public Image necromancerIcon;
	[SerializeField] public Text nameTextAberration;
	[SerializeField] public Image nameUnderlineAberration;
	[SerializeField] public Image aberrationIcon;
	[SerializeField] public Text nameTextTrickster;
	[SerializeField] public Image nameUnderlineTrickster;
	[SerializeField] public Image tricksterIcon;
	[SerializeField] public Text nameTextEnd;
	[SerializeField] public Image nameUnderlineEnd;
	[SerializeField] public Image endIcon;

	#endregion
	
	private UIAnimation[] anims;
	private Vector3 titleLocalPosition;
	private Vector3 nameLocalPosition;
	
	// Colours of the various UI elements
	private Color titleTextColour = new Color(1,1,1,1);
	/// <summary>
	/// Working colours whose alpha Update eases and reassigns each frame. SetAndRun zeroes the text
	/// and underline alphas before a run.
	/// </summary>
	private Color nameTextColour = new Color(1,1,1,1);
	private Color nameUnderlineColour = new Color(1,1,1,1);
	private Color titleUnderlineColour = new Color(1,1,1,1);
	/// <summary>
	/// The icon's alpha peaks at 0.75 rather than 1.
	/// </summary>
	private Color iconColour = new Color(1,1,1,0);
	/// <summary>
	/// Update overwrites only x as the underlines grow: 300 to 700 for the name, 0 to 450 for the
	/// title. The height stays 2.
	/// </summary>
	private Vector2 nameUnderlineSizeDelta = new Vector2(700, 2);
	private Vector2 titleUnderlineSizeDelta = new Vector2(450, 2);

	// Timings
	private const float timeTitleTextStart = 0f;
	/// <summary>
	/// Fade-in windows in seconds since SetAndRun; each alpha eases from 0 to 1 between Start and
	/// End. For example, title text at 1.5 s gives lerp 0.5.
	/// </summary>
	private const float timeTitleTextEnd = 3f;
	private const float timeTitleUnderlineStart = 0.4f;
	private const float timeTitleUnderlineEnd = 3.7f;
	private const float timeNameTextStart = 1.5f;
	private const float timeNameTextEnd = 5f;
	private const float timeNameUnderlineStart = 2f;
	private const float timeNameUnderlineEnd = 6f;
	private const float timeIconStart = 2f;
	private const float timeIconEnd = 6f;
	
	/// <summary>
	/// Once timeRunning passes an outtime Start, that element switches to a 1-to-0 fade. Each
	/// outtime Start falls after its fade-in End (3 &lt; 8, 5 &lt; 9.5, 6 &lt; 8), so every element
	/// reaches full alpha before it fades.
	/// </summary>
	private const float outtimeTitleTextStart = 8f;
	private const float outtimeTitleTextEnd = 10f;
	private const float outtimeTitleUnderlineStart = 7.7f;
	private const float outtimeTitleUnderlineEnd = 9.7f;
	private const float outtimeNameTextStart = 9.5f;
	private const float outtimeNameTextEnd = 11.5f;
	private const float outtimeNameUnderlineStart = 9.2f;
	private const float outtimeNameUnderlineEnd = 11.2f;
	private const float outtimeIconStart = 8f;
	private const float outtimeIconEnd = 10f;

	private const float healthFadeInStart = 11f;
	private const float healthFadeInEnd = 12.5f;
	/// <summary>
	/// The fade-out is timed from the Hide call through timeHiding, not through timeRunning.
	/// </summary>
	private const float healthFadeOutStart = 0f;
	private const float healthFadeOutEnd = 3f;
	//Controls the intro and outro animations
	private bool running;
	/// <summary>
	/// Advances only while running is true and bossDead is false.
	/// </summary>
	private float timeRunning;
	/// <summary>
	/// The element set chosen by SetAndRun. Update dereferences these during the intro, so
	/// SetAndRun must run first.
	/// </summary>
	private Text titleText;
	private Text nameText;
	private Image titleUnderline;
	private Image nameUnderline;
	private Image icon;
	/// <summary>
	/// Receives the full name, without the line break added for the title display.
	/// </summary>
	public Text healthBarNameText;
	//Health bar controls
	private float timeHiding;
	private RectTransform titleUnderlineTransform;
	private RectTransform nameUnderlineTransform;
	/// <summary>
	/// Selects Update's branch: false runs the intro timeline, true runs the health fade-out.
	/// </summary>
	private bool bossDead;
	#region Event Handlers
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The static methods reach only the most recently
	/// awoken component.
	/// </summary>
	private static BeneathBossUI Instance;
	
	private const string SoundTitle = "BossTitle";
	/// <summary>
	/// Update plays the title sound only while this is false, then sets it.
	/// </summary>
	private bool bSoundTitle;
	void Awake(){
		Instance = this;
	}

	void OnDestroy(){
		Instance = null;
	}

	#endregion Event Handlers
	
	#region Static Methods

	/// <summary>
	/// Plays the boss name animation and prepares (and activates) the boss health bar.
	/// </summary>
	/// <param name="name">Boss name.</param>
	public static void ShowBossName(string name, int bossIndex)
	{
		// Instance is null before Awake or after OnDestroy, so calling this then throws.
		Instance.SetAndRun(name, bossIndex);
	}

	/// <summary>
	/// Fades the health bar out.
	/// </summary>
	public static void Hide()
	{
		// running is set again so the fade-out also plays after a finished intro has cleared it.
		Instance.bossDead = true;
		Instance.running = true;
	}

	#endregion
	
	#region Instance Methods

	/// <summary>
	/// Sets the boss name and alpha then starts the title animation.
	/// </summary>
	/// <param name="name">The name of the boss.</param>
	public void SetAndRun(string name, int bossIndex){
		// Re-enabling matters because a previous fade-out leaves the component disabled.
		running = true;
		bossDead = false;
		timeHiding = 0f;
		this.enabled = true;
		timeRunning = 0f;
		if (Compass.Instance){
			Compass.Instance.FadeOut();
		}
		healthBarNameText.text = name;
		
		// For bossIndex below 3, the first space becomes a line break, so "Iron Old Warden"
		// becomes "Iron\nOld Warden". The check index > 0 leaves a name that starts with a space
		// unsplit.
		int index = name.IndexOf(' ');	
		
		if (index > 0){
			
			if (bossIndex < 3){
				name = name.Substring(0, index) + "\n" + name.Substring(index+1,name.Length - index - 1);
			}
		} 
		
		// Each chain starts from the default set and overrides it only for indices 1 to 3.
		nameText = nameTextNecromancer;
		if (bossIndex == 1) nameText = nameTextAberration;
		else if (bossIndex == 2) nameText = nameTextTrickster;
		else if (bossIndex == 3) nameText = nameTextEnd;

		nameUnderline = nameUnderlineNecromancer;
		if (bossIndex == 1) nameUnderline = nameUnderlineAberration;
		else if (bossIndex == 2) nameUnderline = nameUnderlineTrickster;
		else if (bossIndex == 3) nameUnderline = nameUnderlineEnd;

		icon = necromancerIcon;
		if (bossIndex == 1) icon = aberrationIcon;
		else if (bossIndex == 2) icon = tricksterIcon;
		else if (bossIndex == 3) icon = endIcon;

		titleText = titleTextCommon;
		if (bossIndex == 3) titleText = titleTextEnd;

		titleUnderline = titleUnderlineCommon;
		if (bossIndex == 3) titleUnderline = titleUnderlineEnd;
		
		// Starting from zero alpha makes the elements invisible on the first frame after they are
		// activated.
		titleTextColour.a = 0;
		nameTextColour.a = 0;
		titleUnderlineColour.a = 0;
		nameUnderlineColour.a = 0;
		
		
		nameText.text = name;
		nameText.color = nameTextColour;
		nameUnderline.color = nameUnderlineColour;
		titleText.color = titleTextColour;
		titleUnderline.color = titleUnderlineColour;
		
		icon.color = iconColour;
		
		nameText.gameObject.SetActive(true);
		titleText.gameObject.SetActive(true);
		nameUnderline.gameObject.SetActive(true);
		titleUnderline.gameObject.SetActive(true);

		// Cached so Update can resize the underlines without looking them up each frame.
		titleUnderlineTransform = titleUnderline.rectTransform;	
		nameUnderlineTransform = nameUnderline.rectTransform;
		
		
	}	

	void Update(){
		if (running){
			if (!bossDead) {
				
				//Runs through all the main boss name animations
				timeRunning += Time.deltaTime;
				float lerpValue;
				// timeTitleTextStart is 0, so this branch, and the title sound, run on the first
				// frame that has a positive deltaTime.
				if (timeRunning > timeTitleTextStart ){
					if (!bSoundTitle){
						bSoundTitle = true;
						JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTitle), 
						                            CameraManager.GetCameraPosition());
	
					}
					// Between the fade-in End and the outtime Start, Clamp01 holds the alpha at 1.
					// For example, title text at 5 s gives lerp 5/3, clamped to 1.
					if (timeRunning > outtimeTitleTextStart){
						lerpValue = (timeRunning - outtimeTitleTextStart)/(outtimeTitleTextEnd-outtimeTitleTextStart);
						titleTextColour.a = PrideTor.SmoothStep(1f,0f,Mathf.Clamp01(lerpValue));
						titleText.color = titleTextColour;
					}
					else{
						lerpValue = (timeRunning - timeTitleTextStart)/(timeTitleTextEnd-timeTitleTextStart);
						
						titleTextColour.a = PrideTor.SmoothStep(0f,1f,Mathf.Clamp01(lerpValue));
						titleText.color = titleTextColour;
					}
				}
				
				if (timeRunning > timeNameTextStart){
					if (timeRunning > outtimeNameTextStart){
						lerpValue = (timeRunning - outtimeNameTextStart)/(outtimeNameTextEnd-outtimeNameTextStart);
						nameTextColour.a = PrideTor.SmoothStep(1f,0f,Mathf.Clamp01(lerpValue));
						nameText.color = nameTextColour;
					}
					else {
						lerpValue = (timeRunning - timeNameTextStart)/(timeNameTextEnd-timeNameTextStart);
						nameTextColour.a = PrideTor.SmoothStep(0f,1f,Mathf.Clamp01(lerpValue));
						nameText.color = nameTextColour;
					}
				}
				
				if (timeRunning > timeTitleUnderlineStart){
					if (timeRunning > outtimeTitleUnderlineStart){
						lerpValue = (timeRunning - outtimeTitleUnderlineStart)/(outtimeTitleUnderlineEnd-outtimeTitleUnderlineStart);
						titleUnderlineColour.a = PrideTor.SmoothStep(1f,0f,Mathf.Clamp01(lerpValue));
						titleUnderline.color = titleTextColour;
					}
					else {
						lerpValue = (timeRunning - timeTitleUnderlineStart)/(timeTitleUnderlineEnd-timeTitleUnderlineStart);
						// Width and alpha share one lerp, so the underline widens as it appears.
						titleUnderlineSizeDelta.x = PrideTor.SmoothStep(0f,450f,Mathf.Clamp01(lerpValue));
						titleUnderlineTransform.sizeDelta = titleUnderlineSizeDelta;
						titleUnderlineColour.a = PrideTor.SmoothStep(0f,1f,Mathf.Clamp01(lerpValue));
						titleUnderline.color = titleTextColour;	
					}
				}
				
				if (timeRunning > timeNameUnderlineStart){
					
					if (timeRunning > outtimeNameUnderlineStart){
						lerpValue = (timeRunning - outtimeNameUnderlineStart)/(outtimeNameUnderlineEnd-outtimeNameUnderlineStart);
						nameUnderlineColour.a = PrideTor.SmoothStep(1f,0f,Mathf.Clamp01(lerpValue));
						nameUnderline.color = nameTextColour;
					}
					else {
						lerpValue = (timeRunning - timeNameUnderlineStart)/(timeNameUnderlineEnd-timeNameUnderlineStart);
						nameUnderlineSizeDelta.x = PrideTor.SmoothStep(300f,700f,Mathf.Clamp01(lerpValue));
						nameUnderlineTransform.sizeDelta = nameUnderlineSizeDelta;
						nameUnderlineColour.a = PrideTor.SmoothStep(0f,1f,Mathf.Clamp01(lerpValue));
						nameUnderline.color = nameTextColour;
					}
				}

				// The icon uses the same in/out pattern but eases between 0 and 0.75.
				if (timeRunning > timeIconStart){
					if (timeRunning > outtimeIconStart){
						lerpValue = (timeRunning - outtimeIconStart)/(outtimeIconEnd-outtimeIconStart);
						iconColour.a = PrideTor.SmoothStep(0.75f,0f,Mathf.Clamp01(lerpValue));
						icon.color = iconColour;
					}
					else {
						lerpValue = (timeRunning - timeIconStart)/(timeIconEnd-timeIconStart);
						iconColour.a = PrideTor.SmoothStep(0f,0.75f,Mathf.Clamp01(lerpValue));
						icon.color = iconColour;
					}			
				}

				//Health bar (health fight component) fade in
				if (timeRunning > healthFadeInStart){
					// The divisor 1.5 is the fade-in span; it
					// equals healthFadeInEnd - healthFadeInStart, so the bar reaches full alpha at
					// 12.5s. Changing either timing breaks that match.
					lerpValue = (timeRunning - healthFadeInStart)/(1.5f);
					BossHealthHUD.Instance.SetAlpha(PrideTor.SmoothStep(0f,1f,Mathf.Clamp01(lerpValue)));
				}
				
				// 10 + 2.6 = 12.6 s falls after the health fade-in ends at 12.5 s. The fade-in
				// block runs earlier in the same frame, so the HUD is at full alpha when running
				// is cleared.
				if (timeRunning > outtimeIconEnd + 2.6f){
					running = false;
					nameText.gameObject.SetActive(false);
					titleText.gameObject.SetActive(false);
					nameUnderline.gameObject.SetActive(false);
					titleUnderline.gameObject.SetActive(false);
					icon.gameObject.SetActive(false);
				}
			} else {
				// Fade-out branch, reached only after Hide. Example: at 1.5 s timeAlpha is 0.5,
				// the midpoint of the 1-to-0 ease.
				timeHiding += Time.deltaTime;
				// timeHiding is reset by SetAndRun, so each fade-out starts from zero; after it
				// completes the component is disabled until SetAndRun runs again.
				float timeAlpha = PrideTor.InverseLerp(healthFadeOutStart,healthFadeOutEnd,timeHiding);
				BossHealthHUD.Instance.SetAlpha(PrideTor.SmoothStep(1,0,Mathf.Clamp01(timeAlpha)));
				
				// Disabling stops Update. running stays true, so a later re-enable without
				// SetAndRun would resume this branch.
				if (timeAlpha >= 1){
					this.enabled = false;
				}
			}
		}
	}

	#endregion
}
