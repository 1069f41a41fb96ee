/*
 * Drives a breakable prison shower's running-water sound and what happens once its head comes off.
 * The tap handlers call the four On/Off methods, which set a flag each and then call SetSound.
 * SetSound starts the looping sound when either tap is on and stops it when both are off, at which
 * point it can also start a fight with showerGuy. Start waits until the head's FixedJoint is gone,
 * then plays a removal sound, sets headRemoved and moves the water particles to where the head
 * was.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrisonShower : MonoBehaviour
{
    public bool headRemoved;
    public bool startCombat;
    public Enemy showerGuy;
    private Transform showerHead;

    private Vector3 showerHeadPos;
    private Vector3 newPos;
    private Quaternion newRot;

    private ParticleSystem water;
    private JALVIRIOSoundSource sound;
    private bool isPlayingSound;

    private bool coldTapOn;
    private bool hotTapOn;

    /// <summary>
    /// True until Start has waited one frame, so tap calls made before then change the flags but
    /// not the sound; Start then calls SetSound once to match whatever taps are already on.
    /// </summary>
    private bool ignoreSound = true;

    private void Awake()
    {
        showerHead = transform.Find("ShowerHead");
        if (showerHead)
        {
            // Records the head's pose at load; Start later puts the water particles there, even
            // though the head itself may have moved by then.
            newPos = showerHead.position;
            newRot = showerHead.rotation;
        }

        sound = GetComponentInChildren<JALVIRIOSoundSource>();
    }

    private IEnumerator Start()
    {
        // Deal with realigning the shower bits
        yield return null;

        ignoreSound = false;
        SetSound();

        if (showerHead)
        {
            FixedJoint headJoint = showerHead.GetComponent<FixedJoint>();
            WaitForSeconds wfs = new WaitForSeconds(Random.Range(0.2f, 0.3f));
            // Polls every 0.2 to 0.3 seconds; a destroyed Unity component compares as null, so the
            // loop ends once the joint has been removed.
            while (headJoint)
            {
                yield return wfs;
            }
        }
        // No removal sound plays in the first five seconds of the level; otherwise the wet or dry
        // variant is chosen by whether either tap is on.
        if (GameManager.LevelTime > 5)
        {
            if (coldTapOn || hotTapOn)
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PrisonShowerHeadRemoved"), newPos);
            else
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("PrisonShowerHeadRemovedDry"), newPos);
        }
        headRemoved = true;

        Transform waterRoot = transform.Find("ShowerParticles").Find("WaterParticles");
        water = waterRoot.GetComponent<ParticleSystem>();
        waterRoot.position = newPos;
        waterRoot.rotation = newRot;
        waterRoot.Rotate(Vector3.up, 180);
    }

    public void ColdTapOn()
    {
        coldTapOn = true;
        SetSound();
    }

    public void ColdTapOff()
    {
        coldTapOn = false;
        SetSound();
    }

    public void HotTapOn()
    {
        hotTapOn = true;
        SetSound();
    }

    public void HotTapOff()
    {
        hotTapOn = false;
        SetSound();
    }

    [ContextMenu("SetSound")]
    private void SetSound()
    {
        if (!ignoreSound && sound)
        {
            if (coldTapOn || hotTapOn)
            {

                if (!isPlayingSound)
                {
                    sound.enabled = true;
                    sound.Play();
                }

                // isPlayingSound keeps Play from restarting the loop when the second tap turns on
                // while the first is already running.
                isPlayingSound = true;
                return;
            }
            else
            {
                if (isPlayingSound)
                {
                    isPlayingSound = false;
                    sound.Stop(true);

                    // Combat starts only on an on-to-off change while startCombat is set and no
                    // global fight has begun; clearing startCombat keeps it from firing again.
                    if (startCombat && EntityManager.EveryoneIsAngry == false)
                    {
                        showerGuy.attackPlayerFirst = true;
                        EntityManager.StartCombat();
                        showerGuy.StartCombat(0.3f, true);
                        startCombat = false;
                    }
                }
            }
        }
    }
}
