/*
 * A chest whose arm turns to face the player. It charges gold when the player stands on the side
 * opposite its forward, and health otherwise. Before use, LateUpdate aims root at the player and
 * flips isGold with an animator bool and arm sound. Use records the time; LateUpdate then turns
 * the arm to a fixed pose, takes payment once after 0.8 s, spawns a random item after 3 s and
 * disables itself after 5 s. A rotation-sound check runs every 0.1 s in both phases.
 */
using UnityEngine;

public class SacrificialChest : MonoBehaviour
{
    public Animator animator;
    public Transform root;
    public Transform itemPoint;
    public Transform armSoundPoint;
    public GameObject colliderOb;

    [System.NonSerialized]
    public bool isGold;
    [System.NonSerialized]
    public bool hasUsed;

    private bool paid;
    private PTTRPlayer player;
    /// <summary>
    /// Starts at 100, beyond the 35-unit sound range, so no sound plays until a real distance is
    /// measured.
    /// </summary>
    private float distanceToPlayer = 100f;

    private Vector3 position;
    private Vector3 forward;
    private float chestAngle;
    private Quaternion rotation;
    private Quaternion rotationForUse;
    private float useTime;

    public JALVIRIOSoundSource rotateSound;
    private bool rotationSoundPlaying;
    private Quaternion oldRotation;
    private const float CheckRotationFrequency = 0.1f;
    private const float MinRotationForSoundPerSecond = 0.5f;
    private const float RotationSoundMinDistance = 35f;
    private float lastRotationCheck;

    private static int Animator_Gold = Animator.StringToHash("Gold");
    private static int Animator_Used = Animator.StringToHash("Used");

    private const string SoundSacrificialChestBlood = "SacrificialChestBlood";
    private const string SoundSacrificialChestGold = "SacrificialChestGold";
    private const string SoundSacrificialChestArmMove = "SacrificialChestArmMove";
    private const string SoundSacrificialChestStab = "SacrificialChestStab";

    private void Start()
    {
        player = CharacterManager.player;
        position = transform.localPosition;
        forward = transform.forward;
        // The chest's XZ facing angle plus half a turn, used to make the arm angle relative to the
        // chest.
        chestAngle = Mathf.PI + Mathf.Atan2(forward.z, forward.x);
    }

    private void LateUpdate()
    {
        if (!hasUsed)
        {
            var playerVector = player.GetTargetPosition() - position;
            distanceToPlayer = playerVector.magnitude;
            var playerVectorNorm = playerVector / distanceToPlayer;
            // With the player straight in front, the angle becomes π and the z rotation is 360°,
            // the same as identity. Straight behind, it becomes 0 or 2π and gives 180°. These
            // match the gold and blood poses set in Use.
            var playerAngle = -Mathf.Atan2(playerVectorNorm.z, playerVectorNorm.x);
            playerAngle += chestAngle;
            rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f + (playerAngle * Mathf.Rad2Deg)));
            root.localRotation = rotation;

            var playerIsGold = PrideTor.DotProductXZ(playerVectorNorm, forward) < 0f;

            // Only a change of side fires the animator bool and the arm sound.
            if (this.isGold != playerIsGold)
            {
                this.isGold = playerIsGold;
                animator.SetBool(Animator_Gold, isGold);

                if (distanceToPlayer < RotationSoundMinDistance && armSoundPoint)
                {
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundSacrificialChestArmMove), armSoundPoint.position, armSoundPoint);
                }
            }

        }
        else
        {
            var t = Time.time - useTime;

            if (t > 0.8f)
            {
                // The slerp only begins once t is above 0.8, so it starts 80% of the way to
                // rotationForUse and finishes at t = 1.
                root.localRotation = Quaternion.Slerp(rotation, rotationForUse, Mathf.Clamp01(t));

                // paid ensures the cost is taken a single time, on the first frame past 0.8 s.
                if (!paid)
                {
                    paid = true;

                    if (!isGold)
                    {
                        player.deathMethod = PTTRPlayer.DeathMethod.SacrificialChest;
                        player.SubtractHealth(0.2f);
                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundSacrificialChestStab), CameraManager.GetCameraPosition());
                    }
                    else
                    {
                        // A coupon is used up before any gold; Use has already checked that one of
                        // the two is available.
                        if (CharacterManager.player.HasItem(Beneath.Item.Coupon))
                        {
                            CharacterManager.player.RemoveItem(Beneath.Item.Coupon);
                        }
                        else
                        {
                            Beneath.SpendGold(300);
                        }
                    }
                }

                colliderOb.SetActive(false);
            }
            else
            {
                root.localRotation = rotation;
            }

            // itemPoint is set to null after spawning, so the item appears exactly once.
            if (t > 3f && itemPoint != null)
            {
                Instantiate(Beneath.GetItemInfo(Beneath.GetRandomItem()).itemPrefab, itemPoint.position, itemPoint.rotation, itemPoint);
                itemPoint = null;
            }

            // Disabling stops LateUpdate, including the rotation-sound checks.
            if (t > 5f)
            {
                this.enabled = false;
            }
        }

        // Every 0.1 s, compares the arm's rotation with the last check. The sound plays while it
        // has turned more than 0.5° and the player is within 35 units, so a 10°/s turn (1° per
        // check) keeps it playing.
        if (lastRotationCheck < Time.time - CheckRotationFrequency)
        {
            lastRotationCheck = Time.time;
            if (distanceToPlayer < RotationSoundMinDistance && Quaternion.Angle(oldRotation, rotation) > MinRotationForSoundPerSecond)
            {
                if (!rotationSoundPlaying)
                {
                    rotateSound.Play();
                }

                rotationSoundPlaying = true;
            }
            else
            {
                if (rotationSoundPlaying)
                {
                    rotateSound.Stop(true, false);
                }

                rotationSoundPlaying = false;
            }

            oldRotation = rotation;
        }
    }

    /// <summary>
    /// Blood is always allowed; gold needs a coupon or 300 spendable gold. Nothing is paid here,
    /// because LateUpdate takes payment 0.8 s later.
    /// </summary>
    public void Use()
    {
        if (!isGold || CharacterManager.player.HasItem(Beneath.Item.Coupon) || Beneath.CanSpendGold(300))
        {
            if (itemPoint)
            {
                JALVIRIOSoundManager.PlayOneShotSimple(
                    isGold ? SoundLibrary.GetSound(SoundSacrificialChestGold) : SoundLibrary.GetSound(SoundSacrificialChestBlood), itemPoint.position);
            }
            animator.SetTrigger(Animator_Used);
            useTime = Time.time;
            hasUsed = true;
            PTTRPlayer.SacrificialChestTime = Time.time;

            // Gold ends at 180° on z and blood at identity.
            this.rotationForUse = isGold ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity;
        }
    }
}
