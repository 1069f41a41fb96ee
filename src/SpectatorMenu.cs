/*
 * Shows the death overlay in multiplayer and drives the spectator camera. Update opens the panel
 * when the local player is dead while others are still playing and the level is not won or at
 * arena end, and closes it once that no longer holds. While the panel is open, LateUpdate follows
 * the chosen living player's spectator camera. It also fades the panel between full and faint
 * depending on the pointer, which the pointer handlers track. NextCamera and PreviousCamera cycle
 * through living players, or through level camera positions outside multiplayer.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpectatorMenu : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	private const string String_RegularCamera = "CAMERA CONTROL";

	private const string String_ThirdPersonCamera = "SPECTATING";

	private const string String_LevelComplete = "LEVEL COMPLETE";

	private const string String_YouAreDead = "YOU ARE DEAD";

	private const float AlphaUnimportant = 0.3f;

	private bool pointerInside;

	public GameObject textHost;

	public GameObject textClient;

	public Text header;

	public Text spectatingInfo;

	private NetPlayerModel spectatingPlayer;

	private CanvasGroup canvasGroup;

	/// <summary>
	/// Raises the head position by 0.25 units before the line-of-sight test to the camera.
	/// </summary>
	private static Vector3 HeadCenterOffset = new Vector3(0f, 0.25f, 0f);

	private float alpha = 1f;

	private int spectatingPlayerIndex = -1;

	private bool showing;

	private void OnEnable()
	{
		if (NetworkManager.IsSinglePlayer)
		{
			base.enabled = false;
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		showing = false;
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0f;
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable = false;
	}

	private void Update()
	{
		if (!showing && GameManager.IsDead && !GameManager.AllDead && !GameManager.HasWon && (!GameManager.IsArena && !GameManager.IsEndlessArena || !GameManager.ArenaEnd))
		{
			showing = true;
			canvasGroup.alpha = 1f;
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;
			if (!NetworkManager.IsMultiplayer)
			{
				spectatingInfo.text = LocalisationManager.Translate("CAMERA CONTROL");
			}
			else
			{
				spectatingInfo.text = LocalisationManager.Translate("SPECTATING") + ": ";
			}
			// The open condition requires IsDead, so this sets the untranslated dead text.
			header.text = ((!GameManager.IsDead) ? "LEVEL COMPLETE" : "YOU ARE DEAD");
			// Restarts on the first living player each time the panel opens.
			SetSpectatingPlayer(0);
		}
		else if (showing && (!GameManager.IsDead || GameManager.AllDead || GameManager.HasWon || ((GameManager.IsArena || GameManager.IsEndlessArena) && GameManager.ArenaEnd)))
		{
			showing = false;
			canvasGroup.alpha = 0f;
			canvasGroup.blocksRaycasts = false;
			canvasGroup.interactable = false;
		}
	}

	private void LateUpdate()
	{
		if (showing)
		{
			if (NetworkManager.IsMultiplayer && GameManager.IsDead && !GameManager.HasWon && !GameManager.AllDead && spectatingPlayer != null)
			{
				Vector3 cameraPoint = spectatingPlayer.spectatorCameraClose.position;
				if (spectatingPlayer.headTransform)
				{
					Vector3 headPoint = spectatingPlayer.headTransform.position + HeadCenterOffset;
					Vector3 toCamera = cameraPoint - headPoint;
					float cameraDistance = toCamera.magnitude;
					toCamera /= cameraDistance;
					// If static geometry lies between the head and the close camera point, the
					// target drops to the head point itself. FindValidCameraPoint is then given
					// that point and the spectator camera position.
					if (Physics.Raycast(headPoint, toCamera, cameraDistance, LayerManager.StaticDefaultMask))
					{
						cameraPoint = headPoint;
					}
				}
				CameraManager.LastSpectatedPlayerPosition = spectatingPlayer.GetTargetPosition();
				CameraManager.LerpCameraPosition(CameraManager.FindValidCameraPoint(cameraPoint, spectatingPlayer.spectatorCamera.position), spectatingPlayer.spectatorCamera.rotation, 3f);
			}
			// Fades up at 5 per second but down at 0.35, so 1 to 0.3 takes 2 s and 0.3 to 1 takes
			// about 0.14 s. The alpha field survives hiding, so it, not the 1 set in Update,
			// decides the opacity from the first LateUpdate.
			float targetAlpha = (pointerInside ? 1f : AlphaUnimportant);
			if (alpha < targetAlpha)
			{
				alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime * 5f);
			}
			else if (alpha > targetAlpha)
			{
				alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime * 0.35f);
			}
			if (canvasGroup.alpha != alpha)
			{
				canvasGroup.alpha = alpha;
			}
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void NextCamera()
	{
		if (NetworkManager.IsMultiplayer)
		{
			SetSpectatingPlayer(spectatingPlayerIndex + 1);
		}
		else if (LevelProgression.Instance)
		{
			LevelProgression.Instance.NextSpectatorCameraPosition();
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void PreviousCamera()
	{
		if (NetworkManager.IsMultiplayer)
		{
			SetSpectatingPlayer(spectatingPlayerIndex - 1);
		}
		else if (LevelProgression.Instance)
		{
			LevelProgression.Instance.PreviousSpectatorCameraPosition();
		}
	}

	private void SetSpectatingPlayer(int newIndex)
	{
		// Wraps the index over the other living players: with 3 of them, -1 becomes 2 and 3
		// becomes 0. With none, it stays 0 and no model is found.
		int lastIndex = NetworkManager.Instance.GetNumOtherLivingPlayers() - 1;
		if (lastIndex < 0)
		{
			lastIndex = 0;
		}
		spectatingPlayerIndex = newIndex;
		if (spectatingPlayerIndex < 0)
		{
			spectatingPlayerIndex = lastIndex;
		}
		else if (spectatingPlayerIndex > lastIndex)
		{
			spectatingPlayerIndex = 0;
		}
		NetPlayerModel netPlayerModel = null;
		int livingIndex = 0;
		// Counts only non-null, non-self, living entries of connectedPlayers, so indexes follow
		// that order and shift when someone dies.
		for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
		{
			NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
			if (netPlayer != null && !netPlayer.self && !netPlayer.IsDead())
			{
				if (livingIndex == spectatingPlayerIndex)
				{
					netPlayerModel = netPlayer.netPlayerModel;
				}
				livingIndex++;
			}
		}
		// The label is only rewritten when the target changes.
		if (netPlayerModel != spectatingPlayer)
		{
			spectatingPlayer = netPlayerModel;
			spectatingInfo.text = LocalisationManager.Translate("SPECTATING") + ": " + ((netPlayerModel != null) ? netPlayerModel.netPlayer.playerName : "");
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		pointerInside = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		pointerInside = false;
	}
}
