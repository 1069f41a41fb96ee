/*
 * Controls the level exit. It is hidden when enabled, and LateUpdate shows it once the win
 * condition is met. On a player's touch it reports the level as won locally and, in multiplayer,
 * to the others. User-made levels can disable it or supply its all-kill rule. Showing enables the
 * renderers and collider, and in scenarios it loops an exit sound that Hide fades out.
 */
using TNet;
using UnityEngine;

[RequireComponent(typeof(TNObject))]
public class LevelExitZone : MonoBehaviour
{
    private Renderer thisRenderer;

    private Collider thisCollider;

    private LevelProgression levelProgression;

    private bool showing;

    private bool hasShown;

    public Transform exitSoundPosition;

    public bool requireAllDead = true;

    [System.NonSerialized]
    public Renderer[] alternateRenderers;

    private JALVIRIOSoundSource loopSound;

    private bool hasLoopSound;

    private void OnEnable()
    {
        thisRenderer = GetComponent<Renderer>();
        thisCollider = GetComponent<Collider>();
        levelProgression = Object.FindObjectOfType<LevelProgression>();
        Hide();
        // A user-made level without the end-zone game mode turns this component off, so LateUpdate
        // never shows the exit.
        if (GameManager.IsUGC && LevelEditorPlay.Instance && !LevelEditorPlay.Instance.ugcLevel.GameModeEndZone)
        {
            base.enabled = false;
        }
        else if (requireAllDead && GameManager.IsUGC && LevelEditorPlay.Instance)
        {
            requireAllDead = LevelEditorPlay.Instance.ugcLevel.GameModeAllKill;
        }
    }

    private void LateUpdate()
    {
        // hasShown lets this automatic show happen once. It fires when all enemies are dead, when
        // kills are not required, or when a user-made level forces victory or has no enemies left.
        if (!hasShown && !showing && !GameManager.HasWon && (levelProgression.AreAllEnemiesDead() || !requireAllDead || (GameManager.IsUGC && LevelEditorPlay.Instance && (LevelEditorPlay.Instance.forceVictoryCondition || LevelEditorPlay.Instance.AreAllEnemiesDead()))))
        {
            Show();
        }
        else if (showing && GameManager.HasWon)
        {
            Hide();
        }
    }

    public void Show()
    {
        hasShown = true;
        showing = true;
        LevelProgression.Instance.exitShowing = true;
        if (alternateRenderers != null && alternateRenderers.Length != 0)
        {
            int count = alternateRenderers.Length;
            for (int i = 0; i < count; i++)
            {
                alternateRenderers[i].enabled = true;
            }
        }
        else
        {
            thisRenderer.enabled = true;
        }
        thisCollider.enabled = true;
        if (GameManager.IsScenario)
        {
            Vector3 position = base.transform.position;
            if (exitSoundPosition)
            {
                position = exitSoundPosition.position;
            }
            loopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("ScenarioExit"), position, null, 1f, 1f, 200f, 1f, looping: true);
            hasLoopSound = true;
        }
    }

    public void Hide()
    {
        showing = false;
        if (hasLoopSound)
        {
            hasLoopSound = false;
            if (loopSound != null)
            {
                loopSound.Stop(allowFadeout: true, attemptDestroy: true);
            }
        }
        if (alternateRenderers != null && alternateRenderers.Length != 0)
        {
            int count = alternateRenderers.Length;
            for (int i = 0; i < count; i++)
            {
                alternateRenderers[i].enabled = false;
            }
        }
        else
        {
            thisRenderer.enabled = false;
        }
        thisCollider.enabled = false;
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        PTTRPlayer player = otherCollider.GetComponentInParent<PTTRPlayer>();
        if (!showing || !player || GameManager.HasWon)
        {
            return;
        }
        // Touches from colliders named ChaosAOE or NetPhysicsOwnTrigger do not count as the player
        // reaching the exit.
        switch (otherCollider.name)
        {
        case "ChaosAOE":
        case "NetPhysicsOwnTrigger":
            break;
        default:
            if (NetworkManager.IsMultiplayer)
            {
                NetSceneManager.SendLevelWonPacket();
            }
            NetSceneManager.Instance.LevelWon();
            // After the win, the zone is hidden and the component disabled, so LateUpdate cannot
            // show it again.
            showing = false;
            Hide();
            if (CameraManager.TopDownMode)
            {
                player.HideThirdPersonModel();
            }
            base.enabled = false;
            break;
        }
    }
}
