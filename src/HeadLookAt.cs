/*
 * Turns an enemy's head toward something to look at: a weapon it means to pick up, its combat
 * target, or otherwise the main camera. Start picks the fallback look point, and OnEnable resets
 * the head to its rest direction. LateUpdate counts down a wait taken from the enemy's LOD
 * distance, then eases the look direction toward the target and blends the head between its normal
 * and look rotations whenever looking switches on or off. The stored rotation is applied every
 * frame once the enemy can move its head.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadLookAt : MonoBehaviour
{

    /// <summary>
    /// Holds the seconds between recalculations, indexed by enemy.lodDistance from 0 to 6. Indexes
    /// 0 and 1 recalculate every frame.
    /// </summary>
    private static float[] WaitTimeForLODDistance = new float[]
    {
       0, //self
       0, //screen-close
       0.06f, //room
       0.14f, //level, far
       0.4f, //level, very far
       1f, //Off
       1.5f, //Off
    };

    public Enemy enemy;
    private Transform mainCameraTransform;

    private Vector3 targetLookAtDirection;
    private Vector3 currentLookAtDirection;
    private Vector3 defaultDirection = new Vector3(0, -1, 0);

    private Quaternion lastNormalRotation = Quaternion.identity;
    private Quaternion lastLookRotation = Quaternion.identity;
    private float transitionTimeRecip = 5f;
    private float transitionProgress = 1f;
    private Quaternion headRotation = Quaternion.identity;

    private bool doLook, wasLooking;
    private static Quaternion EulerX270 = Quaternion.Euler(new Vector3(270, 0, 0));

    private void OnEnable()
    {
        targetLookAtDirection.x = 0;
        targetLookAtDirection.y = -100;
        targetLookAtDirection.z = 0;
        currentLookAtDirection.x = 0;
        currentLookAtDirection.y = -100;
        currentLookAtDirection.z = 0;

        // Seeds both blend endpoints, so the first Slerp after enabling starts from real
        // rotations, not identity.
        lastLookRotation = Quaternion.LookRotation(transform.TransformDirection(currentLookAtDirection)) * EulerX270;
        lastNormalRotation = transform.rotation;
    }

    private IEnumerator Start()
    {
        bool foundCamera = false;
        if (!CameraManager.TopDownMode)
        {
            Camera tempCam = Camera.main;
            if (tempCam)
            {
                foundCamera = true;
                mainCameraTransform = tempCam.transform;
            }
            else
            {
                mainCameraTransform = EntityManager.MainPlayerTransform ?? transform;
            }

            doLook = true;
            yield return null;

            if (!foundCamera)
            {
                tempCam = Camera.main;
                if (tempCam)
                {
                    foundCamera = true;
                    mainCameraTransform = tempCam.transform;
                }
            }
        }
        else
        {
            foundCamera = true;
            if (EntityManager.MainPlayer && EntityManager.MainPlayer.lookAtTransform)
            {
                mainCameraTransform = EntityManager.MainPlayer.lookAtTransform;
            }
            else
            {
                mainCameraTransform = transform;
            }
            doLook = true;
            yield return null;
        }
    }

    private float t = 0;
    private void LateUpdate()
    {
        if(enemy.isDead)
        {
            Destroy(this);
            return;
        }

        t -= Time.deltaTime;
        if(t < 0)
        {
            // Only the current frame's deltaTime advances transitionProgress. On throttled LOD
            // levels, a blend therefore moves one frame's worth per recalculation, not per second
            // waited.
            t = WaitTimeForLODDistance[enemy.lodDistance];

            if(transitionProgress < 1)
                transitionProgress = Mathf.Clamp01(transitionProgress + transitionTimeRecip * Time.deltaTime * enemy.stunnedSpeed);

            if (!GameManager.LoadingNewLevel
            && doLook
            && enemy.lodDistance == 0
            && enemy.AllowHeadLook
            && enemy.animationUpdated)
            {

                if(!wasLooking)
                {
                    wasLooking = true;
                    // Inverting the progress reverses a blend that is partway done, starting from
                    // the same pose. For example, 0.3 of the way into looking becomes 0.7 of the
                    // way back, and Slerp(look, normal, 0.7) equals Slerp(normal, look, 0.3).
                    transitionProgress = 1f - transitionProgress;
                }

                Vector3 lookAt;

                if(enemy.weaponToPickUp)
                {
                    lookAt = enemy.weaponToPickUp.handHold.position;
                }
                else if (enemy.inCombat && enemy.Target != null && enemy.Target.HasSetup() && enemy.Target.Exists())
                {
                    lookAt = enemy.Target.GetTargetLookAtPosition();
                }
                else if (GameManager.IsDead)
                {
                    lookAt = transform.position + transform.forward; //Arbitrary position in front if there is no valid target, avoids having to wait for the camera to slowly head back to look left or right on its own.
                }
                else
                {
                    lookAt = mainCameraTransform.position;
                }

                Vector3 v = transform.InverseTransformPoint(lookAt);

                v.Normalize();

                // defaultDirection has zero x and z, so only v.y counts. If v.y is -0.5, dot is
                // 0.5 and the head follows the target. If v.y is -0.2, dot is 0.2 and the head
                // returns to rest.
                float dot = (defaultDirection.y * v.y);

                if (dot > 0.34f)
                {
                    targetLookAtDirection.x = v.x * 100;
                    targetLookAtDirection.y = v.y * 100;
                    targetLookAtDirection.z = v.z * 100;
                }
                else
                {
                    targetLookAtDirection.x = 0;
                    targetLookAtDirection.y = -100;
                    targetLookAtDirection.z = 0;
                }

                float lookTime = enemy.inCombat ? 10f : 5f;

                // Each recalculation moves the look direction a share of the remaining gap toward
                // the target. For example, in combat at 60 fps with stunnedSpeed 1, the share is
                // 10/60, or about 0.17.
                currentLookAtDirection = Vector3.Lerp(currentLookAtDirection, targetLookAtDirection, Time.deltaTime * lookTime * enemy.stunnedSpeed);

                // Multiplying by EulerX270 maps the head's local -Y axis onto LookRotation's
                // forward, so -Y points along the look direction.
                lastLookRotation = Quaternion.LookRotation(transform.TransformDirection(currentLookAtDirection)) * EulerX270;
                if(transitionProgress>=1f)
                {
                    headRotation = lastLookRotation;
                }
                else
                {
                    headRotation = Quaternion.Slerp(lastNormalRotation, lastLookRotation, transitionProgress);
                }
            }
            else
            {
                if (wasLooking)
                {
                    wasLooking = false;
                    transitionProgress = 1f - transitionProgress;
                }

                lastNormalRotation = transform.rotation;
                if(transitionProgress >= 1f)
                {
                    headRotation = lastNormalRotation;
                }
                else
                {
                    headRotation = Quaternion.Slerp(lastLookRotation, lastNormalRotation, transitionProgress);
                }
            }
        }

        // The stored rotation is written every frame, including frames without a recalculation.
        // This runs in LateUpdate, after animation, so the head keeps the last computed world
        // rotation.
        if (enemy.CapableOfMovingHead)
        {
            transform.rotation = headRotation;
        }
    }
}
