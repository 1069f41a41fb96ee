/*
 * Ties the Collider found in Awake to this component's enabled state, so the collider is switched
 * on and off with it.
 */
using System;
using UnityEngine;

public class BeneathColliderCull : MonoBehaviour, BeneathCull
{
    [NonSerialized]
    public Collider collider;

    void Awake()
    {
        collider = GetComponent<Collider>();
    }

    private void OnEnable()
    {
        collider.enabled = true;
    }

    void OnDisable()
    {
        collider.enabled = false;
    }
}
