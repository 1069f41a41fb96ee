/*
 * Sets a gun's ammo from the prop's saved values in play mode, and removes itself anywhere else.
 */
using UnityEngine;

public class WeaponGunCustomProperties : MonoBehaviour
{
    private void OnEnable()
    {
        if (GameManager.IsUGC && LevelEditorPlay.Instance && LevelEditorPlay.LastCreatedItemID >= 0)
        {
            UGCExtraObjectInfo extraInfo = LevelEditorPlay.Instance.ugcLevel.GetExtraObjectInfoForProp((ushort)LevelEditorPlay.LastCreatedItemID, LevelEditorPlay.LastCreatedItemIndex, -1, false, true);
            if (extraInfo != null && extraInfo.intValues != null && extraInfo.intValues.Length > 1)
            {
                WeaponGun gun = GetComponent<WeaponGun>();
                // Two ints form the total, and the second counts millions. Example: 250 and 3 give
                // 3,000,250, which is then passed on through SyncAmmo.
                gun.ammo = extraInfo.intValues[0].value + extraInfo.intValues[1].value * 1000000;
                gun.SyncAmmo();
            }
        }
        else
        {
            Object.Destroy(this);
        }
    }
}
