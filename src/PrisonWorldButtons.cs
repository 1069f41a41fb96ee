/*
 * Interaction handlers for prison props driven by WorldButton presses: a door food slot, a
 * shower's two taps and a pair of solitary buttons. Each handler receives its WorldButton in Init,
 * records a closed pose, and moves toward an open pose with a 0 to 1 openT eased by SmoothStep.
 * The slot and the taps use a countdown timer as a cooldown and copy its state into
 * worldButton.tempCantUse every frame. The taps share the water and steam particles under their
 * parent, check the other tap's pressed state before switching them off, and report each change to
 * the parent PrisonShower.
 */
using TNet;
using UnityEngine;

public class WorldButtonPrisonFoodSlot : WorldButtonAction
{ 
	WorldButton worldButton;

	/// <summary>
	/// Starts at 2, so the slot cannot be used for the first two seconds; each press or release
	/// resets it to 1.1 seconds.
	/// </summary>
	private float timeSinceDidAThing= 2;

	public override void Init(WorldButton worldButton)
	{
		this.worldButton = worldButton;

		closeLocalPosition = transform.localPosition;
		openLocalPosition = transform.localPosition + new Vector3(0, 0.4f, 0);
	}

	Vector3 closeLocalPosition;
	Vector3 openLocalPosition;

	float openT;

	public override bool DoPressAction()
	{
		// Returning false refuses the press while the cooldown is still running.
		if (timeSinceDidAThing < 0)
		{
			timeSinceDidAThing = 1.1f;
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PrisonDoorFoodSlotOpen"), transform.position);
			worldButton.tempCantUse = true;
			return true;
		}
		return false;
	}

	public override void DoUnpressAction()
	{
		timeSinceDidAThing = 1.1f;
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PrisonDoorFoodSlotClose"), transform.position);
	}

	private void Update()
	{
		timeSinceDidAThing -= Time.deltaTime;
		if (timeSinceDidAThing < 0)
			worldButton.tempCantUse = false;
		else
			worldButton.tempCantUse = true;

		if (worldButton.pressed)
		{
			// openT moves at one unit per second, so a full open or close takes one second;
			// LateUpdate uses it to lift the slot by up to 0.4 units.
			openT = Mathf.Clamp01(openT + Time.deltaTime);
		}
		else
		{
			openT = Mathf.Clamp01(openT - Time.deltaTime);
		}
	}

	private void LateUpdate()
	{
		transform.localPosition = Vector3.Lerp(closeLocalPosition, openLocalPosition, PrideTor.SmoothStep(0, 1, openT));
	}
}

public class WorldButtonShowerTapHot : WorldButtonAction
{
	/// <summary>
	/// The two steam colours differ only in alpha: 0.3 when both taps are on, 0.9 when this tap
	/// runs alone.
	/// </summary>
	public static Color ColorWarm = new Color(1, 1, 1, 0.3f);
	public static Color ColorHot = new Color(1, 1, 1, 0.9f);

	ParticleSystem waterParticles;
	ParticleSystem steamParticles;
	JALVIRIOSoundSource showerSound;

	WorldButton otherTap;
	PrisonShower shower;
	WorldButton worldButton;

	/// <summary>
	/// Starts below zero so the first press is accepted at once.
	/// </summary>
	private float timeSinceDidAThing = -1f;

	public override void Init(WorldButton worldButton)
	{
		this.worldButton = worldButton;

		closeLocalRotation = transform.localRotation;
		openLocalRotation = transform.localRotation * Quaternion.Euler(0, 90, 0);
	}

	Quaternion closeLocalRotation;
	Quaternion openLocalRotation;

	float openT;

	private void OnEnable()
	{
		shower = transform.parent.GetComponent<PrisonShower>();
		// The sibling tap whose pressed state decides the steam colour and whether the water keeps
		// running.
		Transform t = transform.parent.Find("ShowerTap_01");
		if (t)
			otherTap = t.GetComponent<WorldButton>();

		t = transform.parent.Find("ShowerParticles/WaterParticles");
		if (t)
		{
			waterParticles = t.GetComponent<ParticleSystem>();
		}

		t = transform.parent.Find("ShowerParticles/SteamParticles");
		if (t)
		{
			steamParticles = t.GetComponent<ParticleSystem>();
		}
	}

