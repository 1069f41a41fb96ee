/*
 * Holds settings for one extra object attached to an enemy body part: a prefab, its local
 * position, rotation and scale, and flags and chances for hits, collisions and explosions. It has
 * no behaviour of its own.
 */
using UnityEngine;

public class ExtraEnemyObject : MonoBehaviour
{
    public enum BodyPart
    {
        Head, Torso, Hips,
        UpperLeftArm,UpperRightArm,
        LowerLeftArm,LowerRightArm,
        UpperLeftLeg,UpperRightLeg,
        LowerLeftLeg,LowerRightLeg,
    };

    /// <summary>
    /// Indexed by (int)BodyPart, so each bone name sits at its enum value's position. For example,
    /// BodyPart.Torso (1) maps to "Spine". The enum and this array must stay in the same order.
    /// </summary>
    public static string[] BodyPartNames = new string[] {"Head", "Spine", "Hips",
                                                        "LeftArm", "RightArm",
                                                        "LeftForeArm", "RightForeArm",
                                                        "LeftUpLeg","RightUpLeg",
                                                        "LeftLeg","RightLeg"};

    public BodyPart bodypart;

    public GameObject prefab;
    public Vector3 localPosition;
    public Vector3 localRotation;
    public Vector3 localScale = new Vector3(1, 1, 1);
    public bool removeOnHit = true;
    public bool setLocalScale = false;
    public bool isVoxelObject = false;

    public int[] baseBlocksOnOther = new int[0];

    public bool allowCollision = false;
    public float explodeThisWhenParentExplodesChance = 0;
    public float removeOnExplodeChance = 0;
}
