/*
 * Receives left and right footstep animation events on the animated object and forwards each one,
 * with its event data, to the assigned netPlayer model to play the matching foot sound.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class NetPlayerAnimationHandler : MonoBehaviour
{
    public NetPlayerModel netPlayer;

    [SkipRename]
    public void LeftFootSound(AnimationEvent evt)
    {
        netPlayer.PlayLeftFootSound(evt);
    }
    [SkipRename]
    public void RightFootSound(AnimationEvent evt)
    {
        netPlayer.PlayRightFootSound(evt);
    }
}