	public override bool DoPressAction()
	{
		if (timeSinceDidAThing < 0)
		{
			timeSinceDidAThing = 1.1f;
			worldButton.tempCantUse = true;
			if (GameManager.LevelTime > 5)
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShowerTapTurn"), transform.position);
			var emission = waterParticles.emission;
			emission.enabled = true;
			emission = steamParticles.emission;
			emission.enabled = true;
			var main = steamParticles.main;
			// With both taps on the steam is faint; this tap alone gives the stronger hot colour.
			main.startColor = otherTap.pressed ? ColorWarm : ColorHot;

			if (!shower)
			{
				shower = transform.parent.GetComponent<PrisonShower>();
			}
			if (shower)
			{
				shower.HotTapOn();
			}

			return true;
		}
		return false;
	}

	public override void DoUnpressAction()
	{
		timeSinceDidAThing = 1.1f;
		if (GameManager.LevelTime > 5)
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShowerTapTurn"), transform.position);
		var emission = steamParticles.emission;
		emission.enabled = false;
		// Steam always stops, since only this tap switches it on; the water stops only when the
		// other tap is also off.
		if (!otherTap.pressed)
		{
			emission = waterParticles.emission;
			emission.enabled = false;
		}

		if (!shower)
		{
			shower = transform.parent.GetComponent<PrisonShower>();
		}
		if (shower)
			shower.HotTapOff();
	}

	private void LateUpdate()
	{
		// The timer runs at twice real time, so the 1.1 set on a press or release gives about 0.55
		// seconds of cooldown, and openT turns the tap its full 90 degrees in half a second.
		timeSinceDidAThing -= Time.deltaTime * 2;

		if (timeSinceDidAThing < 0)
			worldButton.tempCantUse = false;
		else
			worldButton.tempCantUse = true;

		if (worldButton.pressed)
		{
			openT = Mathf.Clamp01(openT + (Time.deltaTime * 2f));
		}
		else
		{
			openT = Mathf.Clamp01(openT - (Time.deltaTime * 2f));
		}

		transform.localRotation = Quaternion.Lerp(closeLocalRotation, openLocalRotation, PrideTor.SmoothStep(0, 1, openT));
	}
}

public class WorldButtonShowerTapCold : WorldButtonAction
{
	ParticleSystem waterParticles;
	ParticleSystem steamParticles;
	JALVIRIOSoundSource showerSound;

	WorldButton otherTap;
	PrisonShower shower;
	WorldButton worldButton;

	private float timeSinceDidAThing = -1f;

	public override void Init(WorldButton worldButton)
	{
		this.worldButton = worldButton;

		closeLocalRotation = transform.localRotation;
		openLocalRotation = transform.localRotation * Quaternion.Euler(0, 90, 0);
	}

	Quaternion closeLocalRotation;
	Quaternion openLocalRotation;

	float openT;

	private void OnEnable()
	{
		shower = transform.parent.GetComponent<PrisonShower>();
		Transform t = transform.parent.Find("ShowerTap_02");
		if (t)
			otherTap = t.GetComponent<WorldButton>();

		t = transform.parent.Find("ShowerParticles/WaterParticles");
		if (t)
		{
			waterParticles = t.GetComponent<ParticleSystem>();
			showerSound = t.GetComponent<JALVIRIOSoundSource>();
		}

		t = transform.parent.Find("ShowerParticles/SteamParticles");
		if (t)
		{
			steamParticles = t.GetComponent<ParticleSystem>();
		}
	}

