/*
 * A vertical rail piece that stays fixed until KnockDown gives it a Rigidbody and pushes it.
 * OnEnable removes any Rigidbody so the piece starts static. After the fall, a coroutine spends up
 * to fifteen seconds deciding whether to freeze the piece or destroy it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BarHandrailVertical : MonoBehaviour
{
    public bool knockedOff;
    private Rigidbody rbody;

    private void OnEnable()
    {
        rbody = GetComponent<Rigidbody>();
        if (rbody)
            Destroy(rbody);
    }

    public void KnockDown(Vector3 force)
    {
        knockedOff = true;
        this.gameObject.layer = LayerManager.DefaultLayer;
        rbody = this.gameObject.AddComponent<Rigidbody>();
        rbody.isKinematic = false;
        rbody.interpolation = RigidbodyInterpolation.Interpolate;
        rbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        StartCoroutine(DestroySoon(force));
    }

    private IEnumerator DestroySoon(Vector3 force)
    {
        // apply forces on next frame so that the sounds play after the impact.
        yield return null;

        // The push is scaled by a random factor from 0.1 to 1.5, so the rails scatter unevenly.
        rbody.AddForce(force * Random.Range(0.1f,1.5f));

        yield return new WaitForSeconds(5);
        Destroy(GetComponent<ImpactEffects>());

        // if this rail is lying flat we just remove its physics
        if (Mathf.Abs(transform.forward.y) < 0.1f)
        {
            Destroy(rbody);
            Destroy(GetComponent<PTTRDecalSystem>());
            Destroy(this);
            yield break;
        }

        // A resting rail keeps its pose but loses its physics. A rail still moving gets two more
        // checks five seconds apart, and if it is still awake after fifteen seconds the whole
        // object is destroyed.
        if (rbody.IsSleeping())
        {
            Destroy(this);
            Destroy(rbody);
            yield break;
        }

        yield return new WaitForSeconds(5);

        if (rbody.IsSleeping())
        {
            Destroy(this);
            Destroy(rbody);
            yield break;
        }

        yield return new WaitForSeconds(5);
        if (!rbody.IsSleeping())
        {
            Destroy(this.gameObject);
        }
    }
}
