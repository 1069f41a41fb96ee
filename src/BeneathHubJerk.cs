/*
 * Periodically shows the eyes objects for a short random spell, but only while the main player is
 * more than 10 units away. It also plays throttled footstep sounds from animation events when the
 * player is within 20 units. hideEyes counts down the time the eyes stay visible; while it is
 * above zero, the eyes are showing.
 */
using UnityEngine;

public class BeneathHubJerk : MonoBehaviour
{
    public GameObject[] eyes;
    private float hideEyes = 0.1f;
    private float nextEyeTime;
    private float lastStepTime;
    private const float MaxStepFrequency = 0.1f;

    public void Update()
    {
        // Squared distance, so the 100 threshold below means 10 units.
        float dist = PrideTor.DistanceSqr(EntityManager.MainPlayerTransformPosition, transform.position);
        if (hideEyes <= 0f && Time.time > nextEyeTime && dist > 100f)
        {
            ObjectUtils.ActivateGameobjects(eyes);
            hideEyes = Random.Range(0.65f, 1.3f);
        }
        if (hideEyes > 0f)
        {
            hideEyes -= Time.deltaTime;
            if (hideEyes <= 0f)
            {
                nextEyeTime = Time.time + Random.Range(9f, 15f);
                ObjectUtils.DeactivateGameobjects(eyes);
            }
        }
    }

    public void ShowEyes()
    {
        ObjectUtils.ActivateGameobjects(eyes);
        hideEyes = 2f;
    }

    [Beebyte.Obfuscator.SkipRename]
    public void LeftFootSound(AnimationEvent evt)
    {
        PlayStep();
    }

    [Beebyte.Obfuscator.SkipRename]
    public void RightFootSound(AnimationEvent evt)
    {
        PlayStep();
    }

    /// <summary>
    /// Plays at most one step every 0.1 seconds. lastStepTime advances only when a sound actually
    /// plays, so a skipped far-off step does not delay the next one. 400 is 20 units squared.
    /// </summary>
    private void PlayStep()
    {
        if (Time.time > lastStepTime + MaxStepFrequency)
        {
            Vector3 position = transform.position;
            if (EntityManager.WithinSqrDistanceFromMainPlayer(position, 400f))
            {
                lastStepTime = Time.time;
                JALVIRIOSoundManager.PlayFootStepAudio(position, JALVIRIOSoundManager.FootstepMoveState.Walk, Enemy.SoundType.Human, Enemy.SubSoundType.Default, false);
            }
        }
    }
}