	public override bool DoPressAction()
	{
		if (timeSinceDidAThing < 0)
		{
			timeSinceDidAThing = 1.1f;
			worldButton.tempCantUse = true;
			if (GameManager.LevelTime > 5)
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShowerTapTurn"), transform.position);
			var emission = waterParticles.emission;
			emission.enabled = true;
			// Steam emission is left as it is; this only makes steam from the other tap use the
			// faint colour while both taps are on.
			var main = steamParticles.main;
			main.startColor = WorldButtonShowerTapHot.ColorWarm;

			if (!shower)
			{
				shower = transform.parent.GetComponent<PrisonShower>();
			}
			if (shower)
				shower.ColdTapOn();

			return true;
		}
		return false;
	}

	public override void DoUnpressAction()
	{
		timeSinceDidAThing = 1.1f;
		if (GameManager.LevelTime > 5)
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShowerTapTurn"), transform.position);

		if (!otherTap.pressed)
		{
			var emission = waterParticles.emission;
			emission.enabled = false;
		}

		// With this tap off, any remaining steam comes from the other tap alone, so its colour
		// goes back to hot.
		var main = steamParticles.main;
		main.startColor = WorldButtonShowerTapHot.ColorHot;

		if (!shower)
		{
			shower = transform.parent.GetComponent<PrisonShower>();
		}
		if (shower)
			shower.ColdTapOff();
	}

	private void LateUpdate()
	{
		timeSinceDidAThing -= Time.deltaTime * 2;
		if (timeSinceDidAThing < 0)
			worldButton.tempCantUse = false;
		else
			worldButton.tempCantUse = true;

		float t = openT;
		if (worldButton.pressed)
		{
			openT = Mathf.Clamp01(openT + (Time.deltaTime * 2f));
		}
		else
		{
			openT = Mathf.Clamp01(openT - (Time.deltaTime * 2f));
		}

		// Rotation is written only while openT is still changing; once the clamp holds it at 0 or
		// 1 the write is skipped.
		if (t != openT)
			transform.localRotation = Quaternion.Lerp(closeLocalRotation, openLocalRotation, PrideTor.SmoothStep(0, 1, Mathf.Clamp01(openT)));
	}
}

public class WorldButtonSolitaryButton : WorldButtonAction
{
	/// <summary>
	/// Latches on the first press and is never cleared.
	/// </summary>
	bool pressed;
	public Renderer onRenderer;
	public Renderer offRenderer;
	public WorldButtonSolitaryButton otherButton;
	WorldButton worldButton;
	Transform moveThing;

	public override void Init(WorldButton worldButton)
	{
		this.worldButton = worldButton;
		moveThing = worldButton.button;
		// The moving part is worldButton.button, not this component's own transform.
		closeLocalPosition = moveThing.localPosition;
		openLocalPosition = moveThing.localPosition + new Vector3(0, 0, -0.07f);
	}

	Vector3 closeLocalPosition;
	Vector3 openLocalPosition;

	float openT;

	TNObject tnObject;
	bool dontSync;

	void OnEnable()
	{
		tnObject = GetComponent<TNObject>();
	}
	public override bool DoPressAction()
	{
		if (pressed == false)
		{
			
			GetComponentInChildren<JALVIRIOSoundSource>().Play();
			onRenderer.enabled = true;
			offRenderer.enabled = false;
			// pressed is set before calling otherButton, so when the partner presses this one back
			// the check above fails and the mutual calls stop after one round.
			pressed = true;
			// The DoorsOpen check means the doors are asked to open at most once, whichever button
			// is pressed first.
			if (SolitaryDoors.DoorsOpen == false)
				SolitaryDoors.Instance.OpenDoors(0);
			otherButton.DoPressAction();
		}
		// Always reports success, even when the button was already down.
		return true;
	}

	public override void DoUnpressAction()
	{
		
	}

	private void LateUpdate()
	{
		if (pressed)
		{
			// Slides the button 0.07 units along local negative z over half a second, then
			// disables the component, since nothing moves it back.
			openT = Mathf.Clamp01(openT + (Time.deltaTime * 2f));
			moveThing.localPosition = Vector3.Lerp(closeLocalPosition, openLocalPosition, PrideTor.SmoothStep(0, 1, openT));

			if (openT == 1)
				this.enabled = false;
		}
	}
}
