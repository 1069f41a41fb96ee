/*
 * Records mass and joint settings from existing bodies, and later rebuilds Rigidbody and
 * CharacterJoint components from them. Settings live in static arrays of 30 lists, indexed first
 * by characterType and then by the order in which entries were added. Setup must run before any
 * Copy or Add call, because it creates the lists that those calls index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RigidbodySettings
{
    public float mass = 1.0f;

    public RigidbodySettings(float pMass)
    {
        mass = pMass;
    }
}
public class PhysicsStorage
{
    /// <summary>
    /// characterType must be 0 to 29. Setup starts each list with room for 30 entries, and a list
    /// grows past that.
    /// </summary>
    public static List<RigidbodySettings>[] StoredRigidbodySettings = new List<RigidbodySettings>[30];
    public static List<CharacterJointSettings>[] StoredCharacterJointSettings = new List<CharacterJointSettings>[30];

    static bool HasSetup = false;

    public static void Setup()
    {
        if (HasSetup) { return; }
        HasSetup = true;
        for (int a = 0; a < 30; a++)
        {
            StoredRigidbodySettings[a] = new List<RigidbodySettings>(30);
            StoredCharacterJointSettings[a] = new List<CharacterJointSettings>(30);
        }
    }

    public static void CopyRigidbodySettings(int characterType, Rigidbody rbody)
    {
        StoredRigidbodySettings[characterType].Add(new RigidbodySettings(rbody.mass));
    }

    public static void AddEmptyCharacterJointSettings(int characterType)
    {
        // A null slot keeps the index sequence going for a body without a joint, and
        // AddStoredCharacterJoint returns null for it.
        StoredCharacterJointSettings[characterType].Add(null);
    }

    public static void CopyCharacterJointSettings(int characterType, CharacterJoint joint)
    {
        // joint.transform.parent must exist. The first flag passed is true when the joint connects
        // to something other than the parent's Rigidbody. Only the limit values of the twist and
        // swing limits are kept.
        Rigidbody prt = joint.transform.parent.GetComponent<Rigidbody>();
        StoredCharacterJointSettings[characterType].Add(new CharacterJointSettings(joint.connectedBody != prt, joint.anchor, joint.axis, joint.connectedAnchor, 
            joint.swingAxis, joint.lowTwistLimit.limit, joint.highTwistLimit.limit, joint.swing1Limit.limit, joint.swing2Limit.limit, joint.enableProjection, -1));
    }

    public static Rigidbody AddStoredRigidbody(int characterType, int storedIndex, GameObject go)
    {
        Rigidbody rbody = go.AddComponent<Rigidbody>();
        rbody.mass = StoredRigidbodySettings[characterType][storedIndex].mass;
        return rbody;
    }

    public static CharacterJoint AddStoredCharacterJoint(int characterType, int storedIndex, GameObject go, Rigidbody overrideJointTarget = null)
    {
        CharacterJointSettings joint = StoredCharacterJointSettings[characterType][storedIndex];
        if(joint == null)
        {
            return null;
        }
        CharacterJoint charjoint = go.AddComponent<CharacterJoint>();
        // An explicit override target wins. Otherwise a set connectTwoAbove flag picks the
        // grandparent's Rigidbody, or null without a grandparent, and otherwise the parent's
        // Rigidbody is used if it has one.
        if (overrideJointTarget)
        {
            charjoint.connectedBody = overrideJointTarget;
        }
        else if (joint.connectTwoAbove)
        {
            charjoint.connectedBody = (go.transform.parent != null && go.transform.parent.parent != null) ? go.transform.parent.parent.GetComponent<Rigidbody>() : null;
        }
        else
        {
            Rigidbody body = (go.transform.parent) ? go.transform.parent.GetComponent<Rigidbody>() : null;
            if (body)
            {
                charjoint.connectedBody = body;
            }
            Rigidbody thisRigidbody = go.GetComponent<Rigidbody>();
            if (thisRigidbody)
            {
                // Interpolation is set only on this parent-connected path.
                thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            }
        }        
        charjoint.anchor = joint.anchor;
        charjoint.axis = joint.axis;
        charjoint.connectedAnchor = joint.connectedAnchor;
        charjoint.swingAxis = joint.swingAxis;
        // Each new SoftJointLimit carries only limit, so its other fields stay at their defaults.
        charjoint.lowTwistLimit = new SoftJointLimit() { limit = joint.lowTwistLimit };
        charjoint.highTwistLimit = new SoftJointLimit() { limit = joint.highTwistLimit };
        charjoint.swing1Limit = new SoftJointLimit() { limit = joint.swing1Limit };
        charjoint.swing2Limit = new SoftJointLimit() { limit = joint.swing2Limit };
        charjoint.enableProjection = joint.enableProjection;
        return charjoint;
    }
}
