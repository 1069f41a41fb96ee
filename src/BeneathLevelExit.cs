/*
 * Controls the level's exit: it starts hidden unless it is the exit of an unfinished trickster
 * level in area 4, shows once the exit timer and enemy requirement are met, and ends the level
 * when a player enters it. Show and Hide switch renderers, collider and the shader's _ExitPos
 * together, and a host whose clients cannot set visibility also sends them the new state.
 * OnTriggerEnter acts only while showing, so hiding also blocks leaving.
 */
using System;
using FMODUnity;
using Rewired;
using TNet;
using UnityEngine;

[RequireComponent(typeof(TNObject))]
public class BeneathLevelExit : MonoBehaviour
{
	private void OnEnable()
	{
		this.thisCollider = base.GetComponent<Collider>();
		this.levelProgression = UnityEngine.Object.FindObjectOfType<LevelProgression>();
		// Trickster level 6 also stays hidden until at least four trickster rooms are cleared.
		if (Beneath.CurrentArea != 4 || this.tricksterLevel < 0 || Beneath.HasFinishedTricksterLevel(this.tricksterLevel) || (this.tricksterLevel == 6 && Beneath.NumTricksterRoomsCleared < 4))
		{
			this.Hide();
		}
		// A user-made level without the end-zone mode disables the exit entirely; otherwise
		// requireAllDead follows its all-kill setting, but only if it was already set.
		if (GameManager.IsUGC && LevelEditorPlay.Instance && !LevelEditorPlay.Instance.ugcLevel.GameModeEndZone)
		{
			base.enabled = false;
			return;
		}
		if (this.requireAllDead && GameManager.IsUGC && LevelEditorPlay.Instance)
		{
			this.requireAllDead = LevelEditorPlay.Instance.ugcLevel.GameModeAllKill;
		}
	}

	private void Start()
	{
		if (!this.showing)
		{
			// Moves _ExitPos a million units away while hidden, the same value Hide uses.
			Shader.SetGlobalVector("_ExitPos", new Vector4(1000000f, 1000000f, 1000000f, 0f));
		}
	}

	private void LateUpdate()
	{
		// On clients, visibility is decided here only when clientCanSetVisibility is set.
		if (!NetworkManager.IsSinglePlayerOrHost && !this.clientCanSetVisibility)
		{
			return;
		}
		if (!Beneath.InTransition && Beneath.CurrentArea == 3)
		{
			return;
		}
		// Shows once the game is not won, the exit timer is full (or play is outside Beneath, or
		// this is a blood portal), and enemies are dead or not required; user-made levels may also
		// count enemies through the level editor.
		if (!this.showing && !GameManager.HasWon && (!GameManager.IsBeneath || this.bloodPortal || Beneath.ExitOpenProgress >= 1f) && (this.levelProgression.AreAllEnemiesDead() || !this.requireAllDead || (GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.Instance.AreAllEnemiesDead())))
		{
			this.Show();
			return;
		}
		if (this.showing && GameManager.HasWon)
		{
			this.Hide();
		}
	}

	public void Show()
	{
		if (!this.clientCanSetVisibility && NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeChangeExitVisibility), PTTRNet.MessageTypeChangeExitVisibility);
		}
		this.showing = true;
		// When alternateRenderers is set, it replaces thisRenderer entirely.
		if (this.alternateRenderers != null && this.alternateRenderers.Length != 0)
		{
			for (int i = 0; i < this.alternateRenderers.Length; i++)
			{
				this.alternateRenderers[i].enabled = true;
			}
		}
		else if (this.thisRenderer)
		{
			this.thisRenderer.enabled = true;
		}
		this.thisCollider.enabled = true;
		if (this.sound)
		{
			this.sound.SetActive(true);
			// In area 4 scenario trickster rooms, starting the exit sound also stops boss music.
			if (Beneath.CurrentArea == 4 && Beneath.InScenarioTricksterRoom())
			{
				Beneath.BossStopMusic = true;
			}
		}
		Vector3 position = base.transform.position;
		Shader.SetGlobalVector("_ExitPos", new Vector4(position.x, position.y, position.z, 0f));
	}

	public void Hide()
	{
		if (!this.clientCanSetVisibility && NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeChangeExitVisibility), PTTRNet.MessageTypeChangeExitVisibility);
		}
		this.showing = false;
		if (this.alternateRenderers != null && this.alternateRenderers.Length != 0)
		{
			for (int i = 0; i < this.alternateRenderers.Length; i++)
			{
				this.alternateRenderers[i].enabled = false;
			}
		}
		else if (this.thisRenderer)
		{
			this.thisRenderer.enabled = false;
		}
		this.thisCollider.enabled = false;
		Shader.SetGlobalVector("_ExitPos", new Vector4(1000000f, 1000000f, 1000000f, 0f));
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		if (!this.showing)
		{
			return;
		}
		if (GameManager.IsBeneath && Beneath.CurrentArea == 5 && Beneath.InTransition && Beneath.CurrentLevel == 0 && !Beneath.CanAccessFir(null))
		{
			return;
		}
		if (otherCollider.GetComponent<BeneathIntensityEnemyTrigger>() != null)
		{
			return;
		}
		// Only player colliders end the level, and in Beneath only after generation has finished
		// and the fade into the level has started.
		if (otherCollider.GetComponentInParent<PTTRPlayer>() && !GameManager.HasWon && (!GameManager.IsBeneath || (!ModuleLevelGenerator.GeneratingLevel && ModuleLevelGenerator.StartedFadingIntoLevel)))
		{
			string name = otherCollider.name;
			if (name == "ChaosAOE" || name == "NetPhysicsOwnTrigger")
			{
				return;
			}
			Beneath.NextTricksterRoom = this.tricksterLevel;
			if (NetworkManager.IsMultiplayer)
			{
				NetSceneManager.SendLevelWonPacket(this.bloodPortal, false, false, false);
				if (!NetworkManager.IsHost)
				{
					// Non-host players snap the fade to fully black at once.
					FadeScreen.SnapToValue(1f);
				}
			}
			NetSceneManager.Instance.LevelWon(this.bloodPortal, false, false, false, -2);
			// Clearing showing makes later contacts return at the first check.
			this.showing = false;
			base.enabled = false;
		}
	}

	public bool requireAllDead = true;

	public bool clientCanSetVisibility = true;

	public Renderer thisRenderer;

	private Collider thisCollider;

	public int tricksterLevel = -1;

	private LevelProgression levelProgression;

	private bool showing;

	public bool isForFireAndBlood;

	public GameObject sound;

	public bool bloodPortal;

	[NonSerialized]
	public Renderer[] alternateRenderers;
}
