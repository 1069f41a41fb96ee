/*
 * Shows a set of gun-show objects and drops six weapons above the first of them when the Guns
 * level modifier is set. Otherwise it hides those objects. The check and the spawning run one
 * frame after Start begins.
 */
using System.Collections;
using UnityEngine;

public class GunShowModifier : MonoBehaviour
{
    public GameObject[] showInGunShow;

    IEnumerator Start()
    {
        // Defers the modifier check and the spawning by one frame.
        yield return null;
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Guns))
        {
            ObjectUtils.ActivateGameobjects(showInGunShow);
            // Weapons sit 2 units above the first object and are spread along its forward axis,
            // for example the AK47 at +0.5 and the Revolver at -1.3. Element 0 is read directly,
            // so the array needs at least one entry when Guns is set.
            Vector3 offset = showInGunShow[0].transform.forward;
            Vector3 pos = showInGunShow[0].transform.position;
            EntityManager.CreateWeapon("NetObjects/Weapons/Beneath/DoubleShotgun", pos + Vector3.up * 2f, Quaternion.identity, Vector3.zero);
            EntityManager.CreateWeapon("NetObjects/Weapons/Extra/AK47", pos + Vector3.up * 2f + offset * 0.5f, Quaternion.identity, Vector3.zero);
            EntityManager.CreateWeapon("NetObjects/Weapons/Extra/M4", pos + Vector3.up * 2f - offset * 0.5f, Quaternion.identity, Vector3.zero);
            EntityManager.CreateWeapon("NetObjects/Weapons/Prison/Shotgun", pos + Vector3.up * 2f + offset * 1f, Quaternion.identity, Vector3.zero);
            EntityManager.CreateWeapon("NetObjects/Weapons/PirateCove/PiratePistol", pos + Vector3.up * 2f - offset * 1f, Quaternion.identity, Vector3.zero);
            EntityManager.CreateWeapon("NetObjects/Weapons/Saloon/Revolver", pos + Vector3.up * 2f - offset * 1.3f, Quaternion.identity, Vector3.zero);
        }
        else
        {
            ObjectUtils.DeactivateGameobjects(showInGunShow);
        }
    }
}
