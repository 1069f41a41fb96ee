/*
 * Each LateUpdate, copies the position of matchTransform, which Start can set to the player. In a
 * multiplayer game where the player is dead, this object follows the last spectated player's
 * position instead.
 */
using UnityEngine;

public class MatchPosition : MonoBehaviour
{
    public Transform matchTransform;
    public bool findPlayer = false;

    void Start()
    {
        if (findPlayer)
        {
            matchTransform = CharacterManager.player.transform;
        }
    }

    private void LateUpdate()
    {
        // The spectator position is raised by one unit. The early return means matchTransform is
        // not read in this case.
        if (findPlayer && GameManager.IsDead && NetworkManager.IsMultiplayer)
        {
            var position = CameraManager.LastSpectatedPlayerPosition;
            position += new Vector3(0, 1, 0);
            transform.position = position;
            return;
        }

        transform.position = matchTransform.position;
    }
}
