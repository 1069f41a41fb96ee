/*
 * A breakable railing: when its joint breaks, it releases the attached lower rails, knocks down
 * vertical palings, and relays the break to other peers. Two editor context-menu helpers fill its
 * references. FindVerticalRail links verticals by overlapping bounds, and SetupRail rebuilds the
 * IgnoreCollisions list from scene object names. At runtime OnEnable keeps the lower rails
 * non-colliding and OnCollisionEnter records the last hit. OnJointBreak only raises a flag, and
 * FixedUpdate then runs DoBreak and broadcasts it. DoBreak is also the RFC handler on receiving
 * peers, and it ends by removing this component.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TNObject = TNet.TNObject;
using UnityEngine.SceneManagement;

/// <summary>
/// Needed because FixedUpdate passes this object's TNObject when relaying the break.
/// </summary>
[RequireComponent(typeof(TNObject))]
public class BarHandrail : MonoBehaviour
{
    /// <summary>
    /// Prefixes used by SetupRail; when the active scene name contains "Saloon", the WS variants
    /// replace the regular upper and vertical prefixes.
    /// </summary>
    private const string UpperRailNamePrefix = "Hand_Rail";
    private const string UpperRailNamePrefixWS = "UpperRail";
    private const string LowerRailNamePrefix = "Lower_Rail";
    private const string SubRailNamePrefix = "Rail";
    private const string VerticalRailNamePrefix = "VerticalRail";
    private const string VerticalRailNamePrefixWS = "Paling";
    private const string VerticalSupportNamePrefix = "VerticalSupport";
    /// <summary>
    /// Children of an object with this name are ignored only when their name is one of the three
    /// that follow.
    /// </summary>
    private const string IgnoreThisParent = "barstatic";
    private const string IgnoreThis1 = "Bricks";
    private const string IgnoreThis2 = "Walls";
    private const string IgnoreThis3 = "Box846";

    /// <summary>
    /// Verticals knocked down on every break; FindVerticalRail fills this list.
    /// </summary>
    public BarHandrailVertical[] verticalRails;
    /// <summary>
    /// Verticals considered only when lowerRailSecondary is released, each with its own 50% chance.
    /// </summary>
    public BarHandrailVertical[] verticalRailsRandom;
    public Rigidbody subRail;
    /// <summary>
    /// Released on every break; until then they are kept non-colliding by OnEnable.
    /// </summary>
    public Rigidbody[] lowerRails;
    /// <summary>
    /// Released on about half of the breaks.
    /// </summary>
    public Rigidbody lowerRailSecondary;

    /// <summary>
    /// A vertical counts as attached when its box bounds, grown by 0.15 on every side, intersect a
    /// lower rail's box. A vertical touching two lower rails is listed twice, and DoBreak's
    /// knockedOff check stops it being knocked down twice.
    /// </summary>
    [ContextMenu("Find Rails")]
    private void FindVerticalRail()
    {
        List<BarHandrailVertical> verticalRailsList = new List<BarHandrailVertical>();
        List<BarHandrailVertical> verticalRailsRandomList = new List<BarHandrailVertical>();
        BarHandrailVertical[] allVerticalRails = FindObjectsOfType<BarHandrailVertical>();
        int allVertCount = allVerticalRails.Length;
        for (int i = 0; i < lowerRails.Length; i++)
        {
            var aabb = lowerRails[i].GetComponent<BoxCollider>();
            for (int j = 0; j < allVertCount; j++)
            {
                var aabb2 = allVerticalRails[j].GetComponent<BoxCollider>().bounds;
                aabb2.Expand(0.3f);
                if (aabb.bounds.Intersects(aabb2))
                {
                    verticalRailsList.Add(allVerticalRails[j]);
                }
            }
        }
        if (lowerRailSecondary)
        {
            var aabb = lowerRailSecondary.GetComponent<BoxCollider>();
            for (int j = 0; j < allVertCount; j++)
            {
                var aabb2 = allVerticalRails[j].GetComponent<BoxCollider>().bounds;
                aabb2.Expand(0.3f);
                if (aabb.bounds.Intersects(aabb2))
                {
                    verticalRailsRandomList.Add(allVerticalRails[j]);
                }
            }
        }

        // Both arrays are replaced outright, so entries set by hand are lost.
        verticalRails = verticalRailsList.ToArray();
        verticalRailsRandom = verticalRailsRandomList.ToArray();
    }

    /// <summary>
    /// Keeps the existing IgnoreCollisions entries and adds, once each, the collider of every other
    /// scene object whose name matches a rail prefix or is a listed child of barstatic.
    /// </summary>
    [ContextMenu("Setup Rail")]
    private void SetupRail()
    {
        List<Collider> ignorecollider = new List<Collider>();
        IgnoreCollisions ic = GetComponent<IgnoreCollisions>();
        ignorecollider.AddRange(ic.ignoreColliders);

        // FindObjectsOfType returns only active objects, so inactive rails are not added.
        var allTransforms = FindObjectsOfType<Transform>();

        // Saloon scenes name their upper and vertical rails differently.
        var isLoadingSaloon = SceneManager.GetActiveScene().name.Contains("Saloon");

        var count = allTransforms.Length;
        for (int i = 0; i < count; i++)
        {
            if (allTransforms[i] == transform)
                continue;
            Collider col = allTransforms[i].GetComponent<Collider>();
            // This branch and the later Rail branch add the same collider, so whether subRail is
            // set changes only which branch matches, not the result.
            if (!subRail && allTransforms[i].name.StartsWith(SubRailNamePrefix))
            {
                if (!ignorecollider.Contains(col))
                {
                    ignorecollider.Add(col);
                }
            }
            else if (allTransforms[i].name.StartsWith(isLoadingSaloon ? UpperRailNamePrefixWS : UpperRailNamePrefix))
            {
                if (!ignorecollider.Contains(col))
                {
                    ignorecollider.Add(col);
                }
            }
            else if (allTransforms[i].name.StartsWith(SubRailNamePrefix))
            {
                if (!ignorecollider.Contains(col))
                {
                    ignorecollider.Add(col);
                }
            }
            else if(allTransforms[i].name.StartsWith(isLoadingSaloon ? VerticalRailNamePrefixWS : VerticalRailNamePrefix))
            {
                if (!ignorecollider.Contains(col))
                {
                    ignorecollider.Add(col);
                }
            }
            else if (allTransforms[i].name.StartsWith(VerticalSupportNamePrefix))
            {
                if (!ignorecollider.Contains(col))
                {
                    ignorecollider.Add(col);
                }
            }
            else if (allTransforms[i].parent != null && allTransforms[i].parent.name == IgnoreThisParent)
            {
                if (allTransforms[i].name == IgnoreThis1 || allTransforms[i].name == IgnoreThis2 || allTransforms[i].name == IgnoreThis3)
                {
                    if (!ignorecollider.Contains(col))
                    {
                        ignorecollider.Add(col);
                    }
                }
            }
        }

        // Check to see if any are missing
        for (int i = 0; i < ignorecollider.Count; i++)
        {
            // Objects without a Collider add a null entry, and destroyed colliders from the old
            // list also compare equal to null; both are removed here. Decrementing i rechecks the
            // entry that shifts into the freed slot.
            if (ignorecollider[i] == null)
            {
                ignorecollider.RemoveAt(i);
                i--;
            }
        }

        // A new array replaces the component's list.
        ic.ignoreColliders = ignorecollider.ToArray();
    }

    /// <summary>
    /// Lower rails stay uninterpolated and non-colliding until DoBreak releases them.
    /// </summary>
    private void OnEnable()
    {
        // Ignore collisions when moving it around
        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
        if (lowerRailSecondary != null)
        {
            lowerRailSecondary.interpolation = RigidbodyInterpolation.None;
            lowerRailSecondary.detectCollisions = false;
        }

        int amt = lowerRails.Length;
        for (int i = 0; i < amt; i++)
        {
            lowerRails[i].interpolation = RigidbodyInterpolation.None;
            lowerRails[i].detectCollisions = false;
        }
    }

    /// <summary>
    /// Relative velocity of the latest collision, used by DoBreak as the push direction.
    /// </summary>
    Vector3 hitVelocity;
    void OnCollisionEnter(Collision collisionInfo)
    {
        hitVelocity = collisionInfo.relativeVelocity;
    }

    /// <summary>
    /// Force reported by the last joint break; it starts at 1.
    /// </summary>
    float breakForce = 1;
    /// <summary>
    /// Unity passes the force that broke the joint, and the break itself waits for the next
    /// FixedUpdate.
    /// </summary>
    void OnJointBreak(float breakForce)
    {
        this.breakForce = breakForce;
        breakNextFrame = true;
    }
    bool breakNextFrame;
    void FixedUpdate()
    {
        // For some reason theres a bug, if handrails are broken outside of FixedUpdate,
        // they spaz out way too much. So, I do it here
        if (breakNextFrame)
        {
            // Only the peer whose joint broke broadcasts; receivers run DoBreak directly, which
            // sends nothing.
            DoBreak(breakForce, hitVelocity);
            if (NetworkManager.IsMultiplayer)
            {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, GetComponent<TNObject>(), PTTRNet.RFC_BreakHandrail, new object[] { breakForce, hitVelocity});
            }
        }
    }

    /// <summary>
    /// RFC 110 runs the same break on other peers with the sender's force and velocity.
    /// </summary>
    [TNet.RFC(110)]
    void DoBreak(float breakForce, Vector3 hitVelocity)
    {
        if (!gameObject)
            return;

        this.hitVelocity = hitVelocity;
        gameObject.layer = LayerManager.DefaultLayer;

        // Breaks during the first five seconds of level time don't start combat.
        if (GameManager.LevelTime > 5)
        {
            EntityManager.StartCombat();
        }
        // Scaled to a tenth, so a break force of 500 pushes with 50 times the hit velocity.
        breakForce *= 0.1f;
        // Check if the velocity is zero because we were explosively destroyed
        if (hitVelocity.sqrMagnitude < 0.01f)
        {
            if (CameraManager.MainCameraTransform())
            {
                Vector3 v = transform.position - CameraManager.MainCameraTransform().position;
                // Direction from the camera to the rail, scaled to length 2, so pieces fly away
                // from the viewer.
                v = v / v.magnitude * 2;
                hitVelocity = v;
            }
            else
            {
                // With no camera, a random horizontal direction with components in -1..1 is used.
                hitVelocity = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
            }
        }
        Rigidbody rbody = GetComponent<Rigidbody>();
        rbody.interpolation = RigidbodyInterpolation.Interpolate;
        rbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        if (GetComponent<BoxCollider>())
        {
            rbody.ResetCenterOfMass();
        }

        // Vertical rails
        int amt = verticalRails.Length;
        for (int i = 0; i < amt; i++)
        {
            if (verticalRails[i] != null)
            {
                // Verticals already knocked off, including ones listed twice, are skipped.
                if(verticalRails[i].knockedOff == false)
                    verticalRails[i].KnockDown(hitVelocity * breakForce);
            }
        }
        // The secondary rail is released about half the time, and each of its verticals then falls
        // with a further 50% chance, about one in four overall.
        if (lowerRailSecondary != null && UnityEngine.Random.value > 0.5f)
        {
            if (lowerRailSecondary.gameObject)
            {
                lowerRailSecondary.gameObject.layer = LayerManager.DefaultLayer;
                lowerRailSecondary.isKinematic = false;
                lowerRailSecondary.AddForce(hitVelocity * breakForce);
                lowerRailSecondary.interpolation = RigidbodyInterpolation.Interpolate;
                lowerRailSecondary.detectCollisions = true;
                lowerRailSecondary.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

                amt = verticalRailsRandom.Length;
                for (int i = 0; i < amt; i++)
                {
                    if (UnityEngine.Random.value > 0.5f && verticalRailsRandom[i] != null)
                    {
                        if (verticalRailsRandom[i].knockedOff == false)
                            verticalRailsRandom[i].KnockDown(hitVelocity * breakForce);
                    }
                }
            }
        }
        // Every lower rail is released on every break, as long as its reference still exists.
        int lowerRailCount = lowerRails.Length;
        for (int i = 0; i < lowerRailCount; i++)
        {
            var lwr = lowerRails[i];
            if (lwr && lwr.gameObject)
            {
                lwr.gameObject.layer = LayerManager.DefaultLayer;
                lwr.isKinematic = false;
                lwr.AddForce(hitVelocity * breakForce);
                lwr.interpolation = RigidbodyInterpolation.Interpolate;
                lwr.detectCollisions = true;
                lwr.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
        }

        // Destroy our own breaking joint

        Joint j = GetComponent<Joint>();
        // On a receiving peer the joint never broke and is still present, so it is removed here.
        // The component is then removed so no further break runs.
        if (j != null)
            Destroy(j);
        Destroy(this);
    }
}
