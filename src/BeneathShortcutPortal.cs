/*
 * Runs a shortcut portal that exists only once the matching progression count is reached (CRY at
 * 5, RUI at 8); otherwise it destroys itself in Awake. A portal that survives clones its
 * materials, drives the portal shader from the animation time and pulses the glow emission in each
 * LateUpdate, then frees the clones on destroy. When a living player enters, the scene manager
 * ends the level with the shortcut's flag, and in multiplayer the win is broadcast first.
 */
using System;
using UnityEngine;

public class BeneathShortcutPortal : MonoBehaviour
{
	public Animation anim;

	public Renderer portalRenderer;

	public Renderer[] glowyShit;

	public bool cryShortcut;

	public bool ruiShortcut;

	private const string MatParam = "_AnimTime";

	private const string MatEmissionParam = "_EmissionColor";

	private Material matInstance;

	private Material matGlowInstance;

	private Color glowColour1;

	private Color glowColour2;

	private AnimationState animState;

	private void Awake()
	{
		// cryShortcut takes precedence; the RUI count is checked only when cryShortcut is false.
		if (this.cryShortcut)
		{
			if (Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedCRY).GetInt() < 5)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
		}
		else if (this.ruiShortcut && Beneath.progression.GetValue(Beneath.SavedValues.TimesReachedRUI).GetInt() < 8)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		// Per-instance material copies keep these shader changes off any other renderer that
		// shares the original; OnDestroy frees them.
		this.matInstance = new Material(this.portalRenderer.sharedMaterial);
		this.portalRenderer.sharedMaterial = this.matInstance;
		if (this.glowyShit.Length != 0)
		{
			// All glow renderers share one copy made from the first renderer's material, so they
			// pulse together.
			this.matGlowInstance = new Material(this.glowyShit[0].sharedMaterial);
			for (int i = 0; i < this.glowyShit.Length; i++)
			{
				this.glowyShit[i].sharedMaterial = this.matGlowInstance;
			}
			this.glowColour1 = this.matGlowInstance.GetColor(MatEmissionParam);
			// The glow swings between the original emission and half of it.
			this.glowColour2 = this.glowColour1 * 0.5f;
		}
		if (this.anim)
		{
			this.animState = this.anim["Take 001"];
		}
	}

	private void OnDestroy()
	{
		if (this.matInstance)
		{
			UnityEngine.Object.DestroyImmediate(this.matInstance);
			this.matInstance = null;
		}
		if (this.matGlowInstance)
		{
			UnityEngine.Object.DestroyImmediate(this.matGlowInstance);
			this.matGlowInstance = null;
		}
	}

	private void LateUpdate()
	{
		if (this.animState != null)
		{
			// LateUpdate runs after animation has updated, so the shader receives this frame's
			// normalised clip time.
			this.matInstance.SetFloat(MatParam, this.animState.normalizedTime);
		}
		if (this.matGlowInstance)
		{
			// PingPong on time times 0.3 gives one full bright-dim-bright cycle about every 6.7
			// seconds.
			this.matGlowInstance.SetColor(MatEmissionParam, Color.Lerp(this.glowColour1, this.glowColour2, Mathf.PingPong(Time.time * 0.3f, 1f)));
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && player.health > 0f)
		{
			// The HasWon check stops the win from being raised again once the level is already
			// won.
			if (this.cryShortcut)
			{
				if (!GameManager.HasWon)
				{
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShortcutPortalUse"), base.transform.position + Vector3.up, null, false, null, null, false, false, null);
					if (NetworkManager.IsMultiplayer)
					{
						NetSceneManager.SendLevelWonPacket(false, false, true, false);
					}
					NetSceneManager.Instance.LevelWon(false, false, true, false, -2);
				}
			}
			else if (this.ruiShortcut && !GameManager.HasWon)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ShortcutPortalUse"), base.transform.position + Vector3.up, null, false, null, null, false, false, null);
				if (NetworkManager.IsMultiplayer)
				{
					NetSceneManager.SendLevelWonPacket(false, false, false, true);
				}
				NetSceneManager.Instance.LevelWon(false, false, false, true, -2);
			}
		}
	}
}
