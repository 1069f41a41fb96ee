/*
 * Each frame while the local player holds the mage staff, it sends MageStaffGem.Set two values.
 * The first is how closely staff and camera aim at this object; the second is whether the player
 * is within far on the XZ plane. Otherwise it sends zeros.
 */
using UnityEngine;

public class PursuerPortalStaffTrigger : MonoBehaviour
{
    public float far = 30f;
    public float close = 5f;

    private Vector3 pos;
    private float farSqr;

    private void Start()
    {
        // The position is read only once, so later moves of this object are not tracked.
        pos = transform.position;
        farSqr = far * far;
    }

    private void LateUpdate()
    {
        if (MageStaffGem.Instance)
        {
            if (MageStaffGem.Instance.weapon && MageStaffGem.Instance.weapon.heldByThisPlayer)
            {
                if (EntityManager.MainPlayerTransform && CameraManager.MainCameraTransform())
                {
                    var playerPos = EntityManager.MainPlayerTransform.localPosition;
                    var forward = CameraManager.MainCameraTransform().forward;

                    var distance = PrideTor.DistanceXZSqr(playerPos.x, playerPos.z, pos.x, pos.z);

                    // The aim direction is the average of the gem's forward and the camera's
                    // forward. Its angle to this object maps from 50° down to 5° onto 0 to 1, so
                    // 27.5° gives 0.5.
                    var angle = Quaternion.Angle(Quaternion.LookRotation((MageStaffGem.Instance.transform.forward + forward) * 0.5f), Quaternion.LookRotation(pos - playerPos));

                    if (angle < 50f)
                    {
                        // The distance is compared squared against farSqr, which gives 1 inside
                        // far and 0 beyond it.
                        MageStaffGem.Instance.Set(
                            PrideTor.InverseLerpClamped(50f, 5f, angle), 
                            distance < farSqr ? 1f : 0f);
                    }
                    else
                    {
                        MageStaffGem.Instance.Set(0f, 0f);
                    }
                }
            }
            else
            {
                MageStaffGem.Instance.Set(0f, 0f);
            }
        }
    }
}
