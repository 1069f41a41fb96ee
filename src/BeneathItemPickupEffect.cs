/*
 * Controls the visuals around an item pickup. SetColour tints the light and the start colour of
 * every trail system. DestroySelf turns off the light and the parent emitters and removes the
 * object after five seconds, so existing particles can die out.
 */
using UnityEngine;

public class BeneathItemPickupEffect : MonoBehaviour
{
    public void SetColour(Color colour)
    {
        this.light.color = colour;
        int numTrails = this.particleTrails.Length;
        for (int i = 0; i < numTrails; i++)
        {
            // MainModule is a struct, but writing through this local copy updates the particle
            // system, as is usual in Unity.
            ParticleSystem.MainModule main = this.particleTrails[i].main;
            main.startColor = colour;
        }
    }

    public void DestroySelf()
    {
        base.gameObject.AddComponent<DestroySelf>().SetLifetime(5f);
        this.light.enabled = false;
        int numTrailParents = this.particleTrailParents.Length;
        for (int i = 0; i < numTrailParents; i++)
        {
            ParticleSystem.EmissionModule emission = this.particleTrailParents[i].emission;
            emission.enabled = false;
        }
    }

    public ParticleSystem[] particleTrailParents;

    public ParticleSystem[] particleTrails;

    public Light light;
}
