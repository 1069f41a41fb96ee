/*
 * Plain data holder for one set of joint parameters whose field names match the properties of
 * Unity's CharacterJoint; the constructor copies every argument into the matching public field,
 * with no checks or derived values.
 */
using UnityEngine;

public class CharacterJointSettings
{
    public bool connectTwoAbove; //是否连接是对于该骨骼上方的父亲
    public Vector3 anchor;
    public Vector3 axis;
    public Vector3 connectedAnchor;
    public Vector3 swingAxis;
    public float lowTwistLimit;
    public float highTwistLimit;
    public float swing1Limit;
    public float swing2Limit;
    public bool enableProjection;
    /// <summary>
    /// Defaults to -1 both here and in the constructor parameter, so callers that leave it out keep
    /// -1.
    /// </summary>
    public int parentOffset = -1;
    public CharacterJointSettings(bool connectTwoAbove, Vector3 anchor, Vector3 axis, Vector3 connectedAnchor, Vector3 swingAxis, float lowTwistLimit, float highTwistLimit, float swing1Limit, float swing2Limit, bool enableProjection, int parentOffset = -1)
    {
        this.connectTwoAbove = connectTwoAbove;
        this.anchor = anchor;
        this.axis = axis;
        this.connectedAnchor = connectedAnchor;
        this.swingAxis = swingAxis;
        this.lowTwistLimit = lowTwistLimit;
        this.highTwistLimit = highTwistLimit;
        this.swing1Limit = swing1Limit;
        this.swing2Limit = swing2Limit;
        this.enableProjection = enableProjection;
        this.parentOffset = parentOffset;
    }
}
